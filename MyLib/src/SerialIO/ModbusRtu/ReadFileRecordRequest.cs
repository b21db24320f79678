/*
 * Builds and parses a Modbus RTU read-file-record request with function code 0x14. After the
 * header comes a byte count, then 7 bytes per entry of Segments: a reference byte of 6, then
 * big-endian file number, record number and record length. TryParseLength sizes a frame from the
 * count byte. TryParse checks the CRC, code and layout, then replaces Segments. FileSegmentHeader
 * is a value type, built field by field.
 */
using System.Collections.Generic;
using System;
using System.Linq;
namespace MyLib.SerialIO.ModbusRtu
{
	public sealed class ReadFileRecordRequest : ModbusRtuPacketBase
	{
		private List<FileSegmentHeader> segments = new List<FileSegmentHeader>();
		public List<FileSegmentHeader> Segments { get { return segments; } }
		/// <summary>
		/// Two segments give 4 + 1 + 14 = 19 bytes.
		/// </summary>
		private int LevelBytesCount { get { return base.LevelBytesCount + 1 + segments.Count * 7; } }
		protected override int Length { get { return LevelBytesCount; } }
		protected override void FillBytes(byte[] bytes)
		{
			int index = HeaderLength;
			// The count is one byte, so it stays exact up to 36 segments (252 bytes).
			bytes[index++] = (byte)(segments.Count * 7);
			foreach (FileSegmentHeader segment in segments)
			{
				// Each sub-request opens with reference type 6; TryParse rejects any other value
				// there.
				bytes[index++] = 6;
				bytes[index++] = (byte)(segment.FileNumber >> 8);
				bytes[index++] = (byte)segment.FileNumber;
				bytes[index++] = (byte)(segment.RecordNumber >> 8);
				bytes[index++] = (byte)segment.RecordNumber;
				bytes[index++] = (byte)(segment.RecordLength >> 8);
				bytes[index++] = (byte)segment.RecordLength;
			}
			FunctionCode = 0x14;
			base.FillBytes(bytes);
		}
		internal static bool TryParseLength(IList<byte> bytes, int startIndex, out int length)
		{
			length = 0;
			int index = startIndex;
			if (!TryParse(bytes, ref index, ref length, null)) return false;
			if (index >= bytes.Count) return false;
			length += (1 + bytes[index]);
			return startIndex + length <= bytes.Count;
		}
		internal static bool TryParse(IList<byte> bytes, int startIndex, int length, ModbusRtuPacketBase target)
		{
			if (!TryParse(bytes, ref startIndex, ref length, target)) return false;
			ReadFileRecordRequest packet = target as ReadFileRecordRequest;
			if (packet == null) return false;
			if (packet.FunctionCode != 0x14) return false;
			int byteNum = bytes[startIndex++];
			// The count must be a multiple of 7: 14 gives two segments, 15 rejects the frame.
			if (byteNum % 7 > 0) return false;
			int segmentsCount = byteNum / 7;
			// Cleared before the loop, so a bad reference byte later returns false with Segments
			// partly filled.
			packet.segments.Clear();
			packet.segments.Capacity = segmentsCount;
			for (int i = 0; i < segmentsCount; i++)
			{
				if (bytes[startIndex++] != 6) return false;
				byte b1 = bytes[startIndex++];
				byte b2 = bytes[startIndex++];
				FileSegmentHeader segment;
				segment.FileNumber = (UInt16)((b1 << 8) + b2);
				b1 = bytes[startIndex++];
				b2 = bytes[startIndex++];
				segment.RecordNumber = (UInt16)((b1 << 8) + b2);
				b1 = bytes[startIndex++];
				b2 = bytes[startIndex++];
				segment.RecordLength = (UInt16)((b1 << 8) + b2);
				packet.segments.Add(segment);
			}
			return true;
		}
	}
}
