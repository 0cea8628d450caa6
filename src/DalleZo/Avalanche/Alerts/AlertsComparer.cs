/*
 * Orders alert entries of one kind for sorting by a per-kind list of field tags. Slot 0 of each
 * tag array is the primary sort field, set through the matching SortingTag property. The remaining
 * slots are a fixed fallback order, walked in turn until one field differs. Placeholder entries
 * sort after real ones in either direction. The constructor is private, so the single Instance,
 * with its Ascending flag and primary tags, is shared by every caller.
 */
using System.Collections;

namespace DalleZo.Avalanche.Alerts
{
	public class AlertsComparer: IComparer
	{
		public static readonly AlertsComparer Instance = new AlertsComparer();
		/// <summary>
		/// Flips the sign of every non-placeholder result.
		/// </summary>
		public bool Ascending = true;

		/// <summary>
		/// Slot 0 is replaced through the property, so a chosen field is compared first and again
		/// at its own slot, where it then finds no difference.
		/// </summary>
		private AlertsFieldTags[] PriceAlertsSortingTags = 
			{	AlertsFieldTags.FldNone, AlertsFieldTags.FldEnabled, 
				AlertsFieldTags.FldSymbol, AlertsFieldTags.FldField, 
				AlertsFieldTags.FldAbove, AlertsFieldTags.FldBelow, 
				AlertsFieldTags.FldNote, AlertsFieldTags.FldEMailSubject,
			};

		private AlertsFieldTags[] ConditionAlertsSortingTags = 
			{	AlertsFieldTags.FldNone, AlertsFieldTags.FldEnabled, 
				AlertsFieldTags.FldExpression, 
				AlertsFieldTags.FldNote, 
				AlertsFieldTags.FldEMailSubject 
			};

		private AlertsFieldTags[] NewsAlertsSortingTags = 
			{	AlertsFieldTags.FldNone, AlertsFieldTags.FldEnabled, 
				AlertsFieldTags.FldKeywords, AlertsFieldTags.FldService, 
				AlertsFieldTags.FldStoryID,
				AlertsFieldTags.FldNote, AlertsFieldTags.FldEMailSubject 
			};

		private AlertsFieldTags[] TimeAlertsSortingTags = 
			{	AlertsFieldTags.FldNone, AlertsFieldTags.FldEnabled, 
				AlertsFieldTags.FldTime, AlertsFieldTags.FldDay, 
				AlertsFieldTags.FldDate, 
				AlertsFieldTags.FldNote, AlertsFieldTags.FldEMailSubject 
			};

		private AlertsFieldTags[] AlertsLogSortingTags = 
		{	AlertsFieldTags.FldNone, AlertsFieldTags.FldLogTime, 
			AlertsFieldTags.FldLogMessage
		};		

		/// <summary>
		/// Uses case-insensitive, culture-invariant comparison, so "ibm" and "IBM" compare equal
		/// and the next tag decides.
		/// </summary>
		private CaseInsensitiveComparer myComparer = CaseInsensitiveComparer.DefaultInvariant;

		#region IComparer Members

		private AlertsComparer()
		{
		}

		public int Compare(object o1, object o2)
		{
			// Anything that is not an alert entry compares equal to everything.
			if (!(o1 is AlertEntry) || !(o2 is AlertEntry))
				return 0;

			// Example: a placeholder against a real entry gives 1, and the reverse gives -1.
			if (((AlertEntry)o1).IsPlaceholder)
				if (((AlertEntry)o2).IsPlaceholder)
					return 0;
				else
					return 1;
			else
				if (((AlertEntry)o2).IsPlaceholder)
					return -1;

			// Ascending gives a multiplier of 1, so the sub-comparer result is reversed when
			// Ascending is false. Only o1's type is checked, so both items are expected to be the
			// same kind; a mismatch gives a null argument to the sub-comparer.
			if (o1 is AlertPriceEntry)
				return (Ascending ? 1 : -1) * ComparePriceEntries(o1 as AlertPriceEntry, o2 as AlertPriceEntry);
			else
				if (o1 is AlertConditionEntry)
					return (Ascending ? 1 : -1) * CompareConditionEntries(o1 as AlertConditionEntry, o2 as AlertConditionEntry);
				else
					if (o1 is AlertNewsEntry)
						return (Ascending ? 1 : -1) * CompareNewsEntries(o1 as AlertNewsEntry, o2 as AlertNewsEntry);
					else
						if (o1 is AlertTimeEntry)
							return (Ascending ? 1 : -1) * CompareTimeEntries(o1 as AlertTimeEntry, o2 as AlertTimeEntry);
						else
							if (o1 is AlertLogEntry)
								return (Ascending ? 1 : -1) * CompareLogEntries(o1 as AlertLogEntry, o2 as AlertLogEntry);

			return 0;
		}

