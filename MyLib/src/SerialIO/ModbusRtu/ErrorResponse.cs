using System.Collections.Generic;
namespace MyLib.SerialIO.ModbusRtu
{
	/// <summary>
	/// Ответ ведомого об ошибке: код функции запроса с установленным старшим битом (0x80) и один
	/// байт кода исключения.
	/// </summary>
	public sealed class ErrorResponse : ModbusRtuPacketBase
	{
		private int LevelBytesCount { get { return base.LevelBytesCount + 1; } }
		protected override int Length { get { return LevelBytesCount; } }
		protected override void FillBytes(byte[] bytes)
		{
			bytes[HeaderLength] = exceptionCode;
			FunctionCode = (byte)(normalFunctionCode | 0x80);
			base.FillBytes(bytes);
		}
		private byte normalFunctionCode;
		/// <summary>
		/// Код функции запроса, на который получен ответ (без бита ошибки).
		/// </summary>
		public byte NormalFunctionCode { get { return normalFunctionCode; } set { normalFunctionCode = value; } }
		private byte exceptionCode;
		/// <summary>
		/// Код исключения Modbus.
		/// </summary>
		public byte ExceptionCode { get { return exceptionCode; } set { exceptionCode = value; } }
		internal static new bool TryParseLength(IList<byte> bytes, int startIndex, out int length)
		{
			length = 0;
			int index = startIndex;
			if (!TryParse(bytes, ref index, ref length, null)) return false;
			length += 1;
			return startIndex + length <= bytes.Count;
		}
		internal static new bool TryParse(IList<byte> bytes, int startIndex, int length, ModbusRtuPacketBase target)
		{
			if (!TryParse(bytes, ref startIndex, ref length, target)) return false;
			ErrorResponse packet = target as ErrorResponse;
			if (packet == null) return false;
			if ((packet.FunctionCode & 0x80) == 0) return false;
			packet.normalFunctionCode = (byte)(packet.FunctionCode & 0x7F);
			packet.exceptionCode = bytes[startIndex];
			return true;
		}
	}
}
