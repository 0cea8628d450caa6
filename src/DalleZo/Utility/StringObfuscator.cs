using System;
using System.Text;

namespace DalleZo.Utility
{
	/// <summary>
	/// Keeps a stored text such as a saved password from being readable at a glance in a setting
	/// file: Obfuscate turns it into hex digits, Unobfuscate turns them back. It is no
	/// encryption. Text that Obfuscate did not make comes back from Unobfuscate unchanged, which
	/// tells callers that a stored value was plain.
	/// </summary>
	public class StringObfuscator
	{
		/// <summary>
		/// First byte of every obfuscated text.
		/// </summary>
		private const byte Marker = 0xA5;

		private StringObfuscator()
		{
		}

		/// <summary>
		/// The text as hex digits: the marker, a check byte, then the UTF-8 bytes, each mixed with
		/// a key byte that depends on its position.
		/// </summary>
		public static string Obfuscate(string s)
		{
			Param.NotNull(s);
			byte[] plain = Encoding.UTF8.GetBytes(s);
			StringBuilder sb = new StringBuilder((plain.Length + 2) * 2);
			sb.Append(Marker.ToString("X2"));
			sb.Append(CheckByte(plain).ToString("X2"));
			for (int i = 0; i < plain.Length; ++i)
				sb.Append(((byte)(plain[i] ^ KeyByte(i))).ToString("X2"));
			return sb.ToString();
		}

		/// <summary>
		/// The text that Obfuscate was given; the input itself when it is not an obfuscated text.
		/// </summary>
		public static string Unobfuscate(string s)
		{
			if (s == null || s.Length < 4 || s.Length % 2 != 0)
				return s;
			byte[] bytes = new byte[s.Length / 2];
			for (int i = 0; i < bytes.Length; ++i)
			{
				int high = HexValue(s[2 * i]);
				int low = HexValue(s[2 * i + 1]);
				if (high < 0 || low < 0)
					return s;
				bytes[i] = (byte)(high * 16 + low);
			}
			if (bytes[0] != Marker)
				return s;
			byte[] plain = new byte[bytes.Length - 2];
			for (int i = 0; i < plain.Length; ++i)
				plain[i] = (byte)(bytes[i + 2] ^ KeyByte(i));
			if (CheckByte(plain) != bytes[1])
				return s;
			try
			{
				return new UTF8Encoding(false, true).GetString(plain);
			}
			catch (ArgumentException)
			{
				return s;
			}
		}

		private static byte KeyByte(int position)
		{
			return (byte)(0x5C + 31 * position);
		}

		private static byte CheckByte(byte[] plain)
		{
			int sum = plain.Length;
			foreach (byte b in plain)
				sum = (sum * 7 + b) & 0xFF;
			return (byte)sum;
		}

		private static int HexValue(char c)
		{
			if (c >= '0' && c <= '9')
				return c - '0';
			if (c >= 'A' && c <= 'F')
				return c - 'A' + 10;
			if (c >= 'a' && c <= 'f')
				return c - 'a' + 10;
			return -1;
		}
	}
}
