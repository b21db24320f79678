/*
 * A read request whose expected function code is 0x02.
 */
namespace MyLib.SerialIO.ModbusRtu
{
    public sealed class ReadDiscreteInputsRequest : GenericReadRequest
    {
        protected override byte ProperFunctionCode
        {
            get { return 0x02; }
        }
    }
}
