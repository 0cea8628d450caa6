#region Using directives

using System;
using System.Collections;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Welmenia.Charts;

#endregion

namespace DalleZo.Avalanche.Charts
{
    /// <summary>
    /// A ForwardCurveDataSource that is static, i.e. that does not parse its input string
    /// when used.
    /// </summary>
    [Serializable]
    public class StaticForwardCurveDataSource : RefCountedImpl, ForwardCurveDataSource
    {
        private ChartDataSource[] myInputs;
        private string[] mySymbolNames;
        private ErgonomicName[] myErgonomicNames;
        private int[] myAlignments;
        private DateTime[] myExpDateOverrides;
        private bool[] myExpDateOverridesPresent;
        private AtDate myAtDate;
        private Kit myKit;
        TimeSeriesProperties myTimeSeriesProperties;
        private string myAggregationName;
        private TimeSeriesProperties myInputTimeSeriesProperties;
        private TimeSeriesProxy myTimeSeries = new TimeSeriesProxy();
        private LiveFormatDefPlaceholder myFormatDef = new LiveFormatDefPlaceholder();
        private ErgonomicNamePlaceholder myErgonomicName = new ErgonomicNamePlaceholder();
        private TimeZoneOffsetPlaceholder myTimeZoneOffset = new TimeZoneOffsetPlaceholder();

        #region Constructors

        /// <summary>
        /// Constructor that serves data from live objects.
        /// </summary>
        /// <param name="kit">our toplevel</param>
        /// <param name="timeSeriesProperties">our settings of aggregation</param>
        /// <param name="symbolNames">the various fields we're constructed from, in encoded
        /// form</param>
        /// <param name="alignments">the alignment of each of our fields</param>
        /// <param name="expDateOverrides">the dates of each of our fields</param>
        /// <param name="atTime">the intial time for which we were created</param>
        /// <param name="aggString">a string representation of our aggregation</param>
        /// <param name="fullCreate">should we make the full dataset, or just
        /// the symbol names to allow us to be cloned?</param>
        public StaticForwardCurveDataSource(Kit kit,
				TimeSeriesProperties timeSeriesProperties, 
				string[] symbolNames, 
				int[] alignments, 
				DateTime[] expDateOverrides, 
				DateTime atTime, string aggString, 
				bool fullCreate)
        {
            myKit = kit;
            myTimeSeriesProperties = timeSeriesProperties;
            myAggregationName = aggString;
            // With no aggregation string, the inputs share the display properties. Otherwise they
            // get their own parsed aggregation.
            myInputTimeSeriesProperties
                    = myAggregationName == null ? myTimeSeriesProperties
                    : new SimpleTimeSeriesProperties(Aggregation.Parse(myAggregationName));
            // An absolute at-date of DateTime.MaxValue is treated throughout as real time.
            myAtDate = new AbsoluteAtDate(atTime);

            if (fullCreate)
            {
                myInputs = new ChartDataSource[symbolNames.Length];
                myErgonomicNames = new ErgonomicName[symbolNames.Length];
                for (int i = 0; i < symbolNames.Length; ++ i)
                {
                    string s = SymbolNameEncoder.Decode(symbolNames[i]);
                    myInputs[i] 
					= new SymbolChartDataSource(new SymbolName(s), 
                                                    myInputTimeSeriesProperties, myKit);

                    // Each input name is watched so the compound name is rebuilt whenever any of
                    // them changes. dispose unhooks the handler and releases these names.
                    myErgonomicNames[i] = ((SymbolInfoFacet) myKit).GetErgonomicNameFor(new SymbolName(s));
                    myErgonomicNames[i].ErgonomicNameChanged += OnInputErgonomicNameChanged;
                }
                myAlignments = alignments;
                myExpDateOverrides = expDateOverrides;
            }
            else
            {
                myExpDateOverridesPresent = new bool[expDateOverrides.Length];
                for (int i = 0; i < expDateOverrides.Length; ++ i)
                {
                    // In the clone-only form, only presence of an override is kept.
                    // DateTime.MaxValue means none.
                    myExpDateOverridesPresent[i] = !expDateOverrides[i].Equals(DateTime.MaxValue);
                }
                mySymbolNames = symbolNames;
            }
            CommonInit(fullCreate);
        }

