using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LANNERIO.MCV;
using MCV_PC_Tool;
using Xunit;
using Mcv = LANNERIO.MCV.MCV;

namespace MCV.Tests
{
	/// <summary>
	/// The production recipe: run through MCV against the simulated drive, and saved and opened
	/// on the Production tab.
	/// </summary>
	public class ProductionTests : DriveTests
	{
		public ProductionTests(DriveFixture drive) : base(drive)
		{
		}

		/// <summary>
		/// A config file named as the tool names them, holding its variant and version words.
		/// </summary>
		private static string WriteConfig(string folder, string name, ushort variant, ushort version, string extension)
		{
			string path = Path.Combine(folder, String.Format("{0}_{1}_{2}.{3}", name, variant, version, extension));
			File.WriteAllBytes(path, DeviceJobsTests.Config(variant, version, 8));
			return path;
		}

		/// <summary>
		/// No firmware steps (DeviceJobsTests downloads firmware; here MCV would wait 5 s per MOC).
		/// MCV starts at another id: only the recipe's id after programming reaches the drive.
		/// </summary>
		[Fact]
		public void RecipeWritesTheConfigsAndSetsAndChecksTheVariantsAtTheIdAfterProgramming()
		{
			string folder = Path.Combine(Path.GetTempPath(), "mcv-production-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				MCV_Production_Config_t recipe = MCV_Production_Config_t.GetDefault();
				recipe.ChangeModbusIdAfterProgramming = true;
				recipe.ModbusIdAfterProgramming = DriveFixture.Address;
				recipe.ControllerConfigWrite = recipe.MotorConfigWrite = recipe.FanConfigWrite = recipe.GridConfigWrite = recipe.UserConfigWrite = true;
				recipe.ControllerConfigFile = WriteConfig(folder, "Controller", 1201, 3, "ccf");
				recipe.MotorConfigFiles = new[] { WriteConfig(folder, "Motor", 41, 2, "mcf"), WriteConfig(folder, "Motor", 42, 2, "mcf") };
				recipe.FanConfigFiles = new[] { WriteConfig(folder, "Fan", 51, 4, "fcf") };
				recipe.GridConfigFile = WriteConfig(folder, "Grid", 61, 5, "gcf");
				recipe.UserConfigFile = WriteConfig(folder, "User", 7, 301, "udf");
				recipe.DeleteAllMotorConfig = recipe.DeleteAllFanConfig = true;
				recipe.SetDefaultMotorVariant = recipe.SetDefaultFanVariant = true;
				recipe.MotorVariant = 41;
				recipe.FanVariant = 51;
				recipe.ValidateMotorVariant = recipe.ValidateFanVariant = recipe.ValidateGridVariant = true;
				recipe.GridVariant = "61";
				// The simulated drive takes the variants at once after the user config.
				Assert.True(this.drive.NewMcv((byte)(DriveFixture.Address + 1)).RunProductionConfigFile(recipe, 0));

				Mcv m = this.drive.NewMcv();
				InputRegister_t inputs;
				VariantConfigInfo_t[] motors;
				Assert.True(m.GetInputRegister_OpenClose(out inputs));
				Assert.True(m.GetMotorConfigList_OpenClose(out motors));
				Assert.Equal(new ushort[] { 1201, 3, 41, 2, 51, 4, 61, 5, 7, 301 }, DeviceJobsTests.ConfigVariantsAndVersions(inputs));
				Assert.Equal(new ushort[] { 41, 42 }, motors.Select(v => v.Variant));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// A MOC step that does not program (its file missing, or named for another product)
		/// fails the run, and the user config after it is not written.
		/// </summary>
		[Fact]
		public void RecipeWhoseMocIsNotProgrammedFailsAndSkipsTheStepsAfterIt()
		{
			string folder = Path.Combine(Path.GetTempPath(), "mcv-production-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				MCV_Production_Config_t recipe = MCV_Production_Config_t.GetDefault();
				recipe.MOC_ProgrammWrite = recipe.UserConfigWrite = true;
				recipe.UserConfigFile = WriteConfig(folder, "User", 9, 309, "udf");
				Mcv m = this.drive.NewMcv();
				InputRegister_t inputs;
				foreach (string moc in new[] { "1014_MOC_F_V252.srec", "1015_MOC_F_V252.srec" })
				{
					recipe.MOC_ProgrammFile = Path.Combine(folder, moc);
					Assert.False(m.RunProductionConfigFile(recipe, 0), moc);
				}
				Assert.True(m.GetInputRegister_OpenClose(out inputs));
				Assert.NotEqual(309, inputs.UserConfigVersion);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// Every Production control is set, the recipe saved, the controls changed and the recipe
		/// opened again: saving once more (as Start, through SyncProductionConfig) gives the same
		/// file, the flags the tab has no control for included. A file that is not a recipe throws
		/// the exception on which the tab falls back to the default recipe.
		/// </summary>
		[Fact]
		public void RecipeSavedAndOpenedOnTheTabIsTheOneStartRuns()
		{
			string first = Path.GetTempFileName(), second = Path.GetTempFileName();
			FieldInfo[] controls = typeof(MainForm).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
				.Where(f => f.Name.StartsWith("checkBoxProduction") || f.Name.StartsWith("textBoxProduction") || f.Name.StartsWith("numericUpDownProduction")).ToArray();
			Action<MainForm, string, string> call = (form, method, file) =>
				typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { file });
			Action<MainForm, bool> fill = (form, set) =>
			{
				foreach (FieldInfo field in controls)
				{
					object control = field.GetValue(form);
					if (control is CheckBox)
						((CheckBox)control).Checked = set;
					else if (control is TextBox)
						((TextBox)control).Text = set ? "/recipe/" + field.Name + "_1_2.x" : "";
					else
						((NumericUpDown)control).Value = set ? 42 : 7;
				}
			};
			try
			{
				using (FormHarness window = new FormHarness(this.drive))
				{
					window.Ui(() =>
					{
						fill(window.Form, true);
						MCV_Production_Config_t recipe = window.Field<MCV_Production_Config_t>("productionConfig");
						recipe.ValidateMotorVariant = recipe.DeleteAllFanConfig = true;
						recipe.GridVariant = "61";
						call(window.Form, "SaveProductionConfig", first);
						fill(window.Form, false);
						call(window.Form, "LoadProductionConfig", first);
						call(window.Form, "SaveProductionConfig", second);
					});
					Assert.Contains("<MotorVariant>42</MotorVariant>", File.ReadAllText(first));
					Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
				}
				File.WriteAllText(second, "<ToolConfig />");
				Assert.Throws<InvalidOperationException>(() => MCV_Production_Config_t.LoadConfig(second));
			}
			finally
			{
				File.Delete(first);
				File.Delete(second);
			}
		}
	}
}
