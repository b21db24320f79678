/*
 * Computes a 16-bit CRC with a lookup table, shifting right, so bits are taken least significant
 * first. The constructor runs eight shift-and-xor steps with the given polynomial for each of the
 * 256 byte values. It stores each result as a low and a high byte. Calc then folds in one data
 * byte per table lookup.
 */
using System;
using System.Collections.Generic;

namespace MyLib
{
    /// <summary>
    /// 16-битный CRC.
    /// </summary>
    public class Crc16
    {
        /// <summary>
        /// Таблица crc.
        /// </summary>
        private byte[,] table;

        public Crc16(UInt16 poly)
        {
            table = new byte[256, 2];
            for (int i = 0; i < 256; i++)
            {
                int temp = i;
                for (int j = 0; j < 8; j++)
                {
                    if ((temp & 0x0001) > 0)
                        temp = (temp >> 1) ^ poly;
                    else
                        temp >>= 1;
                }
                table[i, 0] = (byte)temp;
                table[i, 1] = (byte)(temp >> 8);
            }
        }

        #region Методы

        /// <summary>
        /// There is no bounds check, so bytes must hold indexes start through start+count-1. With
        /// count zero, initValue is returned unchanged.
        /// </summary>
        public UInt16 Calc(IList<Byte> bytes, int start, int count, UInt16 initValue)
        {
            int crcL = initValue & 0x00FF;
            int crcH = initValue >> 8;

            for (int i = 0; i < count; i++)
            {
                int tableIndex = crcL ^ bytes[start + i];
                // The new low byte is the old high byte xored with the table's low byte, and the
                // new high byte is the table's high byte. Together this is a right shift by eight
                // xored with the table entry.
                crcL = crcH ^ table[tableIndex, 0];
                crcH = table[tableIndex, 1];
            }

            return (ushort)(crcL + (crcH << 0x8));
        } 

        #endregion
    }
}
