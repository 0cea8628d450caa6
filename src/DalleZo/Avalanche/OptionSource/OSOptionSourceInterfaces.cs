using System;
using DalleZo.Avalanche.BlackScholes;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.OptionSourceAnalytics;

namespace DalleZo.Avalanche.OptionSource
{
  /// <summary>
  /// Only Futures has an explicit value; the others follow as 1 to 6. The enum is serializable, so
  /// inserting or reordering members changes the stored numbers.
  /// </summary>
  [Serializable]
  public enum EOSXRangeType
  {
    Futures= 0,
    Time,
    Volatility,
    VolChange,
    Strike,
    History,
    Current,
    // Names the option source views use for the same ranges
    FuturesRange = Futures,
    DateRange = Time,
    VolatilityRange = Volatility,
    VolatilityChangeRange = VolChange,
    StrikeRange = Strike,
    HistoryRange = History,
    CurrentRange = Current
  }

  #region Interfaces for OS calculations results
  /// <summary>
  /// Interface for OSRecord class
  /// </summary>
  public interface IOSRecord: IDisposable
  {
    #region Identification
    /// <summary>
    /// Record's unique ID
    /// </summary>
    long RecordId
    {
      // Identifies the record within its set. GetRecordOrder and SetRecordOrder work in these IDs.
      get;
    }
    /// <summary>
    /// As displayed by OS apps
    /// </summary>
    string Symbol
    {
      get;
    }
    /// <summary>
    /// As used by backends
    /// </summary>
    string Signature
    {
      // The backend key. It corresponds to the signature that calculation records are shared by.
      get;
    }
    #endregion //Identification

    /// <summary>
    /// Dictionary of NamedValues associated with this record
    /// </summary>
    /// <param name="nvsName">Name</param>
    /// <returns>NamedValues</returns>
    NamedValues GetValues(string nvsName);

    /// <summary>
    /// Inner instrument for custom usage (charts, quotes, etc)
    /// </summary>
    DalleZo.Avalanche.InstrumentSuite.Instrument InnerInstrument
    {
      // Exposed for charts and quotes. Callers must not dispose it, since the record owns it.
      get;
    }

    /// <summary>
    /// Active record?
    /// </summary>
    bool IsActive
    {
      get;
      // Inactive records remain in the set.
      set;
    }

    /// <summary>
    /// Event for contents change in this record
    /// </summary>
    event OSRecordEventHandler DataChanged;

    /// <summary>
    /// Temporarily stop generating DataChanged events
    /// </summary>
    void BlockEvents();
    /// <summary>
    /// Unblock DataChanged now.
    /// </summary>
    /// <param name="fireEvents">If true, events that were previously blocked will now fire.</param>
    void UnblockEvents(bool fireEvents);
    /// <summary>
    /// Is DataChanged event temporarily blocked?
    /// </summary>
    bool EventsBlocked
    {
      get;
    }

    /// <summary>
    /// Return field's current value
    /// </summary>
    /// <param name="fld">Result field</param>
    /// <param name="useSnapshotData">Use snapshot (true) or live (false) underlying data?</param>
    /// <returns>Field value </returns>
    object ReadFieldValue(RecordField fld, bool useSnapshotData);
    /// <summary>
    /// Return field's current value
    /// </summary>
    /// <param name="fld">Result field</param>
    /// <param name="useSnapshotData">Use snapshot (true) or live (false) underlying data?</param>
    /// <returns>Field value formatted as string</returns>
    string ReadFormattedFieldValue(RecordField fld, bool useSnapshotData);
    /// <summary>
    /// Is field updatable at all?
    /// </summary>
    /// <param name="fld">Source field</param>
    /// <returns>Updatable or not</returns>
    bool IsUpdatableField(RecordField fld);
    /// <summary>
    /// (Try to) update field value
    /// <para>Only few fields are allowed to be updated: userInputCallPut, userInputQuantity, userInputUpdateMode and totDay.</para>
    /// </summary>
    /// <param name="fld">Field to be updated</param>
    /// <param name="value">Requested value</param>
    /// <returns>True if update was possible and succesful.</returns>
    bool UpdateFieldValue(RecordField fld, object value);
    /// <summary>
    /// (Try to) update field value
    /// <para>Only few fields are allowed to be updated: userInputCallPut, userInputQuantity, userInputUpdateMode and totDay.</para>
    /// </summary>
    /// <param name="fld">Field to be updated</param>
    /// <param name="value">Requested value (same as would appear in UI)</param>
    /// <returns>True if update was possible and succesful.</returns>
    bool UpdateFormattedFieldValue(RecordField fld, string value);

