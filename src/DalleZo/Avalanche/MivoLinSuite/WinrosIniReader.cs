/*
 * Reads values from the winros section of winros.ini through the Win32 profile API; FilePath gives
 * the directory where SLExchangeManager looks for misc.tab.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DalleZo.Avalanche.MivoLinSuite
{
    class WinrosIniReader
    {

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileString
        (
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            byte[] returnedString,
            int nSize,
            string lpFileName
        );

        public static string FilePath {
            get {
                return Read("FilePath");
            }
        }

        public static string Read(string key) {
            // winros.ini is read through kernel32, which only Windows has; elsewhere there is no
            // such file, so every key is missing.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return "";
            // Values longer than 255 bytes are truncated. A missing key yields the empty default.
            // The NUL padding is stripped after the bytes are decoded as UTF-8.
            byte[] buffer = new byte[256];
            GetPrivateProfileString("winros", key, "", buffer, buffer.Length, "winros.ini");
            string stringVal = Encoding.UTF8.GetString(buffer);
            return stringVal.Replace("\0", "").Trim();
        }
    }
}
