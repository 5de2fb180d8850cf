/*
 * Handles what the form does when background drive jobs finish and when the log and firmware tabs
 * need refreshing. When a worker completes, the completion handler finds which control started the
 * job through result.sender and picks the follow-up: refreshing a tab, clicking another button to
 * start the next job, loading a config descriptor file, or saving the returned bytes. Progress
 * reports from the same workers set the status strip text, colour and progress bar. The shared
 * logData field is filled by a worker or by opening a log file, then read by the log tab refresh
 * and the save/export handler. ControllerMotorFanUserConfig and inputRegister carry drive data
 * between jobs and the config grid and firmware views in the same way.
 */
namespace MCV_PC_Tool
{
    using NPlot;
    using Microsoft.Win32;
    using LANNERIO.DV.Common;
    using LANNERIO.Forms;
    using LANNERIO.MCV;
    using System;
    using System.Configuration;
    using System.ComponentModel;
    using System.Drawing.Printing;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using LANNERIO.DataTypes;

    public partial class MainForm : Form
    {
        /// <summary>
        /// Completion handler shared by the form's background jobs. The job stores the control that
        /// started it in result.sender, and each branch compares that control by reference to pick
        /// what to do next. A null or non-BackgroundWorkerResult e.Result does nothing, and a
        /// sender that matches no branch is ignored.
        /// </summary>
        private void BackgroundWorkerGetVersionRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorkerResult result = e.Result as BackgroundWorkerResult;

