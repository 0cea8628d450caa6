/*
 * Runs one paged symbol search on a thread-pool thread that the constructor starts, and reports
 * its progress through the StatusSource status members and event. The search mode is picked from
 * three flags, and the query goes to eSSymbolSearch.SearchItems. Results and status flags are
 * written while holding a monitor on this object. CancelSearch takes the same monitor, so a cancel
 * that comes in during the search makes the worker drop its results.
 */
namespace DalleZo.Avalanche.ESignalKitSuite
{
	class ESignalSymbolSearchExt : StatusSource
	{
		string mySrchString;
		bool mySrchByName;
		bool mySrchBySymbol;
		bool mySrchByCUSIP;
		string [] myExchangeCodes;
		string myInstrumentType;
		eSSSResultItem [] mySrchResult;

		bool myIsCompleted;
		bool myIsError;
		string myErrorMessage;
		bool myIsCanceled;

		/// <summary>
		/// Paging window sent to SearchItems; the total is passed by ref, so the search call can
		/// change what TotalNumRecs returns.
		/// </summary>
		int myStartRec;
		int myNumRecs;
		int myTotalNumRecs;

		public ESignalSymbolSearchExt(string srchString, bool srchByName, bool srchBySymbol, bool srchByCUSIP, string [] exchangeCodes, string instrumentType, int startRec, int numRecs, int totalNumRecs)
		{
			mySrchString = srchString;
			mySrchByName = srchByName;
			mySrchBySymbol = srchBySymbol;
			mySrchByCUSIP = srchByCUSIP;
			myExchangeCodes = exchangeCodes;
			myInstrumentType = instrumentType;
			myStartRec = startRec;
			myNumRecs = numRecs;
			myTotalNumRecs = totalNumRecs;
			// The search starts here, so there is no separate start call.
			System.Threading.ThreadPool.QueueUserWorkItem(SearchEntryPoint);
		}

		public eSSSResultItem [] Hits
		{
			get
			{
				return mySrchResult;
			}
		}

		public int TotalNumRecs
		{
			get
			{
				return myTotalNumRecs;
			}
		}

		void Lock()
		{
			System.Threading.Monitor.Enter(this);
		}

		bool TryLock(int toutMs)
		{
			return System.Threading.Monitor.TryEnter(this, toutMs);
		}

		void Unlock()
		{
			System.Threading.Monitor.Exit(this);
		}

		void SearchEntryPoint(object notUsed)
		{
			// Cancel is checked here, before the blocking call, and again under the lock
			// afterwards.
			if (myIsCanceled)
			{
				return;
			}
			eSSearchBy sby;
			string sfor;
			string [] ec;
			string sit;
			// Symbol mode beats name mode. CUSIP is used whenever the other two flags are false,
			// even if the CUSIP flag is false too.
			if (mySrchBySymbol)
			{
				sby = eSSearchBy.SymbolName;
				sfor = mySrchString;
				ec = myExchangeCodes;
				sit = myInstrumentType;
			}
			else if (mySrchByName)
			{
				sby = eSSearchBy.CompanyName;
				sfor = mySrchString;
				ec = myExchangeCodes;
				sit = myInstrumentType;
			}
			else
			{
				sby = eSSearchBy.CUSIP;
				sfor = mySrchString;
				ec = myExchangeCodes;
				sit = myInstrumentType;
			}

			eSSSResultItem [] hits;
			string msg;
			bool res = eSSymbolSearch.SearchItems(sby, sfor, ec, sit, myStartRec, myNumRecs, ref myTotalNumRecs, out hits, out msg);

			try
			{
				Lock();

				if (myIsCanceled)
				{
					return;
				}

				// A "No records" failure counts as a finished search with no hits. Hits is then an
				// empty array and the status reads Ok.
				if (!res && msg == "No records")
				{
					myIsCompleted = true;
					myIsError = false;
					mySrchResult = new eSSSResultItem[0];
				}
				else
				{
					myIsCompleted = res;
					myIsError = !res;
					myErrorMessage = msg;
					mySrchResult = hits;
				}

				// The notification is posted through MessageQueuePoster rather than raised
				// directly on the worker thread.
				DalleZo.Utility.MessageQueuePoster.Post(new DalleZo.Utility.VoidFunction(FireStatusChanged));
			}
			finally
			{
				Unlock();
			}
		}

		public void CancelSearch()
		{
			try
			{
				Lock();

				myIsCanceled = true;

				// Unlike the worker, this raises the event at once on the caller's thread while
				// still holding the lock.
				FireStatusChanged();
			}
			finally
			{
				Unlock();
			}
		}

		public StatusDescription StatusDescription
		{
			get
			{
				// Cancel is checked first, so it overrides any error or completion.
				if (myIsCanceled)
				{
					return new Avalanche.Utility.SimpleStatusDescription("Canceled");
				}

				if (myIsError)
				{
					return new Avalanche.Utility.SimpleStatusDescription(myErrorMessage);
				}

				if (myIsCompleted)
				{
					return new Avalanche.Utility.SimpleStatusDescription("Ok");
				}

				return new Avalanche.Utility.SimpleStatusDescription("Downloading");
			}
		}

		void FireStatusChanged()
		{
			if (StatusChangedEvent != null)
			{
				StatusChangedEvent(this);
			}
		}

		public event StatusChanged StatusChangedEvent;

		public StatusCode StatusCode
		{
			get
			{
				if (myIsCanceled)
				{
					// A canceled search reports Error, though its description reads "Canceled".
					return StatusCode.Error;
				}

				if (myIsError)
				{
					return StatusCode.Error;
				}

				if (myIsCompleted)
				{
					return StatusCode.Ok;
				}

				return StatusCode.Working;
			}
		}
	}
}
