/*
 * Round-trips every request and response type of the Modbus RTU packet classes. Each one is built
 * with sample fields, serialized with GetBytes, placed inside a larger buffer and parsed back from
 * an offset; the parsed packet must have the same type, length, address and bytes. Further cases
 * pin the byte layout of a known frame and check that a corrupted byte makes parsing fail.
 */
using System;
using System.Linq;
using MyLib.SerialIO.ModbusRtu;
using Xunit;

namespace RmsMeterControlPanel.Tests
{
    // Every request/response builds its frame and parses back into an equal packet.
    public class ModbusFrameTests
    {
        /// <summary>
        /// Ten flags do not fill whole bytes, so the coil packets also cover a partly used last
        /// byte.
        /// </summary>
        static readonly bool[] Flags = { true, false, true, true, false, false, true, false, true, true };

        /// <summary>
        /// Runs fill on the packet and returns it, so list properties can be filled within a single
        /// return expression.
        /// </summary>
        static T With<T>(T packet, Action<T> fill) { fill(packet); return packet; }

        /// <summary>
        /// Maps a test case name to a packet with sample fields. Address is left for the caller to
        /// set, and an unknown name throws.
        /// </summary>
        static ModbusRtuPacketBase Build(string kind)
        {
            switch (kind)
            {
                case "ReadCoilsRequest": return new ReadCoilsRequest { StartingAddress = 0x0013, Quantity = 10 };
                case "ReadHoldingRegistersRequest": return new ReadHoldingRegistersRequest { StartingAddress = 0x1234, Quantity = 3 };
                case "WriteSingleCoilRequest": return new WriteSingleCoilRequest { OutputAddress = 0x00AC, Value = true };
                case "WriteSingleRegisterRequest": return new WriteSingleRegisterRequest { OutputAddress = 1, Value = 0xBEEF };
                case "WriteMultipleCoilsRequest": return With(new WriteMultipleCoilsRequest { StartingAddress = 0x13 }, p => p.CoilStatuses.AddRange(Flags));
                case "WriteMultipleRegistersRequest": return With(new WriteMultipleRegistersRequest { StartingAddress = 1 }, p => p.Registers.AddRange(new ushort[] { 0x000A, 0x0102 }));
                case "ReadFileRecordRequest": return With(new ReadFileRecordRequest(), p => p.Segments.AddRange(new[] { new FileSegmentHeader(4, 1, 2), new FileSegmentHeader(3, 9, 2) }));
                case "WriteFileRecordRequest":
                    return With(new WriteFileRecordRequest(), p => p.Segments.AddRange(new[] {
                        new FileSegment(4, 7, new ushort[] { 0x06AF, 0x04BE, 0x100D }), new FileSegment(2, 72, new ushort[] { 0x1234 }) }));
                case "ReportSlaveIDRequest": return new ReportSlaveIDRequest();
                case "ReadCoilsResponse": return With(new ReadCoilsResponse(), p => p.CoilStatuses.AddRange(Flags));
                // Eight flags fill exactly one byte, the case without a partial byte.
                case "ReadDiscreteInputsResponse": return With(new ReadDiscreteInputsResponse(), p => p.CoilStatuses.AddRange(Flags.Take(8)));
                case "ReadHoldingRegistersResponse": return With(new ReadHoldingRegistersResponse(), p => p.Registers.AddRange(new ushort[] { 0x022B, 0, 0x0064 }));
                case "WriteSingleCoilResponse": return new WriteSingleCoilResponse { OutputAddress = 0x00AC, Value = false };
                case "WriteSingleRegisterResponse": return new WriteSingleRegisterResponse { OutputAddress = 1, Value = 3 };
                case "WriteMultipleCoilsResponse": return new WriteMultipleCoilsResponse { StartingAddress = 0x0013, Quantity = 10 };
                case "WriteMultipleRegistersResponse": return new WriteMultipleRegistersResponse { StartingAddress = 1, Quantity = 2 };
                case "ReadFileRecordResponse":
                    return With(new ReadFileRecordResponse(), p => p.Segments.AddRange(new[] { new ushort[] { 0x0DFE, 0x0020 }, new ushort[] { 0x33CD, 0x0040, 0xFFFF } }));
                case "WriteFileRecordResponse": return With(new WriteFileRecordResponse(), p => p.Segments.Add(new FileSegment(4, 7, new ushort[] { 0x06AF })));
                // 0x15 is the Modbus Write File Record function, and exception code 1 is Illegal
                // Function.
                case "ErrorResponse": return new ErrorResponse { NormalFunctionCode = 0x15, ExceptionCode = 1 };
            }
            throw new ArgumentException(kind);
        }

