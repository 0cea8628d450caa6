namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Carries on the data of the record before it when that data is longer than one record.
	/// </summary>
	internal class XlsBiffContinue : XlsBiffRecord
	{
		internal XlsBiffContinue(byte[] bytes, int offset) : base(bytes, offset) { }
	}
}
