namespace DalleZo.Avalanche.InstrumentSuite
{
	using System;
    using System.Runtime.Serialization;
	using System.IO;
	using System.Collections;

	using DalleZo.Utility;
	using DalleZo.Utility.Serialization;
	using System.Windows.Forms;

	using DalleZo.Avalanche.RecordSuite;
	using DalleZo.Avalanche.PlugIn;
	using DalleZo.Avalanche.Utility;

	/// <summary>
	/// Represents an open instrument.  
	/// <para>Provides access to the instrument's symbol, ergonomic name, format definition, time zone offset and in general, access to any field
	/// in the instument.
	/// </para>
	/// <para>To obtain an instance of <code>Instrument</code>, obtain an instance of <see cref="InstrumentSource"/> ( from which the chart,
	/// or whatever the data consumer is, was built from), and then call the <see cref="InstrumentSource.OpenInstrument(SymbolName)"/>.
	/// <code>Instrument</code> can be serialized and deserialized.  There are two signatures for deserialization, one takes an explicit
	/// instance of <see cref="InstrumentSource"/>, the other uses serialized instrument source.
	/// </para>
	/// <para>You can read field values via the indexer operator, or via <see cref="ReadFieldValue(string)"/>.  The relevant value
	/// types are defined in <see cref="RecordField.ValueType"/>.
	/// </para>
	/// <para>You can also read formatted values via <see cref="ReadFormattedFieldValue(string)"/>.
	/// </para>
	/// <para>You subscribe to events to be notified of status changes (<see cref="StatusChangedEvent"/>), changes
	/// in the instrument's content (<see cref="ContentChangedEvent"/>),  changes in the instrument's format
	/// definition (<see cref="FormatDefChangedEvent"/>), and changes in one or more field value (<see cref="FieldsChangedEvent"/>).
	/// </para>
	/// </summary>
	public class Instrument :
			IDisposable,
			StatusSource
	{
		/// <summary>
		/// Clones the parameter instance.  
		/// <para>If <paramref name="other"/> is not frozen, then the clone will share the underlying content with
		/// with <paramref name="other"/>, and will always reflect any changes in content that occurred in
		/// in <paramref name="other"/>.
		/// </para>
		/// <para>If <paramref name="other"/> is frozen, then the clone will cache all the relevant content
		/// that was in <paramref name="other"/> when it was frozen and will always show that content until unfrozen.
		/// </para>
		/// </summary>
		/// <param name="other"></param>
		public Instrument(Instrument other)
		{
			string analyticsName = other.AnalyticsName;
			// The clone subscribes to live changes only when the source is unfrozen; a frozen
			// source yields an unsubscribed clone whose cache is filled just below.
			Init(other.mySource, other.Symbol, analyticsName, other.Frozen);
			if (other.Frozen)
			{
				// The cache is copied rather than rebuilt, so the clone shows the values captured
				// when the source was frozen, not the current live values.
				myCache = other.myCache.Clone();
				// Set directly instead of through Frozen, because the Frozen setter would rebuild
				// the cache from live data and lose the copied snapshot.
				myFrozen = true;
			}
		}

		/// <summary>
		/// Creates an Instrument for the parameter symbol.
		/// </summary>
		/// <param name="source">source of the record for the parameter symbol</param>
		/// <param name="symbolName">the instument's symbol name</param>
		public Instrument(InstrumentSource source, string symbolName)
		{
			Init(source, symbolName, null, false);
		}

		/// <summary>
		/// Creates an Instrument for the parameter symbol (if the {analyticsName} is not null, and the source has
		/// the requested analytics, then the Instrument will reflect the value of the specified analytics).
		/// </summary>
		/// <param name="source">source of the record for the parameter symbol</param>
		/// <param name="symbolName">the instument's symbol name</param>
		/// <param name="analyticsName">the analytics name, if any to be associated with the symbol</param>
		public Instrument(InstrumentSource source, string symbolName, string analyticsName)
		{
			Init(source, symbolName, analyticsName, false);
		}
		
		/// <summary>
		/// Deserializes an Instrument from the parameter stream.
		/// <para>This variant cannot deserialize an analytics instrument.
		/// </para>
		/// </summary>
		/// <param name="source">source of the record for the Instrument</param>
		/// <param name="formatter">formatter of the parameter stream</param>
		/// <param name="stream">stream to read deserialized data from</param>
		public Instrument(InstrumentSource source, IFormatter formatter, Stream stream)
		{
			// Two layouts are accepted: a single NamedValues object, as Serialize writes it, or
			// three separate strings in the order symbol, analytics name, signature.
			object serializedVal = formatter.Deserialize(stream);
			if (serializedVal is NamedValues)
			{
				NamedValues nv = serializedVal as NamedValues;
				string symbolName	= (string)nv["SymbolName"];
				string analyticsName= (string)nv["AnalyticsName"];
				string signature	= (string)nv["Signature"];
				Init(source, symbolName, analyticsName, false);
				// The signature is applied after Init because it is stored against the record that
				// Init selects.
				Signature = signature;
				return;
			}
			
			string name = (string)serializedVal;
			string analytics = (string)formatter.Deserialize(stream);
			Init(source, name, analytics, false);
			// In the string layout the signature is read only after Init has run, so the three
			// reads must stay in stream order.
			Signature = (string)formatter.Deserialize(stream);
		}

		/// <summary>
		/// Clones this instance.  
		/// <para><see cref="Clone()"/>.
		/// </para>
		/// </summary>
		public Instrument Clone()
		{
			return new Instrument(this);
		}

		/// <summary>
		/// Clones this instance and allows for the setting of the frozen state of the clone.
		/// <para><see cref="Clone()"/>
		/// and <see cref="Frozen"/></para>
		/// </summary>
		/// <param name="freeze">frozen state of the clone</param>
		public Instrument Clone(bool freeze)
		{
			Instrument target = new Instrument(this);
			// Setting Frozen on a clone of a frozen instance to true does nothing, so the copied
			// cache is kept; setting it to false drops the cache and subscribes to live changes.
			target.Frozen = freeze;
			return target;
		}
		
		/// <summary>
		/// Serializes the Instrument to the specified stream.
		/// </summary>
		/// <param name="formatter">to be used to serialize the instrument</param>
		/// <param name="stream"></param>
		public void Serialize(IFormatter formatter, Stream stream)
		{
			NamedValues nv = new NamedValues("Instrument");
			// Keys here must match the names the deserializing constructor reads: SymbolName,
			// AnalyticsName, Signature.
			nv.Add("SymbolName", mySymbol.ToString());
			nv.Add("AnalyticsName", AnalyticsName);
			nv.Add("Signature", Signature);
			formatter.Serialize(stream, nv);
		}

		/// <summary>
		/// Disposing an Instrument decrements the reference count of the underlying record,
		/// the result of its ErgonomicName` property, and the its TimeZoneOffset.
		/// </summary>
		public void Dispose()
		{
			Deinit();
		}
		
		/// <summary>
		/// Gets or sets the analytics name for the underlying record.
		/// </summary>
		public string AnalyticsName
		{
			get
			{
				// The name is stored against the analytics proxy when there is one, and otherwise
				// against the plain record.
				return RecordAnalyticsManager.Instance.GetAnalyticsNameFor(AnalyticsOrOriginalRecord);
			}
			set
			{
				RecordAnalyticsManager.Instance.SetAnalyticsNameFor(AnalyticsOrOriginalRecord, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the analytics signature for the underlying record.
		/// </summary>
		public string Signature
		{
			get
			{
				return RecordAnalyticsManager.Instance.GetSignatureFor(AnalyticsOrOriginalRecord);
			}
			set
			{
				RecordAnalyticsManager.Instance.SetSignatureFor(AnalyticsOrOriginalRecord, value);
			}
		}
		
		/// <summary>
		/// Gets the values of the parameters to the analytic function related to the underlying record.
		/// </summary>
		public object[] ParameterValues
		{
			get
			{
				return RecordAnalyticsManager.Instance.GetParameterValuesFor(AnalyticsOrOriginalRecord);
			}
		}

		public bool HasEditableAnalyticParameters()
		{
			return IsAnalyticsRecord && AnalyticsRecord.HasEditableAnalyticParameters();
		}

		public void EditAnalyticParameters(Form parentForm, string caption)
		{
			if (IsAnalyticsRecord)
			{
				AnalyticsRecord.EditAnalyticParameters(parentForm, caption);
			}
		}
		
		public bool HasWhatIf()
		{
			return IsAnalyticsRecord && AnalyticsRecord.HasWhatIf();
		}

		public void WhatIf()
		{
			if (IsAnalyticsRecord)
			{
				AnalyticsRecord.RecordAnalytics.WhatIf(AnalyticsRecord);
			}
		}

		private RecordSuite.Record AnalyticsOrOriginalRecord
		{
			get
			{
				// Falls back to the plain record when no analytics proxy appears anywhere in the
				// wrapper chain.
				return IsAnalyticsRecord ? AnalyticsRecord : myRecord;
			}
		}
		
		private bool IsAnalyticsRecord
		{
			get
			{
				return AnalyticsRecord != null;
			}
		}

		private AnalyticsRecordProxy AnalyticsRecord
		{
			get
			{
				// The proxy chain is walked again on every access; nothing is cached.
				return ExtractAnalyticsRecordProxy(myRecord);
			}
		}

		/// <summary>
		/// Unwraps proxy layers recursively until an analytics proxy is found; returns null for
		/// null input or for a chain that ends without one.
		/// </summary>
		public static AnalyticsRecordProxy ExtractAnalyticsRecordProxy(Record baseRec)
		{
			if (baseRec is AnalyticsRecordProxy)
			{
				return baseRec as AnalyticsRecordProxy;
			}
			if (baseRec is Avalanche.ProxyKitSupport.ProxyRecord)
			{
				Avalanche.ProxyKitSupport.ProxyRecord proxyRecord = baseRec as Avalanche.ProxyKitSupport.ProxyRecord;
				return ExtractAnalyticsRecordProxy(proxyRecord.BaseRecord);
			}
			if (baseRec is Avalanche.RecordSuite.RecordProxy)
			{
				Avalanche.RecordSuite.RecordProxy proxyRecord = baseRec as Avalanche.RecordSuite.RecordProxy;
				return ExtractAnalyticsRecordProxy(proxyRecord.BaseRecord);
			}
			return null;
		}

		/// <summary>
		///  Gets or sets the frozen state of the instrument.  
		///  <para>If the instrument is frozen, any content requests return cached values as if the instrument
		///  was a snapshot instance.  If the instrument is unfrozen, any content requests are live, and the content
		///  of the instrument will change over time to reflect the underlying system.
		///  </para>
		///  <para>Changes in state are signaled by any changes in content, by a format definition change event (<see cref="FormatDefChangedEvent"/>), and
		///  by a time zone offset change event ({
		///  <see cref="ContentChangedEvent"/>
		///  . 
		///  </para><para>
		///  When freezing an Instrument, the internal cache of values should be as if you snapshotted it at
		///  that point in time.
		///  </para>
		///  <para>If you set Frozen = false, then this instance should behave in the same way as a new instance.  It should
		///  return live values as they change over time.  You can return to a frozen state at a later
		///  point in time, and the cache values should then reflect what you'd get if you had just set Frozen = true at that point
		///  in time.
		///  </para>
		/// </summary>
		public bool Frozen
		{
			get
			{
				return myFrozen;
			}
			set
			{
				// Repeating the current state is ignored, so the cache is never rebuilt or
				// subscriptions doubled by setting the same value twice.
				if (myFrozen == value)
					return;

				if (value)
				{
					// The cache is filled before unsubscribing and before myFrozen becomes true,
					// because InitCache reads through ReadFieldValue, which would otherwise go to
					// the cache that is being built.
					InitCache(out myCache);
					UnsubscribeFromChanges();
				}
				else
				{
					// Dropping the cache means a later freeze captures fresh values rather than
					// reusing old ones.
					myCache = null;
					SubscribeToChanges();
				}
				myFrozen = value;
			}
		}
		/// <summary>
		/// Returns the value of the parameter record field (parameter does not need to be valid for the source
		/// of this Instrument, but must be valid for the kit).
		/// </summary>
		/// <param name="recordField"></param>
		/// <returns>The value of the field, may be null, will be a value type for <see cref="RecordField.ValueType"/> for all valid fields in the underlying kit.
		/// </returns>
		public object ReadFieldValue(RecordField recordField)
		{
			object result;

			if (this.Frozen)
			{
				// Cache keys are upper-cased field names, so lookups must upper-case too; a field
				// missing from the cache gives null.
				result = myCache.FieldValues[recordField.Name.ToUpper()];
			}
			else
				result = myRecord.ReadField(recordField);

			return result;
		}
		/// <summary>
		/// Returns the value of the record field name, via a lookup in the instrument source object's field facet (so the name must be
		/// a valid field in the kit).
		/// </summary>
		/// <param name="fieldName"></param>
		/// <returns>The value of the field, may be null, will be a value type for <see cref="RecordField.ValueType"/> for all valid fields in the underlying kit.
		/// </returns>
		public object ReadFieldValue(string fieldName)
		{
			RecordField rf = mySource.GetField(fieldName);
			// An unknown field name gives null rather than an exception.
			if (rf == null)
				return null;
			return ReadFieldValue(rf);
		}

		/// <summary>
		/// Reads the field value, see (<see cref="ReadFieldValue(string)"/>.
		/// </summary>
		public object this[RecordField recordField]
		{
			get
			{
				return ReadFieldValue(recordField);
			}
		}

		/// <summary>
		/// Reads the field value, see (<see cref="ReadFieldValue(string)"/>.
		/// </summary>
		public object this[string fieldName]
		{
			get
			{
				return ReadFieldValue(fieldName);
			}
		}

		/// <summary>
		/// Formats a raw field value according to the rules of the required field's value type.  As this class instance maintains its own
		/// cached version of the instrument's <see cref="FormatDefinition"/> (with which to format price values), you really need to use this
		/// function if you want to present formatted values.
		/// 
		/// <para>
		/// If the value is null or has a value of its own native null, string.Empty (or an empty field ) is returned.
		/// </para>
		/// </summary>
		/// <param name="fieldValue">raw value for the field</param>
		/// <returns>formatted value</returns>
		public string FormatFieldValue(object fieldValue)
		{
			// Undefined numeric and date values, and false booleans, also format as an empty
			// string.
			if (fieldValue == null)
				return string.Empty;

			Type type = fieldValue.GetType();

			if (type == typeof(string))
			{
				return (string) fieldValue;
			}
			else if (type == typeof(SymbolName))
			{
				return ((SymbolName)fieldValue).ToString();
			}
			else if (type == typeof(Price))
			{
				// Price, TGreek and TCurrency go through FormatDefinition, which in frozen state
				// is the cached definition, so they format the way they did when frozen.
				return this.FormatDefinition.Format((Price) fieldValue);
			}
			else if (type == typeof(TVolatility))
			{
				return ((TVolatility) fieldValue).ToString();
			}
			else if (type == typeof(TGreek))
			{
				return (this.FormatDefinition.Format((TGreek) fieldValue));
			}
			else if (type == typeof(TCurrency))
			{
				return (this.FormatDefinition.Format((TCurrency) fieldValue));
			}
			else if (type == typeof(double))
			{
				double d = (double) fieldValue;
				if (!Value.IsDefined(d))
					return string.Empty;
				return d.ToString();
			}
			else if (type == typeof(int))
			{
				int d = (int) fieldValue;
				if (!Value.IsDefined(d))
					return string.Empty;
				return d.ToString();
			}
			else if (type == typeof(long))
			{
				long d = (long) fieldValue;
				if (!Value.IsDefined(d))
					return string.Empty;
				return d.ToString();
			}
			else if (type == typeof(DateTime))
			{
				DateTime dt = (DateTime) fieldValue;
				// The time zone offset is taken for this particular time when live; when frozen,
				// one offset captured at freeze time is used for every value.
				return (TimeDisplay.Format(dt, GetOffsetFromUTC(dt)));
			}
			else if (type == typeof(Date))
			{
				Date d = (Date) fieldValue;
				if (!Value.IsDefined(d))
					return string.Empty;
				return d.ToString();
			}
			else if (type == typeof(DateOrDateTime))
			{
				DateOrDateTime dt = (DateOrDateTime) fieldValue;
				if (dt.IsUndefined)
					return string.Empty;

				if (dt.HasTimeComponent)
				{
					// Only the date part is shown once the time is shifted by its offset, so the
					// shown date can differ from the stored one near midnight.
					DateOrDateTime fixedDate = new DateOrDateTime(TimeDisplay.AdjustDateTime(dt.DateTime, GetOffsetFromUTC(dt.DateTime)));
					return Value.IsDefined(fixedDate.Date) ? fixedDate.Date.ToString() : string.Empty;
				}
				else
				{
					if (!Value.IsDefined(dt.Date))
						return string.Empty;

					return dt.Date.ToString();
				}
			}
			else if (type == typeof(InstrumentType))
			{
				InstrumentType fs = fieldValue as InstrumentType;
				if (!fs.IsDefined())
					return string.Empty;
				return fs.ToString();
			}
			else if (type == typeof(bool))
			{
				bool b = (bool)fieldValue;
				// True shows as "+"; false shows as empty, the same as a missing value.
				return b ? "+" : string.Empty;
			}

			// Types not listed above are not converted with ToString; they all show this marker.
			return "<unknown type>";
        }

		/// <summary>
		/// Reads the field, and formats it.
		/// </summary>
		/// <param name="recordField">field to read</param>
		/// <returns></returns>
		public string ReadFormattedFieldValue(RecordField recordField)
		{
			try
			{
				object result = ReadFieldValue(recordField);
				// Net change gets a sign: 1.5 shows as "+" plus its formatted price, 0 shows as
				// "0", NaN shows as empty, and negatives keep their own sign from formatting.
				if (recordField == StandardRecordFields.NET_CHANGE)
				{
					// Assumes the net change value is a Price; a null or other type throws and is
					// caught below.
					double net_chng = (double)((Price)result);
					if (double.IsNaN(net_chng))
						return string.Empty;
					if (net_chng == 0.0)
						return "0";
					string strChange = FormatFieldValue(result);
					if (net_chng > 0.0)
						strChange = "+" + strChange;
					return strChange;
				}


				return FormatFieldValue(result);
			}
			catch (Exception e)
			{
				// Any failure is returned as the message text, so the caller sees the error in
				// place of the value.
				return e.Message;
			}
		}

		/// <summary>
		/// Reads the field given the field name, and formats it.
		/// </summary>
		/// <param name="fieldName">name of field to read</param>
		/// <returns></returns>
		public string ReadFormattedFieldValue(string fieldName)
		{
			// Unlike the RecordField overload, this one does not sign net change and does not
			// catch exceptions.
			return FormatFieldValue(ReadFieldValue(fieldName));
		}

		/// <summary>
		/// Gets the instrument symbol.  <see cref="DecodedSymbol"/> as well.
		/// </summary>
		public string Symbol
		{
			get
			{
				return mySymbol.Normalized;
			}
		}
		/// <summary>
		/// Gets the decoded instrument symbol.
		/// </summary>
		public string DecodedSymbol
		{
			get
			{
				return mySymbol.Decoded;
			}
		}

		private string getShortErgonomicName(bool isFrozen)
		{
			if (!isFrozen)
				return myErgonomicName.ShortName;
			else
				return this.myCache.ShortErgonomicName;
		}
		public string ShortErgonomicName
		{
			get
			{
				return getShortErgonomicName(this.Frozen);
			}
		}

		private int getDelay(bool isFrozen)
		{
			object result;
			if (isFrozen)
			{
				// Same upper-case key rule as the field cache.
				result = myCache.FieldValues[StandardRecordFields.DELAY.Name.ToUpper()];
			}
			else
				result = myRecord.ReadField(StandardRecordFields.DELAY);
			// A missing delay becomes int.MinValue, which the caller treats as undefined.
			return (result == null) ? int.MinValue : ((int)result);
		}

		private string getDelaySuffix(bool isFrozen)
		{
			int delay = getDelay(isFrozen);

			// No suffix for undefined or zero delay; a delay of 15 gives " [15]".
			if (Value.IsUndefined(delay) || (delay == 0))
				return "";

			return " [" + delay.ToString() + "]";
		}

		private string getShortErgonomicNameWithDelay(bool isFrozen)
		{
		   return getShortErgonomicName(isFrozen) + getDelaySuffix(isFrozen);
		}

		public string ShortErgonomicNameWithDelay
		{
			get
			{
				return getShortErgonomicNameWithDelay(this.Frozen);
			}
		}

		public string LongErgonomicName
		{
			get
			{
				if (!this.Frozen)
					return myErgonomicName.LongName;
				else
					return this.myCache.LongErgonomicName;
			}
		}

		public InstrumentType InstrumentType
		{
			get
			{
				return (InstrumentType) this.ReadFieldValue(StandardRecordFields.TYPE);
			}
		}

		public StatusCode StatusCode
		{
			get
			{
				if (!Frozen)
					return myStatus.StatusCode;
				else
					return myCache.StatusCode;
			}
		}
		public StatusDescription StatusDescription
		{
			get
			{
				if (!Frozen)
					return myStatus.StatusDescription;
				else
					return myCache.StatusDescription;
			}
		}

		public FormatDefinition FormatDefinition
		{
			get
			{
				if (!Frozen)
					return myFormatDef.FormatDef;
				else
					return myCache.FormatDef;
			}
		}

        public System.TimeSpan GetOffsetFromUTC(System.DateTime t)
        {
           if (!Frozen)
               return myTimeZoneOffset.GetOffsetFromUTC(t);
           else
               return myCache.OffsetFromUTC;
        }

		#region event definitions, handling, and raising

		/// <summary>
		/// Add a subscriber to the <see cref="StatusChanged"/> event.
		/// </summary>
		public event StatusChanged StatusChangedEvent
		{
			add
			{
				// Lock-free add: retries the combine until no other thread has changed the
				// delegate between the read and the swap. The other event accessors below follow
				// the same pattern.
				StatusChanged handler = eventStatusChangedEvent;
                StatusChanged d;
				do
				{
					d = handler;
					StatusChanged e = (StatusChanged)System.Delegate.Combine(d, value);
					handler = System.Threading.Interlocked.CompareExchange<StatusChanged>(ref eventStatusChangedEvent, e, d);
				}
				while (handler != d);
			}
			remove
			{
				StatusChanged handler = eventStatusChangedEvent;
                StatusChanged d;
				do
				{
					d = handler;
					StatusChanged e = (StatusChanged)System.Delegate.Remove(d, value);
					handler = System.Threading.Interlocked.CompareExchange<StatusChanged>(ref eventStatusChangedEvent, e, d);
				}
				while (handler != d);
			}
		}

		/// <summary>
		/// Called when the status of this object changes.
		/// </summary>
		/// <param name="s">object that's status has changed.</param>
		protected void OnStatusChanged(StatusSource s)
		{
			// The event field is read again for the call, so a handler removed by another thread
			// between the check and the call can still make this throw.
			if (eventStatusChangedEvent == null)
				return;
			eventStatusChangedEvent(this);
		}

		/// <summary>
		/// Add a subscriber to the <see cref="ContentChangedEvent"/> event.
		/// </summary>
		public event System.EventHandler ContentChangedEvent
		{
			add
			{
				System.EventHandler handler = eventContentChangedEvent;
				System.EventHandler d;
				do
				{
					d = handler;
					System.EventHandler e = (System.EventHandler)System.Delegate.Combine(d, value);
					handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref eventContentChangedEvent, e, d);
				}
				while (handler != d);
			}
			remove
			{
				System.EventHandler handler = eventContentChangedEvent;
				System.EventHandler d;
				do
				{
					d = handler;
					System.EventHandler e = (System.EventHandler)System.Delegate.Remove(d, value);
					handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref eventContentChangedEvent, e, d);
				}
				while (handler != d);
			}
		}

		/// <summary>
		/// Called when anything about the content of the instrument may have changed.  This includes the actual
		/// field values, the ergonomic name of the instrument, and the <see cref="TimeZoneOffset"/>.
		/// </summary>
		protected void OnContentChanged()
		{
			if (eventContentChangedEvent != null)
				eventContentChangedEvent(this, null);
		}

		/// <summary>
		/// Add a subscriber to the <see cref="FormatDefChangedEvent"/> event.
		/// </summary>
		public event System.EventHandler FormatDefChangedEvent
		{
			add
			{
				System.EventHandler handler = eventFormatDefChangedEvent;
				System.EventHandler d;
				do
				{
					d = handler;
					System.EventHandler e = (System.EventHandler)System.Delegate.Combine(d, value);
					handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref eventFormatDefChangedEvent, e, d);
				}
				while (handler != d);
			}
			remove
			{
				System.EventHandler handler = eventFormatDefChangedEvent;
				System.EventHandler d;
				do
				{
					d = handler;
					System.EventHandler e = (System.EventHandler)System.Delegate.Remove(d, value);
					handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref eventFormatDefChangedEvent, e, d);
				}
				while (handler != d);
			}
		}

