using System;
using Field = System.ValueTuple<string, System.Func<double>, System.Action<double>>;

namespace LANNERIO.MCV
{
	/// <summary>
	/// The config generator's calculator for an AC (induction) motor. Its current regulators
	/// work on the stator resistance and the transient inductance Sigma * L_s; the fan data, the
	/// speed loop and the step responses are those of the PM calculator.
	/// </summary>
	public class ConfigCalc_AC : ConfigCalc_PM
	{
		public ConfigCalc_AC()
		{
			MotorType = (ushort)MotorType_t.AC3ph;
		}

		public double R_s { get; set; }
		public double R_r { get; set; }
		public double L_s { get; set; }
		public double L_r { get; set; }
		public double L_m { get; set; }

		/// <summary>
		/// Leakage factor 1 - L_m^2 / (L_s * L_r).
		/// </summary>
		public double Sigma
		{
			get { return 1 - L_m * L_m / (L_s * L_r); }
		}

		/// <summary>
		/// Current regulators by pole-zero cancellation on R_s and Sigma * L_s, the speed
		/// regulator as for the PM motor.
		/// </summary>
		public override void TriggerFindGain()
		{
			FindGains(Sigma * L_s, Sigma * L_s, R_s);
		}

		public void SetMotorConfig_AC(Config_t config)
		{
			Copy(config, false, ACMotorFields());
			BandwidthsFromGains(Sigma * L_s, Sigma * L_s);
		}

		public void GetMotorConfig_AC(ref Config_t config)
		{
			Copy(config, true, ACMotorFields());
		}

		/// <summary>
		/// The fields of MotorConfigAC.xml.
		/// </summary>
		private Field[] ACMotorFields()
		{
			return MotorFields(
				("R_s", () => R_s, v => R_s = v),
				("R_r", () => R_r, v => R_r = v),
				("L_s", () => L_s, v => L_s = v),
				("L_r", () => L_r, v => L_r = v),
				("L_m", () => L_m, v => L_m = v));
		}
	}
}