		#endregion

		/// <summary>
		/// Writes slot 0 of the price tag array, which makes the chosen field the primary key.
		/// </summary>
		public AlertsFieldTags PriceAlertSortingTag
		{
			get { return PriceAlertsSortingTags[0]; }
			set { PriceAlertsSortingTags[0] = value; }
		}

		public AlertsFieldTags ConditionAlertSortingTag
		{
			get { return ConditionAlertsSortingTags[0]; }
			set { ConditionAlertsSortingTags[0] = value; }
		}

		public AlertsFieldTags NewsAlertSortingTag
		{
			get { return NewsAlertsSortingTags[0]; }
			set { NewsAlertsSortingTags[0] = value; }
		}

		public AlertsFieldTags TimeAlertSortingTag
		{
			get { return TimeAlertsSortingTags[0]; }
			set { TimeAlertsSortingTags[0] = value; }
		}

		public AlertsFieldTags AlertLogSortingTag
		{
			get { return AlertsLogSortingTags[0]; }
			set { AlertsLogSortingTags[0] = value; }
		}

		private int ComparePriceEntries(AlertPriceEntry e1, AlertPriceEntry e2)
		{
			// With FldNone as the primary tag, every pair compares equal, even though later slots
			// hold real fields.
			if (PriceAlertsSortingTags[0] == AlertsFieldTags.FldNone)
				return 0;

			// Tags are tried in array order, and the first field that differs decides the result.
			// FldNone matches no case and is skipped.
			foreach (AlertsFieldTags curFldTag in PriceAlertsSortingTags)
				switch (curFldTag)
				{
					case AlertsFieldTags.FldEnabled:
						// Enabled entries count as smaller, so they come first in ascending order.
						if (!e1.Enabled && e2.Enabled)
							return 1;
						if (e1.Enabled && !e2.Enabled)
							return -1;
						break;

					case AlertsFieldTags.FldSymbol:
						int compareVal = myComparer.Compare(e1.Symbol, e2.Symbol);
						if (compareVal !=0) 
							return compareVal;
						break;

					case AlertsFieldTags.FldField:
						compareVal = myComparer.Compare(e1.Field, e2.Field);
						if (compareVal != 0) 
							return compareVal;
						break;

					case AlertsFieldTags.FldAbove:
						// If either threshold is NaN, neither test holds and the next tag decides.
						if (e1.DoubleValAbove < e2.DoubleValAbove) 
							return -1;
						if (e1.DoubleValAbove > e2.DoubleValAbove)
							return 1;
						break;

					case AlertsFieldTags.FldBelow:
						if (e1.DoubleValBelow < e2.DoubleValBelow) 
							return -1;
						if (e1.DoubleValBelow > e2.DoubleValBelow)
							return 1;
						break;

					case AlertsFieldTags.FldNote:
						compareVal = myComparer.Compare(e1.Note, e2.Note);
						if (compareVal != 0) 
							return compareVal;
						break;

					case AlertsFieldTags.FldEMailSubject:
						compareVal = myComparer.Compare(e1.EMailSubject, e2.EMailSubject);
						if (compareVal != 0) 
							return compareVal;
						break;					
				}				
			
			return 0;
		}

		private int CompareConditionEntries(AlertConditionEntry e1, AlertConditionEntry e2)
		{
			// Follows the price pattern: FldNone in slot 0 disables ordering, otherwise the first
			// differing field decides.
			if (ConditionAlertsSortingTags[0] == AlertsFieldTags.FldNone)
				return 0;

			foreach (AlertsFieldTags curFldTag in ConditionAlertsSortingTags)
				switch (curFldTag)
				{
					case AlertsFieldTags.FldEnabled:
						if (!e1.Enabled && e2.Enabled)
							return 1;
						if (e1.Enabled && !e2.Enabled)
							return -1;
						break;

					case AlertsFieldTags.FldExpression:
						int compareVal = myComparer.Compare(e1.Expression, e2.Expression);
						if (compareVal != 0) 
							return compareVal;
						break;

					case AlertsFieldTags.FldNote:
						compareVal = myComparer.Compare(e1.Note, e2.Note);
						if (compareVal != 0) 
							return compareVal;
						break;

					case AlertsFieldTags.FldEMailSubject:
						compareVal = myComparer.Compare(e1.EMailSubject, e2.EMailSubject);
						if (compareVal != 0) 
							return compareVal;
						break;
				}				
			
			return 0;
		}

