/*
 * Builds a fixed window with three 0–255 level spinners, a driver checkbox and Find, Read and
 * Write buttons. Each button handler calls a static Interf_Serial method and turns its boolean
 * result into a status message. Read copies the returned levels into the spinners, and Write packs
 * the spinners into an RgbColor. The checkbox and Find both act on Interf_Serial's static Api and
 * ComPort, so they shape every later call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RgbOneUp
{
	/// <summary>
	/// The main window: the red, green and blue levels, the driver choice, and Find, Read and
	/// Write, each reporting in the status line.
	/// </summary>
	internal class MainForm : Form
	{
		private NumericUpDown red = new NumericUpDown();
		private NumericUpDown green = new NumericUpDown();
		private NumericUpDown blue = new NumericUpDown();
		private CheckBox useDll = new CheckBox();
		private Label status = new Label();

		public MainForm()
		{
			Text = "RgbOneUp";
			ClientSize = new Size(280, 190);
			AddLevel("Red", red, 10);
			AddLevel("Green", green, 40);
			AddLevel("Blue", blue, 70);

			useDll.Text = "Use rs232.dll";
			useDll.Bounds = new Rectangle(10, 100, 200, 24);
			useDll.CheckedChanged += delegate {
				// Unchecked selects API_DOTNET; the setting is static, so it applies to every call
				// that follows.
				Interf_Serial.Api = useDll.Checked ? Interf_Serial.API_WIN32 : Interf_Serial.API_DOTNET;
			};
			Controls.Add(useDll);

			AddButton("Find", 10, delegate {
				// ComPort is read after VerModel, so it names the port the search ended on, such
				// as COM5.
				status.Text = Interf_Serial.VerModel() ? "Controller found on COM" + Interf_Serial.ComPort
				                                       : "No controller found";
			});
			AddButton("Read", 100, delegate {
				RgbColor color = new RgbColor();
				if (Interf_Serial.GetRGB(color)) {
					red.Value = color.Red;
					green.Value = color.Green;
					blue.Value = color.Blue;
					status.Text = "Colour read";
				} else {
					status.Text = "Reading failed";
				}
			});
			AddButton("Write", 190, delegate {
				// The byte casts can't overflow: AddLevel caps each spinner at 255, and
				// NumericUpDown's minimum is 0 by default.
				RgbColor color = new RgbColor { Red = (byte)red.Value, Green = (byte)green.Value, Blue = (byte)blue.Value };
				status.Text = Interf_Serial.SetRGB(color) ? "Colour written" : "Writing failed";
			});

			status.Bounds = new Rectangle(10, 165, 260, 20);
			Controls.Add(status);
		}

		private void AddLevel(string name, NumericUpDown level, int top)
		{
			Controls.Add(new Label { Text = name, Bounds = new Rectangle(10, top + 2, 60, 20) });
			level.Maximum = 255;
			level.Bounds = new Rectangle(80, top, 80, 24);
			Controls.Add(level);
		}

		private void AddButton(string text, int left, EventHandler click)
		{
			Button button = new Button { Text = text, Bounds = new Rectangle(left, 130, 80, 28) };
			button.Click += click;
			Controls.Add(button);
		}
	}
}
