/*
 * Keeps record fields keyed by their upper-cased name, so every lookup, add and remove ignores
 * letter case. Add keeps the first field seen for a name and ignores later ones. Remove and the
 * indexer tolerate absent names, and the array getters copy out the current contents. Combine
 * merges two field arrays by that same rule through a temporary dictionary.
 */
namespace DalleZo.Avalanche.InstrumentSuite {
    public class FieldDictionary: System.Collections.DictionaryBase {
        /// <summary>
        /// Upper-cases the name before the lookup, so "last" and "LAST" match the same entry; a
        /// null name throws NullReferenceException.
        /// </summary>
        public bool Contains(string fldName) {
            fldName = fldName.ToUpper();
            return Dictionary.Contains(fldName);
        }
        public bool Contains(DalleZo.Avalanche.RecordSuite.RecordField recordField) {
            return Contains(recordField.Name);
        }
        /// <summary>
        /// Stops at the first match; an empty array returns false.
        /// </summary>
        public bool ContainsAny(string[] fldNames) {
            foreach (string fN in fldNames) {
                if (Contains(fN)) return true;
            }
            return false;
        }
        public bool ContainsAny(DalleZo.Avalanche.RecordSuite.RecordField[] recordFields) {
            foreach (DalleZo.Avalanche.RecordSuite.RecordField rF in recordFields) {
                if (Contains(rF)) return true;
            }
            return false;
        }
        /// <summary>
        /// Stops at the first miss; an empty array returns true.
        /// </summary>
        public bool ContainsAll(string[] fldNames) {
            foreach (string fN in fldNames) {
                if (!Contains(fN)) return false;
            }
            return true;
        }
        public bool ContainsAll(DalleZo.Avalanche.RecordSuite.RecordField[] recordFields) {
            foreach (DalleZo.Avalanche.RecordSuite.RecordField rF in recordFields) {
                if (!Contains(rF)) return false;
            }
            return true;
        }
        /// <summary>
        /// Duplicates are skipped rather than thrown: adding "Last" and then "LAST" keeps only the
        /// first field, under the key "LAST".
        /// </summary>
        public void Add(DalleZo.Avalanche.RecordSuite.RecordField recordField) {
            string keyName = recordField.Name.ToUpper();
            if (!Contains(keyName)) {
                Dictionary.Add(keyName, recordField);
            }
        }
        public void AddRange(DalleZo.Avalanche.RecordSuite.RecordField[] recordFields) {
            foreach (DalleZo.Avalanche.RecordSuite.RecordField recF in recordFields) {
                Add(recF);
            }
        }
        /// <summary>
        /// Removing a name that is not present does nothing.
        /// </summary>
        public void Remove(DalleZo.Avalanche.RecordSuite.RecordField recordField) {
            string keyName = recordField.Name.ToUpper();
            if (Contains(keyName)) {
                Dictionary.Remove(keyName);
            }
        }
        public void RemoveRange(DalleZo.Avalanche.RecordSuite.RecordField[] recordFields) {
            foreach (DalleZo.Avalanche.RecordSuite.RecordField recF in recordFields) {
                Remove(recF);
            }
        }
        /// <summary>
        /// Read-only, and returns null instead of throwing for an unknown name.
        /// </summary>
        public DalleZo.Avalanche.RecordSuite.RecordField this[string fldName] {
            get {
                fldName = fldName.ToUpper();
                if (Contains(fldName)) {
                    return (DalleZo.Avalanche.RecordSuite.RecordField)Dictionary[fldName];
                }
                return null;
            }
        }
        /// <summary>
        /// Copies into a fresh array, so later changes to the dictionary do not alter it; the order
        /// follows the underlying hashtable, not necessarily insertion order.
        /// </summary>
        public DalleZo.Avalanche.RecordSuite.RecordField[] GetFields() {
            DalleZo.Avalanche.RecordSuite.RecordField[] recordFields = new DalleZo.Avalanche.RecordSuite.RecordField[Dictionary.Values.Count];
            Dictionary.Values.CopyTo(recordFields, 0);
            return recordFields;
        }
        public string[] GetFieldNames() {
            string[] retVal = new string[Dictionary.Keys.Count];
            Dictionary.Keys.CopyTo(retVal, 0);
            return retVal;
        }
        /// <summary>
        /// If either array is null the other is returned as is, with no duplicates removed.
        /// Otherwise set1 is added before set2, so on a name clash set1's field wins.
        /// </summary>
        public static DalleZo.Avalanche.RecordSuite.RecordField[] Combine(DalleZo.Avalanche.RecordSuite.RecordField[] set1, DalleZo.Avalanche.RecordSuite.RecordField[] set2) {
            if (set1 == null) return set2;
            if (set2 == null) return set1;
            FieldDictionary fld = new FieldDictionary();
            if (set1 != null) fld.AddRange(set1);
            if (set2 != null) fld.AddRange(set2);
            return fld.GetFields();
        }
    }
}
