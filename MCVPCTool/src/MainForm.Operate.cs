using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NPlot;
using LANNERIO.Forms;
using LANNERIO.MCV;

namespace MCV_PC_Tool
{
	public partial class MainForm
	{
		/// <summary>
		/// The drive connection of the Operate tab: opened by the first round after the tab is
		/// shown and kept open until the tab is left. Only the worker's DoWork and, while the
		/// worker is idle, the UI thread touch it.
		/// </summary>
		private MCV operateMCV;
		/// <summary>
		/// The writes the user asked for since the last round started; the next round takes it
		/// and a fresh one collects the following writes.
		/// </summary>
		private OperateData_t operateDataToSet = new OperateData_t();

		private static readonly TimeSpan OperateGraphHistory = TimeSpan.FromMinutes(2);
		/// <summary>
		/// Graph line names (also the CSV column heads) and colours, in the order of
		/// operateLinePlot and OperateValues.
		/// </summary>
		private static readonly string[] OperateGraphLabels = { "Motor voltage [V]", "DC bus voltage [V]", "Motor current [A]", "Power in [W]", "Input voltage [V]", "Temperature [°C]", "Speed [RPM]", "DC bus ripple [V]" };
		private static readonly Color[] OperateGraphColors = { Color.Blue, Color.DarkGreen, Color.Red, Color.Orange, Color.Purple, Color.Brown, Color.Black, Color.Magenta };

		/// <summary>
		/// The eight graph quantities of a round in display units: the drive gives V, mA, W, °C
		/// and RPM.
		/// </summary>
		private static double[] OperateValues(InputRegister_t ir)
		{
			return new double[] { ir.MotorVoltage, ir.DCBusVoltage, ir.MotorCurrent / 1000.0, ir.PowerIn, ir.InputVoltage, ir.Temperature, ir.RPM, ir.DCBusRipple };
		}

		/// <summary>
		/// The Y axis radio buttons (axis 1 = left), in the order of operateLinePlot.
		/// </summary>
		private RadioButton[] OperateYAxis1RadioButtons
		{
			get
			{
				return new[] { radioButtonOperateMotorVoltage_graphYAxis_1, radioButtonOperateDC_Bus_Voltage_graphYAxis_1, radioButtonOperateMotorCurrent_graphYAxis_1, radioButtonOperatePowerIn_graphYAxis_1,
					radioButtonOperateInputVoltage_graphYAxis_1, radioButtonOperateTemp_graphYAxis_1, radioButtonOperateMotorRPM_graphYAxis_1, radioButtonOperateDCBusRipple_graphYAxis_1 };
			}
		}

		/// <summary>
		/// Showing the Operate tab starts its rounds; leaving it stops them and closes the port
		/// (after the running round, if one runs).
		/// </summary>
		private void TabPageOperateVisibleChanged(object sender, EventArgs e)
		{
			if (tabPageOperate.Visible && !timerOperate.Enabled)
			{
				if (operateLinePlot[0].LinePlot == null)
				{
					for (int i = 0; i < OperateGraphCount; i++)
					{
						operateLinePlot[i].LinePlot = new LinePlot { Color = OperateGraphColors[i], Label = OperateGraphLabels[i] };
					}
					operatePlotSurface2D1.Legend = operateLinePlotLegend;
					operatePlotSurface2D1.Title = "Operating data";
				}
				OperatingDataCollection.Clear();
				operateDataToSet = new OperateData_t();
				operateDisableRPMSetAndON_OFF_Update = false;
				timerOperate.Start();
			}
			else if (!tabPageOperate.Visible && timerOperate.Enabled)
			{
				timerOperate.Stop();
				backgroundWorkerOperate.CancelAsync();
				if (!backgroundWorkerOperate.IsBusy)
				{
					OperateClosePort();
				}
				toolStripStatusLabelPullRate.Text = "";
			}
		}

