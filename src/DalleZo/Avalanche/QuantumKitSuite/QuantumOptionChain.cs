using System;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// The options of a root: the hits of the kit's option chain search for the root, each on the
	/// search's underlyer. The chain is ready when the search is done and an error when it fails.
	/// </summary>
	internal class QuantumOptionChain : IOptionChain
	{
		private LiveOptionChainSearch mySearch;
		private Option[] myItems = new Option[0];
		private bool myIsReady;
		private bool myIsError;

		public QuantumOptionChain(QuantumKit kit, string root)
		{
			mySearch = kit.GetOptionChainSearchFor(root);
			mySearch.StatusChangedEvent += new StatusChanged(OnSearchStatusChanged);
		}

		public int Count
		{
			get { return myItems.Length; }
		}

		public IOptionChainItem this[int index]
		{
			get { return myItems[index]; }
		}

		public bool IsReady
		{
			get { return myIsReady; }
		}

		public bool IsError
		{
			get { return myIsError; }
		}

		public event EventHandler StatusChanged;

		public void Dispose()
		{
			if (mySearch != null)
			{
				mySearch.StatusChangedEvent -= new StatusChanged(OnSearchStatusChanged);
				mySearch.CancelSearch();
				mySearch.DecrementRefCount();
				mySearch = null;
			}
		}

		private void OnSearchStatusChanged(StatusSource source)
		{
			if (mySearch.StatusCode == StatusCode.DOWNLOADING)
				return;
			mySearch.StatusChangedEvent -= new StatusChanged(OnSearchStatusChanged);
			if (mySearch.StatusCode == StatusCode.ERROR)
				myIsError = true;
			else
			{
				SearchedOption[] hits = mySearch.Hits;
				myItems = new Option[hits.Length];
				for (int i = 0; i < hits.Length; i++)
					myItems[i] = new Option(hits[i], mySearch.UnderlyerSymbol);
				myIsReady = true;
			}
			if (StatusChanged != null)
				StatusChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// One option of the chain; a futures option gives its series.
		/// </summary>
		private class Option : IOptionChainItem
		{
			private SearchedOption myOption;
			private string myUnderlying;

			public Option(SearchedOption option, string underlying)
			{
				myOption = option;
				myUnderlying = underlying;
			}

			public string Symbol
			{
				get { return myOption.Symbol; }
			}

			public string Underlying
			{
				get { return myUnderlying; }
			}

			public string MY
			{
				get { return myOption is SearchedFutureOption ? ((SearchedFutureOption)myOption).MY : ""; }
			}

			public double StrikePrice
			{
				get { return myOption.StrikePrice; }
			}

			public bool IsCall
			{
				get { return myOption.IsCall; }
			}
		}
	}
}
