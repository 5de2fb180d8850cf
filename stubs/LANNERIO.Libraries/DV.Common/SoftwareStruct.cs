// Replaces MCU, BootloaderProductId, ProductNumber, ProductNumberWithOffset, SoftwareStruct,
// ConfigType_t and ConfigStruct of the maker's library LANNERIO.DV.Common (not available),
// written from their callers. The file-name patterns are defined here.
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace LANNERIO.DV.Common
{
	/// <summary>
	/// The microcontrollers of a drive. MCU_net, MCU_pfc and Grid_O are other names of AOC, MOC
	/// and GOC (declared first, so that ToString gives the short names).
	/// </summary>
	public enum MCU
	{
		MCU_net = 0,
		MCU_pfc = 1,
		Grid_O = 2,
		AOC = 0,
		MOC = 1,
		GOC = 2,
		HMI = 3,
	}

	/// <summary>
	/// The product id a bootloader reports in input register 1.
	/// </summary>
	public enum BootloaderProductId : ushort
	{
		AOC = 0x36,
		MOC = 0x37,
		GOC = 0x38,
		HMI = 0x39,
	}

	/// <summary>
	/// Product numbers of the drive families, as they start a firmware file name.
	/// </summary>
	public static class ProductNumber
	{
		public const int MCV_1 = 1014;
		public const int TOP2_UD = 1048;
		public const int TOP2_UD_UtelF = 1049;
		public const int MCV_3 = 1015;
		public const int MCV_1HMI = 1016;
	}

	/// <summary>
	/// The same product numbers under the hardware-generation names.
	/// </summary>
	public static class ProductNumberWithOffset
	{
		public const int CameraV5 = ProductNumber.MCV_1;
		public const int CameraV4 = ProductNumber.TOP2_UD;
		public const int CameraV5HE = ProductNumber.MCV_3;
		public const int CameraV5HMI = ProductNumber.MCV_1HMI;
	}

	/// <summary>
	/// What GetProduct tells about a firmware file: the ids its bootloader may report.
	/// </summary>
	public struct Product
	{
		public BootloaderProductId[] BootloaderHWId;
	}

	/// <summary>
	/// A firmware file named &lt;product&gt;_&lt;MCU&gt;_&lt;variant&gt;_V&lt;version&gt;.&lt;ext&gt;, for
	/// example 1014_MOC_F_V251.srec: product number 1014, MCU AOC/MOC/GOC/HMI, variant letters
	/// or digits (kept upper case), version as the register number (251 = v2.51). Any folder and
	/// extension; upper or lower case.
	/// </summary>
	public struct SoftwareStruct
	{
		private static readonly Regex Pattern = new Regex(@"^(\d{1,9})_(AOC|MOC|GOC|HMI)_([A-Z0-9]+)_V(\d{1,5})$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		public int ProductNumber;
		public MCU MCU;
		public string Variant;
		public Version_t Version;

		public static bool TryParse(string fileName, out SoftwareStruct software)
		{
			software = new SoftwareStruct();
			if (String.IsNullOrEmpty(fileName))
				return false;
			Match match = Pattern.Match(Path.GetFileNameWithoutExtension(fileName.Replace('\\', '/')));
			ushort version;
			if (!match.Success || !ushort.TryParse(match.Groups[4].Value, NumberStyles.None, CultureInfo.InvariantCulture, out version))
				return false;
			software.ProductNumber = Int32.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
			software.MCU = (MCU)Enum.Parse(typeof(MCU), match.Groups[2].Value, true);
			software.Variant = match.Groups[3].Value.ToUpperInvariant();
			software.Version = version;
			return true;
		}

		/// <summary>
		/// The bootloader of the file's MCU reports the BootloaderProductId of the same name.
		/// </summary>
		public Product GetProduct()
		{
			BootloaderProductId id;
			switch (this.MCU)
			{
				case MCU.AOC: id = BootloaderProductId.AOC; break;
				case MCU.MOC: id = BootloaderProductId.MOC; break;
				case MCU.GOC: id = BootloaderProductId.GOC; break;
				default: id = BootloaderProductId.HMI; break;
			}
			return new Product { BootloaderHWId = new[] { id } };
		}
	}

	/// <summary>
	/// Kinds of config. The list index of Enum.GetNames equals the value (the config editor's
	/// combo box relies on it), so every kind has one name only.
	/// </summary>
	public enum ConfigType_t : byte
	{
		Motor = 0,
		Fan = 1,
		Grid = 2,
		ControllerConfig = 3,
		UserConfigVersion1 = 4,
		UserConfigVersion2 = 5,
		UserConfigVersion3 = 6,
		None = 7,
	}

	/// <summary>
	/// A config file named &lt;name&gt;_&lt;variant&gt;_&lt;version&gt;.&lt;ext&gt;, for example
	/// Motor_12_3.mcf: variant 12, version 3, both decimal; the extension gives the kind (.ccf
	/// controller, .mcf motor, .fcf fan, .gcf grid, .udf user data). The data of a config file
	/// starts with its variant word and its version word (big-endian); the MatchesData checks
	/// compare the name with them.
	/// </summary>
	public struct ConfigStruct
	{
		private static readonly Regex Pattern = new Regex(@"_(\d{1,5})_(\d{1,5})$", RegexOptions.CultureInvariant);

		public ConfigType_t ConfigType;
		private ushort Variant;
		private ushort Version;
		private string FileName;

		public static bool TryParse(string fileName, out ConfigStruct config)
		{
			config = new ConfigStruct();
			if (String.IsNullOrEmpty(fileName))
				return false;
			string path = fileName.Replace('\\', '/');
			Match match = Pattern.Match(Path.GetFileNameWithoutExtension(path));
			ushort variant, version;
			if (!match.Success
				|| !TryGetConfigType(Path.GetExtension(path), out config.ConfigType)
				|| !ushort.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out variant)
				|| !ushort.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out version))
				return false;
			config.Variant = variant;
			config.Version = version;
			config.FileName = fileName;
			return true;
		}

		private static bool TryGetConfigType(string extension, out ConfigType_t type)
		{
			switch (extension.ToLowerInvariant())
			{
				case ".ccf": type = ConfigType_t.ControllerConfig; return true;
				case ".mcf": type = ConfigType_t.Motor; return true;
				case ".fcf": type = ConfigType_t.Fan; return true;
				case ".gcf": type = ConfigType_t.Grid; return true;
				case ".udf": type = ConfigType_t.UserConfigVersion1; return true;
				default: type = ConfigType_t.None; return false;
			}
		}

		public bool VariantMatchesData()
		{
			ushort[] words = this.ReadHead();
			return words != null && words[0] == this.Variant;
		}

		public bool VersionMatchesData()
		{
			ushort[] words = this.ReadHead();
			return words != null && words[1] == this.Version;
		}

		private ushort[] ReadHead()
		{
			if (this.FileName == null || !File.Exists(this.FileName))
				return null;
			byte[] data = File.ReadAllBytes(this.FileName);
			return data.Length < 4 ? null : data.GetUShortArrayFromByte(0, 2);
		}

		public string ToStringVariantVersion()
		{
			return ToStringVariantVersion(this.Variant, this.Version, this.ConfigType);
		}

		/// <summary>
		/// "Var 12 Ver 3"; a controller or grid variant 0xFFFF shows as "Var Invalid".
		/// </summary>
		public static string ToStringVariantVersion(ushort variantRaw, ushort version, ConfigType_t type)
		{
			string variant;
			switch (type)
			{
				case ConfigType_t.ControllerConfig:
				case ConfigType_t.Grid:
					variant = new ControllerConfigVariant { RAW = variantRaw }.ToString();
					break;
				case ConfigType_t.Motor:
				case ConfigType_t.Fan:
					variant = new MotorFanConfigVariant(variantRaw).ToString();
					break;
				default:
					variant = new UserConfigVariant { RAW = variantRaw }.ToString();
					break;
			}
			return String.Format(CultureInfo.InvariantCulture, "Var {0} Ver {1}", variant, version);
		}
	}
}
