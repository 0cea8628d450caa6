/*
 * Exposes a bar set as a random-access time series: fields are read by index, and status and data
 * events go to registered listeners. Callbacks may arrive on any thread. Each one that is not on
 * the MessageQueuePoster posting thread posts itself there and returns, so listener calls and
 * status changes happen on that thread. A null myBarSet means there is no data: reads return
 * undefined values and callbacks stop early. The fields a series offers, and its default field,
 * depend only on the aggregation type.
 */
using System;
using System.Collections;
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite {
	//----------------------------EsigRandomAccessTimeSeries----------------------------
	internal partial class EsigRandomAccessTimeSeries : RandomAccessTimeSeries {
    /// <summary>
    /// Carries the bar time when OnBarUpdateDT posts itself through OnBarUpdateHelper.
    /// </summary>
    public delegate void BarUpdateAsyncDelegate(DateTime par);

		/// <summary>
		/// Daily, weekly and monthly bars add OpenInterest to the six intraday fields.
		/// </summary>
		static TimeSeriesField[] DAILY_WEEKLY_MONTHLY_FIELD_STORAGE = new TimeSeriesField [7]{StandardFields.Open, StandardFields.High, StandardFields.Low, StandardFields.Close, StandardFields.HLCAvg, StandardFields.Volume, StandardFields.OpenInterest};
		static TimeSeriesField[] INTRADAY_FIELD_STORAGE			   = new TimeSeriesField [6]{StandardFields.Open, StandardFields.High, StandardFields.Low, StandardFields.Close, StandardFields.HLCAvg, StandardFields.Volume};
			static TimeSeriesField[] TICK_FIELD_STORAGE				   = new TimeSeriesField [2]{StandardFields.Price, StandardFields.Size};
		static TimeSeriesField[] BATE_FIELD_STORAGE					   = new TimeSeriesField [4]{StandardFields.BidAskSettleOrTrade, StandardFields.Price, StandardFields.Size, StandardFields.BidAskSettleOrTradeFlags};

		StatusChanged myStatusChanged;
		
		// State (unchanging once this object is constructed)
		Aggregation myAggregation;

		/// <summary>
		/// Null until a bar set is attached; reads and most callbacks test it before doing
		/// anything.
		/// </summary>
		unsafe IBarSet* myBarSet;

    unsafe EManager* myEManager;

		// State
    unsafe EsigRandomAccessBarSetListener* myListenerShim;

		/// <summary>
		/// Holds RandomAccessTimeSeriesListener objects, which the callbacks walk by index on the
		/// posting thread.
		/// </summary>
		ArrayList myListeners;

		// Status
		StatusCode myStatusCode;

		// Cache
		CanonicalSession[] myCachedSessions;
		SymbolName mySymbol;
		int myNumBars;

    // Cannot change when set.  A very dirty way to clean up
		ESignalRandomAccessTimeSeriesDisposed myCallWhenDisposed;

    public unsafe void SetEManager(EManager *eManager)
    {
      myEManager = eManager;
    }


		// We store just one copy of each collection of fields so that users have a single
		// instance of the object to compare to.

		public virtual unsafe object ReadFieldAt (int index, TimeSeriesField field) {
			// With no bar set, the undefined value for the field's type is returned instead of
			// throwing.
			if(myBarSet == null) return Value.GetUndefinedFor(field.FieldType);

			// The choice rests on the field's CLR type, so only int, long and double fields can be
			// read; any other type throws ArgumentException.
			if(field.FieldType == typeof(int)) {
				return ReadIntFieldAt(index, field);
			} else if(field.FieldType == typeof(long)) {
				return ReadLongFieldAt(index, field);
			} else if(field.FieldType == typeof(double)) {
				return ReadDoubleFieldAt(index, field);
			}
			throw new ArgumentException("Unknown field.");
		}

		public virtual void AddListener (RandomAccessTimeSeriesListener listener) {
			Param.NotNull(listener);

			myListeners.Add(listener);
		}
		public virtual void Remove (RandomAccessTimeSeriesListener listener) {
			Param.PartOf(myListeners, listener);

			myListeners.Remove(listener);
		}

		public virtual event StatusChanged StatusChangedEvent {
			add { myStatusChanged += value; }
			remove { myStatusChanged -= value; }
		}

		public virtual TimeSeriesField [] Fields { get {
			return GetFieldsFor(myAggregation);
		}}
		public virtual TimeSeriesField DefaultField { get {
			return GetDefaultFieldFor(myAggregation);
		}}

		public virtual StatusCode StatusCode { get { return myStatusCode; } }
		public virtual StatusDescription StatusDescription { get {
			return new Avalanche.Utility.SimpleStatusDescription(StatusCode);
		}}

    public unsafe void OnBarBackFill()
    {
      // When called off the posting thread it posts itself; the posted call runs this same method,
      // which then passes this check.
      if(!MessageQueuePoster.IsPostingThread) {
        MessageQueuePoster.Post(new VoidFunction(OnBarBackFill));
        return;
      }

      if(myBarSet == null) return;

			// Generate events
			for(int i=0; i<myListeners.Count; i++) {
				(myListeners[i] as RandomAccessTimeSeriesListener).OnChunkReceived();
			}
    }
		public unsafe void OnBarBackFillComplete()
    {
      if(!MessageQueuePoster.IsPostingThread) {
        MessageQueuePoster.Post(new VoidFunction(OnBarBackFillComplete));
        return;
      }

      if(myBarSet == null) return;

      // The status becomes ready before listeners get OnAllChunksReceived, so they already see
      // ES_READY. SetStatusTo raises StatusChangedEvent only if the status really changes.
      SetStatusTo(StatusCode.ES_READY);

			// Generate events
			for(int i=0; i<myListeners.Count; i++) {
				(myListeners[i] as RandomAccessTimeSeriesListener).OnAllChunksReceived();
			}
		}

    public unsafe void OnBarUpdateHelper(DateTime t)
    {
      // The bar-set test runs when the posted call arrives; OnBarUpdateDT then runs again on the
      // posting thread and notifies the listeners.
      if(myBarSet != null) OnBarUpdateDT(t);
    }

    public void OnBarUpdateDT(DateTime t)
    {
      if(!MessageQueuePoster.IsPostingThread) {
        // Posts through the helper so that the bar-set test happens on the posting thread before
        // listeners see the bar time.
        MessageQueuePoster.Post(new BarUpdateAsyncDelegate(this.OnBarUpdateHelper), new object[ ] { t});
        return;
      }

      // Generate events
      for(int i=0; i<myListeners.Count; i++) {
        (myListeners[i] as RandomAccessTimeSeriesListener).OnBarChanged(t);
      }
    }

    public unsafe void OnBarError(int nCode)
    {
      if(!MessageQueuePoster.IsPostingThread) {
        MessageQueuePoster.Post(new VoidFunctionInt(OnBarError), new object[ ] { nCode});
        return;
      }

      // An error that arrives after the bar set is gone leaves the status unchanged.
      if(myBarSet != null) {
        SetStatusTo(StatusCode.ES_ERROR);
      }
    }

    public void OnBarCIDApplied()
    {
      // Just ignore, since this addtion blows other series away.
    }

    public void OnBarCIDAvailable()
    {
      // Most likely it's too late to really hook up onto this new one.
    }
    //------------------------------Helper Methods----------------------------

    DateTime FromTimeT(int t) 
    {
      // t counts seconds after 1970-01-01, and the result has Unspecified kind. For example, t =
      // 86400 gives 1970-01-02 00:00, and a negative t gives an earlier date.
      TimeSpan span = TimeSpan.FromSeconds(t);
      DateTime epoch = new DateTime(1970, 1, 1);
      return epoch + span;
    }
    void SetStatusTo(StatusCode code) {
      // Setting the same code again raises nothing, so repeated ready or error callbacks notify
      // only once.
      if(myStatusCode != code) {
        myStatusCode = code;
        if(myStatusChanged != null) {
          try {
            // Handler exceptions are swallowed so the new status stays set. An exception from one
            // handler in the multicast delegate still stops the handlers after it.
            myStatusChanged(this);
          } catch(Exception) {
            // eat listener exceptions
          }
        }
      }
    }
    //---------------------------Bar Field Static Methods----------------------------
    private static TimeSeriesField[] GetFieldsFor(Aggregation ag) {
      // Each aggregation type maps to one shared static array, so every series of that type
      // returns the same array instance.
      if(ag.AggregationType == AggregationType.TICK) {
        return TICK_FIELD_STORAGE;
      } else if(ag.AggregationType == AggregationType.BATE) {
        return BATE_FIELD_STORAGE;
      } else if(ag.AggregationType == AggregationType.INTRADAY) {
        return INTRADAY_FIELD_STORAGE;
      } else {
        // Daily, Weekly, Monthly
        return DAILY_WEEKLY_MONTHLY_FIELD_STORAGE;
      }
    }
    private static TimeSeriesField GetDefaultFieldFor(Aggregation ag) {
      if(ag.AggregationType == AggregationType.TICK) {
        return StandardFields.Price;
      } else if(ag.AggregationType == AggregationType.BATE) {
        // BATE series have no default field.
        return StandardFields.None;
      } else {
        return StandardFields.Close;
      }
    }
    /// <summary>
    /// Intraday returns the bar length in minutes, and the other aggregations return negative
    /// codes, the same ones AggregationToEManagerInterval gives.
    /// </summary>
    private int GetIntervalFromAggregation() {
      switch(myAggregation.AggregationType) {
        case AggregationType.INTRADAY:
          // For example, a 5-minute intraday aggregation returns 5.
          return myAggregation.IntradayMinutes;

        case AggregationType.DAILY:
          return -1; ;//IC_DAY;

        case AggregationType.WEEKLY:
          return -2; ;//IC_WEEK;

        case AggregationType.MONTHLY:
          return -3; ;//IC_MONTH;

        // Tick, BATE and any other unlisted aggregation types arrive here; if Param.Check lets
        // execution go on, the daily code -1 is returned.
        default:
          Param.Check(false);
          return -1;
      }
    }
  }
}
