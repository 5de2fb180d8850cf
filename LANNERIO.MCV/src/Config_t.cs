using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using LANNERIO.DataTypes;
using LANNERIO.DV.Common;

namespace LANNERIO.MCV
{
	/// <summary>
	/// A binary config image (controller, motor, fan, grid or user data) with the description of
	/// its fields, which comes from a descriptor XML file:
	/// &lt;ConfigDescription ConfigType="Motor" ConfigVersion="1"&gt; holding one
	/// &lt;Field Name="" Offset="" Bit="" DataType="" Resolution="" Default="" Min="" Max="" Unit=""
	/// Description=""/&gt; per field (Bit, Resolution, Default, Min, Max, Unit and Description may
	/// be left out). Multi-byte values are big-endian. Values are read and written raw in their
	/// data type; Resolution is the size of one raw step in Unit.
	/// </summary>
	public class Config_t
	{
		/// <summary>
		/// The data type of a field. The names of the editor's row layout (unsigned, signed,
		/// BitMaskColorLed, MotorFanConfig, UserConfig) are the storage types they equal. Boolean
		/// is one bit and Nibble four bits from bit on; Enum is a byte; SFrac16 is the mantissa
		/// followed by the scale byte; the variants are one word (RAW).
		/// </summary>
		public enum DataType
		{
			Boolean,
			Nibble,
			Byte,
			SByte,
			UInt16,
			Int16,
			UInt24,
			UInt32,
			Int32,
			Frac16,
			SFrac16,
			ControllerConfig_Version2,
			MotorFanConfig_Version1,
			UserConfigVariant,
			Enum,
			unsigned = UInt16,
			signed = Int16,
			BitMaskColorLed = ControllerConfig_Version2,
			MotorFanConfig = MotorFanConfig_Version1,
			UserConfig = UserConfigVariant,
			// 16-bit words: Temperature signed, the others unsigned.
			Fix16_4 = 15,
			mY_plus_C,
			Percentage_0_100,
			Stepping,
			Stepping_1,
			Stepping_10,
			Temperature,
			// One bit at Offset and bit, like Boolean.
			memory_Bit,
			// A line that holds no value.
			DoNotProcess,
		}

		/// <summary>
		/// One field of the image. Min and Max null do not limit.
		/// </summary>
		public struct ContentDescription_t
		{
			public string Name;
			public int Offset;
			public byte bit;
			public DataType DataType;
			public float Resolution;
			public object DefaultValue;
			public object Min;
			public object Max;
			public string Unit;
			public string Description;

			/// <summary>
			/// True when value lies within Min..Max, or when there is no value.
			/// </summary>
			public bool CheckIfInRange(object value)
			{
				if (value == null)
				{
					return true;
				}
				double number = ToNumber(value);
				return (Min == null || number >= ToNumber(Min)) && (Max == null || number <= ToNumber(Max));
			}
		}

		public ContentDescription_t[] ContentDescriptions { get; set; }

		public byte[] Data { get; set; } = new byte[0];

		public ConfigType_t ConfigType { get; set; }

		public int ConfigVersion { get; set; }

		public bool EmptyConfig
		{
			get { return Data == null || Data.Length == 0; }
		}

		/// <summary>
		/// The descriptor gives the fields; the data starts with each field's default value.
		/// Bad XML or values throw InvalidOperationException.
		/// </summary>
		public static Config_t LoadConfigDescription(string fileName)
		{
			Config_t config = new Config_t();
			try
			{
				XElement root;
				using (FileStream stream = File.OpenRead(fileName))
				{
					root = XDocument.Load(stream).Root;
				}
				config.ConfigType = (ConfigType_t)System.Enum.Parse(typeof(ConfigType_t), (string)root.Attribute("ConfigType"));
				config.ConfigVersion = (int?)root.Attribute("ConfigVersion") ?? 0;
				config.ContentDescriptions = root.Elements("Field").Select(field =>
				{
					DataType dataType = (DataType)System.Enum.Parse(typeof(DataType), (string)field.Attribute("DataType"));
					return new ContentDescription_t
					{
						Name = (string)field.Attribute("Name") ?? "",
						Offset = (int)field.Attribute("Offset"),
						bit = checked((byte)((int?)field.Attribute("Bit") ?? 0)),
						DataType = dataType,
						Resolution = (float?)field.Attribute("Resolution") ?? 1f,
						DefaultValue = FromText((string)field.Attribute("Default"), dataType),
						Min = FromText((string)field.Attribute("Min"), dataType),
						Max = FromText((string)field.Attribute("Max"), dataType),
						Unit = (string)field.Attribute("Unit") ?? "",
						Description = (string)field.Attribute("Description") ?? "",
					};
				}).ToArray();
			}
			catch (Exception ex) when (ex is XmlException || ex is FormatException || ex is OverflowException)
			{
				throw new InvalidOperationException(fileName + " is no valid config descriptor: " + ex.Message, ex);
			}
			for (int i = 0; i < config.ContentDescriptions.Length; i++)
			{
				config.SetData(config.ContentDescriptions[i].DefaultValue, i);
			}
			return config;
		}

