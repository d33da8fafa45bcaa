using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static HID_Test_Application.DeviceManagementApiDeclarations;

namespace HID_Test_Application
{
	/// <summary>
	/// Finds device interfaces and registers for their arrival and removal notices
	/// </summary>
	internal class DeviceManagement
	{
		/// <summary>
		/// Lists the device paths of the interface class
		/// </summary>
		/// <returns>true : one or more found</returns>
		public bool FindDeviceFromGuid(Guid myGuid, ref string[] devicePathName)
		{
			List<string> paths = new List<string>();
			SP_DEVICE_INTERFACE_DATA interfaceData = new SP_DEVICE_INTERFACE_DATA();
			interfaceData.cbSize = Marshal.SizeOf(interfaceData);
			IntPtr deviceInfoSet = SetupDiGetClassDevs(ref myGuid, IntPtr.Zero, IntPtr.Zero, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);

			for (int memberIndex = 0; SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref myGuid, memberIndex, ref interfaceData); memberIndex++)
			{
				// The first call gets the size of the detail data
				int bufferSize = 0;
				SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, IntPtr.Zero, 0, ref bufferSize, IntPtr.Zero);

				// Detail data: cbSize, then the path
				IntPtr detailData = Marshal.AllocHGlobal(bufferSize);
				Marshal.WriteInt32(detailData, (IntPtr.Size == 4) ? (4 + Marshal.SystemDefaultCharSize) : 8);
				if (SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, detailData, bufferSize, ref bufferSize, IntPtr.Zero))
					paths.Add(Marshal.PtrToStringAuto(new IntPtr(detailData.ToInt64() + 4)));
				Marshal.FreeHGlobal(detailData);
			}

			SetupDiDestroyDeviceInfoList(deviceInfoSet);
			devicePathName = paths.ToArray();
			return devicePathName.Length > 0;
		}

		/// <summary>
		/// Asks for WM_DEVICECHANGE messages to the form for devices of the interface class
		/// </summary>
		/// <returns>true : registered</returns>
		public bool RegisterForDeviceNotifications(string devicePathName, IntPtr formHandle, Guid classGuid, ref IntPtr deviceNotificationHandle)
		{
			DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE();
			int size = Marshal.SizeOf(filter);
			filter.dbcc_size = size;
			filter.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
			filter.dbcc_classguid = classGuid;

			IntPtr buffer = Marshal.AllocHGlobal(size);
			Marshal.StructureToPtr(filter, buffer, false);
			deviceNotificationHandle = RegisterDeviceNotification(formHandle, buffer, DEVICE_NOTIFY_WINDOW_HANDLE);
			Marshal.FreeHGlobal(buffer);

			return deviceNotificationHandle != IntPtr.Zero;
		}
	}
}
