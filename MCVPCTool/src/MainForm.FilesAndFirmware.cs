/*
 * Builds the production-config and firmware tabs of the main form: loading a production config
 * file into its controls, copying the controls back before saving, file open and save dialogs,
 * firmware and config file checks, and the firmware programming steps around the lock and
 * bootloader. Load and save catch the known file and serialization errors, show them in red in the
 * status strip and in a message box, and rethrow anything else. The select buttons share one click
 * handler that picks a dialog filter and a target text box by comparing the sender. The validity
 * checks combine the parsed file name with boot versions read earlier into inputRegister and with
 * the form's AccessLevel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security;
using System.Threading;
using System.Windows.Forms;

using LANNERIO.DV.Common;
using LANNERIO.MCV;



namespace MCV_PC_Tool
{
	/// <summary>
	/// Class MainForm.
	/// </summary>
	public partial class MainForm : Form
	{
		/// <summary>
		/// The values are ordered so that &gt;= comparisons grant higher levels everything lower
		/// levels get, in ascending order of rights. DEFAULT and Tester are the levels 0 and 1
		/// that lose the config downloads on the firmware tab. The app.config key AccessLevel
		/// holds the number.
		/// </summary>
		private enum AccessLevel_t
		{
			DEFAULT = 0,
			Tester = 1,
			Operator_Plus = 2,
			Service = 3,
			Production = 4,
			TORVELOR = 5,
			/// <summary>
			/// Developer (6) is the lowest level that may read and clear the firmware lock before
			/// programming.
			/// </summary>
			Developer = 6,
			Engineer = 7,
			Engineer_Plus = 8,
			/// <summary>
			/// Administrator (9) and above skip the product and boot-version rules in the AOC, MOC
			/// and GOC firmware checks, so only the MCU in the file name has to match.
			/// </summary>
			Administrator = 9,
			OJINTERN = 10
		}

        /// <summary>
        /// Loads the production.
        /// </summary>
        /// <param name="filename">The filename.</param>
        private void LoadProductionConfig(String filename)
        {
            // On a handled error, the message is shown and the default config replaces the file.
            // Any other exception leaves productionConfig as it was and skips the control updates
            // below.
            try
            {
                this.productionConfig = MCV_Production_Config_t.LoadConfig(filename);
            }
            catch (Exception ex)
            {
                // ArgumentNullException derives from ArgumentException, so this first branch
                // catches both.
                if (ex is ArgumentException || ex is ArgumentNullException)
                {
                    this.toolStripStatusLabelStatus.ForeColor = System.Drawing.Color.Red;
                    this.toolStripStatusLabelStatus.Text = "Error: ArgumentException";
                    MessageBox.Show(ex.Message);
                }
                else if (ex is FileNotFoundException || ex is DirectoryNotFoundException || ex is IOException)
                {
                    this.toolStripStatusLabelStatus.ForeColor = System.Drawing.Color.Red;
                    this.toolStripStatusLabelStatus.Text = "Error: Wrong Volume/Path/Filename";
                    MessageBox.Show(ex.Message);
                }
                else if (ex is InvalidOperationException)
                {
                    this.toolStripStatusLabelStatus.ForeColor = System.Drawing.Color.Red;
                    this.toolStripStatusLabelStatus.Text = "Error: under Deserialize off config file";
                    MessageBox.Show(ex.Message);
                }
                else
                {
                    throw;
                }
                // Reached only by the three handled branches, because the else branch rethrows.
                // The controls below then show the default values.
                this.productionConfig = MCV_Production_Config_t.GetDefault();
            }            

            // Copies every config field into its check box or text box. SyncProductionConfig
            // copies the same controls back in the other direction.
            this.checkBoxProductionWriteAOC_SW.Checked = productionConfig.AOC_ProgrammWrite;
            this.textBoxProductionAOC_SW_File.Text = productionConfig.AOC_ProgrammFile;
            this.checkBoxProductionWriteMOC_SW.Checked = productionConfig.MOC_ProgrammWrite;
            this.textBoxProductionMOC_SW_File.Text = productionConfig.MOC_ProgrammFile;
			this.checkBoxProductionWriteGOC_SW.Checked = productionConfig.GOC_ProgrammWrite;
			this.textBoxProductionGOC_SW_File.Text = productionConfig.GOC_ProgrammFile;
            this.checkBoxProductionWriteControllerConfig.Checked = productionConfig.ControllerConfigWrite;
            this.textBoxProductionControllerConfigFile.Text = productionConfig.ControllerConfigFile;
            this.checkBoxProductionWriteMotorConfig.Checked = productionConfig.MotorConfigWrite;
            // Motor and fan configs hold several files, joined into one text box string.
            // StringToStringArray splits them again when syncing.
            this.textBoxProductionMotorConfigFiles.Text = StringArrayToString(productionConfig.MotorConfigFiles);
            this.checkBoxProductionWriteFanConfig.Checked = productionConfig.FanConfigWrite;
            this.textBoxProductionFanConfigFiles.Text = StringArrayToString(productionConfig.FanConfigFiles);
            this.checkBoxProductionWriteGridConfig.Checked = productionConfig.GridConfigWrite;
			this.textBoxProductionGridConfigFiles.Text = productionConfig.GridConfigFile;
            this.textBoxProductionUserConfigFile.Text = productionConfig.UserConfigFile;
            this.checkBoxProductionWriteUserConfig.Checked = productionConfig.UserConfigWrite;
            SetNumericUpDownWithAutoLimit(this.numericUpDownProductionMotorVariant, this.productionConfig.MotorVariant);
            SetNumericUpDownWithAutoLimit(this.numericUpDownProductionFanVariant, this.productionConfig.FanVariant);
            this.checkBoxProductionSetDefaultMotorVariant.Checked = this.productionConfig.SetDefaultMotorVariant;
            this.checkBoxProductionSetDefaultFanVariant.Checked = this.productionConfig.SetDefaultFanVariant;
            this.checkBoxProductionModbusAfterProgramming.Checked = this.productionConfig.ChangeModbusIdAfterProgramming;
            // Modbus IDs outside 1 to 148 are reset to 79 before they reach the control. For
            // example, 0 or 200 becomes 79, while 1 and 148 are kept.
            if (productionConfig.ModbusIdAfterProgramming < 1 || productionConfig.ModbusIdAfterProgramming > 148)
            {
                this.productionConfig.ModbusIdAfterProgramming = 79;
            }
            SetNumericUpDownWithAutoLimit(this.numericUpDownProductionModbusAfterProgramming, this.productionConfig.ModbusIdAfterProgramming);
        }

        /// <summary>
        /// Syncs the production config.
        /// </summary>
        private void SyncProductionConfig()
        {
            // Reads the controls back into productionConfig so that a save writes what the user
            // currently sees, including text typed straight into the boxes.
            this.productionConfig.AOC_ProgrammWrite = this.checkBoxProductionWriteAOC_SW.Checked;
            this.productionConfig.AOC_ProgrammFile = this.textBoxProductionAOC_SW_File.Text;
            this.productionConfig.MOC_ProgrammWrite = this.checkBoxProductionWriteMOC_SW.Checked;
            this.productionConfig.MOC_ProgrammFile = this.textBoxProductionMOC_SW_File.Text;
			this.productionConfig.GOC_ProgrammWrite = this.checkBoxProductionWriteGOC_SW.Checked;
			this.productionConfig.GOC_ProgrammFile = this.textBoxProductionGOC_SW_File.Text;
            this.productionConfig.ControllerConfigWrite = this.checkBoxProductionWriteControllerConfig.Checked;
            this.productionConfig.ControllerConfigFile = this.textBoxProductionControllerConfigFile.Text;
            this.productionConfig.MotorConfigWrite = this.checkBoxProductionWriteMotorConfig.Checked;
            this.productionConfig.MotorConfigFiles = StringToStringArray(this.textBoxProductionMotorConfigFiles.Text);
            this.productionConfig.FanConfigWrite = this.checkBoxProductionWriteFanConfig.Checked;
            this.productionConfig.FanConfigFiles = StringToStringArray(this.textBoxProductionFanConfigFiles.Text);
            this.productionConfig.GridConfigWrite = this.checkBoxProductionWriteGridConfig.Checked;
			this.productionConfig.GridConfigFile = this.textBoxProductionGridConfigFiles.Text;
            this.productionConfig.UserConfigWrite = this.checkBoxProductionWriteUserConfig.Checked;
            this.productionConfig.UserConfigFile = this.textBoxProductionUserConfigFile.Text;
            // The variant, default-variant and Modbus fields are not copied above; they are left
            // to these two change handlers. Because the handlers are called with null sender and
            // args, they must work without them.
            this.NumericUpDownProductionValueChanged(null, null);
            this.CheckBoxProductionCheckedChanged(null, null);
        }

        /// <summary>
        /// Saves the production.
        /// </summary>
        /// <param name="filename">The filename.</param>
        private void SaveProductionConfig(String filename)
        {
            // Syncing first means the saved file matches the controls. On a failed save the synced
            // values stay in memory, and unlike loading there is no fallback.
            this.SyncProductionConfig();
            try
            {
                MCV_Production_Config_t.SaveConfig(filename, this.productionConfig);
            }
            catch (Exception ex)
            {
                if (ex is ArgumentException || ex is ArgumentNullException)
                {
                    this.toolStripStatusLabelStatus.ForeColor = System.Drawing.Color.Red;
                    this.toolStripStatusLabelStatus.Text = "Error: ArgumentException";
                    MessageBox.Show(ex.Message);
                }
                else if (ex is PathTooLongException)
                {
                    this.toolStripStatusLabelStatus.ForeColor = System.Drawing.Color.Red;
                    this.toolStripStatusLabelStatus.Text = "Error: Volume/Path/Filename to long";
                    MessageBox.Show(ex.Message);
                }
                else if (ex is UnauthorizedAccessException || ex is SecurityException)
                {
                    this.toolStripStatusLabelStatus.ForeColor = System.Drawing.Color.Red;
                    this.toolStripStatusLabelStatus.Text = "Error: Permission denied";
                    MessageBox.Show(ex.Message);
                }
                else if (ex is DirectoryNotFoundException || ex is IOException)
                {
                    this.toolStripStatusLabelStatus.ForeColor = System.Drawing.Color.Red;
                    this.toolStripStatusLabelStatus.Text = "Error: Wrong Volume/Path/Filename";
                    MessageBox.Show(ex.Message);
                }
                else if (ex is InvalidOperationException)
                {
                    this.toolStripStatusLabelStatus.ForeColor = System.Drawing.Color.Red;
                    this.toolStripStatusLabelStatus.Text = "Error: Serialization error";
                    MessageBox.Show(ex.Message);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Shows the save dialog file.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="preSelectedFile"> file to preselect the filename and folder to select in dialog</param>
        /// <param name="filename">The filename.</param>
        /// <returns><c>true</c> if file was selected by user, <c>false</c> otherwise.</returns>
        private Boolean ShowSaveDialog(String filter, String preSelectedFile, out String filename)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            Boolean returnValue = false;
            filename = "";
            sfd.OverwritePrompt = true;
            sfd.RestoreDirectory = true;
            sfd.FileName = preSelectedFile;
            sfd.Filter = filter;
            try
            {
                // An empty or invalid preSelectedFile makes GetFullPath throw. The catch then
                // leaves the dialog to choose its own starting folder instead of failing.
                sfd.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(preSelectedFile));
            }
            catch (Exception e)
            {
                if (e is ArgumentException
                    || e is SecurityException
                    || e is ArgumentNullException
                    || e is NotSupportedException
                    || e is PathTooLongException)
                {
                    sfd.InitialDirectory = "";
                }
                else
                {
                    // Exceptions other than the listed path errors reach the caller.
                    throw;
                }
            }

            // filename stays an empty string unless the user confirms with OK.
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                returnValue = true;
				filename = sfd.FileName;
            }
			return returnValue;
        }

        /// <summary>
        /// Opens the open dialog.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="preSelectedFile"> file to preselect the filename and folder to select in dialog</param>
        /// <param name="filenames">The filenames.</param>
        /// <returns><c>true</c> if file was selected by user, <c>false</c> otherwise.</returns>
        private Boolean OpenOpenDialog(String filter, String preSelectedFile, out String[] filenames, Int32 preSelectedFilterIndex = 0)
        {
            // This overload always allows multiple selection. ShowOpenDialog is the single-file
            // variant.
            return OpenOpenDialog(filter, preSelectedFile, true, out filenames, preSelectedFilterIndex);
        }

        /// <summary>
        /// Shows the open dialog file.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="preSelectedFile"> file to preselect the filename and folder to select in dialog</param>
        /// <param name="filename">The filename.</param>
        /// <returns><c>true</c> if file was selected by user, <c>false</c> otherwise.</returns>
        private Boolean ShowOpenDialog(String filter, String preSelectedFile, out String filename, Int32 preSelectedFilterIndex = 0)
        {
            Boolean returnValue;
            filename = "";
            String[] filenames;
            // The assignment inside the condition keeps the dialog's result for the return.
            // filenames[0] is read only after OK, when at least one file was chosen.
            if (returnValue = OpenOpenDialog(filter, preSelectedFile, false, out filenames, preSelectedFilterIndex))
            {
                filename = filenames[0];
            }
            return returnValue;
        }

        /// <summary>
        /// Opens the open dialog file.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="preSelectedFile"> file to preselect the filename and folder to select in dialog</param>
        /// <param name="filenames">The filenames.</param>
        /// <returns><c>true</c> if file was selected by user, <c>false</c> otherwise.</returns>
        private Boolean OpenOpenDialog(String filter, String preSelectedFile, Boolean multiSelect, out String[] filenames, Int32 preSelectedFilterIndex = 0)
        {
            Boolean returnValue = false;
            OpenFileDialog ofd = new OpenFileDialog();
            // Starting with one empty entry gives callers an array that can be indexed even when
            // the dialog is cancelled.
            filenames = new[] { "" };
            // With CheckFileExists set, an OK result always carries existing, non-empty file
            // names.
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            ofd.RestoreDirectory = true;
            ofd.Multiselect = multiSelect;
            ofd.Filter = filter;
            ofd.FilterIndex = preSelectedFilterIndex;
            try
            {
                // An existing file opens the dialog in its folder with its name preselected. An
                // existing folder opens inside that folder. Anything else only keeps the name
                // part, so a nonexistent path "C:\x\y.s19" preselects "y.s19" without changing the
                // folder.
                if (File.Exists(preSelectedFile))
                {
                    ofd.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(preSelectedFile));
                    ofd.FileName = Path.GetFileName(preSelectedFile);                    
                }
                else if(Directory.Exists(preSelectedFile))
                {
                    ofd.InitialDirectory = Path.GetFullPath(preSelectedFile);
                }
                else
                {
                    ofd.FileName = Path.GetFileName(preSelectedFile);
                }
            }
            catch (Exception e)
            {
                if (e is ArgumentException
                    || e is SecurityException
                    || e is ArgumentNullException
                    || e is NotSupportedException
                    || e is PathTooLongException)
                {
                    ofd.InitialDirectory = "";
                }
                else
                {
                    throw;
                }
            }
            
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                returnValue = true;
                // FileNames holds one entry in single-select mode and one or more in multi-select
                // mode.
                filenames = ofd.FileNames;
            }
			return returnValue;
        }


        private Boolean ValidAOCFirmware(String fileName, MCV mcv)
        {
            SoftwareStruct softwareStruct;
            // A name that TryParse cannot read is rejected at once, whatever the access level.
            if (SoftwareStruct.TryParse(fileName, out softwareStruct))
            {
                if (this.AccessLevel >= AccessLevel_t.Administrator && softwareStruct.MCU == MCU.AOC)
                {
                    return true;
                }
                // For CameraV5 AOC files, the AOC boot version must be in the range 100 to 299, or
                // the AOC must report that it is in its bootloader. For example, a boot version of
                // 250 passes, while 300 passes only in the bootloader. The return value of
                // CheckIfAOCInBootloader is not checked; only its out flag is used.
                if (softwareStruct.ProductNumber == ProductNumberWithOffset.CameraV5 && softwareStruct.MCU == MCU.AOC)
                {
                    Boolean inBootLoader = false;
                    mcv.CheckIfAOCInBootloader(out inBootLoader);
                    if (((UInt16)inputRegister.AOC_BootVersion >= 100 && (UInt16)inputRegister.AOC_BootVersion < 300) || inBootLoader)
                    {
                        return true;
                    }
                }
                else
                if (softwareStruct.ProductNumber == ProductNumberWithOffset.CameraV4 && softwareStruct.MCU == MCU.AOC && softwareStruct.Variant == "A")
                {
                    if ((UInt16)inputRegister.AOC_BootVersion >= 400 && (UInt16)inputRegister.AOC_BootVersion < 500)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private Boolean ValidMOCFirmware(String fileName)
        {
            SoftwareStruct softwareStruct;
            if (SoftwareStruct.TryParse(fileName, out softwareStruct))
            {
                if (this.AccessLevel >= AccessLevel_t.Administrator && softwareStruct.MCU == MCU.MOC)
                {
                    return true;
                }
                if (softwareStruct.ProductNumber == ProductNumberWithOffset.CameraV5 && softwareStruct.MCU == MCU.MOC)
                {
                    if((softwareStruct.Variant == "F" && ((UInt16)inputRegister.MOC_BootVersion >= 200 && (UInt16)inputRegister.MOC_BootVersion < 300))
                        || (softwareStruct.Variant == "B" && ((UInt16)inputRegister.MOC_BootVersion >= 100 && (UInt16)inputRegister.MOC_BootVersion < 200))
                        || (softwareStruct.Variant == "I" && ((UInt16)inputRegister.MOC_BootVersion >= 300 && (UInt16)inputRegister.MOC_BootVersion < 400))
                        )
                    {
                        return true;
                    }
                }
                else
                if (softwareStruct.ProductNumber == ProductNumberWithOffset.CameraV4 && softwareStruct.MCU == MCU.MOC && softwareStruct.Variant == "B")
                {
                    if ((UInt16)inputRegister.MOC_BootVersion >= 400 && (UInt16)inputRegister.MOC_BootVersion < 500)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private Boolean ValidGOCFirmware(String fileName)
        {
            SoftwareStruct softwareStruct;
            if (SoftwareStruct.TryParse(fileName, out softwareStruct))
            {
                if (this.AccessLevel >= AccessLevel_t.Administrator && softwareStruct.MCU == MCU.GOC)
                {
                    return true;
                }
                // Outside the Administrator case, a GOC file needs only the CameraV5HE product
                // number. No boot version is checked.
                if (softwareStruct.ProductNumber == ProductNumberWithOffset.CameraV5HE && softwareStruct.MCU == MCU.GOC)
                {
                    return true;
                }
            }
            return false;
        }

        private Boolean ValidHMIFirmware(String fileName)
        {
            SoftwareStruct softwareStruct;
            // Only the product number is tested here. Neither the MCU nor the access level plays a
            // part.
            if (SoftwareStruct.TryParse(fileName, out softwareStruct) && softwareStruct.ProductNumber == ProductNumberWithOffset.CameraV5HMI)
            {
                return true;
            }
            return false;
        }

        private Boolean ValidConfig(String fileName, ConfigType_t type)
        {
			ConfigStruct config;
			// The conditions are short-circuited in order, so the variant and version checks run
			// only on a parsed config of the requested type.
			if (ConfigStruct.TryParse(fileName, out config)
				&& config.ConfigType == type
				&& config.VariantMatchesData()
				&& config.VersionMatchesData()
			   )
			{
				return true;
			}
            return false;
        }
        /// <summary>
        /// Handles the Click event of the buttonOpenSelect control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void buttonOpenSelectClick(object sender, EventArgs e)
        {
            String filter = "";
            String[] filenames = new[] { "" };
            Boolean multiSelect;

            // Only the production motor and fan buttons allow several files, because those
            // settings are stored as file lists.
            if (this.buttonProductionWriteMotorConfigSelect.Equals(sender) || this.buttonProductionWriteFanConfigSelect.Equals(sender))
            {
                multiSelect = true;
            }
            else
            {
                multiSelect = false;
            }


            // Each group of buttons gets the file filter for its content. A sender that matches no
            // group opens the dialog with an empty filter.
            if (buttonProductionWriteAOC_SW_Select.Equals(sender) || buttonProductionWriteMOC_SW_Select.Equals(sender) || buttonFirmwareAOCSelectFile.Equals(sender) || buttonFirmwareMOCSelectFile.Equals(sender) || buttonFirmwareGOCSelectFile.Equals(sender) || buttonFirmwareHMISelectFile.Equals(sender))
            {
                filter = fileDialogFilterSRecord;
            }
			else if (buttonProductionWriteControllerConfigSelect.Equals(sender) || buttonFirmwareControllerSelectFile.Equals(sender))
			{
				// Joining two filter strings with "|" gives the dialog two selectable filter
				// entries, the current format and the legacy one.
				filter = fileDialogFilterControllerConfig + "|" + fileDialogFilterControllerConfigLegacy;
			}
            else if(buttonProductionWriteMotorConfigSelect.Equals(sender) || buttonFirmwareMotorSelectFile.Equals(sender))
            {
				filter = fileDialogFilterMotorConfig;
            }
            else if (buttonProductionWriteFanConfigSelect.Equals(sender) || buttonFirmwareFanSelectFile.Equals(sender))
            {
				filter =  fileDialogFilterFanConfig;
            }
			else if (buttonProductionWriteGridConfigSelect.Equals(sender) || buttonFirmwareGridSelectFile.Equals(sender))
			{
				filter = fileDialogFilterGridConfig;
			}
			else if (buttonProductionWriteUserConfigSelect.Equals(sender) || buttonFirmwareUserSelectFile.Equals(sender))
            {
                filter = fileDialogFilterUserData + "|" + fileDialogFilterUserDataLegacy;
            }

            // An empty preSelectedFile matches neither a file nor a folder, so the dialog opens in
            // its default folder.
            if (this.OpenOpenDialog(filter, "", multiSelect, out filenames))
            {
                // Production buttons update both the text box and productionConfig right away.
                // Firmware-tab buttons below only fill their text box.
                if (this.buttonProductionWriteAOC_SW_Select.Equals(sender))
                {
                    this.textBoxProductionAOC_SW_File.Text = filenames[0];
                    productionConfig.AOC_ProgrammFile = filenames[0];
                }
                else if (this.buttonProductionWriteMOC_SW_Select.Equals(sender))
                {
                    this.textBoxProductionMOC_SW_File.Text = filenames[0];
                    productionConfig.MOC_ProgrammFile = filenames[0];
                }
				else if (this.buttonProductionWriteGOC_SW_Select.Equals(sender))
				{
					this.textBoxProductionGOC_SW_File.Text = filenames[0];
					productionConfig.GOC_ProgrammFile = filenames[0];
				}
				else if (this.buttonProductionWriteControllerConfigSelect.Equals(sender))
                {
                    this.textBoxProductionControllerConfigFile.Text = filenames[0];
                    productionConfig.ControllerConfigFile = filenames[0];
                }
                else if (this.buttonProductionWriteMotorConfigSelect.Equals(sender))
                {
                    this.textBoxProductionMotorConfigFiles.Text = StringArrayToString(filenames);
                    productionConfig.MotorConfigFiles = filenames;
                }
                else if (this.buttonProductionWriteFanConfigSelect.Equals(sender))
                {
                    this.textBoxProductionFanConfigFiles.Text = StringArrayToString(filenames);
                    productionConfig.FanConfigFiles = filenames;
                }
				else if (this.buttonProductionWriteGridConfigSelect.Equals(sender))
				{
					this.textBoxProductionGridConfigFiles.Text = filenames[0];
					productionConfig.GridConfigFile = filenames[0];
				}
				else if (this.buttonProductionWriteUserConfigSelect.Equals(sender))
                {
                    this.textBoxProductionUserConfigFile.Text = filenames[0];
                    productionConfig.UserConfigFile = filenames[0];
                }
				else if (this.buttonFirmwareAOCSelectFile.Equals(sender))
                {
                    this.textBoxFirmwareAOCFile.Text = filenames[0];
                    // Moving the caret near the end scrolls long paths so the file name stays
                    // visible. Length is at least 1 here because OK always returns an existing
                    // file name.
                    this.textBoxFirmwareAOCFile.SelectionStart = this.textBoxFirmwareAOCFile.Text.Length - 1;
                }
				else if (this.buttonFirmwareMOCSelectFile.Equals(sender))
				{
					this.textBoxFirmwareMOCFile.Text = filenames[0];
					this.textBoxFirmwareMOCFile.SelectionStart = this.textBoxFirmwareMOCFile.Text.Length - 1;
				}
				else if (this.buttonFirmwareGOCSelectFile.Equals(sender))
				{
                    this.textBoxFirmwareGOCFile.Text = filenames[0];
                    this.textBoxFirmwareGOCFile.SelectionStart = this.textBoxFirmwareGOCFile.Text.Length - 1;
				}
				else if (this.buttonFirmwareHMISelectFile.Equals(sender))
                {
                    this.textBoxFirmwareHMIFile.Text = filenames[0];
                    this.textBoxFirmwareHMIFile.SelectionStart = this.textBoxFirmwareHMIFile.Text.Length - 1;
                }
				else if (this.buttonFirmwareControllerSelectFile.Equals(sender))
                {
                    this.textBoxFirmwareControllerFile.Text = filenames[0];
                    this.textBoxFirmwareControllerFile.SelectionStart = this.textBoxFirmwareControllerFile.Text.Length - 1;
                }
                else if (this.buttonFirmwareMotorSelectFile.Equals(sender))
                {
                    this.textBoxFirmwareMotorFile.Text = StringArrayToString(filenames);
                    this.textBoxFirmwareMotorFile.SelectionStart = this.textBoxFirmwareMotorFile.Text.Length - 1;
                }
                else if (this.buttonFirmwareFanSelectFile.Equals(sender))
                {
                    this.textBoxFirmwareFanFile.Text = StringArrayToString(filenames);
                    this.textBoxFirmwareFanFile.SelectionStart = this.textBoxFirmwareFanFile.Text.Length - 1;
                }
				else if (this.buttonFirmwareGridSelectFile.Equals(sender))
                {
                    this.textBoxFirmwareGridFile.Text = StringArrayToString(filenames);
                    this.textBoxFirmwareGridFile.SelectionStart = this.textBoxFirmwareGridFile.Text.Length - 1;
                }
				else if (this.buttonFirmwareUserSelectFile.Equals(sender))
                {
                    this.textBoxFirmwareUserFile.Text = filenames[0];
                    this.textBoxFirmwareUserFile.SelectionStart = this.textBoxFirmwareUserFile.Text.Length - 1;
                }
            } 
        }

        /// <summary>
        /// Handles the Click event of the buttonStartBackgroundWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ButtonStartBackgroundWorkerClick(object sender, EventArgs e)
        {
            //WaitForBackgroundWorkerToComplete
            DateTime endTime = DateTime.UtcNow.AddMilliseconds(1500);
            // Waits up to 1.5 seconds for any running worker to finish, polling every 250 ms,
            // about six times. DoEvents lets the workers' completion events run on the UI thread
            // in the meantime.
            while ((this.backgroundWorkerGetVersion.IsBusy || this.backgroundWorkerOperate.IsBusy || this.backgroundWorkerProgram.IsBusy) && endTime.CompareTo(DateTime.UtcNow) > 0)
            {
                Application.DoEvents();
                Thread.Sleep(250);
            }
            // RunWorkerAsync throws on a busy worker, so the version read starts only when all
            // three workers are idle. Otherwise the click is dropped without a message.
            if (!this.backgroundWorkerGetVersion.IsBusy && !this.backgroundWorkerOperate.IsBusy && !this.backgroundWorkerProgram.IsBusy)
            {
                // The clicked button is passed as the worker's argument.
                this.backgroundWorkerGetVersion.RunWorkerAsync(sender);
            }
        }

        /// <summary>
        /// Handles the Click event of the buttonCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ButtonCancelClick(object sender, EventArgs e)
        {
            // CancelAsync only requests cancellation of the version-read worker. The worker has to
            // check CancellationPending to stop, and the other two workers are not affected.
            this.backgroundWorkerGetVersion.CancelAsync();
        }

		private Boolean CheckFirmwareLockAndGiveErrorMessageBoxWhenItIsSet(MCV mcv)
		{
			Boolean firmwareLocked = false;
			// Returns whether the lock could be read, not whether it is set. A locked device still
			// returns true after the message, so callers that must stop on a lock need the
			// message, not this value.
			Boolean result = mcv.ReadFirmwareLock_OpenClose(out firmwareLocked);
			if (result)
			{
				if (firmwareLocked)
				{
					MessageBox.Show("Firmware is locked");
				}
			}
			return result;
		}
		/// <summary>
		/// Programs the chosen MCU from its firmware text box. For Developer or higher and a device
		/// Version of 219 or more, the lock is read and cleared first. If it was set, it is locked
		/// again after programming. The returned value is true only when programming and, if it
		/// happens, the relock both succeed.
		/// </summary>
		private Boolean AllowFirmwareUpdateEvenIfFirmwareIsLocked(MCV mcv, MCU mcu)
		{
			Boolean firmwareLocked = false;
			Boolean result = false;
			// Below Developer, or with a device Version under 219, the lock is not read.
			// firmwareLocked then stays false and no relock happens.
			if (this.AccessLevel >= AccessLevel_t.Developer && (UInt16)inputRegister.Version >= 219)
			{
				result = mcv.ReadAndClearFirmwareLocked_OpenClose(out firmwareLocked);
			}
			switch (mcu)
			{
				case MCU.AOC:
					// The programming result overwrites the result of the lock read, so a failed
					// lock read does not stop programming.
					result = mcv.ProgramAOC_OpenClose(this.textBoxFirmwareAOCFile.Text, -1);
					break;
				case MCU.MOC:
					result = mcv.ProgramMOC_OpenClose(this.textBoxFirmwareMOCFile.Text);
					break;
				case MCU.GOC:
					result = mcv.ProgramGOC_OpenClose(this.textBoxFirmwareGOCFile.Text);
					break;
				default:
					// An MCU other than AOC, MOC or GOC is only logged; result keeps whatever the
					// lock read returned.
					log.Debug(String.Format("Got unhandled MCU type: {0}", mcu));
					break;
			}
			// Relocking runs even if programming failed, so a cleared lock is always restored. A
			// failed programming stays a failure.
			if (firmwareLocked)
			{
				result = mcv.LockTheFirmware_OpenClose() && result;
			}
			return result;
		}

		private Boolean CheckMOCInBootloaderAndGiveErrorMessageBoxIfTrue(MCV mcv)
		{
			Boolean MOCInBootLoader = false;
			// Unlike the firmware lock check, this returns the bootloader flag rather than the
			// success of the check. If the check fails, the flag is whatever the out parameter was
			// set to, and no message appears.
			Boolean result = mcv.CheckIfMOCInBootloader(out MOCInBootLoader);
			if (result)
			{
				if (MOCInBootLoader)
				{
					// The message asks for the MOC to be reprogrammed before the GOC firmware
					// while the MOC is in its bootloader.
					MessageBox.Show("MOC is in Bootloader!\nFirst reprogram MOC, then GOC firmware.");
				}
			}
			return MOCInBootLoader;
		}
	}
}