        /// <summary>
        /// Constructor that serves data from live objects.  This is a relative version.
        /// </summary>
        /// <param name="kit">our toplevel</param>
        /// <param name="timeSeriesProperties">our settings of aggregation</param>
        /// <param name="symbolNames">the various fields we're constructed from, in encoded
        /// form</param>
        /// <param name="alignments">the alignment of each of our fields</param>
        /// <param name="expDateOverrides">the dates of each of our fields</param>
        /// <param name="unit">the unit of the relative time</param>
        /// <param name="offset">the offset of the relative time</param>
        /// <param name="aggString">a string representation of our aggregation</param>
        /// <param name="fullCreate">should we make the full dataset, or just
        /// the symbol names to allow us to be cloned?</param>
        public StaticForwardCurveDataSource(Kit kit, 
				TimeSeriesProperties timeSeriesProperties, 
				string[] symbolNames, 
                int[] alignments,
                DateTime[] expDateOverrides,
                char unit,
                int offset,
				string aggString, 
				bool fullCreate)
        {
            myKit = kit;
            myTimeSeriesProperties = timeSeriesProperties;
            myAggregationName = aggString;
            myInputTimeSeriesProperties
                    = myAggregationName == null ? myTimeSeriesProperties
                    : new SimpleTimeSeriesProperties(Aggregation.Parse(myAggregationName));
            myAtDate = new RelativeAtDate(unit, offset);

            if (fullCreate)
            {
                myInputs = new ChartDataSource[symbolNames.Length];
                myErgonomicNames = new ErgonomicName[symbolNames.Length];
                for (int i = 0; i < symbolNames.Length; ++ i)
                {
                    string s = SymbolNameEncoder.Decode(symbolNames[i]);
                    myInputs[i] 
					= new SymbolChartDataSource(new SymbolName(s), 
                                                    myInputTimeSeriesProperties, myKit);
                    myErgonomicNames[i] = ((SymbolInfoFacet) myKit).GetErgonomicNameFor(new SymbolName(s));
                    myErgonomicNames[i].ErgonomicNameChanged += OnInputErgonomicNameChanged;
                }
                myAlignments = alignments;
                myExpDateOverrides = expDateOverrides;
            }
            else
            {
                myExpDateOverridesPresent = new bool[expDateOverrides.Length];
                for (int i = 0; i < expDateOverrides.Length; ++ i)
                {
                    myExpDateOverridesPresent[i] = !expDateOverrides[i].Equals(DateTime.MaxValue);
                }
                mySymbolNames = symbolNames;
            }
            CommonInit(fullCreate);
        }

        #endregion Constructors

        /// <summary>
        /// Handles an event from an input.
        /// </summary>
        /// <param name="n">the calling ErgonomicName</param>
        private void OnInputErgonomicNameChanged(ErgonomicName n)
        {
            RecreateErgonomicName();
        }

        /// <summary>
        /// Shared init code.
        /// </summary>
        private void CommonInit(bool fullCreate)
        {
            if (fullCreate)
            {
                RecreateErgonomicName();
            }

            // A settings change rebuilds with fullCreate only when myInputs exists, because a
            // clone-only instance has a null myInputs.
            myTimeSeriesProperties.TimeSeriesPropertiesChangedEvent
                    += OnTimeSeriesPropertiesChangedEvent;

            // Only a relative at-date subscribes to the shared timer. dispose relies on the same
            // test to unsubscribe.
            if (myAtDate.IsRelative)
            {
                SharedTimer.Subscribe(OnTimerTick);
            }

            CommonReinit(fullCreate);
        }

        /// <summary>
        /// Recreates our ErgonomicName after one of our inputs has changed.
        /// </summary>
        private void RecreateErgonomicName()
        {
            CompoundErgonomicName cen = new CompoundErgonomicName();
            cen.Append(GetNameAsEntered(), GetCommonName());
            myErgonomicName.SetErgonomicName(cen);
            // SetErgonomicName is called before this reference is dropped, so the placeholder
            // holds the compound name from then on.
            cen.DecrementRefCount();
        }

        /// <summary>
        /// Handler for the TimeSeriesPropertiesChanged event.
        /// </summary>
        /// <param name="prop">the object changed</param>
        private void OnTimeSeriesPropertiesChangedEvent(TimeSeriesProperties prop)
        {
            CommonReinit(myInputs != null);
        }

        /// <summary>
        /// Handler for timer events.
        /// </summary>
        /// <param name="sender">self</param>
        /// <param name="args">more info</param>
        private void OnTimerTick(object sender, EventArgs args)
        {
                // The reference time is reset only when it rolls. This moves the relative at-date
                // forward so the curve is rebuilt once per roll, not once per tick.
                DateTime rightNow = DateTime.Now;
                RelativeAtDate atDate = (RelativeAtDate) myAtDate;
                if (atDate.HasReferenceTimeRolled(rightNow))
                {
                    atDate.ResetReferenceTime(rightNow);
                    CommonReinit(myInputs != null);
                }
        }



