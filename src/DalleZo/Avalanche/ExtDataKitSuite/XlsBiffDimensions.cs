namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// The used range of a worksheet. Excel 97 and later store the rows as 32-bit values.
	/// </summary>
	internal class XlsBiffDimensions : XlsBiffRecord
	{
		internal XlsBiffDimensions(byte[] bytes, int offset) : base(bytes, offset) { }

		public bool IsV8;

		public int FirstRow { get { return IsV8 ? ReadInt32(0) : ReadUInt16(0); } }
		public int LastRow { get { return IsV8 ? ReadInt32(4) - 1 : ReadUInt16(2) - 1; } }
	}
}
