/*
 * Drives the configuration-generator tab of MainForm for two motor variants, PM and AC. Each
 * variant has its own calculation object (configGenerator_mfccs_PM / _AC) and its own motor and
 * fan Config_t fields. Initialization seeds placeholder charts, creates the calculation objects,
 * wires their current-gain events, fills the text boxes and builds powerSizeChooser from default
 * files on disk. A Config_t becomes usable once its descriptor is loaded and its Data set; it is
 * then pushed into the calculation object and the text boxes are refreshed, while saving and
 * sending copy calculation values back into the Config_t fields. Device reads load fresh
 * descriptors and start a background worker, and the _Complete methods apply a two-entry byte
 * array result.
 */
namespace MCV_PC_Tool
{
	using System;
	using System.Windows.Forms;
	using System.Configuration;
	using LANNERIO.MCV;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms.DataVisualization.Charting;

	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Creates both calculation objects, which the draw, click and sync methods use, so it must
		/// run before them. The order within it also matters: the objects exist before the event
		/// subscriptions and text-box syncs, and each default list is scanned after its variant's
		/// sync, PM first, then AC. The tab ends inactive; a successful open, a successful new
		/// config or a completed read from the drive sets it active again.
		/// </summary>
		private void tabPageComputeConfigGeneratorInit()
		{
			comboBoxConfigGeneratorMotorType.DataSource = ConfigGeneratorMotorTypeList;
			this.ConfigGeneratorMotorTypeList.Add(1);
			this.ConfigGeneratorMotorTypeList.Add(2);
			this.ConfigGeneratorMotorTypeList.Add(3);
			comboBoxConfigGeneratorMotorType.SelectedIndex = 0;

			// Placeholder current-controller chart: the Iq series gets a flat line at 1.2 over 120
			// points spaced 0.1 ms, from 0 to 0.0119 s, and the Id series stays empty.
			// DrawIRegResponseGraf_PM and _AC clear and rebuild both series, so these names and
			// colors last only until the first real draw.
			chartConfigGeneratorIRegResponse.Series.Clear();
			chartConfigGeneratorIRegResponse.Series.Add(new Series
													   {
														   Name = "Current Controller Iq Stepresponse",
														   Color = Color.Blue,
														   IsXValueIndexed = false,
														   ChartType = SeriesChartType.Line
													   });
			chartConfigGeneratorIRegResponse.Series.Add(new Series
													   {
														   Name = "Current Controller Id Stepresponse",
														   Color = Color.Green,
														   IsXValueIndexed = false,
														   ChartType = SeriesChartType.Line
													   });

			for (int i = 0; i < 120; i++)
			{
				double x = i * 0.0001;
				if (!double.IsInfinity(x) && !double.IsNaN(x))
				{
					chartConfigGeneratorIRegResponse.Series["Current Controller Iq Stepresponse"].Points.AddXY(x, 1.2);
				}
			}

			// Placeholder speed chart: 140 points at 0.1 s steps, x from 0 to 13.9, all at 1.4.
			// DrawSpeedRegResponseGraf clears this series and adds one under a different name.
			chartConfigGeneratorSpeedRegulatorResponse.Series.Clear();
			chartConfigGeneratorSpeedRegulatorResponse.Series.Add(new Series
															  {
																  Name = "Speed Reg. Step Response",
																  Color = Color.Blue,
																  IsXValueIndexed = false,
																  ChartType = SeriesChartType.Line
															  });

			for (int i = 0; i < 140; i++)
			{
				double x = i * 0.1;
				if (!double.IsInfinity(x) && !double.IsNaN(x))
				{
					chartConfigGeneratorSpeedRegulatorResponse.Series["Speed Reg. Step Response"].Points.AddXY(x, 1.4);
				}
			}

			// Both sanity checks are called right after the calculation objects exist, and their
			// bool results are ignored here; ConfigGenerator_SendConfigsToDevice_PM is where such
			// a result gates an action.
			this.configGenerator_mfccs_PM = new ConfigCalc_PM();
			this.configGenerator_mfccs_AC = new ConfigCalc_AC();
			this.ConfigGeneratorSanityCheck_PM();
			this.ConfigGeneratorSanityCheck_AC();

			// The d- and q-gain change events of both calculation objects all go to the one
			// handler. Because they are subscribed before the text-box syncs below, any such event
			// raised during those syncs already reaches it.
			configGenerator_mfccs_PM.IReg_gain_dChangedEventHandler += new EventHandler(TrackBarValueChangedConfigGenerator);
			configGenerator_mfccs_PM.IReg_gain_qChangedEventHandler += new EventHandler(TrackBarValueChangedConfigGenerator);
			configGenerator_mfccs_AC.IReg_gain_dChangedEventHandler += new EventHandler(TrackBarValueChangedConfigGenerator);
			configGenerator_mfccs_AC.IReg_gain_qChangedEventHandler += new EventHandler(TrackBarValueChangedConfigGenerator);
			// Each default-list scan calls its variant's descriptor loader inside its loop. So the
			// motor and fan descriptors for that variant get loaded here whenever both the Motor
			// and Fan folders hold at least one file.
			this.TextBoxConfigGeneratorSyncFromStruct_PM(null);
			this.InitDefaultConfigList_PM();
			this.TextBoxConfigGeneratorSyncFromStruct_AC(null);
			this.InitDefaultConfigList_AC();
			this.ConfigGeneratorSetActive(false);
		}

