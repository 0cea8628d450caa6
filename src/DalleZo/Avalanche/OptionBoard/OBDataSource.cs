/*
 * OBDataSource keeps a static catalogue of display fields, built once by the static constructor
 * into three name-keyed Hashtables (global, instrument, analytic) and two arrays for column
 * pickers. The instance part holds a Kit, creates row and underlyer data sources, and keeps
 * registered IDataSource objects so Dispose can release them. DisplayFieldFromName and
 * RecordFieldFromName both search the maps by exact key. RecordFieldFromName reads
 * DisplayField.RecordField, which for fields without a stored link calls back into
 * RecordFieldFromName. A static flag cuts that loop short, and analytic fields then fall back to
 * RecordAnalyticsManager.
 */
using System;
using System.Collections;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordSuite;
using RHeader = DalleZo.Avalanche.Header;
using RecSuite = DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.OptionBoard
{
    /// <summary>
    /// Provides a collection of data for OBGrid
    /// </summary>
    public class OBDataSource : IDisposable
	{
		/// <summary>
		/// Each map is keyed by the same string as the Name of the DisplayField it holds.
		/// </summary>
		private static Hashtable ourGlobalDisplayFieldsMap;
		private static Hashtable ourInstrumentDisplayFieldsMap;
		private static Hashtable ourAnalyticDisplayFieldsMap;
	    /// <summary>
	    /// Filled from Hashtable.Values, so their order is the table's enumeration order, not the
	    /// order of the Add calls.
	    /// </summary>
	    private static DisplayField[] ourGlobalDisplayFields;
	    private static DisplayField[] ourInstrumentDisplayFields;
	    private Kit myKit;

        //***********************************************************************
        // For RecordFieldFromName
        private static bool ourInFieldSearching = false;

        /// <summary>
        /// Sources registered through AddDataSource, which Dispose later disposes.
        /// </summary>
        private ArrayList mySources = new ArrayList();

        //***********************************************************************
        public OBDataSource(Kit kit)
        {
            myKit = kit;
        }

	    public Kit Kit
	    {
	        get { return myKit; }
	    }

        //***********************************************************************
		/// <summary>
		/// Creates RowDataSource.
		/// </summary>
		/// <param name="callSymbol">Call symbol.</param>
		/// <param name="putSymbol">Put symbol.</param>
		/// <param name="strikeValue">Strike's value.</param>
		/// <returns>New RowDataSource.</returns>
		public OBRowDataSource CreateRowDataSource(string callSymbol, string putSymbol, double strikeValue)
		{
			// The new row source receives this instance as its owner.
			return new OBRowDataSource(this, callSymbol, putSymbol, strikeValue);
		}

        //***********************************************************************
		/// <summary>
		/// Creates Underlyer.
		/// </summary>
		/// <param name="symbol">Underlyer Symbol.</param>
		/// <returns>New UnderlyerDataSource.</returns>
		public OBUnderlyerDataSource CreateUnderlyerDataSource(string symbol)
		{
			return new OBUnderlyerDataSource(this, symbol);
		}

		/// <summary>
		/// Runs before the first use of any static member, so the maps exist before any lookup.
		/// </summary>
		static OBDataSource()
		{
			BuildFieldLists();
		}

		public static DisplayField[] GlobalDisplayFields
		{
		    get { return ourGlobalDisplayFields; }
		}

		public static DisplayField[] InstrumentDisplayFields
		{
		    get { return ourInstrumentDisplayFields; }
		}

		/// <summary>
		/// Only these four names are left-aligned. Every other name, including unknown ones, is
		/// right-aligned.
		/// </summary>
		public static RHeader.EHorAlign GetFieldAlignment(DisplayField field)
		{
			if (field.Name == "Symbol"
				|| field.Name == "Strike"
				|| field.Name == "DTE"
				|| field.Name == "Exp")
			{
				return RHeader.EHorAlign.Left;
			}
			return RHeader.EHorAlign.Right;
		}

        /// <summary>
        /// Searches global, then instrument, then analytic fields and returns the first hit. Keys
        /// are compared exactly, and a name found in no map gives null.
        /// </summary>
        public static DisplayField DisplayFieldFromName(string fieldName)
        {
            if (ourGlobalDisplayFieldsMap.Contains(fieldName))
            {
                return (DisplayField)ourGlobalDisplayFieldsMap[fieldName];
            }
            if (ourInstrumentDisplayFieldsMap.Contains(fieldName))
            {
                return (DisplayField)ourInstrumentDisplayFieldsMap[fieldName];
            }
            if (ourAnalyticDisplayFieldsMap.Contains(fieldName))
            {
                return (DisplayField)ourAnalyticDisplayFieldsMap[fieldName];
            }
            return null;
        }

        public static RecordField RecordFieldFromName(string fieldName)
		{
            // Из-за того, как устроен механизм поиска fieldName
            // для аналитических необходимо небольшое
            // отступление от алгоритма
            if (ourInFieldSearching)
            {
                return null;
            }
            ourInFieldSearching = true;

		    RecordField result = null;
            // All three checks run with no early return, so a name present in several maps would
            // take the value from the last one. The current keys are distinct.
            if (ourGlobalDisplayFieldsMap.Contains(fieldName))
            {
                result = ((DisplayField)ourGlobalDisplayFieldsMap[fieldName]).RecordField;
            }
            if (ourInstrumentDisplayFieldsMap.Contains(fieldName))
            {
                result = ((DisplayField)ourInstrumentDisplayFieldsMap[fieldName]).RecordField;
            }
            if (ourAnalyticDisplayFieldsMap.Contains(fieldName))
            {
                // Trace for "Delta": the outer call sets the flag and reads the getter. The
                // getter's link is null, so it calls in here, receives null and caches null. The
                // result is still null, so the field comes from RecordAnalyticsManager.
                result = ((DisplayField)ourAnalyticDisplayFieldsMap[fieldName]).RecordField;
                if (result == null)
                {
                    result = RecordAnalyticsManager.Instance.GetFieldByName(fieldName);
                }
            }

		    // Clears the guard so the next top-level lookup searches normally.
		    ourInFieldSearching = false;
            // A name found in no map returns null.
            return result;
        }


        /// <summary>
        /// Builds the list of fields availeble to display in the option board.
        /// </summary>
		private static void BuildFieldLists()
		{
            // Build global fields
            ourGlobalDisplayFieldsMap = new Hashtable();
            // Hashtable.Add throws on a duplicate key, so each name can be registered only once.
            ourGlobalDisplayFieldsMap.Add("Calls", new DisplayField("Calls", 
					InternalRecordFields.CALLS));
            ourGlobalDisplayFieldsMap.Add("Puts", new DisplayField("Puts", 
					InternalRecordFields.PUTS));
            ourGlobalDisplayFieldsMap.Add("DTE", new DisplayField("DTE", 
					StandardRecordFields.DTE));
            ourGlobalDisplayFieldsMap.Add("Strike",
			    new DisplayField("Strike", "Strike", "Strike Price", StandardRecordFields.STRIKE));
            ourGlobalDisplayFieldsMap.Add("Exp",
			    new DisplayField("Exp", "Exp Date", "Expiration Date", StandardRecordFields.EXPIRATION));

            // Build common fields
            ourInstrumentDisplayFieldsMap = new Hashtable();
            ourInstrumentDisplayFieldsMap.Add("Ask", new DisplayField(
					"Ask", StandardRecordFields.ASK));
            ourInstrumentDisplayFieldsMap.Add("AskSize", new DisplayField(
			    "AskSize", "Ask Size", "Ask Size", StandardRecordFields.ASK_SIZE));
            ourInstrumentDisplayFieldsMap.Add("Bid", new DisplayField(
					"Bid", StandardRecordFields.BID));
            ourInstrumentDisplayFieldsMap.Add("BidSize", new DisplayField(
			    "BidSize", "Bid Size", "Bid Size", StandardRecordFields.BID_SIZE));
            ourInstrumentDisplayFieldsMap.Add("High", new DisplayField(
					"High", StandardRecordFields.HIGH));
            ourInstrumentDisplayFieldsMap.Add("Last", new DisplayField(
					"Last", StandardRecordFields.LAST));
            // The key is "Time", but the captions read "Last Time".
            ourInstrumentDisplayFieldsMap.Add("Time", new DisplayField(
			    "Time", "Last Time", StandardRecordFields.LAST_TIME));
            ourInstrumentDisplayFieldsMap.Add("Low", new DisplayField(
					"Low", StandardRecordFields.LOW));
            ourInstrumentDisplayFieldsMap.Add("Change", new DisplayField(
					"Change", StandardRecordFields.NET_CHANGE));
            ourInstrumentDisplayFieldsMap.Add("%Change", new DisplayField(
					"%Change", StandardRecordFields.PERCENT_CHANGE));
            ourInstrumentDisplayFieldsMap.Add("OldSet", new DisplayField(
			    "OldSet", "Old Set", "Previous Settle", StandardRecordFields.PREV_SETTLE));
            ourInstrumentDisplayFieldsMap.Add("Symbol", new DisplayField(
			    "Symbol", "Symbol", "Symbol Name", StandardRecordFields.SYMBOL));
            ourInstrumentDisplayFieldsMap.Add("Volume", new DisplayField(
					"Volume", StandardRecordFields.VOLUME));
            ourInstrumentDisplayFieldsMap.Add("OpenInt", new DisplayField(
			    "OpenInt", "Open Int", "Open Interest", StandardRecordFields.OPEN_INT));
            ourInstrumentDisplayFieldsMap.Add("Recent", new DisplayField(
					"Recent", StandardRecordFields.RECENT));
            ourInstrumentDisplayFieldsMap.Add("VolumeAccum", new DisplayField(
					"VolumeAccum", StandardRecordFields.ACC_VOLUME));
            ourInstrumentDisplayFieldsMap.Add("NewSet", new DisplayField(
			    "NewSet", "New Set", "New Settle", StandardRecordFields.NEW_SETTLE));

            // Build analytics fields
            ourAnalyticDisplayFieldsMap = new Hashtable();
            // Analytic fields get no RecordField here, so RecordFieldFromName resolves them
            // through RecordAnalyticsManager.
            ourAnalyticDisplayFieldsMap.Add("ImpVol", new DisplayField(
                "ImpVol", "Imp Vol", "Implied Volatility"));
            ourAnalyticDisplayFieldsMap.Add("TheoreticalPrice", new DisplayField(
                "TheoreticalPrice", "Th Value", "Theoretical Value"));
            ourAnalyticDisplayFieldsMap.Add("Delta", new DisplayField("Delta"));
            ourAnalyticDisplayFieldsMap.Add("Gamma", new DisplayField("Gamma"));
            ourAnalyticDisplayFieldsMap.Add("Theta", new DisplayField("Theta"));
            ourAnalyticDisplayFieldsMap.Add("Vega", new DisplayField("Vega"));
            ourAnalyticDisplayFieldsMap.Add("Rho", new DisplayField("Rho"));
            ourAnalyticDisplayFieldsMap.Add("BidIV", new DisplayField("BidIV"));
            ourAnalyticDisplayFieldsMap.Add("AskIV", new DisplayField("AskIV"));
                
		    // Create arrays of fields
            ourGlobalDisplayFields = new DisplayField[ourGlobalDisplayFieldsMap.Count];
            int i = 0;
            foreach (DisplayField field in ourGlobalDisplayFieldsMap.Values)
            {
                ourGlobalDisplayFields[i] = field;
                i++;
            }
		    // Sized for instrument plus analytic fields, 17 + 9 = 26. The index is not reset
		    // between the next two loops, so analytic fields follow the instrument fields.
		    ourInstrumentDisplayFields = new DisplayField[ourInstrumentDisplayFieldsMap.Count + ourAnalyticDisplayFieldsMap.Count];
		    i = 0;
		    foreach (DisplayField field in ourInstrumentDisplayFieldsMap.Values)
		    {
		        ourInstrumentDisplayFields[i] = field;
		        i++;
		    }
		    foreach (DisplayField field in ourAnalyticDisplayFieldsMap.Values)
		    {
		        ourInstrumentDisplayFields[i] = field;
		        i++;
		    }
		}

        //***********************************************************************
        public void Dispose()
        {
            // The loop runs over a copy, so the list can change while sources are being disposed
            // without breaking the enumeration.
            IDisposable[] disposables = (IDisposable[])mySources.ToArray(typeof(IDisposable));
            foreach (IDisposable disposable in disposables)
            {
                disposable.Dispose();
            }
        }

        //***********************************************************************
        internal void AddDataSource(IDataSource ds)
        {
            mySources.Add(ds);
        }

        //***********************************************************************
        internal void RemoveDataSource(IDataSource ds)
        {
            // Removing a source that was never added does nothing.
            if (mySources.Contains(ds))
            {
                mySources.Remove(ds);
            }
        }
    }
}
