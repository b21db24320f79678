using System;

namespace MyLib.SerialIO.ModbusRtu
{
	/// <summary>
	/// Single segment request to write file record (0x15)
	/// </summary>
	public sealed class WriteFileRecordRequest : GenericWriteFileRecord { }
}
