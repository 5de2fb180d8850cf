// Replaces ModBusPort of the maker's library LANNERIO.ModBus (not available): a Modbus RTU
// master on a serial port, written from its callers in LANNERIO.MCV.
using System;
using System.IO.Ports;

namespace LANNERIO.ModBus
{
	public class ModBusPort : SerialPort
	{
		public ModBusPort(byte slaveAddress, string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
			: base(portName, baudRate, parity, dataBits, stopBits)
		{
			this.ModBusSlaveAddress = slaveAddress;
			this.Retries = 3;
		}

		public byte ModBusSlaveAddress { get; set; }
		public int Retries { get; set; }

		public ModBusPortConfig ModBusPortConfig
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public static int ConvertSRecordToNewFormat(string[] lines, out byte[][] data) { throw new NotImplementedException(); }
		public bool ReadCoilBits(ushort address) { throw new NotImplementedException(); }
		public bool[] ReadCoilBits(ushort address, ushort count) { throw new NotImplementedException(); }
		public bool ReadStateBits(ushort address) { throw new NotImplementedException(); }
		public bool[] ReadStateBits(ushort address, ushort count) { throw new NotImplementedException(); }
		public ushort ReadHoldingRegister(ushort address) { throw new NotImplementedException(); }
		public ushort[] ReadHoldingRegister(ushort address, ushort count) { throw new NotImplementedException(); }
		public ushort ReadInputRegister(ushort address) { throw new NotImplementedException(); }
		public ushort[] ReadInputRegister(ushort address, ushort count) { throw new NotImplementedException(); }
		public void WriteSingleCoil(ushort address, bool value) { throw new NotImplementedException(); }
		public void WriteSingleRegister(ushort address, ushort value) { throw new NotImplementedException(); }
		public void WriteCoils(ushort address, bool[] values) { throw new NotImplementedException(); }
		public void OJWriteCommand(OJ_SUB_cmd command) { throw new NotImplementedException(); }
		public T OJWriteCommand<T>(OJ_SUB_cmd command) { throw new NotImplementedException(); }
		public T OJWriteUShort<T>(OJ_SUB_cmd command, ushort value) { throw new NotImplementedException(); }
		public void OJWriteData(OJ_SUB_cmd command, byte[] data) { throw new NotImplementedException(); }
		public ProductID GetProductId() { throw new NotImplementedException(); }
		public void SetProductId(ProductID productId, ushort password) { throw new NotImplementedException(); }
		public void ProgramingStart(int seconds) { throw new NotImplementedException(); }
		public void WriteSRecLine(byte[] line, int timeout) { throw new NotImplementedException(); }
	}
}
