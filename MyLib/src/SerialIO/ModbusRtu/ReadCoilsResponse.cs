/*
 * A read-bits response whose expected function code is 0x01.
 */
namespace MyLib.SerialIO.ModbusRtu
{
    public sealed class ReadCoilsResponse : GenericReadBitsResponse
    {
        protected override byte ProperFunctionCode
        {
            get { return 0x01; }
        }
    }
}
