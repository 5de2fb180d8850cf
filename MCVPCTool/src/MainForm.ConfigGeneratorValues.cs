using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using LANNERIO.Forms;
using LANNERIO.MCV;
using ConfigGeneratorField = System.ValueTuple<System.Windows.Forms.TextBox, System.Func<double>, System.Action<double>>;

namespace MCV_PC_Tool
{
	public partial class MainForm
	{
		/// <summary>
		/// Closed-loop bandwidth of a current regulator in rad/s per step of its gain track bar;
		/// position n stands for (n + 1) steps, so position 3 is the calculators' default of
		/// 2000 rad/s.
		/// </summary>
		private const double ConfigGeneratorIRegGainStep = 500;

		/// <summary>
		/// Enables the generator's values and the buttons that need a config (save, send, auto
		/// gain) once a config has been opened or read; opening and reading stay enabled.
		/// </summary>
		private void ConfigGeneratorSetActive(bool active)
		{
			groupBoxConfigGeneratorMotor.Enabled = active;
			groupBoxConfigGeneratorFan.Enabled = active;
			groupBoxConfigGeneratorSpeedController.Enabled = active;
			groupBoxConfigGeneratorCurrentControllerId.Enabled = active;
			groupBoxConfigGeneratorCurrentControllerIq.Enabled = active;
			buttonConfigGeneratorSave_PM.Enabled = active;
			buttonConfigGeneratorSendConfigToDrive_PM.Enabled = active;
			buttonConfigGeneratorAutoGain_PM.Enabled = active;
			buttonConfigGeneratorSave_AC.Enabled = active;
			buttonConfigGeneratorSendConfigToDrive_AC.Enabled = active;
			buttonConfigGeneratorAutoGain_AC.Enabled = active;
		}

