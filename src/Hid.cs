using System;

namespace HID_Test_Application
{
	/// <summary>
	/// HID device capabilities, attributes and feature reports
	/// </summary>
	internal class Hid
	{
		public HidApiDeclarations.HIDP_CAPS Capabilities;
		public HidApiDeclarations.HIDD_ATTRIBUTES DeviceAttributes;

		/// <summary>
		/// Reads the capabilities of the device; all zero when they can't be had
		/// </summary>
		public HidApiDeclarations.HIDP_CAPS GetDeviceCapabilities(int hidHandle)
		{
			IntPtr preparsedData = IntPtr.Zero;
			HidApiDeclarations.HIDP_CAPS capabilities = new HidApiDeclarations.HIDP_CAPS();

			if (HidApiDeclarations.HidD_GetPreparsedData(hidHandle, ref preparsedData) != 0)
			{
				HidApiDeclarations.HidP_GetCaps(preparsedData, ref capabilities);
				HidApiDeclarations.HidD_FreePreparsedData(preparsedData);
			}

			return capabilities;
		}

		/// <summary>
		/// Drops the waiting input reports
		/// </summary>
		public bool FlushQueue(int handle)
		{
			return HidApiDeclarations.HidD_FlushQueue(handle) != 0;
		}

		/// <summary>
		/// Feature report to the device
		/// </summary>
		internal class OutFeatureReport
		{
			public bool Write(byte[] report, int hidHandle)
			{
				return HidApiDeclarations.HidD_SetFeature(hidHandle, report, report.Length) != 0;
			}
		}

		/// <summary>
		/// Feature report from the device
		/// </summary>
		internal class InFeatureReport
		{
			public void Read(int readHandle, int hidHandle, int writeHandle, ref bool deviceDetected, ref byte[] report, ref bool success)
			{
				success = HidApiDeclarations.HidD_GetFeature(hidHandle, report, report.Length) != 0;
			}
		}
	}
}
