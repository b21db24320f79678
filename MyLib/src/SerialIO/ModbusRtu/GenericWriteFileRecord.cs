/*
 * Builds and parses Modbus RTU packets with function code 0x15 that carry file segments, each
 * holding a file number, a record number and big-endian 16-bit register values. Length and
 * FillBytes use the same per-segment size, so the byte count that is written matches the packet
 * length. TryParseLength reads that byte count to find the full packet size, and TryParse then
 * rebuilds Segments, rejecting a wrong function code, a reference type other than 6, or segments
 * that overrun the count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MyLib.SerialIO.ModbusRtu
{
	/// <summary>
	/// Предоставляет классу общие свойства и методы для экземпляра запроса или ответа
	/// на запись в файл.
	/// </summary>
	public class GenericWriteFileRecord : ModbusRtuPacketBase
	{
		private List<FileSegment> segments = new List<FileSegment>();
		/// <summary>
		/// Получает список отрезков.
		/// </summary>
		public List<FileSegment> Segments { get { return segments; } }

		private int LevelBytesCount
		{
			get
			{
				int lbc = 1;
				// Each segment takes 7 bytes (reference type, then file, record and register count
				// at two bytes each) plus 2 per register; one segment of 3 registers gives 1 + 13
				// = 14 bytes above the base count.
				foreach (FileSegment segment in segments)
					lbc += 7 + segment.Data.Count * 2;
				return base.LevelBytesCount + lbc;
			}
		}
		protected override int Length { get { return LevelBytesCount; } }

		protected override void FillBytes(byte[] bytes)
		{
			int startIndex = this.HeaderLength;
			// The byte-count slot is reserved first and filled after the loop, once totalLength is
			// known.
			int countIndex = startIndex++;
			int totalLength = 0;
			foreach (FileSegment segment in segments)
			{
				totalLength += 7 + segment.Data.Count * 2;
				bytes[startIndex++] = 6;
				bytes[startIndex++] = (byte)(segment.FileNumber >> 8);
				bytes[startIndex++] = (byte)(segment.FileNumber);
				bytes[startIndex++] = (byte)(segment.RecordNumber >> 8);
				bytes[startIndex++] = (byte)(segment.RecordNumber);
				bytes[startIndex++] = (byte)(segment.Data.Count >> 8);
				bytes[startIndex++] = (byte)(segment.Data.Count);
				foreach (ushort val in segment.Data)
				{
					bytes[startIndex++] = (byte)(val >> 8);
					bytes[startIndex++] = (byte)(val);
				}
			}
			bytes[countIndex] = (byte)totalLength;

			FunctionCode = 0x15;
			base.FillBytes(bytes);
		}

		internal static bool TryParseLength(IList<byte> bytes, int startIndex, out int length)
		{
			length = 0;
			int index = startIndex;
			if (!TryParse(bytes, ref index, ref length, null))
				return false;
			if (index >= bytes.Count)
				return false;
			// After the base parse, index points at the byte count; the packet adds that many
			// bytes plus the count byte itself.
			length += 1 + bytes[index];
			return startIndex + length <= bytes.Count;
		}
		internal static bool TryParse(IList<byte> bytes, int startIndex, int length, ModbusRtuPacketBase target)
		{
			if (!TryParse(bytes, ref startIndex, ref length, target))
				return false;
			GenericWriteFileRecord writeMultipleRefs = target as GenericWriteFileRecord;
			if (writeMultipleRefs == null) return false;
			if (writeMultipleRefs.FunctionCode != 0x15) return false;
			
			int totalLength = bytes[startIndex++];
			// Segments from an earlier parse are replaced.
			writeMultipleRefs.segments.Clear();
			while (totalLength > 0)
			{
				if (totalLength < 7) return false;
				if (bytes[startIndex++] != 6)
					return false;
				byte b1, b2;

				FileSegment segment = new FileSegment();
				b1 = bytes[startIndex++];
				b2 = bytes[startIndex++];
				segment.FileNumber = (ushort)((b1 << 8) + b2);
				b1 = bytes[startIndex++];
				b2 = bytes[startIndex++];
				segment.RecordNumber = (ushort)((b1 << 8) + b2);
				b1 = bytes[startIndex++];
				b2 = bytes[startIndex++];
				int registerCount = (b1 << 8) + b2;
				// For a byte count of 11 and one segment of 2 registers, 11 - (7 + 4) = 0 ends the
				// loop; a register count too large for the remaining bytes drives this below zero
				// and fails.
				totalLength -= 7 + registerCount * 2;
				if (totalLength < 0) return false;
				ushort[] data = new ushort[registerCount];
				for (int i = 0; i < registerCount; i++)
				{
					b1 = bytes[startIndex++];
					b2 = bytes[startIndex++];
					data[i] = (ushort)((b1 << 8) + b2);
				}
				segment.Data = data;
				writeMultipleRefs.segments.Add(segment);
			}

			return true;
		}
	}
}
