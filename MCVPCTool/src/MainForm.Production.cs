using System;
using System.ComponentModel;
using LANNERIO.Forms;
using LANNERIO.MCV;

namespace MCV_PC_Tool
{
	public partial class MainForm
	{
		#region Production tab

		/// <summary>
		/// Copies the variants and the Modbus ID after programming into productionConfig; with no
		/// sender all three.
		/// </summary>
		private void NumericUpDownProductionValueChanged(object sender, EventArgs e)
		{
			if (sender == null || numericUpDownProductionMotorVariant.Equals(sender))
			{
				productionConfig.MotorVariant = (ushort)numericUpDownProductionMotorVariant.Value;
			}
			if (sender == null || numericUpDownProductionFanVariant.Equals(sender))
			{
				productionConfig.FanVariant = (ushort)numericUpDownProductionFanVariant.Value;
			}
			if (sender == null || numericUpDownProductionModbusAfterProgramming.Equals(sender))
			{
				productionConfig.ModbusIdAfterProgramming = (byte)numericUpDownProductionModbusAfterProgramming.Value;
			}
		}

		/// <summary>
		/// Copies the production check boxes SyncProductionConfig does not copy itself into
		/// productionConfig; with no sender all of them.
		/// </summary>
		private void CheckBoxProductionCheckedChanged(object sender, EventArgs e)
		{
			if (sender == null || checkBoxProductionSetDefaultMotorVariant.Equals(sender))
			{
				productionConfig.SetDefaultMotorVariant = checkBoxProductionSetDefaultMotorVariant.Checked;
			}
			if (sender == null || checkBoxProductionSetDefaultFanVariant.Equals(sender))
			{
				productionConfig.SetDefaultFanVariant = checkBoxProductionSetDefaultFanVariant.Checked;
			}
			if (sender == null || checkBoxProductionModbusAfterProgramming.Equals(sender))
			{
				productionConfig.ChangeModbusIdAfterProgramming = checkBoxProductionModbusAfterProgramming.Checked;
			}
		}

		/// <summary>
		/// Opens a production recipe (XML) into the tab.
		/// </summary>
		private void ButtonProductionOpenClick(object sender, EventArgs e)
		{
			String fileName;
			if (ShowOpenDialog(fileDialogFilterXML, "", out fileName))
			{
				LoadProductionConfig(fileName);
			}
		}

		/// <summary>
		/// Saves the tab's recipe as XML.
		/// </summary>
		private void ButtonProductionSaveClick(object sender, EventArgs e)
		{
			String fileName;
			if (ShowSaveDialog(fileDialogFilterXML, "", out fileName))
			{
				SaveProductionConfig(fileName);
			}
		}

		/// <summary>
		/// Takes the controls into the recipe and runs it on backgroundWorkerProgram. Refused, as
		/// the other jobs are, while any worker runs.
		/// </summary>
		private void ButtonProductionProgramStartClick(object sender, EventArgs e)
		{
			if (!this.backgroundWorkerGetVersion.IsBusy && !this.backgroundWorkerOperate.IsBusy && !this.backgroundWorkerProgram.IsBusy)
			{
				SyncProductionConfig();
				this.backgroundWorkerProgram.RunWorkerAsync(this.productionConfig);
			}
		}

		private void ButtonProductionProgramCancelClick(object sender, EventArgs e)
		{
			this.backgroundWorkerProgram.CancelAsync();
		}

		/// <summary>
		/// Runs the recipe in e.Argument; MCV's status events become worker progress. The result
		/// is whether every step succeeded.
		/// </summary>
		private void BackgroundWorkerProgramDoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			MCV m = new MCV(config, worker);
			m.StatusUpdate += (s, ei) =>
				{
					worker.ReportProgress(ei.Prc, ei);
				};
			e.Result = m.RunProductionConfigFile((MCV_Production_Config_t)e.Argument, getAppsetting_int("DelayAfterUserConfig", 3000));
			e.Cancel = worker.CancellationPending;
		}

		/// <summary>
		/// Shows the result in the status strip. A run with "Set Modbus ID after programming" has
		/// moved config.Port to the new ID: the Setup tab shows it and ToolConfig.xml keeps it.
		/// </summary>
		private void BackgroundWorkerProgramRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			Boolean successful = false;
			if (e.Error != null)
			{
				log.Error(e.Error);
				toolStripStatusLabelStatus.Text = "Production failed : " + e.Error.Message;
			}
			else if (e.Cancelled)
			{
				toolStripStatusLabelStatus.Text = "Production cancelled";
			}
			else
			{
				successful = (Boolean)e.Result;
				toolStripStatusLabelStatus.Text = "Production successful : " + successful;
			}
			toolStripStatusLabelStatus.ForeColor = successful ? ApplicationLookAndFeel.FontWhite : ApplicationLookAndFeel.FontRed;

			if (config.Port.ModBusID != (byte)numericUpDownSetupSerialPortModBusId.Value)
			{
				SetNumericUpDownWithAutoLimit(numericUpDownSetupSerialPortModBusId, config.Port.ModBusID);
				SaveToolConfig();
			}
		}

		#endregion
	}
}
