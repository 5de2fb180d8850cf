// Stand-in for an MCV drive (no drive is here): its registers, configs, log, product id and
// bootloaders, kept in memory, and its answers to the PC tool's requests in the encoding of
// stubs/LANNERIO.Libraries/ModBus/ModBusPort.cs. Addresses and counts come from LANNERIO.MCV.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using LANNERIO.DV.Common;
using LANNERIO.MCV;
using LANNERIO.ModBus;
using Mcv = LANNERIO.MCV.MCV;

namespace LANNERIO.Drive
{
	/// <summary>
	/// One drive: the application at its Modbus address and, after a jump (or with an HMI on the
	/// bus), a bootloader at address 248. Handle takes one request frame and gives the reply
	/// frame, or null when nothing answers.
	/// </summary>
	public class SimulatedDrive
	{
		private const byte BootloaderAddress = 248;
		/// <summary>The password under which the product id may be written.</summary>
		public const ushort ProductIdPassword = 4711;
		/// <summary>Holding register whose bit 0x0100, set under password 0x0042, stores the product id.</summary>
		private const ushort ProductIdCommitRegister = 0x1001;
		private const ushort ProductIdCommitPassword = 0x0042;
		private const ushort BootVersion = 200;
		private const ushort HmiBootVersion = 100, BacnetVersion = 100;
		private const double RatedPowerW = 7500, MainsV = 230, DcBusV = 325, SpeedTimeConstantS = 1, TemperatureTimeConstantS = 30;
		private const int TableSize = 64;

		/// <summary>A refused request, answered with this exception code.</summary>
		private class Refused : Exception
		{
			public readonly ModbusExceptionType Code;

			public Refused(ModbusExceptionType code)
			{
				this.Code = code;
			}
		}

		private class Bootloader
		{
			public MCU Target;
			public ushort Version;
			public bool Started;
			public int Lines;
			public uint NextAddress;
			public byte[] LastLine;
			public ushort NewVersion;
		}

		private class Alarm
		{
			public double StartS;
			public double EndS = -1;
			public StateBits Bit;
		}

		private byte address;
		private ushort version, mocVersion, gocVersion, hmiVersion, powerOnCycles = 1;
		private ushort coilCount, bitCount, holdingCount, inputCount;
		private readonly bool[] coils = new bool[TableSize], bits = new bool[TableSize];
		private readonly ushort[] holding = new ushort[TableSize], inputs = new ushort[TableSize];
		private readonly Dictionary<ushort, ushort> highHolding = new Dictionary<ushort, ushort>();
		private readonly ushort[] productId = new ushort[ModBusPort.ProductIdRegisterCount], newProductId = new ushort[ModBusPort.ProductIdRegisterCount];
		private readonly SortedDictionary<ushort, byte[]> motorConfigs = new SortedDictionary<ushort, byte[]>(), fanConfigs = new SortedDictionary<ushort, byte[]>();
		private byte[] controllerConfig = new byte[0], gridConfig = new byte[0], userConfig = new byte[0];
		private Bootloader boot;
		private int pendingAddress = -1;

		private OJ_SUB_cmd ojCommand;
		private byte[] ojRequest, ojReply;

		private readonly Stopwatch clock = Stopwatch.StartNew();
		private double lastUpdateS, rpm, temperature = 25, energyWh, unsavedUntilS = -1;
		private readonly double[] stressS = new double[LogData.StressBandCount];
		private readonly double[] maxValue = new double[LogData.MaxValueCount], maxTimeS = new double[LogData.MaxValueCount];
		private readonly List<Alarm> alarms = new List<Alarm>();

		public SimulatedDrive(byte address, ushort version, bool hmiOnBus)
		{
			this.address = address;
			this.SetVersion(version);
			this.mocVersion = version;
			// A GOC comes with the BACnet generation (250 on).
			this.gocVersion = Mcv.HasBACnet(version) ? version : (ushort)0;
			foreach (ushort register in Enum.GetValues(typeof(HoldingRegister)).Cast<HoldingRegister>().Select(r => (ushort)r).Where(r => r > HoldingRegister_t.LastPublic))
				this.highHolding[register] = 0;
			this.highHolding[ProductIdCommitRegister] = 0;

			this.Holding(HoldingRegister.MinRpm, 300);
			this.Holding(HoldingRegister.MaxRpm, 1500);
			this.Holding(HoldingRegister.Max_I_Out, 40000);
			this.Holding(HoldingRegister.Drive_Type, 100);
			this.Holding(HoldingRegister.ModbusID, address);
			this.Holding(HoldingRegister.BaudRate, (ushort)Array.IndexOf(HoldingRegister_t.BaudRateList(), ModBusPortConfig.OJDefault.BaudRate));
			// Even parity (0 none, 1 odd, 2 even), as OJDefault.
			this.Holding(HoldingRegister.Parity, 2);
			this.Holding(HoldingRegister.StopBits, 1);
			if (hmiOnBus)
				this.boot = new Bootloader { Target = MCU.HMI, Version = HmiBootVersion };
		}

