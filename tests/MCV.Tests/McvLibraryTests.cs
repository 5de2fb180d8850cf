/*
 * Checks the library's per-version lookups and the register images built on them, with no drive
 * attached. Each count comes from a table of firmware version rows. Each image (Coils_t,
 * InputRegister_t, HoldingRegister_t, StateBits_t) is built from a version and a word or bit array
 * sized for that version. The tests pin which members an older version lacks, and how raw words
 * read back as typed values.
 */
using System;
using LANNERIO.DV.Common;
using LANNERIO.MCV;
using Xunit;
using Mcv = LANNERIO.MCV.MCV;

namespace MCV.Tests
{
	public class McvVersionTableTests
	{
		/// <summary>
		/// Each count is looked up in the row whose version is the greatest one not above the
		/// version asked for.
		/// </summary>
		[Fact]
		public void CountsFollowTheRowAtOrBelowTheVersion()
		{
			Assert.Equal(37, Mcv.GetCoilCount(251));
			Assert.Equal(48, Mcv.GetInputRegisterCount(251));
			// 209 lies between the 208 and 210 rows and takes the 208 row.
			Assert.Equal(20, Mcv.GetCoilCount(209));
			Assert.Equal(29, Mcv.GetStateBitCount(209));
			// Below the first row gives the first row, above the last the last.
			Assert.Equal(14, Mcv.GetCoilCount(100));
			Assert.Equal(60, Mcv.GetHoldingRegisterCount(300));
			// A debug build is looked up as the compatible version given.
			Assert.Equal(31, Mcv.GetCoilCount(0x8000 | 213, 213));
			Assert.Equal(14, Mcv.GetCoilCount(0x8000 | 251));
		}

		[Fact]
		public void UdfStructureFollowsTheAocVersion()
		{
			// The structure number does not grow with the version: 212 gives 1, 213 to 219 give 0,
			// 220 to 249 give 3 and 250 gives 2.
			Assert.Equal(1, Mcv.GetUsesUDFStructureVersionFromAOCVersion(212));
			Assert.Equal(0, Mcv.GetUsesUDFStructureVersionFromAOCVersion(213));
			Assert.Equal(0, Mcv.GetUsesUDFStructureVersionFromAOCVersion(219));
			Assert.Equal(3, Mcv.GetUsesUDFStructureVersionFromAOCVersion(220));
			Assert.Equal(3, Mcv.GetUsesUDFStructureVersionFromAOCVersion(249));
			Assert.Equal(2, Mcv.GetUsesUDFStructureVersionFromAOCVersion(250));
			// With the top bit set and no compatible version given, the result matches the one at
			// 250.
			Assert.Equal(2, Mcv.GetUsesUDFStructureVersionFromAOCVersion(0x8000 | 213));
		}
	}

	public class RegisterImageTests
	{
		[Fact]
		public void CoilsOutsideTheVersionReadOffAndTheConfigureChoicesSetTheirCoils()
		{
			// At 202 the array ends before the FIRMWARE_LOCKED coil, so reading it gives false but
			// writing it throws.
			var coils = new Coils_t(202, new bool[Mcv.GetCoilCount(202)]);
			Assert.False(coils[CoilBits.FIRMWARE_LOCKED]);
			Assert.Throws<IndexOutOfRangeException>(() => coils[CoilBits.FIRMWARE_LOCKED] = true);

			coils = new Coils_t(251, new bool[Mcv.GetCoilCount(251)]);
			// Each choice is stored in coils, and the assert reads those coils back by index.
			coils.RotationDirection = Coils_t.RotationDirection_t.CounterClockwise;
			coils.SpeedControlMode = Coils_t.SpeedControlSource_t.AnalogInput;
			coils.StartStopSource = Coils_t.StartStopSource_t.AnalogInput;
			coils.AnalogStartVoltage = Coils_t.AnalogStartVoltage_t.Start_1V;
			Assert.True(coils[CoilBits.ROTATION_DIRECTION] && coils[CoilBits.CONTROL_ANALOG_INPUT]
				&& coils[CoilBits.ANALOG_START_SIGNAL] && coils[CoilBits.START_VOLTAGE_1V]);

			// With every coil false, autodetect is off and the protocol falls back to the Modbus
			// default.
			Assert.False(coils.ProtocolAutodetect);
			Assert.Equal(Coils_t.Protocol_t.ModBus_default, coils.ActiveProtocol);
			coils[CoilBits.AUTO_DETECT_COMMUNICATION] = true;
			coils[CoilBits.BACNET_ENABLE] = true;
			Assert.True(coils.ProtocolAutodetect);
			Assert.Equal(Coils_t.Protocol_t.BACnet_only, coils.ActiveProtocol);
		}

