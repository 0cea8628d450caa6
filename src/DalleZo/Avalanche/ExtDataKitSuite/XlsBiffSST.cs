using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// The shared string table: the texts that LABELSST cells point to. The table goes on in the
	/// CONTINUE records that follow it; Append adds them, then ReadStrings reads the texts.
	/// </summary>
	internal class XlsBiffSST : XlsBiffRecord
	{
		internal XlsBiffSST(byte[] bytes, int offset) : base(bytes, offset)
		{
			mySegments.Add(ReadArray(0, RecordSize));
		}

		private List<byte[]> mySegments = new List<byte[]>();
		private ArrayList myStrings = new ArrayList();

		public uint UniqueCount { get { return ReadUInt32(4); } }

		public void Append(XlsBiffContinue fragment)
		{
			mySegments.Add(fragment.ReadArray(0, fragment.RecordSize));
		}

		/// <summary>
		/// Each text is a 16-bit length, a flags byte (0x01 two-byte characters, 0x08 formatting
		/// runs, 0x04 extra data), the run count and extra size when flagged, the characters, then
		/// the runs and extra data. Characters cut by a CONTINUE record go on after a new flags
		/// byte at its start; the table's end before UniqueCount texts ends the reading.
		/// </summary>
		public void ReadStrings()
		{
			myStrings.Clear();
			int segment = 0;
			int pos = 8;
			uint count = UniqueCount;
			try
			{
				for (uint n = 0; n < count; n++)
				{
					int length = readUInt16(ref segment, ref pos);
					byte flags = readByte(ref segment, ref pos);
					int runs = (flags & 0x08) != 0 ? readUInt16(ref segment, ref pos) : 0;
					int extra = (flags & 0x04) != 0 ? (int)readUInt32(ref segment, ref pos) : 0;
					bool twoBytes = (flags & 0x01) != 0;

					StringBuilder text = new StringBuilder(length);
					for (int i = 0; i < length; i++)
					{
						if (pos >= mySegments[segment].Length)
						{
							segment++;
							pos = 0;
							twoBytes = (readByte(ref segment, ref pos) & 0x01) != 0;
						}
						if (twoBytes)
						{
							text.Append((char)readUInt16(ref segment, ref pos));
						}
						else
						{
							text.Append((char)readByte(ref segment, ref pos));
						}
					}
					myStrings.Add(text.ToString());
					skip(runs * 4 + extra, ref segment, ref pos);
				}
			}
			catch (System.ArgumentOutOfRangeException)
			{
				// the table ended early: the texts read so far are kept
			}
		}

		/// <summary>
		/// The text at the index, or null when the table has no such entry.
		/// </summary>
		public string GetString(uint index)
		{
			return index < myStrings.Count ? (string)myStrings[(int)index] : null;
		}

		private byte readByte(ref int segment, ref int pos)
		{
			while (pos >= mySegments[segment].Length)
			{
				segment++;
				pos = 0;
			}
			return mySegments[segment][pos++];
		}

		private ushort readUInt16(ref int segment, ref int pos)
		{
			return (ushort)(readByte(ref segment, ref pos) | (readByte(ref segment, ref pos) << 8));
		}

		private uint readUInt32(ref int segment, ref int pos)
		{
			return (uint)(readUInt16(ref segment, ref pos) | (readUInt16(ref segment, ref pos) << 16));
		}

		private void skip(int count, ref int segment, ref int pos)
		{
			for (int i = 0; i < count; i++)
			{
				readByte(ref segment, ref pos);
			}
		}
	}
}
