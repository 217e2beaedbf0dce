using System;

using System.Runtime.InteropServices;

using System.Text;

// 获取计算机硬件基本信息并进行加密
namespace Com.Rise.Cryptography
{
	/// <summary>
	/// 获取计算机硬件基本信息并进行加密
	/// </summary>
	public class HdwIDUtils
	{
		// kernel32.dll GetVolumeInformation声明解析
		/*
		BOOL GetVolumeInformation(
			LPCTSTR lpRootPathName, // volume root directory
			LPTSTR lpVolumeNameBuffer, // volume name buffer
			DWORD nVolumeNameSize, // length of volume name buffer
			LPDWORD lpVolumeSerialNumber, // volume serial number
			LPDWORD lpMaximumComponentLength, // maximum file name length
			LPDWORD lpFileSystemFlags, // file system flags
			LPTSTR lpFileSystemNameBuffer, // file system name buffer
			DWORD nFileSystemNameSize // length of file system name buffer
		);
		*/
		[DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
		private static extern long DLL_K32_GetVolumeInformation(string PathName,
			StringBuilder VolumeNameBuffer, uint VolumeNameSize,
			ref uint VolumeSerialNumber, ref uint MaximumComponentLength,
			ref uint FileSystemFlags, StringBuilder FileSystemNameBuffer,
			uint FileSystemNameSize);

		// kernel32.dll GetComputerName声明解析
		/*
		BOOL GetComputerName(
			LPTSTR lpBuffer, // computer name buffer
			LPDWORD lpnSize // size of computer name buffer
		);
		*/
		[DllImport("kernel32.dll", EntryPoint = "GetComputerNameW")]
		private static extern bool DLL_K32_GetComputerNameW(
			[Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpBuffer,
			ref int lpnSize);

		/// <summary>
		/// 获取硬盘的卷ID之类的东东。。。我搞不懂各种概念，这样的函数命名估计不恰当。。
		/// </summary>
		/// <param name="strDriveLetter">使用硬盘卷码，如C,D,E,F..，不含冒号:</param>
		/// <returns>返回一个失量字符串</returns>
		public static string GetHDDVolID(string strDriveLetter)
		{
			uint vsn = 0;
			uint mcl = 0;
			StringBuilder sb1 = new StringBuilder(256);
			uint lfs = 0;
			StringBuilder sb2 = new StringBuilder(256);

			// Turns a bare letter into the root path form the API takes: "C" becomes "C:\".
			strDriveLetter += ":\\";
			// The return value is not checked, so on failure vsn stays 0 and "0" is returned.
			DLL_K32_GetVolumeInformation(strDriveLetter, sb1, (uint) sb1.Capacity, ref vsn, ref mcl, ref lfs, sb2, (uint) sb2.Capacity);
			// The 32-bit serial is written in decimal, not hex.
			return Convert.ToString(vsn);
		}

		/// <summary>
		/// 获取计算机系统(SYS目录)所在的硬盘卷ID，ID为十进制字符串
		/// </summary>
		/// <returns>失量字符串</returns>
		public static string GetHDDSysVolID()
		{
			// The first character of the system directory is its drive letter.
			return HdwIDUtils.GetHDDVolID(Environment.SystemDirectory.Substring(0, 1));
		}

		/// <summary>
		/// 获取NT/W2K/XP中的计算机名。9X出现错误。。
		/// </summary>
		/// <returns>返回NT的NETBIOS名称，如果操作系统是9X则返回定义的常量值</returns>
		public static String GetCompName()
		{
			if(Environment.OSVersion.Platform == PlatformID.Win32NT) {
				int MAX_LENGTH = 50;
				StringBuilder lpBuffer = new StringBuilder(MAX_LENGTH);
				int lpnSize = lpBuffer.MaxCapacity;
				DLL_K32_GetComputerNameW(lpBuffer, ref lpnSize);
				return lpBuffer.ToString();
			}
			// On non-NT platforms a fixed string is used, so there the code varies only with the
			// volume ID.
			return "SDKJijl46D";
		}

		/// <summary>
		/// 活的硬件组合信息哈希代码，目前是取硬盘ID和计算机名，为10个Byte
		/// </summary>
		public static byte[] GetHwdCode()
		{
			UTF8Encoding encoding = new UTF8Encoding();
			// Only the first 10 bytes of each input affect the result. A 5-byte volume ID such as
			// "12345" changes bytes 0 to 4 only, and the rest keep what the computer name gives
			// them.
			byte[] result = new byte[10];

			// XOR is order-independent, so swapping these two calls gives the same code.
			GetMerged(result, encoding.GetBytes(GetHDDSysVolID()));
			GetMerged(result, encoding.GetBytes(GetCompName()));

			return result;
		}

		/// <summary>
		/// 返回字符串形式
		/// </summary>
		public static string GetHwdCodeToHex()
		{
			return CrUtils.BytesToHexStr( GetHwdCode() );
		}

		// 简单地把两个byte[]混合到一个byte[]中
		private static void GetMerged(byte[] s1, byte[] s2)
		{
			// Bytes of s2 past s1's length are ignored, and s1 bytes past s2's length are left
			// unchanged.
			for(int i=0; i<s1.Length; i++) {
				if(i < s2.Length) {
					s1[i] ^= s2[i];
				}
			}
		}
	} // HdwIDUtils
} // namespace Com.Rise.Cryptography
