/*
 * Reports whether another process with this process's name is running.
 */
using System.Diagnostics;

namespace RgbOneUp
{
	class PreviousInstance
	{
		private bool _running;
		
		public bool IsRunning
		{
			get
			{
				return _running;
			}
		}
		
		public PreviousInstance()
		{
			// The count includes this process, so more than one means another.
			if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1) 
			{
				_running = true;
			}
			else
			{
				_running = false;
			}
		}
	}
}
