/*
 * Drives the Operate tab of the main window against the simulated drive and watches the rounds it
 * records in its collection. Until polls the latest recorded round on the UI thread until a
 * condition holds or 20 s pass. The tests act on controls or the log file, then wait for a round
 * that shows the effect. Each test moves to the Info tab before it ends, which stops the Operate
 * timer.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LANNERIO.MCV;
using Xunit;

namespace MCV.Tests
{
	/// <summary>
	/// The Operate tab against the simulated drive. Its rounds run while the tab is shown, so the
	/// tab is shown directly (FormHarness.SelectTab waits for idle jobs) and left before the end.
	/// </summary>
	public class OperateTests : DriveTests
	{
		public OperateTests(DriveFixture drive) : base(drive)
		{
		}

		private static void ShowOperate(FormHarness window)
		{
			window.Ui(() => window.Field<TabControl>("tabControlMain").SelectedTab = window.Field<TabPage>("tabPageOperate"));
		}

		/// <summary>
		/// The latest round, once condition holds for it.
		/// </summary>
		private static OperateData_t Until(FormHarness window, Func<OperateData_t, bool> condition)
		{
			// The deadline is reached only if no round meets the condition for 20 s, and then a
			// TimeoutException fails the test.
			DateTime timeout = DateTime.UtcNow.AddSeconds(20);
			while (DateTime.UtcNow < timeout)
			{
				OperateData_t last = window.Ui(() =>
				{
					TimeStampDataCollection<OperateData_t> rounds = window.Field<TimeStampDataCollection<OperateData_t>>("OperatingDataCollection");
					// Null until the first round is recorded, so the condition is not called
					// before then.
					return rounds.Count > 0 ? rounds.Last().Data : null;
				});
				if (last != null && condition(last))
					return last;
				Thread.Sleep(100);
			}
			throw new TimeoutException("No Operate round met the condition");
		}

		[Fact]
		public void RoundsWriteTheSetPointAndReadTheSpeedBack()
		{
			using (FormHarness window = new FormHarness(this.drive))
			{
				ShowOperate(window);
				// Waits for a first round so that the later writes happen while rounds are
				// running.
				Until(window, d => true);
				window.Ui(() =>
				{
					window.Field<NumericUpDown>("numericUpDownOperateRPMSet").Value = 50;
					window.Field<Button>("buttonOperateStartStop").PerformClick();
				});
				// 50 % is 5000 in 0.01 %; the speed heads for 750 RPM of the drive's 1500.
				Until(window, d => d.PrcSet == 5000 && d.On_Off && d.InputRegister.RPM > 300);
				// The trackbar follows the numeric field to the same 50.
				Assert.Equal(50, window.Ui(() => window.Field<TrackBar>("trackBarOperateRPMSet").Value));
				Assert.EndsWith(" RPM", window.Text("textBoxOperateRPMOut"));

				window.SelectTab("tabPageInfo");
				// Leaving the tab disables the timer, so no rounds run after this point.
				Assert.False(window.Ui(() => window.Field<System.Windows.Forms.Timer>("timerOperate").Enabled));
				Assert.Equal("2.51", window.Text("textBoxInfoAOC_SW_Version"));
			}
		}

		/// <summary>
		/// Rounds run while the set point is typed; it is written once the field is left.
		/// </summary>
		[Fact]
		public void TypedSetPointIsWrittenWhenTheFieldIsLeft()
		{
			using (FormHarness window = new FormHarness(this.drive))
			{
				ShowOperate(window);
				// Picks a value that differs from the set point already on the drive, so the wait
				// below cannot pass on the old value.
				int typed = Until(window, d => true).PrcSet == 3700 ? 38 : 37;
				window.Type("numericUpDownOperateRPMSet", typed.ToString());
				// Rounds keep running while the typed value sits in the field, and the drive must
				// not receive it yet.
				Thread.Sleep(600);
				// Moving focus to another control leaves the field, and that leave writes the
				// typed value.
				window.Ui(() => window.Field<Button>("buttonOperateResetAlarm").Focus());
				Until(window, d => d.PrcSet == typed * 100);
				window.SelectTab("tabPageInfo");
			}
		}

		[Fact]
		public void LogToFileAppendsACsvLinePerRound()
		{
			string file = Path.GetTempFileName();
			try
			{
				using (FormHarness window = new FormHarness(this.drive))
				{
					ShowOperate(window);
					window.Ui(() =>
					{
						window.Field<TextBox>("textBoxOperateLogFilename").Text = file;
						window.Field<CheckBox>("checkBoxOperateLogToFile").Checked = true;
					});
					// The condition ignores the round and polls the file until it holds the header
					// and at least three data lines.
					Until(window, d => File.ReadAllLines(file).Length >= 4);
					window.SelectTab("tabPageInfo");
					// With rounds stopped, the latest round no longer changes, so it matches the
					// last line in the file.
					OperateData_t last = Until(window, d => true);
					TimeStampData<OperateData_t> lastRound = window.Ui(() => window.Field<TimeStampDataCollection<OperateData_t>>("OperatingDataCollection").Last());

					string[] lines = File.ReadAllLines(file);
					string[] head = lines[0].Split(new[] { "; " }, StringSplitOptions.None);
					Assert.Equal("Time", head[0]);
					Assert.Contains("Speed [RPM]", head);
					Assert.Contains("I HI Alarm", head);
					// Every data line has as many "; "-separated fields as the header.
					Assert.All(lines.Skip(1), line => Assert.Equal(head.Length, line.Split(new[] { "; " }, StringSplitOptions.None).Length));
					string[] fields = lines.Last().Split(new[] { "; " }, StringSplitOptions.None);
					// The first field is the round's time stamp in this format, down to
					// milliseconds.
					Assert.Equal(lastRound.Time.ToString("yyyy-MM-dd HH:mm:ss.fff"), fields[0]);
					Assert.Equal(last.InputRegister.RPM.ToString(), fields[Array.IndexOf(head, "Speed [RPM]")]);
					// The status columns close each line.
					Assert.EndsWith(last.Status.GetCsv(), lines.Last());
				}
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
