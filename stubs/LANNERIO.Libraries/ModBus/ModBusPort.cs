// Replaces ModBusPort of the maker's library LANNERIO.ModBus (not available): a Modbus RTU
// master on a serial port, written from its callers in LANNERIO.MCV. The encoding of the drive's
// own commands, of the product id and of the bootloader is not public; it is defined here, and
// the simulated drive answers the same (it reuses the public members marked "drive side").
//
// Every frame: slave address, function code, data, CRC-16 (Modbus polynomial 0xA001, initial
// 0xFFFF, low byte first). Words are big-endian. FC 01/02/03/04/05/06/0F/10 follow the Modbus
// specification. An exception reply is address, function | 0x80, exception code, CRC, except for
// FC 08 (below).
//
// OJ commands (OJ_SUB_cmd) ride on FC 08 Diagnostics, sub-function = the OJ_SUB_cmd value.
// Request and reply have the same layout (frame byte index):
//   [0] address  [1] 0x08  [2..3] sub-function  [4] phase  [5..6] offset  [7..8] total
//   [9] n  [10..10+n-1] data  then CRC                        (n <= OJMaxPiece = 240)
// Each command moves a request block (master to drive, maybe empty) and then, if the caller
// wants one, a reply block (drive to master), in pieces:
//   phase 0 (OJPhaseRequest): the master sends bytes [offset, offset+n) of its request block of
//     length total; an empty block is one frame with offset 0, total 0, n 0. The drive answers
//     each piece with the same header and n = 0. When offset + n == total the drive carries
//     out the command before it answers that last piece.
//   phase 1 (OJPhaseReply): the master asks with offset = bytes received so far, total 0, n 0;
//     the drive answers bytes [offset, offset+n) of its reply block, total = the block length.
//     The master asks until it has total bytes; an empty reply block is total 0, n 0.
//   OJWriteCommand: an empty request block. OJWriteCommand<byte[]>: an empty request block,
//   then the reply block. OJWriteUShort: a 2-byte request block (the value), then a 2-byte reply
//   block (the result). OJWriteData: the data as request block.
// A refused OJ command is answered with address, 0x88, exception code, status, CRC (6 bytes):
// status 0x00 = the data was taken, only its verification failed; 0x01 = nothing was done.
//
// Product id: holding registers ProductIdRegister (0x1100) .. +20, read with FC 03 (old
// firmware answers exception 02) and written with FC 10 after FC 06 of the password to
// PasswordRegister (4096). Words: 0-1 ProductionOrderNumber (high word first), 2
// SerialNumberOfBatch, 3 ProductionWeek, 4 ProductionYear, 5-20 ProductName (32 ASCII bytes,
// two per word, first byte high, padded with 0).
//
// Bootloader (at address 248), two user-defined function codes:
//   ProgramingStart(s): FC 0x41, request data = s (word): start a programming session; the
//     bootloader waits up to s seconds for each next line. Reply: address, 0x41, status, CRC.
//   WriteSRecLine(line, timeout): FC 0x42, request data = n, line (n bytes, n <= 251). Reply:
//     address, 0x42, status, CRC. Status is a BOOTLOADER_STATUS (0 = OK); while it is
//     ERROR_BUSY the line is sent again, for at most timeout ms.
//   A line (ConvertSRecordToNewFormat) is one S-record: type (0..9), address (4 bytes,
//   big-endian, zero-extended), data bytes; count and checksum are dropped (the CRC covers it).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Threading;
using LANNERIO.DV.Common;

namespace LANNERIO.ModBus
{
	public class ModBusPort : SerialPort
	{
		public const int MaxFrameLength = 256;
		public const int OJHeaderLength = 10;
		public const int OJMaxPiece = 240;
		public const byte OJPhaseRequest = 0;
		public const byte OJPhaseReply = 1;
		private const ushort PasswordRegister = 4096;
		public const ushort ProductIdRegister = 0x1100;
		public const ushort ProductIdRegisterCount = 21;
		private const int MaxSRecLineLength = MaxFrameLength - 5;

