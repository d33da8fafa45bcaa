using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

namespace HID_Test_Application
{
	/// <summary>
	/// Drives the flash programming protocol. Each command is one 8-byte message sent as a feature
	/// report, and the reply is polled back as a feature report. Command and response state live in
	/// fields, so one instance must not run two commands at once.
	/// </summary>
	internal class Commander
	{
		#region Structure Definitions

		// HIDCommands
		public const byte CMD_MIN = 0x80;
		public const byte CMD_GET_DEVICE_INFO = CMD_MIN + 0x01;
		public const byte CMD_FLASH_BLOCK_OPERATION = CMD_MIN + 0x02;
		public const byte CMD_SET_GET_TEMPBUF_WRITE_ADDRESS = CMD_MIN + 0x03;
		public const byte CMD_TEMPBUF_SEQUENTIAL_WRITE = CMD_MIN + 0x04;
		public const byte CMD_TEMPBUF_SEQUENTIAL_READ = CMD_MIN + 0x05;

		// HIDResponseError
		public const byte ERR_OK = 0x00;
		public const byte ERR_INVALID_ADDRESS = 0x01;
		public const byte ERR_WRONG_PASSWORD = 0x02;
		public const byte ERR_INVALID_PARAMETER = 0x03;
		public const byte ERR_WRITE_ERROR = 0x04;
		public const byte ERR_READ_ERROR = 0x05;
		public const byte ERR_UNKNOWN_COMMAND = 0x06;

		public const byte ERR_TIMEOUT = 0x30;

		// Packet Length
		private const int MAX_PACKET_LENGTH = 8;

		// Response Timeout (ms)
		private const int MAX_RESPONSE_TIME = 2000;

		// Block Size
		private const int BLOCK_SIZE_UNIT = 8;

		// HID Access Mode
		private bool _ExclusiveAccess;

		private int _HIDHandle;
		private string HIDUsage;

		// Device Detect
		public bool DeviceDetected;

		private string _MyDevicePathName;
		private int _ReadHandle;
		private int _WriteHandle;
		private byte ReportID = 0;

		Hid _MyHID = new Hid();
		DeviceManagement _MyDeviceManagement = new DeviceManagement();

		#region Parameter from device
		private string[] DevicePathName = new string[128];
		private int MaxDataLen;
		private IntPtr _DeviceNotificationHandle;
		private Guid HidGuid;
		#endregion

		#region Parameter
		#region DEVICE INFO

		#endregion
		#endregion

		#region Large Buffer
		private byte[] MessageBuffer;
		private byte[] ResponseBuffer;
		#endregion

		#region Parameters for Command 0x01
		private byte ErrorCode;
		private ushort WriteAddress;
		private byte ReadLength;
		private byte[] ReadData = new byte[MAX_PACKET_LENGTH];
		private ushort BlockSize;

		#endregion

		#region Parameters for Command 0x05
		private byte BlockID;
		#endregion

		#region Parameters for Command 0x00
		private ushort PartNumber;
		private byte Version;
		private byte Revision;
		#endregion

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public Commander()
		{
			/// Initializes a large buffer
			MessageBuffer = new byte[MAX_PACKET_LENGTH];
			ResponseBuffer = new byte[MAX_PACKET_LENGTH];
		}

		#region Service Commands