		/// <summary>
		/// Shared reinit code.
		/// </summary>
		private void CommonReinit(bool fullCreate)
		{
			ArrayList allTimeSeries = new ArrayList();
			ArrayList allRecords = new ArrayList();
			ArrayList allHistoricRecords = new ArrayList();
			ArrayList allExpirationDates = new ArrayList();
			ArrayList allSymbolNames = new ArrayList();

			if (fullCreate) 
			{
				for (int i = 0; i < myInputs.Length; ++ i)
				{
					ChartDataSource s = myInputs[i];
					// We already know it's encoded appropriately
					string symbolName = SymbolNameEncoder.Decode(s.GetName(KindOfName.Raw));
					if (!(s is SymbolChartDataSource))
					{
						DecrementRefCount();
						throw new Exception("Not a symbol: " + symbolName);
					}

					// Let's find the exact date to use
					DateTime expDate;
					// DateTime.MaxValue in an override slot means "no override". The expiry is
					// then worked out from the symbol name.
					if (myExpDateOverrides[i].Equals(DateTime.MaxValue))
					{
                        string dummy1;
                        string dummy2;
                        string dummy3;
                        string dummy4;
                        string dummy5;
                        string remainder;
                        int expMonth;
                        int expYear;

						CommonSymbolNameSegmenter
								.ProcessSymbolName(symbolName, 
								                   out dummy1, 
								                   out dummy2, 
								                   out dummy3, 
								                   out dummy4, 
								                   out dummy5, 
								                   out remainder, 
								                   out expMonth, 
								                   out expYear);
						// The month/year from the segmenter is used only when a month was found
						// and neither the third nor the fourth segment is present. Otherwise the
						// whole symbol name goes to FuturesSymbolReplacer, and it returns
						// DateTime.MinValue for a name it cannot resolve.
						if (expMonth == -1 || dummy3 != null || dummy4 != null)
						{
							expDate 
									= FuturesSymbolReplacer.GetExpDateFor(symbolName);
							if (expDate == DateTime.MinValue)
							{
								// The reference count is dropped before throwing, so a partly
								// built object does not stay counted.
								DecrementRefCount();
								throw new Exception("Invalid futures symbol: " 
										+ symbolName);
							}
						}
						else
						{
							string exchange = "";
							// The exchange is the part of the first segment past the length of the
							// root. For example, if the first segment is "CL-ICE" and the root is
							// "CL", the exchange is "-ICE". When the first segment is no longer
							// than the root, the exchange stays empty.
							if (dummy1.Length > dummy2.Length)
							{
								exchange = dummy1.Substring(dummy2.Length)
										.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
							}
							// Only the three suffixes listed here set the globex flag passed to
							// the expiry lookup.
							bool globex = exchange.EndsWith("-ICE") 
									|| exchange.EndsWith("-SGX")
									|| exchange.EndsWith("-EEX");
							string rootSymbol = dummy2
									.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
							expDate 
									= FuturesSymbolReplacer.GetExpDateFor(expYear, 
										expMonth, 
										rootSymbol, 
										exchange, 
										globex);
						}
					}
					else
					{
						expDate = myExpDateOverrides[i];
					}
		
					// Now let's correct for alignment
					DateTime newExpDate 
							= ExpDateCorrector.CorrectDateTime(expDate, 
									myAlignments[i], 
									myTimeSeriesProperties.Aggregation);
					allExpirationDates.Add(newExpDate);
					allSymbolNames.Add(symbolName);
				}


				// A simple inefficient sort
				for (int i = myInputs.Length - 1; i >= 1; -- i)
				{
					for (int j = 1; j	 <= i; ++ j)
					{
						DateTime a = (DateTime) allExpirationDates[j - 1];
						// Bubble sort keyed on the corrected expiry dates. Every swap must move
						// all four parallel arrays and both lists together, or an input would end
						// up paired with another contract's alignment, override or name.
						DateTime b = (DateTime) allExpirationDates[j];
						if (DateTime.Compare(a, b) > 0)
						{
							ChartDataSource s = myInputs[j - 1];
							DateTime o = myExpDateOverrides[j - 1];
							ErgonomicName n = myErgonomicNames[j - 1];
							int alignment = myAlignments[j - 1];
							myInputs[j - 1] = myInputs[j];
							myExpDateOverrides[j - 1] = myExpDateOverrides[j];
							myErgonomicNames[j - 1] = myErgonomicNames[j];
							myAlignments[j - 1] = myAlignments[j];
							myInputs[j] = s;
							myExpDateOverrides[j] = o;
							myErgonomicNames[j] = n;
							myAlignments[j] = alignment;
							DateTime expDate = (DateTime) allExpirationDates[j];
							// The list is rotated instead of assigned by index, which for two
							// adjacent slots is the same as swapping them. After each outer pass
							// the latest date remaining has moved to position i.
							allExpirationDates.RemoveAt(j);
							allExpirationDates.Insert(j - 1, expDate);
							string symbolName = (string) allSymbolNames[j];
							allSymbolNames.RemoveAt(j);
							allSymbolNames.Insert(j - 1, symbolName);
						}
					}
				}

				for (int i = 0; i < myInputs.Length; ++ i)
				{
					ChartDataSource s = myInputs[i];
					// We already know it's encoded appropriately
					string symbolName = (string) allSymbolNames[i];

					// An at-date of DateTime.MaxValue means live prices. This same test chooses
					// which of the three lists gets filled. The filter and builder below repeat
					// the test, so every branch adds to the list that later reads it.
					if (myAtDate.DateTime.Equals(DateTime.MaxValue)) 
					{
						// Current data
						Record r
							= ((RecordFacet) myKit).GetRecordFor(new SymbolName(symbolName));
						allRecords.Add(r);
					}
					else if 
						(myInputTimeSeriesProperties.Aggregation == Aggregation.Daily)
					{
						Record r = ((RecordFacet) myKit)
								.GetHistoricRecordFor(new SymbolName(symbolName),
										myAtDate.DateTime,
										Aggregation.Daily, false);
						allHistoricRecords.Add(r);
					}
					else
					{
						TimeSeries t = s.GetTimeSeries();
						allTimeSeries.Add(t);
					}
				}
			}
			else 
			{
				for (int i = 0; i < mySymbolNames.Length; ++ i)
				{
					// This is a clone-only setup. It checks that every non-overridden symbol
					// resolves to an expiry, so an invalid name fails here rather than when the
					// full object is built. It keeps no data.
					string symbolName = mySymbolNames[i];

					// Confirm that nothing bad will happen later
					if (!myExpDateOverridesPresent[i])
					{
                        string dummy1;
                        string dummy2;
                        string dummy3;
                        string dummy4;
                        string dummy5;
                        string remainder;
                        int expMonth;
                        int expYear;
						CommonSymbolNameSegmenter
								.ProcessSymbolName(symbolName, 
								                   out dummy1, 
								                   out dummy2, 
								                   out dummy3, 
								                   out dummy4, 
								                   out dummy5, 
								                   out remainder, 
								                   out expMonth, 
								                   out expYear);
						if (expMonth == -1 || dummy3 != null ||
							dummy4 != null)
						{
							DateTime expDate 
									= FuturesSymbolReplacer.GetExpDateFor(symbolName);
							if (expDate == DateTime.MinValue)
							{
								DecrementRefCount();
								throw new Exception("Invalid futures symbol: " 
										+ symbolName);
							}
						}
					}
				}
			}
			

			if (fullCreate && allExpirationDates.Count > 0)
			{
				Aggregation aggregation 
					= myTimeSeriesProperties.Aggregation;
				// A curve is built only at daily or coarser display aggregation. Otherwise control
				// falls through to the empty series below.
				bool problemFixed = aggregation.IsDailyOrGreater;
				if (problemFixed)
				{
					ArrayList timeSeries = new ArrayList();
					ArrayList historicRecords = new ArrayList();
					ArrayList records = new ArrayList();
					ArrayList historicExpirationDates = new ArrayList();
					ArrayList historicSymbolNames = new ArrayList();
					for (int i = 0; i < allExpirationDates.Count; ++ i)
					{
						// Contracts that expired before a historic at-date are left out. For live
						// data every contract is kept. The index i stays aligned across all lists
						// because they were filled in the same sorted order.
						if (DateTime.Compare((DateTime) allExpirationDates[i],
								myAtDate.DateTime) < 0 && !myAtDate.DateTime.Equals(DateTime.MaxValue))
						{
						
						}
						else
						{
							historicExpirationDates.Add(allExpirationDates[i]);
							historicSymbolNames.Add(allSymbolNames[i]);
						
							if (myAtDate.DateTime.Equals(DateTime.MaxValue))
							{
								records.Add(allRecords[i]);
							}
							else if 
									(myInputTimeSeriesProperties.Aggregation 
											== Aggregation.Daily)
							{
								historicRecords.Add(allHistoricRecords[i]);
							}
							else
							{
								timeSeries.Add(allTimeSeries[i]);
							}
						}
					}
					
					// If every contract is filtered out, the empty series is used instead.
					if (historicExpirationDates.Count > 0)
					{
						TimeSeries t;
						if (myAtDate.DateTime.Equals(DateTime.MaxValue))
						{
							t = new RealTimeForwardCurveTimeSeries(myTimeSeriesProperties,
									records, historicExpirationDates, GetDescriptiveName(), historicSymbolNames);
						}
						else if (myInputTimeSeriesProperties.Aggregation
								== Aggregation.Daily)
						{
							t = new ImprovedHistoricForwardCurveTimeSeries(
									myTimeSeriesProperties, myAtDate.DateTime,
									historicRecords,
									historicExpirationDates, GetDescriptiveName(), historicSymbolNames);
						}
						else
						{
							t = new HistoricForwardCurveTimeSeries(myTimeSeriesProperties, myAtDate.DateTime,
									timeSeries,
									historicExpirationDates, GetDescriptiveName(), historicSymbolNames);
						}
						myTimeSeries.SetInnerTimeSeries(t);
						t.DecrementRefCount();
						// Format and time zone come from the earliest-expiring input, myInputs[0]
						// after sorting. The Set calls are made before the local reference is
						// dropped.
						LiveFormatDef lfd = myInputs[0].GetFormatDef();
						myFormatDef.SetLiveFormatDef(lfd);
						lfd.DecrementRefCount();
						TimeZoneOffset tzo = myInputs[0].GetTimeZoneOffset();
						myTimeZoneOffset.SetTimeZoneOffset(tzo);
						tzo.DecrementRefCount();
						for (int i = 0; i < allExpirationDates.Count; ++ i)
						{
							if (DateTime.Compare((DateTime) allExpirationDates[i],
									myAtDate.DateTime) < 0 && !myAtDate.DateTime.Equals(DateTime.MaxValue))
							{
								if (myInputTimeSeriesProperties.Aggregation == Aggregation.Daily)
								{
									((Record) allHistoricRecords[i]).DecrementRefCount();
								}
								else
								{
									((TimeSeries) allTimeSeries[i]).DecrementRefCount();
								}
							}
						}
						// The records and series passed to the new curve are not released here.
						// Those of contracts left out are released just above.
						return;
					}
				}
			}
			{
				// This is the fallback for clone-only setup, sub-daily aggregation or no remaining
				// contracts. Placeholders get an empty series, an empty format and a zero offset.
				// Anything gathered for the curve is then released.
				TimeSeries t = new EmptyTimeSeries(myKit, myTimeSeriesProperties);
				LiveFormatDef lfd = new EmptyLiveFormatDef();
				TimeZoneOffset tzo = new SimpleTimeZoneOffset(0);
				myTimeSeries.SetInnerTimeSeries(t);
				myFormatDef.SetLiveFormatDef(lfd);
				myTimeZoneOffset.SetTimeZoneOffset(tzo);
				lfd.DecrementRefCount();
				t.DecrementRefCount();
				tzo.DecrementRefCount();
				foreach (TimeSeries t2 in allTimeSeries)
				{
					t2.DecrementRefCount();
				}
				foreach (Record r in allRecords)
				{
					r.DecrementRefCount();
				}
				foreach (Record r in allHistoricRecords)
				{
					r.DecrementRefCount();
				}

				return;
			}
		}

