/*
 * A mutable value type that groups a file number, a record number and a record length. Each is a
 * 16-bit unsigned field, set through the constructor or directly.
 */
using System;

namespace MyLib.SerialIO.ModbusRtu
{
    public struct FileSegmentHeader
    {
        public UInt16 FileNumber;
        public UInt16 RecordNumber;
        public UInt16 RecordLength;

        public FileSegmentHeader(UInt16 fileNumber, UInt16 recordNumber, UInt16 recordLength)
        {
            this.FileNumber = fileNumber;
            this.RecordNumber = recordNumber;
            this.RecordLength = recordLength;
        }
    }
}
