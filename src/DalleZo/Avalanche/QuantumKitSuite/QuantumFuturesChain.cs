/*
 * Turns a futures root into an ordered list of contracts in two stages. The constructor starts the
 * kit's futures search and listens to it. When the search ends, one record per hit is fetched and
 * watched. When no record is still downloading, the contracts are built, sorted and the chain is
 * marked ready. Status changes are raised at that point, and also when the search fails. Dispose
 * detaches every handler and releases the search and each record.
 */
using System;
using System.Collections.Generic;

using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// The futures contracts of a root: the kit's futures search for the root, then each
	/// contract's record for its expiration. The chain is ready once every record has answered,
	/// its contracts ordered by expiration (a contract whose record gives none has
	/// DateTime.MinValue and comes first); a failed search makes it an error.
	/// </summary>
	internal class QuantumFuturesChain : IFuturesChain
	{
		private QuantumKit myKit;
		private string myRoot;
		private LiveFuturesSearch mySearch;
		private List<string> mySymbols = new List<string>();
		private List<Record> myRecords = new List<Record>();
		private List<Contract> myItems = new List<Contract>();
		private bool myIsReady;
		private bool myIsError;
		private string myErrorMessage = "";

		public QuantumFuturesChain(QuantumKit kit, string root)
		{
			myKit = kit;
			myRoot = root;
			// The chain keeps this search and releases one reference to it in Dispose.
			mySearch = kit.GetFuturesSearchFor(root);
			mySearch.StatusChangedEvent += new StatusChanged(OnSearchStatusChanged);
		}

		public string Root
		{
			get { return myRoot; }
		}

		public int Count
		{
			get { return myItems.Count; }
		}

		/// <summary>
		/// Before the chain is ready the list is empty, so any index throws.
		/// </summary>
		public IFuturesChainItem this[int index]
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

		public string ErrorMessage
		{
			get { return myErrorMessage; }
		}

		public event EventHandler StatusChanged;

		public void Dispose()
		{
			if (mySearch != null)
			{
				// Removing a handler that OnSearchStatusChanged already removed has no effect.
				mySearch.StatusChangedEvent -= new StatusChanged(OnSearchStatusChanged);
				mySearch.CancelSearch();
				mySearch.DecrementRefCount();
				mySearch = null;
			}
			foreach (Record record in myRecords)
			{
				record.StatusChangedEvent -= new StatusChanged(OnRecordStatusChanged);
				record.DecrementRefCount();
			}
			// Clearing the list makes a second Dispose release no record twice.
			myRecords.Clear();
		}

		private void FireStatusChanged()
		{
			if (StatusChanged != null)
				StatusChanged(this, EventArgs.Empty);
		}

		private void OnSearchStatusChanged(StatusSource source)
		{
			// Intermediate downloading updates are skipped, and the handler is detached on the
			// first other status, so hits are processed only once.
			if (mySearch.StatusCode == StatusCode.DOWNLOADING)
				return;
			mySearch.StatusChangedEvent -= new StatusChanged(OnSearchStatusChanged);
			if (mySearch.StatusCode == StatusCode.ERROR)
			{
				myIsError = true;
				myErrorMessage = mySearch.StatusDescription.ToString();
				FireStatusChanged();
				return;
			}
			foreach (SearchedFutures hit in mySearch.Hits)
			{
				Record record = myKit.GetRecordFor(new SymbolName(hit.Symbol));
				record.StatusChangedEvent += new StatusChanged(OnRecordStatusChanged);
				// mySymbols and myRecords grow together, so index i of one matches index i of the
				// other.
				mySymbols.Add(hit.Symbol);
				myRecords.Add(record);
				// The first read of a field sends the record's request.
				record.ReadField(StandardRecordFields.EXPIRATION);
			}
			// This direct call covers zero hits and records that are already loaded. With no hits
			// the chain becomes ready and empty.
			OnRecordStatusChanged(null);
		}

		private void OnRecordStatusChanged(StatusSource source)
		{
			// myIsReady stops the items from being built twice when records change status later.
			if (myIsReady || myRecords.Exists(r => r.StatusCode == StatusCode.DOWNLOADING))
				return;
			for (int i = 0; i < myRecords.Count; i++)
			{
				Date expiration = (Date)myRecords[i].ReadField(StandardRecordFields.EXPIRATION);
				myItems.Add(new Contract(mySymbols[i], Value.IsDefined(expiration) ? Value.ToDateTime(expiration) : DateTime.MinValue));
			}
			// Contracts with equal expirations are ordered by ordinal symbol compare. For example,
			// "ESH" and "ESM", both at DateTime.MinValue, sort as "ESH", "ESM".
			myItems.Sort((a, b) => a.ExpirationDate != b.ExpirationDate ? a.ExpirationDate.CompareTo(b.ExpirationDate) : string.CompareOrdinal(a.Symbol, b.Symbol));
			myIsReady = true;
			FireStatusChanged();
		}

		/// <summary>
		/// One contract of the chain.
		/// </summary>
		private class Contract : IFuturesChainItem
		{
			private string mySymbol;
			private DateTime myExpirationDate;

			public Contract(string symbol, DateTime expirationDate)
			{
				mySymbol = symbol;
				myExpirationDate = expirationDate;
			}

			public string Symbol
			{
				get { return mySymbol; }
			}

			public DateTime ExpirationDate
			{
				get { return myExpirationDate; }
			}
		}
	}
}
