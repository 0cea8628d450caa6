/*
 * Stores a numeric cell as a double, whichever of the uint, int or double constructors created it.
 * ObjValue therefore boxes a double, and ToString uses the invariant culture, so 2.5 prints as
 * "2.5" with a dot.
 */
using System;
using System.Globalization;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExtDataCell_Number : ExtDataCellBase
	{
        public ExtDataCell_Number(int rowIndex, ushort colIndex, uint number)
            : base(rowIndex, colIndex)
		{
			myNumber = number;
		}

        public ExtDataCell_Number(int rowIndex, ushort colIndex, int number)
            : base(rowIndex, colIndex)
        {
            myNumber = number;
        }

        public ExtDataCell_Number(int rowIndex, ushort colIndex, double number)
            : base(rowIndex, colIndex)
        {
            myNumber = number;
        }
        
		public override string ToString()
		{
            return myNumber.ToString(CultureInfo.InvariantCulture);
		}

        public override object ObjValue { get { return myNumber; } }
        /// <summary>
        /// Math.Round defaults to rounding halves to even before the cast, so 2.5 gives 2 and 3.5
        /// gives 4.
        /// </summary>
        public int IntValue { get { return (int)Math.Round(myNumber); } }
        public double DblValue { get { return myNumber; } }

        double myNumber;
	}
}
