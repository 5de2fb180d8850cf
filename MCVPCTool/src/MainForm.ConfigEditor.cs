/*
 * Runs the Info tab, the About text and the config editor tab of the main form. The editor keeps
 * one shared ControllerMotorFanUserConfig and mirrors it in dataGridViewMotorFanConfig. The open
 * and get handlers replace that object or its ContentDescriptions and then refill the grid. The
 * grid handlers write each edit back by row index, so grid rows and ContentDescriptions entries
 * must stay aligned one to one. ConfigEdit_LoadingConfigDiscriptor and
 * ConfigEdit_DoNotHandleValueChange make the change handler skip its work. Device reads, device
 * writes and product ID writes all go through ButtonStartBackgroundWorkerClick with the clicked
 * control as sender.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Media;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using NPlot;
using LANNERIO.DV.Common;
using LANNERIO.DataTypes;
using LANNERIO.MCV;
using log4net;

#endregion

namespace MCV_PC_Tool
{
	/// <summary>
	/// This is the MCV PC Tool application main form.
	/// </summary>
	public partial class MainForm : Form
	{
		#region Info tab methods

		/// <summary>
		/// Shared ValueChanged handler for the product ID inputs. It finds the control by reference
		/// equality with sender and casts the decimal Value to the field's type. An explicit
		/// decimal-to-integer cast throws OverflowException when out of range, so each control's
		/// Minimum and Maximum must fit its field.
		/// </summary>
		private void NumericUpDownInfoProductIdValueChanged(object sender, EventArgs e)
		{
			if (numericUpDownInfoProductIdProductOrderNumber.Equals(sender))
			{
				productID.ProductionOrderNumber = (int)
				                                  (sender as NumericUpDown).Value;
			}
			else if (numericUpDownInfoProductIdSerialOfBatch.Equals(sender))
			{
				productID.SerialNumberOfBatch = (ushort)
				                                (sender as NumericUpDown).Value;
			}
			else if (numericUpDownInfoProductIDPassword.Equals(sender))
			{
				// The password is kept apart from productID; ButtonInfoProductIdSetClick checks it
				// before any write starts.
				productIDPassword = (ushort)
				                    (sender as NumericUpDown).Value;
			}
			else if (numericUpDownInfoProductIdWeek.Equals(sender))
			{
				productID.ProductionWeek = (byte)
				                           (sender as NumericUpDown).Value;
			}
			else if (numericUpDownInfoProductIdYear.Equals(sender))
			{
				productID.ProductionYear = (byte)
				                           (sender as NumericUpDown).Value;
			}
            else if (textBoxInfoProductIDName.Equals(sender))
            {
                // This sender is a text box, so the name is read from its Text and not through the
                // NumericUpDown cast used above.
                productID.ProductName = textBoxInfoProductIDName.Text;
            }
		}

		private void ButtonInfoProductIdSetClick(object sender, EventArgs e)
		{
			// A password of 0 counts as not set and blocks the write. Any other value starts the
			// shared background worker with the same sender and arguments.
			if (productIDPassword == 0)
			{
				MessageBox.Show("Password is not set!", "Info", MessageBoxButtons.OK,
				                MessageBoxIcon.Asterisk);
			}
			else
			{
				ButtonStartBackgroundWorkerClick(sender, e);
			}
		}

        /// <summary>
        /// Builds the About box from the file version resource of the running assembly, plus the
        /// access level name and fixed contact lines.
        /// </summary>
        private void tabPageAboutInit()
        {

            Assembly MCV_PC_ToolAssembly = Assembly.GetExecutingAssembly();
            FileVersionInfo MCV_PC_ToolFileVersion = FileVersionInfo.GetVersionInfo(MCV_PC_ToolAssembly.Location);

            List<string> l = new List<string>();
            l.Add(MCV_PC_ToolFileVersion.ProductName);
            l.Add(string.Format("Version {0}.{1}", MCV_PC_ToolFileVersion.ProductMajorPart, MCV_PC_ToolFileVersion.ProductMinorPart));
            // The build part is shown only below 50000. For example, 2.3.120 gives "Version
            // 2.3.120" and 2.3.50001 gives "Version 2.3".
            if (MCV_PC_ToolFileVersion.ProductBuildPart < 50000)
            {
                // Appends to the last entry, which at this point is the version line just added.
                l[l.Count - 1] += "." + MCV_PC_ToolFileVersion.ProductBuildPart;
            }
            l.Add("");
            l.Add(GetAccessLevelName(AccessLevel) + " access level");
            l.Add("");
            l.Add(MCV_PC_ToolFileVersion.LegalCopyright);
            l.Add("");
            l.Add("");
            l.Add(MCV_PC_ToolFileVersion.CompanyName);
            l.Add("Example Street 1");
            l.Add("0000 Example City, Example Country");
            l.Add("Tel. +00 00 00 00 00");
            l.Add("info@company.example");
            l.Add("");
            l.Add("www.company.example");
            // Assigning Lines replaces the whole text box content with the list built above.
            textBoxAbout.Lines = l.ToArray();
        }
		#endregion


		#region Motor/Fan/User Config Settings tab
		/// <summary>
		/// Fills the config type selector and the data type column's choices from their enums.
		/// </summary>
		private void tabPageMotor_FanConfigInit()
		{
			comboBoxMotorFanConfigConfigType.Items.Clear();
			comboBoxMotorFanConfigConfigType.Items.AddRange(Enum.GetNames(typeof(ConfigType_t)));
			// Removed by name, as the list holds names; they are the enum's last values, so each
			// remaining index is still its value.
			comboBoxMotorFanConfigConfigType.Items.Remove(ConfigType_t.UserConfigVersion3.ToString());
			comboBoxMotorFanConfigConfigType.Items.Remove(ConfigType_t.UserConfigVersion2.ToString());
			comboBoxMotorFanConfigConfigType.Items.Remove(ConfigType_t.None.ToString());
			// Moving the selection to index 0 after Clear raises SelectedIndexChanged, which
			// stores the matching ConfigType_t in the current config.
			comboBoxMotorFanConfigConfigType.SelectedIndex = 0;

			// These names are the strings that CellValidating and the grid cells parse back with
			// Enum.TryParse, so the column holds enum names, not numbers.
			ColumnDataType.Items.Clear();
			ColumnDataType.Items.AddRange(Enum.GetNames(typeof(Config_t.DataType)));

		}

		/// <summary>
		/// Three tiers. OJINTERN keeps the full editor. Engineer_Plus keeps the tab but hides the
		/// descriptor and file tools and makes every described column except ColumnValue read-only,
		/// so only values can change. Every other level loses the tab.
		/// </summary>
		private void Motor_FanConfigApplyAccessLevel()
		{
            if (AccessLevel == AccessLevel_t.OJINTERN)
            {
            }
			else if (AccessLevel == AccessLevel_t.Engineer_Plus)
			{
				buttonMotorFanConfigDescriptorSave.Hide();
				buttonMotorFanConfigDescriptorOpen.Hide();
				buttonMotorFanConfigGetControllerConfig.Hide();
				buttonMotorFanConfigDescriptorInsertLine.Hide();
				buttonMotorFanConfigDescriptorOpenAndReplace.Hide();
				buttonMotorFanConfigDescriptorInsertLine.Hide();
				numericUpDownMotorFanConfigConfigVersion.Hide();
				labelMotorFanConfigConfigVersion.Hide();
				buttonMotorFanConfigGetGridConfig.Hide();                

				// With adding and deleting turned off, the UserAddedRow and UserDeletingRow paths
				// cannot run at this level, so rows stay aligned with the loaded descriptions.
				dataGridViewMotorFanConfig.AllowUserToAddRows = false;
				dataGridViewMotorFanConfig.AllowUserToDeleteRows = false;

				// Columns are found by their designer names; a renamed column makes this indexer
				// return null.
				dataGridViewMotorFanConfig.Columns["ColumnName"].ReadOnly = true;

				dataGridViewMotorFanConfig.Columns["ColumnOffset"].ReadOnly = true;
				dataGridViewMotorFanConfig.Columns["ColumnOffset"].Visible = false;
				dataGridViewMotorFanConfig.Columns["ColumnBit"].ReadOnly = true;
				dataGridViewMotorFanConfig.Columns["ColumnBit"].Visible = false;
				dataGridViewMotorFanConfig.Columns["ColumnDataType"].ReadOnly = true;
				dataGridViewMotorFanConfig.Columns["ColumnDataType"].Visible = false;

				dataGridViewMotorFanConfig.Columns["ColumnResolution"].ReadOnly = true;
				dataGridViewMotorFanConfig.Columns["ColumnMin"].ReadOnly = true;
				dataGridViewMotorFanConfig.Columns["ColumnMax"].ReadOnly = true;
				dataGridViewMotorFanConfig.Columns["ColumnDefault_Value"].ReadOnly = true;
				dataGridViewMotorFanConfig.Columns["ColumnUnit"].ReadOnly = true;
				dataGridViewMotorFanConfig.Columns["ColumnDescription"].ReadOnly = true;

				// Change tabPage text to e.g Motor/Fan/User Config set up
				tabPageMotor_Fan_ControllerConfig.Text = "Motor/Fan/User Config";

				// The config type cannot be changed here, so ConfigType stays as loaded or as set
				// at init.
				comboBoxMotorFanConfigConfigType.Enabled = false;

			}
			else
			{
				tabControlMain.TabPages.Remove(tabPageMotor_Fan_ControllerConfig);
			}
		}

        /// <summary>
        /// Commits the edit as soon as the cell turns dirty, but only for value cells of Boolean
        /// rows and for the data type combo. CellValueChanged then runs at once rather than when
        /// the cell loses focus. The Boolean check reads ContentDescriptions at the current row
        /// index.
        /// </summary>
        private void DataGridViewMotorFanConfigCurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (dataGridViewMotorFanConfig.CurrentCell != null)
            {
                if (ControllerMotorFanUserConfig.ContentDescriptions[dataGridViewMotorFanConfig.CurrentCell.RowIndex].DataType == Config_t.DataType.Boolean)
                {
                    if (dataGridViewMotorFanConfig.CurrentCell.OwningColumn.Name == "ColumnValue" || dataGridViewMotorFanConfig.CurrentCell.OwningColumn.Name == "ColumnDefault_Value")
                    {
                        dataGridViewMotorFanConfig.EndEdit();
                    }

                }
                if (dataGridViewMotorFanConfig.CurrentCell.OwningColumn.Name == "ColumnDataType")
                {
                    dataGridViewMotorFanConfig.EndEdit();
                }
            }
        }

        /// <summary>
        /// Copies the version straight into the shared config; nothing here checks the value.
        /// </summary>
        private void NumericUpDownMotorFanConfigConfigVersionValueChanged(object sender, EventArgs e)
        {
            ControllerMotorFanUserConfig.ConfigVersion = (int)numericUpDownMotorFanConfigConfigVersion.Value;
        }

		/// <summary>
		/// Loads a config data file together with its descriptor. The descriptor comes from the
		/// ConfigPath setting and is chosen by the extension of the picked file. The controller
		/// filter is offered only to OJINTERN. The selected config type index plus one is passed as
		/// the dialog's filter choice.
		/// </summary>
		private void ButtonMotorFanConfig_OpenConfigClick(object sender, EventArgs e)
		{
            string fileName;
            string filter = fileDialogFilterMotorConfig + "|" + fileDialogFilterFanConfig + "|" + fileDialogFilterGridConfig;
            if (AccessLevel == AccessLevel_t.OJINTERN)
            {
                filter += "|" + fileDialogFilterControllerConfig;
            }
            filter += "|" + fileDialogFilterUserData;

            if (ShowOpenDialog(filter, "", out fileName, comboBoxMotorFanConfigConfigType.SelectedIndex + 1) == true)
            {
                try
                {
                    // If no extension matches, pathFileName stays as the bare folder path and that
                    // is what gets loaded.
                    string pathFileName = ConfigurationManager.AppSettings["ConfigPath"] + "\\";

                    string extentionOfFile = System.IO.Path.GetExtension(fileName);
                    if (extentionOfFile == fileDialogFilterMotor)
                    {
                        pathFileName += ConfigurationManager.AppSettings["MotorConfigDescriptorFilePM"];
                    }
                    else if (extentionOfFile == fileDialogFilterFan)
                    {
                        pathFileName += ConfigurationManager.AppSettings["FanConfigDescriptorFile"];
                    }
                    else if (extentionOfFile == fileDialogFilterGrid)
                    {
                        pathFileName += ConfigurationManager.AppSettings["GridConfigDescriptorFile"];
                    }
                    else if (extentionOfFile == fileDialogFilterController)
                    {
                        pathFileName += ConfigurationManager.AppSettings["ControllerConfigDescriptorFile"];
                    }
                    else if(extentionOfFile == fileDialogFilterUser)
                    {
                        pathFileName += ConfigurationManager.AppSettings["UserConfigDescriptorFileVersion1"];
                    }
                    // The descriptor load replaces the shared object, and Data is filled
                    // afterwards from the picked file. A failure in either step leaves the field
                    // in whatever state that step reached.
                    ControllerMotorFanUserConfig = Config_t.LoadConfigDescription(pathFileName);
                    ControllerMotorFanUserConfig.Data = Config_t.LoadConfig(fileName);

                    // User files are first read with the version-1 layout. Their "Version" entry
                    // then maps to a structure version. For 2 or 3, the matching descriptor's
                    // ContentDescriptions and ConfigVersion replace the current ones, while Data
                    // and ConfigType are kept. For example, a structure version of 3 switches to
                    // the version 3 descriptor.
                    if (ControllerMotorFanUserConfig.ConfigType == ConfigType_t.UserConfigVersion1)
                    {
                        object udfVersion = ControllerMotorFanUserConfig.GetData("Version", 1);
                        if (udfVersion != null)
                        {
                            ushort structureVersion = LANNERIO.MCV.MCV.GetUsesUDFStructureVersionFromUDFVersion((ushort)udfVersion);
                            if (structureVersion == 2)
                            {
                                pathFileName = ConfigurationManager.AppSettings["ConfigPath"] + "\\" + ConfigurationManager.AppSettings["UserConfigDescriptorFileVersion2"];
                            }
                            else if (structureVersion == 3)
                            {
                                pathFileName = ConfigurationManager.AppSettings["ConfigPath"] + "\\" + ConfigurationManager.AppSettings["UserConfigDescriptorFileVersion3"];
                            }
                            // A structure version above 3 leaves pathFileName on the version-1
                            // descriptor, so that same descriptor is loaded again here.
                            if (structureVersion >= 2)
                            {
                                Config_t config = Config_t.LoadConfigDescription(pathFileName);
                                ControllerMotorFanUserConfig.ContentDescriptions = config.ContentDescriptions;
                                ControllerMotorFanUserConfig.ConfigVersion = config.ConfigVersion;
                            }
                        }
                    }
                    else if (ControllerMotorFanUserConfig.ConfigType == ConfigType_t.Motor)
                    {
                        // Motor files are opened with the PM descriptor. When their MotorType byte
                        // equals AC3ph, the AC descriptor's layout and version are swapped in over
                        // the same Data.
                        byte type = ControllerMotorFanUserConfig.GetData<byte>("MotorType", 1);
                        if (type == (byte)MotorType_t.AC3ph)
                        {
                            pathFileName = ConfigurationManager.AppSettings["ConfigPath"] + "\\" +
                                                           ConfigurationManager.AppSettings["MotorConfigDescriptorFileAC"];
                            Config_t config = Config_t.LoadConfigDescription(pathFileName);
                            ControllerMotorFanUserConfig.ContentDescriptions = config.ContentDescriptions;
                            ControllerMotorFanUserConfig.ConfigVersion = config.ConfigVersion;
                        }
                    }
                    // The grid is refilled only after the descriptions are final, so every row
                    // shows the layout matching the loaded type.
                    MotorFanConfig_CopyConfigDescriptionToGridView();

                    textBoxMotorFanConfigFileName.Text = fileName;
                }
                catch (Exception ex)
                {
                    // Only the listed I/O and argument errors are shown to the user. Anything else
                    // is rethrown with its stack kept by the bare throw.
                    if (ex is ArgumentException || ex is ArgumentNullException ||
                        ex is FileNotFoundException || ex is DirectoryNotFoundException ||
                        ex is IOException || ex is InvalidOperationException)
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
		/// Picks the save filter from ConfigType. Types not listed here, such as None, leave the
		/// filter as an empty string. Saving writes the data through SaveConfig.
		/// </summary>
		private void ButtonMotorFanConfig_SaveConfigClick(object sender, EventArgs e)
		{
			string filter = "";
			string dlgFileName;
			// ContentDescriptions is null until a descriptor has been loaded, which is the
			// "nothing loaded" test used by the save and send handlers.
			if (ControllerMotorFanUserConfig.ContentDescriptions == null)
			{
				MessageBox.Show("There is no config present to save");
				return;
			}
			if (ControllerMotorFanUserConfig.ConfigType == ConfigType_t.Motor)
			{
				filter = fileDialogFilterMotorConfig;
			}
			else if (ControllerMotorFanUserConfig.ConfigType == ConfigType_t.Fan)
			{
				filter = fileDialogFilterFanConfig;
			}
			else if (ControllerMotorFanUserConfig.ConfigType == ConfigType_t.Grid)
			{
				filter = fileDialogFilterGridConfig;
            }
            else if (ControllerMotorFanUserConfig.ConfigType == ConfigType_t.ControllerConfig)
            {
				filter = fileDialogFilterControllerConfig;
			}

			else if (ControllerMotorFanUserConfig.ConfigType == ConfigType_t.UserConfigVersion1)
			{
				filter = fileDialogFilterUserData;
			}

			if (ShowSaveDialog(filter, "", out dlgFileName) == true)
			{
				try
				{
					ControllerMotorFanUserConfig.SaveConfig(dlgFileName);
				}
				catch (Exception ex)
				{
					// Saving also reports access, path length and security errors, which the open
					// handlers above do not catch.
					if (ex is UnauthorizedAccessException || ex is ArgumentException ||
						ex is ArgumentNullException || ex is FileNotFoundException ||
						ex is DirectoryNotFoundException || ex is IOException ||
						ex is InvalidOperationException || ex is PathTooLongException ||
						ex is SecurityException)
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
		/// Writes only the layout, through the static SaveConfigDescription, and uses the
		/// descriptor filter whatever the config type.
		/// </summary>
		private void ButtonMotorFanConfig_DescriptorSaveClick(object sender, EventArgs e)
		{
			if (ControllerMotorFanUserConfig.ContentDescriptions == null)
			{
				MessageBox.Show("There is no config-descriptor to save");
				return;
			}

			string dlgFileName;

			if (ShowSaveDialog(fileDialogFilterConfigDescriptor, "", out dlgFileName) == true)
			{
				try
				{
					Config_t.SaveConfigDescription(dlgFileName, ControllerMotorFanUserConfig);
				}
				catch (Exception ex)
				{
					if (ex is UnauthorizedAccessException || ex is ArgumentException ||
						ex is ArgumentNullException || ex is FileNotFoundException ||
						ex is DirectoryNotFoundException || ex is IOException ||
						ex is InvalidOperationException || ex is PathTooLongException ||
						ex is SecurityException)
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
		/// Replaces the whole shared object with the one read from the descriptor file. Data loaded
		/// earlier is therefore no longer held by the field.
		/// </summary>
		private void ButtonMotorFanConfig_DescriptorOpenClick(object sender, EventArgs e)
		{
			string dlgFileName;

			// The last argument here is 0, whereas the data open passes the selected type index
			// plus one.
			if (ShowOpenDialog(fileDialogFilterConfigDescriptor, "", out dlgFileName, 0) == true)
			{
				try
				{
					ControllerMotorFanUserConfig = Config_t.LoadConfigDescription(dlgFileName);

					MotorFanConfig_CopyConfigDescriptionToGridView();

					textBoxMotorFanConfigFileName.Text = dlgFileName;
				}
				catch (Exception ex)
				{
					if (ex is UnauthorizedAccessException || ex is ArgumentException ||
						ex is ArgumentNullException || ex is FileNotFoundException ||
						ex is DirectoryNotFoundException || ex is IOException ||
						ex is InvalidOperationException || ex is PathTooLongException ||
						ex is SecurityException)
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
		/// Unlike DescriptorOpen, this keeps the current object and its Data. Only the
		/// descriptions, type and version are taken from the file, so the existing data is shown
		/// under the new layout.
		/// </summary>
		private void ButtonMotorFanConfigDescriptorOpenAndReplaceClick(object sender, EventArgs e)
		{
			string dlgFileName;

			if (ShowOpenDialog(fileDialogFilterConfigDescriptor, "", out dlgFileName, 0) == true)
			{
				try
				{
					Config_t tempContent = Config_t.LoadConfigDescription(dlgFileName);
					ControllerMotorFanUserConfig.ContentDescriptions = tempContent.ContentDescriptions;
                    ControllerMotorFanUserConfig.ConfigType = tempContent.ConfigType;
                    ControllerMotorFanUserConfig.ConfigVersion = tempContent.ConfigVersion;
					MotorFanConfig_CopyConfigDescriptionToGridView();

					textBoxMotorFanConfigFileName.Text = dlgFileName;
				}
				catch (Exception ex)
				{
					if (ex is UnauthorizedAccessException || ex is ArgumentException ||
						ex is ArgumentNullException || ex is FileNotFoundException ||
						ex is DirectoryNotFoundException || ex is IOException ||
						ex is InvalidOperationException || ex is PathTooLongException ||
						ex is SecurityException)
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
        /// Prepares a read from the controller. The file name is cleared, the descriptor matching
        /// the clicked button is loaded into a fresh shared object, and then the background worker
        /// is started with that button as sender.
        /// </summary>
        private void ButtonMotorFanConfig_GetConfigFromMCVClick(object sender, EventArgs e)
        {
			textBoxMotorFanConfigFileName.Text = "";
			try
			{
				// A sender that matches none of the buttons leaves only the folder path to load.
				string pathFileName = ConfigurationManager.AppSettings["ConfigPath"] + "\\";
                if (buttonMotorFanConfigGetControllerConfig.Equals(sender))
                {
                    pathFileName += ConfigurationManager.AppSettings["ControllerConfigDescriptorFile"];
                }
                else if (buttonMotorFanConfigGetMotorConfig.Equals(sender))
                {
                    pathFileName += ConfigurationManager.AppSettings["MotorConfigDescriptorFilePM"];
                }
                else if (buttonMotorFanConfigGetFanConfig.Equals(sender))
                {
                    pathFileName += ConfigurationManager.AppSettings["FanConfigDescriptorFile"];
                }
                else if (buttonMotorFanConfigGetGridConfig.Equals(sender))
                {
                    pathFileName += ConfigurationManager.AppSettings["GridConfigDescriptorFile"];
                }
                else if (buttonMotorFanConfigGetUserConfig.Equals(sender))
                {
                    pathFileName += ConfigurationManager.AppSettings["UserConfigDescriptorFileVersion1"];
                }

				ControllerMotorFanUserConfig = Config_t.LoadConfigDescription(pathFileName);
				ButtonStartBackgroundWorkerClick(sender, e);
			}
			catch (Exception ex)
			{
				if (ex is ArgumentException || ex is ArgumentNullException ||
				    ex is FileNotFoundException || ex is DirectoryNotFoundException ||
				    ex is IOException || ex is InvalidOperationException)
				{
					MessageBox.Show(ex.Message);
				}
				else
				{
					throw;
				}
			}
        }

		/// <summary>
		/// Sending needs a loaded layout; otherwise the background worker is not started.
		/// </summary>
		private void ButtonMotorFanConfig_SendConfigToMCVClick(object sender, EventArgs e)
		{
			if (ControllerMotorFanUserConfig.ContentDescriptions == null)
			{
				MessageBox.Show("There is no config present to send");
				return;
			}
			ButtonStartBackgroundWorkerClick(sender, e);
		}

		/// <summary>
		/// Inserts an empty entry in the model and the grid at the same index. A normal current row
		/// at 2 gives index 3, right after it. With no current row, an empty grid gives 0 and
		/// otherwise the last row's index is used; with four rows that is 3.
		/// </summary>
		private void ButtonMotorFanConfigDescriptorInsertLineClick(object sender, EventArgs e)
		{
			int index = 0;
			if (dataGridViewMotorFanConfig.CurrentRow != null)
			{
				index = dataGridViewMotorFanConfig.CurrentRow.Index + 1;
				// When the current row is the grid's empty new row, the insert goes before it
				// rather than after it, also when it is the only row.
				if (dataGridViewMotorFanConfig.CurrentRow.IsNewRow)
				{
					index--;
				}
			}
			else
			{
				if (dataGridViewMotorFanConfig.Rows.Count == 1 && dataGridViewMotorFanConfig.Rows[0].IsNewRow)
				{
					index = 0;
				}
				else
				{
					index = dataGridViewMotorFanConfig.Rows.Count - 1;
				}
			}
			// The model entry is inserted before the grid row so both lists shift together and
			// keep row i bound to ContentDescriptions[i].
			ControllerMotorFanUserConfig.Insert(index);
			dataGridViewMotorFanConfig.Rows.Insert(index, 1);
			// Every row from the insert point to the end is refreshed, because each following
			// entry moved down one row.
			for (; index < ControllerMotorFanUserConfig.ContentDescriptions.Length; index++)
			{
				MotorFanConfig_CopyConfigDescriptionToGridView(index, "");
			}

		}

		/// <summary>
		/// Writes one edited cell back into its entry and then refreshes that row from the model.
		/// The grid then shows the value as the model stored it. Row -1 is the header row. A column
		/// not named here throws, so any new grid column needs its own branch.
		/// </summary>
		private void DataGridViewMotorFanConfig_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex != -1)
			{
				if (ConfigEdit_LoadingConfigDiscriptor)
				{
					return;
				}
				// A row typed into the new row has no entry before UserAddedRow, which Mono raises
				// after this commit; that handler takes the cell.
				if (ControllerMotorFanUserConfig.ContentDescriptions == null || e.RowIndex >= ControllerMotorFanUserConfig.ContentDescriptions.Length)
				{
					return;
				}

				if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnName")
				{
					DataGridViewMotorFanConfig_CopyToConfigDescription(e.RowIndex, "ColumnName", false);
					MotorFanConfig_CopyConfigDescriptionToGridView(e.RowIndex, "");
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnOffset")
				{
					DataGridViewMotorFanConfig_CopyToConfigDescription(e.RowIndex, "ColumnOffset", false);
					MotorFanConfig_CopyConfigDescriptionToGridView(e.RowIndex, "");
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnBit")
				{
					DataGridViewMotorFanConfig_CopyToConfigDescription(e.RowIndex, "ColumnBit", false);
					MotorFanConfig_CopyConfigDescriptionToGridView(e.RowIndex, "");
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnDataType")
				{
					DataGridViewMotorFanConfig_CopyToConfigDescription(e.RowIndex, "ColumnDataType", false);
					// A new data type can make the row's other cells invalid, so the row is
					// updated for it before the refresh.
					DataGridViewMotorFanConfig_CellDataTypeChangedUpdate(e.RowIndex, true);
					MotorFanConfig_CopyConfigDescriptionToGridView(e.RowIndex, "");
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnResolution")
				{
					DataGridViewMotorFanConfig_CopyToConfigDescription(e.RowIndex, "ColumnResolution", false);
					MotorFanConfig_CopyConfigDescriptionToGridView(e.RowIndex, "");
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnValue")
				{
					// ConfigEdit_DoNotHandleValueChange lets code that writes value cells skip
					// this copy-back.
					if (!ConfigEdit_DoNotHandleValueChange)
					{
						DataGridViewMotorFanConfig_CopyToConfigDescription(e.RowIndex, "ColumnValue", false);
						// After a value edit, all value cells are refreshed from the config and
						// not just this row's.
						MotorFanConfig_CopyConfigToGridView();
						MotorFanConfig_CopyConfigDescriptionToGridView(e.RowIndex, "");
					}
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnMin")
				{
					DataGridViewMotorFanConfig_CopyToConfigDescription(e.RowIndex, "ColumnMin", false);
					MotorFanConfig_CopyConfigDescriptionToGridView(e.RowIndex, "");
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnMax")
				{
					DataGridViewMotorFanConfig_CopyToConfigDescription(e.RowIndex, "ColumnMax", false);
					MotorFanConfig_CopyConfigDescriptionToGridView(e.RowIndex, "");
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnDefault_Value")
				{
					DataGridViewMotorFanConfig_CopyToConfigDescription(e.RowIndex, "ColumnDefault_Value", false);
					MotorFanConfig_CopyConfigDescriptionToGridView(e.RowIndex, "");
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnUnit")
				{
					DataGridViewMotorFanConfig_CopyToConfigDescription(e.RowIndex, "ColumnUnit", false);
					MotorFanConfig_CopyConfigDescriptionToGridView(e.RowIndex, "");
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnDescription")
				{
					DataGridViewMotorFanConfig_CopyToConfigDescription(e.RowIndex, "ColumnDescription", false);
					MotorFanConfig_CopyConfigDescriptionToGridView(e.RowIndex, "");
				}
				else
				{
					throw new ArgumentException("Unknown Column");
				}
			}
		}

		/// <summary>
		/// WinForms passes the fresh empty row as e.Row, so the row the user filled is the one
		/// before it.
		/// </summary>
		private void DataGridViewMotorFanConfig_UserAddedRow(object sender, DataGridViewRowEventArgs e)
		{
			int index = e.Row.Index - 1;
			// Mono also reports the new row as added when it becomes the current row, before the
			// user typed; the rows before it have their entries then (no row at all in an empty
			// grid).
			if (index < 0 || (ControllerMotorFanUserConfig.ContentDescriptions != null && index < ControllerMotorFanUserConfig.ContentDescriptions.Length))
			{
				return;
			}
			// Index equals the entry count here, so the new entry is appended at the end. Each
			// filled cell is then copied into it.
			ControllerMotorFanUserConfig.Insert(index);
			// Mono reports the added row only once the first typed cell is committed, so the
			// cells already filled are taken into the new entry.
			foreach (DataGridViewCell cell in dataGridViewMotorFanConfig.Rows[index].Cells)
			{
				if (cell.Value != null)
				{
					DataGridViewMotorFanConfig_CopyToConfigDescription(index, cell.OwningColumn.Name);
				}
			}
            // The refresh shows the filled cells in the form the model holds them.
            MotorFanConfig_CopyConfigDescriptionToGridView(index, "");
        }

        /// <summary>
        /// The entry is removed at the row's index before the grid removes the row, which keeps the
        /// later rows aligned.
        /// </summary>
        private void DataGridViewMotorFanConfigUserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
		{
			ControllerMotorFanUserConfig.RemoveRange(e.Row.Index, 1);
		}

		/// <summary>
		/// Checks typed text before it is committed. Empty text is always accepted. Name, Unit and
		/// Description take any text. The other columns must parse as their type. A rejected edit
		/// is cancelled, rolled back and signalled with a beep.
		/// </summary>
		private void DataGridViewMotorFanConfig_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			if (e.FormattedValue.ToString() != "")
			{
				if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnName")
				{
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnOffset")
				{
					int offset;
					if (!int.TryParse(e.FormattedValue.ToString(), out offset))
					{
						e.Cancel = true;
					}
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnBit")
				{
					byte bit;
					if (!byte.TryParse(e.FormattedValue.ToString(), out bit))
					{
						e.Cancel = true;
					}
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnDataType")
				{
					Config_t.DataType dataType;
					// Enum.TryParse also accepts numeric strings, including numbers that name no
					// DataType member.
					if (!Enum.TryParse(e.FormattedValue.ToString(), out dataType))
					{
						e.Cancel = true;
					}
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnResolution")
				{
					float resolution;
					// Only positive resolutions pass, so "0" and "-1" are rejected. The text is
					// parsed with the current culture.
					if (!float.TryParse(e.FormattedValue.ToString(), out resolution) || resolution <= 0)
					{
						e.Cancel = true;
					}
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnValue"
				         || dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnMin"
				         || dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnMax"
				         || dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnDefault_Value")
				{
					Config_t.DataType dataType;
					// Value, Min, Max and Default are parsed as the type in the row's DataType
					// cell, and the parsed results are discarded. If that cell is empty or holds
					// no valid name, the text is accepted unchecked.
					if (dataGridViewMotorFanConfig.Rows[e.RowIndex].Cells["ColumnDataType"].Value != null
					    &&
					    Enum.TryParse(dataGridViewMotorFanConfig.Rows[e.RowIndex].Cells["ColumnDataType"].Value.
					                  				ToString(), out dataType))
					{
						try
						{
							switch (dataType)
							{
								case Config_t.DataType.Boolean:
									bool resBool = Boolean.Parse(e.FormattedValue.ToString());
									break;
								case Config_t.DataType.Nibble:
									Nibble resNib = Nibble.Parse(e.FormattedValue.ToString());
									break;
								case Config_t.DataType.Byte:
									byte resByte = Byte.Parse(e.FormattedValue.ToString());
									break;
								case Config_t.DataType.SByte:
									sbyte resSByte = SByte.Parse(e.FormattedValue.ToString());
									break;
								case Config_t.DataType.UInt16:
									ushort resUShort = UInt16.Parse(e.FormattedValue.ToString());
									break;
								case Config_t.DataType.Int16:
									short resShort = Int16.Parse(e.FormattedValue.ToString());
									break;
								case Config_t.DataType.UInt24:
									U24 resU24 = U24.Parse(e.FormattedValue.ToString());
									break;
								case Config_t.DataType.UInt32:
									uint resUInt = UInt32.Parse(e.FormattedValue.ToString());
									break;
								case Config_t.DataType.Int32:
									int resInt = Int32.Parse(e.FormattedValue.ToString());
									break;
								case Config_t.DataType.Frac16:
									Frac16 resFrac16 = Frac16.Parse(e.FormattedValue.ToString());
									break;
								case Config_t.DataType.SFrac16:
									SFrac16 resSFrac16 = SFrac16.Parse(e.FormattedValue.ToString());
									break;
								case Config_t.DataType.ControllerConfig_Version2:
									ControllerConfigVariant resControllerConfig = ControllerConfigVariant.Parse(e.FormattedValue.ToString());
									break;
                                case Config_t.DataType.MotorFanConfig_Version1:
									MotorFanConfigVariant resMotorFanConfig = MotorFanConfigVariant.Parse(e.FormattedValue.ToString());
									break;
                                case Config_t.DataType.UserConfigVariant:
                                    UserConfigVariant resUserConfig = UserConfigVariant.Parse(e.FormattedValue.ToString());
								    break;
                                // Enum values are accepted without parsing, while any data type
                                // not listed falls through to default and is rejected.
                                case Config_t.DataType.Enum:
									break;
								default:
									e.Cancel = true;
									break;
							}
						}
						catch (Exception)
						{
							// A failed parse rejects the text. For example, a Byte row with "300"
							// throws OverflowException and ends up here.
							e.Cancel = true;
						}
					}
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnUnit")
				{
				}
				else if (dataGridViewMotorFanConfig.Columns[e.ColumnIndex].Name == "ColumnDescription")
				{
				}
			}
			if (e.Cancel == true)
			{
				// CancelEdit puts the cell back to its value from before the edit.
				dataGridViewMotorFanConfig.CancelEdit();
				SystemSounds.Beep.Play();
			}
		}

        private void ComboBoxMotorFanConfig_ConfigTypeSelectedIndexChanged(object sender, EventArgs e)
        {
            // The selected index is cast straight to ConfigType_t, so the list order must match
            // the enum values.
            ControllerMotorFanUserConfig.ConfigType = (ConfigType_t)comboBoxMotorFanConfigConfigType.SelectedIndex;
        }
		#endregion
	}
}
