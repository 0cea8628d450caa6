namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Closes a substream.
	/// </summary>
	internal class XlsBiffEOF : XlsBiffRecord
	{
		internal XlsBiffEOF(byte[] bytes, int offset) : base(bytes, offset) { }
	}
}
