/*
 * Builds and parses a packet with function code 0x05 that writes one coil. After the header, the
 * body is four bytes: the output address in big-endian order, then 0xFF 0x00 for on or 0x00 0x00
 * for off. FillBytes writes the body starting at HeaderLength and then passes on to the base
 * class. TryParseLength adds the four body bytes to the length the base level reports. TryParse
 * reads the base part first and then checks and decodes the body from the index that step leaves.
 */
using System;
using System.Collections.Generic;

namespace MyLib.SerialIO.ModbusRtu
{
    public class GenericWriteSingleCoil : ModbusRtuPacketBase
    {
        private ushort outputAddress;
        /// <summary>
        /// Адрес записываемого бита.
        /// </summary>
        public ushort OutputAddress
        {
            get { return this.outputAddress; }
            set { this.outputAddress = value; }
        }

        private bool value;
        /// <summary>
        /// Записываемое значение.
        /// </summary>
        public bool Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// Adds the four body bytes to the base-level count. Length uses this total to size the
        /// packet.
        /// </summary>
        private int LevelBytesCount
        {
            get { return base.LevelBytesCount + 4; }
        }

        protected override int Length
        {
            get { return LevelBytesCount; }
        }

        protected override void FillBytes(byte[] bytes)
        {
            int byteIndex = this.HeaderLength;
            bytes[byteIndex++] = (byte)(this.outputAddress >> 8);
            bytes[byteIndex++] = (byte)this.outputAddress;
            // Only two encodings are produced: true becomes 0xFF 0x00 and false becomes 0x00 0x00.
            bytes[byteIndex++] = (byte)(this.value ? 0xFF : 0x00);
            bytes[byteIndex] = 0x00;
            // The function code is assigned on every fill, so callers never set it themselves.
            this.FunctionCode = 0x05;
            base.FillBytes(bytes);
        }


        #region Парсинг

        internal static bool TryParseLength(IList<byte> bytes, int startIndex, out int length)
        {
            length = 0;
            int byteIndex = startIndex;

            // This is the base-level parse with no target; on success, length holds the byte count
            // the base level accounts for.
            if (!TryParse(bytes, ref byteIndex, ref length, null))
                return false;

            length += 4;

            // Returns false when the buffer does not yet hold the whole packet, for example while
            // bytes are still arriving.
            return (startIndex + length <= bytes.Count);
        }

        internal static bool TryParse(IList<byte> bytes, int startIndex, int length, ModbusRtuPacketBase target)
        {
            if (!TryParse(bytes, ref startIndex, ref length, target))
                return false;

            GenericWriteSingleCoil parsedTarget = target as GenericWriteSingleCoil;
            if (parsedTarget == null)
                return false;

            // Rejects any value pair other than 0xFF 0x00 or 0x00 0x00. An unrecognised function
            // code is also rejected, so a parse fails instead of guessing.
            if (parsedTarget.FunctionCode != 0x05
                || (bytes[startIndex + 2] != 0x00 && bytes[startIndex + 2] != 0xFF)
                || bytes[startIndex + 3] != 0x00)
            {
                return false;
            }

            // The address is big-endian: bytes 0x00 0x13 give 19.
            parsedTarget.outputAddress = (UInt16)((bytes[startIndex] << 8) + bytes[startIndex + 1]);
            parsedTarget.value = (bytes[startIndex + 2] != 0x00);

            return true;
        } 

        #endregion
    }
}