		#region Tables

		private void SetVersion(ushort newVersion)
		{
			this.version = newVersion;
			this.coilCount = TableCount("GetCoilCount");
			this.bitCount = TableCount("GetStateBitCount");
			this.holdingCount = TableCount("GetHoldingRegisterCount");
			this.inputCount = TableCount("GetInputRegisterCount");
		}

		/// <summary>
		/// The count MCV's version table (internal to LANNERIO.MCV) gives for this firmware; a
		/// debug build has the tables of the version it was built from.
		/// </summary>
		private ushort TableCount(string lookup)
		{
			MethodInfo method = typeof(Mcv).GetMethod(lookup, BindingFlags.Static | BindingFlags.NonPublic);
			return (ushort)method.Invoke(null, new object[] { (Version_t)(this.version & 0x7FFF), (ushort)0 });
		}

		/// <summary>
		/// The value of a password of MCV (its private enum PASSWORDS).
		/// </summary>
		private static ushort PasswordOf(string name)
		{
			return Convert.ToUInt16(Enum.Parse(typeof(Mcv).GetNestedType("PASSWORDS", BindingFlags.NonPublic), name));
		}

		private void NeedPassword(string name)
		{
			if (this.highHolding[(ushort)HoldingRegister.Password] != PasswordOf(name))
				throw new Refused(ModbusExceptionType.IllegalFunction);
		}

		private ushort Holding(HoldingRegister register)
		{
			return this.holding[(ushort)register];
		}

		private void Holding(HoldingRegister register, ushort value)
		{
			this.holding[(ushort)register] = value;
		}

		private void Input(InputRegister register, double value)
		{
			this.inputs[(ushort)register] = (ushort)Math.Round(value);
		}

		private double NowS
		{
			get { return this.clock.Elapsed.TotalSeconds; }
		}

		#endregion Tables

		#region Frames

		public byte[] Handle(byte[] frame)
		{
			if (frame.Length < 4)
				return null;
			ushort crc = ModBusPort.Crc16(frame, 0, frame.Length - 2);
			if (frame[frame.Length - 2] != (byte)crc || frame[frame.Length - 1] != (byte)(crc >> 8))
				return null;
			this.Advance();

			if (this.boot != null && frame[0] == BootloaderAddress)
				return this.HandleBootloader(frame);
			// A request to address 0 gets neither an action nor a reply here; the Modbus standard
			// has a slave carry out a broadcast (address 0) write without answering.
			if (frame[0] != this.address || (this.boot != null && this.boot.Target == MCU.AOC))
				return null;

			try
			{
				return this.HandleApplication(frame);
			}
			catch (Refused refused)
			{
				if (frame[1] == (byte)MB_cmd.Diagnostics)
					return ModBusPort.BuildFrame(this.address, (byte)(frame[1] | 0x80), (byte)refused.Code, 0x01);
				return ModBusPort.BuildFrame(this.address, (byte)(frame[1] | 0x80), (byte)refused.Code);
			}
			finally
			{
				// A new address holds from the request after the one that wrote it.
				if (this.pendingAddress >= 0)
					this.address = (byte)this.pendingAddress;
				this.pendingAddress = -1;
			}
		}

		private static ushort Word(byte[] frame, int offset)
		{
			return (ushort)(frame[offset] << 8 | frame[offset + 1]);
		}