		public static void SaveConfigDescription(string fileName, Config_t config)
		{
			XElement root = new XElement("ConfigDescription",
				new XAttribute("ConfigType", config.ConfigType),
				new XAttribute("ConfigVersion", config.ConfigVersion),
				config.ContentDescriptions.Select(cd => new XElement("Field",
					new XAttribute("Name", cd.Name ?? ""),
					new XAttribute("Offset", cd.Offset),
					cd.bit != 0 ? new XAttribute("Bit", cd.bit) : null,
					new XAttribute("DataType", cd.DataType),
					cd.Resolution != 1f ? new XAttribute("Resolution", cd.Resolution) : null,
					cd.DefaultValue != null ? new XAttribute("Default", ToText(cd.DefaultValue)) : null,
					cd.Min != null ? new XAttribute("Min", ToText(cd.Min)) : null,
					cd.Max != null ? new XAttribute("Max", ToText(cd.Max)) : null,
					String.IsNullOrEmpty(cd.Unit) ? null : new XAttribute("Unit", cd.Unit),
					String.IsNullOrEmpty(cd.Description) ? null : new XAttribute("Description", cd.Description))));
			using (FileStream stream = File.Create(fileName))
			{
				new XDocument(root).Save(stream);
			}
		}

		public static byte[] LoadConfig(string fileName)
		{
			return File.ReadAllBytes(fileName);
		}

		public void SaveConfig(string fileName)
		{
			File.WriteAllBytes(fileName, Data ?? new byte[0]);
		}

		/// <summary>
		/// The value of field index in its data type; null when the data does not reach it.
		/// </summary>
		public object GetData(int index)
		{
			ContentDescription_t cd = ContentDescriptions[index];
			int size = Size(cd.DataType);
			if (size == 0 || Data == null || cd.Offset < 0 || cd.Offset + size > Data.Length)
			{
				return null;
			}
			int shift;
			Mask(cd, out shift);
			return FromRaw(ReadRaw(cd.Offset, size) >> shift, cd.DataType);
		}

		/// <summary>
		/// Writes value, converted to the data type of field index; the data grows to reach it.
		/// </summary>
		public void SetData(object value, int index)
		{
			ContentDescription_t cd = ContentDescriptions[index];
			int size = Size(cd.DataType);
			if (size == 0)
			{
				return;
			}
			if (Data == null || Data.Length < cd.Offset + size)
			{
				byte[] data = Data ?? new byte[0];
				Array.Resize(ref data, cd.Offset + size);
				Data = data;
			}
			int shift;
			uint mask = Mask(cd, out shift);
			uint raw = (ToRaw(ConvertToDataType(value, cd.DataType)) << shift) & mask;
			raw |= ReadRaw(cd.Offset, size) & ~mask;
			for (int i = 0; i < size; i++)
			{
				Data[cd.Offset + i] = (byte)(raw >> (8 * (size - 1 - i)));
			}
		}

		public object GetData(string name)
		{
			return GetData(name, 1);
		}

		/// <summary>
		/// The n-th field called name (n counts from 1); null when there is none or no data.
		/// </summary>
		public object GetData(string name, int n)
		{
			int index = IndexOf(name, n);
			return index < 0 ? null : GetData(index);
		}

		public T GetData<T>(string name)
		{
			return GetData<T>(name, 1);
		}