		/// <summary>
		/// Scans the Motor and Fan subfolders of the ConfigGeneratorDefaultPath setting for default
		/// motor/fan file pairs and wraps them in a new powerSizeChooser. Each pair is named after
		/// the motor file's "pwr _max" value, read through the PM motor descriptor.
		/// </summary>
		private void InitDefaultConfigList_PM()
		{
			List<ConfigGeneratorPowersizeChooser.PowerSizeStruct> defaultMotorConfigsPM = new List<ConfigGeneratorPowersizeChooser.PowerSizeStruct>();
			bool success = false;
			string[] pmConfigFiles = new string[] { };
			string[] fanConfigFiles = new string[] { };
			try
			{
				// Both folders must be readable. If either GetFiles call throws, success stays
				// false and no chooser is built at all.
				pmConfigFiles = Directory.GetFiles(ConfigurationManager.AppSettings["ConfigGeneratorDefaultPath"] + Path.DirectorySeparatorChar + "Motor", "*_???.mcf");
				fanConfigFiles = Directory.GetFiles(ConfigurationManager.AppSettings["ConfigGeneratorDefaultPath"] + Path.DirectorySeparatorChar + "Fan", "*_???.fcf");
				success = true;
			}
			catch (Exception x)
			{
				MessageBox.Show(x.Message);
			}
			if (success)
			{
				// Sorting lets files with the same stem line up at the same index, and that is how
				// pairs are found. The loop compares only the i-th motor file with the i-th fan
				// file and stops at the shorter list. Example: Motor A_001.mcf, B_001.mcf and Fan
				// A_001.fcf, C_001.fcf give one pair, A, because B and C differ at index 1.
				Array.Sort(pmConfigFiles);
				Array.Sort(fanConfigFiles);
				for (int i = 0; i < pmConfigFiles.Length && i < fanConfigFiles.Length; i++)
				{
					var pmFile = System.IO.Path.GetFileName(pmConfigFiles[i]);
					var fanFile = System.IO.Path.GetFileName(fanConfigFiles[i]);
					// The loader fills in only descriptors that are still null, so after a
					// successful first load this call does nothing. tmpConfig then shares the
					// motor descriptor's ContentDescriptions so that GetData can interpret the
					// loaded bytes.
					ConfigGeneratorLoadDescriptor_PM();
					Config_t tmpConfig = new Config_t();
					tmpConfig.ContentDescriptions = configConfigGeneratorMotor_PM.ContentDescriptions;
					// Length - 8 drops the last eight characters. For a name of the form
					// stem_xyz.mcf or stem_xyz.fcf, that is "_xyz.mcf" or "_xyz.fcf", leaving only
					// the stem. Example: Foo_123.mcf and Foo_456.fcf both reduce to Foo and form a
					// pair.
					if (pmFile.Substring(0, pmFile.Length - 8) == fanFile.Substring(0, fanFile.Length - 8))
					{
						if (success)
						{
							// success is reused as a sticky flag. After the first
							// LoadConfig failure it stays false, so every later matching pair is
							// skipped without a message.
							success = false;
							var powersizeStruct = new ConfigGeneratorPowersizeChooser.PowerSizeStruct();
							powersizeStruct.FanConfigFilename = fanConfigFiles[i];
							powersizeStruct.MotorConfigFilename = pmConfigFiles[i];
							try
							{
								tmpConfig.Data = Config_t.LoadConfig(pmConfigFiles[i]);
								success = true;
							}
							catch (Exception x)
							{
								MessageBox.Show(x.Message);
							}
							// GetData reads "pwr _max" as a ushort from tmpConfig's data, and the
							// "0 W" format appends a watt suffix: 1500 gives "1500 W". The struct
							// is added to the list right after, with both full file paths kept for
							// ConfigGenerator_NewConfig.
							powersizeStruct.Name = tmpConfig.GetData<ushort>("pwr _max", 1).ToString("0 W");
							defaultMotorConfigsPM.Add(powersizeStruct);
						}
					}
				}
				// Both this method and the AC variant assign powerSizeChooser. Whichever runs last
				// in the init method (AC) replaces the chooser built here.
				powerSizeChooser = new ConfigGeneratorPowersizeChooser(defaultMotorConfigsPM);
			}
		}

		/// <summary>
		/// Same scan and pairing as InitDefaultConfigList_PM, except that each pair's power name is
		/// read through the AC motor descriptor. It runs last in the init method, so its list is
		/// what powerSizeChooser holds afterwards. If its folder listing fails, the chooser built
		/// by the PM scan stays in place.
		/// </summary>
		private void InitDefaultConfigList_AC()
		{
			List<ConfigGeneratorPowersizeChooser.PowerSizeStruct> defaultMotorConfigs_AC = new List<ConfigGeneratorPowersizeChooser.PowerSizeStruct>();
			bool success = false;
			string[] motorConfigFiles = new string[] { };
			string[] fanConfigFiles = new string[] { };
			try
			{
				motorConfigFiles = Directory.GetFiles(ConfigurationManager.AppSettings["ConfigGeneratorDefaultPath"] + Path.DirectorySeparatorChar + "Motor", "*_???.mcf");
				fanConfigFiles = Directory.GetFiles(ConfigurationManager.AppSettings["ConfigGeneratorDefaultPath"] + Path.DirectorySeparatorChar + "Fan", "*_???.fcf");
				success = true;
			}
			catch (Exception x)
			{
				MessageBox.Show(x.Message);
			}
			if (success)
			{
				Array.Sort(motorConfigFiles);
				Array.Sort(fanConfigFiles);
				for (int i = 0; i < motorConfigFiles.Length && i < fanConfigFiles.Length; i++)
				{
					var motorFile = System.IO.Path.GetFileName(motorConfigFiles[i]);
					var fanFile = System.IO.Path.GetFileName(fanConfigFiles[i]);
					ConfigGeneratorLoadDescriptor_AC();
					Config_t tmpConfig = new Config_t();
					tmpConfig.ContentDescriptions = configConfigGeneratorMotor_AC.ContentDescriptions;
					if (motorFile.Substring(0, motorFile.Length - 8) == fanFile.Substring(0, fanFile.Length - 8))
					{
						if (success)
						{
							success = false;
							var powersizeStruct = new ConfigGeneratorPowersizeChooser.PowerSizeStruct();
							powersizeStruct.FanConfigFilename = fanConfigFiles[i];
							powersizeStruct.MotorConfigFilename = motorConfigFiles[i];
							try
							{
								tmpConfig.Data = Config_t.LoadConfig(motorConfigFiles[i]);
								success = true;
							}
							catch (Exception x)
							{
								MessageBox.Show(x.Message);
							}
							powersizeStruct.Name = tmpConfig.GetData<ushort>("pwr _max", 1).ToString("0 W");
							defaultMotorConfigs_AC.Add(powersizeStruct);
						}
					}
				}
				powerSizeChooser = new ConfigGeneratorPowersizeChooser(defaultMotorConfigs_AC);
			}
		}


