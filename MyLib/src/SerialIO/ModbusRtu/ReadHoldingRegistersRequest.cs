namespace MyLib.SerialIO.ModbusRtu
{
	/// <summary>
	/// Request to read holding registers (0x03).
	/// </summary>
	public sealed class ReadHoldingRegistersRequest : GenericReadRequest
	{
		/// <summary>
		/// Function code 3 identifies a read of holding registers.
		/// </summary>
		protected override byte ProperFunctionCode { get { return 3; } }
	}
}
