using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using log4net;
using LANNERIO.DV.Common;
using LANNERIO.MCV;
using LANNERIO.ModBus;

namespace MCV_PC_Tool
{
	public partial class MainForm
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(MainForm));

		/// <summary>
		/// The drive's register images, shared by the background worker and the tabs. They start
		/// empty, so the tabs can be filled before the first read.
		/// </summary>
		private InputRegister_t inputRegister = new InputRegister_t();
		private StateBits_t stateBits = new StateBits_t();
		private ProductID productID = new ProductID();
		private HoldingRegister_t holdingRegister = new HoldingRegister_t();
		private Coils_t coilsBits = new Coils_t();
		private VariantConfigInfo_t[] motorVarianter = new VariantConfigInfo_t[0];
		private VariantConfigInfo_t[] fanVarianter = new VariantConfigInfo_t[0];
		/// <summary>
		/// Null until a log is read from the drive or opened from a file.
		/// </summary>
		private LogData logData;
		private Config_t ControllerMotorFanUserConfig = new Config_t();
		private BindingList<UInt16> ConfigGeneratorMotorTypeList = new BindingList<UInt16>();

		/// <summary>
		/// The per-user settings folder holding ToolConfig.xml (app.config puts the log file
		/// there too), with the platform's separator.
		/// </summary>
		private readonly string settingsFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + AppsettingsPath.Replace('\\', Path.DirectorySeparatorChar);

		public MainForm()
		{
			// The settings exist before the controls, so value-change events raised while the
			// controls are made find them.
			AccessLevel = (AccessLevel_t)getAppsetting_int("AccessLevel", (int)AccessLevel_t.DEFAULT);
			config = LoadToolConfig();
			productionConfig = MCV_Production_Config_t.GetDefault();
			SetupEventDisable = true;
			InitializeComponent();
			SetupEventDisable = false;
			NumericUpDownTakeTextOnLeave(this);
			SetupEventHandler(null, EventArgs.Empty);
			// The default production config differs from the controls' defaults only here.
			SetNumericUpDownWithAutoLimit(numericUpDownProductionModbusAfterProgramming, productionConfig.ModbusIdAfterProgramming);

			tabPageConfigureInit();
			tabPageMotor_FanConfigInit();
			tabPageComputeConfigGeneratorInit();
			tabPageAboutInit();
			ConfigureApplyAccessLevel();
			FirmwareConfigApplyAccessLevel();
			LogApplyAccessLevel();
			Motor_FanConfigApplyAccessLevel();
			ConfigGeneratorApplyAccessLevel();
		}

		private void MainFormLoad(object sender, EventArgs e)
		{
			// The first tab is shown without a SelectedIndexChanged, so its read starts here.
			TabControlMainSelectedIndexChanged(tabControlMain, e);
		}

		/// <summary>
		/// Showing the Info, Configure or Firmware/Config tab reads it from the drive. The Setup
		/// tab's timer follows the serial ports while that tab is shown.
		/// </summary>
		private void TabControlMainSelectedIndexChanged(object sender, EventArgs e)
		{
			TabPage tabPage = tabControlMain.SelectedTab;
			timerSetup.Enabled = tabPageSetup.Equals(tabPage);
			if (tabPageInfo.Equals(tabPage) || tabPageConfigure.Equals(tabPage) || tabPageFirmware_Config.Equals(tabPage))
			{
				ButtonStartBackgroundWorkerClick(tabPage, e);
			}
		}

		#region Tool settings

		/// <summary>
		/// Reads ToolConfig.xml. Without one the first serial port is taken, at the drive's default
		/// Modbus settings.
		/// </summary>
		private MCV_Tool_Config_t LoadToolConfig()
		{
			string fileName = settingsFolder + Default_ToolConfigFileName;
			if (File.Exists(fileName))
			{
				try
				{
					using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
					{
						return (MCV_Tool_Config_t)new XmlSerializer(typeof(MCV_Tool_Config_t)).Deserialize(stream);
					}
				}
				catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
				{
					log.Error(ex);
				}
			}
			MCV_Tool_Config_t toolConfig = new MCV_Tool_Config_t();
			string[] portNames = SerialPort.GetPortNames();
			Array.Sort(portNames);
			toolConfig.Port.ComPort = portNames.Length > 0 ? portNames[0] : "";
			toolConfig.Port.BaudRate = ModBusPortConfig.OJDefault.BaudRate;
			toolConfig.Port.parity = ModBusPortConfig.OJDefault.Parity;
			toolConfig.Port.stopBits = ModBusPortConfig.OJDefault.StopBits;
			toolConfig.Port.ModBusID = ModBusPortConfig.OJDefault.ModBusSlaveAddress;
			return toolConfig;
		}

		private void SaveToolConfig()
		{
			try
			{
				Directory.CreateDirectory(settingsFolder);
				using (FileStream stream = new FileStream(settingsFolder + Default_ToolConfigFileName, FileMode.Create, FileAccess.Write))
				{
					new XmlSerializer(typeof(MCV_Tool_Config_t)).Serialize(stream, config);
				}
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				toolStripStatusLabelStatus.ForeColor = Color.Red;
				toolStripStatusLabelStatus.Text = "Error: " + ex.Message;
				log.Error(ex);
			}
		}

		#endregion

		#region Setup tab

		/// <summary>
		/// Fills the Setup tab and takes the user's changes. With no sender (start-up) all lists
		/// are filled; the timer refreshes the serial ports; Get and Set of the device settings
		/// show the registers read back. Changes of the PC port go to config.Port and
		/// ToolConfig.xml, changes of the device settings to holdingRegister and coilsBits, which
		/// the Set button sends.
		/// </summary>
		private void SetupEventHandler(object sender, EventArgs e)
		{
			if (SetupEventDisable)
			{
				return;
			}
			SetupEventDisable = true;
			try
			{
				if (sender == null)
				{
					object[] baudRates = HoldingRegister_t.BaudRateList().OrderBy(b => b).Cast<object>().ToArray();
					object[] parities = { Parity.None, Parity.Odd, Parity.Even };
					object[] stopBits = { StopBits.One, StopBits.Two };
					comboBoxSetupSerialBaudRate.Items.AddRange(baudRates);
					comboBoxSetupSerialParity.Items.AddRange(parities);
					comboBoxSetupSerialStopBits.Items.AddRange(stopBits);
					comboBoxSetupDeviceSerialBaudrate.Items.AddRange(baudRates);
					comboBoxSetupDeviceComParity.Items.AddRange(parities);
					comboBoxSetupDeviceComStopBits.Items.AddRange(stopBits);
					comboBoxSetupActiveProtocols.Items.AddRange(Enum.GetValues(typeof(Coils_t.Protocol_t)).Cast<object>().ToArray());
					SetupUpdateComPorts();
					comboBoxSetupSerialBaudRate.SelectedItem = config.Port.BaudRate;
					comboBoxSetupSerialParity.SelectedItem = config.Port.parity;
					comboBoxSetupSerialStopBits.SelectedItem = config.Port.stopBits;
					SetNumericUpDownWithAutoLimit(numericUpDownSetupSerialPortModBusId, config.Port.ModBusID);
				}
				else if (timerSetup.Equals(sender))
				{
					SetupUpdateComPorts();
					// The Modbus ID found by the search is written into the control as text, which
					// the control takes as its value only when read (on Mono not always: then the
					// text is taken here, unless the user is typing in the control).
					if (!numericUpDownSetupSerialPortModBusId.ContainsFocus && Decimal.TryParse(numericUpDownSetupSerialPortModBusId.Text, out decimal shownId)
						&& shownId >= numericUpDownSetupSerialPortModBusId.Minimum && shownId <= numericUpDownSetupSerialPortModBusId.Maximum)
					{
						numericUpDownSetupSerialPortModBusId.Value = shownId;
					}
					if (config.Port.ModBusID != (byte)numericUpDownSetupSerialPortModBusId.Value)
					{
						config.Port.ModBusID = (byte)numericUpDownSetupSerialPortModBusId.Value;
						SaveToolConfig();
					}
				}
				else if (buttonSetupDeviceComGet.Equals(sender) || buttonSetupDeviceComSet.Equals(sender))
				{
					comboBoxSetupDeviceSerialBaudrate.SelectedItem = holdingRegister.Baudrate;
					comboBoxSetupDeviceComParity.SelectedItem = holdingRegister.Parity;
					comboBoxSetupDeviceComStopBits.SelectedItem = holdingRegister.StopBit;
					comboBoxSetupActiveProtocols.SelectedItem = coilsBits.ActiveProtocol;
					SetNumericUpDownWithAutoLimit(numericUpDownSetupDeviceComModbusID, holdingRegister[HoldingRegister.ModbusID]);
					SetNumericUpDownWithAutoLimit(numericUpDownSetupBACnetMAC, holdingRegister[HoldingRegister.BACnetMAC]);
					SetNumericUpDownWithAutoLimit(numericUpDownSetupBACnetMaxMaster, holdingRegister[HoldingRegister.BACnetMaxMaster]);
					SetNumericUpDownWithAutoLimit(numericUpDownSetupBACnetDeviceObjectID, holdingRegister.BACnetDeviceObjectInstance);
				}
				else if (comboBoxSetupSerialComPort.Equals(sender) || comboBoxSetupSerialBaudRate.Equals(sender) || comboBoxSetupSerialParity.Equals(sender)
					|| comboBoxSetupSerialStopBits.Equals(sender) || numericUpDownSetupSerialPortModBusId.Equals(sender))
				{
					if (comboBoxSetupSerialComPort.Equals(sender))
					{
						config.Port.ComPort = (string)comboBoxSetupSerialComPort.SelectedItem;
					}
					else if (comboBoxSetupSerialBaudRate.Equals(sender))
					{
						config.Port.BaudRate = (int)comboBoxSetupSerialBaudRate.SelectedItem;
					}
					else if (comboBoxSetupSerialParity.Equals(sender))
					{
						config.Port.parity = (Parity)comboBoxSetupSerialParity.SelectedItem;
					}
					else if (comboBoxSetupSerialStopBits.Equals(sender))
					{
						config.Port.stopBits = (StopBits)comboBoxSetupSerialStopBits.SelectedItem;
					}
					else
					{
						config.Port.ModBusID = (byte)numericUpDownSetupSerialPortModBusId.Value;
					}
					SaveToolConfig();
				}
				else if (comboBoxSetupDeviceSerialBaudrate.Equals(sender))
				{
					holdingRegister.Baudrate = (int)comboBoxSetupDeviceSerialBaudrate.SelectedItem;
				}
				else if (comboBoxSetupDeviceComParity.Equals(sender))
				{
					holdingRegister.Parity = (Parity)comboBoxSetupDeviceComParity.SelectedItem;
				}
				else if (comboBoxSetupDeviceComStopBits.Equals(sender))
				{
					holdingRegister.StopBit = (StopBits)comboBoxSetupDeviceComStopBits.SelectedItem;
				}
				else if (comboBoxSetupActiveProtocols.Equals(sender))
				{
					coilsBits[CoilBits.BACNET_ENABLE] = (Coils_t.Protocol_t)comboBoxSetupActiveProtocols.SelectedItem == Coils_t.Protocol_t.BACnet_only;
				}
				else if (numericUpDownSetupDeviceComModbusID.Equals(sender))
				{
					holdingRegister[HoldingRegister.ModbusID] = (ushort)numericUpDownSetupDeviceComModbusID.Value;
				}
				else if (numericUpDownSetupBACnetMAC.Equals(sender))
				{
					holdingRegister[HoldingRegister.BACnetMAC] = (ushort)numericUpDownSetupBACnetMAC.Value;
				}
				else if (numericUpDownSetupBACnetMaxMaster.Equals(sender))
				{
					holdingRegister[HoldingRegister.BACnetMaxMaster] = (ushort)numericUpDownSetupBACnetMaxMaster.Value;
				}
				else if (numericUpDownSetupBACnetDeviceObjectID.Equals(sender))
				{
					holdingRegister.BACnetDeviceObjectInstance = (int)numericUpDownSetupBACnetDeviceObjectID.Value;
				}
				else
				{
					ReportUnknownSenderError(sender);
				}
			}
			finally
			{
				SetupEventDisable = false;
			}
		}

		/// <summary>
		/// Lists the serial ports, keeping the configured one even while it is unplugged, and
		/// selects the configured one. The list is rebuilt only when it changed.
		/// </summary>
		private void SetupUpdateComPorts()
		{
			string[] portNames = SerialPort.GetPortNames();
			if (!String.IsNullOrEmpty(config.Port.ComPort) && !portNames.Contains(config.Port.ComPort))
			{
				portNames = portNames.Concat(new[] { config.Port.ComPort }).ToArray();
			}
			Array.Sort(portNames);
			if (!portNames.SequenceEqual(comboBoxSetupSerialComPort.Items.Cast<string>()))
			{
				comboBoxSetupSerialComPort.Items.Clear();
				comboBoxSetupSerialComPort.Items.AddRange(portNames);
				comboBoxSetupSerialComPort.SelectedItem = config.Port.ComPort;
			}
		}

		#endregion

		#region Info tab

		private void tabPageInfoUpdate()
		{
			textBoxInfoMCVType.Text = inputRegister[InputRegister.DRIVE_TYPE].ToString();
			textBoxInfoSW_Variant.Text = inputRegister[InputRegister.AOC_SW_VARIANT].ToString();
			textBoxInfoAOC_SW_Version.Text = inputRegister.AOC_SW_Version.ToString();
			textBoxInfoAOC_BootSW_Version.Text = inputRegister.AOC_BootVersion.ToString();
			textBoxInfoMOC_SW_Version.Text = inputRegister.MOC_SW_Version.ToString();
			textBoxInfoMOC_BootVersion.Text = inputRegister.MOC_BootVersion.ToString();
			textBoxInfoGOC_SW_Version.Text = inputRegister.GOC_SW_Version.ToString();
			textBoxInfoGOC_BootSW_Version.Text = ((Version_t)inputRegister[InputRegister.GOC_BOOT_VERSION]).ToString();
			textBoxInfoIOMVersion.Text = inputRegister.IOM_SW_Version.ToString();
			textBoxInfoHMISoftwareVersion.Text = ((Version_t)inputRegister[InputRegister.HMI_SOFTWARE_VERSION]).ToString();
			textBoxInfoBACnetSoftwareVersion.Text = ((Version_t)inputRegister[InputRegister.BACNET_VERSION]).ToString();
			textBoxInfoControllerConfigVariant.Text = inputRegister.ControllerConfigVariant.ToString();
			textBoxInfoControllerConfigVersion.Text = inputRegister.ControllerConfigVersion.ToString();
			textBoxInfoMotorConfigVariant.Text = inputRegister.MotorConfigVariant.ToString();
			textBoxInfoMotorConfigVersion.Text = inputRegister.MotorConfigVersion.ToString();
			textBoxInfoFanConfigVariant.Text = inputRegister.FanConfigVariant.ToString();
			textBoxInfoFanConfigVersion.Text = inputRegister.FanConfigVersion.ToString();
			textBoxInfoGridConfigVariant.Text = inputRegister.GridConfigVariant.ToString();
			textBoxInfoGridConfigVersion.Text = inputRegister.GridConfigVersion.ToString();
			textBoxInfoUserConfigVariant.Text = inputRegister.UserConfigVariant.ToString();
			textBoxInfoUserConfigVersion.Text = inputRegister.UserConfigVersion.ToString();
			textBoxInfoAlarm.Text = stateBits.ToString();

			// The product id controls write back into productID through their change events.
			textBoxInfoProductId.Text = String.Format("{0}-{1} {2:00}/{3:00}", productID.ProductionOrderNumber, productID.SerialNumberOfBatch, productID.ProductionWeek, productID.ProductionYear);
			textBoxInfoProductIDName.Text = productID.ProductName;
			SetNumericUpDownWithAutoLimit(numericUpDownInfoProductIdProductOrderNumber, productID.ProductionOrderNumber);
			SetNumericUpDownWithAutoLimit(numericUpDownInfoProductIdSerialOfBatch, productID.SerialNumberOfBatch);
			SetNumericUpDownWithAutoLimit(numericUpDownInfoProductIdWeek, productID.ProductionWeek);
			SetNumericUpDownWithAutoLimit(numericUpDownInfoProductIdYear, productID.ProductionYear);
		}

		#endregion

		#region Configure tab

		/// <summary>
		/// Shows the motor type of the drive type entered; Set Drive Type sends it.
		/// </summary>
		private void NumericUpDownConfigureDriveTypeValueChanged(object sender, EventArgs e)
		{
			textBoxConfigureMotorType.Text = HoldingRegister_t.DriveTypeToString(HoldingRegister_t.GetDriveType((ushort)numericUpDownConfigureDriveType.Value));
			ConfigureUpdateVisibility(sender, e);
		}

		/// <summary>
		/// Shows speeds in RPM or Hz as the drive type read says, the dual speed settings while a
		/// digital input selects dual speed, and enables the settings the firmware read has, with
		/// the version limits tabPageConfigureUpdate uses.
		/// </summary>
		private void ConfigureUpdateVisibility(object sender, EventArgs e)
		{
			NumericUpDownConfigure_RPMHZ(numericUpDownConfigureRPMMax, labelConfigureMaxRPM);
			NumericUpDownConfigure_RPMHZ(numericUpDownConfigureRPMMin, labelConfigureMinRPM);
			NumericUpDownConfigure_RPMHZ(numericUpDownConfigureDualSpeedMax, labelConfigureDualSpeedHigh);
			NumericUpDownConfigure_RPMHZ(numericUpDownConfigureDualSpeedMin, labelConfigureDualSpeedLow);
			NumericUpDownConfigure_RPMHZ(numericUpDownConfigureJumpingFreq1High, labelConfigureJumpingFrequency1High);
			NumericUpDownConfigure_RPMHZ(numericUpDownConfigureJumpingFreq1Low, labelConfigureJumpingFrequency1Low);
			NumericUpDownConfigure_RPMHZ(numericUpDownConfigureJumpingFreq2High, labelConfigureJumpingFrequency2High);
			NumericUpDownConfigure_RPMHZ(numericUpDownConfigureJumpingFreq2Low, labelConfigureJumpingFrequency2Low);
			NumericUpDownConfigure_RPMHZ(numericUpDownConfigureJumpingFreq3High, labelConfigureJumpingFrequency3High);
			NumericUpDownConfigure_RPMHZ(numericUpDownConfigureJumpingFreq3Low, labelConfigureJumpingFrequency3Low);
			numericUpDownConfigureBoostIOut.Enabled = holdingRegister.Version >= 210 && holdingRegister.IsACMotor();
			groupBoxConfigureDualSpeed.Visible = holdingRegister.Version >= 213 && holdingRegister.IsDualSpeedActive();
			groupBoxConfigureJumpingFrequency.Enabled = holdingRegister.Version >= 213;
			comboBoxConfigureStartVoltage.Enabled = coilsBits.Version >= 203;
			radioButtonConfigure3PhasePowersupplyEnabled.Enabled = coilsBits.Version >= 203;
			radioButtonConfigure3PhasePowersupplyDisabled.Enabled = coilsBits.Version >= 203;
			checkBoxConfigureVeryHighFrequency.Enabled = coilsBits.Version >= 205;
		}

		#endregion

		#region Helpers

		/// <summary>
		/// A file list in one text box, the names separated by ';'.
		/// </summary>
		private string StringArrayToString(string[] strings)
		{
			return strings == null ? "" : String.Join(";", strings);
		}

		private string[] StringToStringArray(string text)
		{
			return text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Widens the control's limits when the value lies outside them, then sets it.
		/// </summary>
		private void SetNumericUpDownWithAutoLimit(NumericUpDown numericUpDown, decimal value)
		{
			if (value > numericUpDown.Maximum)
			{
				numericUpDown.Maximum = value;
			}
			if (value < numericUpDown.Minimum)
			{
				numericUpDown.Minimum = value;
			}
			numericUpDown.Value = value;
		}

		/// <summary>
		/// Leaving a number field takes its text as its Value, within Minimum..Maximum, as .NET's
		/// validation does: Mono 6.8 drops a one-key entry after a value set by code.
		/// </summary>
		private void NumericUpDownTakeTextOnLeave(Control parent)
		{
			foreach (Control control in parent.Controls)
			{
				NumericUpDown numericUpDown = control as NumericUpDown;
				if (numericUpDown != null)
				{
					numericUpDown.Leave += (s, e) =>
					{
						if (Decimal.TryParse(numericUpDown.Text, out decimal typed))
						{
							numericUpDown.Value = Math.Max(numericUpDown.Minimum, Math.Min(numericUpDown.Maximum, typed));
						}
					};
				}
				NumericUpDownTakeTextOnLeave(control);
			}
		}

		private string GetAccessLevelName(AccessLevel_t accessLevel)
		{
			return accessLevel.ToString().Replace('_', ' ');
		}

		private void ReportUnknownSenderError(object sender)
		{
			log.Error("Unknown event sender : " + sender);
			MessageBox.Show("Unknown event sender : " + sender);
		}

		#endregion
	}
}