    /// <summary>
    /// Updates /Value and /SumOfValues fields.
    /// </summary>
    /// <param name="ignoreQuantity">Ignore position quantity.</param>
    /// <param name="futuresPrice">Underlying futures price</param>
    /// <param name="valuationDate">Valuation date (Today for real-time, or the day we wish to see P/L for)</param>
    /// <param name="vol">Volatility.</param>
    /// <param name="volChg">Volatility change (in %).</param>
    /// <param name="sum">Object containing the SumOfValues field.</param>
    void UpdateSum(bool ignoreQuantity, Price futuresPrice, DalleZo.Utility.Date valuationDate, TVolatility vol, TVolatility volChg, ref OSYValue sum);

    /// <summary>
    /// Create snapshot of current state of an Option
    /// </summary>
    void CreateSnapshot();
    /// <summary>
    /// Remove previously created snapshot
    /// </summary>
    void DropSnapshot();
    
    /// <summary>
    /// Utilities for client code: create Ddelinks
    /// </summary>
    /// <param name="fld">Field to show in Excel cell</param>
    /// <returns>Appropriate Excel DDE string</returns>
    string GetDDELink(RecordField fld);
    /// <summary>
    /// Utilities for client code: create RTDlinks
    /// </summary>
    /// <param name="fld">Field to show in Excel cell</param>
    /// <returns>Appropriate Excel RTD string</returns>
    string GetRTDLink(RecordField fld);

  }

  /// <summary>
  /// Interface for OSRecordSet class
  /// </summary>
  public interface IOSRecordSet: IDisposable
  {
    /// <summary>
    /// Read specified NamedValues
    /// </summary>
    /// <param name="nvsName">Name</param>
    /// <returns>Values</returns>
    NamedValues GetValues(string nvsName);
    /// <summary>
    /// Apply specified NamedValues
    /// </summary>
    /// <param name="nvs">Source values</param>
    void SetValues(NamedValues nvs);

    /// <summary>
    /// Apply new options, new volatility info, new DTE etc.
    /// </summary>
    /// <param name="osOptions">Restriction criteria</param>
    void UpdateOSOptions(OSOptions osOptions);

    /// <summary>
    /// Searching is complete and (valid) result is ready.
    /// </summary>
    bool IsReady
    {
      // Ready, error and error text follow the same pattern as the calculation records, so
      // consumers can treat both alike.
      get;
    }
    /// <summary>
    /// Было ли сообщение об ошибке?
    /// </summary>
    bool IsError
    {
      get;
    }
    /// <summary>
    /// Текст ошибки (если была).
    /// </summary>
    string ErrorText
    {
      get;
    }

    /// <summary>
    /// Search query for this record set.
    /// </summary>
    string SrchQry
    {
      get;
    }

    /// <summary>
    /// Search object for this record set.
    /// <para>Holds specialized search results.</para>
    /// </summary>
    OSOptionChainSearch Search
    {
      get;
    }

    /// <summary>
    /// How to select strikes to be shown
    /// </summary>
    OSOptionSelectionMode OptionSelectionMode
    {
      get;
      // Works together with MaxStrikes and AllStrikes to decide which strike rows are shown.
      set;
    }
    /// <summary>
    /// Selection mode: maximum distance of straddle from futures price (near)
    /// </summary>
    int MaxStrikes
    {
      get;
      // Ignored in effect while AllStrikes is set, since all strikes are shown.
      set;
    }
    /// <summary>
    /// Selection mode: show all strikes instead of near ones
    /// </summary>
    bool AllStrikes
    {
      get; 
      set;
    }
    /// <summary>
    /// Hide option records with zero position quantity
    /// </summary>
    bool HideZeroQtyLines
    {
      get;
      // Affects only which rows are shown; hidden records still belong to the set.
      set;
    }

    /// <summary>
    /// Number of available underlyings.
    /// </summary>
    int UnderCnt
    {
      get;
    }
    /// <summary>
    /// Number of calculation records.
    /// </summary>
    int RecordCnt
    {
      get;
    }

    /// <summary>
    /// Return first record with symbol starting with '1'
    /// </summary>
    OSFuturesRecord FirstUnderlier
    {
      // Underliers and options are told apart by the first character of the symbol: '1' for
      // underliers and '2' for options.
      get;
    }
	  /// <summary>
	  /// Return all records with symbol starting with '1'
	  /// </summary>
	  OSFuturesRecord [] AllUnderliers
	  {
		  get;
	  }
	  /// <summary>
	  /// Return first record with symbol starting with '2'
	  /// </summary>
	  OSOptionRecord FirstOption
    {
      get;
    }
	  /// <summary>
	  /// Return all records with symbol starting with '2'
	  /// </summary>
	  OSOptionRecord []AllOptions
	  {
		  get;
	  }

