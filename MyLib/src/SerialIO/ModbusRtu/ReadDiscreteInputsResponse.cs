/*
 * A read-bits response whose expected function code is 0x02.
 */
namespace MyLib.SerialIO.ModbusRtu
{
    public sealed class ReadDiscreteInputsResponse : GenericReadBitsResponse
    {
        protected override byte ProperFunctionCode
        {
            get { return 0x02; }
        }
    }
}
