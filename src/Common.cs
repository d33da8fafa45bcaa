using System;
using System.Windows.Forms;

namespace HID_Test_Application
{
	/// <summary>
	/// Writes results and errors to the main window's results box.
	/// </summary>
	internal static class Common
	{
		// Results box of the main form
		public static TextBox ResultBox;

		/// <summary>
		/// Starts a new line with the text
		/// </summary>
		public static void DisplayResultNextLine(string text)
		{
			if (ResultBox.TextLength > 0)
				ResultBox.AppendText(Environment.NewLine);
			ResultBox.AppendText(text);
		}

		/// <summary>
		/// Adds the text to the current line
		/// </summary>
		public static void DisplayResultSameLine(string text)
		{
			ResultBox.AppendText(text);
		}

		/// <summary>
		/// Shows the module name and the exception's message, so the program goes on
		/// </summary>
		public static void HandleException(string moduleName, Exception e)
		{
			DisplayResultNextLine(moduleName + ": " + e.Message);
		}
	}
}
