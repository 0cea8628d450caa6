/*
 * Turns a LimitedFuturesChain into spread names for a spread matrix. Source rows use futures
 * 0..N-2 and destination columns use futures 1..N-1, so cell (i, j) pairs future i with future
 * j+1, and only cells with i <= j hold a spread. SpreadAt builds names from each future's
 * month-and-year part, SpreadForwardAt builds them from numbered positions, and both apply the
 * root's SMSpreadInfoSet entry for part order and spread code. The curve methods take the
 * diagonal. The wrapped chain's StatusChanged is passed on as Changed, and SpreadChainRepository
 * keeps RefCount.
 */
using System;
using System.Collections.Generic;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.SpreadMatrix;

namespace DalleZo.Avalanche.SpreadMatrixUtil {
    public class SpreadChain : IDisposable {
        public SpreadChain(string root) {
            myChain = new LimitedFuturesChain(root);
            myChain.StatusChanged += new EventHandler(myChain_StatusChanged);
        }

        public SpreadChain(string root, int countLimit) {
            myChain = new LimitedFuturesChain(root, countLimit);
            myChain.StatusChanged += new EventHandler(myChain_StatusChanged);
        }

        public void Dispose() {
            // A second call does nothing, since myChain is null by then.
            if (myChain != null) {
                myChain.StatusChanged -= new EventHandler(myChain_StatusChanged);
                myChain.Dispose();
                myChain = null;
            }
        }

        public bool IsReady {
            get { return myChain.IsReady; }
        }

        public bool IsError {
            get { return myChain.IsError; }
        }

        public string ErrorMessage {
            get { return myChain.ErrorMessage; }
        }

        public string Root {
            get { return myChain.Root; }
            set { myChain.Root = value; }
        }

        public int FutCountLimit {
            get { return myChain.CountLimit; }
            set { myChain.CountLimit = value; }
        }

        // =========================

        public int FutCount {
            get { return myChain.Count; }
        }

        public string FutAt(int futIndex) {
            return myChain.SymbolNameAt(futIndex);
        }

        public string FutMYPartAt(int futIndex) {
            return myChain.SymbolNameMYPartAt(futIndex);
        }

        // Src: Src[0] .. Src[N - 1]

        public int SrcFutCount {
            // With 4 futures there are 3 sources and 3 destinations; fewer than 2 futures gives 0.
            get { return Math.Max(FutCount - 1, 0); }
        }

        public string SrcFutAt(int srcFutIndex) {
            if (srcFutIndex >= SrcFutCount) {
                return null;
            }
            return FutAt(srcFutIndex);
        }

        public string SrcFutMYPartAt(int srcFutIndex) {
            if (srcFutIndex >= SrcFutCount) {
                return null;
            }
            return FutMYPartAt(srcFutIndex);
        }

        // =========================

        // Dst: Dst[0] .. Dst[N - 1]

        public int DstFutCount {
            get { return Math.Max(FutCount - 1, 0); }
        }

        public string DstFutAt(int dstFutIndex) {
            if (dstFutIndex >= DstFutCount) {
                return null;
            }
            // Destination index 0 is the second future in the chain.
            return FutAt(dstFutIndex + 1);
        }

        public string DstFutMYPartAt(int dstFutIndex) {
            if (dstFutIndex >= DstFutCount) {
                return null;
            }
            return FutMYPartAt(dstFutIndex + 1);
        }

        // =========================

        public int SpreadCount {
            // n(n-1)/2 pairs: 4 futures give 6, the number of cells with src <= dst in the 3x3
            // matrix.
            get { return triangleCnt(FutCount); }
        }

        public bool IsEmptySpreadAt(int srcFutIndex, int dstFutIndex) {
            // Below the diagonal the source future is at or after the destination future, so the
            // cell stays empty.
            return srcFutIndex > dstFutIndex;
        }

        public string SpreadAt(int srcFutIndex, int dstFutIndex) {
            if (!myChain.IsReady) {
                return null;
            }

            if (IsEmptySpreadAt(srcFutIndex, dstFutIndex)) {
                return null;
            }

            string smySrc = SrcFutMYPartAt(srcFutIndex);
            if (string.IsNullOrEmpty(smySrc)) {
                return null;
            }
            string smyDst = DstFutMYPartAt(dstFutIndex);
            if (string.IsNullOrEmpty(smyDst)) {
                return null;
            }

            string bareRoot = myChain.BareRoot;
            string rootExt = myChain.HasRootExt ? "-" + myChain.RootExt : "";

            SMSpreadInfoRecord spreadInfo = SMSpreadInfoSet.Instance.GetRecordFor(myChain.Root); // myChain.Root -> "6E-FWD 1-IMM"
            // The record is looked up by the full root; its name flag swaps the two parts, and its
            // spread code is appended to the first one.
            string s1 = spreadInfo.IsNameInverted ? smyDst : smySrc;
            if (spreadInfo.HasSpreadCode) {
                s1 += spreadInfo.SpreadCode;
            }
            string s2 = spreadInfo.IsNameInverted ? smySrc : smyDst;

            // With bare root "6E", parts "H9" and "M9", no code, no inversion and no extension,
            // this gives "6E H9:6EM9". Spread code "X" makes it "6E H9X:6EM9", and the name flag
            // makes it "6E M9:6EH9".
            return bareRoot + " " + s1 + ":" + bareRoot + s2 + rootExt;
        }

