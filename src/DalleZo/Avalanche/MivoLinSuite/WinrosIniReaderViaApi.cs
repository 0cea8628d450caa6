/*
 * Reads a key from the winros section of winros.ini into a 512-byte buffer through
 * API.GetPrivateProfileString. It then decodes the whole buffer as UTF-8 and strips NUL characters
 * and surrounding whitespace.
 */
using System;
using System.Text;
 
namespace DalleZo.Avalanche.MivoLinSuite
{
    class WinrosIniReader
    {
        private static string Read(string key)
        {
            byte[] buffer = new byte[512];
            API.GetPrivateProfileString("winros", key, "", buffer, buffer.Length, "winros.ini");
            string result = System.Text.Encoding.UTF8.GetString(buffer);
            result = result.Replace("\0", "").Trim(); //remove `\0`from end of the string
            return result;
        }

    }
}
