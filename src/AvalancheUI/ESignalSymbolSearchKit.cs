using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;
using DalleZo.Avalanche.ESignalKitSuite;


namespace AvalancheUI {
    /// <summary>
    /// This is the container for the current eSignal Symbol Search Kit.
    /// </summary>
    public class ESignalSymbolSearchKit : ESignalSymbolSearchFacet, Kit, IDisposable {
        #region IDisposable Members

        public void Dispose() {
        }
        #endregion

        /// <summary>
        /// Fixed prefix identifying this kit.
        /// </summary>
        public string KitPrefix {
            get { return "ESS"; }
        }
    }
}
