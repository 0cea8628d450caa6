/*
 * Classifies a trade price against the most recent earlier ask and bid in a time series.
 * FindTradeRelation walks a copy of the iterator backwards, so the caller's position is left
 * unchanged. It skips records whose Flags contain the cancel bit and stops after a fixed number of
 * steps. Only the first ask and the first bid it meets are compared.
 */
using System;
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.TimeAndSales
{
    internal class TimeSeriesHistory
    {
        public enum TradeRelation { TradeNeutral, TradeAtOrAboveAsk, TradeAtOrBelowBid };

        /// <summary>
        /// For example, with a trade at 10.05, a nearer ask at 10.00 gives TradeAtOrAboveAsk, and a
        /// nearer bid at 10.10 gives TradeAtOrBelowBid. Both conditions include equality.
        /// </summary>
        public static TradeRelation FindTradeRelation(TimeSeriesIterator tsit, double tradeprice)
        {
            TimeSeriesIterator it = tsit.MakeCopy();
            if (it.IsAtHead()) return TradeRelation.TradeNeutral;
            int count = myMaxSteps;
            bool gotAsk = false, gotBid = false;
            // Steps back once first, so the record at the caller's position, normally the trade
            // itself, is never compared.
            it.Decrement();
            // The record at the head position is never read, and cancelled records still use up
            // one of the steps.
            while (!it.IsAtHead() && 0 < count)
            {
                int flags = (int) it.ReadField(myFlagsField);
                if (0 == (flags & myCancelFlag))
                {
                    BidAskSettleOrTrade ttype = (BidAskSettleOrTrade) it.ReadField(myBATEField);
                    // The gotAsk and gotBid flags ensure that older quotes are ignored once the
                    // nearest one of that side has been compared.
                    if (BidAskSettleOrTrade.Ask == ttype && !gotAsk)
                    {
                        gotAsk = true;
                        double value = it.ReadDoubleField(myPriceField);
                        if (value <= tradeprice)
                            return TradeRelation.TradeAtOrAboveAsk;
                    }
                    else if (BidAskSettleOrTrade.Bid == ttype && !gotBid)
                    {
                        gotBid = true;
                        double value = it.ReadDoubleField(myPriceField);
                        if (value >= tradeprice)
                            return TradeRelation.TradeAtOrBelowBid;
                    }
                    // We've found an answer for each.
                    if (gotBid)
                    {
                        if (gotAsk)
                            return TradeRelation.TradeNeutral;
                    }
                }
                it.Decrement();
                count--;
            }
            return TradeRelation.TradeNeutral;
        }

        private static TimeSeriesField myPriceField = new TimeSeriesField("Value", typeof(Double));
        private static TimeSeriesField myBATEField = new TimeSeriesField("Type", typeof(BidAskSettleOrTrade));
        // Flags on BidAsk and Trade
        private static TimeSeriesField myFlagsField = new TimeSeriesField("Flags", typeof(BidAskSettleOrTradeFlags));

        private const int myCancelFlag = 4;

        private const int myMaxSteps = 100; // don't go back more than this far in the history.

    }
}
