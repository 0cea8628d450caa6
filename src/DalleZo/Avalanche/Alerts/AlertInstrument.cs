/*
 * AlertInstrument turns a text expression into a live record source, using ExpressionConverter to
 * rewrite it and RecordExpressionCreator to build it. It then takes the record, format definition,
 * ergonomic name and time zone offset from that source, and re-raises their change notifications
 * as its own events. If building the source throws, only the error message and column are kept and
 * every live member stays null; the status and description getters then fall back to
 * invalid-symbol values. AlertCondition follows the same pattern for a boolean expression and
 * forwards each new value. In both classes Dispose unhooks the handlers and calls
 * DecrementRefCount on each held object.
 */
using System;

using DalleZo.Avalanche.Alerts;
using DalleZo.Avalanche.BooleanExpressions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordFunctions;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Alerts
{
	/// <summary>
	/// Wraps one alert expression and exposes field reads, display formatting, status and the time
	/// zone offset used to show times.
	/// </summary>
	public class AlertInstrument : IDisposable, StatusSource
	{
		public event StatusChanged StatusChangedEvent;
		public event System.EventHandler ContentChangedEvent;
		public event FieldsChangedDelegate FieldsChangedEvent;

		/// <summary>
		/// Every failure inside the outer try returns before any subscription, so IsValidExpression
		/// returns false and Dispose has nothing to release; an ExpressionException supplies the
		/// error column, any other exception records column 0.
		/// </summary>
		public AlertInstrument(KitSupport.Kit kit, FieldDictionary fieldDictionary, FunctionCollection functionCollection, string expression)
		{
			myFieldDictionary = fieldDictionary;

			try
			{
				myOriginalExpression = expression;
				myExpression = ExpressionConverter.UpdateExpression(myOriginalExpression, kit);

				// Throttling is switched off only while the source is created and the previous
				// settings are put back, even if Create throws.
				RecordFacet recordFacet = kit as RecordFacet;
				// If kit is not a RecordFacet (or below, a TimeSeriesFacet), the as-cast yields
				// null and the resulting exception lands in the generic catch with column 0.
				bool oldThrottleRecordUpdates = recordFacet.ThrottleRecordUpdates;
				recordFacet.ThrottleRecordUpdates = false;

				TimeSeriesFacet timeSeriesFacet = kit as TimeSeriesFacet;
				bool oldThrottleTimeSeriesUpdates = timeSeriesFacet.ThrottleTimeSeriesUpdates;
				timeSeriesFacet.ThrottleTimeSeriesUpdates = false;

				try
				{
					// The finally restores both throttle flags whether Create returns or throws,
					// so the kit is left as it was found.
					myRecordSource = RecordExpressionCreator.Create(myExpression, kit, functionCollection, true);
				}
				finally
				{
					recordFacet.ThrottleRecordUpdates = oldThrottleRecordUpdates;
					timeSeriesFacet.ThrottleTimeSeriesUpdates = oldThrottleTimeSeriesUpdates;
				}
			}
			catch (ExpressionException e)
			{
				myRecordSource = null;
				myExpressionErrorColumn = e.InputPosition.Column;
				myExpressionError = e.Message;
				return;
			}
			catch (Exception e)
			{
				myRecordSource = null;
				myExpressionErrorColumn = 0;
				myExpressionError = e.Message;
				return;
			}

			// Dispose later calls DecrementRefCount on each of these four objects as well as on
			// the source itself.
			myRecord = myRecordSource.GetRecord();
			myFormatDef = myRecordSource.GetFormatDef();
			myErgonomicName = myRecordSource.GetErgonomicName();
			myTimeZoneOffset = myRecordSource.GetTimeZoneOffset();

			myStatus = new CompositeStatus();
			// Only the record, format definition and name make up the composite status; time zone
			// offset changes reach listeners only through ContentChangedEvent.
			myStatus.Add(myRecord, myFormatDef, myErgonomicName);

			myRecord.FieldsChangedEvent += OnFieldsChanged;
			myFormatDef.FormatDefChanged += OnFormatDefChanged;
			myErgonomicName.ErgonomicNameChanged += OnErgonomicNameChanged;
			myTimeZoneOffset.TimeZoneOffsetChanged += OnTimeZoneOffsetChanged;
			myStatus.StatusChangedEvent += OnStatusChanged;
		}

		public string OriginalExpression
		{
			get
			{
				return myOriginalExpression;
			}
		}

		public string Expression
		{
			get
			{
				return myExpression;
			}
		}

		public bool IsValidExpression()
		{
			return myRecordSource != null;
		}

		public string ExpressionErrorMessage
		{
			get
			{
				return myExpressionError;
			}
		}

		public int ExpressionErrorColumn
		{
			get
			{
				return myExpressionErrorColumn;
			}
		}

		/// <summary>
		/// A null status means construction failed or Dispose already ran; both cases report
		/// INVALID_SYMBOL.
		/// </summary>
		public StatusCode StatusCode
		{
			get
			{
				if (myStatus == null)
				{
					return StatusCode.INVALID_SYMBOL;
				}

				return myStatus.StatusCode;
			}
		}

		public StatusDescription StatusDescription
		{
			get
			{
				if (myRecord != null)
				{
					return myRecord.StatusDescription;
				}

				return new SimpleStatusDescription("Invalid Symbol");
			}
		}

		/// <summary>
		/// The offset is evaluated for the current local time on every read, so it follows
		/// daylight-saving changes; it is zero when no offset object is held.
		/// </summary>
		public TimeSpan OffsetFromUTC
		{
			get
			{
				if (myTimeZoneOffset != null)
				{
					return myTimeZoneOffset.GetOffsetFromUTC(DateTime.Now);
				}
				return new TimeSpan(0);
			}
		}

		public FormatDefinition FormatDefinition
		{
			get
			{
				return myFormatDef.FormatDef;
			}
		}

		public string ErgonomicName
		{
			get
			{
				return myErgonomicName.ShortName;
			}
		}

		/// <summary>
		/// The composite status is emptied first, while its three members are still set; every
		/// release is guarded by a null check and the field is then cleared, so a second Dispose
		/// call does nothing.
		/// </summary>
		public void Dispose()
		{
			if (myStatus != null)
			{
				myStatus.StatusChangedEvent -= OnStatusChanged;
				if (myRecord != null && myFormatDef != null && myErgonomicName != null)
				{
					myStatus.Remove(myRecord, myFormatDef, myErgonomicName);
				}

				myStatus = null;
			}

			if (myTimeZoneOffset != null)
			{
				myTimeZoneOffset.TimeZoneOffsetChanged -= OnTimeZoneOffsetChanged;
				myTimeZoneOffset.DecrementRefCount();
				myTimeZoneOffset = null;
			}

			if (myErgonomicName != null)
			{
				myErgonomicName.ErgonomicNameChanged -= OnErgonomicNameChanged;
				myErgonomicName.DecrementRefCount();
				myErgonomicName = null;
			}

			if (myFormatDef != null)
			{
				myFormatDef.FormatDefChanged -= OnFormatDefChanged;
				myFormatDef.DecrementRefCount();
				myFormatDef = null;
			}

			if (myRecord != null)
			{
				myRecord.FieldsChangedEvent -= OnFieldsChanged;
				myRecord.DecrementRefCount();
				myRecord = null;
			}

			if (myRecordSource != null)
			{
				myRecordSource.DecrementRefCount();
				myRecordSource = null;
			}
		}

		/// <summary>
		/// Unknown names give null from the shared dictionary, which FormatFieldValue renders as an
		/// empty string.
		/// </summary>
		public object ReadFieldValue(string fieldName)
		{
			RecordField recordField = myFieldDictionary[fieldName];

			if (recordField == null)
			{
				return null;
			}

			return ReadFieldValue(recordField);
		}

		public object ReadFieldValue(RecordField recordField)
		{
			if (myRecord == null || recordField == null)
			{
				return null;
			}

			return myRecord.ReadField(recordField);
		}

		/// <summary>
		/// Dispatch compares the exact runtime type, so a subclass of a listed type falls through
		/// to "&lt;unknown type&gt;". Price, TGreek and TCurrency go through the live format
		/// definition, values failing Value.IsDefined render as empty text, and a bool shows "+"
		/// for true and nothing for false.
		/// </summary>
		public string FormatFieldValue(object fieldValue)
		{
			if (fieldValue == null)
			{
				return "";
			}

			Type type = fieldValue.GetType();

			if (type == typeof(string))
			{
				return (string)fieldValue;
			}
			else if (type == typeof(SymbolName))
			{
				return ((SymbolName)fieldValue).ToString();
			}
			else if (type == typeof(Price))
			{
				return myFormatDef.FormatDef.Format((Price)fieldValue);
			}
			else if (type == typeof(TVolatility))
			{
				return ((TVolatility)fieldValue).ToString();
			}
			else if (type == typeof(TGreek))
			{
				return myFormatDef.FormatDef.Format((TGreek)fieldValue);
			}
			else if (type == typeof(TCurrency))
			{
				return myFormatDef.FormatDef.Format((TCurrency)fieldValue);
			}
			else if (type == typeof(double))
			{
				double d = (double)fieldValue;
				if (!Value.IsDefined(d))
				{
					return "";
				}

				return d.ToString();
			}
			else if (type == typeof(int) || type == typeof(int))
			{
				int i = (int)fieldValue;
				if (!Value.IsDefined(i))
				{
					return "";
				}

				return i.ToString();
			}
			else if (type == typeof(DateTime))
			{
				DateTime dateTime = (DateTime)fieldValue;
				// DateTime values are shifted by OffsetFromUTC before formatting and have no
				// undefined check.
				return TimeDisplay.Format(dateTime, OffsetFromUTC);
			}
			else if (type == typeof(Date))
			{
				Date date = (Date)fieldValue;
				if (!Value.IsDefined(date))
				{
					return "";
				}

				return date.ToString();
			}
			else if (type == typeof(DateOrDateTime))
			{
				DateOrDateTime ddt = (DateOrDateTime)fieldValue;

				// With a time part, the value is first adjusted by OffsetFromUTC and only the date
				// is shown, so the displayed date can differ from the stored one when the shift
				// crosses midnight.
				if (ddt.HasTimeComponent)
				{
					DateOrDateTime newDDT = new DateOrDateTime(TimeDisplay.AdjustDateTime(ddt.DateTime, OffsetFromUTC));

					if (!Value.IsDefined(newDDT.Date))
					{
						return "";
					}
					else
					{
						return newDDT.Date.ToString();
					}
				}
				else if (!Value.IsDefined(ddt.Date))
				{
					return "";
				}
				else
				{
					return ddt.Date.ToString();
				}
			}
			else if (type == typeof(InstrumentType))
			{
				InstrumentType instType = fieldValue as InstrumentType;

				if (!instType.IsDefined())
				{
					return "";
				}

				return instType.ToString();
			}
			else if (type == typeof(bool))
			{
				bool b = (bool)fieldValue;

				if (!b)
				{
					return "";
				}

				return "+";
			}

			return "<unknown type>";
		}

		/// <summary>
		/// For NET_CHANGE the value is read as a Price: NaN gives empty text, exactly zero gives
		/// "0" without going through the formatter, and a positive value gets a "+" prefix. For
		/// example, a change of 1.25 becomes "+" followed by the formatted 1.25, and a negative
		/// value keeps whatever sign the formatter writes.
		/// </summary>
		public string ReadFormattedFieldValue(RecordField recordField)
		{
			object o = ReadFieldValue(recordField);

			if (recordField == StandardRecordFields.NET_CHANGE)
			{
				double d = (double)(Price)o;
				if (Double.IsNaN(d))
				{
					return "";
				}

				if (d == 0)
				{
					return "0";
				}

				string ret = FormatFieldValue(o);

				if (d > 0)
				{
					ret = "+" + ret;
				}

				return ret;
			}

			return FormatFieldValue(o);
		}

		/// <summary>
		/// This overload goes straight to FormatFieldValue, so the NET_CHANGE sign handling above
		/// applies only to the RecordField overload.
		/// </summary>
		public string ReadFormattedFieldValue(string fieldName)
		{
			return FormatFieldValue(ReadFieldValue(fieldName));
		}

		private void OnStatusChanged(StatusSource source)
		{
			if (StatusChangedEvent != null)
			{
				StatusChangedEvent(this);
			}
		}

		/// <summary>
		/// Listeners receive this instance as sender and null as the event arguments.
		/// </summary>
		protected void OnContentChanged()
		{
			if (ContentChangedEvent != null)
			{
				ContentChangedEvent(this, null);
			}
		}

		/// <summary>
		/// ContentChangedEvent is raised before FieldsChangedEvent, and the original record is
		/// passed on as the source.
		/// </summary>
		private void OnFieldsChanged(Record record, RecordField[] changedFields)
		{
			OnContentChanged();

			if(FieldsChangedEvent != null)
			{
				FieldsChangedEvent(record, changedFields);
			}
		}

		/// <summary>
		/// A format change is re-raised as a field change with an empty array, so it also raises
		/// ContentChangedEvent.
		/// </summary>
		private void OnFormatDefChanged(LiveFormatDef d)
		{
			OnFieldsChanged(myRecord, new RecordField[0]);
		}

		private void OnErgonomicNameChanged(ErgonomicName ergonomicName)
		{
			OnContentChanged();
		}

		private void OnTimeZoneOffsetChanged(TimeZoneOffset timeZoneOffset)
		{
			OnContentChanged();
		}

		private FieldDictionary myFieldDictionary;
		private RecordDataSource myRecordSource;
		private Record myRecord;
		private LiveFormatDef myFormatDef;
		private ErgonomicName myErgonomicName;
		private TimeZoneOffset myTimeZoneOffset;
		private CompositeStatus myStatus;
		private int myExpressionErrorColumn;
		/// <summary>
		/// Starts empty so the message getter returns "" rather than null when the expression built
		/// without error.
		/// </summary>
		private string myExpressionError = "";
		private string myOriginalExpression;
		private string myExpression;
	}

	/// <summary>
	/// Boolean counterpart of AlertInstrument: its composite status is made of the data source and
	/// its ergonomic name, and each BooleanValueUpdated is passed on unchanged.
	/// </summary>
	public class AlertCondition : IDisposable, StatusSource
	{
		public event StatusChanged StatusChangedEvent;
		public event BooleanValueUpdatedDelegate ValueUpdatedEvent;

		public AlertCondition(KitSupport.Kit kit, FunctionCollection functionCollection, string expression)
		{
			try
			{
				myOriginalExpression = expression;
				myExpression = ExpressionConverter.UpdateExpression(myOriginalExpression, kit);
				myDataSource = RecordExpressionCreator.CreateBooleanDataSource(myExpression, kit, functionCollection, true);
			}
			catch (ExpressionException e)
			{
				myDataSource = null;
				myExpressionErrorColumn = e.InputPosition.Column;
				myExpressionError = e.Message;
				return;
			}
			catch (Exception e)
			{
				myDataSource = null;
				myExpressionErrorColumn = 0;
				myExpressionError = e.Message;
				return;
			}
			myErgonomicName = myDataSource.GetErgonomicName();

			myStatus = new CompositeStatus();
			myStatus.Add(myDataSource, myErgonomicName);

			myDataSource.BooleanValueUpdated += OnValueUpdated;
			myErgonomicName.ErgonomicNameChanged += OnErgonomicNameChanged;
			myStatus.StatusChangedEvent += OnStatusChanged;
		}

		public bool IsValidExpression()
		{
			return (myDataSource != null);
		}

		public string ExpressionErrorMessage
		{
			get
			{
				return myExpressionError;
			}
		}

		public int ExpressionErrorColumn
		{
			get
			{
				return myExpressionErrorColumn;
			}
		}

		public StatusCode StatusCode
		{
			get
			{
				if (myStatus == null)
				{
					return StatusCode.INVALID_SYMBOL;
				}

				return myStatus.StatusCode;
			}
		}

		public StatusDescription StatusDescription
		{
			get
			{
				if (myDataSource != null)
				{
					return myDataSource.StatusDescription;
				}

				// Without a data source, the description includes the converted expression text.
				return new SimpleStatusDescription(myExpression + ": Invalid expression");
			}
		}

		public string ErgonomicName
		{
			get
			{
				if (myErgonomicName != null)
				{
					return myErgonomicName.ShortName;
				}

				// Falls back to the converted expression when no ergonomic name is available.
				return myExpression;
			}
		}

		public void Dispose()
		{
			if (myStatus != null)
			{
				myStatus.StatusChangedEvent -= OnStatusChanged;
				if (myDataSource != null && myErgonomicName != null)
				{
					myStatus.Remove(myDataSource, myErgonomicName);
				}

				myStatus = null;
			}

			if (myErgonomicName != null)
			{
				myErgonomicName.ErgonomicNameChanged -= OnErgonomicNameChanged;
				myErgonomicName.DecrementRefCount();
				myErgonomicName = null;
			}

			if (myDataSource != null)
			{
				myDataSource.BooleanValueUpdated -= OnValueUpdated;
				myDataSource.DecrementRefCount();
				myDataSource = null;
			}
		}

		private void OnStatusChanged(StatusSource source)
		{
			if (StatusChangedEvent != null)
			{
				StatusChangedEvent(this);
			}
		}

		private void OnValueUpdated(bool newValue)
		{
			if (ValueUpdatedEvent != null)
			{
				ValueUpdatedEvent(newValue);
			}
		}

		/// <summary>
		/// A name change is reported to listeners as a status change, with this instance as the
		/// source.
		/// </summary>
		private void OnErgonomicNameChanged(ErgonomicName ergonomicName)
		{
			OnStatusChanged(this);
		}

		private BooleanDataSource myDataSource;
		private ErgonomicName myErgonomicName;
		private CompositeStatus myStatus;
		private int myExpressionErrorColumn;
		private string myExpressionError = "";
		private string myOriginalExpression;
		private string myExpression;
	}
}
