/*
 * A request with no body and function code 0x11. FillBytes only sets that code before the base
 * pass. Parsing accepts a packet whose length is what the base level counts, as long as its
 * function code is 0x11.
 */
using System;
using System.Collections.Generic;

namespace MyLib.SerialIO.ModbusRtu
{
    public sealed class ReportSlaveIDRequest : ModbusRtuPacketBase
    {
        #region Методы

        protected override void FillBytes(byte[] bytes)
        {
            this.FunctionCode = 0x11;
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

            // No body bytes are added; the packet needs only the length the base level reported.
            return (startIndex + length <= bytes.Count);
        }

        internal static new bool TryParse(IList<byte> bytes, int startIndex, int length, ModbusRtuPacketBase target)
        {
            if (!TryParse(bytes, ref startIndex, ref length, target))
                return false;

            ReportSlaveIDRequest parsedTarget = target as ReportSlaveIDRequest;
            if (parsedTarget == null)
                return false;

            return (parsedTarget.FunctionCode == 0x11);
        } 

        #endregion
    }
}
