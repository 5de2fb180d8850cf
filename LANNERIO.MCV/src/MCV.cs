/*
 * Talks to a drive over a Modbus serial link: reads and writes coils, status bits and registers,
 * transfers configuration blobs, programs firmware through the bootloaders and runs a production
 * sequence. Each public _OpenClose method is one session: SerialPortOpenRunClose opens the port,
 * optionally runs Preamble and GetMCV_Version, runs the work in SerialPortRun, which turns
 * communication exceptions into false and an error status, then closes the port with the password
 * cleared. Methods without that suffix expect an open port and, where they test CompatibleVersion,
 * a version already read. One lazily created ModBusPort is shared, and many methods change its
 * address, line settings, timeout or retries and then put them back.
 */
using System;
using System.Linq;
using System.Text;
using LANNERIO.ModBus;
using System.IO.Ports;
using System.Threading;
using System.ComponentModel;
using System.IO;
using LANNERIO.DV.Common;
using System.Diagnostics;
using System.Reflection;
using log4net;

namespace LANNERIO.MCV
{
	/// <summary>
	/// One instance owns one ModBusPort that survives close and open cycles, plus the version state
	/// set by GetMCV_Version; the port is only created by SerialPortOpen, so methods without the
	/// _OpenClose suffix belong inside an open session.
	/// </summary>
	public class MCV : IDisposable
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static readonly int MaxMotorConfigCount = 40;
		public static readonly int MaxFanConfigCount = 36;

		#region Event

		/// <summary>
		/// Status payload handed to StatusUpdate handlers; Prc is either a percentage computed by
		/// OnStatusUpdate or a fixed value passed by the caller, and Error marks messages that were
		/// logged at error level.
		/// </summary>
		public class StatusUpdateEventArgs : EventArgs
		{
			public string Text { get; private set; }
			public int Prc { get; private set; }
			public bool Error { get; private set; }

			public StatusUpdateEventArgs()
				: this("", 0, false)
			{
			}

			public StatusUpdateEventArgs(string s, int prc, bool error)
			{
				Text = s;
				Prc = prc;
				Error = error;
			}
		}

		/// <summary>
		/// Raised through BeginInvoke, so each handler runs on a thread-pool thread rather than the
		/// caller's; handlers that touch UI must marshal, and successive messages can be handled
		/// concurrently and out of order.
		/// </summary>
		public event EventHandler<StatusUpdateEventArgs> StatusUpdate;		

		/// <summary>
		/// Logs first (Info, or Error when error is true) and then raises the event; the delegate
		/// is copied to a local so an unsubscribe on another thread between the null check and the
		/// call cannot leave it null.
		/// </summary>
		private void OnStatusUpdate(string s, int prc = 0, bool error = false)
		{
			var myEvent = StatusUpdate;

			if (!error)	log.Info(s);
			else log.Error(s);

			if (myEvent != null)
				myEvent.BeginInvoke(this, new StatusUpdateEventArgs(s, prc, error), null, null);
		}

		/// <summary>
		/// Turns a count into a percentage with integer division: 5 of 20 gives 25, 1 of 3 gives
		/// 33. A max of 0 is treated as 1 to avoid dividing by zero, so 3 of 0 reports 300.
		/// </summary>
		private void OnStatusUpdate(string s, int count, int max, bool error)
		{
			if (max == 0) max = 1;
			OnStatusUpdate(s, count * 100 / max, error);
		}
		#endregion

		//native variable
		private volatile ModBusPort modbusPort;
		/// <summary>
		/// Optional source of cancellation; the CancellationPending property combines its flag with
		/// _CancellationPending, and a null worker counts as not cancelled there.
		/// </summary>
		private volatile BackgroundWorker worker;
		/// <summary>
		/// Set by Dispose so the retry and programming loops end even when no worker requests
		/// cancellation.
		/// </summary>
		private volatile bool _CancellationPending;
		/// <summary>
		/// Connection settings used when the port is created and when ProgramAPP_OpenClose or
		/// ProgramHMI_OpenClose restore the line; RunProductionConfigFile writes a new ModBusID
		/// into it, which every later restoration then uses.
		/// </summary>
		private MCV_Tool_Config_t config;

		//private variable
		private bool CancellationPending { get { return this._CancellationPending || (worker != null && worker.CancellationPending); } set { _CancellationPending = value; } }

		/// <summary>
		/// Seconds ProgramHMI_OpenClose keeps polling for the HMI bootloader before giving up.
		/// </summary>
		private int HMI_Connect_Timeout = 10;
		/// <summary>
		/// Used two ways: RunProductionConfigFile sleeps this many seconds before AOC programming
		/// when MOC was programmed, and ProgramAPP_OpenClose counts it down in 100 ms ticks after
		/// MOC or GOC programming.
		/// </summary>
		private int MOC_WaitAfterProgramming = 5;
		/// <summary>
		/// Seconds RunProductionConfigFile sleeps before AOC programming when GOC was programmed in
		/// the same run.
		/// </summary>
		private int GOC_WaitAfterProgramming = 5;

		//public variable
		public MCV_Tool_Config_t Config
		{
			get;
			set;
		}
		/// <summary>
		/// Milliseconds; config transfers and variant-list reads raise the port ReadTimeout to at
		/// least this value for the duration of the call.
		/// </summary>
		public int WriteConfigTimeOut { get; set; }
		/// <summary>
		/// Reads config.Port on every access; SerialPortOpen uses it for the port-name check and,
		/// only when it creates the port, for the line settings.
		/// </summary>
		private PortSetting_t port { get { return config.Port; } }
		
