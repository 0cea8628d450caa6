using System.Drawing;

namespace AvalancheResources
{
	/// <summary>
	/// Class provides icons from embedded resources.
	/// </summary>
	public class AvalancheIcons
	{
		/// <summary>
		/// Caching icons from embedded resources.
		/// It means that icon will be loaded once from resources and then use this instance.
		/// </summary>
		public class PlugInIcons
		{
			/// <summary>
			/// The colour is passed to every holder below only because the constructor requires
			/// one; for an icon its value does not matter, so a change here has no visible effect.
			/// </summary>
			private static Color ourTransparentColor = Color.FromArgb(0,0,255); // any object of proper type can be chosen as it does not matter for an icon
			/// <summary>
			/// Holders are built once when the class is first touched, so every getter returns the
			/// same cached instance rather than reloading the resource.
			/// </summary>
			private static IconHolder ourChart = new IconHolder("NewPlugInIcons.charts.bmp", ourTransparentColor);
			private static IconHolder ourForwardCurves = new IconHolder("NewPlugInIcons.forward_curves.bmp", ourTransparentColor);
			private static IconHolder ourHistoricDataTable = new IconHolder("NewPlugInIcons.data_table.bmp", ourTransparentColor);
			private static IconHolder ourNews = new IconHolder("NewPlugInIcons.news.bmp", ourTransparentColor);
			private static IconHolder ourQuotes = new IconHolder("NewPlugInIcons.quotes.bmp", ourTransparentColor);
			private static IconHolder ourTimeAndSales = new IconHolder("NewPlugInIcons.time_and_sales.bmp", ourTransparentColor);
			private static IconHolder ourWebBrowser = new IconHolder("NewPlugInIcons.browser.bmp", ourTransparentColor);
			private static IconHolder ourCashGrainBrowser = new IconHolder("NewPlugInIcons.wheat_ico.bmp", ourTransparentColor);
			private static IconHolder ourAlerts = new IconHolder("NewPlugInIcons.alert.bmp", ourTransparentColor);
			private static IconHolder ourFlashQuotes = new IconHolder("NewPlugInIcons.flash_quotes.bmp", ourTransparentColor);
			private static IconHolder ourSymbolSearch = new IconHolder("NewPlugInIcons.search_generic.bmp", ourTransparentColor);
			private static IconHolder ourPrint = new IconHolder("NewPlugInIcons.print_generic.bmp", ourTransparentColor);
			private static IconHolder ourWeatherMap = new IconHolder("NewPlugInIcons.weather.bmp", ourTransparentColor);
			private static IconHolder ourOption = new IconHolder("NewPlugInIcons.option.bmp", ourTransparentColor);
			/// <summary>
			/// Resource names are paths inside the assembly; a misspelt or renamed path fails only
			/// when the holder loads, not at build time.
			/// </summary>
			private static IconHolder ourFootprint = new IconHolder("PNGs.FootprintIcon.png", ourTransparentColor);
			private static IconHolder ourMarketProfile = new IconHolder("PNGs.MarketProfileIcon.png", ourTransparentColor);
			private static IconHolder ourDataExport = new IconHolder("NewPlugInIcons.data_export.bmp", ourTransparentColor);
			private static IconHolder ourFixedPages = new IconHolder("NewPlugInIcons.fixed_pages.bmp", ourTransparentColor);
			private static IconHolder ourMarketDepth = new IconHolder("NewPlugInIcons.market_depth.bmp", ourTransparentColor);
			private static IconHolder ourRss = new IconHolder("NewPlugInIcons.rss.bmp", ourTransparentColor);
			private static IconHolder ourTradingQUAREVIA = new IconHolder("NewPlugInIcons.trading_quarevia.bmp", ourTransparentColor);

			/// <summary>
			/// Get chart plug-in icon
			/// </summary>
			public static Icon Chart
			{
				// Each getter hands out the shared icon instance, so callers should not dispose it
				// or every later caller receives a disposed icon.
				get { return ourChart.SmallIcon; }
			}

