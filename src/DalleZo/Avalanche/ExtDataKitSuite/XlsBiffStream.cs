using System.IO;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// The workbook stream of an .xls file read as a run of BIFF records, each a 2-byte id, a
	/// 2-byte length and its data.
	/// </summary>
	internal class XlsBiffStream
	{
		private byte[] myBytes;
		private int myPosition;

		public XlsBiffStream(XlsHeader hdr, uint streamStart)
		{
			myBytes = new XlsStream(hdr, streamStart).ReadStream();
		}

		public int Position { get { return myPosition; } }

		public void Seek(int offset, SeekOrigin origin)
		{
			switch (origin)
			{
				case SeekOrigin.Begin: myPosition = offset; break;
				case SeekOrigin.Current: myPosition += offset; break;
				case SeekOrigin.End: myPosition = myBytes.Length + offset; break;
			}
		}

		/// <summary>
		/// Reads the record at the current position and moves past it; null at the end of the
		/// stream.
		/// </summary>
		public XlsBiffRecord Read()
		{
			XlsBiffRecord record = ReadAt(myPosition);
			if (record != null)
			{
				myPosition += record.Size;
			}
			return record;
		}

		/// <summary>
		/// Reads the record that starts at the offset without moving the current position; null
		/// when no whole record starts there.
		/// </summary>
		public XlsBiffRecord ReadAt(int offset)
		{
			return XlsBiffRecord.GetRecord(myBytes, offset);
		}
	}
}
