// Stand-in for the "ES" data kit. The real ESignalKit (ESignalKit.cs beside this file) is decompiled
// C++/CLI that drives a native feed engine, which can't be had here, so it stays out of the build (see
// README). This stand-in lets start-up create the kit when KitConfig.xml asks for "ES": it never
// connects and serves no data.
using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility.NetworkProxies;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	/// <summary>
	/// The "ES" kit without its native engine: its connection status stays NotConnected and every
	/// record it hands out reads as an error with only its symbol; symbols get their own name, two
	/// decimals and no time-zone offset. Start-up needs the record and symbol-info facets.
	/// </summary>
	public class ESignalKit : Kit, IConnectionStatus, RecordFacet, SymbolInfoFacet
	{
		private bool myThrottleRecordUpdates;

		public ESignalKit(string username, string password, NetworkProxyHandler proxy, EnterpriseServerParameters esparams)
		{
		}

		public virtual string KitPrefix
		{
			get { return "ES"; }
		}

		public virtual EConnectionStatus ConnectionStatus
		{
			get { return EConnectionStatus.NotConnected; }
		}

		public virtual string ConnectionStatusString
		{
			get { return "Not connected"; }
		}

		public virtual string ConnectionStatusDescription
		{
			get { return "The native feed engine of this kit is not available."; }
		}

		public event ConnectionStatusChangedEvent ConnectionStatusChanged
		{
			add { }
			remove { }
		}

		public virtual void Dispose()
		{
		}

		public Record GetRecordFor(SymbolName symbol)
		{
			return new NullRecord(symbol.ToString(), StatusCode.Error);
		}

		public Record GetRecordFor(SymbolName symbol, bool isSnapshot)
		{
			return GetRecordFor(symbol);
		}

		public bool ThrottleRecordUpdates
		{
			get { return myThrottleRecordUpdates; }
			set { myThrottleRecordUpdates = value; }
		}

		public Record GetHistoricRecordFor(SymbolName symbol, DateTime forWhen, Aggregation ag, bool exactTime)
		{
			return GetRecordFor(symbol);
		}

		public RecordField[] GetFields()
		{
			return new RecordField[] { StandardRecordFields.SYMBOL };
		}

		public bool IsQuotesOnlySymbol(SymbolName s)
		{
			return false;
		}

		public LiveFormatDef GetFormatDefFor(SymbolName s)
		{
			return new NullLiveFormatDef();
		}

		public LiveFormatDef GetFormatDefFor(SymbolName s, bool isSnapshot)
		{
			return new NullLiveFormatDef();
		}

		public ErgonomicName GetErgonomicNameFor(SymbolName s)
		{
			return new ESignalDummyErgonomicName(s.ToString());
		}

		public ErgonomicName GetErgonomicNameFor(SymbolName s, bool isSnapshot)
		{
			return new ESignalDummyErgonomicName(s.ToString());
		}

		public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s)
		{
			return new NullTimeZoneOffset();
		}

		public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s, bool isSnapshot)
		{
			return new NullTimeZoneOffset();
		}

		/// <summary>
		/// The stand-in hands out no news bodies, so it has none to forget.
		/// </summary>
		internal void NewsBodyRemoved(ESignalNewsBody body)
		{
		}

		/// <summary>
		/// The stand-in keeps no exchange time-zone offsets, so there is no entry to remove.
		/// </summary>
		public void RemoveExchangeTimeZoneOffset(string exchangeName)
		{
		}
	}
}