            // If the operation was successful, report the result.
            if (result != null)
            {
                // On success every branch below may run; on failure only the config-get buttons
                // get any handling, in the else branch at the end.
                if (result.successful)
                {
                    if (buttonInfoUpdate.Equals(result.sender) || tabPageInfo.Equals(result.sender))
                    {
                        tabPageInfoUpdate();
                    }
                    else if (buttonInfoProductIdSet.Equals(result.sender))
                    {
                        // Setting the product id returns no data to show, so the Info update
                        // button is clicked to start a fresh read.
                        buttonInfoUpdate.PerformClick();
                    }
                    else if (buttonSetupSearchModbusId.Equals(result.sender))
                    {
                        // We have a drive, so we put in the info into the address.
                        byte foundAddress = (byte)result.data;
                        // The search still puts 0xF8 into the ModBus id field after the message,
                        // so the user sees which address answered.
                        if (foundAddress == 0xF8)
                        {
                            MessageBox.Show("Found a device in bootloader. Please try to reprogram it");
                        }
                        numericUpDownSetupSerialPortModBusId.Text = foundAddress.ToString();
                    }
                    else if (buttonSetupDeviceComGet.Equals(result.sender) || buttonSetupDeviceComSet.Equals(result.sender))
                    {
                        // Get and Set both end in the same setup handler, called with the original
                        // button as sender so it can tell which one finished.
                        SetupEventHandler(result.sender, new EventArgs());
                    }
                    else if (buttonLogGet.Equals(result.sender))
                    {
                        tabPageLogUpdate();
                    }
                    else if (buttonLogClearTotalPowerConsumption.Equals(result.sender) || buttonLogClear.Equals(result.sender))
                    {
                        // Both clear actions are followed by a new log read, so the tab shows the
                        // drive's log after the clear.
                        buttonLogGet.PerformClick();
                    }
                    else if (buttonMotorFanConfigGetControllerConfig.Equals(result.sender) || buttonMotorFanConfigGetMotorConfig.Equals(result.sender)
                        || buttonMotorFanConfigGetFanConfig.Equals(result.sender) || buttonMotorFanConfigGetGridConfig.Equals(result.sender) || buttonMotorFanConfigGetUserConfig.Equals(result.sender))
                    {
                        // Assigning the raw bytes sets the config's data, and ConfigType is read
                        // from the config right after, so this assignment must come first.
                        ControllerMotorFanUserConfig.Data = (byte[])result.data;
                        if (ControllerMotorFanUserConfig.ConfigType == ConfigType_t.UserConfigVersion1)
                        {
                            ushort usesUDFstructureVersion = 0;
                            // The UDF structure version is first derived from the AOC firmware
                            // version; a result of 0 means it could not be derived that way.
                            usesUDFstructureVersion = MCV.GetUsesUDFStructureVersionFromAOCVersion(result.AOCVersion);
                            if (usesUDFstructureVersion == 0)
                            {
                                //MCVtoUD structure version information was not available.
                                //Maybe the version is written in the user config...
                                object data = ControllerMotorFanUserConfig.GetData("Version", 1);
                                if (data != null)
                                {
                                    usesUDFstructureVersion = MCV.GetUsesUDFStructureVersionFromUDFVersion((ushort)data);
                                }
                            }
                            if (usesUDFstructureVersion == 2)
                            {
                                // Builds the descriptor path from two app settings joined by a
                                // backslash. A missing setting is null, and string concatenation
                                // treats null as empty, so the path would start with or end at the
                                // backslash.
                                string fileName = ConfigurationManager.AppSettings["ConfigPath"] + @"\" + ConfigurationManager.AppSettings["UserConfigDescriptorFileVersion2"];
                                // Only the descriptions and ConfigVersion are copied from the
                                // loaded file; the data just read from the drive stays in
                                // ControllerMotorFanUserConfig.
                                Config_t configFromFile = Config_t.LoadConfigDescription(fileName);
                                //Copy the description to ControllerMotorFanUserConfig for GUI to use
                                ControllerMotorFanUserConfig.ContentDescriptions = configFromFile.ContentDescriptions;
                                ControllerMotorFanUserConfig.ConfigVersion = configFromFile.ConfigVersion;
                            }
                            else if (usesUDFstructureVersion == 3)
                            {
                                string fileName = ConfigurationManager.AppSettings["ConfigPath"] + @"\" + ConfigurationManager.AppSettings["UserConfigDescriptorFileVersion3"];
                                Config_t configFromFile = Config_t.LoadConfigDescription(fileName);
                                //Copy the description to ControllerMotorFanUserConfig for GUI to use
                                ControllerMotorFanUserConfig.ContentDescriptions = configFromFile.ContentDescriptions;
                                ControllerMotorFanUserConfig.ConfigVersion = configFromFile.ConfigVersion;
                            }
                        }
                        else if (ControllerMotorFanUserConfig.ConfigType == ConfigType_t.Motor)
                        {
                            
                            // Motor configs get a new descriptor only when MotorType is AC3ph; any
                            // other motor type keeps the descriptions already set on
                            // ControllerMotorFanUserConfig.
                            byte motorType = ControllerMotorFanUserConfig.GetData<byte>("MotorType", 1);
                            if (motorType == (byte)MotorType_t.AC3ph)
                            {
                                string fileName = ConfigurationManager.AppSettings["ConfigPath"] + @"\" + ConfigurationManager.AppSettings["MotorConfigDescriptorFileAC"];
                                Config_t configFromFile = Config_t.LoadConfigDescription(fileName);
                                //Copy the description to ControllerMotorFanUserConfig for GUI to use
                                ControllerMotorFanUserConfig.ContentDescriptions = configFromFile.ContentDescriptions;
                                ControllerMotorFanUserConfig.ConfigVersion = configFromFile.ConfigVersion;
                            }
                        }

                        // Runs for every config type, including types whose descriptions were not
                        // replaced above, so the grid always reflects the newly read data.
                        MotorFanConfig_CopyConfigDescriptionToGridView();
                    }
                    else if (buttonFirmwareAOCDownload.Equals(result.sender) || buttonFirmwareMOCDownload.Equals(result.sender)
                        || buttonFirmwareControllerDownload.Equals(result.sender) || buttonFirmwareMotorDownload.Equals(result.sender)
                        || buttonFirmwareFanDownload.Equals(result.sender) || buttonFirmwareGridDownload.Equals(result.sender) || buttonFirmwareUserDownload.Equals(result.sender))
                    {
                        //A download has been completed. Do the update
                        buttonFirmwareUpdate.PerformClick();
                    }
                    else if (tabPageFirmware_Config.Equals(result.sender) || buttonFirmwareUpdate.Equals(result.sender))
                    {
                        // Runs when the update job itself finishes, which is the last step of a
                        // download: download completes, Update is clicked, then the version fields
                        // are refreshed here.
                        tabPageFirmwareUpdate(result.sender, new EventArgs());
                    }
                    else if (tabPageConfigure.Equals(result.sender) || buttonConfigureGet.Equals(result.sender))
                    {
                        // Passes the handler's own sender (the worker) rather than result.sender.
                        tabPageConfigureUpdate(sender);
                    }
                    else if (buttonConfigureMotorVariantSave.Equals(result.sender))
                    {
                        string fileName;
                        // The worker's returned bytes are written unchanged to the chosen file. If
                        // the dialog is cancelled, the data is dropped and nothing is written.
                        if (ShowSaveDialog(fileDialogFilterMotorConfig, "", out fileName))
                        {
                            File.WriteAllBytes(fileName, (byte[])result.data);
                        }
                    }
                    else if (buttonConfigureFanVariantSave.Equals(result.sender))
                    {
                        string fileName;
                        if (ShowSaveDialog(fileDialogFilterFanConfig, "", out fileName))
                        {
                            File.WriteAllBytes(fileName, (byte[])result.data);
                        }
                    }
                    else if (buttonConfigureSet.Equals(result.sender) || buttonConfigureMotorVariantDelete.Equals(result.sender)
                        || buttonConfigureFanVariantDelete.Equals(result.sender) || buttonConfigureMotorVariantDeleteAll.Equals(result.sender)
                        || buttonConfigureFanVariantDeleteAll.Equals(result.sender) || buttonConfigureSetDriveType.Equals(result.sender))
                    {
                        // Every command that changes the drive's configuration is followed by a
                        // full read back from the drive, so the tab shows what the drive now
                        // holds.
                        ConfigureGetDataFromDrive();
                    }
                    else if (buttonConfigGeneratorGetConfigFromDrive_PM.Equals(result.sender) || buttonConfigGeneratorGetConfigFromDrive_AC.Equals(result.sender))
                    {
                        // The AC descriptor is loaded only to decode MotorType from the first
                        // returned config (result.data is a byte[][]). All the returned data then
                        // goes to the AC or PM completion method.
                        string fileName = ConfigurationManager.AppSettings["ConfigPath"] + @"\" + ConfigurationManager.AppSettings["MotorConfigDescriptorFileAC"];
                        Config_t configFromFile = Config_t.LoadConfigDescription(fileName);
                        configFromFile.Data = ((byte[][])result.data)[0];
                        byte motorType = configFromFile.GetData<byte>("MotorType", 1);
                        // Any motor type other than AC3ph, including unknown values, takes the PM
                        // path.
                        if (motorType == (byte)MotorType_t.AC3ph)
                        {
                            ConfigGenerator_GetConfigsFromDevice_Complete_AC(result.data);
                        }
                        else
                        {
                            ConfigGenerator_GetConfigsFromDevice_Complete_PM(result.data);
                        }
                    }
                }
                else
                {
                    // A failed config read clears the config, and the grid is refreshed so it
                    // shows no data left over from an earlier read.
                    if (buttonMotorFanConfigGetControllerConfig.Equals(result.sender) || buttonMotorFanConfigGetMotorConfig.Equals(result.sender)
                        || buttonMotorFanConfigGetFanConfig.Equals(result.sender) || buttonMotorFanConfigGetGridConfig.Equals(result.sender) || buttonMotorFanConfigGetUserConfig.Equals(result.sender))
                    {
                        ControllerMotorFanUserConfig.RemoveAll();
                        MotorFanConfig_CopyConfigDescriptionToGridView();
                    }
                }
            }
        }

