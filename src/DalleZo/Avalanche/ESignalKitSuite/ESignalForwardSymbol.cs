using System;
using DalleZo.Avalanche;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	/// <summary>
	/// Wraps a symbol that may be of the form "ROOT n!", meaning the nth nearest contract of ROOT's
	/// futures chain; SymbolName stays null until the chain cache resolves it.
	/// </summary>
	public class ESignalForwardSymbol : IVolatileSymbolName
{
		public virtual event EventHandler Changed;

		private string myOriginalSymbol;	// as given by the user

		private bool myIsError;				// true if the contract number is too big

		private bool myIsForward;			// true if the originalSymbol is a valid has the n-th contract format
											// where n is the nth nearest contract of the chain, a positive number
		private string myRoot;				// this is what is left after removing the suffix " n!"
		private int myForwardOrder;			// "n" as a number from the 2nd part of the originalSymbol

		private string myResolvedSymbol;	// after resolving the forward, this will be set with the result

		public ESignalForwardSymbol(string originalSymbol, bool doRegister)
		{
			myOriginalSymbol = originalSymbol;
			myResolvedSymbol = null;
			myIsError = false;

			Parse(originalSymbol);

			if (doRegister)
				Register();
		}

		public virtual void Dispose()
		{
			Unregister();
		}

		public virtual string OriginalSymbolName
		{
			get { return myOriginalSymbol; }
		}

		public bool IsForward
		{
			get { return myIsForward; }
		}

		public string Root
		{
			get { return myRoot; }
		}

		public int ForwardOrder
		{
			get { return myForwardOrder; }
		}

		public virtual string SymbolName
		{
			get { return myResolvedSymbol; }
			set
			{
				// Setting the same value, or null over null, fires no Changed event.
				if (value == null && myResolvedSymbol == null ||
					value != null && value.Equals(myResolvedSymbol))
					return;

				myResolvedSymbol = value;
				// A resolved name always clears a previous error.
				myIsError = false;
				FireSymbolChanged();
			}
		}

		public virtual bool IsReady
		{
			get { return ! myIsError && myResolvedSymbol != null; }
		}

		public virtual bool IsError
		{
			get { return myIsError; }
			set
			{
				// Raising or clearing the error always drops the resolved symbol, so IsReady is
				// false either way until a new name is set.
				if (value != myIsError)
				{
					myIsError = value;
					myResolvedSymbol = null;
					FireSymbolChanged();
				}
			}
		}

		public static bool IsForwardSymbol(string sym)
		{
			return false;
		}

		protected virtual void FireSymbolChanged()
		{
			if (Changed != null)
				Changed(this, null);
		}

		protected void Parse(string sym)
		{
			if (sym == null)
			{
				myIsForward = false;
				myRoot = null;
				myForwardOrder = -1;
			}
			else
			{
				// Example: "ES 2!" has its last space at 2, giving root "ES" and order text "2"
				// (length 5 - 2 - 2 = 1). A leading space gives index 0 and is not treated as
				// forward.
				int lastSpaceIndex = sym.LastIndexOf(" ");
				if (lastSpaceIndex > 0 && sym.EndsWith("!") &&
					!sym.StartsWith("%"))	// use % to override forward. This allows for floating chains like F_TSLA =1!
				{
					try
					{
						myIsForward = true;
						myRoot = sym.Substring(0, lastSpaceIndex);
						// Parse failures (e.g. "ES x!") are caught below and leave the symbol
						// non-forward.
						String forwardOrderText = sym.Substring(lastSpaceIndex + 1, sym.Length - 2 - lastSpaceIndex);
						myForwardOrder = Int32.Parse(forwardOrderText);
					}
					catch (Exception)
					{
						/* guard for Int conversion */
						myIsForward = false;
						myRoot = null;
						myForwardOrder = -1;
					}
				}
				else
				{
					myIsForward = false;
					myRoot = null;
					myForwardOrder = -1;
				}
			}
			// A non-forward symbol resolves to itself, so it is ready at once; a forward one waits
			// for the cache.
			myResolvedSymbol = myIsForward ? null : sym;
		}

		protected void Register()
		{
			// Only forward symbols are registered, so Dispose may be called on any instance.
			if (myIsForward)
				ESignalChainCache.Instance.RegisterForwardSymbol(this);
		}
		protected void Unregister()
		{
			if (myIsForward)
				ESignalChainCache.Instance.UnregisterForwardSymbol(this);
		}
	}
}
