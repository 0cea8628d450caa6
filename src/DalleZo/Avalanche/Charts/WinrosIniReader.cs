using System;
using System.Text;
using System.Runtime.InteropServices;

namespace DalleZo.Avalanche.Charts
{
	public class WinrosIniReader
	{
      [DllImport("kernel32.dll", CharSet=CharSet.Ansi)]
      static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, byte[] returnedString, int nSize, string lpFileName);

      /// <summary>
      /// The folder of the data files (ExpChains.tab ...). Off Windows, where there is no winros.ini,
      /// it is the program's own folder, where the build puts them.
      /// </summary>
      public static string FilePath
      {
         get
         {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
               return AppDomain.CurrentDomain.BaseDirectory;
            return Read("FilePath");
         }
      }

      public static string Read(string key)
      {
         // winros.ini is read through kernel32, which only Windows has; elsewhere there is no
         // such file, so every key is missing.
         if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            return "";
         // Values longer than the 256-byte buffer are truncated.
         byte[] buffer = new byte[256];        
         GetPrivateProfileString("winros", key, "", buffer, buffer.Length, "winros.ini");
         // The buffer is decoded whole; the trailing NUL bytes are removed and the text is
         // trimmed.
         string entry = System.Text.Encoding.UTF8.GetString(buffer);
         return entry.Replace("\0", "").Trim();
      }
   }
}
