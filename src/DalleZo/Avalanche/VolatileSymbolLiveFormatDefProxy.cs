/*
 * Keeps a live format definition in step with a symbol whose resolution can change. A resolved
 * symbol is looked up through the facet, otherwise a NullLiveFormatDef is installed. Dispose
 * unsubscribes from the symbol and disposes it before the base releases the definition.
 */
using System;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche
{
	public class VolatileSymbolLiveFormatDefProxy : LiveFormatDefPlaceholder
	{
		public VolatileSymbolLiveFormatDefProxy(SymbolInfoFacet symbolInfoFacet, IVolatileSymbolName symbol)
		{
			mySymbolInfoFacet = symbolInfoFacet;
			mySymbol = symbol;
			mySymbol.Changed += new EventHandler(SymbolChanged);

			// Runs once at construction so that a definition is installed immediately.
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
		    LiveFormatDef newFormatDef;
		    if (mySymbol.IsReady)
			{
			    newFormatDef = mySymbolInfoFacet.GetFormatDefFor(new SymbolName(mySymbol.SymbolName));
			}
		    else if (mySymbol.IsError)
		    {
		        newFormatDef = new NullLiveFormatDef();
		    }
		    else
			{
				// Inconsistent state
			    newFormatDef = new NullLiveFormatDef();
			}
			SetLiveFormatDef(newFormatDef);
			// The placeholder now holds its own reference, so the local one is released.
			newFormatDef.DecrementRefCount();
		}

		private SymbolInfoFacet mySymbolInfoFacet;
		private IVolatileSymbolName mySymbol;
	}
}
