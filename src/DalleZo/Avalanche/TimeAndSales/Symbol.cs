/*
 * Wraps one symbol's per-symbol resources, which it obtains from the facets of a Kit: its time
 * series, live format definition, ergonomic name and time zone offset, plus a quotes-only flag.
 * The constructor takes one reference to each resource, and Dispose releases each of them once.
 * The public Get* methods add a reference that the caller then owns. Changes to the ergonomic name
 * are passed on through the NameChanged delegate.
 */
using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
 
namespace DalleZo.Avalanche.TimeAndSales
{
	internal class Symbol
	{
		#region public methods
		/// <summary>
		/// Invoked with no arguments on every ergonomic name change; handlers re-read ErgonomicName
		/// for the new value.
		/// </summary>
		public VoidFunction NameChanged;
        /// <summary>
        /// Only kit and timeSeriesProperties are null-checked; the kit must also cast to each facet
        /// type, or construction throws InvalidCastException.
        /// </summary>
        public Symbol(Kit kit, SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
        {
            Param.NotNull(kit, timeSeriesProperties);
            
            TimeSeriesFacet timeSeriesFacet = (TimeSeriesFacet)kit;
            SymbolInfoFacet symbolInfoFacet = (SymbolInfoFacet)kit;
            RecordFacet recordFacet = (RecordFacet)kit;

            mySymbolName = symbol;

            myTimeSeries = timeSeriesFacet.GetTimeSeriesFor(symbol, timeSeriesProperties);
            myErgonomicName = symbolInfoFacet.GetErgonomicNameFor(symbol);
            // Dispose undoes this subscription; otherwise the name object keeps referencing this
            // instance and calling OnNameChanged.
            myErgonomicName.ErgonomicNameChanged += OnNameChanged;
            myFormatDef = symbolInfoFacet.GetFormatDefFor(symbol);
            myTimeZoneOffset = symbolInfoFacet.GetTimeZoneOffsetFor(symbol);
            myIsQuotesOnlySymbol = symbolInfoFacet.IsQuotesOnlySymbol(symbol);
        }
        /// <summary>
        /// Fields are nulled after release, so a second call throws NullReferenceException. The
        /// handler is removed before the name's reference is dropped.
        /// </summary>
        public void Dispose()
        {
            myTimeSeries.DecrementRefCount(); myTimeSeries = null;
            myFormatDef.DecrementRefCount(); myFormatDef = null;
            myErgonomicName.ErgonomicNameChanged -= OnNameChanged;
            myErgonomicName.DecrementRefCount(); myErgonomicName = null;
            myTimeZoneOffset.DecrementRefCount(); myTimeZoneOffset = null;
        }
		#endregion

		#region private methods
		private void OnNameChanged(ErgonomicName ename)
		{
			if(NameChanged != null)
			{
				NameChanged();
			}
		}
		#endregion

		#region public properties
		public override string ToString()
		{
			return mySymbolName.ToString();
		}
		public string ErgonomicName
		{
			get { return myErgonomicName.LongName; }
		}
        /// <summary>
        /// The returned object carries an extra reference that the caller must release with
        /// DecrementRefCount.
        /// </summary>
        public TimeSeries GetTimeSeries()
        {
            myTimeSeries.IncrementRefCount();
            return myTimeSeries;
        }
        public LiveFormatDef GetFormatDef()
        {
            myFormatDef.IncrementRefCount();
            return myFormatDef;
        }
		public ErgonomicName GetErgonomicName()
		{
			myErgonomicName.IncrementRefCount();
			return myErgonomicName;
		}
        public TimeZoneOffset GetTimeZoneOffset()
        {
            myTimeZoneOffset.IncrementRefCount();
            return myTimeZoneOffset;
        }
        /// <summary>
        /// After Dispose the offset field is null, so this returns a zero offset instead of
        /// throwing.
        /// </summary>
        internal TimeSpan OffsetFromUtc(DateTime t)
        {
            if (null == myTimeZoneOffset)
                return TimeSpan.FromTicks(0);
            return myTimeZoneOffset.GetOffsetFromUTC(t);
        }
		public SymbolName SymbolName
		{
			get { return mySymbolName; }
		}
        public bool IsQuotesOnlySymbol
        {
            get { return myIsQuotesOnlySymbol; }
        }
		/// <summary>
		/// Reads through the time series, so it throws once Dispose has nulled that field.
		/// </summary>
		public Aggregation Aggregation
		{
			get { return myTimeSeries.GetAggregation(); }
		}
		#endregion

		#region private data
		private TimeSeries myTimeSeries;
        private LiveFormatDef myFormatDef;
		private ErgonomicName myErgonomicName;
        private TimeZoneOffset myTimeZoneOffset;
        private SymbolName mySymbolName;
        private bool myIsQuotesOnlySymbol;
		#endregion
	}
}