		/// <summary>
		/// The n-th field called name converted to T; default(T) when it cannot be read.
		/// </summary>
		public T GetData<T>(string name, int n)
		{
			object value = GetData(name, n);
			if (value == null)
			{
				return default(T);
			}
			if (value is T)
			{
				return (T)value;
			}
			foreach (DataType dataType in System.Enum.GetValues(typeof(DataType)))
			{
				object zero = GetDefaultValue(dataType);
				if (zero != null && zero.GetType() == typeof(T))
				{
					return (T)ConvertToDataType(value, dataType);
				}
			}
			return (T)System.Convert.ChangeType(ToNumber(value), typeof(T), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Inserts an empty unsigned field at index.
		/// </summary>
		public void Insert(int index)
		{
			List<ContentDescription_t> list = new List<ContentDescription_t>(ContentDescriptions ?? new ContentDescription_t[0]);
			list.Insert(index, new ContentDescription_t { Name = "", DataType = DataType.unsigned, Resolution = 1f, Unit = "", Description = "" });
			ContentDescriptions = list.ToArray();
		}

		public void RemoveRange(int index, int count)
		{
			List<ContentDescription_t> list = new List<ContentDescription_t>(ContentDescriptions);
			list.RemoveRange(index, count);
			ContentDescriptions = list.ToArray();
		}

		/// <summary>
		/// Drops every field and the data.
		/// </summary>
		public void RemoveAll()
		{
			ContentDescriptions = new ContentDescription_t[0];
			Data = new byte[0];
		}

		/// <summary>
		/// The zero value of the data type (false for Boolean, null for DoNotProcess).
		/// </summary>
		public static object GetDefaultValue(DataType dataType)
		{
			return FromRaw(0, dataType);
		}

		/// <summary>
		/// Reads text in the current culture as a value of the data type; bad text throws.
		/// </summary>
		public static object Parse(string text, DataType dataType)
		{
			return Parse(text, dataType, CultureInfo.CurrentCulture);
		}

		private static object Parse(string text, DataType dataType, IFormatProvider provider)
		{
			switch (dataType)
			{
				case DataType.Boolean:
				case DataType.memory_Bit:
					return bool.Parse(text);
				case DataType.Nibble:
					return new Nibble(byte.Parse(text, provider));
				case DataType.Byte:
				case DataType.Enum:
					return byte.Parse(text, provider);
				case DataType.SByte:
					return sbyte.Parse(text, provider);
				case DataType.Int16:
				case DataType.Temperature:
					return short.Parse(text, provider);
				case DataType.UInt24:
					return new U24(int.Parse(text, provider));
				case DataType.UInt32:
					return uint.Parse(text, provider);
				case DataType.Int32:
					return int.Parse(text, provider);
				case DataType.Frac16:
					return (Frac16)float.Parse(text, provider);
				case DataType.SFrac16:
					return (SFrac16)float.Parse(text, provider);
				case DataType.ControllerConfig_Version2:
					return ControllerConfigVariant.Parse(text);
				case DataType.MotorFanConfig_Version1:
					return MotorFanConfigVariant.Parse(text);
				case DataType.UserConfigVariant:
					return UserConfigVariant.Parse(text);
				case DataType.DoNotProcess:
					return null;
				default:
					return ushort.Parse(text, provider);
			}
		}

		/// <summary>
		/// The index of the n-th field called name (n counts from 1), or -1.
		/// </summary>
		internal int IndexOf(string name, int n)
		{
			for (int i = 0; ContentDescriptions != null && i < ContentDescriptions.Length; i++)
			{
				if (ContentDescriptions[i].Name == name && --n == 0)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// The number a value stands for: variants give RAW, Boolean 0 or 1.
		/// </summary>
		internal static double ToNumber(object value)
		{
			if (value is Frac16)
			{
				return (float)(Frac16)value;
			}
			if (value is SFrac16)
			{
				return (float)(SFrac16)value;
			}
			if (value is Nibble || value is U24 || value is ControllerConfigVariant || value is MotorFanConfigVariant || value is UserConfigVariant)
			{
				return ToRaw(value);
			}
			return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		private static int Size(DataType dataType)
		{
			switch (dataType)
			{
				case DataType.Boolean:
				case DataType.memory_Bit:
				case DataType.Nibble:
				case DataType.Byte:
				case DataType.SByte:
				case DataType.Enum:
					return 1;
				case DataType.UInt24:
				case DataType.SFrac16:
					return 3;
				case DataType.UInt32:
				case DataType.Int32:
					return 4;
				case DataType.DoNotProcess:
					return 0;
				default:
					return 2;
			}
		}

		/// <summary>
		/// The bits of the field within its bytes: Boolean, memory_Bit and Nibble start at bit,
		/// the other types fill their bytes.
		/// </summary>
		private static uint Mask(ContentDescription_t cd, out int shift)
		{
			shift = cd.bit;
			switch (cd.DataType)
			{
				case DataType.Boolean:
				case DataType.memory_Bit:
					return 1u << shift;
				case DataType.Nibble:
					return 0xFu << shift;
				default:
					shift = 0;
					return Size(cd.DataType) == 4 ? uint.MaxValue : (1u << (8 * Size(cd.DataType))) - 1;
			}
		}

		private uint ReadRaw(int offset, int size)
		{
			uint raw = 0;
			for (int i = 0; i < size; i++)
			{
				raw = (raw << 8) | Data[offset + i];
			}
			return raw;
		}

		/// <summary>
		/// The value of the data type that raw bits stand for; SFrac16 is the mantissa followed by
		/// the scale byte.
		/// </summary>
		private static object FromRaw(uint raw, DataType dataType)
		{
			switch (dataType)
			{
				case DataType.Boolean:
				case DataType.memory_Bit:
					return (raw & 1) != 0;
				case DataType.Nibble:
					return new Nibble((int)(raw & 0xF));
				case DataType.Byte:
				case DataType.Enum:
					return (byte)raw;
				case DataType.SByte:
					return (sbyte)raw;
				case DataType.Int16:
				case DataType.Temperature:
					return (short)raw;
				case DataType.UInt24:
					return new U24((int)(raw & 0xFFFFFF));
				case DataType.UInt32:
					return raw;
				case DataType.Int32:
					return (int)raw;
				case DataType.Frac16:
					return new Frac16((short)raw);
				case DataType.SFrac16:
					return new SFrac16((short)(raw >> 8), (sbyte)raw);
				case DataType.ControllerConfig_Version2:
					return new ControllerConfigVariant { RAW = (ushort)raw };
				case DataType.MotorFanConfig_Version1:
					return new MotorFanConfigVariant((ushort)raw);
				case DataType.UserConfigVariant:
					return new UserConfigVariant { RAW = (ushort)raw };
				case DataType.DoNotProcess:
					return null;
				default:
					return (ushort)raw;
			}
		}

		/// <summary>
		/// The raw bits of a value, as FromRaw reads them.
		/// </summary>
		private static uint ToRaw(object value)
		{
			if (value is bool)
			{
				return (bool)value ? 1u : 0u;
			}
			if (value is Nibble)
			{
				return (uint)(int)(Nibble)value;
			}
			if (value is U24)
			{
				return (uint)(int)(U24)value;
			}
			if (value is Frac16)
			{
				return (ushort)((Frac16)value).RAW;
			}
			if (value is SFrac16)
			{
				return (uint)((ushort)((SFrac16)value).value << 8 | (byte)((SFrac16)value).scale);
			}
			if (value is ControllerConfigVariant)
			{
				return ((ControllerConfigVariant)value).RAW;
			}
			if (value is MotorFanConfigVariant)
			{
				return ((MotorFanConfigVariant)value).RAW;
			}
			if (value is UserConfigVariant)
			{
				return ((UserConfigVariant)value).RAW;
			}
			return unchecked((uint)System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// value as the data type: text is parsed, numbers are converted; a value out of the type's
		/// range throws OverflowException. null gives the type's zero value.
		/// </summary>
		private static object ConvertToDataType(object value, DataType dataType)
		{
			object zero = GetDefaultValue(dataType);
			if (value == null || zero == null)
			{
				return zero;
			}
			if (value.GetType() == zero.GetType())
			{
				return value;
			}
			if (value is string)
			{
				return Parse((string)value, dataType, CultureInfo.InvariantCulture);
			}
			double number = ToNumber(value);
			switch (dataType)
			{
				case DataType.Boolean:
				case DataType.memory_Bit:
					return number != 0;
				case DataType.Frac16:
					return (Frac16)number;
				case DataType.SFrac16:
					return (SFrac16)number;
				case DataType.Nibble:
					return new Nibble(System.Convert.ToInt32(number));
				case DataType.UInt24:
					return new U24(System.Convert.ToInt32(number));
				case DataType.ControllerConfig_Version2:
				case DataType.MotorFanConfig_Version1:
				case DataType.UserConfigVariant:
					return FromRaw(System.Convert.ToUInt16(number), dataType);
				default:
					return System.Convert.ChangeType(number, zero.GetType(), CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// A value as descriptor text: invariant culture, variants as their RAW number.
		/// </summary>
		private static string ToText(object value)
		{
			if (value is Frac16 || value is SFrac16)
			{
				return ((float)ToNumber(value)).ToString("R", CultureInfo.InvariantCulture);
			}
			if (value is ControllerConfigVariant || value is MotorFanConfigVariant || value is UserConfigVariant)
			{
				return ToRaw(value).ToString(CultureInfo.InvariantCulture);
			}
			return System.Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private static object FromText(string text, DataType dataType)
		{
			if (text == null)
			{
				return null;
			}
			if (dataType == DataType.ControllerConfig_Version2 || dataType == DataType.MotorFanConfig_Version1 || dataType == DataType.UserConfigVariant)
			{
				return FromRaw(ushort.Parse(text, CultureInfo.InvariantCulture), dataType);
			}
			return Parse(text, dataType, CultureInfo.InvariantCulture);
		}
	}
}