	  /// <summary>
	  /// Array of all records contained within
	  /// </summary>
	  IOSRecord []Records
	  {
		  // Includes futures, option, empty and total records in display order. RecordIndex
		  // positions refer to this order.
		  get;
	  }

    /// <summary>
    /// Special position-specific total record, independent on search
    /// </summary>
    OSTotalRecord TotalRecord
    {
      get;
    }

    /// <summary>
    /// Utilities for client code
    /// </summary>
    /// <param name="fldName">Field name in accepted format</param>
    /// <returns>Resolved field</returns>
    RecordField GetField(string fldName);
    /// <summary>
    /// Utilities for client code
    /// </summary>
    /// <param name="record">Record in doubt</param>
    /// <returns>Record's index number</returns>
    int RecordIndex(IOSRecord record);

    /// <summary>
    /// Operation support: add underlying futures into record set.
    /// </summary>
    /// <param name="recordIndex">Insert after record number (zero-based count)</param>
    /// <param name="symbol">Futures symbol to add</param>
    void InsertFutures(int recordIndex, string symbol);
    /// <summary>
    /// Operation support: add option into record set.
    /// </summary>
    /// <param name="recordIndex">Insert after record number (zero-based count)</param>
    /// <param name="underSym">Futures symbol to add</param>
    /// <param name="optionSym">Option symbol to add</param>
    int InsertOption(int recordIndex, string underSym, string optionSym);
    /// <summary>
    /// Operation support: add empty record into record set.
    /// </summary>
    /// <param name="recordIndex">Insert after record number (zero-based count)</param>
    void InsertEmpty(int recordIndex);
    /// <summary>
    /// Operation support: remove record from the record set.
    /// </summary>
    /// <param name="record">Record to be removed</param>
    void RemoveRecord(IOSRecord record);
    /// <summary>
    /// Operation support: add a copy of a record into record set.
    /// </summary>
    /// <param name="srcIndex">Source record index</param>
    /// <returns>The index of the new record, -1 on error</returns>
    int CloneRecord(int srcIndex);

    /// <summary>
    /// Temporarily stop generating events
    /// </summary>
    void BlockEvents();
    /// <summary>
    /// Unblock events now.
    /// </summary>
    /// <param name="fireEvents">If true, events that were previously blocked will now fire.</param>
    void UnblockEvents(bool fireEvents);
    /// <summary>
    /// Is event temporarily blocked?
    /// </summary>
    bool EventsBlocked
    {
      get;
    }
    
    /// <summary>
    /// List of valid option events
    /// </summary>
    SearchedOption []ValidOptions
    {
      get;
    }
    /// <summary>
    /// List of valid option symbols
    /// </summary>
    string [] ValidOptionSymbolNames
    {
      get;
    }
    /// <summary>
    /// Does all records have zero position quantity?
    /// </summary>
    bool IsZeroQuantity
    {
      // True when every record has a zero position quantity, not merely when the set is empty of
      // positions.
      get;
    }

    /// <summary>
    /// Recordset structure has changed (count or order).
    /// </summary>
    event OSRecordSetEventHandler StructureChanged;
    /// <summary>
    /// Recordset's data has changed.
    /// </summary>
    event OSRecordSetEventHandler DataChanged;
    /// <summary>
    /// Recordset's position quantity has changed.
    /// </summary>
    event OSRecordSetEventHandler PositionQuantityChangedEvent;

    /// <summary>
    /// Smallest strike differense among all options (0 if there is no strike information or no straddle)
    /// </summary>
    double StrikeInterval
    {
      // Zero stands for no strike information or no straddle, so divide by this value only after
      // checking it.
      get;
    }
    /// <summary>
    /// Obtain current "average option volatility at the money" value used by the recordset
    /// </summary>
    double MidVolatility
    {
      get;
    }
    /// <summary>
    /// One of the options' DTEs or 0 if none
    /// </summary>
    int AnyOptionDTE
    {
      // Any one option's DTE is returned, so the value is meaningful only when the options share
      // an expiry.
      get;
    }
    /// <summary>
    /// Lowest registered strike
    /// </summary>
    double MinStrike
    {
      get;
    }
    /// <summary>
    /// Highest registered strike
    /// </summary>
    double MaxStrike
    {
      get;
    }

    /// <summary>
    /// Query current record set order
    /// </summary>
    /// <returns>Array of record ID's in current order</returns>
    long []GetRecordOrder();
    /// <summary>
    /// Set custom record set order
    /// </summary>
    /// <param name="recordIds">Array of record ID's in current order</param>
    void SetRecordOrder(long []recordIds);
    
    /// <summary>
    /// Query current record set order
    /// </summary>
    /// <param name="recordIds">Order to compare</param>
    /// <returns></returns>
    bool IsRecordOrder(long []recordIds);

