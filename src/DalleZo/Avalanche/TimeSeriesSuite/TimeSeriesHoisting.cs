namespace DalleZo.Avalanche.TimeSeriesSuite
{
	using System;
	using DalleZo.Utility;

	/// <summary>
	/// Members are numbered 0 to 3 in declaration order, so reordering them changes any value
	/// stored or compared as an integer.
	/// </summary>
	public enum EAutoSessions
	{
		EASNone,
		EASFirstSession,
		EASAllSessions,
		EASAllData
	} 

	#region Events and Delegates
	
	/// <summary>
	/// This event is fired when the limits of the time span that the Timeline knows about change.
	/// This includes adding new data to its front (<see cref="TimeSeries.BarsInRangeChanged"/>), adding
	/// new sessions (if the timeseries is a session), and removing data from the front (ie. postback for now...).
	/// <para>
	/// The first and last time parameters indicate the range that has changed (inclusively).
	/// The range is always a subset of the range spanned by the timeline before the change occurred.
	/// That is, the range given is always the part that was removed from the set of gathered
	/// intervals, and the remainder is guaranteed to be a contiguous interval.
	/// </para>
	/// </summary>
	/// <param name="source">The Timeline that changed</param>
	/// <param name="from">The start of the time interval that changed</param>
	/// <param name="to">The end of the time interval that changed</param>
	public delegate void TimelineChanged(Timeline source, DateTime from, DateTime to);
	
	/// <summary>
	/// This event is fired when the last time of a Timeline changes.
	/// </summary>
	/// <param name="source">The Timeline that changed</param>
	public delegate void LastTimeChanged(Timeline source);
	
	/// <summary>
	/// This event is fired when the first time of a Timeline changes.
	/// </summary>
	/// <param name="source">The Timeline that changed</param>
	public delegate void FirstTimeChanged(Timeline source);
	
	/// <summary>
	/// This event is fired when the identity of the timeline has changed, signaling that
	/// the object you're attached to may be like something different now.
	/// </summary>
	/// <param name="source">The Timeline that changed</param>
	public delegate void TimelineIdentityChanged(Timeline source);

	/// <summary>
	/// This event is fired when the fields of the time series have changed.
	/// </summary>
	/// <param name="source">The TimeSeries that changed</param>
	public delegate void FieldsChanged(TimeSeries source);

	#endregion

	/// <summary>
	/// Checks whether a given date is a holiday.
	/// </summary>
	public interface HolidayChecker
	{
		/// <summary>
		/// Takes the library's Date type rather than DateTime, so callers holding a DateTime must
		/// convert before asking.
		/// </summary>
		bool IsHoliday(Date date);
	}
	
    /// <summary>
    /// FieldCollection defines the simple fields the time series with fields contains. This field can be subsequently used
    /// to select values from the timeseries.
    /// </summary>
    public interface FieldCollection
    {
        /// <summary>
        /// Whether this array is a fresh copy is up to the implementation, so callers should not
        /// write into its elements.
        /// </summary>
        TimeSeriesField[] Fields
        {
            get;
        }

        /// <summary>
        /// Field which should be used by default, for example by identity display, popup info or other value displays.
        /// </summary>
        TimeSeriesField DefaultField
        {
            get;
        }
    }

    /// <summary>
    /// This the basic interface for random access time series shared by the placeholder
    /// (TimeSeriesRangeHorizonRandomAccessTimeSeries) and time series with the horizon (TimeSeriesWithHorizonRandomAccessTimeSeries).
    /// </summary>
    public interface RandomAccessTimeSeries : FieldCollection, StatusSource, IDisposable
    {
        /// <summary>
        /// Gets the number of bars available in the random access time series.
        /// </summary>
        int Count
        {
            // Valid indexes for the Read...At methods and GetTimeAt run from 0 to Count - 1.
            // RequestMoreBars can lower that upper bound without any bars being removed.
            get;
        }

        /// <summary>
        /// Reads the value of the field at the given index as a double.
        /// </summary>
        double ReadDoubleFieldAt(int index, TimeSeriesField field);

        /// <summary>
        /// Reads the value of the field at the given index as an int.
        /// </summary>
        int ReadIntFieldAt(int index, TimeSeriesField field);

        /// <summary>
        /// Reads the value of the field at the given index as a long.
        /// </summary>
        long ReadLongFieldAt(int index, TimeSeriesField field);

        /// <summary>
        /// Reads the value of the field at the given index.
        /// </summary>
        object ReadFieldAt(int index, TimeSeriesField field);

        /// <summary>
        /// Gets the time of the bar at the given index.
        /// </summary>
        DateTime GetTimeAt(int index);

        /// <summary>
        /// This method adds the given listener for notification about changes of the random access time series.
        /// </summary>
        void AddListener(RandomAccessTimeSeriesListener listener);
        
        /// <summary>
        /// This method removes the registration of the given listener between the listeners of the
        /// random access time series.
        /// </summary>
        void Remove(RandomAccessTimeSeriesListener listener);
        
        /// <summary>
        /// This method 'clamps' the available index range upper limit (<see cref="RandomAccessTimeSeries.Count"/> -1). This removes bars
        /// from the head of the series (most recent ones). As we cannot effectively handle removing a bar from the collection (yet), RandomAccessTimeSeries acts
        /// as if the rest of the data was removed. This has two benefits: first, it makes efficient removing bars from the visible range if it 
        /// can be down by just setting the Count property of the underlying collection; second, it can be used if 'rewind' with "deleting items" from
        /// the tail of the series is actuall done by implicitly requesting more data from the earlier history. When we receive the 
        /// extra data (so the entire thing become contiguous) we clear out all changes about the limitation of bar count.
        /// </summary>
        void RequestMoreBars(int numBars);
        
        /// <summary>
        /// This method returns time series sessions.
        /// </summary>
        CanonicalSession[] GetSessions();
    }

    /// <summary>
    /// This is the interface for a listener of a random access time series.
    /// The listener has to provide methods to cather the following events:
    /// <ul>
    /// <li>A new time added</li>
    /// <li>Already existing time changed</li>
    /// <li>New chunk of data is inserted</li>
    /// <li>All chunks received</li>
    /// </ul>
    /// </summary>
    public interface RandomAccessTimeSeriesListener
    {
        /// <summary>
        /// t is the time of a bar that did not exist before. OnBarChanged gets the time of a bar
        /// already known to the listener.
        /// </summary>
        void OnBarAdded(DateTime t);
        
        void OnBarChanged(DateTime t);
        
        /// <summary>
        /// Carries no range, so a listener has to re-read Count and the bar times itself after each
        /// chunk.
        /// </summary>
        void OnChunkReceived();
        
        /// <summary>
        /// Fired once after the last chunk. Listeners that defer work per chunk can do it here
        /// instead.
        /// </summary>
        void OnAllChunksReceived();
    }

    /// <summary>
    /// Factory for random access time series.
    /// </summary>
    public interface RandomAccessTimeSeriesFacet
    {
        /// <summary>
        /// Gets a random access time series holding the given number of the most recent bars.
        /// </summary>
        RandomAccessTimeSeries GetRandomAccessTimeSeriesTail(SymbolName symbol, Aggregation aggregation, int numBars, RandomAccessTimeSeriesListener listener);
    }

	/// <summary>
	/// Timeline provides a framework of dates, shared between parallel timeseries objects,
	/// and supporting microseconds (decimal point at the seconds level).
	/// <para>
	/// Because of this, Timelines can be updated
	/// at once, which ensures efficiency in TimeSeriesSuite, the event queuing process
	/// in particular.
	/// </para>
	/// <para>
	/// Individual timelines cannot be modified directly through interface methods; they
	/// are modified by changes in themselves. For example, AbstractTimeSeries has a
	/// TimeTemplate property which when set will clear and reset
	/// the contents of the associated timeline.
	/// </para>
	/// <para>
	/// Timelines are normally referenced indirectly, through identity objects only, so
	/// that external access to Timelines is only possible though the TimelineFacet
	/// interface. This prevents modification of a Timeline from outside the suite. Even
	/// if a TimelineFacet is provided, only the identity of the timeline is revealed
	/// through the interface (alarms are most notable in that they create identities
	/// that reveal nothing of the timeline). Identities are supposed to be available even
	/// if the Timeline is disposed.
	/// </para>
	/// <para>
	/// Timeline is a very simple framework which merely provides a set of (non-decreasing)
	/// dates with the usual left-to-right ordering. Various interfaces derive
	/// from Timeline, the most important of which is <see cref="DalleZo.Avalanche.TimeSeriesSuite.RandomAccessTimeSeries"/>.
	/// As a collective name, they are known as timeline users.
	/// </para>
	/// <para>
	/// When a timeline user has to add a new time, it should do so in the following manner.
	/// </para>
	/// <para>
	/// The set of Timelines provides a means for all timeline users which share a Timeline
	/// some extra information, such as first and last time. Each type of timeline has
	/// a set of rules (in the implementation of the factories and so forth), and obeying
	/// those rules makes a timeline consisten. For a timeline with pure intraday data,
	/// it must hold that among timeline users, some user provides the last date for the
	/// first whole day. Typically, users will obey that rule because a timeline in the
	/// set in either frozen or connected, and its clock automatically added a new day
	/// to the timeline. Thus, it is not stated which user guarantees the rule, and no
	/// new such rule need ever be added. This is the whole purpose of the Timeline facility,
	/// -> to remove many unreliable assumptions and direct dependencies between parallel
	/// objects.
	/// </para>
	/// <para>
	/// The most common user of timelines are time series. That is why Timeline has any
	/// concept of fields. If a time series has fields, the change events will tell
	/// for which fields values have changed. Alarms and lists of cells (now disabled)
	/// have no fields.
	/// </para>
	/// </summary>
	public interface Timeline : RefCounted, StatusSource
	{
		/// <summary>
		/// Gets an iterator pointing at the first data point with indentical or smaller time
		/// than the specified.
		/// </summary>
		/// <returns></returns>
		TimeIterator GetSmallerOrEqualTimeIterator(DateTime d);

		/// <summary>
		/// Returns the aggregation property of this Timeline. By Timeline we mean any timeline users like
		/// <see cref="DalleZo.Avalanche.TimeSeriesSuite.GenericAlarmStudyTimeSeries"/>, <see cref="DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesRangeHorizonRandomAccessTimeSeries"/>
		/// or <see cref="DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesWithHorizonRandomAccessTimeSeries"/> but not the timeline itself. The aggregation is the unit of the
		/// series: minute, daily, tick or year.
		/// </summary>
		Aggregation GetAggregation();
		
		/// <summary>
		/// Returns the array of the sessions in the timeseries.
		/// </summary>
		/// <remarks>
		/// Callers should handle the case when array is empty, which should be interpreted as one "session", spanning on a whole
		/// calendar day.
		/// </remarks>
		CanonicalSession[] GetSessions();
		
		/// <summary>
		/// After this fires, GetIdentity may return a different object, so anything cached against
		/// the old identity should be dropped.
		/// </summary>
		event TimelineIdentityChanged TimelineIdentityChanged;
		/// <summary>
		/// The handler's from/to range is inclusive and is the part that was dropped. What remains
		/// stays one contiguous interval.
		/// </summary>
		event TimelineChanged TimelineChanged;
		event LastTimeChanged LastTimeChanged;
		event FirstTimeChanged FirstTimeChanged;
		
		/// <summary>
		/// At any given time, a Timeline has an identity, which is an object that definitely
		/// identifies the Timeline. For timeseries, the timeline identity is a struct that
		/// contains symbol name, aggregation, filter and template values.
		/// The inverse method <see cref="M:TimeSeriesFacet.GetTimeSeriesForIdentity(Object)"/> exists
		/// to recreate the timelines from its identity, provided that it has not expired.
		/// Cell lists and alarms do not have timeline identities, and return a container
		/// object that can not be used for recreation, but for comparison only.
		/// </summary>
		/// <returns></returns>
		object GetIdentity();
		
		/// <summary>
		/// Gets the last time in the timeline.
		/// </summary>
		DateTime LastTime
		{
			// Read together with HasFirstTime; an empty timeline has no meaningful range.
			get;
		}

		/// <summary>
		/// Gets the first time in the timeline.
		/// </summary>
		DateTime FirstTime
		{
			// Only meaningful while HasFirstTime is true.
			get;
		}

		/// <summary>
		/// Gets the value that indicates whether there is a first time in this timeseries.
		/// </summary>
		bool HasFirstTime
		{
			// Check this before reading FirstTime, whose value is otherwise not defined by this
			// contract.
			get;
		}

	}

	/// <summary>
	/// Unlike TimeSeriesIterator, Increment and Decrement return nothing. The caller must compare
	/// Time with FirstTime and LastTime before stepping to stay inside the range the precondition
	/// requires.
	/// </summary>
	public interface TimeIterator
	{
		/// <summary>
		/// Increment the Timeline iterator. At call time, the Time
		/// property <b><i>must</i></b> be pointing at a time within the timeline range.
		/// </summary>
		void Increment();
	
		/// <summary>
		/// Decrement the Timeline iterator. At call time, the Time
		/// property <b><i>must</i></b> be pointing at a time within the timeline range.
		/// </summary>
		void Decrement();
	
		/// <summary>
		/// Gets time at the given iterator position.
		/// </summary>
		DateTime Time { get; }

		/// <summary>
		/// Returns an copy of iterator. The new copy, if Increment is called on it, will not affect this copy.
		/// If increment is called on the original, of course, the copy stays the same.
		/// </summary>
		/// <returns></returns>
		TimeIterator MakeCopy();
	}
	
	/// <summary>
	/// TimeSeries is a time series identity. A timeseries is basically a collection of bars or ticks, each containing certain information. The
	/// common interface of all types of timeseries'.
	/// </summary>
	public interface TimeSeries : Timeline, RefCounted, StatusSource, FieldCollection
	{		
		/// <summary>
		/// Gets an iterator pointing at the first data point with indentical or smaller time than the specified.
		/// </summary>
		TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d);
		
		/// <summary>
		/// This event signals that bars were added, but either old bars disappeared, or new bars came, or both. Basically, each time this
		/// event fires at least one bar is added, but there could also be bars or fields removed.
		/// </summary>
		event BarsInRangeChanged BarsInRangeChanged;

		/// <summary>
		/// After this fires, Fields and DefaultField may differ, so cached TimeSeriesField arrays
		/// should be fetched again.
		/// </summary>
		event FieldsChanged FieldsChanged;

		/// <summary>
		/// Gets a value that indicates whether the timeseries has already expired, and will no longer produce valid data.
		/// </summary>
		bool Expired
		{
			// Once true, the series produces no further valid data, so holders should release it
			// rather than keep iterating or reading.
			get;
		}

		/// <summary>
		/// Returns the data info (giving gap status data status).
		/// </summary>
		TimeSeriesDataInfo GetDataInfo();
		
	}

