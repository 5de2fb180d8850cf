using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LANNERIO.MCV;
using LANNERIO.ModBus;
using Xunit;
using Mcv = LANNERIO.MCV.MCV;

namespace MCV.Tests
{
	/// <summary>
	/// A virtual serial line (socat) with the simulated drive (stubs/Drive) on its far end. The
	/// tool end is a free /dev/ttyUSB50..99, so that parallel runs do not collide; the drive
	/// answers at Address with firmware 251. Both processes end with the fixture.
	/// </summary>
	public sealed class DriveFixture : IDisposable
	{
		/// <summary>
		/// Not among the ids the search tries first (52..57, 248), and low: the search then scans up from 1.
		/// </summary>
		public const byte Address = 2;

		public readonly string PortName;
		private readonly Process line, drive;

		public DriveFixture()
		{
			// The build output, not the shadow copy the test runs from.
			string folder = Path.GetDirectoryName(new Uri(typeof(DriveFixture).Assembly.CodeBase).LocalPath);
			string farEnd = null;
			Random random = new Random();
			foreach (int n in Enumerable.Range(50, 50).OrderBy(n => random.Next()))
			{
				string port = "/dev/ttyUSB" + n;
				farEnd = Path.Combine(Path.GetTempPath(), "mcv-drive-ttyUSB" + n);
				if (File.Exists(port))
					continue;
				this.line = Start("socat", String.Format("pty,raw,echo=0,ignoreeof,link={0} pty,raw,echo=0,ignoreeof,link={1}", port, farEnd));
				for (int i = 0; i < 50 && !(File.Exists(port) && File.Exists(farEnd)); i++)
					Thread.Sleep(100);
				if (File.Exists(port) && !this.line.HasExited)
				{
					this.PortName = port;
					break;
				}
				Stop(this.line);
			}
			if (this.PortName == null)
				throw new InvalidOperationException("No free /dev/ttyUSB50..99 for the drive's line (socat, root)");

			this.drive = Start("mono", String.Format("\"{0}\" {1} {2}", Path.Combine(folder, "Drive.exe"), farEnd, Address), Path.Combine(folder, "ptyshim.so"));
			if (this.drive.StandardOutput.ReadLine() == null)
			{
				this.Dispose();
				throw new InvalidOperationException("The simulated drive did not start: " + this.drive.StandardError.ReadToEnd());
			}
		}

		private static Process Start(string program, string arguments, string preload = null)
		{
			ProcessStartInfo info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = preload != null, RedirectStandardError = preload != null };
			if (preload != null)
				info.EnvironmentVariables["LD_PRELOAD"] = preload;
			return Process.Start(info);
		}

		/// <summary>
		/// SIGTERM by process id, so that socat removes its links.
		/// </summary>
		private static void Stop(Process process)
		{
			if (process != null && !process.HasExited)
			{
				Process.Start("kill", process.Id.ToString()).WaitForExit();
				process.WaitForExit(5000);
			}
		}

		/// <summary>
		/// MCV as the tool makes it for a job: the line at the drive's default settings and a real
		/// BackgroundWorker (MCV reads its CancellationPending).
		/// </summary>
		public Mcv NewMcv(byte address = Address)
		{
			ModBusPortConfig settings = ModBusPortConfig.OJDefault;
			MCV_Tool_Config_t config = new MCV_Tool_Config_t
			{
				Port = new PortSetting_t { ComPort = this.PortName, BaudRate = settings.BaudRate, parity = settings.Parity, stopBits = settings.StopBits, ModBusID = address },
			};
			return new Mcv(config, new BackgroundWorker { WorkerSupportsCancellation = true });
		}

		public void Dispose()
		{
			Stop(this.drive);
			Stop(this.line);
		}
	}

	/// <summary>
	/// A test class with a simulated drive of its own.
	/// </summary>
	public abstract class DriveTests : IClassFixture<DriveFixture>
	{
		protected readonly DriveFixture drive;

		protected DriveTests(DriveFixture drive)
		{
			this.drive = drive;
		}
	}
}
