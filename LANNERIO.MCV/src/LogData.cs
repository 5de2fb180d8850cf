using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANNERIO.DV.Common;

namespace LANNERIO.MCV
{
	/// <summary>
	/// The drive's data log (OJ_SUB_cmd.GetDataLog, at most 512 bytes) decoded into alarms,
	/// maxima, stress and counters. The energy total and the power-on counter come from input
	/// registers and are passed in.
	/// </summary>
	public class LogData
	{
		#region Block layout
		// The drive fills its log in this layout, and nothing else defines it. Numbers are
		// big-endian, as in Modbus registers. Times are operating minutes of the drive.

		/// <summary>UInt32: total operating time in minutes.</summary>
		public const int OffsetTotalOperationTime = 0;
		/// <summary>UInt16: number of DC bus ripple events.</summary>
		public const int OffsetRippleCount = 4;
		/// <summary>UInt16: number of fire mode activations.</summary>
		public const int OffsetFiremodeCount = 6;
		/// <summary>StressBandCount x UInt32: minutes run in each load band, band 0 lowest.</summary>
		public const int OffsetDeviceStress = 8;
		public const int StressBandCount = 10;
		/// <summary>
		/// MaxValueCount x (UInt32 minutes when reached, Int16 value in tenths of the unit), in
		/// the order TempMax (degC), Max_Input_Voltage (V), IdcMax (A), U_RippleMax (V),
		/// I_DC_BUSMax (A).
		/// </summary>
		public const int OffsetMaxValues = 48;
		public const int MaxValueSize = 6;
		public const int MaxValueCount = 5;
		/// <summary>UInt16: number of alarm entries that follow, at most AlarmMaxCount.</summary>
		public const int OffsetAlarmCount = 78;
		/// <summary>
		/// AlarmEntrySize x count, oldest first: UInt32 minutes when the alarm came, UInt32
		/// seconds it lasted, UInt16 StateBits number.
		/// </summary>
		public const int OffsetAlarms = 80;
		public const int AlarmEntrySize = 10;
		public const int AlarmMaxCount = 43;
		public const int Size = OffsetAlarms + AlarmMaxCount * AlarmEntrySize;

		#endregion

		public struct MaxValue_t
		{
			public TimeSpan Time;
			public float Value;
			public string Unit;
		}

		private static readonly string[] MaxValueUnits = { "\u00B0C", "V", "A", "V", "A" };
		private static readonly string[] MaxValueNames = { "Temp Max", "Max Input Voltage", "Idc Max", "U Ripple Max", "I DC Bus Max" };

		/// <summary>
		/// The block as received or loaded, kept unchanged so it can be saved again.
		/// </summary>
		public byte[] data;
		public Version_t Version { get; private set; }
		public IEnumerable<LogDataType2> AlarmLog { get; private set; }
		public MaxValue_t TempMax { get { return maxValues[0]; } }
		public MaxValue_t Max_Input_Voltage { get { return maxValues[1]; } }
		public MaxValue_t IdcMax { get { return maxValues[2]; } }
		public MaxValue_t U_RippleMax { get { return maxValues[3]; } }
		public MaxValue_t I_DC_BUSMax { get { return maxValues[4]; } }
		public TimeSpan TotalOperationTime { get; private set; }
		/// <summary>
		/// Share of the time in each load band in percent of the time of all bands.
		/// </summary>
		public float[] DeviceStressPrc { get; private set; }
		public ushort RippleCount { get; private set; }
		public ushort FiremodeCount { get; private set; }
		public ushort PowerOnCyclesCounter { get; private set; }
		/// <summary>
		/// kWh, as InputRegister_t.GetTotalPowerConsumtion gives it.
		/// </summary>
		public float TotalPowerConsumption { get; private set; }

		private readonly MaxValue_t[] maxValues = new MaxValue_t[MaxValueCount];

		public LogData() : this(new byte[0], 0, 0, default(Version_t))
		{
		}