        /// <summary>
        /// This undoes the subscriptions taken in CommonInit and releases the inputs and names.
        /// Both arrays are null-checked because a clone-only instance never creates them.
        /// </summary>
        protected override void dispose()
        {
            myTimeSeriesProperties.TimeSeriesPropertiesChangedEvent -= OnTimeSeriesPropertiesChangedEvent;

            if (myAtDate.IsRelative)
            {
                SharedTimer.Unsubscribe(OnTimerTick);
            }
            if (myInputs != null) {
                    foreach (ChartDataSource o in myInputs)
                    {
                        o.DecrementRefCount();
                    }
                
                myInputs = null;
            }
            if (myErgonomicNames != null)
            {
                foreach (ErgonomicName e in myErgonomicNames)
                {
                    e.ErgonomicNameChanged -= OnInputErgonomicNameChanged;
                    e.DecrementRefCount();
                }
                myErgonomicNames = null;

            }
            myTimeSeries.DecrementRefCount();
            myFormatDef.DecrementRefCount();
            myErgonomicName.DecrementRefCount();
            myTimeZoneOffset.DecrementRefCount();
        }

        // BEGIN Methods of ChartDataSource

        /// <summary>
        /// Gets a descriptive name built from the root names of the inputs.
        /// </summary>
        /// <returns>the input names joined by slashes, or the name as entered if there
        /// are none</returns>
        public string GetDescriptiveName()
        {

            string output = "";
            for (int i = 0; i < myInputs.Length; i++)
            {
                string inputLongName = myInputs[i].GetName(KindOfName.Raw);
                int spaceIndex = inputLongName.IndexOf(" ");
                // Only the text before the first space of each raw input name is used. A part
                // already present as a substring of the output is skipped. For example, "CLF5 x"
                // and "CLG5 y" give "CLF5/CLG5".
                if (spaceIndex != -1) inputLongName = inputLongName.Substring(0, spaceIndex);
                if (output == "")
                {
                    output = inputLongName;
                }
                else if (output.IndexOf(inputLongName) == -1)
                {
                    // Possibly very inefficient
                    output = output + "/" + inputLongName;
                }
            }
            if (output == "")
            {
                // Really shouldn't happen
                return GetNameAsEntered();
            }
            return output;
        }

