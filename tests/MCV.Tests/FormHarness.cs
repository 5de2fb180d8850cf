using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LANNERIO.MCV;
using MCV_PC_Tool;

namespace MCV.Tests
{
	/// <summary>
	/// The main window as a user runs it against the simulated drive: made as Program makes it
	/// (from the exe's folder, on an STA thread with its message loop), its tool settings
	/// pointed at the drive's line before it is shown. Tests act on it through Ui.
	/// </summary>
	public sealed class FormHarness : IDisposable
	{
		public readonly MainForm Form;
		private readonly ManualResetEvent closed = new ManualResetEvent(false);

		/// <summary>
		/// One STA thread runs the windows one after the other: Mono's
		/// WindowsFormsSynchronizationContext posts every BackgroundWorker event through one control
		/// made on the first thread that uses it, so a window on a later thread hears no job end.
		/// </summary>
		private static readonly BlockingCollection<Action> Windows = StartWindowThread();

		private static BlockingCollection<Action> StartWindowThread()
		{
			BlockingCollection<Action> windows = new BlockingCollection<Action>();
			Thread thread = new Thread(() =>
			{
				foreach (Action window in windows.GetConsumingEnumerable())
					window();
			}) { IsBackground = true };
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			return windows;
		}

		public FormHarness(DriveFixture drive)
		{
			ManualResetEvent shown = new ManualResetEvent(false);
			Exception error = null;
			MainForm form = null;
			Windows.Add(() =>
			{
				try
				{
					Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
					form = new MainForm();
					MCV_Tool_Config_t config = Field<MCV_Tool_Config_t>(form, "config");
					config.Port.ComPort = drive.PortName;
					config.Port.ModBusID = DriveFixture.Address;
					form.Shown += (s, e) => shown.Set();
					Application.Run(form);
				}
				catch (Exception ex)
				{
					error = ex;
					shown.Set();
				}
				this.closed.Set();
			});
			// A window of a test running beside this one is served first.
			shown.WaitOne(TimeSpan.FromSeconds(600));
			if (error != null)
				throw new Exception(error.ToString());
			this.Form = form;
			this.WaitIdle();
		}

		private static T Field<T>(MainForm form, string name)
		{
			return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		/// <summary>
		/// A control or other private field of the form, by its name.
		/// </summary>
		public T Field<T>(string name)
		{
			return Field<T>(this.Form, name);
		}

		public T Ui<T>(Func<T> func)
		{
			return (T)this.Form.Invoke(func);
		}

		public void Ui(Action action)
		{
			this.Form.Invoke(action);
		}

		/// <summary>
		/// Shows a tab as a click on it does (Info, Configure and Firmware/Config start their read),
		/// and waits until the jobs have ended.
		/// </summary>
		public void SelectTab(string tabPage)
		{
			this.Ui(() => this.Field<TabControl>("tabControlMain").SelectedTab = this.Field<TabPage>(tabPage));
			this.WaitIdle();
		}

		/// <summary>
		/// Clicks a button (it must be visible and enabled, as for a user) and waits until the jobs
		/// it starts, and the ones their results start, have ended.
		/// </summary>
		public void Click(string button)
		{
			this.Ui(() => this.Field<Button>(button).PerformClick());
			this.WaitIdle();
		}

		public string Text(string control)
		{
			return this.Ui(() => this.Field<Control>(control).Text);
		}

		/// <summary>
		/// Waits until no background worker of the form is busy, twice in a row: a finished job
		/// may start the next one from its completion handler.
		/// </summary>
		public void WaitIdle(int seconds = 120)
		{
			DateTime timeout = DateTime.UtcNow.AddSeconds(seconds);
			int idle = 0;
			while (idle < 2)
			{
				if (DateTime.UtcNow > timeout)
					throw new TimeoutException("The form's jobs did not end");
				Thread.Sleep(100);
				bool busy = this.Ui(() => this.Field<BackgroundWorker>("backgroundWorkerGetVersion").IsBusy
					|| this.Field<BackgroundWorker>("backgroundWorkerOperate").IsBusy || this.Field<BackgroundWorker>("backgroundWorkerProgram").IsBusy);
				idle = busy ? 0 : idle + 1;
			}
		}

		public void Dispose()
		{
			if (this.Form != null)
				this.Ui(() => this.Form.Close());
			this.closed.WaitOne(TimeSpan.FromSeconds(30));
		}
	}
}
