namespace HID_Test_Application
{
	/// <summary>
	/// An entry of the device list that Commander.FindDevice matches against.
	/// </summary>
	internal class Device
	{
		public ushort VendorID;
		public ushort ProductID;
	}
}
