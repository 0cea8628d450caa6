namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Describes one row of a worksheet; the row's cells follow the block of ROW records.
	/// </summary>
	internal class XlsBiffRow : XlsBiffRecord
	{
		internal XlsBiffRow(byte[] bytes, int offset) : base(bytes, offset) { }
	}
}
