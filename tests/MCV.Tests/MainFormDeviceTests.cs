using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LANNERIO.Drive;
using LANNERIO.MCV;
using Xunit;

namespace MCV.Tests
{
	/// <summary>
	/// The device tabs' jobs started from their buttons in the main window, against the simulated
	/// drive, with the result read in the window.
	/// </summary>
	public class MainFormDeviceTests : IClassFixture<DriveFixture>, IDisposable
	{
		private readonly DriveFixture drive;
		private readonly string folder = Path.Combine(Path.GetTempPath(), "mcv-window-" + Guid.NewGuid().ToString("N"));

		static MainFormDeviceTests()
		{
			// The Setup tab saves ToolConfig.xml in the user's settings folder: a folder of the
			// tests' own keeps the user's file.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "mcv-tests-settings"));
		}

		public MainFormDeviceTests(DriveFixture drive)
		{
			this.drive = drive;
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
			IAsyncResult click = window.Form.BeginInvoke((Action)(() => window.Field<Button>(button).PerformClick()));
			Form dialog = null;
			for (int i = 0; i < 100 && dialog == null; i++)
			{
				Thread.Sleep(100);
				dialog = window.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != window.Form));
			}
			window.Ui(() =>
			{
				ComboBox[] boxes = dialog.Controls.Cast<Control>().Where(c => c.GetType() == typeof(ComboBox)).Cast<ComboBox>().ToArray();
				boxes[0].SelectedIndex = fileType;
				boxes[1].Text = path;
				dialog.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
			});
			window.Form.EndInvoke(click);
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

		[Fact]
		public void SetupSearchPutsTheDrivesIdInTheSettingsAndTheDeviceSettingsAreSetAndGot()
		{
			using (FormHarness window = new FormHarness(this.drive))
			{
				window.SelectTab("tabPageSetup");
				Set(window, "numericUpDownSetupSerialPortModBusId", 1);
				window.Click("buttonSetupSearchModbusId");
				Assert.Equal(DriveFixture.Address.ToString(), window.Text("numericUpDownSetupSerialPortModBusId"));
				Thread.Sleep(500);
				Assert.Equal(DriveFixture.Address, window.Ui(() => window.Field<MCV_Tool_Config_t>("config").Port.ModBusID));

				window.Click("buttonSetupDeviceComGet");
				Assert.Equal(DriveFixture.Address.ToString(), window.Text("numericUpDownSetupDeviceComModbusID"));
				Set(window, "numericUpDownSetupBACnetMAC", 7);
				// Set shows what the drive holds afterwards.
				window.Click("buttonSetupDeviceComSet");
				Assert.Equal("7", window.Text("numericUpDownSetupBACnetMAC"));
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
			}
		}

		[Fact]
		public void LogGetFillsTheGridsAndTheCounters()
		{
			using (FormHarness window = new FormHarness(this.drive))
			{
				window.SelectTab("tabPageLog");
				window.Click("buttonLogGet");
				Assert.Equal(5, window.Ui(() => window.Field<DataGridView>("dataGridViewLogMaxData").Rows.Count));
				Assert.EndsWith("kWh", window.Text("textBoxLogTotalPowerConsumption"));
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
			// An S-record image whose header holds its file name, as SoftwareStruct names firmware.
			const string image = "1014_MOC_F_V253";
			Func<int, byte[], string> record = (type, body) => "S" + type + BitConverter.ToString(body).Replace("-", "") + ((byte)~body.Sum(b => b)).ToString("X2");
			string firmware = Path.Combine(this.folder, image + ".srec"), motor = Path.Combine(this.folder, "Motor_33_2.mcf");
			File.WriteAllLines(firmware, new[]
			{
				record(0, new byte[] { (byte)(image.Length + 3), 0, 0 }.Concat(Encoding.ASCII.GetBytes(image)).ToArray()),
				record(1, new byte[] { 7, 0x10, 0, 1, 2, 3, 4 }),
				record(9, new byte[] { 3, 0x10, 0 }),
			});
			File.WriteAllBytes(motor, new byte[] { 0, 33, 0, 2 }.Concat(new byte[58]).ToArray());
			using (FormHarness window = new FormHarness(this.drive))
			{
				window.SelectTab("tabPageFirmware_Config");
				window.Ui(() => window.Field<TextBox>("textBoxFirmwareMOCFile").Text = firmware);
				window.Click("buttonFirmwareMOCDownload");
				Assert.Equal("2.53", window.Text("textBoxFirmwareMOCDriveVersion"));

				window.Ui(() => window.Field<TextBox>("textBoxFirmwareMotorFile").Text = motor);
				window.Click("buttonFirmwareMotorDownload");
				Assert.Equal("Var 33 Ver 2", window.Text("textBoxFirmwareMCFDriveVersion"));
			}
		}
	}
}
