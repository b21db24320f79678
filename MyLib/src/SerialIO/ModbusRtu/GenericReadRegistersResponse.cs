/*
 * Builds and parses Modbus RTU read-registers responses. The layout is address, function code, a
 * byte count, big-endian 16-bit register values, then the CRC. FillBytes writes the count and
 * registers, sets the subclass's function code, and leaves the header and CRC to the base. Parsing
 * takes two steps: TryParseLength sizes the frame from its count byte, then TryParse checks the
 * CRC and function code and refills Registers. ReadInputRegistersResponse fixes the code at 0x04.
 */
using System.Collections.Generic;
using System;
using System.Linq;
namespace MyLib.SerialIO.ModbusRtu
{
	public abstract class GenericReadRegistersResponse : ModbusRtuPacketBase
	{
		/// <summary>
		/// Header 2 + CRC 2 + count byte + 2 per register: three registers give 4 + 1 + 6 = 11.
		/// </summary>
		private int LevelBytesCount { get { return base.LevelBytesCount + 1 + registers.Count * 2; } }
		protected override int Length { get { return LevelBytesCount; } }
		protected override void FillBytes(byte[] bytes)
		{
			int index = HeaderLength;
			bytes[index++] = (byte)(registers.Count * 2);
			foreach (UInt16 register in registers)
			{
				bytes[index++] = (byte)(register >> 8);
				bytes[index++] = (byte)register;
			}
			// Must precede base.FillBytes, which copies the code into byte 1 before computing the
			// CRC over it.
			FunctionCode = ProperFunctionCode;
			base.FillBytes(bytes);
		}
		private List<UInt16> registers = new List<UInt16>();
		public List<UInt16> Registers { get { return registers; } }
		protected abstract byte ProperFunctionCode { get; }
		internal static bool TryParseLength(IList<byte> bytes, int startIndex, out int length)
		{
			length = 0;
			int index = startIndex;
			if (!TryParse(bytes, ref index, ref length, null)) return false;
			if (index >= bytes.Count) return false;
			// The null-target call has moved index past address and function code and set length
			// to 4. The count byte then adds itself plus its value: a count of 6 gives 11.
			length += (1 + bytes[index]);
			return startIndex + length <= bytes.Count;
		}
		internal static bool TryParse(IList<byte> bytes, int startIndex, int length, ModbusRtuPacketBase target)
		{
			if (!TryParse(bytes, ref startIndex, ref length, target)) return false;
			GenericReadRegistersResponse packet = target as GenericReadRegistersResponse;
			if (packet == null) return false;
			if (packet.FunctionCode != packet.ProperFunctionCode) return false;
			int bytesCount = bytes[startIndex++];
			// Registers are two bytes each, so an odd count rejects the frame.
			if (bytesCount % 2 > 0) return false;
			int registersCount = bytesCount / 2;
			packet.registers.Clear();
			packet.registers.Capacity = registersCount;
			for (int i = 0; i < registersCount; i++) packet.registers.Add((UInt16)((bytes[startIndex++] << 8) + bytes[startIndex++]));
			return true;
		}
	}
	public sealed class ReadInputRegistersResponse : GenericReadRegistersResponse
	{
		protected override byte ProperFunctionCode { get { return 0x04; } }
	}
}