        /// <summary>
        /// Gets the name in a certain form, with no <code>null</code>s.
        /// </summary>
        /// <param name="kind">the kind of name</param>
        /// <returns>the requested name</returns>
        public string GetName(KindOfName kind)
        {
            switch (kind)
            {
                case KindOfName.Raw:
                    return GetNameAsEntered();
                case KindOfName.Abbreviated:
                    // The abbreviated form is the entered name with a leading "=".
                    return "=" + GetNameAsEntered();

                case KindOfName.ShortName:
                case KindOfName.Unabbreviated:
                    return GetNameAsEntered();
                case KindOfName.Common:
                    return GetCommonName();
                case KindOfName.Individual:
                    return GetIndividualName();
                default:
					return "";
            }
        }

        /// <summary>
        /// Gets the name as it was entered.
        /// </summary>
        /// <returns>the name as it was entered</returns>
        private string GetNameAsEntered()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("{");
            for (int i = 0; i < myInputs.Length; ++ i)
            {
				sb.Append(SymbolNameEncoder.Encode(myInputs[i].GetName(KindOfName.Raw)));
                // A non-zero alignment is written in place of an override date, so an input that
                // has both shows only the alignment.
                if (myAlignments[i] != 0)
                {
                    sb.Append(":");
                    sb.Append(myAlignments[i]);
                }
                else if (!myExpDateOverrides[i].Equals(DateTime.MaxValue))
                {
                    sb.Append(":(");
                    DateTime dt = myExpDateOverrides[i];
                    sb.Append(dt.Year);
                    sb.Append("/");
                    sb.Append(dt.Month);
                    sb.Append("/");
                    sb.Append(dt.Day);
                    sb.Append(")");
                }
                if (i < myInputs.Length - 1) sb.Append(",");
            }
            sb.Append("}");

