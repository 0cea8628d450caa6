/*
 * ExtDataKit presents an external data source to the host as one kit. It implements several facet
 * interfaces and forwards each call to a private facet object: time series calls and the
 * kit-specific settings go to myTsFacet, symbol info calls to mySiFacet, and record calls to
 * myRecordFacet. Connection status, throttling and update rate are fixed values rather than values
 * taken from the facets. Symbol search offers a single extra search designator. The facets are
 * created by field initializers, so they exist as soon as the kit is constructed and no call order
 * is required.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.RecordSuite;
using System.Windows.Forms;
using DalleZo.Windows.Forms.Utility;


namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExtDataKit : Kit, IDisposable, TimeSeriesFacet, SymbolInfoFacet, RecordFacet, IConnectionStatus, SymbolValidityCheckerFactory, SymbolSearchFacet
	{
		public ExtDataKit() { }

		public void Dispose() { }

		#region kit defaults

		/// <summary>
		/// Every instance's KitPrefix property returns this shared value.
		/// </summary>
		public static readonly string KIT_PREFIX = "XD";
		public static readonly string KIT_NAME = "External Data Kit";

		public string KitPrefix
		{
			get
			{
				return KIT_PREFIX;
			}
		}

		#endregion


		public static void Test()
		{
			ExtDataSymbolRepositoryDialog.Test();
		}


		#region kit-specific properties 

		/// <summary>
		/// These properties store nothing on the kit; reads and writes go straight to myTsFacet, so
		/// a setting applies to every time series it produces afterwards.
		/// </summary>
		public bool FixSettleRange
		{
			get { return myTsFacet.FixSettleRange; }
			set { myTsFacet.FixSettleRange = value; }
		}

		public bool GaplessIntraday
		{
			get { return myTsFacet.GaplessIntraday; }
			set { myTsFacet.GaplessIntraday = value; }
		}

		public bool UseCloseOnlyForDailyBars
		{
			get { return myTsFacet.UseCloseOnlyForDailyBars; }
			set { myTsFacet.UseCloseOnlyForDailyBars = value; }
		}

		#endregion 


		#region TimeSeries Facet

		/// <summary>
		/// Created once per kit; every time series member and the three kit-specific properties
		/// share this instance.
		/// </summary>
		private ExtDataTimeSeriesFacet myTsFacet = new ExtDataTimeSeriesFacet();

		public TimeSeriesField[] GetFieldsFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			return myTsFacet.GetFieldsFor(symbol, timeSeriesProperties);
		}

		public TimeSeriesField GetDefaultFieldFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			return myTsFacet.GetDefaultFieldFor(symbol, timeSeriesProperties);
		}

		public TimeSeriesSuite.TimeSeries GetTimeSeriesFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			return myTsFacet.GetTimeSeriesFor(symbol, timeSeriesProperties);
		}

		public SessionTimes GetSessionTimes(SymbolName symbol, int nSession)
		{
			return myTsFacet.GetSessionTimes(symbol, nSession);
		}

		/// <summary>
		/// Always reports true; the setter discards its value, so throttling cannot be switched off
		/// through this property.
		/// </summary>
		public bool ThrottleTimeSeriesUpdates
		{
			get { return true; }
			set { }
		}

		/// <summary>
		/// Fixed at 5 updates per second; assignments have no effect.
		/// </summary>
		public int TimeSeriesUpdatesPerSecond
		{
			get
			{
				return 5;
			}
			set { }
		}

		#endregion



		#region Symbol Info Facet

		private ExtDataSymbolInfoFacet mySiFacet = new ExtDataSymbolInfoFacet();

		public bool IsQuotesOnlySymbol(SymbolName s)
		{
			return mySiFacet.IsQuotesOnlySymbol(s);
		}

		public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s, bool isSnapshot)
		{
			return mySiFacet.GetTimeZoneOffsetFor(s, isSnapshot);
		}

		/// <summary>
		/// Explicit interface implementation: callers holding a SymbolInfoFacet reach the
		/// one-argument overload on mySiFacet, while callers holding ExtDataKit see only the
		/// isSnapshot overload.
		/// </summary>
		TimeZoneOffset SymbolInfoFacet.GetTimeZoneOffsetFor(SymbolName s)
		{
			return mySiFacet.GetTimeZoneOffsetFor(s);
		}

		public LiveFormatDef GetFormatDefFor(SymbolName s, bool isSnapshot)
		{
			return mySiFacet.GetFormatDefFor(s, isSnapshot);
		}

		LiveFormatDef SymbolInfoFacet.GetFormatDefFor(SymbolName s)
		{
			return mySiFacet.GetFormatDefFor(s);
		}



		public ErgonomicName GetErgonomicNameFor(SymbolName s, bool isSnapshot)
		{
			return mySiFacet.GetErgonomicNameFor(s, isSnapshot);
		}

		ErgonomicName SymbolInfoFacet.GetErgonomicNameFor(SymbolName s)
		{
			return mySiFacet.GetErgonomicNameFor(s);
		}

		#endregion

		#region Record Facet
		private ExtDataRecordFacet myRecordFacet = new ExtDataRecordFacet();

		public RecordField[] GetFields()
		{
			return myRecordFacet.GetFields();
		}

		public Record GetRecordFor(SymbolName symbol, bool isSnapshot)
		{
			return myRecordFacet.GetRecordFor(symbol, isSnapshot);
		}

		public Record GetRecordFor(SymbolName symbol)
		{
			return myRecordFacet.GetRecordFor(symbol);
		}

		public Record GetHistoricRecordFor(SymbolName symbol, DateTime forWhen, Aggregation ag, bool exactTime)
		{
			return myRecordFacet.GetHistoricRecordFor(symbol, forWhen, ag, exactTime);
		}

		public bool ThrottleRecordUpdates
		{
			// Like the time series flag, this is always true and ignores assignment.
			get { return true; }
			set { }
		}

		#endregion





		#region Connection Status

		private ExtDataNewsFacet myNewsFacet = new ExtDataNewsFacet();

		public string ConnectionStatusString
		{
			get
			{
				return "";
			}
		}

		public string ConnectionStatusDescription
		{
			get
			{
				return "Connected";
			}
		}

		public EConnectionStatus ConnectionStatus
		{
			get { return EConnectionStatus.Connected; }
		}


		/// <summary>
		/// Backing delegate list for ConnectionStatusChanged; the custom accessors below update it
		/// without a lock.
		/// </summary>
		private ConnectionStatusChangedEvent el;
		public event ConnectionStatusChangedEvent ConnectionStatusChanged
		{
			add
			{
				ConnectionStatusChangedEvent current = el;
				ConnectionStatusChangedEvent previous;
				// Lock-free update: build the combined list from a snapshot and swap it in only if
				// el still equals that snapshot. If two threads add at once, one swap succeeds.
				// The other sees current differ from previous, rebuilds its list on top of the
				// winner's, and retries, so no handler is lost.
				do
				{
					previous = current;
					ConnectionStatusChangedEvent combined = (ConnectionStatusChangedEvent)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref el, combined, previous);
				} while (current != previous);
			}
			remove
			{
				ConnectionStatusChangedEvent current = el;
				ConnectionStatusChangedEvent previous;
				do
				{
					previous = current;
					// Delegate.Remove returns null once the last handler is removed, so el returns
					// to null. Removing a handler that is not subscribed leaves the list
					// unchanged, and the swap succeeds on the first pass.
					ConnectionStatusChangedEvent reduced = (ConnectionStatusChangedEvent)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref el, reduced, previous);
				} while (current != previous);
			}
		}

		#endregion


		#region symbol validation

		public SymbolValidityChecker GetSymbolValidityChecker()
		{
			// Returns the shared singleton, so every caller gets the same checker object.
			return ExtDataSymbolValidityChecker.Instance;
		}

		#endregion

		#region symbol searching 

		public string[] GetAdditionalSearchDesignators()
		{
			return new string[] { ExtDataSymbolSearchControl.SRCH_DESIGNATOR };
		}

		public AdditionalSearch GetAdditionalSearch(string designator)
		{
			// Only the designator advertised by GetAdditionalSearchDesignators produces a control,
			// and each call creates a new one; any other string returns null.
			if (designator == ExtDataSymbolSearchControl.SRCH_DESIGNATOR)
			{
				return new ExtDataSymbolSearchControl();
			}

			return null;
		}

		/// <summary>
		/// Ignores searchType, query and hideSessions and returns a new DummyLiveSearchFor on each
		/// call.
		/// </summary>
		public LiveSymbolSearch GetSymbolSearchFor(char searchType, string query, bool hideSessions)
		{
			return new DummyLiveSearchFor();
		}

		#endregion

	}
}
