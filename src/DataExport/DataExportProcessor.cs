/*
 * Exports time series data for a line of symbols to one file per symbol. Export hands the symbol
 * line to a wildcard processor. When that processor reports a final status other than Error, at
 * most 50 resolved symbols go to a snapshot downloader, and each completed snapshot is written by
 * the legacy exporter or as delimited text. Progress and errors go through the Info event and are
 * appended to an optional log file. doCleanup tears down the two shared objects, the wildcard
 * processor and the downloader, before each export, on Cancel and on Dispose. Kit connection
 * status is forwarded with this object as sender.
 */
using System;
using System.IO;
using System.Collections;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DataExport
{
	/// <summary>
	/// Acts as its own IConnectionStatus by passing the kit's status properties through and
	/// re-raising the kit's change event.
	/// </summary>
	public class DataExportProcessor : IDisposable, IConnectionStatus
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="externalKit">
		/// Kit object that must implement interface TimeSeriesSnapshotFacet.
		/// Use AvalancheManager.GetKit method to obtain the kit
		/// </param>
		public DataExportProcessor(Kit externalKit, string logFilePath)
		{
			myKit = externalKit;
			// Both casts yield null if the kit lacks the interface; the kit must implement
			// IConnectionStatus or the subscription below throws on the null reference.
			myConnectionStatus = myKit as IConnectionStatus;
			mySnapshotFacet = myKit as TimeSeriesSnapshotFacet;
			
			// subscribe to external kit events
			myConnectionStatus.ConnectionStatusChanged += OnMyConnectionStatusChanged;
			myLogFilePath = logFilePath;

			// A bare file name such as "export.log" gives an empty directory, so nothing is
			// created; a null path gives null here, and WriteToLog then never writes.
			string path = Path.GetDirectoryName(logFilePath);

			if (!String.IsNullOrEmpty(path) && !Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}

		/// <summary>
		/// Indicates whether this object is currently busy requesting data
		/// </summary>
		public bool IsBusy
		{
			get
			{
				// Before a download starts, the object is busy only while wildcard resolution is
				// pending; once a downloader exists, its own flag decides.
				if (mySnapshotDownloader == null)
				{
					if (myWildcardProcessor != null && myWildcardProcessor.StatusCode == StatusCode.Pending)
					{
						return true;
					}

					return false;
				}

				return mySnapshotDownloader.IsBusy;
			}
		}

		public event EventHandler BusyChanged;

		/// <summary>
		/// Listeners receive null event arguments and are expected to re-read IsBusy.
		/// </summary>
		private void OnBusyChanged()
		{
			if (BusyChanged != null)
			{
				BusyChanged(this, null);
			}
		}

		public event InfoEventHandler Info;

		/// <summary>
		/// Every message also reaches the log file, so the Info event and the log carry the same
		/// text.
		/// </summary>
		private void OnInfo(string msg)
		{
			if (Info != null)
			{
				Info(msg);
			}

			WriteToLog(msg);
		}

		/// <summary>
		/// Returns external DalleZo.Avalanche.Kit object provided to the constructor
		/// </summary>
		public Kit Kit
		{
			get {return myKit;}
		}

		/// <summary>
		/// Builds one snapshot per resolved symbol directly through the facet, choosing GetRange or
		/// GetTail from the range settings; myWildcardProcessor and myConfiguration must already be
		/// set.
		/// </summary>
		private TimeSeriesSnapshot[] CreateSnapshots()
		{
			string[] symbolNames = myWildcardProcessor.Symbols;
			Aggregation aggr = ExtractAggregation(myConfiguration);
			RangeInfo rInfo = ExtractRange(myConfiguration);

			TimeSeriesSnapshot[] snapshots = new TimeSeriesSnapshot[symbolNames.Length];

			for (int i = 0; i < snapshots.Length; i++)
			{
				SymbolName symbol = new SymbolName(symbolNames[i]);

				if (rInfo.IsDateRange)
				{
					snapshots[i] = mySnapshotFacet.GetRange(
						symbol, aggr, rInfo.FromDate, rInfo.ToDate);
				}
				else 
				{
					snapshots[i] = mySnapshotFacet.GetTail(
						symbol, aggr, rInfo.RecordCount);
				}
			}

			return snapshots;
		}

		/// <summary>
		/// Starts an asynchronous export and returns true once resolution is under way; results
		/// arrive through Info and BusyChanged. An empty symbol line or a parse error throws
		/// ApplicationException.
		/// </summary>
		public Boolean Export(ConfigurationRecord cfg)
		{
			// Drops any earlier run's processor and downloader so their late callbacks cannot mix
			// with this export.
			doCleanup();

			myConfiguration = cfg.Clone();
			string symbols = myConfiguration.Symbols.Trim();

			if (symbols.Length == 0)
			{
				throw new ApplicationException("No symbol(s) specified");
			}
			try 
			{
				OnInfo("Resolving symbol names");

				// Expired contracts are only requested for daily and longer periods; for example
				// Weekly with ExpiredContracts set gives true, IntraDay gives false.
				bool hasExpirations = myConfiguration.TimePeriod != TimePeriod.Tick &&
					myConfiguration.TimePeriod != TimePeriod.IntraDay;
				bool fetchExpired = cfg.ExpiredContracts && hasExpirations;

				myWildcardProcessor = new SymbolLineWildcardProcessor(myKit, myConfiguration.Symbols, fetchExpired);
			}
			catch (SymbolWildcardParser.ParsingException e)
			{
				throw new ApplicationException("Error in symbol line : " + e.Message);
			}

			// Resolution may already be finished by the constructor, in which case no status
			// change will follow, so the handler is invoked directly.
			myWildcardProcessor.StatusChangedEvent += WildcardProcessor_StatusChangedEvent;
			
			if (myWildcardProcessor.StatusCode == StatusCode.OK)
			{
				WildcardProcessor_StatusChangedEvent(myWildcardProcessor);
			}

			return true;
		}


		public void Cancel()
		{
			doCleanup();
			OnBusyChanged();
		}

		/// <summary>
		/// Error ends the run, Pending waits for a later event, and any other final status
		/// unsubscribes and starts the download.
		/// </summary>
		private void WildcardProcessor_StatusChangedEvent(StatusSource source)
		{
			if (myWildcardProcessor.StatusCode == StatusCode.Error)
			{
				OnInfo("Error resolving wildcards");
				doCleanup();
				OnBusyChanged();
			}
			else if (myWildcardProcessor.StatusCode == StatusCode.Pending)
			{
			}
			else
			{
				myWildcardProcessor.StatusChangedEvent -= WildcardProcessor_StatusChangedEvent;

				if (myWildcardProcessor.Symbols.Length == 0)
				{
					OnInfo("No data to export");
					OnBusyChanged();
				}
				else
				{
					int symCount = myWildcardProcessor.Symbols.Length;

					// For example 51 resolved symbols give the limit message and BusyChanged but
					// no download; the processor keeps its non-pending status, so IsBusy reports
					// false.
					if (symCount > 50)
					{
						OnInfo(symCount.ToString() + " symbols requested - limit is 50");
						OnInfo("Canceling export...");
						OnBusyChanged();
					}
					else
					{
						OnInfo("Requesting data for " + symCount + " symbols");

						mySnapshotDownloader = new TimeSeriesSnapshotDownloader(mySnapshotFacet);
						mySnapshotDownloader.SnapshotCompleted += SnapshotDownloader_SnapshotCompleted;

						string[] symbols = myWildcardProcessor.Symbols;
						Aggregation aggr = ExtractAggregation(myConfiguration);
						RangeInfo rInfo = ExtractRange(myConfiguration);

						mySnapshotDownloader.Start(symbols, aggr, rInfo, true);
					}
				}
			}
		}

		/// <summary>
		/// Runs once per symbol; after the last one the downloader is detached and released, so
		/// IsBusy falls back to the processor, which is no longer Pending.
		/// </summary>
		private void SnapshotDownloader_SnapshotCompleted(TimeSeriesSnapshot s)
		{
			if (s.StatusCode == StatusCode.OK)
			{
				ExportSnapshot(s);
			}
			else if (s.StatusCode == StatusCode.Error)
			{
				OnInfo("Error downloading " + s.SymbolName + " : " + s.StatusDescription);
			}

			if (!mySnapshotDownloader.IsBusy)
			{
				mySnapshotDownloader.SnapshotCompleted -= SnapshotDownloader_SnapshotCompleted;
				mySnapshotDownloader.Cancel();
				mySnapshotDownloader = null;
			}

			// Raised after every snapshot, not only the last, so listeners can track progress.
			OnBusyChanged();
		}

		private static DateTime SmallDate
		{
			get 
			{
				return new DateTime(1900, 1, 1);
			}
		}

		private static DateTime Today
		{
			get 
			{
				// Same calendar day as DateTime.Today, but built with DateTimeKind.Unspecified.
				return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);
			}
		}

		private static DateTime Tomorrow
		{
			get
			{
				return Today.AddDays(1);
			}
		}

		private static DateTime TwoWeeksAgo
		{
			get
			{
				return Today.AddDays(-14);
			}
		}

		/// <summary>
		/// Turns the configured range into either a date window or a record count for the
		/// downloader.
		/// </summary>
		private RangeInfo ExtractRange(ConfigurationRecord cfg)
		{
			RangeInfo info = new RangeInfo();

			switch (cfg.Range.ID)
			{
				case ERange.AllAvailableData :

					info.IsDateRange = false;
					// All available data is requested as a tail of 10000 records.
					info.RecordCount = 10000;

					break;

				case ERange.DateRange :

					info.IsDateRange = true;
					info.FromDate = cfg.FromDate;
					info.ToDate = cfg.ToDate;

					break;

				case ERange.NumberOfDays :

					info.IsDateRange = true;
					// For example DayCount 5 on the 10th gives the 6th to the 10th, five days
					// inclusive.
					info.FromDate = Today.AddDays(-cfg.DayCount + 1);
					info.ToDate = Today;

					break;

				case ERange.NumberOfRecords :

					info.IsDateRange = false;
					info.RecordCount = cfg.RecordCount;

					break;

				default:

					break;

			}

			return info;
		}

		/// <summary>
		/// Splits the raw line on commas, trims each entry and drops empty ones; for example " ES,
		/// ,NQ " gives ES and NQ.
		/// </summary>
		private string[] ExtractSymbolNames(ConfigurationRecord cfg)
		{
			ArrayList symbolList = new ArrayList();

			string[] symbols = cfg.Symbols.Split(',');

			foreach (string s in symbols)
			{
				string symbol = s.Trim();

				if (symbol.Length > 0)
				{
					symbolList.Add(symbol);
				}
			}

			return (string[])symbolList.ToArray(typeof(string));
		}

		/// <summary>
		/// Intraday bars use MinutesPerBar as the time frame; periods not listed fall back to
		/// daily.
		/// </summary>
		private Aggregation ExtractAggregation(ConfigurationRecord cfg)
		{
			if (cfg.TimePeriod == TimePeriod.Tick)
			{
				return Aggregation.Tick;
			}
			else if (cfg.TimePeriod == TimePeriod.IntraDay)
			{
				return new Aggregation(AggregationType.TimeFrame, cfg.MinutesPerBar);
			}
			else if (cfg.TimePeriod == TimePeriod.Daily)
			{
				return Aggregation.Daily;
			}
			else if (cfg.TimePeriod == TimePeriod.Weekly)
			{
				return Aggregation.Weekly;
			}
			else if (cfg.TimePeriod == TimePeriod.Monthly)
			{
				return Aggregation.Monthly;
			}

			return Aggregation.Daily;
		}

		/// <summary>
		/// Handles a single snapshot's status like SnapshotCompleted, but leaves the downloader in
		/// place.
		/// </summary>
		private void Snapshot_StatusChangedEvent(StatusSource source)
		{
			TimeSeriesSnapshot snapshot = source as TimeSeriesSnapshot;

			if (snapshot.StatusCode == StatusCode.OK)
			{
				ExportSnapshot(snapshot);
			}
			else if (snapshot.StatusCode == StatusCode.Error)
			{
				OnInfo("Error downloading " + snapshot.SymbolName + " : " + source.StatusDescription);
			}

			OnBusyChanged();
		}

		/// <summary>
		/// Converts one field of one record to the text written in a cell.
		/// </summary>
		private string ReadFormattedAspect(TimeSeriesSnapshot snapshot, int recordIndex, DataAspect aspect, EPriceFormat priceFormat)
		{
			object v = snapshot.ReadField(recordIndex, aspect.Field);
			
			if (aspect == DataAspect.Date)
			{
				bool pushDateBack = myConfiguration.TimePeriod == TimePeriod.Tick;
				bool pushDateBackIntra = myConfiguration.TimePeriod == TimePeriod.IntraDay;

				bool pushDateBackAny = pushDateBack || pushDateBackIntra;
				
				// Tick and intraday records take their date from the zone-adjusted time field, so
				// the date column matches the displayed time even when the adjustment crosses
				// midnight.
				if (pushDateBackAny)
				{
					DateTime t = (DateTime) snapshot.ReadField(recordIndex, DataAspect.Time.Field);

					DateTime adj = myConfiguration.AdjustTimeDisplayZone(t, snapshot.GetOffsetFromUTC(t));					
					return myConfiguration.DateFormat.Format(adj);
				}
				else
				{
					DateTime dt = (DateTime) v;

					return myConfiguration.DateFormat.Format(dt);
				}
			}
			else if (aspect == DataAspect.Time)
			{
				DateTime t = (DateTime)v;
				return myConfiguration.AdjustTimeDisplayZone(t, snapshot.GetOffsetFromUTC(t)).ToString("HH:mm:ss");
			}
			else if (aspect.Field.FieldType == typeof(double))
			{
				double d = (double)v;

				switch (priceFormat)
				{
					case EPriceFormat.Classic:

						return snapshot.FormatDefinition.Format(d, ValueDisplayFormat.Compact);

					case EPriceFormat.Formatted:

						return snapshot.FormatDefinition.Format(d, ValueDisplayFormat.AllDigits);

					case EPriceFormat.Decimal:

						// Decimal prints five places in the current culture, for example 1234.5 as
						// "1234.50000"; NaN becomes "0.00000".
						if (Double.IsNaN(d))
						{
							return "0.00000";
						}
						else
						{
							return d.ToString("f5");
						}
 
					default :
						return "***";
				}
			}
			else if (aspect.Field.FieldType == typeof(int))
			{
				int i = (int)v;

				// Undefined integer and long values are written as "0" rather than their raw
				// sentinel value.
				if (DalleZo.Avalanche.Value.IsUndefined(i))
				{
					return "0";
				}

				return i.ToString();
			}
			else if (aspect.Field.FieldType == typeof(long))
			{
				long l = (long)v;

				if (DalleZo.Avalanche.Value.IsUndefined(l))
				{
					return "0";
				}

				return l.ToString();
			}
			else
			{
				return v.ToString();
			}
		}

		/// <summary>
		/// Working configuration set by Export and read by every export and formatting step.
		/// </summary>
		ConfigurationRecord myConfiguration;

		private void ExportSnapshot(TimeSeriesSnapshot snapshot)
		{
			// Empty snapshots produce only a message unless ExportEmpty is set.
			if (snapshot.Count == 0 && !myConfiguration.ExportEmpty)
			{
				OnInfo(snapshot.SymbolName.ToString() + " - no data");
				return;
			}

			if (myConfiguration.ExportFormat == ExportFormat.Legacy)
			{
				ExportSnapshot_Legacy(snapshot);
			}
			else
			{
				ExportSnapshot_ASCII(snapshot);
			}
		}

		/// <summary>
		/// Replaces path and wildcard characters so a symbol can serve as a file name; for example
		/// "A/B:C" gives "A_B_C".
		/// </summary>
		private string FixFileName(string fName)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			foreach (char ch in fName)
			{
				switch (ch)
				{
					case '\\' :
					case '/' :
					case ':':
					case '?' :
					case '*' :
					case '<' :
					case '>' :
					case ';' :
						sb.Append('_');
						break;

					default :
						sb.Append(ch);
						break;
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Writes one file per symbol into OutputPath, named after the sanitized symbol with the
		/// format's extension.
		/// </summary>
		private void ExportSnapshot_ASCII(TimeSeriesSnapshot snapshot)
		{
			string outputFolder = myConfiguration.OutputPath;
			string ext = myConfiguration.ExportFormat.FileExtension;

			string symbolName = snapshot.SymbolName.ToString();
			string fName = FixFileName(symbolName);
			string outputFile = fName + "." + ext;

			string delimiter = myConfiguration.ExportFormat.Delimiter;
			DataAspect[] aspects = myConfiguration.Aspects;
			
			try
			{
				if (!Directory.Exists(outputFolder))
				{
					Directory.CreateDirectory(outputFolder);
				}

				string filePath = Path.Combine(outputFolder, outputFile);
				
				// File.CreateText overwrites an existing file of the same name.
				using (StreamWriter sw = File.CreateText(filePath))
				{
					if (myConfiguration.WriteHeader)
					{
						for (int a = 0; a < aspects.Length; a++)
						{
							if (a > 0) sw.Write(delimiter);
							sw.Write(aspects[a].Name);
						}

						sw.WriteLine();
					}

					for (int r = 0; r < snapshot.Count; r++)
					{
						// For example Count 3 with last record first gives indices 2, 1, 0.
						int index = (myConfiguration.IsLastRecordFirst) ? snapshot.Count - r - 1 : r;

						for (int a = 0; a < aspects.Length; a++)
						{
							if (a > 0) sw.Write(delimiter);

							string strCell = ReadFormattedAspect(snapshot, index, aspects[a], myConfiguration.PriceFormat);
							
							sw.Write(strCell);
						}

						sw.WriteLine();
					}

					OnInfo(snapshot.SymbolName + " - " + snapshot.Count + " records exported to " + outputFile);
				}
			}
			catch (IOException e)
			{
				OnInfo(snapshot.SymbolName + " - Error writing file: " + e.Message);
			}
		}

		private void ExportSnapshot_Legacy(TimeSeriesSnapshot snapshot)
		{
			LegacyFormat.Export(myConfiguration, snapshot, new InfoCallback(OnInfo));
		}

		#region connection status support
		
		public string ConnectionStatusString
		{
			get {return myConnectionStatus.ConnectionStatusString;}
		}

		public string ConnectionStatusDescription
		{
			get {return myConnectionStatus.ConnectionStatusDescription;}
		}

		public EConnectionStatus ConnectionStatus
		{
			get {return myConnectionStatus.ConnectionStatus;}
		}

		public event ConnectionStatusChangedEvent ConnectionStatusChanged;

		/// <summary>
		/// Re-reads the status from the kit instead of using the status argument.
		/// </summary>
		private void OnMyConnectionStatusChanged(IConnectionStatus source, 
			EConnectionStatus status)
		{
			if (ConnectionStatusChanged != null)
			{
				ConnectionStatusChanged(this, ConnectionStatus);
			}
		}

		#endregion


		#region static properties

		public static string SymbolWildcardsDescription
		{
			get
			{
				return "\n<symbol> - single symbol\n\n<root>* - all symbols from default categories\n\n<root>*[<category-list>] - all symbols from specified categories\n\n<root>*[*] - all symbols from all categories\n";
			}
		}

		/// <summary>
		/// Lists each symbol type on its own line as long name, then short name.
		/// </summary>
		public static string SymbolCategoryNames
		{
			get
			{
				System.Text.StringBuilder b = new System.Text.StringBuilder();

				SymbolType[] types = SymbolType.AsArray();

				foreach (SymbolType t in types)
				{
					b.Append(t.LongName + " / " + t.ShortName + "\r\n");
				}

				return b.ToString();
			}
		}
		
		#endregion

		/// <summary>
		/// Unsubscribes before Dispose or Cancel so no late callback reaches this object; nulling
		/// the fields makes repeated calls do nothing.
		/// </summary>
		private void doCleanup()
		{
			if (myWildcardProcessor != null) 
			{
				myWildcardProcessor.StatusChangedEvent -= WildcardProcessor_StatusChangedEvent;
				myWildcardProcessor.Dispose();
				myWildcardProcessor = null;
			}
			
			if (mySnapshotDownloader != null)
			{
				mySnapshotDownloader.SnapshotCompleted -= SnapshotDownloader_SnapshotCompleted;
				mySnapshotDownloader.Cancel();
				mySnapshotDownloader = null;
			}
		}

		#region fields

		/// <summary>
		/// External Kit passed to the constructor
		/// </summary>
		private Kit myKit;

		/// <summary>
		/// ExternalKit implementing IConnectionStatus interface
		/// </summary>
		private IConnectionStatus myConnectionStatus;

		/// <summary>
		/// ExternalKit implementing TimeSeriesSnapshotFacet interface
		/// </summary>
		private TimeSeriesSnapshotFacet mySnapshotFacet;

		private string myLogFilePath;

		/// <summary>
		/// Opens and closes the file for each message, appending.
		/// </summary>
		private void WriteToLog(string s)
		{
			if (myLogFilePath == null) return;

			try
			{
				using (StreamWriter sw = File.AppendText(myLogFilePath))
				{
					sw.WriteLine(s);
				}
			}
			catch (Exception e)
			{
				// Logging is disabled before the failure is reported, so the OnInfo call reaches
				// WriteToLog again but returns at the null check instead of looping.
				myLogFilePath = null;
				OnInfo("Error writing log file: " + e.Message);
			}
		}

		/// <summary>
		/// Lets callers add their own messages to the same Info and log stream.
		/// </summary>
		public void WriteInfo(string s)
		{
			OnInfo(s);
		}

		#endregion

		#region IDispose implementation
		
		/// <summary>
		/// Releases the run's objects and the kit subscription without raising BusyChanged.
		/// </summary>
		public void Dispose()
		{
			doCleanup();

			myKit = null;

			if (myConnectionStatus != null)
			{
				myConnectionStatus.ConnectionStatusChanged -= OnMyConnectionStatusChanged;
				myConnectionStatus = null;
			}

			mySnapshotFacet = null;
		}
		#endregion

		/// <summary>
		/// Kept after resolution so IsBusy can still read its status; the downloader is null
		/// whenever no download is running.
		/// </summary>
		private SymbolLineWildcardProcessor myWildcardProcessor;
		private TimeSeriesSnapshotDownloader mySnapshotDownloader;
	}
}