		/// <summary>
		/// Redraws both AC current-controller step responses over 120 samples, from 0 to 11.9 ms at
		/// 0.1 ms steps. Both axes use the same inductance L = L_s * Sigma and the same R_s; the d
		/// curve uses the d gains and the q curve the q gains. Any sample that evaluates to
		/// infinity or NaN is left out rather than plotted.
		/// </summary>
		private void DrawIRegResponseGraf_AC()
		{
			bool drawKi = false;
			bool drawKqi = false;

			// The curves are drawn only when L_s and R_s are both nonzero. With either at zero,
			// the two series are still recreated, leaving an empty chart.
			if (configGenerator_mfccs_AC.L_s != 0 && configGenerator_mfccs_AC.R_s != 0) { drawKi = true; }
			if (configGenerator_mfccs_AC.L_s != 0 && configGenerator_mfccs_AC.R_s != 0) { drawKqi = true; }

				
				chartConfigGeneratorIRegResponse.Series.Clear();
				chartConfigGeneratorIRegResponse.Series.Add(new Series
				{
					Name = "Current Controller Id Stepresponse",
					Color = Color.Blue,
					IsXValueIndexed = false,
					ChartType = SeriesChartType.Line
				});
				chartConfigGeneratorIRegResponse.Series.Add(new Series
				{
					Name = "Current Controller Iq Stepresponse",
					Color = Color.Green,
					IsXValueIndexed = false,
					ChartType = SeriesChartType.Line
				});
						for (int i = 0; i < 120; i++)
						{
							// i / 10000.0 gives x in seconds; for example, i = 50 gives 0.005.
							double x = i / 10000.0;

							double L = configGenerator_mfccs_AC.L_s * configGenerator_mfccs_AC.Sigma;
							double yd = ConfigCalc_AC.IRegStepresponseFunction(configGenerator_mfccs_AC.IReg_Kp_d, configGenerator_mfccs_AC.IReg_Ki_d, configGenerator_mfccs_AC.R_s, L, x);
							double yq = ConfigCalc_AC.IRegStepresponseFunction(configGenerator_mfccs_AC.IReg_Kp_q, configGenerator_mfccs_AC.IReg_Ki_q, configGenerator_mfccs_AC.R_s, L, x);

							if (!double.IsInfinity(x) && !double.IsNaN(x))
							{
								if (drawKi)
								{
									if (!double.IsInfinity(yd) && !double.IsNaN(yd))
									{
										chartConfigGeneratorIRegResponse.Series["Current Controller Id Stepresponse"].Points.AddXY(x, yd);
									}
								}
								if (drawKqi)
								{
									if (!double.IsInfinity(yq) && !double.IsNaN(yq))
									{
										chartConfigGeneratorIRegResponse.Series["Current Controller Iq Stepresponse"].Points.AddXY(x, yq);
									}
								}
							}
						}
				}
	


