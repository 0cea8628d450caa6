using System.Text;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Names one sheet of the workbook and gives the stream position of its BOF.
	/// </summary>
	internal class XlsBiffBoundSheet : XlsBiffRecord
	{
		internal XlsBiffBoundSheet(byte[] bytes, int offset) : base(bytes, offset) { }

		public enum SheetType : byte
		{
			Worksheet = 0x0,
			MacroSheet = 0x1,
			Chart = 0x2,
			VBModule = 0x6
		}

		public bool IsV8;
		public Encoding UseEncoding;

		public uint StartOffset { get { return ReadUInt32(0); } }
		public SheetType Type { get { return (SheetType)ReadByte(5); } }

		/// <summary>
		/// Excel 97 and later store a flags byte after the length, whose low bit marks two-byte
		/// characters; older versions store 8-bit text in the workbook's code page.
		/// </summary>
		public string SheetName
		{
			get
			{
				int length = ReadByte(6);
				if (IsV8)
				{
					return ReadChars(8, length, (ReadByte(7) & 0x01) != 0);
				}
				return ReadBytesAsText(7, length, UseEncoding);
			}
		}
	}
}
