using System;
using System.Collections.Generic;

namespace MyLib.SerialIO.ModbusRtu
{
	/// <summary>
	/// Represents continuous segment of file to read by ReadFileRecordRequest.
	/// </summary>
	public class FileSegment
	{
		/// <summary>
		/// File number
		/// </summary>
		public ushort FileNumber { get; set; }
		
		/// <summary>
		/// Record index in file
		/// </summary>
		public ushort RecordNumber { get; set; }

		private IList<ushort> data = null;
		/// <summary>
		/// List of record values
		/// </summary>
		public IList<ushort> Data
		{
			get { return data; }
			set
			{
				// The property rejects null, though the constructors can still leave data null.
				if (value == null) throw new ArgumentNullException();
				data = value;
			}
		}
		
		public FileSegment() {}
		
		public FileSegment(bool initData)
		{
			// Without initData, Data stays null until assigned.
			if (initData) data = new List<ushort>();
		}
		
		public FileSegment(
			ushort fileNumber,
			ushort recordNumber,
			IList<ushort> data)
		{
			FileNumber = fileNumber;
			RecordNumber = recordNumber;
			this.data = data;
		}
	}
}
