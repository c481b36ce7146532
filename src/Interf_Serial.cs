/*
 * Talks to an RGB device over a serial port with a six-byte request frame: START, request type,
 * high and low register address, a data or count byte, and a checksum. Each public call scans
 * ports from the remembered comPort up to 31. It opens, configures and queries each port through
 * Rs232 or Rs232_Dll, as Api selects, and closes the port again before moving on or returning. The
 * first port that gives the expected reply stays in comPort, so later calls start there; if none
 * does, comPort drops back to 0 and the call returns false.
 */
using System.Threading;
using System.IO.Ports;

namespace RgbOneUp
{
	internal class Interf_Serial
	{
		#region Communication Device Constants
		public const int API_DOTNET = 1;
		public const int API_WIN32 = 2;
		
		/// <summary>
		/// Chooses the serial layer for every call; with a value other than API_DOTNET or API_WIN32
		/// the scans try no port and return false.
		/// </summary>
		private static int api = API_DOTNET;
		#endregion
		
		#region RGB1UP Protocol Models
		/// <summary>
		/// Port where the next scan begins; it is set as soon as a port opens, before the device
		/// has answered.
		/// </summary>
		private static int comPort = 0;
		
		public static int ComPort {
			get { return comPort; }
			set { comPort = value; }
		}
		
		public static int Api {
			get { return api; }
			set { api = value; }
		}
		
		/// <summary>
		/// START opens every request and must also be the first byte the device sends back for a
		/// reply to count.
		/// </summary>
		const byte START		= 0xAA;
		const byte WR_REQ		= 0x01;
		const byte WR_AND_REQ	= 0x02;
		const byte WR_OR_REQ	= 0x03;
		const byte RD_REQ		= 0x04;

		const byte HADDR_MODEL	= 0x00;
		const byte LADDR_MODEL	= 0x9A;

		const byte HADDR_RED	= 0x01;
		const byte LADDR_RED	= 0x71;
		const byte HADDR_GREEN	= 0x01;
		const byte LADDR_GREEN	= 0x72;
		const byte HADDR_BLUE	= 0x01;
		const byte LADDR_BLUE	= 0x73;

