namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Ends a block of rows; it holds the distance back to the block's first ROW record.
	/// </summary>
	internal class XlsBiffDbCell : XlsBiffRecord
	{
		internal XlsBiffDbCell(byte[] bytes, int offset) : base(bytes, offset) { }

		/// <summary>Stream position of the block's first ROW record.</summary>
		public int RowAddress { get { return Offset - ReadInt32(0); } }
	}
}