		private byte[] HandleApplication(byte[] frame)
		{
			ushort start = Word(frame, 2), value = Word(frame, 4);
			byte[] echo = ModBusPort.BuildFrame(this.address, frame.Skip(1).Take(5).ToArray());
			switch ((MB_cmd)frame[1])
			{
				case MB_cmd.ReadCoils:
					return this.ReadBits(frame, start, value, this.coils, this.coilCount);
				case MB_cmd.ReadDiscreteInputs:
					this.UpdateStateBits();
					return this.ReadBits(frame, start, value, this.bits, this.bitCount);
				case MB_cmd.ReadHoldingRegisters:
					return this.ReadRegisters(frame, start, value, this.ReadHolding);
				case MB_cmd.ReadInputRegisters:
					this.UpdateInputs();
					return this.ReadRegisters(frame, start, value, r => r < this.inputCount ? this.inputs[r] : Refuse(ModbusExceptionType.IllegalDataAddress));
				case MB_cmd.WriteSingleCoil:
					if (value != 0xFF00 && value != 0)
						throw new Refused(ModbusExceptionType.IllegalDataValue);
					return this.WriteCoil(start, value != 0) ? echo : null;
				case MB_cmd.WriteSingleRegister:
					this.WriteRegisters(start, new[] { value });
					return echo;
				case MB_cmd.WriteMultipleCoils:
					// A quantity of 0 with byte count 0 passes here and is echoed; the Modbus
					// standard answers a quantity outside 1 to 1968 with exception code 3 (illegal
					// data value).
					if (frame[6] != (value + 7) / 8)
						throw new Refused(ModbusExceptionType.IllegalDataValue);
					bool[] on = ByteArrayHelpers.GetBoolArrayFromBitMap(frame, 7, value);
					for (int i = 0; i < value; i++)
						this.WriteCoil((ushort)(start + i), on[i]);
					return echo;
				case MB_cmd.WriteMultipleRegisters:
					// A quantity of 0 with byte count 0 passes here and is echoed; the Modbus
					// standard answers a quantity outside 1 to 123 with exception code 3 (illegal
					// data value).
					if (frame[6] != 2 * value)
						throw new Refused(ModbusExceptionType.IllegalDataValue);
					this.WriteRegisters(start, frame.GetUShortArrayFromByte(7, value));
					return echo;
				case MB_cmd.Diagnostics:
					return this.HandleOJ(frame);
				default:
					throw new Refused(ModbusExceptionType.IllegalFunction);
			}
		}

		private static ushort Refuse(ModbusExceptionType code)
		{
			throw new Refused(code);
		}

		private byte[] ReadBits(byte[] frame, ushort start, ushort count, bool[] table, ushort tableCount)
		{
			if (count < 1 || count > 2000)
				throw new Refused(ModbusExceptionType.IllegalDataValue);
			if (start + count > tableCount)
				throw new Refused(ModbusExceptionType.IllegalDataAddress);
			return DataReply(frame, ModBusPort.GetBitMap(table.Skip(start).Take(count).ToArray()));
		}

		private byte[] ReadRegisters(byte[] frame, ushort start, ushort count, Func<ushort, ushort> read)
		{
			if (count < 1 || count > 125)
				throw new Refused(ModbusExceptionType.IllegalDataValue);
			return DataReply(frame, ModBusPort.GetBytes(Enumerable.Range(start, count).Select(r => read((ushort)r)).ToArray()));
		}

		/// <summary>
		/// The reply to a read: function code, byte count, the data.
		/// </summary>
		private static byte[] DataReply(byte[] frame, byte[] data)
		{
			return ModBusPort.BuildFrame(frame[0], new[] { frame[1], (byte)data.Length }.Concat(data).ToArray());
		}

		#endregion Frames

		#region Registers and coils

		private bool IsProductIdRegister(ushort register)
		{
			return register >= ModBusPort.ProductIdRegister && register < ModBusPort.ProductIdRegister + ModBusPort.ProductIdRegisterCount && Mcv.GetHasProductID(this.version);
		}

		private ushort ReadHolding(ushort register)
		{
			if (register < this.holdingCount)
				return this.holding[register];
			if (this.highHolding.ContainsKey(register))
				return this.highHolding[register];
			if (this.IsProductIdRegister(register))
				return this.productId[register - ModBusPort.ProductIdRegister];
			throw new Refused(ModbusExceptionType.IllegalDataAddress);
		}

		private void WriteRegisters(ushort start, ushort[] values)
		{
			for (int i = 0; i < values.Length; i++)
			{
				ushort register = (ushort)(start + i), value = values[i];
				if (register < this.holdingCount)
				{
					switch ((HoldingRegister)register)
					{
						case HoldingRegister.MotorCfg:
						case HoldingRegister.FanConfig:
							// 0 selects no variant; the variant held may be written again.
							if (value != 0 && value != this.holding[register] && !(register == (ushort)HoldingRegister.MotorCfg ? this.motorConfigs : this.fanConfigs).ContainsKey(value))
								throw new Refused(ModbusExceptionType.IllegalDataValue);
							break;
						case HoldingRegister.ModbusID:
							this.pendingAddress = value == 0 ? ModBusPortConfig.OJDefault.ModBusSlaveAddress : (byte)value;
							break;
					}
					this.holding[register] = value;
				}
				else if (this.IsProductIdRegister(register))
				{
					if (this.highHolding[(ushort)HoldingRegister.Password] != ProductIdPassword)
						throw new Refused(ModbusExceptionType.IllegalFunction);
					this.newProductId[register - ModBusPort.ProductIdRegister] = value;
				}
				else if (register == ProductIdCommitRegister)
				{
					if (this.highHolding[(ushort)HoldingRegister.Password] != ProductIdCommitPassword)
						throw new Refused(ModbusExceptionType.IllegalFunction);
					if ((value & 0x0100) != 0)
						Array.Copy(this.newProductId, this.productId, this.productId.Length);
					this.highHolding[register] = (ushort)(value & ~0x0100);
				}
				else if (this.highHolding.ContainsKey(register))
				{
					this.highHolding[register] = value;
				}
				else
				{
					throw new Refused(ModbusExceptionType.IllegalDataAddress);
				}
			}
		}

