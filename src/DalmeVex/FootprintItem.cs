/*
 * One price cell of a column: bid and ask volumes and trade counts.
 */
using System;

namespace DalmeVex
{
	public class FootprintItem
	{
		public int Bid;
		public int Ask;
		public int BidStrike;
		public int AskStrike;
		public int Series;
		public float Price;
		public DateTime TimeStamp;

	}
}
