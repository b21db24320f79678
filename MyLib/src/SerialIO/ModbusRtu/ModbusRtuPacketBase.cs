/*
 * Handles the part all Modbus RTU frames share: an address byte, a function code byte and a
 * trailing two-byte CRC stored low byte first. Subclasses write their payload from HeaderLength
 * onward and call FillBytes here last, because the CRC covers header and payload.
 */
using System.Collections.Generic;
using System;
namespace MyLib.SerialIO.ModbusRtu
{
	public class ModbusRtuPacketBase : PacketBase
	{
		protected int HeaderLength { get { return 2; } }
		protected int LevelBytesCount { get { return 4; } }
		protected override int Length { get { return LevelBytesCount; } }
		protected override void FillBytes(byte[] bytes)
		{
			bytes[0] = address;
			bytes[1] = functionCode;
			// crc add
			int crcIndex = bytes.Length - 2;
			// Seeded with 0xffff and run over every byte before the last two.
			UInt16 crc = ModbusRtuTools.Crc.Calc(bytes, 0, crcIndex, 0xffff);
			bytes[crcIndex] = (byte)crc;
			bytes[crcIndex + 1] = (byte)(crc >> 8);
		}
		private byte address;
		public byte Address { get { return address; } set { address = value; } }
		private byte functionCode;
		protected internal byte FunctionCode { get { return functionCode; } protected set { functionCode = value; } }
		/// <summary>
		/// A null target only counts header and CRC (index +2, length +4) so callers can size a
		/// frame. Otherwise it checks the CRC over length bytes, reads the header, and leaves
		/// length as the payload size, so an 11-byte frame leaves 7.
		/// </summary>
		protected static bool TryParse(IList<byte> bytes, ref int startIndex, ref int length, ModbusRtuPacketBase target)
		{
			if (target == null)
			{
				startIndex += 2;
				length += 4;
				return true;
			}
			// crc check
			UInt16 crc = ModbusRtuTools.Crc.Calc(bytes, startIndex, length - 2, 0xffff);
			if (bytes[startIndex + length - 2] != (byte)crc || bytes[startIndex + length - 1] != (byte)(crc >> 8))
			{
				return false;
			}
			target.address = bytes[startIndex++];
			target.functionCode = bytes[startIndex++];
			length -= 4;
			return true;
		}
	}
}
