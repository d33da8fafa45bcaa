using System;
using System.Runtime.InteropServices;

namespace HID_Test_Application
{
	/// <summary>
	/// hid.dll declarations
	/// </summary>
	internal sealed class HidApiDeclarations
	{
		#region Structure Definitions

		[StructLayout(LayoutKind.Sequential)]
		public struct HIDD_ATTRIBUTES
		{
			public int Size;
			public ushort VendorID;
			public ushort ProductID;
			public ushort VersionNumber;
		}

		// 64 bytes; the members after FeatureReportByteLength are not used
		[StructLayout(LayoutKind.Sequential, Size = 64)]
		public struct HIDP_CAPS
		{
			public short Usage;
			public short UsagePage;
			public short InputReportByteLength;
			public short OutputReportByteLength;
			public short FeatureReportByteLength;
		}

		#endregion

		[DllImport("hid.dll")]
		public static extern void HidD_GetHidGuid(ref Guid HidGuid);

		[DllImport("hid.dll")]
		public static extern int HidD_GetAttributes(int HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);

		[DllImport("hid.dll")]
		public static extern int HidD_GetPreparsedData(int HidDeviceObject, ref IntPtr PreparsedData);

		[DllImport("hid.dll")]
		public static extern int HidP_GetCaps(IntPtr PreparsedData, ref HIDP_CAPS Capabilities);

		[DllImport("hid.dll")]
		public static extern int HidD_FreePreparsedData(IntPtr PreparsedData);

		[DllImport("hid.dll")]
		public static extern int HidD_FlushQueue(int HidDeviceObject);

		[DllImport("hid.dll")]
		public static extern int HidD_SetFeature(int HidDeviceObject, byte[] ReportBuffer, int ReportBufferLength);

		[DllImport("hid.dll")]
		public static extern int HidD_GetFeature(int HidDeviceObject, byte[] ReportBuffer, int ReportBufferLength);
	}
}
