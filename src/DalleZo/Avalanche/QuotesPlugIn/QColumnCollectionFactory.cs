/*
 * Builds the built-in column sets for quote panes. Each public method makes an ordered array of
 * record fields and passes it to one of two private builders, which wrap each field in an SQColumn
 * and name the collection. The options, full and full-presentable sets read fields from
 * RecordAnalyticsManager.Instance at call time, so their contents depend on what that manager
 * holds then. ChangedName maps older lower-case "instrument" names to the current capitalized
 * ones.
 */
namespace DalleZo.Avalanche.QuotesPlugIn
{
	using DalleZo.Avalanche.RecordSuite;
	using DalleZo.Avalanche.PlugIn;
	using System.Collections;

	/// <summary>
	/// Creates the factory default column sets.
	/// </summary>
	public class QColumnCollectionFactory
	{
		/// <summary>
		/// Adds one column per field in array order, with no filtering or de-duplication. The name
		/// is set after the columns are added, and an empty array gives an empty named set.
		/// </summary>
		private static QColumnCollection createColumnCollection(RecordField[] flds, string colName)
		{
			QColumnCollection cc = new QColumnCollection();
			for (int i = 0; i < flds.Length; i++)
				cc.Add(new SQColumn(flds[i]));
			cc.Name = colName;
			return cc;
		}
		/// <summary>
		/// Works like createColumnCollection but skips fields whose IsPresentable is false. If no
		/// field is presentable, the result is an empty collection that still carries the name.
		/// </summary>
		private static QColumnCollection createPresentableColumnCollection(RecordField[] flds, string colName)
		{
			QColumnCollection cc = new QColumnCollection();
			for (int i = 0; i < flds.Length; i++)
				if (flds[i].IsPresentable)
				cc.Add(new SQColumn(flds[i]));
			cc.Name = colName;
			return cc;
		}

