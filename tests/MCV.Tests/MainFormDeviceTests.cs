using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LANNERIO.Drive;
using LANNERIO.MCV;
using Xunit;
using Mcv = LANNERIO.MCV.MCV;

namespace MCV.Tests
{
	/// <summary>
	/// The device tabs' jobs started from their buttons in the main window, against the simulated
	/// drive, with the result read in the window.
	/// </summary>
	public class MainFormDeviceTests : DriveTests, IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "mcv-window-" + Guid.NewGuid().ToString("N"));

		static MainFormDeviceTests()
		{
			// The Setup tab saves ToolConfig.xml in the user's settings folder: a folder of the
			// tests' own keeps the user's file.
			string settings = Path.Combine(Path.GetTempPath(), "mcv-tests-settings");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", settings);
			// Mono's file dialog opens at the desktop folder when it knows no last folder, and stops
			// at a message box when that folder does not exist (a fresh machine has no ~/Desktop).
			Directory.CreateDirectory(settings);
			File.WriteAllText(Path.Combine(settings, "user-dirs.dirs"), "XDG_DESKTOP_DIR=\"" + Path.GetTempPath().TrimEnd('/') + "\"\n");
		}

		public MainFormDeviceTests(DriveFixture drive) : base(drive)
		{
			Directory.CreateDirectory(this.folder);
		}

		public void Dispose()
		{
			Directory.Delete(this.folder, true);
		}

		private static void Set(FormHarness window, string numericUpDown, decimal value)
		{
			window.Ui(() => window.Field<NumericUpDown>(numericUpDown).Value = value);
		}

		/// <summary>
		/// Clicks a button whose handler asks for a file, and answers the dialog as a user does:
		/// the file type (Mono's dialog has the type box before the name box), the name, then OK.
		/// Returns when the handler has returned.
		/// </summary>
		private static void ClickAndAnswerFileDialog(FormHarness window, string button, string path, int fileType = 0)
		{
			window.ClickAndAnswer(button, dialog =>
			{
				ComboBox[] boxes = dialog.Controls.Cast<Control>().Where(c => c.GetType() == typeof(ComboBox)).Cast<ComboBox>().ToArray();
				boxes[0].SelectedIndex = fileType;
				boxes[1].Text = path;
				dialog.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
			});
		}

		[Fact]
		public void InfoUpdateFillsTheVersionsAndTheProductIdSetIsReadBack()
		{
			using (FormHarness window = new FormHarness(this.drive))
			{
				window.Click("buttonInfoUpdate");
				Assert.Equal("2.51", window.Text("textBoxInfoAOC_SW_Version"));

				Set(window, "numericUpDownInfoProductIdProductOrderNumber", 4321);
				Set(window, "numericUpDownInfoProductIdSerialOfBatch", 9);
				Set(window, "numericUpDownInfoProductIdWeek", 5);
				Set(window, "numericUpDownInfoProductIdYear", 26);
				Set(window, "numericUpDownInfoProductIDPassword", SimulatedDrive.ProductIdPassword);
				window.Click("buttonInfoProductIdSet");
				Assert.Equal("4321-9 05/26", window.Text("textBoxInfoProductId"));
			}
		}

		/// <summary>
		/// The tool's Modbus id, once timerSetup (100 ms) has taken the id the search shows.
		/// </summary>
		private static byte ToolModbusId(FormHarness window, byte shown)
		{
			Func<byte> id = () => window.Ui(() => window.Field<MCV_Tool_Config_t>("config").Port.ModBusID);
			for (int i = 0; i < 50 && id() != shown; i++)
				Thread.Sleep(100);
			return id();
		}

		/// <summary>
		/// The drive is moved to another id by Set and found there by the search; at the end it is
		/// moved back.
		/// </summary>
		[Fact]
		public void SetupSearchPutsTheDrivesIdInTheSettingsAndTheDeviceSettingsAreSetAndGot()
		{
			const byte moved = 52;
			using (FormHarness window = new FormHarness(this.drive))
			{
				window.SelectTab("tabPageSetup");
				Set(window, "numericUpDownSetupSerialPortModBusId", 1);
				window.Click("buttonSetupSearchModbusId");
				Assert.Equal(DriveFixture.Address.ToString(), window.Text("numericUpDownSetupSerialPortModBusId"));
				Assert.Equal(DriveFixture.Address, ToolModbusId(window, DriveFixture.Address));

				window.Click("buttonSetupDeviceComGet");
				Assert.Equal(DriveFixture.Address.ToString(), window.Text("numericUpDownSetupDeviceComModbusID"));
				Set(window, "numericUpDownSetupBACnetMAC", 7);
				Set(window, "numericUpDownSetupDeviceComModbusID", moved);
				// Set shows what the drive holds afterwards, read at its new id.
				window.Click("buttonSetupDeviceComSet");
				Assert.Equal("7", window.Text("numericUpDownSetupBACnetMAC"));
				Assert.Equal(moved.ToString(), window.Text("numericUpDownSetupDeviceComModbusID"));

				window.Click("buttonSetupSearchModbusId");
				Assert.Equal(moved.ToString(), window.Text("numericUpDownSetupSerialPortModBusId"));
				Assert.Equal(moved, ToolModbusId(window, moved));
				Set(window, "numericUpDownSetupDeviceComModbusID", DriveFixture.Address);
				window.Click("buttonSetupDeviceComSet");
				Assert.Equal(DriveFixture.Address.ToString(), window.Text("numericUpDownSetupDeviceComModbusID"));
			}
		}

		[Fact]
		public void ConfigureSetThenGetShowsTheEditedValues()
		{
			using (FormHarness window = new FormHarness(this.drive))
			{
				window.SelectTab("tabPageConfigure");
				bool fieldWeakening = !window.Ui(() => window.Field<CheckBox>("checkBoxConfigureAllowFieldWeakening").Checked);
				Set(window, "numericUpDownConfigureRampTimeUp", 17);
				window.Ui(() => window.Field<CheckBox>("checkBoxConfigureAllowFieldWeakening").Checked = fieldWeakening);
				// Set reads the tab back from the drive.
				window.Click("buttonConfigureSet");
				Assert.Equal(17, window.Ui(() => window.Field<NumericUpDown>("numericUpDownConfigureRampTimeUp").Value));
				Assert.Equal(fieldWeakening, window.Ui(() => window.Field<CheckBox>("checkBoxConfigureAllowFieldWeakening").Checked));

				// So does Set drive type, after its 5 s countdown.
				Set(window, "numericUpDownConfigureDriveType", 5);
				window.Click("buttonConfigureSetDriveType");
				Assert.Equal(HoldingRegister_t.DriveTypeEnum.AC_OpenLoop, window.Field<HoldingRegister_t>("holdingRegister").DriveType);
				Assert.Equal(5, window.Field<InputRegister_t>("inputRegister")[InputRegister.DRIVE_TYPE]);
			}
		}

		/// <summary>
		/// A one-key entry is taken when the field is left (Mono ignores it after a value set by
		/// code), so Set writes it.
		/// </summary>
		[Fact]
		public void OneKeyEntryInANumberFieldIsSet()
		{
			using (FormHarness window = new FormHarness(this.drive))
			{
				window.SelectTab("tabPageConfigure");
				string key = window.Ui(() => window.Field<NumericUpDown>("numericUpDownConfigureRampTimeDown").Value) == 7 ? "6" : "7";
				window.Type("numericUpDownConfigureRampTimeDown", key);
				window.Ui(() => window.Field<Button>("buttonConfigureSet").Focus());
				window.Click("buttonConfigureSet");
				Assert.Equal(ushort.Parse(key), window.Field<HoldingRegister_t>("holdingRegister")[HoldingRegister.RampDownTime]);
				Assert.Equal(key, window.Text("numericUpDownConfigureRampTimeDown"));
			}
		}

		/// <summary>
		/// Operate polls until the condition holds, for at most 5 s.
		/// </summary>
		private static bool Operate(Mcv m, ref OperateData_t operate, Func<OperateData_t, bool> until)
		{
			for (int i = 0; i < 50; i++)
			{
				if (!m.Operate(ref operate))
					return false;
				if (until(operate))
					return true;
				Thread.Sleep(100);
			}
			return false;
		}

		/// <summary>
		/// The motor runs into an overcurrent alarm (through MCV, as the Operate tab does); the Log
		/// tab shows it and clears the log and the power counter.
		/// </summary>
		[Fact]
		public void LogGetFillsTheGridsAndTheCountersAndClearsThem()
		{
			Mcv m = this.drive.NewMcv();
			Assert.True(m.SerialPortOpen() && m.Preamble() && m.GetMCV_Version());
			try
			{
				OperateData_t operate = new OperateData_t { On_Off = true, On_OffDataToSet = true, PrcSet = 10000, PrcSetDataToSet = true };
				Assert.True(Operate(m, ref operate, o => o.InputRegister.RPM > 1400 && o.InputRegister.PowerIn > 0));
				m.WriteSingleRegister(HoldingRegister.Max_I_Out, 1000);
				Assert.True(Operate(m, ref operate, o => o.Status[StateBits.I_HI_Alarm]));
				m.WriteSingleRegister(HoldingRegister.Max_I_Out, 40000);
				operate.On_Off = false;
				operate.On_OffDataToSet = operate.ResetAlarm = operate.ResetAlarmDataToSet = true;
				Assert.True(Operate(m, ref operate, o => !o.Status[StateBits.I_HI_Alarm]));
			}
			finally
			{
				m.SerialPortClose();
			}

			using (FormHarness window = new FormHarness(this.drive))
			{
				window.SelectTab("tabPageLog");
				window.Click("buttonLogGet");
				Assert.Equal(5, window.Ui(() => window.Field<DataGridView>("dataGridViewLogMaxData").Rows.Count));
				Assert.EndsWith("kWh", window.Text("textBoxLogTotalPowerConsumption"));
				LogData log = window.Field<LogData>("logData");
				Assert.Contains(StateBits.I_HI_Alarm, log.AlarmLog.Select(a => a.Type));
				Assert.True(log.TotalPowerConsumption > 0);
				Assert.True(log.Max_Input_Voltage.Value > 0);

				// Each clear reads the log again.
				window.Click("buttonLogClearTotalPowerConsumption");
				window.Click("buttonLogClear");
				log = window.Field<LogData>("logData");
				Assert.Empty(log.AlarmLog);
				Assert.Equal(0, log.TotalPowerConsumption);
			}
		}

		[Fact]
		public void LogFileIsOpenedSavedAndExportedAsCsvAndText()
		{
			// 90 min run, one Rotor_Blocked alarm.
			byte[] block = new byte[LogData.OffsetAlarms + LogData.AlarmEntrySize];
			block[LogData.OffsetTotalOperationTime + 3] = 90;
			block[LogData.OffsetAlarmCount + 1] = 1;
			block[LogData.OffsetAlarms + 9] = (byte)StateBits.Rotor_Blocked;
			string opened = Path.Combine(this.folder, "in.clf"), saved = Path.Combine(this.folder, "out.clf");
			File.WriteAllBytes(opened, block);
			using (FormHarness window = new FormHarness(this.drive))
			{
				window.SelectTab("tabPageLog");
				ClickAndAnswerFileDialog(window, "buttonLogFileOpen", opened);
				Assert.Equal("01:30:00", window.Text("textBoxLogOperationTime"));
				Assert.Equal(1, window.Ui(() => window.Field<DataGridView>("dataGridViewLogAlarm").Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow)));

				ClickAndAnswerFileDialog(window, "buttonLogSave", saved);
				Assert.Equal(block, File.ReadAllBytes(saved).Take(block.Length));
				ClickAndAnswerFileDialog(window, "buttonLogExport", Path.Combine(this.folder, "log.csv"));
				Assert.Contains("Total operation time; 01:30:00", File.ReadAllText(Path.Combine(this.folder, "log.csv")));
				ClickAndAnswerFileDialog(window, "buttonLogExport", Path.Combine(this.folder, "log.txt"), 1);
				Assert.Contains("Rotor_Blocked", File.ReadAllText(Path.Combine(this.folder, "log.txt")));
			}
		}

		[Fact]
		public void FirmwareAndConfigDownloadsThenRefreshShowTheNewVersions()
		{
			string firmware = DeviceJobsTests.WriteImage(this.folder, "1014_MOC_F_V253"), motor = Path.Combine(this.folder, "Motor_33_2.mcf");
			File.WriteAllBytes(motor, DeviceJobsTests.Config(33, 2, 62));
			using (FormHarness window = new FormHarness(this.drive))
			{
				window.SelectTab("tabPageFirmware_Config");
				window.Ui(() => window.Field<TextBox>("textBoxFirmwareMOCFile").Text = firmware);
				window.Click("buttonFirmwareMOCDownload");
				Assert.Equal("2.53", window.Text("textBoxFirmwareMOCDriveVersion"));

				window.Ui(() => window.Field<TextBox>("textBoxFirmwareMotorFile").Text = motor);
				window.Click("buttonFirmwareMotorDownload");
				Assert.Equal("Var 33 Ver 2", window.Text("textBoxFirmwareMCFDriveVersion"));

				// A locked drive is unlocked for the download and locked again after it; a file that
				// is no S-record fails the download, and a message box tells of the lock.
				File.WriteAllText(firmware, "no S-record");
				Mcv m = this.drive.NewMcv();
				Assert.True(m.LockTheFirmware_OpenClose());
				bool? successful = null;
				window.Ui(() => window.Field<BackgroundWorker>("backgroundWorkerGetVersion").RunWorkerCompleted += (s, e) => successful = successful ?? ((MCV_PC_Tool.BackgroundWorkerResult)e.Result).successful);
				// The job shows the box on its own thread.
				window.ClickAndAnswer("buttonFirmwareMOCDownload", box => box.BeginInvoke((Action)(() => box.Controls.OfType<Button>().First().PerformClick())));
				window.WaitIdle();
				Assert.False(successful);
				bool locked;
				Assert.True(m.ReadAndClearFirmwareLocked_OpenClose(out locked) && locked);
			}
		}
	}
}
