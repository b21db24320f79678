/*
 * Builds and parses a response with function code 0x14 that carries file-record segments. After
 * the header, the body starts with one byte giving the total size of all segments. Each segment
 * then takes a length byte equal to 1 + 2n, the reference type 6, and n big-endian 16-bit values.
 * For example, segments [0x1234] and [1, 2] give 03 06 12 34 05 06 00 01 00 02, with a total of
 * 10. TryParseLength reads the total byte to size the packet, and TryParse rebuilds Segments from
 * it.
 */
using System;
using System.Collections.Generic;

namespace MyLib.SerialIO.ModbusRtu
{
    public sealed class ReadFileRecordResponse : ModbusRtuPacketBase
    {
        #region Поля

        /// <summary>
        /// Callers fill this list directly, and the getter returns the same instance. Any change
        /// made to it appears in the next FillBytes.
        /// </summary>
        private List<IList<UInt16>> segments = new List<IList<ushort>>();
        public List<IList<UInt16>> Segments
        {
            // Any modifications made to the collection influence parameter targeted for output.
            get { return this.segments; }
        } 

        private int LevelBytesCount
        {
            get
            {
                // One byte for the total, plus for each segment a length byte, a type byte and two
                // bytes per value: [1,2] adds 6.
                int result = 1;
                foreach (var segment in this.segments)
                    result += 2 + segment.Count * 2;
                return base.LevelBytesCount + result;
            }
        }

        protected override int Length
        {
            get { return LevelBytesCount; }
        } 
        
        #endregion

        #region Методы

        protected override void FillBytes(byte[] bytes)
        {
            int countIndex, currentIndex = this.HeaderLength;
            // The total byte's position is reserved here and filled only after the loop, once the
            // sum is known.
            countIndex = currentIndex++;

            int byteCount = 0;
            foreach (var segment in this.segments)
            {
                byteCount += 2 + segment.Count * 2;
                // The length byte counts the type byte and the data but not itself: two values
                // give 5.
                bytes[currentIndex++] = (byte)(1 + segment.Count * 2);
                bytes[currentIndex++] = 6;
                foreach (var value in segment)
                {
                    bytes[currentIndex++] = (byte)(value >> 8);
                    bytes[currentIndex++] = (byte)value;
                }
            }
            bytes[countIndex] = (byte)byteCount;

            this.FunctionCode = 0x14;
            base.FillBytes(bytes);
        }

        #endregion


        #region Парсинг

        internal static new bool TryParseLength(IList<byte> bytes, int startIndex, out int length)
        {
            length = 0;
            int byteIndex = startIndex;
            if (!TryParse(bytes, ref byteIndex, ref length, null))
                return false;

            // The total byte must be in the buffer before it can be read.
            if (byteIndex >= bytes.Count)
                return false;
            // The packet is one byte for the total plus the total itself.
            length += (1 + bytes[byteIndex]);

            return (startIndex + length <= bytes.Count);
        }

        internal static new bool TryParse(IList<byte> bytes, int startIndex, int length, ModbusRtuPacketBase target)
        {
            if (!TryParse(bytes, ref startIndex, ref length, target))
                return false;

            ReadFileRecordResponse parsedTarget = target as ReadFileRecordResponse;
            if (parsedTarget == null)
                return false;

            if (parsedTarget.FunctionCode != 0x14)
                return false;

            int remainingByteCount = bytes[startIndex++];
            // Earlier contents are dropped first. A false return below can leave the list partly
            // rebuilt.
            parsedTarget.segments.Clear();
            while (remainingByteCount > 0)
            {
                int byteInCurrentSegmentCount = 1 + bytes[startIndex++];
                // The segment length byte must be odd, so that 1 + that byte is even. A length
                // byte of 5 gives 6 bytes, which is 2 values.
                if (byteInCurrentSegmentCount % 2 != 0)
                    return false;
                remainingByteCount -= byteInCurrentSegmentCount;
                // A segment running past the declared total makes the packet invalid.
                if (remainingByteCount < 0)
                    return false;
                if (bytes[startIndex++] != 6)
                    return false;

                // Two of the counted bytes are the length and type bytes, which leaves (6 - 2) / 2
                // = 2 values in the example.
                int valueCount = (byteInCurrentSegmentCount - 2) / 2;
                UInt16[] segment = new UInt16[valueCount];
                for (int i = 0; i < valueCount; i++)
                {
                    byte valueH = bytes[startIndex++];
                    byte valueL = bytes[startIndex++];
                    segment[i] = (UInt16)((valueH << 8) + valueL);
                }
                parsedTarget.segments.Add(segment);
            }

            return true;
        } 

        #endregion
    }
}
