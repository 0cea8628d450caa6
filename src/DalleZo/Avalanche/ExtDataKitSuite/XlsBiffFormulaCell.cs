using System.Text;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// A formula cell and the result Excel saved with it. A result whose last two bytes are
	/// 0xFFFF is not a number: its first byte tells a text (kept in the next record), a boolean,
	/// an error or an empty text.
	/// </summary>
	internal class XlsBiffFormulaCell : XlsBiffBlankCell
	{
		internal XlsBiffFormulaCell(byte[] bytes, int offset) : base(bytes, offset) { }

		public Encoding UseEncoding;

		/// <summary>
		/// A double, a bool, a FORMULAERROR, an empty string, or null for a text result.
		/// </summary>
		public object Value
		{
			get
			{
				if (ReadUInt16(12) != 0xFFFF)
				{
					return ReadDouble(6);
				}
				switch (ReadByte(6))
				{
					case 1: return ReadByte(8) != 0;
					case 2: return (FORMULAERROR)ReadByte(8);
					case 3: return "";
					default: return null;
				}
			}
		}
	}
}
