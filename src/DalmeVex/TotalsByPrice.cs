/*
 * Running totals across all columns for one rounded price level.
 */
namespace DalmeVex
{
	public class TotalsByPrice
	{
		public int  Delta     = 0;
		public long Volume    = 0;
		public long BidTotal  = 0;
		public long AskTotal  = 0;
		public long BidStrike = 0;
		public long AskStrike = 0;
	}
}
