// Replaces ControllerConfigVariant, MotorFanConfigVariant and UserConfigVariant of the maker's
// library LANNERIO.DV.Common (not available), written from their callers.
using System;
using System.Globalization;

namespace LANNERIO.DV.Common
{
	/// <summary>
	/// The variant id of a controller or grid config, one register. Its text form is the decimal
	/// number; 0 is Empty (an unfilled config) and 0xFFFF is Invalid (no variant, or a text that
	/// is no number).
	/// </summary>
	public struct ControllerConfigVariant
	{
		public ushort RAW;

		public static readonly ControllerConfigVariant Empty = new ControllerConfigVariant { RAW = 0 };
		public static readonly ControllerConfigVariant Invalid = new ControllerConfigVariant { RAW = 0xFFFF };
		public static readonly ControllerConfigVariant MinValue = new ControllerConfigVariant { RAW = 0 };
		public static readonly ControllerConfigVariant MaxValue = new ControllerConfigVariant { RAW = 0xFFFE };

		/// <summary>
		/// A text that Parse refuses gives Invalid.
		/// </summary>
		public ControllerConfigVariant(string text)
		{
			ushort raw;
			this.RAW = ushort.TryParse(text == null ? null : text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out raw) && raw != Invalid.RAW ? raw : Invalid.RAW;
		}

		public static ControllerConfigVariant Parse(string text)
		{
			ushort raw = ushort.Parse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture);
			if (raw > MaxValue.RAW)
				throw new OverflowException("A controller config variant is at most " + MaxValue.RAW);
			return new ControllerConfigVariant { RAW = raw };
		}

		public static bool operator ==(ControllerConfigVariant a, ControllerConfigVariant b) { return a.RAW == b.RAW; }
		public static bool operator !=(ControllerConfigVariant a, ControllerConfigVariant b) { return a.RAW != b.RAW; }

		public override bool Equals(object obj)
		{
			return obj is ControllerConfigVariant && ((ControllerConfigVariant)obj).RAW == this.RAW;
		}

		public override int GetHashCode()
		{
			return this.RAW;
		}

		public override string ToString()
		{
			return this.RAW == Invalid.RAW ? "Invalid" : this.RAW.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// "1234 (0x04D2)"; Invalid and Empty are named.
		/// </summary>
		public string ToStringLong()
		{
			string name = this.RAW == Invalid.RAW ? "Invalid" : this.RAW == Empty.RAW ? "Empty" : this.RAW.ToString(CultureInfo.InvariantCulture);
			return String.Format("{0} (0x{1:X4})", name, this.RAW);
		}
	}

	/// <summary>
	/// The variant id of a motor or fan config, one register, shown as its decimal number.
	/// </summary>
	public struct MotorFanConfigVariant
	{
		public ushort RAW;

		public static readonly MotorFanConfigVariant MinValue = new MotorFanConfigVariant(0);
		public static readonly MotorFanConfigVariant MaxValue = new MotorFanConfigVariant(0xFFFF);

		public MotorFanConfigVariant(ushort raw)
		{
			this.RAW = raw;
		}

		public static MotorFanConfigVariant Parse(string text)
		{
			return new MotorFanConfigVariant(ushort.Parse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture));
		}

		public override string ToString()
		{
			return this.RAW.ToString(CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// The variant id of a user data (UDF) config, one register, shown as its decimal number.
	/// </summary>
	public struct UserConfigVariant
	{
		public ushort RAW;

		public static readonly UserConfigVariant MinValue = new UserConfigVariant { RAW = 0 };
		public static readonly UserConfigVariant MaxValue = new UserConfigVariant { RAW = 0xFFFF };

		public static UserConfigVariant Parse(string text)
		{
			return new UserConfigVariant { RAW = ushort.Parse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture) };
		}

		public override string ToString()
		{
			return this.RAW.ToString(CultureInfo.InvariantCulture);
		}
	}
}