        /// <summary>
        /// Shows worker progress in the status strip. Three UserState kinds are accepted, each
        /// giving text and an error flag, and the error flag turns the text red. A plain string is
        /// always shown as non-error.
        /// </summary>
        private void BackgroundWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                if (e.UserState is BackgroundWorkerProgress)
                {
                    var stat = e.UserState as BackgroundWorkerProgress;
                    toolStripStatusLabelStatus.Text = stat.text;
                    toolStripStatusLabelStatus.ForeColor = stat.error ? ApplicationLookAndFeel.FontRed : ApplicationLookAndFeel.FontWhite;
                }
                else if (e.UserState is MCV.StatusUpdateEventArgs)
                {
                    var stat = e.UserState as MCV.StatusUpdateEventArgs;
                    toolStripStatusLabelStatus.Text = stat.Text;
                    toolStripStatusLabelStatus.ForeColor = stat.Error ? ApplicationLookAndFeel.FontRed : ApplicationLookAndFeel.FontWhite;
                }
                else if (e.UserState is string)
                {
                    toolStripStatusLabelStatus.Text = (string)e.UserState;
                    toolStripStatusLabelStatus.ForeColor = ApplicationLookAndFeel.FontWhite;
                }
                else
                {
                    // An unknown UserState type raises ArgumentException, which the
                    // NullReferenceException catch below does not handle, so it propagates. The
                    // progress bar is not updated in that case.
                    throw new ArgumentException();
                }
                // Set only after the text, so a failure earlier in the try leaves the bar at its
                // previous value.
                toolStripProgressBarStatus.Value = e.ProgressPercentage;
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// Reads an integer app setting, returning def when the key is missing, empty or not an
        /// int. Example: "42" gives 42, while "4.2", "" or an absent key give def.
        /// </summary>
        private int getAppsetting_int(string Name, int def)
        {
            string valueString = ConfigurationManager.AppSettings[Name];
            int ret;
            if ((valueString == null) || (valueString == "") || !int.TryParse(valueString, out ret))
            {
                //Name not found or failed to convert to int
                ret = def;
            }
            return ret;
        }

