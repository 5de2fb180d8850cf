/*
 * Wraps a flat array of 16-bit holding-register values for a motor controller and turns selected
 * registers into typed settings: drive type, serial link parameters, digital and analog pin
 * functions, switching mode and a 32-bit BACnet instance split over two registers. Each typed
 * property reads or writes one slot through the integer indexer, so every setting shares one
 * array. Reads past the array end give 0, while writes past it throw. Static helpers turn codes
 * and enum values into display labels, and some of those labels change with the firmware version
 * passed in. The constructor fixes the array length, either from the largest register count or
 * from the count for one version.
 */
using System;
using System.IO.Ports;
using LANNERIO.DV.Common;

namespace LANNERIO.MCV
{
	/// <summary>
	/// Manages an array of 16bit uints and correlates the data to see which motor version it belongs to.
	/// </summary>
	public class HoldingRegister_t
	{
		public const UInt16 LastPublic = 4095;

		/// <summary>
		/// Values are derived from the raw Drive_Type register by GetDriveType, so these numbers
		/// are not the codes stored in that register.
		/// </summary>
		public enum DriveTypeEnum
		{
			PM_ClosedLoop = 0,
			AC_OpenLoop,
			AC_ClosedLoop,
		}

		/// <summary>
		/// Stored unchanged in the SwitchMode register; SwitcheModeConfigToString labels 1 as Low
		/// and 2 as High.
		/// </summary>
		public enum SwitcheModeConfig : ushort
		{
			AutoSpeed = 0,
			Constant4kHz = 1,
			Constant8kHz = 2,
		}

		/// <summary>
		/// Codes stored in the DigIn1Cfg and DigIn2Cfg registers; 12 is one of the values
		/// IsDualSpeedActive looks for.
		/// </summary>
		public enum DigitalInputConfig : ushort
		{
			Disabled = 0,
			Start_Stop = 1,
			AlarmReset = 2,
			MB_IDs_2 = 3,
			Invert_10V_open = 4,
			Rotation = 5,
			Firemode = 6,
			MotorOverheat = 7,
			Invert_10V_close = 8,
			MotorOutputOff = 9,
			ModbusDisable = 10,
			FiremodeMax = 11,
			DigitalDualSpeed = 12,
			ModbusEnable = 13,
			Modbus_ID_Offset_1 = 14,
			Modbus_ID_Offset_2 = 15,
			Modbus_ID_Offset_10 = 16,
			FiremodeMax_with_disable = 17,
			// The codes from 18 on follow the firmware version that brought them (211, 212, 216,
			// 226). 19 and 21 are the IOM pin inputs of 211 and 212 that have no code here.
			STOPSTART_IOM_INVERTED = 18,
			IOM_DI_SPEED_SELECT = 20,
			IOM_INPUT_DIRECT_CONTROL = 22,
			ONOFF_SIGNAL_ZERO_SPEED = 23,
		}
		/// <summary>
		/// Codes for the IOM_DigIn3Cfg and IOM_DigIn4Cfg registers. They use the same numbers as
		/// DigitalInputConfig but lack 3 (MB_IDs_2) and 7 (MotorOverheat), so a code means the same
		/// on either kind of pin.
		/// </summary>
		public enum IOM_DigitalInputConfig : ushort
		{
			Disabled = 0,
			Start_Stop = 1,
			AlarmReset = 2,
			Invert_10V_open = 4,
			Rotation = 5,
			Firemode = 6,
			Invert_10V_close = 8,
			MotorOutputOff = 9,
			ModbusDisable = 10,
			FiremodeMax = 11,
			DigitalDualSpeed = 12,
			ModbusEnable = 13,
			Modbus_ID_Offset_1 = 14,
			Modbus_ID_Offset_2 = 15,
			Modbus_ID_Offset_10 = 16,
			FiremodeMax_with_disable = 17,
			STOPSTART_IOM_INVERTED = 18,
			IOM_DI_SPEED_SELECT = 20,
			IOM_INPUT_DIRECT_CONTROL = 22,
			ONOFF_SIGNAL_ZERO_SPEED = 23,
		}

		/// <summary>
		/// Codes for the DigOutCfg register; 12 to 16 share their numbers with the IOM output
		/// members of IOM_PinFunctionOption.
		/// </summary>
		public enum DigitalOutputConfig : ushort 
		{
			Disabled = 0,
			TachoOut = 1,
			RunningStart = 2,
			AlarmOut = 3,
			RunningSpin = 4,
			SetOutputStateViaStatCoil = 5,
			SingelErrorOccurrence = 6,
			AlarmIndicator = 7,
			TachoOut_5Pulses = 8,
			AlarmOut_Or_Firemode = 9,
			RunningStart_NO_Firemode = 10,
			RunningSpin_NO_Firemode = 11,
			// The codes from 12 on follow the firmware version that brought them (211, 226, 250).
			// 17 and 18 are the IOM pin outputs of 226 that have no code here.
			IOM_PriAuxFault = 12,
			IOM_PriAuxAlarm = 13,
			IOM_ON_OFF_SIGNAL_ZERO = 14,
			IOM_BOOSTERPUMP_PER = 15,
			IOM_BOOSTERPUMP_PIN = 16,
			IOM_OPENCLOSE_LOOP_INV = 19,
			IOM_BOOSTERPUMP_INV = 20,
		}

