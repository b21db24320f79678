/*
 * Reads and writes meter "pages" over Modbus RTU as file records: the page number is the file
 * number, and data is addressed in 16-bit registers, so byte offsets and lengths must be even. The
 * private ReadPage and WritePage each do one transaction, turn transport errors into
 * MeterHelperException and check that the reply matches the request. The public overloads wrap
 * them and, depending on generateExceptions, either rethrow as MeterHelperException or report
 * failure by returning null or false.
 */
using System;
using MyLib.SerialIO.ModbusRtu;
using MyLib.SerialIO;
using MyLib;

namespace LanvaDor.Common
{
	// Класс-помощник для счетчиков
	public class MeterHelper : ModbusRtuSerialHelper
	{
		public MeterHelper()
		{
			var parser = new ModbusRtuParser();
			parser.AddDefaultResponses();
			// The parser's Parse is the only default receive parser, so replies are decoded with
			// the responses registered by AddDefaultResponses.
			this.DefaultParsersToRecv = new BinaryPacketParser[] { parser.Parse };
		}

		// Читает страницу фиксированной длины (т. е. производит транзакцию)
		private byte[] ReadPage(ushort pageNumber, int startByteIndex, int bytesCount)
		{
			if (startByteIndex < 0 || bytesCount < 0)	throw new ArgumentOutOfRangeException();
			if (startByteIndex % 2 != 0 || bytesCount % 2 != 0)	throw new ArgumentException();
			// Bytes map to registers at two per register; for example, startByteIndex 10 and
			// bytesCount 6 give record 5 and a count of 3.
			ushort recordNumber = (ushort)(startByteIndex / 2);
			ushort recordsCount = (ushort)(bytesCount / 2);
			var request = new ReadFileRecordRequest();
			request.Segments.Add(new FileSegmentHeader(pageNumber, recordNumber, recordsCount));
			ReadFileRecordResponse response;
			try
			{
				response = (ReadFileRecordResponse)this.Transaction(request, typeof(ReadFileRecordResponse));
			}
			catch (ModbusRtuSerialHelperException ex)
			{
				throw new MeterHelperException("Ошибка при чтении страницы с сообщением: " + ex.Message);
			}

			// A reply with more than one segment, or with fewer or more registers than requested,
			// is rejected rather than returned partially.
			if (response.Segments.Count != 1 || response.Segments[0].Count != recordsCount)
			{
				throw new MeterHelperException("Ошибка длины в прочитанной странице.");
			}

			return ModbusRtuTools.RegistersFileToBytes(response.Segments[0]);
		}

		// Перегрузка метода-помощника, который умеет не кидать никаких исключений
		public byte[] ReadPage(ushort pageNumber, int startByteIndex, int bytesCount, bool generateExceptions)
		{
			try
			{
				return this.ReadPage(pageNumber, startByteIndex, bytesCount);
			}
			catch (MeterHelperException)
			{
				// When generateExceptions is false, both catch blocks fall through to return null.
				if (generateExceptions)
				{
					throw;
				}
			}
			catch
			{
				// Any other exception, such as the argument checks above, is replaced by a generic
				// MeterHelperException, so its original type and message are lost.
				if (generateExceptions)
				{
					throw new MeterHelperException("Неизвестная ошибка при чтении страницы.");
				}
			}

			return null;
		}

		// Перегрузка с тремя параметрами
		public byte[] ReadPage(ushort pageNumber, int bytesCount, bool generateExceptions)
		{
			// Reads from the start of the page.
			return this.ReadPage(pageNumber, 0, bytesCount, generateExceptions);
		}
		



		// Пишет страницу фиксированной длины (т. е. производит транзакцию)
		private void WritePage(ushort pageNumber, int startByteIndex, byte[] bytes)
		{
			if (startByteIndex < 0)
			{
				throw new ArgumentOutOfRangeException();
			}

			if (bytes == null)
			{
				throw new ArgumentNullException();
			}

			if (startByteIndex % 2 != 0 || bytes.Length % 2 != 0)
			{
				throw new ArgumentException();
			}

			var request = new WriteFileRecordRequest();
			var seg = new FileSegment(pageNumber, (ushort)(startByteIndex / 2), ModbusRtuTools.BytesToRegistersFile(bytes));
			request.Segments.Add(seg);
			WriteFileRecordResponse response;
			try
			{
				response = (WriteFileRecordResponse)this.Transaction(request, typeof(WriteFileRecordResponse));
			}
			catch (ModbusRtuSerialHelperException ex)
			{
				throw new MeterHelperException("Ошибка при записи страницы с сообщением: " + ex.Message);
			}

			// The write confirmation must echo the request exactly: the same file number, record
			// number, register count and register data.
			if (response.Segments.Count != 1 || response.Segments[0].FileNumber != pageNumber || response.Segments[0].RecordNumber != seg.RecordNumber ||
				response.Segments[0].Data.Count != seg.Data.Count || !ListTools.Equals(response.Segments[0].Data, 0, seg.Data, 0, seg.Data.Count))
			{
				throw new MeterHelperException("Ошибка в подтверждении о записи страницы.");
			}
		}

		// Перегрузка метода-помощника, который умеет не кидать никаких исключений
		public bool WritePage(ushort pageNumber, int startByteIndex, byte[] bytes, bool generateExceptions)
		{
			try
			{
				this.WritePage(pageNumber, startByteIndex, bytes);

				return true;
			}
			catch (MeterHelperException)
			{
				if (generateExceptions)
				{
					throw;
				}
			}
			catch
			{
				if (generateExceptions)
				{
					throw new MeterHelperException("Неизвестная ошибка при записи страницы.");
				}
			}

			return false;
		}

		// Перегрузка с тремя параметрами
		public bool WritePage(ushort pageNumber, byte[] bytes, bool generateExceptions)
		{
			// Writes from the start of the page.
			return this.WritePage(pageNumber, 0, bytes, generateExceptions);
		}
	}

	// Исключение обработки данных помощником
	public class MeterHelperException : Exception
	{
		public MeterHelperException(string message) : base(message) { }
	}
}
