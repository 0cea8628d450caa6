using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.FlashQuotes
{
    /// <summary>
    /// Builds the preset column layouts for the quote board. Each call returns a new collection, so
    /// callers may change what they get without affecting later calls.
    /// </summary>
    public class FColumnCollectionFactory
    {
        public static FColumnCollection CreateSymbolOnlyCollection()
        {
            FColumnCollection c = new FColumnCollection(); c.Name = "Symbol Only";
            c.Add(StandardRecordFields.SYMBOL);
            return c;
        }

        public static FColumnCollection CreateFuturesCollection1()
        {
            FColumnCollection c = new FColumnCollection(); c.Name = "Column Heading 1";
            //Column Heading 1
            // Pos #	1 	2 	3 	4 	5 	6 	7 	8 	9 	10
            // Column	Symbol 	Bid 	Ask 	High 	Low 	Last 	Net Chg 	Last Time 	Volume 	OI 	
            // Selected?	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	

            c.HasSummableColumns = true;
            c.Add(StandardRecordFields.SYMBOL);
            c.Add(StandardRecordFields.BID);
            c.Add(StandardRecordFields.ASK);
            c.Add(StandardRecordFields.HIGH);
            c.Add(StandardRecordFields.LOW);
            c.Add(StandardRecordFields.LAST);
            c.Add(StandardRecordFields.NET_CHANGE);
            c.Add(StandardRecordFields.LAST_TIME);
            c.Add(StandardRecordFields.VOLUME);
            c.Add(StandardRecordFields.OPEN_INT);
            return c;
        }

        public static FColumnCollection CreateFuturesCollection2()
        {
            FColumnCollection c = new FColumnCollection(); c.Name = "Column Heading 2";
            //Column Heading 2
            // Pos #	1 	2 	3 	4 	5 	6 	7 	8 	9 	10
            // Column	Symbol 	Last 	Net Chg 	Last Time 	2 " Prev 	" 3 Prev 	4 " " Prev 	High 	Low 	
            // Selected?	x 	x 	x 	x 	x 	x 	x 	x 	x 	

            c.Add(StandardRecordFields.SYMBOL);
            c.Add(StandardRecordFields.LAST);
            c.Add(StandardRecordFields.NET_CHANGE);
            c.Add(StandardRecordFields.LAST_TIME);
            c.Add(StandardRecordFields.PREV1);
            c.Add(StandardRecordFields.PREV2);
            c.Add(StandardRecordFields.PREV3);
            c.Add(StandardRecordFields.HIGH);
            c.Add(StandardRecordFields.LOW);
            return c;
        }

        public static FColumnCollection CreateFuturesCollection3()
        {
            FColumnCollection c = new FColumnCollection(); c.Name = "Column Heading 3";
            //Column Heading 3
            // Pos #	1 	2 	3 	4 	5 	6 	7 	8 	9 	
            // Column	Symbol 	Last 	Net Chg 	Last Time 	Prv Settle 	Open 	Open 2 	Close 	Close 2 	
            // Selected?	x 	x 	x 	x 	x 	x 	x 	x 	x 	

            c.Add(StandardRecordFields.SYMBOL);
            c.Add(StandardRecordFields.LAST);
            c.Add(StandardRecordFields.NET_CHANGE);
            c.Add(StandardRecordFields.LAST_TIME);
            c.Add(StandardRecordFields.PREV_SETTLE);
            c.Add(StandardRecordFields.OPEN);
            c.Add(StandardRecordFields.OPEN2);
            c.Add(StandardRecordFields.CLOSE);
            c.Add(StandardRecordFields.CLOSE2);
            return c;
        }

		public static FColumnCollection CreateOptionsCollection1()
		{
			string[] labels = { "Calls","Puts" };
			// The labels give two column groups. In the Add calls below, index 0 puts a column
			// under "Calls", 1 under "Puts", and -1 shares it between both sides.
			FColumnCollection c = new FColumnCollection(labels);c.Name = "Options Instrument A";
            //Options Instrument A
            // Pos #	1 	2 	3 	4 	5 	6 	7 	8 	9 	10 	11 	12 	13 
            // Column	Symbol 	Month and Year 	Bid 	Ask 	Last 	Last Time 	Prv Settle 	Strike 	Bid 	Ask 	Last 	Last Time 	Prv Settle 	
            // Call or Put?	"<None>" 	"<None>" 	Call 	Call 	Call 	Call 	Call 	"<None>" 	Put 	Put 	Put 	Put 	Put 	
            // Selected?	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	

            c.Add(StandardRecordFields.SYMBOL,-1);
            c.Add(SFColumn.MONTH_AND_YEAR);
            c.Add(StandardRecordFields.BID,0);
            c.Add(StandardRecordFields.ASK,0);
            c.Add(StandardRecordFields.LAST,0);
            c.Add(StandardRecordFields.LAST_TIME,0);
            c.Add(StandardRecordFields.PREV_SETTLE,0);
            // Strike sits between the call and put blocks so each strike reads across the row,
            // with calls on the left and puts on the right.
            c.Add(StandardRecordFields.STRIKE,-1);
            c.Add(StandardRecordFields.BID,1);
            c.Add(StandardRecordFields.ASK,1);
            c.Add(StandardRecordFields.LAST,1);
            c.Add(StandardRecordFields.LAST_TIME,1);
            c.Add(StandardRecordFields.PREV_SETTLE,1);
            return c;
		}

		public static FColumnCollection CreateOptionsCollection2()
		{
			string[] labels = { "Calls","Puts" };
			FColumnCollection c = new FColumnCollection(labels);c.Name = "Options Instrument B";
            //Options Instrument B
            // Pos #	1 	2 	3 	4 	5 	6 	7 	8 	9 	10 	11 	12 	13 	14 
            // Column	Symbol 	Month and Year 	Bid 	Ask 	High 	Low 	Last 	Prv Settle 	Strike 	Bid 	Ask 	High 	Low 	Last 	Prv Settle 	
            // Call or Put?	"<None>" 	"<None>" 	Call 	Call 	Call 	Call 	Call 	Call 	"<None>" 	Put 	Put 	Put 	Put 	Put 	Put 	
            // Selected?	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	

            c.Add(StandardRecordFields.SYMBOL,-1);
            c.Add(SFColumn.MONTH_AND_YEAR);
            c.Add(StandardRecordFields.BID,0);
            c.Add(StandardRecordFields.ASK,0);
            c.Add(StandardRecordFields.HIGH,0);
            c.Add(StandardRecordFields.LOW,0);
            c.Add(StandardRecordFields.LAST,0);
            c.Add(StandardRecordFields.PREV_SETTLE,0);
            c.Add(StandardRecordFields.STRIKE,-1);
            c.Add(StandardRecordFields.BID,1);
            c.Add(StandardRecordFields.ASK,1);
            c.Add(StandardRecordFields.HIGH,1);
            c.Add(StandardRecordFields.LOW,1);
            c.Add(StandardRecordFields.LAST,1);
            c.Add(StandardRecordFields.PREV_SETTLE,1);
			return c;
		}

		public static FColumnCollection CreateOptionsCollection3()
		{
			string[] labels = { "Calls","Puts" };
			FColumnCollection c = new FColumnCollection(labels);c.Name = "Options Instrument C";
            //Options Instrument C
            // Pos #	1 	2 	3 	4 	5 	6 	7 	8 	9 	10 	11 	12 	13 	14 	15 	
            // Column	Symbol 	Month and Year 	Open 	Open 2 	Close 	Close 2 	Prv Settle 	Strike 	Open 	Open 2 	Close 	Close 2 	Prv Settle 	
            // Call or Put?	"<None>" 	"<None>" 	Call 	Call 	Call 	Call 	Call 	"<None>" 	Put 	Put 	Put 	Put 	Put 	
            // Selected?	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	

            c.Add(StandardRecordFields.SYMBOL,-1);
            c.Add(SFColumn.MONTH_AND_YEAR);
            c.Add(StandardRecordFields.OPEN,0);
            c.Add(StandardRecordFields.OPEN2,0);
            c.Add(StandardRecordFields.CLOSE,0);
            c.Add(StandardRecordFields.CLOSE2,0);
            c.Add(StandardRecordFields.PREV_SETTLE,0);
            c.Add(StandardRecordFields.STRIKE,-1);
            c.Add(StandardRecordFields.OPEN,1);
            c.Add(StandardRecordFields.OPEN2,1);
            c.Add(StandardRecordFields.CLOSE,1);
            c.Add(StandardRecordFields.CLOSE2,1);
            c.Add(StandardRecordFields.PREV_SETTLE,1);
            return c;
		}

		public static FColumnCollection CreateOptionsCollection4()
		{
			string[] labels = { "Calls","Puts" };
			FColumnCollection c = new FColumnCollection(labels);c.Name = "Options Instrument D";
            //Options Instrument D
            // Pos #	1 	2 	3 	4 	5 	6 	7 	8 	9 	10 	11 	12 	
            // Column	Symbol 	Month and Year 	Last 	Net Chg 	Volume 	Open Int 	Prv Settle 	Strike 	Last 	Net Chg 	Volume 	Open Int 	Prv Settle 	
            // Call or Put?	"<None>" 	"<None>" 	Call 	Call 	Call 	Call 	Call 	"<None>" 	Put 	Put 	Put 	Put 	Put 	
            // Selected?	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	x 	

            c.Add(StandardRecordFields.SYMBOL,-1);
            c.Add(SFColumn.MONTH_AND_YEAR);
            c.Add(StandardRecordFields.LAST,0);
            c.Add(StandardRecordFields.NET_CHANGE,0);
            c.Add(StandardRecordFields.VOLUME,0);
            c.Add(StandardRecordFields.OPEN_INT,0);
            c.Add(StandardRecordFields.PREV_SETTLE,0);
            c.Add(StandardRecordFields.STRIKE,-1);
            c.Add(StandardRecordFields.LAST,1);
            c.Add(StandardRecordFields.NET_CHANGE,1);
            c.Add(StandardRecordFields.VOLUME,1);
            c.Add(StandardRecordFields.OPEN_INT,1);
            c.Add(StandardRecordFields.PREV_SETTLE,1);
			return c;
		}

		public static FColumnCollection CreateOptionsCollection5()
		{
			string[] labels = { "Calls", "Puts" };
			// This layout has no table in its comment. It mirrors the other option layouts but
			// uses analytics fields that are looked up by name at run time.
			FColumnCollection c = new FColumnCollection(labels); c.Name = "Options Instrument E";
			c.Add(StandardRecordFields.SYMBOL, -1);
			c.Add(SFColumn.MONTH_AND_YEAR);
			//ImpVol
			RecordField impvol = DalleZo.Avalanche.PlugIn.RecordAnalyticsManager.Instance
				.GetFieldByName("ImpVol");
			//Delta
			RecordField delta = DalleZo.Avalanche.PlugIn.RecordAnalyticsManager.Instance
				.GetFieldByName("Delta");
			//Gamma
			RecordField gamma = DalleZo.Avalanche.PlugIn.RecordAnalyticsManager.Instance
				.GetFieldByName("Gamma");
			//Theta
			RecordField theta = DalleZo.Avalanche.PlugIn.RecordAnalyticsManager.Instance
				.GetFieldByName("Theta");
			//Vega
			RecordField vega = DalleZo.Avalanche.PlugIn.RecordAnalyticsManager.Instance
				.GetFieldByName("Vega");
			//Add Columns
			c.Add("ImpVol", impvol, 0);
			// The same RecordField object is added once with group 0 and once with group 1, so the
			// call and put columns share one field and differ only in group.
			c.Add("Delta", delta, 0);
			c.Add("Gamma", gamma, 0);
			c.Add("Theta", theta, 0);
			c.Add("Vega", vega, 0);
			c.Add(StandardRecordFields.PREV_SETTLE, 0);
			c.Add(StandardRecordFields.STRIKE, -1);
			c.Add("ImpVol", impvol, 1);
			c.Add("Delta", delta, 1);
			c.Add("Gamma", gamma, 1);
			c.Add("Theta", theta, 1);
			c.Add("Vega", vega, 1);
			c.Add(StandardRecordFields.PREV_SETTLE, 1);
			//DTE and Expiration
			c.Add(StandardRecordFields.EXPIRATION, -1);
			c.Add(StandardRecordFields.DTE, -1);
			return c;
		}

		public static FColumnCollection CreateForexLMECollection()
		{
			FColumnCollection c = new FColumnCollection(); c.Name = "Forex & LME Instrument";
			c.Add(StandardRecordFields.SYMBOL);
			c.Add(StandardRecordFields.BID);
			c.Add(StandardRecordFields.ASK);
			c.Add(StandardRecordFields.HIGH);
			c.Add(StandardRecordFields.LOW);
			c.Add(StandardRecordFields.LAST);
			c.Add(StandardRecordFields.NET_CHANGE);
			c.Add(StandardRecordFields.LAST_TIME);
			c.Add(StandardRecordFields.DELIVERY);
			return c;
		}

		public static FColumnCollection CreatePlattsCollection()
		{
			FColumnCollection c = new FColumnCollection(); c.Name = "Platts Instrument";
			c.Add(StandardRecordFields.SYMBOL);
			// This column is given a caption but no RecordField, so it is added without a standard
			// field behind it.
			c.Add("Symbol Name", null);
			c.Add(StandardRecordFields.HIGH);
			c.Add(StandardRecordFields.LOW);
			c.Add(StandardRecordFields.MIDPOINT);
			c.Add(StandardRecordFields.CLOSE);
			c.Add(StandardRecordFields.PLATTS_INDEX);
			c.Add(StandardRecordFields.LAST_TIME);
			c.Add(StandardRecordFields.DATE);
			c.Add(StandardRecordFields.PREV_HIGH);
			c.Add(StandardRecordFields.PREV_LOW);
			// Like "Symbol Name", this column has a caption but no RecordField, so it has no
			// standard field behind it.
			c.Add("PrevIndex", null);
			return c;
		}

        public static FColumnCollection CreateEquityCollection()
        {
            FColumnCollection c = new FColumnCollection(); c.Name = "Equity Instrument";
            // Futures layout 1 and this layout are the only presets here that set
            // HasSummableColumns. Every other preset leaves it at its default.
            c.HasSummableColumns = true;
            c.Add(StandardRecordFields.SYMBOL);
            c.Add(StandardRecordFields.OPEN);
            c.Add(StandardRecordFields.HIGH);
            c.Add(StandardRecordFields.LOW);
            c.Add(StandardRecordFields.LAST);
            c.Add(StandardRecordFields.VOLUME);
            return c;
        }

        /// <summary>
        /// Returns only the symbol-only layout, for use before any instruments are known.
        /// </summary>
        public static FColumnCollection[] CreateInitialCollections()
        {
            FColumnCollection[] collections = new FColumnCollection[]
			{
				CreateSymbolOnlyCollection()
			};
            return collections;
        }

        /// <summary>
        /// Each of these Create...Collections methods returns a new array of new collections on
        /// every call. Futures gives three layouts and Options gives five, in the order they are
        /// listed.
        /// </summary>
        public static FColumnCollection[] CreateFuturesCollections()
        {
            FColumnCollection[] collections = new FColumnCollection[] 
			{
				CreateFuturesCollection1(),
				CreateFuturesCollection2(),
				CreateFuturesCollection3()
			};
            return collections;
        }

        public static FColumnCollection[] CreateOptionsCollections()
        {
            FColumnCollection[] collections = new FColumnCollection[]
			{
				CreateOptionsCollection1(),
				CreateOptionsCollection2(),
				CreateOptionsCollection3(),
				CreateOptionsCollection4(),
				CreateOptionsCollection5()
			};
            return collections;
        }

        public static FColumnCollection[] CreateForexLMECollections()
        {
            FColumnCollection[] collections = new FColumnCollection[]
			{
				CreateForexLMECollection()
			};
            return collections;
        }

		public static FColumnCollection[] CreatePlattsCollections()
		{
			FColumnCollection[] collections = new FColumnCollection[]
			{
				CreatePlattsCollection()
			};
			return collections;
		}

        public static FColumnCollection[] CreateEquityCollections()
        {
            FColumnCollection[] collections = new FColumnCollection[]
			{
				CreateEquityCollection()
			};
            return collections;
        }
    }
}
