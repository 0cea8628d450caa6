/*
 * Builds a forward-curve chart data source for one futures root. When `fullCreate` is set, it gets
 * the root's futures chain from the kit and filters the chain's contracts by expiry, month set and
 * ordinal range. For each contract it keeps a per-contract input source, an ergonomic name, a
 * corrected expiry date and a symbol, all in parallel lists. `CommonReinit` turns those inputs
 * into a real-time, daily-historic or historic forward-curve series and installs it in
 * placeholders that consumers hold. The curve is rebuilt when the chain's signature changes, when
 * the output time-series properties change, or when a relative at-date rolls on a timer tick. All
 * shared objects are reference counted: getters add a reference, and `dispose` unsubscribes and
 * releases everything.
 */
using System;
using DalleZo.Avalanche;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using System.Text;
using DalleZo.Utility;
using System.Collections;
using DalleZo.Utility.Undo;
using DalleZo.Welmenia.Charts;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Consumers keep the placeholder objects, which stay the same for the life of the source,
	/// while the inner value is swapped on every rebuild.
	/// </summary>
	[Serializable]
	public class DynamicForwardCurveDataSource : RefCountedImpl, ForwardCurveDataSource
	{
		protected Kit myKit;
		protected TimeSeriesProperties myTimeSeriesProperties;
		private string myAggregationName;
		protected TimeSeriesProperties myInputTimeSeriesProperties;
		/// <summary>
		/// Stays null unless the chain was prepared with `fullCreate` set.
		/// </summary>
		private IFuturesChain	myFuturesChain;
		/// <summary>
		/// An empty string means no signature has been recorded yet, which forces a rebuild on the
		/// next ready status.
		/// </summary>
		private string myFuturesChainSignature;		

		private TimeSeriesProxy myTimeSeries = new TimeSeriesProxy();
		private LiveFormatDefPlaceholder myFormatDef = new LiveFormatDefPlaceholder();
		private ErgonomicNamePlaceholder myErgonomicName = new ErgonomicNamePlaceholder();
		private TimeZoneOffsetPlaceholder myTimeZoneOffset = new TimeZoneOffsetPlaceholder();

		/// <summary>
		/// Holds the decoded root; `GetNameAsEntered` encodes it again.
		/// </summary>
		private string myRoot;
		protected int myAlignment;
		/// <summary>
		/// Kept encoded; it is decoded only when filtering contracts.
		/// </summary>
		protected string myMonthsSet;
		/// <summary>
		/// Each bound counts contracts that passed the expiry and month filters, and zero means no
		/// bound.
		/// </summary>
		protected int myMinContractNum;
		protected int myMaxContractNum;
		/// <summary>
		/// A `DateTime` of `DateTime.MaxValue` selects real-time mode throughout the class.
		/// </summary>
		protected AtDate myAtDate;
		/// <summary>
		/// The four lists are filled together, one entry per kept contract, so the same index
		/// refers to the same contract in each.
		/// </summary>
		protected ArrayList myInputsList;
		protected ArrayList myErgonomicNamesList;
		protected ArrayList myExpDateList;
		protected ArrayList mySymbolNameList;
		protected bool myInputsAndExpDatesInitialized;

		public DynamicForwardCurveDataSource(Kit kit, TimeSeriesProperties timeSeriesProperties, string root, int alignment, string monthsSet, int minContractNum, int maxContractNum, DateTime atTime, string aggString, bool fullCreate)
		{
			myKit = kit;
			myTimeSeriesProperties = timeSeriesProperties;
			myRoot = SymbolNameEncoder.Decode(root);
			myAlignment = alignment;
			myMonthsSet = monthsSet;
			myMinContractNum = minContractNum;
			myMaxContractNum = maxContractNum;
			myAtDate = new AbsoluteAtDate(atTime);
			myAggregationName = aggString;

			CommonInit(root, fullCreate);
		}
		
		/// <summary>
		/// Same as the absolute constructor, except the at-date is relative to a reference time
		/// that `OnTimerTick` rolls forward.
		/// </summary>
		public DynamicForwardCurveDataSource(Kit kit, TimeSeriesProperties timeSeriesProperties, string root, int alignment, string monthsSet, int minContractNum, int maxContractNum, char unit, int offset, string aggString, bool fullCreate)
		{
			myKit =  kit;
			myTimeSeriesProperties = timeSeriesProperties;
			myRoot = SymbolNameEncoder.Decode(root);
			myAlignment = alignment;
			myMonthsSet = monthsSet;
			myMinContractNum = minContractNum;
			myMaxContractNum = maxContractNum;
			myAtDate = new RelativeAtDate(unit, offset);
			myAggregationName = aggString;

			CommonInit(root, fullCreate);
		}

		private void CommonInit(string root, bool fullCreate)
		{			
			// With an aggregation name, the inputs load at that aggregation while the output curve
			// keeps `myTimeSeriesProperties`.
			myInputTimeSeriesProperties = myAggregationName == null? myTimeSeriesProperties : new SimpleTimeSeriesProperties(Aggregation.Parse(myAggregationName));

			myInputsList = new ArrayList();
			myErgonomicNamesList = new ArrayList();
			myExpDateList = new ArrayList();
			mySymbolNameList = new ArrayList();
			myInputsAndExpDatesInitialized = false;

			//some default instances to start with
			TimeSeries defaultTimeSeries = new EmptyTimeSeries(myKit, myTimeSeriesProperties);
			LiveFormatDef defaultLiveFormatDef = new EmptyLiveFormatDef();
			TimeZoneOffset defaultTimeZoneOffset = new SimpleTimeZoneOffset(0);
			// The lists are still empty here, so the common name falls back to `myRoot`.
			RecreateErgonomicName();
			
			//then initialize placeholders to them --- otherwise all our wrappers will get NullReferenceExceptions
			//wven before real data has been accessed for the first time!	
			myTimeSeries.SetInnerTimeSeries(defaultTimeSeries);
			myFormatDef.SetLiveFormatDef(defaultLiveFormatDef);
			myTimeZoneOffset.SetTimeZoneOffset(defaultTimeZoneOffset);
			
			//and don't forget to release the locals which we have the ownership of after ctors
			defaultTimeSeries.DecrementRefCount();
			defaultLiveFormatDef.DecrementRefCount();
			defaultTimeZoneOffset.DecrementRefCount();

			// `PrepareChain` runs last because it may rebuild at once, which needs the lists and
			// placeholders set up above.
			myTimeSeriesProperties.TimeSeriesPropertiesChangedEvent += new TimeSeriesPropertiesChanged(OnTimeSeriesPropertiesChangedEvent);
			SharedTimer.Subscribe(new EventHandler(OnTimerTick));

			PrepareChain(root, fullCreate);	
		}

		/// <summary>
		/// Without `fullCreate`, no chain is fetched, the lists stay empty and the placeholders
		/// keep their empty defaults.
		/// </summary>
		protected virtual void PrepareChain(string root, bool fullCreate)
		{
			if (fullCreate)
			{				
				IFuturesChainFacet	futuresChainFacet = (IFuturesChainFacet)myKit;
				myFuturesChain = futuresChainFacet.GetFuturesChainFor(myRoot);
				// The empty signature makes the first ready status build the lists.
				myFuturesChainSignature = "";
				myFuturesChain.StatusChanged += new EventHandler(OnFuturesChainStatusChanged);
				// Called directly so that a chain that is already ready is processed without
				// waiting for an event.
				OnFuturesChainStatusChanged(myFuturesChain, new EventArgs());
			}
		}

		protected void RecreateErgonomicName()
		{
			CompoundErgonomicName name = new CompoundErgonomicName();
			name.Append(GetNameAsEntered(), GetCommonName());

			myErgonomicName.SetErgonomicName(name);
			name.DecrementRefCount();
		}

		/// <summary>
		/// Produces the item count followed by each item's symbol and short expiry date; for
		/// example, two items give "2" + symbol1 + date1 + symbol2 + date2. Items whose properties
		/// throw add nothing, so a status change that does not alter these values does not trigger
		/// a rebuild.
		/// </summary>
		private static string GetChainSignature(IFuturesChain chain)
		{
			StringBuilder builder = new StringBuilder();

			builder.Append(chain.Count);
			for(int i = 0; i < chain.Count; i++)
			{
				IFuturesChainItem item = chain[i];
				try
				{
					builder.Append(item.Symbol);
					builder.Append(item.ExpirationDate.ToShortDateString());
				}
				catch
				{
				}
			}
			return builder.ToString();
		}

		private void OnFuturesChainStatusChanged(object sender, EventArgs  e)
		{
			if(myFuturesChain.IsReady)
			{
				string signature = GetChainSignature(myFuturesChain);
				// Old inputs and names are released only if a previous build created them.
				if (myInputsAndExpDatesInitialized)
				{
					if ((signature != myFuturesChainSignature) || myFuturesChainSignature == "")
					{
						ClearLists();
					}
				}

				// This rebuilds on the first ready status, on any signature change, or while no
				// signature has been stored.
				if(!myInputsAndExpDatesInitialized || (signature != myFuturesChainSignature) || myFuturesChainSignature == "")
				{
					TimeSeriesFacet			tsFacet = (TimeSeriesFacet)myKit;
					SymbolInfoFacet			sifacet = (SymbolInfoFacet)myKit;
					myInputsAndExpDatesInitialized = true;
					myFuturesChainSignature = signature;

					// This is a 1-based ordinal of contracts that survive the filters. For
					// example, with a minimum of 2 and a maximum of 4, ordinal 1 is skipped,
					// ordinals 2 and 3 are kept and the loop continues, and ordinal 4 is kept and
					// then breaks, giving three contracts. A minimum of 0 or 1 keeps from the
					// first contract on.
					int contractsSkipped = 0;
					string decodedMonths = SymbolNameEncoder.Decode(myMonthsSet);
					for(int i = 0; i < myFuturesChain.Count; i++)
					{
						IFuturesChainItem item = myFuturesChain[i];
						string	symbol = item.Symbol;
						DateTime expDate = item.ExpirationDate;
						// When the chain gives no date, it is derived from the symbol instead.
						if (expDate == DateTime.MinValue)
						{
							expDate = FuturesSymbolReplacer.GetExpDateFor(symbol);
						}

						//don't use expired contracts
						if (expDate < DateTime.Now)
						{
                            continue;
						}

						string prefix;
						string lend;
						string year;
						string month;
						string root;
						string exch;
						int beginAt;
						int endAt;

						CommonSymbolNameSegmenter.ProcessSymbolName(item.Symbol, out prefix, out lend, out year, out month, out root, out exch, out beginAt, out endAt);

						// The outs follow ProcessSymbolName's order (root, bare root, call or put, strike,
						// month, year), so "root" receives the month code. Only contracts whose month code
						// appears in the decoded month set are kept. Those with no month code are always skipped.
						if (root == null || root.Trim() == "" || decodedMonths.IndexOf(root) < 0)
						{
							continue;
						}

						contractsSkipped++;
						if(contractsSkipped < myMinContractNum && myMinContractNum != 0)
						{
							continue;
						}

						// Aligned using the output aggregation, not the input one.
						DateTime correctedExpDate = ExpDateCorrector.CorrectDateTime(expDate, myAlignment, myTimeSeriesProperties.Aggregation);
						
						myExpDateList.Add(correctedExpDate);
						mySymbolNameList.Add(symbol);

						// The input uses `myInputTimeSeriesProperties`, so it honours the
						// aggregation override.
						ChartDataSource input = new SymbolChartDataSource(new SymbolName(symbol), myInputTimeSeriesProperties, myKit);
						myInputsList.Add(input);

						ErgonomicName name = sifacet.GetErgonomicNameFor(new SymbolName(symbol));
						// Each name change rebuilds the compound name, and `ClearLists` removes
						// this handler again.
						name.ErgonomicNameChanged += new ErgonomicNameChanged(OnInputErgonomicNameChanged);
						myErgonomicNamesList.Add(name);

						if(myMaxContractNum == 0 || contractsSkipped < myMaxContractNum)
						{
							continue;
						}
						else 
						{
							break;
						}
					}

					// Rebuilt so that the common name reflects the new contract list.
					RecreateErgonomicName();

					CommonReinit();
				}
			}
		}

		/// <summary>
		/// Reuses the current lists without filtering again. For each input it collects the current
		/// record in real-time mode, a historic daily record at the at-date for daily inputs, or
		/// the input's full series otherwise. A curve is built only when there is at least one
		/// contract and the output aggregation is daily or coarser; otherwise all three
		/// placeholders are reset to empty defaults.
		/// </summary>
		protected void CommonReinit()
		{
			ArrayList historicTimeSeries = new ArrayList();
			ArrayList dailyTimeSeries = new ArrayList();
			ArrayList staleTimeSeries = new ArrayList();

			ChartDataSource			input;
			RecordSuite.Record		rec;
			TimeSeries				ts;

			for(int i = 0; i < myInputsList.Count; i++)
			{
				input = myInputsList[i] as ChartDataSource;

				DateTime dt = myAtDate.DateTime;
				if (dt.Equals(DateTime.MaxValue))
				{
					// The record is looked up by the input's absolute name, which is the contract
					// symbol.
					rec = ((RecordFacet)myKit).GetRecordFor(new SymbolName(input.GetName(KindOfName.SingleLineAbsolute)));
					staleTimeSeries.Add(rec);
				}
				else
				{
					if (myInputTimeSeriesProperties.Aggregation == Aggregation.Daily)
					{
						rec = ((RecordFacet)myKit).GetHistoricRecordFor(new SymbolName(input.GetName(KindOfName.SingleLineAbsolute)), myAtDate.DateTime, Aggregation.Daily, false);
						dailyTimeSeries.Add(rec);
						continue;
					}

					ts = input.GetTimeSeries();
					historicTimeSeries.Add(ts);
				}
			}

			TimeSeries forwardCurve;

			if(myExpDateList.Count > 0 &&  myTimeSeriesProperties.Aggregation.IsDailyOrGreater)
			{
				DateTime dt = myAtDate.DateTime;

				if(dt.Equals(DateTime.MaxValue))
				{
					forwardCurve = new RealTimeForwardCurveTimeSeries(myTimeSeriesProperties, staleTimeSeries, myExpDateList, myRoot, mySymbolNameList);
				}
				else 
				{
					if(myInputTimeSeriesProperties.Aggregation == Aggregation.Daily)
					{
						forwardCurve = new ImprovedHistoricForwardCurveTimeSeries(myTimeSeriesProperties, myAtDate.DateTime, dailyTimeSeries, myExpDateList, myRoot, mySymbolNameList);
					}
					else 
					{
						forwardCurve = new HistoricForwardCurveTimeSeries(myTimeSeriesProperties, myAtDate.DateTime, historicTimeSeries, myExpDateList, myRoot, mySymbolNameList);
					}
				}

				myTimeSeries.SetInnerTimeSeries(forwardCurve);

				//releasing my local references forward curve
				forwardCurve.DecrementRefCount();

				// Index 0 exists because the expiry-date list is non-empty and the lists are
				// parallel; the format and time zone of the first contract stand for the whole
				// curve.
				ChartDataSource firstChartDataSource = (ChartDataSource)myInputsList[0];
				LiveFormatDef def = firstChartDataSource.GetFormatDef();
				myFormatDef.SetLiveFormatDef(def);
                def.DecrementRefCount();

				TimeZoneOffset tzOffset = firstChartDataSource.GetTimeZoneOffset();
				myTimeZoneOffset.SetTimeZoneOffset(tzOffset);
                tzOffset.DecrementRefCount();
				return;
			}
			else 
			{
				TimeSeries empty    = new EmptyTimeSeries(myKit, myTimeSeriesProperties);
                LiveFormatDef emptyLiveFormatDef = new EmptyLiveFormatDef();
                TimeZoneOffset emptyOffset = new SimpleTimeZoneOffset(0);  

				myTimeSeries.SetInnerTimeSeries(empty);
				myFormatDef.SetLiveFormatDef(emptyLiveFormatDef);
				myTimeZoneOffset.SetTimeZoneOffset(emptyOffset);
                
                emptyLiveFormatDef.DecrementRefCount();
                empty.DecrementRefCount();
                emptyOffset.DecrementRefCount();
            }

			// Releases the records and series collected above once they have been passed on to the
			// new curve.
			foreach(TimeSeries historicTS in historicTimeSeries)
			{
				historicTS.DecrementRefCount();
			}

			foreach(RecordSuite.Record rr in staleTimeSeries)
			{
				rr.DecrementRefCount();
			}

			foreach(RecordSuite.Record r in dailyTimeSeries)
			{
				r.DecrementRefCount();
			}
		}

		/// <summary>
		/// Unsubscribes and releases the names and inputs, then empties all four lists together so
		/// their indices stay aligned.
		/// </summary>
		protected void ClearLists()
		{
			foreach(ErgonomicName name in myErgonomicNamesList)
			{
				name.ErgonomicNameChanged -= new ErgonomicNameChanged(OnInputErgonomicNameChanged);
				name.DecrementRefCount();
			}
			foreach(ChartDataSource input in myInputsList)
			{
				input.DecrementRefCount();
			}
			myErgonomicNamesList.Clear();
			myInputsList.Clear();
			mySymbolNameList.Clear();
			myExpDateList.Clear();
		}

		/// <summary>
		/// Detaches from the chain and event sources first so that no handler runs on released
		/// lists, then releases the inputs and the four placeholders.
		/// </summary>
		protected override void dispose()
		{
			//clean-up futures chain.
			if (myFuturesChain != null)
			{
				myFuturesChain.StatusChanged -= new EventHandler(OnFuturesChainStatusChanged);
				myFuturesChain.Dispose();
				myFuturesChain = null;
			}

			myTimeSeriesProperties.TimeSeriesPropertiesChangedEvent -= new TimeSeriesPropertiesChanged(OnTimeSeriesPropertiesChangedEvent);
			SharedTimer.Unsubscribe(new EventHandler(OnTimerTick));

			ClearLists();
			
			myTimeSeries.DecrementRefCount();
			myFormatDef.DecrementRefCount();
			myErgonomicName.DecrementRefCount();
			myTimeZoneOffset.DecrementRefCount();
		}

		protected virtual void OnInputErgonomicNameChanged(ErgonomicName n)
		{
			RecreateErgonomicName();
		}

		/// <summary>
		/// Any property change rebuilds the curve from the existing contract list.
		/// </summary>
		private void OnTimeSeriesPropertiesChangedEvent(TimeSeriesProperties prop)
		{
			CommonReinit();
		}

		/// <summary>
		/// Absolute at-dates ignore ticks. A relative date resets its reference time and rebuilds
		/// only when that reference time has rolled past `now`.
		/// </summary>
		protected virtual void OnTimerTick(object sender, EventArgs args)
		{
			if(myAtDate.IsRelative)
			{
				DateTime now = DateTime.Now;

				RelativeAtDate rd = (RelativeAtDate)myAtDate;
				if(rd.HasReferenceTimeRolled(now))
				{
					rd.ResetReferenceTime(now);
					CommonReinit();
				}
			}
		}
		
		/// <summary>
		/// The relative form is the entered name prefixed with "=", and unknown kinds give an empty
		/// string.
		/// </summary>
		public string GetName(KindOfName kind)
		{
			switch(kind)
			{
				case KindOfName.SingleLineAbsolute:
					return GetNameAsEntered();
				case KindOfName.SingleLineRelative:
					return "=" + GetNameAsEntered();
				case KindOfName.SL:
				case KindOfName.Chart:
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
		/// Rebuilds the specification text from the fields. For example, with root encoded as R,
		/// alignment 0, the default months, a minimum of 2, a maximum of 5 and a relative offset of
		/// 3 with unit D and no aggregation, the result is "{R//2-5}:-3D". A real-time absolute
		/// date adds no suffix.
		/// </summary>
		protected string GetNameAsEntered()
		{
			//try to decompile the name from scratch

			StringBuilder builder = new StringBuilder();
			builder.Append("{");
			builder.Append(SymbolNameEncoder.Encode(myRoot));
			if (myAlignment != 0)
			{
				builder.Append(":");
				builder.Append(myAlignment);
			}
			builder.Append("/");
			// The full default month set is left out of the text.
			if (!myMonthsSet.Equals("FGHJKMNQUVXZ")) // default
			{
				builder.Append(myMonthsSet);
			}
			builder.Append("/");
			// A minimum alone gives "2-", a maximum alone gives "5", and neither leaves the range
			// empty.
			if (myMinContractNum != 0)
			{
				builder.Append(myMinContractNum);
				builder.Append("-");
			}
			if (myMaxContractNum != 0)
			{
				builder.Append(myMaxContractNum);
			}
			builder.Append("}");

            if (myAtDate.IsRelative)
			{
				RelativeAtDate rad = (RelativeAtDate)myAtDate;
				builder.Append(":");
				if (myAggregationName != null)
				{
					builder.Append(myAggregationName);
					builder.Append("(");
				}
				builder.Append("-");
				builder.Append(rad.Offset);
				builder.Append(rad.Unit);
				
				if (myAggregationName != null)
				{
					builder.Append(")");
				}
			}
			else 
			{
				DateTime dt = myAtDate.DateTime;
				if (!dt.Equals(DateTime.MaxValue))
				{
					builder.Append(":");
					if (myAggregationName != null)
					{
						builder.Append(myAggregationName);
						builder.Append("(");
					}
					// Year, month and day are written without zero padding and without the time of
					// day.
					builder.Append(myAtDate.DateTime.Year);
					builder.Append("/");
					builder.Append(myAtDate.DateTime.Month);
					builder.Append("/");
					builder.Append(myAtDate.DateTime.Day);

					if (myAggregationName != null)
					{
						builder.Append(")");
					}
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Returns the longest common prefix of the long names, skipping names whose short and long
		/// forms are equal. For example, "Abc Mar" and "Abc Apr" give "Abc ". With no usable names,
		/// the decoded root is returned.
		/// </summary>
		public virtual string GetCommonName()
		{
			string name = "";
			foreach(ErgonomicName en in myErgonomicNamesList)
			{
				if(en.ShortName == en.LongName)
				{
					continue;
				}
				else 
				{
					if(name == "")
					{
						name = en.LongName;
					}
					else 
					{
						char[] oldName = name.ToCharArray();
						char[] curName = en.LongName.ToCharArray();
						StringBuilder builder = new StringBuilder();
						int i = 0;
						for(; i < oldName.Length && i < curName.Length; i++)
						{
							if(oldName[i] != curName[i])
							{
								break;
							}
							else 
							{
								builder.Append(oldName[i]);
							}
						}
						name = builder.ToString();
					}
				}
			}
			
			if(name == "")
			{
				return myRoot;
			}
			else
			{
				return name;
			}
		}

		/// <summary>
		/// Uses the same prefix scan only to decide whether any usable name exists. Without one it
		/// returns the entered name; otherwise it returns the formatted at-date, or "[Real Time]"
		/// in real-time mode.
		/// </summary>
		public virtual string GetIndividualName()
		{
			string name = "";
			foreach(ErgonomicName en in myErgonomicNamesList)
			{
				if(en.ShortName == en.LongName)
				{
					continue;
				}
				else 
				{
					if(name == "")
					{
						name = en.LongName;
					}
					else 
					{
						char[] oldName = name.ToCharArray();
						char[] curName = en.LongName.ToCharArray();
						StringBuilder builder = new StringBuilder();
						int i = 0;
						for(; i < oldName.Length && i < curName.Length; i++)
						{
							if(oldName[i] != curName[i])
							{
								break;
							}
							else 
							{
								builder.Append(oldName[i]);
							}
						}
						name = builder.ToString();
					}
				}
			}
			
			if(name == "")
			{
				return GetNameAsEntered();
			}
			else
			{
				if(myAtDate.DateTime != DateTime.MaxValue)
				{
					return ForwardCurveExtendedTimeSeriesInfoAtTime.FormatTime(myAtDate.DateTime);
				}
				else 
				{
					return "[Real Time]";
				}
			}
		}

		/// <summary>
		/// True only when the output aggregation is exactly daily.
		/// </summary>
		public bool HasFirstTime
		{
			get { return myTimeSeriesProperties.Aggregation == Aggregation.Daily; }
		}

		public bool IsAggregationSpecific()
		{
			return true;
		}

		public bool IsWithDefaultField()
		{
			return true;
		}

		/// <summary>
		/// Reports a dependency only on itself, not on its per-contract inputs.
		/// </summary>
		public bool DependsOn(ChartDataSource chartDataSource)
		{
			if (chartDataSource == this)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// While the placeholder still holds the empty default, or any series that is not a forward
		/// curve, this returns null.
		/// </summary>
		public virtual ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d)
		{
			TimeSeries			ts = myTimeSeries.GetInnerTimeSeries();
			if (ts != null && ts is ForwardCurveTimeSeries)
			{
				ExtendedTimeSeriesInfoAtTime	rv = ((ForwardCurveTimeSeries)ts).GetExtendedTimeSeriesInfoAtTime(d);
				ts.DecrementRefCount();
				return rv;
			}
			else
			{
				return null;		// very odd. still a 'proper' return value.
			}
		}

		public virtual ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2)
		{
			TimeSeries			ts = myTimeSeries.GetInnerTimeSeries();
			if (ts != null && ts is ForwardCurveTimeSeries)
			{
				ExtendedTimeSeriesInfoAtTime	rv = ((ForwardCurveTimeSeries)ts).GetExtendedTimeSeriesInfoAtTime(d1, d, d2);
				ts.DecrementRefCount();
				return rv;
			}
			else
			{
				return null;		// very odd. still a 'proper' return value.
			}
		}

		public bool TimeSeriesHasFirstTime
		{
			get 
			{ 
				return myTimeSeriesProperties.Aggregation == Aggregation.Daily; 
			}
		}

		/// <summary>
		/// Each getter adds a reference that the caller must release. Because the placeholder
		/// object is always the same one, holders see later rebuilds without asking again.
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
		/// The field set depends only on whether the source is in real-time mode, not on which
		/// historic series class was built.
		/// </summary>
		public TimeSeriesField[] Fields
		{
			get
			{
				DateTime dt = myAtDate.DateTime;
				if (dt.Equals(DateTime.MaxValue))
				{
					return RealTimeForwardCurveTimeSeries.ourFields;
				}
				else
				{
					return HistoricForwardCurveTimeSeries.ourFields;
				}
			}
		}

		public TimeSeriesField DefaultField
		{
			get
			{
				return StandardFields.Close;
			}
        }

        public void GetDomSubObjects(DomObjectCollection collection)
        {
        }
	}

}
