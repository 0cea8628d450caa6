/*
 * A placeholder live symbol search: it never yields hits, reports every search-mode flag as false,
 * and has nothing to release or cancel.
 */
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	class DummyLiveSearchFor : RefCountedStatusSource, LiveSymbolSearch
	{
		/// <summary>
		/// Kept as an empty array so Hits is never null.
		/// </summary>
		SymbolCategory[] myHits = new SymbolCategory[0];

		public DummyLiveSearchFor ()
		{
		}

		protected override void dispose ()
		{
		}

		public SymbolCategory[] Hits {
			get { return myHits; }
		}

		public bool ForForex {
			get { return false; }
		}

		public bool ByExchange {
			get { return false; }
		}

		public bool ByDescription {
			get { return false; }
		}

		public void CancelSearch ()
		{
		}
	}
}