/// <summary>
	/// TimeSeriesFacet serves as a factory for all time series, and also provides dependency inversion between various TimeSeriesSuite namespace
	/// components. You can access individual timeseries objects this way.
	/// </summary>
	public interface TimeSeriesFacet
	{
		/// <summary>
		/// Gets a time series based on aggregation or template. If any of them are left unspecified, the defaults apply (1 minute bars or no template).
		/// </summary>
		TimeSeries GetTimeSeriesFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties);
		
		/// <summary>
		/// Gets fields of the timeseries the same way GetTimeSeriesFor would do.
		/// </summary>
		TimeSeriesField[] GetFieldsFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties);
		
		/// <summary>
		/// Gets the default field the same way GetTimeSeriesFor would do.
		/// </summary>
		TimeSeriesField GetDefaultFieldFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties);

		 /// <summary>
		/// Gets/sets a value that indicates whether real time processing of timeseries is throttled,
		/// i.e. only a limited number of updates pass through per second.
		/// </summary>
		bool ThrottleTimeSeriesUpdates
		{
			// Setting this to true makes TimeSeriesUpdatesPerSecond take effect. While it is false
			// that value is not applied.
			get; set;
		}
		
		/// <summary>
		/// Gets/sets the number of updates per second that are passed through if throttling is on.
		/// </summary>
		int TimeSeriesUpdatesPerSecond
		{
			// Applies only while ThrottleTimeSeriesUpdates is true. For example, a value of 4 lets
			// at most 4 updates through each second.
			get; set;
		}

		/// <summary>
		/// Session times are always relatively to the local time.
		/// </summary>
		SessionTimes GetSessionTimes(SymbolName symbol, int nSession);
		
		/// <summary>
		/// Gets/sets a value that indicates whether the intraday timeseries will be aligned based on time
		/// period, or based on holidays/fixed date ranges (like weekends).
		/// </summary>
		bool GaplessIntraday
		{
			get; set;
		}

		/// <summary>
		/// Gets a value indicating whether full time series should be used (this is the default) or
		/// only close series will be done for daily intervals. This flag does not affect intraday
		/// time series.
		/// </summary>
		bool UseCloseOnlyForDailyBars { get; set; }
		
		bool FixSettleRange { get; set; }
	}
	
	/// <summary>
	/// This enum identifies certain bit flags in BidAsk tick experts ("Last Value" studies on
	/// Bid, Ask and Settle fields.)
	/// </summary>
	[Flags]
	public enum BidAskSettleOrTradeFlags
	{
		/// <summary>
		/// Each member is a distinct power of two so members combine with bitwise OR. For example,
		/// IsOpen | IsCorrected is 33. A new member must take the next unused bit, 64.
		/// </summary>
		None = 0,
		IsOpen = 1,
		IsInserted = 2,
		IsDeleted = 4,
		IsFastMarket = 8,
		ByVendor = 16,
		IsCorrected = 32,
		HasQualifiersOpen = IsOpen,
		HasQualifiersInsert = IsInserted,
		HasQualifiersCancel = IsDeleted,
		HasQualifiersFastMarket = IsFastMarket,
		TradeFlaggedAtOrAboveAskOrAtOrBelowBid = ByVendor
	}
	
	
	/// <summary>
	/// Increment and Decrement report whether the new position is valid. Stop stepping on false,
	/// because another call would break the must-be-in-range precondition. Where ReadIntField
	/// applies an (int) cast to a double, it truncates toward zero: 2.9 reads as 2 and -2.9 as -2.
	/// </summary>
	public interface TimeSeriesIterator
	{
		/// <summary>
		/// Increment the timeseries iterator. At call time, the Time
		/// property <b><i>must</i></b> be pointing at a time within the timeseries range.
		/// </summary>
		/// <returns>true if new iterator position is valid.</returns>
		bool Increment();
	
		/// <summary>
		/// Decrement the timeseries iterator. At call time, the Time
		/// property <b><i>must</i></b> be pointing at a time within the timeseries range.
		/// </summary>
		/// <returns>true if new iterator position is valid.</returns>
		bool Decrement();

		/// <summary>
		/// Returns true if the iterator is at the head of the series.
		/// </summary>
		bool IsAtHead();
		
		/// <summary>
		/// Gets time at the given iterator position.
		/// </summary>
		DateTime Time { get; }

		/// <summary>
		/// Reads the field at the iterator position. At call time, the Time
		/// property <b><i>must</i></b> be pointing at a time within the timeseries
		/// range.
		/// </summary>
		object ReadField(TimeSeriesField field);
		
		/// <summary>
		/// Reads the value of the field at the iterator position as an int. If it's a double, it gets truncated with (int) conversion,
		/// if it's a long it's with (int) conversion, if it's something else it throws an InvalidCast exception (this applies to all three
		/// type-specific readers: this and, by analogy, <see cref="M:TimeSeriesIterator.ReadLongField"/> and <see cref="M:TimeSeriesIterator.ReadDoubleField"/>).
		/// </summary>
		int ReadIntField(TimeSeriesField field);
		
		/// <summary>
		/// Reads the value of the field at the iterator position as a long. If it's an int, it gets converted silently, if takes
		/// a (long) cast, if it's something else it throws an InvalidCast exception (this applies to all three
		/// type-specific readers: this and, by analogy, <see cref="M:TimeSeriesIterator.ReadIntField"/> and <see cref="M:TimeSeriesIterator.ReadDoubleField"/>).
		/// </summary>
		long ReadLongField(TimeSeriesField field);
		
		/// <summary>
		/// Reads the value of the field at the iterator position as a double. If it's an int, it gets converted silently, if it's
		/// a long it takes a (double) conversion, if it's something else it throws an InvalidCast exception (this applies to all three
		/// type-specific readers: this and, by analogy, <see cref="M:TimeSeriesIterator.ReadIntField"/> and <see cref="M:TimeSeriesIterator.ReadLongField"/>).
		/// </summary>
		double ReadDoubleField(TimeSeriesField field);

		/// <summary>
		/// Returns an copy of iterator. The new copy, if Increment is called on it, will not affect this copy.
		/// If increment is called on the original, of course, the copy stays the same.
		/// </summary>
		/// <returns></returns>
		TimeSeriesIterator MakeCopy();
	}


	/// <summary>
	/// Time template user is the client of time templates that needs to provide a public text version of the time template.
	/// </summary>
	public interface TimeTemplateUser 
	{
		/// <summary>
		/// Name of the template that this object uses, empty otherwise.
		/// </summary>
		string TimeTemplate
		{
			get;
		}

		/// <summary>
		/// Returns a text used for describing a time template entry (more than one template can use the same
		/// set of template entries, each can be further refined by multiple text entries).
		/// </summary>
		string TimeTemplateEntryDescription { get; }

		/// <summary>
		/// Sets new time template, with template info specified by its name and current sessions set description.
		/// </summary>
		void SetTimeTemplate(string newTimeTemplate, Avalanche.KitSupport.Kit kit, TimeSeriesProperties properties);
	}

	/// <summary>
	/// Base interface for describing time series properties.
	/// </summary>
	public interface TimeSeriesProperties
	{
		/// <summary>
		/// Gets the aggregation.
		/// </summary>
		/// <value>The aggregation.</value>
		Aggregation Aggregation { get;}

		/// <summary>
		/// Aggregation has no setter here, so TimeTemplate and FilterData are the only members
		/// settable through this interface.
		/// </summary>
		event TimeSeriesPropertiesChanged TimeSeriesPropertiesChangedEvent;

		/// <summary>
		/// Gets or sets the name of the time template.
		/// </summary>
		/// <value>The name of the time template.</value>
		string TimeTemplate
		{
			get;set;
		}

		/// <summary>
		/// Gets or sets the data filter.
		/// </summary>
		/// <value>The data filter.</value>
		TimeSeriesFilter FilterData
		{
			get;set;
		}
	}

	/// <summary>
	/// Carries only the properties object, not which member changed. A handler must re-read every
	/// property it depends on.
	/// </summary>
	public delegate void TimeSeriesPropertiesChanged(TimeSeriesProperties prop);

	/// <summary>
	/// Result of possible conflict resolution.
	/// </summary>
	public enum TimeTemplatesConflictSolution
	{
		/// <summary>
		/// Cancel is 0, so a default-initialized or unassigned value of this enum means Cancel.
		/// </summary>
		Cancel,
		Default,
		AddRenamed,
		Overwrite,
		Discard,
		Skip = Discard,
		Rename = AddRenamed
	}

	/// <summary>A delegate to call when user is presented with time template conflict.</summary> 
	///
	/// <param name="originalTimeTemplate">The original time template.</param>
	/// <param name="timeTemplateToAdd">The time template to add.</param>
	public delegate TimeTemplatesConflictSolution TimeTemplateResolverDelegate(TimeTemplate originalTimeTemplate, TimeTemplate timeTemplateToAdd);

	/// <summary>
	/// Time template delegate (doof) is used to signal the toplevel windows to display a particular timetemplate.
	/// </summary>
	/// <param name="template">Time template which should be displayed.</param>
	/// <param name="entry">Entry that should be highlighted. Might be null.</param>
	public delegate void SelectedTTEntryChangedDelegate(TimeTemplate template, TimeTemplateEntry entry);

	/// <summary>
	/// TimeTraverser class allows you to move up and down from time to time by following sessions and time templates.
	/// </summary>
	public interface TimeTraverser
	{
		/// <summary>
		/// This function is used to advance time by one template entry.
		/// </summary>
		/// <param name="t">Time.</param>
		/// <param name="cookie">This is an opaque integer given by user that has to be preserved in calls to this function.</param>
		void Increment(ref DateTime t, ref int cookie);

		/// <summary>
		/// Steps back one template entry. The same cookie variable must be passed through unchanged
		/// between calls, as for Increment.
		/// </summary>
		void Decrement(ref DateTime t, ref int cookie);

		/// <summary>
		/// This function returns a value so that its character is equal to that of the time template session. E.g. if referent time points at the beginning
		/// of the session, this function will return that time too, and v.v., if it points in the middle, session beginning time will be returned too. There is
		/// no way to tell if average time was used to produce a session start or end time. To do so, just check the value of <see cref="P:Aggregation.AdjustTimesTo0BasedDay"/> property. If it's
		/// 1 (and template is open), the session marked with UTCSessionBeginning flag must be used to calculate session average times (see the
		/// <see cref="M:TimeSeries.AddAbsoluteSession(CanonicalSession)"/> code).
		/// Each time a number of entry (usually starting at 0) is returned.
		/// </summary>
		/// <param name="t">Start time.</param>
		/// <param name="reference">Referent time.</param>
		/// <returns>Session number (usually starts at 0, but could start at 1 for single symbol single template time series.</returns>
		int SetToSmallerOrEqualTime(out DateTime t, DateTime reference);
	}

	/// <summary>
	/// This is the tick traverser interface. The study calls the method of the data supplier which is necessary
	/// for operation of the tick traverser and no other methods. It also can use the exposed properties. Generally
	/// these are needed for optimization.
	/// </summary>
	public interface TickTraverserDataSupplier
	{
		/// <summary>
		/// Returning the amount of bars stored in the timeseries.
		/// </summary>
		int GetBarCount();

		/// <summary>
		/// Returning the <see cref="DateTime"/> of the particular bar.
		/// </summary>
		DateTime GetDateTimeOf(int bar);
	}
	
	/// <summary>
	/// Tick-based bar types.
	/// </summary>
	[Serializable]
	public enum TickBarType
	{
		/// <summary>
		/// Serializable, so stored values are the underlying integers None = 0 through PriceChange
		/// = 4. Append new members rather than reorder them.
		/// </summary>
		None,
		Ticks,
		Seconds,
		Volume,
		PriceChange
	}

	/// <summary>
	/// TimeSeriesSnapshot is a fixed, non-updating copy of a part of a time series.
	/// </summary>
	public interface TimeSeriesSnapshot : IDisposable, StatusSource
	{
		SymbolName SymbolName { get; }
		Aggregation Aggregation { get; }
		TimeSeriesField[] Fields { get; }
		/// <summary>
		/// ReadField accepts indexes 0 to Count - 1. The snapshot does not update, so Count is
		/// fixed for its lifetime.
		/// </summary>
		int Count { get; }
		/// <summary>
		/// Returns a boxed value; the caller must cast to the field's actual type.
		/// </summary>
		object ReadField(int index, TimeSeriesField field);
		FormatDefinition FormatDefinition { get; }
		/// <summary>
		/// Takes a time because the offset can vary within one snapshot, for example on either side
		/// of a daylight-saving change. Do not reuse one offset for every bar.
		/// </summary>
		TimeSpan GetOffsetFromUTC(DateTime t);
	}

	/// <summary>
	/// Factory for time series snapshots.
	/// </summary>
	public interface TimeSeriesSnapshotFacet
	{
		/// <summary>
		/// Gets a snapshot holding the given number of the most recent bars.
		/// </summary>
		TimeSeriesSnapshot GetTail(SymbolName symbol, Aggregation aggregation, int count);

		/// <summary>
		/// Gets a snapshot holding the bars between the given times.
		/// </summary>
		TimeSeriesSnapshot GetRange(SymbolName symbol, Aggregation aggregation, DateTime from, DateTime to);
	}
}
