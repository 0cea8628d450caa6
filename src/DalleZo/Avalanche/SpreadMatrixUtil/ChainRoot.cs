/*
 * Holds a chain root as a bare part and an optional extension, split at the last hyphen, with each
 * part trimmed and upper-cased by Adjust. The string constructor, the Root setter and Set all
 * parse through the static Split. The Root getter and ToString rebuild the text with Join, so
 * "6e-fwd" reads back as "6E-FWD". The static helpers also work without an instance, and ExtractMY
 * pulls the month-and-year part out of a futures name so that other classes can compare names by
 * it.
 */
using System;
using DalleZo.Avalanche;
using DalleZo.Avalanche.SpreadMatrix;
using DalleZo.Utility;

namespace DalleZo.Avalanche.SpreadMatrixUtil {
    public class ChainRoot {
        public ChainRoot() { // Empty root
            myBareRoot = myRootExt = string.Empty;
        }

        /// <summary>
        /// Constructs a chain root from any root notation: "6E-FWD" or "6E-FWD 1-IMM"
        /// </summary>
        public ChainRoot(string root) {
            // Split cuts at the last hyphen, so "6E-FWD 1-IMM" gives bare root "6E-FWD 1" and
            // extension "IMM".
            splitRoot(root);
        }

        public string Root {
            get { return joinRoot(); }
            set { splitRoot(value); }
        }

        public string BareRoot {
            get { return myBareRoot; }
            // Only trims and upper-cases, with no split here, so a value containing a hyphen keeps
            // it inside the bare root.
            set { myBareRoot = Adjust(value); }
        }

        public string RootExt {
            get { return myRootExt; }
            set { myRootExt = Adjust(value); }
        }

        public bool IsEmpty {
            get { return string.IsNullOrEmpty(myBareRoot); }
        }
        public bool IsSet {
            get { return !string.IsNullOrEmpty(myBareRoot); }
        }

        public bool IsRoot(string root) {
            // An empty root matches only a null or empty argument.
            if (IsEmpty) {
                return string.IsNullOrEmpty(root);
            } else if (!HasRootExt) {
                // Without an extension the whole argument is compared, so "6E-FWD" does not match
                // a bare root "6E".
                return myBareRoot == Adjust(root);
            } else {
                string b, e;

                Split(root, out b, out e);

                return (myBareRoot == b) && (myRootExt == e);
            }
        }

        public bool HasRootExt {
            get { return !string.IsNullOrEmpty(myRootExt); }
        }

        /// <summary>
        /// Composes something like "6E 1![-EXT]"
        /// </summary>
        public string GetForward(int iFwd) {
            // With bare root "6E" and extension "FWD", GetForward(2) gives "6E 2!-FWD"; without an
            // extension it gives "6E 2!".
            return HasRootExt ? (BareRoot + " " + iFwd.ToString() + "!-" + RootExt) : (BareRoot + " " + iFwd.ToString() + "!");
        }

        public bool Set(string root) {
            return splitRoot(root);
        }

        public void Clear() {
            myBareRoot = myRootExt = string.Empty;
        }

        public override string ToString() {
            return Root;
        }

        static public string Adjust(string s) {
            return string.IsNullOrEmpty(s) ? string.Empty : s.Trim().ToUpperInvariant();
        }

        static public bool Split(string root, out string bareRoot, out string rootExt) {
            if (string.IsNullOrEmpty(root)) {
                bareRoot = rootExt = string.Empty;
            } else {
                int posHyphen = root.LastIndexOf('-');

                // A hyphen at index 0 is not taken as a separator, so "-X" stays whole as the bare
                // root.
                if (posHyphen > 0) {
                    bareRoot = Adjust(root.Substring(0, posHyphen));
                    rootExt = Adjust(root.Substring(posHyphen + 1));
                } else {
                    bareRoot = Adjust(root);
                    rootExt = string.Empty;
                }
            }

            // Success depends on the bare root alone: "  -FWD" sets the extension to "FWD" but
            // returns false.
            return !string.IsNullOrEmpty(bareRoot);
        }

        static public string Join(string bareRoot, string rootExt) {
            if (string.IsNullOrEmpty(bareRoot)) {
                return string.Empty;
            } else if (string.IsNullOrEmpty(rootExt)) {
                return bareRoot;
            } else {
                return bareRoot + "-" + rootExt;
            }
        }

        /// <summary>
        /// Takes the text after the first space, up to the next hyphen: "6E H9-FWD" gives "H9".
        /// A name without a space, as the FS kit's futures are, gives its month and year: "CLH27"
        /// gives "H27". Returns null when the name starts with a space, has no month and year, or
        /// when nothing is left after trimming.
        /// </summary>
        static public string ExtractMY(string futName) {
            if (string.IsNullOrEmpty(futName)) {
                return null;
            }
            int posesp = futName.IndexOf(' ');
            if (posesp < 0) {
                string root, bareRoot, callOrPut, strike, month, year;
                int monthInt, yearInt;
                return CommonSymbolNameSegmenter.ProcessSymbolName(futName, out root, out bareRoot, out callOrPut, out strike, out month, out year, out monthInt, out yearInt) ? month + year : null;
            }
            if (posesp <= 0) {
                return null;
            }
            int posmy = posesp + 1;
            // For "6E H9-FWD" the space is at 2, so posmy is 3, the hyphen is at 5 and lenMY is 2,
            // giving "H9". With no later hyphen lenMY is negative and the rest of the string is
            // taken, so "6E H9" also gives "H9". A hyphen right after the space gives lenMY 0, and
            // the rest is taken as well.
            int poshif = futName.IndexOf('-', posmy);
            int lenMY = poshif - posmy;
            string s = lenMY > 0 ? futName.Substring(posmy, lenMY) : futName.Substring(posmy);
            if (s != null) {
                s = s.Trim();
            }
            return string.IsNullOrEmpty(s) ? null : s.Trim();
        }

        private bool splitRoot(string root) {
            // Writes straight into the fields, so even a parse that returns false replaces both
            // parts.
            return Split(root, out myBareRoot, out myRootExt);
        }

        private string joinRoot() {
            return Join(myBareRoot, myRootExt);
        }

        private string myBareRoot;
        private string myRootExt;

    }
}
