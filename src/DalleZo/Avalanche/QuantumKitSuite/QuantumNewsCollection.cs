/*
 * Keeps a server-backed collection of news stories that match a filter. The constructor copies the
 * filter and narrows its services to those the server supports. It then either requests the
 * initial download or marks the collection Ok at once. A reply with protocol 4 is parsed into a
 * QuantumNewsUpdate and run through the kit, and the status is then set to Ok. Extend loads older
 * stories by opening a second collection from the kit whose filter ends just after the oldest held
 * story; once that collection reports Ok, its stories are merged and it is released. Disposal
 * cancels any extension, unsubscribes on the server and removes the collection from the kit.
 */
namespace DalleZo.Avalanche.QuantumKitSuite
{
	using System ;
	using System.Collections ;
	using System.IO ;
	using System.Diagnostics ;
	using DalleZo.Avalanche.Utility ;
	using DalleZo.Avalanche.Utility.News ;
	using DalleZo.Avalanche.KitSupport ;
	using DalleZo.Avalanche.News ;
	using DalleZo.Utility ;

    internal sealed class QuantumNewsCollection : MDSNewsCollection, IExtendable
    {
		// Protocol:
		//   jmaf?news&t=e&f=<filter>&u=<y|n>&w=<a|f>
		//
		//   t=e: request news extraction
		//   f=<filter>: news filter (composed by ToServerString())
		//   u=<y|n>: subscribe to updates (y) or one-time snapshot (n)
		//   w=<a|f>: do NOT wait (a) or wait (f) for completion

        public QuantumNewsCollection(
            NewsFilter filter,
            int capacity,
            QuantumKit kit,
            bool request )
            : base( new MDSNewsFilter( filter ), capacity )
        {
            Param.Check( kit != null ) ;

			mySession = kit ;
			myInitialRequest = request ;
			myRequestFilter = new MDSNewsFilter( filter ) ;

			object[] symbol = filter[ StandardNewsAttributes.SYMBOL ] ;
			// With a non-empty first symbol the collection is marked Ok and the constructor
			// returns here, so no service filtering and no initial request take place.
			if ( symbol != null && symbol.Length > 0 && (string)symbol[0] != "" )
			{
				// this is detailed news request
				// enable it.
				base.SetStatus( StatusCode.Ok, new SimpleStatusDescription("OK")) ;
				return ;
			}

			NewsServerInfo newsInfo = kit.GetNewsServerInfo() ;
			ArrayList supportedServices = null ;
			if ( newsInfo.Fields != null )
			{
				supportedServices = new ArrayList( NewsHelpers.GetNewsServiceNames( newsInfo, false ) ) ;
				object[] services = filter[ StandardNewsAttributes.SERVICE ] ;
				if ( services != null && services.Length > 0 )
				{
					ArrayList requestedServices = new ArrayList( services ) ;
					// The index advances only when an entry is kept, because RemoveAt shifts the
					// next entry into slot i. Requested A, X, B with A and B supported leaves A,
					// B. Names are trimmed only for the comparison and are stored as given.
					for ( int i = 0 ; i < requestedServices.Count ; )
					{
						string name = ((string) requestedServices[i]).Trim() ;
						if ( supportedServices.Contains( name ) )
						{
							++i ;
							continue ;
						}

						requestedServices.RemoveAt( i ) ;
					}
				
					if ( requestedServices.Count == 0 )
					{
						// StatusCode.Ok is a legitimate status of this collection;
						// this collection needs to stay connected because the user
						// may add services later by changing the kit filter.
						base.SetStatus( StatusCode.Ok, new SimpleStatusDescription("OK")) ;
						return ;
					}

					// if the new list is different from requested, update the filter
					if ( requestedServices.Count != services.Length )
					{
						// When every requested service was supported the count is unchanged and
						// the request filter is left alone.
						myRequestFilter[ StandardNewsAttributes.SERVICE ]	= requestedServices.ToArray() ;
					}
				}
			}

			if ( myInitialRequest )
			{
				RequestInitialCollection() ;
			}
			else
			{
				base.SetStatus( StatusCode.Ok, new SimpleStatusDescription("OK")) ;
			}
        }

		#region Construction

		// ----------------------------------------------------
		// Properties
		// ----------------------------------------------------
		public NewsFilter RequestFilter
		{
			get
			{
				return myRequestFilter ;
			}
		}

		// ----------------------------------------------------
		// Operations
		// ----------------------------------------------------

