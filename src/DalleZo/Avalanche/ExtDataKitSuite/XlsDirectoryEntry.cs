using System;
using System.Text;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// One 128-byte entry of a compound document's directory: a named storage or stream, its
	/// first sector, and the ids of its neighbours in the directory tree.
	/// </summary>
	internal class XlsDirectoryEntry
	{
		private byte[] myBytes;

		public XlsDirectoryEntry(byte[] bytes)
		{
			myBytes = bytes;
		}

		/// <summary>
		/// The UTF-16 name; its stored length counts the closing zero.
		/// </summary>
		public string EntryName
		{
			get
			{
				int length = BitConverter.ToUInt16(myBytes, 64);
				if (length < 2 || length > 64)
				{
					return "";
				}
				return Encoding.Unicode.GetString(myBytes, 0, length - 2);
			}
		}

		public STGTY EntryType { get { return (STGTY)myBytes[66]; } }

		public uint LeftSiblingSid { get { return BitConverter.ToUInt32(myBytes, 68); } }
		public uint RightSiblingSid { get { return BitConverter.ToUInt32(myBytes, 72); } }
		public uint ChildSid { get { return BitConverter.ToUInt32(myBytes, 76); } }

		public uint StreamFirstSector { get { return BitConverter.ToUInt32(myBytes, 116); } }
		public uint StreamSize { get { return BitConverter.ToUInt32(myBytes, 120); } }

		public XlsDirectoryEntry LeftSibling;
		public XlsDirectoryEntry RightSibling;
		public XlsDirectoryEntry Child;
	}
}