            // The suffix looks like ":-3d" for a relative date, or ":2020/1/5" for a fixed one,
            // wrapped as "agg(...)" when an aggregation string was given. Live data adds no
            // suffix.
            if (myAtDate.IsRelative)
            {
                RelativeAtDate atTime = (RelativeAtDate) myAtDate;
                sb.Append(":");
                if (myAggregationName != null)
                {
                    sb.Append(myAggregationName);
                    sb.Append("(");
                }
                sb.Append("-");
                sb.Append(atTime.Offset);
                sb.Append(atTime.Unit);
                if (myAggregationName != null)
                {
                    sb.Append(")");
                }
            }
            else if (!myAtDate.DateTime.Equals(DateTime.MaxValue))
            {
                sb.Append(":");
                if (myAggregationName != null)
                {
                    sb.Append(myAggregationName);
                    sb.Append("(");
                }
                sb.Append(myAtDate.DateTime.Year);
                sb.Append("/");
                sb.Append(myAtDate.DateTime.Month);
                sb.Append("/");
                sb.Append(myAtDate.DateTime.Day);
                if (myAggregationName != null)
                {
                    sb.Append(")");
                }
            }

            return sb.ToString();
        }


        /// <summary>
        /// Gets a common name for this forward curve based on the common subsets of the
        /// names of the object used for each of the outputs.  If there is no common
        /// name to the structure, we just return <code>GetNameAsEntered</code>.
        /// </summary>
        /// <returns>the common name</returns>
        private string GetCommonName()
        {
            string last = "";
            foreach (ErgonomicName o in myErgonomicNames)
            {
                // We use LongName here and in other examples below
                if (o.ShortName != o.LongName) {
                    if (last == "")
                    {
                        last = o.LongName;
                    }
                    else
                    {
                        // I suppose a better way would be to split on spaces first, but this
                        // is more efficient
                        char[] a = last.ToCharArray();
                        char[] b = o.LongName.ToCharArray();
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        for (int i = 0; i < a.Length && i < b.Length; ++ i)
                        {
                            if (a[i] != b[i])
                            {
                                break;
                            }
                            sb.Append(a[i]);
                        }
                        last = sb.ToString();
                    }
                }
            }

            if (last == "")
            {
                // Couldn't figure out anything for whatever reason -- this should only be
                // the case if all inputs are custom time series
                return GetNameAsEntered();
            }
            return last;
        }