		public static QColumnCollection CreateFuturesCollection()
		{
			RecordField[] fieldSet = new RecordField[]
				{	
					StandardRecordFields.SYMBOL, 
					StandardRecordFields.BID,
					StandardRecordFields.ASK,
					StandardRecordFields.HIGH,
					StandardRecordFields.LOW,
					StandardRecordFields.LAST,
					StandardRecordFields.NET_CHANGE,
					StandardRecordFields.LAST_TIME,
					StandardRecordFields.VOLUME,
					StandardRecordFields.OPEN_INT
			
				};
			// The manager stores sets by this name, and ChangedName returns it for renamed files.
			// Both spellings must stay identical, or a renamed file would sit beside a second copy
			// of this set.
			return createColumnCollection(fieldSet, "Futures Instrument");
		}
		public static QColumnCollection CreateFutures2Collection()
		{
			RecordField[] fieldSet = new RecordField[]
				{
					StandardRecordFields.SYMBOL, 
					StandardRecordFields.LAST,
					StandardRecordFields.NET_CHANGE,
					StandardRecordFields.HIGH,
					StandardRecordFields.LOW,
					StandardRecordFields.BID,
					StandardRecordFields.ASK,
					StandardRecordFields.ACC_VOLUME,
					StandardRecordFields.OPEN_INT,
					StandardRecordFields.NEW_SETTLE,
					StandardRecordFields.PREV_SETTLE
				};
			return createColumnCollection(fieldSet, "Futures2 Instrument");
		}
		public static QColumnCollection CreateOptionsCollection()
		{
			RecordField[] fieldSet = new RecordField[]
				{
					StandardRecordFields.SYMBOL, 
					StandardRecordFields.BID,
					StandardRecordFields.ASK,
					StandardRecordFields.HIGH,
					StandardRecordFields.LOW,
					StandardRecordFields.LAST,
					StandardRecordFields.NET_CHANGE,
					StandardRecordFields.LAST_TIME,
					StandardRecordFields.VOLUME,
					StandardRecordFields.OPEN_INT,
					StandardRecordFields.STRIKE
				};
			ArrayList ar = new ArrayList(fieldSet);
			// Analytics fields are looked up by name, and any name the manager returns null for is
			// skipped. So the set holds the 11 standard columns plus between 0 and 6 analytics
			// columns.
			string[] stds = { "ImpVol", "Delta", "Gamma", "Theta", "Vega", "Rho" };
			foreach (string std in stds)
			{
				RecordField rf = RecordAnalyticsManager.Instance.GetFieldByName(std);
				if (rf != null)
					ar.Add(rf);
			};
			// The typed ToArray overload is needed here: the plain one returns object[], and the
			// cast to RecordField[] would then fail.
			RecordField[] allFields = (RecordField[]) ar.ToArray(typeof(RecordField));
			return createColumnCollection(allFields, "Options Instrument");
		}
		public static QColumnCollection CreateForexCollection()
		{
			RecordField[] fieldSet = new RecordField[]
				{
					StandardRecordFields.SYMBOL, 
					StandardRecordFields.BID,
					StandardRecordFields.ASK,
					StandardRecordFields.HIGH,
					StandardRecordFields.LOW,
					StandardRecordFields.LAST,
					StandardRecordFields.NET_CHANGE,
					StandardRecordFields.LAST_TIME,
					StandardRecordFields.DELIVERY				
				};
			return createColumnCollection(fieldSet, "Forex Instrument");
		}
		public static QColumnCollection CreatePlattsCollection()
		{
			RecordField[] fieldSet = new RecordField[]
				{	
					StandardRecordFields.SYMBOL, 
					StandardRecordFields.DESCRIPTION,
					StandardRecordFields.HIGH,
					StandardRecordFields.LOW,
					StandardRecordFields.MIDPOINT,
					StandardRecordFields.CLOSE,
					StandardRecordFields.DATE,
					StandardRecordFields.PREV_HIGH,
					StandardRecordFields.PREV_LOW
					
				};
			return createColumnCollection(fieldSet, "Platts Instrument");
		}
		public static QColumnCollection CreateIndexCollection()
		{
			RecordField[] fieldSet = new RecordField[]
				{
					StandardRecordFields.SYMBOL, 
					StandardRecordFields.HIGH,
					StandardRecordFields.LOW,
					StandardRecordFields.LAST,
					StandardRecordFields.NET_CHANGE,
					StandardRecordFields.LAST_TIME,
					StandardRecordFields.VOLUME			
				};
			return createColumnCollection(fieldSet, "Index Instrument");
		}
		public static QColumnCollection CreateFullCollection()
		{
			// Takes every field the analytics manager reports, unfiltered and in the manager's
			// order.
			RecordField[] fieldSet = RecordAnalyticsManager.Instance.GetFields();
			return createColumnCollection(fieldSet, "Full Column Set");
		}
		public static QColumnCollection CreateFullPresentableCollection()
		{
			RecordField[] fieldSet = RecordAnalyticsManager.Instance.GetFields();
			return createPresentableColumnCollection(fieldSet, "Full Presentable Column Set");
		}
		/// <summary>
		/// Holds only the SYMBOL column.
		/// </summary>
		public static QColumnCollection CreateFixedCollection()
		{
			RecordField[] fieldSet = new RecordField[]
				{
					StandardRecordFields.SYMBOL
				};
			return createColumnCollection(fieldSet, "Fixed Column Set");
		}
		internal static string ChangedName(string oldName)
		{
			// The comparisons are exact and case-sensitive, and only these five old names map.
			// Futures2 has no old form, and any other name returns null, which RenameCollections
			// treats as nothing to rename.
			if (oldName == "Futures instrument")
				return "Futures Instrument";
			else
			if (oldName == "Options instrument")
				return "Options Instrument";
			else
			if (oldName == "Forex instrument")
				return "Forex Instrument";
			else
			if (oldName == "Platts instrument")
				return "Platts Instrument";
			else
			if (oldName == "Index instrument")
				return "Index Instrument";
			else
				return null;
		}
	}
}
