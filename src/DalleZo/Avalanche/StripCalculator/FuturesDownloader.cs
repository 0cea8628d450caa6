/*
 * Finds the futures contracts for a root symbol and turns them into FuturesHolder objects once
 * every contract's record has stopped downloading. Both classes follow the same states: searching,
 * then checking records, then either OK or error. The _bak class searches through the kit's
 * futures search facet, and the other class through a RollingFuturesChain. When the search is
 * ready, a record is fetched for each hit and watched. Once none is still downloading,
 * CheckingFinished is posted to the message queue; it builds the holders, releases the records and
 * raises StatusChanged. An empty root skips all of this and is ready at once with no holders.
 */
using System;
using System.Collections;

using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;

using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.SpreadMatrixUtil;

namespace DalleZo.Avalanche.StripCalculator
{
	internal delegate void FuturesDownloaderDelegate_bak(FuturesDownloader_bak sender);

	internal class FuturesDownloader_bak : IDisposable
	{
		public FuturesDownloader_bak(Kit kit, string root)
		{
			myKit = kit;
			myRoot = root;

			// An empty root is ready immediately with an empty array. No search or instrument
			// source is created, so Dispose finds nothing but nulls to skip.
			if(myRoot.Length == 0)
			{
				myState = EFuturesDownloaderState.EFDSOK;
				myFuturesHolders = new FuturesHolder[0];
				return;
			}
			myState = EFuturesDownloaderState.EFDSSearching;
			myInstrumentSource = new InstrumentSource(kit);
			mySearch = FuturesSearchFacet.GetFuturesSearchFor(myRoot);

			mySearch.StatusChangedEvent += new StatusChanged(mySearch_StatusChangedEvent);
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Releases the search, then any pending records, then the holders, then the instrument
			// source. Each field is nulled or cleared, so a second call does nothing.
			if(mySearch != null)
			{
				mySearch.StatusChangedEvent -= new StatusChanged(mySearch_StatusChangedEvent);

				mySearch.DecrementRefCount();
				mySearch = null;
			}

			if(myRecords != null && myRecords.Count > 0)
			{
				foreach(Record r in myRecords)
				{
					r.StatusChangedEvent -= new StatusChanged(OnRecordStatusChangedEvent);
					r.DecrementRefCount();
				}
				myRecords.Clear();
			}

			if(myFuturesHolders != null)
			{
				foreach(FuturesHolder fh in myFuturesHolders)
				{
					fh.Dispose();
				}
				myFuturesHolders = null;
			}

			if(myInstrumentSource != null)
			{
				myInstrumentSource.Dispose();
				myInstrumentSource = null;
			}
		}

		#endregion

		public string Root
		{
			get{ return myRoot;}
		}

		/// <summary>
		/// Count is 0 until the state reaches OK. Data stays null until then, except for an empty
		/// root.
		/// </summary>
		public int Count
		{
			get
			{
				if(myState == EFuturesDownloaderState.EFDSOK)
					return myFuturesHolders.Length;

				return 0;
			}
		}

		public FuturesHolder[] Data
		{
			get{ return myFuturesHolders;}
		}

		public event FuturesDownloaderDelegate_bak StatusChanged;

		public bool IsReady
		{
			get{ return myState == EFuturesDownloaderState.EFDSOK;}
		}

		public bool IsError
		{
			get{ return myState == EFuturesDownloaderState.EFDSError;}
		}

		public string ErrorText
		{
			get{ return mySearchErrorText;}
		}

		internal Kit Kit
		{
			get{ return myKit;}
		}

		private void mySearch_StatusChangedEvent(StatusSource source)
		{
			// Status changes that arrive after the search has left the searching state are
			// ignored, so the record step runs at most once.
			if(myState == EFuturesDownloaderState.EFDSSearching)
			{
				if(mySearch.StatusCode == StatusCode.Error)
				{
					myState = EFuturesDownloaderState.EFDSError;
					mySearchErrorText = mySearch.StatusDescription.ToString();

					if(StatusChanged != null)
						StatusChanged(this);
				}
				else if(mySearch.StatusCode == StatusCode.Ready)
				{
					myState = EFuturesDownloaderState.EFDSChecking;

					// Records are added in hit order, so myRecords[i] matches Hits[i].
					// CheckingFinished relies on that pairing.
					for(int i=0;i<mySearch.Hits.Length;i++)
					{
						Record r = ((RecordFacet)myKit).GetRecordFor(new SymbolName(mySearch.Hits[i].Symbol));
						r.StatusChangedEvent += new StatusChanged(OnRecordStatusChangedEvent);
						myRecords.Add(r);
					}

					//
					// Trigger this thru our record finished code in
					//
					OnRecordStatusChangedEvent(null);
				}
			}
		}

