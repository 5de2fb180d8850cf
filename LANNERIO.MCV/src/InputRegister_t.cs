using LANNERIO.DV.Common;

namespace LANNERIO.MCV
{
	/// <summary>
	/// Holds the input registers read from the drive and correlates them with the firmware
	/// version they belong to.
	/// </summary>
	public class InputRegister_t
	{
		private readonly ushort[] data;

		public InputRegister_t()
		{
			// Sizes the array for the largest register set across versions. Version is left unset.
			data = new ushort[MCV.GetInputRegisterCountMax()];
		}

		public InputRegister_t(Version_t ver, ushort[] data)
		{
			// Keeps the caller's array without copying it, as HoldingRegister_t does.
			this.data = data;
			Version = ver;
		}

		public Version_t Version { get; private set; }

		public ushort this[InputRegister register]
		{
			// A register past the array, one the firmware does not have, reads as 0.
			get { return ((ushort)register < data.Length) ? data[(ushort)register] : (ushort)0; }
		}

		/// <summary>
		/// The energy total is kept in three registers: Wh (0..999), kWh (0..999) and MWh. The
		/// result is in kWh, so 250 Wh, 12 kWh and 3 MWh give 3012.25.
		/// </summary>
		public static float GetTotalPowerConsumtion(ushort wh, ushort kWh, ushort MWh)
		{
			return MWh * 1000f + kWh + wh / 1000f;
		}

		#region Versions

		public Version_t AOC_SW_Version { get { return this[InputRegister.AOC_SW_VERSION]; } }
		public Version_t AOC_BootVersion { get { return this[InputRegister.AOC_BOOT_VERSION]; } }
		public Version_t MOC_SW_Version { get { return this[InputRegister.MOC_SW_VERSION]; } }
		public Version_t MOC_BootVersion { get { return this[InputRegister.MOC_BOOT_VERSION]; } }
		public Version_t GOC_SW_Version { get { return this[InputRegister.GOC_SW_VERSION]; } }
		public Version_t IOM_SW_Version { get { return this[InputRegister.IOM_SW_VERSION]; } }

		#endregion

		#region Config variants and versions

		public ControllerConfigVariant ControllerConfigVariant { get { return new ControllerConfigVariant { RAW = this[InputRegister.CONTROLLER_CONFIG_VARIANT] }; } }
		public ushort ControllerConfigVersion { get { return this[InputRegister.CONTROLLER_CONFIG_VERSION]; } }
		public MotorFanConfigVariant MotorConfigVariant { get { return new MotorFanConfigVariant(this[InputRegister.MOTOR_CONFIG_VARIANT]); } }
		public ushort MotorConfigVersion { get { return this[InputRegister.MOTOR_CONFIG_VERSION]; } }
		public MotorFanConfigVariant FanConfigVariant { get { return new MotorFanConfigVariant(this[InputRegister.FAN_CONFIG_VARIANT]); } }
		public ushort FanConfigVersion { get { return this[InputRegister.FAN_CONFIG_VERSION]; } }
		/// <summary>
		/// The grid variant has the controller variant's form, as MCV.GetGridConfigVariant_OpenClose
		/// reads it.
		/// </summary>
		public ControllerConfigVariant GridConfigVariant { get { return new ControllerConfigVariant { RAW = this[InputRegister.GRID_CONFIG_VARIANT] }; } }
		public ushort GridConfigVersion { get { return this[InputRegister.GRID_CONFIG_VERSION]; } }
		public UserConfigVariant UserConfigVariant { get { return new UserConfigVariant { RAW = this[InputRegister.USER_DATA_VARIANT] }; } }
		public ushort UserConfigVersion { get { return this[InputRegister.USER_DATA_VERSION]; } }

		#endregion

		#region Measurements of the Operate graph (raw register values)

		public ushort RPM { get { return this[InputRegister.RPM_OUT]; } }
		/// <summary>
		/// The temperature is signed, so a register value of 0xFFF6 is -10.
		/// </summary>
		public short Temperature { get { return (short)this[InputRegister.INT_TEMPERATURE]; } }
		public ushort InputVoltage { get { return this[InputRegister.VOLTAGE_IN]; } }
		public ushort MotorCurrent { get { return this[InputRegister.I_OUT]; } }
		public ushort PowerIn { get { return this[InputRegister.POWER_IN]; } }
		public ushort DCBusVoltage { get { return this[InputRegister.V_DC_Bus]; } }
		public ushort DCBusRipple { get { return this[InputRegister.U_RIPPLE_BUS]; } }
		public ushort MotorVoltage { get { return this[InputRegister.V_MotorRMS]; } }

		#endregion
	}
}
