namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// A text cell whose text is an entry of the shared string table.
	/// </summary>
	internal class XlsBiffLabelSSTCell : XlsBiffBlankCell
	{
		internal XlsBiffLabelSSTCell(byte[] bytes, int offset) : base(bytes, offset) { }

		public uint SSTIndex { get { return ReadUInt32(6); } }
	}
}