        /// <summary>
        /// Gets the names of the object used for each location., but sortd by location
        /// not expiry.
        /// </summary>
        /// <returns>the loacation based individual name</returns>
        public string GetIndividualName()
        {
            string last = "";
            foreach (ErgonomicName o in myErgonomicNames)
            {
                if (o.ShortName == o.LongName)
				{
					// Not if RefData is not updated
				}
				else if (last == "")
				{
					last = o.LongName;
				}
				else
				{
					// I suppose a better way would be to split on spaces first, but this
					// is more efficient
					char[] a = last.ToCharArray();
					char[] b = o.LongName.ToCharArray();
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					for (int i = 0; i < a.Length && i < b.Length; ++ i)
					{
						if (a[i] != b[i])
						{
							break;
						}
						sb.Append(a[i]);
					}
					last = sb.ToString();
				}
            }

            // When any long name is usable, the label is the time of the curve ("[Real Time]" or
            // the formatted at-date). It is not built from the prefix that was computed.
            if (last != "")
            {
                if (myAtDate.DateTime ==  DateTime.MaxValue)
                {
                    return "[Real Time]";
                }
                else
                {
                    return ForwardCurveExtendedTimeSeriesInfoAtTime
                        .FormatTime(myAtDate.DateTime);
                }
            }
            return GetNameAsEntered();
        }

        /// <summary>
        /// Returns whether or not this data source has usable 'first' times at any
        /// aggregation.
        /// </summary>
        /// <value>true if it has first times, false if not</value>
        public bool HasFirstTime
        {
            get
            {
                return (myTimeSeriesProperties.Aggregation == Aggregation.Daily);
            }
        }

        /// <summary>
        /// Returns whether or not the names, dataseries or format definition the data
        /// source gets from different cursors can be different, the times must be the
        /// same.  Note that the dataseries that is returned when the source is in this
        /// mode could very well be a valid DataSeries, which is why there are so special
        /// consequences of the value returned.  For example, a source that selects
        /// between the most recent intraday time series and a current price record
        /// would have to have to return true.
        /// </summary>
        /// <returns>whether or not they can vary like this</returns>
        public bool IsAggregationSpecific()
		{
            return true;
        }

        /// <summary>
        /// Returns whether or not this chart data source supports GetDataSeriesWithField.
        /// </summary>
        /// <returns>yes or no</returns>
        public bool IsWithDefaultField()
        {
            return true;
        }

        /// <summary>
        /// Returns whether or not this chart data source is or depends on a particular
        /// ChartDataSource.  Sources must return true to themselves, because an output of
        /// this method is often used to determine if an object needs to be cloned when
        /// clone(Hashtable) is called; cloning an object generally means that all
        /// resources become separate.
        /// </summary>
        /// <param name="chartDataSource">the dataSource to test</param>
        /// <returns>true if it depends on it, else false</returns>
        public bool DependsOn(ChartDataSource chartDataSource)
        {
            if (chartDataSource == this) return true;
            foreach (ChartDataSource o in myInputs)
            {
                if (o != null && o.DependsOn(chartDataSource))
                {
                    return true;
                }
            }
            return false;
        }

        // BEGIN ForwardCurveDataSource methods

