namespace RgbOneUp
{
	/// <summary>
	/// Red, green and blue levels of the controller, 0 to 255 each.
	/// </summary>
	internal class RgbColor
	{
		public byte Red { get; set; }
		public byte Green { get; set; }
		public byte Blue { get; set; }
	}
}