		/// <summary>
		/// Add a subscriber to the <see cref="FieldsChanged"/> event.
		/// </summary>
		public event FieldsChangedDelegate FieldsChangedEvent
		{
			add
			{
				FieldsChangedDelegate handler = eventFieldsChangedEvent;
				FieldsChangedDelegate d;
				do
				{
					d = handler;
					FieldsChangedDelegate e = (FieldsChangedDelegate)System.Delegate.Combine(d, value);
					handler = System.Threading.Interlocked.CompareExchange<FieldsChangedDelegate>(ref eventFieldsChangedEvent, e, d);
				}
				while (handler != d);

			}
			remove
			{
				FieldsChangedDelegate handler = eventFieldsChangedEvent;
				FieldsChangedDelegate d;
				do
				{
					d = handler;
					FieldsChangedDelegate e = (FieldsChangedDelegate)System.Delegate.Remove(d, value);
					handler = System.Threading.Interlocked.CompareExchange<FieldsChangedDelegate>(ref eventFieldsChangedEvent, e, d);
				}
				while (handler != d);
			}
		}
		#endregion

		#region support for event processing and statuses

		private void Init(InstrumentSource source, string symbolName, string analyticsName, bool frozen)
		{
			mySource					= source;
			mySymbol					= new SymbolName(symbolName);
			if (analyticsName == null)
			{
				myRecord				= mySource.RecordFacet.GetRecordFor(mySymbol);
			}
			else
			{
				myRecord				= mySource.GetAnalyticsRecordProxyFor(mySymbol, false, analyticsName);
			}
			myFormatDef					= mySource.SymbolInfoFacet.GetFormatDefFor(mySymbol);
			myErgonomicName				= mySource.SymbolInfoFacet.GetErgonomicNameFor(mySymbol);
			myTimeZoneOffset			= mySource.SymbolInfoFacet.GetTimeZoneOffsetFor(mySymbol);

			// base all of our status off the underlying record
			myStatus					= new CompositeStatus();
			// Only the record feeds the status, although Deinit also removes the format definition
			// and time zone offset.
			myStatus.Add(myRecord);

			if (!frozen)
				SubscribeToChanges();
		}

