/*
 * Holds spread info records parsed from line-based text, keyed by each record's Root. Text comes
 * from a string, a file or an HTTP download, and each load first empties the set. GetRecordFor
 * serves lookups and remembers the last record it returned, so repeated queries for the same root
 * skip the dictionary. The shared Instance is created on first access and filled from the default
 * URL.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DalleZo.Avalanche;
using DalleZo.Utility;
using System.IO;
using System.Windows.Forms;

namespace DalleZo.Avalanche.SpreadMatrixUtil {
    public class SMSpreadInfoSet {
        /// <summary>
        /// Last record returned by GetRecordFor, checked before any dictionary lookup.
        /// </summary>
        private SMSpreadInfoRecord myLruRecord;

        private static SMSpreadInfoSet ourInstance;

        private Dictionary<string, SMSpreadInfoRecord> myRecords =
            new Dictionary<string, SMSpreadInfoRecord>();

        public SMSpreadInfoSet() {
        }

        public void Clear() {
            myRecords.Clear();
        }

        public override string ToString() {
            var sb = new StringBuilder();
            // Writes one line per record, in dictionary enumeration order.
            foreach (SMSpreadInfoRecord record in myRecords.Values) {
                sb.AppendLine(record.AsString);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Lines are trimmed and upper-cased before parsing. Lines starting with # or ; are
        /// skipped.
        /// </summary>
        public void SetString(string s) {
            myRecords.Clear();
            if (String.IsNullOrEmpty(s)) {
                return;
            }
            var sr = new StringReader(s);
            while (true) {
                string line = sr.ReadLine();
                if (line == null) {
                    return;
                }
                line = line.Trim().ToUpperInvariant();
                if (line.StartsWith("#")) {
                    continue;
                }
                if (line.StartsWith(";")) {
                    continue;
                }

                var record = new SMSpreadInfoRecord(line);
                if (!record.HasRoot) {
                    continue;
                }
                // Indexer assignment means a later line with the same Root replaces an earlier one
                // instead of throwing.
                myRecords[record.Root] = record;
            }
        }

        public void LoadFile(string filePath) {
            // Any exception while reading or parsing leaves the set empty.
            try {
                StreamReader f = File.OpenText(filePath);
                string s = f.ReadToEnd();
                f.Close();
                f.Dispose();
                SetString(s);
            } catch {
                Clear();
            }
        }

        public void LoadHttp(string url, int toutMs) {
            try {
                string errstr;
                // errstr is not examined; the returned text goes straight to SetString.
                string s = SimpleTextHttpDownloader.DownloadText(url, toutMs, out errstr);
                SetString(s);
            } catch {
                Clear();
            }
        }

        // defaults for now

        public void LoadDefaultFile() {
            string dir = Path.GetDirectoryName(Application.ExecutablePath);
            string file = "SpreadMatrixExceptions.txt";
            string path = Path.Combine(dir, file);
            LoadFile(path);
        }

        public void LoadDefaultUrl() {
            string url = "http://download.vendor.example/workstation/spreadmatrix/SpreadMatrixExceptions.txt";
            int toutms = 7000;
            LoadHttp(url, toutms);
        }

        public string AsString {
            get { return ToString(); }
            set { SetString(value); }
        }

        /// <summary>
        /// The URL load replaces the file load, because SetString clears first.
        /// </summary>
        public static void Test() {
            var set = new SMSpreadInfoSet();
            set.LoadDefaultFile();
            set.LoadDefaultUrl();
        }

        public SMSpreadInfoRecord GetRecordFor(string root) {
            if (myLruRecord != null) {
                if (myLruRecord.IsRoot(root)) {
                    return myLruRecord;
                }
            }
            var ncr = new ChainRoot(root);

            // The lookup key is ChainRoot's Root of the argument, not the raw string.
            string rootkey = ncr.Root;

            if (myRecords.ContainsKey(rootkey)) {
                myLruRecord = myRecords[rootkey];
            } else {
                // On a miss, a record is built from the key and cached in myLruRecord but not
                // added to myRecords.
                myLruRecord = new SMSpreadInfoRecord(rootkey);
            }
            return myLruRecord;
        }

        public static SMSpreadInfoSet Instance {
            get {
                if (ourInstance == null) {
                    ourInstance = new SMSpreadInfoSet();
                    // The first access blocks on the download, for up to the 7000 ms timeout.
                    ourInstance.LoadDefaultUrl();
                }
                return ourInstance;
            }
        }
    }
}
