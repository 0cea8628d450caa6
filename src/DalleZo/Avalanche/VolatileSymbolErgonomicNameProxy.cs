/*
 * Keeps an ergonomic name in step with a symbol whose resolution can change. On each Changed event
 * of the symbol it fetches or builds a name and installs it in the inherited placeholder. Dispose
 * unsubscribes from the symbol and disposes it before the base releases the name.
 */
using System;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche
{
	public class VolatileSymbolErgonomicNameProxy : ErgonomicNamePlaceholder
	{
		public VolatileSymbolErgonomicNameProxy(SymbolInfoFacet symbolInfoFacet, IVolatileSymbolName symbol)
		{
			mySymbolInfoFacet = symbolInfoFacet;
			mySymbol = symbol;
			mySymbol.Changed += new EventHandler(SymbolChanged);

			// Runs once at construction so that a name is installed before any caller reads one.
			SymbolChanged(this, EventArgs.Empty);
		}

		protected override void dispose()
		{
			if (mySymbol != null)
			{
				mySymbol.Changed -= new EventHandler(SymbolChanged);
				mySymbol.Dispose();
				mySymbol = null;
			}
			base.dispose();
		}

		private void SymbolChanged(object sender, EventArgs e)
		{
		    ErgonomicName newErgonomicName;
		    if (mySymbol.IsReady)
			{
			    newErgonomicName = mySymbolInfoFacet.GetErgonomicNameFor(new SymbolName(mySymbol.SymbolName));
			}
		    else if (mySymbol.IsError)
		    {
		        // An unresolved symbol falls back to its original text as both short and long
		        // name.
		        newErgonomicName = new SimpleErgonomicName(mySymbol.OriginalSymbolName, mySymbol.OriginalSymbolName);
		    }
		    else
			{
				// Inconsistent state
			    newErgonomicName = new SimpleErgonomicName(mySymbol.OriginalSymbolName, mySymbol.OriginalSymbolName);
			}
			SetErgonomicName(newErgonomicName);
			// SetErgonomicName has taken its own reference, so the one held here is released.
			newErgonomicName.DecrementRefCount();
		}

		private SymbolInfoFacet mySymbolInfoFacet;
		private IVolatileSymbolName mySymbol;
	}
}