		/// <summary>
		/// Only stores its arguments and sets the 1500 ms config timeout; no port is opened until a
		/// session starts.
		/// </summary>
		public MCV(MCV_Tool_Config_t config, BackgroundWorker worker)
		{
			this.config = config;
			this.worker = worker;
			this.WriteConfigTimeOut = 1500;

		}
		
		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Sets the cancellation flag before closing so any loop still polling CancellationPending
		/// on another thread ends, then closes the port, which first tries to reset the password
		/// register.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				CancellationPending = true;
				SerialPortClose();
			}
		}

		#endregion IDisposable Members
		/// <summary>
		/// Needs an open session; sets the log password (skipped when it is already in place) and
		/// sends the delete-log command. The 25 percent is a fixed progress value.
		/// </summary>
		public void ClearLog()
		{
			SetPassword(PASSWORDS.LOG_DATA, false);
			OnStatusUpdate("Clear log", 25);
			modbusPort.OJWriteCommand(OJ_SUB_cmd.DeleteDataLog);
		}
		/// <summary>
		/// Opens the port and runs Preamble but reads no version, which ClearLog does not need.
		/// </summary>
		public bool ClearLog_OpenClose()
		{
			return SerialPortOpenRunClose(() => ClearLog(), ConnectMode.OpenPortPreable);
		}

		/// <summary>
		/// Needs an open session. The version checks below rely on CompatibleVersion, so
		/// GetMCV_Version must have run first; GetLog_OpenClose connects with
		/// OpenPortPreableGetVersion, which does that.
		/// </summary>
		public LogData GetLog()
		{
			byte[] log = new byte[0];

			SetPassword(PASSWORDS.LOG_DATA, false);
			log = modbusPort.OJWriteCommand<byte[]>(OJ_SUB_cmd.GetDataLog);
			float totalPowerConsumption = 0; 
			// The total power consumption is read from version 207 on, and the power-on counter
			// from version 208 on. On older versions both stay at 0.
			if (this.CompatibleVersion >= 207)
			{
				ushort[] powerConsumptionRegisters = ReadInputRegister(InputRegister.TOTOAL_POWER_CONSUMPTION_Wh, 3);
				 
				// The three consecutive registers starting at TOTOAL_POWER_CONSUMPTION_Wh are
				// combined into one value by InputRegister_t.GetTotalPowerConsumtion.
				totalPowerConsumption = InputRegister_t.GetTotalPowerConsumtion(powerConsumptionRegisters[0], powerConsumptionRegisters[1], powerConsumptionRegisters[2]);
			}
			ushort powerOnCyclesCounter=0;
			if (this.CompatibleVersion >= 208)
			{
				powerOnCyclesCounter = ReadInputRegister(InputRegister.MOC_PowerOnCyclesCounter);
			}
			return new LogData(log, totalPowerConsumption, powerOnCyclesCounter,CompatibleVersion);
		}

		/// <summary>
		/// The status is raised before the port is opened; if the session fails, LogData holds the
		/// value preset by SerialPortRun instead of a read result.
		/// </summary>
		public bool GetLog_OpenClose(out LogData LogData)
		{
			OnStatusUpdate("Read log");
			return SerialPortOpenRunClose(GetLog, out LogData, ConnectMode.OpenPortPreableGetVersion);
		}

		/// <summary>
		/// Writes the coil without setting any password first; needs an open session.
		/// </summary>
		public void ClearTotalPowerConsumption()
		{
			modbusPort.WriteSingleCoil((ushort)CoilBits.CLEAR_POWER_LOG, true);
		}


		public bool ClearTotalPowerConsumption_OpenClose()
		{
			return SerialPortOpenRunClose(() => ClearTotalPowerConsumption(), ConnectMode.OpenPortPreable);
		}		

		/// <summary>
		/// Exceptions from reading the file propagate to the caller; the lines are handed to the
		/// overload below, which converts them from S-record form.
		/// </summary>
		public bool ProgramHMI_OpenClose(string filename, LANNERIO.DV.Common.BootloaderProductId[] validHW_IDs)
		{
			bool success = false;
			OnStatusUpdate("Read file : " + filename);
			string[] filedata = System.IO.File.ReadAllLines(filename);
			OnStatusUpdate("Start programing of HMI");
			success = ProgramHMI_OpenClose(filedata, validHW_IDs);
			OnStatusUpdate("Programing of HMI successful : " + success, 0, !success);
			return success;
		}

		/// <summary>
		/// Converts the S-record lines, then reopens the port at 115200 baud, 8N1, 200 ms read
		/// timeout and address 248, polls until the HMI bootloader reports a hardware id and
		/// accepts the programming start, and writes the image with ProgramAPP. Address and baud
		/// rate are set back to the configured values before the port closes.
		/// </summary>
		public bool ProgramHMI_OpenClose(string[] rawData, LANNERIO.DV.Common.BootloaderProductId[] validHW_IDs)
		{
			bool success = false;
			byte[][] data = new byte[0][];
			OnStatusUpdate("Convert sRecorde file");
			// Result 0 means converted; 1 and 2 are reported below as invalid data and file too
			// long, any other value as an unknown error.
			int estate = ModBusPort.ConvertSRecordToNewFormat(rawData, out data);

			if (estate == 0)
			{
				if (SerialPortOpen())
				{
					modbusPort.Close();
					modbusPort.BaudRate = 115200;
					modbusPort.StopBits = StopBits.One;
					modbusPort.Parity = Parity.None;
					modbusPort.ReadTimeout = 200;
					modbusPort.Open();
					Thread.Sleep(100);
					modbusPort.ModBusSlaveAddress = 248;

					// With HMI_Connect_Timeout at 10 the loop keeps trying for 10 seconds of
					// wall-clock time, checked after each attempt, and stops early on cancellation
					// or once programming has started.
					DateTime timeout = DateTime.UtcNow.AddSeconds(HMI_Connect_Timeout);
					bool programingStarted = false;

					do
					{
						OnStatusUpdate(string.Format("Connecting to HMI bootloader {0:0.0}s before timeout", (timeout - DateTime.UtcNow).TotalSeconds));
						ushort HW_ID = 0;

						// Reads input register 1 as the bootloader hardware id; a timeout or
						// Modbus error makes SerialPortRun return false and the loop tries again.
						if (this.SerialPortRun<ushort, ushort>(modbusPort.ReadInputRegister, 1, out HW_ID))
						{
							// A null list accepts any id; an id not in the list ends the loop at
							// once and nothing is written.
							if (validHW_IDs != null && !validHW_IDs.Contains((LANNERIO.DV.Common.BootloaderProductId)HW_ID))
							{
								OnStatusUpdate("Invalid HMI Download", 0, true);
								success = false;
								break;
							}

							if (SerialPortRun(modbusPort.ProgramingStart, 20))
							{
								programingStarted = true;
							}
						}
					}
					while (timeout > DateTime.UtcNow && programingStarted == false && !CancellationPending);

					if (programingStarted == true)
					{
						// Allows 20 attempts on the first line and a long timeout on the last,
						// where ProgramAPP also counts a timeout as written.
						success = ProgramAPP(data, 20, true);
					}
					else
					{
						success = false;
					}
				}

				// Runs whether or not the port opened or programming succeeded, so the next
				// session starts from the configured address and baud rate.
				modbusPort.ModBusSlaveAddress = config.Port.ModBusID;
				modbusPort.BaudRate = config.Port.BaudRate;

				if (success)
					OnStatusUpdate("Ready");

				modbusPort.Close();
			}
			else
			{
				switch (estate)
				{
					case 1:
						OnStatusUpdate("Invalid data", 0, true);
						break;
					case 2:
						OnStatusUpdate("This file is to long", 0, true);
						break;
					default:
						OnStatusUpdate("Unknown error : Device ProgramHMI", 0, true);
						break;
				}
			}

			return success;
		}

		/// <summary>
		/// modbusIdAfterPrograming is passed on unchanged; ProgramAPP_OpenClose applies it only for
		/// values 1 to 255.
		/// </summary>
		public bool ProgramAOC_OpenClose(string filename, int modbusIdAfterPrograming)
		{
			OnStatusUpdate("Read file : " + filename);
			string[] filedata = System.IO.File.ReadAllLines(filename);
			OnStatusUpdate("Start programing of AOC");
			return ProgramAPP_OpenClose(filedata, LANNERIO.DV.Common.MCU.AOC, modbusIdAfterPrograming);
		}

		/// <summary>
		/// Passing -1 keeps the configured Modbus address after programming.
		/// </summary>
		public bool ProgramMOC_OpenClose(string filename)
		{
			bool success = false;
			OnStatusUpdate("Read file : " + filename);
			string[] filedata = System.IO.File.ReadAllLines(filename);
			OnStatusUpdate("Start programing of MOC");
			success = ProgramAPP_OpenClose(filedata, LANNERIO.DV.Common.MCU.MOC, -1);
			OnStatusUpdate("Programing of MOC successful : " + success);
			return success;
		}
		
		public bool ProgramGOC_OpenClose(string filename)
		{
			bool success = false;
			OnStatusUpdate("Read file : " + filename);
			string[] filedata = System.IO.File.ReadAllLines(filename);
			OnStatusUpdate("Start programing of GOC");
			success = ProgramAPP_OpenClose(filedata, LANNERIO.DV.Common.MCU.GOC, -1);
			OnStatusUpdate("Programing of GOC successful : " + success, 0, !success);
			return success;
		}
		
		/// <summary>
		/// Rejects files of 256 bytes or more with InvalidDataException before the port is touched,
		/// so the largest accepted file is 255 bytes.
		/// </summary>
		public bool SendConfigController_OpenClose(string filename)
		{
			OnStatusUpdate("Send controller config");
			
			var fileinfo = new System.IO.FileInfo(filename);
			if (fileinfo.Length >= 256)
				throw new System.IO.InvalidDataException("The config file is to long");

			OnStatusUpdate("Read file : " + filename);
			Byte[] data = System.IO.File.ReadAllBytes(filename);
			return SendConfigController_OpenClose(data);
		}

		/// <summary>
		/// Needs the port to open and Preamble to succeed; then makes up to three attempts,
		/// stopping early on success or cancellation, each setting the password and hardware
		/// location 0 and transferring the blob.
		/// </summary>
		public bool SendConfigController_OpenClose(byte[] data)
		{
			bool success = false;
			log.Info("Send controller config");

			if (SerialPortOpen() && Preamble())
			{
				try
				{
					var retries = 0;

					do
					{
						success = SerialPortRun(() =>
						{
							// The password and location writes get three retries each while the
							// transfer gets one, so a failed transfer ends the attempt and the
							// outer loop repeats the whole sequence.
							modbusPort.Retries = 3;
							SetPassword(PASSWORDS.CONTROLLER_CONFIG, false);
							SetHardwareLocation(0);
							modbusPort.Retries = 1;
							ModBusSendConfig(data, OJ_SUB_cmd.SendControllerConfig);
						});

						retries++;
					}
					while (retries < 3 && !success && !CancellationPending);
				}
				finally
				{
					// Closes even when a non-communication exception escapes SerialPortRun; the
					// close after the block covers the path where opening or Preamble failed.
					SerialPortClose();
				}
			}

			SerialPortClose();

			OnStatusUpdate("Send controller config successful : " + success, 0, !success);

			if (success)
				OnStatusUpdate("Ready");

			return success;

		}

		/// <summary>
		/// One session that sets the controller password and returns the blob; on failure data
		/// holds the empty array preset by the session helper.
		/// </summary>
		public bool GetControllerConfig_OpenClose(out byte[] data)
		{
			return SerialPortOpenRunClose(() =>
			{
				this.SetPassword(PASSWORDS.CONTROLLER_CONFIG, false);
				this.OnStatusUpdate("Read controller config");
				var retval = this.modbusPort.OJWriteCommand<Byte[]>(OJ_SUB_cmd.GetControllerConfig);
				this.OnStatusUpdate("Ready");
				return retval;
			}, out data, ConnectMode.OpenPortPreable);

		}

		/// <summary>
		/// Reads CONTROLLER_CONFIG_VARIANT and stores the raw number; when the session fails the
		/// helper has preset retval to 0.
		/// </summary>
		public bool GetControllerConfigVariant_OpenClose(out ControllerConfigVariant variant)
		{
			ushort retval;
			bool success = false;

			success = SerialPortOpenRunClose(ReadInputRegister, InputRegister.CONTROLLER_CONFIG_VARIANT, out retval, ConnectMode.OpenPortPreable);
			variant.RAW = retval;
			return success;
		}

		/// <summary>
		/// Succeeds only when the read worked, the device value is not Invalid and it equals the
		/// variant parsed from the string; a string that parses to Invalid therefore never
		/// validates.
		/// </summary>
		public bool ValidateControllerVariant_OpenClose(string variant)
		{
			ControllerConfigVariant deviceVariant = LANNERIO.DV.Common.ControllerConfigVariant.Invalid;
			ControllerConfigVariant validatingVariant = new LANNERIO.DV.Common.ControllerConfigVariant(variant);
			bool success = false;

			OnStatusUpdate("Validating controller variant");

			success = GetControllerConfigVariant_OpenClose(out deviceVariant);
			success = success && deviceVariant != LANNERIO.DV.Common.ControllerConfigVariant.Invalid && deviceVariant == validatingVariant;

			OnStatusUpdate("Validating successful : " + success, 0, !success);

			log.Debug("Controller variant. Device:'" + deviceVariant + "' To validate:'" + validatingVariant + "'");

			return success;
		}

		/// <summary>
		/// Reads and size-checks every file before sending any, so one oversized file throws and
		/// nothing is sent. Each blob then gets its own session; sending stops at the first failure
		/// or on cancellation, and an empty list returns true.
		/// </summary>
		public bool SendConfigMotor_OpenClose(string[] filelist)
		{
			byte[][] data = new byte[filelist.Length][];

			for (int i = 0; i < filelist.Length; i++)
			{
				var fileinfo = new System.IO.FileInfo(filelist[i]);
				if (fileinfo.Length >= 256)
					throw new System.IO.InvalidDataException("The config file is to long");

				OnStatusUpdate("Open file : " + filelist[i]);
				data[i] = System.IO.File.ReadAllBytes(filelist[i]);
			}

			bool success = true;
			for (int i = 0; i < data.Length && success && !CancellationPending; i++)
			{
				OnStatusUpdate("Send config file : " + filelist[i]);
				success = SendConfigMotor_OpenClose(data[i]);
			}

			return success;
		}
		
		/// <summary>
		/// Same open, Preamble and three-attempt scheme as the controller send, but attempts do not
		/// check cancellation and the result is only logged, not raised as a status event.
		/// </summary>
		public bool SendConfigMotor_OpenClose(byte[] data)
		{
			bool success = false;
			log.Info("Send motor config");

			if (SerialPortOpen() && Preamble())
			{
				try
				{
					var retries = 0;
					while (retries < 3 && success == false)
					{
						success = SerialPortRun(() =>
						{
							modbusPort.Retries = 3;
							SetPassword(PASSWORDS.MOTOR_CONFIG, false);
							SetHardwareLocation(0);
							modbusPort.Retries = 1;
							ModBusSendConfig(data, OJ_SUB_cmd.SendMotorConfig);
						});

						retries++;
					}
				}
				finally
				{
					SerialPortClose();
				}
			}

			SerialPortClose();

			log.Info("Send motor config successful : " + success);

			return success;
		}

		/// <summary>
		/// Needs an open session; the device answers with a variant number, which
		/// DeleteMotorConfig_OpenClose compares with the one requested.
		/// </summary>
		public ushort DeleteMotorConfig(ushort variant)
		{
			this.SetPassword(PASSWORDS.MOTOR_CONFIG, false);
			return this.modbusPort.OJWriteUShort<ushort>(OJ_SUB_cmd.DeleteMotorConfig, variant);
		}

		/// <summary>
		/// A working session that returns another number still counts as failure: deleting variant
		/// 5 and getting 0 back reports that the variant does not exist.
		/// </summary>
		public bool DeleteMotorConfig_OpenClose(ushort variant)
		{
			bool success = false;
			ushort outVar = 0;

			OnStatusUpdate("Delete motor Config", 33);
			success = SerialPortOpenRunClose(DeleteMotorConfig, variant, out outVar, ConnectMode.OpenPortPreable);


			if (success && outVar != variant)
			{
				OnStatusUpdate("Motor variant do not exists : " + variant, 0, true);
				success = false;
			}

			return success;
		}

		/// <summary>
		/// Needs an open session; sets the motor password and sends the delete-all command.
		/// </summary>
		public void DeleteMotorConfigAll()
		{
			this.SetPassword(PASSWORDS.MOTOR_CONFIG, false);
			this.modbusPort.OJWriteCommand(OJ_SUB_cmd.DeleteMotorConfigAll);
		}

		public bool DeleteMotorConfigAll_OpenClose()
		{
			OnStatusUpdate("Delete all motor configs");

			return SerialPortOpenRunClose(DeleteMotorConfigAll, ConnectMode.OpenPortPreable);
		}

		/// <summary>
		/// Returns the variant and version pairs decoded by GetConfigList; on failure the array is
		/// empty.
		/// </summary>
		public bool GetMotorConfigList_OpenClose(out VariantConfigInfo_t[] varianList)
		{
			return this.GetConfigList_OpenClose(OJ_SUB_cmd.GetMotorConfigList, PASSWORDS.MOTOR_CONFIG, out varianList);
		}

		/// <summary>
		/// Needs an open session; returns the motor config blob read after setting the motor
		/// password.
		/// </summary>
		public byte[] GetMotorConfig()
		{
			this.OnStatusUpdate("Read motor config");
			this.SetPassword(PASSWORDS.MOTOR_CONFIG, false);
			return this.modbusPort.OJWriteCommand<Byte[]>(OJ_SUB_cmd.GetMotorConfig);
		}

		public bool GetMotorConfig_OpenClose(out byte[] data)
		{
			return this.SerialPortOpenRunClose(GetMotorConfig, out data, ConnectMode.OpenPortPreable);
		}

		/// <summary>
		/// Needs an open session; writes the variant into the MotorCfg holding register without
		/// setting a password.
		/// </summary>
		public void SetMotorVariant(ushort variant)
		{
			OnStatusUpdate("Set motor variant:" + new LANNERIO.DV.Common.MotorFanConfigVariant(variant));
			this.WriteSingleRegister(HoldingRegister.MotorCfg, variant);
		}

		public bool SetMotorVariant_OpenClose(ushort variant)
		{
			return SerialPortOpenRunClose(this.SetMotorVariant, variant, ConnectMode.OpenPortPreable);
		}

		/// <summary>
		/// Reads MOTOR_CONFIG_VARIANT in one session and compares the raw numbers; the log line
		/// formats both through MotorFanConfigVariant.
		/// </summary>
		public bool ValidateMotorVariant_OpenClose(ushort validatingVar)
		{
			bool success = false;
			OnStatusUpdate("Validating motor variant");

			ushort deviceVar = 0;

			success = SerialPortOpenRunClose(() =>
			{
				return ReadInputRegister(InputRegister.MOTOR_CONFIG_VARIANT);
			}
			, out deviceVar, ConnectMode.OpenPortPreable);

			success = success && deviceVar == validatingVar;

			OnStatusUpdate("Validating successful : " + success, 0, !success);

			log.Debug("Motor variant. Device: '" + new LANNERIO.DV.Common.MotorFanConfigVariant(deviceVar) + "' To validate:'" + new LANNERIO.DV.Common.MotorFanConfigVariant(validatingVar) + "'");

			return success;
		}

		/// <summary>
		/// Fan counterpart of the motor list send: all files are checked and read first, then one
		/// session per blob, stopping at the first failure or on cancellation.
		/// </summary>
		public bool SendConfigFan_OpenClose(string[] filelist)
		{
			byte[][] data = new byte[filelist.Length][];

			for (int i = 0; i < filelist.Length; i++)
			{
				var fileinfo = new System.IO.FileInfo(filelist[i]);
				if (fileinfo.Length >= 256)
					throw new System.IO.InvalidDataException("The file is to long");

				OnStatusUpdate("Open file : " + filelist[i]);
				data[i] = System.IO.File.ReadAllBytes(filelist[i]);
			}

			bool success = true;
			for (int i = 0; i < data.Length && success && !CancellationPending; i++)
			{
				OnStatusUpdate("Send config file : " + filelist[i]);
				success = SendConfigFan_OpenClose(data[i]);
			}

			return success;
		}

		/// <summary>
		/// Fan counterpart of SendConfigMotor_OpenClose, except that the result is also raised as a
		/// status and success adds a Ready status.
		/// </summary>
		public bool SendConfigFan_OpenClose(byte[] data)
		{
			bool success = false;
			log.Info("Send fan config");

			if (SerialPortOpen() && Preamble())
			{
				try
				{
					var retries = 0;
					while (retries < 3 && success == false)
					{
						success = SerialPortRun(() =>
						{
							modbusPort.Retries = 3;
							SetPassword(PASSWORDS.FAN_CONFIG, false);
							SetHardwareLocation(0);
							modbusPort.Retries = 1;
							ModBusSendConfig(data, OJ_SUB_cmd.SendFanConfig);
						});

						retries++;
					}
				}
				finally
				{
					SerialPortClose();
				}
			}

			SerialPortClose();

			OnStatusUpdate("Send fan config successful : " + success, 0, !success);

			if (success)
				OnStatusUpdate("Ready");

			return success;
		}

		/// <summary>
		/// Needs an open session; the echoed variant is checked by DeleteFanConfig_OpenClose.
		/// </summary>
		public ushort DeleteFanConfig(ushort variant)
		{
			this.SetPassword(PASSWORDS.FAN_CONFIG, false);
			return this.modbusPort.OJWriteUShort<ushort>(OJ_SUB_cmd.DeleteFanConfig, variant);
		}

		/// <summary>
		/// A mismatch between the requested and the echoed variant is turned into failure, as in
		/// the motor case.
		/// </summary>
		public bool DeleteFanConfig_OpenClose(ushort variant)
		{
			bool success = false;
			ushort outVar = 0;
			OnStatusUpdate("Delete fan config", 33);

			success = SerialPortOpenRunClose(DeleteFanConfig, variant, out outVar, ConnectMode.OpenPortPreable);


			if (success && outVar != variant)
			{
				OnStatusUpdate("Fan variant does not exists : " + variant, 0, true);
				success = false;
			}

			return success;
		}

		public void DeleteFanConfigAll()
		{
			this.SetPassword(PASSWORDS.FAN_CONFIG, false);
			this.modbusPort.OJWriteCommand(OJ_SUB_cmd.DeleteFanConfigAll);
		}

		public bool DeleteFanConfigAll_OpenClose()
		{
			OnStatusUpdate("Delete all fan configs" , 33);

			return SerialPortOpenRunClose(DeleteFanConfigAll, ConnectMode.OpenPortPreable);
		}

		public bool GetFanConfigList_OpenClose(out VariantConfigInfo_t[] varianList)
		{
			return this.GetConfigList_OpenClose(OJ_SUB_cmd.GetFanConfigList, PASSWORDS.FAN_CONFIG, out varianList);
		}
		
		public byte[] GetFanConfig()
		{
			this.SetPassword(PASSWORDS.FAN_CONFIG, false);
			return this.modbusPort.OJWriteCommand<Byte[]>(OJ_SUB_cmd.GetFanConfig);
		}

		public bool GetFanConfig_OpenClose(out byte[] data)
		{
			OnStatusUpdate("Read fan config");
			return this.SerialPortOpenRunClose(GetFanConfig, out data, ConnectMode.OpenPortPreable);
		}

		/// <summary>
		/// Needs an open session; writes the FanConfig holding register without setting a password.
		/// </summary>
		public void SetFanVariant(ushort variant)
		{
			this.WriteSingleRegister(HoldingRegister.FanConfig, variant);
		}

		public bool SetFanVariant_OpenClose(ushort variant)
		{
			OnStatusUpdate("Set Fan Variant : " + variant);
			return this.SerialPortOpenRunClose(SetFanVariant, variant, ConnectMode.OpenPortPreable);
		}

		/// <summary>
		/// Same check as ValidateMotorVariant_OpenClose, on FAN_CONFIG_VARIANT.
		/// </summary>
		public bool ValidateFanVariant_OpenClose(ushort validatingVar)
		{
			bool success = false;
			OnStatusUpdate("Validating fan variant");

			ushort deviceVar = 0;

			success = SerialPortOpenRunClose(() =>
			{
				return ReadInputRegister(InputRegister.FAN_CONFIG_VARIANT);
			}
			, out deviceVar, ConnectMode.OpenPortPreable);

			success = success && deviceVar == validatingVar;

			OnStatusUpdate("Validating successful : " + success, 0, !success);

			log.Debug("Fan variant. Device: '" + new LANNERIO.DV.Common.MotorFanConfigVariant(deviceVar) + "' To validate:'" + new LANNERIO.DV.Common.MotorFanConfigVariant(validatingVar) + "'");

			return success;
		}

		/// <summary>
		/// An empty file name sends a zero-length blob: data starts as an array of filename.Length
		/// bytes, which is zero only then, and no file is read. Otherwise files of 256 bytes or
		/// more throw before any port access.
		/// </summary>
		public bool SendConfigGrid_OpenClose(string filename)
		{
			byte[] data = new byte[filename.Length];

			if (filename.Length > 0)
			{
				var fileinfo = new System.IO.FileInfo(filename);
				if (fileinfo.Length >= 256)
					throw new System.IO.InvalidDataException("The file is to long");

				OnStatusUpdate("Open file : " + filename);
				data = System.IO.File.ReadAllBytes(filename);
			}

			OnStatusUpdate("Send config file : " + filename);
			return SendConfigGrid_OpenClose(data);
		}

		/// <summary>
		/// Grid counterpart of the other sends; its result status is not flagged as an error, even
		/// when the send fails.
		/// </summary>
		public bool SendConfigGrid_OpenClose(byte[] data)
		{
			bool success = false;
			log.Info("Send grid config");

			if (SerialPortOpen() && Preamble())
			{
				try
				{
					var retries = 0;
					while (retries < 3 && success == false)
					{
						success = SerialPortRun(() =>
						{
							modbusPort.Retries = 3;
							SetPassword(PASSWORDS.GRID_CONFIG, false);
							SetHardwareLocation(0);
							modbusPort.Retries = 1;
							ModBusSendConfig(data, OJ_SUB_cmd.SendGridConfig);
						});

						retries++;
					}
				}
				finally
				{
					SerialPortClose();
				}
			}

			SerialPortClose();

			OnStatusUpdate("Send grid config successful : " + success, 0);

			if (success)
				OnStatusUpdate("Ready");

			return success;
		}

		/// <summary>
		/// Grid variants are parsed and compared with the ControllerConfigVariant type, under the
		/// same rule that a device value of Invalid never validates.
		/// </summary>
		public bool ValidateGridVariant_OpenClose(string variant)
		{
			var deviceVariant = LANNERIO.DV.Common.ControllerConfigVariant.Invalid;
			var validatingVariant = new LANNERIO.DV.Common.ControllerConfigVariant(variant);
			bool success = false;

			OnStatusUpdate("Validating controller variant");

			success = GetGridConfigVariant_OpenClose(out deviceVariant);
			success = success && deviceVariant != LANNERIO.DV.Common.ControllerConfigVariant.Invalid && deviceVariant == validatingVariant;

			OnStatusUpdate("Validating successful : " + success, 0, !success);

			log.Debug("Grid variant. Device:'" + deviceVariant + "' To validate:'" + validatingVariant + "'");

			return success;
		}

		public byte[] GetGridConfig()
		{
			this.SetPassword(PASSWORDS.GRID_CONFIG, false);
			return this.modbusPort.OJWriteCommand<Byte[]>(OJ_SUB_cmd.GetGridConfig);
		}

		public bool GetGridConfig_OpenClose(out byte[] data)
		{
			OnStatusUpdate("Read grid config");
			return this.SerialPortOpenRunClose(GetGridConfig, out data, ConnectMode.OpenPortPreable);
		}
		
		/// <summary>
		/// Reads GRID_CONFIG_VARIANT and stores the raw number; 0 when the session fails.
		/// </summary>
		public bool GetGridConfigVariant_OpenClose(out ControllerConfigVariant variant)
		{
			ushort retval;
			bool success = false;

			success = SerialPortOpenRunClose(ReadInputRegister, InputRegister.GRID_CONFIG_VARIANT, out retval, ConnectMode.OpenPortPreable);
			variant.RAW = retval;
			return success;
		}

		/// <summary>
		/// Same size rule as the other blobs: 256 bytes or more throws before the port is opened.
		/// </summary>
		public bool SendConfigUser_OpenClose(string fileName, bool clearPassword, bool ignoreVerificationError)
		{
			OnStatusUpdate("Send user config");

			var fileinfo = new System.IO.FileInfo(fileName);
			if (fileinfo.Length >= 256)
				throw new System.IO.InvalidDataException("The file is to long");

			OnStatusUpdate("Open file : " + fileName);
			Byte[] data = System.IO.File.ReadAllBytes(fileName);
			return SendConfigUser_OpenClose(data, clearPassword, ignoreVerificationError);
		}

		/// <summary>
		/// Refuses blobs that are all zero, then makes up to three attempts. clearPassword decides
		/// whether closing resets the password register, and ignoreVerificationError lets one
		/// specific device error count as success.
		/// </summary>
		public bool SendConfigUser_OpenClose(byte[] data, bool clearPassword, bool ignoreVerificationError)
		{
			bool success = false;
			log.Info("Send user config");
			
			// Enumerable.All is true for an empty sequence, so a zero-length blob is refused here
			// too.
			if (data.All(b => b == 0))
			{
				log.Warn("It is forbidden to download an all zero user config");
				return false;
			}

			if (SerialPortOpen() && Preamble())
			{
				try
				{
					var retries = 0;
					while (retries < 3 && success == false)
					{
						// The bool from SerialPortRun is not used; success is set inside the
						// lambda, and communication exceptions are caught by SerialPortRun so the
						// loop simply tries again.
						SerialPortRun(() =>
							{
								modbusPort.Retries = 3;
								SetPassword(PASSWORDS.USER_CONFIG, false);
								OnStatusUpdate("Send user config");
								modbusPort.Retries = 1;
								try
								{
									ModBusSendConfig(data, OJ_SUB_cmd.SendUserConfig);
									success = true;
								}
								catch (ModbusException eModbus)
								{
									// Counted as success only when requested and the exception is
									// a Diagnostics response with sub-command value 0xF0 whose
									// fourth response byte is 0; every other case is rethrown to
									// SerialPortRun.
									if (ignoreVerificationError && eModbus.MBCommand == MB_cmd.Diagnostics && (int)eModbus.MB_OJ_Sub_Command == 0xF0 && eModbus.Response[3] == 0x00)
									{
										success = true;
									}
									else
									{
										throw;
									}
								}
							});
						retries = retries + 1;
					}
				}
				finally
				{
					// With clearPassword false the password register is left as it is when the
					// port closes.
					SerialPortClose(clearPassword);
				}
			}

			SerialPortClose(clearPassword);

			OnStatusUpdate("Send user config successful : " + success, 0, !success);

			if (success)
				OnStatusUpdate("Ready");

			return success;
		}

		public byte[] GetUserConfig()
		{
			this.SetPassword(PASSWORDS.USER_CONFIG, false);
			return this.modbusPort.OJWriteCommand<Byte[]>(OJ_SUB_cmd.GetUserConfig);
		}

		public bool GetUserConfig_OpenClose(out byte[] data)
		{
			OnStatusUpdate("Read user config", 33);
			return this.SerialPortOpenRunClose(GetUserConfig, out data, ConnectMode.OpenPortPreable);
		}

		/// <summary>
		/// Runs the enabled steps in a fixed order: controller variant check, MOC, GOC and AOC
		/// programming, controller config, delete-all of motor and fan configs, motor, fan, grid
		/// and user config sends, a pause, default variants and the variant checks. Each step runs
		/// only if its flag is set and every earlier step succeeded, so the first failure skips all
		/// later steps and the method returns false; with no failing step it returns true.
		/// </summary>
		public bool RunProductionConfigFile(MCV_Production_Config_t prodConfig, int DelayAfterUserConfig)
		{
			bool success = true;
			int ModbusIdAfterProgramming;
			// -1 tells ProgramAPP_OpenClose to keep the configured address after AOC programming.
			if (!prodConfig.ChangeModbusIdAfterProgramming)
			{
				ModbusIdAfterProgramming = -1;
			}
			else
			{
				ModbusIdAfterProgramming = prodConfig.ModbusIdAfterProgramming;
			}

			#region Validate Controller Variant

			if (prodConfig.ValidateControllerVariant)
			{
				if (success)
					success = ValidateControllerVariant_OpenClose(prodConfig.ControllerVariant);
			}

			#endregion Validate Controller Variant

			#region MOC program

			if (prodConfig.MOC_ProgrammWrite)
			{
				if (success)
				{
					try
					{
						InputRegister_t intRegisters;
						GetInputRegister_OpenClose(out intRegisters); //Reads the needed data something went wrong with this function it could happen the MOC Bootversion is 0 in this case the programm write never a error and there is a mismatch

						// If the first read yields a boot version of 0 the registers are read once
						// more before the checks below.
						if ((ushort)intRegisters.MOC_BootVersion == 0)
						{
							log.Debug("Something went wrong with reading data from the drive.\nReading data again.");
							GetInputRegister_OpenClose(out intRegisters);
						}
						SoftwareStruct swStruct;
						// The file name is parsed into product number, MCU and variant letter; a
						// name that does not parse fails the step without writing.
						if (SoftwareStruct.TryParse(prodConfig.MOC_ProgrammFile, out swStruct))
						{
							if (swStruct.ProductNumber == 1014 && swStruct.MCU == LANNERIO.DV.Common.MCU.MOC)
							{
								if ((swStruct.Variant == "F" && intRegisters.MOC_BootVersion >= 200 && intRegisters.MOC_BootVersion < 300) ||
									(swStruct.Variant == "B" && intRegisters.MOC_BootVersion >= 100 && intRegisters.MOC_BootVersion < 200) ||
									(swStruct.Variant == "I" && intRegisters.MOC_BootVersion >= 300 && intRegisters.MOC_BootVersion < 400))
								{
									success = ProgramMOC_OpenClose(prodConfig.MOC_ProgrammFile);
								}
								else
								{
									success = false;
									log.Debug("This is not a valid MOC firmware software variant!");
								}
							}
							else if (swStruct.ProductNumber == 1048 && swStruct.MCU == LANNERIO.DV.Common.MCU.MOC) 
							{
								if (swStruct.Variant == "B" && intRegisters.MOC_BootVersion >= 300 && intRegisters.MOC_BootVersion < 400)
								{
									success = ProgramMOC_OpenClose(prodConfig.MOC_ProgrammFile);
								}
								else
								{
									success = false;
									log.Debug("This is not a valid MOC firmware software variant!");
								}
							}
							else
							{
								success = false;
								log.Debug("This is not a valid MOC firmware software for this product!");
							}
						}
						else
						{
							success = false;
						}
					}
					catch (Exception ex)
					{
						success = false;
						log.Debug(ex);
					}
				}
			}
			#endregion MOC program
			#region GOC program
			if (prodConfig.GOC_ProgrammWrite)
			{
				if (success)
					success = ProgramGOC_OpenClose(prodConfig.GOC_ProgrammFile);
			}
			#endregion GOC program

			#region AOC program

			if (prodConfig.AOC_ProgrammWrite)
			{
				if (success)
				{
					// Waits before AOC programming: with the default 5 the wait is 5 s for each of
					// MOC and GOC programmed in this run, so 10 s when both were.
					if (prodConfig.MOC_ProgrammWrite)
					{
						log.Debug(MOC_WaitAfterProgramming + " second delay");
						Thread.Sleep(MOC_WaitAfterProgramming * 1000); // wait because of reboot
					}
					if (prodConfig.GOC_ProgrammWrite)
					{
						log.Debug(GOC_WaitAfterProgramming + " second delay");
						Thread.Sleep(GOC_WaitAfterProgramming * 1000); // wait because of reboot
					}

					success = ProgramAOC_OpenClose(prodConfig.AOC_ProgrammFile, ModbusIdAfterProgramming);
					// Short pause after AOC programming before the next step.
					Thread.Sleep(200);
				}
			}
			// Applies whenever the flag is set, even if AOC programming was skipped or failed, so
			// all later sessions in this run use the new address.
			if (prodConfig.ChangeModbusIdAfterProgramming)
			{
				//The new modbus id will be activated after the aoc bootloader timeout
				this.config.Port.ModBusID = prodConfig.ModbusIdAfterProgramming;
			}
			#endregion AOC program

			#region Send Controller config

			if (prodConfig.ControllerConfigWrite)
			{
				if (success)
					success = SendConfigController_OpenClose(prodConfig.ControllerConfigFile);
			}

			#endregion Send Controller config

			#region DeleteAllMotorConfig

			// The delete-all steps run before the motor, fan and grid sends below, each followed
			// by 200 ms before the next step.
			if (prodConfig.DeleteAllMotorConfig)
			{
				if (success)
				{
					success = this.DeleteMotorConfigAll_OpenClose();
					Thread.Sleep(200);
				}
			}

			#endregion DeleteAllMotorConfig

			#region DeleteAllFanConfig

			if (prodConfig.DeleteAllFanConfig)
			{
				if (success)
				{
					success = this.DeleteFanConfigAll_OpenClose();
					Thread.Sleep(200);
				}
			}

			#endregion DeleteAllFanConfig

			#region Send motor config

			if (prodConfig.MotorConfigWrite)
			{
				if (success)
					success = SendConfigMotor_OpenClose(prodConfig.MotorConfigFiles);
			}

			#endregion Send motor config

			#region Send fan config

			if (prodConfig.FanConfigWrite)
			{
				if (success)
					success = SendConfigFan_OpenClose(prodConfig.FanConfigFiles);
			}

			#endregion Send fan config

			#region Send grid config
			if (prodConfig.GridConfigWrite)
			{
				if (success)
					success = SendConfigGrid_OpenClose(prodConfig.GridConfigFile);
			}

			#endregion Send grid config

			#region Send user config

			if (prodConfig.UserConfigWrite)
			{
				if (success)
					success = SendConfigUser_OpenClose(prodConfig.UserConfigFile, false,true);
			}

			#endregion Send user config

			#region Adaptive Timeout for SetMotorVariant or ValidateMotorVariant
			// Pauses DelayAfterUserConfig milliseconds only when a user config was written and at
			// least one later variant set or check is enabled.
			if (prodConfig.UserConfigWrite && (prodConfig.SetDefaultMotorVariant || prodConfig.SetDefaultFanVariant || prodConfig.ValidateMotorVariant || prodConfig.ValidateFanVariant || prodConfig.ValidateGridVariant))
			{
				if (success)
				{
					Thread.Sleep(DelayAfterUserConfig);
				}
			}

			#endregion Adaptive Timeout for SetMotorVariant or ValidateMotorVariant

			#region Set default motor variant

			if (prodConfig.SetDefaultMotorVariant)
			{
				if (success)
					success = SetMotorVariant_OpenClose(prodConfig.MotorVariant);
			}

			#endregion Set default motor variant

			#region Set default fan variant

			if (prodConfig.SetDefaultFanVariant)
			{
				if (success)
					success = SetFanVariant_OpenClose(prodConfig.FanVariant);
			}

			#endregion Set default fan variant

			#region Validate motor variant

			if (prodConfig.ValidateMotorVariant)
			{
				if (success)
					success = ValidateMotorVariant_OpenClose(prodConfig.MotorVariant);
			}

			#endregion Validate motor variant

			#region Validate fan variant

			if (prodConfig.ValidateFanVariant)
			{
				if (success)
					success = ValidateFanVariant_OpenClose(prodConfig.FanVariant);
			}

			#endregion Validate fan variant

			#region Validate Grid Variant

			if (prodConfig.ValidateGridVariant)
			{
				if (success)
					success = ValidateGridVariant_OpenClose(prodConfig.GridVariant);
			}

			#endregion Validate Grid Variant

			return success;
		}

		/// <summary>
		/// Needs an open session and a CompatibleVersion already read; it does not open the port.
		/// Rebuilds operateData for the current version, writes only the values flagged as set,
		/// then reads back input registers, status bits, three holding registers and the coils, and
		/// returns them through the same ref.
		/// </summary>
		public bool Operate(ref OperateData_t operateData)
		{
			bool success = false;
			operateData = new OperateData_t(this.CompatibleVersion, operateData);

			// If the session fails, operateData ends up as the value SerialPortRun presets (a new
			// instance or the default), not the rebuilt one.
			if (SerialPortRun<OperateData_t, OperateData_t>((opData) =>
			{
				OnStatusUpdate("Set data");
				if (opData.On_OffDataToSet) WriteSingleCoil(CoilBits.MOTOR_ON_OFF, opData.On_Off);
				if (opData.PrcSetDataToSet) WriteSingleRegister(HoldingRegister.PrcSet, opData.PrcSet);
				if (opData.ResetAlarmDataToSet) WriteSingleCoil(CoilBits.RESET_ALARM, opData.ResetAlarm);
				if (opData.ConstantDCurrentDataToSet) WriteSingleRegister(HoldingRegister.ConstantDCurrentValue, opData.ConstantDCurrent_RAW);

				OnStatusUpdate("Read input-registers");
				opData.InputRegister = ReadInputRegister();

				OnStatusUpdate("Read status-bits");
				opData.Status = ReadStateBits();

				OnStatusUpdate("Read holding-registers");
				// Reads three consecutive holding registers from PrcSet and maps them in that
				// order to PrcSet, MinRPM and MaxRPM.
				ushort[] holdingRegisterData = ReadHoldingRegister(HoldingRegister.PrcSet, 3);
				opData.PrcSet = holdingRegisterData[0];
				opData.MinRPM = holdingRegisterData[1];
				opData.MaxRPM = holdingRegisterData[2];

				OnStatusUpdate("Read coils-bits");
				opData.On_Off = ReadCoilBits(CoilBits.MOTOR_ON_OFF);
				opData.Control_10V_Input = ReadCoilBits(CoilBits.CONTROL_ANALOG_INPUT);
				opData.FiremodeActive = ReadCoilBits(CoilBits.FIRE_MODE_ACTIVE);
				// AutoDetectControlMode is read from version 210 on and HMIManualOverrride from
				// 213 on; on older versions those fields keep what the constructor set.
				if (this.CompatibleVersion >= 210)	opData.AutoDetectControlMode = ReadCoilBits(CoilBits.AUTODETECT_CONTROL_MODE);
				if (this.CompatibleVersion >= 213) opData.HMIManualOverrride = ReadCoilBits(CoilBits.HMI_MANUAL_OVERRRIDE);

				// Clearing the flags means a later call does not write the same values again
				// unless the caller sets them anew.
				opData.ResetDataSetFlag();
				opData.ResetUserHasChangedDataFlag();
				return opData;
			}, operateData, out operateData))
			{
				success = true;
				OnStatusUpdate("Ready");
			}

			return success;
		}

		/// <summary>
		/// Needs an open session and CompatibleVersion. Copies each listed coil and holding
		/// register from the given structures to the device one write at a time, adding blocks by
		/// firmware version and drive type; a write that throws leaves the earlier writes applied.
		/// </summary>
		public void SetConfigure(HoldingRegister_t holdReg, Coils_t coil, HoldingRegister_t.DriveTypeEnum driveType)
		{
			OnStatusUpdate("Set registers");

			WriteSingleCoil(coil, CoilBits.ROTATION_DIRECTION);
			WriteSingleCoil(coil, CoilBits.HMIInstalled);
			WriteSingleCoil(coil, CoilBits.INVERSE_ANALOG_SPEED_INPUT);
			WriteSingleCoil(coil, CoilBits.CheckMotorInsulationResistance);
			WriteSingleCoil(coil, CoilBits.CheckNetworkVoltageExistence);
			WriteSingleCoil(coil, CoilBits.CONTROL_ANALOG_INPUT);
			WriteSingleCoil(coil, CoilBits.ANALOG_START_SIGNAL);
			WriteSingleCoil(coil, CoilBits.ALLOW_USING_FIELD_WEAKENING);
			// Version gates: 203 adds four coils, 205 two more, 210 the autodetect coil and, for
			// AC motors, BOOST_I_OUT, and 213 adds the HMI limit and jumping-frequency registers
			// at the end.
			if (this.CompatibleVersion >= 203)
			{
				WriteSingleCoil(coil, CoilBits.VerificationAfterDeleting);
				WriteSingleCoil(coil, CoilBits.VerificationAfterWriting);
				WriteSingleCoil(coil, CoilBits.START_VOLTAGE_1V);
				WriteSingleCoil(coil, CoilBits.CONFIG_3x230V);
			}
			if (this.CompatibleVersion >= 205)
			{
				WriteSingleCoil(coil, CoilBits.SpeedResponseIfNoResponse);
				WriteSingleCoil(coil, CoilBits.VERY_HIGH_SWITCH_FREQUENCY);
			}
			if (this.CompatibleVersion >= 210)
			{
				WriteSingleCoil(coil, CoilBits.AUTODETECT_CONTROL_MODE);
				if (holdReg.IsACMotor()) WriteSingleRegister(holdReg, HoldingRegister.BOOST_I_OUT);
			}
			WriteSingleRegister(holdReg, HoldingRegister.FiremodeInput);
			WriteSingleRegister(holdReg, HoldingRegister.Iedump);
			WriteSingleRegister(holdReg, HoldingRegister.FiremodeRPM_Prc);
			WriteSingleRegister(holdReg, HoldingRegister.RPMSet);
			WriteSingleRegister(holdReg, HoldingRegister.APP_PortConfiguration);
			WriteSingleRegister(holdReg, HoldingRegister.MaxRpm);
			WriteSingleRegister(holdReg, HoldingRegister.MinRpm);
			WriteSingleRegister(holdReg, HoldingRegister.ProcessSetPointLimitHigh);
			WriteSingleRegister(holdReg, HoldingRegister.ProcessSetPointLimitLow);
			WriteSingleRegister(holdReg, HoldingRegister.Speed);
			WriteSingleRegister(holdReg, HoldingRegister.Start);
			WriteSingleRegister(holdReg, HoldingRegister.Stop);
			WriteSingleRegister(holdReg, HoldingRegister.HMIRegulationMode);
			WriteSingleRegister(holdReg, HoldingRegister.HMIOperationMode);
			foreach (HoldingRegister register in new[] { HoldingRegister.RampUpTime, HoldingRegister.RampDownTime, HoldingRegister.Max_I_Out,
				HoldingRegister.SwitchMode, HoldingRegister.UminHz, HoldingRegister.FreqUmax, HoldingRegister.ExpSet, HoldingRegister.DigIn1Cfg,
				HoldingRegister.DigIn2Cfg, HoldingRegister.DigOutCfg, HoldingRegister.IOM_DigIn3Cfg, HoldingRegister.IOM_DigIn4Cfg,
				HoldingRegister.IOM_IO_OPTION_1_Cfg, HoldingRegister.IOM_IO_OPTION_2_Cfg, HoldingRegister.IOM_AnalogIn2Cfg,
				HoldingRegister.ThermistorThreshold, HoldingRegister.MotorCfg, HoldingRegister.FanConfig })
			{
				WriteSingleRegister(holdReg, register);
			}
			// Drive type adds registers: both AC types get the voltage limits, AC open loop also
			// the rising and falling limits and the PI data, PM closed loop the start-attempt
			// settings.
			if (driveType == HoldingRegister_t.DriveTypeEnum.AC_ClosedLoop || driveType == HoldingRegister_t.DriveTypeEnum.AC_OpenLoop)
			{
				WriteSingleRegister(holdReg, HoldingRegister.Max_Voltage);
				WriteSingleRegister(holdReg, HoldingRegister.Min_Voltage);
			}
			if (driveType == HoldingRegister_t.DriveTypeEnum.AC_OpenLoop)
			{
				WriteSingleRegister(holdReg, HoldingRegister.RisingLimit);
				WriteSingleRegister(holdReg, HoldingRegister.FallingLimit);
				WriteSingleRegister(holdReg, HoldingRegister.PIabsDataForManualRegulation);
			}
			if (driveType == HoldingRegister_t.DriveTypeEnum.PM_ClosedLoop)
			{
				WriteSingleRegister(holdReg, HoldingRegister.StartCountAttempts);
				WriteSingleRegister(holdReg, HoldingRegister.StartCheckPeriod);
			}
			if (this.CompatibleVersion >= 213)
			{
				WriteSingleRegister(holdReg, HoldingRegister.HMISetpointPrcSteps);
				WriteSingleRegister(holdReg, HoldingRegister.HMILimitMaxAirflow_RPM);
				WriteSingleRegister(holdReg, HoldingRegister.HMILimitMaxAirflow_prc);
				WriteSingleRegister(holdReg, HoldingRegister.HMILimitMinAirflow_RPM);
				WriteSingleRegister(holdReg, HoldingRegister.HMILimitMinAirflow_prc);
				WriteSingleRegister(holdReg, HoldingRegister.OperationLevel);
				WriteSingleRegister(holdReg, HoldingRegister.Jumping_Frequency_Low_1);
				WriteSingleRegister(holdReg, HoldingRegister.Jumping_Frequency_High_1);
				WriteSingleRegister(holdReg, HoldingRegister.Jumping_Frequency_Low_2);
				WriteSingleRegister(holdReg, HoldingRegister.Jumping_Frequency_High_2);
				WriteSingleRegister(holdReg, HoldingRegister.Jumping_Frequency_Low_3);
				WriteSingleRegister(holdReg, HoldingRegister.Jumping_Frequency_High_3);
			}
		}

		/// <summary>
		/// Uses OpenPortPreableGetVersion because SetConfigure checks CompatibleVersion.
		/// </summary>
		public bool SetConfigure_OpenClose(HoldingRegister_t holdReg, Coils_t coil, HoldingRegister_t.DriveTypeEnum type)
		{
			return this.SerialPortOpenRunClose(this.SetConfigure, holdReg, coil, type, ConnectMode.OpenPortPreableGetVersion);
		}

		/// <summary>
		/// Scans for a responding address: the configured ID first with a full Preamble, then 52 to
		/// 57 and 248, then every address from 1 to 248, all with fast detection. Returns true with
		/// the address in modBusId, or false when nothing answers, the port fails or cancellation
		/// is requested.
		/// </summary>
		public bool ModBusFindDevice_OpenClose(out byte modBusId)
		{
			bool success = false;
			bool portFailed = false;
			byte[] specialAddress = new byte[] { port.ModBusID, 52, 53, 54, 55, 56, 57, 248 };

			byte posSpecialAddress = 0;
			modBusId = 0;

			if (SerialPortOpen())
			{
				while (!success && !CancellationPending && !portFailed)
				{
					// posSpecialAddress 0 to 7 pick the eight list entries, 8 picks address 1 and
					// moves on to 9, and from then on each pass adds 1 until 248 has been tried,
					// after which the loop ends with false.
					if (posSpecialAddress < specialAddress.Length)
					{
						modBusId = specialAddress[posSpecialAddress++];
					}
					else if (posSpecialAddress == specialAddress.Length)
					{
						modBusId = 0x01;
						posSpecialAddress++;
					}
					else if (modBusId < 248)
					{
						modBusId++;
					}
					else
					{
						success = false;
						break;
					}
					try
					{
						// posSpecialAddress has already been advanced, so it is 1 only for the
						// configured ID; every later probe uses the fast mode.
						if (IsDevicePresent(modBusId, posSpecialAddress > 1))
						{
							success = true;
							break;
						}
					}
					catch (Exception e)
					{
						// No-answer and protocol errors just move on to the next address; port
						// access errors stop the scan and close the port; anything else closes the
						// port, drops the ModBusPort so the next SerialPortOpen builds a new one,
						// and rethrows.
						if (e is TimeoutException || e is ModbusException || e is PackageException || e is NotImplementedException)
						{
							success = false;
						}
						else if (e is InvalidOperationException || e is System.UnauthorizedAccessException || e is System.IO.IOException)
						{
							success = false;
							portFailed = true;
							OnStatusUpdate("Can not access ComPort : " + modbusPort.PortName, 0, true);
							log.Debug("ModBusFindDevice: exception", e);
							modbusPort.Close();
						}
						else
						{
							log.Debug("ModBusFindDevice: unknown exception", e);
							SerialPortClose();
							modbusPort = null;
							throw;
						}
					}
				}
			}
			else
			{
				portFailed = true;
			}

			// When the port failed its own error has already been reported, so no found or
			// not-found message is added.
			if (!portFailed)
			{
				if (success)
				{
					OnStatusUpdate("Found device at : " + modBusId);
				}
				else
				{
					OnStatusUpdate("Could not find any device", 0, true);
				}
			}

			SerialPortClose();

			return success;

		}

		//set by user on Operate Screen
		private void SetDriveType(ushort driveType)
		{
			OnStatusUpdate("Set drive type : " + driveType);
			WriteSingleRegister(HoldingRegister.Drive_Type, driveType);
		}

		//set by user on Operate Screen
		public bool SetDriveType_OpenClose(ushort driveType)
		{
			return SerialPortOpenRunClose(SetDriveType, driveType, ConnectMode.OpenPortPreable);
		}

		/// <summary>
		/// Needs an open session with CompatibleVersion. Writes the communication settings held in
		/// holdReg and coils and moves the port's own address and line settings along as the device
		/// changes them.
		/// </summary>
		public void SetDeviceComunication(HoldingRegister_t holdReg, Coils_t coils)
		{
			Coils_t curCoils = ReadCoilBits();

			ReadHoldingRegister();
		
			// ModbusID goes first; when the device's protocol autodetect is currently off, the
			// port follows to the new address at once, or to 54 when the new ID is 0.
			WriteSingleRegister(holdReg, HoldingRegister.ModbusID);
			if (curCoils.ProtocolAutodetect == false)
			{
				if ((byte)holdReg[HoldingRegister.ModbusID] != 0)
				{
					modbusPort.ModBusSlaveAddress = (byte)holdReg[HoldingRegister.ModbusID];
				}
				else
				{
					modbusPort.ModBusSlaveAddress = 54;
				}
			}
			WriteSingleRegister(holdReg, HoldingRegister.APP_UARTTimeout);
			WriteSingleRegister(holdReg, HoldingRegister.APP_UARTReceiveStart);
			WriteSingleRegister(holdReg, HoldingRegister.HMI_BL_UART_Timeout);
			// The line settings the Setup tab edits.
			WriteSingleRegister(holdReg, HoldingRegister.BaudRate);
			WriteSingleRegister(holdReg, HoldingRegister.Parity);
			WriteSingleRegister(holdReg, HoldingRegister.StopBits);
			WriteSingleCoil(coils, CoilBits.RS_485_Terminated);
			// BACnet coils are written only when coils.Version is 250 or later, the BACnet
			// registers only when holdReg.Version is.
			if (HasBACnet(coils.Version))
			{
				WriteSingleCoil(coils, CoilBits.BACNET_ENABLE);
				WriteSingleCoil(coils, CoilBits.BACNET_AUTODETECT_ENABLE);
			}

			if (HasBACnet(holdReg.Version))
			{
				WriteSingleRegister(holdReg, HoldingRegister.BACnetDeviceObjectInstanceLOW);
				WriteSingleRegister(holdReg, HoldingRegister.BACnetDeviceObjectInstanceHIGH);
				WriteSingleRegister(holdReg, HoldingRegister.BACnetDeviceNetworkNumber);
				WriteSingleRegister(holdReg, HoldingRegister.BACnetSpeedSetpointCorrectionInPrc);
				WriteSingleRegister(holdReg, HoldingRegister.BACnetMAC);
				WriteSingleRegister(holdReg, HoldingRegister.BACnetMaxMaster);
			}
		
			try
			{
				WriteSingleCoil(coils, CoilBits.AUTO_DETECT_COMMUNICATION);
			}
			catch (System.TimeoutException) 
			{
				//Write Single Coils generate on some drives a TimeoutException even if they set the value correctly
				//It seems to be a but in the firmware
				//To be sure if they write the value correctly check if the value has changed if yes ignore the exception if not throw it again
				//This seems to be only a problem with the communication between the configurator and the drive
				if (curCoils[CoilBits.AUTO_DETECT_COMMUNICATION] == coils[CoilBits.AUTO_DETECT_COMMUNICATION]) throw;
			}

			// When the new coils turn protocol autodetect off, the port gets a fresh OJDefault
			// configuration with the new address unless it is 0, plus baud rate, stop bits and
			// parity from holdReg when AUTO_DETECT_COMMUNICATION is set.
			if (coils.ProtocolAutodetect == false)
			{
				ModBusPortConfig newConfig =  LANNERIO.ModBus.ModBusPortConfig.OJDefault;
				if (coils[CoilBits.AUTO_DETECT_COMMUNICATION])
				{
					if (holdReg[HoldingRegister.ModbusID] != 0)
					{
						newConfig.ModBusSlaveAddress = (byte)holdReg[HoldingRegister.ModbusID];
					}
					newConfig.BaudRate = holdReg.Baudrate;
					newConfig.StopBits = holdReg.StopBit;
					newConfig.Parity = holdReg.Parity;
				}
				else
				{
					if (holdReg[HoldingRegister.ModbusID] != 0)
					{
						newConfig.ModBusSlaveAddress = (byte)holdReg[HoldingRegister.ModbusID];
					}
				}
				modbusPort.ModBusPortConfig = newConfig;
			}
		}

		public bool SetDeviceComunication_OpenClose(HoldingRegister_t holdReg, Coils_t coils)
		{
			return this.SerialPortOpenRunClose(this.SetDeviceComunication, holdReg, coils, ConnectMode.OpenPortPreableGetVersion);
		}

		public bool GetProductId_OpenClose(out ProductID productId)
		{
			return this.SerialPortOpenRunClose(this.modbusPort.GetProductId, out productId, ConnectMode.OpenPortPreable);
		}

		/// <summary>
		/// Needs an open session. Writes the given password with write-through, sends the product
		/// id, then writes a fixed password and sets bit 0x0100 in holding register 0x1001 by
		/// read-modify-write, keeping its other bits, and finally clears the password. If a step
		/// throws, the session close still clears the password.
		/// </summary>
		public void SetProductId(ProductID productId, ushort password)
		{
			SetPassword((PASSWORDS)password, true);
			this.modbusPort.SetProductId(productId, password);
			SetPassword((PASSWORDS)0x0042, true);
			ushort UpdateVariable = this.modbusPort.ReadHoldingRegister(0x1001);
			UpdateVariable = (ushort)(UpdateVariable | 0x0100);
			this.modbusPort.WriteSingleRegister(0x1001, UpdateVariable);
			ClearPassword();
			
		}

		public bool SetProductId_OpenClose(ProductID productId, ushort password)
		{
			return this.SerialPortOpenRunClose(this.SetProductId, productId, password, ConnectMode.OpenPortPreable);
		}

		/// <summary>
		/// Temporarily points the port at modBusId with a 20 ms (fast) or 500 ms read timeout; both
		/// are restored in finally even when a read throws. Fast mode skips Preamble. The final
		/// read of two input registers from 0 lets exceptions reach the caller, which
		/// ModBusFindDevice_OpenClose sorts.
		/// </summary>
		public bool IsDevicePresent(byte modBusId, bool fastDetect = false)
		{

			bool retval = false;
			int tmpReadTimeout = modbusPort.ReadTimeout;
			byte tmpModBusSlaveAddress = modbusPort.ModBusSlaveAddress;
			try
			{
				modbusPort.ModBusSlaveAddress = modBusId;

				if (fastDetect)
				{
					modbusPort.ReadTimeout = 20;
				}
				else
				{
					modbusPort.ReadTimeout = 500;
				}
				
				OnStatusUpdate("ModbusId : " + modbusPort.ModBusSlaveAddress);

				if (fastDetect)
				{
					retval = true; //because we dont Login we cant check if the drive is really Present, this could lead to a TimeOut on writeing or reading
				}
				else
				{
					retval = Preamble();
				}

				if (retval)
				{
					modbusPort.ReadInputRegister(0x0000, 2);
				}
			}
			finally
			{
				modbusPort.ReadTimeout = tmpReadTimeout;
				modbusPort.ModBusSlaveAddress = tmpModBusSlaveAddress;

			}
			return retval;
		}

		/// <summary>
		/// Tries to clear the password until one write succeeds, retiesTime milliseconds pass (3000
		/// by default) or cancellation is requested, with one retry and a 30 ms read timeout per
		/// try. Success means the device answered; the port configuration read at the start is
		/// assigned back at the end.
		/// </summary>
		public bool Preamble(int retiesTime = 3000)
		{
			bool retval = false;
			int retryCounter = 0;
			var oldConfig = modbusPort.ModBusPortConfig;
			DateTime retryTimeout = DateTime.UtcNow.AddMilliseconds(retiesTime);

			OnStatusUpdate("Connecting to device : " + modbusPort.ModBusSlaveAddress);
			log.Debug("Preamble :");

			modbusPort.Retries = 1;
			modbusPort.ReadTimeout = 30;		

			do
			{
				try
				{
					ClearPassword();
					retval = true;
				}
				catch (Exception e)
				{
					// Only timeouts are counted and reported as retries; other exceptions are
					// swallowed and also retried until the deadline.
					if (e is System.TimeoutException)
					{
						retryCounter++;
						OnStatusUpdate("Connecting to device : " + modbusPort.ModBusSlaveAddress + " Retry : " + retryCounter);
					}
				}
			} while (DateTime.UtcNow < retryTimeout && retval == false && !CancellationPending);



			if (!retval)
				OnStatusUpdate("Connection error", 0, true);

			modbusPort.ModBusPortConfig = oldConfig;

			return retval;
		}

		/// <summary>
		/// Needs an open session; the command returns raw bytes, read as 16-bit values and paired
		/// as variant then version. Six values give three entries; an odd count drops the last
		/// value through integer division.
		/// </summary>
		private VariantConfigInfo_t[] GetConfigList(OJ_SUB_cmd cmd, PASSWORDS password)
		{
			byte[] variantData;
			VariantConfigInfo_t[] varianList;
			var oldTimeout = this.modbusPort.ReadTimeout;

			try
			{
				if (cmd == OJ_SUB_cmd.GetMotorConfigList)
					OnStatusUpdate("Read motor variant list");
				else if (cmd == OJ_SUB_cmd.GetFanConfigList)
					OnStatusUpdate("Read fan variant list");

				SetPassword(password, false);
				// Raises the read timeout to at least WriteConfigTimeOut: 500 ms with the default
				// 1500 becomes 1500, while 2000 stays 2000. The old timeout is restored in
				// finally.
				this.modbusPort.ReadTimeout = this.modbusPort.ReadTimeout < this.WriteConfigTimeOut ? this.WriteConfigTimeOut : this.modbusPort.ReadTimeout;
				variantData = this.modbusPort.OJWriteCommand<Byte[]>(cmd);
				ushort[] varianVerList = variantData.GetUShortArrayFromByte(0, -1);

				varianList = new VariantConfigInfo_t[varianVerList.Length / 2];

				for (int i = 0; i < varianList.Length; i++)
				{
					varianList[i].Variant = varianVerList[i*2];
					varianList[i].Version = varianVerList[i*2 + 1];
				}
			}
			finally
			{
				if (this.modbusPort != null) this.modbusPort.ReadTimeout = oldTimeout;
			}
			return varianList;
		}

		private bool GetConfigList_OpenClose(OJ_SUB_cmd cmd, PASSWORDS password, out VariantConfigInfo_t[] varianList)
		{
			return this.SerialPortOpenRunClose(this.GetConfigList, cmd, password, out varianList, ConnectMode.OpenPortPreable);
		}

		/// <summary>
		/// Raises the read timeout the same way as GetConfigList for the OJWriteData transfer and
		/// restores it in finally; exceptions propagate to the caller's SerialPortRun.
		/// </summary>
		private void ModBusSendConfig(Byte[] data, OJ_SUB_cmd cmd)
		{
			int oldTimeout = this.modbusPort.ReadTimeout;
			try
			{
				if (cmd == OJ_SUB_cmd.SendControllerConfig)
					OnStatusUpdate("Send controller config");
				else if (cmd == OJ_SUB_cmd.SendFanConfig)
					OnStatusUpdate("Send fan config");
				else if (cmd == OJ_SUB_cmd.SendMotorConfig)
					OnStatusUpdate("Send motor config");
				else if (cmd == OJ_SUB_cmd.SendUserConfig)
					OnStatusUpdate("Send user config");
				else if (cmd == OJ_SUB_cmd.SendGridConfig)
					OnStatusUpdate("Send grid config");

				modbusPort.ReadTimeout = modbusPort.ReadTimeout < WriteConfigTimeOut ? WriteConfigTimeOut : modbusPort.ReadTimeout;
				this.modbusPort.OJWriteData(cmd, data);
			}
			finally
			{
				if (this.modbusPort != null) this.modbusPort.ReadTimeout = oldTimeout;
			}
		}

		/// <summary>
		/// Needs an open session. Selects the target's hardware location, sets the matching
		/// bootloader password and writes JUMP_TO_BOOTLOADER. For MOC the password depends on its
		/// boot version: 200–299 and 300–399 each have their own, anything else gets the generic
		/// one. Returns true only if the jump write went through, or timed out on AOC.
		/// </summary>
		private bool JumpToBootloader(MCU targete)
		{
			bool result = false;
			bool exception = false;

			try
			{
				SetHardwareLocation(GetHardwareLocationNumber(targete));

				if (targete == MCU.MOC)
				{
					var intVar = ReadInputRegister(InputRegister.MOC_BOOT_VERSION);

					PASSWORDS password = PASSWORDS.NONE;

					if (intVar >= 200 && intVar < 300)
					{
						password = PASSWORDS.BOOTLOADER_VARIANT_F;
					}
					else if (intVar >= 300 && intVar < 400)
					{
						password = PASSWORDS.BOOTLOADER_VARIANT_I;
					}
					else
					{
						password = PASSWORDS.BOOTLOADER;
					}

					SetPassword(password, false);
				}
				else
				{
					SetPassword(PASSWORDS.BOOTLOADER, false);
				}
			}
			catch (TimeoutException)
			{
				//Only on AOC we have interlock in this case it would not work to jump to the bootloader
				//cleared preamble but fails a normal write we assume that it is still in bootloader mode
				if (targete != MCU.AOC) exception = true;
			}

			if (!exception)
			{
				int tempRetries = this.modbusPort.Retries;
				try
				{
					if (targete == MCU.AOC)
					{
						// On AOC the jump write uses a 1 ms timeout and one retry, so a missing
						// answer costs little time; that timeout is then taken as success.
						this.modbusPort.ReadTimeout = 1;
						this.modbusPort.Retries = 1;
					}

					WriteSingleCoil(CoilBits.JUMP_TO_BOOTLOADER, true);
					result = true;

					if (targete == MCU.AOC)
					{
						this.modbusPort.ReadTimeout = 500;
						this.modbusPort.Retries = tempRetries;
					}
				}
				catch (TimeoutException)
				{
					if (targete == MCU.AOC)
					{
						result = true;	//in this case all ist well
					}
					else
					{
						OnStatusUpdate("Can not connect to bootloader", 0, true);
						exception = true;
					}
				}
				finally
				{
					// Leaves the read timeout at 500 ms rather than the value before the call, and
					// restores the retries.
					this.modbusPort.ReadTimeout = 500;
					this.modbusPort.Retries = tempRetries;
				}
			}

			return result && !exception;
		}
		
		
		/// <summary>
		/// Converts the S-record text, gets the target into its bootloader, and writes the image to
		/// bootloader address 248. It then restores the configured address and line settings. A
		/// modbusIdAfterPrograming in 1..255 replaces the address; -1 or 0 keeps the configured
		/// one.
		/// </summary>
		public bool ProgramAPP_OpenClose(string[] rawData, MCU target, int modbusIdAfterPrograming)
		{
			bool success = false;
			byte[][] data = new byte[0][];
			int estate = 0;
			OnStatusUpdate("Convert sRecorde file");
			estate = LANNERIO.ModBus.ModBusPort.ConvertSRecordToNewFormat(rawData, out data);

			if (estate == 0)
			{
				OnStatusUpdate("Connecting to " + target + " bootloader");

				if (SerialPortOpen())
				{
					bool bootloaderJumped;

					// When IsInBootloader succeeds the jump sequence runs without a Preamble;
					// otherwise Preamble must succeed first.
					if (IsInBootloader(target))
					{
						bootloaderJumped = JumpToBootloader(target);
					}
					else
					{
						bootloaderJumped = Preamble();

						if (bootloaderJumped)
							bootloaderJumped = JumpToBootloader(target);
					}

					if (bootloaderJumped)
					{
						// MOC and GOC are programmed over the current line settings after a 100 ms
						// pause; AOC needs the port reopened at 38400 baud, 8N1. Both then use
						// address 248.
						if (target == MCU.MOC || target == MCU.GOC)
						{
							Delays.accurateSleep(100);
						}
						else
						{
							modbusPort.Close();
							modbusPort.BaudRate = 38400;
							modbusPort.StopBits = StopBits.One;
							modbusPort.Parity = Parity.None;
							modbusPort.Open();
							System.Threading.Thread.Sleep(100);
						}

						modbusPort.ModBusSlaveAddress = 248;
						success = ProgramAPP(data);
					}
				}
			}
			else
			{
				switch (estate)
				{
					case 1:
						OnStatusUpdate("Invalid data", 0, true);
						break;
					case 2:
						OnStatusUpdate("This file is to long", 0, true);
						break;
					default:
						OnStatusUpdate("Unknown error : Device ProgramApp", 0, true);
						break;
				}
			}

			// Always resets address, baud rate, parity and stop bits to the configured values,
			// whatever happened above.
			modbusPort.ModBusSlaveAddress = config.Port.ModBusID;
			modbusPort.BaudRate = config.Port.BaudRate;
			modbusPort.Parity = config.Port.parity;
			modbusPort.StopBits = config.Port.stopBits;

			// Values 1 to 255 replace the address; -1 or 0 keep the configured one.
			if (modbusIdAfterPrograming > 0 && modbusIdAfterPrograming <= 255)
			{
				modbusPort.ModBusSlaveAddress = (byte)modbusIdAfterPrograming;
			}

			if (success)
			{
				int timeleft = MOC_WaitAfterProgramming;
				// For MOC and GOC timeleft starts at MOC_WaitAfterProgramming and is decremented
				// before the test, so 5 gives updates 4, 3, 2, 1 and about 400 ms of waiting; AOC
				// skips the loop.
				while (target != MCU.AOC && (timeleft = timeleft - 1) > 0 && !CancellationPending)
				{
					OnStatusUpdate("Bootloader timeout : " + timeleft);
					Thread.Sleep(100);
				}

				// AOC counts as done without a check, while MOC and GOC must answer a Preamble;
				// GOC programming is still reported as success when that check fails or
				// cancellation was requested.
				if (!this.worker.CancellationPending && (success) && (target == MCU.AOC || Preamble()))
				{
					OnStatusUpdate("Ready");
				}
				else
				{
					if (target == MCU.GOC)
					{
						success = true;
					}
					else
					{
						success = false;
					}
				}
			}
			else
			{
				OnStatusUpdate("Programing of " + target + " successful : " + success, 0, !success);
			}
			

			modbusPort.Close();

			return success;
		}

		/// <summary>
		/// Writes the converted lines in order with up to three attempts each, more for the first
		/// line when MaxRetriesFirstLine is larger. Bootloader errors other than corrupted data or
		/// an invalid address restart from the first line, at most six times.
		/// </summary>
		public bool ProgramAPP(byte[][] data, int MaxRetriesFirstLine = 6, bool LongTimeoutOnLastLine = false)
		{
			bool success = false;
			bool rebootBoot = false;
			DateTime timeStare = DateTime.UtcNow;

			OnStatusUpdate("Start programing");

			int bootCounter = 0;
			int l = data.Length;
			int i;
			for (i = 0; i < l; i++)
			{
				StringBuilder sb = new StringBuilder();

				// On restart i is set to 0 inside the loop body, after the for increment has run,
				// so the first line is written again; the sixth restart ends programming.
				if (rebootBoot)
				{
					rebootBoot = false;
					bootCounter++;
					i = 0;
					OnStatusUpdate(String.Format("Restart programing [{0}/{1}] ", bootCounter, 6));
					Thread.Sleep(500);
					if (bootCounter >= 6) break;
				}

				int re = 0;

				int line = i + 1;
				sb.AppendFormat("Line [{0}/{1}]", line, l);

				if (CancellationPending)
				{
					sb.AppendFormat("  Programing canceled");
					OnStatusUpdate(sb.ToString());
					break;
				}

				OnStatusUpdate(sb.ToString(), line, l, false);


				// The first Line will be wrote MaxRetriesFirstLine times
				// All other lines 3 times each
				while (re < 3 || (i == 0 && re < MaxRetriesFirstLine))
				{
					// Lines after the first get 3 attempts; the first gets the larger of 3 and
					// MaxRetriesFirstLine, so 20 gives 20 attempts and 1 still gives 3. A restart
					// request or cancellation ends the attempts early.
					if (CancellationPending || rebootBoot) break;

					re++;
					int oldTimeout = this.modbusPort.ReadTimeout;
					try
					{
						if (line == l)
						{
							if (LongTimeoutOnLastLine)
							{
								this.modbusPort.ReadTimeout = 3000;
							}
						}
						// Each line is written with a 3000 argument; on the last line
						// LongTimeoutOnLastLine also raises the read timeout to 3000 ms, which
						// finally restores.
						modbusPort.WriteSRecLine(data[i], 3000);

						re = 0;
						success = true;
						break;
					}
					catch (Exception e)
					{
						log.Debug(e);
						sb.Clear();
						sb.AppendFormat("Line [{0}/{1}]  ", line, l);

						if (e is System.TimeoutException)
						{
							// With LongTimeoutOnLastLine a timeout on the last line counts as
							// written.
							if (line == l)
							{
								if (LongTimeoutOnLastLine)
								{
									re = 0;
									success = true;
									break;
								}
							}
							
							sb.Append("TimeOut");
						}
						else if (e is ModBus.ProgramingException)
						{
							var d = e as ModBus.ProgramingException;
							log.DebugFormat("Bootloader status {0} or modbus package exception", d.Status);
							// Corrupted data or an invalid address only retry the same line; every
							// other status, including unknown ones, requests a restart from the
							// first line.
							switch (d.Status)
							{
								case LANNERIO.ModBus.BOOTLOADER_STATUS.ERROR_CORRUPTED:
								case LANNERIO.ModBus.BOOTLOADER_STATUS.ERROR_ADDRESS_NOT_VALID:
									break;
								case LANNERIO.ModBus.BOOTLOADER_STATUS.ERROR_MODE_NOT_VALID:
								case LANNERIO.ModBus.BOOTLOADER_STATUS.ERROR_BUSY:
								case LANNERIO.ModBus.BOOTLOADER_STATUS.ERROR_DATA_OUT_OF_BOUNDS:
								case LANNERIO.ModBus.BOOTLOADER_STATUS.ERROR_OTHER:
								case LANNERIO.ModBus.BOOTLOADER_STATUS.ERROR_TIMEOUT:
								case LANNERIO.ModBus.BOOTLOADER_STATUS.DENIED_ACCESS:
								default:
									rebootBoot = true;
									break;
							}
						}
						else if (e is ModbusException || e is PackageException || e is System.NotImplementedException)
						{
							sb.Append(e.Message);
						}

						if (line == 1)
						{
							sb.AppendFormat(" Retry : [{0}/{1}]", re, MaxRetriesFirstLine);
						}
						else
						{
							sb.AppendFormat(" Retry : [{0}/{1}]", re, 3);
						}

						OnStatusUpdate(sb.ToString(), line, l, true);
					}
					finally
					{
						modbusPort.ReadTimeout = oldTimeout;
					}
				}

				// A line that used up its attempts fails the whole programming.
				if (re >= 3)
				{
					success = false;
					break;
				}
			}

			DateTime timeEnd = DateTime.UtcNow;
			log.DebugFormat("Time needed for programing {0:F3}s", (timeEnd - timeStare).TotalSeconds);

			return success;
		}

		/// <summary>
		/// Needs an open session. Reads input registers 0 and 1 at the current settings, which
		/// decides for MOC and GOC. For AOC it then reopens at 38400 baud, 8N1, address 248 and
		/// reads again, and that result decides; if AOC does not answer, the original line settings
		/// are reopened, otherwise the port stays at 38400. Retries, timeout and address are
		/// restored in every case.
		/// </summary>
		public bool IsInBootloader(LANNERIO.DV.Common.MCU target)
		{
			int tmpBaudrate = modbusPort.BaudRate;
			System.IO.Ports.StopBits tmpStopBits = modbusPort.StopBits;
			System.IO.Ports.Parity tmpParity = modbusPort.Parity;
			int tmpRetries = modbusPort.Retries;
			byte tmpModBusSlaveAddress = modbusPort.ModBusSlaveAddress;
			int tmpReadTimeout = modbusPort.ReadTimeout;
			bool success = false;

            ushort[] data;

            success = this.SerialPortRun(this.modbusPort.ReadInputRegister, (ushort)0, (ushort)2, out data);
			
			modbusPort.ModBusSlaveAddress = 248;
			modbusPort.Retries = 6;
			modbusPort.ReadTimeout = 500;

			if (target == MCU.AOC)
			{
				modbusPort.ModBusSlaveAddress = 248;
				modbusPort.Retries = 6;
				modbusPort.ReadTimeout = 500;

				modbusPort.Close();
				modbusPort.BaudRate = 38400;
				modbusPort.StopBits = StopBits.One;
				modbusPort.Parity = Parity.None;
				modbusPort.Open();

                success = this.SerialPortRun(this.modbusPort.ReadInputRegister, (ushort)0, (ushort)2, out data);
			}

			if (target == MCU.AOC && success == false)
			{
				modbusPort.Close();
				modbusPort.BaudRate = tmpBaudrate;
				modbusPort.StopBits = tmpStopBits;
				modbusPort.Parity = tmpParity;
				modbusPort.Open();
			}

			modbusPort.Retries = tmpRetries;
			modbusPort.ReadTimeout = tmpReadTimeout;
			modbusPort.ModBusSlaveAddress = tmpModBusSlaveAddress;

			if (success)
			{
                log.Info("ProductId:" + (LANNERIO.DV.Common.BootloaderProductId)data[1]);
                log.Info("Bootloader Version:" + (LANNERIO.DV.Common.BootloaderProductId)data[0]);
			}

			if (success && target == MCU.AOC)
			{
                // These comparisons only add warnings; they do not change the result.
                if (data[1] != 0x36)
				{
					log.Warn("Product id of boot loader does not match DV");
				}
                if (data[0] < 0xC8)
				{
					log.Warn("This is probably not a DV");
				}
			}

			return success;
		}
		
		/// <summary>
		/// On firmware before 206 locked is reported false without reading; the return value is
		/// whether the session worked.
		/// </summary>
		public bool ReadConfigLock_OpenClose(out bool locked)
		{
			bool success;
			bool response = this.SerialPortOpenRunClose(
				()=> { return this.CompatibleVersion >= 206 && this.ReadCoilBits(CoilBits.WRITING_PROTECT_CONFIG);},
				out success,
				ConnectMode.OpenPortPreableGetVersion);

			locked = success;
			return response;
		}

		/// <summary>
		/// Does nothing on firmware before 206 but still returns true if the session worked.
		/// </summary>
		public bool SetConfigLock_OpenClose(bool locked)
		{
			bool success = this.SerialPortOpenRunClose(() => { if (this.CompatibleVersion >= 206) this.WriteSingleCoil(CoilBits.WRITING_PROTECT_CONFIG, locked); }, ConnectMode.OpenPortPreableGetVersion);

			return success;
		}

		public bool GetUnsafedUDFStatus_OpenClose(out bool UdfHasunsafedData)
		{
			bool success;
			bool response = this.SerialPortOpenRunClose(
				() => { return this.CompatibleVersion >= 206 && this.ReadStateBits(StateBits.Unsaved_User_Data); }, 
				out success,
				ConnectMode.OpenPortPreableGetVersion);

			UdfHasunsafedData = success;
			return response;
		}
		
		/// <summary>
		/// Polls Unsaved_User_Data until it reads false, for at most 11000 ms, reporting the
		/// remaining time; older firmware counts as already saved. Returns false when the session
		/// fails or the wait times out.
		/// </summary>
		public bool WaitForUnsafedUDFGetCleared_OpenClose()
		{
			bool success;
			bool response = this.SerialPortOpenRunClose(
				()=> { return this.CompatibleVersion >= 206 ?  this.WaitFor(() => this.ReadStateBits(StateBits.Unsaved_User_Data), false, 11000, (timeLeft)=>this.OnStatusUpdate("Waiting for user config gets saved before reading it. Time out in "+timeLeft.TotalSeconds.ToString("0 s"))):true;}, 
				out success,
				ConnectMode.OpenPortPreableGetVersion);

			if (response)
				return success;
			else
				return false;
		}

		/// <summary>
		/// On firmware before 219 locked is reported false without reading.
		/// </summary>
		public bool ReadFirmwareLock_OpenClose(out bool locked)
		{
			bool success;
			bool response = this.SerialPortOpenRunClose(
				() => { return this.CompatibleVersion >= 219 && this.ReadCoilBits(CoilBits.FIRMWARE_LOCKED); },
				out success,
				ConnectMode.OpenPortPreableGetVersion);

			locked = success;
			return response;
		}

		/// <summary>
		/// Reads FIRMWARE_LOCKED and clears it when set; locked reports the state before clearing.
		/// </summary>
		public bool ReadAndClearFirmwareLocked_OpenClose(out bool locked)
		{
			bool success;
			bool response = this.SerialPortOpenRunClose(() => 
			{
				if (this.CompatibleVersion >= 219)
				{
					var retval = this.ReadCoilBits(CoilBits.FIRMWARE_LOCKED);
					if (retval)
					{
						WriteSingleCoil(CoilBits.FIRMWARE_LOCKED, false);
						this.OnStatusUpdate("Unlock Firmware");
					}
					return retval;
				}
				else
					return false; }, 
				out success,
				ConnectMode.OpenPortPreableGetVersion);

			locked = success;
			return response;
		}

		/// <summary>
		/// Sets FIRMWARE_LOCKED on firmware 219 or later; older firmware gets no write.
		/// </summary>
		public bool LockTheFirmware_OpenClose()
		{
			bool success;
			bool response = this.SerialPortOpenRunClose(() =>
			{
				if (this.CompatibleVersion >= 219)
				{
					WriteSingleCoil(CoilBits.FIRMWARE_LOCKED, true);
					this.OnStatusUpdate("Lock Firmware");
					return true;
				}
				else
					return false;
			},
				out success,
				ConnectMode.OpenPortPreableGetVersion);

			return response;
		}

		/// <summary>
		/// mocInBoot is true only when the status bit was read as set and the session worked;
		/// firmware before 250 never reports it.
		/// </summary>
		public bool CheckIfMOCInBootloader(out bool mocInBoot)
		{
			bool success;
			bool response = this.SerialPortOpenRunClose(() => 
			{
				return this.CompatibleVersion >= 250 ? this.ReadStateBits(StateBits.MOC_In_Bootloader) : false;
			}, out success, ConnectMode.OpenPortPreableGetVersion);
			mocInBoot = success ? response : false;
			return response;
		}

		/// <summary>
		/// Opens the port without Preamble or version read and runs IsInBootloader for AOC; the
		/// port is closed afterwards with the usual password clear.
		/// </summary>
		public bool CheckIfAOCInBootloader(out bool aocInBoot)
		{
			bool success;
			bool response = this.SerialPortOpenRunClose(IsInBootloader, MCU.AOC, out success, ConnectMode.OpenPort);
			aocInBoot = success ? response : false;
			return response;
		}

		/// <summary>
		/// Polls testFunction until it returns expectedValue, the timeout passes or cancellation is
		/// requested, sleeping 100 ms between polls while more than 100 ms remain and 1 ms near the
		/// end. timeCallback gets the remaining time on each poll, and the result is whether the
		/// last value read matched.
		/// </summary>
		private bool WaitFor<T>(Func<T> testFunction, T expectedValue , int timeout_ms , Action<TimeSpan> timeCallback = null) where T : IComparable
		{
			DateTime timeout = DateTime.UtcNow.AddMilliseconds(timeout_ms);
			T readValue;
			DateTime currentDateTime;
			TimeSpan timeLeft;
			do
			{
				 currentDateTime = DateTime.UtcNow;
				  timeLeft = timeout - currentDateTime;

				readValue = testFunction();

				if (timeLeft.TotalMilliseconds > 100)
				{
					Delays.accurateSleep(100);
				}
				else if(timeLeft.TotalMilliseconds > 1 )
				{
					Delays.accurateSleep(1);
				}

				if (timeCallback != null)
				{
					timeCallback(timeLeft);
				}

			} while (!expectedValue.Equals(readValue) && (timeout >= currentDateTime && CancellationPending == false));

			return expectedValue.Equals(readValue);

		}

		/// <summary>
		/// Maps MOC and GOC to fixed location values and AOC to 0; any other MCU throws.
		/// </summary>
		private static ushort GetHardwareLocationNumber(MCU target)
		{
			switch (target)
			{
				case MCU.AOC:
					return 0;
				case MCU.MOC:
					return 0xFFFF;
				case MCU.GOC:
					return 0xFFFE;
				default:
					throw new Exception("Unknown target: " + target);
			}
		}

		/// <summary>
		/// Writes HWCLocation only when it differs from the value read, then waits 100 ms; an
		/// unchanged value costs just one read.
		/// </summary>
		private void SetHardwareLocation(ushort hwLocation)
		{
			log.Debug("SetHardwareLocation:" + hwLocation);
			var oldValue = this.ReadHoldingRegister(HoldingRegister.HWCLocation);

			if (oldValue != hwLocation)
			{
				this.WriteSingleRegister(HoldingRegister.HWCLocation, hwLocation);
				Thread.Sleep(100);
			}
		}

		#region SerialPort functions

		/// <summary>
		/// Returns true only when the configured port name is listed, the ModBusPort exists
		/// (created on first use from the port settings) and is open. Port-access errors are
		/// reported and give false; other exceptions propagate.
		/// </summary>
		public bool SerialPortOpen()
		{
			bool portOpen = false;
			var isFailed = false;
			string[] avaiablePorts;

			try	//workaround for MONO - ports from /dev/ttyS* are not returned by SerialPort.GetPortNames
				//GetPortNames is depracted - here > http://msdn.microsoft.com/de-de/library/system.io.ports.serialport.getportnames.aspx <...we are only using SerialPort
			{
				avaiablePorts = SerialPort.GetPortNames();
			}
			catch
			{
                // A failure to list the ports gives false without any status message.
                return false;
			}

			if (avaiablePorts.Contains(port.ComPort))
			{
				if (this.modbusPort == null)
				{
					try
					{
						modbusPort = new ModBusPort(port.ModBusID, port.ComPort, port.BaudRate, port.parity, 8, port.stopBits);
					}
					catch (Exception e)
					{
						if (e is UnauthorizedAccessException
							|| e is System.IO.IOException
							|| e is ArgumentOutOfRangeException
							|| e is ArgumentException
							|| e is InvalidOperationException
							|| e is ArgumentNullException
							)
						{
							isFailed = true;
							OnStatusUpdate("Can not access ComPort : " + port.ComPort, 0, true);
							log.Error(this, e);
						}
						else
						{
							throw;
						}
					}
				}

				if (!isFailed)
				{
					try
					{
						// An already open port is reused as is, without resetting its timeouts.
						if (modbusPort.IsOpen)
						{
							portOpen = true;
						}
						else
						{
							// A fresh open resets read and write timeouts to 500 ms, replacing
							// values left by earlier calls.
							modbusPort.ReadTimeout = 500;
							modbusPort.WriteTimeout = 500;
							modbusPort.DiscardNull = false; //workaround for Windows bug http://code.google.com/p/jamod/issues/detail?id=11
							modbusPort.Open();
							log.Debug("Open port   : " + modbusPort.PortName);
							log.Debug("Baud rate   : " + modbusPort.BaudRate);
							log.Debug("Parity      : " + modbusPort.Parity);
							log.Debug("Stop bits   : " + modbusPort.StopBits);
							log.Debug("ModbusID    : " + modbusPort.ModBusSlaveAddress);
							log.Debug("ReadTimeout : " + modbusPort.ReadTimeout);
							portOpen = true;
						}
					}
					catch (Exception e)
					{
						if (e is UnauthorizedAccessException
							|| e is ArgumentOutOfRangeException
							|| e is ArgumentException
							|| e is System.IO.IOException
							|| e is InvalidOperationException
							)
						{
							OnStatusUpdate("Can not open ComPort : " + port.ComPort, 0, true);
							log.Error(e);
						}
						else
						{
							throw;
						}
						modbusPort.Close();
					}
				}
			}
			else
			{
				OnStatusUpdate("Can not find ComPort : " + port.ComPort, 0, true);
			}

			if (portOpen)
			{
				return !isFailed;
			}

			return false;

		}

		/// <summary>
		/// Clears the password with write-through before closing when asked and the port is open; a
		/// failure there is logged and the port is closed anyway. A null port is ignored.
		/// </summary>
		public void SerialPortClose(bool clearPassword = true)
		{
			if (this.modbusPort != null)
			{
				if (modbusPort.IsOpen)
				{
					if (clearPassword)
					{
						try
						{
							ClearPassword();
						}
						catch (Exception e)
						{
							log.Warn("SerialPortClose : Can not clear password");
							log.Debug(e);
							modbusPort.Close();
						}
					}
				}
				modbusPort.Close();
			}
		}

		/// <summary>
		/// These overloads wrap actions and shorter functions so every call ends in the
		/// four-argument SerialPortOpenRunClose; unused arguments are passed as null and action
		/// results as null.
		/// </summary>
		private bool SerialPortOpenRunClose(Action action, ConnectMode connectMode)
		{
			Func<object, object> func = (a) => { action(); return null; };
			object d = null;
			return this.SerialPortOpenRunClose(func, null, out d, connectMode);
		}

		private bool SerialPortOpenRunClose<TArg>(Action<TArg> action, TArg arg, ConnectMode connectMode)
		{
			Func<TArg, object> func = (a) => { action(a); return null; };
			object d = null;
			return this.SerialPortOpenRunClose(func, arg, out d, connectMode);
		}

		private bool SerialPortOpenRunClose<TArg1, TArg2>(Action<TArg1, TArg2> action, TArg1 arg1, TArg2 arg2, ConnectMode connectMode)
		{
			Func<TArg1, TArg2, object> func = (a1, a2) => { action(a1, a2); return null; };
			object d = null;
			return this.SerialPortOpenRunClose(func, arg1, arg2, out d, connectMode);
		}

		private bool SerialPortOpenRunClose<TArg1, TArg2, TArg3>(Action<TArg1, TArg2, TArg3> action, TArg1 arg1, TArg2 arg2, TArg3 arg3, ConnectMode connectMode)
		{
			Func<TArg1, TArg2, TArg3, object> func = (a1, a2, a3) => { action(a1, a2, a3); return null; };
			object d = null;
			return this.SerialPortOpenRunClose(func, arg1, arg2, arg3, out d, connectMode);
		}

		private bool SerialPortOpenRunClose<TArg1, TArg2, TArg3, TArg4>(Action<TArg1, TArg2, TArg3, TArg4> action, TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4, ConnectMode connectMode)
		{
			Func<TArg1, TArg2, TArg3, TArg4, object> func = (a1, a2, a3, a4) => { action(a1, a2, a3, a4); return null; };
			object d = null;
			return this.SerialPortOpenRunClose(func, arg1, arg2, arg3, arg4, out d, connectMode);
		}

		private bool SerialPortOpenRunClose<TResult>(Func<TResult> func, out TResult data, ConnectMode connectMode)
		{
			Func<object, object, object, TResult> mfunc = (a1, a2, a3) => func();
			return this.SerialPortOpenRunClose(mfunc, null, null, null, out data, connectMode);
		}

		private bool SerialPortOpenRunClose<TArg, TResult>(Func<TArg, TResult> func, TArg arg, out TResult data, ConnectMode connectMode)
		{
			Func<TArg, object, object, TResult> mfunc = (a1, a2, a3) => func(a1);
			return this.SerialPortOpenRunClose(mfunc, arg, null, null, out data, connectMode);
		}

		private bool SerialPortOpenRunClose<TArg1, TArg2, TResult>(Func<TArg1, TArg2, TResult> func , TArg1 arg1, TArg2 arg2, out TResult data, ConnectMode connectMode)
		{
			Func<TArg1, TArg2, object, TResult> mfunc = (a1, a2, a3) => func(a1,a2);
			return this.SerialPortOpenRunClose(mfunc, arg1, arg2, null, out data, connectMode);
		}

		private bool SerialPortOpenRunClose<TArg1, TArg2, TArg3, TResult>(Func<TArg1, TArg2, TArg3, TResult> func, TArg1 arg1, TArg2 arg2, TArg3 arg3, out TResult data, ConnectMode connectMode)
		{
			Func<TArg1, TArg2, TArg3, object, TResult> mfunc = (a1, a2, a3, a4) => func(a1, a2, a3);
			return this.SerialPortOpenRunClose(mfunc, arg1, arg2, arg3, null, out data, connectMode);
		}

		/// <summary>
		/// Connection steps a session performs before its work. GetVersion is needed by work that
		/// checks CompatibleVersion or uses the version-sized reads; OpenPort alone skips the
		/// password clear.
		/// </summary>
		[Flags]
		enum ConnectMode
		{
			OpenPort = 1<<0,
			Preable = 1 << 1,
			GetVersion = 1 << 2,
			OpenPortPreable = OpenPort | Preable,
			OpenPortPreableGetVersion = OpenPort | Preable | GetVersion
		}

		/// <summary>
		/// Each step runs only if the previous one succeeded; a mode without OpenPort returns false
		/// without trying anything.
		/// </summary>
		private bool SerialPortOpenRunClose_Connect( ConnectMode connectMode)
		{
			bool success = false;
			if (connectMode.HasFlag(ConnectMode.OpenPort))
			{
				success = this.SerialPortOpen();
			}

			if (success && connectMode.HasFlag(ConnectMode.Preable))
			{
				success = this.Preamble();
			}

			if (success && connectMode.HasFlag(ConnectMode.GetVersion))
			{
				success = this.GetMCV_Version();
			}

			return success;
		}

		/// <summary>
		/// Presets data to an empty array, a new instance of a class type or the default value, so
		/// the out value is defined when connecting or the work fails. The port is closed in
		/// finally after the work and again afterwards, which also covers a failed connect.
		/// </summary>
		private bool SerialPortOpenRunClose<TArg1, TArg2, TArg3, TArg4,TResult>(Func<TArg1, TArg2, TArg3, TArg4, TResult> func, TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4, out TResult data, ConnectMode connectMode)
		{
			bool success = false;
			var type = typeof(TResult);
			if (type.IsArray)
			{ 
				data = (TResult)(object)Array.CreateInstance(type.GetElementType(), 0);
			}
			else if(type.IsClass)
			{
				data = (TResult)Activator.CreateInstance(type);
			}
			else
			{
				data = default (TResult);
			}


			if (this.SerialPortOpenRunClose_Connect(connectMode))
			{
				try
				{
					success = this.SerialPortRun(func, arg1, arg2, arg3, arg4, out data);
				}
				finally
				{
					this.SerialPortClose();
				}
			}
			this.SerialPortClose();

			return success;
		}

		/// <summary>
		/// Same wrapping for work that runs inside an already open session.
		/// </summary>
		private bool SerialPortRun(Action action)
		{
			Func<object, object> func = (a) => { action(); return null; };
			object d = null;
			return this.SerialPortRun(func, null, out d);
		}

		private bool SerialPortRun<TArg>(Action<TArg> action, TArg arg)
		{
			Func<TArg, object> func = (a) => { action(a); return null; };
			object d = null;
			return this.SerialPortRun(func, arg, out d);
		}

		private bool SerialPortRun<TArg1, TArg2>(Action<TArg1, TArg2> action, TArg1 arg1, TArg2 arg2)
		{
			Func<TArg1, TArg2, object> func = (a1, a2) => { action(a1, a2); return null; };
			object d = null;
			return this.SerialPortRun(func, arg1, arg2, out d);
		}

		private bool SerialPortRun<TArg1, TArg2, TArg3>(Action<TArg1, TArg2, TArg3> action, TArg1 arg1, TArg2 arg2, TArg3 arg3)
		{
			Func<TArg1, TArg2, TArg3, object> func = (a1, a2, a3) => { action(a1, a2, a3); return null; };
			object d = null;
			return this.SerialPortRun(func, arg1, arg2, arg3, out d);
		}

		private bool SerialPortRun<TArg1, TArg2, TArg3, TArg4>(Action<TArg1, TArg2, TArg3, TArg4> action, TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4)
		{
			Func<TArg1, TArg2, TArg3, TArg4, object> func = (a1, a2, a3, a4) => { action(a1, a2, a3, a4); return null; };
			object d = null;
			return this.SerialPortRun(func, arg1, arg2, arg3, arg4, out d);
		}

		private bool SerialPortRun<TResult>(Func<TResult> func, out TResult data)
		{
			Func<object, object, object, TResult> mfunc = (a1, a2, a3) => func();
			return this.SerialPortRun(mfunc, null, null, null, out data);
		}

		private bool SerialPortRun<TArg, TResult>(Func<TArg, TResult> func, TArg arg, out TResult data)
		{
			Func<TArg, object, object, TResult> mfunc = (a1, a2,a3) => func(a1);
			return this.SerialPortRun(mfunc, arg, null, null, out data);
		}

		private bool SerialPortRun<TArg1, TArg2,TResult>(Func<TArg1, TArg2, TResult> func, TArg1 arg1, TArg2 arg2, out TResult data)
		{
			Func<TArg1, TArg2, object, TResult> mfunc = (a1, a2, a3) => func(a1, a2);
			return this.SerialPortRun(mfunc, arg1, arg2, null, out data);
		}

		private bool SerialPortRun<TArg1, TArg2, TArg3, TResult>(Func<TArg1, TArg2, TArg3, TResult> func, TArg1 arg1, TArg2 arg2, TArg3 arg3, out TResult data)
		{
			Func<TArg1, TArg2, TArg3, object, TResult> mfunc = (a1, a2, a3, a4) => func(a1, a2, a3);
			return this.SerialPortRun(mfunc, arg1, arg2, arg3, null, out data);
		}

		/// <summary>
		/// Runs the work and returns true with a Ready status; timeouts, Modbus slave errors,
		/// package errors and unsupported responses become error statuses and give false, keeping
		/// the preset data. Any other exception is rethrown.
		/// </summary>
		private bool SerialPortRun<TArg1, TArg2, TArg3, TArg4, TResult>(Func<TArg1, TArg2, TArg3, TArg4, TResult> func, TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4 ,out TResult data)
		{
			bool success = false;
			var type = typeof(TResult);
			if (type.IsArray)
			{
				data = (TResult)(object)Array.CreateInstance(type.GetElementType(), 0);
			}
			else if (type.IsClass)
			{
				data = (TResult)Activator.CreateInstance(type);
			}
			else
			{
				data = default(TResult);
			}

			try
			{
				data = func( arg1, arg2, arg3, arg4);
				success = true;
				OnStatusUpdate("Ready");
			}
			catch (Exception e)
			{
				if (e is System.TimeoutException)
				{
					OnStatusUpdate("Can not connect to device", 0, true);
				}
				else if (e is ModbusException)
				{
					ModbusException mbe = e as ModbusException;
					OnStatusUpdate("Slave error code : " + mbe.SlaveExceptionCode, 0, true);
				}
				else if (e is PackageException)
				{
					PackageException pe = e as PackageException;
					OnStatusUpdate(("Package error code : " + pe.ErrorType), 0, true);
				}
				else if (e is NotImplementedException)
				{
					OnStatusUpdate("Received unsupported response", 0, true);
					log.Debug(e);
				}
				else
				{
					throw;
				}
			}
			return success;
		}

		#endregion SerialPort functions

		#region Password

		/// <summary>
		/// Values written to the Password holding register before each group of commands; NONE is
		/// what ClearPassword writes.
		/// </summary>
		enum PASSWORDS : ushort
		{
			NONE = 0x0000,
			BOOTLOADER_VARIANT_I = 0xB00B,
			BOOTLOADER_VARIANT_F = 0xB00C,
			BOOTLOADER = 0xB00D,
			CONTROLLER_CONFIG = 0xB00E,
			USER_CONFIG = 0xB00F,
			LOG_DATA = 0xB010,
			CONFIG_LOG = 0xB011,
			MOTOR_CONFIG = 0xB012,
			FAN_CONFIG = 0xB013,
			GRID_CONFIG = 0xB014,
		}

		/// <summary>
		/// Without writeThrough the register is read first and the write, with its 100 ms pause, is
		/// skipped when the value is already in place; with writeThrough it is always written.
		/// </summary>
		private void SetPassword(PASSWORDS password, bool writeThrough)
		{
			log.Debug("Write password : " + password);

			ushort passwordBackup = 0;

			if (writeThrough == false)
				passwordBackup = ReadHoldingRegister(HoldingRegister.Password);

			if (writeThrough || passwordBackup != (ushort)password)
			{
				WriteSingleRegister(HoldingRegister.Password, (ushort)password);
				Delays.accurateSleep(100);
			}
		}

		/// <summary>
		/// Always writes NONE, so in Preamble the write also serves as the test that the device
		/// answers.
		/// </summary>
		private void ClearPassword()
		{
			log.Debug("Clear password");
			this.SetPassword(PASSWORDS.NONE, true);
		}
		#endregion Password

		#region Read / Write

		//Version

		public Version_t CompatibleVersion { get; private set; }
		/// <summary>
		/// ActualVersion is the raw AOC software version read by GetMCV_Version; CompatibleVersion
		/// is the table version that sizes reads and gates features, and only that method sets it.
		/// </summary>
		public Version_t ActualVersion { get; private set; }
		/// <summary>
		/// Counts for the current CompatibleVersion, looked up in MCVVersionInfoMatix; they size
		/// the full-area reads at the end of the class.
		/// </summary>
		public ushort CoilCount { get { return GetCoilCount(this.CompatibleVersion); } }
		public ushort StateBitCount { get { return GetStateBitCount(this.CompatibleVersion); } }
		public ushort InputRegisterCount { get { return GetInputRegisterCount(this.CompatibleVersion); } }
		public ushort HoldingRegisterCount { get { return GetHoldingRegisterCount(this.CompatibleVersion); } }

		/// <summary>
		/// Number of coils, status bits, holding and input registers one firmware version exposes.
		/// </summary>
		internal struct MCVVersionInfo
		{
			public Version_t Version;
			public ushort CoilCount;
			public ushort StatusBitCount;
			public ushort HoldingRegisterCount;
			public ushort InputRegisterCount;
		}

		/// <summary>
		/// Rows must stay in ascending version order because GetIndexFromVersion walks them from
		/// the start; the counts belong to each version and are not always larger for later ones.
		/// </summary>
		internal static readonly MCVVersionInfo[] MCVVersionInfoMatix = 
		{
			new MCVVersionInfo() { Version = (Version_t)0x0CA,  CoilCount = 14, StatusBitCount = 26, HoldingRegisterCount = 39, InputRegisterCount = 28 }	,	//202
			new MCVVersionInfo() { Version = (Version_t)0x0CB,  CoilCount = 17, StatusBitCount = 27, HoldingRegisterCount = 39, InputRegisterCount = 30 }	,	//203
			new MCVVersionInfo() { Version = (Version_t)0x0CD,  CoilCount = 18, StatusBitCount = 27, HoldingRegisterCount = 39, InputRegisterCount = 30 }	,	//205
			new MCVVersionInfo() { Version = (Version_t)0x0CE,  CoilCount = 19, StatusBitCount = 28, HoldingRegisterCount = 39, InputRegisterCount = 31 }	,	//206
			new MCVVersionInfo() { Version = (Version_t)0x0CF,  CoilCount = 20, StatusBitCount = 28, HoldingRegisterCount = 39, InputRegisterCount = 34 }	,	//207
			new MCVVersionInfo() { Version = (Version_t)0x0D0,  CoilCount = 20, StatusBitCount = 29, HoldingRegisterCount = 39, InputRegisterCount = 34 }	,	//208
			new MCVVersionInfo() { Version = (Version_t)0x0D2,  CoilCount = 23, StatusBitCount = 29, HoldingRegisterCount = 39, InputRegisterCount = 34 }	,	//210
			new MCVVersionInfo() { Version = (Version_t)0x0D3,  CoilCount = 23, StatusBitCount = 29, HoldingRegisterCount = 39, InputRegisterCount = 34 }	,	//211
			new MCVVersionInfo() { Version = (Version_t)0x0D4,  CoilCount = 23, StatusBitCount = 29, HoldingRegisterCount = 39, InputRegisterCount = 34 }	,	//212
			new MCVVersionInfo() { Version = (Version_t)0x0D5,  CoilCount = 31, StatusBitCount = 29, HoldingRegisterCount = 54, InputRegisterCount = 34 }	,	//213
			new MCVVersionInfo() { Version = (Version_t)0x0D8,  CoilCount = 34, StatusBitCount = 32, HoldingRegisterCount = 54, InputRegisterCount = 40 }	,	//216
			new MCVVersionInfo() { Version = (Version_t)0x0DB,  CoilCount = 35, StatusBitCount = 32, HoldingRegisterCount = 56, InputRegisterCount = 40 }	,	//219
			new MCVVersionInfo() { Version = (Version_t)0x0DC,  CoilCount = 35, StatusBitCount = 32, HoldingRegisterCount = 56, InputRegisterCount = 41 }	,	//220
			new MCVVersionInfo() { Version = (Version_t)0x0E2,  CoilCount = 35, StatusBitCount = 32, HoldingRegisterCount = 56, InputRegisterCount = 41 }	,	//226
			new MCVVersionInfo() { Version = (Version_t)0x0E6,  CoilCount = 34, StatusBitCount = 34, HoldingRegisterCount = 54, InputRegisterCount = 34 }	,	//230
			new MCVVersionInfo() { Version = (Version_t)0x0FA,  CoilCount = 37, StatusBitCount = 33, HoldingRegisterCount = 60, InputRegisterCount = 42 }	,	//250
			new MCVVersionInfo() { Version = (Version_t)0x0FB,  CoilCount = 37, StatusBitCount = 40, HoldingRegisterCount = 60, InputRegisterCount = 48 }		//251
		};

		/// <summary>
		/// Returns the last row whose version is not greater than ver, or row 0 below the first.
		/// Example: 209 falls after 208 and before 210, so the 208 row is used. A debug version is
		/// looked up as compatibleVersion, or as the first version when that is 0.
		/// </summary>
		internal static int GetIndexFromVersion(Version_t ver, ushort compatibleVersion = 0)
		{
			int pos = 0;
			int count = MCVVersionInfoMatix.Length;
			if (ver.IsDebugVersion)
			{
				return GetIndexFromVersion(compatibleVersion == 0 ? GetFirstVersion() : new Version_t(compatibleVersion));
			}
			while (pos + 1 < count && ver >= MCVVersionInfoMatix[pos + 1].Version) pos++;
			return pos;
		}

		internal static ushort GetCoilCount(Version_t ver, ushort compatibleVersion = 0)
		{
			return MCVVersionInfoMatix[GetIndexFromVersion(ver, compatibleVersion)].CoilCount;
		}

		internal static ushort GetStateBitCount(Version_t ver, ushort compatibleVersion = 0)
		{
			return MCVVersionInfoMatix[GetIndexFromVersion(ver, compatibleVersion)].StatusBitCount;
		}

		internal static ushort GetHoldingRegisterCount(Version_t ver, ushort compatibleVersion = 0)
		{
			return MCVVersionInfoMatix[GetIndexFromVersion(ver, compatibleVersion)].HoldingRegisterCount;
		}

		internal static ushort GetInputRegisterCount(Version_t ver, ushort compatibleVersion = 0)
		{
			return MCVVersionInfoMatix[GetIndexFromVersion(ver, compatibleVersion)].InputRegisterCount;
		}
		
		/// <summary>
		/// Largest count over all rows, for buffers that must fit any version.
		/// </summary>
		internal static ushort GetCoilCountMax()
		{
			return MCVVersionInfoMatix.Select(i => i.CoilCount).Max();
		}

		internal static ushort GetStateBitCountMax()
		{
			return MCVVersionInfoMatix.Select(i => i.StatusBitCount).Max();
		}

		internal static ushort GetHoldingRegisterCountMax()
		{
			return MCVVersionInfoMatix.Select(i => i.HoldingRegisterCount).Max();
		}

		internal static ushort GetInputRegisterCountMax()
		{
			return MCVVersionInfoMatix.Select(i => i.InputRegisterCount).Max();
		}

		/// <summary>
		/// Lowest version in the table, also used for debug versions without a compatible version.
		/// </summary>
		internal static Version_t GetFirstVersion()
		{
			return MCVVersionInfoMatix.Select(i => i.Version).Min();
		}

		internal static Version_t GetLastVersion()
		{
			return MCVVersionInfoMatix.Select(i => i.Version).Max();
		}

		public bool IsDebugVersion { get { return this.CompatibleVersion.IsDebugVersion; } }
		public bool HasProductID { get { return GetHasProductID(this.CompatibleVersion); } }
		/// <summary>
		/// Product IDs are treated as readable from version 210 on.
		/// </summary>
		public static bool GetHasProductID(Version_t ver)
		{
			return ver >= 210;
		}

		/// <summary>
		/// Reads AOC_SW_VERSION with one retry. A normal version whose four areas can all be read
		/// up to their table counts is used as is; a debug version or one that fails the probe is
		/// replaced by the newest table version that passes. Returns false only when the version
		/// read fails; the retries are restored afterwards.
		/// </summary>
		public bool GetMCV_Version()
		{
			bool success = false;

			Func<Version_t, bool> IsCompatible = (ver) =>
			{
				try
				{
					// Probes the last address of each area; only an IllegalDataAddress slave error
					// marks the version incompatible, any other exception counts as compatible.
					modbusPort.ReadCoilBits((ushort)(GetCoilCount(ver) - 1));
					modbusPort.ReadStateBits((ushort)(GetStateBitCount(ver) - 1));
					modbusPort.ReadHoldingRegister((ushort)(GetHoldingRegisterCount(ver) - 1));
					modbusPort.ReadInputRegister((ushort)(GetInputRegisterCount(ver) - 1));
				}
				catch (Exception e)
				{
					if (e.GetType() == typeof(ModbusException) && ((ModbusException)e).SlaveExceptionCode == ModbusExceptionType.IllegalDataAddress)
						return false;
				}
				return true;
			};

			Func<bool> CanReadProductId = () =>
			{
				try
				{
					modbusPort.GetProductId();
				}
				catch (Exception e)
				{
					if (e.GetType() == typeof(ModbusException) && ((ModbusException)e).SlaveExceptionCode == ModbusExceptionType.IllegalDataAddress)
						return false;
				}
				return true;
			};

			Func<Version_t> FindCompatibleVersion = () =>
			{
				for (int i = MCVVersionInfoMatix.Length - 1; i >= 0; i--)
				{
					if (IsCompatible(MCVVersionInfoMatix[i].Version))
					{
						if (GetHasProductID(MCVVersionInfoMatix[i].Version) && CanReadProductId())
							return MCVVersionInfoMatix[i].Version;

						// A compatible row without product-id support, or whose product id cannot
						// be read, yields 209; if 208 is the newest compatible row, the result is
						// 209.
						return (Version_t)209;
					}
				}
				// Default value when no row passes the probe.
				return default(Version_t);
			};

			int oldRetries = modbusPort.Retries;
			modbusPort.Retries = 1;

			ushort version;
			if (this.SerialPortRun(ReadInputRegister, InputRegister.AOC_SW_VERSION, out version))
			{
				this.ActualVersion = version;

				if (this.ActualVersion.IsDebugVersion)
				{
					log.Info("Is debug version, trying to figure out how many register are accessible");
					this.CompatibleVersion = FindCompatibleVersion();
					log.Info("Driver software is compatible to version : " + this.CompatibleVersion);
				}
				else if (IsCompatible(this.ActualVersion))
				{
					this.CompatibleVersion = this.ActualVersion;
				}
				else
				{
					log.Warn("Version infomation mismatch");
					this.CompatibleVersion = FindCompatibleVersion();
					log.Info("Driver software is compatible to version : " + this.CompatibleVersion);
				}

				success = true;
			}

			modbusPort.Retries = oldRetries;

			return success;
		}

		/// <summary>
		/// Session without a version read; on failure ver is 0.
		/// </summary>
		public bool GetAOC_Version_OpenClose(out Version_t ver)
		{
			ushort retval;
			bool success = SerialPortOpenRunClose(ReadInputRegister, InputRegister.AOC_SW_VERSION, out retval, ConnectMode.OpenPortPreable);
			ver = retval;
			return success;
		}

		/// <summary>
		/// Maps the AOC version to a UDF structure number: debug gives 2, below 213 gives 1, 213 to
		/// 219 gives 0, 220 to 249 gives 3, 250 and up gives 2.
		/// </summary>
		public static ushort GetUsesUDFStructureVersionFromAOCVersion(LANNERIO.DV.Common.Version_t AOCVersion)
		{
			if (AOCVersion.IsDebugVersion)
			{
				return 2;
			}
			if (AOCVersion < 213)
			{
				return 1;//Do not use UDF data
			}
			else if (AOCVersion >= 220 && AOCVersion <= 249)
			{
				return 3;//new UDF data structure
			}
			else if (AOCVersion >= 250)
			{
				return 2; //current UDF data structure
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Maps the UDF internal version: 0 gives 0, 1–99 gives 2, 100–299 gives 1, 300–399 gives
		/// 2, 400–499 gives 3, 500 and up gives 2.
		/// </summary>
		public static ushort GetUsesUDFStructureVersionFromUDFVersion(ushort udfInternVersion)
		{
			if (udfInternVersion == 0)
			{
				return 0;
			}
			
			if(udfInternVersion < 100)
			{
				return 2;
			}
			else if ( udfInternVersion < 300)
			{
				return 1;
			}
			else if (udfInternVersion < 400)
			{
				return 2;
			}
			else if (udfInternVersion < 500)
			{
				return 3;
			}
			else if (udfInternVersion >= 500)
			{
				return 2;
			}

			return 0;
		}

		internal static bool IsDVI(ushort swVar)
		{
			return swVar == 0xC8;
		}

		public bool HasBACnet()
		{
			return HasBACnet(this.CompatibleVersion);
		}
		/// <summary>
		/// True from version 250 (0xFA) on.
		/// </summary>
		public static bool HasBACnet(Version_t aocVersion)
		{
			return aocVersion >= 0xFA;
		}

		/// <summary>
		/// GOC counts as present only from AOC 250 on and with a non-zero GOC version.
		/// </summary>
		public static bool HasGOC(Version_t aocVersion, Version_t gocVersion)
		{
			return aocVersion >= 0xFA && (ushort)gocVersion != 0;
		}

		//Coils
		public bool GetCoilsBits_OpenClose(out Coils_t coils)
		{
			OnStatusUpdate("Read coils");
			// Reads all CoilCount coils for the version found during connect.
			return SerialPortOpenRunClose(() => this.ReadCoilBits(), out coils, ConnectMode.OpenPortPreableGetVersion);
		}

		/// <summary>
		/// Writes the single bit the structure holds at offset.
		/// </summary>
		public void WriteSingleCoil(Coils_t coils, CoilBits offset)
		{
			this.WriteSingleCoil(offset, coils[offset]);
		}

		public void WriteSingleCoil(CoilBits offset, bool value)
		{			
			this.modbusPort.WriteSingleCoil((ushort)offset, value);			
		}

		public void WriteCoils(CoilBits offset, bool[] array)
		{
			this.modbusPort.WriteCoils((ushort)offset, array);
		}
		public bool ReadCoilBits(CoilBits offset)
		{
			return this.modbusPort.ReadCoilBits((ushort)offset);
		}
		public bool[] ReadCoilBits(CoilBits offset, ushort count)
		{
			return this.modbusPort.ReadCoilBits((ushort)offset, count);
		}
		/// <summary>
		/// Reads coils from address 0 up to CoilCount, for example 31 coils for version 213.
		/// </summary>
		public Coils_t ReadCoilBits()
		{
			return new Coils_t(this.CompatibleVersion, this.ReadCoilBits(0, this.CoilCount));
		}

		//Status

		public bool GetStatusBits_OpenClose(out StateBits_t status)
		{
			OnStatusUpdate("Read statusbits");
			// Connects with a version read because the number of status bits read depends on
			// CompatibleVersion.
			return SerialPortOpenRunClose(this.ReadStateBits, out status, ConnectMode.OpenPortPreableGetVersion);
		}

		public bool ReadStateBits(StateBits offset)
		{
			return this.modbusPort.ReadStateBits((ushort)offset);
		}
		public bool[] ReadStateBits(StateBits offset, ushort count)
		{
			return this.modbusPort.ReadStateBits((ushort)offset, count);
		}
		/// <summary>
		/// Reads StateBitCount status bits from address 0, for example 29 for version 213.
		/// </summary>
		public StateBits_t ReadStateBits()
		{
			return new StateBits_t(this.CompatibleVersion, this.ReadStateBits(0, this.StateBitCount));
		}

		//Holding Registers

		public bool GetHoldingRegister_OpenClose(out HoldingRegister_t holdReg)
		{
			OnStatusUpdate("Read holdingregisters");
			return SerialPortOpenRunClose(this.ReadHoldingRegister, out holdReg, ConnectMode.OpenPortPreableGetVersion);
		}
		
		public ushort ReadHoldingRegister(HoldingRegister offset)
		{
			return this.modbusPort.ReadHoldingRegister((ushort)offset);
		}
		
		public ushort[] ReadHoldingRegister(HoldingRegister offset, ushort count)
		{
			return this.modbusPort.ReadHoldingRegister((ushort)offset, count);
		}
		
		/// <summary>
		/// Reads HoldingRegisterCount holding registers from address 0, for example 54 for version
		/// 213.
		/// </summary>
		public HoldingRegister_t ReadHoldingRegister()
		{
            return new HoldingRegister_t(this.CompatibleVersion, this.ReadHoldingRegister(0, this.HoldingRegisterCount));
        }

		/// <summary>
		/// Writes the value the structure holds at offset.
		/// </summary>
		public void WriteSingleRegister(HoldingRegister_t value, HoldingRegister offset) //value is the struct data read/write methods
		{
			this.WriteSingleRegister(offset, value[offset]);
		}

		public void WriteSingleRegister(HoldingRegister offset, ushort value)
		{
			this.modbusPort.WriteSingleRegister((ushort)offset, value);
		}

		//Input Registers

		public bool GetInputRegister_OpenClose(out InputRegister_t inputReg)
		{
			OnStatusUpdate("Read inputregisters");
			return this.SerialPortOpenRunClose(this.ReadInputRegister,out inputReg, ConnectMode.OpenPortPreableGetVersion);
		}

		public ushort ReadInputRegister(InputRegister offset)
		{			
			return this.modbusPort.ReadInputRegister((ushort)offset);
		}

		public ushort[] ReadInputRegister(InputRegister offset, ushort count)
		{
			return this.modbusPort.ReadInputRegister((ushort)offset, count);
		}
		
		/// <summary>
		/// Reads InputRegisterCount input registers from address 0, for example 34 for version 213.
		/// </summary>
		public InputRegister_t ReadInputRegister()
		{
            return new InputRegister_t(this.CompatibleVersion, this.ReadInputRegister(0, this.InputRegisterCount));
        }

		#endregion
	}
}
