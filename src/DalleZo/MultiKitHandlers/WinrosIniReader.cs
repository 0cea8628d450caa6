using System;
using System.Runtime.InteropServices;


namespace DalleZo.MultiKitHandlers
{
	/// <summary>
	/// Provides access to some settings in the winros.ini file
	/// </summary>
	internal class WinrosIniReader
	{
		// Import the Win32 GetPrivateProfileString method
		[DllImport("kernel32.dll", CharSet=CharSet.Ansi)]
		private static extern int GetPrivateProfileString(
			string lpAppName, string lpKeyName, string lpDefault,
			byte[] returnedString, int nSize, string lpFileName);


		// Return the file path (parameter "FilePath", section "[winros]")
		public static string FilePath
		{
			get
			{
				return Read("FilePath");
			}
		}


		// Reads any string from the winros.ini file
		public static string Read(string key)
		{
			// winros.ini is read through kernel32, which only Windows has; elsewhere there is no
			// such file, so every key is missing.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return "";
			// We must use a byte array because we must specify the encoding name.
			byte[] valueBytes = new byte[256];

			int size = GetPrivateProfileString("winros", key, "", valueBytes, valueBytes.Length, "winros.ini");
			// The unused tail of the buffer stays zero, so the NUL characters are stripped after
			// decoding.
			string valueString = System.Text.Encoding.UTF8.GetString(valueBytes);
			
			// Remove \0 characters
			return valueString.Replace("\0", "").Trim();
		}
	}
}