		/// <summary>
		/// One register value picks both the direction and the function of an IOM pin. Codes below
		/// 100 are outputs and match the DigitalOutputConfig numbers, such as 2 for RunningStart
		/// and 3 for AlarmOut. Most codes from 101 up are inputs, each equal to the
		/// DigitalInputConfig code plus 100, so Start_Stop 1 becomes 101 and DigitalDualSpeed 12
		/// becomes 112.
		/// </summary>
		public enum IOM_PinFunctionOption : ushort
		{
			Disabled = 0, 
			Output_RunningStart = 2,
			Output_AlarmOut = 3,
			Output_RunningSpin = 4,
			Output_SetOutputStatusViaCoilStat_33 = 5,
			Output_Singel_Error_Alarm = 6,
			Alarm_NC = 7,
			AlarmOut_Or_Firemode = 9, 
			RunningStart_NO_Firemode = 10, 
			RunningSpin_NO_Firemode = 11,
			Input_Start_Stop = 101,
			Input_AlarmReset = 102,
			Input_Disabled = 103,
			Input_Invert_10V_open = 104,
			Input_Rotation = 105,
			Input_Firemode = 106,
			Input_Invert_10V_close = 108,
			Input_Motor_Output_Off = 109,
			Input_ModbusDisable = 110,
			Input_FiremodeMax = 111,
			Input_DigitalDualSpeed = 112,
			Input_ModbusEnable = 113,
			Modbus_ID_Offset_1 = 114,
			Modbus_ID_Offset_2 = 115,
			Modbus_ID_Offset_10 = 116,
			FiremodeMax_with_disable = 117,
			IOM_PRIAUXFAULT = 12,
			IOM_PRIAUXALARM = 13,
			ON_OFF_SIGNAL_ZERO = 14,
			IOM_BOOSTERPUMP_PER = 15,
			IOM_BOOSTERPUMP_PIN = 16,
			IOM_OPENCLOSE_LOOP = 17,
			IOM_BOOSTERPUMP = 18,
			ENCODERSIGNALS_DIGIN = 119,
			IOM_SPEED_SELECT = 120,
			INVERTED_IOM_FAULT_RESET = 121,
			DIRECT_CONTROL = 122,
		}

		/// <summary>
		/// Same codes as IOM_PinFunctionOption, less 120 and 121. Only the member name for code 5 and
		/// its label refer to a different coil.
		/// </summary>
		public enum IOM_PinFunctionOption_2 : ushort
		{
			Disabled = 0,
			Output_RunningStart = 2,
			Output_AlarmOut = 3,
			Output_RunningSpin = 4,
			Output_SetOutputStatusViaCoilStat_34 = 5,
			Output_Singel_Error_Alarm = 6,
			Alarm_NC = 7,
			AlarmOut_Or_Firemode = 9,
			RunningStart_NO_Firemode = 10,
			RunningSpin_NO_Firemode = 11,
			Input_Start_Stop = 101,
			Input_AlarmReset = 102,
			Input_Disabled = 103,
			Input_Invert_10V_open = 104,
			Input_Rotation = 105,
			Input_Firemode = 106,
			Input_Invert_10V_close = 108,
			Input_Motor_Output_Off = 109,
			Input_ModbusDisable = 110,
			Input_FiremodeMax = 111,
			Input_DigitalDualSpeed = 112,
			Input_ModbusEnable = 113,
			Modbus_ID_Offset_1 = 114,
			Modbus_ID_Offset_2 = 115,
			Modbus_ID_Offset_10 = 116,
			FiremodeMax_with_disable = 117,
			IOM_PRIAUXFAULT = 12,
			IOM_PRIAUXALARM = 13,
			ON_OFF_SIGNAL_ZERO = 14,
			IOM_BOOSTERPUMP_PER = 15,
			IOM_BOOSTERPUMP_PIN = 16,
			IOM_OPENCLOSE_LOOP = 17,
			IOM_BOOSTERPUMP = 18,
			ENCODERSIGNALS_DIGIN = 119,
			DIRECT_CONTROL = 122,
		}

		public enum IOM_AnalogOutConfig : ushort
		{
			Disabled = 0,
			ActSpeed = 1,
		}

		public enum IOM_AnalogInConfig_2 : ushort
		{
			Disabled = 0,
			SpeedControl_4_20mA = 1,
		}

		/// <summary>
		/// Left unset by the parameterless constructor; the other two constructors take it from the
		/// caller.
		/// </summary>
		public Version_t Version { get; private set; }
		/// <summary>
		/// Register values indexed by register number; its length bounds which registers read back
		/// real values.
		/// </summary>
		private UInt16[] data;

		public HoldingRegister_t()
		{
			// Sized for the largest register count so the registers of any version fit.
			data = new UInt16[MCV.GetHoldingRegisterCountMax()];
		}

		public HoldingRegister_t(Version_t ver)
		{
			// Sized to the register count MCV gives for this version, so registers beyond that
			// count read back as 0 through the indexer.
			data = new UInt16[MCV.GetHoldingRegisterCount(ver,0)];
			Version = ver;
		}

