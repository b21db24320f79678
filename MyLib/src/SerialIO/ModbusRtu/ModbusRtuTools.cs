/*
 * Holds a shared Crc16 instance and converts 16-bit register lists to byte arrays and back, low
 * byte first, so register 0x1234 becomes bytes 0x34, 0x12.
 */
using System;
using System.Collections.Generic;

namespace MyLib.SerialIO.ModbusRtu
{
	/// <summary>
	/// Contains extensions for work with modbus devices
	/// </summary>
	public static class ModbusRtuTools
	{
		/// <summary>
		/// Gets shared instance of Crc16.
		/// </summary>
		public static readonly Crc16 Crc = new Crc16(0xA001);


		public static byte[] RegistersFileToBytes(IList<ushort> regs)
		{
			byte[] bytes = new byte[regs.Count * 2];
			for (int i = 0; i < regs.Count; i++)
			{
				bytes[i * 2] = (byte)regs[i];
				bytes[i * 2 + 1] = (byte)(regs[i] >> 8);
			}
			return bytes;
		}
		
		public static ushort[] BytesToRegistersFile(IList<byte> bytes)
		{
			// An odd byte count cannot form whole registers and throws ArgumentException; an empty
			// list yields an empty array.
			if (bytes.Count % 2 != 0) throw new ArgumentException();
			ushort[] regs = new ushort[bytes.Count / 2];
			for (int i = 0; i < regs.Length; i++)
			{
				regs[i] = (ushort)(bytes[i * 2] + (bytes[i * 2 + 1] << 8));
			}
			return regs;
		}
	}
}