		/// <summary>
		/// Redraws the PM current-controller step responses: d with L_d and the d gains, q with L_q
		/// and the q gains, both with R. The time window follows L_max / R: it is 12 ms normally
		/// and 1.2 ms when that ratio is below 0.001, with the x-axis tick interval scaled to
		/// match. A chart area named "ChartArea1" must exist, or the ChartAreas lookup throws.
		/// </summary>
		private void DrawIRegResponseGraf_PM()
		{
			bool drawKi = false;
			bool drawKqi = false;

		

			// Each curve has its own condition, so the d and q curves can appear independently:
			// for example, a zero L_q with nonzero L_d and R draws only the d curve. When R is
			// zero, neither curve is drawn, but both series are still recreated.
			if (configGenerator_mfccs_PM.L_d != 0 && configGenerator_mfccs_PM.R!=0) { drawKi = true; }
			if (configGenerator_mfccs_PM.L_q != 0 && configGenerator_mfccs_PM.R != 0) { drawKqi = true; }
			{

				chartConfigGeneratorIRegResponse.Series.Clear();
				chartConfigGeneratorIRegResponse.Series.Add(new Series
				{
					Name = "Current Controller Id Stepresponse",
					Color = Color.Blue,
					IsXValueIndexed = false,
					ChartType = SeriesChartType.Line
				});
				chartConfigGeneratorIRegResponse.Series.Add(new Series
				{
					Name = "Current Controller Iq Stepresponse",
					Color = Color.Green,
					IsXValueIndexed = false,
					ChartType = SeriesChartType.Line
				});
				{
					double xtotal = 0.012;
					// Example: L_max = 0.0005 and R = 1 give 0.0005, below 0.001, so the window
					// shrinks to 1.2 ms with 0.1 ms ticks. L_max = 0.005 and R = 1 give 0.005,
					// which keeps the 12 ms window with 1 ms ticks.
					double inductanceTimeConstant = configGenerator_mfccs_PM.L_max / configGenerator_mfccs_PM.R;
					if (inductanceTimeConstant < 0.001)
					{
						xtotal = 0.0012;
						chartConfigGeneratorIRegResponse.ChartAreas["ChartArea1"].AxisX.Interval = 0.0001;
					}
					else
					{
						chartConfigGeneratorIRegResponse.ChartAreas["ChartArea1"].AxisX.Interval = 0.001;
					}
					// The step is xtotal / 360, about 33.3 µs for the 12 ms window and 3.33 µs for
					// the 1.2 ms one, so both windows get roughly 360 samples.
					for (double x = 0; x < xtotal; x += (xtotal / 360.0))
					{
						double yd = ConfigCalc_PM.IRegStepresponseFunction(configGenerator_mfccs_PM.IReg_Kp_d, configGenerator_mfccs_PM.IReg_Ki_d, configGenerator_mfccs_PM.R, configGenerator_mfccs_PM.L_d, x);
						double yq = ConfigCalc_PM.IRegStepresponseFunction(configGenerator_mfccs_PM.IReg_Kp_q, configGenerator_mfccs_PM.IReg_Ki_q, configGenerator_mfccs_PM.R, configGenerator_mfccs_PM.L_q, x);

						if (!double.IsInfinity(x) && !double.IsNaN(x))
						{
							if (drawKi)
							{
								if (!double.IsInfinity(yd) && !double.IsNaN(yd))
								{
									chartConfigGeneratorIRegResponse.Series["Current Controller Id Stepresponse"].Points.AddXY(x, yd);
								}
							}
							if (drawKqi)
							{
								if (!double.IsInfinity(yq) && !double.IsNaN(yq))
								{
									chartConfigGeneratorIRegResponse.Series["Current Controller Iq Stepresponse"].Points.AddXY(x, yq);
								}
							}
						}
					}
				}
				
				chartConfigGeneratorIRegResponse.Invalidate();
			}
		}

		/// <summary>
		/// Plots the speed-controller step response from 0 to 12 s in 0.1 s steps. The values come
		/// from the AC calculation object when ConfigGeneratorUsingAC is true and from the PM
		/// object otherwise. Unlike the current-controller graphs, the series is always filled;
		/// only y values that come out as infinity or NaN are skipped.
		/// </summary>
		private void DrawSpeedRegResponseGraf()
		{
			chartConfigGeneratorSpeedRegulatorResponse.Series.Clear();
			chartConfigGeneratorSpeedRegulatorResponse.Series.Add(new Series
			{
				Name = "Speed reg step Response",
				Color = System.Drawing.Color.Blue,
				IsXValueIndexed = false,
				ChartType = SeriesChartType.Line
			});
			double xtotal = 12.0;
			for (double x = 0; x < xtotal; x += (xtotal / 120.0))
			{
				if (!double.IsInfinity(x) && !double.IsNaN(x))
				{
					double y = 0;
					if (!ConfigGeneratorUsingAC)
					{
						y = configGenerator_mfccs_PM.SpeedRegStepResponseFunction(x);
					}
					else
					{
						y = configGenerator_mfccs_AC.SpeedRegStepResponseFunction(x);
					}
					if (!double.IsInfinity(y) && !double.IsNaN(y))
					{
						chartConfigGeneratorSpeedRegulatorResponse.Series["Speed reg step Response"].Points.AddXY(x, y);
					}
				}
			}
			chartConfigGeneratorSpeedRegulatorResponse.Invalidate();
		}
		//------------------------------------------------------
		private void ButtonConfigGeneratorClick_AC(object sender, EventArgs e)
		{
			// Each branch is chosen by comparing sender with one of the AC tab's buttons. A click
			// from any other control that reaches this handler ends in the Not implemented
			// message.
			if (buttonConfigGeneratorAutoGain_AC.Equals(sender))
			{
				// The text boxes are read first, so edited quantities count (the sanity check's read).
				this.ConfigGeneratorReadTextBoxes(configGenerator_mfccs_AC);
				configGenerator_mfccs_AC.TriggerFindGain();
				this.TextBoxConfigGeneratorSyncFromStruct_AC(null);
			}
			else if (buttonConfigGeneratorOpen_AC.Equals(sender))
			{
				// ConfigGenerator_OpenConfigClick compares this same sender with
				// buttonConfigGeneratorOpen_AC, so an open from here loads into the AC fields.
				this.ConfigGenerator_OpenConfigClick(sender, e);
			}
			else if (buttonConfigGeneratorNewConfig_AC.Equals(sender))
			{
				this.ConfigGenerator_NewConfig(true);
			}
			else if (buttonConfigGeneratorSave_AC.Equals(sender))
			{
				// The descriptors are loaded first if missing, because both save methods refuse a
				// Config_t whose ContentDescriptions is null. The text boxes then go into the
				// calculation object and on into both Config_t fields, so the files hold what is
				// on screen. Two save dialogs follow, motor then fan, and cancelling the first
				// does not skip the second.
				this.ConfigGeneratorLoadDescriptor_AC();
				this.ConfigGeneratorReadTextBoxes(configGenerator_mfccs_AC);
				this.ConfigGeneratorGetMotorConfig_AC(ref this.configConfigGeneratorMotor_AC);
				this.ConfigGeneratorGetFanConfig_AC(ref this.configConfigGeneratorFan_AC);
				this.ConfigGenerator_SaveMotorConfigClick_AC(sender, e);
				this.ConfigGenerator_SaveFanConfigClick_AC(sender, e);
			}
			else if (buttonConfigGeneratorSendConfigToDrive_AC.Equals(sender))
			{
				this.ConfigGenerator_SendConfigsToDevice_AC(sender, e);
			}
			else if (buttonConfigGeneratorGetConfigFromDrive_AC.Equals(sender))
			{
				this.ConfigGenerator_GetConfigsFromDevice_AC(sender, e);
			}

			else { MessageBox.Show("Not implemented"); }
		}