		private void Deinit()
		{
			// Handlers are detached before the references are released, so no callback reaches an
			// instance whose fields are null.
			UnsubscribeFromChanges();

			myStatus.Remove(myRecord);
			myStatus.Remove(myFormatDef);
			myStatus.Remove(myTimeZoneOffset);
			myStatus					= null;

			// relinquish our internal references.
			myRecord.DecrementRefCount();
			// Each reference obtained in Init is released exactly once; calling Dispose twice
			// would fail on the nulled fields.
			myRecord					= null;
			myFormatDef.DecrementRefCount();
			myFormatDef					= null;
			myErgonomicName.DecrementRefCount();
			myErgonomicName				= null;
			myTimeZoneOffset.DecrementRefCount();
			myTimeZoneOffset			= null;

			// dispose of our workday checker
			if (myWorkdayChecker != null)
			{
				myWorkdayChecker.Dispose();
				myWorkdayChecker		= null;
			}
		}

		// set up our event subscriptions
		private void SubscribeToChanges()
		{
			// Unsubscribing first keeps a repeat call from attaching handlers twice; removing a
			// handler that is not attached has no effect.
			UnsubscribeFromChanges();
			myRecord.FieldsChangedEvent								+= new DalleZo.Avalanche.RecordSuite.FieldsChangedDelegate(this.OnFieldsChanged);
			myFormatDef.FormatDefChanged							+= new FormatDefChanged(this.OnFormatDefChanged);
			myErgonomicName.ErgonomicNameChanged					+= new ErgonomicNameChanged(this.OnErgonomicNameChanged);
			myTimeZoneOffset.TimeZoneOffsetChanged					+= new TimeZoneOffsetChanged(this.OnTimeZoneOffsetChanged);
			this.myStatus.StatusChangedEvent						+= new StatusChanged(this.OnStatusChanged);
		}

