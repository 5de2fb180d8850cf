using System;
using System.Linq;
using Field = System.ValueTuple<string, System.Func<double>, System.Action<double>>;

namespace LANNERIO.MCV
{
	/// <summary>
	/// The config generator's calculator for a PM motor: the motor and fan data, the PI gains of
	/// the d and q current regulators and of the speed regulator, and their step responses.
	/// Units: Ohm, H, kg m^2, Nm/A, A, W, rpm; the current regulators output V from A, the speed
	/// regulator A from rad/s.
	/// </summary>
	public class ConfigCalc_PM
	{
		/// <summary>
		/// Closed-loop bandwidth of the speed regulator in rad/s; TriggerFindGain tunes the speed
		/// loop critically damped at this frequency.
		/// </summary>
		private const double SpeedRegBandwidth = 2.0;

		private const double RadPerSecondPer1000Rpm = 1000 * 2 * Math.PI / 60;

		private double iReg_Kp_d;
		private double iReg_Ki_d;
		private double iReg_Kp_q;
		private double iReg_Ki_q;

		/// <summary>
		/// Raised when IReg_Kp_d or IReg_Ki_d changes.
		/// </summary>
		public event EventHandler IReg_gain_dChangedEventHandler;

		/// <summary>
		/// Raised when IReg_Kp_q or IReg_Ki_q changes.
		/// </summary>
		public event EventHandler IReg_gain_qChangedEventHandler;

		/// <summary>
		/// The "MotorType" of the config: 2 is an AC motor (MotorType_t.AC3ph).
		/// </summary>
		public ushort MotorType { get; set; } = 1;
		public ushort MotorVariant { get; set; }
		public ushort MotorVersion { get; set; }
		public ushort FanVariant { get; set; }
		public ushort FanVersion { get; set; }

		public double R { get; set; }
		public double L_d { get; set; }
		public double L_q { get; set; }

		public double L_max
		{
			get { return Math.Max(L_d, L_q); }
		}

		public ushort PolePairs { get; set; }

		/// <summary>
		/// Back-EMF constant in V peak per mechanical rad/s.
		/// </summary>
		public double BackEmfConstant { get; set; }

		/// <summary>
		/// The same back-EMF constant in V rms per 1000 rpm.
		/// </summary>
		public double BackEmfConstantVrms1000Rpm
		{
			get { return BackEmfConstant * RadPerSecondPer1000Rpm / Math.Sqrt(2); }
			set { BackEmfConstant = value * Math.Sqrt(2) / RadPerSecondPer1000Rpm; }
		}

		public double Inertia { get; set; }
		public double TorqueConstant { get; set; }
		public double RpmMax { get; set; }
		public double MaxCurrent { get; set; }
		public double MinDCurrent { get; set; }
		public double MaxDCurrent { get; set; }
		public double StartDCurrent { get; set; }
		public double MaxShaftPower { get; set; }
		public double MergingPercentage { get; set; }

		public double FanInertia { get; set; }
		public double FanNominalLoad { get; set; }
		public double FanNominalRpm { get; set; }

		/// <summary>
		/// Closed-loop bandwidth of the d current regulator in rad/s, used by TriggerFindGain.
		/// </summary>
		public double IReg_gain_d { get; set; } = 2000;

		/// <summary>
		/// Closed-loop bandwidth of the q current regulator in rad/s, used by TriggerFindGain.
		/// </summary>
		public double IReg_gain_q { get; set; } = 2000;

		public double IReg_Kp_d
		{
			get { return iReg_Kp_d; }
			set { SetGain(ref iReg_Kp_d, value, IReg_gain_dChangedEventHandler); }
		}

		public double IReg_Ki_d
		{
			get { return iReg_Ki_d; }
			set { SetGain(ref iReg_Ki_d, value, IReg_gain_dChangedEventHandler); }
		}

		public double IReg_Kp_q
		{
			get { return iReg_Kp_q; }
			set { SetGain(ref iReg_Kp_q, value, IReg_gain_qChangedEventHandler); }
		}

		public double IReg_Ki_q
		{
			get { return iReg_Ki_q; }
			set { SetGain(ref iReg_Ki_q, value, IReg_gain_qChangedEventHandler); }
		}

		public double IReg_Kp_d_align { get; set; }
		public double IReg_Ki_d_align { get; set; }
		public double IReg_Kp_q_align { get; set; }
		public double IReg_Ki_q_align { get; set; }
		public double IReg_Kp_d_align_brake { get; set; }
		public double IReg_Ki_d_align_brake { get; set; }
		public double IReg_Kp_q_align_brake { get; set; }
		public double IReg_Ki_q_align_brake { get; set; }

