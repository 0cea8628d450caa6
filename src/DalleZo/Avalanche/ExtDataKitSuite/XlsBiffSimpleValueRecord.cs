namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// A record holding a single 16-bit value, such as the workbook's code page.
	/// </summary>
	internal class XlsBiffSimpleValueRecord : XlsBiffRecord
	{
		internal XlsBiffSimpleValueRecord(byte[] bytes, int offset) : base(bytes, offset) { }

		public ushort Value { get { return ReadUInt16(0); } }
	}
}
