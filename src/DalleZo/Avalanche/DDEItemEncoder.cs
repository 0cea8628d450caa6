using System;
using System.Globalization;
using System.Text;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// Turns a value link into a DDE item name that a spreadsheet formula can hold between single
	/// quotes, and back. The quote, the percent sign and control characters are written as '%'
	/// followed by two hex digits; every other character stays as it is.
	/// </summary>
	public class DDEItemEncoder
	{
		private const char ESCAPE = '%';

		public static string Encode(string item)
		{
			if (item == null)
				return null;
			StringBuilder result = new StringBuilder(item.Length);
			foreach (char c in item)
			{
				if (c == '\'' || c == ESCAPE || c < ' ')
				{
					result.Append(ESCAPE);
					result.Append(((int)c).ToString("X2"));
				}
				else
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// A '%' not followed by two hex digits is kept as it is.
		/// </summary>
		public static string Decode(string item)
		{
			if (item == null)
				return null;
			StringBuilder result = new StringBuilder(item.Length);
			for (int i = 0; i < item.Length; i++)
			{
				int code;
				if (item[i] == ESCAPE && i + 2 < item.Length &&
					int.TryParse(item.Substring(i + 1, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
				{
					result.Append((char)code);
					i += 2;
				}
				else
				{
					result.Append(item[i]);
				}
			}
			return result.ToString();
		}
	}
}
