/*
 * Checks the motor-tuning calculators against closed-form expectations. It covers the current-loop
 * step response as a function of Kp, Ki, R, L and time, and the speed-loop response once
 * TriggerFindGain has set the speed gains. It also covers the gains TriggerFindGain derives from
 * resistance and inductance, with their change events, and a round trip of motor and fan data
 * through configs loaded from the shipped XML descriptors. Tests that read gains or speed
 * responses call TriggerFindGain first. The round-trip test writes with the Get methods and reads
 * back through fresh calculators with the Set methods.
 */
using System;
using System.IO;
using LANNERIO.MCV;
using Xunit;

namespace MCV.Tests
{
	public class ConfigCalcTests
	{
		[Fact]
		public void CurrentStepResponseStartsAtZeroSettlesAtOneAndIsFasterWithMoreGain()
		{
			// With Kp 24 and Ki 5000, Ki/Kp is about 208.3, equal to R/L = 2.5/0.012. The time
			// constant is then 0.012/24 = 0.5 ms, and t = 0.01 s is 20 time constants, leaving 1 -
			// e^-20, which is 1 at six decimals.
			double r = 2.5, l = 0.012;

			Assert.Equal(0, ConfigCalc_PM.IRegStepresponseFunction(24, 5000, r, l, 0), 9);
			Assert.Equal(1, ConfigCalc_PM.IRegStepresponseFunction(24, 5000, r, l, 0.01), 6);
			// Ki/Kp = R/L cancels the load's pole: a first-order rise with time constant L/Kp.
			Assert.Equal(1 - Math.Exp(-1), ConfigCalc_PM.IRegStepresponseFunction(24, 5000, r, l, l / 24), 9);
			// Doubling both gains keeps the ratio and halves the time constant to 0.25 ms, so at
			// 0.2 ms the response is about 1 - e^-0.8 ≈ 0.55 against 1 - e^-0.4 ≈ 0.33.
			Assert.True(ConfigCalc_PM.IRegStepresponseFunction(48, 10000, r, l, 0.0002) > ConfigCalc_PM.IRegStepresponseFunction(24, 5000, r, l, 0.0002));
			// Without integral gain the loop settles below the step: Kp / (R + Kp).
			Assert.Equal(24 / 26.5, ConfigCalc_PM.IRegStepresponseFunction(24, 0, r, l, 1), 9);
			// A strong integral gain gives an oscillating rise that still settles at 1.
			Assert.True(ConfigCalc_PM.IRegStepresponseFunction(1, 50000, r, l, 0.002) > 1.2);
			// After a whole second even the oscillating response must be within six decimals of 1.
			Assert.Equal(1, ConfigCalc_PM.IRegStepresponseFunction(1, 50000, r, l, 1), 6);
		}

		[Fact]
		public void SpeedStepResponseFollowsTheSpeedGainsInertiaAndTorqueConstant()
		{
			ConfigCalc_PM calc = new ConfigCalc_PM { Inertia = 0.0008, FanInertia = 0.02, TorqueConstant = 0.525 };
			// Must run before any response is sampled, so that the speed gains exist.
			calc.TriggerFindGain();

			Assert.Equal(0, calc.SpeedRegStepResponseFunction(0), 9);
			// Twelve seconds counts as settled: the response must equal 1 to four decimals.
			Assert.Equal(1, calc.SpeedRegStepResponseFunction(12), 4);
			// The value at 0.2 s, during the rise, is the reference for both later checks.
			double before = calc.SpeedRegStepResponseFunction(0.2);
			calc.SpeedReg_Kp *= 4;
			Assert.True(calc.SpeedRegStepResponseFunction(0.2) > before);
			// Kp is still quadrupled here, so ten times the fan inertia must slow the response by
			// more than that gain speeds it up.
			calc.FanInertia = 0.2;
			Assert.True(calc.SpeedRegStepResponseFunction(0.2) < before);
		}

		[Fact]
		public void FindGainFollowsResistanceAndInductanceAndRaisesTheEvents()
		{
			// L_q is twice L_d with one R, so the q proportional gain must double while both
			// integral gains match. Ki/Kp on the d axis must equal R/L_d = 200 per second.
			ConfigCalc_PM calc = new ConfigCalc_PM { R = 2, L_d = 0.01, L_q = 0.02, Inertia = 0.001, TorqueConstant = 0.5 };
			int d = 0, q = 0;
			calc.IReg_gain_dChangedEventHandler += (s, e) => d++;
			calc.IReg_gain_qChangedEventHandler += (s, e) => q++;

			calc.TriggerFindGain();
			Assert.True(d > 0 && q > 0);
			Assert.Equal(2 * calc.IReg_Kp_d, calc.IReg_Kp_q, 9);
			Assert.Equal(calc.IReg_Ki_d, calc.IReg_Ki_q, 9);
			Assert.Equal(calc.R / calc.L_d, calc.IReg_Ki_d / calc.IReg_Kp_d, 9);

			// The same gains found again are announced once, after the speed gains.
			d = q = 0;
			calc.TriggerFindGain();
			Assert.Equal(2, d + q);

			// Doubling R to 4 is expected to double only the d integral gain, leave Kp_d as it
			// was, and raise the d-gain event twice.
			double kid = calc.IReg_Ki_d, kpd = calc.IReg_Kp_d;
			d = 0;
			calc.R = 4;
			calc.TriggerFindGain();
			Assert.Equal(2 * kid, calc.IReg_Ki_d, 9);
			Assert.Equal(kpd, calc.IReg_Kp_d, 9);
			Assert.Equal(2, d);
			Assert.True(calc.SpeedReg_Kp > 0 && calc.SpeedReg_Ki > 0);

			ConfigCalc_AC ac = new ConfigCalc_AC { R_s = 3, L_s = 0.4, L_r = 0.4, L_m = 0.38 };
			ac.TriggerFindGain();
			// Sigma is 1 - L_m²/(L_s·L_r) = 1 - 0.1444/0.16 = 0.0975.
			Assert.Equal(1 - 0.38 * 0.38 / 0.16, ac.Sigma, 12);
			// As in the PM case, the proportional gain scales an inductance (here Sigma·L_s) and
			// the integral gain scales the resistance.
			Assert.Equal(ac.IReg_gain_d * ac.Sigma * ac.L_s, ac.IReg_Kp_d, 9);
			Assert.Equal(ac.IReg_gain_q * ac.R_s, ac.IReg_Ki_q, 9);
		}

