/*
 * Parses spread names of the form root, optional "-EXT", one blank, a month-year or a forward
 * number, an optional spread code, a colon, and a second month-year or forward. For example, "CL
 * H27:M27" parses as root "CL" with parts "H27" and "M27". A forward part such as "2!" is resolved
 * through a SpreadChain taken from SpreadChainRepository by Root. The chain turns forward numbers
 * into real month-year parts for CalcSpreadSymbol and raises the Changed event that is passed on.
 * The info record, looked up by Root, controls whether the two parts swap roles and can supply the
 * spread code. Clear, which Dispose calls, gives the chain back to the repository.
 */
using System;
using System.Text;

using DalleZo.Utility;

namespace DalleZo.Avalanche.SpreadMatrixUtil {
    internal class SpreadNameAnalyzer : Parser, IDisposable {
        /// <summary>
        /// The colon check rejects most plain symbols before a parser and possibly a chain are
        /// created; the using block then gives any chain back.
        /// </summary>
        public static bool IsSpreadName(SymbolName sn) {
            string sym = sn.Decoded;
            if (String.IsNullOrEmpty(sym)) return false;

            int pos = sym.IndexOf(':');
            if (pos == -1) return false;

            using (SpreadNameAnalyzer spa = new SpreadNameAnalyzer(sym)) {
                return spa.IsValid;
            }
        }

        public SpreadNameAnalyzer() {
            Clear();
        }

        public SpreadNameAnalyzer(string s) {
            Set(s);
        }

        public SpreadNameAnalyzer(SymbolName symbol) {
            Set(symbol);
        }

        public void Dispose() {
            Clear();
        }

        public SpreadChain Chain {
            get { return myChain; }
        }

        /// <summary>
        /// Unhooks and releases a chain before dropping it, so each chain taken from the repository
        /// in Set is released once. Afterwards, every parsed part is null and IsValid is false.
        /// </summary>
        public void Clear() {
            if (myChain != null) {
                myChain.Changed -= myChain_Changed;
                SpreadChainRepository.Release(myChain);
                myChain = null;
            }

            mySpreadName = null;
            myRoot = null;
            myMY1 = null;
            myMY2 = null;
            myExt = null;
            myCode = null;

            myInfoRecord = null;
            myIsValid = false;
        }

        public Boolean Set(SymbolName symbol) { 
            return Set(symbol.Decoded);
        }

        /// <summary>
        /// Set starts with Clear, so a failed parse leaves IsValid false and holds no chain. For
        /// "CL-X 27H:M27" the parser reads root "CL", ext "X", one blank, then "27H", which becomes
        /// MY1 "H27". There is no spread code, so it reads the colon, then MY2 "M27", and reaches
        /// the end of the string.
        /// </summary>
        public Boolean Set(String s) {
            Clear();
            
            mySpreadName = s;
            StringToParse = s;

            myRoot = ExtractRoot();
            if (String.IsNullOrEmpty(myRoot)) return false;

            myExt = ExtractRootExt();

            // Exactly one blank must separate the root or ext from the first part; a return value
            // other than 1 fails the parse.
            if (SkipBlanks() != 1) return false;

            myMY1 = ExtractMY();
            if (String.IsNullOrEmpty(myMY1)) return false;

            myCode = ExtractSCode();
                          
            if (!SkipChar(':')) return false;

            SkipLiteral(myRoot, true, false);

            myMY2 = ExtractMY();
            if (String.IsNullOrEmpty(myMY2)) return false;

            // Root ext can also be found in second part of spread name
            if (String.IsNullOrEmpty(myExt)) myExt = ExtractRootExt();

            if (!IsEOS(true)) return false;

            // The name is marked valid before the chain and info record are consulted, because
            // Root and InfoRecord return null while it is invalid.
            myIsValid = true;

            // Every valid name takes a chain, even without a forward part, and the chain is keyed
            // by Root, which includes the ext.
            myChain = SpreadChainRepository.Get(Root);
            myChain.Changed += myChain_Changed;

            // Spread code can (should?) be specified in avalanche spread
            // info record for given spread
            if (String.IsNullOrEmpty(myCode)) myCode = InfoRecord.SpreadCode;

            return true;
        }

        public Boolean IsValid {
            get { return myIsValid; }
        }

        public Boolean IsReady {
            get {
                if (!IsValid) return false;

                // A name with only month-year parts is ready as soon as it parses; a forward part
                // also needs the chain to be ready.
                if (!IsFwd) return true;

                if (myChain == null) return false;

                return myChain.IsReady;
            }
        }

