using System;
using DalleZo.Utility;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche
{
    /// <summary>
    /// Proxy for watching the RecordStore for changing IVolatileSymbolNames using RecordFacets
    /// </summary>
    public class VolatileSymbolRecordProxy : RecordProxy
    {
        /// <summary>
        /// Tracks a symbol whose resolved name can change and swaps in a fresh record each time it
        /// does, while the proxy object itself stays the same for views.
        /// </summary>
        private RecordFacet myRecordFacet;
        private IVolatileSymbolName mySymbol;

        /// <summary>
        /// Construct inner-inner Record from ROCP&lt;RecordFacet, IVolatileSymbolName&gt;
        /// </summary>
        public VolatileSymbolRecordProxy(RecordFacet recordFacet, IVolatileSymbolName symbol)
        {
            myRecordFacet = recordFacet;
            mySymbol = symbol;
            mySymbol.Changed += SymbolChanged;
            // Take first snapshot right away
            SymbolChanged(this, EventArgs.Empty);
        }

        private void SymbolChanged(object sender, EventArgs e)
        {
            Record r;
            if (mySymbol.IsReady)
            {
                // Until the symbol resolves, a NullRecord under the original name carries
                // Downloading or Error status.
                r = myRecordFacet.GetRecordFor(new SymbolName(mySymbol.SymbolName));
            }
            else if (mySymbol.IsError)
            {
                r = new NullRecord(mySymbol.OriginalSymbolName, StatusCode.Error);
            }
            else
            {
                r = new NullRecord(mySymbol.OriginalSymbolName, StatusCode.Downloading);
            }
            SetRecord(r);
            // SetRecord adds its own reference, so the creation reference is released here,
            // leaving the proxy as the only holder.
            r.DecrementRefCount();
        }

        protected override void dispose()
        {
            if (mySymbol != null)
            {
                // Unsubscribing before disposing the symbol stops a late Changed event from
                // reaching a proxy that is being torn down.
                mySymbol.Changed -= SymbolChanged;
                mySymbol.Dispose();
                mySymbol = null;
            }
            base.dispose();
        }

        /// <summary>
        /// If this record is requested for StandardRecordFields.SYMBOL, return a symbol named after the original name
        /// </summary>
        public override object ReadField(RecordField field)
        {
            // Reference comparison against the shared SYMBOL field. Views see the name as the user
            // entered it, not the resolved one.
            if ((object)field == (object)StandardRecordFields.SYMBOL)
            {
                return new SymbolName(mySymbol.OriginalSymbolName);
            }
            return base.ReadField(field);
        }
    }
}
