using System;
using System.Text;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// CharEncoder processes a string and replaces the reserved characters
	/// '&amp;', '=' and '\' with a backslash followed by their four-digit
	/// hex representation.
	/// </summary>
	class CharEncoder
	{
		/// <summary>
		/// '=' becomes "\003d". A null string is not accepted.
		/// </summary>
		public static String EncodeSpecialCharacters(String s)
		{
			StringBuilder sb = new StringBuilder();
	        for (int q = 0; q < s.Length; ++q)
			{
				char c = s[q];
				switch (c)
				{
					case '&':
					case '=':
					case '\\':
						int ic = c;
						sb.Append('\\' + ic.ToString("x4"));
						break;
					default:
						sb.Append(c);
						break;
				}
			}
	        return sb.ToString();
	    }

	}
}
