/*
 * Exposes a spread name as an IVolatileSymbolName by delegating to a SpreadNameAnalyzer built from
 * the original symbol. The calculated symbol can change as the analyzer's chain changes, and those
 * changes are passed on through Changed.
 */
using System;

namespace DalleZo.Avalanche.SpreadMatrixUtil {
    internal class SpreadNameResolver : IVolatileSymbolName, IDisposable {
        public SpreadNameResolver(SymbolName origSymbol) {
            mySnAnalyzer = new SpreadNameAnalyzer(origSymbol);
            mySnAnalyzer.Changed += mySnAnalyzer_Changed;
        }

        public void Dispose() {
            if (mySnAnalyzer != null) {
                mySnAnalyzer.Changed -= mySnAnalyzer_Changed;
                mySnAnalyzer.Dispose();
                mySnAnalyzer = null;
            }
        }

        public String OriginalSymbolName {
            get { return mySnAnalyzer.OriginalSpread; }
        }

        public String SymbolName {
            // This is null until the analyzer is ready; for names without forward parts, it equals
            // the original spread text.
            get { return mySnAnalyzer.CalcSpreadSymbol; }
        }

        public Boolean IsReady {
            get { return mySnAnalyzer.IsReady; }
        }

        public Boolean IsError {
            get { return mySnAnalyzer.IsError; }
        }

        public event EventHandler Changed;

        private void mySnAnalyzer_Changed(object sender, EventArgs e) {
            if (Changed != null) Changed(this, null);
        }

        private SpreadNameAnalyzer mySnAnalyzer;
    }
}