		/// <summary>
		/// Returns true only if a port, from comPort upward, replies START followed by one of the
		/// six listed model codes.
		/// </summary>
		public static bool VerModel()
		{
			for (int i=comPort; i<32; i++) {
				if (api == API_DOTNET) {
					if (Rs232.OpenPort(i)) {
						comPort = i;
						Rs232.ConfigPort(2560, 8, StopBits.One, Parity.None);
						
						// The checksum is the byte sum of the address and data bytes: 0x00 + 0x9A
						// + 0x01 gives 0x9B.
						Rs232.WritePort(new byte[] { START, RD_REQ, HADDR_MODEL, LADDR_MODEL, 0x01,
						                             (byte)(HADDR_MODEL+LADDR_MODEL+0x01) }, 6);
						byte[] Buf = new byte[2];
						
						if (Rs232.ReadPort(Buf, 2, 100) == 2) {
							if (Buf[0] == START) {
								if ( (Buf[1] == 0x08) || (Buf[1] == 0x09) ||
								     (Buf[1] == 0x0A) || (Buf[1] == 0x0B) ||
								     (Buf[1] == 0x10) || (Buf[1] == 0x11) ) {
									
									Thread.Sleep(500);
									Rs232.ClosePort();
									
									return true;
								}
							}
						}
						
						Thread.Sleep(500);
						Rs232.ClosePort();
					}
				} else if (api == API_WIN32) {
					uint hCom = 0;
					
					if (Rs232_Dll.OpenPortByName(ref hCom, "COM" + i.ToString()) != 0) {
						comPort = i;
						
						Rs232_Dll.ConfigPort(hCom, 2560, 8, 1, 'N', 500);

						byte[] WrBuf = new byte[] { START, RD_REQ, HADDR_MODEL, LADDR_MODEL, 0x01,
						                            (byte)(HADDR_MODEL+LADDR_MODEL+0x01) };
						Rs232_Dll.WritePort(hCom, WrBuf, 6);
						
						Rs232_Dll.FlushPort(hCom);
						
						byte[] RdBuf = new byte[2];
						
						if (Rs232_Dll.ReadPort(hCom, RdBuf, 2, 500) == 2) {
							Rs232_Dll.PurgePort(hCom);
							if (RdBuf[0] == START) {
								if ( (RdBuf[1] == 0x08) || (RdBuf[1] == 0x09) ||
								     (RdBuf[1] == 0x0A) || (RdBuf[1] == 0x0B) ||
								     (RdBuf[1] == 0x10) || (RdBuf[1] == 0x11) ) {
									
									Thread.Sleep(500);

									Rs232_Dll.ClosePort(ref hCom);
									
									return true;
								}
							}
						}

						Thread.Sleep(500);

						Rs232_Dll.ClosePort(ref hCom);
					}
				}
			}
			
			// No port answered, so the next scan starts again from port 0.
			comPort = 0;
			
			return false;
		}

		
		/// <summary>
		/// Writes red, green and blue as three separate register writes in that order. Each must be
		/// acknowledged by a single START byte before the next is sent, and any missing or wrong
		/// acknowledgment abandons the port.
		/// </summary>
		public static bool SetRGB(RgbColor rgbColor)
		{
			for (int nPort=comPort; nPort<32; nPort++) {
				if (api == API_DOTNET) {
					if (Rs232.OpenPort(nPort)) {
						comPort = nPort;
						Rs232.ConfigPort(2560, 8, StopBits.One, Parity.None);
						
						byte[] Buf = new byte[1];

						// The lowest bit of each component is cleared, and the checksum uses the
						// masked value cut to a byte: Red 0xFF is sent as 0xFE, and 0x01 + 0x71 +
						// 0xFE = 0x170 is sent as 0x70.
						Rs232.WritePort(new byte[] { START, WR_REQ, HADDR_RED, LADDR_RED,
						                             (byte)(rgbColor.Red & 0xFE),
						                             (byte)(HADDR_RED+LADDR_RED+(rgbColor.Red & 0xFE)) }, 6);
						
						if (Rs232.ReadPort(Buf, 1, 500) == 1) {
							if (Buf[0] == START) {
								Thread.Sleep(200);

								Rs232.WritePort(new byte[] { START, WR_REQ, HADDR_GREEN, LADDR_GREEN,
								                             (byte)(rgbColor.Green & 0xFE),
								                             (byte)(HADDR_GREEN+LADDR_GREEN+(rgbColor.Green & 0xFE)) }, 6);
								
								if (Rs232.ReadPort(Buf, 1, 500) == 1) {
									if (Buf[0] == START) {
										Thread.Sleep(200);

										Rs232.WritePort(new byte[] { START, WR_REQ, HADDR_BLUE, LADDR_BLUE,
										                             (byte)(rgbColor.Blue & 0xFE),
										                             (byte)(HADDR_BLUE+LADDR_BLUE+(rgbColor.Blue & 0xFE)) }, 6);

										if (Rs232.ReadPort(Buf, 1, 500) == 1) {
											if (Buf[0] == START) {
												Thread.Sleep(100);
												
												Rs232.ClosePort();

												return true;
											}
										}
									}
								}
							}
						}
						
						// Reached when any acknowledgment fails; earlier components may already
						// have been written to the device.
						Thread.Sleep(100);
						Rs232.ClosePort();
					}
				} else if (api == API_WIN32) {
					uint hCom = 0;
					
					if (Rs232_Dll.OpenPortByName(ref hCom, "COM" + nPort.ToString()) != 0) {
						comPort = nPort;
						
						Rs232_Dll.ConfigPort(hCom, 2560, 8, 1, 'N', 500);
						
						byte[] WrBuf = new byte[] { START, WR_REQ, HADDR_RED, LADDR_RED,
						                            (byte)(rgbColor.Red & 0xFE),
						                            (byte)(HADDR_RED+LADDR_RED+(rgbColor.Red & 0xFE)) };
						Rs232_Dll.WritePort(hCom, WrBuf, 6);
						
						Rs232_Dll.FlushPort(hCom);
						
						byte[] RdBuf = new byte[1];
						
						if (Rs232_Dll.ReadPort(hCom, RdBuf, 1, 500) == 1) {
							Rs232_Dll.PurgePort(hCom);
							if (RdBuf[0] == START) {
								Thread.Sleep(200);
								
								WrBuf = new byte[] { START, WR_REQ, HADDR_GREEN, LADDR_GREEN,
									                 (byte)(rgbColor.Green & 0xFE),
								                     (byte)(HADDR_GREEN+LADDR_GREEN+(rgbColor.Green & 0xFE)) };
								Rs232_Dll.WritePort(hCom, WrBuf, 6);
								
								Rs232_Dll.FlushPort(hCom);
								
								RdBuf = new byte[1];
								
								if (Rs232_Dll.ReadPort(hCom, RdBuf, 1, 500) == 1) {
									Rs232_Dll.PurgePort(hCom);
									if (RdBuf[0] == START) {
										Thread.Sleep(200);
	
										WrBuf = new byte[] { START, WR_REQ, HADDR_BLUE, LADDR_BLUE,
															 (byte)(rgbColor.Blue & 0xFE),
								                             (byte)(HADDR_BLUE+LADDR_BLUE+(rgbColor.Blue & 0xFE)) };
										Rs232_Dll.WritePort(hCom, WrBuf, 6);

										Rs232_Dll.FlushPort(hCom);
										
										RdBuf = new byte[1];
										
										if (Rs232_Dll.ReadPort(hCom, RdBuf, 1, 500) == 1) {
											Rs232_Dll.PurgePort(hCom);
											if (RdBuf[0] == START) {
												Thread.Sleep(100);
												
												Rs232_Dll.ClosePort(ref hCom);

												return true;
											}
										}
									}
								}
							}
						}
						
						Thread.Sleep(100);

						Rs232_Dll.ClosePort(ref hCom);
					}
				}
			}
			
			comPort = 0;
			
			return false;
		}