		/// <summary>
		/// A block shorter than Size decodes as if padded with zeros; bytes past Size are ignored.
		/// </summary>
		public LogData(byte[] data, float totalPowerConsumption, ushort powerOnCyclesCounter, Version_t version)
		{
			this.data = data;
			Version = version;
			TotalPowerConsumption = totalPowerConsumption;
			PowerOnCyclesCounter = powerOnCyclesCounter;

			byte[] block = new byte[Size];
			Array.Copy(data, block, Math.Min(data.Length, Size));

			TotalOperationTime = TimeSpan.FromMinutes(ReadUInt32(block, OffsetTotalOperationTime));
			RippleCount = ReadUInt16(block, OffsetRippleCount);
			FiremodeCount = ReadUInt16(block, OffsetFiremodeCount);

			uint[] stress = new uint[StressBandCount];
			for (int i = 0; i < StressBandCount; i++)
			{
				stress[i] = ReadUInt32(block, OffsetDeviceStress + 4 * i);
			}
			double stressSum = stress.Sum(s => (double)s);
			DeviceStressPrc = stress.Select(s => stressSum > 0 ? (float)(s * 100.0 / stressSum) : 0f).ToArray();

			for (int i = 0; i < MaxValueCount; i++)
			{
				int offset = OffsetMaxValues + MaxValueSize * i;
				maxValues[i].Time = TimeSpan.FromMinutes(ReadUInt32(block, offset));
				maxValues[i].Value = (short)ReadUInt16(block, offset + 4) / 10f;
				maxValues[i].Unit = MaxValueUnits[i];
			}

			int alarmCount = Math.Min((int)ReadUInt16(block, OffsetAlarmCount), AlarmMaxCount);
			var alarms = new List<LogDataType2>();
			for (int i = 0; i < alarmCount; i++)
			{
				int offset = OffsetAlarms + AlarmEntrySize * i;
				alarms.Add(new LogDataType2(
					TimeSpan.FromMinutes(ReadUInt32(block, offset)),
					TimeSpan.FromSeconds(ReadUInt32(block, offset + 4)),
					(StateBits)ReadUInt16(block, offset + 8)));
			}
			AlarmLog = alarms;
		}

		private static ushort ReadUInt16(byte[] block, int offset)
		{
			return (ushort)((block[offset] << 8) | block[offset + 1]);
		}

		private static uint ReadUInt32(byte[] block, int offset)
		{
			return ((uint)ReadUInt16(block, offset) << 16) | ReadUInt16(block, offset + 2);
		}

		/// <summary>
		/// The rows shared by the CSV and the text export; a row's first cell is its name.
		/// </summary>
		private List<string[]> GetRows()
		{
			var rows = new List<string[]>();
			rows.Add(new[] { "Version", Version.ToString() });
			rows.Add(new[] { "Total operation time", TotalOperationTime.ToString() });
			for (int i = 0; i < StressBandCount; i++)
			{
				rows.Add(new[] { "Device stress " + i, DeviceStressPrc[i].ToString("0.00") + "%" });
			}
			rows.Add(new[] { "Ripple count", RippleCount.ToString() });
			rows.Add(new[] { "Firemode count", FiremodeCount.ToString() });
			rows.Add(new[] { "Power on cycles", PowerOnCyclesCounter.ToString() });
			rows.Add(new[] { "Total power consumption", TotalPowerConsumption.ToString("0.000") + "kWh" });
			for (int i = 0; i < MaxValueCount; i++)
			{
				rows.Add(new[] { MaxValueNames[i], maxValues[i].Time.ToString(), maxValues[i].Value.ToString("0.0"), maxValues[i].Unit });
			}
			foreach (LogDataType2 alarm in AlarmLog)
			{
				rows.Add(new[] { "Alarm", alarm.Time.ToString(), alarm.Duration.ToString("s"), alarm.Type.ToString() });
			}
			return rows;
		}

		/// <summary>
		/// One row per line, cells separated by "; " as in the state bit CSV.
		/// </summary>
		public string GetCSV()
		{
			var sb = new StringBuilder();
			foreach (string[] row in GetRows())
			{
				sb.AppendLine(string.Join("; ", row));
			}
			return sb.ToString();
		}

		/// <summary>
		/// One row per line as "Name : cells".
		/// </summary>
		public string GetText()
		{
			var sb = new StringBuilder();
			foreach (string[] row in GetRows())
			{
				sb.AppendLine(row[0].PadRight(24) + ": " + string.Join(" ", row.Skip(1)));
			}
			return sb.ToString();
		}
	}
}
