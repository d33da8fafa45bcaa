using System;
using System.Reflection;
using System.Windows.Forms;
using HID_Test_Application;
using Xunit;

namespace HIDTestApplication.Tests
{
	/// <summary>
	/// The jobs through the main form, on the stand-in device
	/// </summary>
	public class MainFormTests
	{
		private const string Found = "Searching the Device ...\nDevice is found. PartNo = 2010, Version = 1.02 Revision = 3";

		private static MainForm Find(string vendorID, string productID)
		{
			MainForm form = new MainForm();
			form.Show();
			form.VendorIDBox.Text = vendorID;
			form.ProductIDBox.Text = productID;
			form.FindButton.PerformClick();
			return form;
		}

		private static string LastLine(MainForm form)
		{
			string[] lines = form.ResultBox.Lines;
			return lines[lines.Length - 1];
		}

		[Fact]
		public void FindDevice_ShowsDeviceInfo()
		{
			Assert.Equal(Found, Find("1234", "5678").ResultBox.Text);
		}

		[Fact]
		public void FindDevice_NotFound_WithoutFeatureReportsOrOtherID()
		{
			Assert.Equal("Searching the Device ...\nDevice is not found.", Find("1234", "0001").ResultBox.Text);
			Assert.Equal("Searching the Device ...\nDevice is not found.", Find("1234", "9999").ResultBox.Text);
		}

		[Fact]
		public void WriteThenRead_AcrossBlockBoundary()
		{
			MainForm form = Find("1234", "5678");
			form.AddressBox.Text = "F8";
			form.DataBox.Text = "01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F 10 11";
			form.WriteButton.PerformClick();
			Assert.Equal("Write Completed.", LastLine(form));

			form.AddressBox.Text = "F6";
			form.LengthBox.Text = "20";
			form.ReadButton.PerformClick();
			Assert.Equal("FF FF 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F 10 11 FF", LastLine(form));

			// The device's handle is closed when another is searched for: the read fails
			form.ProductIDBox.Text = "9999";
			form.FindButton.PerformClick();
			form.ReadButton.PerformClick();
			Assert.Equal("Read failed.", LastLine(form));
		}

		[Fact]
		public void Errors_ShowInResults()
		{
			MainForm form = Find("XYZ", "5678");
			Assert.StartsWith("MainForm:Void FindButton_Click", LastLine(form));

			// Read before any device is found
			form.AddressBox.Text = "0";
			form.LengthBox.Text = "4";
			form.ReadButton.PerformClick();
			Assert.StartsWith("MainForm:Void ReadButton_Click", LastLine(form));

			form.DataBox.Text = "0G";
			form.WriteButton.PerformClick();
			Assert.StartsWith("MainForm:Void WriteButton_Click", LastLine(form));
		}

		[Fact]
		public void DeviceNotifications_RegisteredAfterFindDevice()
		{
			IntPtr handle = IntPtr.Zero;
			MainForm form = new MainForm();
			Assert.False(form.Commander.RegisterForDeviceNotifications(form.Handle, ref handle));

			Assert.NotEqual(IntPtr.Zero, Find("1234", "5678").DeviceNotificationHandle);
		}

		[Fact]
		public void DeviceRemoval_SearchesAgain()
		{
			MainForm form = Find("1234", "5678");
			object[] args = { Message.Create(form.Handle, DeviceManagementApiDeclarations.WM_DEVICECHANGE, (IntPtr)DeviceManagementApiDeclarations.DBT_DEVICEREMOVECOMPLETE, IntPtr.Zero) };
			typeof(MainForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
			Assert.Equal(Found + "\n" + Found, form.ResultBox.Text);
		}
	}
}
