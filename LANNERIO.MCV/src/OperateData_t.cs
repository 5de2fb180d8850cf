using LANNERIO.DV.Common;

namespace LANNERIO.MCV
{
	/// <summary>
	/// One poll of the Operate tab: the values the user wants written, each with a flag that
	/// MCV.Operate writes it, and the data read back from the drive.
	/// </summary>
	public class OperateData_t
	{
		public Version_t Version { get; private set; }

		#region Values to write

		public bool On_OffDataToSet { get; set; }
		public bool On_Off { get; set; }
		public bool PrcSetDataToSet { get; set; }
		public ushort PrcSet { get; set; }
		public bool ResetAlarmDataToSet { get; set; }
		public bool ResetAlarm { get; set; }
		public bool ConstantDCurrentDataToSet { get; set; }
		public ushort ConstantDCurrent_RAW { get; set; }
		/// <summary>
		/// Set by the user interface when the user changed a value since the last poll.
		/// </summary>
		public bool UserHasChangedData { get; set; }

		#endregion

		#region Data read back

		public InputRegister_t InputRegister { get; set; }
		public StateBits_t Status { get; set; }
		public ushort MinRPM { get; set; }
		public ushort MaxRPM { get; set; }
		public bool Control_10V_Input { get; set; }
		public bool FiremodeActive { get; set; }
		public bool AutoDetectControlMode { get; set; }
		public bool HMIManualOverrride { get; set; }

		#endregion

		public OperateData_t()
		{
			InputRegister = new InputRegister_t();
			Status = new StateBits_t();
		}

		/// <summary>
		/// Takes everything over from previous, so writes still pending and the last data read
		/// carry over to the next poll, and sets the version. A null previous gives empty data.
		/// </summary>
		public OperateData_t(Version_t ver, OperateData_t previous) : this()
		{
			Version = ver;
			if (previous != null)
			{
				On_OffDataToSet = previous.On_OffDataToSet;
				On_Off = previous.On_Off;
				PrcSetDataToSet = previous.PrcSetDataToSet;
				PrcSet = previous.PrcSet;
				ResetAlarmDataToSet = previous.ResetAlarmDataToSet;
				ResetAlarm = previous.ResetAlarm;
				ConstantDCurrentDataToSet = previous.ConstantDCurrentDataToSet;
				ConstantDCurrent_RAW = previous.ConstantDCurrent_RAW;
				UserHasChangedData = previous.UserHasChangedData;
				InputRegister = previous.InputRegister;
				Status = previous.Status;
				MinRPM = previous.MinRPM;
				MaxRPM = previous.MaxRPM;
				Control_10V_Input = previous.Control_10V_Input;
				FiremodeActive = previous.FiremodeActive;
				AutoDetectControlMode = previous.AutoDetectControlMode;
				HMIManualOverrride = previous.HMIManualOverrride;
			}
		}

		/// <summary>
		/// Called once the pending values are written, so they are not written again.
		/// </summary>
		public void ResetDataSetFlag()
		{
			On_OffDataToSet = false;
			PrcSetDataToSet = false;
			ResetAlarmDataToSet = false;
			ConstantDCurrentDataToSet = false;
		}

		public void ResetUserHasChangedDataFlag()
		{
			UserHasChangedData = false;
		}
	}
}