		/// <summary>
		/// Writes one coil; false when the drive does not answer (a bootloader jump).
		/// </summary>
		private bool WriteCoil(ushort coil, bool on)
		{
			if (coil >= this.coilCount)
				throw new Refused(ModbusExceptionType.IllegalDataAddress);
			switch ((CoilBits)coil)
			{
				case CoilBits.RESET_ALARM:
					if (on)
						this.alarms.Where(a => a.EndS < 0).ToList().ForEach(a => a.EndS = this.NowS);
					return true;
				case CoilBits.CLEAR_POWER_LOG:
					if (on)
						this.energyWh = 0;
					return true;
				case CoilBits.JUMP_TO_BOOTLOADER:
					return !on || this.JumpToBootloader();
			}
			this.coils[coil] = on;
			return true;
		}

		/// <summary>
		/// HWCLocation picks the controller (0 AOC, 0xFFFF MOC, 0xFFFE GOC); the password must be
		/// the one MCV sends for it, and the firmware must not be locked. A refused jump is not
		/// answered (MCV takes only a timeout there); the AOC restarts into its bootloader without
		/// an answer; MOC and GOC answer. True when the drive answers.
		/// </summary>
		private bool JumpToBootloader()
		{
			MCU target;
			switch (this.highHolding[(ushort)HoldingRegister.HWCLocation])
			{
				case 0:
					target = MCU.AOC;
					break;
				case 0xFFFF:
					target = MCU.MOC;
					break;
				case 0xFFFE:
					target = MCU.GOC;
					break;
				default:
					return false;
			}
			// MCV sends the variant F password to a MOC bootloader of version 2.xx (BootVersion).
			string password = target == MCU.MOC ? "BOOTLOADER_VARIANT_F" : "BOOTLOADER";
			if (this.coils[(ushort)CoilBits.FIRMWARE_LOCKED] || (target == MCU.GOC && this.gocVersion == 0) || this.highHolding[(ushort)HoldingRegister.Password] != PasswordOf(password))
				return false;

			this.boot = new Bootloader { Target = target, Version = BootVersion, Started = true };
			return target != MCU.AOC;
		}

		#endregion Registers and coils

		#region Operation

		/// <summary>
		/// Moves the motor on to now: a first-order approach to the set point while it runs and no
		/// alarm is active, to 0 otherwise, with power, current, temperature, energy, load bands
		/// and maxima following the speed.
		/// </summary>
		private void Advance()
		{
			double now = this.NowS, dt = now - this.lastUpdateS;
			this.lastUpdateS = now;
			bool running = this.coils[(ushort)CoilBits.MOTOR_ON_OFF] && !this.alarms.Any(a => a.EndS < 0) && (this.boot == null || this.boot.Target != MCU.AOC);
			double target = running ? this.TargetRpm : 0;
			this.rpm += (target - this.rpm) * (1 - Math.Exp(-dt / SpeedTimeConstantS));

			double load = this.Load, power = this.PowerW;
			this.temperature += (25 + 40 * load * load * load - this.temperature) * (1 - Math.Exp(-dt / TemperatureTimeConstantS));
			this.energyWh += power * dt / 3600;
			this.stressS[Math.Min(LogData.StressBandCount - 1, (int)(load * LogData.StressBandCount))] += dt;

			double[] values = { this.temperature, MainsV, this.CurrentMilliA / 1000, this.RippleV, power / DcBusV };
			for (int i = 0; i < values.Length; i++)
			{
				if (values[i] > this.maxValue[i])
				{
					this.maxValue[i] = values[i];
					this.maxTimeS[i] = now;
				}
			}

			ushort currentLimit = this.Holding(HoldingRegister.Max_I_Out);
			if (currentLimit > 0 && this.CurrentMilliA > currentLimit && !this.alarms.Any(a => a.EndS < 0 && a.Bit == StateBits.I_HI_Alarm))
				this.alarms.Add(new Alarm { StartS = now, Bit = StateBits.I_HI_Alarm });
		}