		[Fact]
		public void InputRegistersGiveVersionsVariantsAndEnergy()
		{
			ushort[] data = new ushort[Mcv.GetInputRegisterCount(207)];
			data[(int)InputRegister.AOC_BOOT_VERSION] = 150;
			data[(int)InputRegister.MOTOR_CONFIG_VARIANT] = 0x1234;
			// The word holds 0xFFF6 and is read back as signed, giving -10.
			data[(int)InputRegister.INT_TEMPERATURE] = unchecked((ushort)-10);
			var ir = new InputRegister_t(207, data);

			Assert.Equal(150, (ushort)ir.AOC_BootVersion);
			Assert.Equal(0x1234, ir.MotorConfigVariant.RAW);
			Assert.Equal(-10, ir.Temperature);
			// The grid registers come with 251; a 207 image reads them as 0.
			Assert.Equal(0, ir.GridConfigVariant.RAW);
			Assert.Equal(3012.25f, InputRegister_t.GetTotalPowerConsumtion(250, 12, 3));
		}

		[Fact]
		public void HoldingRegistersFollowTheVersionAndTheDriveType()
		{
			// A 202 image has no slot for Jumping_Frequency_Low_1, so the write throws.
			Assert.Throws<IndexOutOfRangeException>(() => new HoldingRegister_t(202)[HoldingRegister.Jumping_Frequency_Low_1] = 1);
			var hr = new HoldingRegister_t(251);
			hr[HoldingRegister.Jumping_Frequency_Low_1] = 1;

			hr[HoldingRegister.Drive_Type] = 5;
			Assert.Equal(HoldingRegister_t.DriveTypeEnum.AC_OpenLoop, hr.DriveType);
			// Drive type 5 counts rotations in Hz.
			Assert.True(hr.RotationsInHz());
			hr[HoldingRegister.Drive_Type] = 90;
			Assert.Equal(HoldingRegister_t.DriveTypeEnum.PM_ClosedLoop, hr.DriveType);

			// 65538 is 1 × 65536 + 2, so the high word holds 1 and the low word 2.
			hr.BACnetDeviceObjectInstance = 65538;
			Assert.Equal(2, hr[HoldingRegister.BACnetDeviceObjectInstanceLOW]);
			Assert.Equal(1, hr[HoldingRegister.BACnetDeviceObjectInstanceHIGH]);

			hr[HoldingRegister.DigIn2Cfg] = (ushort)HoldingRegister_t.DigitalInputConfig.DigitalDualSpeed;
			Assert.True(hr.IsDualSpeedActive());
		}

		[Fact]
		public void AlarmTextShowsOnlyTheBitsOfTheVersion()
		{
			// The array is sized for 251 and is also handed to images of older versions.
			bool[] bits = new bool[Mcv.GetStateBitCount(251)];
			bits[(int)StateBits.Earth_Fault] = true;
			bits[(int)StateBits.V_LO_Alarm] = true;
			bits[(int)StateBits.Digital_Input_1] = true;

			// Earth_Fault is reported from 203 on; digital inputs never show as status.
			Assert.Equal("V LO Alarm", new StateBits_t(202, bits).ToString());
			Assert.Equal("V LO Alarm, Earth Fault", new StateBits_t(203, bits).ToString());
			// V LO Alarm counts as an alarm but not as an error; Rotor_Blocked counts as an error.
			Assert.True(new StateBits_t(203, bits).ThereIsAnAlarm());
			Assert.False(new StateBits_t(203, bits).ThereIsAnError());

			bits[(int)StateBits.Rotor_Blocked] = true;
			Assert.True(new StateBits_t(203, bits).ThereIsAnError());
		}
	}
}
