/*
 * Base for read requests whose body is a two-byte big-endian starting address followed by a
 * two-byte big-endian quantity; subclasses supply only the function code. The static parse methods
 * first size a packet, then fill a template from the bytes.
 */
using System.Collections.Generic;

namespace MyLib.SerialIO.ModbusRtu
{
    public abstract class GenericReadRequest : ModbusRtuPacketBase
    {
        private ushort startingAddress;
        private ushort quantity;

        protected abstract byte ProperFunctionCode { get; }

        public ushort StartingAddress { get { return startingAddress; } set { startingAddress = value; } }

        public ushort Quantity { get { return quantity; } set { quantity = value; } }

        private int LevelBytesCount { get { return base.LevelBytesCount + 4; } }

        protected override int Length { get { return LevelBytesCount; } }

        protected override void FillBytes(byte[] bytes)
        {
            int index = HeaderLength;

            // Address 0x0013 and quantity 0x0025 produce bytes 00 13 00 25, high byte first.
            bytes[index++] = (byte)(this.startingAddress >> 8);
            bytes[index++] = (byte)this.startingAddress;

            bytes[index++] = (byte)(this.quantity >> 8);
            bytes[index] = (byte)this.quantity;

            // Set here so the subclass's code is in place before base.FillBytes runs, whatever the
            // caller assigned earlier.
            this.FunctionCode = this.ProperFunctionCode;

            base.FillBytes(bytes);
        }

        public static bool TryParseLength(IList<byte> bytes, int startIndex, out int length)
        {
            length = 0;

            int index = startIndex;
            if (!ModbusRtuPacketBase.TryParse(bytes, ref index, ref length, null))
                return false;

            // Adds the four body bytes to the length the base parse measured; returns false when
            // the buffer holds fewer than startIndex + length bytes.
            length += 4;

            return startIndex + length <= bytes.Count;
        }

        internal static bool TryParse(IList<byte> bytes, int startIndex, int length, ModbusRtuPacketBase target)
        {
            // The base call moves startIndex by ref, and the body fields are read from where it
            // leaves it.
            if (!ModbusRtuPacketBase.TryParse(bytes, ref startIndex, ref length, target))
                return false;

            GenericReadRequest packet = target as GenericReadRequest;
            if (packet == null)
                return false;

            // Rejects bytes that carry a different function code, so each subclass accepts only
            // its own requests.
            if (packet.FunctionCode != packet.ProperFunctionCode)
                return false;

            packet.StartingAddress = (ushort)((bytes[startIndex] << 8) + bytes[startIndex + 1]);

            packet.Quantity = (ushort)((bytes[startIndex + 2] << 8) + bytes[startIndex + 3]);

            return true;
        }
    }
}
