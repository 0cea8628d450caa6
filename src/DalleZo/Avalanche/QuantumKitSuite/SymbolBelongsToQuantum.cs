using System.Web.Services;
using System.Web.Services.Protocols;

using DalleZo.Avalanche.Utility;

using DalleZo.Utility;
using DalleZo.Utility.XMLRPC;
using CookComputing.XmlRpc;


namespace DalleZo.Avalanche.QuantumKitSuite
{
	internal class SymbolBelongsToQuantum : RefCountedStatusSource, SymbolBelongsTo
	{
		private SymbolsBelongToQuantum myParent;
		private bool myIsMySymbol;
		private string mySymbol;
		private QuantumKit myKit;

		public SymbolBelongsToQuantum(QuantumKit kit, string symbol)
			: base(StatusCode.DOWNLOAD, new SimpleStatusDescription("Downloading"))
		{
#if DEBUG
			System.Diagnostics.Debug.Write("Created ");
			System.Diagnostics.Debug.WriteLine(this);
#endif
			myKit = kit;
			mySymbol = symbol;
		}

		public void CancelQuery()
		{
			// do nothing: parent handles it
		}

		public bool IsMySymbol { get { return myIsMySymbol; } }

		internal void SetParent(SymbolsBelongToQuantum parent)
		{
			myParent = parent;
			myParent.StatusChangedEvent += new StatusChanged(OnParentStatusChangedEvent);
		}

		internal void SetResult(bool result)
		{ myIsMySymbol = result; }

		protected override void dispose()
		{
#if DEBUG
			System.Diagnostics.Debug.Write("Destroyed ");
			System.Diagnostics.Debug.WriteLine(this.GetType().FullName + base.ToString() + "(" + RefCount + ")");
#endif
			if (myParent != null)
			{
				myParent.RemoveQuery(mySymbol);
				myParent.DecrementRefCount();
			}
			myKit.RemoveSymbolBelongsTo(mySymbol);
		}

		private void OnParentStatusChangedEvent(StatusSource source)
		{
			SetStatus(myParent.StatusCode, myParent.StatusDescription);
		}
	}
}