		/// <summary>
		/// The text boxes and the calculator quantities they show. The motor type picks R, L_d,
		/// L_q (PM) or R_s, R_r, L_s, L_r, L_m (AC); the other boxes serve both.
		/// </summary>
		private ConfigGeneratorField[] ConfigGeneratorFields(ConfigCalc_PM calc)
		{
			List<ConfigGeneratorField> fields = new List<ConfigGeneratorField>
			{
				(textBoxConfigGeneratorMotorVariant, () => calc.MotorVariant, v => calc.MotorVariant = (ushort)v),
				(textBoxConfigGeneratorMotorVersion, () => calc.MotorVersion, v => calc.MotorVersion = (ushort)v),
				(textBoxConfigGeneratorMotorPolePair, () => calc.PolePairs, v => calc.PolePairs = (ushort)v),
				(textBoxConfigGeneratorMotorRPMMax, () => calc.RpmMax, v => calc.RpmMax = v),
				(textBoxConfigGeneratorMotorMaxCurrent, () => calc.MaxCurrent, v => calc.MaxCurrent = v),
				(textBoxConfigGeneratorMotorMaxShaftPower, () => calc.MaxShaftPower, v => calc.MaxShaftPower = v),
				(textBoxConfigGeneratorMotorTorqueConstant, () => calc.TorqueConstant, v => calc.TorqueConstant = v),
				(textBoxConfigGeneratorMotorInertia, () => calc.Inertia, v => calc.Inertia = v),
				(textBoxConfigGeneratorMotorBackEMFConstantVrms1000Rpm, () => calc.BackEmfConstantVrms1000Rpm, v => calc.BackEmfConstantVrms1000Rpm = v),
				(textBoxConfigGeneratorMotorBackEMFConstantVpRadS, () => calc.BackEmfConstant, v => calc.BackEmfConstant = v),
				(textBoxConfigGeneratorMotorStartDCurrent, () => calc.StartDCurrent, v => calc.StartDCurrent = v),
				(textBoxConfigGeneratorMotorMinimumDCurrent, () => calc.MinDCurrent, v => calc.MinDCurrent = v),
				(textBoxConfigGeneratorMotorMaximumDCurrent, () => calc.MaxDCurrent, v => calc.MaxDCurrent = v),
				(textBoxConfigGeneratorMotorMergingPercentage, () => calc.MergingPercentage, v => calc.MergingPercentage = v),
				(textBoxConfigGeneratorFanVariant, () => calc.FanVariant, v => calc.FanVariant = (ushort)v),
				(textBoxConfigGeneratorFanVersion, () => calc.FanVersion, v => calc.FanVersion = (ushort)v),
				(textBoxConfigGeneratorFanInertia, () => calc.FanInertia, v => calc.FanInertia = v),
				(textBoxConfigGeneratorFanNorminalLoad, () => calc.FanNominalLoad, v => calc.FanNominalLoad = v),
				(textBoxConfigGeneratorFanNorminalRPM, () => calc.FanNominalRpm, v => calc.FanNominalRpm = v),
				(textBoxConfigGeneratorSpeedReg_Kp, () => calc.SpeedReg_Kp, v => calc.SpeedReg_Kp = v),
				(textBoxConfigGeneratorSpeedReg_Ki, () => calc.SpeedReg_Ki, v => calc.SpeedReg_Ki = v),
				(textBoxConfigGeneratorIReg_Kp_d, () => calc.IReg_Kp_d, v => calc.IReg_Kp_d = v),
				(textBoxConfigGeneratorIReg_Ki_d, () => calc.IReg_Ki_d, v => calc.IReg_Ki_d = v),
				(textBoxConfigGeneratorIReg_Kp_q, () => calc.IReg_Kp_q, v => calc.IReg_Kp_q = v),
				(textBoxConfigGeneratorIReg_Ki_q, () => calc.IReg_Ki_q, v => calc.IReg_Ki_q = v),
				(textBoxConfigGeneratorIReg_Kp_d_align, () => calc.IReg_Kp_d_align, v => calc.IReg_Kp_d_align = v),
				(textBoxConfigGeneratorIReg_Ki_d_align, () => calc.IReg_Ki_d_align, v => calc.IReg_Ki_d_align = v),
				(textBoxConfigGeneratorIReg_Kp_q_align, () => calc.IReg_Kp_q_align, v => calc.IReg_Kp_q_align = v),
				(textBoxConfigGeneratorIReg_Ki_q_align, () => calc.IReg_Ki_q_align, v => calc.IReg_Ki_q_align = v),
				(textBoxConfigGeneratorIReg_Kp_d_align_brake, () => calc.IReg_Kp_d_align_brake, v => calc.IReg_Kp_d_align_brake = v),
				(textBoxConfigGeneratorIReg_Ki_d_align_brake, () => calc.IReg_Ki_d_align_brake, v => calc.IReg_Ki_d_align_brake = v),
				(textBoxConfigGeneratorIReg_Kp_q_align_brake, () => calc.IReg_Kp_q_align_brake, v => calc.IReg_Kp_q_align_brake = v),
				(textBoxConfigGeneratorIReg_Ki_q_align_brake, () => calc.IReg_Ki_q_align_brake, v => calc.IReg_Ki_q_align_brake = v),
			};
			ConfigCalc_AC ac = calc as ConfigCalc_AC;
			if (ac != null)
			{
				fields.Add((textBoxConfigGeneratorMotor_R_s, () => ac.R_s, v => ac.R_s = v));
				fields.Add((textBoxConfigGeneratorMotor_R_r, () => ac.R_r, v => ac.R_r = v));
				fields.Add((textBoxConfigGeneratorMotor_L_s, () => ac.L_s, v => ac.L_s = v));
				fields.Add((textBoxConfigGeneratorMotor_L_r, () => ac.L_r, v => ac.L_r = v));
				fields.Add((textBoxConfigGeneratorMotor_L_m, () => ac.L_m, v => ac.L_m = v));
			}
			else
			{
				fields.Add((textBoxConfigGeneratorMotorR, () => calc.R, v => calc.R = v));
				fields.Add((textBoxConfigGeneratorMotor_L_d, () => calc.L_d, v => calc.L_d = v));
				fields.Add((textBoxConfigGeneratorMotor_L_q, () => calc.L_q, v => calc.L_q = v));
			}
			return fields.ToArray();
		}

		private void TextBoxConfigGeneratorSyncFromStruct_PM(object sender)
		{
			ConfigGeneratorSyncFromStruct(configGenerator_mfccs_PM);
		}

