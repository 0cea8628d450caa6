/*
 * Exposes an internal chain item through the IOptionChainItem interface; every property reads the
 * wrapped item on each access, so it reflects that item's current values rather than a snapshot.
 */
using DalleZo.Avalanche;

namespace DalleZo.Avalanche.ESignalKitSuite {
	public class ESignalOptionChainItem : IOptionChainItem
	{
		private ESignalChainItemInternal myItem;

		public ESignalOptionChainItem(ESignalChainItemInternal item)
		{
			myItem = item;
		}

		public virtual string Symbol { get { return myItem.OptionSymbol; } }
		public virtual string Underlying { get { return myItem.Underlying; } }
		public virtual int Month { get { return myItem.Month; } }
		public virtual int Year { get { return myItem.Year; } }
		public virtual string MY { get { return myItem.MY; } }
		public virtual double StrikePrice { get { return myItem.StrikePrice; } }
		public virtual int StrikeInt { get { return myItem.StrikeInt; } }
		public virtual bool IsPut { get { return myItem.IsPut; } }
		public virtual bool IsCall { get { return myItem.IsCall; } }
	}
}