		[Fact]
		public void MotorAndFanDataGoThroughAConfigAndBack()
		{
			string folder = ConfigTests.ToolFolder("Config");
			ConfigCalc_PM pm = new ConfigCalc_PM { MotorVariant = 3, MotorVersion = 2, MaxShaftPower = 1100, R = 1.234, L_d = 0.00456, L_q = 0.0061, PolePairs = 5, BackEmfConstantVrms1000Rpm = 60, Inertia = 0.0012, TorqueConstant = 0.8, RpmMax = 2500, MaxCurrent = 8.5, MinDCurrent = -1.5, MergingPercentage = 12.5, IReg_Kp_q_align_brake = 3.3, FanVariant = 9, FanInertia = 0.05, FanNominalRpm = 1800 };
			pm.TriggerFindGain();
			ConfigCalc_AC ac = new ConfigCalc_AC { MotorVariant = 4, R_s = 3.1, R_r = 2.2, L_s = 0.41, L_r = 0.42, L_m = 0.39, StartDCurrent = 1.25, Inertia = 0.002, TorqueConstant = 1.1 };
			ac.TriggerFindGain();
			Config_t motor = Config_t.LoadConfigDescription(Path.Combine(folder, "MotorConfigPM.xml"));
			Config_t motorAC = Config_t.LoadConfigDescription(Path.Combine(folder, "MotorConfigAC.xml"));
			Config_t fan = Config_t.LoadConfigDescription(Path.Combine(folder, "FanConfig.xml"));

			pm.GetMotorConfig(ref motor);
			pm.GetFanConfig(ref fan);
			ac.GetMotorConfig_AC(ref motorAC);
			ConfigCalc_PM pm2 = new ConfigCalc_PM();
			pm2.SetMotorConfig(motor);
			pm2.SetFanConfig(fan);
			// MotorType starts at 0, so reading back 2 shows that SetMotorConfig_AC wrote it.
			ConfigCalc_AC ac2 = new ConfigCalc_AC { MotorType = 0 };
			ac2.SetMotorConfig_AC(motorAC);

			Assert.Equal((ushort)3, motor.GetData<ushort>("Motor Config Var"));
			Assert.Equal((ushort)1100, motor.GetData<ushort>("pwr _max", 1));
			Assert.Equal((byte)MotorType_t.AC3ph, motorAC.GetData<byte>("MotorType", 1));
			foreach (Func<ConfigCalc_PM, double> q in new Func<ConfigCalc_PM, double>[] { c => c.MotorVariant, c => c.MotorVersion, c => c.MaxShaftPower, c => c.R, c => c.L_d, c => c.L_q, c => c.PolePairs, c => c.BackEmfConstantVrms1000Rpm, c => c.Inertia, c => c.TorqueConstant, c => c.RpmMax, c => c.MaxCurrent, c => c.MinDCurrent, c => c.MergingPercentage, c => c.IReg_Kp_d, c => c.IReg_Ki_q, c => c.IReg_Kp_q_align_brake, c => c.SpeedReg_Kp, c => c.SpeedReg_Ki, c => c.FanVariant, c => c.FanInertia, c => c.FanNominalRpm })
			{
				// Ratios rather than differences give 0.00456 H and 2500 rpm the same relative
				// tolerance: the ratio must round to 1.000, that is, stay within 0.05%.
				Assert.Equal(1, q(pm2) / q(pm), 3);
			}
			// Paired by index with the actual values on the next line.
			double[] expected = { 4, 2, 3.1, 2.2, 0.41, 0.42, 0.39, 1.25, ac.IReg_Kp_d };
			double[] actual = { ac2.MotorVariant, ac2.MotorType, ac2.R_s, ac2.R_r, ac2.L_s, ac2.L_r, ac2.L_m, ac2.StartDCurrent, ac2.IReg_Kp_d };
			for (int i = 0; i < expected.Length; i++)
			{
				Assert.Equal(1, actual[i] / expected[i], 3);
			}
		}
	}
}
