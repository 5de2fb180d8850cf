/*
 * Drives the window's config editor and config generator on the UI thread of FormHarness, reaching
 * private fields and methods by reflection where a user would pass through a file dialog. Editor
 * tests load a descriptor and bytes into the form's config field and fill the grid, then edit
 * cells and compare the grid text with the bytes the config holds. Generator tests open files
 * through the form's open method, press its buttons and read text boxes, calculators and the speed
 * chart. The last two tests send configs to the simulated drive and expect the window to show what
 * the drive returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using LANNERIO.MCV;
using Xunit;

namespace MCV.Tests
{
	/// <summary>
	/// The config editor (Motor/Fan/Controller config) and the config generator in the main
	/// window. Their Open and Save buttons ask for a file in a dialog: the tests take the steps
	/// behind the dialog (the editor's descriptor and file load with its grid fill, the
	/// generator's ConfigGenerator_OpenConfig); saving is left to the manual run.
	/// </summary>
	public class MainFormEditorTests : DriveTests
	{
		public MainFormEditorTests(DriveFixture drive) : base(drive)
		{
		}

		/// <summary>
		/// Looks up the private instance method by name and by the runtime types of the arguments,
		/// so a bool argument selects a bool parameter. A null argument would throw on GetType. The
		/// call runs on the UI thread and its result comes back boxed.
		/// </summary>
		private static object Call(FormHarness window, string method, params object[] arguments)
		{
			return window.Ui(() => typeof(MCV_PC_Tool.MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, Array.ConvertAll(arguments, a => a.GetType()), null).Invoke(window.Form, arguments));
		}

		private static DataGridView Grid(FormHarness window)
		{
			return window.Field<DataGridView>("dataGridViewMotorFanConfig");
		}

		private static Config_t Editor(FormHarness window)
		{
			return window.Field<Config_t>("ControllerMotorFanUserConfig");
		}

		/// <summary>
		/// The editor's Open after the dialog: the descriptor, then the file's data, then the grid.
		/// </summary>
		private static void EditorLoad(FormHarness window, string descriptor, byte[] data)
		{
			// Runs on the UI thread, whose current directory FormHarness set to the build output,
			// so the relative Config folder resolves there. The data goes into the config before
			// it becomes the form's field, and the grid is filled only afterwards, from that
			// field.
			window.Ui(() =>
			{
				Config_t config = Config_t.LoadConfigDescription(Path.Combine("Config", descriptor));
				config.Data = data;
				typeof(MCV_PC_Tool.MainForm).GetField("ControllerMotorFanUserConfig", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window.Form, config);
			});
			Call(window, "MotorFanConfig_CopyConfigDescriptionToGridView");
		}

		/// <summary>
		/// Types text into a cell as a user does: the value check runs when the edit ends.
		/// </summary>
		private static void Edit(FormHarness window, int row, string column, string text)
		{
			window.Ui(() =>
			{
				DataGridView grid = Grid(window);
				grid.CurrentCell = grid.Rows[row].Cells[column];
				grid.BeginEdit(true);
				grid.EditingControl.Text = text;
				grid.EndEdit();
				// CancelEdit closes any edit that EndEdit left open, as after a refused value, so
				// the next Edit starts from a closed cell.
				grid.CancelEdit();
			});
		}

		private static string Cell(FormHarness window, int row, string column)
		{
			return window.Ui(() => Convert.ToString(Grid(window).Rows[row].Cells[column].Value));
		}

		private static byte[] MotorFile(ushort variant)
		{
			// Takes the first motor file shipped with the generator defaults and overwrites its
			// first two bytes with the variant, big-endian: 9 gives 00 09. The tests expect row 0
			// of the editor grid and the generator's variant box to show it.
			byte[] data = File.ReadAllBytes(Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConfigGeneratorDefault", "Motor"), "*.mcf")[0]);
			data[0] = (byte)(variant >> 8);
			data[1] = (byte)variant;
			return data;
		}

		[Fact]
		public void EditorShowsALoadedFileAndTakesOnlyCheckedValues()
		{
			using (FormHarness window = new FormHarness(this.drive))
			{
				window.SelectTab("tabPageMotor_Fan_ControllerConfig");
				Assert.Equal(new[] { "Motor", "Fan", "Grid", "ControllerConfig", "UserConfigVersion1" },
					window.Ui(() => window.Field<ComboBox>("comboBoxMotorFanConfigConfigType").Items.Cast<object>().Select(o => o.ToString()).ToArray()));

				EditorLoad(window, "MotorConfigPM.xml", MotorFile(5));
				Assert.Equal("5", Cell(window, 0, "ColumnValue"));
				Assert.Equal("750", Cell(window, 3, "ColumnValue"));
				// The descriptor's default of MotorType (1), not the blank of the row layout.
				Assert.Equal("1", Cell(window, 2, "ColumnDefault_Value"));
				Assert.Equal((ushort)1, Editor(window).ContentDescriptions[2].DefaultValue);

				// Row 1 takes 3. 70000 lies above the ushort maximum 65535 and abc is no number,
				// so both are refused and pwr _max keeps 750 in the bytes and in the grid.
				Edit(window, 1, "ColumnValue", "3");
				Edit(window, 3, "ColumnValue", "70000");
				Edit(window, 3, "ColumnValue", "abc");
				Assert.Equal(3, Editor(window).GetData<ushort>("Motor Config Ver"));
				Assert.Equal(750, Editor(window).GetData<ushort>("pwr _max"));
				Assert.Equal("750", Cell(window, 3, "ColumnValue"));
			}
		}

		/// <summary>
		/// An inserted line takes in turn each storage type the value check names (the shipped
		/// descriptors use none of them): its row gets the type's layout, takes a value of the
		/// type at the line's offset and refuses one outside it.
		/// </summary>
		[Fact]
		public void EditorLineTakesEachCheckedStorageType()
		{
			using (FormHarness window = new FormHarness(this.drive))
			{
				window.SelectTab("tabPageMotor_Fan_ControllerConfig");
				// In the empty grid, its new row current, the first line goes before the new row.
				window.Ui(() => Grid(window).CurrentCell = Grid(window).Rows[0].Cells[0]);
				window.Click("buttonMotorFanConfigDescriptorInsertLine");
				Assert.Single(Editor(window).ContentDescriptions);
				Assert.True(window.Ui(() => Grid(window).Rows.Count == 2 && Grid(window).Rows[1].IsNewRow));

				// Bytes 0 4 0 1 are variant 4, version 1. The line inserted next is set to offset
				// 4, past them.
				EditorLoad(window, "GridConfig.xml", new byte[] { 0, 4, 0, 1 });
				window.Ui(() => Grid(window).CurrentCell = Grid(window).Rows[1].Cells[0]);
				window.Click("buttonMotorFanConfigDescriptorInsertLine");
				Edit(window, 2, "ColumnOffset", "4");
				Edit(window, 2, "ColumnBit", "4");
				// Each case is a type, a value it takes and one it refuses: 16 is past a nibble's
				// 15, 256 past a byte, 128 past an sbyte's 127, -1 below an unsigned type,
				// 3000000000 past Int32 and x no number. Enum has no refused value.
				foreach (string[] test in new[]
				{
					new[] { "Nibble", "9", "16" }, new[] { "Byte", "200", "256" }, new[] { "SByte", "-5", "128" },
					new[] { "UInt24", "70000", "-1" }, new[] { "UInt32", "4000000000", "-1" }, new[] { "Int32", "-100000", "3000000000" },
					new[] { "Frac16", "0.5", "x" }, new[] { "SFrac16", "-3.5", "x" }, new[] { "Enum", "7", null },
				})
				{
					Config_t.DataType dataType = (Config_t.DataType)Enum.Parse(typeof(Config_t.DataType), test[0]);
					window.Ui(() => Grid(window).Rows[2].Cells["ColumnDataType"].Value = test[0]);
					Assert.Equal(dataType, Editor(window).ContentDescriptions[2].DataType);
					Assert.True(window.Ui(() => Grid(window).Rows[2].Cells.Count == Grid(window).Columns.Count));

					Edit(window, 2, "ColumnValue", test[1]);
					Assert.Equal(Config_t.Parse(test[1], dataType), Editor(window).GetData(2));
					Assert.Equal(test[1], Cell(window, 2, "ColumnValue"));
					// A copy taken after the accepted value, so a refused edit must leave the
					// bytes unchanged to equal it.
					byte[] data = (byte[])Editor(window).Data.Clone();
					if (test[2] != null)
					{
						Edit(window, 2, "ColumnValue", test[2]);
						Assert.Equal(data, Editor(window).Data);
					}
					// The line's value sits at offset 4, so the variant and version in the first
					// four bytes must stay 0 4 0 1 for every type.
					Assert.Equal(new byte[] { 0, 4, 0, 1 }, data.Take(4).ToArray());
				}
			}
		}

		[Fact]
		public void GeneratorOpensFilesFindsGainsAndDrawsTheirResponses()
		{
			string folder = Path.Combine(Path.GetTempPath(), "mcv-editor-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				string motor = Path.Combine(folder, "m.mcf"), fan = Path.Combine(folder, "f.fcf"), ac = Path.Combine(folder, "ac.mcf");
				File.WriteAllBytes(motor, MotorFile(5));
				// Fan file: variant 3, version 1, then the big-endian words 2500, 800 and 1400.
				File.WriteAllBytes(fan, new byte[] { 0, 3, 0, 1, 0x09, 0xC4, 0x03, 0x20, 0x05, 0x78 });
				// AC: variant 7, type 2, R_s 2.5, R_r 1.8, L_s 0.25, L_r 0.26, L_m 0.24 Ohm/H.
				File.WriteAllBytes(ac, new byte[] { 0, 7, 0, 1, 0, 2, 4, 0x4C, 0x09, 0xC4, 0x07, 0x08, 0x09, 0xC4, 0x0A, 0x28, 0x09, 0x60, 0, 2, 0x07, 0xD0, 0x04, 0xB0 });
				using (FormHarness window = new FormHarness(this.drive))
				{
					window.SelectTab("tabPageConfigGenerator");
					// False reads the file as a PM motor or fan config; further down, true makes
					// the same method read an AC motor file.
					Assert.True((bool)Call(window, "ConfigGenerator_OpenConfig", motor, false));
					Assert.True((bool)Call(window, "ConfigGenerator_OpenConfig", fan, false));
					Call(window, "ConfigGeneratorSetActive", true);
					Assert.Equal("2.5", window.Text("textBoxConfigGeneratorMotorR"));
					Assert.Equal("0.025", window.Text("textBoxConfigGeneratorFanInertia"));

					// An edited quantity counts for the gains.
					window.Ui(() => window.Field<TextBox>("textBoxConfigGeneratorMotorR").Text = "5");
					window.Click("buttonConfigGeneratorAutoGain_PM");
					ConfigCalc_PM pm = window.Field<ConfigCalc_PM>("configGenerator_mfccs_PM");
					Assert.Equal("5", window.Text("textBoxConfigGeneratorMotorR"));
					Assert.Equal("10000", window.Text("textBoxConfigGeneratorIReg_Ki_d"));
					Assert.Equal("24", window.Text("textBoxConfigGeneratorIReg_Kp_d"));
					Assert.Equal("0.19657", window.Text("textBoxConfigGeneratorSpeedReg_Kp"));
					// Point 10 of the chart is expected to equal the step response at 1.0, to nine
					// decimals.
					Assert.Equal(pm.SpeedRegStepResponseFunction(1.0), SpeedChartAt(window, 10), 9);

					window.Ui(() => window.Field<TrackBar>("trackBarConfigGeneratorIRegGain_d").Value = 10);
					// Kp d is expected at 66 with the bar at 10. The next test expects 42 at 6, 24
					// at 3 and 18 at 2, six per bar step.
					Assert.Equal("66", window.Text("textBoxConfigGeneratorIReg_Kp_d"));

					Assert.True((bool)Call(window, "ConfigGenerator_OpenConfig", ac, true));
					Assert.Equal("2.5", window.Text("textBoxConfigGeneratorMotor_R_s"));
					Assert.Equal("0.24", window.Text("textBoxConfigGeneratorMotor_L_m"));
					// The AC open empties the PM resistance box, while the PM calculator still
					// holds the 5 edited before.
					Assert.Equal("", window.Text("textBoxConfigGeneratorMotorR"));
					Assert.Equal(2.5, window.Field<ConfigCalc_AC>("configGenerator_mfccs_AC").R_s, 9);
					Assert.Equal(5, pm.R, 9);
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void GeneratorNewLoadsTheChosenDefaultPair()
		{
			using (FormHarness window = new FormHarness(this.drive))
			{
				window.SelectTab("tabPageConfigGenerator");
				string[] powerSizes = null;
				// Captures the chooser's power sizes, then accepts the selection through its
				// AcceptButton.
				window.ClickAndAnswer("buttonConfigGeneratorNewConfig_PM", chooser =>
				{
					powerSizes = chooser.Controls.OfType<ListBox>().Single().Items.Cast<string>().ToArray();
					((Button)chooser.AcceptButton).PerformClick();
				});
				// With 750 W the only choice, accepting loads that pair's motor and fan values and
				// enables the PM auto gain.
				Assert.Equal(new[] { "750 W" }, powerSizes);
				Assert.Equal("750", window.Text("textBoxConfigGeneratorMotorMaxShaftPower"));
				Assert.Equal("2.5", window.Text("textBoxConfigGeneratorMotorR"));
				Assert.Equal("0.02", window.Text("textBoxConfigGeneratorFanInertia"));
				Assert.True(window.Ui(() => window.Field<Button>("buttonConfigGeneratorAutoGain_PM").Enabled));
			}
		}

		/// <summary>
		/// A load takes the bandwidth of the loaded gains (Kp d 24 on L_d 0.012 H: 2000 rad/s), not the
		/// one the d bar was moved to before, so the bar scales from it.
		/// </summary>
		[Fact]
		public void GeneratorBarAfterALoadScalesFromTheLoadedGains()
		{
			// One temporary file, opened twice, so both loads read the same gains.
			string motor = Path.Combine(Path.GetTempPath(), "mcv-editor-" + Guid.NewGuid().ToString("N") + ".mcf");
			File.WriteAllBytes(motor, MotorFile(5));
			try
			{
				using (FormHarness window = new FormHarness(this.drive))
				{
					window.SelectTab("tabPageConfigGenerator");
					Call(window, "ConfigGenerator_OpenConfig", motor, false);
					TrackBar bar = window.Field<TrackBar>("trackBarConfigGeneratorIRegGain_d");
					// Bar 6 gives Kp d 42. The reload must put the bar back at 3, the position of
					// the loaded Kp 24, and bar 2 then scales from it to 18.
					window.Ui(() => bar.Value = 6);
					Assert.Equal("42", window.Text("textBoxConfigGeneratorIReg_Kp_d"));

					Call(window, "ConfigGenerator_OpenConfig", motor, false);
					Assert.Equal(3, window.Ui(() => bar.Value));
					window.Ui(() => bar.Value = 2);
					Assert.Equal("18", window.Text("textBoxConfigGeneratorIReg_Kp_d"));
				}
			}
			finally
			{
				File.Delete(motor);
			}
		}

		/// <summary>
		/// The y of the index-th point the speed response chart shows.
		/// </summary>
		private static double SpeedChartAt(FormHarness window, int index)
		{
			return window.Ui(() =>
			{
				DataPointCollection points = window.Field<Chart>("chartConfigGeneratorSpeedRegulatorResponse").Series[0].Points;
				// Reads the collection's private Y list by reflection instead of the points, so
				// the test depends on that field's name and type.
				return ((List<double>)typeof(DataPointCollection).GetField("Y", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(points))[index];
			});
		}

		[Fact]
		public void EditorSendsAConfigAndGetsItBackFromTheDrive()
		{
			using (FormHarness window = new FormHarness(this.drive))
			{
				window.SelectTab("tabPageMotor_Fan_ControllerConfig");
				EditorLoad(window, "MotorConfigPM.xml", MotorFile(9));
				// The motor config is sent first and the fan config after it, so the motor get
				// below must still return the motor bytes exactly.
				window.Click("buttonMotorFanConfigSendConfig");
				EditorLoad(window, "FanConfig.xml", new byte[] { 0, 3, 0, 1, 0, 0, 0, 0, 0, 0 });
				window.Click("buttonMotorFanConfigSendConfig");

				window.Click("buttonMotorFanConfigGetMotorConfig");
				Assert.Equal("Motor", window.Text("comboBoxMotorFanConfigConfigType"));
				Assert.Equal("9", Cell(window, 0, "ColumnValue"));
				Assert.Equal("750", Cell(window, 3, "ColumnValue"));
				Assert.Equal(MotorFile(9), Editor(window).Data);
			}
		}

		[Fact]
		public void GeneratorSendsItsConfigsAndGetsThemBackFromTheDrive()
		{
			string folder = Path.Combine(Path.GetTempPath(), "mcv-editor-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				string motor = Path.Combine(folder, "m.mcf"), fan = Path.Combine(folder, "f.fcf");
				File.WriteAllBytes(motor, MotorFile(6));
				File.WriteAllBytes(fan, new byte[] { 0, 4, 0, 1, 0x09, 0xC4, 0x03, 0x20, 0x05, 0x78 });
				using (FormHarness window = new FormHarness(this.drive))
				{
					window.SelectTab("tabPageConfigGenerator");
					Call(window, "ConfigGenerator_OpenConfig", motor, false);
					Call(window, "ConfigGenerator_OpenConfig", fan, false);
					Call(window, "ConfigGeneratorSetActive", true);
					window.Ui(() => window.Field<TextBox>("textBoxConfigGeneratorMotorR").Text = "3");
					window.Click("buttonConfigGeneratorSendConfigToDrive_PM");

					// The file is rewritten as variant 8 and reopened, so the window shows 8
					// before the get. The get must then bring back variant 6, the edited R 3 and
					// fan variant 4 from the drive.
					File.WriteAllBytes(motor, MotorFile(8));
					Call(window, "ConfigGenerator_OpenConfig", motor, false);
					Assert.Equal("8", window.Text("textBoxConfigGeneratorMotorVariant"));
					window.Click("buttonConfigGeneratorGetConfigFromDrive_PM");
					Assert.Equal("6", window.Text("textBoxConfigGeneratorMotorVariant"));
					Assert.Equal("3", window.Text("textBoxConfigGeneratorMotorR"));
					Assert.Equal("4", window.Text("textBoxConfigGeneratorFanVariant"));
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
