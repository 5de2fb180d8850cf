// Stand-in for an MCV drive (no drive is here): a console program that answers the PC tool on
// the far end of a virtual serial line, as SimulatedDrive describes. stubs/drive.sh starts it
// with the line. Mono's SerialPort opens a pty only with stubs/ptyshim preloaded.
//
//   LD_PRELOAD=ptyshim.so mono Drive.exe <port> [<Modbus address> [<firmware version>]] [--hmi]
//
// The address defaults to the drive default of ModBusPortConfig.OJDefault (54), the version to
// 251; --hmi puts an HMI bootloader on the bus at address 248 from the start.
using System;
using System.IO.Ports;
using System.Linq;
using LANNERIO.ModBus;

namespace LANNERIO.Drive
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string[] values = args.Where(a => !a.StartsWith("--")).ToArray();
			if (values.Length < 1 || values.Length > 3)
			{
				Console.Error.WriteLine("Usage: mono Drive.exe <port> [<Modbus address> [<firmware version>]] [--hmi]");
				return 2;
			}

			ModBusPortConfig line = ModBusPortConfig.OJDefault;
			byte address = values.Length > 1 ? Byte.Parse(values[1]) : line.ModBusSlaveAddress;
			ushort version = values.Length > 2 ? UInt16.Parse(values[2]) : (ushort)251;
			SimulatedDrive drive = new SimulatedDrive(address, version, args.Contains("--hmi"));

			using (SerialPort port = new SerialPort(values[0], line.BaudRate, line.Parity, 8, line.StopBits))
			{
				// A pause this long between bytes ends a broken frame.
				port.ReadTimeout = 50;
				port.Open();
				Console.WriteLine("Drive at Modbus address {0}, firmware {1}, on {2}", address, version, values[0]);
				Serve(port, drive);
			}
			return 0;
		}

		/// <summary>
		/// Reads request frames and writes the drive's replies, until the process is stopped.
		/// </summary>
		private static void Serve(SerialPort port, SimulatedDrive drive)
		{
			byte[] buffer = new byte[2 * ModBusPort.MaxFrameLength];
			int count = 0;
			while (true)
			{
				try
				{
					count += port.Read(buffer, count, buffer.Length - count);
				}
				catch (TimeoutException)
				{
					count = 0;
					continue;
				}

				int length;
				while (count > 0 && (length = RequestLength(buffer, count)) != 0 && length <= count)
				{
					if (length < 0 || length > ModBusPort.MaxFrameLength)
					{
						count = 0;
						break;
					}
					byte[] frame = new byte[length];
					Array.Copy(buffer, frame, length);
					Array.Copy(buffer, length, buffer, 0, count - length);
					count -= length;

					byte[] reply = drive.Handle(frame);
					if (reply != null)
						port.Write(reply, 0, reply.Length);
				}
				if (count == buffer.Length)
					count = 0;
			}
		}

		/// <summary>
		/// The length of the request frame that starts the buffer (the encoding is at the top of
		/// ModBusPort.cs), 0 while the bytes that tell it have not come, -1 for an unknown function.
		/// </summary>
		private static int RequestLength(byte[] buffer, int count)
		{
			if (count < 2)
				return 0;
			switch ((MB_cmd)buffer[1])
			{
				case MB_cmd.ReadCoils:
				case MB_cmd.ReadDiscreteInputs:
				case MB_cmd.ReadHoldingRegisters:
				case MB_cmd.ReadInputRegisters:
				case MB_cmd.WriteSingleCoil:
				case MB_cmd.WriteSingleRegister:
					return 8;
				case MB_cmd.WriteMultipleCoils:
				case MB_cmd.WriteMultipleRegisters:
					return count < 7 ? 0 : 9 + buffer[6];
				case MB_cmd.Diagnostics:
					return count < ModBusPort.OJHeaderLength ? 0 : ModBusPort.OJHeaderLength + buffer[ModBusPort.OJHeaderLength - 1] + 2;
				case MB_cmd.BootloaderStart:
					return 6;
				case MB_cmd.BootloaderLine:
					return count < 3 ? 0 : 5 + buffer[2];
				default:
					return -1;
			}
		}
	}
}
