using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LANNERIO.Drive;
using LANNERIO.MCV;
using LANNERIO.ModBus;
using Xunit;
using Mcv = LANNERIO.MCV.MCV;

namespace MCV.Tests
{
	/// <summary>
	/// Device jobs and error paths the window tests do not reach, through MCV as the tool calls
	/// them, over the virtual line to the simulated drive.
	/// </summary>
	public class DeviceJobsTests : DriveTests
	{
		public DeviceJobsTests(DriveFixture drive) : base(drive)
		{
		}

		/// <summary>
		/// A config block that starts with its variant and version words (big-endian).
		/// </summary>
		internal static byte[] Config(ushort variant, ushort version, int length)
		{
			byte[] data = new byte[length];
			data[0] = (byte)(variant >> 8);
			data[1] = (byte)variant;
			data[2] = (byte)(version >> 8);
			data[3] = (byte)version;
			for (int i = 4; i < length; i++)
				data[i] = (byte)(7 * i + 1);
			return data;
		}

		[Fact]
		public void ProductIdWriteUnderAWrongPasswordIsRefused()
		{
			Mcv m = this.drive.NewMcv();
			InputRegister_t inputs;
			ProductID before, after;
			Assert.True(m.GetInputRegister_OpenClose(out inputs));
			Assert.True(m.GetProductId_OpenClose(out before));

			ProductID other = before;
			other.ProductName = before.ProductName + " (changed)";
			Assert.False(this.drive.NewMcv().SetProductId_OpenClose(other, (ushort)(SimulatedDrive.ProductIdPassword + 1)));

			Assert.True(m.GetProductId_OpenClose(out after));
			Assert.Equal(before, after);
		}

		[Fact]
		public void DeletedMotorAndFanVariantsLeaveTheList()
		{
			VariantConfigInfo_t[] list;
			Assert.True(this.drive.NewMcv().SendConfigMotor_OpenClose(Config(21, 1, 62)));
			Assert.True(this.drive.NewMcv().SendConfigMotor_OpenClose(Config(22, 1, 62)));
			Assert.True(this.drive.NewMcv().DeleteMotorConfig_OpenClose(21));
			// Gone: the drive answers that it did not exist.
			Assert.False(this.drive.NewMcv().DeleteMotorConfig_OpenClose(21));
			Assert.True(this.drive.NewMcv().GetMotorConfigList_OpenClose(out list));
			Assert.Contains((ushort)22, list.Select(v => v.Variant));
			Assert.DoesNotContain((ushort)21, list.Select(v => v.Variant));

			Assert.True(this.drive.NewMcv().SendConfigFan_OpenClose(Config(31, 1, 10)));
			Assert.True(this.drive.NewMcv().DeleteFanConfigAll_OpenClose());
			Assert.True(this.drive.NewMcv().GetFanConfigList_OpenClose(out list));
			Assert.Empty(list);
		}

		[Fact]
		public void EachConfigKindIsReadBackAsSent()
		{
			// The controller config is longer than one OJ frame carries.
			byte[] controller = Config(1201, 3, 250), motor = Config(41, 2, 62), fan = Config(51, 4, 10), grid = Config(61, 5, 20), user = Config(7, 301, 16);
			Assert.True(this.drive.NewMcv().SendConfigController_OpenClose(controller));
			Assert.True(this.drive.NewMcv().SendConfigMotor_OpenClose(motor));
			Assert.True(this.drive.NewMcv().SetMotorVariant_OpenClose(41));
			Assert.True(this.drive.NewMcv().SendConfigFan_OpenClose(fan));
			Assert.True(this.drive.NewMcv().SetFanVariant_OpenClose(51));
			Assert.True(this.drive.NewMcv().SendConfigGrid_OpenClose(grid));
			Assert.True(this.drive.NewMcv().SendConfigUser_OpenClose(user, true, true));
			Assert.True(this.drive.NewMcv().WaitForUnsafedUDFGetCleared_OpenClose());

			byte[] data;
			Assert.True(this.drive.NewMcv().GetControllerConfig_OpenClose(out data));
			Assert.Equal(controller, data);
			Assert.True(this.drive.NewMcv().GetMotorConfig_OpenClose(out data));
			Assert.Equal(motor, data);
			Assert.True(this.drive.NewMcv().GetFanConfig_OpenClose(out data));
			Assert.Equal(fan, data);
			Assert.True(this.drive.NewMcv().GetGridConfig_OpenClose(out data));
			Assert.Equal(grid, data);
			Assert.True(this.drive.NewMcv().GetUserConfig_OpenClose(out data));
			Assert.Equal(user, data);

			InputRegister_t inputs;
			Assert.True(this.drive.NewMcv().GetInputRegister_OpenClose(out inputs));
			Assert.Equal(new ushort[] { 1201, 3, 41, 2, 51, 4, 61, 5, 7, 301 }, ConfigVariantsAndVersions(inputs));
		}

		/// <summary>
		/// The variant and version words of the controller, motor, fan, grid and user config.
		/// </summary>
		internal static ushort[] ConfigVariantsAndVersions(InputRegister_t inputs)
		{
			return new[]
			{
				inputs.ControllerConfigVariant.RAW, inputs.ControllerConfigVersion, inputs.MotorConfigVariant.RAW, inputs.MotorConfigVersion,
				inputs.FanConfigVariant.RAW, inputs.FanConfigVersion, inputs.GridConfigVariant.RAW, inputs.GridConfigVersion,
				inputs.UserConfigVariant.RAW, inputs.UserConfigVersion,
			};
		}

		/// <summary>
		/// An S-record image: its header (S0) holds the file name, eight data lines (S1), the end
		/// line (S9). The file is named as SoftwareStruct parses firmware names.
		/// </summary>
		internal static string WriteImage(string folder, string name)
		{
			Func<int, uint, byte[], string> record = (type, address, data) =>
			{
				byte[] body = new byte[] { (byte)(data.Length + 3), (byte)(address >> 8), (byte)address }.Concat(data).ToArray();
				return "S" + type + BitConverter.ToString(body).Replace("-", "") + ((byte)~body.Sum(b => b)).ToString("X2");
			};
			List<string> lines = new List<string> { record(0, 0, Encoding.ASCII.GetBytes(name)) };
			for (int i = 0; i < 8; i++)
				lines.Add(record(1, (uint)(0x1000 + 16 * i), Enumerable.Range(16 * i, 16).Select(b => (byte)b).ToArray()));
			lines.Add(record(9, 0x1000, new byte[0]));
			string path = Path.Combine(folder, name + ".srec");
			File.WriteAllLines(path, lines);
			return path;
		}

		/// <summary>
		/// Here, not from the window: the window tests' drive must keep its firmware 2.51. The MOC
		/// download runs from the window (MainFormDeviceTests).
		/// </summary>
		[Fact]
		public void AocDownloadBringsTheImagesVersion()
		{
			string folder = Path.Combine(Path.GetTempPath(), "mcv-firmware-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				Assert.True(this.drive.NewMcv().ProgramAOC_OpenClose(WriteImage(folder, "1014_AOC_A_V252"), -1));

				InputRegister_t inputs;
				Assert.True(this.drive.NewMcv().GetInputRegister_OpenClose(out inputs));
				Assert.Equal(252, (ushort)inputs.AOC_SW_Version);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
