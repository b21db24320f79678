// RmsMeterDevice: a plain stand-in for the Е854ЭЛ RMS meter, used for tests and for trying the
// control panel by hand. It is NOT the device firmware and does not rebuild it: it only answers
// the Modbus RTU requests the control panel sends, computing
// every answer from its stored pages, its command state and the applied signal given on the
// command line. Exception replies: 1 for a function other than 0x14/0x15, 2 for an unknown page,
// a range outside a page or a write to the status page, 3 for an unknown or malformed command.
// Usage: RmsMeterDevice <port> [--address 1] [--freq 50] [--rms 100] [--baud 9600] [--verbose] [--quit-on-eof]
// (--quit-on-eof: stop when standard input ends, so a test run that dies takes the stand-in along.)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using LanvaDor.RmsConverter;
using MyLib.SerialIO;
using MyLib.SerialIO.ModbusRtu;

namespace RmsMeterDevice
{
	public static class Program
	{
		/// <summary>Simulated hardware: raw frequency = FreqGain × Hz, raw RMS = RmsGain × input units.</summary>
		public const float FreqGain = 0.02f, RmsGain = 0.0123f;
		/// <summary>Simulated zero offset of the input channel, 16.16 fixed point (0.3).</summary>
		public const int ZeroOffset = 0x4CCD;
		/// <summary>Nominal frequency the live value is relative to.</summary>
		public const float NominalFreq = 50f;

		const ushort ConfigPage = 2, ControlPage = 3, StatusPage = 4;
		static readonly Dictionary<ushort, byte[]> pages = new Dictionary<ushort, byte[]>();
		static readonly object sync = new object();
		static byte address = 1;
		static float freq = 50f, rms = 100f;
		static bool verbose, quitOnEof, inCalibration;
		static int stepState, stepDuration;
		static readonly Stopwatch stepClock = new Stopwatch();
		static readonly bool[] aoTest = new bool[RmsConverterConfigPage.AnalogOutsMaxCount];
		static readonly uint[] aoFill = new uint[RmsConverterConfigPage.AnalogOutsMaxCount];
		static SerialHelper serial;

		public static int Main(string[] args)
		{
			string portName = null;
			int baud = 9600;
			try
			{
				for (int i = 0; i < args.Length; i++)
				{
					switch (args[i])
					{
						case "--address": address = byte.Parse(args[++i]); break;
						case "--freq": freq = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
						case "--rms": rms = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
						case "--baud": baud = int.Parse(args[++i]); break;
						case "--verbose": verbose = true; break;
						case "--quit-on-eof": quitOnEof = true; break;
						default:
							if (args[i].StartsWith("-") || portName != null) throw new FormatException(args[i]);
							portName = args[i];
							break;
					}
				}
				if (portName == null || address == 0 || address > 247) throw new FormatException();
			}
			catch (Exception)
			{
				Console.Error.WriteLine("Usage: RmsMeterDevice <port> [--address 1..247] [--freq Hz] [--rms value] [--baud 9600] [--verbose] [--quit-on-eof]");
				return 2;
			}

			var config = new RmsConverterConfigPage();
			config.SetDefaults();
			pages[ConfigPage] = config.GetBytes();
			pages[ControlPage] = new byte[8];
			pages[StatusPage] = new byte[24];

			// Received runs on the thread pool and Send completes there too; keep threads at hand so a
			// busy machine does not hold a reply back while the pool grows.
			ThreadPool.SetMinThreads(8, 8);
			var parser = new ModbusRtuParser();
			parser.AddDefaultRequests();
			serial = new SerialHelper();
			serial.Port = new SerialPort(portName, baud, Parity.None, 8, StopBits.One);
			serial.Received += Serial_Received;
			try
			{
				serial.Open(SimpleAsyncInvoker.Invoke, new BinaryPacketParser[] { parser.Parse });
				serial.Port.DiscardInBuffer();
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("RmsMeterDevice: cannot open {0}: {1}", portName, ex.Message);
				return 1;
			}
			Console.WriteLine("RmsMeterDevice ready on {0}, address {1}, {2} Hz, RMS {3}", portName, address,
				freq.ToString(CultureInfo.InvariantCulture), rms.ToString(CultureInfo.InvariantCulture));
			if (!quitOnEof) Thread.Sleep(Timeout.Infinite);
			while (Console.In.ReadLine() != null) { }
			serial.Dispose();
			return 0;
		}

		static void Serial_Received(object sender, ReceivedEventArgs e)
		{
			var request = e.Packet as ModbusRtuPacketBase;
			if (request == null || request.Address != address) return;
			ModbusRtuPacketBase reply;
			lock (sync) reply = Answer(request);
			if (verbose) Console.WriteLine("{0:HH:mm:ss.fff} {1} -> {2}", DateTime.Now, BitConverter.ToString(request.GetBytes()), BitConverter.ToString(reply.GetBytes()));
			// A real slave keeps the line silent for at least 3.5 characters (4 ms at 9600) before answering;
			// SerialHelper.Transaction also only starts listening after its write has returned.
			Thread.Sleep(5);
			serial.Send(reply);
		}

