/*
 * Supplies display names for an external-data symbol: ShortName and LongName are both "XD@" plus
 * the normalized symbol, so a normalized "ABC" reads "XD@ABC". Nothing here raises
 * ErgonomicNameChanged, Refresh does nothing and IsSnapshot stays false.
 */
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExtDataErgonomicName : RefCountedStatusSource, ErgonomicName
	{
		public event ErgonomicNameChanged ErgonomicNameChanged;

		private SymbolName mySymbolName;

		public ExtDataErgonomicName(SymbolName symbol)
		{
			mySymbolName = symbol;
		}

		protected override void dispose()
		{
		}

		public string ShortName
		{
			get { return "XD@" + mySymbolName.Normalized; }
		}

		public string LongName
		{
			get { return "XD@" + mySymbolName.Normalized; }
		}

		public bool IsSnapshot
		{
			get { return false; }
			set { }
		}

		public void Refresh()
		{
		}
	}
}
