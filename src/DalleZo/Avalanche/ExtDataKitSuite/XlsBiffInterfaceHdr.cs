namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Starts the user interface records of the workbook globals.
	/// </summary>
	internal class XlsBiffInterfaceHdr : XlsBiffRecord
	{
		internal XlsBiffInterfaceHdr(byte[] bytes, int offset) : base(bytes, offset) { }
	}
}