		static ModbusRtuPacketBase Answer(ModbusRtuPacketBase request)
		{
			if (request is ReadFileRecordRequest)
			{
				var response = new ReadFileRecordResponse { Address = address };
				foreach (FileSegmentHeader h in ((ReadFileRecordRequest)request).Segments)
				{
					byte[] page = Read(h.FileNumber);
					if (page == null || (h.RecordNumber + h.RecordLength) * 2 > page.Length)
						return Error(request, 2);
					byte[] part = new byte[h.RecordLength * 2];
					Array.Copy(page, h.RecordNumber * 2, part, 0, part.Length);
					response.Segments.Add(ModbusRtuTools.BytesToRegistersFile(part));
				}
				return response;
			}
			if (request is WriteFileRecordRequest)
			{
				var response = new WriteFileRecordResponse { Address = address };
				foreach (FileSegment s in ((WriteFileRecordRequest)request).Segments)
				{
					byte[] data = ModbusRtuTools.RegistersFileToBytes(s.Data);
					byte code;
					if ((code = Write(s.FileNumber, s.RecordNumber * 2, data)) != 0)
						return Error(request, code);
					response.Segments.Add(new FileSegment(s.FileNumber, s.RecordNumber, s.Data));
				}
				return response;
			}
			return Error(request, 1);
		}

		static ErrorResponse Error(ModbusRtuPacketBase request, byte code)
		{
			return new ErrorResponse { Address = address, NormalFunctionCode = request.FunctionCode, ExceptionCode = code };
		}

		/// <summary>Returns the page as it reads now, or null for an unknown page.</summary>
		static byte[] Read(ushort pageNumber)
		{
			byte[] page;
			if (!pages.TryGetValue(pageNumber, out page)) return null;
			if (pageNumber != StatusPage) return page;
			// Calibration message: byte 0 = in input calibration, byte 1 = step state, then the result.
			if (stepState == 1 && stepClock.ElapsedMilliseconds >= stepDuration) stepState = 2;
			Array.Clear(page, 0, page.Length);
			page[0] = (byte)(inCalibration ? 1 : 0);
			page[1] = (byte)stepState;
			if (stepState == 2)
			{
				BitConverter.GetBytes(ZeroOffset).CopyTo(page, 4);
				BitConverter.GetBytes(freq * FreqGain).CopyTo(page, 8);
				BitConverter.GetBytes(rms * RmsGain).CopyTo(page, 12);
			}
			// Live values relative to 50 Hz and to the nominal input of the stored config.
			var config = new RmsConverterConfigPage();
			config.SetBytes(pages[ConfigPage], 0, pages[ConfigPage].Length);
			BitConverter.GetBytes(freq / NominalFreq).CopyTo(page, 16);
			BitConverter.GetBytes(rms / config.NominalInputValue).CopyTo(page, 20);
			return page;
		}

		/// <summary>Stores bytes or runs a command; returns 0 or a Modbus exception code.</summary>
		static byte Write(ushort pageNumber, int offset, byte[] data)
		{
			byte[] page;
			if (!pages.TryGetValue(pageNumber, out page) || pageNumber == StatusPage || offset + data.Length > page.Length)
				return 2;
			if (pageNumber == ConfigPage)
			{
				data.CopyTo(page, offset);
				return 0;
			}
			// Control page: a write at offset 0 is a command, its first byte the command code.
			if (offset != 0 || data.Length == 0) return 2;
			switch (data[0])
			{
				case 0x10:
					inCalibration = true;
					stepState = 0;
					break;
				case 0x11:
					int duration = data.Length < 4 ? 0 : data[1] | data[2] << 8;
					if (!inCalibration || duration < 1 || duration > 60000) return 3;
					stepDuration = duration;
					stepState = 1;
					stepClock.Restart();
					break;
				case 0x12:
					inCalibration = false;
					stepState = 0;
					break;
				case 0x20:
					if (data.Length < 6 || data[1] >= aoTest.Length) return 3;
					aoTest[data[1]] = true;
					aoFill[data[1]] = BitConverter.ToUInt32(data, 2);
					break;
				case 0x21:
					if (data.Length < 2 || data[1] >= aoTest.Length) return 3;
					aoTest[data[1]] = false;
					break;
				default:
					return 3;
			}
			if (verbose) Console.WriteLine("command {0}", BitConverter.ToString(data));
			Array.Clear(page, 0, page.Length);
			data.CopyTo(page, 0);
			return 0;
		}
	}
}
