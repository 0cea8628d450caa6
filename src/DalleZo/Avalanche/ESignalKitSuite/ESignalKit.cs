#pragma warning disable 1591
#define DEBUG
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using DalleZo.Avalanche;
using DalleZo.Avalanche.CCS;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.MarketDepth;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.SnapshotSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.VWAPCalc;
using DalleZo.Avalanche.WeatherMapSuite;
using DalleZo.Utility;
using DalleZo.Utility.NetworkProxies;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite
{
  public partial class ESignalKit : Kit, IConnectionStatus, RecordFacet, SymbolInfoFacet, TimeSeriesFacet, SymbolSearchFacet, FuturesSearchFacet, OptionChainSearchFacet, SymbolValidityCheckerFactory, NewsFacet, IFuturesChainFacet, IOptionChainFacet, InstrumentSearchFacet, IDebugChainFacet, RandomAccessTimeSeriesFacet, TimeSeriesSnapshotFacet, EnablementInfoSearchFacet, KitParametersFacet, IWeatherMapFacet, IWorkdayCheckerFacet, MarketDepthFacet, VWAPCalcFacet
  {
    protected bool myInsideAltLoginDialog;

    private bool myNotEntitled;
    private bool myNotEntitledMessageShown;

    public ESignalKit(KitParameters par, NetworkProxyHandler proxy)
    {
      this.CommonInit(par as ESignalKitParameters, proxy, (EnterpriseServerParameters) null);
    }

    public ESignalKit(ESignalKitParameters par, NetworkProxyHandler proxy)
    {
      this.CommonInit(par, proxy, (EnterpriseServerParameters) null);
    }

    public ESignalKit(string username, string password, NetworkProxyHandler proxy)
    {
      this.CommonInit(new ESignalKitParameters(username, password), proxy, (EnterpriseServerParameters) null);
    }

    public ESignalKit(ESignalKitParameters par, NetworkProxyHandler proxy, EnterpriseServerParameters esparams)
    {
      this.CommonInit(par, proxy, esparams);
    }

    public ESignalKit(string username, string password, NetworkProxyHandler proxy, EnterpriseServerParameters esparams)
    {
      this.CommonInit(new ESignalKitParameters(username, password), proxy, esparams);
    }

    /// <summary>Gets the prefix used to identify this Kit.</summary>
    /// <value>A string representing the prefix used to identify this Kit</value>
    public virtual string KitPrefix
    {
      get
      {
        return "ES";
      }
    }

    /// <summary>
    /// This disconnects for shutdown first, then stops and releases the clear-down and time-zone
    /// timers.
    /// </summary>
    public virtual void Dispose()
    {
      this.Disconnect(true);
      if (this.myClearDownTimer != null)
      {
        this.myClearDownTimer.Stop();
        this.myClearDownTimer.Dispose();
        this.myClearDownTimer = null;
      }
      if (this.myTimeZoneCheckTimer != null)
      {
        this.myTimeZoneCheckTimer.Stop();
        this.myTimeZoneCheckTimer.Dispose();
        this.myTimeZoneCheckTimer = null;
      }
    }

    /// <summary>Gets or sets the current values of all configurable properties of this Kit.</summary>
    /// <value>A <see cref="T:DalleZo.Avalanche.KitSupport.KitParameters" /> instance representing the current values of all configurable properties of this Kit.</value>
    public virtual KitParameters KitParameters
    {
      get
      {
        return (KitParameters) this.myKitParameters;
      }
      set
      {
        this.Disconnect(false);
        this.myKitParameters = value as ESignalKitParameters;
        this.Reconnect();
      }
    }

    /// <summary>Gets the username used by this Kit.</summary>
    /// <value>A <see cref="T:System.String" /> instance representing the username current being used by this Kit.</value>
    public virtual string Username
    {
      get
      {
        return this.myKitParameters.Username;
      }
    }

    /// <summary>Gets the password used by this Kit.</summary>
    /// <value>A <see cref="T:System.String" /> instance representing the password current being used by this Kit.</value>
    public virtual string Password
    {
      get
      {
        return this.myKitParameters.Password;
      }
    }

    /// <summary>
    /// Gets an instance of <see cref="T:DalleZo.Avalanche.KitSupport.KitParametersEditor" /> that provides the Kit's standard user interface for editing the configuration properties of this Kit.
    /// </summary>
    /// <returns>The <see cref="T:DalleZo.Avalanche.KitSupport.KitParametersEditor" /> instance</returns>
    /// <seealso cref="T:DalleZo.Avalanche.KitSupport.KitParametersEditor" />
    /// <param name="kitParameters">The <see cref="T:DalleZo.Avalanche.KitSupport.KitParameters" /> instance containing the initial values of the editable parameters.</param>
    public virtual KitParametersEditor GetEditor(KitParameters kitParameters)
    {
      Param.Check(kitParameters is SimpleKitParameters);
      SimpleKitPropertiesEditor editor = new SimpleKitPropertiesEditor(kitParameters as SimpleKitParameters);
      return new KitParametersEditor(kitParameters, (Control) editor, (ControlContentsChanged) editor, new BoolFunction(editor.IsContentValid), new VoidFunction(editor.ApplyChanges));
    }

    public virtual KitParametersTester GetParametersTester()
    {
      return null;
    }

    /// <summary>Gets the <see cref="T:DalleZo.Avalanche.KitSupport.IConnectionStatus" /> object to which this Kit forwards requests to get its <see cref="P:DalleZo.Avalanche.KitSupport.ESignalKit.ConnectionStatus">ConnectionStatus</see>, <see cref="P:DalleZo.Avalanche.KitSupport.ESignalKit.ConnectionStatusString">ConnectionStatusString</see>, and <see cref="P:DalleZo.Avalanche.KitSupport.ESignalKit.ConnectionStatusDescription">ConnectionStatusDescription</see> properties.</summary>
    /// <value>The <see cref="T:DalleZo.Avalanche.KitSupport.IConnectionStatus" /> object.</value>
    /// <remarks>This is provided primarily for the purpose of allowing Facets that 
    /// extend Avalanche's that are meant to be used with this Kit to monitor the 
    /// Kit's connections thus allowing them to reestablish their connections when 
    /// this Kit's connections are reestablished after a connection loss.</remarks>
    public @DalleZo.Avalanche.KitSupport.IConnectionStatus ConnectionStatusProvider
    {
      get
      {
        return (@DalleZo.Avalanche.KitSupport.IConnectionStatus) this.myStatusConverter;
      }
    }

    /// <summary>Gets an <see cref="T:DalleZo.Avalanche.KitSupport.EConnectionStatus" /> representing the Kit's current connection status.</summary>
    /// <value>The <see cref="T:DalleZo.Avalanche.KitSupport.EConnectionStatus" /> value.</value>
    /// <remarks>This can be used in conjunction with the 
    /// <see cref="E:DalleZo.Avalanche.KitSupport.ESignalKit.ConnectionStatusChanged">ConnectionStatusChanged</see> event to keep track of the Kit's 
    /// connection status.</remarks>
    /// <seealso cref="T:DalleZo.Avalanche.KitSupport.ConnectionStatusChangedEvent">ConnectionStatusChangedEvent</seealso>
    public virtual EConnectionStatus ConnectionStatus
    {
      get
      {
        return this.myStatusConverter.ConnectionStatus;
      }
    }

    /// <summary>Gets a <see cref="T:System.String" /> representing the Kit's current connection status.</summary>
    /// <value>The <see cref="T:System.String" />.</value>
    /// <remarks>This can be used in conjunction with the 
    /// <see cref="E:DalleZo.Avalanche.KitSupport.ESignalKit.ConnectionStatusChanged">ConnectionStatusChanged</see> event to keep track of the Kit's 
    /// connection status.</remarks>
    /// <seealso cref="T:DalleZo.Avalanche.KitSupport.ConnectionStatusChangedEvent">ConnectionStatusChangedEvent</seealso>
    public virtual string ConnectionStatusString
    {
      get
      {
        return this.myStatusConverter.ConnectionStatusString;
      }
    }

    /// <summary>Gets a <see cref="T:System.String" /> containing a brief description of the Kit's current connection status.</summary>
    /// <value>The <see cref="T:System.String" />.</value>
    /// <remarks>This can be used in conjunction with the 
    /// <see cref="E:DalleZo.Avalanche.KitSupport.ESignalKit.ConnectionStatusChanged">ConnectionStatusChanged</see> event to keep track of the Kit's 
    /// connection status.</remarks>
    /// <seealso cref="T:DalleZo.Avalanche.KitSupport.ConnectionStatusChangedEvent">ConnectionStatusChangedEvent</seealso>
    public virtual string ConnectionStatusDescription
    {
      get
      {
        return this.myStatusConverter.ConnectionStatusDescription;
      }
    }

    /// <summary>
    /// Gets a <see cref="T:DalleZo.Avalanche.LiveEnablementInfoSearch" /> instance which can be used to get a list
    /// of the enablements (or enhancements) to Avalanche that the user is not currently entitled to.</summary>
    /// <returns>The <see cref="T:DalleZo.Avalanche.LiveEnablementInfoSearch" /> instance.</returns>
    /// <seealso cref="T:DalleZo.Avalanche.LiveEnablementInfoSearch" />
    /// <param name="query">The query string to be used in the enablement search.</param>
    public virtual LiveEnablementInfoSearch GetEnablementInfoSearchFor(string query)
    {
      // When enablements for the query have already arrived, the search is built with them and
      // nothing is queued. Otherwise the search gets an extra reference and waits in a per-query
      // list until OnEnablementsChanged supplies the data and releases that reference.
      EnablementInfo[] enablementInfoArray = this.myEnablements[query] as EnablementInfo[];
      LiveEnablementInfoSearch infoSearchForQuery = (LiveEnablementInfoSearch) new ESignalLiveEnablementInfoSearch(enablementInfoArray);
      if (enablementInfoArray == null)
      {
        ArrayList arrayList = this.myEnablementInfoSearches[query] as ArrayList;
        if (arrayList == null)
        {
          arrayList = new ArrayList();
          this.myEnablementInfoSearches[query] = arrayList;
        }
        infoSearchForQuery.IncrementRefCount();
        arrayList.Add(infoSearchForQuery);
      }
      return infoSearchForQuery;
    }

    /// <summary>
    /// Gets a <see cref="T:DalleZo.Avalanche.RecordSuite.Record" /> instance that can be used to monitor the latest quote information for a given symbol.
    /// </summary>
    /// <returns>A <see cref="T:DalleZo.Avalanche.RecordSuite.Record" /> instance.</returns>
    /// <seealso cref="T:DalleZo.Avalanche.RecordSuite.Record" />
    /// <param name="s">The <see cref="T:DalleZo.Avalanche.SymbolName" /> instance representing the symbol whose quote data we are interested in.</param>
    /// <remarks>When the <see cref="T:DalleZo.Avalanche.RecordSuite.Record" /> instance is no longer needed by the caller it should be disposed by calling the inherited <see cref="M:DalleZo.Avalanche.RecordSuite.Record.Dispose" /> method.</remarks>
    public virtual Record GetRecordFor(SymbolName s)
    {
      return this.GetRecordFor(s, false);
    }

    public virtual bool ThrottleRecordUpdates
    {
      [return: MarshalAs(UnmanagedType.U1)] get
      {
        return this.myThrottleRecordUpdates;
      }
      [param: MarshalAs(UnmanagedType.U1)] set
      {
        this.myThrottleRecordUpdates = value;
      }
    }

    public virtual bool ThrottleTimeSeriesUpdates
    {
      [return: MarshalAs(UnmanagedType.U1)] get
      {
        return this.myThrottleTimeSeriesUpdates;
      }
      [param: MarshalAs(UnmanagedType.U1)] set
      {
        this.myThrottleTimeSeriesUpdates = value;
      }
    }

    public virtual int TimeSeriesUpdatesPerSecond
    {
      get
      {
        return ESignalTimeSeries.GetGlobalUpdatesPerSecond();
      }
    }

    /// <summary>
    /// The record is removed from whichever table matches its kind: snapshot, throttled or plain.
    /// The key must equal the one used when it was inserted.
    /// </summary>
    public void OnRecordDisposed(object sender, EventArgs e)
    {
      ESignalRecord esignalRecord = sender as ESignalRecord;
      esignalRecord.Disposing -= new EventHandler(this.OnRecordDisposed);
      if (esignalRecord.IsSnapshot)
      {
        esignalRecord.FieldsChangedEvent -= new FieldsChangedDelegate(this.OnFieldsChanged);
        SymbolName symbolName = esignalRecord.SymbolName;
        this.RemoveActiveSnapshotFor(symbolName);
      }
      else if (esignalRecord.IsThrottled)
      {
        SymbolName key = esignalRecord.SymbolName;
        this.myThrottledRecords.Remove(key);
      }
      else
      {
        SymbolName key = esignalRecord.SymbolName;
        this.myRecords.Remove(key);
      }
    }

    public void OnMarketDepthDisposed(object sender, EventArgs e)
    {
      ESignalMarketDepth esignalMarketDepth = sender as ESignalMarketDepth;
      esignalMarketDepth.Disposing -= new EventHandler(this.OnMarketDepthDisposed);
      SymbolName symbol = esignalMarketDepth.Symbol;
      this.myMDInfos.Remove(symbol);
    }

    /// <summary>
    /// A snapshot is one-shot. Its first field update unsubscribes it and drops it from
    /// mySnapshots. Non-snapshot records ignore this handler.
    /// </summary>
    public void OnFieldsChanged(Record record, RecordField[] changedFields)
    {
      ESignalRecord esignalRecord = record as ESignalRecord;
      if (!esignalRecord.IsSnapshot)
        return;
      esignalRecord.Disposing -= new EventHandler(this.OnRecordDisposed);
      esignalRecord.FieldsChangedEvent -= new FieldsChangedDelegate(this.OnFieldsChanged);
      SymbolName symbolName = esignalRecord.SymbolName;
      this.RemoveActiveSnapshotFor(symbolName);
    }

    public virtual RecordField[] GetFields()
    {
      return ESignalRecordFields.AsArray();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool IsQuotesOnlySymbol(SymbolName s)
    {
      // The exchange list is read from misc.tab once and cached. Edits to the file after the first
      // call are not seen.
      if (this.myQuotesOnlyExchanges == null)
        this.myQuotesOnlyExchanges = this.BuildQuotesOnlyExchangesList().Split(',');
      string upperSymbol = s.Decoded.Trim().ToUpperInvariant();
      // The text after the last '-' is the exchange suffix. A trailing '-' or no '-' at all means
      // the symbol is not quotes-only. For example, "XYZ-ABC" checks "ABC".
      int dashIndex = upperSymbol.LastIndexOf('-');
      if (dashIndex >= 0 && dashIndex != upperSymbol.Length - 1)
      {
        string suffix = upperSymbol.Substring(dashIndex + 1);
        return Array.IndexOf<string>(this.myQuotesOnlyExchanges, suffix) >= 0;
      }
      return false;
    }

    public virtual LiveFormatDef GetFormatDefFor(SymbolName s)
    {
      return this.GetFormatDefFor(s, false);
    }

    public virtual ErgonomicName GetErgonomicNameFor(SymbolName s)
    {
      return this.GetErgonomicNameFor(s, false);
    }

    public virtual TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s)
    {
      return this.GetTimeZoneOffsetFor(s, false);
    }

    public void RemoveExchangeTimeZoneOffset(string exchangeName)
    {
      if (!this.myExchangeTZOs.ContainsKey(exchangeName))
        return;
      this.myExchangeTZOs.Remove(exchangeName);
    }

    /// <summary>
    /// Gets a <see cref="T:DalleZo.Avalanche.TimeSeriesSuite.TimeSeries" /> instance which can be used to monitor a symbol's timed intraday highs, lows, opens, closes, volume, and open interest.
    /// </summary>
    /// <returns>A <see cref="T:DalleZo.Avalanche.TimeSeriesSuite.TimeSeries" /> instance.</returns>
    /// <seealso cref="T:DalleZo.Avalanche.TimeSeriesSuite.TimeSeries" />
    /// <param name="symbol">A <see cref="T:DalleZo.Avalanche.SymbolName" /> instance indicating which symbol we do our queries for.</param>
    /// <param name="timeSeriesProperties">A <see cref="T:DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesProperties" /> instance describing the exact nature of the TimeSeries we want.</param>
    /// <remarks>When the <see cref="T:DalleZo.Avalanche.TimeSeriesSuite.TimeSeries" /> object is no longer needed by the caller it
    /// should be disposed by invoking the inherited <see cref="M:DalleZo.Avalanche.TimeSeriesSuite.TimeSeries.Dispose" /> method.</remarks>
    public virtual TimeSeries GetTimeSeriesFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
    {
      // This call must run on the message-queue posting thread. The symbol is upper-cased and
      // trimmed before the proxy is created.
      Param.Check(MessageQueuePoster.IsPostingThread);
      symbol = new SymbolName(symbol.Decoded.ToUpper(CultureInfo.InvariantCulture).Trim());
      return new TimeSeriesPropertiesAwareTimeSeriesProxy(symbol, new AggregationSpecificDataSource(this.GetTimeSeriesFor), timeSeriesProperties);
    }

    /// <summary>Gets a list of the fields that are available on a <see cref="T:DalleZo.Avalanche.TimeSeriesSuite.TimeSeries" /> object retrieved by invoking the <see cref="M:DalleZo.Avalanche.KitSupport.ESignalKit.GetTimeSeriesFor(DalleZo.Avalanche.SymbolName,DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesProperties)">GetTimeSeriesFor</see> method of this <see cref="T:DalleZo.Avalanche.KitSupport.ESignalKit" /> object with TimeSeriesProperties whose Aggregation property is equal to the value passed in for this parameter specification..</summary>
    /// <value>An array of <see cref="T:DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField" /> instances.</value>
    /// <param name="symbol">A <see cref="T:DalleZo.Avalanche.SymbolName" /> instance representing the symbol being queried.</param>
    /// <param name="timeSeriesProperties">A <see cref="T:DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesProperties" /> instance describing the TimeSeries we're interested in.</param>
    public virtual TimeSeriesField[] GetFieldsFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
    {
      return ESignalTimeSeries.GetFieldsFor(timeSeriesProperties.Aggregation);
    }

    public virtual TimeSeriesField GetDefaultFieldFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
    {
      return ESignalTimeSeries.GetDefaultFieldFor(timeSeriesProperties.Aggregation);
    }

    public virtual bool GaplessIntraday
    {
      [return: MarshalAs(UnmanagedType.U1)] get
      {
        return this.myGaplessIntraday;
      }
      // Changing the setting propagates only to periodic (intraday) series. Setting the same value
      // again is a no-op.
      [param: MarshalAs(UnmanagedType.U1)] set
      {
        if (this.myGaplessIntraday == value)
          return;
        this.myGaplessIntraday = value;
        IEnumerator enumerator = this.myTimeSeries.Values.GetEnumerator();
        if (!enumerator.MoveNext())
          return;
        do
        {
          ESignalTimeSeries current = enumerator.Current as ESignalTimeSeries;
          if (current.GetAggregation().AggregationType == AggregationType.Periodic)
            current.SetGapless(this.myGaplessIntraday);
        }
        while (enumerator.MoveNext());
      }
    }

    /// <summary>Gets or sets a toggle to determine if time series daily bars are to include only close time series updates</summary>
    /// <returns>true - daily bars contain only close time series updates, false otherwise</returns>
    public virtual bool UseCloseOnlyForDailyBars
    {
      [return: MarshalAs(UnmanagedType.U1)] get
      {
        return this.myUseCloseOnlyForDailyBars;
      }
      // Only daily series and all historic records receive the close-only setting.
      [param: MarshalAs(UnmanagedType.U1)] set
      {
        if (this.myUseCloseOnlyForDailyBars == value)
          return;
        this.myUseCloseOnlyForDailyBars = value;
        IEnumerator seriesEnumerator = this.myTimeSeries.Values.GetEnumerator();
        if (seriesEnumerator.MoveNext())
        {
          do
          {
            ESignalTimeSeries current = seriesEnumerator.Current as ESignalTimeSeries;
            if (current.GetAggregation().AggregationType == AggregationType.Daily)
              current.SetUseCloseOnly(this.myUseCloseOnlyForDailyBars);
          }
          while (seriesEnumerator.MoveNext());
        }
        IEnumerator historicEnumerator = this.myHistoricRecords.Values.GetEnumerator();
        if (!historicEnumerator.MoveNext())
          return;
        do
        {
          (historicEnumerator.Current as ESignalHistoricRecord).SetUseCloseOnly(this.myUseCloseOnlyForDailyBars);
        }
        while (historicEnumerator.MoveNext());
      }
    }

    /// <summary>Gets or sets whether to fix the date to the trading day for NYSE Liffe and CME CBOT Bonds settlement data.</summary>
    /// <value>true - fix the date to trading day, false - do not fix the date to trading day (leave as is)</value>
    public virtual bool FixSettleRange
    {
      [return: MarshalAs(UnmanagedType.U1)] get
      {
        return this.myFixSettleRange;
      }
      [param: MarshalAs(UnmanagedType.U1)] set
      {
        if (this.myFixSettleRange == value)
          return;
        this.myFixSettleRange = value;
        IEnumerator enumerator = this.myTimeSeries.Values.GetEnumerator();
        if (!enumerator.MoveNext())
          return;
        do
        {
          (enumerator.Current as ESignalTimeSeries).SetFixSettleRange(this.myFixSettleRange);
        }
        while (enumerator.MoveNext());
      }
    }

    /// <summary>
    /// Gets a <see cref="T:DalleZo.Avalanche.LiveSymbolSearch" /> instance with whose <see cref="P:DalleZo.Avalanche.LiveSymbolSearch.ResultProxies" /> property one can retrieve the results of a symbol search.
    /// </summary>
    /// <returns>A <see cref="T:DalleZo.Avalanche.LiveSymbolSearch" /> instance.</returns>
    /// <seealso cref="T:DalleZo.Avalanche.LiveSymbolSearch" />
    /// <seealso cref="T:DalleZo.Avalanche.ISymbolSearchProxyForUI" />
    /// <param name="searchType">A character (the value of one of the standard <see cref="T:DalleZo.Avalanche.SymbolSearchTypes" /> or one of the additional search character values in <see cref="!:O:DalleZo.Avalanche.IKit.GetAdditionalSearchDesignators" />) representing the type of search to be done.</param>
    /// <param name="qry">A <see cref="T:System.String" /> instance representing the search string.</param>
    /// <param name="hideSessions">A <see cref="T:System.Boolean" /> instance representing whether session records should be excluded from the search results.</param>
    public virtual LiveSymbolSearch GetSymbolSearchFor([MarshalAs(UnmanagedType.U2)] char searchType, string qry, [MarshalAs(UnmanagedType.U1)] bool hideSessions)
    {
      Param.Check(MessageQueuePoster.IsPostingThread);
      return ESignalSymbolSearchFacet.Instance.GetSymbolSearchFor(searchType, qry, hideSessions);
    }

    public virtual string[] GetAdditionalSearchDesignators()
    {
      Param.Check(MessageQueuePoster.IsPostingThread);
      return ESignalSymbolSearchFacet.Instance.GetAdditionalSearchDesignators();
    }

    public virtual LiveInstrumentSearch GetInstrumentSearchFor(string query)
    {
      unsafe
      {
        return ESignalLiveInstrumentSearch.Create(this.myEManager, query);
      }
    }

    public virtual AdditionalSearch GetAdditionalSearch(string designator)
    {
      Param.Check(MessageQueuePoster.IsPostingThread);
      return ESignalSymbolSearchFacet.Instance.GetAdditionalSearch(designator);
    }

    /// <summary>
    /// Gets a <see cref="T:DalleZo.Avalanche.LiveFuturesSearch" /> instance with whose <see cref="P:DalleZo.Avalanche.LiveFuturesSearch.ResultProxies" /> property one can retrieve the results of a futures search on a given root.
    /// </summary>
    /// <returns>The <see cref="T:DalleZo.Avalanche.LiveFuturesSearch" /> instance.</returns>
    /// <seealso cref="T:DalleZo.Avalanche.LiveFuturesSearch" />
    /// <param name="root">A string representing the futures root we are interested in.</param>
    public virtual LiveFuturesSearch GetFuturesSearchFor(string root)
    {
      Param.Check(MessageQueuePoster.IsPostingThread);
      return ESignalSymbolSearchFacet.Instance.GetFuturesSearchFor(root);
    }

    /// <summary>
    /// Gets a <see cref="T:DalleZo.Avalanche.LiveOptionChainSearch" /> instance with whose <see cref="P:DalleZo.Avalanche.LiveOptionChainSearch.ResultProxies" /> property one can retrieve the results of an option chain search on a given symbol.
    /// </summary>
    /// <returns>The <see cref="T:DalleZo.Avalanche.LiveOptionChainSearch" /> instance.</returns>
    /// <seealso cref="T:DalleZo.Avalanche.LiveOptionChainSearch" />
    /// <param name="symbol">A string representing the symbol we need an option chain search for.</param>
    public virtual unsafe LiveOptionChainSearch GetOptionChainSearchFor(string symbol)
    {
      Param.Check(MessageQueuePoster.IsPostingThread);
      return (LiveOptionChainSearch) new ESignalOptionChainSearch(this.myEManager, ESSSymbolSegmenter.ExtractRoot(symbol), symbol);
    }

    /// <summary>
    /// Gets an <see cref="T:DalleZo.Avalanche.IFuturesChain" /> instance with whose <see cref="P:DalleZo.Avalanche.IFuturesChain.Categories" /> and <see cref="P:DalleZo.Avalanche.IFuturesChain.Roots" /> properties one can access the names of futures categories and roots available.
    /// </summary>
    /// <returns>An <see cref="T:DalleZo.Avalanche.IFuturesChain" /> instance.</returns>
    /// <seealso cref="T:DalleZo.Avalanche.IFuturesChain" />
    /// <param name="root">A <see cref="T:System.String" /> instance representing the futures root whose expiration chain is being retrieved.</param>
    public virtual unsafe IFuturesChain GetFuturesChainFor(string root)
    {
      Param.Check(MessageQueuePoster.IsPostingThread);
      return (IFuturesChain) new ESignalFuturesChain(this.myEManager, root);
    }

    /// <summary>
    /// Gets an <see cref="T:DalleZo.Avalanche.IOptionChain" /> instance with whose <see cref="P:DalleZo.Avalanche.IOptionChain.Categories" /> and <see cref="P:DalleZo.Avalanche.IOptionChain.Roots" /> properties one can access the names of options categories and roots available.
    /// </summary>
    /// <returns>An <see cref="T:DalleZo.Avalanche.IOptionChain" /> instance.</returns>
    /// <seealso cref="T:DalleZo.Avalanche.IOptionChain" />
    /// <param name="root">A <see cref="T:System.String" /> instance representing the futures root whose expiration chain is being retrieved.</param>
    public virtual IOptionChain GetOptionChainFor(string root)
    {
      Param.Check(MessageQueuePoster.IsPostingThread);
      return (IOptionChain) new ESignalOptionChain(root);
    }

    /// <summary>Gets a <see cref="T:DalleZo.Utility.SymbolValidityChecker" /> instance that can be used to check the validity of symbol string supplied to a symbol search method.</summary>
    /// <returns>A <see cref="T:DalleZo.Utility.SymbolValidityChecker" /> instance.</returns>
    /// <seealso cref="T:DalleZo.Utility.SymbolValidityChecker" />
    public virtual SymbolValidityChecker GetSymbolValidityChecker()
    {
      return (SymbolValidityChecker) new SymbolValidityChecker_Encoding((SymbolValidityChecker) new ESignalSymbolValidityChecker());
    }

    public virtual NewsCollection GetNewsCollectionFor(NewsFilter filter)
    {
      ESignalNewsCollection esignalNewsCollection = new ESignalNewsCollection(this, filter);
      this.myNewsCollections.Add(esignalNewsCollection);
      return (NewsCollection) esignalNewsCollection;
    }

    public virtual NewsBody GetNewsBodyFor(NewsStory story)
    {
      ESignalNewsStory esignalNewsStory = story as ESignalNewsStory;
      if (esignalNewsStory == null)
        return null;
      esignalNewsStory.SetKit(this);
      NewsBody body = esignalNewsStory.Body;
      this.myNewsBodies.Add(body);
      return body;
    }

    public virtual NewsServerInfo GetNewsServerInfo()
    {
      if (this.myNewsServerInfo == null)
        this.myNewsServerInfo = new ESignalNewsServerInfo(this);
      return (NewsServerInfo) this.myNewsServerInfo;
    }

    public virtual NewsFilter CreateDefaultFilter()
    {
      return (NewsFilter) new MDSNewsFilter();
    }

    public virtual NewsField[] GetVisibleFields()
    {
      return new NewsField[4]
      {
        StandardNewsFields.HEADLINE,
        StandardNewsFields.SERVICE,
        StandardNewsFields.SYMBOL,
        StandardNewsFields.TIME
      };
    }

    public static string NewsBodyServerURL
    {
      get
      {
        return ESignalKit.ourNewsBodyServerUrl;
      }
    }

    /// <exclude />
    public static void GenerateTestException()
    {
      Module1.GenerateTestMiniDumpException();
    }

    /// <summary>
    /// Gets a snapshot of trading history for the last N bars in the past for the specified symbol.
    /// </summary>
    /// <returns>A <see cref="T:DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesSnapshot" /> instance containing the requested trading history.</returns>
    /// <param name="symbol">The <see cref="T:DalleZo.Avalanche.SymbolName" /> instance representing the symbol whose trading history is being requested.</param>
    /// <param name="aggregation">The <see cref="T:DalleZo.Avalanche.TimeSeriesSuite.Aggregation" /> instance representing the type of bars being requested.</param>
    /// <param name="count">The number of bars of the specified aggregation type that should be included in the snapshot starting with the most recent.</param>
    public virtual TimeSeriesSnapshot GetTail(SymbolName symbol, Aggregation aggregation, int count)
    {
      // A default DateTime for both ends marks a tail request by count. GetRange passes -1 as the
      // count instead.
      DateTime from = new DateTime();
      DateTime to = from;
      return (TimeSeriesSnapshot) new ESignalTimeSeriesSnapshot(this, symbol, aggregation, count, from, to);
    }

    /// <summary>
    /// Gets a snapshot of trading history for the specified symbol for the specified range of bars.
    /// </summary>
    /// <returns>A <see cref="T:DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesSnapshot" /> instance containing the requested trading history.</returns>
    /// <param name="symbol">The <see cref="T:DalleZo.Avalanche.SymbolName" /> instance representing the symbol whose trading history is being requested.</param>
    /// <param name="aggregation">The <see cref="T:DalleZo.Avalanche.TimeSeriesSuite.Aggregation" /> instance representing the type of bars being requested.</param>
    /// <param name="from">The first <see cref="T:System.DateTime" /> in the range of historical data.</param>
    /// <param name="to">The last <see cref="T:System.DateTime" /> in the range of historical data.</param>
    public virtual TimeSeriesSnapshot GetRange(SymbolName symbol, Aggregation aggregation, DateTime from, DateTime to)
    {
      return (TimeSeriesSnapshot) new ESignalTimeSeriesSnapshot(this, symbol, aggregation, -1, from, to);
    }

    /// <summary>
    /// Gets an <see cref="T:DalleZo.Utility.IDebugTextItem" /> instance that can be used to log debugging information.
    /// </summary>
    /// <returns>A <see cref="T:DalleZo.Utility.IDebugTextItem" /> instance.</returns>
    /// <param name="root">A <see cref="T:System.String" /> instance.</param>
    public virtual IDebugTextItem GetDebugChainItemFor(string root)
    {
      return (IDebugTextItem) new ESignalDebugChain(root);
    }

    /// <summary>
    /// Gets <see cref="T:DalleZo.Avalanche.WeatherMapSuite.IWeatherMap" /> instance representing the weather map with a specified name.
    /// </summary>
    /// <returns>The <see cref="T:DalleZo.Avalanche.WeatherMapSuite.IWeatherMap" /> instance representing the specified weather map.</returns>
    /// <param name="mapName">The name of the IWeatherMap being requested.</param>
    public virtual IWeatherMap GetWeatherMapFor(string mapName)
    {
      Param.NotNull(mapName);
      return this.myWeatherMapFacet.GetWeatherMapFor(mapName);
    }

    /// <summary>
    /// Gets the available <see cref="P:DalleZo.Avalanche.WeatherMapSuite.WeatherMapInfo.CategoryName" /> values.
    /// </summary>
    /// <returns>An array of strings representing the available <see cref="P:DalleZo.Avalanche.WeatherMapSuite.WeatherMapInfo.CategoryName" /> values.</returns>
    /// <param name="enabledOnly">A boolean value indicating whether to include only enabled weather maps in the results of the query.</param>
    public virtual string[] GetWeatherMapCategories([MarshalAs(UnmanagedType.U1)] bool enabledOnly)
    {
      return this.myWeatherMapFacet.GetWeatherMapCategories(enabledOnly);
    }

    /// <summary>
    /// Gets an array of string representing the available MapName values.
    /// </summary>
    /// <returns>The array of strings representing the available MapName values.</returns>
    /// <param name="enabledOnly">A boolean value indicating whether to include only enabled weather maps in the results of the query.</param>
    public virtual string[] GetWeatherMapNames([MarshalAs(UnmanagedType.U1)] bool enabledOnly)
    {
      return this.myWeatherMapFacet.GetWeatherMapNames(enabledOnly);
    }

    /// <summary>
    /// Gets the results of a query for the list of <see cref="T:DalleZo.Avalanche.WeatherMapSuite.WeatherMapInfo" /> objects
    /// whose CategoryName property exactly matches the specified category name.
    /// </summary>
    /// <returns>An array of strings representing the available MapName values.</returns>
    /// <param name="categoryName">A string specifying the exact value that we're looking for as the CategoryName property of the objects we are interested in.</param>
    /// <param name="enabledOnly">A boolean value indicating whether to include only enabled weather maps in the results of the query.</param>
    public virtual string[] GetWeatherMapNamesFor(string categoryName, [MarshalAs(UnmanagedType.U1)] bool enabledOnly)
    {
      Param.NotNull(categoryName);
      return this.myWeatherMapFacet.GetWeatherMapNamesFor(categoryName, enabledOnly);
    }

    /// <summary>
    /// Gets a boolean value indicating whether this Kit has downloaded a weather map list yet since being opened.
    /// </summary>
    /// <returns>The boolean value.</returns>
    public virtual bool IsMapListDownloaded
    {
      [return: MarshalAs(UnmanagedType.U1)] get
      {
        return this.myWeatherMapFacet.IsMapListDownloaded;
      }
    }

    /// <summary>
    /// Gets or sets the URL of the Weather Map info file.
    /// </summary>
    /// <returns>The URL.</returns>
    public string WeatherMapInfoUrl
    {
      get
      {
        return this.myWeatherMapInfoUrl;
      }
      set
      {
        // The comparison ignores case, so a change of case alone does not rebuild the weather map
        // facet.
        if (string.Compare(this.myWeatherMapInfoUrl, value, true) == 0)
          return;
        this.myWeatherMapInfoUrl = value;
        this.initWeatherMaps();
      }
    }

    /// <summary>Gets an instance of <see cref="T:DalleZo.Avalanche.IWorkdayChecker" /> that is used by `Kit`
    /// object of the facet to get access to workday data.</summary>
    /// <returns>Instance of <see cref="T:DalleZo.Avalanche.IWorkdayChecker" />.</returns>
    public virtual IWorkdayChecker GetWorkdayCheckerFor(SymbolName symbolName)
    {
      // An existing proxy for the symbol is reused before a new one is built.
      IWorkdayChecker instanceOfProxy = WorkdayCheckerImplProxy.Reuse(symbolName);
      if (instanceOfProxy == null)
        instanceOfProxy = WorkdayCheckerImplProxy.Create(symbolName, this.GetWorkdayCheckerFor_Inner(symbolName));
      return instanceOfProxy;
    }

    public virtual IVWAPCalc GetVWAPCalcFor(SymbolName s, DateTime from, DateTime to, double minPrice, double maxPrice, int minSize, int maxSize)
    {
      if (this.IsQuotesOnlySymbol(s))
        return null;
      unsafe
      {
        // The symbol is upper-cased here but not trimmed, unlike GetTimeSeriesFor.
        SymbolName snRequest = new SymbolName(s.ToString().ToUpper(CultureInfo.InvariantCulture));
        return (IVWAPCalc) new ESignalVWAPCalc(this.myEManager, snRequest, from, to, minPrice, maxPrice, minSize, maxSize);
      }
    }

    internal unsafe EManager* GetEManager()
    {
      return this.myEManager;
    }

    internal void NewsCollectionRemoved(ESignalNewsCollection collection)
    {
      this.myNewsCollections.Remove(collection);
    }

    internal void NewsBodyRemoved(ESignalNewsBody body)
    {
      this.myNewsBodies.Remove(body);
    }

    /// <exclude />
    [return: MarshalAs(UnmanagedType.U1)]
    internal bool IsRecordClearedDown(ESignalRecord record, DateTime lastTime)
    {
      SymbolName symbolName = record.SymbolName;
      ESSSymbolSegmenter nameSegmenter = new ESSSymbolSegmenter(symbolName.Decoded.Replace("#F", ""));
      int typeId = ((InstrumentType) record.ReadField(StandardRecordFields.TYPE)).TypeID;
      string key = nameSegmenter.Root + nameSegmenter.Remaining + ":" + typeId;
      if (!this.myClearDownMap.Contains(key))
        return false;
      ClearDownInfo clearDownInfo = (ClearDownInfo) this.myClearDownMap[key];
      // The exchange offset is computed lazily, the first time it is needed, from the UTC offset
      // at that moment. The time-zone object is released right after.
      if (clearDownInfo.TimeZoneOffsetValid == 0)
      {
        TimeZoneOffset timeZoneOffsetFor = this.GetTimeZoneOffsetFor(symbolName);
        DateTime utcNow = DateTime.UtcNow;
        TimeSpan offsetFromUtc = timeZoneOffsetFor.GetOffsetFromUTC(utcNow);
        clearDownInfo.TimeZoneOffset = (int) offsetFromUtc.TotalMinutes;
        timeZoneOffsetFor.DecrementRefCount();
      }
      return clearDownInfo.ShouldClearDown(DateTime.UtcNow, lastTime);
    }

    /// <summary>
    /// This handler detects a rising edge per channel (news, quotes, market depth), going from not
    /// connected to connected. Only on that transition does it start the delayed reconnect.
    /// Repeated connected notifications only refresh the stored flag, so the timers are not
    /// restarted.
    /// </summary>
    protected void OnConnectionStatusChanged(@DalleZo.Avalanche.KitSupport.IConnectionStatus statusSource, EConnectionStatus status)
    {
      if (this.ConnectionStatusChanged != null)
        this.ConnectionStatusChanged(((@DalleZo.Avalanche.KitSupport.IConnectionStatus) this), status);
      if (!this.myIsNewsConnected && this.myStatusConverter.IsNewsConnected())
      {
        this.myIsNewsConnected = true;
        this.StartNewsConnectedDelayTimer();
      }
      else
        this.myIsNewsConnected = this.myStatusConverter.IsNewsConnected();
      if (!this.myIsQuotesConnected && this.myStatusConverter.IsQuotesConnected())
      {
        // Records are reconnected straight away. Time series follow about a second later through
        // the quotes delay timer, so the two always happen in that order.
        this.myIsQuotesConnected = true;
        this.ReconnectRecords();
        this.StartQuotesConnectedDelayTimer();
      }
      else
        this.myIsQuotesConnected = this.myStatusConverter.IsQuotesConnected();
      if (!this.myIsMDConnected && this.myStatusConverter.IsMDConnected())
      {
        this.myIsMDConnected = true;
        this.StartMarketDepthConnectedDelayTimer();
      }
      else
        this.myIsMDConnected = this.myStatusConverter.IsMDConnected();
      // An alternate login is handled by posting to the message queue, so the dialog opens outside
      // this status callback.
      if (status != EConnectionStatus.SUCCESSFUL_ALTERNATE_LOGIN)
        return;
      MessageQueuePoster.Post((Delegate) new VoidFunction(this.OnAlternateLogin));
    }

    /// <summary>
    /// The dialog only appears in the host executable whose name ends with "avalancheui.exe". Any
    /// other host ignores alternate logins.
    /// </summary>
    protected void OnAlternateLogin()
    {
      if (!Application.ExecutablePath.ToLower().EndsWith("avalancheui.exe"))
        return;
      // myInsideAltLoginDialog stops a second posted call from opening another dialog while one is
      // showing. The loop shows the dialog again only if the user chose neither Retry nor a
      // successful exit.
      while (!this.myInsideAltLoginDialog)
      {
        this.myInsideAltLoginDialog = true;
        this.Disconnect(false);
        AlternateLoginDialog alternateLoginDialog = new AlternateLoginDialog();
        DialogResult dialogResult = alternateLoginDialog.ShowDialog((IWin32Window) Form.ActiveForm);
        alternateLoginDialog.Dispose();
        this.myInsideAltLoginDialog = false;
        if (dialogResult == DialogResult.Retry)
        {
          // Assigning the parameters to themselves goes through the setter, which reapplies them
          // and so starts a fresh login.
          this.KitParameters = this.KitParameters;
          return;
        }
        if (this.ExitMainApp())
          return;
      }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    protected bool ExitMainApp()
    {
      // The exit command is found by reflection on the host executable. It throws if that type or
      // static method is missing, and the cast assumes the method returns a bool.
      return (bool) Assembly.LoadFile(Application.ExecutablePath).GetType("AvalancheUI.ApplicationMain").GetMethod("OnExitApplicationCommandIssued", BindingFlags.Static | BindingFlags.Public).Invoke(null, new object[0]);
    }

    private int WriteWinrosPrivateProfileString(string keyName, string val, int localini)
    {
      if (localini == 0)
      {
        // Calling WritePrivateProfileStringA with all-null arguments flushes the cached INI file
        // before the real write. A localini value of 0 writes to "winros.ini" by bare name; any
        // other value writes to the copy beside this assembly.
        Module1.WritePrivateProfileStringA(null, null, null, "winros.ini");
        return Module1.WritePrivateProfileStringA("winros", keyName, val, "winros.ini");
      }
      string executingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\winros.ini";
      Module1.WritePrivateProfileStringA(null, null, null, executingAssemblyPath);
      return Module1.WritePrivateProfileStringA("winros", keyName, val, executingAssemblyPath);
    }

    private int WriteWinsigPrivateProfileString(string keyName, string val, int localini)
    {
      if (localini == 0)
      {
        // Same flush-then-write pattern as the winros variant, using section "WsApp" of
        // winsig.ini.
        Module1.WritePrivateProfileStringA(null, null, null, "winsig.ini");
        return Module1.WritePrivateProfileStringA("WsApp", keyName, val, "winsig.ini");
      }
      string executingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\winsig.ini";
      Module1.WritePrivateProfileStringA(null, null, null, executingAssemblyPath);
      return Module1.WritePrivateProfileStringA("WsApp", keyName, val, executingAssemblyPath);
    }

    protected void OnNewsConnectedDelayed(object source, EventArgs e)
    {
      if (this.myNewsConnectedDelayTimer != null)
      {
        this.myNewsConnectedDelayTimer.Stop();
        this.myNewsConnectedDelayTimer.Dispose();
        this.myNewsConnectedDelayTimer = null;
      }
      int collectionIndex = 0;
      if (0 < this.myNewsCollections.Count)
      {
        do
        {
          (this.myNewsCollections[collectionIndex] as ESignalNewsCollection).ConnectedToTheServer();
          checked { ++collectionIndex; }
        }
        while (collectionIndex < this.myNewsCollections.Count);
      }
      int bodyIndex = 0;
      if (0 >= this.myNewsBodies.Count)
        return;
      do
      {
        (this.myNewsBodies[bodyIndex] as ESignalNewsBody).ConnectedToTheServer();
        checked { ++bodyIndex; }
      }
      while (bodyIndex < this.myNewsBodies.Count);
    }

    private void StartNewsConnectedDelayTimer()
    {
      if (this.myNewsConnectedDelayTimer != null)
      {
        this.myNewsConnectedDelayTimer.Stop();
        this.myNewsConnectedDelayTimer.Dispose();
        this.myNewsConnectedDelayTimer = null;
      }
      // This is a one-shot timer of 1000 ms. It is restarted from scratch on each reconnect edge,
      // so a burst of status changes produces a single callback a second after the last one.
      CommonTimer commonTimer = new CommonTimer(1000, new EventHandler(this.OnNewsConnectedDelayed));
      this.myNewsConnectedDelayTimer = commonTimer;
      commonTimer.Circular = false;
      this.myNewsConnectedDelayTimer.Start();
    }

    private void StopNewsConnectedDelayTimer()
    {
      if (this.myNewsConnectedDelayTimer == null)
        return;
      this.myNewsConnectedDelayTimer.Stop();
      this.myNewsConnectedDelayTimer.Dispose();
      this.myNewsConnectedDelayTimer = null;
    }

    protected void OnQuotesConnectedDelayed(object source, EventArgs e)
    {
      if (this.myQuotesConnectedDelayTimer != null)
      {
        this.myQuotesConnectedDelayTimer.Stop();
        this.myQuotesConnectedDelayTimer.Dispose();
        this.myQuotesConnectedDelayTimer = null;
      }
      this.myIsQuotesConnectedDelayed = true;
      this.ReconnectTimeSeries();
    }

    private void StartQuotesConnectedDelayTimer()
    {
      if (this.myQuotesConnectedDelayTimer != null)
      {
        this.myQuotesConnectedDelayTimer.Stop();
        this.myQuotesConnectedDelayTimer.Dispose();
        this.myQuotesConnectedDelayTimer = null;
      }
      CommonTimer commonTimer = new CommonTimer(1000, new EventHandler(this.OnQuotesConnectedDelayed));
      this.myQuotesConnectedDelayTimer = commonTimer;
      commonTimer.Circular = false;
      this.myQuotesConnectedDelayTimer.Start();
    }

    private void StopQuotesConnectedDelayTimer()
    {
      if (this.myQuotesConnectedDelayTimer == null)
        return;
      this.myQuotesConnectedDelayTimer.Stop();
      this.myQuotesConnectedDelayTimer.Dispose();
      this.myQuotesConnectedDelayTimer = null;
    }

    protected void OnMarketDepthConnectedDelayed(object source, EventArgs e)
    {
      if (this.myMarketDepthConnectedDelayTimer != null)
      {
        this.myMarketDepthConnectedDelayTimer.Stop();
        this.myMarketDepthConnectedDelayTimer.Dispose();
        this.myMarketDepthConnectedDelayTimer = null;
      }
      this.myIsMDConnectedDelayed = true;
      this.ReconnectMarketDepth();
    }

    private void StartMarketDepthConnectedDelayTimer()
    {
      if (this.myMarketDepthConnectedDelayTimer != null)
      {
        this.myMarketDepthConnectedDelayTimer.Stop();
        this.myMarketDepthConnectedDelayTimer.Dispose();
        this.myMarketDepthConnectedDelayTimer = null;
      }
      CommonTimer commonTimer = new CommonTimer(1000, new EventHandler(this.OnMarketDepthConnectedDelayed));
      this.myMarketDepthConnectedDelayTimer = commonTimer;
      commonTimer.Circular = false;
      this.myMarketDepthConnectedDelayTimer.Start();
    }

    private void StopMarketDepthConnectedDelayTimer()
    {
      if (this.myMarketDepthConnectedDelayTimer == null)
        return;
      this.myMarketDepthConnectedDelayTimer.Stop();
      this.myMarketDepthConnectedDelayTimer.Dispose();
      this.myMarketDepthConnectedDelayTimer = null;
    }

    private bool myIsNewsConnected;
    private CommonTimer myNewsConnectedDelayTimer;
    private bool myIsQuotesConnected;
    private bool myIsQuotesConnectedDelayed;
    private CommonTimer myQuotesConnectedDelayTimer;
    private bool myIsMDConnected;
    private bool myIsMDConnectedDelayed;
    private CommonTimer myMarketDepthConnectedDelayTimer;

    protected void OnEnablementsChanged(string category, EnablementInfo[] enablements)
    {
      this.myEnablements[category] = enablements;
      ArrayList arrayList = this.myEnablementInfoSearches[category] as ArrayList;
      if (arrayList != null && arrayList.Count > 0)
      {
        // Each waiting search gets the data and then drops the reference it took in
        // GetEnablementInfoSearchFor. The list is cleared afterwards, so a later update for the
        // same category does not notify or release the same searches twice.
        int index = 0;
        if (0 < arrayList.Count)
        {
          do
          {
            ESignalLiveEnablementInfoSearch enablementInfoSearch = arrayList[index] as ESignalLiveEnablementInfoSearch;
            enablementInfoSearch.EnablementInfoArrived(enablements);
            enablementInfoSearch.DecrementRefCount();
            checked { ++index; }
          }
          while (index < arrayList.Count);
        }
        arrayList.Clear();
      }
      // Only the "enhancements" category triggers the product entitlement check. Other categories
      // just store their data and notify any waiting searches.
      if (string.Compare(category, "enhancements") != 0)
        return;
      string myDnHash = this.myDNHash;
      if (myDnHash == null)
        return;
      // Some credential-hash pairs, or one hash on its own, pass when either Entitlement2 or
      // Entitlement3 is set. Every other case falls through and needs Entitlement1. A missing
      // myDNHash returns early above, so no entitlement check runs until that hash is known.
      if (string.Compare(myDnHash, "4114cff6bb321ed242f0664d640dbe9f") == 0 && string.Compare(this.myENHash, "2579eab68f080dcb743311396471db39") == 0 || string.Compare(this.myDNHash, "65fb01f1fa9a87b05d927549da03f791") == 0 && string.Compare(this.myENHash, "8fbcd3d34ba8b72154f1b5abebefe593") == 0 || string.Compare(this.myDNHash, "056e9eebd4e36f55480d43b206bd205f") == 0)
      {
        ConnectionStatusConverter statusConverter = this.myStatusConverter;
        if (statusConverter.Entitlement2 || statusConverter.Entitlement3)
          return;
      }
      if (this.myStatusConverter.Entitlement1)
        return;
      // The flag is set before posting, so the message box and disconnect run later on the
      // message-queue thread rather than inside this status callback.
      this.myNotEntitled = true;
      MessageQueuePoster.Post((Delegate) new VoidFunction(this.AppNotEntitled));
    }

    private void AppNotEntitled()
    {
      ConnectionStatusConverter connectionStatusConverter = this.myStatusConverter;
      if (connectionStatusConverter != null)
        connectionStatusConverter.SetDisconnectedBadCredentials();
      // The message box is shown at most once per kit instance. Later not-entitled events still
      // mark the status as bad credentials, but they do not disconnect again.
      if (this.myNotEntitledMessageShown)
        return;
      this.myNotEntitledMessageShown = true;
      int num = (int) MessageBox.Show((IWin32Window) null, "Not Entitled for Product", "Avalanche Framework");
      this.Disconnect(false);
    }

    private RecordSnapshotProxy GetRecordForInternal(SymbolName s, [MarshalAs(UnmanagedType.U1)] bool isSnapshot)
    {
      return new RecordSnapshotProxy(new GetRecordForDelegate(this.GetRecordForInternal_Inner), s, isSnapshot);
    }

    private void OnRandomAccessTimeSeriesDisposed(EsigRandomAccessTimeSeries ts)
    {
      DebugHelpers.Assert(this.myRandomAccessTimeSeries.Contains(ts));
      this.myRandomAccessTimeSeries.Remove(ts);
    }

    private void Reconnect()
    {
      this.ReconnectTimeSeries();
      this.ReconnectRecords();
      this.ReconnectMarketDepth();
      CCSManager.Instance.ResumeUpdates();
    }

    /// <summary>
    /// Lookup keys are upper-cased, so callers may pass a symbol in any case.
    /// </summary>
    private ESignalRecord FindExistingRecordFor(SymbolName s, [MarshalAs(UnmanagedType.U1)] bool isThrottled)
    {
      Param.Check(MessageQueuePoster.IsPostingThread);
      SymbolName snRequest = new SymbolName(s.ToString().ToUpper(CultureInfo.InvariantCulture));
      if (isThrottled)
      {
        if (this.myThrottledRecords.ContainsKey(snRequest))
          return this.myThrottledRecords[snRequest] as ESignalRecord;
      }
      else if (this.myRecords.ContainsKey(snRequest))
        return this.myRecords[snRequest] as ESignalRecord;
      return null;
    }

    private ESignalRecord FindActiveSnapshotFor(SymbolName s)
    {
      Param.Check(MessageQueuePoster.IsPostingThread);
      SymbolName snRequest = new SymbolName(s.ToString().ToUpper(CultureInfo.InvariantCulture));
      if (this.mySnapshots.ContainsKey(snRequest))
        return this.mySnapshots[snRequest] as ESignalRecord;
      return null;
    }

    private void RemoveActiveSnapshotFor(SymbolName s)
    {
      Param.Check(MessageQueuePoster.IsPostingThread);
      SymbolName key = new SymbolName(s.ToString().ToUpper(CultureInfo.InvariantCulture));
      if (!this.mySnapshots.ContainsKey(key))
        return;
      this.mySnapshots.Remove(key);
    }

    private unsafe void DisconnectRecords([MarshalAs(UnmanagedType.U1)] bool shutDown, [MarshalAs(UnmanagedType.U1)] bool disconnectEManager)
    {
      // The enumerator of a Hashtable throws InvalidOperationException when the table changes
      // during the walk, for example when a record is disposed and removes itself. In that case
      // the walk restarts from the beginning, so already visited entries may be handled again.
      IEnumerator throttledEnumerator = this.myThrottledRecords.Values.GetEnumerator();
      while (true)
      {
        try
        {
          if (!throttledEnumerator.MoveNext())
            break;
        }
        catch (InvalidOperationException)
        {
          // After a restart the result of MoveNext is ignored. If the table has become empty,
          // Current is read from an enumerator that has no element.
          throttledEnumerator = this.myThrottledRecords.Values.GetEnumerator();
          throttledEnumerator.MoveNext();
        }
        ESignalRecord throttledRecord = throttledEnumerator.Current as ESignalRecord;
        // On shutdown nothing is disconnected. Instead, any record whose reference count is still
        // above 1 is reported as a leak in the debug output.
        if (!shutDown)
        {
          throttledRecord.Disconnect();
          if (disconnectEManager)
            throttledRecord.SetEManager(null);
        }
        else if (throttledRecord.RefCount > 1)
          Debug.WriteLine(string.Format("ESignalRecord leak: {0}", throttledRecord.SymbolName.ToString()));
      }
      IEnumerator recordEnumerator = this.myRecords.Values.GetEnumerator();
      while (true)
      {
        try
        {
          if (!recordEnumerator.MoveNext())
            break;
        }
        catch (InvalidOperationException)
        {
          recordEnumerator = this.myRecords.Values.GetEnumerator();
          recordEnumerator.MoveNext();
        }
        ESignalRecord record = recordEnumerator.Current as ESignalRecord;
        if (!shutDown)
        {
          record.Disconnect();
          if (disconnectEManager)
            record.SetEManager(null);
        }
        else if (record.RefCount > 1)
          Debug.WriteLine(string.Format("ESignalRecord leak: {0}", record.SymbolName.ToString()));
      }
      IEnumerator snapshotEnumerator = this.mySnapshots.Values.GetEnumerator();
      while (true)
      {
        try
        {
          if (!snapshotEnumerator.MoveNext())
            break;
        }
        catch (InvalidOperationException)
        {
          snapshotEnumerator = this.mySnapshots.Values.GetEnumerator();
          snapshotEnumerator.MoveNext();
        }
        ESignalRecord snapshot = snapshotEnumerator.Current as ESignalRecord;
        if (!shutDown)
        {
          snapshot.Disconnect();
          if (disconnectEManager)
            snapshot.SetEManager(null);
        }
        else if (snapshot.RefCount > 1)
          Debug.WriteLine(string.Format("ESignalRecord Snapshot leak: {0}", snapshot.SymbolName.ToString()));
      }
      IEnumerator historicEnumerator = this.myHistoricRecords.Values.GetEnumerator();
      while (true)
      {
        try
        {
          if (!historicEnumerator.MoveNext())
            break;
        }
        catch (InvalidOperationException)
        {
          historicEnumerator = this.myHistoricRecords.Values.GetEnumerator();
          historicEnumerator.MoveNext();
        }
        ESignalHistoricRecord historicRecord = historicEnumerator.Current as ESignalHistoricRecord;
        if (!shutDown)
        {
          historicRecord.Disconnect();
          if (disconnectEManager)
            historicRecord.SetEManager(null);
        }
        else if (historicRecord.RefCount > 1)
          Debug.WriteLine(string.Format("ESignalHistoricRecord leak: {0}", historicRecord.SymbolName.ToString()));
      }
    }

    /// <summary>
    /// Throttled and plain records are reattached and then nudged by reading LAST. Snapshots are
    /// instead fully reconnected through Connect.
    /// </summary>
    private unsafe void ReconnectRecords()
    {
      IEnumerator throttledEnumerator = this.myThrottledRecords.Values.GetEnumerator();
      while (true)
      {
        try
        {
          if (!throttledEnumerator.MoveNext())
            break;
        }
        catch (InvalidOperationException)
        {
          throttledEnumerator = this.myThrottledRecords.Values.GetEnumerator();
          throttledEnumerator.MoveNext();
        }
        ESignalRecord throttledRecord = throttledEnumerator.Current as ESignalRecord;
        throttledRecord.SetEManager(this.myEManager);
        throttledRecord.ReadField(StandardRecordFields.LAST);
      }
      IEnumerator recordEnumerator = this.myRecords.Values.GetEnumerator();
      while (true)
      {
        try
        {
          if (!recordEnumerator.MoveNext())
            break;
        }
        catch (InvalidOperationException)
        {
          recordEnumerator = this.myRecords.Values.GetEnumerator();
          recordEnumerator.MoveNext();
        }
        ESignalRecord current = recordEnumerator.Current as ESignalRecord;
        current.SetEManager(this.myEManager);
        current.ReadField(StandardRecordFields.LAST);
      }
      IEnumerator snapshotEnumerator = this.mySnapshots.Values.GetEnumerator();
      while (true)
      {
        try
        {
          if (!snapshotEnumerator.MoveNext())
            break;
        }
        catch (InvalidOperationException)
        {
          snapshotEnumerator = this.mySnapshots.Values.GetEnumerator();
          snapshotEnumerator.MoveNext();
        }
        ESignalRecord esignalRecord = snapshotEnumerator.Current as ESignalRecord;
        esignalRecord.SetEManager(this.myEManager);
        esignalRecord.Connect();
      }
    }

    /// <summary>
    /// At shutdown each news collection loses its reference. Otherwise it is only disconnected.
    /// </summary>
    private void DisconnectNews([MarshalAs(UnmanagedType.U1)] bool shutDown, [MarshalAs(UnmanagedType.U1)] bool disconnectEManager)
    {
      if (this.myNewsConnectedDelayTimer != null)
      {
        this.myNewsConnectedDelayTimer.Stop();
        this.myNewsConnectedDelayTimer.Dispose();
        this.myNewsConnectedDelayTimer = null;
      }
      int index = 0;
      if (0 >= this.myNewsCollections.Count)
        return;
      do
      {
        ESignalNewsCollection esignalNewsCollection1 = this.myNewsCollections[index] as ESignalNewsCollection;
        if (shutDown)
          esignalNewsCollection1.DecrementRefCount();
        else
          esignalNewsCollection1.Disconnect();
        checked { ++index; }
      }
      while (index < this.myNewsCollections.Count);
    }

    private void ReconnectNews()
    {
    }

    private void DisconnectTimeSeries([MarshalAs(UnmanagedType.U1)] bool shutDown, [MarshalAs(UnmanagedType.U1)] bool disconnectEManager)
    {
      // At shutdown the time series are left alone, and the same holds for market depth.
      if (shutDown)
        return;
      IEnumerator enumerator = this.myTimeSeries.Values.GetEnumerator();
      if (enumerator.MoveNext())
      {
        do
        {
          ESignalTimeSeries current = enumerator.Current as ESignalTimeSeries;
          current.Disconnect();
          if (disconnectEManager)
            unsafe { current.SetEManager((EManager*) 0); }
        }
        while (enumerator.MoveNext());
      }
      IEnumerator enumeratorOfTimeSeries = this.myRandomAccessTimeSeries.GetEnumerator();
      if (!enumeratorOfTimeSeries.MoveNext())
        return;
      do
      {
        EsigRandomAccessTimeSeries current = enumeratorOfTimeSeries.Current as EsigRandomAccessTimeSeries;
        current.Disconnect();
        if (disconnectEManager)
          unsafe { current.SetEManager((EManager*) 0); }
      }
      while (enumeratorOfTimeSeries.MoveNext());
    }

    private void ReconnectTimeSeries()
    {
      IEnumerator seriesEnumerator = this.myTimeSeries.Values.GetEnumerator();
      if (seriesEnumerator.MoveNext())
      {
        do
        {
          ESignalTimeSeries current = seriesEnumerator.Current as ESignalTimeSeries;
          unsafe { current.SetEManager(this.myEManager); }
          current.Reconnect();
        }
        while (seriesEnumerator.MoveNext());
      }
      IEnumerator enumeratorOfTimeSeries = this.myRandomAccessTimeSeries.GetEnumerator();
      if (enumeratorOfTimeSeries.MoveNext())
      {
        do
        {
          EsigRandomAccessTimeSeries current = enumeratorOfTimeSeries.Current as EsigRandomAccessTimeSeries;
          unsafe { current.SetEManager(this.myEManager); }
          current.Reconnect();
        }
        while (enumeratorOfTimeSeries.MoveNext());
      }
      // Historic records only get the manager pointer back. No reconnect call is made on them
      // here.
      IEnumerator enumeratorOfHRs = this.myHistoricRecords.Values.GetEnumerator();
      if (!enumeratorOfHRs.MoveNext())
        return;
      do
      {
        ESignalHistoricRecord current = enumeratorOfHRs.Current as ESignalHistoricRecord;
        unsafe { current.SetEManager(this.myEManager); }
      }
      while (enumeratorOfHRs.MoveNext());
    }

    private void DisconnectMarketDepth([MarshalAs(UnmanagedType.U1)] bool shutDown, [MarshalAs(UnmanagedType.U1)] bool disconnectEManager)
    {
      if (shutDown)
        return;
      IEnumerator enumerator = this.myMDInfos.Values.GetEnumerator();
      if (!enumerator.MoveNext())
        return;
      do
      {
        ESignalMarketDepth current = enumerator.Current as ESignalMarketDepth;
        current.Disconnect();
        if (disconnectEManager)
          unsafe { current.SetEManager((EManager*) 0); }
      }
      while (enumerator.MoveNext());
    }

    private void ReconnectMarketDepth()
    {
      IEnumerator enumerator = this.myMDInfos.Values.GetEnumerator();
      if (!enumerator.MoveNext())
        return;
      do
      {
        ESignalMarketDepth current = enumerator.Current as ESignalMarketDepth;
        unsafe { current.SetEManager(this.myEManager); }
        current.Connect();
      }
      while (enumerator.MoveNext());
    }

    /// <summary>
    /// This walks a copy of the table's values, so the removal pass below never changes the
    /// collection being enumerated. The removal uses newly built keys, so it depends on
    /// SymbolAggregationTemplateFilterThrottle equality matching the keys stored in myTimeSeries.
    /// </summary>
    private void OnTimeTemplateChanged(string templateName)
    {
      ArrayList allSeries = new ArrayList(this.myTimeSeries.Values);
      ArrayList keysToRemove = new ArrayList();
      int seriesIndex = 0;
      if (0 < allSeries.Count)
      {
        do
        {
          ESignalTimeSeries esignalTimeSeries = allSeries[seriesIndex] as ESignalTimeSeries;
          if (string.Compare(esignalTimeSeries.TimeTemplate, templateName) == 0)
          {
            Aggregation aggregation = esignalTimeSeries.GetAggregation();
            SymbolName symbol = esignalTimeSeries.Symbol;
            keysToRemove.Add(new ESignalKit.SymbolAggregationTemplateFilterThrottle(symbol, aggregation, ((TimeSeries)  esignalTimeSeries).TimeTemplate, ((TimeSeries)  esignalTimeSeries).FilterData, esignalTimeSeries.ExtendSessions, ((TimeSeries)  esignalTimeSeries).IsThrottled));
          }
          checked { ++seriesIndex; }
        }
        while (seriesIndex < allSeries.Count);
      }
      int keyIndex = 0;
      if (0 >= keysToRemove.Count)
        return;
      do
      {
        this.myTimeSeries.Remove(keysToRemove[keyIndex]);
        checked { ++keyIndex; }
      }
      while (keyIndex < keysToRemove.Count);
    }

    /// <summary>
    /// Line 1 of cleartimes.tab is a header and must not be blank. Line 2 must have exactly 11
    /// tab-separated columns or the whole file is ignored. Parsing stops at the first blank line.
    /// </summary>
    private void BuildClearDownInfo()
    {
      string filePath = WinrosIniReader.FilePath;
      this.myClearDownMap = new Hashtable();
      FileInfo fileInfo = new FileInfo(filePath + "cleartimes.tab");
      if (!fileInfo.Exists)
        return;
      string fileText = null;
      StreamReader streamReader = null;
      try
      {
        streamReader = new StreamReader(fileInfo.FullName);
        fileText = streamReader.ReadToEnd();
      }
      catch (Exception)
      {
      }
      finally
      {
        if (streamReader != null)
          streamReader.Close();
      }
      if (fileText == null)
        return;
      StringReader stringReader = new StringReader(fileText);
      string line = stringReader.ReadLine();
      char[] tab = new char[1]{ '\t' };
      if (line == null || line.Trim().Length <= 0)
      {
        stringReader.Close();
        return;
      }
      line = stringReader.ReadLine();
      if (line == null || line.Split(tab).Length != 11)
      {
        stringReader.Close();
        return;
      }
      int columnCount = 11;
      while (line != null && line.Trim().Length > 0)
      {
        string[] columns = line.Split(tab);
        if (columns.Length == columnCount)
        {
          string root = columns[0].Trim();
          string exchange = columns[1].Trim();
          if (exchange.CompareTo("NULL") == 0)
            exchange = null;
          int typeId;
          try
          {
            typeId = int.Parse(columns[3]);
          }
          catch (Exception)
          {
            // A row with a non-integer type id is skipped rather than aborting the load. Only the
            // first row for each key is kept.
            line = stringReader.ReadLine();
            continue;
          }
          string remaining = columns[2];
          string[] weeklyTimes = new string[7];
          int i = 0;
          do
          {
            // The last 7 columns, indexes 4 to 10, hold the clear-down times. A blank cell or
            // "NULL" becomes null.
            weeklyTimes[i] = columns[columnCount - 7 + i].Trim();
            if (weeklyTimes[i].Length == 0 || weeklyTimes[i].CompareTo("NULL") == 0)
              weeklyTimes[i] = null;
            ++i;
          }
          while (i < 7);
          // The key is root + "-" + exchange (if any) + column 2 + ":" + type id, for example
          // "ES-CME:5". IsRecordClearedDown builds its key from the segmented symbol and the
          // record TYPE, and must produce this same shape.
          string key = root + (exchange != null ? "-" + exchange : "") + (remaining != null ? remaining : "") + ":" + typeId.ToString();
          if (!this.myClearDownMap.ContainsKey(key))
            this.myClearDownMap.Add(key, new ClearDownInfo(exchange, weeklyTimes));
        }
        line = stringReader.ReadLine();
      }
      stringReader.Close();
    }

    private void OnTimeZoneCheckTimerTick(object source, EventArgs e)
    {
      DateTime now = DateTime.UtcNow;
      // This handler only acts at exactly the top of the hour (UTC minute 0, second 0). That
      // assumes the timer ticks at least once per second.
      if (now.Second != 0 || now.Minute != 0)
        return;
      bool isDSTChange = false;
      DateTime utcNow = DateTime.UtcNow;
      // A change in the local UTC offset is taken to mean a daylight-saving switch. That flag is
      // passed to every exchange offset object.
      TimeSpan timeSpan = utcNow.ToLocalTime() - utcNow;
      if (timeSpan != this.myLocalTZO)
      {
        this.myLocalTZO = timeSpan;
        isDSTChange = true;
      }
      IEnumerator enumerator = this.myExchangeTZOs.Values.GetEnumerator();
      if (!enumerator.MoveNext())
        return;
      do
      {
        (enumerator.Current as ESignalExchangeTimeZoneOffset).CheckForUpdate(isDSTChange);
      }
      while (enumerator.MoveNext());
    }

    private void BuildVOIShiftInfo()
    {
      string filePath = WinrosIniReader.FilePath;
      this.myVOIShiftMap = new Hashtable();
      FileInfo fileInfo = new FileInfo(filePath + "voishift.tab");
      if (!fileInfo.Exists)
        return;
      string fileText = null;
      StreamReader streamReader = null;
      try
      {
        streamReader = new StreamReader(fileInfo.FullName);
        fileText = streamReader.ReadToEnd();
      }
      catch (Exception)
      {
      }
      finally
      {
        if (streamReader != null)
          streamReader.Close();
      }
      if (fileText == null)
        return;
      StringReader stringReader = new StringReader(fileText);
      string line = stringReader.ReadLine();
      char[] tab = new char[1]{ '\t' };
      // Unlike cleartimes.tab, voishift.tab has no header skip. The first line itself must have 7
      // columns, and it is then parsed as data.
      if (line == null || line.Trim().Length <= 0 || line.Split(tab).Length != 7)
      {
        stringReader.Close();
        return;
      }
      int columnCount = 7;
      while (line != null && line.Trim().Length > 0)
      {
        string[] columns = line.Split(tab);
        if (columns.Length == columnCount)
        {
          string exchange = columns[4].Trim();
          if (exchange.CompareTo("NULL") == 0)
            exchange = null;
          string root = columns[2].Trim();
          try
          {
            int.Parse(columns[1]);
          }
          catch (Exception)
          {
            line = stringReader.ReadLine();
            continue;
          }
          string remainingColumn = columns[3];
          string remaining = remainingColumn == null ? "" : remainingColumn;
          string exchangePart = exchange != null ? "-" + exchange : "";
          // The key is column 2 + "-" + column 4 (exchange, unless "NULL") + column 3, matching
          // the Root+Remaining key used by GetVOIShiftFor. For example, root "ES", exchange "CME"
          // and an empty column 3 give "ES-CME".
          string key = root + exchangePart + remaining;
          // A blank cell, or one starting with Y or y, counts as true. Rows where neither flag is
          // set are not stored, so a lookup miss means no shift.
          bool shiftVolume = columns[5].Length != 0 && !columns[5].StartsWith("Y") && !columns[5].StartsWith("y") ? false : true;
          bool shiftOpenInterest = columns[6].Length != 0 && !columns[6].StartsWith("Y") && !columns[6].StartsWith("y") ? false : true;
          if (!this.myVOIShiftMap.ContainsKey(key) && (shiftVolume || shiftOpenInterest))
            this.myVOIShiftMap.Add(key, new VOIShiftInfo(shiftVolume, shiftOpenInterest));
        }
        line = stringReader.ReadLine();
      }
      stringReader.Close();
    }

    private unsafe void GetVOIShiftFor(SymbolName sn, bool* shiftVolume, bool* shiftOpenInterest)
    {
      string decoded = sn.Decoded;
      // Digits just before "!" are cut out together with the "!" itself. So "AB12!XY" becomes
      // "ABXY" before the #F, #V and #OI suffixes are removed for the lookup.
      int bangIndex = decoded.IndexOf("!");
      if (bangIndex > 0)
      {
        int index = bangIndex;
        while (Char.IsDigit(decoded, checked (index - 1)))
        {
          checked { --index; }
          // This stops at index 0 so IsDigit never reads before the start of the string.
          if (index <= 0)
            break;
        }
        if (index < bangIndex)
          decoded = decoded.Remove(index, checked (bangIndex - index + 1));
      }
      string empty = "";
      ESSSymbolSegmenter symbolNameSegmenter = new ESSSymbolSegmenter(decoded.Replace("#F", empty).Replace("#V", empty).Replace("#OI", empty));
      string key = symbolNameSegmenter.Root + symbolNameSegmenter.Remaining;
      VOIShiftInfo voiShiftInfo = this.myVOIShiftMap[key] as VOIShiftInfo;
      if (voiShiftInfo == null)
      {
        *shiftVolume = false;
        *shiftOpenInterest = false;
      }
      else
      {
        *shiftVolume = voiShiftInfo.ShiftVolume;
        *shiftOpenInterest = voiShiftInfo.ShiftOpenInterest;
      }
    }

    /// <returns>A comma separated list of the quotes only exchange suffixes.</returns>
    private string BuildQuotesOnlyExchangesList()
    {
      FileInfo fileInfo = new FileInfo(WinrosIniReader.FilePath + "misc.tab");
      if (!fileInfo.Exists)
        return "";
      string fileText = null;
      StreamReader streamReader = null;
      try
      {
        streamReader = new StreamReader(fileInfo.FullName);
        fileText = streamReader.ReadToEnd();
      }
      catch (Exception)
      {
      }
      finally
      {
        if (streamReader != null)
          streamReader.Close();
      }
      if (fileText == null)
        return "";
      StringReader stringReader = new StringReader(fileText);
      string s = stringReader.ReadLine();
      StringBuilder stringBuilder = new StringBuilder();
      bool inSection = false;
      if (s != null)
      {
        do
        {
          if (!inSection)
          {
            // Only the lines from the opening tag through the matching closing tag are collected.
            // Each one must sit on its own line after trimming. The result is then parsed as a
            // small XML fragment.
            if (string.Compare(s.Trim(), "<QuoteOnlySuffixes>") == 0)
            {
              stringBuilder.Append(s);
              inSection = true;
            }
          }
          else
          {
            stringBuilder.Append(s);
            if (string.Compare(s.Trim(), "</QuoteOnlySuffixes>") == 0)
              break;
          }
          s = stringReader.ReadLine();
        }
        while (s != null);
      }
      stringReader.Close();
      if (stringBuilder.Length == 0)
        return "";
      XmlDocument xmlDocument = new XmlDocument();
      // Setting a null resolver prevents any external entities or DTDs from being fetched while
      // parsing.
      xmlDocument.XmlResolver = null;
      try
      {
        xmlDocument.LoadXml(stringBuilder.ToString());
      }
      catch (Exception)
      {
        return "";
      }
      string suffixList = "";
      // Each child's inner text becomes one suffix, and the suffixes are joined with commas. An
      // empty result gives an empty array entry after Split in IsQuotesOnlySymbol.
      XmlNodeList suffixNodes = xmlDocument.FirstChild.ChildNodes;
      int i = 0;
      if (0 < suffixNodes.Count)
      {
        do
        {
          if (string.Compare(suffixList, "") == 0)
            suffixList = suffixNodes.Item(i).InnerText;
          else
            suffixList = suffixList + "," + suffixNodes.Item(i).InnerText;
          ++i;
        }
        while (i < suffixNodes.Count);
      }
      return suffixList;
    }

    /// <returns>A comma separated list of the virtual:actual exchange pairs.</returns>
    private string BuildVirtualExchangesList()
    {
      FileInfo fileInfo = new FileInfo(WinrosIniReader.FilePath + "misc.tab");
      if (!fileInfo.Exists)
        return "";
      string fileText = null;
      StreamReader streamReader = null;
      try
      {
        streamReader = new StreamReader(fileInfo.FullName);
        fileText = streamReader.ReadToEnd();
      }
      catch (Exception)
      {
      }
      finally
      {
        if (streamReader != null)
          streamReader.Close();
      }
      if (fileText == null)
        return "";
      StringReader stringReader = new StringReader(fileText);
      string s = stringReader.ReadLine();
      StringBuilder stringBuilder = new StringBuilder();
      bool inSection = false;
      if (s != null)
      {
        do
        {
          if (!inSection)
          {
            if (string.Compare(s.Trim(), "<MontageVirtualExchanges>") == 0)
            {
              stringBuilder.Append(s);
              inSection = true;
            }
          }
          else
          {
            stringBuilder.Append(s);
            if (string.Compare(s.Trim(), "</MontageVirtualExchanges>") == 0)
              break;
          }
          s = stringReader.ReadLine();
        }
        while (s != null);
      }
      stringReader.Close();
      if (stringBuilder.Length == 0)
        return "";
      XmlDocument xmlDocument = new XmlDocument();
      xmlDocument.XmlResolver = null;
      try
      {
        xmlDocument.LoadXml(stringBuilder.ToString());
      }
      catch (Exception)
      {
        return "";
      }
      string pairList = "";
      XmlNodeList pairNodes = xmlDocument.FirstChild.ChildNodes;
      int pairIndex = 0;
      if (0 < pairNodes.Count)
      {
        do
        {
          XmlNodeList pairChildren = pairNodes.Item(pairIndex).ChildNodes;
          string virtualExchange = null;
          string actualExchange = null;
          int childIndex = 0;
          if (0 < pairChildren.Count)
          {
            do
            {
              if (string.Compare(pairChildren.Item(childIndex).Name.ToLower(), "virtualexchange") == 0)
                virtualExchange = pairChildren.Item(childIndex).InnerText;
              else if (string.Compare(pairChildren.Item(childIndex).Name.ToLower(), "actualexchange") == 0)
                actualExchange = pairChildren.Item(childIndex).InnerText;
              ++childIndex;
            }
            while (childIndex < pairChildren.Count);
          }
          // Pairs missing either child are dropped. The output takes the form
          // "virtual:actual,virtual:actual".
          if (virtualExchange != null && actualExchange != null)
          {
            if (string.Compare(pairList, "") == 0)
              pairList = virtualExchange + ":" + actualExchange;
            else
              pairList = pairList + "," + virtualExchange + ":" + actualExchange;
          }
          ++pairIndex;
        }
        while (pairIndex < pairNodes.Count);
      }
      return pairList;
    }

    private void initWeatherMaps()
    {
      // The old facet is torn down first, so only one facet ever holds the OnMapListChanged
      // subscription. Listeners are then told the list was replaced.
      this.deinitWeatherMaps();
      this.myWeatherMapFacet = new WeatherMapFacet(this.myWeatherMapInfoUrl, (RouteMap) new SimpleRouteMap());
      this.myWeatherMapFacet.MapListChangedEvent += new WeatherMapFacetEventHandler(this.OnMapListChanged);
      if (this.MapListChangedEvent == null)
        return;
      this.MapListChangedEvent((IWeatherMapFacet) this);
    }

    private void initWeatherMaps(string wmInfoUrl)
    {
      this.myWeatherMapInfoUrl = wmInfoUrl;
      this.initWeatherMaps();
    }

    private void deinitWeatherMaps()
    {
      if (this.myWeatherMapFacet == null)
        return;
      this.myWeatherMapFacet.MapListChangedEvent -= new WeatherMapFacetEventHandler(this.OnMapListChanged);
      this.myWeatherMapFacet.Dispose();
      this.myWeatherMapFacet = null;
    }

    private void OnMapListChanged(IWeatherMapFacet source)
    {
      if (this.MapListChangedEvent == null)
        return;
      this.MapListChangedEvent((IWeatherMapFacet) this);
    }

    public virtual event ConnectionStatusChangedEvent ConnectionStatusChanged;

    public virtual event WeatherMapFacetEventHandler MapListChangedEvent;

    private Hashtable myEnablements;
    private Hashtable myEnablementInfoSearches;

    public void OnTimeSeriesDisposed(object ts, EventArgs e)
    {
      ESignalTimeSeries disposedSeries = ts as ESignalTimeSeries;
      disposedSeries.Disposing -= new EventHandler(this.OnTimeSeriesDisposed);
      ArrayList keys = new ArrayList();
      // Only the first key mapped to this instance is removed. The loop breaks before removing, so
      // the table is not changed while it is being enumerated.
      foreach (DictionaryEntry dictionaryEntry in this.myTimeSeries)
      {
        ESignalTimeSeries storedSeries = dictionaryEntry.Value as ESignalTimeSeries;
        if (((object)disposedSeries) == storedSeries)
        {
          keys.Add(dictionaryEntry.Key);
          break;
        }
      }
      if (keys.Count <= 0)
        return;
      this.myTimeSeries.Remove(keys[0]);
    }

    private Hashtable myThrottledRecords;
    private Hashtable myRecords;
    private Hashtable mySnapshots;
    private Hashtable myHistoricRecords;
    private Hashtable myExchangeTZOs;
    private bool myThrottleRecordUpdates;
    private bool myThrottleTimeSeriesUpdates;
    private ESignalKitParameters myKitParameters;
    private unsafe EManager* myEManager;
    private unsafe IMarketInfo* myMarketInfo;
    private ConnectionStatusConverter myStatusConverter;
    private unsafe ESignalConnectionStatusListener* myStatusListener;
    private CommonTimer myTimeZoneCheckTimer;
    private TimeSpan myLocalTZO;
    private bool myGaplessIntraday;
    private bool myUseCloseOnlyForDailyBars;
    private bool myFixSettleRange;
    private Hashtable myClearDownMap;
    private CommonTimer myClearDownTimer;
    private Hashtable myVOIShiftMap;
    private Hashtable myMDInfos;
    private Hashtable myErgonomicNames;
    private Hashtable myTimeSeries;
    private ArrayList myRandomAccessTimeSeries;
    private ArrayList myNewsCollections;
    private ArrayList myNewsBodies;
    private ESignalNewsServerInfo myNewsServerInfo;
    private WeatherMapFacet myWeatherMapFacet;
    private string myWeatherMapInfoUrl;
    private static string ourNewsBodyServerUrl = "http://News.eSignal.com/cgi-bin/StoryRequest.dll?CMD=SearchXMLStory&SID";
    private EnterpriseServerParameters myEnterpriseServerParameters;
    private string myDNHash;
    private string myENHash;
    private string[] myQuotesOnlyExchanges;

    /// <summary>
    /// This is the identity key for a shared time series. Two requests reuse one series only if
    /// symbol, aggregation, equivalent time template, filter, extended sessions and effective
    /// throttling all match.
    /// </summary>
    private class SymbolAggregationTemplateFilterThrottle
    {
      public SymbolAggregationTemplateFilterThrottle(SymbolName symbol, Aggregation ag, string timeTemplate, TimeSeriesFilter filter, [MarshalAs(UnmanagedType.U1)] bool extendSessions, [MarshalAs(UnmanagedType.U1)] bool throttleUpdates)
      {
        this.mySymbol = symbol;
        this.myAggregation = ag;
        this.myTimeTemplate = timeTemplate;
        this.myFilter = filter;
        this.myExtendSessions = extendSessions;
        // Tick aggregations are never throttled, so a request with throttling on and one with it
        // off share the same key.
        this.myThrottleUpdates = throttleUpdates && ag.AggregationType != AggregationType.Ticks;
      }

      [return: MarshalAs(UnmanagedType.U1)]
      public override bool Equals(object other)
      {
        ESignalKit.SymbolAggregationTemplateFilterThrottle aggregationTemplateFilterThrottle = other as ESignalKit.SymbolAggregationTemplateFilterThrottle;
        if (aggregationTemplateFilterThrottle == null)
          return false;
        else
          return this.mySymbol == aggregationTemplateFilterThrottle.mySymbol && this.myAggregation == aggregationTemplateFilterThrottle.myAggregation && TimeTemplatesManager.Instance.AreTemplatesEqual(this.myTimeTemplate, aggregationTemplateFilterThrottle.myTimeTemplate, this.myAggregation) && this.myFilter == aggregationTemplateFilterThrottle.myFilter && (this.myExtendSessions == aggregationTemplateFilterThrottle.myExtendSessions && this.myThrottleUpdates == aggregationTemplateFilterThrottle.myThrottleUpdates);
      }

      public override int GetHashCode()
      {
        int symbolHash = this.mySymbol.GetHashCode();
        int hashCode = this.myAggregation.GetHashCode();
        int templateHash = TimeTemplatesManager.Instance.GetTemplateHashCode(this.myTimeTemplate, this.myAggregation);
        TimeSeriesFilter myFilter = this.myFilter;
        int filterHash;
        if (myFilter == null)
        {
          filterHash = 0;
        }
        else
        {
          // Filters only contribute their TradesOnly and QuotesOnly flags to the hash. Equals,
          // however, compares filters by reference.
          int tradesOnlyHash = myFilter.TradesOnly ? 983760896 : 0;
          int quotesOnlyHash = this.myFilter.QuotesOnly ? 1163132928 : 0;
          filterHash = quotesOnlyHash + tradesOnlyHash;
        }
        int extendSessionsHash = this.myExtendSessions ? 6817 : 0;
        int throttleHash = this.myThrottleUpdates ? 9554 : 0;
        // This XORs the field hashes. Template hashing goes through TimeTemplatesManager so that
        // templates considered equal in Equals also hash alike.
        return symbolHash ^ hashCode ^ templateHash ^ filterHash ^ extendSessionsHash ^ throttleHash;
      }

      private SymbolName mySymbol;
      private Aggregation myAggregation;
      private string myTimeTemplate;
      private TimeSeriesFilter myFilter;
      private bool myExtendSessions;
      private bool myThrottleUpdates;
    }
  }
}