		private void TextBoxConfigGeneratorSyncFromStruct_AC(object sender)
		{
			ConfigGeneratorSyncFromStruct(configGenerator_mfccs_AC);
		}

		/// <summary>
		/// Shows the calculator's values in the text boxes, its current regulator bandwidths on
		/// the track bars and its motor type in the motor type box. The boxes of the other motor
		/// type are emptied.
		/// </summary>
		private void ConfigGeneratorSyncFromStruct(ConfigCalc_PM calc)
		{
			ConfigCalc_PM other = calc is ConfigCalc_AC ? configGenerator_mfccs_PM : configGenerator_mfccs_AC;
			ConfigGeneratorField[] fields = ConfigGeneratorFields(calc);
			foreach (ConfigGeneratorField field in ConfigGeneratorFields(other).Where(o => !fields.Any(f => f.Item1 == o.Item1)))
			{
				field.Item1.Text = "";
			}
			foreach (ConfigGeneratorField field in fields)
			{
				field.Item1.Text = field.Item2().ToString(ConfigGeneratorStringFormat);
				field.Item1.BackColor = ApplicationLookAndFeel.TextBoxBackGround;
			}
			ConfigGenerator_TrackBarDoNotHandelValueChangedEvent = true;
			trackBarConfigGeneratorIRegGain_d.Value = ConfigGeneratorTrackBarPosition(trackBarConfigGeneratorIRegGain_d, calc.IReg_gain_d);
			trackBarConfigGeneratorIRegGain_q.Value = ConfigGeneratorTrackBarPosition(trackBarConfigGeneratorIRegGain_q, calc.IReg_gain_q);
			if (ConfigGeneratorMotorTypeList.Contains(calc.MotorType))
			{
				comboBoxConfigGeneratorMotorType.SelectedItem = calc.MotorType;
			}
			ConfigGenerator_TrackBarDoNotHandelValueChangedEvent = false;
		}

		private static int ConfigGeneratorTrackBarPosition(TrackBar trackBar, double gain)
		{
			int position = (int)Math.Round(gain / ConfigGeneratorIRegGainStep) - 1;
			return Math.Max(trackBar.Minimum, Math.Min(trackBar.Maximum, position));
		}

