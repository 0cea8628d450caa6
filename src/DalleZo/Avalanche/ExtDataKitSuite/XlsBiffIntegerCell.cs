namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// A cell holding an unsigned 16-bit integer.
	/// </summary>
	internal class XlsBiffIntegerCell : XlsBiffBlankCell
	{
		internal XlsBiffIntegerCell(byte[] bytes, int offset) : base(bytes, offset) { }

		public uint Value { get { return ReadUInt16(ValueOffset); } }
	}
}
