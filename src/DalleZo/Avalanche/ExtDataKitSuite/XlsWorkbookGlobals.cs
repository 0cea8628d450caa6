using System;
using System.Collections;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// The records of the workbook globals substream that reading the sheets needs: the sheets,
	/// the shared strings, the cell formats (XF) and number formats, and the date system.
	/// </summary>
	internal class XlsWorkbookGlobals
	{
		public bool IsV8;

		public XlsBiffInterfaceHdr InterfaceHdr;
		public XlsBiffRecord MMS;
		public XlsBiffRecord Country;
		public XlsBiffRecord Record1904;
		public XlsBiffSimpleValueRecord CodePage;
		public XlsBiffSST SST;
		public XlsBiffRecord ExtSST;

		public ArrayList Sheets = new ArrayList();
		public ArrayList Fonts = new ArrayList();
		public ArrayList Formats = new ArrayList();
		public ArrayList ExtendedFormats = new ArrayList();

		/// <summary>
		/// Day 0 of the workbook's dates: 1904-01-01 when the 1904 date system is on, otherwise
		/// 1899-12-30, so that day 1 is 1900-01-01 and, past Excel's 29 February 1900, days count
		/// right.
		/// </summary>
		public DateTime BaseDate
		{
			get
			{
				if (Record1904 != null && Record1904.ReadUInt16(0) == 1)
				{
					return new DateTime(1904, 1, 1);
				}
				return new DateTime(1899, 12, 30);
			}
		}

		public bool IsDateFormat(ushort xFormat)
		{
			int formatId;
			string format;
			ExtractNumberFormatInfo(xFormat, out formatId, out format);
			return ExtDataCell_ExcelFormatted.GetFormatKind(formatId, format) == ExtDataCell_ExcelFormatted.FormatKind.Date;
		}

		/// <summary>
		/// The number format of a cell format: its id and, for a format the workbook defines, its
		/// text (null for a built-in one or an unknown cell format, whose id is then 0).
		/// </summary>
		public void ExtractNumberFormatInfo(ushort xFormat, out int formatId, out string format)
		{
			formatId = 0;
			format = null;
			if (xFormat >= ExtendedFormats.Count)
			{
				return;
			}
			XlsBiffRecord xf = (XlsBiffRecord)ExtendedFormats[xFormat];
			switch (xf.ID)
			{
				case BIFFRECORDTYPE.XF: formatId = xf.ReadUInt16(2); break;
				case BIFFRECORDTYPE.XF_V2: formatId = xf.ReadByte(2) & 0x3F; break;
				default: formatId = xf.ReadByte(1); break;
			}

			for (int i = 0; i < Formats.Count; i++)
			{
				XlsBiffRecord f = (XlsBiffRecord)Formats[i];
				if (f.ID == BIFFRECORDTYPE.FORMAT_V23)
				{
					if (i == formatId)
					{
						format = ReadFormatText(f, 0, false);
						return;
					}
				}
				else if (f.ReadUInt16(0) == formatId)
				{
					format = ReadFormatText(f, 2, IsV8);
					return;
				}
			}
		}

		/// <summary>
		/// Excel 97 and later: a 16-bit length, a flags byte and the characters; earlier versions:
		/// an 8-bit length and 8-bit characters.
		/// </summary>
		private static string ReadFormatText(XlsBiffRecord f, int offset, bool isV8)
		{
			byte[] data = f.ReadArray(0, f.RecordSize);
			if (isV8)
			{
				int length = BitConverter.ToUInt16(data, offset);
				bool twoBytes = (data[offset + 2] & 0x01) != 0;
				return twoBytes
					? System.Text.Encoding.Unicode.GetString(data, offset + 3, length * 2)
					: System.Text.Encoding.GetEncoding(28591).GetString(data, offset + 3, length);
			}
			return System.Text.Encoding.GetEncoding(28591).GetString(data, offset + 1, data[offset]);
		}
	}
}