		public ModBusPort(byte slaveAddress, string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
			: base(portName, baudRate, parity, dataBits, stopBits)
		{
			this.ModBusSlaveAddress = slaveAddress;
			this.Retries = ModBusPortConfig.OJDefault.Retries;
		}

		public byte ModBusSlaveAddress { get; set; }

		/// <summary>
		/// Hides SerialPort.DiscardNull, which Mono does not implement (it throws). The frames are
		/// read as bytes, so their null bytes are kept; the callers set false.
		/// </summary>
		public new bool DiscardNull { get; set; }

		/// <summary>
		/// Attempts per request before its TimeoutException (or PackageException) is thrown.
		/// </summary>
		public int Retries { get; set; }

		public ModBusPortConfig ModBusPortConfig
		{
			get
			{
				return new ModBusPortConfig
				{
					ModBusSlaveAddress = this.ModBusSlaveAddress,
					BaudRate = this.BaudRate,
					Parity = this.Parity,
					StopBits = this.StopBits,
					ReadTimeout = this.ReadTimeout,
					Retries = this.Retries,
				};
			}
			set
			{
				this.ModBusSlaveAddress = value.ModBusSlaveAddress;
				if (this.BaudRate != value.BaudRate)
					this.BaudRate = value.BaudRate;
				if (this.Parity != value.Parity)
					this.Parity = value.Parity;
				if (this.StopBits != value.StopBits)
					this.StopBits = value.StopBits;
				this.ReadTimeout = value.ReadTimeout;
				this.Retries = value.Retries;
			}
		}

		#region Frames (drive side too)

		public static ushort Crc16(byte[] data, int offset, int count)
		{
			ushort crc = 0xFFFF;
			for (int i = offset; i < offset + count; i++)
			{
				crc ^= data[i];
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
			}
			return crc;
		}

		/// <summary>
		/// address, then pdu (function code and data), then the CRC.
		/// </summary>
		public static byte[] BuildFrame(byte address, params byte[] pdu)
		{
			byte[] frame = new byte[pdu.Length + 3];
			frame[0] = address;
			Array.Copy(pdu, 0, frame, 1, pdu.Length);
			ushort crc = Crc16(frame, 0, frame.Length - 2);
			frame[frame.Length - 2] = (byte)crc;
			frame[frame.Length - 1] = (byte)(crc >> 8);
			return frame;
		}

		/// <summary>
		/// The bits as Modbus packs them, least significant bit of each byte first.
		/// </summary>
		public static byte[] GetBitMap(bool[] bits)
		{
			byte[] data = new byte[(bits.Length + 7) / 8];
			for (int i = 0; i < bits.Length; i++)
			{
				if (bits[i])
					data[i / 8] |= (byte)(1 << (i % 8));
			}
			return data;
		}

		/// <summary>
		/// The words big-endian.
		/// </summary>
		public static byte[] GetBytes(ushort[] words)
		{
			byte[] data = new byte[2 * words.Length];
			for (int i = 0; i < words.Length; i++)
			{
				data[2 * i] = (byte)(words[i] >> 8);
				data[2 * i + 1] = (byte)words[i];
			}
			return data;
		}

		/// <summary>
		/// An OJ frame (layout at the top of this file) carrying block[offset, offset+count).
		/// </summary>
		public static byte[] BuildOJFrame(byte address, OJ_SUB_cmd command, byte phase, int offset, int total, byte[] block, int count)
		{
			byte[] pdu = new byte[OJHeaderLength - 1 + count];
			pdu[0] = (byte)MB_cmd.Diagnostics;
			pdu[1] = (byte)((ushort)command >> 8);
			pdu[2] = (byte)command;
			pdu[3] = phase;
			pdu[4] = (byte)(offset >> 8);
			pdu[5] = (byte)offset;
			pdu[6] = (byte)(total >> 8);
			pdu[7] = (byte)total;
			pdu[8] = (byte)count;
			if (count > 0)
				Array.Copy(block, offset, pdu, OJHeaderLength - 1, count);
			return BuildFrame(address, pdu);
		}

		#endregion Frames

		#region Transport

		/// <summary>
		/// Sends the request and returns the checked reply frame, with up to Retries attempts.
		/// </summary>
		private byte[] Transact(byte[] request, OJ_SUB_cmd subCommand = 0)
		{
			int attempts = Math.Max(1, this.Retries);
			for (int attempt = 1; ; attempt++)
			{
				try
				{
					return this.Exchange(request, subCommand);
				}
				catch (Exception e)
				{
					if (!(e is TimeoutException || e is PackageException) || attempt >= attempts)
						throw;
				}
			}
		}

		private byte[] Exchange(byte[] request, OJ_SUB_cmd subCommand)
		{
			this.DiscardInBuffer();
			this.Write(request, 0, request.Length);
			Stopwatch watch = Stopwatch.StartNew();

			byte[] reply = new byte[MaxFrameLength];
			int count = 0;
			int length = -1;
			while (length < 0 || count < length)
			{
				int available = this.BytesToRead;
				if (available > 0)
				{
					count += this.Read(reply, count, Math.Min(available, (length < 0 ? MaxFrameLength : length) - count));
					length = GetReplyLength(request, reply, count);
					if (length > MaxFrameLength)
						throw new PackageException(PackageErrorType.WrongLength);
				}
				else if (this.ReadTimeout >= 0 && watch.ElapsedMilliseconds >= this.ReadTimeout)
				{
					throw new TimeoutException(String.Format("No reply from slave {0} within {1} ms", request[0], this.ReadTimeout));
				}
				else
				{
					Thread.Sleep(1);
				}
			}

			Array.Resize(ref reply, length);
			ushort crc = Crc16(reply, 0, length - 2);
			if (reply[length - 2] != (byte)crc || reply[length - 1] != (byte)(crc >> 8))
				throw new PackageException(PackageErrorType.WrongCrc);
			if ((reply[1] & 0x80) != 0)
				throw new ModbusException((MB_cmd)request[1], subCommand, (ModbusExceptionType)reply[2], reply);
			return reply;
		}

		/// <summary>
		/// The length of the reply frame whose first count bytes are in reply, or -1 while the
		/// bytes that tell it have not come yet.
		/// </summary>
		private static int GetReplyLength(byte[] request, byte[] reply, int count)
		{
			if (count < 2)
				return -1;
			if (reply[0] != request[0])
				throw new PackageException(PackageErrorType.WrongAddress);
			if ((reply[1] & 0x7F) != request[1])
				throw new PackageException(PackageErrorType.WrongFunction);
			if ((reply[1] & 0x80) != 0)
				return request[1] == (byte)MB_cmd.Diagnostics ? 6 : 5;

			switch ((MB_cmd)request[1])
			{
				case MB_cmd.ReadCoils:
				case MB_cmd.ReadDiscreteInputs:
				case MB_cmd.ReadHoldingRegisters:
				case MB_cmd.ReadInputRegisters:
					return count < 3 ? -1 : 3 + reply[2] + 2;
				case MB_cmd.Diagnostics:
					return count < OJHeaderLength ? -1 : OJHeaderLength + reply[OJHeaderLength - 1] + 2;
				case MB_cmd.BootloaderStart:
				case MB_cmd.BootloaderLine:
					return 5;
				default:
					return 8;
			}
		}

		private byte[] Request(OJ_SUB_cmd subCommand, params byte[] pdu)
		{
			return this.Transact(BuildFrame(this.ModBusSlaveAddress, pdu), subCommand);
		}

		private static byte[] Pdu(MB_cmd command, ushort address, ushort value)
		{
			return new byte[] { (byte)command, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value };
		}

		/// <summary>
		/// Replies of FC 05, 06, 0F and 10 echo the address and value or quantity of the request.
		/// </summary>
		private static void CheckEcho(byte[] pdu, byte[] reply)
		{
			for (int i = 1; i < 5; i++)
			{
				if (reply[i + 1] != pdu[i])
					throw new PackageException(PackageErrorType.WrongData);
			}
		}

		#endregion Transport

		#region Modbus functions

		private bool[] ReadBits(MB_cmd command, ushort address, ushort count)
		{
			byte[] reply = this.Request(0, Pdu(command, address, count));
			if (reply[2] != (count + 7) / 8)
				throw new PackageException(PackageErrorType.WrongLength);
			return ByteArrayHelpers.GetBoolArrayFromBitMap(reply, 3, count);
		}

		private ushort[] ReadRegisters(MB_cmd command, ushort address, ushort count)
		{
			byte[] reply = this.Request(0, Pdu(command, address, count));
			if (reply[2] != 2 * count)
				throw new PackageException(PackageErrorType.WrongLength);
			return reply.GetUShortArrayFromByte(3, count);
		}

		public bool ReadCoilBits(ushort address)
		{
			return this.ReadBits(MB_cmd.ReadCoils, address, 1)[0];
		}

		public bool[] ReadCoilBits(ushort address, ushort count)
		{
			return this.ReadBits(MB_cmd.ReadCoils, address, count);
		}

		public bool ReadStateBits(ushort address)
		{
			return this.ReadBits(MB_cmd.ReadDiscreteInputs, address, 1)[0];
		}

		public bool[] ReadStateBits(ushort address, ushort count)
		{
			return this.ReadBits(MB_cmd.ReadDiscreteInputs, address, count);
		}

		public ushort ReadHoldingRegister(ushort address)
		{
			return this.ReadRegisters(MB_cmd.ReadHoldingRegisters, address, 1)[0];
		}

		public ushort[] ReadHoldingRegister(ushort address, ushort count)
		{
			return this.ReadRegisters(MB_cmd.ReadHoldingRegisters, address, count);
		}

		public ushort ReadInputRegister(ushort address)
		{
			return this.ReadRegisters(MB_cmd.ReadInputRegisters, address, 1)[0];
		}

		public ushort[] ReadInputRegister(ushort address, ushort count)
		{
			return this.ReadRegisters(MB_cmd.ReadInputRegisters, address, count);
		}

		public void WriteSingleCoil(ushort address, bool value)
		{
			byte[] pdu = Pdu(MB_cmd.WriteSingleCoil, address, value ? (ushort)0xFF00 : (ushort)0x0000);
			CheckEcho(pdu, this.Request(0, pdu));
		}

		public void WriteSingleRegister(ushort address, ushort value)
		{
			byte[] pdu = Pdu(MB_cmd.WriteSingleRegister, address, value);
			CheckEcho(pdu, this.Request(0, pdu));
		}

		public void WriteCoils(ushort address, bool[] values)
		{
			this.WriteMultiple(MB_cmd.WriteMultipleCoils, address, values.Length, GetBitMap(values));
		}

		/// <summary>
		/// FC 0F and 10: address, quantity, byte count, then the data.
		/// </summary>
		private void WriteMultiple(MB_cmd command, ushort address, int quantity, byte[] data)
		{
			byte[] pdu = Pdu(command, address, (ushort)quantity);
			Array.Resize(ref pdu, 6 + data.Length);
			pdu[5] = (byte)data.Length;
			data.CopyTo(pdu, 6);
			CheckEcho(pdu, this.Request(0, pdu));
		}

		#endregion Modbus functions

		#region OJ commands

		/// <summary>
		/// Sends the request block in pieces and, with readReply, fetches the reply block.
		/// </summary>
		private byte[] OJTransfer(OJ_SUB_cmd command, byte[] request, bool readReply)
		{
			int offset = 0;
			do
			{
				int count = Math.Min(OJMaxPiece, request.Length - offset);
				byte[] ack = this.Transact(BuildOJFrame(this.ModBusSlaveAddress, command, OJPhaseRequest, offset, request.Length, request, count), command);
				CheckOJHeader(ack, command, OJPhaseRequest, offset);
				offset += count;
			}
			while (offset < request.Length);

			if (!readReply)
				return null;

			byte[] block = null;
			int received = 0;
			do
			{
				byte[] reply = this.Transact(BuildOJFrame(this.ModBusSlaveAddress, command, OJPhaseReply, received, 0, null, 0), command);
				CheckOJHeader(reply, command, OJPhaseReply, received);
				int total = reply[7] << 8 | reply[8];
				int count = reply[OJHeaderLength - 1];
				if (block == null)
					block = new byte[total];
				if (total != block.Length || received + count > total || (count == 0 && received < total))
					throw new PackageException(PackageErrorType.WrongLength);
				Array.Copy(reply, OJHeaderLength, block, received, count);
				received += count;
			}
			while (received < block.Length);
			return block;
		}

		private static void CheckOJHeader(byte[] reply, OJ_SUB_cmd command, byte phase, int offset)
		{
			if ((reply[2] << 8 | reply[3]) != (ushort)command || reply[4] != phase || (reply[5] << 8 | reply[6]) != offset)
				throw new PackageException(PackageErrorType.WrongData);
		}

		public void OJWriteCommand(OJ_SUB_cmd command)
		{
			this.OJTransfer(command, new byte[0], false);
		}

		/// <summary>
		/// T is byte[]: the reply block.
		/// </summary>
		public T OJWriteCommand<T>(OJ_SUB_cmd command)
		{
			return (T)(object)this.OJTransfer(command, new byte[0], true);
		}

		/// <summary>
		/// T is ushort: the drive's 2-byte reply block.
		/// </summary>
		public T OJWriteUShort<T>(OJ_SUB_cmd command, ushort value)
		{
			byte[] reply = this.OJTransfer(command, new byte[] { (byte)(value >> 8), (byte)value }, true);
			if (reply.Length != 2)
				throw new PackageException(PackageErrorType.WrongLength);
			return (T)(object)reply.GetUShortArrayFromByte(0, 1)[0];
		}

		public void OJWriteData(OJ_SUB_cmd command, byte[] data)
		{
			this.OJTransfer(command, data, false);
		}

		#endregion OJ commands

		#region Product id

		public ProductID GetProductId()
		{
			ushort[] words = this.ReadHoldingRegister(ProductIdRegister, ProductIdRegisterCount);
			return new ProductID
			{
				ProductionOrderNumber = words[0] << 16 | words[1],
				SerialNumberOfBatch = words[2],
				ProductionWeek = (byte)words[3],
				ProductionYear = (byte)words[4],
				ProductName = Encoding.ASCII.GetString(GetBytes(words), 10, 2 * (ProductIdRegisterCount - 5)).TrimEnd('\0'),
			};
		}

		/// <summary>
		/// A ProductName longer than 32 characters is cut.
		/// </summary>
		public void SetProductId(ProductID productId, ushort password)
		{
			ushort[] words = new ushort[ProductIdRegisterCount];
			words[0] = (ushort)(productId.ProductionOrderNumber >> 16);
			words[1] = (ushort)productId.ProductionOrderNumber;
			words[2] = productId.SerialNumberOfBatch;
			words[3] = productId.ProductionWeek;
			words[4] = productId.ProductionYear;
			byte[] name = Encoding.ASCII.GetBytes(productId.ProductName ?? "");
			for (int i = 0; i < name.Length && i < 2 * (ProductIdRegisterCount - 5); i++)
				words[5 + i / 2] |= (ushort)(name[i] << (i % 2 == 0 ? 8 : 0));

			this.WriteSingleRegister(PasswordRegister, password);
			this.WriteMultiple(MB_cmd.WriteMultipleRegisters, ProductIdRegister, words.Length, GetBytes(words));
		}

		#endregion Product id

		#region Bootloader

		private BOOTLOADER_STATUS BootloaderRequest(params byte[] pdu)
		{
			return (BOOTLOADER_STATUS)this.Request(0, pdu)[2];
		}

		/// <summary>
		/// Starts a programming session; the bootloader waits up to seconds for each next line.
		/// </summary>
		public void ProgramingStart(int seconds)
		{
			BOOTLOADER_STATUS status = this.BootloaderRequest((byte)MB_cmd.BootloaderStart, (byte)(seconds >> 8), (byte)seconds);
			if (status != BOOTLOADER_STATUS.OK)
				throw new ProgramingException(status);
		}

		/// <summary>
		/// Sends one converted S-record line; a busy bootloader gets it again for up to timeout ms.
		/// </summary>
		public void WriteSRecLine(byte[] line, int timeout)
		{
			byte[] pdu = new byte[2 + line.Length];
			pdu[0] = (byte)MB_cmd.BootloaderLine;
			pdu[1] = (byte)line.Length;
			Array.Copy(line, 0, pdu, 2, line.Length);

			Stopwatch watch = Stopwatch.StartNew();
			BOOTLOADER_STATUS status;
			while ((status = this.BootloaderRequest(pdu)) == BOOTLOADER_STATUS.ERROR_BUSY && watch.ElapsedMilliseconds < timeout)
				Thread.Sleep(10);
			if (status != BOOTLOADER_STATUS.OK)
				throw new ProgramingException(status);
		}

		/// <summary>
		/// Converts Motorola S-records (S0..S9, checksum checked; blank lines skipped) into lines
		/// for WriteSRecLine, one per record. 0 = ok, 1 = invalid data (or no record), 2 = too
		/// long: a record with more data than one frame carries (more than 246 bytes).
		/// </summary>
		public static int ConvertSRecordToNewFormat(string[] lines, out byte[][] data)
		{
			int[] addressLength = { 2, 2, 3, 4, 0, 2, 3, 4, 3, 2 };
			List<byte[]> converted = new List<byte[]>();
			data = new byte[0][];

			foreach (string rawLine in lines)
			{
				string line = rawLine.Trim();
				if (line.Length == 0)
					continue;
				if (line.Length < 4 || line.Length % 2 != 0 || (line[0] != 'S' && line[0] != 's') || line[1] < '0' || line[1] > '9' || line[1] == '4')
					return 1;

				int type = line[1] - '0';
				byte[] bytes = new byte[(line.Length - 2) / 2];
				for (int i = 0; i < bytes.Length; i++)
				{
					if (!byte.TryParse(line.Substring(2 + 2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
						return 1;
				}

				int sum = 0;
				foreach (byte b in bytes)
					sum += b;
				int dataLength = bytes.Length - 2 - addressLength[type];
				if (bytes[0] != bytes.Length - 1 || (sum & 0xFF) != 0xFF || dataLength < 0)
					return 1;
				if (5 + dataLength > MaxSRecLineLength)
					return 2;

				byte[] result = new byte[5 + dataLength];
				result[0] = (byte)type;
				Array.Copy(bytes, 1, result, 5 - addressLength[type], addressLength[type]);
				Array.Copy(bytes, 1 + addressLength[type], result, 5, dataLength);
				converted.Add(result);
			}

			if (converted.Count == 0)
				return 1;
			data = converted.ToArray();
			return 0;
		}

		#endregion Bootloader
	}
}