        public Boolean IsError {
            get {
                if (!IsValid) return true;

                if (!IsFwd) return false;

                if (myChain == null) return true;

                return myChain.IsError;
            }
        }

        public String OriginalSpread {
            get { return mySpreadName; }
        }

        public String CalcSpreadSymbol {
            get {
                if (!IsReady) return null;

                if (!IsFwd) return OriginalSpread;              

                StringBuilder sb = new StringBuilder();
                sb.Append(BareRoot);
                // The FS kit names its futures without a space ("CLH27"), and so its spreads:
                // "CLH27:CLM27".
                string fut = myChain.FutAt(0);
                if (fut == null || fut.IndexOf(' ') >= 0) sb.Append(" ");
                // MY1 and MY2 already swap when the name is inverted, and this swaps them again.
                // An inverted name therefore rebuilds its parts in the order they were written,
                // with only forward numbers replaced by chain month-years.
                sb.Append(IsNameInverted ? CalcMY2 : CalcMY1);
                if (!String.IsNullOrEmpty(myCode)) {
                    sb.Append(myCode);
                }
                sb.Append(":");
                sb.Append(BareRoot);
                sb.Append(IsNameInverted ? CalcMY1 : CalcMY2);
                if (!String.IsNullOrEmpty(myExt)) {
                    sb.Append("-" + myExt);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// MY1, MY2 - in spread name matters
        /// BareRoot - w/o trailing ext
        /// </summary>
        public String BareRoot {
            get { return myRoot; }
        }
        
        /// <summary>
        /// Root joins the ext with a dash, as in "CL-X"; it is the key for both the chain and the
        /// info record.
        /// </summary>
        public String Root {
            get {
                if (!myIsValid) return null;
                if (String.IsNullOrEmpty(myExt)) return myRoot;
                return myRoot + "-" + myExt;
            }
        }

        public SMSpreadInfoRecord InfoRecord {
            get {
                if (!IsValid) return null;

                // The lookup runs once per Set, because Clear resets the cached record.
                if (myInfoRecord == null) myInfoRecord = SMSpreadInfoSet.Instance.GetRecordFor(Root);

                return myInfoRecord;
            }
        }

        public Boolean IsNameInverted {
            get {
                if (!IsValid) return false;

                return InfoRecord.IsNameInverted;
            }
        }

        public String MY1 {
            // When the name is inverted, the info record makes the second written part MY1.
            get { return (IsNameInverted ? myMY2 : myMY1); }
        }

        public String MY2 {
            get { return (IsNameInverted ? myMY1 : myMY2); }
        }

        public String CalcMY1 {
            get {
                if (!IsFwd1) return MY1;
                // The forward "3!" maps to the chain's entry at index 2; an unready chain or a
                // missing entry gives an empty string.
                return safeMYPart(FwdInt1);
            }
        }

        public String CalcMY2 {
            get {
                if (!IsFwd2) return MY2;
                return safeMYPart(FwdInt2);
            }
        }

        /// <summary>
        /// BareRoot+" "+MY1+ext
        /// </summary>
        public String Fut1 {
            get {
                if (!IsValid) return null;

                // Always puts a space between the root and the month-year, unlike
                // CalcSpreadSymbol, which follows the chain's naming.
                return BareRoot+" "+MY1 + safeExtWithDash();
            }
        }

        /// <summary>
        /// BareRoot+" "+MY2+ext
        /// </summary>
        public String Fut2 {
            get {
                if (!IsValid) return null;

                return BareRoot+" "+MY2 + safeExtWithDash();
            }
        }

        public String SpreadCode {
            get { return myCode; }
        }

        public Boolean IsFwd1 {
            get {
                if (!IsValid) return false;
                return MY1.EndsWith("!");
            }
        }

        public Boolean IsFwd2 {
            get {
                if (!IsValid) return false;
                return MY2.EndsWith("!");
            }
        }

        public Boolean IsFwd {
            get { return (IsFwd1 || IsFwd2); }
        }

        /// <summary>
        /// Reads MY1, so it follows name inversion, like IsFwd1 and CalcMY1.
        /// </summary>
        public Int32 FwdInt1 {
            get {
                return getFwdInt(MY1);
            }
        }

        public Int32 FwdInt2 {
            get {
                return getFwdInt(MY2);
            }
        }

        public event EventHandler Changed;

        private String mySpreadName;
        private String myRoot;
        private String myMY1;
        private String myMY2;
        private String myExt;
        private String myCode;

        private SMSpreadInfoRecord myInfoRecord;
        private SpreadChain myChain;
        private Boolean myIsValid;
        
        private static int getFwdInt(string s) {
            if (String.IsNullOrEmpty(s)) return 0;
            // "12!" gives 12, while "H27" gives 0, and so does a non-numeric prefix such as "x!"
            // because the parse exception is caught.
            if (!s.EndsWith("!")) return 0;
            string numPart = s.Substring(0, s.Length - 1);
            try {
                return int.Parse(numPart);
            } catch {
                return 0;
            }
        }

        private string safeMYPart(int fwdNumber) {
            if (!IsReady) return String.Empty;

            string res = myChain.FutMYPartAt(fwdNumber - 1);
            if (res == null) return String.Empty;

            return res;
        }

        private string safeExtWithDash() {
            if (!IsValid || String.IsNullOrEmpty(myExt)) return String.Empty;

            return "-" + myExt;
        }

        /// <summary>
        /// Only these codes are recognized between the first part and the colon.
        /// </summary>
        private static readonly string[] SpreadCodes = new string[] {
            "BF", "BS", "C1", "CF", "DF", "FB", "FS",
            "IS", "IV", "MP", "PB", "PK", "PS", "RT", "SI"
        };

        private static readonly LiteralSet SpreadCodeLiteralSet = new LiteralSet(false, SpreadCodes);

        private String ExtractRoot() {
            if (!isNextRootChar()) return null;

            StringBuilder sb = new StringBuilder();
            while (isNextRootChar()) {
                sb.Append(GetChar());
            }

            return sb.ToString();
        }

        private String ExtractMY() {
            // Forms are tried in order. Each helper calls KeepPosition only after its whole
            // pattern matches, so a failed attempt lets the next form start at the same character.
            String fwdTok = extractForward();
            if (!String.IsNullOrEmpty(fwdTok)) return fwdTok;

            String ymTok = extractExactMY();
            if (!String.IsNullOrEmpty(ymTok)) return ymTok;

            return extractExactYM();
        }

        private String ExtractSCode() {
            return GetLiteralFromSet(SpreadCodeLiteralSet, false);
        }

        // Extract following: '-' ('A'..'Z')+
        private String ExtractRootExt() {
            // The dash is consumed only if a name token follows it.
            using (PositionKeeper pk = new PositionKeeper(this)) {
                if (!SkipChar('-')) return null;

                string s = GetNameToken();
                if (String.IsNullOrEmpty(s)) return null;

                pk.KeepPosition();
                return s;
            }
        }

        /// <summary>
        /// Root characters run until the end, a blank or a dash, so digits and colons can be part
        /// of the root.
        /// </summary>
        private Boolean isNextRootChar() {
            if (IsEOS()) return false;
            if (IsNextBlank()) return false;            
            if (IsNextChar('-')) return false;            

            return true;
        }

        private String extractMonth() {
            if (IsNextAlpha()) return GetChar().ToString();

            return null;
        }

        private String extractYear() {
            return GetNumToken();
        }

        private String extractExactMY() {
            using (PositionKeeper pk = new PositionKeeper(this)) {
                String m = extractMonth();
                if (String.IsNullOrEmpty(m)) return null;

                String y = extractYear();
                if (String.IsNullOrEmpty(y)) return null;

                pk.KeepPosition();
                return m + y;
            }
        }

        /// <summary>
        /// Normalizes year-first input, so "27H" yields "H27", the same as the month-first form.
        /// </summary>
        private String extractExactYM() {
            using (PositionKeeper pk = new PositionKeeper(this)) {
                String y = extractYear();
                if (String.IsNullOrEmpty(y)) return null;

                String m = extractMonth();
                if (String.IsNullOrEmpty(m)) return null;

                pk.KeepPosition();
                return m + y;
            }
        }

        private String extractForward() {
            using (PositionKeeper pk = new PositionKeeper(this)) {
                String s = GetNumToken();
                if (String.IsNullOrEmpty(s)) return null;

                // A number counts as a forward when it is followed by '!' or, without the '!',
                // directly by the colon. Thus "CL 3:M27" gives MY1 "3!", while "27H" fails here
                // and is read as a year-month.
                if (!SkipChar('!') && !IsNextChar(':')) return null;

                pk.KeepPosition();
                return s + "!";
            }
        }

        private void myChain_Changed(object sender, EventArgs e) {
            // Changes in the chain are passed on with this analyzer as the sender and null event
            // arguments.
            if (Changed != null) Changed(this, null);
        }
    }
}
