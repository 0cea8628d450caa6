namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// A text cell holding its own text. The first file version stores an 8-bit length, later
	/// ones a 16-bit length; Excel 97 and later follow it with a flags byte (0x01 two-byte
	/// characters, 0x04 and 0x08 extra data), where older versions start the 8-bit text at once.
	/// </summary>
	internal class XlsBiffLabelCell : XlsBiffBlankCell
	{
		internal XlsBiffLabelCell(byte[] bytes, int offset) : base(bytes, offset) { }

		public string Value
		{
			get
			{
				if (IsBiff2)
				{
					return ReadChars(8, ReadByte(7), false);
				}
				int length = ReadUInt16(6);
				if (RecordSize > 8 && (ReadByte(8) & 0xF2) == 0 && RecordSize - 9 >= length)
				{
					return ReadChars(9, length, (ReadByte(8) & 0x01) != 0);
				}
				return ReadChars(8, length, false);
			}
		}
	}
}
