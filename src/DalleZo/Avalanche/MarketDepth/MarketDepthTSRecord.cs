/*
 * Holds one market-depth time-and-sales entry: market maker id, time, bid/ask text, action name,
 * price, size and trade type. The two Create methods are private instance methods that build and
 * return a new record; they do not fill in the record they are called on. The second copies every
 * field from an IMarketDepthTSData source and turns its action enum into text.
 */
using System;

namespace DalleZo.Avalanche.MarketDepth
{
    public struct MarketDepthTSRecord
    {
        private string MMID;
        private DateTime Time;
        private string BorA;
        private string Action;
        private Price Price;
        private Int64 Size;
        private EMDTSTradeType TradeType;

        private MarketDepthTSRecord Create(string mmid, DateTime time, string bora, string action, Price price, Int64 size, EMDTSTradeType tradeType)
        {
            MarketDepthTSRecord res = new MarketDepthTSRecord();
            res.MMID = mmid;
            res.Time = time;
            res.BorA = bora;
            res.Action = action;
            res.Price = price;
            res.Size = size;
            res.TradeType = tradeType;

            return res;
        }

        private MarketDepthTSRecord Create(IMarketDepthTSData data)
        {
            MarketDepthTSRecord res = new MarketDepthTSRecord();
            res.MMID = data.GetMMID();
            res.Time = data.GetTime();
            res.BorA = data.GetBidOrAsk();

            // An action other than these three cases leaves Action null.
            switch (data.GetAction())
            {
                case EMDTSAction.ETAAdd:
                    res.Action = "Add";
                    break;
                case EMDTSAction.ETAUpdate:
                    res.Action = "Update";
                    break;
                case EMDTSAction.ETADelete:
                    res.Action = "Delete";
                    break;
            }

            res.Price = data.GetPrice();
            res.Size = data.GetSize();
            res.TradeType = data.GetTradeType();

            return res;
        }
    }
}
