/*
 * A chart data source bound to one symbol and, optionally, a time template. Init casts the kit to
 * its two facets and fetches the time series, ergonomic name, format and time zone for the symbol.
 * It passes them to SetAll, then releases its own references with DecrementRefCount. SetSymbol and
 * SetTimeTemplate wrap the caller's properties in a SimpleTimeSeriesProperties subscribed to the
 * parent's change event when a template applies. ChangeSymbolTo then re-runs Init only if the
 * symbol or template entry differs, and TrackSubscription unsubscribes wrappers that are not kept.
 * Serialization stores just the symbol and template string, and the deserializing constructor
 * rebuilds through the same wrap-then-Init path.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;


namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class SymbolChartDataSource : ChartDataSourceBase, ISerializable, IDeserializationCallback, ReplacableSymbolDomObject, TimeTemplateUser
	{
		private SymbolName mySymbol;
		private string myTimeTemplate;
		private TimeTemplateEntry myTimeTemplateEntry;
		/// <summary>
		/// Holds the properties given to the last Init; TrackSubscription compares against it to
		/// learn whether ChangeSymbolTo actually re-initialized.
		/// </summary>
		private TimeSeriesProperties myUsedProperties;
		/// <summary>
		/// Together with mySubscribedProperties, records the parent and wrapper whose event link is
		/// currently tracked, so the link can be removed when a different wrapper replaces it.
		/// </summary>
		private TimeSeriesProperties mySubscribedParent;
		private SimpleTimeSeriesProperties mySubscribedProperties;

	    #region External

		public SymbolChartDataSource(SymbolName symbol, TimeSeriesProperties properties, Kit kit)
		{
			Init(symbol, properties, kit);
		}

		public event SymbolChartDataSourceSymbolChanged SymbolChanged;

		private void Init(SymbolName symbol, TimeSeriesProperties properties, Kit kit)
		{
			// Both casts apply to the same kit object, which must implement both facets or an
			// InvalidCastException is thrown.
			TimeSeriesFacet timeSeriesFacet = (TimeSeriesFacet)kit;
			SymbolInfoFacet symbolInfoFacet = (SymbolInfoFacet)kit;

			mySymbol = symbol;
			myUsedProperties = properties;
			myTimeTemplate = properties.TimeTemplate;
			// The entry may be null; GetNameAsDisplayed and TimeTemplateEntryDescription both
			// allow for that.
			myTimeTemplateEntry = TimeTemplatesManager.Instance.GetEntryForTemplate(myTimeTemplate, properties.Aggregation);

			TimeSeries timeSeries = timeSeriesFacet.GetTimeSeriesFor(symbol, properties);
			ErgonomicName ergonomicName = symbolInfoFacet.GetErgonomicNameFor(symbol);
			LiveFormatDef liveFormatDef = symbolInfoFacet.GetFormatDefFor(symbol);
			TimeZoneOffset timeZoneOffset = symbolInfoFacet.GetTimeZoneOffsetFor(symbol);

			SetAll(timeSeries, liveFormatDef, ergonomicName, timeZoneOffset);

			// Each object fetched above is released once SetAll has it, so Init keeps no extra
			// reference of its own.
			timeSeries.DecrementRefCount();
			ergonomicName.DecrementRefCount();
			liveFormatDef.DecrementRefCount();
			timeZoneOffset.DecrementRefCount();
		}

		private void TrackSubscription(TimeSeriesProperties parent, SimpleTimeSeriesProperties newProperties)
		{
			// Init did not run with this wrapper because ChangeSymbolTo returned early, so its
			// handler is detached from the parent and nothing is recorded.
			if (myUsedProperties != newProperties)
			{
				parent.TimeSeriesPropertiesChangedEvent -= newProperties.OnParentTimeSeriesPropertiesChanged;
				return;
			}

			// A different wrapper was tracked before; its handler is removed from its own parent
			// before the new pair is recorded.
			if (mySubscribedProperties != null && mySubscribedProperties != newProperties)
				mySubscribedParent.TimeSeriesPropertiesChangedEvent -= mySubscribedProperties.OnParentTimeSeriesPropertiesChanged;

			mySubscribedParent = parent;
			mySubscribedProperties = newProperties;
		}

		public SymbolName SymbolName
		{
			get { return mySymbol; }
		}

		/// <summary>
		/// Entered and raw kinds give the bare symbol value, and displayed kinds give the ergonomic
		/// name plus any template entry. Common, Individual and unlisted kinds give an empty
		/// string.
		/// </summary>
		public override string GetName(KindOfName kind)
		{
			switch (kind)
			{
				case KindOfName.ShortAsEntered:
				case KindOfName.LongAsEntered:
				case KindOfName.SingleLineAbsolute:
				case KindOfName.Raw:
					return mySymbol.Value;

				case KindOfName.ShortAsDisplayed:
					return GetNameAsDisplayed();

				case KindOfName.LongAsDisplayed:
					return GetNameAsDisplayed(true);

				default:
					return "";

				case KindOfName.Common:
				case KindOfName.Individual:
					return "";
			}
		}

		private string GetNameAsDisplayed(bool longName = false)
		{
			ErgonomicName value = GetErgonomicName();
			// With short name N and an entry whose ToString is T, this gives "N T"; with no entry
			// it gives just N.
			string name = (longName ? value.LongName : value.ShortName) + (myTimeTemplateEntry == null ? "" : " " + myTimeTemplateEntry.ToString());
			value.DecrementRefCount();

			return name;
		}

		public override bool IsAggregationSpecific()
		{
			return false;
		}

		public override bool IsWithDefaultField()
		{
			return true;
		}

		public override bool DependsOn(ChartDataSource chartDataSource)
		{
			// Only reference equality with itself counts; no other source is a dependency.
			return (chartDataSource == this);
		}

		public override bool TimeSeriesHasFirstTime
		{
			get
			{
				TimeSeries timeSeries = GetTimeSeries();
				// A first time exists only for intraday aggregation; the series reference is
				// released before the result is returned.
				bool hasTime = timeSeries.GetAggregation().IsIntraday;
				timeSeries.DecrementRefCount();

				return hasTime;
			}
		}

		public string TimeTemplate
		{
			get { return myTimeTemplate; }
		}

		public string TimeTemplateEntryDescription
		{
			get { return myTimeTemplateEntry == null ? null : myTimeTemplateEntry.ToString(); }
		}

		public void ChangeSymbolTo(SymbolName symbol, Kit kit, TimeSeriesProperties properties)
		{
			// Skips re-initialization only if the symbol and template string match and one more
			// case holds. Either the template is null, or the old and newly looked-up entries are
			// both null, or the old entry IsEqual the new one. Example: same symbol and template
			// but a different aggregation whose entry differs means Init runs.
			if (symbol == mySymbol && properties.TimeTemplate == myTimeTemplate &&
				(myTimeTemplate == null || myTimeTemplateEntry == null && TimeTemplatesManager.Instance.GetEntryForTemplate(myTimeTemplate, properties.Aggregation) == null ||
				myTimeTemplateEntry != null && myTimeTemplateEntry.IsEqual(TimeTemplatesManager.Instance.GetEntryForTemplate(myTimeTemplate, properties.Aggregation))))
				return;

			Init(symbol, properties, kit);

			// The event fires only when Init actually ran.
			if (SymbolChanged != null)
				SymbolChanged(symbol, properties, kit);
		}

		public void SetSymbol(SymbolName newSymbol, Kit kit, TimeSeriesProperties properties)
		{
			TimeSeriesProperties parentProperties = properties;
			// The current template is kept, combined with the caller's aggregation, for the new
			// symbol.
			if (myTimeTemplate != null)
			{
				SimpleTimeSeriesProperties newProperties = new SimpleTimeSeriesProperties(properties.Aggregation, myTimeTemplate);

				properties.TimeSeriesPropertiesChangedEvent -= newProperties.OnParentTimeSeriesPropertiesChanged;
				properties.TimeSeriesPropertiesChangedEvent += newProperties.OnParentTimeSeriesPropertiesChanged;

				properties = newProperties;
			}

			ChangeSymbolTo(newSymbol, kit, properties);
			// Only a freshly created wrapper needs its subscription tracked or discarded.
			if (properties != parentProperties)
				TrackSubscription(parentProperties, (SimpleTimeSeriesProperties)properties);
		}

		public void SetTimeTemplate(string newTimeTemplate, Kit kit, TimeSeriesProperties properties)
		{
			TimeSeriesProperties parentProperties = properties;
			// A null template passes the caller's properties through unwrapped, so Init records a
			// null template.
			if (newTimeTemplate != null)
			{
				SimpleTimeSeriesProperties newProperties = new SimpleTimeSeriesProperties(properties.Aggregation, newTimeTemplate);

				properties.TimeSeriesPropertiesChangedEvent -= newProperties.OnParentTimeSeriesPropertiesChanged;
				properties.TimeSeriesPropertiesChangedEvent += newProperties.OnParentTimeSeriesPropertiesChanged;

				properties = newProperties;
			}

			ChangeSymbolTo(mySymbol, kit, properties);
			if (properties != parentProperties)
				TrackSubscription(parentProperties, (SimpleTimeSeriesProperties)properties);
		}

	    #endregion External

		#region ISerializable Members
		/// <summary>
		/// Only the symbol text and template string are written; the time series and symbol info
		/// are fetched again on load.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Symbol", mySymbol.ToString());
			info.AddValue("TimeTemplate", myTimeTemplate);
		}

		public SymbolChartDataSource(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The streaming context must carry a dictionary holding the kit under the key
			// typeof(Kit) and the properties under "TimeSeriesProperties", or the casts fail.
			IDictionary dict = (IDictionary)context.Context;
			Kit kit = (Kit)dict[typeof(Kit)];
			TimeSeriesProperties timeSeriesProperties = (TimeSeriesProperties)dict["TimeSeriesProperties"];
			SymbolName symbol = new SymbolName(info.GetString("Symbol"));

			// Reading a missing "TimeTemplate" entry throws; the empty catch absorbs any exception
			// and leaves the properties unwrapped, so such data loads with no template.
			try
			{
				string timeTemplate = info.GetString("TimeTemplate");
				if (timeTemplate != null)
				{
					SimpleTimeSeriesProperties newProperties = new SimpleTimeSeriesProperties(timeSeriesProperties.Aggregation, timeTemplate);

					timeSeriesProperties.TimeSeriesPropertiesChangedEvent -= newProperties.OnParentTimeSeriesPropertiesChanged;
					timeSeriesProperties.TimeSeriesPropertiesChangedEvent += newProperties.OnParentTimeSeriesPropertiesChanged;

					timeSeriesProperties = newProperties;
				}
			}
			catch
			{
			}

			// The wrapper created here is not passed to TrackSubscription.
			Init(symbol, timeSeriesProperties, kit);
		}

		void IDeserializationCallback.OnDeserialization(object sender)
		{
			OnDeserialization();
		}

		protected override void OnDeserialization()
		{
			base.OnDeserialization();
		}

		#endregion ISerializable Members
	}
}
