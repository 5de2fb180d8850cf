/*
 * Checks Config_t, which pairs field descriptions (name, byte offset, bit, data type, resolution,
 * limits) with a byte array. The tests cover the shipped XML descriptors in the tool's Config
 * folder and a default motor file read through both motor descriptors. They also cover where each
 * data type sits in the bytes, conversion and overflow on SetData, range checks, text parsing,
 * default values, and saving then reloading a descriptor with its data. ToolFolder finds the
 * tool's files from the test output, and Field builds bare descriptions for tests that define
 * their own layout.
 */
using System;
using System.IO;
using LANNERIO.DataTypes;
using LANNERIO.DV.Common;
using LANNERIO.MCV;
using Xunit;

namespace MCV.Tests
{
	public class ConfigTests
	{
		/// <summary>
		/// A folder of the tool (MCVPCTool/...), found upwards from the test output.
		/// </summary>
		internal static string ToolFolder(string name)
		{
			// Starts at the test output directory and climbs one parent at a time until an
			// ancestor holds MCVPCTool/<name>, so the tests work from any build folder below the
			// tool's root.
			DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!Directory.Exists(Path.Combine(dir.FullName, "MCVPCTool", name)))
			{
				dir = dir.Parent;
			}
			return Path.Combine(dir.FullName, "MCVPCTool", name);
		}

		private static Config_t.ContentDescription_t Field(string name, int offset, byte bit, Config_t.DataType dataType)
		{
			// Only name, place, type and a resolution of 1 are set.
			return new Config_t.ContentDescription_t { Name = name, Offset = offset, bit = bit, DataType = dataType, Resolution = 1f };
		}

		/// <summary>
		/// Each row gives a shipped descriptor, its expected type and version, and some fields the
		/// tool reads by name. The three user configs share one type and differ only by version.
		/// </summary>
		[Theory]
		[InlineData("ControllerConfig.xml", ConfigType_t.ControllerConfig, 1, "CT Config Var,CT Config Ver")]
		[InlineData("MotorConfigPM.xml", ConfigType_t.Motor, 1, "Motor Config Var,Motor Config Ver,MotorType,pwr _max,R,L_d,L_q")]
		[InlineData("MotorConfigAC.xml", ConfigType_t.Motor, 1, "Motor Config Var,Motor Config Ver,MotorType,pwr _max,R_s,L_s,L_m")]
		[InlineData("FanConfig.xml", ConfigType_t.Fan, 1, "Fan Config Var,Fan Config Ver")]
		[InlineData("GridConfig.xml", ConfigType_t.Grid, 1, "Grid Config Var,Grid Config Ver")]
		[InlineData("UserConfigV1.xml", ConfigType_t.UserConfigVersion1, 1, "Variant,Version,ModbusID_E_S,ModbusID_S_M2")]
		[InlineData("UserConfigV2.xml", ConfigType_t.UserConfigVersion1, 2, "Variant,Version,ModbusID_E_S,ModbusID_S_S2")]
		[InlineData("UserConfigV3.xml", ConfigType_t.UserConfigVersion1, 3, "Variant,Version,ModbusID_E_M,ModbusID_S_S2")]
		public void ShippedDescriptorsHoldTheFieldsTheToolReads(string file, ConfigType_t type, int version, string names)
		{
			Config_t config = Config_t.LoadConfigDescription(Path.Combine(ToolFolder("Config"), file));

			Assert.Equal(type, config.ConfigType);
			Assert.Equal(version, config.ConfigVersion);
			// The data block must be 4 to 255 bytes long, and each field's loaded value must pass
			// its own range check; a failure reports the field's name.
			Assert.InRange(config.Data.Length, 4, 255);
			foreach (string name in names.Split(','))
			{
				Assert.NotNull(config.GetData(name));
			}
			for (int i = 0; i < config.ContentDescriptions.Length; i++)
			{
				Assert.True(config.ContentDescriptions[i].CheckIfInRange(config.GetData(i)), config.ContentDescriptions[i].Name);
			}
		}

		[Fact]
		public void TheDefaultMotorFileReadsThroughBothMotorDescriptors()
		{
			// Takes the first file in the default Motor folder whose name ends in an underscore
			// and three characters before .mcf.
			string motorFile = Directory.GetFiles(Path.Combine(ToolFolder("ConfigGeneratorDefault"), "Motor"), "*_???.mcf")[0];
			foreach (string descriptor in new[] { "MotorConfigPM.xml", "MotorConfigAC.xml" })
			{
				Config_t config = new Config_t();
				// Only the descriptions come from the descriptor and the bytes come from the motor
				// file. Both the PM and the AC layout must therefore find power 750 and motor type
				// 1 in the same file.
				config.ContentDescriptions = Config_t.LoadConfigDescription(Path.Combine(ToolFolder("Config"), descriptor)).ContentDescriptions;
				config.Data = Config_t.LoadConfig(motorFile);
				Assert.Equal(750, config.GetData<ushort>("pwr _max", 1));
				Assert.Equal(1, config.GetData<byte>("MotorType", 1));
			}
		}

