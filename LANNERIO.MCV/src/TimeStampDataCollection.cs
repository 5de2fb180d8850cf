using System;
using System.Collections.Generic;

namespace LANNERIO.MCV
{
	/// <summary>
	/// One sample with the time it was taken.
	/// </summary>
	public struct TimeStampData<T>
	{
		public DateTime Time;
		public T Data;
	}

	/// <summary>
	/// A history of samples in the order they were added, each stamped with its time, for the
	/// Operate tab's graph and log.
	/// </summary>
	public class TimeStampDataCollection<T> : List<TimeStampData<T>>
	{
		public void Add(T data)
		{
			Add(new TimeStampData<T> { Time = DateTime.Now, Data = data });
		}

		/// <summary>
		/// Drops the samples taken before time, so the history covers a fixed window.
		/// </summary>
		public int RemoveOlderThan(DateTime time)
		{
			return RemoveAll(d => d.Time < time);
		}
	}
}
