using System;
using System.Collections.Generic;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.ReflectionCache;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class MultiKitHandlerTests
	{
		// A data kit as the multi-kit sees it: a prefix, a futures search, symbol infos it has none of
		// yet and a connection state.
		private class TestKit : Kit, FuturesSearchFacet, SymbolSearchFacet, SymbolInfoFacet, IConnectionStatus
		{
			private readonly string myPrefix;
			private EConnectionStatus myStatus = EConnectionStatus.Connected;
			public readonly List<string> Roots = new List<string>();

			public TestKit(string prefix)
			{
				myPrefix = prefix;
			}

			public string KitPrefix
			{
				get { return myPrefix; }
			}

			public void Dispose()
			{
			}

			public LiveFuturesSearch GetFuturesSearchFor(string root)
			{
				Roots.Add(root);
				return null;
			}

			// A search answered at once, as from cached results.
			public LiveSymbolSearch GetSymbolSearchFor(char searchType, string query, bool hideSessions)
			{
				return new FinishedSearch();
			}

			public string[] GetAdditionalSearchDesignators()
			{
				return new string[0];
			}

			public AdditionalSearch GetAdditionalSearch(string designator)
			{
				return null;
			}

			public bool IsQuotesOnlySymbol(SymbolName s) { return false; }
			public LiveFormatDef GetFormatDefFor(SymbolName s) { return null; }
			public LiveFormatDef GetFormatDefFor(SymbolName s, bool isSnapshot) { return null; }
			public ErgonomicName GetErgonomicNameFor(SymbolName s) { return null; }
			public ErgonomicName GetErgonomicNameFor(SymbolName s, bool isSnapshot) { return null; }
			public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s) { return null; }
			public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s, bool isSnapshot) { return null; }

			public EConnectionStatus ConnectionStatus
			{
				get { return myStatus; }
				set
				{
					myStatus = value;
					if (ConnectionStatusChanged != null)
						ConnectionStatusChanged(this, value);
				}
			}

			public string ConnectionStatusString
			{
				get { return myStatus.ToString(); }
			}

			public string ConnectionStatusDescription
			{
				get { return myStatus.ToString(); }
			}

			public event ConnectionStatusChangedEvent ConnectionStatusChanged;
		}

		private class FinishedSearch : RefCountedStatusSource, LiveSymbolSearch
		{
			public SymbolCategory[] Hits { get { return new SymbolCategory[] { new FoundSymbol() }; } }
			public bool ForForex { get { return false; } }
			public bool ByExchange { get { return false; } }
			public bool ByDescription { get { return false; } }
			public void CancelSearch() { }
			protected override void dispose() { }
		}

		// The one symbol a search finds: its category, and the list of that category's symbols.
		private class FoundSymbol : RefCountedStatusSource, SymbolCategory, LiveSymbolList, SearchedSymbol
		{
			public string Kit { get { return ""; } }
			public string Exchange { get { return "NYSE"; } }
			public SymbolType SymbolType { get { return null; } }
			public string Symbol { get { return "IBM"; } }
			public string Forward { get { return ""; } }
			public string Desc { get { return ""; } }
			public string Source { get { return ""; } }
			public bool Match { get { return true; } }
			public bool ExactMatch { get { return true; } }
			public SearchedSymbol[] Hits { get { return new SearchedSymbol[] { this }; } }
			public LiveSymbolList GetSymbols(bool unexpiredOnly) { return this; }
			public LiveForexList GetForexes() { return null; }
			protected override void dispose() { }
		}

		/// <summary>
		/// Stands in for the scan of the assemblies beside the executable: the program's facet
		/// handler classes, cached under the multi-kit creator's name.
		/// </summary>
		private class HandlerScan : IReflectionCacheUser
		{
			public string RCClassName { get { return "MultiKitCreator"; } }

			public RCItemInfo[] RCEnumerate()
			{
				List<RCItemInfo> items = new List<RCItemInfo>();
				foreach (Type type in typeof(MultiKitCreator).Assembly.GetTypes())
					if (type.IsDefined(typeof(MultiFacetHandlerClassAttribute), false))
						items.Add(new RCItemInfo(type));
				return items.ToArray();
			}
		}

		[Fact]
		public void EachFacetCallGoesToTheKitItNamesOrToAllKitsTogether()
		{
			ReflectionCache.Instance.GetRCItems(new HandlerScan());
			TestKit fs = new TestKit("FS");
			TestKit es = new TestKit("ES");
			object multiKit = MultiKitCreator.Create(new Kit[] { fs, es });

			// A prefix picks the kit and is stripped, whatever its case; a root with a dash or an
			// equals sign belongs to ES; any other root goes to the first kit.
			FuturesSearchFacet search = (FuturesSearchFacet)multiKit;
			search.GetFuturesSearchFor("ES@CL");
			search.GetFuturesSearchFor("fs@NG");
			search.GetFuturesSearchFor("GC-1");
			search.GetFuturesSearchFor("HO");
			Assert.Equal(new string[] { "NG", "HO" }, fs.Roots.ToArray());
			Assert.Equal(new string[] { "CL", "GC-1" }, es.Roots.ToArray());

			IKitCollection collection = (IKitCollection)multiKit;
			Assert.Equal(new string[] { "FS", "ES" }, collection.KitIDs);
			Assert.Same(es, collection.KitByID("ES"));
			Assert.False(collection.Contains("XD"));

			// The connection state is that of all kits together.
			IConnectionStatus status = (IConnectionStatus)multiKit;
			EConnectionStatus reported = EConnectionStatus.NotConnected;
			status.ConnectionStatusChanged += delegate(IConnectionStatus source, EConnectionStatus s) { reported = s; };
			Assert.Equal(EConnectionStatus.Connected, status.ConnectionStatus);
			es.ConnectionStatus = EConnectionStatus.Connecting;
			Assert.Equal(EConnectionStatus.PartiallyConnected, status.ConnectionStatus);
			Assert.Equal(EConnectionStatus.PartiallyConnected, reported);
			es.ConnectionStatus = EConnectionStatus.NotConnected;
			Assert.Equal(EConnectionStatus.PartiallyConnected, status.ConnectionStatus);
			fs.ConnectionStatus = EConnectionStatus.NotConnected;
			Assert.Equal(EConnectionStatus.NotConnected, status.ConnectionStatus);
			es.ConnectionStatus = EConnectionStatus.Error;
			Assert.Equal(EConnectionStatus.Error, status.ConnectionStatus);

			// The format of a symbol that no kit has claimed yet is live unless asked for as a snapshot.
			MessageQueuePoster.Init();
			LiveFormatDef format = ((SymbolInfoFacet)multiKit).GetFormatDefFor(new SymbolName("XYZ"));
			Assert.False(format.IsSnapshot);
			format.DecrementRefCount();

			// A proxy type is emitted once for its interfaces, also where one inherits another.
			Type[] container = new Type[] { typeof(DomObjectContainer) };
			Assert.Same(DynamicProxy.Create(null, container).GetType(), DynamicProxy.Create(null, container).GetType());
		}

		[Fact]
		public void ASearchOfAllKitsWhoseSearchesFinishedAtOnceIsMerged()
		{
			ReflectionCache.Instance.GetRCItems(new HandlerScan());
			object multiKit = MultiKitCreator.Create(new Kit[] { new TestKit("FS"), new TestKit("ES") });

			LiveSymbolSearch search = ((SymbolSearchFacet)multiKit).GetSymbolSearchFor('S', "IBM", false);
			Assert.Equal(StatusCode.Ok, search.StatusCode);
			// Each kit's symbol is tagged with that kit's prefix, so a chosen one goes back to its kit.
			Assert.Equal("FS@IBM", search.Hits[0].GetSymbols(true).Hits[0].Symbol);
			Assert.Equal("ES@IBM", search.Hits[1].GetSymbols(true).Hits[0].Symbol);
		}
	}
}
