/*
 * Read request that writes and accepts only function code 1.
 */
namespace MyLib.SerialIO.ModbusRtu
{
    public sealed class ReadCoilsRequest : GenericReadRequest
    {
        protected override byte ProperFunctionCode
        {
            get { return 1; }
        }
    }
}
