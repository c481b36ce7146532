using System;
using System.IO.Ports;

namespace RgbOneUp
{
	/// <summary>
	/// Drives one serial port at a time through System.IO.Ports; port n is named "COM" + n.
	/// </summary>
	internal static class Rs232
	{
		private static SerialPort port;

		/// <summary>
		/// Returns false when the port can't be opened.
		/// </summary>
		public static bool OpenPort(int portNumber)
		{
			port = new SerialPort("COM" + portNumber);
			try {
				port.Open();
				return true;
			} catch (Exception) {
				return false;
			}
		}

		public static void ConfigPort(int baudRate, int dataBits, StopBits stopBits, Parity parity)
		{
			port.BaudRate = baudRate;
			port.DataBits = dataBits;
			port.StopBits = stopBits;
			port.Parity = parity;
		}

		public static void WritePort(byte[] data, int size)
		{
			port.Write(data, 0, size);
		}

		/// <summary>
		/// Returns how many bytes came within timeOut milliseconds, up to size.
		/// </summary>
		public static int ReadPort(byte[] data, int size, int timeOut)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeOut);
			int count = 0;
			try {
				while (count < size) {
					port.ReadTimeout = Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds);
					count += port.Read(data, count, size - count);
				}
			} catch (TimeoutException) {
			}
			return count;
		}

		public static void ClosePort()
		{
			port.Close();
		}
	}
}
