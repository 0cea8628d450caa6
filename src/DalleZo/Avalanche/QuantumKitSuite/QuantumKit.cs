/*
 * Adapts one live market-data server connection to many facet interfaces: records, time series,
 * news, searches, chains, weather maps, VWAP and market depth. Settings come from constructor
 * arguments or DirectoryParameters.xml, and assigning KitParameters is what opens a
 * ServerConnection. The nested listener reacts to connect, activity, termination and failure: it
 * clears the update handler map, notifies trackers and news objects, and reconnects unless the
 * disconnect was deliberate, caused by bad credentials or caused by another login. Per-symbol
 * SymbolTracker objects and news collections are shared state, and the Dispatch methods route
 * incoming updates to them. A one-second timer sends a heartbeat after 15 quiet seconds and forces
 * a reconnect after 30.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.WeatherMapSuite;
using DalleZo.Avalanche.QuantumKitSuite.PerformanceTest;
using AvalancheResources;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

using RegisteredNamespace = DalleZo.Avalanche.QuantumKitSuite;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// An Avalanche live data kit.
	/// </summary>
	public class QuantumKit: RecordFacet,
		SymbolInfoFacet,
		TimeSeriesFacet,
        RandomAccessTimeSeriesFacet,
        NewsFacet,
		SymbolSearchFacet,
		InstrumentSearchFacet,
		FuturesSearchFacet,
        EnablementInfoSearchFacet,
		OptionChainSearchFacet,
		Kit,
		IDisposable,
		KitParametersFacet,
		IConnectionStatus,
		IConnectionStatistics,
		IWeatherMapFacet,
        TimeSeriesSnapshotFacet,
		DalleZo.Utility.SymbolValidityCheckerFactory,
		SymbolContainmentFacet,
		DalleZo.Avalanche.VWAPCalc.VWAPCalcFacet,
		DalleZo.Avalanche.MarketDepth.MarketDepthFacet,
		IFuturesChainFacet,
		IOptionChainFacet
	{
		#region Construction and destruction.

        /// <summary>
        /// This ergonomic name is used in ServerConfigurations.xml
        /// </summary>
        public const string ERGONOMIC_KIT_NAME = "DalleZo";

		/// <summary>
		/// DateTime ticks are 100 nanoseconds, so one second is 10,000,000 ticks and one minute is
		/// 60 times that, 600,000,000.
		/// </summary>
		public const long TICKS_PER_SECOND = 10000000;
		public const long TICKS_PER_MINUTE = 600000000;
		public const int MILLISECONDS_PER_SECOND = 1000;
		/// <summary>
		/// OnHeartbeatTick sends a heartbeat once the server has been silent for more than this
		/// many seconds.
		/// </summary>
		public const int HEARTBEAT_PERIOD_SECONDS = 15;
		/// <summary>
		/// OnHeartbeatTick waits at least this long after one heartbeat before sending another. It
		/// equals the period, so a silent server gets at most one pulse every 15 seconds.
		/// </summary>
		public const int HEARTBEAT_ANSWER_SECONDS = HEARTBEAT_PERIOD_SECONDS;

		/// <summary>
		/// A Windows Forms timer, so its Tick runs on the thread that pumps the message loop. It is
		/// created in CreateHeartbeatTimer and torn down in Dispose.
		/// </summary>
		private Timer myHeartbeatTimer;
		///<summary>The opposite of destructors.</summary>
        public QuantumKit(KitParameters par, DalleZo.Utility.NetworkProxies.NetworkProxyHandler networkProxy) :
            this((ServiceParameters)par, networkProxy)
		{}
        /// <summary>
        /// The explicit cast throws InvalidCastException if the argument is not a
        /// ServiceParameters. The delegated constructor then uses only its Username and Password.
        /// </summary>
        public QuantumKit(KitParameters par)
            : this((ServiceParameters)par)
        { }
        /// <summary>
        /// Only the username and password are taken from par here. The server address comes from
        /// the "quantum" section of DirectoryParameters.xml in the main constructor.
        /// </summary>
        public QuantumKit(ServiceParameters par, DalleZo.Utility.NetworkProxies.NetworkProxyHandler networkProxy) :
			this(par.Username, par.Password, networkProxy)
		{}
        /// <summary>
        /// Same as the overload above, but without a network proxy.
        /// </summary>
        public QuantumKit(ServiceParameters par) :
			this(par.Username, par.Password)
		{}

		/// <summary>
		/// Address, port and credentials of the current main connection. They are written only by
		/// the KitParameters setter (and the main constructor for the credentials), and each new
		/// ServerConnection is built from them.
		/// </summary>
		private string myAddress;
		private int myPort;
		private string myUsername;
		private string myPassword;

		/// <summary>
		/// Supplies the "quantum", "symsearch", "flash", "rights", "options" and "exactsymbols"
		/// sections that the constructors and the KitParameters setter read.
		/// </summary>
		private QuantumParametersConfigReader myConfigReader;

		/// <summary>
		/// Endpoints for the secondary services. Each is stored through its property setter, which
		/// fills in missing credentials.
		/// </summary>
		private ServiceParameters mySymbolSearchParameters;
		private ServiceParameters myFlashSearchParameters;
		private ServiceParameters myUserRightsParameters;
		private ServiceParameters myOptionChainSearchParameters;
        private ServiceParameters myExactSymbolsParameters;

        /// <summary>
        /// Created lazily by GetNewsServerInfo and GetNewsBodyFor, so either can still be null when
        /// a connection event arrives; the listener checks for this.
        /// </summary>
        private QuantumNewsInfo myNewsInfo;
		private QuantumNewsBodyProvider myNewsBodyProvider;

        /// <summary>
        /// May be null, because several constructors pass null. It is handed unchanged to every
        /// ServerConnection this kit creates.
        /// </summary>
        private DalleZo.Utility.NetworkProxies.NetworkProxyHandler myNetworkProxy;

		/// <summary>
		/// This does not need to be a reference. Still, it is handy for debugging to see it as one.
		/// </summary>
		private ServerConnection myServerConnection;
		
		/// <summary>
		/// The return value of ReadParameters is ignored here. The explicit server arguments go
		/// straight into KitParameters, whose setter connects, and only then do the timer and
		/// weather maps start.
		/// </summary>
		public QuantumKit(string serverAddress, int serverPort, string username, string password)
		{
			myConfigReader = new QuantumParametersConfigReader("DirectoryParameters.xml");
			myConfigReader.ReadParameters();
			// Done before connection.
			KitParameters = new ServiceParameters(serverAddress, serverPort, username, password);
			CreateHeartbeatTimer();
			initWeatherMaps();
		}

        /// <summary>
        /// KitParameters is assigned first because its setter may overwrite the secondary
        /// parameters from the config sections. Setting them explicitly afterwards makes these
        /// arguments the values that stay.
        /// </summary>
        public QuantumKit(string username, string password, string quantumServerAddress, int quantumServerPort, string symbolSearchServerAddress, int symbolSearchServerPort, string flashSearchServerAddress, int flashSearchServerPort, string userRightsServerAddress, int userRightsServerPort, string optionChainSearchServerAddress, int optionChainSearchServerPort, DalleZo.Utility.NetworkProxies.NetworkProxyHandler networkProxy)
		{
			myConfigReader = new QuantumParametersConfigReader("DirectoryParameters.xml");
            myNetworkProxy = networkProxy;

            KitParameters = new ServiceParameters(quantumServerAddress, quantumServerPort, username, password); 

            SymbolSearchParameters = new ServiceParameters(symbolSearchServerAddress, symbolSearchServerPort,username, password);

            FlashSearchParameters = new ServiceParameters(flashSearchServerAddress, flashSearchServerPort, username, password);

            UserRightsParameters = new ServiceParameters(userRightsServerAddress, userRightsServerPort, username, password);

            OptionChainSearchParameters = new ServiceParameters(optionChainSearchServerAddress, optionChainSearchServerPort, username, password);

			CreateHeartbeatTimer();
			initWeatherMaps();
		}

		/// <summary>
		/// Uses a plain SimpleRouteMap, no weather-map URL and no proxy.
		/// </summary>
		public QuantumKit(string username, string password)
            : this(username, password, new SimpleRouteMap(), null, null)
		{}

		public QuantumKit(string username, string password, DalleZo.Utility.NetworkProxies.NetworkProxyHandler networkProxy)
			:this(username, password, new SimpleRouteMap(), null, networkProxy)
		{}

		/// <summary>
		/// The main constructor. The server endpoint comes from the "quantum" section of
		/// DirectoryParameters.xml, not from the arguments.
		/// </summary>
		public QuantumKit(string username, string password, RouteMap routeMap, string wmInfoUrl, DalleZo.Utility.NetworkProxies.NetworkProxyHandler networkProxy)
		{
			
			// username, password and routeMap must all be non-null; networkProxy and wmInfoUrl may
			// be null.
			Param.NotNull(username, password, routeMap);
			myUsername = username;
			myPassword = password;
			myRouteMap = routeMap;
		    myNetworkProxy = networkProxy;

		    myConfigReader = new QuantumParametersConfigReader("DirectoryParameters.xml");

			// On an unreadable config the user sees a message box and the kit gets placeholder
			// parameters. The early return skips the heartbeat timer and weather-map setup, so
			// this kit never runs its inactivity check.
			if(!myConfigReader.ReadParameters())
			{
				MessageBox.Show(null, "Invalid configuration file DirectoryParameters.xml", AvalancheResources.CompanyInfo.FullProductName);
				KitParameters = new ServiceParameters("<invalid>", 80, "", "");
				return;
			}

			// If the "quantum" section is missing, KitParameters is never assigned here and no
			// connection is started.
			ServiceParameters par = myConfigReader.GetParameters("quantum");

			if(par != null)
			{
				// Done before connection.
				KitParameters = par;
			}

			CreateHeartbeatTimer();
			initWeatherMaps(wmInfoUrl);
		}

		/// <summary>
		/// A constant prefix identifying this kit. It does not depend on configuration.
		/// </summary>
		public string KitPrefix { get { return "FS"; } }

		/// <summary>
		/// Initialised with a SimpleRouteMap so a map exists before a constructor replaces it.
		/// </summary>
		private RouteMap myRouteMap = new SimpleRouteMap();
        public RouteMap RouteMap
        {
            get
            {
                return myRouteMap;
            }

            // Search, chain and weather-map objects created later take the route map current at
            // their creation. An existing connection is rebuilt at once so it uses the new map.
            set
            {
                Param.NotNull(value);
                
				myRouteMap = value;
                
				if(myServerConnection != null)
				{
					DisconnectAndReconnect();
				}
            }
        }

		/// <summary>
		/// Ticks every 1000 ms; the inactivity and heartbeat thresholds are checked in
		/// OnHeartbeatTick.
		/// </summary>
		private void CreateHeartbeatTimer()
		{
			myHeartbeatTimer = new Timer();
			myHeartbeatTimer.Interval = MILLISECONDS_PER_SECOND;
			myHeartbeatTimer.Tick += new EventHandler(OnHeartbeatTick);
			myHeartbeatTimer.Start();
		}
		
		/// <summary>
		/// Drops the current connection with Disconnect(true) and builds a fresh one. The listener
		/// is created once and shared by every later connection; each of its callbacks ignores
		/// events from connections that are no longer current.
		/// </summary>
		private void DisconnectAndReconnect()
		{
			if(myServerConnection != null)
			{
				myServerConnection.Disconnect(true);
			}

			if(myServerConnectionListener == null)
			{
				myServerConnectionListener = new MyServerConnectionListener(this);
			}

			// With an empty username no new connection is built, and the status is not changed to
			// Connecting.
			if(myUsername != "")
			{
				myServerConnection =  new ServerConnection(this, myAddress, myPort, myUsername, myPassword, myServerConnectionListener, myRouteMap, myNetworkProxy);
                // The status goes to Connecting as soon as the connection object exists. The
                // listener later moves it to Connected or to one of the NotConnected states.
                SetConnectionStatus(EConnectionStatus.Connecting, "Connecting");
			}
		}
		#endregion

		#region KitParametersFacet members.

			public KitParameters KitParameters
			{
				get
				{
					// Returns a new object on each call, so changes to it affect the kit only when
					// assigned back through the setter.
					return CreateKitParameters();
				}

				set
				{
					Param.NotNull(value);
					// A SimpleKitParameters that is not a ServiceParameters is combined with the
					// current address and port. Only its credentials are new, so for example a new
					// password keeps the existing server.
					ServiceParameters par = value as ServiceParameters;
					SimpleKitParameters simplePar = value as SimpleKitParameters;
					if (par == null)
					{                                                                                                       
						par = new ServiceParameters(myAddress, myPort, simplePar.Username, simplePar.Password);
					}
					// A reconnect happens only when the address, port or credentials differ, or
					// when there is no live connection. Assigning identical values to a connected
					// kit does nothing.
					if(myAddress != par.ServerAddress ||
						myPort != par.ServerPort ||
						myUsername != par.Username ||
						myPassword != par.Password ||
						myServerConnection == null ||
						!myServerConnection.IsConnected())
					{
						myAddress = par.ServerAddress;
						myPort = par.ServerPort;
						// A null username or password in the new parameters keeps the previous
						// value instead of clearing it.
						if(par.Username != null)
						{
							myUsername = par.Username;
						}

						if(par.Password != null)
						{
							myPassword = par.Password;
						}

						// Reconnection comes before the secondary parameters are reloaded, and
						// those property setters fill missing credentials from
						// myUsername/myPassword, which are already updated at this point.
						DisconnectAndReconnect();

						// Overwrite these too.
						ServiceParameters symParam = myConfigReader.GetParameters("symsearch");

						if(symParam != null)
						{
							SymbolSearchParameters = symParam;
						}

						symParam = myConfigReader.GetParameters("flash");

						if(symParam != null)
						{
							FlashSearchParameters = symParam;
						}

						symParam = myConfigReader.GetParameters("rights");

						if(symParam != null)
						{
							UserRightsParameters = symParam;
						}

						symParam = myConfigReader.GetParameters("options");

						if(symParam != null)
						{
							OptionChainSearchParameters = symParam;
						}

                        symParam = myConfigReader.GetParameters("exactsymbols");

						if(symParam != null)
						{
                            ExactSymbolsParameters = symParam;
						}
					}
				}
			}

		/// <summary>
		/// You can get a default parameters from the kit to get the server and username,
		/// then modify it and set it on the kit.
		/// If you attempt to set a ServiceParameters whose address, port or user name
		/// are undefined, the values from the kit's main server parameters are used instead.
		/// </summary>
			public ServiceParameters SymbolSearchParameters
			{
				get
				{
					return mySymbolSearchParameters;
				}

				set
				{
					Param.NotNull(value);
					// The clone, not the caller's object, is filled in and stored. Missing
					// credentials take the kit's values at this moment, so a later change of the
					// main login does not reach the stored object.
					ServiceParameters par = (ServiceParameters)value.Clone();
					if(par.Username == null)
					{
						par.Username = myUsername;
					}
					if(par.Password == null)
					{
						par.Password = myPassword;
					}
					mySymbolSearchParameters = par;
				}
			}
		
		/// <summary>
		/// You can get a default parameters from the kit to get the server and username,
		/// then modify it and set it on the kit.
		/// If you attempt to set a ServiceParameters whose address, port or user name
		/// are undefined, the values from the kit's main server parameters are used instead.
		/// </summary>
			public ServiceParameters FlashSearchParameters
			{
				get
				{
					return myFlashSearchParameters;
				}

				set
				{
					Param.NotNull(value);
					// Same fill-in as SymbolSearchParameters: null Username and Password are taken
					// from the main login when assigned.
					ServiceParameters par = (ServiceParameters)value.Clone();
					if(par.Username == null)
					{
						par.Username = myUsername;
					}
					if(par.Password == null)
					{
						par.Password = myPassword;
					}
					myFlashSearchParameters = par;
				}
			}

		/// <summary>
		/// You can get a default parameters from the kit to get the server and username,
		/// then modify it and set it on the kit.
		/// If you attempt to set a ServiceParameters whose address, port or user name
		/// are undefined, the values from the kit's main server parameters are used instead.
		/// </summary>
			public ServiceParameters UserRightsParameters
			{
				get
				{
					return myUserRightsParameters;
				}

				set
				{
					Param.NotNull(value);
					// Same fill-in as SymbolSearchParameters: null Username and Password are taken
					// from the main login when assigned.
					ServiceParameters par = (ServiceParameters)value.Clone();
					if(par.Username == null)
					{
						par.Username = myUsername;
					}
					if(par.Password == null)
					{
						par.Password = myPassword;
					}
					myUserRightsParameters = par;
				}
			}

		/// <summary>
		/// You can get a default parameters from the kit to get the server and username,
		/// then modify it and set it on the kit.
		/// If you attempt to set a ServiceParameters whose address, port or user name
		/// are undefined, the values from the kit's main server parameters are used instead.
		/// </summary>
		public ServiceParameters OptionChainSearchParameters
		{
			get
			{
				return myOptionChainSearchParameters;
			}

			set
			{
				Param.NotNull(value);
				// Same fill-in as SymbolSearchParameters: null Username and Password are taken
				// from the main login when assigned.
				ServiceParameters par = (ServiceParameters)value.Clone();
				if(par.Username == null)
				{
					par.Username = myUsername;
				}
				if(par.Password == null)
				{
					par.Password = myPassword;
				}
				myOptionChainSearchParameters = par;
			}
		}

        /// <summary>
        /// Set from the "exactsymbols" config section by the KitParameters setter. Assignment fills
        /// in null credentials like the other service parameters.
        /// </summary>
        public ServiceParameters ExactSymbolsParameters
        {
			get
			{
                return myExactSymbolsParameters;
			}

			set
			{
				Param.NotNull(value);
                ServiceParameters par = (ServiceParameters)value.Clone();
				if(par.Username == null)
				{
					par.Username = myUsername;
				}
				if(par.Password == null)
				{
					par.Password = myPassword;
				}
                myExactSymbolsParameters = par;
			}
        }

			/// <summary>
			/// Builds the object returned by the KitParameters getter from the four current
			/// connection fields.
			/// </summary>
			private ServiceParameters CreateKitParameters()
			{
				return new ServiceParameters(myAddress, myPort, myUsername, myPassword);
			}

		public string Username { get { return myUsername; } }
		public string Password { get { return myPassword; } }

		public KitParametersEditor GetEditor(KitParameters kitParameters)
		{
			// Only ServiceParameters can be edited. The editor object acts as both the view and
			// the controller passed to KitParametersEditor.
			Param.Check(kitParameters is ServiceParameters);
			SimpleKitPropertiesEditor editor = new SimpleKitPropertiesEditor(kitParameters as ServiceParameters);
			return new KitParametersEditor(kitParameters, editor, editor, new BoolFunction(editor.IsContentValid), new VoidFunction(editor.ApplyChanges));
		}

		public KitParametersTester GetParametersTester()
		{
			return new QuantumKitParametersTester();
		}

		#endregion

		#region Support for interface members.

		/// <summary>
		/// Callers can marshal work to the thread that owns the message queue, which is the thread
		/// the Param.Check calls in this class require.
		/// </summary>
		public ISynchronizeInvoke SynchronizingObject
		{
			get
			{
				return MessageQueuePoster.SynchronizingObject;
			}
		}

		public string GetServerAddress()
		{
			// Each of these getters asserts that it runs on the message-queue posting thread.
			Param.Check(MessageQueuePoster.IsPostingThread);
			return myAddress;
		}

		public int GetServerPort()
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			return myPort;
		}

		public string GetUsername()
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			return myUsername;
		}

		public string GetPassword()
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			return myPassword;
		}

		public bool IsConnected()
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			// True only when a connection object exists and reports itself connected; a connection
			// still connecting counts as not connected.
			return myServerConnection != null && myServerConnection.IsConnected();
		}

		internal ServerConnection GetServerConnection()
		{
			return myServerConnection;
		}

		private static SymbolName ToUpper(SymbolName s)
		{
			return new SymbolName(s.ToString().ToUpper());
		}

		private static SymbolName Decode(SymbolName s)
		{
			return new SymbolName(s.Decoded);
		}

		#endregion

		#region RecordFacet members.

			public Record GetRecordFor(SymbolName symbol)
			{
				return GetRecordFor(symbol, false);
			}

			public Record GetRecordFor(SymbolName symbol, bool isSnapshot)
			{
				// Performance-test symbols are answered first, before the thread check, and never
				// create a tracker.
				Record tuple = PerformanceTestInstrumentSet.Instance.GetRecordFor(symbol);
				if(tuple != null)
				{
					return tuple;
				}

				Param.Check(MessageQueuePoster.IsPostingThread);
				// Other symbols share one SymbolTracker per normalized name; GetTrackerFor creates
				// it on first use.
				SymbolTracker tracker = GetTrackerFor(symbol);
				tuple = tracker.GetTuple();
				return tuple;
			}

            public Record GetHistoricRecordFor(SymbolName symbol, DateTime forWhen, Aggregation ag, bool exactTime)
            {
                // Answers with the current live record. The time, aggregation and exactTime
                // arguments are not consulted.
                return GetRecordFor(symbol);
            }

			public RecordField[] GetFields()
			{
				Param.Check(MessageQueuePoster.IsPostingThread);
				return MdsRecordFields.AsArray();
			}

			/// <summary>
			/// Stored only. The getter and setter just read and write this flag.
			/// </summary>
			private bool myThrottleRecordUpdates = true;

			public bool ThrottleRecordUpdates
			{
				get
				{
					return myThrottleRecordUpdates;
				}

				set
				{
					myThrottleRecordUpdates = value;
				}
			}
		#endregion

		#region TimeSeriesFacet members.
			
			public TimeSeries GetTimeSeriesFor(SymbolName symbol, TimeSeriesProperties chartProperties)
			{
				Param.Check(MessageQueuePoster.IsPostingThread);
				// The proxy is given the four-argument GetTimeSeriesFor as its data source, so
				// each aggregation it needs is served by a tracker series.
				return new TimeSeriesPropertiesAwareTimeSeriesProxy(symbol, new AggregationSpecificDataSource(GetTimeSeriesFor), chartProperties);			
			}

			/// <summary>
			/// To ease writing code with a time based data source. With some kits, these settings may not even make sense.
			/// The setting always gets read only once, when a time series is opened.
			/// </summary>
			private bool myThrottleTimeSeriesUpdates = true;

			/// <summary>
			/// To ease writing code with a time based data source.
			/// </summary>
			public bool ThrottleTimeSeriesUpdates
			{
				get
				{
					return myThrottleTimeSeriesUpdates;
				}

				set
				{
					myThrottleTimeSeriesUpdates = value;
				}
			}

			/// <summary>
			/// Stored only; the default is four updates per second.
			/// </summary>
			private int myTimeSeriesUpdatesPerSecond = 4;

			/// <summary>
			/// To ease writing code with a time based data source.
			/// </summary>
			public int TimeSeriesUpdatesPerSecond
			{
				get
				{
					return myTimeSeriesUpdatesPerSecond;
				}

				set
				{
					myTimeSeriesUpdatesPerSecond = value;
				}
			}

            public RandomAccessTimeSeries GetRandomAccessTimeSeriesTail(SymbolName symbol, Aggregation aggregation, int numBars, RandomAccessTimeSeriesListener listener)
            {
                Param.Check(MessageQueuePoster.IsPostingThread);
                SymbolTracker tracker = GetTrackerFor(symbol);
                // The series is then wrapped in a fixed-length tail of numBars bars that reports
                // changes to listener.
                QuantumSeries timeSeries = tracker.GetSeriesFor(aggregation);
                RandomAccessQuantumSeries memTimeSeries = new RandomAccessQuantumSeries(timeSeries, numBars, listener);
                // The reference obtained from GetSeriesFor is released once the wrapper is built;
                // the wrapper is what the caller keeps and disposes.
                timeSeries.DecrementRefCount();
                return memTimeSeries;
            }

			public TimeSeries GetTimeSeriesFor(SymbolName symbol, Aggregation a, string timeTemplate, TimeSeriesFilter filter)
			{
				Param.Check(MessageQueuePoster.IsPostingThread);
				SymbolTracker tracker = GetTrackerFor(symbol);
				// timeTemplate and filter are not passed on. The series depends only on the symbol
				// and the aggregation.
				return tracker.GetSeriesFor(a);
			}


			public TimeSeriesField[] GetFieldsFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
			{
				Param.NotNull(timeSeriesProperties);
				// The fields depend only on the aggregation, not on the symbol.
				return QuantumSeries.GetFieldsFor(timeSeriesProperties.Aggregation);
			}

			public TimeSeriesField GetDefaultFieldFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
			{
				Param.NotNull(timeSeriesProperties);
				return QuantumSeries.GetDefaultFieldFor(timeSeriesProperties.Aggregation);
			}



			/// <summary>
			/// Static, so the value is shared by every kit instance in the process, but the setter
			/// pushes a change only to this instance's trackers.
			/// </summary>
			private static bool ourGaplessIntraday = false;

			/// <summary>
			/// This is a global property of the whole kit. Currently, the default value is False, but it
			/// may change in the futrue.
			/// </summary>
			public bool GaplessIntraday
			{
				get
				{
					return ourGaplessIntraday;
				}

				set
				{
					// Trackers are notified only on an actual change, and each one receives the
					// new value.
					if(ourGaplessIntraday != value)
					{
						ourGaplessIntraday = value;
						foreach(SymbolTracker tracker in myTrackers.Values)
						{
							tracker.SetGaplessIntraday(ourGaplessIntraday);
						}
					}
				}
			}


			/// <summary>
			/// Static and shared by all instances. Nothing is pushed to trackers when it changes;
			/// other code reads it.
			/// </summary>
			private static bool ourUseCloseOnlyForDailyBars = false;

			/// <summary>
			/// This is a global property of the whole kit.
			/// Currently, the default value is <code>false</code>, but it
			/// may change in the futrue. If <code>true</code>, then setting,
			/// high and low bar values are ignored for daily bars.
			/// </summary>
			public bool UseCloseOnlyForDailyBars
			{
				get
				{
					return ourUseCloseOnlyForDailyBars;
				}

				set
				{
					if(ourUseCloseOnlyForDailyBars != value)
					{
						ourUseCloseOnlyForDailyBars = value;
					}
				}
			}


            /// <summary>
            /// Static and shared by all instances. Unlike the two flags above it defaults to true.
            /// </summary>
            private static bool ourFixSettleRange = true;

            /// <summary>
            /// This is a global property of the whole kit.
            /// Currently, the default value is <code>true</code>, but it
            /// may change in the futrue. If <code>true</code>, then setting,
            /// zero setting bars of daily series will adjusted with its previous close.
            /// </summary>
            public bool FixSettleRange
            {
                get
                {
                    return ourFixSettleRange;
                }

                set
                {
                    ourFixSettleRange = value;
                }
            }

            /// <summary>
            /// Returns 9:00 to 17:00 for every symbol and every session number.
            /// </summary>
            [ParametersChecked]
			public SessionTimes GetSessionTimes(SymbolName symbol, int nSession)
			{
				// Works well for META indices, maybe not for others.
				return new SessionTimes(9, 0, 17, 0);
			}


			public bool IsQuotesOnlySymbol(SymbolName s)
			{
				// No symbol is treated as quotes-only by this kit.
				return false;
			}

			/// <summary>
			/// One constraint for the returned object is that this kit does not keep
			/// a reference to it, so you must DecrementRection() it when you are done.
			/// </summary>
			public LiveFormatDef GetFormatDefFor(SymbolName s)
			{
				return GetFormatDefFor(s, false);
			}

			public LiveFormatDef GetFormatDefFor(SymbolName s, bool isSnapshot)
			{
				Param.Check(MessageQueuePoster.IsPostingThread);

				// A performance-test format definition is returned as is, without
				// IncrementRefCount; only the tracker path adds a reference for the caller.
				LiveFormatDef perfTestFD = PerformanceTestInstrumentSet.Instance.GetFormatDefFor(s);
				if(perfTestFD != null)
				{
					return perfTestFD;
				}

				SymbolTracker tracker = GetTrackerFor(s);
				LiveFormatDef fd = tracker.GetFormatDef();
				// The caller owns this added reference and must release it; the tracker keeps its
				// own.
				fd.IncrementRefCount();
				return fd;
			}

			/// <summary>
			/// One constraint for the returned object is that this kit does not keep
			/// a reference to it, so you must DecrementRection() it when you are done.
			/// </summary>
			public ErgonomicName GetErgonomicNameFor(SymbolName s)
			{
				return GetErgonomicNameFor(s, false);
			}

			public ErgonomicName GetErgonomicNameFor(SymbolName s, bool isSnapshot)
			{
				Param.Check(MessageQueuePoster.IsPostingThread);

				// Same split as GetFormatDefFor: a performance-test name is returned without an
				// added reference.
				ErgonomicName perfTestEN = PerformanceTestInstrumentSet.Instance.GetErgonomicNameFor(s);
				if(perfTestEN != null)
				{
					return perfTestEN;
				}

				SymbolTracker tracker = GetTrackerFor(s);
				ErgonomicName en = tracker.GetErgonomicName();
				// The caller owns this added reference and must release it.
				en.IncrementRefCount();
				return en;
			}

			/// <summary>
			/// One constraint for the returned object is that this kit does not keep
			/// a reference to it, so you must DecrementRection() it when you are done.
			/// </summary>
			public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s)
			{
				return GetTimeZoneOffsetFor(s, false);
			}

			public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s, bool isSnapshot)
			{
				Param.Check(MessageQueuePoster.IsPostingThread);

				// Same split as GetFormatDefFor: a performance-test offset is returned without an
				// added reference.
				TimeZoneOffset perfTestTZ = PerformanceTestInstrumentSet.Instance.GetTimeZoneOffsetFor(s);
				if(perfTestTZ != null)
				{
					return perfTestTZ;
				}

				SymbolTracker tracker = GetTrackerFor(s);
				TimeZoneOffset tz = tracker.GetTimeZoneOffset();
				// The caller owns this added reference and must release it.
				tz.IncrementRefCount();
				return tz;
			}

			#endregion

			#region NewsFacet members.
			
			/// <summary>
			/// Reads the main connection status, since news shares that connection.
			/// </summary>
			public EConnectionStatus NewsConnectionStatus { get { return myConnectionStatus; } }

			public NewsServerInfo GetNewsServerInfo()
			{
				// Created on first request and then reused, so connection events reach it only
				// after this has been called once.
				if(myNewsInfo == null) 
				{
					myNewsInfo = new QuantumNewsInfo(this);
				}
				return myNewsInfo;
			}

			public NewsCollection GetNewsCollectionFor(NewsFilter filter)
			{
			    Param.Check(MessageQueuePoster.IsPostingThread);
			    Param.NotNull(filter);
                // A collection whose filter equals the requested one is shared. Its reference
                // count goes up, so each caller releases it separately.
                foreach (QuantumNewsCollection collection in myNewsCollections)
			    {
			        if (collection.Filter.Equals(filter))
			        {
			            collection.IncrementRefCount();
			            return collection;
			        }
			    }
			    return AddNewsCollection(filter);
            }

			public NewsBody GetNewsBodyFor(NewsStory story)
			{
				Param.Check(MessageQueuePoster.IsPostingThread);
				Param.NotNull(story);
                // Created on first request and kept for the life of the kit.
                if (myNewsBodyProvider == null)
				{
					myNewsBodyProvider = new QuantumNewsBodyProvider(this);
				}
				return myNewsBodyProvider.GetBodyFor(story);
            }

			public NewsFilter CreateDefaultFilter()
			{
				Param.Check(MessageQueuePoster.IsPostingThread);
				return new MDSNewsFilter();
            }

			public NewsField[] GetVisibleFields()
			{
				Param.Check(MessageQueuePoster.IsPostingThread);
                return MDSNewsFields.VisibleFields;
			}
		#endregion

		#region SymbolSearchFacet, InstrumentSearchFacet and FuturesSearchFacet members.

		public LiveSymbolSearch GetSymbolSearchFor(char searchType, string query, bool hideSessions)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			// hideSessions is not passed on; the search is built from the type letter, the query
			// and the current route map.
			return new QuantumSymbolSearch(this, myRouteMap, searchType, query);
		}

		public string[] GetAdditionalSearchDesignators()
		{
			// An empty array, so GetAdditionalSearch is never asked for a designator by callers
			// that use this list.
			string[] result = new string[0];
			return result;
		}

		public AdditionalSearch GetAdditionalSearch(string designator)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			return null;
		}

		public LiveInstrumentSearch GetInstrumentSearchFor(string query)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			return new QuantumInstrumentSearch(this, myRouteMap, query);
		}

		public LiveFuturesSearch GetFuturesSearchFor(string root)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			return new QuantumFuturesSearch(this, myRouteMap, root);
		}

		#region Helper classes for the above.

		/// <summary>
		/// Starts in DOWNLOADING and switches to OK once the posted callback runs on the message
		/// queue, so listeners attached right after construction still see the change. It never has
		/// hits.
		/// </summary>
		class DummyQuantumSymbolSearch: RefCountedStatusSource, LiveSymbolSearch
		{
			bool mySearchByDescription;
			bool mySearchByExchange;
			bool mySearchForForex;

			public DummyQuantumSymbolSearch(char searchType, string query):
                base(StatusCode.DOWNLOADING, new SimpleStatusDescription("Downloading"))
			{
				// The type letter is case-insensitive: 'd' or 'D' selects description search, and
				// 'e' or 'E' selects exchange search.
				mySearchByDescription = char.ToUpper(searchType) == 'D';
				mySearchByExchange = char.ToUpper(searchType) == 'E';
				// Leading spaces are trimmed, so " FXEUR" counts as a forex query; the "FX" prefix
				// itself must be upper case.
				mySearchForForex = query.Trim().StartsWith("FX");
				
				MessageQueuePoster.Post(new VoidFunction(OnDummyStatusChanged));
			}

			public SymbolCategory[] Hits { get { return new SymbolCategory[0]; } }
		
			public bool ForForex
			{
				get
				{
					return mySearchForForex;
				}
			}

			public bool ByExchange
			{
				get
				{
					return mySearchByExchange;
				}
			}

			public bool ByDescription
			{
				get
				{
					return mySearchByDescription;
				}
			}

			public void CancelSearch()
			{}

			protected override void dispose()
			{}

			private void OnDummyStatusChanged()
			{
				SetStatus(StatusCode.OK, new SimpleStatusDescription("Ok"));
			}
		}

		/// <summary>
		/// Reports DOWNLOADING, then OK from a posted callback, with an empty hit list.
		/// </summary>
		class DummyQuantumInstrumentSearch: RefCountedStatusSource, LiveInstrumentSearch
		{
			public DummyQuantumInstrumentSearch():
                base(StatusCode.DOWNLOADING, new SimpleStatusDescription("Downloading"))
			{
				MessageQueuePoster.Post(new VoidFunction(OnDummyStatusChanged));
			}

			public SearchedInstrument[] Hits { get { return new SearchedInstrument[0]; } }

			public void CancelSearch()
			{}

			protected override void dispose()
			{}

			private void OnDummyStatusChanged()
			{
				SetStatus(StatusCode.OK, new SimpleStatusDescription("Ok"));
			}
		}

		/// <summary>
		/// Keeps the requested root for the Root property; it reports DOWNLOADING then OK, with no
		/// hits.
		/// </summary>
		class DummyQuantumFuturesSearch: RefCountedStatusSource, LiveFuturesSearch
		{
			private string myRoot;
			public DummyQuantumFuturesSearch(string root):
                base(StatusCode.DOWNLOADING, new SimpleStatusDescription("Downloading"))
			{
				myRoot = root;
				MessageQueuePoster.Post(new VoidFunction(OnDummyStatusChanged));
			}

			public SearchedFutures[] Hits { get { return new SearchedFutures[0]; } }

			public void CancelSearch()
			{}

			public  string Root
			{
				get { return myRoot; }
			}

			protected override void dispose()
			{}

			private void OnDummyStatusChanged()
			{
				SetStatus(StatusCode.OK, new SimpleStatusDescription("Ok"));
			}
		}

		#endregion

		#endregion

        #region EnablementInfoSearchFacet

        /// <summary>
        /// Category keys, index-aligned with GetEnablementInfoCategoriesNames: the key at each
        /// index has its display name at the same index, so index 3 "contributors" is shown as
        /// "Cash Contributors".
        /// </summary>
        public string[] GetEnablementInfoCategories()
        {
            string[] categories = new string[6];
            categories[0] = "enhancements";
            categories[1] = "exchanges"; 
            categories[2] = "news";
            categories[3] = "contributors";
            categories[4] = "banks";
            categories[5] = "platts";
            return categories;
        }


        /// <summary>
        /// Display names that must stay in the same order and count (six) as the keys above.
        /// </summary>
        public string[] GetEnablementInfoCategoriesNames()
        {
            string[] categories = new string[6];
            categories[0] = "Enhancements";
            categories[1] = "Exchanges";
            categories[2] = "News";
            categories[3] = "Cash Contributors";
            categories[4] = "Banks";
            categories[5] = "Platts";
            return categories;
        }

        public LiveEnablementInfoSearch GetEnablementInfoSearchFor(string category)
        {
            Param.Check(MessageQueuePoster.IsPostingThread);

            // A leading "ss_" is stripped before searching, so "ss_news" becomes "news"; other
            // categories pass through unchanged.
            if (category.Length > 0 && category.StartsWith("ss_"))
                category = category.Substring(3);
            
            return new QuantumEnablementInfoSearch(this, myRouteMap, category);
        }


        #endregion

		#region OptionChainSearchFacet members

		public LiveOptionChainSearch GetOptionChainSearchFor(string query)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			return new QuantumOptionChainSearch(this, myRouteMap, query);
		}

		/// <summary>
		/// Reports DOWNLOADING, then OK from a posted callback; there are no hits and the underlyer
		/// is the empty string.
		/// </summary>
		class DummyQuantumOptionChainSearch: RefCountedStatusSource, LiveOptionChainSearch
		{
			public DummyQuantumOptionChainSearch():
                base(StatusCode.DOWNLOADING, new SimpleStatusDescription("Downloading"))
			{
				MessageQueuePoster.Post(new VoidFunction(OnDummyStatusChanged));
			}

			public SearchedOption[] Hits { get { return new SearchedOption[0]; } }
		
			public void CancelSearch()
			{}


			public string UnderlyerSymbol
			{
				get
				{
					return "";
				}
			}

			protected override void dispose()
			{}

			private void OnDummyStatusChanged()
			{
				SetStatus(StatusCode.OK, new SimpleStatusDescription("Ok"));
			}
		}

		#endregion

		#region SymbolBelongsTo members.

		public SymbolBelongsTo SymbolBelongsTo(SymbolName symbol)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			// Every symbol gets the same shared object with status OK and IsMySymbol false. Each
			// call adds a reference the caller must release.
			myDummySymbolBelongsTo.IncrementRefCount();
			return myDummySymbolBelongsTo;
		}

		/// <summary>
		/// Entries are removed through RemoveSymbolBelongsTo; a missing symbol is ignored.
		/// </summary>
		private Hashtable myTheseSymbolsAreMine = new Hashtable();

		class DummySymbolBelongsTo: RefCountedStatusSource, SymbolBelongsTo
		{
			public DummySymbolBelongsTo() : base(StatusCode.OK, new SimpleStatusDescription("Ok"))
			{}

			public void CancelQuery()
			{}

			public bool IsMySymbol{ get { return false; } }

			protected override void dispose()
			{}
		}

		private SymbolBelongsTo myDummySymbolBelongsTo = new DummySymbolBelongsTo();

		internal void RemoveSymbolBelongsTo(string symbol)
		{
			if(myTheseSymbolsAreMine.Contains(symbol))
			{
				myTheseSymbolsAreMine.Remove(symbol);
			}
		}
		#endregion

		#region Server connection management.
		/// <summary>
		/// SymbolName keys normalized by GetTrackerFor map to SymbolTracker values. Trackers add
		/// themselves on first request and leave through RemoveTracker.
		/// </summary>
		private readonly Hashtable myTrackers = new Hashtable();

		/// <summary>
		/// MinValue means no heartbeat has been sent yet, so the first quiet period may send one at
		/// once.
		/// </summary>
		private DateTime myHeartBeatSendTime = DateTime.MinValue;
		/// <summary>
		/// Set to the current time at construction, so a fresh kit is not treated as silent
		/// straight away.
		/// </summary>
		private DateTime myLastServerResponseTime = DateTime.UtcNow;

		/// <summary>
		/// Once set, all listener callbacks return early, so a disconnect during Dispose does not
		/// change the status or start a reconnect.
		/// </summary>
		private bool amIDisposed;
		private bool amIHibernating;

		private SymbolTracker GetTrackerFor(SymbolName s)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			// The key is the decoded, upper-cased symbol, so "abc" and "Abc" share the tracker
			// stored under "ABC".
			SymbolName key = new SymbolName(s.Decoded.ToUpper());
			SymbolTracker tracker = FindExistingTrackerFor(key);
			if(tracker == null)
			{
				tracker = new SymbolTracker(this, key);
                // The new tracker is stored under the normalized key that RemoveTracker later
                // expects from GetSymbolName.
                myTrackers.Add(key, tracker);
				return tracker;
			}

			return tracker;
		}

		private SymbolTracker FindExistingTrackerFor(SymbolName s)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			// Upper-casing again is harmless for keys that are already normalized; an unknown key
			// makes the Hashtable indexer return null.
			SymbolName key = new SymbolName(s.ToString().ToUpper());
			return (SymbolTracker)myTrackers[key];
		}



		/// <summary>
		/// For tracker to use when it gets LastReference.
		/// </summary>
		internal void RemoveTracker(SymbolTracker t)
		{
			// The tracker must still be registered under its own name; removing a tracker that is
			// not there fails the check.
			SymbolName key = t.GetSymbolName();
			Param.Check(MessageQueuePoster.IsPostingThread);
			Param.Check(myTrackers.Contains(key));
			myTrackers.Remove(key);
		}

		internal NewsStory GetNewsStoryFor(NewsStoryID storyID)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			Param.NotNull(storyID);
			// Returns the first collection holding the story, or null when none does.
			foreach(QuantumNewsCollection collection in myNewsCollections)
			{
				NewsStory story = collection[storyID];
				if(story != null)
				{
					return story;
				}
			}
			return null;
		}

		internal NewsCollection AddNewsCollection(NewsFilter filter)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			Param.NotNull(filter);
			foreach(QuantumNewsCollection existing in myNewsCollections)
			{
				// News updates are routed by collection ID, so a clash gets a freshly generated ID
				// written into the caller's filter before the collection is created.
				if(existing.Filter.CollectionID == filter.CollectionID)
				{
					// Every collection needs its own id.
					filter[StandardNewsAttributes.COLLECTION_ID] = new object[] { MDSNewsFilter.GenerateUniqueCollectionID() };
					break;
				}
			}

			// The new collection is registered at once so DispatchNewsUpdate and the connection
			// events reach it.
			QuantumNewsCollection collection = new QuantumNewsCollection(filter, 10000, this, true);
			myNewsCollections.Add(collection);
			return collection;
		}

		internal void RemoveNewsCollection(NewsCollection collection)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			Param.NotNull(collection);
			// The collection must belong to this kit. Each of its non-null stories gives up one
			// reference before the collection is unregistered.
			Param.PartOf(myNewsCollections, collection);
			if(collection.Stories != null)
			{
				foreach(NewsStory story in collection.Stories)
				{
					if(story != null)
					{
						story.DecrementRefCount();
					}
				}
			}
			myNewsCollections.Remove(collection);
		}

		/// <summary>
		/// This is the Minimalist Dispose Pattern.
		/// </summary>
		public void Dispose()
		{
			// Weather maps and the heartbeat timer are released before the thread check.
			deinitWeatherMaps();
			
			if(myHeartbeatTimer != null)
			{
				myHeartbeatTimer.Tick -= new EventHandler(OnHeartbeatTick);
				myHeartbeatTimer.Stop();
				myHeartbeatTimer.Dispose();
			}

			Param.Check(MessageQueuePoster.IsPostingThread);

			// amIDisposed is set before disconnecting, so the listener ignores the termination
			// that follows; the status stays as it was and no reconnect starts.
			amIDisposed = true;
			if(!amIHibernating)
			{
				TerminateServerConnection();
			}

			// Any trackers or news collections still registered are only reported through Trace;
			// they are not released here.
			if(myTrackers.Count != 0)
			{
				Trace.WriteLine("Quantum kit: There are leaks, " + myTrackers.Count + " symbol trackers have notbeen freed.");
			}

			if(myNewsCollections.Count != 0)
			{
				Trace.WriteLine("Quantum kit: There are leaks, " + myNewsCollections.Count + " news collections have not been freed.");
			}
		}

		private void TerminateServerConnection()
		{
			if(myServerConnection != null)
			{
				// The true argument marks the disconnect as deliberate, which the listener checks
				// through IsDisconnectedOnPurpose.
				myServerConnection.Disconnect(true);
			}
		}

		/// <summary>
		/// Holds the live QuantumNewsCollection objects; they are added by AddNewsCollection and
		/// removed by RemoveNewsCollection.
		/// </summary>
		ArrayList myNewsCollections = new ArrayList();

		private void OnHeartbeatTick(object sender, EventArgs e)
		{
			if(IsConnected())
			{
				DateTime now = DateTime.UtcNow;

				// Example: if the last response was at t=0, a tick at t=16 sends one heartbeat; if
				// nothing arrives, the tick just after t=30 rebuilds the connection.
				if(now - myLastServerResponseTime > TimeSpan.FromSeconds(30))
				{
					Trace.WriteLine("Disconnecting from the server because of server inactivity");
					DisconnectAndReconnect();
					return;
				}
				if(now - myLastServerResponseTime > TimeSpan.FromSeconds(HEARTBEAT_PERIOD_SECONDS))
				{
					// A new pulse is allowed when none was sent in the last 15 seconds, or when
					// the clock has moved back behind the last send time.
					if(now < myHeartBeatSendTime || now > myHeartBeatSendTime + TimeSpan.FromSeconds(HEARTBEAT_ANSWER_SECONDS))
					{
                        myHeartBeatSendTime = DateTime.UtcNow;

						Trace.WriteLine("Sending the heartbeat pulse.");
                        ConnectionChecker cc = new ConnectionChecker(this);
                        // The ConnectionChecker request is used only to make the server answer;
                        // any answer reaches OnSocketActivity and resets myLastServerResponseTime.
                        cc.Notify("",null,null);
					}
				}
				else if(now < myLastServerResponseTime)
				{
					myLastServerResponseTime = now;
				}
			}
		}

		/// <summary>
		/// Some updates come with ids as "%U#ID#TYPE".
		/// </summary>
		private string GetNakedQualifiedName(string qualifiedName)
		{
			// Example: "%U#ID#TYPE" becomes "ID#TYPE", everything after the first '#'. Names
			// without a leading '%' are returned unchanged.
			if(qualifiedName[0] == '%')
			{
				return qualifiedName.Substring(qualifiedName.IndexOf('#') + 1);
			}
			else
			{
				return qualifiedName;
			}
		}

		/// <summary>
		/// The key is the stripped qualified name and the value is a combined multicast
		/// UpdateHandler. The map is cleared whenever the server connection is established or
		/// terminated.
		/// </summary>
		private readonly Hashtable myUpdateHandlerMap = new Hashtable();
		internal void AddUpdateHandler(string qualifiedName, UpdateHandler h)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			qualifiedName = GetNakedQualifiedName(qualifiedName);
			// A missing key reads as null, and combining null with h gives h, so the first handler
			// needs no special case.
			myUpdateHandlerMap[qualifiedName] = (UpdateHandler)(myUpdateHandlerMap[qualifiedName]) + h;
		}

		internal void RemoveUpdateHandler(string qualifiedName, UpdateHandler h)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			qualifiedName = GetNakedQualifiedName(qualifiedName);
			// When the last handler is removed the key is deleted, so the map never holds null
			// delegates.
			UpdateHandler after = (UpdateHandler)(myUpdateHandlerMap[qualifiedName]) - h;
			if(after != null)
			{
				myUpdateHandlerMap[qualifiedName] = after;
			}
			else
			{
				myUpdateHandlerMap.Remove(qualifiedName);
			}
		}

		internal void DispatchUpdate(QuantumUpdate update)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			
			string qualifiedName = update.QualifiedName;

			// The lookup uses QualifiedName as received, so only updates whose name equals the
			// stored, stripped key reach a handler.
			UpdateHandler h = (UpdateHandler)myUpdateHandlerMap[qualifiedName];
			if(h != null)
			{
				try
				{
					// All handlers for the name run in one multicast call. An exception is logged
					// and not rethrown, so the rest of the update stream keeps flowing.
					h(update);
				}
				catch(Exception e)
				{
					ExceptionLog.Log(e);
				}
			}
		}

		/// <summary>
		/// Same scheme as the update handler map, for corrections. Nothing shown here clears it on
		/// connect or disconnect.
		/// </summary>
		private readonly Hashtable myCorrectionHandlerMap = new Hashtable();
		internal void AddCorrectionHandler(string qualifiedName, CorrectionHandler h)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			qualifiedName = GetNakedQualifiedName(qualifiedName);
			myCorrectionHandlerMap[qualifiedName] = (CorrectionHandler)(myCorrectionHandlerMap[qualifiedName]) + h;
		}

		internal void RemoveCorrectionHandler(string qualifiedName, CorrectionHandler h)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			qualifiedName = GetNakedQualifiedName(qualifiedName);
			// Removal deletes the key when no handlers remain.
			CorrectionHandler after = (CorrectionHandler)(myCorrectionHandlerMap[qualifiedName]) - h;
			if(after != null)
			{
				myCorrectionHandlerMap[qualifiedName] = after;
			}
			else
			{
				myCorrectionHandlerMap.Remove(qualifiedName);
			}
		}

		internal void DispatchCorrection(QuantumCorrection correction)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			
			string qualifiedName = correction.QualifiedName;

			CorrectionHandler h = (CorrectionHandler)myCorrectionHandlerMap[qualifiedName];
			if(h != null)
			{
				try
				{
					// An exception is logged and not rethrown.
					h(correction);
				}
				catch(Exception e)
				{
					ExceptionLog.Log(e);
				}
			}
		}

		/// <summary>
		/// Stays undefined until the first QuantumTimeUpdate with a defined time arrives.
		/// </summary>
		private DateTime myDataStreamTime = Value.UndefinedDateTime;

		/// <summary>
		/// This is useful for a QuotesOnly market to have a reliable time source.
		/// </summary>
		internal DateTime DataStreamTime { get { return myDataStreamTime; } }

		internal void DispatchNewsServerUp()
		{
			// Each collection is told separately, so one that throws does not stop the others.
			foreach(QuantumNewsCollection collection in myNewsCollections)
			{
				try
				{
					collection.OnServerConnectionEstablished();
				}
				catch(Exception e)
				{
					ExceptionLog.Log(e);
				}
			}
		}

		internal void DispatchTimeUpdate(QuantumTimeUpdate update)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);

			// An undefined time is dropped and changes neither the stored stream time nor any
			// tracker.
			if(Value.IsUndefined(update.Time))
			{
				return;
			}

			myDataStreamTime = update.Time;

			// Each tracker gets the new time inside its own try block, so one failure does not
			// skip the rest.
			foreach(SymbolTracker tracker in myTrackers.Values)
			{
				try
				{
					tracker.OnNewDataStreamTime(update.Time);
				}
				catch(Exception e)
				{
					ExceptionLog.Log(e);
				}
			}
		}

		internal void DispatchSymbolExpirationUpdate(SymbolExpirationUpdate update)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			// ExpiredSymbol is used directly as the key, so it matches only a symbol in the
			// normalized form GetTrackerFor stores.
			SymbolTracker tracker = myTrackers[update.ExpiredSymbol] as SymbolTracker;
			if(tracker != null)
			{
				try
				{
					tracker.OnSymbolExpired();
				}
				catch(Exception e)
				{
					ExceptionLog.Log(e);
				}
			}
		}

		
		internal void DispatchTimeZoneOffsetChangeUpdate(TimeZoneOffsetChangedUpdate update)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);

			// Trackers are matched by QualifiedName with a linear scan; every matching tracker
			// gets the new offset.
			foreach(SymbolTracker t in myTrackers.Values)
			{
				try
				{
					if(t.QualifiedName == update.QualifiedName)
					{
						t.OnTimeZoneOffsetChanged(update.NewTimeZoneOffset);
					}
				}
				catch(Exception e)
				{
					ExceptionLog.Log(e);
				}
			}
		}

		internal void DispatchNewsUpdate(QuantumNewsUpdate update)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);

			// Matching collections are gathered first, because applying an update may change
			// myNewsCollections, and ArrayList enumeration throws InvalidOperationException after
			// such a change.
			ArrayList listeners = new ArrayList();

			foreach(object o in myNewsCollections)
			{
				QuantumNewsCollection collection = (QuantumNewsCollection)o;
				// Routing uses RequestFilter.CollectionID, the ID AddNewsCollection keeps unique
				// across collections.
				if(collection.RequestFilter.CollectionID == update.CollectionID)
				{
					listeners.Add(collection);
				}
			}
			
			foreach(object o in listeners)
			{
				// A collection removed by an earlier ApplyUpdate in this loop is skipped.
				if(myNewsCollections.Contains(o))
				{
					QuantumNewsCollection collection = (QuantumNewsCollection)o;
					try
					{
						collection.ApplyUpdate(update);
					}
					catch(Exception e)
					{
						ExceptionLog.Log(e);
					}
				}
			}
		}

		internal void DispatchNewsBodyUpdate(QuantumNewsBodyUpdate update)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);

			foreach(object o in myNewsCollections)
			{
				QuantumNewsCollection collection = (QuantumNewsCollection)o;
				// A story held by more than one collection gets the body update once for each
				// collection that returns it.
				MDSNewsStory story = (MDSNewsStory)(collection[update.ID]);
				if(story != null)
				{
					try
					{
						story.ApplyUpdate(update);
					}
					catch(Exception e)
					{
						ExceptionLog.Log(e);
					}
				}
			}

			if(myNewsBodyProvider != null)
			{
				// The body provider is updated after the collections, and only if GetNewsBodyFor
				// has created it.
				myNewsBodyProvider.ApplyUpdate(update);
			}
		}

		internal void DispatchNewsInfoUpdate(QuantumNewsInfoUpdate update)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);

			try
			{
				// Any exception from applying the update is logged rather than passed on to the
				// caller.
				myNewsInfo.ApplyUpdate(update);
			}
			catch(Exception e)
			{
				ExceptionLog.Log(e);
			}
		}

		private void ReportError(Exception e)
		{
			Trace.WriteLine("An exception occured while trying to read the data from the server:");
			Trace.WriteLine(e.ToString());
		}

		/// <summary>
		/// Goes true on the first established, terminated or failed connection event and stays true
		/// for the life of the kit.
		/// </summary>
		private bool myFirstConnectionAttemptCompleted;
		private MethodInvoker myFirstConnectionAttemptComplete;

		/// <summary>
		/// The client app can add a handler with the MessageQueuePoster.Post()
		/// method wrapper to finish initializing a GUI.
		/// </summary>
		internal event MethodInvoker FirstConnectionAttemptComplete
		{
			// Lock-free add: if another thread changes the field between the read and
			// CompareExchange, the loop retries with the value it found.
			add
			{
				MethodInvoker oldValue;
				MethodInvoker currentValue;
				currentValue = myFirstConnectionAttemptComplete;

				do
				{
					oldValue = currentValue;
					MethodInvoker newValue = (MethodInvoker)(Delegate.Combine(oldValue, value));
					currentValue = System.Threading.Interlocked.CompareExchange<MethodInvoker>(ref myFirstConnectionAttemptComplete, newValue, oldValue);
				}
				while (currentValue != oldValue);
			}

			// Same compare-and-retry loop as add, using Delegate.Remove.
			remove
			{
				MethodInvoker oldValue;
				MethodInvoker currentValue;
				currentValue = myFirstConnectionAttemptComplete;

				do
				{
					oldValue = currentValue;
					MethodInvoker newValue = (MethodInvoker)(Delegate.Remove(oldValue, value));
					currentValue = System.Threading.Interlocked.CompareExchange<MethodInvoker>(ref myFirstConnectionAttemptComplete, newValue, oldValue);
				}
				while (currentValue != oldValue);
			}
		}

		///<summary>Called once per session.</summary>
		private void SetFirstConnectionAttemptCompleteFlag()
		{
			// Handlers run at most once, from whichever connection callback comes first; later
			// calls do nothing.
			if(myFirstConnectionAttemptCompleted == false)
			{
				myFirstConnectionAttemptCompleted = true;
				if(myFirstConnectionAttemptComplete != null)
				{
					myFirstConnectionAttemptComplete();
				}
			}
		}

		/// <summary>
		/// The client app can use this during application initialization
		/// </summary>
		internal bool IsFirstConnectionAttemptComplete()
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			return myFirstConnectionAttemptCompleted;
		}
		#endregion

		#region IConnectionStatus members.

		/// <summary>
		/// Starts as Connecting before any connection exists, and SetConnectionStatus changes it
		/// afterwards.
		/// </summary>
		private EConnectionStatus myConnectionStatus = EConnectionStatus.Connecting;
		private string myConnectionStatusDescription = "";

		/// <summary>
		/// The client GUI uses these methods to implement modal message dialogs.
		/// These conditions correspond to server events.
		/// </summary>
		public EConnectionStatus ConnectionStatus
		{
			get
			{
				Param.Check(MessageQueuePoster.IsPostingThread);
				return myConnectionStatus;
			}
		}

		public string ConnectionStatusString
		{
			get
			{
				Param.Check(MessageQueuePoster.IsPostingThread);
				return myConnectionStatus.ToString();
			}
		}

		public string ConnectionStatusDescription
		{
			get
			{
				Param.Check(MessageQueuePoster.IsPostingThread);
				return myConnectionStatusDescription;
			}
		}

		private ConnectionStatusChangedEvent myConnectionStatusChanged;
		public event ConnectionStatusChangedEvent ConnectionStatusChanged
		{
            // Same lock-free compare-and-retry subscription as FirstConnectionAttemptComplete.
            add
            {
				ConnectionStatusChangedEvent oldValue;
				ConnectionStatusChangedEvent currentValue;
				currentValue = myConnectionStatusChanged;

				do
				{
					oldValue = currentValue;
					ConnectionStatusChangedEvent newValue = (ConnectionStatusChangedEvent)Delegate.Combine(oldValue, value);
					currentValue = System.Threading.Interlocked.CompareExchange<ConnectionStatusChangedEvent>(ref myConnectionStatusChanged, newValue, oldValue);
				}
				while (currentValue != oldValue);
            }
			
			remove
			{
				ConnectionStatusChangedEvent oldValue;
				ConnectionStatusChangedEvent currentValue;
				currentValue = myConnectionStatusChanged;

				do
				{
					oldValue = currentValue;
					ConnectionStatusChangedEvent newValue = (ConnectionStatusChangedEvent)Delegate.Remove(oldValue, value);
					currentValue = System.Threading.Interlocked.CompareExchange<ConnectionStatusChangedEvent>(ref myConnectionStatusChanged, newValue, oldValue);
				}
				while (currentValue != oldValue);
            }
        }

		private void FireConnectionStatusChanged()
		{
			if(myConnectionStatusChanged != null)
			{
                // Passes the status through the ConnectionStatus getter, so handlers run under its
                // posting-thread check.
                myConnectionStatusChanged(this, ConnectionStatus);
			}
		}

		/// <summary>
		/// The status and its description are stored before handlers run, so a handler reading
		/// ConnectionStatusDescription sees the new text.
		/// </summary>
		private void SetConnectionStatus(EConnectionStatus status, string statusDescription)
		{
			myConnectionStatus = status;
			myConnectionStatusDescription = statusDescription;
			FireConnectionStatusChanged();
		}

		public SConnectionStatistics ConnectionStatistics
		{
			get 
			{
				Param.Check(MessageQueuePoster.IsPostingThread);
				SConnectionStatistics result;
                // Without a connection all four counters stay at their default zero.
                result = new SConnectionStatistics();
				if(myServerConnection != null)
				{
					myServerConnection.GetStatistics(out result.InMessages, out result.InBytes, out result.OutMessages, out result.OutBytes);
				}
				return result;
			}
		}

		/// <summary>
		/// Created once by DisconnectAndReconnect and passed to every ServerConnection the kit
		/// builds afterwards.
		/// </summary>
		internal MyServerConnectionListener myServerConnectionListener;

		/// <summary>
		/// Receives connection events and updates kit state. Each callback first ignores events
		/// when the kit is disposed or hibernating, or when the event comes from a connection that
		/// has already been replaced.
		/// </summary>
		internal class MyServerConnectionListener: ServerConnectionListener
		{
			private readonly QuantumKit myKit;

			public MyServerConnectionListener(QuantumKit session)
			{
				myKit = session;
			}

			public void OnServerConnectionEstablished(ServerConnection whichConnection)
			{
				if(myKit.amIDisposed || myKit.amIHibernating || whichConnection != myKit.myServerConnection)
				{
					return;
				}
				// The moment of connection counts as a server response, so the heartbeat logic
				// starts from zero.
				myKit.myLastServerResponseTime = DateTime.UtcNow;
                myKit.SetConnectionStatus(EConnectionStatus.Connected, "Connected");
				// Old handler registrations are dropped before trackers and news objects are told,
				// so anything they register in response stays in the map.
				myKit.myUpdateHandlerMap.Clear();
				foreach(SymbolTracker tracker in myKit.myTrackers.Values)
				{
					tracker.OnServerConnectionEstablished();
				}
				foreach(QuantumNewsCollection collection in myKit.myNewsCollections)
				{
					collection.OnServerConnectionEstablished();
				}

				if(myKit.myNewsInfo != null) myKit.myNewsInfo.OnServerConnectionEstablished();
                if (myKit.myNewsBodyProvider != null) myKit.myNewsBodyProvider.OnServerConnectionEstablished();
				myKit.SetFirstConnectionAttemptCompleteFlag();
			}

			public void OnSocketActivity(ServerConnection connection)
			{
                if (myKit.amIDisposed || myKit.amIHibernating || connection != myKit.myServerConnection)
				{
					return;
				}
				myKit.myLastServerResponseTime = DateTime.UtcNow;
			}

			public void OnServerConnectionTerminated(ServerConnection whichConnection)
			{
				if(myKit.amIDisposed || myKit.amIHibernating || whichConnection != myKit.myServerConnection)
				{
					return;
				}
				// The handler map is cleared as on connect. Trackers are copied into an array
				// first, because a tracker may unregister itself through RemoveTracker while it is
				// being notified.
				myKit.myUpdateHandlerMap.Clear();
				SymbolTracker[] keys = new SymbolTracker[myKit.myTrackers.Values.Count];
				myKit.myTrackers.Values.CopyTo(keys, 0);

				foreach(SymbolTracker tracker in keys)
				{
					tracker.OnServerConnectionTerminated();
				}

				foreach(QuantumNewsCollection collection in myKit.myNewsCollections)
				{
					collection.OnServerConnectionTerminated();
				}

				if(myKit.myNewsInfo != null) myKit.myNewsInfo.OnServerConnectionTerminated();
                if (myKit.myNewsBodyProvider != null) myKit.myNewsBodyProvider.OnServerConnectionTerminated();
				myKit.SetFirstConnectionAttemptCompleteFlag();

                // Deliberate, bad-credential and alternate-login disconnects clear the connection
                // and stop. Any other cause builds a new connection at once and sets the status to
                // Connecting.
                if (whichConnection.IsDisconnectedOnPurpose)
				{
					myKit.myServerConnection = null;
					myKit.SetConnectionStatus(EConnectionStatus.NotConnected, "Not Connected");
				}
                else if (whichConnection.IsDisconnectedBecauseOfBadCredentials)
				{
					myKit.myServerConnection = null;
					myKit.SetConnectionStatus(EConnectionStatus.NotConnectedBadCredentials, "Not Connected\n\nThe supplied credentials are bad");
				}
                else if (whichConnection.IsDisconnectedBecauseOfAlternateLogin)
                {
                    myKit.myServerConnection = null;
                    myKit.SetConnectionStatus(EConnectionStatus.NotConnectedAltLogin, "Not Connected\n\nYou logged in\nfrom another location");
                } 
				else
				{
					myKit.myServerConnection = new ServerConnection(myKit, myKit.myAddress, myKit.myPort, myKit.myUsername, myKit.myPassword, myKit.myServerConnectionListener, myKit.myRouteMap, myKit.myNetworkProxy);
					string desc = "Connecting";
					// The description gets the last disconnect message appended only when there is
					// one.
					if(ServerConnection.LastDisconnectMessage != "")
					{
						desc += "\n\nLast Connection Status:\n" + ServerConnection.LastDisconnectMessage;
					}
                    myKit.SetConnectionStatus(EConnectionStatus.Connecting, desc);
				}
			}

			public void OnConnectionAttemptFailed(ServerConnection whichConnection, Exception e)
			{
                if (myKit.amIDisposed || myKit.amIHibernating || whichConnection != myKit.myServerConnection)
				{
					return;
				}

				// Trackers receive the exception; news objects are not notified of failed
				// attempts.
				foreach(SymbolTracker tracker in myKit.myTrackers.Values)
				{
                    tracker.OnConnectionAttemptFailed(e);
				}
				myKit.SetFirstConnectionAttemptCompleteFlag();
			}
		}

		internal void ReconnectToServer()
		{
			// The previous connection is not disconnected here. Its later callbacks are ignored
			// because it is no longer the current connection.
			myServerConnection = new ServerConnection(this, myAddress, myPort, myUsername, myPassword, myServerConnectionListener, myRouteMap, myNetworkProxy);
            SetConnectionStatus(EConnectionStatus.Connecting, "Connection Status: Connecting\n\nAttempting to re-establish connection\nwith the server");
		}

		#endregion

		#region WeatherMapFacet members.

		public IWeatherMap GetWeatherMapFor(string mapName)
		{
			Param.NotNull(mapName);
			// Requests go to the inner WeatherMapFacet, which initWeatherMaps rebuilds on URL
			// changes.
			return myWeatherMapFacet.GetWeatherMapFor(mapName);
		}

		public string[] GetWeatherMapCategories(bool enabledOnly)
		{
			return myWeatherMapFacet.GetWeatherMapCategories(enabledOnly);
		}

		public string[] GetWeatherMapNames(bool enabledOnly)
		{
			return myWeatherMapFacet.GetWeatherMapNames(enabledOnly);
		}

		public string[] GetWeatherMapNamesFor(string categoryName, bool enabledOnly)
		{
			Param.NotNull(categoryName);
			return myWeatherMapFacet.GetWeatherMapNamesFor(categoryName, enabledOnly);
		}

		public bool IsMapListDownloaded
		{
			get
			{
				return myWeatherMapFacet.IsMapListDownloaded;
			}
		}

		private string myWeatherMapInfoUrl = null;
		public string WeatherMapInfoUrl
		{
			get
			{
				return myWeatherMapInfoUrl;
			}

			set
			{
				Param.Check(true);
				// Assigning the same URL does nothing; a different one rebuilds the inner facet
				// and raises MapListChangedEvent.
				if(myWeatherMapInfoUrl == value) return;
				myWeatherMapInfoUrl = value;
				initWeatherMaps();
			}
		}

		public event WeatherMapFacetEventHandler MapListChangedEvent
		{
            // Same lock-free compare-and-retry subscription as the other events in this class.
            add
            {
				WeatherMapFacetEventHandler oldValue;
				WeatherMapFacetEventHandler currentValue;
				currentValue = myWeatherFacetEventHandler;

				do
				{
					oldValue = currentValue;
					WeatherMapFacetEventHandler newValue = (WeatherMapFacetEventHandler)Delegate.Combine(oldValue, value);
					currentValue = System.Threading.Interlocked.CompareExchange<WeatherMapFacetEventHandler>(ref myWeatherFacetEventHandler, newValue, oldValue);
				}
				while (currentValue != oldValue);
            }
			
			remove
			{                 
				WeatherMapFacetEventHandler oldValue;
				WeatherMapFacetEventHandler currentValue;
				currentValue = myWeatherFacetEventHandler;

				do
				{
					oldValue = currentValue;
					WeatherMapFacetEventHandler newValue = (WeatherMapFacetEventHandler)Delegate.Remove(oldValue, value);
					currentValue = System.Threading.Interlocked.CompareExchange<WeatherMapFacetEventHandler>(ref myWeatherFacetEventHandler, newValue, oldValue);
				}
				while (currentValue != oldValue);
            }
        }

        /// <summary>
        /// Subscribers to this kit's MapListChangedEvent; OnMapListChanged invokes them with the
        /// kit as the source.
        /// </summary>
        WeatherMapFacetEventHandler myWeatherFacetEventHandler;

		private WeatherMapFacet myWeatherMapFacet = null;
		private void initWeatherMaps(string wmInfoUrl)
		{
			myWeatherMapInfoUrl = wmInfoUrl;
			initWeatherMaps();
		}

		/// <summary>
		/// The old facet is released first so it no longer raises events. The new one uses the
		/// current URL and route map, and an immediate notification makes subscribers re-read the
		/// map list.
		/// </summary>
		private void initWeatherMaps()
		{
			deinitWeatherMaps();
			myWeatherMapFacet = new WeatherMapFacet(myWeatherMapInfoUrl, myRouteMap);
			myWeatherMapFacet.MapListChangedEvent += new WeatherMapFacetEventHandler(OnMapListChanged);
			OnMapListChanged(myWeatherMapFacet);
		}
		private void deinitWeatherMaps()
		{
			if(myWeatherMapFacet != null)
			{
				// Unsubscribing with a new delegate works because delegates over the same target
				// and method compare equal.
				myWeatherMapFacet.MapListChangedEvent -= new WeatherMapFacetEventHandler(OnMapListChanged);
				myWeatherMapFacet.Dispose();
				myWeatherMapFacet = null;
			}
		}

		private void OnMapListChanged(IWeatherMapFacet source)
		{
			if(myWeatherFacetEventHandler != null)
			{
				// Subscribers receive the kit, not the inner facet, as the source.
				myWeatherFacetEventHandler(this);
			}
		}

        #endregion

        #region Time series snapshot.

        public TimeSeriesSnapshot GetRange(SymbolName symbol, Aggregation aggregation, DateTime from, DateTime to)
        {
            // Passes whichever connection is current, which is null when none exists.
            ServerConnection serverConnection = GetServerConnection();
            return QuantumSeriesSnapshotFacet.GetRange(serverConnection, symbol, aggregation, from, to);
        }

        public TimeSeriesSnapshot GetTail(SymbolName symbol, Aggregation aggregation, int count)
        {
            ServerConnection serverConnection = GetServerConnection();
            return QuantumSeriesSnapshotFacet.GetTail(serverConnection, symbol, aggregation, count);
        }
        #endregion

		#region IFuturesChainFacet and IOptionChainFacet members.

		public IFuturesChain GetFuturesChainFor(string root)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			// A new chain object is created on each call and tied to this kit.
			return new QuantumFuturesChain(this, root);
		}

		public IOptionChain GetOptionChainFor(string root)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			return new QuantumOptionChain(this, root);
		}
		#endregion

		#region VWAPCalcFacet and MarketDepthFacet members.

		public DalleZo.Avalanche.VWAPCalc.IVWAPCalc GetVWAPCalcFor(SymbolName symbol, DateTime from, DateTime to,
			double minPrice, double maxPrice, int minSize, int maxSize)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			// Each call creates a new calculator for the given time window and price and size
			// limits.
			return new QuantumVWAPCalc(this, symbol, from, to, minPrice, maxPrice, minSize, maxSize);
		}

		public DalleZo.Avalanche.MarketDepth.IMarketDepth GetMarketDepthFor(SymbolName symbol)
		{
			Param.Check(MessageQueuePoster.IsPostingThread);
			return new QuantumMarketDepth(this, symbol);
		}
		#endregion

		#region SymbolValidityCheckerFactory members.

		public DalleZo.Utility.SymbolValidityChecker GetSymbolValidityChecker()
		{
			// The checker is wrapped in SymbolValidityChecker_Encoding before it is returned.
			return new SymbolValidityChecker_Encoding(new QuantumSymbolValidityChecker());
		}
		#endregion
	}
}
