/*
 * Supporting types for an option-source view. The comparer sorts grid row headers by one field of
 * the IOSRow that each header carries in ExtId. The undo base routes the first execution of an
 * action to Do and every later execution to Redo. The control-parameter struct serializes with a
 * version number so that older streams still load.
 */
using System;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.OptionSource
{
    [Serializable]
    internal class MyStringHolder : CompressedString
    {
        public MyStringHolder(string content) : base(content) { }
    }

    /// <summary>
    /// Strongly typed rows collection
    /// </summary>
    public class OSRowCollection : System.Collections.CollectionBase
    {
        public void Add(IOSRow item)
        {
            List.Add(item);
        }

        public void AddAt(int index, IOSRow item)
        {
            List.Insert(index, item);
        }

        public void Remove(IOSRow item)
        {
            List.Remove(item);
        }

        public IOSRow this[int index]
        {
            get
            {
                return (IOSRow)List[index];
            }
        }
    }

    public class OSRowComparer : System.Collections.IComparer
    {
        /// <summary>
        /// The field whose values decide the order of the rows.
        /// </summary>
        RecordField myFld;

        public OSRowComparer(RecordField fld)
        {
            myFld = fld;
        }

        #region IComparer Members
        /// <summary>
        /// Casts each argument to GridRowHeader, reads the chosen field from the row in ExtId and
        /// compares through IComparable. Any exception, such as a failed cast or a null first
        /// value, is caught and returns 0, so those rows count as equal instead of stopping the
        /// sort.
        /// </summary>
        public int Compare(object x, object y)
        {
            try
            {
                GridRowHeader rh1 = (GridRowHeader)x;
                GridRowHeader rh2 = (GridRowHeader)y;
                IOSRow r1 = (IOSRow)(rh1.ExtId);
                IOSRow r2 = (IOSRow)(rh2.ExtId);

                object o1 = r1.ReadFieldValue(myFld);
                object o2 = r2.ReadFieldValue(myFld);
                IComparable c1 = (IComparable)o1;
                IComparable c2 = (IComparable)o2;
                
                return c1.CompareTo(c2);
            }
            catch
            {
                return 0;
            }
        }
        #endregion
    
    }

    /// <summary>
    /// Strongly typed column widths collection
    /// </summary>
    public class OSColumnWidths : System.Collections.DictionaryBase
    {
        /// <summary>
        /// The underlying Hashtable throws ArgumentException if the column name is already present;
        /// use the indexer setter to replace a width.
        /// </summary>
        public void Add(string colName, int colWidth)
        {
            this.Dictionary.Add(colName, colWidth);
        }

        public void Remove(string colName)
        {
            this.Dictionary.Remove(colName);
        }

        public bool Contains(string colName)
        {
            return this.Dictionary.Contains(colName);
        }

        /// <summary>
        /// For a missing name the dictionary yields null, and unboxing it to int throws, so call
        /// Contains first.
        /// </summary>
        public int this[string colName]
        {
            get
            {
                return (int)this.Dictionary[colName];
            }
            set
            {
                // Adds the name if it is absent, otherwise overwrites its width.
                this.Dictionary[colName] = value;
            }
        }

    }
    [Serializable]
    class RowUndoActionBase : UserAction, UndoAction
    {
        [SerializeReferenceOnly]
        protected OSDataSource myDataSource;
        private string myActionName;
        /// <summary>
        /// True from construction until the first PerformUserAction, which is the one that runs Do.
        /// </summary>
        private bool myFirstExecution;

        public RowUndoActionBase(OSDataSource dataSource, string actionName)
        {
            myDataSource = dataSource;
            myActionName = actionName;

            myFirstExecution = true;
        }

        #region UndoAction Members

        public string GetActionName()
        {
            return myActionName;
        }

        /// <summary>
        /// On the first call, runs Do and returns this only if Do reports success, otherwise null.
        /// Later calls, such as one after an undo, run Redo and always return this. Because the
        /// base Do returns false, a subclass that does not override it yields null on its first
        /// run.
        /// </summary>
        public UndoAction PerformUserAction()
        {
            if (myFirstExecution)
            {
                myFirstExecution = false;
                return (Do() ? this : null);
            }
            else
            {
                Redo();
                return this;
            }
        }

        #endregion

        #region UserAction Members

        /// <summary>
        /// Returns this, so the same object can be performed again. Since myFirstExecution is
        /// already false, that next perform goes to Redo.
        /// </summary>
        public UserAction PerformUndoAction()
        {
            Undo();
            return this;
        }

        #endregion

        protected virtual bool Do() { return false; }
        protected virtual void Undo() { }
        protected virtual void Redo() { }
    }
    [Serializable]
    public struct OSControlParams : System.Runtime.Serialization.ISerializable
    {
        public string SearchQuery;
        public int NStrikes;
        public bool ShowAllStrikes;
        public bool HideZeroQtyLines;
        public OSOptionSelectionMode OptionSelectionMode;
        public string CurrentColumnSetName;
        public DalleZo.Utility.Date UserValuationDate;

        /// <summary>
        /// ShowAllStrikes and HideZeroQtyLines keep the struct default of false.
        /// </summary>
        public static OSControlParams CreateDefault()
        {
            OSControlParams cp = new OSControlParams();
            cp.SearchQuery = "";
            cp.NStrikes = 0;
            cp.OptionSelectionMode = OSOptionSelectionMode.OutOfTheMoney;
            cp.CurrentColumnSetName = "";
            cp.UserValuationDate = Value.UndefinedDate;
            return cp;
        }

        #region ISerializable Members

        /// <summary>
        /// Fields added after the first format are read only when the stored Version is high
        /// enough. For example, a version 3 stream restores UserValuationDate but leaves
        /// HideZeroQtyLines false, and a version 2 stream leaves the date as Value.UndefinedDate.
        /// </summary>
        public OSControlParams(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            SearchQuery = (string)info.GetValue("SearchQuery", typeof(string));
            NStrikes = (int)info.GetValue("NStrikes", typeof(int));
            ShowAllStrikes = (bool)info.GetValue("ShowAllStrikes", typeof(bool));
            OptionSelectionMode = OSOptionSelectionMode.FromName((string)info.GetValue("OptionSelectionMode", typeof(string)));
            CurrentColumnSetName = (string)info.GetValue("CurrentColumnSetName", typeof(string));
            // Version is read unconditionally, so a stream without it cannot be loaded by this
            // constructor.
            int version = (int)info.GetValue("Version", typeof(int));
            UserValuationDate = version >= 3 ?
                (DalleZo.Utility.Date)info.GetValue("UserValuationDate", typeof(DalleZo.Utility.Date)) :
                Value.UndefinedDate;
            HideZeroQtyLines = (version >= 4 ? info.GetBoolean("HideZeroQtyLines") : false);
        }

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("SearchQuery", SearchQuery);
            info.AddValue("NStrikes", NStrikes);
            info.AddValue("ShowAllStrikes", ShowAllStrikes);
            info.AddValue("OptionSelectionMode", OptionSelectionMode.Name);
            info.AddValue("CurrentColumnSetName", CurrentColumnSetName);
            info.AddValue("UserValuationDate", UserValuationDate);

            // The constructor reads UserValuationDate only for version 3 or later and
            // HideZeroQtyLines only for version 4 or later, so this number must stay at least 4
            // for both fields to round-trip.
            info.AddValue("Version", 4);

            info.AddValue("HideZeroQtyLines", HideZeroQtyLines);
        }

        #endregion
    }
}
