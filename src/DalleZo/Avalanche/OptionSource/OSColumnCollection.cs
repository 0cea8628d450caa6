/*
 * Keeps an ordered, typed list of SOSColumn items on top of CollectionBase, plus a name that is
 * only read and written through Name. Columns can be replaced or read as an array of name strings,
 * looked up by their field name, compared position by position, and duplicated. Load and Save go
 * through a caller-supplied IFormatter: Save writes one NamedValues record, and Load accepts
 * either that record or a count followed by that many name strings.
 */
using System.Collections;
using System.IO;
using DalleZo.Utility;

namespace DalleZo.Avalanche.OptionSource {
    public class OSColumnCollection :CollectionBase,DalleZo.Utility.INamedLoadSave,DalleZo.Utility.ILoadSave {
        #region INamedLoadSave
        string myName="";
        #endregion
        public OSColumnCollection(){}
        /// <summary>
        /// clone ctor - uses Add, so doesn't copy the collection name
        /// </summary>
        /// <param name="other"></param>
        public OSColumnCollection(OSColumnCollection other) {
            for (int i=0;i<other.Count;i++) {
                Add(other[i]);
            }
        }
        public void Add( SOSColumn item) {
            List.Add(item);
        }
        public void AddAt(int index, SOSColumn item) {
            List.Insert(index,item);
        }
        public void Remove(SOSColumn item) {
            List.Remove(item);
        }
        public SOSColumn this[int index]{
            get{ return (SOSColumn)(List[index]);  }
        }
        public void CopyTo(System.Array array,int index){
            List.CopyTo(array,index);
        }
        /// <summary>
        /// Scans in list order and returns the first column whose fld.Name equals colName exactly;
        /// if none matches, col is set to default(SOSColumn) and the result is false.
        /// </summary>
        public bool FindByName(string colName, out SOSColumn col){
            foreach (object o in List) {
                SOSColumn c=(SOSColumn)o;
                if (c.fld.Name==colName) {
                    col=c;
                    return true;
                }
            }
            col=default(SOSColumn);
            return false;
        }
        #region Properties
            public string Name { get { return myName; } set { myName=value; } }
            /// <summary>
            /// Sets or gets the columns from/to their column names
            /// </summary>
            public string[] ColumnNames{
                get {
                    string[] cols=new string[Count];
                    for (int i=0;i<Count;i++) {
                        cols[i]=this[i].ColumnName;
                    }
                    return cols;
                }
                set {
                    // The previous columns are discarded and each name becomes a new SOSColumn, so
                    // setting {"A","B"} leaves exactly two columns, in that order.
                    List.Clear();
                    foreach(string name in value) {
                        Add(new SOSColumn(name));
                    }
                }
            }
        #endregion
        public void Load(System.Runtime.Serialization.IFormatter formatter, Stream stream) {
            List.Clear();
            object o=formatter.Deserialize(stream);
            // A NamedValues record is the form Save writes; any other first object is taken as an
            // int count, after which that many strings are read, e.g. 2 then "A", "B" gives two
            // columns.
            if (o is DalleZo.Utility.Serialization.NamedValues) {
                DalleZo.Utility.Serialization.NamedValues a=((DalleZo.Utility.Serialization.NamedValues)o);
                ColumnNames=(string[])(a["Names"]);
            }else{
                int count=(int)(o);
                for (int i=0;i<count;i++) {
                    string name=(string)(formatter.Deserialize(stream));
                    Add(new SOSColumn(name));
                }
            }
        }
        public void Save(System.Runtime.Serialization.IFormatter formatter, Stream stream) {
            DalleZo.Utility.Serialization.NamedValues a=new DalleZo.Utility.Serialization.NamedValues("Columns");
                // Only the column names are written, so Load rebuilds each column from its name
                // alone, and the collection name is not saved.
                a["Names"]=ColumnNames;
            formatter.Serialize(stream, a);
        }
        public bool IsEqualContent(OSColumnCollection otherCol) {
            if (otherCol == null) {
                return false;
            } else {
                if (this.Count!=otherCol.Count) {
                    return false;
                }
                for (int i=0;i<Count;i++) {
                    // Comparison is by position, so the same columns in a different order count as
                    // different content.
                    if (!this[i].Equals(otherCol[i])) {
                        return false;
                    }
                }
                return true;
            }
        }
        public OSColumnCollection Clone() {
            return new OSColumnCollection(this);
        }
    }
}