		public HoldingRegister_t(Version_t ver, UInt16[] data)
		{
			// The caller's array is kept by reference, not copied, so writes through this object
			// change that array, and its length decides the readable range.
			this.data = data;
			this.Version = ver;
		}

		/// <summary>
		/// Enables access to the register with the enum type.
		/// </summary>
		public UInt16 this[HoldingRegister register]
		{
			// The enum is cast to UInt16, which then widens to int, so both get and set go through
			// the int indexer and its bounds rules.
			get { return this[(UInt16)register]; }
			set { this[(UInt16)register] = value; }
		}

		/// <summary>
		/// Enables direct access to the array.
		/// </summary>
		public UInt16 this[int register]
		{
			get
			{
				// Reads past the end return 0 instead of throwing, so a smaller array still
				// answers for registers it lacks; a negative index still throws.
				if (register < data.Length)
					return this.data[register];
				else
					return 0;
			}
			// Writes have no bounds check here, so a register number at or past the array length
			// throws IndexOutOfRangeException.
			set { this.data[register] = value; }
		}

		/// <summary>
		/// True when any of six pin settings selects dual speed. The two main inputs and the two
		/// IOM inputs use code 12 for it, and the two IOM option pins use code 112.
		/// </summary>
		public bool IsDualSpeedActive()
		{
			return DigitalInputConfig1 == DigitalInputConfig.DigitalDualSpeed 
				|| DigitalInputConfig2 == DigitalInputConfig.DigitalDualSpeed
				|| DigitalInputConfig3IOM == IOM_DigitalInputConfig.DigitalDualSpeed
				|| DigitalInputConfig4IOM == IOM_DigitalInputConfig.DigitalDualSpeed
				|| IOM_PinFunctionOption1 == IOM_PinFunctionOption.Input_DigitalDualSpeed
				|| IOM_PinFunctionOption2 == IOM_PinFunctionOption_2.Input_DigitalDualSpeed;
		}

		public DriveTypeEnum DriveType
		{
			get
			{
				// Decoded from the raw register on every read, so a write to Drive_Type changes
				// this value at once.
				return GetDriveType(this[HoldingRegister.Drive_Type]);
			}
		}

		public bool RotationsInHz()
		{
			return RotationsInHz(this.DriveType);
		}

		public bool IsACMotor()
		{
			// True for both AC members; PM_ClosedLoop gives false.
			return (DriveType == DriveTypeEnum.AC_ClosedLoop) || (DriveType == DriveTypeEnum.AC_OpenLoop);
		}

		/// <summary>
		/// Two code ranges mean an open-loop AC drive: 1 to 89 and 10000 to 10999. Every other
		/// code, including 0, 90 to 9999 and 11000 up, is treated as PM. For example, 45 and 10500
		/// give AC_OpenLoop, while 0 and 5000 give PM_ClosedLoop.
		/// </summary>
		public static DriveTypeEnum GetDriveType(UInt16 driveType)
		{
			if ((driveType > 0) && (driveType < 90))
			{
				return DriveTypeEnum.AC_OpenLoop;
			}
			else if ((driveType >= 10000) && (driveType <= 10999))
			{
				return DriveTypeEnum.AC_OpenLoop;
			}
			else
			{
				return DriveTypeEnum.PM_ClosedLoop;
			}
		}
		/// <summary>
		/// The default branch is reached only by values outside the three members; IsDefined then
		/// fails, so a cast value such as 7 shows as Unknowen [7].
		/// </summary>
		public static string DriveTypeToString(DriveTypeEnum value)
		{
			string ret = "";
			switch (value)
			{
				case (DriveTypeEnum.AC_OpenLoop):
					ret = "IM/AC Motor, Open loop";
					break;
				case (DriveTypeEnum.AC_ClosedLoop):
					ret = "IM/AC Motor, Closed loop";
					break;
				case (DriveTypeEnum.PM_ClosedLoop):
					ret = "PM Motor";
					break;
				default:
					if (Enum.IsDefined(typeof(DriveTypeEnum), value))
					{
						ret = Enum.GetName(typeof(DriveTypeEnum), value);
					}
					else
					{
						ret = "Unknowen [" + value + "]";
					}
					break;
			}
			return ret;
		}
		/// <summary>
		/// Speed is shown in Hz only for open-loop AC drives.
		/// </summary>
		public static bool RotationsInHz(DriveTypeEnum value)
		{
			return (value == DriveTypeEnum.AC_OpenLoop);
		}
		/// <summary>
		/// Classifies a raw register code first, so 45 gives true and 0 gives false.
		/// </summary>
		public static bool RotationsInHz(UInt16 value)
		{
			return GetDriveType(value) == DriveTypeEnum.AC_OpenLoop;
		}