		/// <summary>
		/// Read FlexMatrix Flash from specified address
		/// </summary>
		/// <returns> true: Complete, false: Error </returns>
		public bool Read(ushort startAddr, ushort length, byte[] buffer, ushort index)
		{
			byte currentBlockID, blockOffset;
			byte readLength;

			// endAddr is 16-bit. If startAddr + length exceeds 0xFFFF it wraps, and the loop may
			// not run at all.
			ushort endAddr = (ushort)(startAddr + length);

			Common.DisplayResultNextLine("Read");

			// GetInfo is sent first so BlockSize is known before it is used as a divisor below. A
			// zero BlockSize here would throw on the division.
			CmdFlashBlockOperation(0x00, FlashOperation.GetInfo);
			while (startAddr < endAddr)
			{
				// Get Block ID
				currentBlockID = (byte)(startAddr / BlockSize);
				// Read Block
				if (!CmdFlashBlockOperation(currentBlockID, FlashOperation.Read)) return false;

				// blockOffset is a byte, so offsets are only correct for block sizes up to 256.
				blockOffset = (byte)(startAddr % BlockSize);
				bool isLastPartialTempBuf = false;
				while (!isLastPartialTempBuf)
				{
					// One byte of each reply is taken by the status, so a read carries at most
					// MaxDataLen - 1 bytes. For example, a 9-byte report gives MaxDataLen 8, so 7
					// bytes per read.
					if (BlockSize - blockOffset > MaxDataLen - 1)
						readLength = (byte)(MaxDataLen - 1);
					else
					{
						readLength = (byte)(BlockSize - blockOffset);
						isLastPartialTempBuf = true;
					}

					if (startAddr + readLength > endAddr)
					{
						readLength = (byte)(endAddr - startAddr);
						isLastPartialTempBuf = true;
					}

					// Read Data from TempBuf
					if (!CmdTempBufSequentialRead(blockOffset, readLength)) return false;

					for (int i = 0; i < readLength; i++)
						buffer[index + i] = ReadData[i];

					// Update Pointer
					blockOffset += readLength;
					index += readLength;
					startAddr += readLength;
				}

				Common.DisplayResultSameLine(".");
			}

			Common.DisplayResultNextLine("Read Completed.");
			return true;
		}

		/// <summary>
		/// Write FlexMatrix Flash from specified address
		/// </summary>
		/// <returns> true: Complete, false: Error </returns>
		public bool Write(ushort startAddr, ushort length, byte[] buffer, ushort index)
		{
			byte currentBlockID, blockOffset;
			byte writeLength = 5;

			ushort endAddr = (ushort)(startAddr + length);

			Common.DisplayResultNextLine("Write");

			CmdFlashBlockOperation(0x00, FlashOperation.GetInfo);
			while (startAddr < endAddr)
			{
				// Get Block ID
				currentBlockID = (byte)(startAddr / BlockSize);
				// Read Block
				if (!CmdFlashBlockOperation(currentBlockID, FlashOperation.Read)) return false;

				// Set Base Address of TempBuf
				blockOffset = (byte)(startAddr % BlockSize);
				CmdSetTempBufWriteAddr(blockOffset);

				bool isLastPartialTempBuf = false;
				while (!isLastPartialTempBuf)
				{
					// A write message spends byte 0 on the command and byte 1 on the length, so at
					// most MaxDataLen - 2 bytes fit. With MaxDataLen 8 that is 6 bytes per write.
					if (BlockSize - blockOffset > MaxDataLen - 2)
						writeLength = (byte)(MaxDataLen - 2);
					else
					{
						writeLength = (byte)(BlockSize - blockOffset);
						isLastPartialTempBuf = true;
					}

					if (startAddr + writeLength > endAddr)
					{
						writeLength = (byte)(endAddr - startAddr);
						isLastPartialTempBuf = true;
					}

					// Write Data to TempBuf
					CmdTempBufSequentialWrite(writeLength, buffer, index);

					// Update Pointer
					blockOffset += writeLength;

					// The device echoes its temp buffer write pointer. It must equal the local
					// offset after each chunk, or the block would be flushed with misplaced data,
					// so the write stops.
					if (WriteAddress != blockOffset) return false;

					index += writeLength;
					startAddr += writeLength;
				}

				// Write TempBuf to Flex FLASH Block
				if (!CmdFlashBlockOperation(currentBlockID, FlashOperation.Write)) return false;

				Common.DisplayResultSameLine(".");
			}

			Common.DisplayResultNextLine("Write Completed.");
			return true;
		}

		#endregion

		#region Commands
		/// Command 0x81
		/// Device Information Read
		public bool CmdGetDeviceInfo()
		{
			// command byte
			MessageBuffer[0] = CMD_GET_DEVICE_INFO;

			// No sub command
			bool RetVal = Execute();

			if (RetVal)
			{
				Version = ResponseBuffer[3];
				Revision = ResponseBuffer[4];
				// The part number arrives low byte first. Bytes 0x34, 0x12 give 0x1234.
				PartNumber = (ushort)(ResponseBuffer[2] * 0x100 + ResponseBuffer[1]);
			}

			return RetVal;
		}