		/// <summary>
		/// The set point register holds 0.01 % of the maximum speed; a running motor turns at
		/// least at the minimum speed.
		/// </summary>
		private double TargetRpm
		{
			get { return Math.Max(this.Holding(HoldingRegister.MinRpm), this.Holding(HoldingRegister.MaxRpm) * Math.Min(this.Holding(HoldingRegister.PrcSet), (ushort)10000) / 10000.0); }
		}

		private double Load
		{
			get { return Math.Min(this.rpm / Math.Max(1, (int)this.Holding(HoldingRegister.MaxRpm)), 1.2); }
		}

		private double PowerW
		{
			get { return RatedPowerW * this.Load * this.Load * this.Load; }
		}

		/// <summary>
		/// The load current plus, while the motor is on, the constant D current (0.01 % of
		/// Max_I_Out, as the tool writes it in percent).
		/// </summary>
		private double CurrentMilliA
		{
			get { return this.PowerW / MainsV * 1000 + (this.coils[(ushort)CoilBits.MOTOR_ON_OFF] ? this.Holding(HoldingRegister.ConstantDCurrentValue) / 10000.0 * this.Holding(HoldingRegister.Max_I_Out) : 0); }
		}

		private double RippleV
		{
			get { return this.PowerW / RatedPowerW * 8; }
		}

		private void UpdateStateBits()
		{
			Array.Clear(this.bits, 0, this.bits.Length);
			foreach (Alarm alarm in this.alarms.Where(a => a.EndS < 0))
				this.bits[(ushort)alarm.Bit] = true;
			this.bits[(ushort)StateBits.Rotation_Ok] = this.coils[(ushort)CoilBits.MOTOR_ON_OFF] && Math.Abs(this.rpm - this.TargetRpm) <= 0.05 * this.TargetRpm;
			this.bits[(ushort)StateBits.Temperature_High] = this.temperature > 70;
			this.bits[(ushort)StateBits.MOC_In_Bootloader] = this.boot != null && this.boot.Target == MCU.MOC;
			this.bits[(ushort)StateBits.GOC_In_Bootloader] = this.boot != null && this.boot.Target == MCU.GOC;
			this.bits[(ushort)StateBits.Unsaved_User_Data] = this.NowS < this.unsavedUntilS;
		}

		private void UpdateInputs()
		{
			double power = this.PowerW, minutes = this.NowS / 60;
			this.Input(InputRegister.DRIVE_TYPE, this.Holding(HoldingRegister.Drive_Type));
			this.Input(InputRegister.AOC_SW_VERSION, this.version);
			this.Input(InputRegister.MOC_SW_VERSION, this.mocVersion);
			this.Input(InputRegister.PRC_OUT, this.Load * 10000);
			this.Input(InputRegister.RPM_OUT, this.rpm);
			this.inputs[(ushort)InputRegister.INT_TEMPERATURE] = (ushort)(short)Math.Round(this.temperature);
			this.Input(InputRegister.VOLTAGE_IN, MainsV);
			this.Input(InputRegister.I_OUT, this.CurrentMilliA);
			this.Input(InputRegister.POWER_IN, power);
			this.Input(InputRegister.I_DC_BUS, power / DcBusV * 1000);
			this.Input(InputRegister.DRIFT_MIN, Math.Floor(minutes) % 1440);
			this.Input(InputRegister.DRIFT_DAYS, Math.Floor(minutes / 1440));
			this.Input(InputRegister.U_RIPPLE_BUS, this.RippleV);
			this.Input(InputRegister.POWER_SUPPLY_V, 24);
			this.Input(InputRegister.AOC_BOOT_VERSION, BootVersion);
			this.Input(InputRegister.MOC_BOOT_VERSION, BootVersion);
			this.Input(InputRegister.V_DC_Bus, DcBusV);
			this.Input(InputRegister.V_MotorRMS, MainsV * this.Load);
			this.Input(InputRegister.POWER_IN_UNFILTERT, power);
			this.Input(InputRegister.TOTOAL_POWER_CONSUMPTION_Wh, Math.Floor(this.energyWh) % 1000);
			this.Input(InputRegister.TOTOAL_POWER_CONSUMPTION_kWh, Math.Floor(this.energyWh / 1000) % 1000);
			this.Input(InputRegister.TOTOAL_POWER_CONSUMPTION_MWh, Math.Floor(this.energyWh / 1000000));
			this.Input(InputRegister.MOC_PowerOnCyclesCounter, this.powerOnCycles);
			this.Input(InputRegister.HMI_SOFTWARE_VERSION, this.hmiVersion);
			this.Input(InputRegister.BACNET_VERSION, Mcv.HasBACnet(this.version) ? BacnetVersion : 0);
			this.Input(InputRegister.GOC_SW_VERSION, this.gocVersion);
			this.Input(InputRegister.GOC_BOOT_VERSION, this.gocVersion == 0 ? 0 : BootVersion);
			this.Input(InputRegister.GOC_INTERN_TEMP, this.gocVersion == 0 ? 0 : this.temperature);
			this.Input(InputRegister.GOC_U_RMS, this.gocVersion == 0 ? 0 : MainsV);

			this.SetVariantInputs(InputRegister.CONTROLLER_CONFIG_VARIANT, InputRegister.CONTROLLER_CONFIG_VERSION, this.controllerConfig);
			this.SetVariantInputs(InputRegister.GRID_CONFIG_VARIANT, InputRegister.GRID_CONFIG_VERSION, this.gridConfig);
			this.SetVariantInputs(InputRegister.USER_DATA_VARIANT, InputRegister.USER_DATA_VERSION, this.userConfig);
			this.SetVariantInputs(InputRegister.MOTOR_CONFIG_VARIANT, InputRegister.MOTOR_CONFIG_VERSION, ActiveConfig(this.motorConfigs, HoldingRegister.MotorCfg));
			this.SetVariantInputs(InputRegister.FAN_CONFIG_VARIANT, InputRegister.FAN_CONFIG_VERSION, ActiveConfig(this.fanConfigs, HoldingRegister.FanConfig));
		}