        /// <summary>
        /// Request and response types are registered separately, so each case loads only the set
        /// matching the packet's direction, chosen from its name suffix.
        /// </summary>
        static ModbusRtuParser Parser(bool requests)
        {
            var parser = new ModbusRtuParser();
            if (requests) parser.AddDefaultRequests();
            else parser.AddDefaultResponses();
            return parser;
        }

        [Theory]
        [InlineData("ReadCoilsRequest")]
        [InlineData("ReadHoldingRegistersRequest")]
        [InlineData("WriteSingleCoilRequest")]
        [InlineData("WriteSingleRegisterRequest")]
        [InlineData("WriteMultipleCoilsRequest")]
        [InlineData("WriteMultipleRegistersRequest")]
        [InlineData("ReadFileRecordRequest")]
        [InlineData("WriteFileRecordRequest")]
        [InlineData("ReportSlaveIDRequest")]
        [InlineData("ReadCoilsResponse")]
        [InlineData("ReadDiscreteInputsResponse")]
        [InlineData("ReadHoldingRegistersResponse")]
        [InlineData("WriteSingleCoilResponse")]
        [InlineData("WriteSingleRegisterResponse")]
        [InlineData("WriteMultipleCoilsResponse")]
        [InlineData("WriteMultipleRegistersResponse")]
        [InlineData("ReadFileRecordResponse")]
        [InlineData("WriteFileRecordResponse")]
        [InlineData("ErrorResponse")]
        public void BuiltFrameParsesBackIntoEqualPacket(string kind)
        {
            ModbusRtuPacketBase packet = Build(kind);
            // The address is set after the fields, so every kind is checked with the same slave
            // address.
            packet.Address = 0x11;
            byte[] frame = packet.GetBytes();
            // The frame sits between foreign bytes, as in a receive buffer.
            byte[] buffer = new byte[] { 0xFF, 0x00 }.Concat(frame).Concat(new byte[] { 0x55 }).ToArray();

            int length;
            ModbusRtuPacketBase parsed = Parser(kind.EndsWith("Request")).Parse(buffer, 2, out length);

            Assert.NotNull(parsed);
            Assert.IsType(packet.GetType(), parsed);
            // The reported length must cover only the frame, so the trailing 0x55 is not consumed.
            Assert.Equal(frame.Length, length);
            Assert.Equal(0x11, parsed.Address);
            // Rebuilding the parsed packet must give the same bytes, which checks every field and
            // the CRC in one comparison.
            Assert.Equal(frame, parsed.GetBytes());
        }

        [Fact]
        public void HoldingRegistersRequestIsTheStandardFrame()
        {
            // Modbus spec example: slave 1, read 10 registers from 0 -> 01 03 00 00 00 0A C5 CD.
            var request = new ReadHoldingRegistersRequest { Address = 1, StartingAddress = 0, Quantity = 10 };
            // The address comes first, then the function code, the big-endian starting address and
            // quantity, and the CRC low byte first.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, request.GetBytes());
        }

        [Theory]
        [InlineData("ReadHoldingRegistersRequest", 3)]  // a body byte changed
        [InlineData("ReadFileRecordResponse", -1)]      // the CRC high byte changed
        public void FrameWithBadCrcIsNotParsed(string kind, int corruptIndex)
        {
            byte[] frame = Build(kind).GetBytes();
            // A negative index counts from the end, so -1 hits the last byte, the CRC high byte,
            // since the CRC is sent low byte first. Flipping bit 0 of either chosen byte must make
            // the check fail.
            frame[corruptIndex < 0 ? frame.Length + corruptIndex : corruptIndex] ^= 0x01;

            int length;
            // A frame failing the CRC check gives null rather than an exception.
            Assert.Null(Parser(kind.EndsWith("Request")).Parse(frame, 0, out length));
        }
    }
}
