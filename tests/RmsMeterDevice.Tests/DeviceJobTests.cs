using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using LanvaDor.Common;
using LanvaDor.RmsConverter;
using MyLib.SerialIO;
using MyLib.SerialIO.ModbusRtu;
using Xunit;

namespace RmsMeterDevice.Tests
{
	/// <summary>
	/// Each test replays one device job's own sequence from its handler in RmsMeterControlPanel
	/// against the stand-in.
	/// </summary>
	public class DeviceJobTests : IClassFixture<DeviceFixture>
	{
		private const ushort Config = StandardPageNumbers.Config, Control = StandardPageNumbers.Control, Status = StandardPageNumbers.Status;
		private readonly DeviceFixture fx;

		public DeviceJobTests(DeviceFixture fx)
		{
			this.fx = fx;
		}

		/// <summary>
		/// The config read of ConfigControl, CalibrationControl and TestControl: bytes 0..143, then the rest.
		/// </summary>
		private static byte[] ReadConfig(MeterHelper m, RmsConverterConfigPage config)
		{
			byte[] part1 = m.ReadPage(Config, 0, 144, false);
			byte[] part2 = m.ReadPage(Config, 144, config.Length - 144, false);
			Assert.NotNull(part1);
			Assert.NotNull(part2);
			byte[] bytes = part1.Concat(part2).ToArray();
			config.SetBytes(bytes, 0, bytes.Length);
			return bytes;
		}

		/// <summary>
		/// The config write of ConfigControl.writeToolStripButton_Click: two parts, then read back.
		/// </summary>
		private static void WriteConfig(MeterHelper m, byte[] bytes)
		{
			Assert.True(m.WritePage(Config, bytes.Take(144).ToArray(), false));
			Assert.True(m.WritePage(Config, 144, bytes.Skip(144).ToArray(), false));
			Assert.Equal(bytes, ReadConfig(m, new RmsConverterConfigPage()));
		}

		[Fact]
		public void ReadConfigGivesTheDevicePage()
		{
			using (MeterHelper m = fx.NewHelper())
			{
				m.Open();
				var config = new RmsConverterConfigPage();
				byte[] bytes = ReadConfig(m, config);
				m.Close();
				var defaults = new RmsConverterConfigPage();
				defaults.SetDefaults();
				Assert.Equal(256, bytes.Length);
				Assert.Equal(defaults.GetBytes(), bytes);
				Assert.Equal(100f, config.NominalInputValue);
				Assert.Equal(9600u, config.SerialIO[0].Baudrate);
				Assert.Equal(0xFFFFFFFF, config.AnalogOuts[1].MaxFillFactor);
			}
		}

		[Fact]
		public void WriteConfigIsStoredAndServed()
		{
			using (MeterHelper m = fx.NewHelper())
			{
				m.Open();
				var config = new RmsConverterConfigPage();
				byte[] original = ReadConfig(m, config);
				try
				{
					config.NominalInputValue = 250f;
					config.ZeroOffset = -12345;
					config.DigitalOuts[1].DestRegAddress = 0xBEEF;
					WriteConfig(m, config.GetBytes());
					// The live RMS on page 4 is now relative to the new nominal value.
					byte[] live = m.ReadPage(Status, 16, 8, true);
					Assert.Equal(DeviceFixture.Rms / 250f, BitConverter.ToSingle(live, 4));
				}
				finally
				{
					WriteConfig(m, original);
					m.Close();
				}
			}
		}

		[Fact]
		public void InputCalibrationStepReportsTheMeasuredInput()
		{
			using (MeterHelper m = fx.NewHelper())
			{
				// buttonInputCalibBegin_Click: read the config, command 0x10.
				m.Open();
				ReadConfig(m, new RmsConverterConfigPage());
				Assert.True(m.WritePage(Control, new byte[] { 0x10, 0x00 }, false));
				// buttonInputCalibStep_Click: command 0x11 with the duration in ms.
				const int duration = 500;
				Stopwatch sw = Stopwatch.StartNew();
				Assert.True(m.WritePage(Control, new byte[] { 0x11, duration & 0xFF, duration >> 8, 0x00 }, false));
				byte[] result = m.ReadPage(Status, 0, 16, false);
				Assert.NotNull(result);
				// Busy from the moment 0x11 is accepted; a slow machine may only ask after the step is over.
				if (sw.ElapsedMilliseconds < duration) Assert.Equal(1, result[1]);
				Assert.InRange(result[1], 1, 2);
				// timerInputCalib_Tick: poll every duration while byte 1 is 1.
				while (result[1] == 1 && sw.ElapsedMilliseconds < 10000)
				{
					Thread.Sleep(duration);
					result = m.ReadPage(Status, 0, 16, false);
					Assert.NotNull(result);
				}
				Assert.Equal(2, result[1]);
				Assert.True(sw.ElapsedMilliseconds >= duration);
				Assert.Equal(DeviceFixture.ZeroOffset, BitConverter.ToInt32(result, 4));
				Assert.Equal(DeviceFixture.Freq * DeviceFixture.FreqGain, BitConverter.ToSingle(result, 8));
				Assert.Equal(DeviceFixture.Rms * DeviceFixture.RmsGain, BitConverter.ToSingle(result, 12));
				// LeaveInputCalibration: command 0x12; the step state is idle again.
				Assert.True(m.WritePage(Control, new byte[] { 0x12, 0x00 }, false));
				Assert.Equal(0, m.ReadPage(Status, 0, 16, true)[1]);
				m.Close();
			}
		}