        /// <summary>
        /// Same as the int reader but for doubles. double.TryParse uses the current culture, so
        /// whether "1.5" or "1,5" parses depends on the machine's regional settings.
        /// </summary>
        private double getAppsetting_double(string Name, double def)
        {
            string valueString = ConfigurationManager.AppSettings[Name];
            double ret;
            if ((valueString == null) || (valueString == "") || !double.TryParse(valueString, out ret))
            {
                //Name not found or failed to convert to double
                ret = def;
            }
            return ret;
        }

        /// <summary>
        /// Only hides firmware groups and never shows them again, so calling it for a higher access
        /// level after a lower one leaves the groups hidden.
        /// </summary>
        private void FirmwareConfigApplyAccessLevel()
        {
            if (AccessLevel != AccessLevel_t.OJINTERN)
            {
                groupBoxFirmwareControllerConfig.Hide();
            }

            // Compares the enum's underlying integer value, so every level whose value is 1 or
            // less loses the fan, motor config, user, HMI and grid groups.
            if ((int)AccessLevel <= 1)
            {
                groupBoxFirmwareFan.Hide();
                groupBoxFirmwareMotorConfig.Hide();
                groupBoxFirmwareUser.Hide();
                groupBoxFirmwareHMI.Hide();
                groupBoxFirmwareGrid.Hide();
            }
        }