		/// <summary>
		/// Reads three registers starting at the red address into rgbColor. Values are assigned
		/// only when a full four-byte reply that starts with START arrives within the timeout.
		/// </summary>
		public static bool GetRGB(RgbColor rgbColor)
		{
			for (int nPort=comPort; nPort<32; nPort++) {
				if (api == API_DOTNET) {
					if (Rs232.OpenPort(nPort)) {
						comPort = nPort;
						Rs232.ConfigPort(2560, 8, StopBits.One, Parity.None);
						
						// Count 0x03 asks for red, green and blue at once because they sit at
						// consecutive addresses 0x71 to 0x73; the checksum is 0x01 + 0x71 + 0x03 =
						// 0x75.
						Rs232.WritePort(new byte[] { START, RD_REQ, HADDR_RED, LADDR_RED, 0x03, (byte)(HADDR_RED+LADDR_RED+0x03) }, 6);
						byte[] Buf = new byte[4];
						
						if (Rs232.ReadPort(Buf, 4, 1000) == 4) {
							if (Buf[0] == START) {
								rgbColor.Red =	Buf[1];
								rgbColor.Green = Buf[2];
								rgbColor.Blue = Buf[3];
								
								Thread.Sleep(100);
								Rs232.ClosePort();
								
								return true;
							}
						}
						
						Thread.Sleep(100);
						Rs232.ClosePort();
					}
				}
			}
			
			comPort = 0;
			
			return false;
		}
		#endregion
		
	}
}