		[Fact]
		public void EachDataTypeIsWrittenAndReadAtItsOffsetAndBit()
		{
			Config_t config = new Config_t();
			// Fields share bytes on purpose: the Boolean at bit 3 and the Nibble at bit 4 both lie
			// in byte 0, and the memory bit and the DoNotProcess entry both point at byte 20.
			config.ContentDescriptions = new[]
			{
				Field("b", 0, 3, Config_t.DataType.Boolean),
				Field("n", 0, 4, Config_t.DataType.Nibble),
				Field("s16", 1, 0, Config_t.DataType.signed),
				Field("u24", 3, 0, Config_t.DataType.UInt24),
				Field("i32", 6, 0, Config_t.DataType.Int32),
				Field("f16", 10, 0, Config_t.DataType.Frac16),
				Field("sf16", 12, 0, Config_t.DataType.SFrac16),
				Field("sb", 15, 0, Config_t.DataType.SByte),
				Field("ccv", 16, 0, Config_t.DataType.BitMaskColorLed),
				Field("mfv", 18, 0, Config_t.DataType.MotorFanConfig_Version1),
				Field("mb", 20, 7, Config_t.DataType.memory_Bit),
				Field("skip", 20, 0, Config_t.DataType.DoNotProcess),
			};
			// Values line up with the descriptions by index; the DoNotProcess field gets null.
			object[] values = { true, new Nibble(0xA), (short)-2, new U24(0x123456), -3, new Frac16(0x4000), (SFrac16)3.0f, (sbyte)-1, ControllerConfigVariant.Parse("513"), new MotorFanConfigVariant(7), true, null };
			for (int i = 0; i < values.Length; i++)
			{
				config.SetData(values[i], i);
			}

			// The expected array has 21 bytes, so the data ends with byte 20, the one holding the
			// memory bit.
			Assert.Equal(new byte[] { 0xA8, 0xFF, 0xFE, 0x12, 0x34, 0x56, 0xFF, 0xFF, 0xFF, 0xFD, 0x40, 0x00, 0x60, 0x00, 0x02, 0xFF, 0x02, 0x01, 0x00, 0x07, 0x80 }, config.Data);
			for (int i = 0; i < values.Length; i++)
			{
				// Each value must come back equal, including the null of the DoNotProcess field.
				Assert.Equal(values[i], config.GetData(i));
			}
			// Clearing the Boolean must change only its own bit, leaving the Nibble's bits in byte
			// 0 as they were.
			config.SetData(false, 0);
			Assert.Equal(0xA0, config.Data[0]);
			// The colour-LED field can also be read as a ushort, which gives back the 513 parsed
			// into it.
			Assert.Equal((ushort)513, config.GetData<ushort>("ccv"));
			Assert.Equal(new MotorFanConfigVariant(7), config.GetData<MotorFanConfigVariant>("mfv", 1));
			// An unknown name gives null when read untyped and the type's default when read typed.
			Assert.Null(config.GetData("missing"));
			Assert.Equal(0, config.GetData<ushort>("missing"));
		}

		[Fact]
		public void ValuesConvertToTheFieldTypeAndOverflowThrows()
		{
			Config_t config = new Config_t();
			config.ContentDescriptions = new[] { Field("u16", 0, 0, Config_t.DataType.UInt16), Field("byte", 2, 0, Config_t.DataType.Byte) };

			// A double and a numeric string are both converted to the field's type; 1234.4 is
			// stored as 1234.
			config.SetData(1234.4, 0);
			config.SetData("200", 1);

			Assert.Equal((ushort)1234, config.GetData(0));
			Assert.Equal((byte)200, config.GetData("byte"));
			// Out-of-range values throw rather than wrap: 300 does not fit a byte and -1 does not
			// fit a UInt16.
			Assert.Throws<OverflowException>(() => config.SetData(300, 1));
			Assert.Throws<OverflowException>(() => config.SetData(-1, 0));
		}

		[Fact]
		public void RangeCheckUsesMinAndMaxOfTheField()
		{
			Config_t.ContentDescription_t cd = Field("v", 0, 0, Config_t.DataType.Int16);
			cd.Min = (short)-5;
			cd.Max = (short)10;

			// Both limits are inclusive: -5 and 10 pass, -6 and 11 fail.
			Assert.True(cd.CheckIfInRange((short)-5));
			Assert.True(cd.CheckIfInRange((short)10));
			Assert.False(cd.CheckIfInRange((short)11));
			Assert.False(cd.CheckIfInRange((short)-6));
			// With Min null there is no lower bound, and a null value passes the check.
			cd.Min = null;
			Assert.True(cd.CheckIfInRange(short.MinValue));
			Assert.True(cd.CheckIfInRange(null));
		}