		public void RequestInitialCollection()
		{
			// While the download is pending the status is Disabled with "Downloading". When
			// disconnected the status becomes Connecting, and OnServerConnectionEstablished
			// retries if an initial request was asked for.
			if ( mySession.IsConnected() )
			{
				base.SetStatus( StatusCode.Disabled, new SimpleStatusDescription( "Downloading" ) ) ;
				mySession.GetServerConnection().Submit( new RequesterDelegate( this.MyCollectionRequester), new ResponseHandlerDelegate( this.MyResponseHandler ) ) ;
			}
			else
			{
				base.SetStatus( StatusCode.Connecting, new SimpleStatusDescription( "Disconnected from the server" ) ) ;
			}
		}

		private void MyCollectionRequester(BinaryWriter outStream, int sequence )
		{
			// The filter is rendered by ToServerString at send time, so the command reflects any
			// service narrowing done in the constructor.
			string cmdString = "jmaf?news&t=e&f=" + myRequestFilter.ToServerString() + "&u=y&w=a" ;
			CommandPackager.SendCommand(outStream, cmdString, sequence);
		}
	  
		private void MyResponseHandler(BinaryReader inStream)
		{
			int protocol = QuantumReader.ReadInt32( inStream ) ;
			if ( 4 != protocol )
			{
				throw new ServerProblemException( "QuantumNewsCollection: unexpected protocol number" ) ;
			}

			QuantumNewsUpdate update = new QuantumNewsUpdate( mySession, true ) ;
			update.Read( inStream ) ;
			update.Run() ;

			base.SetStatus( StatusCode.Ok, new SimpleStatusDescription("OK") ) ;
		}

		// MDSNewsCollection RefCounted virtuals
		protected override void dispose()
		{
			// Runs in this order: the extension collection is released, then the server
			// subscription is cancelled by collection ID, then the kit forgets this collection,
			// and only then does the base class dispose.
			cancelExtension() ;

			RequestSubscription( false ) ;

			mySession.RemoveNewsCollection( this ) ;

			base.dispose() ;
		}
  
		public void RequestSubscription( bool subscribe )
		{
			// Subscribing sends the full filter, while unsubscribing identifies the collection
			// only by its CollectionID. Both go through a QuantumNewsNotifier.
			string updatesRequest = "&u=" + ( subscribe ? "y" : "n" ) ;
			if ( subscribe )
			{
				updatesRequest += "&f=" + myRequestFilter.ToServerString() ;
			}
			else
			{
				updatesRequest += "&c=" + myRequestFilter.CollectionID ;
			}
			QuantumNotifier notifier = new QuantumNewsNotifier( mySession, myRequestFilter.CollectionID ) ;
			notifier.Notify( updatesRequest, null, null ) ;
		}

		public void OnServerConnectionEstablished()
		{
			if ( myInitialRequest )
			{
				RequestInitialCollection() ;
			}
		}

		public void OnServerConnectionTerminated()
		{
			base.SetStatus( StatusCode.Connecting, new SimpleStatusDescription( "Disconnected from the server" ) ) ;
		}
		#endregion			// Construction

		#region Implementation
		// IExtendable
		public override bool CanExtend
		{
			get
			{
				// Extension stops once Count reaches Capacity, and also once an earlier extension
				// left ApplyExtension returning zero.
				if ( Count >= Capacity )
				{
					return false ;
				}

                return myCanExtend ;
			}
		}

		public override bool IsExtending
		{
			get
			{
                return myExtensionCollection != null ;
			}
		}

		/// <summary>
		/// Returns false when extension is impossible or ExtensionLength is zero. While an
		/// extension is already running it returns true without starting another.
		/// </summary>
		public override bool Extend()
		{
			if ( ! CanExtend )
			{
				return false ;
			}

            if ( ExtensionLength == 0 )
            {
                return false ;
            }

			if ( IsExtending )
			{
				return true ;
			}

            startExtension() ;

			return true ;
		}

		public override ulong ExtensionLength
		{
			get
			{
                return myExtensionLength ;
			}
			set
			{
				myExtensionLength = value ;
			}
		}

        private void cancelExtension()
        {
            if ( myExtensionCollection != null )
            {
                myExtensionCollection.newsCollectionChangedEvent -= ExtensionCollection_ChangedEvent ;
                myExtensionCollection.StatusChangedEvent -= ExtensionCollection_StatusChangedEvent ;
                myExtensionCollection.DecrementRefCount() ;
                myExtensionCollection = null ;
            }
        }

