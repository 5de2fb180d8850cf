/*
 * Builds a log block byte by byte at the offsets LogData publishes, then checks how LogData
 * decodes it: times, counts, stress shares, maximum values and alarms. It also checks that the CSV
 * and text reports carry those values. Both tests decode the same block from BuildBlock.
 */
using System;
using System.Linq;
using LANNERIO.MCV;
using Xunit;

namespace MCV.Tests
{
	public class LogDataTests
	{
		/// <summary>
		/// Writes value big-endian into size bytes, most significant first: 3000 in four bytes
		/// gives 00 00 0B B8. Bits above size bytes are dropped.
		/// </summary>
		private static void Put(byte[] block, int offset, uint value, int size)
		{
			for (int i = 0; i < size; i++)
				block[offset + i] = (byte)(value >> (8 * (size - 1 - i)));
		}

		/// <summary>
		/// A block as the drive sends it: 3000 min run, 7 ripples, 2 fire modes, stress only in
		/// bands 1 and 3, temperature maximum -1.5 degC, two alarms.
		/// </summary>
		private static byte[] BuildBlock()
		{
			byte[] block = new byte[LogData.Size];
			Put(block, LogData.OffsetTotalOperationTime, 3000, 4);
			Put(block, LogData.OffsetRippleCount, 7, 2);
			Put(block, LogData.OffsetFiremodeCount, 2, 2);
			// Bands 1 and 3 hold 100 and 300 of 400 in all, so the test expects 25 and 75 percent.
			Put(block, LogData.OffsetDeviceStress + 4 * 1, 100, 4);
			Put(block, LogData.OffsetDeviceStress + 4 * 3, 300, 4);
			Put(block, LogData.OffsetMaxValues, 60, 4);
			// -15 goes in as its two's complement 0xFFF1, and the test expects it back as -1.5. It
			// expects 123 in the third max entry as 12.3 A.
			Put(block, LogData.OffsetMaxValues + 4, unchecked((ushort)-15), 2);
			Put(block, LogData.OffsetMaxValues + 2 * LogData.MaxValueSize + 4, 123, 2);
			Put(block, LogData.OffsetAlarmCount, 2, 2);
			Put(block, LogData.OffsetAlarms, 90, 4);
			// Each alarm entry is a time (90, expected as 90 min), then 330, then its state bit at
			// offset 8. The 330 is expected back as the duration 00:05:30, that is 330 s.
			Put(block, LogData.OffsetAlarms + 4, 330, 4);
			Put(block, LogData.OffsetAlarms + 8, (uint)StateBits.Rotor_Blocked, 2);
			Put(block, LogData.OffsetAlarms + LogData.AlarmEntrySize + 8, (uint)StateBits.V_HI_Alarm, 2);
			return block;
		}

		[Fact]
		public void DecodesTheBlockTheDriveSends()
		{
			var log = new LogData(BuildBlock(), 3012.25f, 5, 251);

			Assert.Equal(TimeSpan.FromMinutes(3000), log.TotalOperationTime);
			Assert.Equal(7, log.RippleCount);
			Assert.Equal(2, log.FiremodeCount);
			Assert.Equal(25f, log.DeviceStressPrc[1]);
			Assert.Equal(75f, log.DeviceStressPrc[3]);
			Assert.Equal(TimeSpan.FromMinutes(60), log.TempMax.Time);
			Assert.Equal(-1.5f, log.TempMax.Value);
			Assert.Equal(12.3f, log.IdcMax.Value);
			Assert.Equal("A", log.IdcMax.Unit);
			var alarms = log.AlarmLog.ToArray();
			Assert.Equal(2, alarms.Length);
			Assert.Equal(TimeSpan.FromMinutes(90), alarms[0].Time);
			Assert.Equal(StateBits.Rotor_Blocked, alarms[0].Type);
			// The alarm grid shows the duration with ToString("s").
			Assert.Equal("0001-01-01T00:05:30", alarms[0].Duration.ToString("s"));
			Assert.Equal(StateBits.V_HI_Alarm, alarms[1].Type);
		}

		[Fact]
		public void CsvAndTextCarryTheDecodedValues()
		{
			// The other constructor arguments come back in the reports: 3012.25 as total power in
			// kWh, 5 as power-on cycles and 251 as version 2.51.
			var log = new LogData(BuildBlock(), 3012.25f, 5, 251);

			string[] csv = log.GetCSV().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Contains("Ripple count; 7", csv);
			Assert.Contains("Power on cycles; 5", csv);
			Assert.Contains(csv, l => l.StartsWith("Total power consumption; 3012") && l.EndsWith("kWh"));
			Assert.Contains(csv, l => l.StartsWith("Alarm; ") && l.EndsWith("; Rotor_Blocked"));

			string text = log.GetText();
			Assert.Contains("Firemode count", text);
			Assert.Contains("2.51", text);
			Assert.Contains("V_HI_Alarm", text);
		}
	}
}
