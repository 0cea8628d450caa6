/*
 * Keeps a time zone offset in step with a symbol whose resolution can change. A resolved symbol is
 * looked up through the facet, and the error and unresolved states fall back to a
 * NullTimeZoneOffset. Dispose unsubscribes from the symbol and disposes it before the base
 * releases the offset.
 */
using System;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche
{
	public class VolatileSymbolTimeZoneOffsetProxy : TimeZoneOffsetPlaceholder
	{
		public VolatileSymbolTimeZoneOffsetProxy(SymbolInfoFacet symbolInfoFacet, IVolatileSymbolName symbol)
		{
			mySymbolInfoFacet = symbolInfoFacet;
			mySymbol = symbol;
			mySymbol.Changed += new EventHandler(SymbolChanged);

			// Runs once at construction so that an offset is installed immediately.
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
		    TimeZoneOffset newTimeZoneOffset;
		    if (mySymbol.IsReady)
			{
			    newTimeZoneOffset = mySymbolInfoFacet.GetTimeZoneOffsetFor(new SymbolName(mySymbol.SymbolName));
			}
		    else if (mySymbol.IsError)
		    {
		        newTimeZoneOffset = new NullTimeZoneOffset();
		    }
		    else
			{
				// Inconsistent state
			    newTimeZoneOffset = new NullTimeZoneOffset();
			}
			SetTimeZoneOffset(newTimeZoneOffset);
			// The placeholder now holds its own reference, so the local one is released.
			newTimeZoneOffset.DecrementRefCount();
		}

		private SymbolInfoFacet mySymbolInfoFacet;
		private IVolatileSymbolName mySymbol;
	}
}
