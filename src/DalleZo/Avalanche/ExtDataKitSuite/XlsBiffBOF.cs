namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Opens a substream: the BIFF version and the kind of substream that follows.
	/// </summary>
	internal class XlsBiffBOF : XlsBiffRecord
	{
		internal XlsBiffBOF(byte[] bytes, int offset) : base(bytes, offset) { }

		public ushort Version { get { return ReadUInt16(0); } }
		public BIFFTYPE Type { get { return (BIFFTYPE)ReadUInt16(2); } }
	}
}