        public string SpreadForwardAt(int srcFutIndex, int dstFutIndex) {
            if (!myChain.IsReady) {
                return null;
            }

            if (IsEmptySpreadAt(srcFutIndex, dstFutIndex)) {
                return null;
            }

            // Positions are one-based: source i becomes "(i+1)!", and destination j, being future
            // j+1, becomes "(j+2)!".
            string smySrc = String.Format("{0}{1}", srcFutIndex + 1, "!");
            if (string.IsNullOrEmpty(smySrc)) {
                return null;
            }
            string smyDst = String.Format("{0}{1}", dstFutIndex + 2, "!");
            if (string.IsNullOrEmpty(smyDst)) {
                return null;
            }

            string bareRoot = myChain.BareRoot;
            string rootExt = myChain.HasRootExt ? "-" + myChain.RootExt : "";

            SMSpreadInfoRecord spreadInfo = SMSpreadInfoSet.Instance.GetRecordFor(myChain.Root); // myChain.Root -> "6E-FWD 1-IMM"
            string s1 = spreadInfo.IsNameInverted ? smyDst : smySrc;
            if (spreadInfo.HasSpreadCode) {
                s1 += spreadInfo.SpreadCode;
            }
            string s2 = spreadInfo.IsNameInverted ? smySrc : smyDst;

            // Unlike SpreadAt, the bare root is not repeated after the colon: cell (1, 2) gives
            // "6E 2!:4!".
            return bareRoot + " " + s1 + ":" + s2 + rootExt;
        }

        //
        // Forward:
        //   Returns a fixed set of spreads like:
        //     [0]: "6E 1!:2!"
        //     [1]: "..."
        //     [i]: "6E (i+1)!:(i+2)!"
        //   It's not checked whether they have corresponding Futures/ErgonomicNames.
        //
        /// <summary>
        /// Returnes curve item count for the spread matrixes of the curve type. 
        /// Actually just the number of futures in the chain less one.
        /// </summary>
        public int SpreadCurveItemCount {
            get { return SrcFutCount; }
        }

        /// <summary>
        /// Returns spread for the "same source and dest" feature for the spread matrix index 'futIndex'
        /// </summary>
        /// <param name="futIndex"></param>
        /// <returns></returns>
        public string SpreadCurveItemAt(int futIndex) {
            // The diagonal cell pairs future i with future i+1, its neighbour.
            string s = SpreadAt(futIndex, futIndex);
            // A name that cannot be built becomes an empty string, so curve arrays hold no nulls.
            return !string.IsNullOrEmpty(s) ? s : string.Empty;
        }

        public string SpreadCurveForwardItemAt(int futIndex) {
            string s = SpreadForwardAt(futIndex, futIndex);
            return !string.IsNullOrEmpty(s) ? s : string.Empty;
        }

        public string[] GetSpreadCurve(bool asForwards) {
            return GetSpreadCurve(asForwards, 0);
        }

        /// <summary>
        /// Returns the spread names array (item index == spread matrix index) for the spread matrixes of the curve type.
        /// </summary>
        /// <param name="asForwards">If true, returns a fixed set of spreads like: [0] = "6E 1!:2!"</param>
        /// <param name="startOffset">An index (a future index) of spread matrix use.</param>
        /// <returns></returns>
        public string[] GetSpreadCurve(bool asForwards, int startOffset) {
            if (startOffset < 0) {
                startOffset = 0;
            }
            
            List<string> curve = new List<string>();
            // Item k is future k+startOffset: with 5 futures and offset 1 the array has 3 items,
            // and an offset of 4 or more gives an empty array.
            for (int i = startOffset; i < SrcFutCount; i++) {
                string item = asForwards ? SpreadCurveForwardItemAt(i) : SpreadCurveItemAt(i);
                curve.Add(item);
            }
            return curve.ToArray();
        }

        #region IFuturesChainClient

        public event EventHandler Changed;
        #endregion IFuturesChainClient

        public int RefCount;

        // -----------------
        private int spreadIndexFor(int n, int iSrc, int iDst) {
            // Numbers future pairs row by row, (0,1), (0,2), ..., (1,2), and so on. With n = 4,
            // iSrc 1 and iDst 3, there are 6 - 3 = 3 pairs starting before future 1; adding shift
            // 1 gives index 4.
            int triIndex = triangleCntTo(n, iSrc);
            int shift = iDst - iSrc - 1;
            return triIndex + shift;
        }

        private int triangleCntBetween(int n, int iSrcFrom, int iSrcTo) {
            return triangleCntTo(n, iSrcTo) - triangleCntFrom(n, iSrcFrom);
        }

        private int triangleCntTo(int n, int iSrcTo) {
            return triangleCnt(n) - triangleCntFrom(n, iSrcTo);
        }

        private int triangleCntFrom(int n, int iSrcFrom) {
            // Counts the pairs among the futures from iSrcFrom onward, which is all pairs of the
            // last n - iSrcFrom futures.
            return triangleCnt(n - iSrcFrom);
        }

        private int triangleCnt(int n) {
            // The integer division is exact, since n(n-1) is always even.
            return (n * (n - 1)) / 2;
        }

        // -----
        private void fireChanged() {
            if (Changed != null) {
                Changed(this, null);
            }
        }

        void myChain_StatusChanged(object sender, EventArgs e) {
            // Every status change of the wrapped chain is passed on, with null event arguments.
            fireChanged();
        }

        private LimitedFuturesChain myChain;
    }
}
