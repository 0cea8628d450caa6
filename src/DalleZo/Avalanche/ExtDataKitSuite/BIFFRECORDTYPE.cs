namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// BIFF record ids; the _OLD, _V2, _V23, _V3, _V34 and _V4 ids are the older file versions'
	/// forms of the same records.
	/// </summary>
	internal enum BIFFRECORDTYPE : ushort
	{
		INTERFACEHDR = 0x00E1,
		MMS = 0x00C1,
		INTERFACEEND = 0x00E2,
		COUNTRY = 0x008C,
		RECORD1904 = 0x0022,
		CODEPAGE = 0x0042,
		BOUNDSHEET = 0x0085,
		FONT = 0x0031,
		FONT_V34 = 0x0231,
		FORMAT = 0x041E,
		FORMAT_V23 = 0x001E,
		XF = 0x00E0,
		XF_V2 = 0x0043,
		XF_V3 = 0x0243,
		XF_V4 = 0x0443,
		SST = 0x00FC,
		EXTSST = 0x00FF,
		CONTINUE = 0x003C,
		BOF = 0x0809,
		BOF_V2 = 0x0009,
		BOF_V3 = 0x0209,
		BOF_V4 = 0x0409,
		EOF = 0x000A,
		INDEX = 0x020B,
		DIMENSIONS = 0x0200,
		ROW = 0x0208,
		DBCELL = 0x00D7,
		BLANK = 0x0201,
		INTEGER = 0x0202,
		INTEGER_OLD = 0x0002,
		NUMBER = 0x0203,
		NUMBER_OLD = 0x0003,
		LABEL = 0x0204,
		LABEL_OLD = 0x0004,
		RSTRING = 0x00D6,
		LABELSST = 0x00FD,
		RK = 0x027E,
		MULRK = 0x00BD,
		FORMULA = 0x0006,
		FORMULA_OLD = 0x0206
	}
}
