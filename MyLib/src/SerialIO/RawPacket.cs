using System.Collections.Generic;
using System.Linq;

namespace MyLib.SerialIO
{
    /// <summary>
    /// Позволяет выполнять операции с "сырыми" пакетами данных.
    /// Только для неразборчивого режима!
    /// Неразборчивый режим - значит используются парсеры без реального разбора пакетов.
    /// </summary>
    public class RawPacket : BinaryPacket
    {
        byte[] bytes;

        /// <summary>
        /// Создает экземпляр "сырого" пакета данных в соответствии с переданными байтами.
        /// </summary>
        /// <param name="bytes">Перечень байтов, который попадёт в экземпляр.</param>
        public RawPacket(IEnumerable<byte> bytes)
        {
            this.bytes = bytes.ToArray();
        }

        /// <summary>
        /// Получает список байтов, которые хранятся в классе типа BinaryPacket с целью их отсылки в передающий порт.
        /// </summary>
        /// <returns>Список байтов, которые хранятся в классе типа BinaryPacket с целью их отсылки в передающий порт.</returns>
        protected internal override byte[] GetBytes()
        {
            return bytes;
        }

        /// <summary>
        /// Попавшие в аргумент байты помещает в экземпляр, а их длину возвращает.
        /// </summary>
        /// <param name="bytes">Список байтов, значения которых требуется передать в экземпляр "сырого" пакета.</param>
        /// <param name="startIndex">Индекс первого байта для копирования.</param>
        /// <param name="length">Возвращает количество байтов, скопированных в экземпляр
        /// "сырого" пакета.</param>
        /// <returns>Экземпляр "сырого" пакета, которому переданы все байты из списка.</returns>
        public static RawPacket TryParse(IList<byte> bytes, int startIndex, out int length)
        {
            // Takes every byte from startIndex to the end of the buffer, so the parse consumes the
            // whole buffer; an empty tail gives an empty packet with length 0.
            byte[] retVal = new byte[bytes.Count - startIndex];
            for (int i = startIndex; i < bytes.Count; i++)
                retVal[i - startIndex] = bytes[i];
            length = retVal.Length;
            return new RawPacket(retVal);
        }
    }
}