    /// <summary>
    /// Returns instrument source used by the record set (for charts support)
    /// </summary>
    OSInstrumentSource RecordSource
    {
      get;
    }

    /// <summary>
    /// Is non-today valuation date set by user?
    /// </summary>
    bool IsUserValuationDate
    {
      get;
    }
    /// <summary>
    /// Set user valuation date (today if not set)
    /// </summary>
    DalleZo.Utility.Date UserValuationDate
    {
      get;
      // When unset, valuation uses today. IsUserValuationDate shows whether a custom date is in
      // force.
      set;
    }
    /// <summary>
    /// Finds the option whose strike is closes to underlying price
    /// </summary>
    string FindFirstPutSymbolBelow(double price, string startPut="");
    /// <summary>
    /// Finds the option whose strike is closes to underlying price
    /// </summary>
    string FindFirstCallSymbolAbove(double price, string startCall="");
  }
  #endregion //Interfaces for OS calculations results

	#region Misc. interfaces
	/// <summary>
	/// Interface for 'big' Details object
	/// </summary>
	public interface ICalculationDetails
	{
		/// <summary>
		/// Writes the full calculation details to the given file path.
		/// </summary>
		void ExportToFile(string fileName);
	}

  public interface ILinkStringCreator
  {
    /// <summary>
    /// Overloads are split by input type. The RTD variants also take a flag that selects snapshot
    /// or live data.
    /// </summary>
    string CreateLinkString(OSAFuturesInput fi, RecordField fld);
    string CreateLinkString(OSAOptionInput oi, RecordField fld);
    string CreateRtdLinkString(bool isSnapshot, OSAFuturesInput fi, RecordField fld);
    string CreateRtdLinkString(bool isSnapshot, OSAOptionInput oi, RecordField fld);
  }

	/// <summary>
	/// Interface for OSSumCalculator class
	/// </summary>
	public interface IOSSumCalculator: IDisposable
	{
		/// <summary>
		/// Set internal fields to default values
		/// </summary>
		void SetDefaults();
    /// <summary>
    /// Use futures price
    /// </summary>
    Price FuturesPrice
    {
      // These inputs parametrise the sum across records and correspond to the arguments of
      // IOSRecord.UpdateSum.
      get;
      set;
    }
    /// <summary>
    /// Use the specified date as valuation (not current date).
    /// </summary>
    DalleZo.Utility.Date ValuationDate
    {
      get;
      set;
    }
    /// <summary>
    /// Use volatility (in %)
    /// </summary>
    TVolatility Volatility
    {
      get;
      set;
    }
    /// <summary>
    /// Use volatility change (in %)
    /// </summary>
    TVolatility VolChange
    {
      get;
      set;
    }
    /// <summary>
    /// Result of calculation
    /// </summary>
    OSYValue Result
    {
      get;
    }

    /// <summary>
    /// Event for updated result
    /// </summary>
    event OSSumCalculatorEventHandler FormulaChanged;
  }
	#endregion //Misc. interfaces

  #region Event handlers
  public delegate void OSInstrumentSourceEventHandler(OSInstrumentSource source);
  public delegate void OSOptionChainSearchEventHandler(OSOptionChainSearch source);
  public delegate void OSOptionsEventHandler(OSOptions source);
  public delegate void OSPointSeriesEventHandler(OSPointSeries source);
  public delegate void OSRecordEventHandler(IOSRecord source);
  public delegate void OSRecordSetEventHandler(IOSRecordSet source);
  public delegate void OSSumCalculatorEventHandler(IOSSumCalculator source);
  public delegate void OSTestSeriesCalculatorEvent(OSTestSeriesCalculator source);
  public delegate void OSUnderlyingDataEvent(OSUnderlyingData source);
  public delegate void OSXRangeDataEvent(OSXRangeData source);
  #endregion //Event handlers
}

namespace DalleZo.Avalanche.OptionSourceAnalytics
{
  #region Analytical record calculator
  /// <summary>
  /// Contract shared by futures and option calculation records. ReadFieldValue may recalculate and
  /// raise ResultChanged before it returns.
  /// </summary>
  public interface IOSACalcRecord: IDisposable
  {
    event OSACalcRecordEventHandler ResultChanged;
    object ReadFieldValue(RecordField fld);

    /// <summary>
    /// Ready and error are separate flags: while data is pending, both can be false at once.
    /// </summary>
    bool IsReady { get; }
    bool IsError { get; }
    string ErrorText { get; }
  }

  /// <summary>
  /// The sender is passed as the interface, so handlers can tell records apart without downcasting.
  /// </summary>
  public delegate void OSACalcRecordEventHandler(IOSACalcRecord source);
  #endregion //Analytical record calculator
}
