using System;

using DalleZo.Avalanche.MarketDepth;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// The plainest book the feed gives: one bid and one ask level, the best bid and ask of the
	/// symbol's record with their sizes, the exchange as the market maker and the record's last
	/// time. It is rebuilt and reported each time the record changes; a level's price and size
	/// changes are the signs of the change since the level before. The feed sends no time and
	/// sales of the book, so that list stays empty. The caller holds the one reference.
	/// </summary>
	internal class QuantumMarketDepth : RefCountedStatusSource, IMarketDepth
	{
		private Record myRecord;
		private SymbolName mySymbol;
		private Level myBid;
		private Level myAsk;

		public QuantumMarketDepth(QuantumKit kit, SymbolName symbol)
		{
			mySymbol = symbol;
			myRecord = kit.GetRecordFor(symbol);
			myRecord.FieldsChangedEvent += new FieldsChangedDelegate(OnRecordFieldsChanged);
			myRecord.StatusChangedEvent += new StatusChanged(OnRecordStatusChanged);
			ReadLevels();
		}

		protected override void dispose()
		{
			myRecord.FieldsChangedEvent -= new FieldsChangedDelegate(OnRecordFieldsChanged);
			myRecord.StatusChangedEvent -= new StatusChanged(OnRecordStatusChanged);
			myRecord.DecrementRefCount();
		}

		public int GetBidCount()
		{
			return myBid == null ? 0 : 1;
		}

		public int GetAskCount()
		{
			return myAsk == null ? 0 : 1;
		}

		public IMarketDepthData GetBidData(int idx)
		{
			return myBid;
		}

		public IMarketDepthData GetAskData(int idx)
		{
			return myAsk;
		}

		public int GetTSCount()
		{
			return 0;
		}

		public IMarketDepthTSData GetTSData(int idx)
		{
			throw new ArgumentOutOfRangeException("idx");
		}

		public SymbolName Symbol
		{
			get { return mySymbol; }
		}

		public bool IsOrderBook()
		{
			return false;
		}

		public event MarketDepthUpdated MarketDepthUpdatedEvent;

		/// <summary>
		/// A side whose price is not known has no level.
		/// </summary>
		private Level ReadLevel(RecordField priceField, RecordField sizeField, Level before)
		{
			Price price = (Price)myRecord.ReadField(priceField);
			if (Value.IsUndefined(price))
				return null;
			int size = (int)myRecord.ReadField(sizeField);
			return new Level((string)myRecord.ReadField(StandardRecordFields.EXCHANGE), price,
				Value.IsUndefined(size) ? 0 : size, (DateTime)myRecord.ReadField(StandardRecordFields.LAST_TIME), before);
		}

		private void ReadLevels()
		{
			myBid = ReadLevel(StandardRecordFields.BID, StandardRecordFields.BID_SIZE, myBid);
			myAsk = ReadLevel(StandardRecordFields.ASK, StandardRecordFields.ASK_SIZE, myAsk);
		}

		private void OnRecordChanged()
		{
			ReadLevels();
			if (MarketDepthUpdatedEvent != null)
				MarketDepthUpdatedEvent();
		}

		private void OnRecordFieldsChanged(Record record, RecordField[] changedFields)
		{
			OnRecordChanged();
		}

		private void OnRecordStatusChanged(StatusSource source)
		{
			OnRecordChanged();
		}

		/// <summary>
		/// One price level of one market maker.
		/// </summary>
		private class Level : IMarketDepthData
		{
			private string myMMID;
			private Price myPrice;
			private long mySize;
			private DateTime myTime;
			private int myPriceChange;
			private int mySizeChange;

			public Level(string mmid, Price price, long size, DateTime time, Level before)
			{
				myMMID = mmid ?? "";
				myPrice = price;
				mySize = size;
				myTime = time;
				if (before != null)
				{
					myPriceChange = ((double)price).CompareTo((double)before.myPrice);
					mySizeChange = size.CompareTo(before.mySize);
				}
			}

			public string GetMMID() { return myMMID; }
			public string GetDisplayMMID() { return myMMID; }
			public Price GetPrice() { return myPrice; }
			public long GetSize() { return mySize; }
			public DateTime GetTime() { return myTime; }
			public char GetBaseCode() { return ' '; }
			public int GetPriceChange() { return myPriceChange; }
			public int GetSizeChange() { return mySizeChange; }
			public bool IsOMDF() { return false; }
			public bool IsUQDF() { return false; }
			public bool IsPrimary() { return false; }
			public bool IsOpen() { return true; }
			public bool IsNonParticipant() { return false; }
			public bool IsLQ() { return false; }
		}
	}
}
