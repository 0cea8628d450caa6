namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// RK numbers of adjacent cells of one row: from ColumnIndex to LastColumnIndex, each with its
	/// own format index.
	/// </summary>
	internal class XlsBiffMulRKCell : XlsBiffBlankCell
	{
		internal XlsBiffMulRKCell(byte[] bytes, int offset) : base(bytes, offset) { }

		public ushort LastColumnIndex { get { return ReadUInt16(RecordSize - 2); } }

		public ushort GetXF(ushort column)
		{
			int i = column - ColumnIndex;
			return ReadUInt16(4 + 6 * i);
		}

		public double GetValue(ushort column)
		{
			int i = column - ColumnIndex;
			return XlsBiffRKCell.NumFromRK(ReadUInt32(6 + 6 * i));
		}
	}
}