		/// <summary>
		/// The register holds an index into BaudRateList, not the rate itself: 3 reads back as
		/// 115200 and 4 as 57600. An index of 5 or more reads as -1.
		/// </summary>
		public int Baudrate
		{
			get
			{
				int ret = -1;
				if (this[HoldingRegister.BaudRate] < HoldingRegister_t.BaudRateList().Length)
				{
					ret = HoldingRegister_t.BaudRateList()[this[HoldingRegister.BaudRate]];
				}
				return ret;
			}
			set
			{
				// A rate that is not in the list, such as 4800, gives -1 and is refused with
				// ArgumentOutOfRangeException, and the register keeps its old value.
				int index = HoldingRegister_t.BaudRateToIndex(value);
				if (index != -1)
				{
					this[HoldingRegister.BaudRate] = (UInt16)index;
				}
				else
					throw new ArgumentOutOfRangeException();
			}
		}

		#region ModBus Baudrate related functions
		/// <summary>
		/// The position of each rate is its register code, so this order must not change even
		/// though 115200 comes before 57600. A new array is built on every call.
		/// </summary>
		public static int[] BaudRateList()
		{
			return new[] { 9600, 19200, 38400, 115200, 57600 };
		}
		/// <summary>
		/// Returns -1 when the rate is not listed.
		/// </summary>
		public static int BaudRateToIndex(int baudrate)
		{
			return Array.IndexOf<int>(BaudRateList(), baudrate);
		}

