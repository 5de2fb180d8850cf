using System;
using System.IO;
using System.Xml.Serialization;

namespace LANNERIO.MCV
{
	/// <summary>
	/// The production recipe that MCV.RunProductionConfigFile runs: which firmware and config
	/// files to write, and which variants to set or check. It is stored as XML.
	/// </summary>
	[Serializable]
	public class MCV_Production_Config_t
	{
		public bool ValidateControllerVariant { get; set; }
		public string ControllerVariant { get; set; }

		public bool MOC_ProgrammWrite { get; set; }
		public string MOC_ProgrammFile { get; set; }
		public bool GOC_ProgrammWrite { get; set; }
		public string GOC_ProgrammFile { get; set; }
		public bool AOC_ProgrammWrite { get; set; }
		public string AOC_ProgrammFile { get; set; }
		public bool ChangeModbusIdAfterProgramming { get; set; }
		public byte ModbusIdAfterProgramming { get; set; }

		public bool ControllerConfigWrite { get; set; }
		public string ControllerConfigFile { get; set; }
		public bool DeleteAllMotorConfig { get; set; }
		public bool DeleteAllFanConfig { get; set; }
		public bool MotorConfigWrite { get; set; }
		public string[] MotorConfigFiles { get; set; }
		public bool FanConfigWrite { get; set; }
		public string[] FanConfigFiles { get; set; }
		public bool GridConfigWrite { get; set; }
		public string GridConfigFile { get; set; }
		public bool UserConfigWrite { get; set; }
		public string UserConfigFile { get; set; }

		public bool SetDefaultMotorVariant { get; set; }
		public ushort MotorVariant { get; set; }
		public bool SetDefaultFanVariant { get; set; }
		public ushort FanVariant { get; set; }
		public bool ValidateMotorVariant { get; set; }
		public bool ValidateFanVariant { get; set; }
		public bool ValidateGridVariant { get; set; }
		public string GridVariant { get; set; }

		/// <summary>
		/// Nothing is written or checked; file names are empty and the Modbus ID after
		/// programming is 79, the value the production tab falls back to.
		/// </summary>
		public static MCV_Production_Config_t GetDefault()
		{
			return new MCV_Production_Config_t
			{
				ControllerVariant = "",
				MOC_ProgrammFile = "",
				GOC_ProgrammFile = "",
				AOC_ProgrammFile = "",
				ModbusIdAfterProgramming = 79,
				ControllerConfigFile = "",
				MotorConfigFiles = new string[0],
				FanConfigFiles = new string[0],
				GridConfigFile = "",
				UserConfigFile = "",
				GridVariant = "",
			};
		}

		/// <summary>
		/// Throws InvalidOperationException when the file is not such an XML document.
		/// </summary>
		public static MCV_Production_Config_t LoadConfig(string fileName)
		{
			using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				return (MCV_Production_Config_t)new XmlSerializer(typeof(MCV_Production_Config_t)).Deserialize(stream);
			}
		}

		public static void SaveConfig(string fileName, MCV_Production_Config_t config)
		{
			using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
			{
				new XmlSerializer(typeof(MCV_Production_Config_t)).Serialize(stream, config);
			}
		}
	}
}