		/// <summary>
		/// Runs on each status change of any watched record, and also once directly after the
		/// records are fetched. That direct call means records that were already finished, or a
		/// search with no hits, still lead to CheckingFinished.
		/// </summary>
		private void OnRecordStatusChangedEvent(StatusSource source)
		{
			if(myState != EFuturesDownloaderState.EFDSChecking)
				return;

			// If any are downloading, quit
			foreach(Record r in myRecords)
			{
				if(r.StatusCode == StatusCode.Downloading)
					return;
			}

			// The work is deferred to the message queue instead of being done inside the record's
			// event. Several events can each post a call; the state check in CheckingFinished
			// makes the later ones return early.
			MessageQueuePoster.Post(new VoidFunction(CheckingFinished));
		}

		private void CheckingFinished()
		{
			// Returns early if an earlier posted call already finished, or if Dispose ran before
			// this queued call.
			if(myState != EFuturesDownloaderState.EFDSChecking || mySearch == null)
				return;

			myState = EFuturesDownloaderState.EFDSOK;

			ArrayList arr = new ArrayList();

			for(int i=0;i<mySearch.Hits.Length;i++)
			{
				// Records in error, or in any other status that is not ready, get no holder.
				if(((Record)myRecords[i]).StatusCode == StatusCode.Ready)
				{
					// If explicitly defined and negative, skip it
					int dte = (int)((Record)myRecords[i]).ReadField(StandardRecordFields.DTE);
					// A DTE of -3 drops the contract. A DTE of 0, or one that is not defined,
					// keeps it.
					if(Value.IsDefined(dte) && dte < 0)
						continue;

					// Create an instrument for it, add to our collection
					SearchedFutures sf = mySearch.Hits[i];
					Instrument instr = myInstrumentSource.CreateInstrument(sf.Symbol, "");
					// The holder index is its position among the kept contracts, not the hit
					// index. If hit 1 of hits 0 to 2 is skipped, hit 2 gets index 1.
					FuturesHolder fh = new FuturesHolder(arr.Count, sf.Year, sf.Month, instr);
					arr.Add(fh);
				}
			}

			myFuturesHolders = (FuturesHolder[])arr.ToArray(typeof(FuturesHolder));

			// Clean up temporaries			
			foreach(Record r in myRecords)
			{
				// Each record had one handler attached and is released once, here or in Dispose.
				// It cannot be released in both, because the list is cleared afterwards.
				r.StatusChangedEvent -= new StatusChanged(OnRecordStatusChangedEvent);
				r.DecrementRefCount();
			}

			myRecords.Clear();

			if(StatusChanged != null)
				StatusChanged(this);
		}

		private FuturesSearchFacet FuturesSearchFacet
		{
			get{ return myKit as FuturesSearchFacet;}
		}

		private Kit myKit;
		private InstrumentSource myInstrumentSource;
		private string myRoot;
		private LiveFuturesSearch mySearch;
		private string mySearchErrorText;
		private ArrayList myRecords = new ArrayList();
		private FuturesHolder[] myFuturesHolders;
		private EFuturesDownloaderState myState;
	}

	internal delegate void FuturesDownloaderDelegate(FuturesDownloader sender);

	/// <summary>
	/// Same flow as the class above, but hits are read from a RollingFuturesChain by index, and
	/// each contract's year and month are parsed from its symbol.
	/// </summary>
	internal class FuturesDownloader : IDisposable
	{
		public FuturesDownloader(Kit kit, string root)
		{
			myKit = kit;
			myRoot = root;

			if(myRoot.Length == 0)
			{
				myState = EFuturesDownloaderState.EFDSOK;
				myFuturesHolders = new FuturesHolder[0];
				return;
			}
			myState = EFuturesDownloaderState.EFDSSearching;
			myInstrumentSource = new InstrumentSource(kit);
			mySearch = new RollingFuturesChain(myKit, myRoot);

			mySearch.StatusChanged += new EventHandler(mySearch_StatusChanged);

            // Force it to trigger its handler
	        if(mySearch.IsReady)
	        {
                // The chain may already be ready before the handler was attached, so the handler
                // is called by hand. The state check inside it keeps a later real event from
                // repeating the work.
                mySearch_StatusChanged(this, null);
	        }
		}

		#region IDisposable Members

		public void Dispose()
		{
			if(mySearch != null)
			{
                mySearch.StatusChanged -= new EventHandler(mySearch_StatusChanged);
			    // Unlike the _bak class, the search here is disposed rather than having its
			    // reference count decremented.
			    mySearch.Dispose();

				mySearch = null;
			}

			if(myRecords != null && myRecords.Count > 0)
			{
				foreach(Record r in myRecords)
				{
					r.StatusChangedEvent -= new StatusChanged(OnRecordStatusChangedEvent);
					r.DecrementRefCount();
				}
				myRecords.Clear();
			}

			if(myFuturesHolders != null)
			{
				foreach(FuturesHolder fh in myFuturesHolders)
				{
					fh.Dispose();
				}
				myFuturesHolders = null;
			}

			if(myInstrumentSource != null)
			{
				myInstrumentSource.Dispose();
				myInstrumentSource = null;
			}
		}

