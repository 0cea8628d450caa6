namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Error results of a formula cell, with the codes BIFF stores for them.
	/// </summary>
	internal enum FORMULAERROR : byte
	{
		NULL = 0x00,
		DIV0 = 0x07,
		VALUE = 0x0F,
		REF = 0x17,
		NAME = 0x1D,
		NUM = 0x24,
		NA = 0x2A
	}
}