		public double SpeedReg_Kp { get; set; }
		public double SpeedReg_Ki { get; set; }

		/// <summary>
		/// Step response at time t of a PI current regulator (kp + ki/s) closed around an R-L
		/// load 1/(r + s l).
		/// </summary>
		public static double IRegStepresponseFunction(double kp, double ki, double r, double l, double t)
		{
			return StepResponse(kp / l, (r + kp) / l, ki / l, t);
		}

		/// <summary>
		/// Step response at time t of the speed loop: the PI speed regulator driving the torque
		/// constant into the motor and fan inertia.
		/// </summary>
		public double SpeedRegStepResponseFunction(double t)
		{
			double k = TorqueConstant / (Inertia + FanInertia);
			return StepResponse(SpeedReg_Kp * k, SpeedReg_Kp * k, SpeedReg_Ki * k, t);
		}

		public virtual void TriggerFindGain()
		{
			FindGains(L_d, L_q, R);
		}

		public void SetMotorConfig(Config_t config)
		{
			Copy(config, false, PMMotorFields());
			BandwidthsFromGains(L_d, L_q);
		}

		public void GetMotorConfig(ref Config_t config)
		{
			Copy(config, true, PMMotorFields());
		}

		public void SetFanConfig(Config_t config)
		{
			Copy(config, false, FanFields());
		}

		public void GetFanConfig(ref Config_t config)
		{
			Copy(config, true, FanFields());
		}

		/// <summary>
		/// Current regulators by pole-zero cancellation (Ki/Kp = r/l, closed loop first order at
		/// IReg_gain), the speed regulator critically damped at SpeedRegBandwidth.
		/// </summary>
		protected void FindGains(double l_d, double l_q, double r)
		{
			IReg_Kp_d = IReg_gain_d * l_d;
			IReg_Ki_d = IReg_gain_d * r;
			IReg_Kp_q = IReg_gain_q * l_q;
			IReg_Ki_q = IReg_gain_q * r;
			double j = Inertia + FanInertia;
			SpeedReg_Kp = 2 * SpeedRegBandwidth * j / TorqueConstant;
			SpeedReg_Ki = SpeedRegBandwidth * SpeedRegBandwidth * j / TorqueConstant;
			OnGainsChanged();
		}

		/// <summary>
		/// The current regulators' bandwidths of the gains read, by FindGains' Kp = IReg_gain * l,
		/// so the track bars show and scale from them. An inductance or gain of zero keeps the
		/// old bandwidth.
		/// </summary>
		protected void BandwidthsFromGains(double l_d, double l_q)
		{
			if (l_d > 0 && IReg_Kp_d > 0)
			{
				IReg_gain_d = IReg_Kp_d / l_d;
			}
			if (l_q > 0 && IReg_Kp_q > 0)
			{
				IReg_gain_q = IReg_Kp_q / l_q;
			}
		}

		/// <summary>
		/// The motor config fields: the ones every motor descriptor has, then those of the motor
		/// type, then the common quantities.
		/// </summary>
		protected Field[] MotorFields(params Field[] typeFields)
		{
			Field[] head =
			{
				("Motor Config Var", () => MotorVariant, v => MotorVariant = (ushort)v),
				("Motor Config Ver", () => MotorVersion, v => MotorVersion = (ushort)v),
				("MotorType", () => MotorType, v => MotorType = (ushort)v),
				("pwr _max", () => MaxShaftPower, v => MaxShaftPower = v),
			};
			Field[] common =
			{
				("Pole pairs", () => PolePairs, v => PolePairs = (ushort)v),
				("Inertia", () => Inertia, v => Inertia = v),
				("Kt", () => TorqueConstant, v => TorqueConstant = v),
				("RPM max", () => RpmMax, v => RpmMax = v),
				("I max", () => MaxCurrent, v => MaxCurrent = v),
				("Id min", () => MinDCurrent, v => MinDCurrent = v),
				("Id max", () => MaxDCurrent, v => MaxDCurrent = v),
				("Id start", () => StartDCurrent, v => StartDCurrent = v),
				("IReg Kp d", () => IReg_Kp_d, v => IReg_Kp_d = v),
				("IReg Ki d", () => IReg_Ki_d, v => IReg_Ki_d = v),
				("IReg Kp q", () => IReg_Kp_q, v => IReg_Kp_q = v),
				("IReg Ki q", () => IReg_Ki_q, v => IReg_Ki_q = v),
				("SpeedReg Kp", () => SpeedReg_Kp, v => SpeedReg_Kp = v),
				("SpeedReg Ki", () => SpeedReg_Ki, v => SpeedReg_Ki = v),
			};
			return head.Concat(typeFields).Concat(common).ToArray();
		}

