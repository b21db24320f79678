namespace MyLib.SerialIO.ModbusRtu
{
    public sealed class ReadInputRegistersRequest : GenericReadRequest
    {
        /// <summary>
        /// Function code 0x04 selects input registers, as opposed to 0x03 for holding registers.
        /// </summary>
        protected override byte ProperFunctionCode
        {
            get { return 0x04; }
        }
    }
}