		[Fact]
		public void AnalogOutputCalibrationCommandsAreAccepted()
		{
			using (MeterHelper m = fx.NewHelper())
			{
				// buttonStep1_Click .. buttonStep4_Click: output to test state with a fill factor each.
				m.Open();
				ReadConfig(m, new RmsConverterConfigPage());
				foreach (double fill in new[] { 0.1, 0.9, 0.15, 0.85 })
				{
					byte[] bytes = new byte[6];
					bytes[0] = 0x20;
					bytes[1] = 1;
					BitConverter.GetBytes((uint)(uint.MaxValue * fill)).CopyTo(bytes, 2);
					Assert.True(m.WritePage(Control, bytes, false));
					Assert.Equal(bytes, m.ReadPage(Control, 0, 6, true));
				}
				// CancelAnalogCalibration (also after buttonEnd_Click): back to normal mode.
				Assert.True(m.WritePage(Control, new byte[] { 0x21, 1 }, false));
				Assert.False(m.WritePage(Control, new byte[] { 0x21, 2 }, false));
				m.Close();
			}
		}

		[Fact]
		public void TestModeReadingArrivesThroughReceived()
		{
			using (MeterHelper m = fx.NewHelper())
			using (var got = new ManualResetEventSlim())
			{
				// TestControl.Begin: read the config, subscribe to Received.
				m.Open();
				var config = new RmsConverterConfigPage();
				ReadConfig(m, config);
				// Received also sees the replies to transactions, so the handler takes only a single
				// four-register segment from this address, as MeterHelper_Received does.
				ReadFileRecordResponse response = null;
				EventHandler<ReceivedEventArgs> handler = (s, e) =>
				{
					var r = e.Packet as ReadFileRecordResponse;
					if (r == null || r.Address != m.Address || r.Segments.Count != 1 || r.Segments[0].Count != 4) return;
					response = r;
					got.Set();
				};
				m.Received += handler;
				// timerReader_Tick: page 4, record 8, 4 records, sent without waiting.
				var request = new ReadFileRecordRequest();
				request.Address = m.Address;
				request.Segments.Add(new FileSegmentHeader(4, 8, 4));
				m.Send(request);
				Assert.True(got.Wait(5000));
				m.Received -= handler;
				m.Close();
				// MeterHelper_Received: one segment of four registers, frequency then RMS.
				byte[] buffer = ModbusRtuTools.RegistersFileToBytes(response.Segments[0]);
				Assert.Equal(DeviceFixture.Freq / 50f, BitConverter.ToSingle(buffer, 0));
				Assert.Equal(DeviceFixture.Rms / config.NominalInputValue, BitConverter.ToSingle(buffer, 4));
			}
		}

		[Fact]
		public void ErrorsAreReported()
		{
			using (MeterHelper m = fx.NewHelper())
			{
				m.Open();
				// Outside the page and an unknown page: exception reply code 2 through ErrorResponse.
				var ex = Assert.Throws<MeterHelperException>(() => m.ReadPage(Config, 250, 8, true));
				Assert.Equal("Ошибка при чтении страницы с сообщением: Ошибка #2 (недоступный адрес данных).", ex.Message);
				ex = Assert.Throws<MeterHelperException>(() => m.ReadPage(9, 0, 2, true));
				Assert.EndsWith("Ошибка #2 (недоступный адрес данных).", ex.Message);
				Assert.False(m.WritePage(Status, new byte[2], false));
				// Any function but 0x14/0x15: code 1.
				var mex = Assert.Throws<ModbusRtuSerialHelperException>(() =>
					m.Transaction(new ReadHoldingRegistersRequest { Quantity = 1 }, typeof(ReadHoldingRegistersResponse)));
				Assert.Equal("Ошибка #1 (недоступная функция).", mex.Message);
				// Odd offsets or lengths and negative lengths are refused before anything is sent.
				Assert.Null(m.ReadPage(Config, 1, 2, false));
				Assert.Null(m.ReadPage(Config, 0, 3, false));
				Assert.Null(m.ReadPage(Config, 0, -2, false));
				Assert.Throws<MeterHelperException>(() => m.ReadPage(Config, 0, -2, true));
				Assert.False(m.WritePage(Config, 1, new byte[2], false));
				Assert.False(m.WritePage(Config, 0, new byte[3], false));
				Assert.False(m.WritePage(Config, -2, new byte[2], false));
				// The device still answers, but not on another address.
				Assert.NotNull(m.ReadPage(Config, 0, 2, false));
				m.Address = 2;
				ex = Assert.Throws<MeterHelperException>(() => m.ReadPage(Config, 0, 2, true));
				Assert.EndsWith("Нет ответа.", ex.Message);
				m.Close();
			}
		}
	}
}
