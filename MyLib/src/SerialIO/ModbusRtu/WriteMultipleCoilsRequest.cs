/*
 * Builds and parses a Modbus RTU write-multiple-coils request with function code 0x0F. It holds a
 * big-endian starting address and coil count, a byte count, and the coil states packed eight per
 * byte, first coil in bit 0. FillBytes and TryParse mirror each other: whole bytes first, then a
 * partial last byte whose unused high bits stay zero. TryParseLength sizes the frame from the byte
 * count.
 */
using System.Collections.Generic;
using System;
using System.Linq;
namespace MyLib.SerialIO.ModbusRtu
{
	public sealed class WriteMultipleCoilsRequest : ModbusRtuPacketBase
	{
		private ushort startingAddress;
		private List<bool> coilStatuses = new List<bool>();
		/// <summary>
		/// Rounds Count/8 up: 10 coils take 2 bytes, 16 take 2, none take 0.
		/// </summary>
		private int StatusesSizeInBytes { get { return coilStatuses.Count / 8 + (coilStatuses.Count % 8 > 0 ? 1 : 0); } }
		/// <summary>
		/// The payload is address 2 + count 2 + byte count 1 + packed states, so 10 coils give 4 +
		/// 5 + 2 = 11.
		/// </summary>
		private int LevelBytesCount { get { return base.LevelBytesCount + 5 + StatusesSizeInBytes; } }
		protected override int Length { get { return LevelBytesCount; } }
		protected override void FillBytes(byte[] bytes)
		{
			int index = HeaderLength;
			bytes[index++] = (byte)(startingAddress >> 8);
			bytes[index++] = (byte)startingAddress;
			bytes[index++] = (byte)(coilStatuses.Count >> 8);
			bytes[index++] = (byte)coilStatuses.Count;
			bytes[index++] = (byte)StatusesSizeInBytes;
			for (int i = 0; i < coilStatuses.Count / 8; i++)
			{
				int bits = 0;
				for (int j = 0; j < 8; j++)
				{
					if (coilStatuses[i * 8 + j]) bits |= 1 << j;
				}
				bytes[index++] = (byte)bits;
			}
			if (coilStatuses.Count % 8 > 0)
			{
				int bits = 0;
				for (int i = 0; i < coilStatuses.Count % 8; i++)
				{
					// Count & ~7 is the first coil of the partial byte: with 10 coils, bits 0 and
					// 1 come from coils 8 and 9.
					if (coilStatuses[(coilStatuses.Count & ~0x07) + i]) bits |= 1 << i;
				}
				bytes[index] = (byte)bits;
			}
			FunctionCode = 0x0f;
			base.FillBytes(bytes);
		}
		public ushort StartingAddress { get { return startingAddress; } set { startingAddress = value; } }
		public List<bool> CoilStatuses { get { return coilStatuses; } }
		internal static bool TryParseLength(IList<byte> bytes, int startIndex, out int length)
		{
			length = 0;
			int index = startIndex;
			if (!TryParse(bytes, ref index, ref length, null)) return false;
			// The byte count sits at index + 4, after address and quantity, and must lie inside
			// the buffer before it is read.
			if (index + 4 >= bytes.Count) return false;
			length += (5 + bytes[index + 4]);
			return startIndex + length <= bytes.Count;
		}
		internal static bool TryParse(IList<byte> bytes, int startIndex, int length, ModbusRtuPacketBase target)
		{
			if (!TryParse(bytes, ref startIndex, ref length, target)) return false;
			WriteMultipleCoilsRequest packet = target as WriteMultipleCoilsRequest;
			if (packet == null) return false;
			if (packet.FunctionCode != 0x0f) return false;
			packet.startingAddress = (UInt16)((bytes[startIndex] << 8) + bytes[startIndex + 1]);
			int coilsNumber = (bytes[startIndex + 2] << 8) + bytes[startIndex + 3];
			// The byte count must match the coil count rounded up, so 10 coils need exactly 2.
			if (bytes[startIndex + 4] != coilsNumber / 8 + (coilsNumber % 8 > 0 ? 1 : 0)) return false;
			startIndex += 5;
			packet.coilStatuses.Clear();
			packet.coilStatuses.Capacity = coilsNumber;
			for (int i = 0; i < coilsNumber / 8; i++)
			{
				int bits = bytes[startIndex++];
				for (int j = 0; j < 8; j++)
				{
					// Lowest bit first, as FillBytes packs it: byte 0x05 yields true, false, true,
					// then five false.
					packet.coilStatuses.Add((bits & 0x01) > 0);
					bits >>= 1;
				}
			}
			if (coilsNumber % 8 > 0)
			{
				int bits = bytes[startIndex];
				for (int i = 0; i < coilsNumber % 8; i++)
				{
					packet.coilStatuses.Add((bits & 0x01) > 0);
					bits >>= 1;
				}
			}
			return true;
		}
	}
}