		/// <summary>
		/// A config starts with its variant word and its version word (big-endian), as the
		/// descriptors in MCVPCTool/Config place "... Config Var" and "... Config Ver".
		/// </summary>
		private void SetVariantInputs(InputRegister variant, InputRegister configVersion, byte[] config)
		{
			ushort[] head = config.Length >= 4 ? config.GetUShortArrayFromByte(0, 2) : new ushort[2];
			this.Input(variant, head[0]);
			this.Input(configVersion, head[1]);
		}

		private byte[] ActiveConfig(SortedDictionary<ushort, byte[]> configs, HoldingRegister selected)
		{
			byte[] config;
			return configs.TryGetValue(this.Holding(selected), out config) ? config : new byte[0];
		}

		#endregion Operation

		#region OJ commands

		/// <summary>
		/// One frame of an OJ command: a piece of the request block (the command runs when the
		/// last piece is in) or a piece of the reply block.
		/// </summary>
		private byte[] HandleOJ(byte[] frame)
		{
			OJ_SUB_cmd command = (OJ_SUB_cmd)Word(frame, 2);
			int phase = frame[4], offset = Word(frame, 5), total = Word(frame, 7), count = frame[ModBusPort.OJHeaderLength - 1];
			if (!Enum.IsDefined(typeof(OJ_SUB_cmd), command))
				throw new Refused(ModbusExceptionType.IllegalFunction);

			if (phase == ModBusPort.OJPhaseRequest)
			{
				if (offset == 0)
				{
					this.ojCommand = command;
					this.ojRequest = new byte[total];
					this.ojReply = null;
				}
				if (this.ojRequest == null || command != this.ojCommand || total != this.ojRequest.Length || offset + count > total)
					throw new Refused(ModbusExceptionType.IllegalDataValue);
				Array.Copy(frame, ModBusPort.OJHeaderLength, this.ojRequest, offset, count);
				if (offset + count == total)
				{
					byte[] request = this.ojRequest;
					this.ojRequest = null;
					this.ojReply = this.Execute(command, request);
				}
				return ModBusPort.BuildOJFrame(this.address, command, ModBusPort.OJPhaseRequest, offset, total, null, 0);
			}
			if (phase != ModBusPort.OJPhaseReply || this.ojReply == null || command != this.ojCommand || offset > this.ojReply.Length)
				throw new Refused(ModbusExceptionType.IllegalDataValue);
			return ModBusPort.BuildOJFrame(this.address, command, ModBusPort.OJPhaseReply, offset, this.ojReply.Length, this.ojReply, Math.Min(ModBusPort.OJMaxPiece, this.ojReply.Length - offset));
		}

