/*
 * Holds one time bar: open, high, low and close values, start time and last price.
 */
using System;

namespace DalmeVex
{
	public class Bar
	{
		public long Open  = 0;
		public long Close = 0;
		public long High  = 0;
		public long Low   = 0;
      
		public DateTime TimeStamp = DateTime.MinValue;
		public float Price = 0;
	}
}
