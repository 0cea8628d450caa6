using System;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// A cell holding a number in the 4-byte RK form.
	/// </summary>
	internal class XlsBiffRKCell : XlsBiffBlankCell
	{
		internal XlsBiffRKCell(byte[] bytes, int offset) : base(bytes, offset) { }

		public double Value { get { return NumFromRK(ReadUInt32(6)); } }

		/// <summary>
		/// Bit 1 set: the upper 30 bits are a signed integer; clear: they are the upper 30 bits of
		/// a double whose other bits are zero. Bit 0 set: the number is then divided by 100.
		/// </summary>
		public static double NumFromRK(uint rk)
		{
			double num;
			if ((rk & 0x02) != 0)
			{
				num = (int)rk >> 2;
			}
			else
			{
				num = BitConverter.Int64BitsToDouble((long)(rk & 0xFFFFFFFC) << 32);
			}
			if ((rk & 0x01) != 0)
			{
				num /= 100;
			}
			return num;
		}
	}
}