		#endregion

		public string Root
		{
			get{ return myRoot;}
		}

		public int Count
		{
			get
			{
				if(myState == EFuturesDownloaderState.EFDSOK)
					return myFuturesHolders.Length;

				return 0;
			}
		}

		public FuturesHolder[] Data
		{
			get{ return myFuturesHolders;}
		}

		public event FuturesDownloaderDelegate StatusChanged;

		public bool IsReady
		{
			get{ return myState == EFuturesDownloaderState.EFDSOK;}
		}

		public bool IsError
		{
			get{ return myState == EFuturesDownloaderState.EFDSError;}
		}

		public string ErrorText
		{
			get{ return mySearchErrorText;}
		}

		internal Kit Kit
		{
			get{ return myKit;}
		}

		private void mySearch_StatusChanged(object sender, EventArgs e)
		{
			if(myState == EFuturesDownloaderState.EFDSSearching)
			{
                if(mySearch.IsError)
				{
					myState = EFuturesDownloaderState.EFDSError;
                    mySearchErrorText = mySearch.ErrorMessage;

					if(StatusChanged != null)
						StatusChanged(this);
				}
                else if(mySearch.IsReady)
				{
					myState = EFuturesDownloaderState.EFDSChecking;

                    // As above, myRecords[i] pairs with FutAt(i) because records are added in
                    // chain order.
                    for(int i=0;i<mySearch.Count;i++)
					{
                        Record r = ((RecordFacet)myKit).GetRecordFor(new SymbolName(mySearch.FutAt(i)));
						r.StatusChangedEvent += new StatusChanged(OnRecordStatusChangedEvent);
						myRecords.Add(r);
					} 

					//
					// Trigger this thru our record finished code in
					//
					OnRecordStatusChangedEvent(null);
				}
			}
		}

		private void OnRecordStatusChangedEvent(StatusSource source)
		{
			if(myState != EFuturesDownloaderState.EFDSChecking)
				return;

			// If any are downloading, quit
			foreach(Record r in myRecords)
			{
				if(r.StatusCode == StatusCode.Downloading)
					return;
			}

			MessageQueuePoster.Post(new VoidFunction(CheckingFinished));
		}

		private void CheckingFinished()
		{
			if(myState != EFuturesDownloaderState.EFDSChecking || mySearch == null)
				return;

			myState = EFuturesDownloaderState.EFDSOK;

			ArrayList arr = new ArrayList();

            for (int i = 0; i < mySearch.Count; i++)
			{
				if(((Record)myRecords[i]).StatusCode == StatusCode.Ready)
				{
					// If explicitly defined and negative, skip it
					int dte = (int)((Record)myRecords[i]).ReadField(StandardRecordFields.DTE);
					if(Value.IsDefined(dte) && dte < 0)
						continue;

					// Create an instrument for it, add to our collection
					string sf = mySearch.FutAt(i);

                    String modifier;
                    String product;
                    String strike;
                    String putcall;
				    String base_product;
				    String timePeriod;
                    int year;
                    int month;

                    // Only month and year are used from the parsed symbol; the other outputs are
                    // discarded.
                    CommonSymbolNameSegmenter.ProcessSymbolName(sf, out modifier, out product, out strike, out putcall, out base_product, out timePeriod, out month, out year);

                    Instrument instr = myInstrumentSource.CreateInstrument(sf, "");
                    // The index is the count of holders kept so far, so skipped contracts leave no
                    // gaps.
                    FuturesHolder fh = new FuturesHolder(arr.Count, year, month, instr);
					arr.Add(fh);
				}
			}

			myFuturesHolders = (FuturesHolder[])arr.ToArray(typeof(FuturesHolder));

			// Clean up temporaries			
			foreach(Record r in myRecords)
			{
				r.StatusChangedEvent -= new StatusChanged(OnRecordStatusChangedEvent);
				r.DecrementRefCount();
			}

			myRecords.Clear();

			if(StatusChanged != null)
				StatusChanged(this);
		}

		private FuturesSearchFacet FuturesSearchFacet
		{
			get{ return myKit as FuturesSearchFacet;}
		}

		private Kit myKit;
		private InstrumentSource myInstrumentSource;
		private string myRoot;
        private RollingFuturesChain mySearch;
		private string mySearchErrorText;
		private ArrayList myRecords = new ArrayList();
		private FuturesHolder[] myFuturesHolders;
		private EFuturesDownloaderState myState;
	}
}
