using System;
using System.Windows.Forms;

namespace RgbOneUp
{
	/// <summary>
	/// Opens the main window unless another copy of RgbOneUp is already running.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		static void Main()
		{
			if (new PreviousInstance().IsRunning) {
				MessageBox.Show("RgbOneUp is already running.", "RgbOneUp");
				return;
			}
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}
	}
}
