using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using LanvaDor.Common;
using MyLib.SerialIO;

namespace RmsMeterDevice.Tests
{
	/// <summary>
	/// Starts a socat pty pair and the device stand-in on one end; the tests use the other end.
	/// </summary>
	public sealed class DeviceFixture : IDisposable
	{
		public const byte Address = 1;
		public const float Freq = 49.5f, Rms = 80f;
		// The simulated hardware stated at the top of stubs/RmsMeterDevice/Program.cs.
		public const float FreqGain = 0.02f, RmsGain = 0.0123f;
		public const int ZeroOffset = 0x4CCD;

		private readonly string dir = Directory.CreateTempSubdirectory("rmsmeter-").FullName;
		private Process socat, device;

		public string PortName { get { return Path.Combine(dir, "host"); } }

		public DeviceFixture()
		{
			// SerialPort raises DataReceived on the thread pool. The program waits for replies on its UI
			// thread, but a test waits on a pool thread, so a small pool on a 2-core machine can hold the
			// reply back past the timeout; enough pool threads make the test wait like the program does.
			int workers, ports;
			ThreadPool.GetMinThreads(out workers, out ports);
			ThreadPool.SetMinThreads(Math.Max(workers, 16), ports);
			try
			{
				string devPort = Path.Combine(dir, "device");
				// -T: socat also ends by itself after two idle minutes should this process die without Dispose.
				socat = Start("socat", string.Format("-T 120 pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", PortName, devPort));
				for (int i = 0; i < 100 && !(File.Exists(PortName) && File.Exists(devPort)); i++)
					Thread.Sleep(100);
				if (!File.Exists(PortName) || !File.Exists(devPort))
					throw new InvalidOperationException("socat made no pty pair");

				string dll = typeof(DeviceFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "DeviceDll").Value;
				var ready = new ManualResetEventSlim();
				device = Start("dotnet", string.Format(CultureInfo.InvariantCulture, "\"{0}\" \"{1}\" --address {2} --freq {3} --rms {4} --quit-on-eof",
					dll, devPort, Address, Freq, Rms), p => p.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains(" ready ")) ready.Set(); });
				for (int i = 0; i < 300 && !ready.Wait(100) && !device.HasExited; i++) { }
				if (!ready.IsSet)
					throw new InvalidOperationException("the device stand-in did not start");
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// Starts a helper process on pipes of its own, so it never holds the test run's output open.
		/// </summary>
		private static Process Start(string file, string args, Action<Process> setup = null)
		{
			var p = new Process { StartInfo = new ProcessStartInfo(file, args) { UseShellExecute = false,
				RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true } };
			if (setup != null) setup(p);
			p.Start();
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			return p;
		}

		/// <summary>
		/// A meter helper set up as MainForm does, on the test end of the pair.
		/// </summary>
		public MeterHelper NewHelper(byte address = Address)
		{
			var helper = new MeterHelper();
			helper.Port = new SerialPort { PortName = PortName, BaudRate = 9600, Parity = Parity.None, StopBits = StopBits.One };
			helper.DefaultAsyncInvoker = SimpleAsyncInvoker.Invoke;
			helper.TimeoutMilliseconds = 2000;
			helper.Address = address;
			return helper;
		}

		public void Dispose()
		{
			foreach (Process p in new[] { device, socat })
			{
				if (p == null) continue;
				try
				{
					// The stand-in ends when its input ends (--quit-on-eof); socat is stopped.
					p.StandardInput.Close();
					if (!p.WaitForExit(p == device ? 2000 : 0)) p.Kill();
					p.WaitForExit(5000);
				}
				catch (InvalidOperationException) { }
				p.Dispose();
			}
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}
	}
}
