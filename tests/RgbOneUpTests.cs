/*
 * Runs Interf_Serial and PreviousInstance against external rgb1up processes, each started with a
 * port number and model code and linked as a COM file in the working folder. Controller starts one
 * and waits for its ready line, and Stop kills it and deletes the link. Parallel runs are off
 * because the tests share Interf_Serial's static ComPort and Api.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RgbOneUp
{
	/// <summary>
	/// Runs the program's parts against controller stand-ins (stubs/rgb1up, found on PATH)
	/// linked as COM ports in the working folder.
	/// </summary>
	public class RgbOneUpTests
	{
		private static Process Start(string file, string arguments)
		{
			return Process.Start(new ProcessStartInfo(file, arguments) {
				UseShellExecute = false, RedirectStandardOutput = true });
		}

		/// <summary>
		/// Starts a controller stand-in on COM + port and waits until its port is linked.
		/// </summary>
		private static Process Controller(int port, string model)
		{
			Process controller = Start("rgb1up", port + " " + model);
			// The line's content is ignored; its arrival means the port link exists.
			controller.StandardOutput.ReadLine();
			return controller;
		}

		/// <summary>
		/// Kills the process and removes the link of the port it stood for, if any.
		/// </summary>
		private static void Stop(Process process, int port = -1)
		{
			process.Kill();
			process.WaitForExit();
			// Without a port the name is COM-1, and File.Delete does nothing when the file is
			// missing.
			File.Delete("COM" + port);
		}

		[Fact]
		public void VerModelPassesForeignModelAndStopsAtAcceptedOne()
		{
			// A search starting at 0 is expected to pass COM3's model 0x07 and stop on COM5.
			Process foreign = Controller(3, "0x07");
			Process accepted = Controller(5, "0x10");
			try {
				Interf_Serial.ComPort = 0;
				Assert.True(Interf_Serial.VerModel());
				Assert.Equal(5, Interf_Serial.ComPort);
			} finally {
				Stop(foreign, 3);
				Stop(accepted, 5);
			}
		}

		[Fact]
		public void VerModelWithoutControllerFailsAndStartsOverAtZero()
		{
			// A failed search is expected to reset ComPort to 0 from any start, here 7.
			Interf_Serial.ComPort = 7;
			Assert.False(Interf_Serial.VerModel());
			Assert.Equal(0, Interf_Serial.ComPort);
		}

		[Fact]
		public void SetRgbWritesLevelsThatGetRgbReadsBack()
		{
			Process controller = Controller(2, "0x08");
			try {
				Interf_Serial.ComPort = 0;
				Assert.True(Interf_Serial.SetRGB(new RgbColor { Red = 255, Green = 128, Blue = 1 }));
				RgbColor color = new RgbColor();
				Assert.True(Interf_Serial.GetRGB(color));
				// Readback is not exact: 255 comes back as 254 and 1 as 0, while 128 is kept.
				Assert.Equal(new byte[] { 254, 128, 0 }, new[] { color.Red, color.Green, color.Blue });
			} finally {
				Stop(controller, 2);
			}
		}

		[Fact]
		public void Win32DriverFindsAndWritesButDoesNotRead()
		{
			Process controller = Controller(4, "0x0B");
			try {
				Interf_Serial.ComPort = 0;
				Interf_Serial.Api = Interf_Serial.API_WIN32;
				Assert.True(Interf_Serial.VerModel());
				Assert.Equal(4, Interf_Serial.ComPort);
				Assert.True(Interf_Serial.SetRGB(new RgbColor { Red = 16, Green = 32, Blue = 64 }));
				RgbColor color = new RgbColor();
				Assert.False(Interf_Serial.GetRGB(color));
				Interf_Serial.Api = Interf_Serial.API_DOTNET;
				// Levels written through the WIN32 driver are read back unchanged through DOTNET.
				Assert.True(Interf_Serial.GetRGB(color));
				Assert.Equal(new byte[] { 16, 32, 64 }, new[] { color.Red, color.Green, color.Blue });
			} finally {
				// Api is static, so it is reset here even when an assertion fails.
				Interf_Serial.Api = Interf_Serial.API_DOTNET;
				Stop(controller, 4);
			}
		}

		[Fact]
		public void PreviousInstanceSeesOnlyAnotherProcessOfTheSameName()
		{
			Assert.False(new PreviousInstance().IsRunning);
			// Copying /bin/sleep under the test process's own name gives a second process with
			// that name, alive for 60 seconds unless killed.
			string copy = Path.Combine(Path.GetTempPath(), Process.GetCurrentProcess().ProcessName);
			File.Copy("/bin/sleep", copy, true);
			Process other = Start(copy, "60");
			try {
				Assert.True(new PreviousInstance().IsRunning);
			} finally {
				Stop(other);
			}
		}
	}
}