			/// <summary>
			/// Get forward curve plug-in icon
			/// </summary>
			public static Icon ForwardCurves
			{
				get { return ourForwardCurves.SmallIcon; }
			}

			/// <summary>
			/// Get flash quotes plug-in icon
			/// </summary>
			public static Icon FlashQuotes
			{
				get { return ourFlashQuotes.SmallIcon; }
			}

			/// <summary>
			/// Get historic data table plug-in icon
			/// </summary>
			public static Icon HistoricDataTable
			{
				get { return ourHistoricDataTable.SmallIcon; }
			}

			/// <summary>
			/// Get news plug-in icon
			/// </summary>
			public static Icon News
			{
				get { return ourNews.SmallIcon; }
			}

			/// <summary>
			/// Get quotes plug-in icon
			/// </summary>
			public static Icon Quotes
			{
				get { return ourQuotes.SmallIcon; }
			}

			/// <summary>
			/// Get time and sales table plug-in icon
			/// </summary>
			public static Icon TimeAndSales
			{
				get { return ourTimeAndSales.SmallIcon; }
			}

			/// <summary>
			/// Get web browser plug-in icon
			/// </summary>
			public static Icon WebBrowser
			{
				get { return ourWebBrowser.SmallIcon; }
			}

			/// <summary>
			/// Get cash grain browser plug-in icon
			/// </summary>
			public static Icon CashGrainBrowser
			{
                get { return ourCashGrainBrowser.SmallIcon; }
			}

			/// <summary>
			/// Get alerts plug-in icon
			/// </summary>
			public static Icon Alerts
			{
				get { return ourAlerts.SmallIcon; }
			}

			/// <summary>
			/// Get symbol search plug-in icon
			/// </summary>
			public static Icon SymbolSearch
			{
				get { return ourSymbolSearch.SmallIcon; }
			}

			/// <summary>
			/// Get the PrintServices plug-in icon
			/// </summary>
            public static Icon Print
            {
                get { return ourPrint.SmallIcon; }
            }

			/// <summary>
			/// Get weather map icon
			/// </summary>
			public static Icon WeatherMap
			{
				get { return ourWeatherMap.SmallIcon; }
			}

            /// <summary>
            /// Get option icon
            /// </summary>
            public static Icon Option
            {
                get { return ourOption.SmallIcon; }
            }

			/// <summary>
			/// Get the default icon
			/// </summary>
			public static Icon Default
			{
				// The default comes from SystemIcons rather than an embedded resource, so it needs
				// no holder and cannot fail to load.
				get { return SystemIcons.Question; /* default icon */ }
			}

			/// <summary>
			/// Get the footprint icon
			/// </summary>
			public static Icon Footprint
			{
				get { return ourFootprint.SmallIcon; }
			}

			/// <summary>
			/// Get the market profile icon
			/// </summary>
			public static Icon MarketProfile
			{
				get { return ourMarketProfile.SmallIcon; }
			}

			/// <summary>
			/// Get data export icon
			/// </summary>
			public static Icon DataExport
			{
				get { return ourDataExport.SmallIcon; }
			}

			/// <summary>
			/// Get fixed pages icon
			/// </summary>
			public static Icon FixedPages
			{
				get { return ourFixedPages.SmallIcon; }
			}

			/// <summary>
			/// Get market depth plug-in icon
			/// </summary>
			public static Icon MarketDepth
			{
				get { return ourMarketDepth.SmallIcon; }
			}

			/// <summary>
			/// Get rss plugin icon
			/// </summary>
			public static Icon Rss
			{
				get { return ourRss.SmallIcon; }
			}

			/// <summary>
			/// Gets the QUAREVIA trading icon
			/// </summary>
			public static Icon TradingQUAREVIA
			{
				get { return ourTradingQUAREVIA.SmallIcon; }
			}
		}	
	}
}
