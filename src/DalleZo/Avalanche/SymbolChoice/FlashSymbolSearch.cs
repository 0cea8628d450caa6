/*
 * Lets a user pick either a symbol root or an explicit set of symbols, then downloads instrument
 * details for that choice. FlashSymbolSearch.Choose runs the dialog and returns an
 * SRootOrSymbolSet. InstrumentInfoDownloader.Get turns that choice into a running download, with a
 * RootInfoDownloader for a root or a SymbolSetInfoDownloader for a symbol set. Each downloader
 * maps the status of its search to an EDownloadState and raises its event only on a real change,
 * and the wrapper re-raises those events as its own. Results are read afterwards as InstrumentInfo
 * arrays carrying symbol, type and, for options, the option terms.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche;
using DalleZo.Utility.Serialization;
using System.Threading;

namespace DalleZo.Avalanche.SymbolChoice
{
	/// <summary>
	/// Holds one search request: either a root string or an array of symbols. A null value and a
	/// zero-length value both count as absent, so a root of "" with no symbols is IsEmpty. Both may
	/// be set; InstrumentInfoDownloader.Start then uses the root.
	/// </summary>
	[ Serializable ]
	public struct
	SRootOrSymbolSet
	{
		public string Root;
		public string[] SymbolSet;

		public bool IsEmpty { get { return !IsRoot && !IsSymbolSet; } }
		public bool IsRoot			{ get { return Root != null && Root.Length!= 0; } }
		public bool IsSymbolSet		{ get { return SymbolSet != null && SymbolSet.Length!= 0; } }
	}


	/// <summary>
	/// Serializable snapshot of one instrument, built either from a search hit or from a downloaded
	/// record; OptionInfo is non-null only for options.
	/// </summary>
	[ Serializable ]
	public class
	InstrumentInfo
	{
		public string	  Symbol;
		public InstrumentType InstrumentType;
		public OptionInstrumentInfo OptionInfo;


		public
		InstrumentInfo(
			SearchedInstrument	info
			)
		{
			Symbol= info.Symbol;
			InstrumentType= info.InstrumentType;
			// Option terms are copied only when the hit's runtime type is
			// SearchedOptionInstrument; other hits leave OptionInfo null.
			SearchedOptionInstrument	option= info as SearchedOptionInstrument;
			if( option != null )
			{
				OptionInfo= new OptionInstrumentInfo( option );
			}
			else
			{
				OptionInfo= null;
			}
		}


		public
		InstrumentInfo(
			DalleZo.Avalanche.RecordSuite.Record	r
			)
		{
			Symbol= ((SymbolName)r.ReadField(Avalanche.RecordSuite.StandardRecordFields.SYMBOL)).ToString( );
			InstrumentType= (InstrumentType)r.ReadField(Avalanche.RecordSuite.StandardRecordFields.TYPE );
			// Option fields are read from the record only when the type reports IsOption.
			if( InstrumentType.IsOption )
			{
				OptionInfo= new OptionInstrumentInfo( r );
			}
			else
			{
				OptionInfo= null;
			}
		}
	}


	[ Serializable ]
	public class
	OptionInstrumentInfo
	{
		public	 bool		IsCall;
		public	 int		Month;
		public	 int		Year;
		public	 int		Strike;
		public	 string		Underlyer;


		public
		OptionInstrumentInfo(
			SearchedOptionInstrument	info
			)
		{
			IsCall= info.IsCall;
			Month= info.Month;
			Year= info.Year;
			Strike= info.Strike;
			Underlyer= info.Underlyer;
		}


		public
		OptionInstrumentInfo(
			DalleZo.Avalanche.RecordSuite.Record	r
			)
		{
			// The record stores a put flag, so IsCall is its negation; Strike is kept as the raw
			// integer field as read.
			IsCall= !(bool)r.ReadField(Avalanche.RecordSuite.StandardRecordFields.IS_PUT);
			Month= (int)r.ReadField( Avalanche.RecordSuite.StandardRecordFields.OPTION_MONTH );
			Year= (int)r.ReadField( Avalanche.RecordSuite.StandardRecordFields.OPTION_YEAR );
			Strike= (int)r.ReadField( Avalanche.RecordSuite.StandardRecordFields.RAW_STRIKE );
			Underlyer= (string)r.ReadField(Avalanche.RecordSuite.StandardRecordFields.UND_INSTRUMENT );
		}


		public bool
			IsPut
		{
			get { return !IsCall; }
		}
	}


	public class
	FlashSymbolSearch
	{
		public FlashSymbolSearch( )
		{
		}


		/// <summary>
		/// Shows the quick search dialog and turns its outcome into a request. Cancel gives an
		/// empty result. Yes opens the list picker seeded with the typed text and keeps its pick as
		/// a symbol set. Any other result takes the typed text as a root. Example: OK with text ""
		/// yields Root "", which IsEmpty treats as no choice.
		/// </summary>
		static public SRootOrSymbolSet
		Choose(
			string				caption,
			string				initString,
			DalleZo.Avalanche.KitSupport.Kit		kit,
			System.Windows.Forms.Control	parentCtl
			)
		{
			SRootOrSymbolSet	rc;
			rc.SymbolSet= null;
			rc.Root= null;

			QuickSymbolSearchDialog		dlg= new QuickSymbolSearchDialog( initString );
			dlg.Text= caption;
			DialogResult				dr= dlg.ShowDialog( parentCtl );
			string						query= dlg.txtSymbol.Text;
			dlg.Dispose( );

			if( dr != DialogResult.Cancel )
			{
				if( dr == DialogResult.Yes )
				{
					// user chose one from the list
					string[]	set= SymbolChoice.Choose( kit, parentCtl, new System.Drawing.Point( 0, 0 ), new SymbolName( query ), true );
					// however, we might learn that the choice is not a valid symbol
					if( set != null && set.Length > 0 )
					{
						rc.SymbolSet= set;
					} 
				}
				else
				{
					rc.Root= query;
				}
			}

			return rc;
		}
	}


	/// <summary>
	/// Follows one live instrument search for a root and reflects its status in State. It holds at
	/// most one search at a time; Start, Cancel, Clear and Dispose each release the previous one
	/// first.
	/// </summary>
	public class
	RootInfoDownloader
		: IDisposable
	{
		private EDownloadState		myState;
		private RootInfoDownloader.StatusChangedHandler		myStatusChangedHandler;

		private DalleZo.Avalanche.InstrumentSearchFacet	myInstrumentSearchFacet;
		private LiveInstrumentSearch							myInstrumentSearch= null;
		private string											myRoot= null;


		public delegate void
		StatusChangedHandler(
			RootInfoDownloader	source
			);


		public
		RootInfoDownloader(
			Kit	kit
			)
		{
			// A kit that does not offer InstrumentSearchFacet leaves this null, and every later
			// Start then returns false.
			myInstrumentSearchFacet= kit as InstrumentSearchFacet;
		}


		public virtual void
		Dispose( )
		{
			deinitSearch( );
		}


		/// <summary>
		/// Returns false when the kit has no search facet or no search can be had for the root;
		/// State is then left as it was. On success State may already be Completed or Error on
		/// return, because initSearch reports the current status at once.
		/// </summary>
		public bool
		Start(
				string	root
			)
		{
			if( myInstrumentSearchFacet == null )
			{
				return false;
			}

			deinitSearch( );

			return initSearch( root );
		}


		/// <summary>
		/// Root and Result become null, and State becomes Canceled, notifying listeners unless it
		/// already was Canceled.
		/// </summary>
		public void
		Cancel(
			)
		{
			deinitSearch( );
			SetState( EDownloadState.Canceled );
		}


		public void
		Clear(
			)
		{
			deinitSearch( );
			SetState( EDownloadState.Idle );
		}


		public EDownloadState
		State
		{
			get
			{
				return myState;
			}
		}


		public string
		Root
		{
			get
			{
				return myRoot;
			}
		}


		/// <summary>
		/// Builds a fresh InstrumentInfo for each current hit on every read; null when no search is
		/// held, for instance after Cancel or Clear.
		/// </summary>
		public InstrumentInfo[]
		Result
		{
			get
			{
				if( myInstrumentSearch == null )
				{
					return null;
				}

				SearchedInstrument[]	hits= myInstrumentSearch.Hits;
				InstrumentInfo[]	rc= new InstrumentInfo[ hits.Length ];
				for( int i= 0; i!= hits.Length; ++i )
				{
					rc[ i ]= new InstrumentInfo( hits[i] );
				}

				return rc;
			}
		}


		/// <summary>
		/// Subscribes without a lock. Each pass combines the new handler with the list just read
		/// and stores the result only if the field still holds that same list, compared by
		/// reference. If another thread changed it meanwhile, the loop retries with the newer list.
		/// </summary>
		public event RootInfoDownloader.StatusChangedHandler
			StatusChanged
		{
			add
			{
				RootInfoDownloader.StatusChangedHandler	o;
				RootInfoDownloader.StatusChangedHandler	n= myStatusChangedHandler;
				do
				{
					o= n;
					RootInfoDownloader.StatusChangedHandler	v= (RootInfoDownloader.StatusChangedHandler)Delegate.Combine( o, value );
					n= System.Threading.Interlocked.CompareExchange<RootInfoDownloader.StatusChangedHandler>( ref myStatusChangedHandler, v, o );
				}
				while( (object)n != (object)o );
			}
			remove
			{
				RootInfoDownloader.StatusChangedHandler	o;
				RootInfoDownloader.StatusChangedHandler	n= myStatusChangedHandler;
				do
				{
					o= n;
					RootInfoDownloader.StatusChangedHandler	v= (RootInfoDownloader.StatusChangedHandler)Delegate.Remove( o, value );
					n= System.Threading.Interlocked.CompareExchange<RootInfoDownloader.StatusChangedHandler>( ref myStatusChangedHandler, v, o );
				}
				while( (object)n != (object)o );
			}
		}


		public string
		Description
		{
			get { return myRoot; }
		}

		#region Helpers
		/// <summary>
		/// Raises StatusChanged only on a real change, so repeated reports of the same search
		/// status reach listeners once; handlers run synchronously on the thread that reports the
		/// status.
		/// </summary>
		private void
		SetState(
			EDownloadState	newState
			)
		{
			if( myState != newState )
			{
				myState= newState;
				if( myStatusChangedHandler != null )
				{
					myStatusChangedHandler( this );
				}
			}
		}
		#endregion


		#region Search helpers
		private bool
		initSearch(
			string		root
			)
		{
			if( myInstrumentSearchFacet == null )
			{
				return false;
			}

			myInstrumentSearch= myInstrumentSearchFacet.GetInstrumentSearchFor( root );
			if( myInstrumentSearch == null )
			{
				return false;
			}

			myRoot= root;
			// Attached before the manual call below, so a status change arriving between the two
			// is not lost.
			myInstrumentSearch.StatusChangedEvent+= new StatusChanged( InstrumentSearch_StatusChangedEvent );
			// in case we are already done
			InstrumentSearch_StatusChangedEvent( myInstrumentSearch );
			return true;
		}


		private void
		deinitSearch(
			)
		{
			if( myInstrumentSearch != null )
			{
				// Detaching before CancelSearch keeps any status change raised by the cancellation
				// from reaching this object, so Cancel and Clear decide the final state.
				myInstrumentSearch.StatusChangedEvent-= new StatusChanged( InstrumentSearch_StatusChangedEvent );
				myInstrumentSearch.CancelSearch( );

				// Releases this object's hold on the search; the root is forgotten with it, so
				// Root and Description read null afterwards.
				myInstrumentSearch.DecrementRefCount( );
				myInstrumentSearch = null;
				myRoot= null;
			}
		}


		private void
		InstrumentSearch_StatusChangedEvent(
			StatusSource	source
			)
		{
			// Ok maps to Completed, Error to Error and Downloading to Searching; any other code
			// leaves the state untouched.
			switch( source.StatusCode )
			{
				case StatusCode.Ok:
					SetState( EDownloadState.Completed );
					break;

				case StatusCode.Error:
					SetState( EDownloadState.Error );
					break;

				case StatusCode.Downloading:
					SetState( EDownloadState.Searching );
					break;

				default:
					break;
			}
		}
		#endregion
	}


	/// <summary>
	/// Looks up a fixed list of symbols through an InstrumentSet and derives one overall state from
	/// the per-instrument statuses. The InstrumentSource is created once per downloader and kept
	/// across restarts; only the set is replaced on each Start.
	/// </summary>
	public class
	SymbolSetInfoDownloader
		: IDisposable
	{
		private		EDownloadState	myState;
		public delegate void
		StatusChangedHandler(
			SymbolSetInfoDownloader	source
			);
		private SymbolSetInfoDownloader.StatusChangedHandler	myStatusChangedHandler;


		private DalleZo.Avalanche.InstrumentSuite.InstrumentSource	myInstrumentSource= null;
		private DalleZo.Avalanche.InstrumentSuite.InstrumentSet				myInstrumentSet= null;

		private string[]											mySearchedSymbolNames= null;


		public
		SymbolSetInfoDownloader(
			Kit	kit
			)
		{
			myInstrumentSource= new InstrumentSource( kit );
		}


		public void
		Dispose(
			)
		{
			deinitSearch( );

			if( myInstrumentSource != null )
			{
				myInstrumentSource.Dispose( );
			}
		}


		public bool
		Start(
			string[]	symbolNames
			)
		{
			// State goes to Searching before the lookup starts, so listeners see Searching and
			// then, possibly within this call, Completed or Error. Init fails only when there is
			// no instrument source, which reports Error and returns false.
			deinitSearch( );

			SetState( EDownloadState.Searching );
			if( !initSearch( symbolNames ) )
			{
				SetState( EDownloadState.Error );
				return false;
			}

			return true;
		}


		public void
			Cancel(
			)
		{
			deinitSearch( );
			SetState( EDownloadState.Canceled );
		}


		public void
			Clear(
			)
		{
			deinitSearch( );
			SetState( EDownloadState.Idle );
		}


		public EDownloadState
			State
		{
			get { return myState; }
		}


		/// <summary>
		/// Reads the symbols back from the current instrument set rather than from the names passed
		/// to Start; null once Cancel or Clear has released the set.
		/// </summary>
		public string[]
			SymbolNames
		{
			get
			{
				if( myInstrumentSet == null )
				{
					return null;
				}
				return myInstrumentSet.GetAllSymbols( );
			}
		}


		/// <summary>
		/// Only a Completed download yields a result. Names are visited in the order passed to
		/// Start, and any name missing from the set or whose status is not Ok is skipped. So with
		/// A, B, C where B failed, the array holds A and C.
		/// </summary>
		public InstrumentInfo[]
		Result
		{
			get
			{
				if( State != EDownloadState.Completed )
				{
					return null;
				}

				ArrayList	result= new ArrayList( );

				foreach( string name in mySearchedSymbolNames )
				{
					Instrument	i= myInstrumentSet[ name ];
					if( i != null && i.StatusCode == StatusCode.Ok )
					{
						result.Add( new InstrumentInfo( i.GetInnerRecord( ) ) );
					}
				}

				return (InstrumentInfo[])result.ToArray( typeof( InstrumentInfo ) );
			}
		}

		#region Events
		/// <summary>
		/// Same compare-and-retry lock-free subscription as RootInfoDownloader.StatusChanged.
		/// </summary>
		public event SymbolSetInfoDownloader.StatusChangedHandler
			StatusChanged
		{
			add
			{
				SymbolSetInfoDownloader.StatusChangedHandler	o;
				SymbolSetInfoDownloader.StatusChangedHandler	n= myStatusChangedHandler;
				do
				{
					o= n;
					SymbolSetInfoDownloader.StatusChangedHandler	v= (SymbolSetInfoDownloader.StatusChangedHandler)System.Delegate.Combine( o, value );
					n= System.Threading.Interlocked.CompareExchange<SymbolSetInfoDownloader.StatusChangedHandler>( ref myStatusChangedHandler, v, o );
				}
				while( (object)n != (object)o );
			}
			remove
			{
				SymbolSetInfoDownloader.StatusChangedHandler	o;
				SymbolSetInfoDownloader.StatusChangedHandler	n= myStatusChangedHandler;
				do
				{
					o= n;
					SymbolSetInfoDownloader.StatusChangedHandler	v= (SymbolSetInfoDownloader.StatusChangedHandler)System.Delegate.Remove( o, value );
					n= System.Threading.Interlocked.CompareExchange<SymbolSetInfoDownloader.StatusChangedHandler>( ref myStatusChangedHandler, v, o );
				}
				while( (object)n != (object)o );
			}
		}
		#endregion


		/// <summary>
		/// Shows at most three searched names: A, B, C, D becomes "A, B, C, ...", while three or
		/// fewer are joined in full.
		/// </summary>
		public string
		Description
		{
			get
			{
				if( mySearchedSymbolNames.Length >3 )
				{
					return string.Join( ", ", mySearchedSymbolNames, 0, 3 ) + ", ...";
				}
				return string.Join( ", ", mySearchedSymbolNames );
			}
		}

		#region Helpers
		private void
		SetState(
				EDownloadState	newState
			)
		{
			if( myState != newState )
			{
				myState= newState;
				if( myStatusChangedHandler != null )
				{
					myStatusChangedHandler( this );
				}
			}
		}
		#endregion

		#region Search Helpers
		private bool
		initSearch(
			string[]	symbolNames
			)
		{
			// The names are kept even when init fails, so Description and Result refer to the
			// latest Start.
			mySearchedSymbolNames= symbolNames;
			if( myInstrumentSource == null )
			{
				return false;
			}
			myInstrumentSet= new InstrumentSet( myInstrumentSource );
			myInstrumentSet.AddRange( symbolNames );
			// Attached before the lookups are triggered, so status changes they cause reach the
			// handler.
			myInstrumentSet.StatusChangedEvent+= new StatusChanged(InstrumentSet_StatusChangedEvent);

			// trigger the lookup
			foreach( Instrument i in myInstrumentSet.GetAllInstruments( ) )
			{
				// The value read is discarded; only the property access matters.
				InstrumentType	type= i.InstrumentType;
			}

			// may already be done
			InstrumentSet_StatusChangedEvent( myInstrumentSet );
			return true;
		}


		private void
		deinitSearch(
			)
		{
			if( myInstrumentSet != null )
			{
				// Detaching before Dispose keeps status changes from the released set out of
				// SetState.
				myInstrumentSet.StatusChangedEvent-= new StatusChanged(InstrumentSet_StatusChangedEvent);
				myInstrumentSet.Dispose( );
				myInstrumentSet= null;
			}
		}


		private void
		InstrumentSet_StatusChangedEvent(
			StatusSource	source
			)
		{
			// Error means every instrument failed, and any instrument still busy keeps Searching;
			// otherwise the download is Completed even if some failed. Example: 1 ok, 2 errors, 0
			// busy gives Completed, while 0 ok, 3 errors gives Error. An empty set has a total of
			// 0, equal to its 0 errors, and so reports Error.
			int	nok, nerr, nbusy;
			myInstrumentSet.CountStatuses( out nok, out nbusy, out nerr );
			int	total= nok+nerr+nbusy;
			if( total == nerr )
			{
				SetState( EDownloadState.Error );
			}
			else if( nbusy > 0 )
			{
				SetState( EDownloadState.Searching );
			}
			else
			{
				SetState( EDownloadState.Completed );
			}
		}
		#endregion
	}


	/// <summary>
	/// Front for the two downloaders. It holds at most one of them at a time, chosen by the kind of
	/// request, and forwards State, Result and Description to it. The child's state changes are
	/// re-raised as StateChanged with this object as the source.
	/// </summary>
	public class
	InstrumentInfoDownloader
		: IDisposable
	{
		private DalleZo.Avalanche.KitSupport.Kit		myKit;
		private RootInfoDownloader		myRootDownloader;
		private SymbolSetInfoDownloader	mySymbolSetDownloader;

		public delegate void
		StateChangedHandler(
			InstrumentInfoDownloader	source
			);
		private InstrumentInfoDownloader.StateChangedHandler	myStateChangedHandler;


		public
		InstrumentInfoDownloader(
			Kit	kit
			)
		{
			myKit= kit;
		}


		/// <summary>
		/// Reads back the request written by Serialize and starts it at once; a stored empty
		/// request leaves the downloader Idle.
		/// </summary>
		public
		InstrumentInfoDownloader(
			Kit			kit,
			// deserialize
			IFormatter	formatter,
			Stream		stream
			)
		{
			myKit= kit;
			HierarchicalReadAdapter		adapter= new HierarchicalReadAdapter( formatter, stream );
			SRootOrSymbolSet	srch= (SRootOrSymbolSet)adapter.Deserialize( );
			Start( srch );
		}


		/// <summary>
		/// Writes only the request, not the results, so loading it starts a new download. After
		/// Cancel the child has dropped its root or set, so the request written is empty.
		/// </summary>
		public void
		Serialize(
			IFormatter		formatter,
			Stream			stream
			)
		{
			HierarchicalWriteAdapter	adapter= new HierarchicalWriteAdapter( formatter, stream );
			adapter.Serialize( SearchedFor, "Search" );
			adapter.Flush( );
		}

		#region Public
		public void
		Dispose(
			)
		{
			Clear( );
		}


		/// <summary>
		/// Clears any earlier child first, detaching its listener. A root wins over a symbol set
		/// when both are present, and an empty request returns false and leaves State Idle. The
		/// child is subscribed before its Start, so state changes raised during Start are
		/// forwarded.
		/// </summary>
		public bool
		Start(
			SRootOrSymbolSet	srch
			)
		{
			Clear( );

			if( srch.IsRoot )
			{
				myRootDownloader= new RootInfoDownloader( myKit );
				myRootDownloader.StatusChanged+= new RootInfoDownloader.StatusChangedHandler(RootDownloader_StatusChanged);
				return myRootDownloader.Start( srch.Root );
			}
			else if( srch.IsSymbolSet )
			{
				mySymbolSetDownloader= new SymbolSetInfoDownloader( myKit );
				mySymbolSetDownloader.StatusChanged+= new SymbolSetInfoDownloader.StatusChangedHandler(SymbolSetDownloader_StatusChanged);
				return mySymbolSetDownloader.Start( srch.SymbolSet );
			}
			else
			{
				return false;
			}
		}


		/// <summary>
		/// The child is kept, so State reads Canceled afterwards; Clear instead drops the child,
		/// and State reads Idle.
		/// </summary>
		public void
		Cancel(
			)
		{
			if( myRootDownloader != null )
			{
				myRootDownloader.Cancel( );
			}
			else if( mySymbolSetDownloader != null )
			{
				mySymbolSetDownloader.Cancel( );
			}
		}


		public void
		Clear(
			)
		{
			if( myRootDownloader != null )
			{
				myRootDownloader.StatusChanged-= new RootInfoDownloader.StatusChangedHandler(RootDownloader_StatusChanged);
				myRootDownloader.Dispose( );
				myRootDownloader= null;
			}
			if( mySymbolSetDownloader != null )
			{
				mySymbolSetDownloader.StatusChanged-= new SymbolSetInfoDownloader.StatusChangedHandler(SymbolSetDownloader_StatusChanged);
				mySymbolSetDownloader.Dispose( );
				mySymbolSetDownloader= null;
			}
		}


		public EDownloadState
		State
		{
			get
			{
				if( myRootDownloader != null )
				{
					return myRootDownloader.State;
				}
				else if( mySymbolSetDownloader != null )
				{
					return mySymbolSetDownloader.State;
				}
				else
				{
					return EDownloadState.Idle;
				}
			}
		}


		public DalleZo.Avalanche.KitSupport.Kit
		Kit
		{
			get
			{
				return myKit;
			}
		}


		public InstrumentInfo[]
		Result
		{
			get
			{
				if( myRootDownloader != null )
				{
					return myRootDownloader.Result;
				}
				else if( mySymbolSetDownloader != null )
				{
					return mySymbolSetDownloader.Result;
				}
				else
				{
					return null;
				}
			}
		}


		public event InstrumentInfoDownloader.StateChangedHandler
			StateChanged
		{
			add
			{
				InstrumentInfoDownloader.StateChangedHandler	o;
				InstrumentInfoDownloader.StateChangedHandler	n= myStateChangedHandler;
				do
				{
					o= n;
					InstrumentInfoDownloader.StateChangedHandler	v= (InstrumentInfoDownloader.StateChangedHandler)System.Delegate.Combine( o, value );
					n= System.Threading.Interlocked.CompareExchange<InstrumentInfoDownloader.StateChangedHandler>( ref myStateChangedHandler, v, o );
				}
				while( (object)n != (object)o );
			}
			remove
			{
				InstrumentInfoDownloader.StateChangedHandler	o;
				InstrumentInfoDownloader.StateChangedHandler	n= myStateChangedHandler;
				do
				{
					o= n;
					InstrumentInfoDownloader.StateChangedHandler	v= (InstrumentInfoDownloader.StateChangedHandler)System.Delegate.Remove( o, value );
					n= System.Threading.Interlocked.CompareExchange<InstrumentInfoDownloader.StateChangedHandler>( ref myStateChangedHandler, v, o );
				}
				while( (object)n != (object)o );
			}
		}


		public string
		Description
		{
			get
			{
				if( myRootDownloader != null )
				{
					return myRootDownloader.Description;
				}
				if( mySymbolSetDownloader != null )
				{
					return mySymbolSetDownloader.Description;
				}

				return "";
			}
		}


		public bool IsCompleted
		{
			get { return State == EDownloadState.Completed; }
		}

		public bool IsError
		{
			get { return State == EDownloadState.Error; }
		}

		public bool IsSearching
		{
			get { return State == EDownloadState.Searching; }
		}


		/// <summary>
		/// Rebuilds the request from the live child rather than storing it, so it is empty when no
		/// child is held or after Cancel has released the child's search.
		/// </summary>
		public SRootOrSymbolSet
		SearchedFor
		{
			get
			{
				SRootOrSymbolSet	rc;
				rc= new SRootOrSymbolSet();

				if( myRootDownloader != null )
				{
					rc.Root= myRootDownloader.Root;
				}
				else if( mySymbolSetDownloader != null )
				{
					rc.SymbolSet= mySymbolSetDownloader.SymbolNames;
				}

				return rc;
			}
		}
		#endregion

		#region Callbacks
		/// <summary>
		/// Both callbacks ignore which child fired and forward to StateChanged with this object as
		/// the source.
		/// </summary>
		private void
		RootDownloader_StatusChanged(
			RootInfoDownloader	source
			)
		{
			if( myStateChangedHandler != null )
			{
				myStateChangedHandler( this );
			}
		}


		private void
		SymbolSetDownloader_StatusChanged(
			SymbolSetInfoDownloader	source
			)
		{
			if( myStateChangedHandler != null )
			{
				myStateChangedHandler( this );
			}
		}
		#endregion


		#region Factory
		/// <summary>
		/// Returns null when the dialog is cancelled or yields nothing, or when the download cannot
		/// start.
		/// </summary>
		static public InstrumentInfoDownloader
		ChooseAndGet(
			Kit				kit,
			string			initString,
			Control			dlgParent
			)
		{
			SRootOrSymbolSet	choice= FlashSymbolSearch.Choose( "Choose a symbol or a root", initString, kit, dlgParent );
			return Get( kit, choice );
		}


		/// <summary>
		/// Disposes a downloader whose Start failed, so the caller receives either a started
		/// downloader or null.
		/// </summary>
		static public InstrumentInfoDownloader
		Get(
			Kit				kit,
			SRootOrSymbolSet	srch
			)
		{
			if( srch.IsEmpty )
			{
				return null;
			}

			InstrumentInfoDownloader	rc= new InstrumentInfoDownloader( kit );
			if( !rc.Start( srch ) )
			{
				rc.Dispose( );
				rc= null;
			}

			return rc;
		}
		#endregion
	}
}