		// deinitialize them
		private void UnsubscribeFromChanges()
		{
			this.myRecord.FieldsChangedEvent						-= new DalleZo.Avalanche.RecordSuite.FieldsChangedDelegate(this.OnFieldsChanged);
			this.myFormatDef.FormatDefChanged						-= new FormatDefChanged(this.OnFormatDefChanged);
			this.myErgonomicName.ErgonomicNameChanged				-= new ErgonomicNameChanged(this.OnErgonomicNameChanged);
			this.myTimeZoneOffset.TimeZoneOffsetChanged				-= new TimeZoneOffsetChanged(this.OnTimeZoneOffsetChanged);
			this.myStatus.StatusChangedEvent						-= new StatusChanged(this.OnStatusChanged);
		}

		private void OnFieldsChanged(Record record, RecordField[] changedFields)
		{
			// a change in fields means a change in content
			OnContentChanged();	 
			if (this.eventFieldsChangedEvent != null)
				eventFieldsChangedEvent(record, changedFields);
		}

		private void OnFormatDefChanged(LiveFormatDef d)
		{
			if (this.eventFormatDefChangedEvent != null)
				eventFormatDefChangedEvent(this, null);

			// call OnFieldsChanged with no fields, which just makes sure that content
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

		#endregion

		#region support for snapshoting (allowing the users to request a live or snapshot version of the data)

		/// <summary>
		/// Gets or sets whether or not the underlying snapshot is a live object or a snapshot
		/// </summary>
		public bool IsSnapshot
		{
			get
			{
				return myRecord.IsSnapshot;
			}

			set
			{
				// Skips the update when the record is already in that mode, which assumes the
				// other three parts always match the record.
				if (value == myRecord.IsSnapshot)
				{
					return;
				}
				
				myRecord.IsSnapshot			= value;
				myTimeZoneOffset.IsSnapshot	= value;
				myErgonomicName.IsSnapshot	= value;
				myFormatDef.IsSnapshot		= value;
			}
		}

		/// <summary>
		/// forces a refresh of the record data, useful for snapshot refreshing
		/// </summary>
		public void Refresh()
		{
			// Live instances ignore Refresh, since their data is already current.
			if (this.IsSnapshot)
			{
				myRecord.Refresh();
				myTimeZoneOffset.Refresh();
				myErgonomicName.Refresh();
				myFormatDef.Refresh();
			}
		}

		/// <summary>
		/// returns the underlying record of our instance in case the user needs direct access to it.
		/// </summary>
		/// <returns></returns>
		public Record GetInnerRecord()
		{
			return myRecord;
		}
		#endregion

		#region support for workdate calendaring

		public IWorkdayChecker WorkdayChecker
		{
			get
			{
				if (this.myWorkdayChecker == null)
				{
					// Uses the kit's checker when it has one, otherwise a default checker; the
					// result is created once and kept until Dispose.
					IWorkdayCheckerFacet workdayCheckerFacet = mySource.Kit as IWorkdayCheckerFacet;
					if (workdayCheckerFacet != null)
					{
						myWorkdayChecker = workdayCheckerFacet.GetWorkdayCheckerFor(new SymbolName(Symbol));
					}
					else
					{
						myWorkdayChecker = new WorkdayCheckerImpl(true);
					}
				}
				return myWorkdayChecker;
			}
		}
		#endregion



		#region private support members for constructors, destructor,  snapshotting, refreshing, and live updates
		private void InitCache(out InstrumentCache cache)
		{
			cache= new InstrumentCache();
			// SortedList rejects duplicate keys, so two field names differing only in case would
			// make Add throw.
			cache.FieldValues	= new System.Collections.SortedList();

			string[]fieldNames = this.mySource.GetFieldNames();
			for (int fieldIndex =0; fieldIndex< fieldNames.Length; ++ fieldIndex)
			{
				cache.FieldValues.Add(
					fieldNames[fieldIndex].ToUpper(), // use all upper for name
					this.ReadFieldValue(fieldNames[fieldIndex]));
			}

			cache.FormatDef					= this.myFormatDef.FormatDef;
			cache.ShortErgonomicName		= this.myErgonomicName.ShortName;
            // Called with false so the name and delay are read live, because myFrozen is still
            // false while the cache is filled.
            cache.ShortErgonomicNameWithDelay = getShortErgonomicNameWithDelay(false); 
			cache.LongErgonomicName			= this.myErgonomicName.LongName;
			// The offset is taken at freeze time and used later for any time value, so a
			// daylight-saving change after freezing is not reflected.
			cache.OffsetFromUTC				= this.myTimeZoneOffset.GetOffsetFromUTC(System.DateTime.Now);
			cache.StatusCode				= myStatus.StatusCode;
			cache.StatusDescription			= myStatus.StatusDescription;
		}
		#endregion

		#region private support class
		 class InstrumentCache
		{
			public System.Collections.SortedList FieldValues;
			public FormatDefinition FormatDef;
			public string ShortErgonomicName;
            public string ShortErgonomicNameWithDelay;
			public string LongErgonomicName;
			public TimeSpan OffsetFromUTC;
			public StatusCode StatusCode;
			public StatusDescription StatusDescription;

			public InstrumentCache Clone()
			{
				InstrumentCache result = new InstrumentCache();
				// A shallow copy: the lists are separate, but the stored values are shared.
				result.FieldValues = (System.Collections.SortedList) this.FieldValues.Clone();
				result.FormatDef = this.FormatDef;
				result.ShortErgonomicName = this.ShortErgonomicName;
                result.ShortErgonomicNameWithDelay = this.ShortErgonomicNameWithDelay;
				result.LongErgonomicName = this.LongErgonomicName;
				result.OffsetFromUTC = this.OffsetFromUTC;
				result.StatusCode = StatusCode;
				result.StatusDescription = StatusDescription;
				return result;
			}
		}
		#endregion

		#region Property Backup Fields
		private bool myFrozen;

			// event variables
			private StatusChanged eventStatusChangedEvent;
			private System.EventHandler eventContentChangedEvent;
			private System.EventHandler eventFormatDefChangedEvent;
			private DalleZo.Avalanche.RecordSuite.FieldsChangedDelegate  eventFieldsChangedEvent;
			private InstrumentSource mySource;
			private SymbolName mySymbol;
			private DalleZo.Avalanche.RecordSuite.Record myRecord;
			private LiveFormatDef myFormatDef;
			private ErgonomicName myErgonomicName;
			private TimeZoneOffset myTimeZoneOffset;
			private CompositeStatus myStatus;
			private IWorkdayChecker myWorkdayChecker;
			
			private InstrumentCache myCache;
	
		#endregion
	}
}
