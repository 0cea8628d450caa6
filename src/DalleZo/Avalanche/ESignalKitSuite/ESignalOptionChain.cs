/*
 * Adapts eSignal futures-option chains to the Avalanche interfaces. ESignalOptionChain wraps a
 * cached inner chain as an IOptionChain. It builds item wrappers lazily, discards them whenever
 * the inner chain's status changes and passes the change on to its own listeners.
 * ESignalOptionChainSearch lists the inner chain's items as searched future options.
 * ESignalExpiryTester first judges expiry from the month and year in a symbol, then, once
 * StartChecking runs, from a live record's status and DTE field updates.
 */
using System;
using System.Collections.Generic;
using DalleZo.Avalanche;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	public class ESignalOptionChain : IOptionChain
	{
		public ESignalOptionChain( String root ) 
		{ 
			// The two trailing nulls leave the chain lookup keyed by root alone.
			myInnerChain = ESignalChainCache.Instance.GetFuturesOptionChainFor( root, null, null );
			myInnerChain.ChainStatusChanged += new EventHandler( OnInnerChainStatusChanged );
			// If the cached chain is already ready, the status handler runs once now, as it would
			// on a later change.
			if ( myInnerChain != null && myInnerChain.IsReady )
				this.OnInnerChainStatusChanged( myInnerChain, null );
		}
		public virtual void Dispose() 
		{
			if ( myInnerChain != null )
			{
				// A new delegate for the same target and method compares equal, so this removes
				// the handler added in the constructor.
				myInnerChain.ChainStatusChanged -= new EventHandler( OnInnerChainStatusChanged );
				myInnerChain.Dispose();
				myInnerChain = null;
			}

			if ( myItems != null )
			{
				myItems.Clear();
				myItems = null;
			}
		}

		public virtual String Root
		{
			get
			{
				return myInnerChain.Root;
			}
		}

		public virtual int Count
		{
			get
			{
				return myInnerChain.Count;
			}
		}

		/// <summary>
		/// Linear scan through the int indexer that returns the first item whose Symbol equals the
		/// argument exactly (case-sensitive); null when nothing matches.
		/// </summary>
		public virtual IOptionChainItem this[ String symbol ] 
		{
			get
			{
				createItemsIfNeeded();
				for ( int i=0; i < Count; i++ )
				{
					IOptionChainItem it = this[i];
					if ( it.Symbol.Equals( symbol ) )
						return it;
				}
				return null;
			}
		}

		public virtual IOptionChainItem this[ int index ] 
		{
			get
			{
				createItemsIfNeeded();
				// An index outside the built list throws from List; the list is rebuilt first if a
				// status change dropped it.
				return ( IOptionChainItem ) myItems[index];
			}
		}

		public virtual bool IsReady
		{
			get
			{
				return myInnerChain.IsReady;
			}
		}

		public virtual bool IsError
		{
			get
			{
				return myInnerChain.IsError;
			}
		}

		public virtual String ErrorMessage
		{
			get
			{
				return myInnerChain.ErrorMessage;
			}
		}

		public virtual event EventHandler StatusChanged;
		private void fireStatusChanged()
		{
			if ( this.StatusChanged != null )
				this.StatusChanged( this, null );
		}
		/// <summary>
		/// Dropping myItems makes the next indexer access rebuild the wrappers from the inner
		/// chain's current contents before listeners see the new status.
		/// </summary>
		private void OnInnerChainStatusChanged( Object src, EventArgs args )
		{
			if ( myItems != null )
			{
				myItems.Clear();
				myItems = null;
			}
			if ( this.StatusChanged != null )
				this.StatusChanged( this, null );
		}
		private void invalidateItems()
		{
			if ( myItems != null )
			{
				myItems.Clear();
				myItems = null;
			}
		}
		/// <summary>
		/// Builds one wrapper per inner item in index order, so myItems[i] wraps GetItemAt(i) as of
		/// the build.
		/// </summary>
		private void createItemsIfNeeded()
		{
			if ( myItems == null )
			{
				myItems = new List<ESignalOptionChainItem>();
				for ( int i=0; i < myInnerChain.Count; i++ )
				{
					myItems.Add( new ESignalOptionChainItem( myInnerChain.GetItemAt( i ) ) );
				}
			}
		}

		private IESignalChainInternal myInnerChain = null;
		private List<ESignalOptionChainItem> myItems = null;
	}
		
	public class ESignalOptionChainSearch : ESignalChainRCBase, LiveOptionChainSearch
	{
		public unsafe ESignalOptionChainSearch( EManager* eManager, String stock )
			: base ( eManager, 0, stock, stock, null )
		{ 
			myOptionSymbol = stock;
		}
		public override String UnderlyerSymbol
		{
			get
			{
				// Only a filter-type inner chain carries an underlying filter; any other chain
				// reports no underlyer.
				ESignalChainInternal_Filter filter = InnerChain as ESignalChainInternal_Filter;
				if ( filter != null )
					return filter.UnderlyingFilter;
				return null;
			}
		}
		public String OptionSymbol
		{
			get
			{
				return myOptionSymbol;
			}
		}

		public override DalleZo.Avalanche.SearchedOption[] Hits
		{
			get
			{
				// Builds a fresh array on each read, so callers get a snapshot rather than a live
				// view.
				return ( getHitsInternal().ToArray() );
			}
		}

		private List<DalleZo.Avalanche.SearchedOption> getHitsInternal()
		{
			List<DalleZo.Avalanche.SearchedOption> hits = new List<DalleZo.Avalanche.SearchedOption>();
			for ( int i=0; i < InnerChain.Count; i++ )
			{
				ESignalChainItemInternal item = InnerChain.GetItemAt( i );
				// A null myUnderlyerSymbol admits every item; otherwise only items whose
				// Underlying compares equal are kept.
				if ( myUnderlyerSymbol == null || myUnderlyerSymbol.CompareTo( item.Underlying ) == 0 )
					hits.Add( new ESignalSearchedFutureOption( item ) );
			}
			return hits;
		}

		String myUnderlyerSymbol = null;
		String myOptionSymbol = null;
	}

	internal partial class ESignalExpiryTester
	{
		public ESignalExpiryTester( DalleZo.Avalanche.SymbolName symbol, DalleZo.Avalanche.RecordSuite.RecordFacet recordFacet )
		{
			mySymbolName = symbol;
			myRecordFacet = recordFacet;
			// The constructor judges expiry from the symbol's date alone; no record is opened
			// until StartChecking.
			myIsExpired = IsAlreadyExpired();
		}
		
		public void StartChecking()
		{
			// The guard skips symbols already expired and stops a second call from subscribing
			// twice.
			if ( !myIsExpired && myRecord == null )
			{
				myRecord = myRecordFacet.GetRecordFor( mySymbolName );
				myRecord.FieldsChangedEvent += new DalleZo.Avalanche.RecordSuite.FieldsChangedDelegate( OnFieldsChanged );
				myRecord.ReadField( DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST );
				myRecord.StatusChangedEvent += new DalleZo.Avalanche.StatusChanged( OnStatusChanged );
				// Evaluates the record's current status at once, because the status may have
				// settled before the handler was attached.
				OnStatusChanged( null );
			}

		}

		public bool IsExpired
		{
			get
			{
				return myIsExpired;
			}
		}
		/// <summary>
		/// A symbol can expire only if it is non-empty, has no "%" prefix, has none of the listed
		/// suffixes and yields both a year and a month (neither -1).
		/// </summary>
		public static bool CanExpire( DalleZo.Avalanche.SymbolName symbol )
		{
			String symb = symbol.Decoded.Trim();
			if ( symb.Length == 0 )
				return false;
			if ( symb.StartsWith( "%" ) )
				return false;
			if ( symb.EndsWith( "-FX" ) || symb.EndsWith( "-BA" ) || symb.EndsWith( "-LME" ) ||
				symb.EndsWith( "-PX" ) || symb.EndsWith( "-GB" ) || symb.EndsWith( "-CL" ) || symb.EndsWith( "-CE" ) )
				return false;
			int year = ESignalSymbolUtility.GetYearFromSymbolName( symbol.Decoded ), month = ESignalSymbolUtility.GetMonthFromSymbolName( symbol.Decoded );
			if ( year == -1 || month == -1 )
				return false;
			return true;
		}

		public event ExpiredChangedDelegate ExpiredChanged;

		public void Dispose()
		{
			if ( myRecord != null )
			{
				myRecord.FieldsChangedEvent -= new DalleZo.Avalanche.RecordSuite.FieldsChangedDelegate( OnFieldsChanged );
				myRecord.StatusChangedEvent -= new DalleZo.Avalanche.StatusChanged( OnStatusChanged );
				myRecord.DecrementRefCount();
				myRecord = null;
			}
		}
		private void OnFieldsChanged( DalleZo.Avalanche.RecordSuite.Record record, DalleZo.Avalanche.RecordSuite.RecordField[] changedFields )
		{
			// Only a change that includes the DTE field triggers a recheck; other field updates
			// are ignored.
			if ( Array.IndexOf( changedFields, DalleZo.Avalanche.RecordSuite.StandardRecordFields.DTE ) >= 0 )
				CheckForExpiration();
		}
		private void OnStatusChanged( DalleZo.Avalanche.StatusSource source )
		{
			// Pending status is ignored; Error marks the symbol expired; any other settled status
			// leads to a recheck.
			if ( myRecord.StatusCode != StatusCode.Pending )
			{
				if ( myRecord.StatusCode == StatusCode.Error )
					SetExpired( true );
				else
					CheckForExpiration();
			}
		}
		private bool IsAlreadyExpired()
		{
			int year = ESignalSymbolUtility.GetYearFromSymbolName( mySymbolName.Decoded ), month = ESignalSymbolUtility.GetMonthFromSymbolName( mySymbolName.Decoded );
			DateTime now = DateTime.Now.Date;
			// Months from now to the symbol's month. Example: month 11 of year Y checked in month
			// 2 of Y+1 gives 11 + (-1)*12 - 2 = -3, so expired; the current month gives 0, which
			// is not expired. An unparsed year of -1 gives a large negative value and counts as
			// expired.
			int expirationDelta = ( month + ( year - now.Year ) * 12 ) - now.Month;
			if ( expirationDelta < 0 )
				return true;
			return false;
		}

		private void SetExpired( bool val )
		{
			// ExpiredChanged fires only when the value actually flips, so repeated checks with the
			// same result raise nothing.
			if ( myIsExpired != val )
			{
				this.myIsExpired = val;
				if ( ExpiredChanged != null )
					ExpiredChanged();
			}
		}

		private DalleZo.Avalanche.SymbolName mySymbolName = null;
		private DalleZo.Avalanche.RecordSuite.Record myRecord = null;
		private DalleZo.Avalanche.RecordSuite.RecordFacet myRecordFacet = null;
		private bool myIsExpired = false;
	}
}
