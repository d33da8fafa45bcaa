using System;
using System.Windows.Forms;

namespace HID_Test_Application
{
	internal static class Program
	{
		/// <summary>
		/// Runs the main form
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}
	}
}
