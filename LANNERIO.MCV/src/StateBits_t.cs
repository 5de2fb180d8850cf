/*
 * Holds a device's packed state bits, resized to the bit count for its firmware version, and reads
 * them through a static table that gives each bit a version range, signal kind, display name and
 * status flag. Every query filters that table by the object's Version first, so one instance
 * reports only the bits its version defines. The filtered table feeds the error, warning and alarm
 * checks, the list of active status names and CSV output, and the header and row share one filter
 * so their columns line up. The enums below give numeric addresses for input registers, holding
 * registers, coils and state bits, and a StateBits value doubles as an index into the bit array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using  LANNERIO.DV.Common;
using LANNERIO.ModBus;


namespace LANNERIO.MCV
{
    /// <summary>
    /// One flag per state bit, indexed by the numeric value of StateBits, paired with the firmware
    /// version that decides which table entries apply.
    /// </summary>
    public class StateBits_t
    {
        /// <summary>
        /// Its length comes from MCV for the version. Reads past the end are treated as false,
        /// while writes are not bounds-checked.
        /// </summary>
        private readonly bool[] data;

        /// <summary>
        /// Sized to the largest state bit count MCV knows, so any StateBits index fits. Version
        /// keeps its default value here, so the table filters in the queries match only entries
        /// whose range includes that default.
        /// </summary>
        public StateBits_t()
        {
            data = new bool[MCV.GetStateBitCountMax()];
        }

        /// <summary>
        /// All bits start false, and there are as many as MCV gives for this version with second
        /// argument 0.
        /// </summary>
        public StateBits_t(Version_t ver)
        {
            Version = ver;
            data = new bool[MCV.GetStateBitCount(Version,0)];
        }

        /// <summary>
        /// The caller's array is stored by reference, so later changes on either side show in both.
        /// Its length is not checked against the version.
        /// </summary>
        public StateBits_t(Version_t ver, bool[] data)
        {
            this.data = data;
            Version = ver;
        }

        /// <summary>
        /// Takes over another instance's bits under a new version. Array.Resize allocates a new
        /// array only when the length changes, padding new bits with false or dropping the highest
        /// ones. With equal counts both objects share one array.
        /// </summary>
        public StateBits_t(Version_t ver, StateBits_t stateBits)
        {
            if (stateBits != null)
            {
                data = stateBits.data;
                Array.Resize(ref data, MCV.GetStateBitCount(ver,0));
            }
            Version = ver;
        }

        /// <summary>
        /// The packed bytes are unpacked from offset 0 into exactly the version's bit count, and
        /// the bool[] constructor then stores the result.
        /// </summary>
        public StateBits_t(Version_t ver, byte[] data) : this(ver,ByteArrayHelpers.GetBoolArrayFromBitMap(data, 0, (int)MCV.GetStateBitCount(ver,0)))
        {

        }

        /// <summary>
        /// Set only by the constructors. Every table lookup filters on it through
        /// StatusBitInfo.Compatible.
        /// </summary>
        public Version_t Version { get; private set; }

        /// <summary>
        /// The enum is cast to ushort and passed to the int indexer, so StateBits.Earth_Fault reads
        /// data[11].
        /// </summary>
        public bool this[StateBits register]
        {
            get { return this[(ushort) register]; }
            set { this[(ushort) register] = value; }
        }

        public bool this[int register]
        {
            // An index at or beyond the array length reads as false rather than throwing, so bits
            // a version lacks (such as the GOC bits 32 to 37 on a short array) count as clear.
            get { return (register < data.Length) && data[register]; }
            // Unlike the getter, an index past the end throws IndexOutOfRangeException.
            set { data[register] = value; }
        }



        /// <summary>
        /// True when any bit that the version supports and that the table marks as Error is set. In
        /// the table these are Input_Phase_Error and Rotor_Blocked.
        /// </summary>
        public bool ThereIsAnError()
        {
            return StatusBitInfoList.Where(s=>s.Compatible(Version) && s.SinalType == StatusBitSignalType.Error).Any(s => this[s.StateBit]);
        }

        /// <summary>
        /// Same pattern as the error check, over the Warning entries for this version. Status bits
        /// never count here.
        /// </summary>
        public bool ThereIsAnWarning()
        {
            return StatusBitInfoList.Where(s=>s.Compatible(Version) &&  s.SinalType == StatusBitSignalType.Warning).Any(s => this[s.StateBit]);
        }

        public bool ThereIsAnAlarm()
        {
            return StatusBitInfoList.Where(s => s.Compatible(Version) && s.SinalType == StatusBitSignalType.Alarm).Any(s => this[s.StateBit]);
        }

        /// <summary>
        /// Names of the set bits that are valid for the version and flagged ShowInStatus, in table
        /// order. With bits 5 and 16 set, only Rotor_Blocked's name is returned, because
        /// Digital_Input_1 has ShowInStatus false.
        /// </summary>
        public string[] GetStatus()
        {
            return GetActualStateBits().Where(s=>s.ShowInStatus && this[s.StateBit]).Select(s=>s.Name).ToArray();
        }

        /// <summary>
        /// Looks up the bit in the whole table, ignoring Version, so bits outside this version's
        /// range still get their table name.
        /// </summary>
        public string ToString(StateBits state)
        {
            var bittListe = StatusBitInfoList.Where(s => s.StateBit == state).ToList();
            // The table constructor already fills blank names, so the fallback matters mainly for
            // a bit that has no table entry. The enum name then has its underscores replaced by
            // spaces and ToTitelCase applied.
            if (bittListe.Count == 0 || String.IsNullOrWhiteSpace(bittListe[0].Name))
            {
                return (Enum.GetName(typeof (StateBits), state).Replace('_', ' ')).ToTitelCase();
            }
            else
            {
                return bittListe[0].Name;
            }
        }

        /// <summary>
        /// Active status names joined with ", ", or an empty string when nothing shown is set.
        /// </summary>
        public override string ToString()
        {
            return string.Join(", ", GetStatus());
        }

        /// <summary>
        /// Rows are listed in StateBits order except the last two GOC bits. That order sets the
        /// column order of the CSV methods and the order of GetStatus. A null name is filled in
        /// from the enum name by the StatusBitInfo constructor. Rows with Version_t.MaxValue as
        /// minimum only apply to a Version equal to Version_t.MaxValue.
        /// </summary>
        static readonly  StatusBitInfo[] StatusBitInfoList = new[]
        {
            new StatusBitInfo(StateBits.V_LO_Alarm,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Alarm,(HWType)4216, "V LO Alarm",true),
            new StatusBitInfo(StateBits.V_HI_Alarm,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Alarm,(HWType)4216, null,true),
            new StatusBitInfo(StateBits.I_HI_Alarm,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Alarm,(HWType)4216, "I HI Alarm",true),
            new StatusBitInfo(StateBits.Temperature_High,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Warning,(HWType)4216,null,true),
            new StatusBitInfo(StateBits.Input_Phase_Error,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Error,(HWType)4216,null,true),
            new StatusBitInfo(StateBits.Rotor_Blocked,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Error,(HWType)4216,null,true),
            new StatusBitInfo(StateBits.Current_Limit,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Warning,(HWType)4216,"Current Limit",true),
            new StatusBitInfo(StateBits.Voltage_Limit,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Alarm,(HWType)4216,"Voltage Limit",true),
            new StatusBitInfo(StateBits.Rotor_Direction_Fault,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Alarm,(HWType)4216,null,true),
            new StatusBitInfo(StateBits.EEPROM_Error,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Warning,(HWType)4216,"EEPROM Error",true),
            new StatusBitInfo(StateBits.Internal_Stop,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Alarm,(HWType)4216,null,true),
            new StatusBitInfo(StateBits.Earth_Fault,(Version_t)203,Version_t.MaxValue,StatusBitSignalType.Warning,(HWType)64,null,true),
            new StatusBitInfo(StateBits.Brake_Chopper_Fault,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Warning,(HWType)4216,null,true),
            new StatusBitInfo(StateBits.Motor_Phase_Error,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Alarm,(HWType)4216,null,true),
            new StatusBitInfo(StateBits.Communication_Error_MOC,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Alarm,(HWType)4216,"Communication Error MOC",true),
            new StatusBitInfo(StateBits.V_Ripple,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Warning,(HWType)4216,"V ripple",true),
            new StatusBitInfo(StateBits.Digital_Input_1,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Status,(HWType)4216,null,false),
            new StatusBitInfo(StateBits.Digital_Input_2,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Status,(HWType)4216,null,false),
            new StatusBitInfo(StateBits.Ext_24V_Supply_Overload,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Alarm,(HWType)4216,"Ext 24V Supply Overload",true),
            new StatusBitInfo(StateBits.MOC_In_Bootloader,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Alarm,(HWType)4216,"MOC In Bootloader",true),
            new StatusBitInfo(StateBits.DigitalInput3_IOM,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Status,(HWType)4216,"Digital Input3 IOM",false),
            new StatusBitInfo(StateBits.DigitalInput4_IOM,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Status,(HWType)4216,"Digital Input4 IOM",false),
            new StatusBitInfo(StateBits.Communication_Error_IOM,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Warning,(HWType)4216,"Communication Error IOM",true),
            new StatusBitInfo(StateBits.Motor_Overheat_IOM,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Alarm,(HWType)4216,"Motor Overheat IOM",true),
            new StatusBitInfo(StateBits.Windmilling,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Warning,(HWType)4216,null,true),
            new StatusBitInfo(StateBits.Rotation_Ok,(Version_t)202,Version_t.MaxValue,StatusBitSignalType.Status,(HWType)4216,"Rotation Ok",false),
            new StatusBitInfo(StateBits.IO_Config_Mismatch,(Version_t)203,Version_t.MaxValue,StatusBitSignalType.Warning,(HWType)4216,"IO Config Mismatch",true),
            new StatusBitInfo(StateBits.Config_Write_Attempt,(Version_t)206,Version_t.MaxValue,StatusBitSignalType.Status,(HWType)4216,null,true),
            new StatusBitInfo(StateBits.Unsaved_User_Data,(Version_t)208,Version_t.MaxValue,StatusBitSignalType.Status,(HWType)4216,null,false),
            new StatusBitInfo(StateBits.I_in_Limit,Version_t.MaxValue,Version_t.MaxValue,StatusBitSignalType.Warning,(HWType)384,null,true),
            new StatusBitInfo(StateBits.LowSpeed,Version_t.MaxValue,Version_t.MaxValue,StatusBitSignalType.Warning,(HWType)384,null,true),
            new StatusBitInfo(StateBits.PreheatActive,Version_t.MaxValue,Version_t.MaxValue,StatusBitSignalType.Warning,(HWType)384,null,true),
            new StatusBitInfo(StateBits.Communication_Error_GOC,(Version_t)251,Version_t.MaxValue,StatusBitSignalType.Warning,(HWType)2048,null,true),
            new StatusBitInfo(StateBits.GOC_In_Bootloader,(Version_t)251,Version_t.MaxValue,StatusBitSignalType.Status,(HWType)2048,null,true),
            new StatusBitInfo(StateBits.GOC_VoltageUnbalance_Fault,(Version_t)251,Version_t.MaxValue,StatusBitSignalType.Alarm,(HWType)2048,null,true),
            new StatusBitInfo(StateBits.GOC_OverVoltage_Fault,(Version_t)251,Version_t.MaxValue,StatusBitSignalType.Alarm,(HWType)2048,null,true),
            new StatusBitInfo(StateBits.GOC_OverCurrent_Fault,(Version_t)251,Version_t.MaxValue,StatusBitSignalType.Alarm,(HWType)2048,null,true),
            new StatusBitInfo(StateBits.GOC_Earth_Fault,(Version_t)251,Version_t.MaxValue,StatusBitSignalType.Alarm,(HWType)2048,null,true),
        };

        /// <summary>
        /// One row of the table. It is a private struct, so the queries work on copies of the rows.
        /// </summary>
        struct StatusBitInfo
        {
            public StateBits StateBit;
            public Version_t VersionMin;
            public Version_t VersionMax;
            public StatusBitSignalType SinalType;
            public HWType HWType;
            public string Name;

            public StatusBitInfo(StateBits stateBit, Version_t versionMin, Version_t versionMax, StatusBitSignalType sinalType,HWType HWType, string name,bool showInStatus)
            {
                StateBit = stateBit;
                VersionMin = versionMin;
                VersionMax = versionMax;
                SinalType = sinalType;
                this.HWType = HWType;
                // Rows given no name get one built from the enum name, the same way
                // ToString(StateBits) does, so Name is not blank for a defined StateBits value.
                if (string.IsNullOrWhiteSpace(name))
                {
                   
                    Name = (Enum.GetName(typeof (StateBits), stateBit).Replace('_', ' ')).ToTitelCase();
                }
                else
                {
                    Name = name;
                }
                ShowInStatus = showInStatus;
            }

            /// <summary>
            /// Inclusive range test on the ushort values. Earth_Fault has minimum 203, so it is
            /// left out for version 202 and included for 203.
            /// </summary>
            public bool Compatible(Version_t version)
            {
                return (ushort)VersionMin <= (ushort)version && (ushort)version <= (ushort)VersionMax;
            }

            /// <summary>
            /// When false, the bit still appears in the CSV output but never in GetStatus, ToString
            /// or the list of active names.
            /// </summary>
            public bool ShowInStatus;
        }
        /// <summary>
        /// The table uses Warning, Alarm, Error and Status. Only the first three feed the ThereIs
        /// checks.
        /// </summary>
        enum StatusBitSignalType
        {
            None,
            Warning,
            Alarm,
            Pulse,
            Status,
            Overloade,
            Error,
            Info
        }

        /// <summary>
        /// Column names joined with "; ", in table order, filtered by version exactly as GetCsv
        /// filters, so the header matches each row field for field.
        /// </summary>
        public  string GetCSVHeader()
        {
            return  string.Join("; ", GetActualStateBits().Select(s => s.Name));
        }

        public string GetCsv()
        {
            // Each field is a single '1' or '0' character. A bit beyond the array length writes
            // '0' through the indexer's range check.
            return string.Join("; ", GetActualStateBits().Select(s => this[s.StateBit] ? '1' : '0') );
        }



        /// <summary>
        /// A fresh list on each call, holding only the rows whose version range contains Version.
        /// Shared by GetStatus and both CSV methods.
        /// </summary>
        private List<StatusBitInfo> GetActualStateBits()
        {

            return StatusBitInfoList.Where(s => s.Compatible(Version)).ToList();


        }
    }

    /// <summary>
    /// The members take the implicit values 0 to 3, so comparing by value runs from Debug up to
    /// Error.
    /// </summary>
    public enum LoggingLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }
    /// <summary>
    /// Addresses of the read-only registers, used as Modbus input register numbers through the
    /// ushort base type.
    /// </summary>
    public enum InputRegister : ushort
    {

        DRIVE_TYPE                      = 0,
        AOC_SW_VERSION                  = 1,       
        MOC_SW_VERSION                  = 2,
        
        PRC_OUT                         = 3,
        RPM_OUT                         = 4,
        INT_TEMPERATURE                 = 5,
        VOLTAGE_IN                      = 6,
        I_OUT                           = 7,   
        POWER_IN                        = 8,
        I_DC_BUS                        = 9,   
        DRIFT_MIN                       = 10,  
        DRIFT_DAYS                      = 11,  
        U_RIPPLE_BUS                    = 12,   
        CONTROLLER_CONFIG_VARIANT       = 13,
        CONTROLLER_CONFIG_VERSION       = 14,  
        EXTERN_SET                      = 15,   
        POWER_SUPPLY_V                  = 16,
        OVER_VOLTAGE_COUNT              = 17,
        AOC_SW_VARIANT                  = 18,
        AOC_BOOT_VERSION                = 19,
        MOC_BOOT_VERSION                = 20,
        MOTOR_CONFIG_VARIANT            = 21,
        MOTOR_CONFIG_VERSION            = 22,  
        FAN_CONFIG_VARIANT              = 23,   
        FAN_CONFIG_VERSION              = 24,   
        USER_DATA_VARIANT               = 25,   
        USER_DATA_VERSION               = 26,  
        IOM_SW_VERSION                  = 27,
        V_DC_Bus                        = 28,     
        V_MotorRMS                      = 29,
        POWER_IN_UNFILTERT              = 30,
        /// <summary>
        /// The energy total is spread over three registers for the Wh, kWh and MWh parts. The
        /// numbers jump from 34 to 38, so 35 to 37 have no name here.
        /// </summary>
        TOTOAL_POWER_CONSUMPTION_Wh     = 31,
        TOTOAL_POWER_CONSUMPTION_kWh    = 32,
        TOTOAL_POWER_CONSUMPTION_MWh    = 33,
        /// <summary>
        /// Read by the log from version 208 on. The table gives no new input register at 208, so
        /// this takes the first unnamed address, which the table holds from version 216 on.
        /// </summary>
        MOC_PowerOnCyclesCounter        = 34,
        HMI_DEVICE_STATUS               = 38,
        HMI_SOFTWARE_VERSION            = 39,
        IOM_AIN2_CURRENT                = 40,
        BACNET_VERSION                  = 41,
        GOC_SW_VERSION                  = 42,  
        GOC_BOOT_VERSION                = 43,  
        GOC_INTERN_TEMP                 = 44,
        GOC_U_RMS                       = 45,
        GRID_CONFIG_VARIANT             = 46,  
        GRID_CONFIG_VERSION             = 47,  


    }
   

    /// <summary>
    /// Marked Serializable so its fields can be saved with the rest of the settings. Parity and
    /// stopBits use the System.IO.Ports types, and ModBusID is held in one byte.
    /// </summary>
    [Serializable]
    public struct PortSetting_t
    {
        public string ComPort;

        public int BaudRate;
        public System.IO.Ports.Parity parity;
        public System.IO.Ports.StopBits stopBits;
        public byte ModBusID;
    }

    /// <summary>
    /// Addresses of writable registers. Most sit in a low block from 0. Password, HWCLocation and
    /// the registers after them sit in a separate block from 4096.
    /// </summary>
    public enum HoldingRegister : ushort
    {
        PrcSet = 0,
        MinRpm = 1,
        MaxRpm = 2,
        RampUpTime = 3,
        RampDownTime = 4,
        Max_I_Out = 7,
        I_OutAlarmLimit = 8,
        /// <summary>
        /// Shares the value 8 with I_OutAlarmLimit, so both names refer to one register, and
        /// Enum.GetName or ToString on 8 may return either name.
        /// </summary>
        BOOST_I_OUT = 8,
        ConstantDCurrentValue = 9,
        SwitchMode = 10,
        UminHz = 11,
        FreqUmax = 12,
        AutoSF_Change = 13,
        ExpSet = 14,
        Drive_Type = 15,
        ModbusID = 16,
        HWCLocation_OLD = 18,
        NumberOfRetries = 19,
        Password_OLD = 20,
        CommTimeout = 21,
        BaudRate = 22,
        Parity = 23,
        StopBits = 24,
        DigIn1Cfg = 25,
        DigIn2Cfg = 26,
        DigOutCfg = 27,
        MotorCfg = 28,
        FanConfig = 29,
        IOM_DigIn3Cfg = 30,
        IOM_DigIn4Cfg = 31,
        IOM_IO_OPTION_1_Cfg = 32,
        IOM_IO_OPTION_2_Cfg = 33,
        IOM_AnalogOut1Cfg = 34,
        IOM_ThermistorCfg = 35,
        IOM_AnalogIn2Cfg = 36,
        ThermistorThreshold = 37,
        MaxWindmillingTime = 38,
        /// <summary>
        /// The HMI settings are written from version 213 on and the BACnet ones from 250 on, so
        /// they take the unnamed addresses that the table holds from 213 on.
        /// </summary>
        HMISetpointPrcSteps = 39,
        HMILimitMaxAirflow_RPM = 40,
        HMILimitMaxAirflow_prc = 41,
        HMILimitMinAirflow_RPM = 42,
        HMILimitMinAirflow_prc = 43,
        OperationLevel = 44,
        BACnetDeviceNetworkNumber = 45,
        BACnetSpeedSetpointCorrectionInPrc = 46,
        /// <summary>
        /// Three pairs of low and high limits at consecutive addresses 48 to 53, one pair per
        /// range.
        /// </summary>
        Jumping_Frequency_Low_1     = 48,           //48
        Jumping_Frequency_High_1    = 49,           //49
        Jumping_Frequency_Low_2     = 50,           //50
        Jumping_Frequency_High_2    = 51,           //51
        Jumping_Frequency_Low_3     = 52,           //52
        Jumping_Frequency_High_3    = 53,           //53
        Prc_Holding_Torque          = 54,            //54
        Encoder_Config              = 55,           //55
        BACnetMAC = 56,
        BACnetMaxMaster = 57,
        BACnetDeviceObjectInstanceLOW = 58,
        BACnetDeviceObjectInstanceHIGH = 59,
        /// <summary>
        /// Starts the high block. The value 4096 leaves the low block's numbering untouched, and
        /// 4097 and 4098 have no name here.
        /// </summary>
        Password            = 4096,
        HWCLocation         = 4099,
        /// <summary>
        /// The UART settings of the application sit apart beside the password. So do the
        /// registers that SetConfigure writes on every version, for which the low block has no
        /// free address on the oldest versions; they follow in the order SetConfigure writes them.
        /// </summary>
        APP_UARTTimeout     = 4100,
        APP_UARTReceiveStart = 4101,
        HMI_BL_UART_Timeout = 4102,
        APP_PortConfiguration = 4103,
        FiremodeInput       = 4104,
        Iedump              = 4105,
        FiremodeRPM_Prc     = 4106,
        RPMSet              = 4107,
        ProcessSetPointLimitHigh = 4108,
        ProcessSetPointLimitLow = 4109,
        Speed               = 4110,
        Start               = 4111,
        Stop                = 4112,
        HMIRegulationMode   = 4113,
        HMIOperationMode    = 4114,
        Max_Voltage         = 4115,
        Min_Voltage         = 4116,
        RisingLimit         = 4117,
        FallingLimit        = 4118,
        PIabsDataForManualRegulation = 4119,
        StartCountAttempts  = 4120,
        StartCheckPeriod    = 4121,

    }

    /// <summary>
    /// Coil addresses, where each coil is a single writable bit. The values run from 0 to 36
    /// without gaps.
    /// </summary>
    public enum CoilBits : ushort
    {
        MOTOR_ON_OFF                        = 0,
        RESET_ALARM                         = 1,
        /// <summary>
        /// Written on every version, and 2 is the only unnamed coil the oldest version has.
        /// </summary>
        RS_485_Terminated                   = 2,
        FIRE_MODE_ACTIVE                    = 3,
        JUMP_TO_BOOTLOADER                  = 4,
        ROTATION_DIRECTION                  = 5,
        DISABLE_I_RIPPLE_PROTECTION         = 6,
        CONTROL_ANALOG_INPUT                = 7,
        USE_ALTERNATE_COMMUNICATION_SETTINGS= 8,
        AUTO_DETECT_COMMUNICATION           = 9,
        ANALOG_START_SIGNAL                 = 10,
        INVERSE_ANALOG_SPEED_INPUT          = 11, 
        ALLOW_USING_FIELD_WEAKENING         = 12, 
        ALLOW_USING_BRAKE_CHOPPER           = 13, 
        ALLOW_USING_COOLING_FAN             = 14,
        CONFIG_3x230V                       = 15,
        START_VOLTAGE_1V                    = 16,
        VERY_HIGH_SWITCH_FREQUENCY          = 17, 
        WRITING_PROTECT_CONFIG              = 18,
        CLEAR_POWER_LOG                     = 19,
        MOTOR_OUTPUT_OFF                    = 20,
        SHOW_ALARM_TYPE_WITH_LED_BLINK      = 21, 
        AUTODETECT_CONTROL_MODE             = 22,
        SET_OUTPUT_PIN                      = 23,
        /// <summary>
        /// Written by SetConfigure. The table has no free coil for them at the versions they are
        /// written from, so they take the unnamed coils that appear with version 213.
        /// </summary>
        HMIInstalled                        = 24,
        CheckMotorInsulationResistance      = 25,
        CheckNetworkVoltageExistence        = 26,
        VerificationAfterDeleting           = 27,
        VerificationAfterWriting            = 28,
        SpeedResponseIfNoResponse           = 29,
        ANALOG_FIREMODE                     = 30,
        HMI_MANUAL_OVERRRIDE                = 31,
        SET_RELAY_1                         = 32,
        SET_RELAY_2                         = 33,
        FIRMWARE_LOCKED                     = 34,
        BACNET_ENABLE = 35,
        BACNET_AUTODETECT_ENABLE = 36
    }

    /// <summary>
    /// Bit positions in the device state bitmap, used both as indexes into StateBits_t's array and
    /// as the keys of its table. GOC_Earth_Fault is 36 and GOC_OverCurrent_Fault is 37, which is
    /// the reverse of their order in the table.
    /// </summary>
    public enum StateBits : ushort
    {
        V_LO_Alarm                  = 0,
        V_HI_Alarm                  = 1,
        I_HI_Alarm                  = 2,
        Temperature_High            = 3,
        Input_Phase_Error           = 4,
        Rotor_Blocked               = 5,
        Current_Limit               = 6,
        Voltage_Limit               = 7,
        Rotor_Direction_Fault       = 8,
        EEPROM_Error                = 9,
        Internal_Stop               = 10,
        Earth_Fault                 = 11,
        Brake_Chopper_Fault         = 12,
        Motor_Phase_Error           = 13,
        Communication_Error_MOC     = 14,
        V_Ripple                    = 15,
        Digital_Input_1             = 16,
        Digital_Input_2             = 17,
        Ext_24V_Supply_Overload     = 18,
        MOC_In_Bootloader           = 19,
        DigitalInput3_IOM           = 20,
        DigitalInput4_IOM           = 21,
        Communication_Error_IOM     = 22,
        Motor_Overheat_IOM          = 23,
        Windmilling                 = 24,
        Rotation_Ok                 = 25,
        IO_Config_Mismatch          = 26,
        Config_Write_Attempt        = 27,
        Unsaved_User_Data           = 28,
        I_in_Limit                  = 29,
        LowSpeed                    = 30,
        PreheatActive               = 31,
        Communication_Error_GOC     = 32,
        GOC_In_Bootloader           = 33,
        GOC_VoltageUnbalance_Fault  = 34,
        GOC_OverVoltage_Fault       = 35,
        GOC_Earth_Fault             = 36,
        GOC_OverCurrent_Fault       = 37
    }
}