        void startExtension()
        {
            // An empty collection has no oldest story, so nothing starts and IsExtending stays
            // false.
            MDSNewsStory oldestStory = OldestStory ;
            if ( oldestStory == null )
            {
                return ;
            }

            MDSNewsFilter origFilter = myRequestFilter as MDSNewsFilter ;

            MDSNewsFilter filter = origFilter.Clone() ;

            DateTime oldestTime = (DateTime)oldestStory[ MDSNewsFields.TIME ] ;
            ulong count = 1 ;
            // Counts the stories that share the oldest timestamp. It starts from one and scans
            // from index 1 until the first story with a different time.
            for ( int i = 1 ; i < Count ; ++ i )
            {
                NewsStory candidate = GetStoryAt( i ) ;
                DateTime t = (DateTime)candidate[ StandardNewsFields.TIME ] ;
                if ( t != oldestTime )
                {
                    break ;
                }
                ++ count ;
            }

            // The end time is pushed one second past the oldest story so that its whole second is
            // covered, and the count grows by the stories already held at that time. With
            // ExtensionLength 200 and three stories at the oldest time, the request asks for 203
            // stories ending one second later.
            DateTime nextTime = oldestTime ;
            nextTime = nextTime.AddSeconds( 1 ) ;
            filter.EndTime = nextTime ;
            filter.Count = this.ExtensionLength + count ;

            // The handlers are attached right after the kit returns the collection. IsExtending is
            // true from here until the download finishes or is cancelled.
            myExtensionCollection = mySession.GetNewsCollectionFor( filter ) ;
            myExtensionCollection.newsCollectionChangedEvent += ExtensionCollection_ChangedEvent ;
            myExtensionCollection.StatusChangedEvent += ExtensionCollection_StatusChangedEvent ;
 
            FireExtensionStarted() ;
        }

        void OnExtensionCollectionDownloaded()
        {
            NewsStory[] stories = myExtensionCollection.Stories ;

            // The handlers are detached before the reference is released, so no later event from
            // the extension collection reaches this one.
            myExtensionCollection.newsCollectionChangedEvent -= ExtensionCollection_ChangedEvent ;
            myExtensionCollection.StatusChangedEvent -= ExtensionCollection_StatusChangedEvent ;

            int cleanSize = ApplyExtension( stories ) ;

            // if there is at least one clean candidate, we can extend ;
            // otherwise we cannot (e.g., when ExtensionLength < # of stories 
            // in the current second.
            myCanExtend = ( cleanSize > 0 ) ;

            Debug.Assert( myCanExtend ) ;

            myExtensionCollection.DecrementRefCount() ;
            myExtensionCollection = null ;

            FireExtensionFinished() ;
        }

        void ExtensionCollection_ChangedEvent( NewsCollection source, NewsCollectionUpdate update )
        {
        }

        void ExtensionCollection_StatusChangedEvent( StatusSource source )
        {
            // Any status other than Ok is ignored, so the extension stays open until Ok arrives or
            // cancelExtension runs.
            if ( source.StatusCode == StatusCode.Ok )
            {
                OnExtensionCollectionDownloaded() ;
                return ;
            }
        }

        const ulong DEFAULT_EXTENSION_LENGTH = 200 ;
        QuantumKit mySession ;
        NewsFilter myRequestFilter ;

        bool myInitialRequest ;
        /// <summary>
        /// Cleared when an extension yields no clean stories, which makes CanExtend false from then
        /// on.
        /// </summary>
        bool myCanExtend = true ;
        ulong myExtensionLength = DEFAULT_EXTENSION_LENGTH ;

        NewsCollection myExtensionCollection ;
		#endregion			// Implementation

		#region Helpers
		// QuantumNewsCollectionNotifier
		private class QuantumNewsNotifier : QuantumNotifier
		{
			public QuantumNewsNotifier( QuantumKit session, UInt64 collectionID )
			{
				Param.check( session != null ) ;

				mySession = session ;
				myCollectionID = collectionID.ToString() ;
			}

			/// <summary>
			/// These overrides give the base notifier its command prefix, the collection ID as a
			/// decimal string, the session and the expected protocol number 5.
			/// </summary>
			protected override string CreateInitialCommand()
			{
				return "jmaf?news&t=n&w=a" ;
			}

			protected override string CreateIDString()
			{
				return myCollectionID ;
			}

			protected override QuantumKit GetSession()
			{
				return mySession ;
			}
			protected override int GetProtocol()
			{
				return 5 ;
			}

			private string myCollectionID ;
			private QuantumKit mySession ;
		}
		#endregion			// Helpers
	}
}