		/// <summary>
		/// Text that does not parse as an integer, null included, gives -1, the same as an unlisted
		/// rate.
		/// </summary>
		public static int BaudRateToIndex(string baudrate)
		{
			int tmp;
			if (Int32.TryParse(baudrate, out tmp))
				return BaudRateToIndex(tmp);
			else
				return -1;
		}
		#endregion
		public StopBits StopBit
		{
			get
			{
				// Only the value 2 means two stop bits; 1 and any other value, 0 included, read as
				// one stop bit.
				if (this[HoldingRegister.StopBits] == 1)
					return StopBits.One;
				else if (this[HoldingRegister.StopBits] == 2)
					return StopBits.Two;
				else
					return StopBits.One;
			}
			set
			{
				// Only One and Two can be stored; None and OnePointFive throw
				// ArgumentOutOfRangeException.
				if (value == StopBits.One)
					this[HoldingRegister.StopBits] = 1;
				else if (value == StopBits.Two)
					this[HoldingRegister.StopBits] = 2;
				else
					throw new ArgumentOutOfRangeException();
			}
		}
		public Parity Parity
		{
			get
			{
				// Codes 0, 1 and 2 map to None, Odd and Even, and any other code reads as None.
				switch (this[HoldingRegister.Parity])
				{
					case 0:
						return Parity.None;
					case 1:
						return Parity.Odd;
					case 2:
						return Parity.Even;
					default:
						return Parity.None;
				}
			}
			set
			{
				// Mark and Space throw.
				if (value == Parity.None)
					this[HoldingRegister.Parity] = 0;
				else if (value == Parity.Odd)
					this[HoldingRegister.Parity] = 1;
				else if (value == Parity.Even)
					this[HoldingRegister.Parity] = 2;
				else
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// The getter passes the raw register to ParseEnum with Disabled as the fallback. The
		/// setter stores the enum number unchanged, so Start_Stop writes 1.
		/// </summary>
		public DigitalInputConfig DigitalInputConfig1
		{
			get
			{
				return StaticExtentionClass.ParseEnum<DigitalInputConfig>(this[HoldingRegister.DigIn1Cfg], DigitalInputConfig.Disabled);
			}
			set
			{
				this[HoldingRegister.DigIn1Cfg] = (ushort)value;
			}
		}

		/// <summary>
		/// Same scheme as DigitalInputConfig1, applied to the DigIn2Cfg register.
		/// </summary>
		public DigitalInputConfig DigitalInputConfig2
		{
			get
			{
				return StaticExtentionClass.ParseEnum<DigitalInputConfig>(this[HoldingRegister.DigIn2Cfg], DigitalInputConfig.Disabled);
			}
			set
			{
				this[HoldingRegister.DigIn2Cfg] = (ushort)value;
			}
		}

		/// <summary>
		/// Builds a display label. The version matters only for code 10, which reads Modbus Disable
		/// from version 216 on and Modbus Enable below it, so on older firmware codes 10 and 13
		/// share a label.
		/// </summary>
		public static string DigitalInputConfigToString(DigitalInputConfig value, Version_t ver)
		{
			string ret = "";
			switch (value)
			{
				case DigitalInputConfig.Disabled:
					ret = "Disabled";
					break;
				case DigitalInputConfig.AlarmReset:
					ret = "Alarm reset";
					break;
				case DigitalInputConfig.Firemode:
					ret = "Firemode";
					break;
				case DigitalInputConfig.Invert_10V_close:
					ret = "Invert 0-10V";
					break;

				case DigitalInputConfig.Invert_10V_open:
					ret = "Invert 10-0V";
					break;
				case DigitalInputConfig.MB_IDs_2:
					ret = "Use modbus ID 2 when high";
					break;
				case DigitalInputConfig.MotorOutputOff:
					ret = "All stop";
					break;
				case DigitalInputConfig.MotorOverheat:
					ret = "Motor overheat";
					break;
				case DigitalInputConfig.Rotation:
					ret = "Rotation";
					break;
				case DigitalInputConfig.Start_Stop:
					ret = "Start/Stop";
					break;
				case DigitalInputConfig.ModbusDisable:
					// The version is compared as a number, so version 216 itself already gets the
					// new label.
					if ((ushort)ver >= 216)
					{
						ret = "Modbus Disable";
					}
					else
					{
						ret = "Modbus Enable";
					}
					break;
				case DigitalInputConfig.FiremodeMax:
					ret = "Firemode Max";
					break;
				case DigitalInputConfig.DigitalDualSpeed:
					ret = "Digital Dual Speed";
					break;
				case DigitalInputConfig.ModbusEnable:
					ret = "Modbus Enable";
					break;
				case DigitalInputConfig.Modbus_ID_Offset_1:
					ret = "Modbus ID Offset 1";
					break;
				case DigitalInputConfig.Modbus_ID_Offset_2:
					ret = "Modbus ID Offset 2";
					break;
				case DigitalInputConfig.Modbus_ID_Offset_10:
					ret = "Modbus ID Offset 10";
					break;
				case DigitalInputConfig.FiremodeMax_with_disable:
					ret = "FiremodeMax with disable";
					break;

				default:
					// Reached by defined codes that have no case, such as 18 or 23, which show
					// their member name. It is also reached by undefined codes, so 19 shows as
					// Unknowen [19].
					if (Enum.IsDefined(typeof(DigitalInputConfig), value))
					{
						ret = Enum.GetName(typeof(DigitalInputConfig), value);
					}
					else
					{
						ret = "Unknowen [" + value + "]";
					}
					break;
			}
			return ret;
		}

		/// <summary>
		/// Backed by the IOM_DigIn3Cfg register. Because its codes equal those of
		/// DigitalInputConfig, a 12 here also means dual speed.
		/// </summary>
		public IOM_DigitalInputConfig DigitalInputConfig3IOM
		{
			get
			{
				return StaticExtentionClass.ParseEnum<IOM_DigitalInputConfig>(this[HoldingRegister.IOM_DigIn3Cfg], IOM_DigitalInputConfig.Disabled);
			}
			set
			{
				this[HoldingRegister.IOM_DigIn3Cfg] = (ushort)value;
			}
		}

		/// <summary>
		/// Same scheme as DigitalInputConfig3IOM, applied to the IOM_DigIn4Cfg register.
		/// </summary>
		public IOM_DigitalInputConfig DigitalInputConfig4IOM
		{
			get
			{
				return StaticExtentionClass.ParseEnum<IOM_DigitalInputConfig>(this[HoldingRegister.IOM_DigIn4Cfg], IOM_DigitalInputConfig.Disabled);
			}
			set
			{
				this[HoldingRegister.IOM_DigIn4Cfg] = (ushort)value;
			}
		}

		/// <summary>
		/// Mirrors DigitalInputConfigToString, including the version check on code 10.
		/// </summary>
		public static string IOM_DigitalInputConfigToString(IOM_DigitalInputConfig value, Version_t ver)
		{
			string ret = "";
			switch (value)
			{
				case IOM_DigitalInputConfig.Disabled:
					ret = "Disabled";
					break;
				case IOM_DigitalInputConfig.Start_Stop:
					ret = "Start/Stop";
					break;
				case IOM_DigitalInputConfig.AlarmReset:
					ret = "Alarm reset";
					break;
				case IOM_DigitalInputConfig.Invert_10V_open:
					ret = "Invert 10-0V";
					break;
				case IOM_DigitalInputConfig.Rotation:
					ret = "Rotation";
					break;
				case IOM_DigitalInputConfig.Firemode:
					ret = "Firemode";
					break;
				case IOM_DigitalInputConfig.Invert_10V_close:
					ret = "Invert 0-10V";
					break;
				case IOM_DigitalInputConfig.MotorOutputOff:
					ret = "All stop";
					break;
				case IOM_DigitalInputConfig.ModbusDisable:
					if ((ushort)ver >= 216)
					{
						ret = "Modbus Disable";
					}
					else
					{
						ret = "Modbus Enable";
					}
					break;
				case  IOM_DigitalInputConfig.FiremodeMax:
					ret = "Firemode Max";
					break;
				case IOM_DigitalInputConfig.DigitalDualSpeed:
					ret = "Digital Dual Speed";
					break;
				case IOM_DigitalInputConfig.ModbusEnable:
					ret = "Modbus Enable";
					break;
				case IOM_DigitalInputConfig.Modbus_ID_Offset_1:
					ret = "Modbus ID Offset 1";
					break;
				case IOM_DigitalInputConfig.Modbus_ID_Offset_2:
					ret = "Modbus ID Offset 2";
					break;
				case IOM_DigitalInputConfig.Modbus_ID_Offset_10:
					ret = "Modbus ID Offset 10";
					break;
				case IOM_DigitalInputConfig.FiremodeMax_with_disable:
					ret = "FiremodeMax with disable";
					break;
				default:
					// Defined codes without a case, such as 20, give their member name.
					// Enum.GetName returns null for an undefined code, so this method can return
					// null.
					ret = Enum.GetName(typeof(IOM_DigitalInputConfig), value);
					break;
			}
			return ret;
		}

		/// <summary>
		/// Backed by the DigOutCfg register, with Disabled passed to ParseEnum as the fallback.
		/// </summary>
		public DigitalOutputConfig DigitalOutputConfig1
		{
			get
			{
				return StaticExtentionClass.ParseEnum<DigitalOutputConfig>(this[HoldingRegister.DigOutCfg], DigitalOutputConfig.Disabled);
			}
			set
			{
				this[HoldingRegister.DigOutCfg] = (ushort)value;
			}
		}

		/// <summary>
		/// Code 5 always names coil stat 24 here, whatever the version, while the IOM option labels
		/// switch at version 216.
		/// </summary>
		public static string DigitalOutputConfigToString(DigitalOutputConfig value)
		{
			string ret = "";
			switch (value)
			{
				case DigitalOutputConfig.Disabled:
					ret = "Disabled";
					break;
				case DigitalOutputConfig.AlarmOut:
					ret = "Alarm indicator (Alarm = HI)";
					break;
				case DigitalOutputConfig.RunningSpin:
					ret = "RunningOnSpin indicator (Running = HI)";
					break;
				case DigitalOutputConfig.RunningStart:
					ret = "RunningOnStart indicator (Running = HI)";
					break;
				case DigitalOutputConfig.TachoOut:
					ret = "Tacho out (1 pulse per revolution) (default)";
					break;
				case DigitalOutputConfig.SetOutputStateViaStatCoil:
					ret = "Set output status via coil stat 24";
					break;
				case DigitalOutputConfig.SingelErrorOccurrence:
					ret = "Alarm indication on first occurrence";
					break;
				case DigitalOutputConfig.AlarmIndicator:
					ret = "Alarm indicator (Alarm = LO)";
					break;
				case DigitalOutputConfig.TachoOut_5Pulses:
					ret = "Tacho out (5 pulses per revolution)";
					break;
				case DigitalOutputConfig.AlarmOut_Or_Firemode:
					ret = "AlarmOut or Firemode";
					break;
				case DigitalOutputConfig.RunningStart_NO_Firemode:
					ret = "RunningStart No Firemode";
					break;
				case DigitalOutputConfig.RunningSpin_NO_Firemode:
					ret = "RunningSpin No Firemode";
					break;
				default:
					// Codes 12 to 20 have no case and show their member name; Enum.GetName returns
					// null for undefined codes.
					ret = Enum.GetName(typeof(DigitalOutputConfig), value);
					break;
			}
			return ret;
		}

		/// <summary>
		/// The first option pin uses the full IOM_PinFunctionOption set and the second uses
		/// IOM_PinFunctionOption_2; both setters store the enum number unchanged.
		/// </summary>
		public IOM_PinFunctionOption IOM_PinFunctionOption1
		{
			get
			{
				return StaticExtentionClass.ParseEnum<IOM_PinFunctionOption>(this[HoldingRegister.IOM_IO_OPTION_1_Cfg], IOM_PinFunctionOption.Disabled);
			}
			set
			{
				this[HoldingRegister.IOM_IO_OPTION_1_Cfg] = (ushort)value;
			}
		}

		public IOM_PinFunctionOption_2 IOM_PinFunctionOption2
		{
			get
			{
				return StaticExtentionClass.ParseEnum<IOM_PinFunctionOption_2>(this[HoldingRegister.IOM_IO_OPTION_2_Cfg], IOM_PinFunctionOption_2.Disabled);
			}
			set
			{
				this[HoldingRegister.IOM_IO_OPTION_2_Cfg] = (ushort)value;
			}
		}

		/// <summary>
		/// Labels start with Input or Output to match the pin direction the code selects. For code
		/// 5, version 216 and up names coil stat 33, while older versions name coil stat 24.
		/// </summary>
		public static string IOM_PinFunctionOptionToString(IOM_PinFunctionOption value, Version_t ver)
		{
			string ret = "";
			switch (value)
			{
				case IOM_PinFunctionOption.Disabled:
					ret = "Disabled";
					break;
				case IOM_PinFunctionOption.Input_AlarmReset:
					ret = "Input, AlarmReset";
					break;
				case IOM_PinFunctionOption.Input_Disabled:
					ret = "Input, Disabled";
					break;
				case IOM_PinFunctionOption.Input_Firemode:
					ret = "Input, Firemode";
					break;
				case IOM_PinFunctionOption.Input_Invert_10V_close:
					ret = "Input, Invert 0-10V";
					break;
				case IOM_PinFunctionOption.Input_Invert_10V_open:
					ret = "Input, Invert 10-0V";
					break;
				case IOM_PinFunctionOption.Input_Motor_Output_Off:
					ret = "Input, All stop";
					break;
				case IOM_PinFunctionOption.Input_ModbusDisable:
					ret = "Input, Modbus Disable";
					break;
				case IOM_PinFunctionOption.Input_Rotation:
					ret = "Input, Rotation";
					break;
				case IOM_PinFunctionOption.Input_Start_Stop:
					ret = "Input, Start/Stop";
					break;
				case IOM_PinFunctionOption.Input_FiremodeMax:
					ret = "Input, Firemode Max";
					break;
				case IOM_PinFunctionOption.Input_DigitalDualSpeed:
					ret = "Input, Digital Dual Speed";
					break;
				case IOM_PinFunctionOption.Output_SetOutputStatusViaCoilStat_33:
					if ((ushort)ver >= 216)
					{
						ret = "Output, Set output status via coil stat 33";
					}
					else
					{
						ret = "Output, Set output status via coil stat 24";
					}
					break;
				case IOM_PinFunctionOption.Output_AlarmOut:
					ret = "Output, Alarm out";
					break;
				case IOM_PinFunctionOption.Output_RunningSpin:
					ret = "Output, Running spin";
					break;
				case IOM_PinFunctionOption.Output_RunningStart:
					ret = "Output, Running start";
					break;
				case IOM_PinFunctionOption.Output_Singel_Error_Alarm:
					ret = "Output, Single Error Alarm";
					break;
				case IOM_PinFunctionOption.Input_ModbusEnable:
					ret = "Input, Modbus Enable";
					break;
				case IOM_PinFunctionOption.Modbus_ID_Offset_1:
					ret = "Modbus ID Offset 1";
					break;
				case IOM_PinFunctionOption.Modbus_ID_Offset_2:
					ret = "Modbus ID Offset 2";
					break;
				case IOM_PinFunctionOption.Modbus_ID_Offset_10:
					ret = "Modbus ID Offset 10";
					break;
				case IOM_PinFunctionOption.Alarm_NC:
					ret = "Alarm NC";
					break;
				case IOM_PinFunctionOption.AlarmOut_Or_Firemode:
					ret = "AlarmOut or Firemode";
					break;
				case IOM_PinFunctionOption.RunningStart_NO_Firemode:
					ret = "RunningStart No Firemode";
					break;
				case IOM_PinFunctionOption.RunningSpin_NO_Firemode:
					ret = "RunningSpin No Firemode";
					break;
				case IOM_PinFunctionOption.FiremodeMax_with_disable:
					ret = "FiremodeMax with disable";
					break;
				default:
					// Codes 12 to 18 and 119 to 122 have no case and show their member name, for
					// example IOM_SPEED_SELECT for 120.
					ret = Enum.GetName(typeof(IOM_PinFunctionOption),value);
					break;
			}
			return ret;
		}
		/// <summary>
		/// Matches IOM_PinFunctionOptionToString case for case, except that code 5 names coil stat
		/// 34 from version 216 on.
		/// </summary>
		public static string IOM_PinFunctionOptionToString_2(IOM_PinFunctionOption_2 value, Version_t ver)
		{
			string ret = "";
			switch (value)
			{
				case IOM_PinFunctionOption_2.Disabled:
					ret = "Disabled";
					break;
				case IOM_PinFunctionOption_2.Input_AlarmReset:
					ret = "Input, AlarmReset";
					break;
				case IOM_PinFunctionOption_2.Input_Disabled:
					ret = "Input, Disabled";
					break;
				case IOM_PinFunctionOption_2.Input_Firemode:
					ret = "Input, Firemode";
					break;
				case IOM_PinFunctionOption_2.Input_Invert_10V_close:
					ret = "Input, Invert 0-10V";
					break;
				case IOM_PinFunctionOption_2.Input_Invert_10V_open:
					ret = "Input, Invert 10-0V";
					break;
				case IOM_PinFunctionOption_2.Input_Motor_Output_Off:
					ret = "Input, All stop";
					break;
				case IOM_PinFunctionOption_2.Input_ModbusDisable:
					ret = "Input, Modbus Disable";
					break;
				case IOM_PinFunctionOption_2.Input_Rotation:
					ret = "Input, Rotation";
					break;
				case IOM_PinFunctionOption_2.Input_Start_Stop:
					ret = "Input, Start/Stop";
					break;
				case IOM_PinFunctionOption_2.Input_FiremodeMax:
					ret = "Input, Firemode Max";
					break;
				case IOM_PinFunctionOption_2.Input_DigitalDualSpeed:
					ret = "Input, Digital Dual Speed";
					break;
				case IOM_PinFunctionOption_2.Output_SetOutputStatusViaCoilStat_34:
					if ((ushort)ver >= 216)
					{
						ret = "Output, Set output status via coil stat 34";
					}
					else
					{
						ret = "Output, Set output status via coil stat 24";
					}
					break;
				case IOM_PinFunctionOption_2.Output_AlarmOut:
					ret = "Output, Alarm out";
					break;
				case IOM_PinFunctionOption_2.Output_RunningSpin:
					ret = "Output, Running spin";
					break;
				case IOM_PinFunctionOption_2.Output_RunningStart:
					ret = "Output, Running start";
					break;
				case IOM_PinFunctionOption_2.Output_Singel_Error_Alarm:
					ret = "Output, Single Error Alarm";
					break;
				case IOM_PinFunctionOption_2.Input_ModbusEnable:
					ret = "Input, Modbus Enable";
					break;
				case IOM_PinFunctionOption_2.Modbus_ID_Offset_1:
					ret = "Modbus ID Offset 1";
					break;
				case IOM_PinFunctionOption_2.Modbus_ID_Offset_2:
					ret = "Modbus ID Offset 2";
					break;
				case IOM_PinFunctionOption_2.Modbus_ID_Offset_10:
					ret = "Modbus ID Offset 10";
					break;
				case IOM_PinFunctionOption_2.Alarm_NC:
					ret = "Alarm NC";
					break;
				case IOM_PinFunctionOption_2.AlarmOut_Or_Firemode:
					ret = "AlarmOut or Firemode";
					break;
				case IOM_PinFunctionOption_2.RunningStart_NO_Firemode:
					ret = "RunningStart No Firemode";
					break;
				case IOM_PinFunctionOption_2.RunningSpin_NO_Firemode:
					ret = "RunningSpin No Firemode";
					break;
				case IOM_PinFunctionOption_2.FiremodeMax_with_disable:
					ret = "FiremodeMax with disable";
					break;
				default:
					// Codes 12 to 18, 119 and 122 fall through to their member name.
					ret = Enum.GetName(typeof(IOM_PinFunctionOption_2), value);
					break;
			}
			return ret;
		}


		/// <summary>
		/// Backed by the IOM_AnalogOut1Cfg register; code 1 means the output carries the actual
		/// speed.
		/// </summary>
		public IOM_AnalogOutConfig IOM_AnalogOutConfig1
		{
			get
			{
				return StaticExtentionClass.ParseEnum<IOM_AnalogOutConfig>(this[HoldingRegister.IOM_AnalogOut1Cfg], IOM_AnalogOutConfig.Disabled);
			}
			set
			{
				this[HoldingRegister.IOM_AnalogOut1Cfg] = (ushort)value;
			}
		}

		public static string IOM_AnalogOutConfigToString(IOM_AnalogOutConfig value)
		{
			string ret = "";
			switch (value)
			{
				case IOM_AnalogOutConfig.Disabled:
					ret = "Disabled";
					break;
				case IOM_AnalogOutConfig.ActSpeed:
					ret = "Actual speed";
					break;
				default:
					ret = Enum.GetName(typeof(IOM_AnalogOutConfig), value);
					break;
			}
			return ret;
		}

		public IOM_AnalogInConfig_2 IOM_AnalogInConfig2
		{
			get
			{
				// The fallback passed to ParseEnum here is SpeedControl_4_20mA, unlike the other
				// settings, which pass Disabled or AutoSpeed.
				return StaticExtentionClass.ParseEnum<IOM_AnalogInConfig_2>(this[HoldingRegister.IOM_AnalogIn2Cfg], IOM_AnalogInConfig_2.SpeedControl_4_20mA);
			}
			set
			{
				this[HoldingRegister.IOM_AnalogIn2Cfg] = (ushort)value;
			}
		}

		/// <summary>
		/// Labels the two defined codes; an undefined code gets null from Enum.GetName.
		/// </summary>
		public static string IOM_AnalogIntConfigToString(IOM_AnalogInConfig_2 value)
		{
			string ret = "";
			switch (value)
			{
				case IOM_AnalogInConfig_2.Disabled:
					ret = "Disabled";
					break;
				case IOM_AnalogInConfig_2.SpeedControl_4_20mA:
					ret = "Speed Control 4-20mA";
					break;
				default:
					ret = Enum.GetName(typeof(IOM_AnalogInConfig_2), value);
					break;
			}
			return ret;
		}

		public SwitcheModeConfig SwitcheMode
		{
			get
			{
				// AutoSpeed is the fallback passed to ParseEnum for this register.
				return StaticExtentionClass.ParseEnum<SwitcheModeConfig>(this[HoldingRegister.SwitchMode], SwitcheModeConfig.AutoSpeed);
			}
			set
			{
				this[HoldingRegister.SwitchMode] = (ushort)value;
			}
		}

		public static string SwitcheModeConfigToString(SwitcheModeConfig value)
		{
			string ret = "";
			switch (value)
			{
				case SwitcheModeConfig.AutoSpeed:
					ret = "Auto";
					break;
				case SwitcheModeConfig.Constant4kHz:
					ret = "Low";
					break;
				case SwitcheModeConfig.Constant8kHz:
					ret = "High";
					break;
				default:
					ret = Enum.GetName(typeof(SwitcheModeConfig), value);
					break;
			}
			return ret;
		}

		/// <summary>
		/// The instance number is split over two registers, with the HIGH word shifted up 16 bits
		/// and the LOW word added. For example, HIGH 1 and LOW 4464 give 65536 + 4464 = 70000.
		/// </summary>
		public int BACnetDeviceObjectInstance
		{
			get
			{
				Int32 instanceNumber = this[HoldingRegister.BACnetDeviceObjectInstanceHIGH];
				// The shift is done in Int32, so a HIGH word of 0x8000 or above makes the result
				// negative.
				instanceNumber = (instanceNumber << 16) + this[HoldingRegister.BACnetDeviceObjectInstanceLOW];
				return instanceNumber;
			}
			set
			{
				// Splits the value back into two 16-bit words: 70000 stores LOW 4464 and HIGH 1,
				// so reading it back gives the same number.
				this[HoldingRegister.BACnetDeviceObjectInstanceLOW] = (ushort)(value & 0xffff);
				this[HoldingRegister.BACnetDeviceObjectInstanceHIGH] = (ushort)((value >> 16) & 0xffff);
			}
		}
	}
}
