using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LANNERIO.Drive;
using LANNERIO.MCV;
using LANNERIO.ModBus;
using Xunit;
using Mcv = LANNERIO.MCV.MCV;

namespace MCV.Tests
{
	/// <summary>
	/// The device jobs through MCV as the tool calls them, over the virtual line to the simulated
	/// drive. Each test leaves the drive as the others expect it (address, no alarm).
	/// </summary>
	public class DeviceJobsTests : IClassFixture<DriveFixture>
	{
		private readonly DriveFixture drive;

		public DeviceJobsTests(DriveFixture drive)
		{
			this.drive = drive;
		}

		/// <summary>
		/// A config block that starts with its variant and version words (big-endian).
		/// </summary>
		private static byte[] Config(ushort variant, ushort version, int length)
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
		public void InfoShowsTheRegistersStateBitsAndTheProductIdWritten()
		{
			ProductID written = new ProductID { ProductionOrderNumber = 1234567, SerialNumberOfBatch = 42, ProductionWeek = 7, ProductionYear = 26, ProductName = "MCV 7.5 kW" };
			Assert.True(this.drive.NewMcv().SetProductId_OpenClose(written, SimulatedDrive.ProductIdPassword));

			Mcv m = this.drive.NewMcv();
			InputRegister_t inputs;
			StateBits_t status;
			ProductID read;
			Assert.True(m.GetInputRegister_OpenClose(out inputs));
			Assert.True(m.GetStatusBits_OpenClose(out status));
			Assert.True(m.HasProductID);
			Assert.True(m.GetProductId_OpenClose(out read));

			// The version probes pass at the firmware's own version.
			Assert.Equal(m.ActualVersion, m.CompatibleVersion);
			Assert.Equal(m.ActualVersion, inputs.AOC_SW_Version);
			Assert.Equal(200, (ushort)inputs.MOC_BootVersion);
			Assert.False(status.ThereIsAnError() || status.ThereIsAnAlarm());
			Assert.Equal(written, read);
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
		public void SearchFindsTheDriveAtTheAddressTheComSettingsGaveIt()
		{
			const byte moved = 52;
			Mcv m = this.drive.NewMcv();
			HoldingRegister_t holding;
			Coils_t coils;
			Assert.True(m.GetHoldingRegister_OpenClose(out holding));
			Assert.True(m.GetCoilsBits_OpenClose(out coils));
			Assert.Equal(DriveFixture.Address, holding[HoldingRegister.ModbusID]);

			holding[HoldingRegister.ModbusID] = moved;
			try
			{
				Assert.True(m.SetDeviceComunication_OpenClose(holding, coils));
				byte found;
				Assert.True(this.drive.NewMcv().ModBusFindDevice_OpenClose(out found));
				Assert.Equal(moved, found);
			}
			finally
			{
				holding[HoldingRegister.ModbusID] = DriveFixture.Address;
				this.drive.NewMcv(moved).SetDeviceComunication_OpenClose(holding, coils);
			}
		}

		[Fact]
		public void ConfigureSetWritesWhatConfigureGetReads()
		{
			Mcv m = this.drive.NewMcv();
			HoldingRegister_t holding;
			Coils_t coils;
			InputRegister_t inputs;
			VariantConfigInfo_t[] motors, fans;
			Assert.True(m.GetHoldingRegister_OpenClose(out holding));
			Assert.True(m.GetCoilsBits_OpenClose(out coils));
			Assert.True(m.GetInputRegister_OpenClose(out inputs));
			Assert.True(m.GetMotorConfigList_OpenClose(out motors));
			Assert.True(m.GetFanConfigList_OpenClose(out fans));

			ushort maxRpm = (ushort)(holding[HoldingRegister.MaxRpm] + 100);
			bool counterClockwise = coils.RotationDirection == Coils_t.RotationDirection_t.Clockwise;
			holding[HoldingRegister.MaxRpm] = maxRpm;
			coils.RotationDirection = counterClockwise ? Coils_t.RotationDirection_t.CounterClockwise : Coils_t.RotationDirection_t.Clockwise;
			Assert.True(this.drive.NewMcv().SetConfigure_OpenClose(holding, coils, holding.DriveType));
			Assert.True(this.drive.NewMcv().SetDriveType_OpenClose(5));

			m = this.drive.NewMcv();
			Assert.True(m.GetHoldingRegister_OpenClose(out holding));
			Assert.True(m.GetCoilsBits_OpenClose(out coils));
			Assert.True(m.GetInputRegister_OpenClose(out inputs));
			Assert.Equal(maxRpm, holding[HoldingRegister.MaxRpm]);
			Assert.Equal(counterClockwise, coils.RotationDirection == Coils_t.RotationDirection_t.CounterClockwise);
			Assert.Equal(HoldingRegister_t.DriveTypeEnum.AC_OpenLoop, holding.DriveType);
			Assert.Equal(5, inputs[InputRegister.DRIVE_TYPE]);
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
			Assert.Equal(new ushort[] { 1201, 3, 41, 2, 51, 4, 61, 5, 7, 301 }, new[]
			{
				inputs.ControllerConfigVariant.RAW, inputs.ControllerConfigVersion, inputs.MotorConfigVariant.RAW, inputs.MotorConfigVersion,
				inputs.FanConfigVariant.RAW, inputs.FanConfigVersion, inputs.GridConfigVariant.RAW, inputs.GridConfigVersion,
				inputs.UserConfigVariant.RAW, inputs.UserConfigVersion,
			});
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

		[Fact]
		public void LogShowsTheOvercurrentAlarmAndClearsLikeThePowerCounter()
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

			LogData log;
			Assert.True(this.drive.NewMcv().GetLog_OpenClose(out log));
			Assert.Contains(StateBits.I_HI_Alarm, log.AlarmLog.Select(a => a.Type));
			Assert.True(log.TotalPowerConsumption > 0);
			Assert.True(log.Max_Input_Voltage.Value > 0);

			Assert.True(this.drive.NewMcv().ClearTotalPowerConsumption_OpenClose());
			Assert.True(this.drive.NewMcv().ClearLog_OpenClose());
			Assert.True(this.drive.NewMcv().GetLog_OpenClose(out log));
			Assert.Empty(log.AlarmLog);
			Assert.Equal(0, log.TotalPowerConsumption);
		}

		/// <summary>
		/// An S-record image: its header (S0) holds the file name, eight data lines (S1), the end
		/// line (S9). The file is named as SoftwareStruct parses firmware names.
		/// </summary>
		private static string WriteImage(string folder, string name)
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

		[Fact]
		public void AocAndMocDownloadsBringTheImagesVersions()
		{
			string folder = Path.Combine(Path.GetTempPath(), "mcv-firmware-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				Assert.True(this.drive.NewMcv().ProgramMOC_OpenClose(WriteImage(folder, "1014_MOC_F_V253")));
				Assert.True(this.drive.NewMcv().ProgramAOC_OpenClose(WriteImage(folder, "1014_AOC_A_V252"), -1));

				InputRegister_t inputs;
				Assert.True(this.drive.NewMcv().GetInputRegister_OpenClose(out inputs));
				Assert.Equal(253, (ushort)inputs.MOC_SW_Version);
				Assert.Equal(252, (ushort)inputs.AOC_SW_Version);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
