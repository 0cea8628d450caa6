// Stand-in for the ExtendedWebBrowser library's IniReader: reads a value from an INI-style file
// such as an Internet shortcut (.url).
using System;
using System.IO;

namespace ExtendedWebBrowser
{
	public class IniReader
	{
		private readonly string myPath;

		public IniReader(string path)
		{
			myPath = path;
		}

		/// <summary>
		/// The value of key in [section], or an empty string when the file, section or key is
		/// missing. Names compare without regard to case.
		/// </summary>
		public string ReadValue(string section, string key)
		{
			if (!File.Exists(myPath))
				return "";
			bool inSection = false;
			foreach (string raw in File.ReadAllLines(myPath))
			{
				string line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					inSection = String.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
					continue;
				}
				int eq = line.IndexOf('=');
				if (inSection && eq > 0 && String.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
					return line.Substring(eq + 1).Trim();
			}
			return "";
		}
	}
}