		private void OperateClosePort()
		{
			if (operateMCV != null)
			{
				operateMCV.SerialPortClose();
				operateMCV = null;
			}
		}

		/// <summary>
		/// Blinks the alarm text and starts the next round when no job runs.
		/// </summary>
		private void TimerOperateTick(object sender, EventArgs e)
		{
			if (DateTime.Now >= operateAlarmBlinkStateNextShift)
			{
				operateAlarmBlinkState = operateAlarmActive && !operateAlarmBlinkState;
				operateAlarmBlinkStateNextShift = DateTime.Now.AddMilliseconds(500);
				textBoxOperateAlarm.BackColor = operateAlarmBlinkState ? ApplicationLookAndFeel.FontRed : ApplicationLookAndFeel.TextBoxBackGround;
			}
			if (!backgroundWorkerOperate.IsBusy && !backgroundWorkerGetVersion.IsBusy && !backgroundWorkerProgram.IsBusy)
			{
				backgroundWorkerOperate.RunWorkerAsync(operateDataToSet);
				operateDataToSet = new OperateData_t();
			}
		}

		/// <summary>
		/// One round: connects on the first round (open, preamble and version, as the _OpenClose
		/// calls do), then writes the pending values and reads the drive's data back.
		/// </summary>
		private void BackgroundWorkerOperateDoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				BackgroundWorker worker = sender as BackgroundWorker;
				BackgroundWorkerResult result = new BackgroundWorkerResult();
				OperateData_t operateData = e.Argument as OperateData_t;
				if (operateMCV == null)
				{
					MCV m = new MCV(config, worker);
					m.StatusUpdate += (s, ei) =>
						{
							worker.ReportProgress(ei.Prc, ei);
						};
					if (m.SerialPortOpen() && m.Preamble() && m.GetMCV_Version())
					{
						operateMCV = m;
					}
					else
					{
						m.SerialPortClose();
					}
				}
				if (operateMCV != null)
				{
					result.successful = operateMCV.Operate(ref operateData);
				}
				result.data = operateData;
				e.Result = result;
			}
			catch (Exception exception)
			{
				// The connection is dropped, so the next round connects anew.
				log.Error(exception);
				OperateClosePort();
			}
		}

		private void BackgroundWorkerOperateRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			BackgroundWorkerResult result = e.Result as BackgroundWorkerResult;
			if (!timerOperate.Enabled)
			{
				// The tab was left during the round.
				OperateClosePort();
				return;
			}
			// Changes made during the round still wait for their write.
			operateDisableRPMSetAndON_OFF_Update = operateDataToSet.UserHasChangedData;
			if (result != null && result.successful)
			{
				OperateData_t data = (OperateData_t)result.data;
				OperatingDataCollection.Add(data);
				OperatingDataCollection.RemoveOlderThan(DateTime.Now - OperateGraphHistory);
				tabPageOperateUpdate(data);
				OperateGraphUpdate();
				if (Operate_LogToFileEnabled)
				{
					OperateLogToFile();
				}
			}
		}

		private void tabPageOperateUpdate(OperateData_t data)
		{
			InputRegister_t ir = data.InputRegister;
			double[] values = OperateValues(ir);
			textBoxOperateVMotorRMS.Text = values[0].ToString("0 V");
			textBoxOperateV_DC_Bus.Text = values[1].ToString("0 V");
			textBoxOperateCurrentOut.Text = values[2].ToString("0.000 A");
			textBoxOperatePowerIn.Text = values[3].ToString("0 W");
			textBoxOperateInputVoltage.Text = values[4].ToString("0 V");
			textBoxOperateTemp.Text = values[5].ToString("0 °C");
			textBoxOperateRPMOut.Text = values[6].ToString("0 RPM");
			textBoxOperate_VDCBusRipple.Text = values[7].ToString("0 V");
			textBoxOperateTotalOperationtime.Text = new TimeSpan(ir[InputRegister.DRIFT_DAYS], 0, ir[InputRegister.DRIFT_MIN], 0).ToString();
			textBoxOperateTotalPowerConsumption.Text = InputRegister_t.GetTotalPowerConsumtion(ir[InputRegister.TOTOAL_POWER_CONSUMPTION_Wh],
				ir[InputRegister.TOTOAL_POWER_CONSUMPTION_kWh], ir[InputRegister.TOTOAL_POWER_CONSUMPTION_MWh]).ToString("0.000kWh");
			textBoxOperateAlarm.Text = data.Status.ToString();
			operateAlarmActive = data.Status.ThereIsAnAlarm() || data.Status.ThereIsAnError();

			if (data.MaxRPM > 0)
			{
				AGaugeOperateSpeed.MaxValue = data.MaxRPM;
			}
			AGaugeOperateSpeed.Value = ir.RPM;
			// Active restarts the blinking, so it is set only on a change.
			if (flashLedOperateFireModeActive.Active != data.FiremodeActive)
			{
				flashLedOperateFireModeActive.Active = data.FiremodeActive;
			}
			if (flashLedOperateHMIManualOverrideActive.Active != data.HMIManualOverrride)
			{
				flashLedOperateHMIManualOverrideActive.Active = data.HMIManualOverrride;
			}

			// A set point or start/stop the user changed keeps showing until it is written, and a
			// set point being typed is left alone until the field takes it (Return or leaving it).
			if (!operateDisableRPMSetAndON_OFF_Update && !numericUpDownOperateRPMSet.ContainsFocus)
			{
				operateDisableRPMSetEvent = true;
				numericUpDownOperateRPMSet.Value = Math.Min(numericUpDownOperateRPMSet.Maximum, data.PrcSet / 100m);
				trackBarOperateRPMSet.Value = (int)numericUpDownOperateRPMSet.Value;
				operateDisableRPMSetEvent = false;
				buttonOperateStartStop.Text = data.On_Off ? "Stop" : "Start";
			}

			int rounds = Math.Min(10, OperatingDataCollection.Count - 1);
			if (rounds > 0)
			{
				TimeSpan span = OperatingDataCollection[OperatingDataCollection.Count - 1].Time - OperatingDataCollection[OperatingDataCollection.Count - 1 - rounds].Time;
				toolStripStatusLabelPullRate.Text = (rounds / span.TotalSeconds).ToString("0.0 Hz");
			}
		}

		/// <summary>
		/// Draws the history of the eight quantities, each on the Y axis its radio buttons choose.
		/// </summary>
		private void OperateGraphUpdate()
		{
			if (operateLinePlot[0].LinePlot == null)
			{
				return;
			}
			List<DateTime> times = OperatingDataCollection.Select(d => d.Time).ToList();
			List<double[]> values = OperatingDataCollection.Select(d => OperateValues(d.Data.InputRegister)).ToList();
			RadioButton[] yAxis1 = OperateYAxis1RadioButtons;
			operatePlotSurface2D1.Clear();
			for (int i = 0; i < OperateGraphCount; i++)
			{
				int line = i;
				operateLinePlot[i].LinePlot.AbscissaData = times;
				operateLinePlot[i].LinePlot.OrdinateData = values.Select(v => v[line]).ToList();
				operatePlotSurface2D1.Add(operateLinePlot[i].LinePlot, NPlot.Windows.PlotSurface2D.XAxisPosition.Bottom,
					yAxis1[i].Checked ? NPlot.Windows.PlotSurface2D.YAxisPosition.Left : NPlot.Windows.PlotSurface2D.YAxisPosition.Right);
			}
			operatePlotSurface2D1.Refresh();
		}

		private void RadioButtonOperateGraphYAxisCheckedChanged(object sender, EventArgs e)
		{
			OperateGraphUpdate();
		}

		/// <summary>
		/// The track bar and the numeric field both give the speed set point in percent; the
		/// drive takes 0.01 %.
		/// </summary>
		private void OperateRPMSetValueChanged(object sender, EventArgs e)
		{
			if (operateDisableRPMSetEvent)
			{
				return;
			}
			operateDisableRPMSetEvent = true;
			if (trackBarOperateRPMSet.Equals(sender))
			{
				numericUpDownOperateRPMSet.Value = trackBarOperateRPMSet.Value;
			}
			else
			{
				trackBarOperateRPMSet.Value = (int)numericUpDownOperateRPMSet.Value;
			}
			operateDisableRPMSetEvent = false;
			operateDataToSet.PrcSet = (ushort)(numericUpDownOperateRPMSet.Value * 100);
			operateDataToSet.PrcSetDataToSet = true;
			operateDataToSet.UserHasChangedData = true;
			operateDisableRPMSetAndON_OFF_Update = true;
		}

		/// <summary>
		/// Switches the motor to the opposite of its last known state.
		/// </summary>
		private void ButtonOperateStartStopClick(object sender, EventArgs e)
		{
			bool on = operateDataToSet.On_OffDataToSet ? operateDataToSet.On_Off : OperatingDataCollection.Count > 0 && OperatingDataCollection.Last().Data.On_Off;
			operateDataToSet.On_Off = !on;
			operateDataToSet.On_OffDataToSet = true;
			operateDataToSet.UserHasChangedData = true;
			operateDisableRPMSetAndON_OFF_Update = true;
			buttonOperateStartStop.Text = operateDataToSet.On_Off ? "Stop" : "Start";
		}

		private void ButtonOperateResetAlarmClick(object sender, EventArgs e)
		{
			operateDataToSet.ResetAlarm = true;
			operateDataToSet.ResetAlarmDataToSet = true;
		}

		/// <summary>
		/// The D current is given in percent, like the speed set point; the drive takes 0.01 %.
		/// </summary>
		private void ButtonOperateConstantDCurrentWriteClick(object sender, EventArgs e)
		{
			operateDataToSet.ConstantDCurrent_RAW = (ushort)(numericUpDownOperateConstantDCurrent.Value * 100);
			operateDataToSet.ConstantDCurrentDataToSet = true;
		}

		/// <summary>
		/// Logging starts with the next round.
		/// </summary>
		private void CheckBoxOperateLogToFileCheckedChanged(object sender, EventArgs e)
		{
			Operate_LogToFileEnabled = checkBoxOperateLogToFile.Checked;
			operateLogLastSaveToFile = DateTime.Now;
		}

		/// <summary>
		/// Appends a "; " separated line per round not yet saved to the file named in the text
		/// box, with a head line when the file is new. A file that cannot be written ends logging.
		/// </summary>
		private void OperateLogToFile()
		{
			string fileName = textBoxOperateLogFilename.Text;
			try
			{
				StringBuilder text = new StringBuilder();
				if (!File.Exists(fileName) || new FileInfo(fileName).Length == 0)
				{
					text.AppendLine("Time; " + string.Join("; ", OperateGraphLabels) + "; " + OperatingDataCollection.Last().Data.Status.GetCSVHeader());
				}
				foreach (TimeStampData<OperateData_t> sample in OperatingDataCollection.Where(d => d.Time > operateLogLastSaveToFile).ToList())
				{
					text.AppendLine(sample.Time.ToString("yyyy-MM-dd HH:mm:ss.fff") + "; " + string.Join("; ", OperateValues(sample.Data.InputRegister)) + "; " + sample.Data.Status.GetCsv());
					operateLogLastSaveToFile = sample.Time;
				}
				File.AppendAllText(fileName, text.ToString());
			}
			catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException || exception is NotSupportedException)
			{
				log.Error(exception);
				checkBoxOperateLogToFile.Checked = false;
				toolStripStatusLabelStatus.Text = "Can not write log file : " + fileName;
				toolStripStatusLabelStatus.ForeColor = ApplicationLookAndFeel.FontRed;
			}
		}
	}
}
