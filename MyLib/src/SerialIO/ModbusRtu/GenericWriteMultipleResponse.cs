/*
 * Builds and parses the fixed 8-byte Modbus RTU reply to a write-multiple request. The layout is
 * address, function code, big-endian starting address and quantity, then the CRC. FillBytes writes
 * the four payload bytes and takes the function code from the subclass before the base adds the
 * header and CRC. TryParse reads both fields once the CRC and code checks pass.
 * WriteMultipleRegistersResponse fixes the code at 0x10.
 */
using System.Collections.Generic;
using System;
namespace MyLib.SerialIO.ModbusRtu
{
	public abstract class GenericWriteMultipleResponse : ModbusRtuPacketBase
	{
		private int LevelBytesCount { get { return base.LevelBytesCount + 4; } }
		protected override int Length { get { return LevelBytesCount; } }
		protected override void FillBytes(byte[] bytes)
		{
			int index = HeaderLength;
			bytes[index++] = (byte)(startingAddress >> 8);
			bytes[index++] = (byte)startingAddress;
			bytes[index++] = (byte)(quantity >> 8);
			bytes[index++] = (byte)quantity;

			FunctionCode = ProperFunctionCode;
			base.FillBytes(bytes);
		}
		private ushort startingAddress;
		public ushort StartingAddress { get { return startingAddress; } set { startingAddress = value; } }
		private ushort quantity;
		public ushort Quantity { get { return quantity; } set { quantity = value; } }
		protected abstract byte ProperFunctionCode { get; }
		internal static bool TryParseLength(IList<byte> bytes, int startIndex, out int length)
		{
			length = 0;
			int index = startIndex;
			if (!TryParse(bytes, ref index, ref length, null)) return false;
			// The payload is always 4 bytes, so length ends at 8, and false means fewer than 8
			// bytes remain from startIndex.
			length += 4;
			return startIndex + length <= bytes.Count;
		}
		internal static bool TryParse(IList<byte> bytes, int startIndex, int length, ModbusRtuPacketBase target)
		{
			if (!TryParse(bytes, ref startIndex, ref length, target)) return false;
			GenericWriteMultipleResponse packet = target as GenericWriteMultipleResponse;
			if (packet == null) return false;
			if (packet.FunctionCode != packet.ProperFunctionCode) return false;
			// startIndex now points past the header; the high byte comes first, so 0x01, 0x2C
			// gives 300.
			packet.startingAddress = (UInt16)((bytes[startIndex] << 8) + bytes[startIndex + 1]);
			packet.quantity = (UInt16)((bytes[startIndex + 2] << 8) + bytes[startIndex + 3]);
			return true;
		}
	}

	public sealed class WriteMultipleRegistersResponse : GenericWriteMultipleResponse
	{
		protected override byte ProperFunctionCode { get { return 0x10; } }
	}
}
