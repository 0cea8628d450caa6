using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.QuotesPlugIn
{

    /// <summary>
    /// Identifies a column in the Q Table
    /// A column may either represent a record field, or be a place holder only
    /// </summary>
    public struct SQColumn
    {
        public RecordField fld;

        public SQColumn(RecordField aFld)
        {
            this.fld = aFld;
        }

        public SQColumn(string columnName)
        {
            // Never leaves fld null: a name unknown to the analytics manager yields a new
            // string-typed field named after it.
            this.fld = GetOrCreateRecordField(columnName);
        }

        public override string ToString()
        {
            // A null field marks a placeholder column, which shows as "<empty>" instead of a
            // description.
            if (fld == null)
            {
                return "<empty>";
            }
            else
            {
                return fld.Description;
            }
        }

        public bool IsSymbol()
        {
            // Compares by reference, so only the shared SYMBOL instance matches, not a field
            // created with the same name.
            return this.fld == StandardRecordFields.SYMBOL;
        }

        public bool IsBidOrAsk()
        {
            return this.fld == StandardRecordFields.BID || this.fld == StandardRecordFields.ASK;
        }

        public bool IsRecordField()
        {
            return !(this.fld == null);
        }


        public string ColumnName
        {
            get
            {
                if (fld == null)
                {
                    // Placeholder columns report an empty name, so every placeholder gives the
                    // same width key.
                    return "";
                }
                else
                {
                    return fld.Name;
                }
            }
        }


        public string GetCaption(bool isAbbreviated)
        {
            if (IsRecordField())
            {
                return isAbbreviated ? fld.AbbreviatedCaption : fld.Caption;
            }
            else
            {
                return "<empty>";
            }
        }


        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public static RecordField GetRecordField(string columnName)
        {
            return RecordAnalyticsManager.Instance.GetFieldByName(columnName);
        }


        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public static RecordField GetOrCreateRecordField(string columnName)
        {
            RecordField result = GetRecordField(columnName);
            if (result==null)
            {
                // The name serves as both name and caption, and the new field is not handed back
                // to the analytics manager.
                result = new RecordField(columnName, columnName, typeof(string));
            }
            return result;
        }
    }





    /// <summary>
    /// A typed/strong collection for IQRow
    /// </summary>
    public class QRowCollection : CollectionBase
    {
        /// <summary>
        /// Adds a quote row to the end of the collection
        /// </summary>
        /// <param name="item">The row to add</param>
        public void Add(IQRow item)
        {
            // CollectionBase stores items untyped, and only these typed members keep the list to
            // IQRow.
            List.Add(item);
        }

        /// <summary>
        /// Inserts a quote row in the collection
        /// </summary>
        /// <param name="index">Zero-based index where the quote row is to be positioned</param>
        /// <param name="item">The row to add</param>
        public void AddAt(int index, IQRow item)
        {
            List.Insert(index, item);
        }

        /// <summary>
        /// Removes a quote row from the collection
        /// </summary>
        /// <param name="item">The row to remove</param>
        public void Remove(IQRow item)
        {
            List.Remove(item);
        }


        /// <summary>
        /// Gets a quote row from the collection
        /// </summary>
        /// <param name="index">Zero-based index of the row to retrieve</param>
        public IQRow this[int index]
        {
            get
            {
                return (IQRow)List[index];
            }
        }
    }

    /// <summary>
    /// Holder class for IComparer delegate used in sorting Q rows
    /// </summary>
    public class QRowComparer : IComparer
    {
        private RecordField myFld;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fld">Record field to compare by</param>
        public QRowComparer(RecordField fld)
        {
            myFld = fld;
        }

        /// <summary>
        /// Returns the comparison for two rows using the record field specified
        /// on initialization.
        /// </summary>
        /// <param name="x">A GridRowHeader</param>
        /// <param name="y">A GridRowHeader</param>
        public int Compare(object x, object y)
        {
            // Any failure counts as equal, so bad casts, null values or values of mixed types
            // leave those rows unordered instead of throwing out of the sort.
            try
            {
                GridRowHeader g1 = (GridRowHeader)x;
                GridRowHeader g2 = (GridRowHeader)y;

                // Each row header must carry its QInstrument in ExtId; anything else falls through
                // to the catch.
                QInstrument i1 = (QInstrument)g1.ExtId;
                QInstrument i2 = (QInstrument)g2.ExtId;

                object v1 = i1.ReadFieldValue(myFld);
                object v2 = i2.ReadFieldValue(myFld);


                // A null value for the first row throws here and becomes 0, so rows with no value
                // stay wherever the sort leaves them.
                IComparable c1 = (IComparable)v1;
                IComparable c2 = (IComparable)v2;

                return c1.CompareTo(c2);
            }
            catch
            {
                return 0;
            }
        }
    }


    /// <summary>
    /// A typed/strong collection for column widths
    /// </summary>
    public class QColumnWidths : DictionaryBase
    {
        /// <summary>
        /// Associates a width with a property
        /// </summary>
        /// <param name="colName">Column name</param>
        /// <param name="colWidth">The column's width</param>
        public void Add(string colName, int colWidth)
        {
            // Adding a name that is already present throws; use the indexer to replace a width.
            Dictionary.Add(colName, colWidth);
        }

        /// <summary>
        /// Removes a column width for a column
        /// </summary>
        /// <param name="colName">Column whose width should be removed</param>
        public void Remove(string colName)
        {
            Dictionary.Remove(colName);
        }

        /// <summary>
        /// Whether a column width has been specified for a given column
        /// </summary>
        /// <param name="colName">Column name</param>
        public bool Contains(string colName)
        {
            return Dictionary.Contains(colName);
        }

        /// <summary>
        /// Gets or sets the width of a column
        /// </summary>
        /// <param name="colName">Column name</param>
        public int this[string colName]
        {
            get
            {
                // A column with no stored width throws here, so check Contains first.
                return (int)Dictionary[colName];
            }
            set
            {
                Dictionary[colName] = value;
            }
        }
    }
}
