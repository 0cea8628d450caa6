using System;
using System.IO;
using System.Text;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Various useful methods for dealing with Quantum messages.
	/// </summary>
	class QuantumReader
	{
		/// <summary>
		/// Given a BinartyReader, reads the initial 4 bytes that specify the
		/// length of the subsequent string and uses this length to query exactly
		/// the number of subsequent bytes that would represent a string. Notice that
		/// is differs from Avalanche and the way it compiles the strings. Avalanche
		/// will pad the length of the string with trailing zeroes. Gson probably does
		/// not do that.
		/// </summary>
		/// <param name="reader">the input stream reader</param>
		/// <returns>the string read</returns>
		internal static string ReadString(BinaryReader reader)
		{
			// string length
			int len = reader.ReadInt32();
			// some extra sanity checking
			if (len < 0 || 10 * 1024 * 1024 < len)
				throw new ServerProblemException("The server sent a string that is declared as being " + len +
				                                 " characters long. That is extremely fishy so we are refusing to process it.");
			// get string's bytes
			byte [] bytes = reader.ReadBytes(len);
			// Each byte becomes one ASCII character; bytes above 127 do not survive the decoding.
			return Encoding.ASCII.GetString(bytes);
		}

		internal static void ReadExpectedString(BinaryReader reader, string s)
		{
			// Throws unless the next string equals s exactly.
			String str = ReadString(reader);
			if (!str.Equals(s))
				throw new ServerProblemException("Protocol problem: expected string " + s + " but received " + str);
		}


		/// <summary>
		/// Reads in a four-byte integer that is then interpreted as a boolean. Zero for
		/// false and anything else for true.
		/// </summary>
		/// <param name="reader">the input stream</param>
		/// <returns>the boolean value</returns>
		internal static bool ReadBool(BinaryReader reader)
		{
			int val = reader.ReadInt32();
			return val != 0;
		}

		/// <summary>
		/// Read a four-byte signed integer.
		/// </summary>
		/// <param name="reader"> the stream to read from </param>
		internal static int ReadInt32(BinaryReader reader)
		{
			// BinaryReader reads little-endian, which is the byte order this protocol is read in.
			return reader.ReadInt32();
		}

		/// <summary>
		/// Read an eight-byte signed long integer.
		/// </summary>
		/// <param name="reader"> the stream to read from </param>
		internal static long ReadInt64(BinaryReader reader)
		{
			return reader.ReadInt64();
		}
	}
}
