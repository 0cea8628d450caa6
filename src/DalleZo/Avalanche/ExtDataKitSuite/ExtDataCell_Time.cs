/*
 * Wraps a TimeSpan cell value with its row and column, exposing it typed through Value and boxed
 * through ObjValue.
 */
using System;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExtDataCell_Time : ExtDataCellBase
	{
        public ExtDataCell_Time(int rowIndex, ushort colIndex, TimeSpan time)
            : base(rowIndex, colIndex)
		{
			myTime = time;
		}

		public override string ToString()
		{
			// TimeSpan.ToString gives the [-][d.]hh:mm:ss[.fffffff] form, not the source file's
			// text.
			return myTime.ToString();
		}

        /// <summary>
        /// Boxing means callers must cast the object back to TimeSpan.
        /// </summary>
        public override object ObjValue { get { return myTime; } }
        public TimeSpan Value { get { return myTime; } }

		private TimeSpan myTime;
	}
}