			/// <summary>
			/// PM counterpart of ButtonConfigGeneratorClick_AC. It matches sender against the PM
			/// buttons and works on the PM calculation object and the PM Config_t fields.
			/// </summary>
			private void ButtonConfigGeneratorClick_PM(object sender, EventArgs e)
		{
			if (buttonConfigGeneratorAutoGain_PM.Equals(sender))
			{
					// Auto-gain: the current text-box values go into the calculation object,
					// TriggerFindGain runs on them, and the text boxes are refilled from the
					// object so the results appear.
					this.ConfigGeneratorReadTextBoxes(configGenerator_mfccs_PM);
					configGenerator_mfccs_PM.TriggerFindGain();
					this.TextBoxConfigGeneratorSyncFromStruct_PM(null);
			}
			else if (buttonConfigGeneratorOpen_PM.Equals(sender))
			{
					this.ConfigGenerator_OpenConfigClick(sender, e);
			}
			else if (buttonConfigGeneratorNewConfig_PM.Equals(sender))
			{
					// Passing false makes ConfigGenerator_OpenConfig load the chosen pair into the
					// PM fields.
					this.ConfigGenerator_NewConfig(false);
			}
			else if (buttonConfigGeneratorSave_PM.Equals(sender))
			{
						this.ConfigGeneratorLoadDescriptor_PM();
						this.ConfigGeneratorReadTextBoxes(configGenerator_mfccs_PM);
						this.ConfigGeneratorGetMotorConfig_PM(ref this.configConfigGeneratorMotor_PM);
						this.ConfigGeneratorGetFanConfig_PM(ref this.configConfigGeneratorFan_PM);
						this.ConfigGenerator_SaveMotorConfigClick_PM(sender, e);
						this.ConfigGenerator_SaveFanConfigClick_PM(sender, e);
			}
			else if (buttonConfigGeneratorSendConfigToDrive_PM.Equals(sender))
			{
						this.ConfigGenerator_SendConfigsToDevice_PM(sender, e);
			}
			else if (buttonConfigGeneratorGetConfigFromDrive_PM.Equals(sender))
			{
						this.ConfigGenerator_GetConfigsFromDevice_PM(sender, e);
			}

			else { MessageBox.Show("Not implemented"); }
		}

		/// <summary>
		/// Pushes a Config_t into the calculation object and then refreshes the PM text boxes from
		/// that object. Both callers here, OpenConfig and the device completion handler, set Data
		/// before calling.
		/// </summary>
		private void ConfigGeneratorSetMotorConfig_PM(Config_t config)
		{
			this.configGenerator_mfccs_PM.SetMotorConfig(config);
			this.TextBoxConfigGeneratorSyncFromStruct_PM(null); 
		}
		/// <summary>
		/// The AC half uses SetMotorConfig_AC on its calculation object, while the fan setters
		/// below call SetFanConfig for both variants.
		/// </summary>
		private void ConfigGeneratorSetMotorConfig_AC(Config_t config)
		{
			this.configGenerator_mfccs_AC.SetMotorConfig_AC(config);
			this.TextBoxConfigGeneratorSyncFromStruct_AC(null);
		}


		private void ConfigGeneratorSetFanConfig_PM(Config_t config)
		{
			this.configGenerator_mfccs_PM.SetFanConfig(config);
			this.TextBoxConfigGeneratorSyncFromStruct_PM(null);
		}
		private void ConfigGeneratorSetFanConfig_AC(Config_t config)
		{
			this.configGenerator_mfccs_AC.SetFanConfig(config);
			this.TextBoxConfigGeneratorSyncFromStruct_AC(null);
		}

		/// <summary>
		/// Unlike the Set methods, these fill the passed Config_t from the calculation object's
		/// current values through ref. Save and send rely on this to get edited values into the
		/// motor and fan fields.
		/// </summary>
		private void ConfigGeneratorGetMotorConfig_PM(ref Config_t config)
		{
			this.configGenerator_mfccs_PM.GetMotorConfig(ref config);
		}
		private void ConfigGeneratorGetMotorConfig_AC(ref Config_t config)
		{
			this.configGenerator_mfccs_AC.GetMotorConfig_AC(ref config);
		}

		private void ConfigGeneratorGetFanConfig_PM(ref Config_t config)
		{
			this.configGenerator_mfccs_PM.GetFanConfig(ref config);
		}
		private void ConfigGeneratorGetFanConfig_AC(ref Config_t config)
		{
			this.configGenerator_mfccs_AC.GetFanConfig(ref config);
		}

