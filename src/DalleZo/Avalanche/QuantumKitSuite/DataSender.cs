using System;
using System.IO;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Wraps a memory stream and a binary writer around it. This is to facilitate
	/// cache-conserving memory management and easy conversion from x86 to Sparc ints.
	/// </summary>
	class DataSender
	{
		/// <summary>
		/// The stream grows as needed; the initial capacity of 100 is only a starting size.
		/// </summary>
		MemoryStream myStream;
		BinaryWriter  myWriter;

		public DataSender()
		{
			myStream = new MemoryStream(100);
			myWriter = new BinaryWriter(myStream);
		}

		/// <summary>
		/// Closes the writer, so write nothing after this call. The output is prefixed with a
		/// 4-byte big-endian length: a 300-byte body gets 00 00 01 2C.
		/// </summary>
		public byte[] GetContent()
		{
			myWriter.Close();
			byte[] result0 = myStream.ToArray();
			int result0count = result0.Length;
			byte[] result = new byte[4 + result0count];
			result[0] = (byte)(result0count >> 24 & 0xff);
			result[1] = (byte)(result0count >> 16 & 0xff);
			result[2] = (byte)(result0count >>  8 & 0xff);
			result[3] = (byte)(result0count       & 0xff);
			Array.Copy(result0, 0, result, 4, result0count);
			return result;
		}

		public BinaryWriter Writer
		{
			get
			{
				return myWriter;
			}
		}
	}
}
