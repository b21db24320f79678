/*
 * Builds and parses a request with function code 16 that writes a run of registers. After the
 * header, the body is the starting address (2 bytes), the register count (2 bytes), a byte count
 * equal to twice that, and each register in big-endian order. For example, address 0x0010 with
 * registers 0x000A and 0x0102 gives 00 10 00 02 04 00 0A 01 02. TryParseLength uses the byte count
 * at body offset 4 to size the packet. TryParse checks that count against the register count
 * before reading the values.
 */
using System;
using System.Collections.Generic;

namespace MyLib.SerialIO.ModbusRtu
{
    public sealed class WriteMultipleRegistersRequest : ModbusRtuPacketBase
    {
        private ushort startingAddress;
        /// <summary>
        /// Адрес первого заменяемого регистра.
        /// </summary>
        public ushort StartingAddress
        {
            get { return this.startingAddress; }
            set { this.startingAddress = value; }
        }

        /// <summary>
        /// Callers fill this list directly. Parsing clears it and refills it.
        /// </summary>
        private List<ushort> registers = new List<ushort>();
        /// <summary>
        /// Записываемые в регистры значения. Заполняется независимо от заданного StartingAddress.
        /// </summary>
        public List<ushort> Registers
        {
            get { return this.registers; }
        }

        private int LevelBytesCount
        {
            // Five fixed body bytes plus two per register.
            get { return base.LevelBytesCount + 5 + registers.Count * 2; }
        }

        protected override int Length
        {
            get { return LevelBytesCount; }
        }

        protected override void FillBytes(byte[] bytes)
        {
            int byteIndex = this.HeaderLength;
            bytes[byteIndex++] = (byte)(this.startingAddress >> 8);
            bytes[byteIndex++] = (byte)this.startingAddress;
            bytes[byteIndex++] = (byte)(this.registers.Count >> 8);
            bytes[byteIndex++] = (byte)this.registers.Count;
            // The byte count is a single byte, twice the number of registers.
            bytes[byteIndex++] = (byte)(this.registers.Count * 2);

            foreach (UInt16 data in this.registers)
            {
                bytes[byteIndex++] = (byte)(data >> 8);
                bytes[byteIndex++] = (byte)data;
            }

            this.FunctionCode = 16;
            base.FillBytes(bytes);
        }


        #region Парсинг

        internal static new bool TryParseLength(IList<byte> bytes, int startIndex, out int length)
        {
            length = 0;
            int byteIndex = startIndex;
            if (!TryParse(bytes, ref byteIndex, ref length, null))
                return false;

            // The byte-count field at body offset 4 must be present before the length can be
            // computed.
            if (byteIndex + 4 >= bytes.Count)
                return false;
            length += (5 + bytes[byteIndex + 4]);

            return (startIndex + length <= bytes.Count);
        }

        internal static new bool TryParse(IList<byte> bytes, int startIndex, int length, ModbusRtuPacketBase target)
        {
            if (!TryParse(bytes, ref startIndex, ref length, target))
                return false;

            WriteMultipleRegistersRequest parsedTarget = target as WriteMultipleRegistersRequest;
            if (parsedTarget == null)
                return false;

            if (parsedTarget.FunctionCode != 16)
                return false;

            parsedTarget.startingAddress = (UInt16)((bytes[startIndex] << 8) + bytes[startIndex + 1]);
            int numberOfRegisters = (bytes[startIndex + 2] << 8) + bytes[startIndex + 3];
            // Three registers need a byte count of 6. startingAddress has already been overwritten
            // if this check fails.
            if (bytes[startIndex + 4] != numberOfRegisters * 2)
                return false;

            startIndex += 5;
            parsedTarget.registers.Clear();
            // Sets capacity to the register count so the list is sized once before it is filled.
            parsedTarget.registers.Capacity = numberOfRegisters;
            for (int i = 0; i < numberOfRegisters; i++)
            {
                byte regH = bytes[startIndex++];
                byte regL = bytes[startIndex++];
                parsedTarget.registers.Add((ushort)((regH << 8) + regL));
            }

            return true;
        } 

        #endregion
    }
}
