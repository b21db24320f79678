/*
 * Builds and parses an 8-byte Modbus RTU frame with function code 0x06. It carries a big-endian
 * register address and a value between the header and the CRC. TryParseLength needs no payload
 * byte to size it, and TryParse fills both fields after the CRC and code checks.
 */
using System.Collections.Generic;
using System;
namespace MyLib.SerialIO.ModbusRtu
{
	public class GenericWriteSingleRegister : ModbusRtuPacketBase
	{
		private int LevelBytesCount { get { return base.LevelBytesCount + 4; } }
		protected override int Length { get { return LevelBytesCount; } }
		protected override void FillBytes(byte[] bytes)
		{
			int index = HeaderLength;
			bytes[index++] = (byte)(outputAddress >> 8);
			bytes[index++] = (byte)outputAddress;
			bytes[index++] = (byte)(value >> 8);
			bytes[index++] = (byte)value;

			// The code is fixed in this class, and TryParse rejects any frame whose byte 1
			// differs.
			FunctionCode = 0x06;
			base.FillBytes(bytes);
		}
		private ushort outputAddress;
		public ushort OutputAddress { get { return outputAddress; } set { outputAddress = value; } }
		private ushort value;
		/// <summary>
		/// this.value is needed because the setter's implicit parameter hides the field.
		/// </summary>
		public ushort Value { get { return value; } set { this.value = value; } }
		internal static bool TryParseLength(IList<byte> bytes, int startIndex, out int length)
		{
			length = 0;
			int index = startIndex;
			if (!TryParse(bytes, ref index, ref length, null)) return false;
			length += 4;
			return startIndex + length <= bytes.Count;
		}
		internal static bool TryParse(IList<byte> bytes, int startIndex, int length, ModbusRtuPacketBase target)
		{
			if (!TryParse(bytes, ref startIndex, ref length, target)) return false;
			GenericWriteSingleRegister packet = target as GenericWriteSingleRegister;
			if (packet == null) return false;
			if (packet.FunctionCode != 0x06) return false;
			packet.outputAddress = (UInt16)((bytes[startIndex] << 8) + bytes[startIndex + 1]);
			packet.value = (UInt16)((bytes[startIndex + 2] << 8) + bytes[startIndex + 3]);
			return true;
		}
	}
}
