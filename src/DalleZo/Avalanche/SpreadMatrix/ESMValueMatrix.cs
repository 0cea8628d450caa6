using System;
using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.SpreadMatrixUtil;

namespace DalleZo.Avalanche.SpreadMatrix {
    internal class SMValueMatrix : IDisposable {
        /// <summary>
        /// Creates all values and contains all implementation.
        /// </summary>
        public SMValueMatrix(
            Kit kit,
            string root,
            Boolean isCalculated,
            Int32 countLimit)
        {
            // The instrument source is created before the chain and matrix data, because
            // initMatrix passes it into each SMValueMatrixData.
            myInstrumentSource = new InstrumentSource(kit);
            myChain = new SpreadChain(root, countLimit);
            // Every chain change rebuilds the whole matrix through initMatrix. The handler is
            // attached before initMatrix, so a change raised while building is not lost.
            myChain.Changed += new EventHandler(myChain_Changed);
            myIsCalculated = isCalculated;
            initMatrix();
        }
        public void Dispose() {
            // Matrix data goes first, while the chain and instrument source it was built from are
            // still alive. The chain is then unhooked before disposal so no rebuild can run
            // against a disposed chain.
            deinitMatrix();
            if(myChain != null) {
                // Removing a new delegate instance works because delegate equality compares the
                // target and method.
                myChain.Changed -= new EventHandler(myChain_Changed);
                myChain.Dispose();
                myChain = null;
            }
            if(myInstrumentSource != null) {
                myInstrumentSource.Dispose();
                myInstrumentSource = null;
            }
        }
        #region Public Members
        #region Status Accesors
        /// <summary>
        /// Returns <c>true</c> if chain is calculated and all prices are known; otherwise returns <c>false</c>.
        /// </summary>
        /// <returns><c>true</c> if chain is calculated and all prices are known; otherwise returns <c>false</c>.</returns>
        public Boolean IsReady { get { return myChain.IsReady; } }
        /// <summary>
        /// Returns <c>true</c> if chain is not calculated and some prices are yet to be fetched,
        /// or some error occured while fetching. Otherwise returns <c>false</c>,
        /// <see cref="IsError"/> and <see cref="IsReady"/> functions can further distinguish these two states.
        /// Note that while <c>true</c>, <c>IsCalculated</c> is still safe to access and will reflect
        /// calculation done so far.
        /// </summary>
        /// <returns><c>true</c> prices are yet to be fetched or some error occured while fetching, otherwise <c>false</c>.</returns>
        public Boolean IsDownloading { get { return !myChain.IsError && !myChain.IsReady; } }
        /// <summary>
        /// Returns <c>true</c> if some (non-temporary) error occured, otherwise <c>false</c>.
        /// </summary>
        /// <returns><c>true</c> if some error occured, otherwise <c>false</c>.</returns>
        public Boolean IsError { get { return myChain.IsError; } }
        /// <summary>
        /// Returns user readable description of an error, or empty string if <see cref="IsError"/> is <c>false</c>.
        /// </summary>
        /// <returns>User readable description of an error, or empty string if <see cref="IsError"/> is <c>false</c>.</returns>
        public String ErrorMessage { get { return myChain.ErrorMessage; } }
        #endregion
        #region Shape Accessors
        public String Root {
            get {
                return myChain.Root;
            } set {
                // Setting Root or the limit on the chain is expected to raise Changed, which
                // rebuilds the matrix; nothing is rebuilt here directly.
                myChain.Root = value;
            }
        }
        public Int32 CountLimit {
            get {
                return myChain.FutCountLimit;
            } set {
                myChain.FutCountLimit = value;
            }
        }
        public Boolean IsCalculated {
            get {
                return myIsCalculated;
            } set {
                // Skipping an unchanged value avoids a needless rebuild and a spurious status
                // event.
                if(myIsCalculated == value) return; // Nothing to do then
                myIsCalculated = value;
                initMatrix();
            }
        }
        public Int32 XCount { get { return myChain.SrcFutCount; } }
        public Int32 YCount { get { return myChain.DstFutCount; } }
        /// <summary>
        /// The short form comes straight from the chain without parsing. The long form puts the
        /// month and year on two lines for the narrower column header. Any symbol that cannot be
        /// parsed into a month and year is returned as it is.
        /// </summary>
        public String GetXHeader(Int32 x, Boolean shortHeader) {
            if (shortHeader) return myChain.SrcFutMYPartAt(x);
            String symbol = myChain.SrcFutAt(x);
            if (symbol == null) return null;
            String head1, head2, head3, head4, monthS, yearS;
            Int32 month, year;
            if (CommonSymbolNameSegmenter.ProcessSymbolName(
                symbol, out head1, out head2, out head3, out head4,
                out monthS, out yearS, out month, out year))
            {
                // Month 0 is excluded here, since the DateTime constructor throws for it.
                // Only parsed values from 1 to 12 give a valid date.
                if (month >= 1 && month <= 12 && year >= 1) {
                    return new DateTime(year, month, 1).ToString("MMM\nyyyy");
                } else {
                    return symbol;
                }
            } else {
                return symbol;
            }
        }
        /// <summary>
        /// Same as GetXHeader, but the month and year go on one line for the row header.
        /// </summary>
        public String GetYHeader(Int32 y, Boolean shortHeader) {
            if (shortHeader) return myChain.DstFutMYPartAt(y);
            String symbol = myChain.DstFutAt(y);
            if (symbol == null) return null;
            String head1, head2, head3, head4, monthS, yearS;
            Int32 month, year;
            if (CommonSymbolNameSegmenter.ProcessSymbolName(
                symbol, out head1, out head2, out head3, out head4,
                out monthS, out yearS, out month, out year))
            {
                if (month >= 1 && month <= 12 && year >= 1) {
                    return new DateTime(year, month, 1).ToString("MMM yyyy");
                } else {
                    return symbol;
                }
            } else {
                return symbol;
            }
        }
        /// <summary>
        /// Gets X header as RTD function.
        /// </summary>
        /// <param name="x">X index.</param>
        /// <param name="shortHeader">Whether short version is needed.</param>
        /// <returns>RTD function call.</returns>
        public String GetXHeaderRTD(Int32 x, Boolean shortHeader) {
            // X headers link to chain position x + 1, so column 0 is the first contract in the
            // chain; rows use x + 2, so row 0 is the second contract.
            String instrSymbol = Root + " " + (x + 1) + "!";
            return ValueLinkUtil.GetRtdLink(instrSymbol, StandardRecordFields.SYMBOL);
        }
        /// <summary>
        /// Gets Y header as RTD function.
        /// </summary>
        /// <param name="x">Y index.</param>
        /// <param name="shortHeader">Whether short version is needed.</param>
        /// <returns>RTD function call.</returns>
        public String GetYHeaderRTD(Int32 x, Boolean shortHeader) {
            // Offset 2 rather than 1: row 0 refers to the second contract in the chain, one past
            // column 0. Example: y = 0 gives "Root 2!". The shortHeader argument does not affect
            // the link.
            String instrSymbol = Root + " " + (x + 2) + "!";
            return ValueLinkUtil.GetRtdLink(instrSymbol, StandardRecordFields.SYMBOL);
        }
        /// <summary>
        /// Gets X header as DDE function.
        /// </summary>
        /// <returns>X header as DDE function.</returns>
        public String GetXHeaderDDE(Int32 x, Boolean shortHeader) {
            String instrSymbol = Root + " " + (x + 1) + "!";
            return ValueLinkUtil.GetDdeLink(instrSymbol, StandardRecordFields.SYMBOL);
        }
        /// <summary>
        /// Gets Y header as DDE function.
        /// </summary>
        /// <returns>Y header as DDE function.</returns>
        public String GetYHeaderDDE(Int32 x, Boolean shortHeader) {
            // Uses the same x + 2 offset as the RTD form so the DDE and RTD links name the same
            // contract for a given row.
            String instrSymbol = Root + " " + (x + 2) + "!";
            return ValueLinkUtil.GetDdeLink(instrSymbol, StandardRecordFields.SYMBOL);
        }
        public Boolean IsValidCell(Int32 x, Int32 y) {
            // No cell is valid while the matrix data is absent, for example after Dispose.
            if (myData == null) return false;
            // The bounds come from both the chain's current counts and the stored array. The two
            // can differ until the next rebuild.
            if (x < 0 || x >= XCount) return false;
            if (y < 0 || y >= YCount) return false;
            if (x >= myData.Values.GetLength(0) || y >= myData.Values.GetLength(1)) return false;
            return true;
        }
        /// <summary>
        /// Returns <c>true</c> if cell is SM cell and not just something else, such as
        /// existing cell with some figure in calculated mode.
        /// </summary>
        /// <param name="x">X coordinate in the matrix.</param>
        /// <param name="y">Y coordinate in the matrix.</param>
        /// <returns><c>true</c> if cell is SM cell, otherwise <c>false</c>.</returns>
        public Boolean IsSMValue(Int32 x, Int32 y) {
            // A valid cell can still hold null in the array. Such a cell is reported as not an SM
            // value.
            return GetSMValue(x, y) != null;
        }
        /// <summary>
        /// Gets SMValue for the cell specified. The value returned is non-nul only if
        /// cell is <see cref="IsSMValue"/>.
        /// </summary>
        /// <param name="x">Cell x.</param>
        /// <param name="y">Cell y.</param>
        /// <returns>SMValue object or null.</returns>
        public SMValue GetSMValue(Int32 x, Int32 y) {
            if (!IsValidCell(x, y)) return null;
            return myData[x, y];
        }
        public String GetSpreadDescription(Int32 x, Int32 y) {
            SMValue value = GetSMValue(x, y);
            // Empty text rather than null, so callers can show the result directly.
            if (value == null) return "";
            return value.Description;
        }
        public String GetSpreadFormula(Int32 x, Int32 y) {
            SMValue value = GetSMValue(x, y);
            if (value == null) return "";
            return value.Formula;
        }
        public String GetInnerCellText(Int32 x, Int32 y, 
            SMCellDef cellDef, Int32 innerRow, Int32 innerCol)
        {
            SMValue value = GetSMValue(x, y);
            if (value == null) return String.Empty;
            return value.StrValue(cellDef, innerRow, innerCol);
        }
        public String GetInnerCellDdeLink(
            Int32 x, Int32 y, 
            SMCellDef cellDef, Int32 innerRow, Int32 innerCol) {
            SMValue value = GetSMValue(x, y);
            if (value == null) return String.Empty;
            return value.DdeLink(cellDef, innerRow, innerCol);
        }
        #endregion
        #endregion
        #region Internal Accesors
        internal SMOperand[] XOperands {
            get {
                // Returns null after disposal or before data exists, so callers must check.
                if (myData == null) return null;
                return myData.XOperands;
            }
        }
        internal SMOperand[] YOperands {
            get {
                if (myData == null) return null;
                return myData.YOperands;
            }
        }
        internal SMValue[,] SMValues {
            get {
                if (myData == null) return null;
                return myData.Values;
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// This event is fired when any of the makeup values changes,
        /// for example if an exchange changes.
        /// </summary>
        internal event SMValueEvent EvValueChanged;
        /// <summary>
        /// This event is fired when status is changed, for example
        /// whenever currently ready SMValueMatrix becomes downloading again.
        /// </summary>
        internal event DalleZo.Utility.VoidFunction EvStatusChanged;
        #endregion
        #region Private Data
        private InstrumentSource myInstrumentSource;
        private SpreadChain myChain;
        private Boolean myIsCalculated;
        private SMValueMatrixData myData;
        #endregion
        #region Private Functions
        private void initMatrix() {
            // With no existing data every rebuild counts as a big change. Otherwise the old data
            // decides whether the new chain or calculated flag differs enough.
            Boolean bigChange = myData != null ? myData.IsBigChangeFor(myChain, myIsCalculated) : true;
            if (bigChange) {
                // On a big change the old data is disposed before the new one is built, so both
                // sets never exist at once.
                deinitMatrix();
                myData = new SMValueMatrixData(myInstrumentSource, myChain, myIsCalculated);
            } else {
                // On a small change the new data is built while the old one is still alive, and
                // only then is the old one released. This keeps anything the two share from being
                // torn down first.
                SMValueMatrixData newData = new SMValueMatrixData(myInstrumentSource, myChain, myIsCalculated);
                deinitMatrix();
                myData = newData;
            }
            // Publish events only after we know that data field is connected
            myData.EvValueChanged += new SMValueEvent(myData_EvValueChanged);
            // Status is raised on every rebuild, including the first one from the constructor. No
            // one can be subscribed at that point, so that first call does nothing.
            fireStatusChanged();
        }
        private void deinitMatrix() {
            if (myData != null) {
                myData.EvValueChanged -= new SMValueEvent(myData_EvValueChanged);
                myData.Dispose();
                myData = null;
            }
        }
        private void myData_EvValueChanged(SMValue source) {
            // Copying the handler to a local is not done here. A listener that unsubscribes from
            // another thread between the check and the call could cause a null call.
            if(EvValueChanged != null)
                EvValueChanged(source);
        }
        private void myChain_Changed(object sender, EventArgs e) {
            initMatrix();
        }
        private void fireStatusChanged() {
            if(EvStatusChanged != null) EvStatusChanged();
        }
        #endregion
    }
    /// <summary>
    /// Used by nCellDef function.
    /// </summary>
	public enum ECellType {
        NotSet = 0,
        Alternate,
        Default,
        Title,
        Header
    }
    /// <summary>
    /// Used internally.
    /// </summary>
    delegate void FlashItemEvent(FlashItem source);
    /// <summary>
    /// Used through SMOperand
    /// </summary>
    delegate void SMOperandEvent(SMOperand source);
    /// <summary>
    /// Used throughout!
    /// </summary>
    delegate void SMValueEvent(SMValue source);
}