        /// <summary>
        /// Fills the file and drive version boxes for each firmware and config slot so the two can
        /// be compared. For each slot, the text of the file box is parsed. The version is shown
        /// only if the parsed MCU and product number (or config type) match what that slot expects;
        /// otherwise the slot shows "Invalid". The drive-side values come from the inputRegister
        /// fields last read from the drive.
        /// </summary>
        private void tabPageFirmwareUpdate(object sender, EventArgs e)
        {
            SoftwareStruct dwn;
            if (SoftwareStruct.TryParse(textBoxFirmwareMOCFile.Text, out dwn))
            {
                // The MOC slot accepts only pfc images for MCV_1 or either TOP2_UD variant. Any
                // other combination, for example a net image for MCV_1, shows "Invalid".
                if ((dwn.MCU == MCU.MCU_pfc) &&
                    ((dwn.ProductNumber == ProductNumber.MCV_1) ||
                     (dwn.ProductNumber == ProductNumber.TOP2_UD) ||
                     (dwn.ProductNumber == ProductNumber.TOP2_UD_UtelF)))
                {
                    textBoxFirmwareMOCFileVersion.Text = dwn.Version.ToString();
                }
                else
                {
                    textBoxFirmwareMOCFileVersion.Text = "Invalid";
                }
            }
            else
            {
                textBoxFirmwareMOCFileVersion.Text = "Invalid";
            }
            // The drive version is filled from inputRegister no matter whether the file parsed, so
            // one side can be valid while the other shows "Invalid".
            textBoxFirmwareMOCDriveVersion.Text = inputRegister.MOC_SW_Version.ToString();

            if (SoftwareStruct.TryParse(textBoxFirmwareGOCFile.Text, out dwn))
            {
                // The GOC slot accepts only Grid_O images for MCV_3.
                if ((dwn.MCU == MCU.Grid_O) &&
                    (dwn.ProductNumber == ProductNumber.MCV_3))
                {
                    textBoxFirmwareGOCFileVersion.Text = dwn.Version.ToString();
                }
                else
                {
                    textBoxFirmwareGOCFileVersion.Text = "Invalid";
                }
            }
            else
            {
                textBoxFirmwareGOCFileVersion.Text = "Invalid";
            }
            // Register versions below 0xFA show "Invalid" instead of reading GOC_SW_Version.
            if ((ushort)inputRegister.Version >= 0xFA)
            {
                //inputRegister.GOC_SW_Version.ToString() crashes if GOC_SW_Version is missing
                textBoxFirmwareGOCDriveVersion.Text = inputRegister.GOC_SW_Version.ToString();
            }
            else
            {
                textBoxFirmwareGOCDriveVersion.Text = "Invalid";
            }

            if (SoftwareStruct.TryParse(textBoxFirmwareAOCFile.Text, out dwn))
            {
                // The AOC slot accepts the same product numbers as MOC but requires the net MCU.
                if ((dwn.MCU == MCU.MCU_net) &&
                    ((dwn.ProductNumber == ProductNumber.MCV_1) ||
                     (dwn.ProductNumber == ProductNumber.TOP2_UD) ||
                     (dwn.ProductNumber == ProductNumber.TOP2_UD_UtelF)))
                {
                    textBoxFirmwareAOCFileVersion.Text = dwn.Version.ToString();
                }
                else
                {
                    textBoxFirmwareAOCFileVersion.Text = "Invalid";
                }
            }
            else
            {
                textBoxFirmwareAOCFileVersion.Text = "Invalid";
            }
            textBoxFirmwareAOCDriveVersion.Text = inputRegister.AOC_SW_Version.ToString();

            if (SoftwareStruct.TryParse(textBoxFirmwareHMIFile.Text, out dwn))
            {
                // The HMI slot checks only the file; no drive-side HMI version is filled here.
                if ((dwn.MCU == MCU.HMI) &&
                    (dwn.ProductNumber == ProductNumber.MCV_1HMI))
                {
                    textBoxFirmwareHMIFileVersion.Text = dwn.Version.ToString();
                }
                else
                {
                    textBoxFirmwareHMIFileVersion.Text = "Invalid";
                }
            }
            else
            {
                textBoxFirmwareHMIFileVersion.Text = "Invalid";
            }

            ConfigStruct cfg;
            if (ConfigStruct.TryParse(textBoxFirmwareControllerFile.Text, out cfg))
            {
                // Each config slot accepts only its own ConfigType (ControllerConfig, Motor, Fan,
                // Grid, UserConfigVersion1). The drive side is formatted with the same type, so the
                // two strings can be compared.
                if (cfg.ConfigType == ConfigType_t.ControllerConfig)
                {
                    textBoxFirmwareCCFFileVersion.Text = cfg.ToStringVariantVersion();
                }
                else
                {
                    textBoxFirmwareCCFFileVersion.Text = "Invalid";
                }
            }
            else
            {
                textBoxFirmwareCCFFileVersion.Text = "Invalid";
            }
            // The drive string is built from the raw variant, version and fixed type through the
            // same formatter, so the drive box matches the file box whenever both hold the same
            // config.
            textBoxFirmwareCCFDriveVersion.Text = ConfigStruct.ToStringVariantVersion(inputRegister.ControllerConfigVariant.RAW, inputRegister.ControllerConfigVersion, ConfigType_t.ControllerConfig);

            if (ConfigStruct.TryParse(textBoxFirmwareMotorFile.Text, out cfg))
            {
                if (cfg.ConfigType == ConfigType_t.Motor)
                {
                    textBoxFirmwareMCFFileVersion.Text = cfg.ToStringVariantVersion();
                }
                else
                {
                    textBoxFirmwareMCFFileVersion.Text = "Invalid";
                }
            }
            else
            {
                textBoxFirmwareMCFFileVersion.Text = "Invalid";
            }
            textBoxFirmwareMCFDriveVersion.Text = ConfigStruct.ToStringVariantVersion(inputRegister.MotorConfigVariant.RAW, inputRegister.MotorConfigVersion, ConfigType_t.Motor);

            if (ConfigStruct.TryParse(textBoxFirmwareFanFile.Text, out cfg))
            {
                if (cfg.ConfigType == ConfigType_t.Fan)
                {
                    textBoxFirmwareFCFFileVersion.Text = cfg.ToStringVariantVersion();
                }
                else
                {
                    textBoxFirmwareFCFFileVersion.Text = "Invalid";
                }
            }
            else
            {
                textBoxFirmwareFCFFileVersion.Text = "Invalid";
            }
            textBoxFirmwareFCFDriveVersion.Text = ConfigStruct.ToStringVariantVersion(inputRegister.FanConfigVariant.RAW, inputRegister.FanConfigVersion, ConfigType_t.Fan);


            if (ConfigStruct.TryParse(textBoxFirmwareGridFile.Text, out cfg))
            {
                if (cfg.ConfigType == ConfigType_t.Grid)
                {
                    textBoxFirmwareGCFFileVersion.Text = cfg.ToStringVariantVersion();
                }
                else
                {
                    textBoxFirmwareGCFFileVersion.Text = "Invalid";
                }
            }
            else
            {
                textBoxFirmwareGCFFileVersion.Text = "Invalid";
            }
            textBoxFirmwareGCFDriveVersion.Text = ConfigStruct.ToStringVariantVersion(inputRegister.GridConfigVariant.RAW, inputRegister.GridConfigVersion, ConfigType_t.Grid);

            if (ConfigStruct.TryParse(textBoxFirmwareUserFile.Text, out cfg))
            {
                if (cfg.ConfigType == ConfigType_t.UserConfigVersion1)
                {
                    textBoxFirmwareUSFFileVersion.Text = cfg.ToStringVariantVersion();
                }
                else
                {
                    textBoxFirmwareUSFFileVersion.Text = "Invalid";
                }
            }
            else
            {
                textBoxFirmwareUSFFileVersion.Text = "Invalid";
            }
            textBoxFirmwareUSFDriveVersion.Text = ConfigStruct.ToStringVariantVersion(inputRegister.UserConfigVariant.RAW, inputRegister.UserConfigVersion, ConfigType_t.UserConfigVersion1);

        }

