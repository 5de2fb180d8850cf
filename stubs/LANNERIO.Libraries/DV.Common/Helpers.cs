// Replaces HWType, StaticExtentionClass, ByteArrayHelpers and Delays of the maker's library
// LANNERIO.DV.Common (not available), written from their callers.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace LANNERIO.DV.Common
{
	/// <summary>
	/// A mask of hardware types (the status-bit table stores it as a number).
	/// </summary>
	[Flags]
	public enum HWType
	{
	}

	public static class StaticExtentionClass
	{
		/// <summary>
		/// The enum member with the given number, or defaultValue when no member has it.
		/// </summary>
		public static T ParseEnum<T>(ushort value, T defaultValue) where T : struct
		{
			object member = Enum.ToObject(typeof(T), value);
			return Enum.IsDefined(typeof(T), member) ? (T)member : defaultValue;
		}

		/// <summary>
		/// Capitalises the first letter of every word; words in capitals stay as they are.
		/// </summary>
		public static string ToTitelCase(this string text)
		{
			return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text);
		}
	}

	public static class ByteArrayHelpers
	{
		/// <summary>
		/// count bits from data[offset] on, least significant bit of each byte first (the order
		/// of Modbus coil and input bits).
		/// </summary>
		public static bool[] GetBoolArrayFromBitMap(byte[] data, int offset, int count)
		{
			bool[] bits = new bool[count];
			for (int i = 0; i < count; i++)
				bits[i] = (data[offset + i / 8] & (1 << (i % 8))) != 0;
			return bits;
		}

		/// <summary>
		/// count big-endian words from data[offset] on; count -1 takes every whole word to the end.
		/// </summary>
		public static ushort[] GetUShortArrayFromByte(this byte[] data, int offset, int count)
		{
			if (count < 0)
				count = (data.Length - offset) / 2;
			ushort[] words = new ushort[count];
			for (int i = 0; i < count; i++)
				words[i] = (ushort)(data[offset + 2 * i] << 8 | data[offset + 2 * i + 1]);
			return words;
		}
	}

	public static class Delays
	{
		/// <summary>
		/// Waits the given milliseconds more exactly than Thread.Sleep: it sleeps all but the last
		/// 2 ms and then spins.
		/// </summary>
		public static void accurateSleep(int milliseconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			if (milliseconds > 2)
				Thread.Sleep(milliseconds - 2);
			while (watch.Elapsed.TotalMilliseconds < milliseconds)
				Thread.SpinWait(100);
		}
	}
}
