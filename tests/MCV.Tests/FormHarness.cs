using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LANNERIO.MCV;
using MCV_PC_Tool;

// The windows share one UI thread, and a test that answers a window's dialog looks for it among
// the open forms: the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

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

		/// <summary>
		/// One STA thread with its message loop for all windows of the test run: Mono posts the
		/// BackgroundWorker completions of every window to the thread that made the process's
		/// first control, so a window on a thread of its own never sees its jobs end.
		/// </summary>
		private static readonly Lazy<Control> UiThread = new Lazy<Control>(() =>
		{
			Control invoker = null;
			ManualResetEvent made = new ManualResetEvent(false);
			Thread thread = new Thread(() =>
			{
				invoker = new Control();
				invoker.CreateControl();
				made.Set();
				Application.Run();
			}) { IsBackground = true };
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			made.WaitOne();
			return invoker;
		});

		public FormHarness(DriveFixture drive)
		{
			ManualResetEvent shown = new ManualResetEvent(false);
			Exception error = null;
			MainForm form = null;
			UiThread.Value.BeginInvoke((Action)(() =>
			{
				try
				{
					Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
					form = new MainForm();
					MCV_Tool_Config_t config = Field<MCV_Tool_Config_t>(form, "config");
					config.Port.ComPort = drive.PortName;
					config.Port.ModBusID = DriveFixture.Address;
					form.Shown += (s, e) => shown.Set();
					form.Show();
				}
				catch (Exception ex)
				{
					error = ex;
					shown.Set();
				}
			}));
			shown.WaitOne(TimeSpan.FromSeconds(60));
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

		/// <summary>
		/// Clicks a button whose handler shows a modal dialog, answers the dialog once it is open
		/// (on the UI thread) and returns when the handler has returned.
		/// </summary>
		public void ClickAndAnswer(string button, Action<Form> answer)
		{
			IAsyncResult click = this.Form.BeginInvoke((Action)(() => this.Field<Button>(button).PerformClick()));
			Form dialog = null;
			for (int i = 0; i < 100 && dialog == null; i++)
			{
				Thread.Sleep(100);
				dialog = this.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != this.Form));
			}
			this.Ui(() => answer(dialog));
			this.Form.EndInvoke(click);
		}

		/// <summary>
		/// Types text into a number field as a user does: the field gets the focus and its text
		/// box changes once a key. Leave the field by focusing another control.
		/// </summary>
		public void Type(string numericUpDown, string text)
		{
			this.Ui(() =>
			{
				NumericUpDown field = this.Field<NumericUpDown>(numericUpDown);
				field.Focus();
				for (int keys = 1; keys <= text.Length; keys++)
					field.Controls.OfType<TextBox>().Single().Text = text.Substring(0, keys);
			});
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
		}
	}
}