		/// <summary>
		/// Copies between the calculator and the fields of config that have these names, scaled by
		/// their Resolution: toConfig writes the quantities into the config, else reads them.
		/// Fields the config lacks are left out. Reading announces the new gains.
		/// </summary>
		protected void Copy(Config_t config, bool toConfig, Field[] fields)
		{
			foreach (var (name, get, set) in fields)
			{
				int index = config.IndexOf(name, 1);
				if (index < 0)
				{
					continue;
				}
				double resolution = (double)(decimal)config.ContentDescriptions[index].Resolution;
				if (toConfig)
				{
					config.SetData(Math.Round(get() / resolution), index);
				}
				else if (config.GetData(index) != null)
				{
					set(Config_t.ToNumber(config.GetData(index)) * resolution);
				}
			}
			if (!toConfig)
			{
				OnGainsChanged();
			}
		}

		/// <summary>
		/// The fields of MotorConfigPM.xml.
		/// </summary>
		private Field[] PMMotorFields()
		{
			return MotorFields(
				("R", () => R, v => R = v),
				("L_d", () => L_d, v => L_d = v),
				("L_q", () => L_q, v => L_q = v),
				("Back EMF", () => BackEmfConstant, v => BackEmfConstant = v),
				("Merging", () => MergingPercentage, v => MergingPercentage = v),
				("IReg Kp d align", () => IReg_Kp_d_align, v => IReg_Kp_d_align = v),
				("IReg Ki d align", () => IReg_Ki_d_align, v => IReg_Ki_d_align = v),
				("IReg Kp q align", () => IReg_Kp_q_align, v => IReg_Kp_q_align = v),
				("IReg Ki q align", () => IReg_Ki_q_align, v => IReg_Ki_q_align = v),
				("IReg Kp d align brake", () => IReg_Kp_d_align_brake, v => IReg_Kp_d_align_brake = v),
				("IReg Ki d align brake", () => IReg_Ki_d_align_brake, v => IReg_Ki_d_align_brake = v),
				("IReg Kp q align brake", () => IReg_Kp_q_align_brake, v => IReg_Kp_q_align_brake = v),
				("IReg Ki q align brake", () => IReg_Ki_q_align_brake, v => IReg_Ki_q_align_brake = v));
		}

		private Field[] FanFields()
		{
			return new Field[]
			{
				("Fan Config Var", () => FanVariant, v => FanVariant = (ushort)v),
				("Fan Config Ver", () => FanVersion, v => FanVersion = (ushort)v),
				("Fan inertia", () => FanInertia, v => FanInertia = v),
				("Nominal load", () => FanNominalLoad, v => FanNominalLoad = v),
				("Nominal RPM", () => FanNominalRpm, v => FanNominalRpm = v),
			};
		}

		/// <summary>
		/// Raises both gain events once all quantities are in place: a current regulator's gain
		/// event comes as soon as its gain changes, before the speed gains and the fan are set,
		/// and not at all where its gains come out the same.
		/// </summary>
		private void OnGainsChanged()
		{
			IReg_gain_dChangedEventHandler?.Invoke(this, EventArgs.Empty);
			IReg_gain_qChangedEventHandler?.Invoke(this, EventArgs.Empty);
		}

		private void SetGain(ref double gain, double value, EventHandler changed)
		{
			if (gain != value)
			{
				gain = value;
				changed?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Unit step response of (b1 s + a0) / (s^2 + a1 s + a0): 1 - g(t), g being the inverse
		/// transform of (s + a1 - b1) / (s^2 + a1 s + a0).
		/// </summary>
		private static double StepResponse(double b1, double a1, double a0, double t)
		{
			double alpha = a1 / 2;
			double d = alpha * alpha - a0;
			double c = a1 - b1 - alpha;
			double g;
			if (Math.Abs(d) <= 1e-12 * alpha * alpha)
			{
				g = Math.Exp(-alpha * t) * (1 + c * t);
			}
			else if (d < 0)
			{
				double w = Math.Sqrt(-d);
				g = Math.Exp(-alpha * t) * (Math.Cos(w * t) + c / w * Math.Sin(w * t));
			}
			else
			{
				double b = Math.Sqrt(d);
				g = ((1 + c / b) * Math.Exp((b - alpha) * t) + (1 - c / b) * Math.Exp(-(alpha + b) * t)) / 2;
			}
			return 1 - g;
		}
	}
}
