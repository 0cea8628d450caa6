/*
 * Holds one serializable tick record: a timestamp, a price, a volume and a raw integer of bit
 * flags. The accessors turn those flag bits into a BidAskSettleOrTrade kind and a set of
 * BidAskSettleOrTradeFlags qualifiers, so callers never test the raw bits themselves.
 */
namespace DalleZo.Avalanche.QuantumKitSuite
{
    using System;
    using DalleZo.Avalanche.TimeSeriesSuite;

    [Serializable]
    internal struct BATE : AdjustableTimeSeriesElement, SeriesElement
    {
        static public BATE Create( DateTime t, double val, int flags, int volume )
        {
            return new BATE { myDateTime = t, myValue = val, myFlags = flags, myVolume = volume } ;
        }

        public DateTime GetDateTime() { return myDateTime ; }
        public void SetDateTime( DateTime t ) { myDateTime = t ; }

        public double GetValue() { return myValue ; }

        public int GetVolume() { return myVolume ; }

		/// <summary>
		/// Builds the qualifier set bit by bit from zero, so a record with none of the five
		/// qualifier bits yields an empty set. The bid, ask, settle and trade bits are ignored
		/// here.
		/// </summary>
		public BidAskSettleOrTradeFlags GetFlags()
		{
			BidAskSettleOrTradeFlags result = 0 ;

			if ( ( myFlags & TICKOPEN ) != 0 ) { result |= BidAskSettleOrTradeFlags.IsOpen ; }
			if ( ( myFlags & TICKINSERTED ) != 0 ) { result |= BidAskSettleOrTradeFlags.IsInserted ; }
			if ( ( myFlags & TICKDELETED ) != 0 ) { result |= BidAskSettleOrTradeFlags.IsDeleted ; }
			if ( ( myFlags & TICKBYVENDOR ) != 0 ) { result |= BidAskSettleOrTradeFlags.ByVendor ; }
			if ( ( myFlags & TICKFASTMARKET ) != 0 ) { result |= BidAskSettleOrTradeFlags.IsFastMarket ; }

			return result ;
		}

        /// <summary>
        /// The checks run in the order bid, ask, settle, and the first match wins: flags 0x006,
        /// with both bid and ask set, give Bid. Any other value, TICKTRADE or zero included, falls
        /// through to Trade.
        /// </summary>
        public BidAskSettleOrTrade GetBidAskOrTrade()
        {
			if ( ( myFlags & TICKBID ) != 0 ) { return BidAskSettleOrTrade.Bid ; }
			if ( ( myFlags & TICKASK ) != 0 ) { return BidAskSettleOrTrade.Ask ; }
			if ( ( myFlags & TICKSETTLE ) != 0 ) { return BidAskSettleOrTrade.Settle ; }

			return BidAskSettleOrTrade.Trade ;
        }

        /// <summary>
        /// True when either the inserted or the deleted bit is set, as in 0x020 or 0x060.
        /// </summary>
        public bool IsCorrection()
        {
            return ( ( myFlags & ( TICKINSERTED | TICKDELETED ) ) != 0 ) ;
        }

		#region Data
		public const int TICKTRADE		= 0x001 ;
		public const int TICKBID		= 0x002 ;
		public const int TICKASK		= 0x004 ;
		public const int TICKSETTLE		= 0x008 ;
		public const int TICKOPEN		= 0x010 ;
		public const int TICKINSERTED	= 0x020 ;
		public const int TICKDELETED	= 0x040 ;
		public const int TICKBYVENDOR   = 0x100 ;
		public const int TICKFASTMARKET = 0x200 ;

		private DateTime myDateTime ;
		private double myValue ;
		private int myFlags ;
		private int myVolume ;

		#endregion          // Data
    }
}
