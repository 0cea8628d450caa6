/*
 * Holds one date cell at a row and column. ToString, ObjValue and Value all read the date passed
 * to the constructor, and nothing here changes it afterwards.
 */
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExtDataCell_Date : ExtDataCellBase
	{
        public ExtDataCell_Date(int rowIndex, ushort colIndex, Date date)
            : base(rowIndex, colIndex)
		{
			myDate = date;
		}

		public override string ToString()
		{
			return myDate.ToString();
		}

        public override object ObjValue { get { return myDate; } }
        public Date Value { get { return myDate; } }

		private Date myDate;
	}
}
