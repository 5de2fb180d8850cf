// Replaces the enums, exceptions, ProductID and ModBusPortConfig of the maker's library
// LANNERIO.ModBus (not available), written from their callers in LANNERIO.MCV and the PC tool.
using System;
using System.IO.Ports;

namespace LANNERIO.ModBus
{
	/// <summary>
	/// Modbus function codes; BootloaderStart and BootloaderLine are the two user-defined codes
	/// of the bootloader (see ModBusPort).
	/// </summary>
	public enum MB_cmd : byte
	{
		ReadCoils = 0x01,
		ReadDiscreteInputs = 0x02,
		ReadHoldingRegisters = 0x03,
		ReadInputRegisters = 0x04,
		WriteSingleCoil = 0x05,
		WriteSingleRegister = 0x06,
		Diagnostics = 0x08,
		WriteMultipleCoils = 0x0F,
		WriteMultipleRegisters = 0x10,
		BootloaderStart = 0x41,
		BootloaderLine = 0x42,
	}

	/// <summary>
	/// Modbus exception codes of a slave's exception reply.
	/// </summary>
	public enum ModbusExceptionType : byte
	{
		IllegalFunction = 0x01,
		IllegalDataAddress = 0x02,
		IllegalDataValue = 0x03,
		SlaveDeviceFailure = 0x04,
		Acknowledge = 0x05,
		SlaveDeviceBusy = 0x06,
	}

	/// <summary>
	/// The status byte of a bootloader reply (0 = the line or the start was taken).
	/// </summary>
	public enum BOOTLOADER_STATUS : byte
	{
		OK = 0,
		ERROR_CORRUPTED = 1,
		ERROR_ADDRESS_NOT_VALID = 2,
		ERROR_MODE_NOT_VALID = 3,
		ERROR_BUSY = 4,
		ERROR_DATA_OUT_OF_BOUNDS = 5,
		ERROR_OTHER = 6,
		ERROR_TIMEOUT = 7,
		DENIED_ACCESS = 8,
	}

	/// <summary>
	/// The drive's own commands, sent as sub-functions of Diagnostics (FC 0x08).
	/// </summary>
	public enum OJ_SUB_cmd : ushort
	{
		GetDataLog = 0xE0,
		DeleteDataLog = 0xE1,
		GetControllerConfig = 0xE2,
		SendControllerConfig = 0xE3,
		GetMotorConfigList = 0xE4,
		GetMotorConfig = 0xE5,
		SendMotorConfig = 0xE6,
		DeleteMotorConfig = 0xE7,
		DeleteMotorConfigAll = 0xE8,
		GetFanConfigList = 0xE9,
		GetFanConfig = 0xEA,
		SendFanConfig = 0xEB,
		DeleteFanConfig = 0xEC,
		DeleteFanConfigAll = 0xED,
		GetGridConfig = 0xEE,
		SendGridConfig = 0xEF,
		SendUserConfig = 0xF0,
		GetUserConfig = 0xF1,
	}

	/// <summary>
	/// A slave's exception reply. Response holds the whole reply frame; for a Diagnostics (OJ)
	/// command it is addr, 0x88, code, status, CRC, and MB_OJ_Sub_Command is the sub-command.
	/// </summary>
	public class ModbusException : Exception
	{
		public ModbusExceptionType SlaveExceptionCode { get; private set; }
		public MB_cmd MBCommand { get; private set; }
		public OJ_SUB_cmd MB_OJ_Sub_Command { get; private set; }
		public byte[] Response { get; private set; }

		public ModbusException(MB_cmd command, OJ_SUB_cmd subCommand, ModbusExceptionType code, byte[] response)
			: base(String.Format("Slave exception {0} on {1}", code, command))
		{
			this.MBCommand = command;
			this.MB_OJ_Sub_Command = subCommand;
			this.SlaveExceptionCode = code;
			this.Response = response;
		}
	}

	public enum PackageErrorType
	{
		WrongCrc,
		WrongAddress,
		WrongFunction,
		WrongLength,
		WrongData,
	}

	/// <summary>
	/// A reply that is broken: bad CRC, another address or function, a wrong length, or an echo
	/// that differs from the request.
	/// </summary>
	public class PackageException : Exception
	{
		public PackageErrorType ErrorType { get; private set; }

		public PackageException(PackageErrorType errorType)
			: base("Broken reply: " + errorType)
		{
			this.ErrorType = errorType;
		}
	}

	/// <summary>
	/// A bootloader refused a start or an S-record line.
	/// </summary>
	public class ProgramingException : Exception
	{
		public BOOTLOADER_STATUS Status { get; private set; }

		public ProgramingException(BOOTLOADER_STATUS status)
			: base("Bootloader status " + status)
		{
			this.Status = status;
		}
	}

	/// <summary>
	/// The product identification record kept in the drive (see ModBusPort.GetProductId).
	/// </summary>
	public struct ProductID
	{
		public int ProductionOrderNumber;
		public ushort SerialNumberOfBatch;
		public byte ProductionWeek;
		public byte ProductionYear;
		public string ProductName;
	}

	/// <summary>
	/// A snapshot of the port and Modbus settings of a ModBusPort.
	/// </summary>
	public struct ModBusPortConfig
	{
		public byte ModBusSlaveAddress;
		public int BaudRate;
		public Parity Parity;
		public StopBits StopBits;
		public int ReadTimeout;
		public int Retries;

		/// <summary>
		/// The drive's default settings: address 54, 19200 baud, even parity, one stop bit.
		/// </summary>
		public static readonly ModBusPortConfig OJDefault = new ModBusPortConfig
		{
			ModBusSlaveAddress = 54,
			BaudRate = 19200,
			Parity = Parity.Even,
			StopBits = StopBits.One,
			ReadTimeout = 500,
			Retries = 3,
		};
	}
}