		private int CompareNewsEntries(AlertNewsEntry e1, AlertNewsEntry e2)
		{
			if (NewsAlertsSortingTags[0] == AlertsFieldTags.FldNone)
				return 0;

			foreach (AlertsFieldTags curFldTag in NewsAlertsSortingTags)
				switch (curFldTag)
				{
					case AlertsFieldTags.FldEnabled:
						if (!e1.Enabled && e2.Enabled)
							return 1;
						if (e1.Enabled && !e2.Enabled)
							return -1;
						break;

					case AlertsFieldTags.FldKeywords:
						int compareVal = myComparer.Compare(e1.Keywords, e2.Keywords);
						if (compareVal != 0) 
							return compareVal;
						break;

					case AlertsFieldTags.FldService:
						compareVal = myComparer.Compare(e1.Service, e2.Service);
						if (compareVal != 0) 
							return compareVal;
						break;

					case AlertsFieldTags.FldStoryID:
						if (e1.StoryID < e2.StoryID) 
							return -1;
						if (e1.StoryID > e2.StoryID)
							return 1;
						break;

					// The fallback list has no FldAutoPrint, so this case is reached only when it
					// is set as the primary tag.
					case AlertsFieldTags.FldAutoPrint:
						if (!e1.AutoPrint && e2.AutoPrint)
							return 1;
						if (e1.AutoPrint && !e2.AutoPrint)
							return -1;
						break;

					case AlertsFieldTags.FldNote:
						compareVal = myComparer.Compare(e1.Note, e2.Note);
						if (compareVal != 0) 
							return compareVal;
						break;

					case AlertsFieldTags.FldEMailSubject:
						compareVal = myComparer.Compare(e1.EMailSubject, e2.EMailSubject);
						if (compareVal != 0) 
							return compareVal;
						break;
				}				
			
			return 0;
		}

		private int CompareTimeEntries(AlertTimeEntry e1, AlertTimeEntry e2)
		{
			if (TimeAlertsSortingTags[0] == AlertsFieldTags.FldNone)
				return 0;

			foreach (AlertsFieldTags curFldTag in TimeAlertsSortingTags)
				switch (curFldTag)
				{
					case AlertsFieldTags.FldEnabled:
						if (!e1.Enabled && e2.Enabled)
							return 1;
						if (e1.Enabled && !e2.Enabled)
							return -1;
						break;

					// Only the time of day is compared, so 09:30 on any date sorts before 10:00 on
					// any other date.
					case AlertsFieldTags.FldTime:
						if (e1.Time.TimeOfDay < e2.Time.TimeOfDay) 
							return -1;
						if (e1.Time.TimeOfDay > e2.Time.TimeOfDay)
							return 1;
						break;

					// Entries without Weekdays sort before weekday-repeating ones. Two entries
					// with the same Weekdays value are then ordered by date.
					case AlertsFieldTags.FldDay:
						if (!e1.Weekdays && e2.Weekdays) 
							return -1;
						if (e1.Weekdays && !e2.Weekdays)
							return 1;
						if (e1.Date.Date < e2.Date.Date) 
							return -1;
						if (e1.Date.Date > e2.Date.Date)
							return 1;
						break;

					// Compares only the date part, ignoring time of day.
					case AlertsFieldTags.FldDate:
						if (e1.Date.Date < e2.Date.Date) 
							return -1;
						if (e1.Date.Date > e2.Date.Date)
							return 1;
						break;					

					case AlertsFieldTags.FldNote:
						int compareVal = myComparer.Compare(e1.Note, e2.Note);
						if (compareVal != 0) 
							return compareVal;
						break;

					case AlertsFieldTags.FldEMailSubject:
						compareVal = myComparer.Compare(e1.EMailSubject, e2.EMailSubject);
						if (compareVal != 0) 
							return compareVal;
						break;
				}				
			
			return 0;
		}

		private int CompareLogEntries(AlertLogEntry e1, AlertLogEntry e2)
		{
			if (AlertsLogSortingTags[0] == AlertsFieldTags.FldNone)
				return 0;

			foreach (AlertsFieldTags curFldTag in AlertsLogSortingTags)
				switch (curFldTag)
				{
					case AlertsFieldTags.FldLogTime:
						// Compares the full DateTime, so the date counts as well as the time.
						if (e1.Time < e2.Time) 
							return -1;
						if (e1.Time > e2.Time) 
							return 1;
						break;

					case AlertsFieldTags.FldLogMessage:
						int compareVal = myComparer.Compare(e1.Message, e2.Message);
						if (compareVal != 0) 
							return compareVal;
						break;
				}				
			
			return 0;
		}
	} //AlertsComparer
}
