namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// A cell holding an 8-byte floating point number.
	/// </summary>
	internal class XlsBiffNumberCell : XlsBiffBlankCell
	{
		internal XlsBiffNumberCell(byte[] bytes, int offset) : base(bytes, offset) { }

		public double Value { get { return ReadDouble(ValueOffset); } }
	}
}