        /// <summary>
        /// Hides the clear buttons for users outside the allowed levels: the log clear is kept for
        /// OJINTERN, Engineer_Plus and Production, and the power-consumption clear for OJINTERN,
        /// Engineer_Plus and Engineer.
        /// </summary>
        private void LogApplyAccessLevel()
        {
            if (AccessLevel != AccessLevel_t.OJINTERN && AccessLevel != AccessLevel_t.Engineer_Plus && AccessLevel != AccessLevel_t.Production)
            {
                buttonLogClear.Hide();
            }
            if (AccessLevel != AccessLevel_t.OJINTERN && AccessLevel != AccessLevel_t.Engineer_Plus && AccessLevel != AccessLevel_t.Engineer)
            {
                buttonLogClearTotalPowerConsumption.Hide();
            }
        }

        /// <summary>
        /// Loads a saved log file of at most 512 bytes into logData and refreshes the log tab.
        /// Files larger than 512 bytes are rejected with a message and logData is left unchanged.
        /// </summary>
        private void ButtonLogOpenClick(object sender, EventArgs e)
        {
            // The buffer is always 512 bytes. A shorter file fills only the start, so a 300-byte
            // file leaves bytes 300 to 511 as zero, and an empty file gives an all-zero buffer.
            byte[] fileData = new byte[512];
            FileStream stream;

            //Ask the user for a file to import
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.RestoreDirectory = true;
            dialog.Filter = fileDialogFilterControllerLog;

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    using (stream = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        if (stream.Length > 512) //Max size of log data
                        {
                            MessageBox.Show("Max log file size is 512 byte");
                        }
                        else
                        {
                            stream.Read(fileData, 0, (int)stream.Length);
                            // The whole 512-byte buffer is passed to LogData with three zero
                            // arguments, whatever the file's length.
                            logData = new LogData(fileData, 0,0,0);
                            tabPageLogUpdate();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only file and argument errors are shown to the user; any other exception is
                    // rethrown unchanged.
                    if (ex is ArgumentException || ex is ArgumentNullException || ex is ArgumentOutOfRangeException
                        || ex is NotSupportedException || ex is FileNotFoundException || ex is DirectoryNotFoundException
                        || ex is IOException)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// One handler serves two buttons. Save writes the raw log bytes, and Export writes text as
        /// CSV or plain text depending on the filter the user picked. Any other sender throws
        /// before a dialog is shown.
        /// </summary>
        private void ButtonLogSaveClick(object sender, EventArgs e)
        {
            //Ask the user for a file to export to
            SaveFileDialog dialog = new SaveFileDialog()
            {
                OverwritePrompt = true,
                RestoreDirectory = true,
            };

            if (buttonLogSave.Equals(sender))
            {
                dialog.Filter = fileDialogFilterControllerLog;
            }
            else if (buttonLogExport.Equals(sender))
            {
                // CSV is listed first, so FilterIndex 1 (the index is 1-based) means CSV and 2
                // means text in the export branch below.
                dialog.Filter = fileDialogFilterCSV + "|" + fileDialogFilterTXT;
            }
            else
            {
                throw new ArgumentException();
            }

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    if (buttonLogSave.Equals(sender))
                    {
                        using (FileStream stream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write))
                        {
                            // With no log loaded, the file is still created (or truncated) and
                            // left empty.
                            if (logData != null)
                            {
                                stream.Write(logData.data, 0, logData.data.Length);
                            }
                            stream.Close();
                        }
                    }
                    else if (buttonLogExport.Equals(sender))
                    {
                        using (StreamWriter stream = new StreamWriter(dialog.FileName, false, Encoding.UTF8))
                        {
                            if (logData != null)
                            {
                                // A FilterIndex other than 1 or 2 writes nothing, leaving an empty
                                // file.
                                if (dialog.FilterIndex == 1)
                                {
                                    stream.Write(logData.GetCSV());
                                }
                                else if (dialog.FilterIndex == 2)
                                {
                                    stream.Write(logData.GetText());
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Unknown 'sender'");
                    }
                }
                catch (Exception ex)
                {
                    // Errors from paths, permissions or I/O are shown in a message box; anything
                    // else is rethrown.
                    if (ex is ArgumentException || ex is ArgumentNullException || ex is ArgumentOutOfRangeException
                        || ex is System.Security.SecurityException || ex is UnauthorizedAccessException || ex is FileNotFoundException
                        || ex is DirectoryNotFoundException || ex is IOException || ex is NotSupportedException || ex is PathTooLongException)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the loaded logData into the alarm grid, the max-data grid and the device text
        /// boxes. logData must already be set, because it is read without a null check. Both grids
        /// are cleared first, so repeated calls replace the rows rather than adding to them.
        /// </summary>
        private void tabPageLogUpdate()
        {
            dataGridViewLogAlarm.Rows.Clear();
            foreach (LogDataType2 alarm in logData.AlarmLog)
            {
                dataGridViewLogAlarm.Rows.Add(new object[] { alarm.Time, alarm.Duration.ToString("s"), alarm.Type });
            }

            //Update Max Data Tab
            dataGridViewLogMaxData.Rows.Clear();
            // Each max-data row is name, time, value and unit, in that column order.
            dataGridViewLogMaxData.Rows.Add(new object[] { "Temp Max", logData.TempMax.Time, logData.TempMax.Value, logData.TempMax.Unit });
            dataGridViewLogMaxData.Rows.Add(new object[] { "Max Input Voltage", logData.Max_Input_Voltage.Time, logData.Max_Input_Voltage.Value, logData.Max_Input_Voltage.Unit });
            dataGridViewLogMaxData.Rows.Add(new object[] { "Idc Max", logData.IdcMax.Time, logData.IdcMax.Value, logData.IdcMax.Unit });
            dataGridViewLogMaxData.Rows.Add(new object[] { "U Ripple Max", logData.U_RippleMax.Time, logData.U_RippleMax.Value, logData.U_RippleMax.Unit });
            dataGridViewLogMaxData.Rows.Add(new object[] { "I DC Bus Max", logData.I_DC_BUSMax.Time, logData.I_DC_BUSMax.Value, logData.I_DC_BUSMax.Unit });

            //Update Device Log
            textBoxLogOperationTime.Text = logData.TotalOperationTime.ToString();
            // Stress entries 1 to 9 go to boxes 1 to 9 with two decimals and a percent sign, so
            // 12.3 is shown as "12.30%".
            textBoxLogDeviceStress1.Text = string.Format("{0:0.00}%",logData.DeviceStressPrc[1]);
            textBoxLogDeviceStress2.Text = string.Format("{0:0.00}%", logData.DeviceStressPrc[2]);
            textBoxLogDeviceStress3.Text = string.Format("{0:0.00}%", logData.DeviceStressPrc[3]);
            textBoxLogDeviceStress4.Text = string.Format("{0:0.00}%", logData.DeviceStressPrc[4]);
            textBoxLogDeviceStress5.Text = string.Format("{0:0.00}%", logData.DeviceStressPrc[5]);
            textBoxLogDeviceStress6.Text = string.Format("{0:0.00}%", logData.DeviceStressPrc[6]);
            textBoxLogDeviceStress7.Text = string.Format("{0:0.00}%", logData.DeviceStressPrc[7]);
            textBoxLogDeviceStress8.Text = string.Format("{0:0.00}%", logData.DeviceStressPrc[8]);
            textBoxLogDeviceStress9.Text = string.Format("{0:0.00}%", logData.DeviceStressPrc[9]);
            textBoxLogRippleCount.Text = logData.RippleCount.ToString();
            textBoxLogFireModeCount.Text = logData.FiremodeCount.ToString();

            // Log versions from 207 up hold total power consumption. Older logs disable the box
            // and its clear button and show the version instead, so a version 205 log shows "Not
            // supp. in 205".
            if (logData.Version >= 207)
            {
                textBoxLogTotalPowerConsumption.Enabled = true;
                buttonLogClearTotalPowerConsumption.Enabled = true;
                // The letters in the format are copied as text, so 3.5 is shown as "3.500kWh".
                textBoxLogTotalPowerConsumption.Text = logData.TotalPowerConsumption.ToString("0.000kWh");
            }
            else
            {
                textBoxLogTotalPowerConsumption.Enabled = false;
                buttonLogClearTotalPowerConsumption.Enabled = false;
                textBoxLogTotalPowerConsumption.Text = "Not supp. in " + logData.Version.ToString();
            }
        }

        /// <summary>
        /// Sets up the Configure tab before any drive data is read.
        /// </summary>
        private void tabPageConfigureInit()
        {
            //Inputregister version is 0 when invoked, so we need to make upper limit visible.
            tabPageConfigurePopultate(200);
            // Calls the drive-type value-changed handler directly with null sender and args, so
            // that handler must not depend on either argument.
            NumericUpDownConfigureDriveTypeValueChanged(null, null);
        }
    }
}