		/// Command 0x82
		/// Flash Block Operation
		public bool CmdFlashBlockOperation(byte blockID, FlashOperation operation)
		{
			// command byte
			MessageBuffer[0] = CMD_FLASH_BLOCK_OPERATION;

			// password
			MessageBuffer[1] = (byte)'S';

			// password
			MessageBuffer[2] = (byte)'k';

			// block
			MessageBuffer[3] = blockID;

			// page
			MessageBuffer[4] = 0x00;

			// operation
			MessageBuffer[5] = (byte)operation;

			bool retVal = Execute();

			if (retVal)
				BlockSize = (ushort)(ResponseBuffer[1] * BLOCK_SIZE_UNIT);

			return retVal;
		}

		public bool CmdSetTempBufWriteAddr(byte writeAddress)
		{
			// command byte
			MessageBuffer[0] = CMD_SET_GET_TEMPBUF_WRITE_ADDRESS;

			// write address
			MessageBuffer[1] = writeAddress;

			MessageBuffer[2] = 0x00;

			bool retVal = Execute();

			if (retVal)
				WriteAddress = ResponseBuffer[1];

			return retVal;
		}

		public bool CmdTempBufSequentialWrite(byte length, byte[] buffer, ushort index)
		{

			// Byte 0
			// command byte
			MessageBuffer[0] = CMD_TEMPBUF_SEQUENTIAL_WRITE;

			// Byte 1
			// write length
			MessageBuffer[1] = length;

			// The caller must provide at least length bytes from index onward in buffer.
			for (int i = 0; i < length; i++)
				MessageBuffer[2 + i] = buffer[index + i];

			bool retVal = Execute();

			if (retVal)
				WriteAddress = ResponseBuffer[1];

			return retVal;
		}

		public bool CmdTempBufSequentialRead(byte readAddress, byte length)
		{
			// Byte 0
			// command byte
			MessageBuffer[0] = CMD_TEMPBUF_SEQUENTIAL_READ;

			// Byte 1
			// read length
			MessageBuffer[1] = length;

			// Byte 2
			// read address
			MessageBuffer[2] = readAddress;

			bool retVal = Execute();

			if (retVal)
				for (int i = 0; i < length; i++)
					ReadData[i] = ResponseBuffer[1 + i];

			return retVal;
		}

		#endregion

		/// <summary>
		/// FlexMatrix HID Command Execute (8Byte Base)
		/// </summary>
		public bool Execute()
		{
			byte[] inFeatureReport;
			byte[] outFeatureReport;
			bool success = false;

			try
			{
				DateTime t1, t2;

				ErrorCode = Commander.ERR_OK;

				// GUI config error?
				if (_MyHID.Capabilities.FeatureReportByteLength <= 0)
				{
					return false;
				}

				// Out
				Hid.OutFeatureReport OutReport = new Hid.OutFeatureReport();
				outFeatureReport = new byte[_MyHID.Capabilities.FeatureReportByteLength];
				inFeatureReport = new byte[_MyHID.Capabilities.FeatureReportByteLength];

				// Format outFeatureReport
				outFeatureReport[0] = ReportID;
				// Feature report layout is the report ID, then the message shifted by one. For
				// example, a 9-byte report carries ReportID followed by MessageBuffer[0..7].
				for (int i = 1; i < outFeatureReport.Length; i++)
				{
					outFeatureReport[i] = MessageBuffer[i - 1];
				}

				success = OutReport.Write(outFeatureReport, _HIDHandle);

				if (!success)
				{
					return false;
				}

				// Flash Block Write (0x82, Write) requires a 50ms wait
				if (MessageBuffer[0] == CMD_FLASH_BLOCK_OPERATION && MessageBuffer[5] == (byte)FlashOperation.Write)
				{
					t1 = DateTime.Now;
					do
					{
						t2 = DateTime.Now;
					} while ((t2 - t1).TotalMilliseconds < 50);
				}

				// HID Rsponse wait
				t1 = DateTime.Now;

				Hid.InFeatureReport InReport = new Hid.InFeatureReport();
				ResponseBuffer[0] = CMD_MIN;
				// ResponseBuffer[0] is preset to CMD_MIN so the poll runs at least once. A reply
				// whose first byte is below 0x80 ends the wait. Otherwise polling goes on until
				// MAX_RESPONSE_TIME (2000 ms) has passed.
				while (ResponseBuffer[0] >= CMD_MIN && (DateTime.Now - t1).TotalMilliseconds < MAX_RESPONSE_TIME)
				{
					InReport.Read(_ReadHandle, _HIDHandle, _WriteHandle, ref DeviceDetected, ref inFeatureReport, ref  success);

					if (success)
					{
						for (int i = 1; i < inFeatureReport.Length; i++)
							ResponseBuffer[i - 1] = inFeatureReport[i];

						// Byte 1 is stored as the error code for every reply. For data replies
						// this byte is also the first data byte, so ErrorCode is only meaningful
						// for status-style replies.
						this.ErrorCode = ResponseBuffer[1];
					}
				}

				// Still at 0x80 or above means no reply came in time, which is reported as
				// ERR_TIMEOUT.
				if (ResponseBuffer[0] >= CMD_MIN)
				{
					this.ErrorCode = Commander.ERR_TIMEOUT;
					return false;
				}

				return true;
			}
			catch (Exception ex)
			{
				Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
				return false;
			}
		}

