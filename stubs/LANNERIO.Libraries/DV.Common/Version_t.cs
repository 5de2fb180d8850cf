// Replaces Version_t of the maker's library LANNERIO.DV.Common (not available), written from its
// callers in LANNERIO.MCV and the PC tool.
using System;

namespace LANNERIO.DV.Common
{
	/// <summary>
	/// A firmware version as the drive reports it in one register: 202 is v2.02. A version with
	/// bit 15 set (0x8000) is a debug build; its lower 15 bits give the version it was built from.
	/// </summary>
	public struct Version_t : IComparable<Version_t>
	{
		private const ushort DebugFlag = 0x8000;

		private readonly ushort value;

		public static readonly Version_t MaxValue = new Version_t(UInt16.MaxValue);
		public static readonly Version_t Default = new Version_t(0);

		public Version_t(ushort value)
		{
			this.value = value;
		}

		public bool IsDebugVersion
		{
			get { return (this.value & DebugFlag) != 0; }
		}

		public static implicit operator Version_t(ushort value)
		{
			return new Version_t(value);
		}

		public static implicit operator Version_t(int value)
		{
			return new Version_t((ushort)value);
		}

		public static explicit operator ushort(Version_t version)
		{
			return version.value;
		}

		public static bool operator ==(Version_t a, Version_t b) { return a.value == b.value; }
		public static bool operator !=(Version_t a, Version_t b) { return a.value != b.value; }
		public static bool operator <(Version_t a, Version_t b) { return a.value < b.value; }
		public static bool operator >(Version_t a, Version_t b) { return a.value > b.value; }
		public static bool operator <=(Version_t a, Version_t b) { return a.value <= b.value; }
		public static bool operator >=(Version_t a, Version_t b) { return a.value >= b.value; }

		public int CompareTo(Version_t other)
		{
			return this.value.CompareTo(other.value);
		}

		public override bool Equals(object obj)
		{
			return obj is Version_t && ((Version_t)obj).value == this.value;
		}

		public override int GetHashCode()
		{
			return this.value;
		}

		/// <summary>
		/// "2.02" for 202; a debug build shows as "2.02 debug".
		/// </summary>
		public override string ToString()
		{
			int number = this.value & ~DebugFlag;
			string text = String.Format("{0}.{1:00}", number / 100, number % 100);
			return this.IsDebugVersion ? text + " debug" : text;
		}
	}
}
