using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace HID_Test_Application
{
	/// <summary>
	/// Main window: finds the device, reads and writes its flash, and shows the results
	/// </summary>
	internal class MainForm : Form
	{
		internal TextBox VendorIDBox, ProductIDBox, AddressBox, LengthBox, DataBox, ResultBox;
		internal Button FindButton, ReadButton, WriteButton;
		internal Commander Commander = new Commander();
		internal IntPtr DeviceNotificationHandle;
		private Device[] DeviceList;

		/// <summary>
		/// Builds the controls; Common writes to the results box
		/// </summary>
		public MainForm()
		{
			Text = "HID Test Application";
			ClientSize = new Size(560, 400);

			VendorIDBox = AddTextBox("Vendor ID", 10, 10, 60);
			ProductIDBox = AddTextBox("Product ID", 180, 10, 60);
			FindButton = AddButton("Find Device", 10, FindButton_Click);
			AddressBox = AddTextBox("Start address", 10, 40, 60);
			LengthBox = AddTextBox("Length", 180, 40, 60);
			ReadButton = AddButton("Read", 40, ReadButton_Click);
			DataBox = AddTextBox("Data", 10, 70, 340);
			WriteButton = AddButton("Write", 70, WriteButton_Click);

			ResultBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Location = new Point(10, 110), Size = new Size(540, 280) };
			Controls.Add(ResultBox);
			Common.ResultBox = ResultBox;
		}

		#region Layout

		private TextBox AddTextBox(string label, int x, int y, int width)
		{
			Controls.Add(new Label { Text = label, Location = new Point(x, y + 3), Size = new Size(80, 20) });
			TextBox box = new TextBox { Location = new Point(x + 80, y), Width = width };
			Controls.Add(box);
			return box;
		}

		private Button AddButton(string text, int y, EventHandler click)
		{
			Button button = new Button { Text = text, Location = new Point(440, y), Size = new Size(110, 24) };
			button.Click += click;
			Controls.Add(button);
			return button;
		}

		#endregion

		#region Handlers

		private void FindButton_Click(object sender, EventArgs e)
		{
			try
			{
				DeviceList = new Device[] { new Device { VendorID = Convert.ToUInt16(VendorIDBox.Text, 16), ProductID = Convert.ToUInt16(ProductIDBox.Text, 16) } };
				if (Commander.FindDevice(DeviceList))
					Commander.RegisterForDeviceNotifications(Handle, ref DeviceNotificationHandle);
			}
			catch (Exception ex)
			{
				Common.HandleException("MainForm:" + MethodBase.GetCurrentMethod(), ex);
			}
		}

		private void ReadButton_Click(object sender, EventArgs e)
		{
			try
			{
				byte[] buffer = new byte[Convert.ToUInt16(LengthBox.Text)];
				if (Commander.Read(Convert.ToUInt16(AddressBox.Text, 16), (ushort)buffer.Length, buffer, 0))
					Common.DisplayResultNextLine(BitConverter.ToString(buffer).Replace('-', ' '));
				else
					Common.DisplayResultNextLine("Read failed.");
			}
			catch (Exception ex)
			{
				Common.HandleException("MainForm:" + MethodBase.GetCurrentMethod(), ex);
			}
		}

		private void WriteButton_Click(object sender, EventArgs e)
		{
			try
			{
				string[] hex = DataBox.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				byte[] data = Array.ConvertAll(hex, s => Convert.ToByte(s, 16));
				if (!Commander.Write(Convert.ToUInt16(AddressBox.Text, 16), (ushort)data.Length, data, 0))
					Common.DisplayResultNextLine("Write failed.");
			}
			catch (Exception ex)
			{
				Common.HandleException("MainForm:" + MethodBase.GetCurrentMethod(), ex);
			}
		}

		/// <summary>
		/// On device arrival or removal, searches the device again
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == DeviceManagementApiDeclarations.WM_DEVICECHANGE
				&& (m.WParam.ToInt32() == DeviceManagementApiDeclarations.DBT_DEVICEARRIVAL || m.WParam.ToInt32() == DeviceManagementApiDeclarations.DBT_DEVICEREMOVECOMPLETE))
				Commander.FindDevice(DeviceList);

			base.WndProc(ref m);
		}

		#endregion
	}
}
