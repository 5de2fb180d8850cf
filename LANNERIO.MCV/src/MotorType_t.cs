namespace LANNERIO.MCV
{
	/// <summary>
	/// The "MotorType" byte of a motor config.
	/// </summary>
	public enum MotorType_t : byte
	{
		AC3ph = 2,
	}
}
