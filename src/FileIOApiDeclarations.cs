using System.Runtime.InteropServices;

namespace HID_Test_Application
{
	/// <summary>
	/// kernel32.dll file declarations
	/// </summary>
	internal sealed class FileIOApiDeclarations
	{
		public const uint GENERIC_READ = 0x80000000;
		public const uint GENERIC_WRITE = 0x40000000;
		public const int FILE_SHARE_READ = 0x1;
		public const int FILE_SHARE_WRITE = 0x2;
		public const int FILE_FLAG_OVERLAPPED = 0x40000000;

		[StructLayout(LayoutKind.Sequential)]
		public struct SECURITY_ATTRIBUTES
		{
			public int nLength;
			public int lpSecurityDescriptor;
			public int bInheritHandle;
		}

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		public static extern int CreateFile(string lpFileName, uint dwDesiredAccess, int dwShareMode, ref SECURITY_ATTRIBUTES lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile);

		[DllImport("kernel32.dll")]
		public static extern int CloseHandle(int hObject);
	}
}
