using System;
using System.Text;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// BytesToString allows for an easy conversion from an array of bytes to
	/// a well-formated UNIX od -c style string.
	/// </summary>
	class BytesToString
	{
		/// <summary>
		/// Each line has a six-digit offset, 16 hex bytes in groups of four, then the printable
		/// ASCII characters with everything else shown as '.'.
		/// </summary>
		public static String Format(byte[] bytes)
		{
			StringBuilder sb = new StringBuilder();
			for (int q = 0; q < bytes.Length; q += 16)
			{
				sb.Append(q.ToString("g06"));
				sb.Append(": ");
				StringBuilder ascii = new StringBuilder(16);
				for (int w = 0; w < 16 && q + w < bytes.Length; ++w)
				{
					byte b = bytes[q + w];
					sb.Append(b.ToString("x2"));
					if (w % 4 == 3)
						sb.Append("  ");
					else
						sb.Append(' ');
					if (32 <= b && b < 128)
						ascii.Append((char) b);
					else
						ascii.Append('.');
				}
				// Pads the line to a fixed column so the ASCII part lines up, which also holds for
				// a short last line; 78 is the full line length including the newline.
				while (sb.Length % 78 != 61)
					sb.Append(' ');
				sb.Append(ascii.ToString());
				sb.Append('\n');
			}
			return sb.ToString();
		}
	}
}
