using LANNERIO.DV.Common;

namespace LANNERIO.MCV
{
	/// <summary>
	/// Holds the coil bits read from the drive and correlates them with the firmware version they
	/// belong to.
	/// </summary>
	public class Coils_t
	{
		/// <summary>
		/// Coil ROTATION_DIRECTION.
		/// </summary>
		public enum RotationDirection_t
		{
			Clockwise = 0,
			CounterClockwise = 1,
		}

		/// <summary>
		/// Coil CONTROL_ANALOG_INPUT. Before version 210 the speed always comes from the analog
		/// input.
		/// </summary>
		public enum SpeedControlSource_t
		{
			RemoteKeypad = 0,
			AnalogInput = 1,
		}

		/// <summary>
		/// Coil ANALOG_START_SIGNAL.
		/// </summary>
		public enum StartStopSource_t
		{
			DigitalInput = 0,
			AnalogInput = 1,
		}

		/// <summary>
		/// Coil START_VOLTAGE_1V, from version 203 on.
		/// </summary>
		public enum AnalogStartVoltage_t
		{
			Standard = 0,
			Start_1V = 1,
		}

		/// <summary>
		/// Coil BACNET_ENABLE, from version 250 on: with BACnet on the bus no longer speaks Modbus.
		/// </summary>
		public enum Protocol_t
		{
			ModBus_default = 0,
			BACnet_only = 1,
		}

		private readonly bool[] data;

		public Coils_t()
		{
			// Sizes the array for the largest coil set across versions. Version is left unset.
			data = new bool[MCV.GetCoilCountMax()];
		}

		public Coils_t(Version_t ver, bool[] data)
		{
			// Keeps the caller's array without copying it, as HoldingRegister_t does.
			this.data = data;
			Version = ver;
		}

		public Version_t Version { get; private set; }

		public bool this[CoilBits coil]
		{
			// A coil past the array, one the firmware does not have, reads as off. Writing it
			// throws IndexOutOfRangeException.
			get { return ((ushort)coil < data.Length) && data[(ushort)coil]; }
			set { data[(ushort)coil] = value; }
		}

		public bool ProtocolAutodetect
		{
			get { return this[CoilBits.AUTO_DETECT_COMMUNICATION]; }
		}

		public Protocol_t ActiveProtocol
		{
			get { return this[CoilBits.BACNET_ENABLE] ? Protocol_t.BACnet_only : Protocol_t.ModBus_default; }
		}

		public RotationDirection_t RotationDirection
		{
			get { return this[CoilBits.ROTATION_DIRECTION] ? RotationDirection_t.CounterClockwise : RotationDirection_t.Clockwise; }
			set { this[CoilBits.ROTATION_DIRECTION] = (value == RotationDirection_t.CounterClockwise); }
		}

		public SpeedControlSource_t SpeedControlMode
		{
			get { return this[CoilBits.CONTROL_ANALOG_INPUT] ? SpeedControlSource_t.AnalogInput : SpeedControlSource_t.RemoteKeypad; }
			set { this[CoilBits.CONTROL_ANALOG_INPUT] = (value == SpeedControlSource_t.AnalogInput); }
		}

		public StartStopSource_t StartStopSource
		{
			get { return this[CoilBits.ANALOG_START_SIGNAL] ? StartStopSource_t.AnalogInput : StartStopSource_t.DigitalInput; }
			set { this[CoilBits.ANALOG_START_SIGNAL] = (value == StartStopSource_t.AnalogInput); }
		}

		public AnalogStartVoltage_t AnalogStartVoltage
		{
			get { return this[CoilBits.START_VOLTAGE_1V] ? AnalogStartVoltage_t.Start_1V : AnalogStartVoltage_t.Standard; }
			set { this[CoilBits.START_VOLTAGE_1V] = (value == AnalogStartVoltage_t.Start_1V); }
		}
	}
}
