using System;
using System.Collections.Generic;
using System.Linq;

namespace MyLib.SerialIO.ModbusRtu
{
    /// <summary>
    /// Предоставляет классу общие свойства и методы для экземпляра ответа на пакет запроса чтения флагов.
    /// </summary>
    public abstract class GenericReadBitsResponse : ModbusRtuPacketBase
    {
        /// <summary>
        /// Определяет код функции Modbus для данного пакета.
        /// Этот код требуется, чтобы пользовательское приложение могло сконструировать
        /// соответствующий экземпляр.
        /// </summary>
        protected abstract byte ProperFunctionCode { get; }

        private List<bool> coilStatuses = new List<bool>();
        /// <summary>
        /// Получает флаги из пакета.
        /// </summary>
        public List<bool> CoilStatuses { get { return coilStatuses; } }

        private int StatusesSizeInBytes
        {
            // Rounds up to whole bytes, e.g. 10 flags take 2 bytes.
            get { return coilStatuses.Count / 8 + (coilStatuses.Count % 8 > 0 ? 1 : 0); }
        }
        private int LevelBytesCount { get { return base.LevelBytesCount + 1 + StatusesSizeInBytes; } }
        /// <summary>
        /// Получает длину пакета. Переопределите константным свойством, если пакет имеет фиксированную
        /// длину (то есть является конечным в протоколе).
        /// </summary>
        protected override int Length { get { return LevelBytesCount; } }

        /// <summary>
        /// В массив байтов, определяющих пакет, добавляет байты, характерные именно для данного
        /// пакета.
        /// </summary>
        /// <param name="bytes">Массив байтов, в которые следует записать байты, определяющие пакет.</param>
        protected override void FillBytes(byte[] bytes)
        {
            int index = HeaderLength;
            bytes[index++] = (byte)StatusesSizeInBytes;
            for (int i = 0; i < coilStatuses.Count / 8; i++)
            {
                int b = 0;
                for (int j = 0; j < 8; j++)
                    if (coilStatuses[i * 8 + j])
                        b |= 1 << j;
                bytes[index++] = (byte)b;
            }
            if (this.coilStatuses.Count % 8 > 0)
            {
                int b = 0;
                for (int i = 0; i < coilStatuses.Count % 8; i++)
                    if (coilStatuses[(coilStatuses.Count & ~7) + i])
                        b |= 1 << i;
                bytes[index] = (byte)b;
            }
            FunctionCode = this.ProperFunctionCode;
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
            length += 1 + bytes[index];
            return startIndex + length <= bytes.Count;
        }
        internal static bool TryParse(IList<byte> bytes, int startIndex, int length, ModbusRtuPacketBase target)
        {
            if (!TryParse(bytes, ref startIndex, ref length, target))
                return false;
            GenericReadBitsResponse statusResponse = target as GenericReadBitsResponse;
            if (statusResponse == null) return false;
            if (statusResponse.FunctionCode != statusResponse.ProperFunctionCode) return false;

            int statusesLength = bytes[startIndex++];
            statusResponse.coilStatuses.Clear();
            // Every byte yields 8 flags, so padding bits become extra false entries; 10 flags sent
            // come back as 16.
            statusResponse.coilStatuses.Capacity = statusesLength * 8;
            for (int i = 0; i < statusesLength; i++)
            {
                int b = bytes[startIndex++];
                for (int j = 0; j < 8; j++)
                {
                    statusResponse.coilStatuses.Add((b & 1) != 0);
                    b >>= 1;
                }
            }
            return true;
        }
    }
}