		/// <summary>
		/// Device Search Method with CreateFile()
		/// </summary>
		/// <returns>true : found, false : notfound</returns>
		public bool FindDevice(Device[] DeviceList)
		{
			bool success = false;

			bool deviceFound = false;
			string[] devicePathName = new string[128];

			Guid hidGuid = Guid.Empty;
			int memberIndex = 0, result = 0;
			FileIOApiDeclarations.SECURITY_ATTRIBUTES secAttributes = default(FileIOApiDeclarations.SECURITY_ATTRIBUTES);

			Common.DisplayResultNextLine("Searching the Device ...");

			try
			{
				// Clear Device Detected Flag
				DeviceDetected = false;

				// Local Values
				secAttributes.lpSecurityDescriptor = 0;
				secAttributes.bInheritHandle = Convert.ToInt32(true);
				secAttributes.nLength = Marshal.SizeOf(secAttributes);

				// HID Guid
				HidApiDeclarations.HidD_GetHidGuid(ref hidGuid);
				HidGuid = hidGuid;

				// find HID device from GUID
				deviceFound = _MyDeviceManagement.FindDeviceFromGuid(hidGuid, ref devicePathName);

				if (deviceFound == true)
				{
					memberIndex = 0;
					do
					{
						// Access 0 opens the device only to query attributes and capabilities,
						// without read or write rights.
						_HIDHandle = FileIOApiDeclarations.CreateFile(devicePathName[memberIndex], 0, FileIOApiDeclarations.FILE_SHARE_READ | FileIOApiDeclarations.FILE_SHARE_WRITE, ref secAttributes, 3, 0, 0);
						deviceFound = !(_HIDHandle == -1);

						if (deviceFound)
						{
							// Configure device information
							_MyHID.DeviceAttributes.Size = Marshal.SizeOf(_MyHID.DeviceAttributes);
							_MyHID.Capabilities = _MyHID.GetDeviceCapabilities(_HIDHandle);
							result = HidApiDeclarations.HidD_GetAttributes(_HIDHandle, ref _MyHID.DeviceAttributes);

							// Check Device Attribute
							deviceFound = (result != 0);

							if (deviceFound)
							{
								// Check Device Capabilities
								foreach (Device device in DeviceList)
								{
									// A match needs both the vendor and product ID of a list entry
									// plus a nonzero feature report length. Without that length,
									// Execute cannot send anything.
									deviceFound = ((_MyHID.DeviceAttributes.VendorID == device.VendorID)
													&& (_MyHID.DeviceAttributes.ProductID == device.ProductID)
													&& (_MyHID.Capabilities.FeatureReportByteLength > 0));

									if (deviceFound)
									{
										//Device Found
										DeviceDetected = deviceFound;
										break;
									}
								}

								if (DeviceDetected)
								{
									// Found => Check MaxDataLen
									MaxDataLen = _MyHID.Capabilities.FeatureReportByteLength - 1;
									_MyDevicePathName = devicePathName[memberIndex];
								}
								else
								{
									// Not found => Close HIDHandle
									DeviceDetected = false;
									// Handles of non-matching devices are closed so only the
									// chosen device stays open.
									result = FileIOApiDeclarations.CloseHandle(_HIDHandle);
								}
							}
							else
							{
								DeviceDetected = false;
								result = FileIOApiDeclarations.CloseHandle(_HIDHandle);
							}
						}

						memberIndex = memberIndex + 1;

						// Do Loop
					} while (!((DeviceDetected | (memberIndex == devicePathName.Length))));
				}

				if (DeviceDetected)
				{
					// API function: 'CreateFile

					// Purpose:      Retrieves a handle to the device.
					// Accepts:      A device path name returned by SetupDiGetDeviceInterfaceDetail
					//               The type of access requested (read/write).
					//              FILE_SHARE attributes to allow other processes to access the device while this handle is open.
					//               A Security structure or IntPtr.Zero. 
					//               A creation disposition value. Use OPEN_EXISTING for devices.
					//               Flags and attributes for files. Not used for devices.
					//               Handle to a template file. Not used.

					// Returns:      A handle that enables reading from and writing to the device.

					_ReadHandle = FileIOApiDeclarations.CreateFile(_MyDevicePathName, FileIOApiDeclarations.GENERIC_READ, FileIOApiDeclarations.FILE_SHARE_READ | FileIOApiDeclarations.FILE_SHARE_WRITE, ref secAttributes, 3, FileIOApiDeclarations.FILE_FLAG_OVERLAPPED, 0);
					deviceFound = !(_ReadHandle == -1);

					if (!deviceFound)
					{
						// The device is really present.
						// CreateFile() will fail if the device is already in use by another application.

						_ExclusiveAccess = true;
					}
					else
					{
						// Now obtain a write handle, as well.
						_WriteHandle = FileIOApiDeclarations.CreateFile(_MyDevicePathName, FileIOApiDeclarations.GENERIC_WRITE, FileIOApiDeclarations.FILE_SHARE_READ | FileIOApiDeclarations.FILE_SHARE_WRITE, ref secAttributes, 3, 0, 0);
					}

					// Flush any waiting reports in the input buffer.
					_MyHID.FlushQueue(_ReadHandle);
				}
			}
			catch (Exception ex)
			{
				Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
			}

			if (DeviceDetected)
			{
				// A device is only counted as detected when it also answers the info command.
				// Otherwise DeviceDetected is cleared.
				success = CmdGetDeviceInfo();
				if (success)
				{
					Common.DisplayResultNextLine("Device is found. " + DeviceInfoToString());
				}
				else
				{
					Common.DisplayResultNextLine("Device is found.");
					DeviceDetected = false;
					// The device doesn't answer, so its handles are closed
					FileIOApiDeclarations.CloseHandle(_HIDHandle);
					FileIOApiDeclarations.CloseHandle(_ReadHandle);
					FileIOApiDeclarations.CloseHandle(_WriteHandle);
				}
			}
			else Common.DisplayResultNextLine("Device is not found.");

			return DeviceDetected;
		}

		public bool RegisterForDeviceNotifications(IntPtr formHandle, ref IntPtr deviceNotificationHandle)
		{
			bool success = false;

			if (DeviceDetected)
			{
				success = _MyDeviceManagement.RegisterForDeviceNotifications(_MyDevicePathName, formHandle, HidGuid, ref deviceNotificationHandle);
			}

			return success;
		}

		public string DeviceInfoToString()
		{
			return "PartNo = " + this.PartNumber.ToString("X")
				+ ", Version = " + (Version / (float)100).ToString("F")
				+ " Revision = " + Revision.ToString("D");
		}
		#region Commander Definitions

		/// <summary>
		/// The numeric value is sent as byte 5 of the block operation command, so the order of
		/// these members must stay as it is.
		/// </summary>
		public enum FlashOperation
		{
			GetInfo = 0,
			Write,
			Read
		}


		#endregion
	}
}