		private byte[] Execute(OJ_SUB_cmd command, byte[] request)
		{
			switch (command)
			{
				case OJ_SUB_cmd.GetDataLog:
					this.NeedPassword("LOG_DATA");
					return this.LogBlock();
				case OJ_SUB_cmd.DeleteDataLog:
					this.NeedPassword("LOG_DATA");
					this.alarms.RemoveAll(a => a.EndS >= 0);
					Array.Clear(this.stressS, 0, this.stressS.Length);
					Array.Clear(this.maxValue, 0, this.maxValue.Length);
					Array.Clear(this.maxTimeS, 0, this.maxTimeS.Length);
					return new byte[0];
				case OJ_SUB_cmd.GetControllerConfig:
					this.NeedPassword("CONTROLLER_CONFIG");
					return this.controllerConfig;
				case OJ_SUB_cmd.SendControllerConfig:
					this.NeedPassword("CONTROLLER_CONFIG");
					this.controllerConfig = NeedConfig(request);
					return new byte[0];
				case OJ_SUB_cmd.GetGridConfig:
					this.NeedPassword("GRID_CONFIG");
					return this.gridConfig;
				case OJ_SUB_cmd.SendGridConfig:
					this.NeedPassword("GRID_CONFIG");
					this.gridConfig = request;
					return new byte[0];
				case OJ_SUB_cmd.GetUserConfig:
					this.NeedPassword("USER_CONFIG");
					return this.userConfig;
				case OJ_SUB_cmd.SendUserConfig:
					this.NeedPassword("USER_CONFIG");
					this.userConfig = NeedConfig(request);
					this.unsavedUntilS = this.NowS + 1;
					return new byte[0];
			}

			bool motor = command.ToString().Contains("Motor");
			SortedDictionary<ushort, byte[]> configs = motor ? this.motorConfigs : this.fanConfigs;
			HoldingRegister selected = motor ? HoldingRegister.MotorCfg : HoldingRegister.FanConfig;
			this.NeedPassword(motor ? "MOTOR_CONFIG" : "FAN_CONFIG");
			switch (command)
			{
				case OJ_SUB_cmd.GetMotorConfigList:
				case OJ_SUB_cmd.GetFanConfigList:
					return configs.Values.SelectMany(c => c.Take(4)).ToArray();
				case OJ_SUB_cmd.GetMotorConfig:
				case OJ_SUB_cmd.GetFanConfig:
					if (!configs.ContainsKey(this.Holding(selected)))
						throw new Refused(ModbusExceptionType.IllegalDataAddress);
					return configs[this.Holding(selected)];
				case OJ_SUB_cmd.SendMotorConfig:
				case OJ_SUB_cmd.SendFanConfig:
					ushort variant = NeedConfig(request).GetUShortArrayFromByte(0, 1)[0];
					if (!configs.ContainsKey(variant) && configs.Count >= (motor ? Mcv.MaxMotorConfigCount : Mcv.MaxFanConfigCount))
						throw new Refused(ModbusExceptionType.SlaveDeviceFailure);
					configs[variant] = request;
					return new byte[0];
				case OJ_SUB_cmd.DeleteMotorConfig:
				case OJ_SUB_cmd.DeleteFanConfig:
					if (request.Length != 2)
						throw new Refused(ModbusExceptionType.IllegalDataValue);
					ushort deleted = request.GetUShortArrayFromByte(0, 1)[0];
					if (!configs.Remove(deleted))
						deleted = 0xFFFF;
					return new[] { (byte)(deleted >> 8), (byte)deleted };
				default:
					configs.Clear();
					return new byte[0];
			}
		}

		/// <summary>
		/// A config must hold at least its variant and version words.
		/// </summary>
		private static byte[] NeedConfig(byte[] data)
		{
			if (data.Length < 4)
				throw new Refused(ModbusExceptionType.IllegalDataValue);
			return data;
		}

		/// <summary>
		/// The data log in LogData's block layout.
		/// </summary>
		private byte[] LogBlock()
		{
			Alarm[] logged = this.alarms.Skip(Math.Max(0, this.alarms.Count - LogData.AlarmMaxCount)).ToArray();
			byte[] block = new byte[LogData.OffsetAlarms + logged.Length * LogData.AlarmEntrySize];
			Action<int, uint, int> put = (offset, value, size) =>
			{
				for (int i = 0; i < size; i++)
					block[offset + i] = (byte)(value >> (8 * (size - 1 - i)));
			};
			Func<double, uint> minutes = seconds => (uint)(seconds / 60);

			put(LogData.OffsetTotalOperationTime, minutes(this.NowS), 4);
			for (int i = 0; i < LogData.StressBandCount; i++)
				put(LogData.OffsetDeviceStress + 4 * i, minutes(this.stressS[i]), 4);
			for (int i = 0; i < LogData.MaxValueCount; i++)
			{
				put(LogData.OffsetMaxValues + LogData.MaxValueSize * i, minutes(this.maxTimeS[i]), 4);
				put(LogData.OffsetMaxValues + LogData.MaxValueSize * i + 4, (ushort)(short)Math.Round(this.maxValue[i] * 10), 2);
			}
			put(LogData.OffsetAlarmCount, (uint)logged.Length, 2);
			for (int i = 0; i < logged.Length; i++)
			{
				int offset = LogData.OffsetAlarms + LogData.AlarmEntrySize * i;
				put(offset, minutes(logged[i].StartS), 4);
				put(offset + 4, (uint)((logged[i].EndS < 0 ? this.NowS : logged[i].EndS) - logged[i].StartS), 4);
				put(offset + 8, (ushort)logged[i].Bit, 2);
			}
			return block;
		}