		[Fact]
		public void ParseReadsEachTypeAndRefusesBadText()
		{
			// Parse takes the text form of each DataType: "True" for a Boolean and digits for
			// numbers. It gives null for DoNotProcess.
			Assert.Equal(true, Config_t.Parse("True", Config_t.DataType.Boolean));
			Assert.Equal((ushort)65535, Config_t.Parse("65535", Config_t.DataType.unsigned));
			Assert.Equal(new U24(70000), Config_t.Parse("70000", Config_t.DataType.UInt24));
			Assert.Equal(new MotorFanConfigVariant(12), Config_t.Parse("12", Config_t.DataType.MotorFanConfig));
			Assert.Null(Config_t.Parse("x", Config_t.DataType.DoNotProcess));

			// "1" is not accepted as Boolean text, and 300 and 16 exceed a byte and a nibble, so
			// each of these throws.
			Assert.Throws<FormatException>(() => Config_t.Parse("abc", Config_t.DataType.UInt16));
			Assert.Throws<FormatException>(() => Config_t.Parse("1", Config_t.DataType.Boolean));
			Assert.Throws<OverflowException>(() => Config_t.Parse("300", Config_t.DataType.Byte));
			Assert.Throws<OverflowException>(() => Config_t.Parse("16", Config_t.DataType.Nibble));
			Assert.Equal(false, Config_t.GetDefaultValue(Config_t.DataType.Boolean));
			Assert.Equal((short)0, Config_t.GetDefaultValue(Config_t.DataType.Temperature));
		}

		[Fact]
		public void DescriptorAndDataSaveAndLoadBack()
		{
			// A GUID-named folder under the temp path keeps runs apart; the finally block deletes
			// it with its files.
			string dir = Path.Combine(Path.GetTempPath(), "ConfigTests" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				Config_t config = Config_t.LoadConfigDescription(Path.Combine(ToolFolder("Config"), "MotorConfigPM.xml"));
				// Insert opens a slot at the given index, and the next line fills it.
				config.Insert(1);
				config.ContentDescriptions[1] = Field("frac", 62, 0, Config_t.DataType.Frac16);
				// The Frac16 field gets a default, a maximum of 0.5 and a unit, so these
				// attributes also go through the save.
				config.ContentDescriptions[1].DefaultValue = (Frac16)0.25f;
				config.ContentDescriptions[1].Max = (Frac16)0.5f;
				config.ContentDescriptions[1].Unit = "%";
				config.Insert(2);
				config.ContentDescriptions[2] = Field("flag", 64, 5, Config_t.DataType.Boolean);
				config.ContentDescriptions[2].DefaultValue = true;
				// Sets the last description to 42 and the new Frac16 to 0.75, which is above its
				// own maximum.
				config.SetData(42, config.ContentDescriptions.Length - 1);
				config.SetData(0.75, 1);
				Config_t.SaveConfigDescription(Path.Combine(dir, "d.xml"), config);
				config.SaveConfig(Path.Combine(dir, "c.mcf"));

				Config_t loaded = Config_t.LoadConfigDescription(Path.Combine(dir, "d.xml"));
				loaded.Data = Config_t.LoadConfig(Path.Combine(dir, "c.mcf"));

				Assert.Equal(config.ConfigType, loaded.ConfigType);
				Assert.Equal(config.ContentDescriptions.Length, loaded.ContentDescriptions.Length);
				for (int i = 0; i < config.ContentDescriptions.Length; i++)
				{
					Config_t.ContentDescription_t a = config.ContentDescriptions[i], b = loaded.ContentDescriptions[i];
					// Unit and description text that were never set are expected to load back as
					// empty strings, hence the ?? "" on the saved side.
					Assert.Equal(new object[] { a.Name, a.Offset, a.bit, a.DataType, a.Resolution, a.DefaultValue, a.Min, a.Max, a.Unit ?? "", a.Description ?? "" },
						new object[] { b.Name, b.Offset, b.bit, b.DataType, b.Resolution, b.DefaultValue, b.Min, b.Max, b.Unit, b.Description });
					Assert.Equal(config.GetData(i), loaded.GetData(i));
				}
				Assert.Equal((Frac16)0.75f, loaded.GetData("frac"));
				Assert.True(config.ContentDescriptions[1].CheckIfInRange((Frac16)0.5f));
				// 0.5 passes because the maximum is inclusive, but the saved 0.75 must fail the
				// check after loading.
				Assert.False(loaded.ContentDescriptions[1].CheckIfInRange(loaded.GetData("frac")));

				// Removing the two inserted fields puts the descriptor's second field back at
				// index 1.
				config.RemoveRange(1, 2);
				Assert.Equal("Motor Config Ver", config.ContentDescriptions[1].Name);
				config.RemoveAll();
				Assert.True(config.EmptyConfig);
				Assert.Empty(config.ContentDescriptions);

				// A non-numeric Offset and a cut-off document must both be refused with
				// InvalidOperationException.
				File.WriteAllText(Path.Combine(dir, "bad.xml"), "<ConfigDescription ConfigType=\"Motor\"><Field Name=\"x\" Offset=\"zero\" DataType=\"Byte\" /></ConfigDescription>");
				Assert.Throws<InvalidOperationException>(() => Config_t.LoadConfigDescription(Path.Combine(dir, "bad.xml")));
				File.WriteAllText(Path.Combine(dir, "bad.xml"), "<ConfigDescription");
				Assert.Throws<InvalidOperationException>(() => Config_t.LoadConfigDescription(Path.Combine(dir, "bad.xml")));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