		/// <summary>
		/// While the text boxes show this calculator, takes the values the user changed into it;
		/// a box that does not hold a number of its quantity turns yellow. True when all were
		/// taken and the mechanics are there (torque constant, inertia, pole pairs), without which
		/// the gains and step responses mean nothing.
		/// </summary>
		private bool ConfigGeneratorReadTextBoxes(ConfigCalc_PM calc)
		{
			bool valid = true;
			if ((calc is ConfigCalc_AC) == ConfigGeneratorUsingAC)
			{
				// Only boxes that differ from what the calculator showed are read, so two boxes of
				// one quantity (the back EMF constant) do not undo each other, and values with
				// more decimals than shown keep them. The gain events wait until all are read.
				bool doNotHandleGainEvents = ConfigGenerator_TrackBarDoNotHandelValueChangedEvent;
				ConfigGenerator_TrackBarDoNotHandelValueChangedEvent = true;
				ConfigGeneratorField[] fields = ConfigGeneratorFields(calc);
				string[] shown = fields.Select(f => f.Item2().ToString(ConfigGeneratorStringFormat)).ToArray();
				for (int i = 0; i < fields.Length; i++)
				{
					TextBox textBox = fields[i].Item1;
					if (textBox.Text == shown[i])
					{
						continue;
					}
					// A value the quantity cannot hold (a fraction or a negative number of pole
					// pairs, say) does not read back the same and is not taken.
					double old = fields[i].Item2();
					double value;
					bool taken = double.TryParse(textBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
					if (taken)
					{
						fields[i].Item3(value);
						taken = fields[i].Item2().ToString(ConfigGeneratorStringFormat) == value.ToString(ConfigGeneratorStringFormat);
						if (!taken)
						{
							fields[i].Item3(old);
						}
					}
					textBox.BackColor = taken ? ApplicationLookAndFeel.TextBoxBackGround : Color.Yellow;
					valid = valid && taken;
				}
				ConfigGenerator_TrackBarDoNotHandelValueChangedEvent = doNotHandleGainEvents;
			}
			return valid && calc.TorqueConstant > 0 && calc.Inertia + calc.FanInertia > 0 && calc.PolePairs > 0;
		}

		private bool ConfigGeneratorSanityCheck_PM()
		{
			ConfigCalc_PM calc = configGenerator_mfccs_PM;
			return ConfigGeneratorReadTextBoxes(calc) && calc.R > 0 && calc.L_d > 0 && calc.L_q > 0;
		}

		private bool ConfigGeneratorSanityCheck_AC()
		{
			ConfigCalc_AC calc = configGenerator_mfccs_AC;
			return ConfigGeneratorReadTextBoxes(calc) && calc.R_s > 0 && calc.L_s > 0 && calc.L_r > 0 && calc.Sigma > 0;
		}

		/// <summary>
		/// A gain track bar sets its current regulator's bandwidth and scales Kp and Ki by the
		/// same factor, so their ratio stays. Any change of the gains, by a track bar or by the
		/// calculator, is shown and the step responses are drawn again.
		/// </summary>
		private void TrackBarValueChangedConfigGenerator(object sender, EventArgs e)
		{
			if (ConfigGenerator_TrackBarDoNotHandelValueChangedEvent)
			{
				return;
			}
			ConfigGenerator_TrackBarDoNotHandelValueChangedEvent = true;
			ConfigCalc_PM calc;
			if (configGenerator_mfccs_PM.Equals(sender) || configGenerator_mfccs_AC.Equals(sender))
			{
				calc = (ConfigCalc_PM)sender;
			}
			else
			{
				calc = ConfigGeneratorUsingAC ? configGenerator_mfccs_AC : configGenerator_mfccs_PM;
				ConfigGeneratorReadTextBoxes(calc);
			}
			if (trackBarConfigGeneratorIRegGain_d.Equals(sender))
			{
				double gain = (trackBarConfigGeneratorIRegGain_d.Value + 1) * ConfigGeneratorIRegGainStep;
				double factor = gain / calc.IReg_gain_d;
				calc.IReg_gain_d = gain;
				calc.IReg_Kp_d *= factor;
				calc.IReg_Ki_d *= factor;
			}
			else if (trackBarConfigGeneratorIRegGain_q.Equals(sender))
			{
				double gain = (trackBarConfigGeneratorIRegGain_q.Value + 1) * ConfigGeneratorIRegGainStep;
				double factor = gain / calc.IReg_gain_q;
				calc.IReg_gain_q = gain;
				calc.IReg_Kp_q *= factor;
				calc.IReg_Ki_q *= factor;
			}
			ConfigGeneratorSyncFromStruct(calc);
			if (calc is ConfigCalc_AC)
			{
				DrawIRegResponseGraf_AC();
			}
			else
			{
				DrawIRegResponseGraf_PM();
			}
			DrawSpeedRegResponseGraf();
		}

		private void ConfigGenerator_SendConfigsToDevice_AC(object sender, EventArgs e)
		{
			// As ConfigGenerator_SendConfigsToDevice_PM: the check loads the descriptors, and
			// the values are taken from the calculator only when it passes again with both
			// descriptors present.
			if (this.ConfigGeneratorSanityCheck_AC())
			{
				this.ConfigGeneratorLoadDescriptor_AC();
			}
			if (this.ConfigGeneratorSanityCheck_AC()
				&& this.configConfigGeneratorMotor_AC.ContentDescriptions != null && this.configConfigGeneratorMotor_AC.ContentDescriptions.Length > 0
				&& this.configConfigGeneratorFan_AC.ContentDescriptions != null && this.configConfigGeneratorFan_AC.ContentDescriptions.Length > 0)
			{
				this.ConfigGeneratorGetMotorConfig_AC(ref this.configConfigGeneratorMotor_AC);
				this.ConfigGeneratorGetFanConfig_AC(ref this.configConfigGeneratorFan_AC);
				this.ButtonStartBackgroundWorkerClick(sender, e);
			}
			else
			{
				MessageBox.Show("No complete AC config present");
			}
		}
	}
}
