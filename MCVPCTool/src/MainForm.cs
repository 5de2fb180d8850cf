/*
 * Declares the state of the tool's main window: constants for its settings folder, registry key,
 * default file names and file-dialog filters; working state for the setup, operate, production,
 * config-edit and config-generator areas; and references to the window's controls. All of it is
 * instance or const data of this partial form class, so every method of the form reads and writes
 * the same copies. Several boolean flags are named for turning off event handling, and two of them
 * start true rather than false. The operate plot array is sized by OperateGraphCount, which
 * matches the eight pairs of graph-axis radio buttons declared among the controls. The three
 * BackgroundWorker fields run their DoWork off the UI thread, while the two Windows Forms timers
 * raise Tick on it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Microsoft.Win32;
using NPlot;
using LANNERIO;
using LANNERIO.Forms;
using LANNERIO.MCV;
using Appender = log4net.Appender;
using File = System.IO.File;

namespace MCV_PC_Tool
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// The leading and trailing backslashes let this sit between a folder path without a
        /// trailing separator and a file name by plain concatenation. For example, folder +
        /// AppsettingsPath + Default_ToolConfigFileName ends in "\LANNERIO Electronics\LANNERIO
        /// Drives PC Tool\ToolConfig.xml". Passed as the second argument to Path.Combine it counts
        /// as rooted, and the folder before it is dropped.
        /// </summary>
        private const string AppsettingsPath = "\\LANNERIO Electronics\\LANNERIO Drives PC Tool\\";
        /// <summary>
        /// A bare file name with no folder part. Path.Combine(folder, Default_ToolConfigFileName)
        /// inserts the separator itself, while plain string concatenation relies on the text before
        /// it already ending in a backslash, as AppsettingsPath does.
        /// </summary>
        private const string Default_ToolConfigFileName = "ToolConfig.xml";
        /// <summary>
        /// Also a bare name: used on its own as a path it is relative and resolves against the
        /// process's current working directory, so where the log lands depends on the folder it is
        /// joined to.
        /// </summary>
        private const string Default_LoggingFileName = "MCV_Download.log";

        /// <summary>
        /// The five extension constants keep the leading dot and carry no wildcard, so they are not
        /// FileDialog.Filter strings themselves; each matches the pattern of one filter below (.mcf
        /// motor, .fcf fan, .gcf grid, .ccf controller, .udf user data).
        /// </summary>
        private const string fileDialogFilterMotor = ".mcf";
        private const string fileDialogFilterFan = ".fcf";
        private const string fileDialogFilterGrid = ".gcf";
        private const string fileDialogFilterController = ".ccf";
        /// <summary>
        /// Only .udf and .ccf get bare-extension constants; the legacy user data and legacy
        /// controller config filters both use *.bin, so a .bin file's extension alone does not say
        /// which of the two kinds it is.
        /// </summary>
        private const string fileDialogFilterUser = ".udf";

        /// <summary>
        /// Each filter follows the FileDialog.Filter format of display text, pipe, pattern. Entries
        /// are offered together by joining them with another pipe, e.g. fileDialogFilterUserData +
        /// "|" + fileDialogFilterUserDataLegacy gives two choices, and FilterIndex then counts
        /// those choices from 1, not 0.
        /// </summary>
        private const string fileDialogFilterMotorConfig = "Motor config file *.mcf|*.mcf";
        private const string fileDialogFilterFanConfig = "Fan Config File *.fcf|*.fcf";
        private const string fileDialogFilterGridConfig = "Grid Config File *.gcf|*.gcf";
        private const string fileDialogFilterUserData = "User Data File *.udf|*.udf";
        private const string fileDialogFilterUserDataLegacy = "Legacy User Data File *.bin|*.bin";
        private const string fileDialogFilterControllerConfig = "Controller Config file *.ccf|*.ccf";
        private const string fileDialogFilterControllerConfigLegacy = "Legacy Controller Config File *.bin|*.bin";
        /// <summary>
        /// Two patterns inside one entry, separated by a semicolon, so files ending in .s and in
        /// .srec both show under this single choice.
        /// </summary>
        private const string fileDialogFilterSRecord = "S-Record File *.s;*.srec|*.s;*.srec";
        private const string fileDialogFilterIntelHEX = "Intel HEX *.hex|*.hex";
        /// <summary>
        /// Controller log files have a filter here but no bare-extension constant among the five
        /// above.
        /// </summary>
        private const string fileDialogFilterControllerLog = "Controller Log File *.clf|*.clf";
        private const string fileDialogFilterConfigDescriptor = "Config descriptor *.xml | *.xml";
        private const string fileDialogFilterXML = "Extensible Markup Language *.xml|*.xml";
        private const string fileDialogFilterCSV = "Comma separated values *.csv|*.csv";
        private const string fileDialogFilterTXT = "Text file *.txt|*.txt";

        /// <summary>
        /// Declared without an initializer, so until a method assigns it this holds its type's
        /// default value (null if MCV_Tool_Config_t is a class); productionConfig on the next line
        /// is in the same state.
        /// </summary>
        private LANNERIO.MCV.MCV_Tool_Config_t config;
        private LANNERIO.MCV.MCV_Production_Config_t productionConfig;
        /// <summary>
        /// A ushort holds 0 to 65535. Reading it from a NumericUpDown, whose Value is a decimal,
        /// needs an explicit cast, and a decimal-to-ushort cast throws OverflowException for
        /// anything outside that range whatever the checked or unchecked context.
        /// </summary>
        private ushort productIDPassword;

        /// <summary>
        /// A verbatim string, so the single backslashes are literal; the full hive name at the
        /// front is the keyName form that Registry.GetValue and Registry.SetValue accept.
        /// HKEY_CURRENT_USER keeps values per Windows user, and the subkey repeats
        /// AppsettingsPath's folder names, so key and settings folder carry matching names.
        /// </summary>
        private const string registryPath = @"HKEY_CURRENT_USER\Software\LANNERIO Electronics\LANNERIO Drives PC Tool\";

        #region Setupt Tab

        /// <summary>
        /// Starts false. Code that checks a flag like this must see it cleared again after every
        /// path that sets it, including an exception, or the events it guards stay ignored.
        /// </summary>
        private bool SetupEventDisable = false;

        #endregion

        #region Operate Tab

        /// <summary>
        /// Starts false; the blink fields below carry the timing for an alarm indication on the
        /// operate tab.
        /// </summary>
        private bool operateAlarmActive = false;
        /// <summary>
        /// Current on/off phase of the blink; it starts false and only changes when code toggles
        /// it.
        /// </summary>
        private bool operateAlarmBlinkState = false;
        /// <summary>
        /// DateTime.MinValue lies before any real clock reading, so a test such as DateTime.Now
        /// &gt;= operateAlarmBlinkStateNextShift is true the first time it runs and the first
        /// toggle is not delayed.
        /// </summary>
        private DateTime operateAlarmBlinkStateNextShift = DateTime.MinValue;
        /// <summary>
        /// Also MinValue: Now minus this is roughly two thousand years, so any "has the save
        /// interval passed" comparison against it succeeds on the very first sample.
        /// </summary>
        private DateTime operateLogLastSaveToFile = DateTime.MinValue;
        /// <summary>
        /// Starts false, like the flag below; the two guard different things by name, the RPM set
        /// event alone versus RPM set and the ON/OFF update together.
        /// </summary>
        private bool operateDisableRPMSetEvent = false;
        private bool operateDisableRPMSetAndON_OFF_Update = false;
        /// <summary>
        /// Created with the form, so it is not null unless reassigned; the type argument fixes
        /// every stored sample to OperateData_t with its time stamp.
        /// </summary>
        private TimeStampDataCollection<OperateData_t> OperatingDataCollection = new TimeStampDataCollection<OperateData_t>();

        /// <summary>
        /// One line plot per graph. OperateGraphCount is also the number of quantities with a pair
        /// of _graphYAxis_1/_graphYAxis_2 radio buttons: motor voltage, DC bus voltage, motor
        /// current, power in, input voltage, temperature, RPM and DC bus ripple.
        /// </summary>
        private OperateLinePlotStruct[] operateLinePlot = new OperateLinePlotStruct[OperateGraphCount];
        /// <summary>
        /// A single NPlot Legend, created with the form, against the eight line plots held in
        /// operateLinePlot.
        /// </summary>
        private Legend operateLinePlotLegend = new NPlot.Legend();
        /// <summary>
        /// Starts false; the operate tab also declares checkBoxOperateLogToFile and
        /// textBoxOperateLogFilename further down.
        /// </summary>
        private bool Operate_LogToFileEnabled = false;
        /// <summary>
        /// A const is fixed at compile time, which is why operateLinePlot above can use it as an
        /// array length even though it is declared later. Eight equals the count of _graphYAxis_1
        /// radio buttons and of _graphYAxis_2 radio buttons; changing it alone leaves those counts
        /// unequal.
        /// </summary>
        private const int OperateGraphCount = 8;

        #endregion

        #region Production

        /// <summary>
        /// No initializer, so false until assigned.
        /// </summary>
        private bool updatePRCSet;

        #endregion

        #region ConfigEdit


        /// <summary>
        /// Starts false, unlike ConfigEdit_DoNotHandleValueChange on the next line.
        /// </summary>
        private bool ConfigEdit_LoadingConfigDiscriptor = false;
        /// <summary>
        /// Starts true, so any handler that tests it sees handling turned off from construction
        /// until some method sets it false.
        /// </summary>
        private bool ConfigEdit_DoNotHandleValueChange = true;

        #endregion

        #region ConfigGenerator

        /// <summary>
        /// Four distinct Config_t objects, one for each of motor and fan crossed with PM and AC, so
        /// filling or editing one leaves the other three unchanged.
        /// </summary>
        private Config_t configConfigGeneratorMotor_PM = new Config_t();
        private Config_t configConfigGeneratorMotor_AC = new Config_t();
        private Config_t configConfigGeneratorFan_PM = new Config_t();
        private Config_t configConfigGeneratorFan_AC = new Config_t();
        /// <summary>
        /// One calculator per motor kind, matching the _PM and _AC button sets declared among the
        /// controls.
        /// </summary>
        private ConfigCalc_PM configGenerator_mfccs_PM = new ConfigCalc_PM();
        private ConfigCalc_AC configGenerator_mfccs_AC = new ConfigCalc_AC();

        /// <summary>
        /// Custom numeric format: at least one integer digit and up to five decimals, rounded, with
        /// trailing zeros dropped. 0.1234567 gives "0.12346", 2.5 gives "2.5", 3.0 gives "3" and
        /// 0.000004 gives "0"; the decimal separator comes from the culture the formatting call
        /// uses.
        /// </summary>
        private const string ConfigGeneratorStringFormat = "0.#####";

        /// <summary>
        /// Starts true, so the trackbar value-changed handling it names is off from construction
        /// until cleared.
        /// </summary>
        private bool ConfigGenerator_TrackBarDoNotHandelValueChangedEvent = true;

        #endregion


        /// <summary>
        /// readonly, so it can only be assigned in a constructor or its initializer; after
        /// construction the access level cannot change for this form instance.
        /// </summary>
        private readonly AccessLevel_t AccessLevel;
        /// <summary>
        /// Starts null; any use before a chooser is assigned meets a null reference.
        /// </summary>
        private ConfigGeneratorPowersizeChooser powerSizeChooser = null;

        #region Help/Info/About


        #endregion

        #region Class Extentions

        #endregion

        /// <summary>
        /// IContainer is the Windows Forms holder for non-control components whose lifetime is tied
        /// to the form's disposal.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Production row for grid config files: a text box for the chosen path, a select button
        /// and a check box; the GOC software row below has the same three parts.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxProductionGridConfigFiles;
        private System.Windows.Forms.Button buttonProductionWriteGridConfigSelect;
        private System.Windows.Forms.CheckBox checkBoxProductionWriteGridConfig;
        private System.Windows.Forms.CheckBox checkBoxProductionWriteGOC_SW;
        private System.Windows.Forms.TextBox textBoxProductionGOC_SW_File;
        private System.Windows.Forms.Button buttonProductionWriteGOC_SW_Select;
        /// <summary>
        /// Info-tab read-outs of the grid config version and variant, with their two labels after
        /// them.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxInfoGridConfigVersion;
        private System.Windows.Forms.TextBox textBoxInfoGridConfigVariant;
        private System.Windows.Forms.Label labelInfoGridConfigVersion;
        private System.Windows.Forms.Label labelInfoGridConfigVariant;
        /// <summary>
        /// Firmware-tab grid config section: a download button, a file box with select button, and
        /// a file-version box beside a drive-version box, laid out in a table panel inside a group
        /// box.
        /// </summary>
        private System.Windows.Forms.Button buttonFirmwareGridDownload;
        private System.Windows.Forms.Label labelFirmwareGCFDeviceVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareGCFDriveVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareGCFFileVersion;
        private System.Windows.Forms.Label labelFirmwareGCFFileVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareGridFile;
        private System.Windows.Forms.Button buttonFirmwareGridSelectFile;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelFirmwareGridConfig;
        private System.Windows.Forms.GroupBox groupBoxFirmwareGrid;
        /// <summary>
        /// Fetches the grid config into the motor/fan config editor, next to the motor, fan,
        /// controller and user config buttons declared further down.
        /// </summary>
        private System.Windows.Forms.Button buttonMotorFanConfigGetGridConfig;
        /// <summary>
        /// FlashLed comes from LANNERIO.Forms; its label follows on the next line.
        /// </summary>
        private LANNERIO.Forms.FlashLed flashLedOperateHMIManualOverrideActive;
        private System.Windows.Forms.Label labelOperateHMIManualOverrideActive;
        /// <summary>
        /// The DC bus ripple pair of axis radio buttons, the eighth quantity with a
        /// _graphYAxis_1/_graphYAxis_2 choice, plus its value box and label.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButtonOperateDCBusRipple_graphYAxis_2;
        private System.Windows.Forms.RadioButton radioButtonOperateDCBusRipple_graphYAxis_1;
        private System.Windows.Forms.TextBox textBoxOperate_VDCBusRipple;
        private System.Windows.Forms.Label labelOperate_V_DC_Bus_Ripple;
        /// <summary>
        /// Table panels for the alternative communication get/set row, baud rate and Modbus
        /// settings; the group box on 178 holds the alternative Modbus part.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSetupAlternativeCommunicationGetSet;
        private System.Windows.Forms.Label label70;
        /// <summary>
        /// Firmware-tab GOC section with the same layout as the grid section: file box, file
        /// version, drive version, download and select buttons.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelFirmwareGOC;
        private System.Windows.Forms.TextBox textBoxFirmwareGOCFile;
        private System.Windows.Forms.TextBox textBoxFirmwareGOCFileVersion;
        /// <summary>
        /// Info-tab GOC software and boot software version labels and boxes.
        /// </summary>
        private System.Windows.Forms.Label labelInfoGOC_BootSW_Version;
        private System.Windows.Forms.Label labelInfoGOC_SW_Version;
        private System.Windows.Forms.TextBox textBoxInfoGOC_SW_Version;
        private System.Windows.Forms.TextBox textBoxInfoGOC_BootSW_Version;
        private System.Windows.Forms.Label labelFirmwareGOCFileVersion;
        private System.Windows.Forms.Label labelFirmwareGOCDriveVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareGOCDriveVersion;
        private System.Windows.Forms.Button buttonFirmwareGOCDownload;
        private System.Windows.Forms.Button buttonFirmwareGOCSelectFile;
        private System.Windows.Forms.GroupBox groupBoxFirmwareGOC;
        /// <summary>
        /// Second IOM analog input selection on the configure tab.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxConfigureIOM_AnalogInput2;
        private System.Windows.Forms.Label labelConfigureIOMAnalogInput2;
        /// <summary>
        /// BACnet settings: max master, MAC and device object ID numeric boxes, in a table panel
        /// inside a group box.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownSetupBACnetMaxMaster;
        private System.Windows.Forms.Label labelSetupBACnetMaxMaster;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSetupBACnet;
        private System.Windows.Forms.GroupBox groupBoxSetupBACnet;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSetupAlternativeCommunicationBaudrate;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSetupAlternativeModbus;
        private System.Windows.Forms.GroupBox groupBoxSetupModbusAlternative;
        private System.Windows.Forms.NumericUpDown numericUpDownSetupBACnetMAC;
        private System.Windows.Forms.NumericUpDown numericUpDownSetupBACnetDeviceObjectID;
        /// <summary>
        /// Chooses the active protocols on the setup tab.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxSetupActiveProtocols;
        /// <summary>
        /// Info-tab version boxes for BACnet and HMI software, with their labels.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxInfoBACnetSoftwareVersion;
        private System.Windows.Forms.TextBox textBoxInfoHMISoftwareVersion;
        private System.Windows.Forms.Label labelInfoHMISoftwareVersion;
        private System.Windows.Forms.Label labelInfoBACnetSoftwareVersion;
        /// <summary>
        /// Each firmware row pairs a file-version box with a drive-version box: USF, FCF, MCF, CCF,
        /// HMI and AOC here, MOC, GCF and GOC elsewhere, so the version in a file can be compared
        /// with the one in the drive side by side.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxFirmwareUSFDriveVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareUSFFileVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareFCFDriveVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareFCFFileVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareMCFDriveVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareMCFFileVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareCCFDriveVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareCCFFileVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareHMIDriveVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareHMIFileVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareAOCDriveVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareAOCFileVersion;
        /// <summary>
        /// Labels and table panels for the same firmware rows, one table panel per row.
        /// </summary>
        private System.Windows.Forms.Label labelFirmwareUSFFileVersion;
        private System.Windows.Forms.Label labelFirmwareUSFDeviceVersion;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelFirmwareUserConfig;
        private System.Windows.Forms.Label labelFirmwareFCFFileVersion;
        private System.Windows.Forms.Label labelFirmwareFCFDeviceVersion;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelFirmwareFanConfig;
        private System.Windows.Forms.Label labelFirmwareMCFFileVersion;
        private System.Windows.Forms.Label labelFirmwareMCFDeviceVersion;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelFirmwareMotorConfig;
        private System.Windows.Forms.Label labelFirmwareCCFFileVersion;
        private System.Windows.Forms.Label labelFirmwareCCFDeviceVersion;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelFirmwareControllerConfig;
        private System.Windows.Forms.Label labelFirmwareHMIFileVersion;
        private System.Windows.Forms.Label labelFirmwareHMIDeviceVersion;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelFirmareHMI;
        private System.Windows.Forms.Label labelFirmwareAOCFileVersion;
        private System.Windows.Forms.Label labelFirmwareAOCDeviceVersion;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelFirmwareAOC;
        /// <summary>
        /// A single firmware update button, separate from the per-section download buttons.
        /// </summary>
        private System.Windows.Forms.Button buttonFirmwareUpdate;
        /// <summary>
        /// MOC row of the firmware tab, same file-version and drive-version pair.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxFirmwareMOCDriveVersion;
        private System.Windows.Forms.TextBox textBoxFirmwareMOCFileVersion;
        private System.Windows.Forms.Label labelFirmwareMOCDeviceVersion;
        private System.Windows.Forms.Label labelFirmwareMOCFileVersion;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelFirmwareMOC;
        private System.Windows.Forms.Label label61;
        /// <summary>
        /// Config-generator D-current values for the motor: maximum, merging percentage, minimum
        /// and start.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotorMaximumDCurrent;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotorMergingPercentage;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotorMinimumDCurrent;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotorStartDCurrent;
        private System.Windows.Forms.Label label60;
        private System.Windows.Forms.Label label59;
        private System.Windows.Forms.Label label58;
        /// <summary>
        /// The AC button set mirrors the PM one (new, auto gain, send to drive, save, get from
        /// drive, open), matching the separate AC config objects and calculator.
        /// </summary>
        private System.Windows.Forms.Button buttonConfigGeneratorNewConfig_AC;
        private System.Windows.Forms.Button buttonConfigGeneratorAutoGain_AC;
        private System.Windows.Forms.Button buttonConfigGeneratorSendConfigToDrive_AC;
        private System.Windows.Forms.Button buttonConfigGeneratorSave_AC;
        private System.Windows.Forms.Button buttonConfigGeneratorGetConfigFromDrive_AC;
        private System.Windows.Forms.Button buttonConfigGeneratorOpen_AC;
        /// <summary>
        /// AC motor parameters: R_s, R_r, L_s, L_r and L_m, the usual stator, rotor and magnetising
        /// symbols of an induction machine model, against R, L_d and L_q on the PM side.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotor_L_m;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotor_L_r;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotor_L_s;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotor_R_r;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotor_R_s;
        private System.Windows.Forms.Label label57;
        private System.Windows.Forms.Label label51;
        private System.Windows.Forms.Label label47;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.Label label43;
        /// <summary>
        /// Jumping frequency settings: three low/high pairs of numeric boxes with their labels, in
        /// a table panel inside a group box.
        /// </summary>
        private System.Windows.Forms.Label labelConfigureJumpingFrequency1Low;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelConfigureJumpFrequency_DualSpeed;
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureJumpingFreq3High;
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureJumpingFreq3Low;
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureJumpingFreq2High;
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureJumpingFreq2Low;
        private System.Windows.Forms.Label labelConfigureJumpingFrequency3High;
        private System.Windows.Forms.Label labelConfigureJumpingFrequency3Low;
        private System.Windows.Forms.Label labelConfigureJumpingFrequency2High;
        private System.Windows.Forms.Label labelConfigureJumpingFrequency2Low;
        private System.Windows.Forms.Label labelConfigureJumpingFrequency1High;
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureJumpingFreq1Low;
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureJumpingFreq1High;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelConfigureJumpingFrequency;
        private System.Windows.Forms.GroupBox groupBoxConfigureJumpingFrequency;
        /// <summary>
        /// Dual speed minimum and maximum numeric boxes with their labels.
        /// </summary>
        private System.Windows.Forms.Label labelConfigureDualSpeedHigh;
        private System.Windows.Forms.Label labelConfigureDualSpeedLow;
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureDualSpeedMin;
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureDualSpeedMax;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel26;
        private System.Windows.Forms.GroupBox groupBoxConfigureDualSpeed;
        private System.Windows.Forms.Button buttonFirmwareHMISelectFile;
        private System.Windows.Forms.TextBox textBoxFirmwareHMIFile;
        private System.Windows.Forms.Button buttonFirmwareHMIDownload;
        private System.Windows.Forms.GroupBox groupBoxFirmwareHMI;
        /// <summary>
        /// Selects the motor type in the config generator.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxConfigGeneratorMotorType;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label labelMotorFanConfigConfigVersion;
        /// <summary>
        /// Config version number edited together with the config descriptor on the motor/fan config
        /// tab.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownMotorFanConfigConfigVersion;
        /// <summary>
        /// Descriptor buttons: open and replace, and insert line, beside the plain open and save
        /// buttons further down.
        /// </summary>
        private System.Windows.Forms.Button buttonMotorFanConfigDescriptorOpenAndReplace;
        private System.Windows.Forms.Button buttonMotorFanConfigDescriptorInsertLine;
        /// <summary>
        /// Fire mode indication on the operate tab: a label and a FlashLed.
        /// </summary>
        private System.Windows.Forms.Label labelOperateFiremodeActive;
        private LANNERIO.Forms.FlashLed flashLedOperateFireModeActive;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel24;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label label4;
        /// <summary>
        /// Constant D current value, its write button and group box on the operate tab.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownOperateConstantDCurrent;
        private System.Windows.Forms.Button buttonOperateConstantDCurrentWrite;
        private System.Windows.Forms.GroupBox groupBoxOperateConstantDCurrent;
        /// <summary>
        /// Start voltage selection among the basic hardware settings.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxConfigureStartVoltage;
        /// <summary>
        /// Production option with a numeric value paired to a check box, the value applying after
        /// programming by its name.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxProductionModbusAfterProgramming;
        private System.Windows.Forms.NumericUpDown numericUpDownProductionModbusAfterProgramming;
        /// <summary>
        /// Basic hardware check boxes for very high frequency and allowing field weakening, plus
        /// combo boxes for analog start and rotation direction.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxConfigureVeryHighFrequency;
        private System.Windows.Forms.CheckBox checkBoxConfigureAllowFieldWeakening;
        private System.Windows.Forms.ComboBox comboBoxConfigureAnalogStart;
        private System.Windows.Forms.ComboBox comboBoxConfigureRotationDirection;
        /// <summary>
        /// One ToolTip component serves any number of controls; each control's text is set on the
        /// component, not on the control.
        /// </summary>
        private System.Windows.Forms.ToolTip toolTipInfo;
        private System.Windows.Forms.ComboBox comboBoxConfigureSpeedControlleMode;
        /// <summary>
        /// Product ID entry on the info tab: password, week, year, product order number and serial
        /// of batch as NumericUpDowns, whose Value is a decimal, plus a name box and a set button.
        /// </summary>
        private System.Windows.Forms.Label labelInfoProductIDPassword;
        private System.Windows.Forms.NumericUpDown numericUpDownInfoProductIDPassword;
        private System.Windows.Forms.Button buttonInfoProductIdSet;
        private System.Windows.Forms.NumericUpDown numericUpDownInfoProductIdSerialOfBatch;
        private System.Windows.Forms.NumericUpDown numericUpDownInfoProductIdProductOrderNumber;
        private System.Windows.Forms.NumericUpDown numericUpDownInfoProductIdYear;
        private System.Windows.Forms.NumericUpDown numericUpDownInfoProductIdWeek;
        private System.Windows.Forms.TextBox textBoxInfoProductIDName;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel39;
        /// <summary>
        /// Boost output current value and its label.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureBoostIOut;
        private System.Windows.Forms.Label labelConfigureBoostIout;
        /// <summary>
        /// Read-out of the product ID inside the product code group box.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxInfoProductId;
        private System.Windows.Forms.GroupBox groupBoxInfoProductCode;
        private System.Windows.Forms.Label label46;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotorMaxCurrent;
        /// <summary>
        /// Status-strip label for the pull rate, beside the status label and progress bar declared
        /// near the end.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelPullRate;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel38;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel37;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel36;
        /// <summary>
        /// Starts a new PM config in the config generator.
        /// </summary>
        private System.Windows.Forms.Button buttonConfigGeneratorNewConfig_PM;
        private System.Windows.Forms.Label labelSetupBACnetDeviceObjectID;
        private System.Windows.Forms.Label labelSetupBACnetMAC;
        /// <summary>
        /// IOM digital inputs 3 and 4, each a combo box with its label.
        /// </summary>
        private System.Windows.Forms.Label labelConfigureDigitalInput4IOM;
        private System.Windows.Forms.Label labelConfigureDigitalInput3IOM;
        private System.Windows.Forms.ComboBox comboBoxConfigureDigitalInput4IOM;
        private System.Windows.Forms.ComboBox comboBoxConfigureDigitalInput3IOM;
        /// <summary>
        /// Thermistor threshold value, with the IOM option combo boxes and digital I/O combo boxes
        /// after it.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureThermistorThreshhold;
        private System.Windows.Forms.ComboBox comboBoxConfigureIOM_Option2;
        private System.Windows.Forms.ComboBox comboBoxConfigureIOM_Option1;
        private System.Windows.Forms.ComboBox comboBoxConfigureDigitalOutput1;
        private System.Windows.Forms.ComboBox comboBoxConfigureDigitalInput2;
        private System.Windows.Forms.ComboBox comboBoxConfigureDigitalInput1;
        /// <summary>
        /// Enabled/Disabled radio-button pair. Radio buttons are mutually exclusive only among
        /// siblings in the same parent container, so each pair must keep its own parent, as the
        /// table panel declared next to each pair provides.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButtonConfigure3PhasePowersupplyEnabled;
        private System.Windows.Forms.RadioButton radioButtonConfigure3PhasePowersupplyDisabled;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel31;
        private System.Windows.Forms.RadioButton radioButtonConfigureInversAnalogControlEnabled;
        private System.Windows.Forms.RadioButton radioButtonConfigureInversAnalogControlDisabled;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel29;
        private System.Windows.Forms.Label labelConfigureThermistorThreshhold;
        private System.Windows.Forms.Label labelConfigureIOM_Option2;
        private System.Windows.Forms.Label labelConfigureIOM_Option1;
        private System.Windows.Forms.Label label56;
        private System.Windows.Forms.Label label55;
        private System.Windows.Forms.Label label52;
        /// <summary>
        /// Labels for the basic hardware settings, shown in the table panel and group box that
        /// follow.
        /// </summary>
        private System.Windows.Forms.Label labelConfigureBasicHWVeryHighFrequency;
        private System.Windows.Forms.Label labelConfigureBasicHWStartVoltage;
        private System.Windows.Forms.Label labelConfigureBasicHW3x230V_Supply;
        private System.Windows.Forms.Label labelConfigureAllowFieldWeakening;
        private System.Windows.Forms.Label labelConfigureInversAnalogControl;
        private System.Windows.Forms.Label labelConfigureAnalogStart;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
        private System.Windows.Forms.GroupBox groupBoxConfigureBasicHWSettings;
        /// <summary>
        /// Info-tab user config version and variant.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxInfoUserConfigVariant;
        private System.Windows.Forms.TextBox textBoxInfoUserConfigVersion;
        private System.Windows.Forms.Label labelInfoUserConfigVariant;
        private System.Windows.Forms.Label labelInfoUserConfigVersion;
        /// <summary>
        /// NPlot surface for the operate graphs, the plot side of operateLinePlot and
        /// operateLinePlotLegend.
        /// </summary>
        private NPlot.Windows.PlotSurface2D operatePlotSurface2D1;
        /// <summary>
        /// Log-to-file file name box and check box on the operate tab.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxOperateLogFilename;
        private System.Windows.Forms.CheckBox checkBoxOperateLogToFile;
        /// <summary>
        /// The seven _graphYAxis_1 radio buttons declared here, with the DC bus ripple one earlier,
        /// make eight, the same as OperateGraphCount.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButtonOperateMotorVoltage_graphYAxis_1;
        private System.Windows.Forms.RadioButton radioButtonOperateDC_Bus_Voltage_graphYAxis_1;
        private System.Windows.Forms.RadioButton radioButtonOperateMotorCurrent_graphYAxis_1;
        private System.Windows.Forms.RadioButton radioButtonOperatePowerIn_graphYAxis_1;
        private System.Windows.Forms.RadioButton radioButtonOperateInputVoltage_graphYAxis_1;
        private System.Windows.Forms.RadioButton radioButtonOperateTemp_graphYAxis_1;
        private System.Windows.Forms.RadioButton radioButtonOperateMotorRPM_graphYAxis_1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel12;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.Label label34;
        /// <summary>
        /// Operate-tab read-outs of total operation time and total power consumption.
        /// </summary>
        private System.Windows.Forms.Label labelOperateTotalOperationTime;
        private System.Windows.Forms.Label labelOperateTotalPowerConsumption;
        private System.Windows.Forms.TextBox textBoxOperateTotalOperationtime;
        private System.Windows.Forms.TextBox textBoxOperateTotalPowerConsumption;
        /// <summary>
        /// The matching seven _graphYAxis_2 buttons; each must share a container with its _1
        /// partner for the two to exclude each other.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButtonOperateMotorVoltage_graphYAxis_2;
        private System.Windows.Forms.RadioButton radioButtonOperateDC_Bus_Voltage_graphYAxis_2;
        private System.Windows.Forms.RadioButton radioButtonOperateMotorCurrent_graphYAxis_2;
        private System.Windows.Forms.RadioButton radioButtonOperatePowerIn_graphYAxis_2;
        private System.Windows.Forms.RadioButton radioButtonOperateInputVoltage_graphYAxis_2;
        private System.Windows.Forms.RadioButton radioButtonOperateTemp_graphYAxis_2;
        private System.Windows.Forms.RadioButton radioButtonOperateMotorRPM_graphYAxis_2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel27;
        /// <summary>
        /// Log tab buttons to get the log and to clear the total power consumption, with its
        /// read-out.
        /// </summary>
        private System.Windows.Forms.Button buttonLogGet;
        private System.Windows.Forms.Button buttonLogClearTotalPowerConsumption;
        private System.Windows.Forms.TextBox textBoxLogTotalPowerConsumption;
        private System.Windows.Forms.Label label33;
        /// <summary>
        /// Version and variant boxes for the generated motor and fan configs.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotorVariant;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotorVersion;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorFanVariant;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorFanVersion;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelConfigureFanVariant;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelConfigureMotorVariant;
        /// <summary>
        /// Read-out of the motor type on the configure tab.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxConfigureMotorType;
        private System.Windows.Forms.Label label16;
        /// <summary>
        /// Operate-tab RPM output read-out.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxOperateRPMOut;
        private System.Windows.Forms.Label label25;
        /// <summary>
        /// Motor data in the config generator: max shaft power, nominal fan RPM, and back EMF
        /// constant in Vrms per 1000 rpm; the V per rad/s form is a separate box further down.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotorMaxShaftPower;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.SplitContainer splitContainerAbout;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorFanNorminalRPM;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotorBackEMFConstantVrms1000Rpm;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel25;
        /// <summary>
        /// Alignment and alignment-braking PI gains, Kp and Ki, for the q and d current
        /// controllers.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxConfigGeneratorIReg_Ki_q_align_brake;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorIReg_Kp_q_align_brake;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorIReg_Ki_q_align;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorIReg_Kp_q_align;
        private System.Windows.Forms.Label label66;
        private System.Windows.Forms.Label label67;
        private System.Windows.Forms.Label label68;
        private System.Windows.Forms.Label label69;
        private System.Windows.Forms.Label label62;
        private System.Windows.Forms.Label label63;
        private System.Windows.Forms.Label label64;
        private System.Windows.Forms.Label label65;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorIReg_Ki_d_align;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorIReg_Kp_d_align;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorIReg_Ki_d_align_brake;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorIReg_Kp_d_align_brake;
        /// <summary>
        /// Operate read-outs of DC bus voltage and motor RMS voltage.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxOperateV_DC_Bus;
        private System.Windows.Forms.TextBox textBoxOperateVMotorRMS;
        private System.Windows.Forms.Label labelOperateV_DC_Bus;
        private System.Windows.Forms.Label labelOperateV_Motor;
        /// <summary>
        /// d and q current-controller PI gains, each set with a TrackBar, whose Value is an int
        /// within its Minimum and Maximum.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxConfigGeneratorIReg_Kp_d;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorIReg_Ki_d;
        private System.Windows.Forms.TrackBar trackBarConfigGeneratorIRegGain_d;
        private System.Windows.Forms.TrackBar trackBarConfigGeneratorIRegGain_q;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorIReg_Kp_q;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorIReg_Ki_q;
        /// <summary>
        /// Speed-controller PI gains and fan nominal load and inertia in the config generator.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxConfigGeneratorSpeedReg_Ki;
        private System.Windows.Forms.Label label54;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorSpeedReg_Kp;
        private System.Windows.Forms.Label label53;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel23;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorFanNorminalLoad;
        private System.Windows.Forms.Label label49;
        private System.Windows.Forms.Label label50;
        private System.Windows.Forms.GroupBox groupBoxConfigGeneratorSpeedController;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorFanInertia;
        private System.Windows.Forms.Label label48;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel22;
        /// <summary>
        /// The config generator uses the DataVisualization Chart control for its speed and current
        /// regulator responses, a different charting library from the NPlot surface on the operate
        /// tab.
        /// </summary>
        private System.Windows.Forms.DataVisualization.Charting.Chart chartConfigGeneratorSpeedRegulatorResponse;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabControl tabControlConfigGeneratorChart;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel4;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        private System.Windows.Forms.GroupBox groupBoxConfigGeneratorFan;
        /// <summary>
        /// Info-tab IOM version.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxInfoIOMVersion;
        private System.Windows.Forms.Label labelInfoIOMVersion;
        /// <summary>
        /// Configure-tab values named exp set, frequency at U max, U min Hz and max output current,
        /// with their labels.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureExpSet;
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureFreqUMax;
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureUMinHz;
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureMaxIOut;
        private System.Windows.Forms.Label labelConfigureExpSet;
        private System.Windows.Forms.Label labelConfigureUminHz;
        private System.Windows.Forms.Label labelConfigureMaxIout;
        private System.Windows.Forms.Label labelConfigureFreqUmax;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel21;
        private System.Windows.Forms.Label label44;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel20;
        /// <summary>
        /// Group boxes for the Iq and Id current controllers in the config generator.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBoxConfigGeneratorCurrentControllerIq;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotor_L_d;
        private System.Windows.Forms.Label label40;
        private System.Windows.Forms.Label label38;
        /// <summary>
        /// PM button set of the config generator: open, save, send to drive, get from drive.
        /// </summary>
        private System.Windows.Forms.Button buttonConfigGeneratorOpen_PM;
        private System.Windows.Forms.Button buttonConfigGeneratorSave_PM;
        private System.Windows.Forms.Button buttonConfigGeneratorSendConfigToDrive_PM;
        private System.Windows.Forms.Button buttonConfigGeneratorGetConfigFromDrive_PM;
        /// <summary>
        /// PM motor data: torque constant, inertia, back EMF in V per rad/s, max RPM, pole pairs
        /// and L_d.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotorTorqueConstant;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotorInertia;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotorBackEMFConstantVpRadS;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotorRPMMax;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotorPolePair;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.DataVisualization.Charting.Chart chartConfigGeneratorIRegResponse;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel19;
        private System.Windows.Forms.GroupBox groupBoxConfigGeneratorCurrentControllerId;
        private System.Windows.Forms.Button buttonConfigGeneratorAutoGain_PM;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotor_L_q;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.TextBox textBoxConfigGeneratorMotorR;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelConfigGeneratorMotor;
        private System.Windows.Forms.GroupBox groupBoxConfigGeneratorMotor;
        private System.Windows.Forms.TabPage tabPageConfigGenerator;
        /// <summary>
        /// Device-side communication settings read with Get and written with Set: Modbus ID, serial
        /// baud rate, parity and stop bits, separate from the PC-side serial port settings declared
        /// later.
        /// </summary>
        private System.Windows.Forms.Button buttonSetupDeviceComGet;
        private System.Windows.Forms.Button buttonSetupDeviceComSet;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.ComboBox comboBoxSetupDeviceComStopBits;
        private System.Windows.Forms.ComboBox comboBoxSetupDeviceComParity;
        private System.Windows.Forms.ComboBox comboBoxSetupDeviceSerialBaudrate;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label labelSetupDeviceSerialBaudrate;
        private System.Windows.Forms.NumericUpDown numericUpDownSetupDeviceComModbusID;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSetupAlternativeCommunication;
        private System.Windows.Forms.GroupBox groupBoxSetupDeviceMBusSettings;
        private System.Windows.Forms.TextBox textBoxMotorFanConfigFileName;
        /// <summary>
        /// Columns of the log max-data grid: name, unit, value, time.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn LogMaxName;
        private System.Windows.Forms.DataGridViewTextBoxColumn LogMaxUnit;
        private System.Windows.Forms.DataGridViewTextBoxColumn LogMaxValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn LogMaxTime;
        /// <summary>
        /// Columns of the log alarm grid: name, alarm type, duration, time.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn LogAlarmName;
        private System.Windows.Forms.DataGridViewTextBoxColumn LogAlarmAlarmType;
        private System.Windows.Forms.DataGridViewTextBoxColumn LogAlarmDuration;
        private System.Windows.Forms.DataGridViewTextBoxColumn LogAlarmTime;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel14;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel11;
        /// <summary>
        /// A Windows Forms Timer raises Tick on the UI thread, so its handler can touch controls
        /// directly but also blocks the UI while it runs.
        /// </summary>
        private System.Windows.Forms.Timer timerSetup;
        /// <summary>
        /// Log tab save, export and open buttons with operation time, ripple count and fire mode
        /// count read-outs.
        /// </summary>
        private System.Windows.Forms.Button buttonLogSave;
        private System.Windows.Forms.TextBox textBoxLogOperationTime;
        private System.Windows.Forms.Button buttonLogExport;
        /// <summary>
        /// Grid for the alarm log; the max-data grid follows.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridViewLogAlarm;
        private System.Windows.Forms.TextBox textBoxLogRippleCount;
        private System.Windows.Forms.TextBox textBoxLogFireModeCount;
        private System.Windows.Forms.DataGridView dataGridViewLogMaxData;
        /// <summary>
        /// Nine device stress boxes, numbered 1 to 9.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxLogDeviceStress9;
        private System.Windows.Forms.TextBox textBoxLogDeviceStress6;
        private System.Windows.Forms.TextBox textBoxLogDeviceStress3;
        private System.Windows.Forms.TextBox textBoxLogDeviceStress8;
        private System.Windows.Forms.TextBox textBoxLogDeviceStress5;
        private System.Windows.Forms.TextBox textBoxLogDeviceStress2;
        private System.Windows.Forms.TextBox textBoxLogDeviceStress7;
        private System.Windows.Forms.TextBox textBoxLogDeviceStress4;
        private System.Windows.Forms.TextBox textBoxLogDeviceStress1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel7;
        private System.Windows.Forms.GroupBox groupBoxConfigureDriveType;
        private System.Windows.Forms.GroupBox groupBoxAlarmStress;
        private System.Windows.Forms.Label labelConfigureDriveType;
        /// <summary>
        /// Drive type numeric value and its set button.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureDriveType;
        private System.Windows.Forms.Button buttonConfigureSetDriveType;
        /// <summary>
        /// Alarm stress labels for the bands named in each label and a VerticalLabel from
        /// LANNERIO.Forms.
        /// </summary>
        private System.Windows.Forms.Label labelAlarm75;
        private System.Windows.Forms.Label labelAlarm50_75;
        private System.Windows.Forms.Label labelAlarm25_50;
        private System.Windows.Forms.Label labelAlarm40_60;
        private System.Windows.Forms.Label labelAlarm60_80;
        private System.Windows.Forms.Label labelAlarm80;
        private LANNERIO.Forms.VerticalLabel verticalLabelAlarmPERset;
        private System.Windows.Forms.Label labelAlarmTemp;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel17;
        /// <summary>
        /// Production open and save buttons.
        /// </summary>
        private System.Windows.Forms.Button buttonProductionSave;
        private System.Windows.Forms.Button buttonProductionOpen;
        /// <summary>
        /// Firmware user config section: select, file box and download.
        /// </summary>
        private System.Windows.Forms.Button buttonFirmwareUserSelectFile;
        private System.Windows.Forms.TextBox textBoxFirmwareUserFile;
        private System.Windows.Forms.Button buttonFirmwareUserDownload;
        private System.Windows.Forms.GroupBox groupBoxFirmwareUser;
        /// <summary>
        /// Alarm text read-out on the info tab.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxInfoAlarm;
        private System.Windows.Forms.GroupBox groupBoxInfoAlarmText;
        private System.Windows.Forms.Label labelOperateRPM;
        /// <summary>
        /// Buttons to fetch the user and controller configs into the config editor.
        /// </summary>
        private System.Windows.Forms.Button buttonMotorFanConfigGetUserConfig;
        private System.Windows.Forms.Button buttonMotorFanConfigGetControllerConfig;
        /// <summary>
        /// Alarm text on the operate tab.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxOperateAlarm;
        /// <summary>
        /// Reads the configure-tab values from the drive; buttonConfigureSet further down writes
        /// them.
        /// </summary>
        private System.Windows.Forms.Button buttonConfigureGet;
        /// <summary>
        /// Chooses the config type in the motor/fan config editor.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxMotorFanConfigConfigType;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelFirmware;
        /// <summary>
        /// Firmware controller config section: select, file box and download.
        /// </summary>
        private System.Windows.Forms.Button buttonFirmwareControllerSelectFile;
        private System.Windows.Forms.TextBox textBoxFirmwareControllerFile;
        private System.Windows.Forms.Button buttonFirmwareControllerDownload;
        private System.Windows.Forms.GroupBox groupBoxFirmwareControllerConfig;
        private System.Windows.Forms.Panel panelAboutLogo;
        /// <summary>
        /// Opens a config descriptor for the editor grid.
        /// </summary>
        private System.Windows.Forms.Button buttonMotorFanConfigDescriptorOpen;
        /// <summary>
        /// Columns of the config editor grid: offset, bit, name, data type, resolution, unit,
        /// description, min, max, value and default value.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnDefault_Value;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMax;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMin;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnDescription;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnUnit;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnResolution;
        /// <summary>
        /// The only combo-box column of the grid; a cell value not among its items makes
        /// DataGridView raise DataError.
        /// </summary>
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnDataType;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnBit;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnOffset;
        /// <summary>
        /// Descriptor save, config send and save, and the config editor grid itself.
        /// </summary>
        private System.Windows.Forms.Button buttonMotorFanConfigDescriptorSave;
        private System.Windows.Forms.DataGridView dataGridViewMotorFanConfig;
        private System.Windows.Forms.Button buttonMotorFanConfigSendConfig;
        private System.Windows.Forms.Button buttonMotorFanConfigSaveConfig;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel16;
        /// <summary>
        /// Buttons to get the fan and motor configs and to open a config file.
        /// </summary>
        private System.Windows.Forms.Button buttonMotorFanConfigGetFanConfig;
        private System.Windows.Forms.Button buttonMotorFanConfigGetMotorConfig;
        private System.Windows.Forms.Button buttonMotorFanConfigOpenConfig;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel15;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// Operate-tab RPM set value beside the RPM trackbar declared later.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownOperateRPMSet;
        /// <summary>
        /// The only public field of the class, so code outside the form can reach the tab-page icon
        /// list.
        /// </summary>
        public System.Windows.Forms.ImageList imageListTabPageIcons;
        /// <summary>
        /// Configure-tab buttons to save, delete one and delete all motor and fan variants.
        /// </summary>
        private System.Windows.Forms.Button buttonConfigureFanVariantSave;
        private System.Windows.Forms.Button buttonConfigureMotorVariantSave;
        private System.Windows.Forms.Button buttonConfigureFanVariantDeleteAll;
        private System.Windows.Forms.Button buttonConfigureMotorVariantDeleteAll;
        private System.Windows.Forms.Button buttonConfigureFanVariantDelete;
        private System.Windows.Forms.Button buttonConfigureMotorVariantDelete;
        private System.Windows.Forms.Button buttonLogClear;
        private System.Windows.Forms.Label labelConfigureFanVariant;
        private System.Windows.Forms.Label labelConfigureMotorVariant;
        /// <summary>
        /// Firmware AOC, MOC, motor config and fan config sections: select, file box and download
        /// each.
        /// </summary>
        private System.Windows.Forms.Button buttonFirmwareAOCSelectFile;
        private System.Windows.Forms.TextBox textBoxFirmwareAOCFile;
        private System.Windows.Forms.Button buttonFirmwareAOCDownload;
        private System.Windows.Forms.GroupBox groupBoxFirmwareAOC;
        private System.Windows.Forms.Button buttonFirmwareMOCSelectFile;
        private System.Windows.Forms.TextBox textBoxFirmwareMOCFile;
        private System.Windows.Forms.Button buttonFirmwareMOCDownload;
        private System.Windows.Forms.GroupBox groupBoxFirmwareMOC;
        private System.Windows.Forms.Button buttonFirmwareMotorSelectFile;
        private System.Windows.Forms.TextBox textBoxFirmwareMotorFile;
        private System.Windows.Forms.Button buttonFirmwareMotorDownload;
        private System.Windows.Forms.GroupBox groupBoxFirmwareMotorConfig;
        private System.Windows.Forms.Button buttonFirmwareFanSelectFile;
        private System.Windows.Forms.TextBox textBoxFirmwareFanFile;
        private System.Windows.Forms.Button buttonFirmwareFanDownload;
        private System.Windows.Forms.GroupBox groupBoxFirmwareFan;
        /// <summary>
        /// Log file open button and fire mode count label.
        /// </summary>
        private System.Windows.Forms.Button buttonLogFileOpen;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label labelLogFiremodeCount;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel9;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel8;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel13;
        /// <summary>
        /// Writes the configure-tab values to the drive.
        /// </summary>
        private System.Windows.Forms.Button buttonConfigureSet;
        /// <summary>
        /// Ramp times down and up and RPM max and min of the controller config.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureRampTimeDown;
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureRampTimeUp;
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureRPMMax;
        private System.Windows.Forms.NumericUpDown numericUpDownConfigureRPMMin;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label labelConfigureMaxRPM;
        private System.Windows.Forms.Label labelConfigureMinRPM;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelConfigureControllerConfig;
        private System.Windows.Forms.GroupBox groupBoxConfigure;
        /// <summary>
        /// Switch frequency selection.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxConfigureSwitchFrequency;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSetupSearchModbusID;
        private System.Windows.Forms.GroupBox groupBoxSetupModbusId;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSetupSerialPort;
        private System.Windows.Forms.GroupBox groupBoxSetupSerialport;
        /// <summary>
        /// Production check boxes to set default motor and fan variants, with the numeric variants
        /// declared later.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxProductionSetDefaultFanVariant;
        private System.Windows.Forms.CheckBox checkBoxProductionSetDefaultMotorVariant;
        private System.Windows.Forms.Label labelLogOperationTime;
        /// <summary>
        /// Resets the alarm from the operate tab.
        /// </summary>
        private System.Windows.Forms.Button buttonOperateResetAlarm;
        /// <summary>
        /// Motor and fan variant selection.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxConfigureMotorVariant;
        private System.Windows.Forms.ComboBox comboBoxConfigureFanVariant;
        /// <summary>
        /// Operate read-outs of output current, power in, input voltage and temperature.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxOperateCurrentOut;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox textBoxOperatePowerIn;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox textBoxOperateInputVoltage;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox textBoxOperateTemp;
        private System.Windows.Forms.Label labelOperateTemp;
        /// <summary>
        /// Main tab pages for the config editor, firmware, log and configure areas.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageMotor_Fan_ControllerConfig;
        private System.Windows.Forms.TabPage tabPageFirmware_Config;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel6;
        private System.Windows.Forms.TabPage tabPageLog;
        private System.Windows.Forms.TabPage tabPageConfigure;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        /// <summary>
        /// Setup tab: cancel and search Modbus ID buttons.
        /// </summary>
        private System.Windows.Forms.Button buttonSetupCancel;
        private System.Windows.Forms.Button buttonSetupSearchModbusId;
        /// <summary>
        /// PC-side serial port settings: baud rate, stop bits, parity.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxSetupSerialBaudRate;
        private System.Windows.Forms.ComboBox comboBoxSetupSerialStopBits;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBoxSetupSerialParity;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Operate timer; like timerSetup it ticks on the UI thread.
        /// </summary>
        private System.Windows.Forms.Timer timerOperate;
        private System.Windows.Forms.GroupBox groupBoxOperatePecSet;
        /// <summary>
        /// Operate-tab RPM trackbar; its Value is an int while numericUpDownOperateRPMSet holds a
        /// decimal.
        /// </summary>
        private System.Windows.Forms.TrackBar trackBarOperateRPMSet;
        /// <summary>
        /// DoWork runs on a thread-pool thread and must not touch controls; ProgressChanged and
        /// RunWorkerCompleted are raised on the UI thread when RunWorkerAsync was called from it.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorkerOperate;
        private System.Windows.Forms.Button buttonOperateStartStop;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOperateTop;
        private System.Windows.Forms.TabPage tabPageOperate;
        /// <summary>
        /// Production motor and fan variant values.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownProductionMotorVariant;
        private System.Windows.Forms.NumericUpDown numericUpDownProductionFanVariant;
        private System.Windows.Forms.GroupBox groupBoxInfoVersion;
        /// <summary>
        /// Production programming worker, with the same threading rules as the operate worker.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorkerProgram;
        /// <summary>
        /// Production cancel and start buttons.
        /// </summary>
        private System.Windows.Forms.Button buttonProductionProgramCancel;
        private System.Windows.Forms.Button buttonProductionProgramStart;
        /// <summary>
        /// Production rows for MOC, AOC, user config, fan config, motor config and controller
        /// config: file box, select button and check box each.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxProductionMOC_SW_File;
        private System.Windows.Forms.TextBox textBoxProductionAOC_SW_File;
        private System.Windows.Forms.Button buttonProductionWriteMOC_SW_Select;
        private System.Windows.Forms.Button buttonProductionWriteAOC_SW_Select;
        private System.Windows.Forms.CheckBox checkBoxProductionWriteMOC_SW;
        private System.Windows.Forms.CheckBox checkBoxProductionWriteAOC_SW;
        private System.Windows.Forms.TextBox textBoxProductionUserConfigFile;
        private System.Windows.Forms.Button buttonProductionWriteUserConfigSelect;
        private System.Windows.Forms.CheckBox checkBoxProductionWriteUserConfig;
        private System.Windows.Forms.TextBox textBoxProductionFanConfigFiles;
        private System.Windows.Forms.Button buttonProductionWriteFanConfigSelect;
        private System.Windows.Forms.CheckBox checkBoxProductionWriteFanConfig;
        private System.Windows.Forms.TextBox textBoxProductionMotorConfigFiles;
        private System.Windows.Forms.Button buttonProductionWriteMotorConfigSelect;
        private System.Windows.Forms.CheckBox checkBoxProductionWriteMotorConfig;
        private System.Windows.Forms.TextBox textBoxProductionControllerConfigFile;
        private System.Windows.Forms.Button buttonProductionWriteControllerConfigSelect;
        private System.Windows.Forms.CheckBox checkBoxProductionWriteControllerConfig;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelProduction;
        private System.Windows.Forms.TabPage tabPageProduction;
        /// <summary>
        /// PC-side COM port choice and Modbus ID for the serial link.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownSetupSerialPortModBusId;
        private System.Windows.Forms.Label labelComPort;
        private System.Windows.Forms.ComboBox comboBoxSetupSerialComPort;
        private System.Windows.Forms.TabPage tabPageSetup;
        /// <summary>
        /// Version-reading worker; it also runs DoWork off the UI thread.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorkerGetVersion;
        /// <summary>
        /// Status strip with progress bar and status text.
        /// </summary>
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBarStatus;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelStatus;
        private System.Windows.Forms.StatusStrip statusStrip1;
        /// <summary>
        /// About text and info update button.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxAbout;
        private System.Windows.Forms.Button buttonInfoUpdate;
        /// <summary>
        /// Info-tab version and variant read-outs for fan, motor and controller configs, MOC and
        /// AOC boot and software, and software variant.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxInfoFanConfigVersion;
        private System.Windows.Forms.TextBox textBoxInfoFanConfigVariant;
        private System.Windows.Forms.TextBox textBoxInfoMotorConfigVersion;
        private System.Windows.Forms.TextBox textBoxInfoMotorConfigVariant;
        private System.Windows.Forms.TextBox textBoxInfoControllerConfigVersion;
        private System.Windows.Forms.TextBox textBoxInfoControllerConfigVariant;
        private System.Windows.Forms.TextBox textBoxInfoMOC_BootVersion;
        private System.Windows.Forms.TextBox textBoxInfoMOC_SW_Version;
        private System.Windows.Forms.TextBox textBoxInfoAOC_BootSW_Version;
        private System.Windows.Forms.TextBox textBoxInfoAOC_SW_Version;
        private System.Windows.Forms.TextBox textBoxInfoSW_Variant;
        private System.Windows.Forms.Label labelInfoFanConfigVersion;
        private System.Windows.Forms.Label labelInfoFanConfigVariant;
        private System.Windows.Forms.Label labelInfoMotorConfigVersion;
        private System.Windows.Forms.Label labelInfoMotorConfigVariant;
        private System.Windows.Forms.Label labelInfoControllerConfigVersion;
        private System.Windows.Forms.Label labelInfoControllerConfigVariant;
        private System.Windows.Forms.Label labelInfoMOC_Boot_Version;
        private System.Windows.Forms.Label labelInfoMOC_SW_Version;
        private System.Windows.Forms.Label labelInfoAOC_Boot_Version;
        private System.Windows.Forms.Label labelInfoAOC_SW_Ver;
        private System.Windows.Forms.Label labelInfoSWVar;
        private System.Windows.Forms.TabPage tabPageAbout;
        /// <summary>
        /// Info-tab MCV type read-out inside the version table panel.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxInfoMCVType;
        private System.Windows.Forms.Label labelInfoMCVType;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelInfoVersion;
        private System.Windows.Forms.TabPage tabPageInfo;
        /// <summary>
        /// Main tab control holding all the tab pages above.
        /// </summary>
        private System.Windows.Forms.TabControl tabControlMain;
        /// <summary>
        /// Speed gauge on the operate tab, declared in the System.Windows.Forms namespace but not a
        /// standard Windows Forms control.
        /// </summary>
        private System.Windows.Forms.AGauge AGaugeOperateSpeed;
    }
}
