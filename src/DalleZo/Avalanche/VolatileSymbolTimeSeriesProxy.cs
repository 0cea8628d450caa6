/*
 * Time series proxy that follows a symbol whose value can change. On each change it swaps in an
 * inner series that matches the symbol's current state. The constructor subscribes first and then
 * runs the handler once, so an inner series exists from the start.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel.Design;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;

using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche 
{
    public class VolatileSymbolTimeSeriesProxy : TimeSeriesProxy
    {
        private TimeSeriesFacet myTimeSeriesFacet;
        private TimeSeriesProperties myTimeSeriesProperties;
        private IVolatileSymbolName mySymbol;

        public VolatileSymbolTimeSeriesProxy(TimeSeriesFacet timeSeriesFacet, TimeSeriesProperties timeSeriesProperties, IVolatileSymbolName symbol) {
            myTimeSeriesFacet = timeSeriesFacet;
            myTimeSeriesProperties = timeSeriesProperties;
            mySymbol = symbol;
            mySymbol.Changed += SymbolChanged;
            SymbolChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Unsubscribes before disposing the symbol and nulls the field, so a repeated dispose
        /// skips this block.
        /// </summary>
        protected override void dispose() {
            if (mySymbol != null) {
                mySymbol.Changed -= SymbolChanged;
                mySymbol.Dispose();
                mySymbol = null;
            }
            base.dispose();
        }

        private void SymbolChanged(object sender, EventArgs e) {
            TimeSeries ts;

            // A ready symbol gets real data from the facet. Otherwise a placeholder with the
            // requested aggregation shows Error or Downloading status.
            if (mySymbol.IsReady) {
                ts = myTimeSeriesFacet.GetTimeSeriesFor(new SymbolName(mySymbol.SymbolName), myTimeSeriesProperties);
            } else if (mySymbol.IsError) {
                ts = new NullTimeSeries(StatusCode.Error, myTimeSeriesProperties.Aggregation);
            } else {
                ts = new NullTimeSeries(StatusCode.Downloading, myTimeSeriesProperties.Aggregation);
            }
            SetInnerTimeSeries(ts);
            // The local reference is released only after SetInnerTimeSeries has received the
            // series.
            ts.DecrementRefCount();
        }
    }
}
