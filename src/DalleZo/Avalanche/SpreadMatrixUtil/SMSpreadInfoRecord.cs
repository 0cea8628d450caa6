/*
 * Parses and prints one spread-info line of the form root|code|name flag|settle flag|calc flag,
 * with the root held in a ChainRoot. SetString assigns every field from the text, and ToString
 * writes them back with Y/N flags, so a record round-trips through AsString.
 */
using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.SpreadMatrix;
using DalleZo.Utility;
using ChainRoot = DalleZo.Avalanche.SpreadMatrixUtil.ChainRoot;

namespace DalleZo.Avalanche.SpreadMatrixUtil {
    public class SMSpreadInfoRecord {
        public SMSpreadInfoRecord() {
        }

        public SMSpreadInfoRecord(string s) {
            SetString(s);
        }

        public override string ToString() {
            if (!HasRoot) {
                return string.Empty;
            }
            // A record without a root prints as empty, whatever its other fields hold.
            return Root + "|" + (!string.IsNullOrEmpty(SpreadCode) ? SpreadCode : string.Empty) + "|" +
                (IsNameInverted ? "Y" : "N") + "|" + (IsSettleInverted ? "Y" : "N") + "|" + (IsCalcInverted ? "Y" : "N");
        }

        public void SetString(string s) {
            if (string.IsNullOrEmpty(s)) {
                Clear();
                return;
            }

            // Tab and comma also split, so "6E-FWD,X,Y" reads the same as "6E-FWD|X|Y".
            string[] parts = s.Split('|', '\t', ',');
            if (parts.Length > 0) {
                // Split always returns at least one element, so this runs for every non-empty
                // input; a blank first part clears the root.
                myRoot.Set(parts[0]);
            }
            // The spread code is trimmed and upper-cased; a missing part leaves it empty.
            mySpreadCode = (parts.Length > 1) ? parts[1].Trim().ToUpperInvariant() : string.Empty;
            myNameInverted = (parts.Length > 2) ? strFlagValue(parts[2]) : false;
            mySettleInverted = (parts.Length > 3) ? strFlagValue(parts[3]) : false;
            // Without a fifth part the calc flag copies the settle flag, so "6E|X|N|Y" gives
            // settle and calc both true.
            myCalcInverted = (parts.Length > 4) ? strFlagValue(parts[4]) : mySettleInverted;
        }

        public string AsString {
            get { return ToString(); }
            set { SetString(value); }
        }

        public bool HasRoot {
            get { return myRoot.IsSet; }
        }

        public bool IsRoot(string root) {
            return myRoot.IsRoot(root);
        }

        public string Root {
            get { return myRoot.Root; }
            set { myRoot.Set(value); }
        }

        public string BareRoot {
            get { return myRoot.BareRoot; }
        }

        public string RootExt {
            get { return myRoot.RootExt; }
        }

        //SpreadCode
        public bool HasSpreadCode {
            get { return !string.IsNullOrEmpty(mySpreadCode); }
        }

        public string SpreadCode {
            get { return mySpreadCode; }
        }

        public bool IsNameInverted {
            get { return myNameInverted; }
        }

        public bool IsSettleInverted {
            get { return mySettleInverted; }
        }

        public bool IsCalcInverted {
            get { return myCalcInverted; }
        }

        private void Clear() {
            myRoot.Clear();
            mySpreadCode = string.Empty;
            myNameInverted = false;
            mySettleInverted = false;
            myCalcInverted = false;
        }

        private static bool strFlagValue(string s) {
            if (string.IsNullOrEmpty(s)) {
                return false;
            }
            // Only the first character counts, so "Yes", "true" and "1" are true, while anything
            // else, including a leading space, is false.
            switch (s[0]) {
            case '1': case 'T': case 'Y': case 't': case 'y': 
                return true;
            default: 
                return false;
            }
        }

        private string mySpreadCode;
        private bool myNameInverted;
        private bool mySettleInverted;
        private bool myCalcInverted;
        private ChainRoot myRoot = new ChainRoot();
    }
}