		#endregion OJ commands

		#region Bootloader

		/// <summary>
		/// The bootloader at address 248: IR0 its version, IR1 its product id, ProgramingStart and
		/// the lines of ConvertSRecordToNewFormat in order. A header line (S0) starts the image
		/// again; its text, when it is a firmware file name of SoftwareStruct for this controller,
		/// gives the new version. The end line (S7..S9) hands back to the application.
		/// </summary>
		private byte[] HandleBootloader(byte[] frame)
		{
			switch ((MB_cmd)frame[1])
			{
				case MB_cmd.ReadInputRegisters:
					BootloaderProductId id = new SoftwareStruct { MCU = this.boot.Target }.GetProduct().BootloaderHWId[0];
					ushort[] registers = { this.boot.Version, (ushort)id };
					ushort start = Word(frame, 2), count = Word(frame, 4);
					if (count < 1 || start + count > registers.Length)
						return ModBusPort.BuildFrame(BootloaderAddress, (byte)(frame[1] | 0x80), (byte)ModbusExceptionType.IllegalDataAddress);
					return this.ReadRegisters(frame, start, count, r => registers[r]);
				case MB_cmd.BootloaderStart:
					this.boot.Started = true;
					this.boot.Lines = 0;
					return ModBusPort.BuildFrame(BootloaderAddress, frame[1], (byte)BOOTLOADER_STATUS.OK);
				case MB_cmd.BootloaderLine:
					byte[] line = frame.Skip(3).Take(frame[2]).ToArray();
					return ModBusPort.BuildFrame(BootloaderAddress, frame[1], (byte)this.WriteLine(line));
				default:
					return ModBusPort.BuildFrame(BootloaderAddress, (byte)(frame[1] | 0x80), (byte)ModbusExceptionType.IllegalFunction);
			}
		}

		private BOOTLOADER_STATUS WriteLine(byte[] line)
		{
			if (!this.boot.Started)
				return BOOTLOADER_STATUS.ERROR_MODE_NOT_VALID;
			// The same line again: its reply was lost.
			if (this.boot.LastLine != null && line.SequenceEqual(this.boot.LastLine))
				return BOOTLOADER_STATUS.OK;
			if (line.Length < 5 || line[0] > 9 || line[0] == 4)
				return BOOTLOADER_STATUS.ERROR_CORRUPTED;

			int type = line[0];
			uint lineAddress = (uint)(line[1] << 24 | line[2] << 16 | line[3] << 8 | line[4]);
			if (type == 0)
			{
				SoftwareStruct image;
				this.boot.Lines = 0;
				this.boot.NextAddress = 0;
				this.boot.NewVersion = SoftwareStruct.TryParse(Encoding.ASCII.GetString(line, 5, line.Length - 5).Trim('\0', ' '), out image) && image.MCU == this.boot.Target ? (ushort)image.Version : (ushort)0;
			}
			else if (this.boot.Lines == 0)
			{
				return BOOTLOADER_STATUS.ERROR_MODE_NOT_VALID;
			}
			else if (type <= 3)
			{
				if (lineAddress < this.boot.NextAddress)
					return BOOTLOADER_STATUS.ERROR_ADDRESS_NOT_VALID;
				this.boot.NextAddress = lineAddress + (uint)(line.Length - 5);
			}
			this.boot.Lines++;
			this.boot.LastLine = line;
			if (type >= 7)
				this.LeaveBootloader();
			return BOOTLOADER_STATUS.OK;
		}

		private void LeaveBootloader()
		{
			ushort newVersion = this.boot.NewVersion;
			switch (this.boot.Target)
			{
				case MCU.AOC:
					if (newVersion != 0)
						this.SetVersion(newVersion);
					this.powerOnCycles++;
					break;
				case MCU.MOC:
					this.mocVersion = newVersion != 0 ? newVersion : this.mocVersion;
					break;
				case MCU.GOC:
					this.gocVersion = newVersion != 0 ? newVersion : this.gocVersion;
					break;
				default:
					this.hmiVersion = newVersion != 0 ? newVersion : this.hmiVersion;
					break;
			}
			this.boot = null;
		}

		#endregion Bootloader
	}
}
