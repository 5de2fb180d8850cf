using System;

namespace LANNERIO.MCV
{
	/// <summary>
	/// One alarm entry of the drive's data log.
	/// </summary>
	public class LogDataType2
	{
		/// <summary>
		/// Operating time of the drive when the alarm came.
		/// </summary>
		public TimeSpan Time { get; private set; }

		/// <summary>
		/// How long the alarm lasted, counted from DateTime.MinValue, so ToString("s") shows
		/// 5 min 30 s as 0001-01-01T00:05:30.
		/// </summary>
		public DateTime Duration { get; private set; }

		/// <summary>
		/// The state bit that raised the alarm.
		/// </summary>
		public StateBits Type { get; private set; }

		public LogDataType2(TimeSpan time, TimeSpan duration, StateBits type)
		{
			Time = time;
			Duration = DateTime.MinValue + duration;
			Type = type;
		}
	}
}
