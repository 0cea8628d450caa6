namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// A cell record: row, column and the index of its cell format (XF). The records of the first
	/// file version (the _OLD ids below 0x100) store 3 attribute bytes instead, the format index
	/// in the low 6 bits of the first, and their value starts 1 byte later.
	/// </summary>
	internal class XlsBiffBlankCell : XlsBiffRecord
	{
		internal XlsBiffBlankCell(byte[] bytes, int offset) : base(bytes, offset) { }

		public ushort RowIndex { get { return ReadUInt16(0); } }
		public ushort ColumnIndex { get { return ReadUInt16(2); } }

		public ushort XFormat
		{
			get { return IsBiff2 ? (ushort)(ReadByte(4) & 0x3F) : ReadUInt16(4); }
		}

		protected bool IsBiff2
		{
			get
			{
				BIFFRECORDTYPE id = ID;
				return id == BIFFRECORDTYPE.INTEGER_OLD || id == BIFFRECORDTYPE.NUMBER_OLD || id == BIFFRECORDTYPE.LABEL_OLD;
			}
		}

		/// <summary>Where the cell's value starts.</summary>
		protected int ValueOffset { get { return IsBiff2 ? 7 : 6; } }
	}
}