		/// <summary>
		/// Loads the PM motor and fan descriptors from the folder in the ConfigPath setting, each
		/// only while its ContentDescriptions is still null, so a config that already has a
		/// descriptor is left untouched. The fan descriptor setting is shared with the AC half.
		/// Listed argument and I/O errors, including their subclasses, become a message box and
		/// leave the field as it was; any other exception is rethrown with its stack trace intact.
		/// </summary>
		private void ConfigGeneratorLoadDescriptor_PM()
		{
			try
			{
				string configPath = ConfigurationManager.AppSettings["ConfigPath"] + "\\";

				if (configConfigGeneratorMotor_PM.ContentDescriptions == null)
				{
					this.configConfigGeneratorMotor_PM =
						LANNERIO.MCV.Config_t.LoadConfigDescription(configPath + ConfigurationManager.AppSettings["MotorConfigDescriptorFilePM"]);
				}
				if (configConfigGeneratorFan_PM.ContentDescriptions == null)
				{
					configConfigGeneratorFan_PM =
						LANNERIO.MCV.Config_t.LoadConfigDescription(configPath + ConfigurationManager.AppSettings["FanConfigDescriptorFile"]);
				}
			}
			catch (Exception x)
			{
				if (x is ArgumentException || x is ArgumentNullException || x is System.IO.FileNotFoundException || x is System.IO.DirectoryNotFoundException || x is System.IO.IOException || x is InvalidOperationException)
				{
					MessageBox.Show(x.Message);
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// AC twin of ConfigGeneratorLoadDescriptor_PM. It differs only in reading the motor
		/// descriptor named by MotorConfigDescriptorFileAC.
		/// </summary>
		private void ConfigGeneratorLoadDescriptor_AC()
		{
			try
			{
				string configPath = ConfigurationManager.AppSettings["ConfigPath"] + "\\";

				if (configConfigGeneratorMotor_AC.ContentDescriptions == null)
				{
					this.configConfigGeneratorMotor_AC =
						LANNERIO.MCV.Config_t.LoadConfigDescription(configPath + ConfigurationManager.AppSettings["MotorConfigDescriptorFileAC"]);
				}
				if (configConfigGeneratorFan_AC.ContentDescriptions == null)
				{
					configConfigGeneratorFan_AC =
						LANNERIO.MCV.Config_t.LoadConfigDescription(configPath + ConfigurationManager.AppSettings["FanConfigDescriptorFile"]);
				}
			}
			catch (Exception x)
			{
				if (x is ArgumentException || x is ArgumentNullException || x is System.IO.FileNotFoundException || x is System.IO.DirectoryNotFoundException || x is System.IO.IOException || x is InvalidOperationException)
				{
					MessageBox.Show(x.Message);
				}
				else
				{
					throw;
				}
			}
		}

		//-----------OpenConfig

		private void ConfigGenerator_OpenConfigClick(object sender, EventArgs e)
		{
			// The dialog offers motor and fan files together, and the extension of the chosen file
			// decides in ConfigGenerator_OpenConfig which kind is loaded.
			string file;
			string filter = fileDialogFilterMotorConfig + "|" + fileDialogFilterFanConfig;
			if (this.ShowOpenDialog(filter, "", out file, 0))
			{
				// A false result, caused by an unrecognised extension or a load error already
				// shown, leaves the tab's active state unchanged.
				if (this.ConfigGenerator_OpenConfig(file, buttonConfigGeneratorOpen_AC.Equals(sender)))
				{
					ConfigGeneratorSetActive(true);
				}
			}
		}

		/// <summary>
		/// New: the default motor and fan pair of the power size chosen in powerSizeChooser,
		/// loaded as Open loads a file. Cancel loads nothing.
		/// </summary>
		private void ConfigGenerator_NewConfig(bool ac)
		{
			// If no chooser exists because neither folder scan succeeded, nothing happens. The &&
			// chain stops at the first failure: a failed motor load skips the fan file and does
			// not activate the tab. A failed fan load after a good motor load leaves the new motor
			// config in place, but the tab still is not activated.
			if (powerSizeChooser != null && powerSizeChooser.ShowDialog(this) == DialogResult.OK
				&& this.ConfigGenerator_OpenConfig(powerSizeChooser.SelectedPowerSize.MotorConfigFilename, ac)
				&& this.ConfigGenerator_OpenConfig(powerSizeChooser.SelectedPowerSize.FanConfigFilename, ac))
			{
				ConfigGeneratorSetActive(true);
			}
		}

		//-----------SaveConfig

		private void ConfigGenerator_SaveMotorConfigClick_PM(object sender, EventArgs e)
		{
			// Refuses to save while the PM motor config has no descriptor, and a cancelled save
			// dialog writes nothing. Write failures of the listed kinds, including access,
			// path-length and security errors, become a message box; any other exception is
			// rethrown.
			string filter = fileDialogFilterMotorConfig;
			string file = "";
			if (this.configConfigGeneratorMotor_PM.ContentDescriptions == null)
			{
				MessageBox.Show("There is no PM config present to save");
			}
			else if (this.ShowSaveDialog(filter, "", out file))
			{
				try
				{
					this.configConfigGeneratorMotor_PM.SaveConfig(file);
				}
				catch (Exception x)
				{
					if (x is UnauthorizedAccessException || x is ArgumentException || x is ArgumentNullException || x is System.IO.FileNotFoundException || x is System.IO.DirectoryNotFoundException || x is System.IO.IOException || x is InvalidOperationException || x is System.IO.PathTooLongException || x is System.Security.SecurityException)
					{
						MessageBox.Show(x.Message);
					}
					else
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// AC motor counterpart of the PM save above; it checks and writes
		/// configConfigGeneratorMotor_AC.
		/// </summary>
		private void ConfigGenerator_SaveMotorConfigClick_AC(object sender, EventArgs e)
		{
			string filter = fileDialogFilterMotorConfig;
			string file = "";
			if (this.configConfigGeneratorMotor_AC.ContentDescriptions == null)
			{
				MessageBox.Show("There is no AC config present to save");
			}
			else if (this.ShowSaveDialog(filter, "", out file))
			{
				try
				{
					this.configConfigGeneratorMotor_AC.SaveConfig(file);
				}
				catch (Exception x)
				{
					if (x is UnauthorizedAccessException || x is ArgumentException || x is ArgumentNullException || x is System.IO.FileNotFoundException || x is System.IO.DirectoryNotFoundException || x is System.IO.IOException || x is InvalidOperationException || x is System.IO.PathTooLongException || x is System.Security.SecurityException)
					{
						MessageBox.Show(x.Message);
					}
					else
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Same check, dialog and error handling, applied to the PM fan config. Its message does
		/// not name the variant.
		/// </summary>
		private void ConfigGenerator_SaveFanConfigClick_PM(object sender, EventArgs e)
		{
			string filter = fileDialogFilterFanConfig;
			string file = "";
			if (this.configConfigGeneratorFan_PM.ContentDescriptions == null)
			{
				MessageBox.Show("There is no config present to save");
			}
			else if (this.ShowSaveDialog(filter, "", out file))
			{
				try
				{
					this.configConfigGeneratorFan_PM.SaveConfig(file);
				}
				catch (Exception x)
				{
					if (x is UnauthorizedAccessException || x is ArgumentException || x is ArgumentNullException || x is System.IO.FileNotFoundException || x is System.IO.DirectoryNotFoundException || x is System.IO.IOException || x is InvalidOperationException || x is System.IO.PathTooLongException || x is System.Security.SecurityException)
					{
						MessageBox.Show(x.Message);
					}
					else
					{
						throw;
					}
				}
			}
		}

		private void ConfigGenerator_SaveFanConfigClick_AC(object sender, EventArgs e)
		{
			string filter = fileDialogFilterFanConfig;
			string file = "";
			if (this.configConfigGeneratorFan_AC.ContentDescriptions == null)
			{
				MessageBox.Show("There is no config present to save");
			}
			else if (this.ShowSaveDialog(filter, "", out file))
			{
				try
				{
					this.configConfigGeneratorFan_AC.SaveConfig(file);
				}
				catch (Exception x)
				{
					if (x is UnauthorizedAccessException || x is ArgumentException || x is ArgumentNullException || x is System.IO.FileNotFoundException || x is System.IO.DirectoryNotFoundException || x is System.IO.IOException || x is InvalidOperationException || x is System.IO.PathTooLongException || x is System.Security.SecurityException)
					{
						MessageBox.Show(x.Message);
					}
					else
					{
						throw;
					}
				}
			}
		}
		//-----------

		private bool ConfigGenerator_OpenConfig(string fileName, bool ac = false)
		{
			// Loads one motor or fan file into the PM or AC half and reports whether it did.
			// retVal turns true only after the descriptor load, data load and push into the
			// calculation object all succeed; a caught error leaves it false.
			bool retVal = false;
			try
			{
				string configDescriptorFilePath = ConfigurationManager.AppSettings["ConfigPath"] + "\\";
			
				// Compared against the extension constant itself, so an exact match, including
				// case, is needed. The AC half's Open loads into the AC objects with the AC motor
				// descriptor, the PM half's into the PM objects. A file with any other extension
				// returns false and leaves the state unchanged.
				if (Path.GetExtension(fileName) == MainForm.fileDialogFilterMotor && ac)
				{
					configDescriptorFilePath += ConfigurationManager.AppSettings["MotorConfigDescriptorFileAC"];
					this.configConfigGeneratorMotor_AC = Config_t.LoadConfigDescription(configDescriptorFilePath);
					// The field is replaced by a fresh descriptor before the data load. If
					// LoadConfig then throws, the field keeps that descriptor without the file's
					// data, while the calculation object and text boxes keep their previous
					// values. The other three branches follow the same order.
					this.configConfigGeneratorMotor_AC.Data = Config_t.LoadConfig(fileName);
					ConfigGeneratorSetMotorConfig_AC(this.configConfigGeneratorMotor_AC);
					retVal = true;
				}
				else if (Path.GetExtension(fileName) == MainForm.fileDialogFilterFan && ac)
				{
					configDescriptorFilePath += ConfigurationManager.AppSettings["FanConfigDescriptorFile"];
					this.configConfigGeneratorFan_AC = Config_t.LoadConfigDescription(configDescriptorFilePath);
					this.configConfigGeneratorFan_AC.Data = Config_t.LoadConfig(fileName);
					ConfigGeneratorSetFanConfig_AC(this.configConfigGeneratorFan_AC);
					retVal = true;
				}
				else if (Path.GetExtension(fileName) == MainForm.fileDialogFilterMotor)
				{
					configDescriptorFilePath += ConfigurationManager.AppSettings["MotorConfigDescriptorFilePM"];
					
					this.configConfigGeneratorMotor_PM = Config_t.LoadConfigDescription(configDescriptorFilePath);
					this.configConfigGeneratorMotor_PM.Data = Config_t.LoadConfig(fileName);
					ConfigGeneratorSetMotorConfig_PM(this.configConfigGeneratorMotor_PM);
					retVal = true;
				}
				else if (Path.GetExtension(fileName) == MainForm.fileDialogFilterFan)
				{
					configDescriptorFilePath += ConfigurationManager.AppSettings["FanConfigDescriptorFile"];
					this.configConfigGeneratorFan_PM = Config_t.LoadConfigDescription(configDescriptorFilePath);
					this.configConfigGeneratorFan_PM.Data = Config_t.LoadConfig(fileName);
					ConfigGeneratorSetFanConfig_PM(this.configConfigGeneratorFan_PM);
					retVal = true;
				}
			}
			catch (Exception x)
			{
				if (x is ArgumentException || x is ArgumentNullException || x is System.IO.FileNotFoundException || x is System.IO.DirectoryNotFoundException || x is System.IO.IOException || x is InvalidOperationException)
				{
					MessageBox.Show(x.Message);
				}
				else
				{
					throw;
				}
			}
			return retVal;
		}

		//---GetConfig
		private void ConfigGenerator_GetConfigsFromDevice_PM(object sender, EventArgs e)
		{
			// Both PM Config_t fields are replaced by freshly loaded descriptors, replacing any
			// data they held earlier, before the background worker is started with the original
			// sender and arguments. If either descriptor load throws a listed error, the message
			// is shown and the worker is not started.
			try
			{
				string pmFilePath = ConfigurationManager.AppSettings["ConfigPath"] + "\\";
				string fanFilePath = ConfigurationManager.AppSettings["ConfigPath"] + "\\";

				pmFilePath += ConfigurationManager.AppSettings["MotorConfigDescriptorFilePM"];
				fanFilePath += ConfigurationManager.AppSettings["FanConfigDescriptorFile"];

				this.configConfigGeneratorMotor_PM = Config_t.LoadConfigDescription(pmFilePath);
				this.configConfigGeneratorFan_PM = Config_t.LoadConfigDescription(fanFilePath);

				this.ButtonStartBackgroundWorkerClick(sender, e);
			}
			catch (Exception x)
			{
				if (x is ArgumentException || x is ArgumentNullException || x is System.IO.FileNotFoundException || x is System.IO.DirectoryNotFoundException || x is System.IO.IOException || x is InvalidOperationException)
				{
					MessageBox.Show(x.Message);
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// AC twin of the method above; it reads the motor descriptor named by
		/// MotorConfigDescriptorFileAC.
		/// </summary>
		private void ConfigGenerator_GetConfigsFromDevice_AC(object sender, EventArgs e)
		{
			try
			{
				string motorFilePath = ConfigurationManager.AppSettings["ConfigPath"] + "\\";
				string fanFilePath = ConfigurationManager.AppSettings["ConfigPath"] + "\\";

				motorFilePath += ConfigurationManager.AppSettings["MotorConfigDescriptorFileAC"];
				fanFilePath += ConfigurationManager.AppSettings["FanConfigDescriptorFile"];

				this.configConfigGeneratorMotor_AC = Config_t.LoadConfigDescription(motorFilePath);
				this.configConfigGeneratorFan_AC = Config_t.LoadConfigDescription(fanFilePath);

				this.ButtonStartBackgroundWorkerClick(sender, e);
			}
			catch (Exception x)
			{
				if (x is ArgumentException || x is ArgumentNullException || x is System.IO.FileNotFoundException || x is System.IO.DirectoryNotFoundException || x is System.IO.IOException || x is InvalidOperationException)
				{
					MessageBox.Show(x.Message);
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// resultData is cast to byte[][], with entry 0 taken as motor data and entry 1 as fan
		/// data. A different type throws InvalidCastException, null throws NullReferenceException
		/// at the first index, and fewer than two entries throw IndexOutOfRangeException. Data is
		/// set before the Set calls so the calculation object reads the new bytes, and the tab is
		/// activated last.
		/// </summary>
		private void ConfigGenerator_GetConfigsFromDevice_Complete_PM(object resultData)
		{
			byte[][] data = (byte[][])resultData;
			this.configConfigGeneratorMotor_PM.Data = data[0];
			this.configConfigGeneratorFan_PM.Data = data[1];
			this.ConfigGeneratorSetMotorConfig_PM(this.configConfigGeneratorMotor_PM);
			this.ConfigGeneratorSetFanConfig_PM(this.configConfigGeneratorFan_PM);
			this.ConfigGeneratorSetActive(true);
		}

		/// <summary>
		/// AC counterpart; it writes the same two entries into the AC motor and fan fields and
		/// pushes them into the AC calculation object.
		/// </summary>
		private void ConfigGenerator_GetConfigsFromDevice_Complete_AC(object resultData)
		{
			byte[][] data = (byte[][])resultData;

			this.configConfigGeneratorMotor_AC.Data = data[0];
			this.configConfigGeneratorFan_AC.Data = data[1];
			this.ConfigGeneratorSetMotorConfig_AC(this.configConfigGeneratorMotor_AC);
			this.ConfigGeneratorSetFanConfig_AC(this.configConfigGeneratorFan_AC);
			this.ConfigGeneratorSetActive(true);
		}
		//---SendConfig

		private void ConfigGenerator_SendConfigsToDevice_PM(object sender, EventArgs e)
		{
			// Only when the sanity check passes does it make sure both PM descriptors are loaded.
			if (this.ConfigGeneratorSanityCheck_PM())
			{
				this.ConfigGeneratorLoadDescriptor_PM();
			}
			// The check runs again and, together with non-empty descriptors for both motor and
			// fan, gates the send. A failed descriptor load leaves ContentDescriptions null and
			// lands in the message branch. On success, the calculation values are copied into both
			// Config_t fields before the worker starts with the original sender.
			if (this.ConfigGeneratorSanityCheck_PM()
				&& this.configConfigGeneratorMotor_PM.ContentDescriptions != null && this.configConfigGeneratorMotor_PM.ContentDescriptions.Length > 0
				&& this.configConfigGeneratorFan_PM.ContentDescriptions != null && this.configConfigGeneratorFan_PM.ContentDescriptions.Length > 0)
			{
				this.ConfigGeneratorGetMotorConfig_PM(ref this.configConfigGeneratorMotor_PM);
				this.ConfigGeneratorGetFanConfig_PM(ref this.configConfigGeneratorFan_PM);
				this.ButtonStartBackgroundWorkerClick(sender, e);
			}
			else
			{
				MessageBox.Show("No complete PM config present");
			}
		}
	}
}