        /// <summary>
        /// Gets an info object for the given time.
        /// </summary>
        /// <param name="dt">the time the info object is to be for</param>
        /// <returns>the time</returns>
        public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime dt)
        {
            TimeSeries t = myTimeSeries.GetInnerTimeSeries();
            // GetInnerTimeSeries hands back a reference, which is released here after the query.
            if (t != null && t is ForwardCurveTimeSeries)
            {
				ExtendedTimeSeriesInfoAtTime theOutput = 
					((ForwardCurveTimeSeries) t).GetExtendedTimeSeriesInfoAtTime(dt);
				t.DecrementRefCount();
				return theOutput;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets an info object for a range of times.  The right endpoint
        /// is exclusive, the left inclusive.
        /// </summary>
        /// <param name="d1">the left endpoint</param>
        /// <param name="d">the time the info object is to be for</param>
        /// <param name="d2">the right endpoint</param>
        /// <returns>the time</returns>
        public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2)
        {
			TimeSeries t = myTimeSeries.GetInnerTimeSeries();
			if (t != null && t is ForwardCurveTimeSeries)
            {
				ExtendedTimeSeriesInfoAtTime theOutput = 
					((ForwardCurveTimeSeries) t).GetExtendedTimeSeriesInfoAtTime(d1, 
					d, d2);
				t.DecrementRefCount();
				return theOutput;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns whether or not the time series in this forward curve has a first
        /// value.  This would be the opening value for daily data.
        /// </summary>
        /// <returns>whether or not we have a first time</returns>
        public bool TimeSeriesHasFirstTime
        {
            get
            {
                return (myTimeSeriesProperties.Aggregation == Aggregation.Daily);
            }
        }

        /// <summary>
        /// Gets the underlying time series, or the first one if there are more than one.
        /// The output is safe to call DalleZo.Utility.RefCountedImpl.IncrementRefCount() on.
        /// If the time series is virtual in nature any changes to the returned object
        /// are shared across all instances of the underlying time series.
        /// </summary>
        /// <returns>the underlying time series, or null if there isn't one. 
        /// If non-null the time series
        /// is owned by the caller and it is the callers responsibility to call
        /// DecrementRefCount() once.</returns>
        public TimeSeries GetTimeSeries()
        {
            // The placeholder is returned with one added reference for the caller. Its inner
            // series is swapped on rebuild, so callers keep seeing current data.
            myTimeSeries.IncrementRefCount();
            return myTimeSeries;
        }

        /// <summary>
        /// Gets the LiveFormatDef for the data object under the cursor, or null if there
        /// is none.
        /// </summary>
        /// <returns>the format definition, or null</returns>
        public LiveFormatDef GetFormatDef()
        {
            myFormatDef.IncrementRefCount();
            return myFormatDef;
        }

        /// <summary>
        /// Gets the ErgonomicName for the data object under the cursor.
        /// </summary>
        /// <returns>the human readable name</returns>
        public ErgonomicName GetErgonomicName()
        {
            myErgonomicName.IncrementRefCount();
            return myErgonomicName;
        }
        /// <summary>
        /// Gets the TimeZoneOffset for the data object under the
        /// cursor.
        /// </summary>
        /// <returns>the offset</returns>
        public TimeZoneOffset GetTimeZoneOffset()
        {
            myTimeZoneOffset.IncrementRefCount();
            return myTimeZoneOffset;
        }

        /// <summary>
        /// Gets an array of fields this series allows sorted alphabetically.
        /// This differs from GetFieldNumber in that it defines the number corresponding to
        /// a given name.  This array must not be modified.  More or less, this method
        /// defines the name for a given field number.  Only fields that are numeric
        /// can be handled.  All non DEF fields must be returned, but the DEFs are not
        /// required to be.
        /// </summary>
        /// <value>a list of fields, in sorted order, that can be given either as a string
        /// name or as an int to GetDataSeriesWithField.</value>
        public TimeSeriesField[] Fields
        {
            get
            {
                // Live and historic curves expose different field sets. The test matches the one
                // used when building the series.
                if (myAtDate.DateTime.Equals(DateTime.MaxValue))
                {
                    return RealTimeForwardCurveTimeSeries.ourFields;
                }
                else
                {
                    return HistoricForwardCurveTimeSeries.ourFields;
                }
            }


        }
        /// <summary>
        /// Gets the field we use as the default field if none is provided.
        /// </summary>
        /// <value>its number</value>
        public TimeSeriesField DefaultField
        {
            get
            {
                return StandardFields.Close;
            }
        }

        /// <summary>
        /// Gets all the various second level objects.
        /// </summary>
        /// <param name="collection">the collection to put the objects into</param>
        public void GetDomSubObjects(DomObjectCollection collection)
        {
            for (int i = 0; i < myInputs.Length; ++ i)
            {
                collection.Add("Inner-" + i.ToString(), myInputs[i]);
            }
        }
    }
}
