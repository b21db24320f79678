namespace MyLib.SerialIO.ModbusRtu
{
    /// <summary>
    /// Function code 0x03 is the only one this response type accepts.
    /// </summary>
    public sealed class ReadHoldingRegistersResponse : GenericReadRegistersResponse
    {
        protected override byte ProperFunctionCode
        {
            get { return 0x03; }
        }
    }
}
