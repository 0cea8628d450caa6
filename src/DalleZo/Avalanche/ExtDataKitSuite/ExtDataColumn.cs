namespace DalleZo.Avalanche.ExtDataKitSuite
{
    using System;
    using System.IO;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Collections;
    using System.Globalization;

    using DalleZo.Utility;

    using DalleZo.Avalanche.TimeSeriesSuite;
    /// <summary>
    /// Fixed catalogue of importable columns; the constructors are private, so the static instances
    /// below are the only ones and columns can be compared by reference.
    /// </summary>
    public class ExtDataColumn
    {
        #region Instances.

        /// <summary>
        /// Date. The string presentation shall always be "Date".
        /// </summary>
        public static readonly ExtDataColumn Date = new ExtDataColumn("Date", "D", typeof(Date), TimeSeriesField.None);

        /// <summary>
        /// Time. The string presentation shall always be "Time".
        /// </summary>
        public static readonly ExtDataColumn Time = new ExtDataColumn("Time", "T", typeof(TimeSpan), TimeSeriesField.None);

        /// <summary>
        /// Open. The string presentation shall always be "Open".
        /// </summary>
        public static readonly ExtDataColumn Open = new ExtDataColumn("Open", "O", typeof(double), StandardFields.Open);

        /// <summary>
        /// High. The string presentation shall always be "High".
        /// </summary>
        public static readonly ExtDataColumn High = new ExtDataColumn("High", "H", typeof(double), StandardFields.High);

        /// <summary>
        /// Low. The string presentation shall always be "Low".
        /// </summary>
        public static readonly ExtDataColumn Low = new ExtDataColumn("Low", "L", typeof(double), StandardFields.Low);

        /// <summary>
        /// Close. The string presentation shall always be "Close".
        /// </summary>
        public static readonly ExtDataColumn Close = new ExtDataColumn("Close", "C", typeof(double), StandardFields.Close);

        /// <summary>
        /// Volume. The string presentation shall always be "Volume".
        /// </summary>
        public static readonly ExtDataColumn Volume = new ExtDataColumn("Volume", "V", typeof(long), StandardFields.Volume);

        /// <summary>
        /// OpenInterest. The string presentation shall always be "OpenInt".
        /// </summary>
        public static readonly ExtDataColumn OpenInterest = new ExtDataColumn("OpenInt", "I", typeof(int), StandardFields.OpenInterest);

        /// <summary>
        /// Last. The string presentation shall always be "Price".
        /// </summary>
        public static readonly ExtDataColumn Last = new ExtDataColumn("Price", "P", typeof(double), StandardFields.Last);

        /// <summary>
        /// Size. The string presentation shall always be "Size".
        /// </summary>
        public static readonly ExtDataColumn Size = new ExtDataColumn("Size", "S", typeof(int), StandardFields.Size);

        /// <summary>
        /// TickCount. The string presentation shall always be "Tick Count".
        /// </summary>
        public static readonly ExtDataColumn TickCount = new ExtDataColumn("Tick Count", "TC", typeof(int), StandardFields.TickCount);

        /// <summary>
        /// Meta-column.
        /// </summary>
        public static readonly ExtDataColumn Empty = new ExtDataColumn("<Empty>", null, TimeSeriesField.None);

        /// <summary>
        /// All available columns (Date, Time, Open, High, Low, Close, Volume, OpenInt, Price, Size, Tick Count, Empty). (IReadOnly)
        /// </summary>
        public static readonly ExtDataColumnSet All = ExtDataColumnSet.Create(
            Date, Time, Open, High, Low, Close, Volume, OpenInterest,
            Last, Size, TickCount, Empty
        );

        /// <summary>
        /// All available DWM columns (Date, Open, High, Low, Close, Volume, OpenInt). (IReadOnly)
        /// </summary>
        public static readonly ExtDataColumnSet AllDWM = ExtDataColumnSet.Create(
            Date, Open, High, Low, Close, Volume, OpenInterest
        );

        /// <summary>
        /// All columns applicable to Intraday data (Date, Time, Open, High, Low, Close, Volume, TickCount). (IReadOnly)
        /// </summary>
        public static readonly ExtDataColumnSet AllIntraday = ExtDataColumnSet.Create(
            Date, Time, Open, High, Low, Close, Volume, TickCount
        );

        /// <summary>
        /// All columns applicable to Tick data (Date, Time, Price, Size). (IReadOnly)
        /// </summary>
        public static readonly ExtDataColumnSet AllTick = ExtDataColumnSet.Create(
            Date, Time, Last, Size
        );
        #endregion

        #region Private.
        private string myName;
        private string myShortName;
        private Type myValueType;
        private string myUpperName;
        private string myUpperShortName;
        private TimeSeriesField myTimeSeriesField;
        #endregion

        #region Properties.
        /// <summary>
        /// Gets column's witten name.
        /// </summary>
        /// <see cref="ToString()" />
        /// <see cref="ShortName" />
        public string Name
        {
            get { return myName; }
        }

        /// <summary>
        /// Gets column's abbreviation.
        /// </summary>
        /// <see cref="Name" />
        public string ShortName
        {
            get { return myShortName; }
        }

        /// <summary>
        /// Gets the type to be converted from string and assigned to the cell's value property.
        /// </summary>
        public Type ValueType
        {
            get { return myValueType; }
        }

        /// <summary>
        /// Gets the standard TimeSeries field to be applicable for (or null).
        /// </summary>
        public TimeSeriesField TimeSeriesField
        {
            get { return myTimeSeriesField; }
        }

        /// <summary>
        /// Gets the Name in upper case.
        /// </summary>
        public string UpperName
        {
            get { return myUpperName; }
        }

        /// <summary>
        /// Gets the ShortName in upper case.
        /// </summary>
        public string UpperShortName
        {
            get { return myUpperShortName; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is "Empty" column.
        /// </summary>
        public bool IsEmpty
        {
            // Only Empty is built with a null value type, so this identifies it.
            get { return ValueType == null; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is "Date" column.
        /// </summary>
        public bool IsDate
        {
            get { return ValueType == typeof(Date); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is "Time" column.
        /// </summary>
        public bool IsTime
        {
            get { return ValueType == typeof(TimeSpan); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is "Open,High,Low,Close,Last" column.
        /// </summary>
        public bool IsDouble
        {
            get { return ValueType == typeof(double); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is "OpenInt,Size" column.
        /// </summary>
        public bool IsInt
        {
            get { return ValueType == typeof(int); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is "Volume" column.
        /// </summary>
        public bool IsLong
        {
            get { return ValueType == typeof(long); }
        }
        #endregion

        #region Construction, Presentation.
        /// <summary>
        /// Gets column's witten name.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Both upper-case keys are computed once here with the invariant culture so lookups in
        /// ExtDataColumnSet match regardless of the user's culture; a null name or short name would
        /// throw.
        /// </summary>
        private ExtDataColumn(string name, string shortName, Type valueType, TimeSeriesField tsField)
        {
            myName = name;
            myShortName = shortName;
            myValueType = valueType;
            myUpperName = myName.ToUpper(CultureInfo.InvariantCulture);
            myUpperShortName = myShortName.ToUpper(CultureInfo.InvariantCulture);
            myTimeSeriesField = tsField;
        }
        /// <summary>
        /// Short name defaults to the first letter of the name, so "&lt;Empty&gt;" gets "&lt;" as
        /// its short name.
        /// </summary>
        private ExtDataColumn(string name, Type valueType, TimeSeriesField tsField)
            : this(name, name.Substring(0, 1), valueType, tsField)
        {
        }

        /// <summary>
        /// Finds known ExtDataColumn by its name.
        /// </summary>
        public static ExtDataColumn Find(string name, ExtDataColumn defaultResult)
        {
            // Lookup goes through All, so a name outside the catalogue yields defaultResult; name
            // and short name both match, case-insensitively.
            return All.Find(name, defaultResult);
        }

        /// <summary>
        /// Finds known ExtDataColumn by its name. Gets null if it doesn't exist.
        /// </summary>
        public static ExtDataColumn Find(string name)
        {
            return All.Find(name);
        }

        /// <summary>
        /// Finds known ExtDataColumn by applicable TimesSeriesField. Gets null if it doesn't exist.
        /// </summary>
        public static ExtDataColumn Find(TimeSeriesField tsField)
        {
            // Returns the first column in All with that field; several columns share
            // TimeSeriesField.None, so None returns Date.
            return All.Find(tsField);
        }
        #endregion
    }

    /// <summary>
    /// Set of ExtDataColumns, and manages their Names and respective index.
    /// </summary>
    public class ExtDataColumnSet
    {
        #region Data.
        /// <summary>
        /// Columns keep the caller's order, which is the column order in the imported file; Empty
        /// may appear several times as a placeholder for skipped columns.
        /// </summary>
        private ExtDataColumn[] myCols;
        private Hashtable myColsByName = new Hashtable();
        private Hashtable myColsByShortName = new Hashtable();
        #endregion

        #region Construction, cloning.
        private ExtDataColumnSet()
        {
            myCols = new ExtDataColumn[0];
        }
        /// <summary>
        /// Creates set of ExtDataColumns from array of text names.
        /// </summary>
        /// <param name="names">Array of names.</param>
        public ExtDataColumnSet(string[] names)
        {
            // Unknown names become Empty instead of failing, so every input position keeps a
            // column.
            SetNames(names);
        }
        /// <summary>
        /// Creates copy of other ExtDataColumnSet.
        /// </summary>
        public ExtDataColumnSet(ExtDataColumnSet other)
            : this(other.AsArray)
        {
        }
        /// <summary>
        /// Creates set of ExtDataColumns from array of columns.
        /// </summary>
        /// <param name="cols">Array of columns.</param>
        public ExtDataColumnSet(ExtDataColumn[] cols)
        {
            // Cloned so later changes to the caller's array cannot alter this set.
            myCols = (ExtDataColumn[])cols.Clone();
            // Maps are rebuilt before validation so a failing set still has consistent maps.
            createMaps();
            // Throws FormatException unless the set has a Date column and at least one column
            // other than Date and Empty.
            checkValidity();
        }

        /// <summary>
        /// Creates an independent copy of this instance of ExtDataColumnSet.
        /// </summary>
        public ExtDataColumnSet Clone()
        {
            return new ExtDataColumnSet(this);
        }
        #endregion

        #region Public methods.
        /// <summary>
        /// Creates an ExtDataColumnSet from ExtDataColumns.
        /// </summary>
        public static ExtDataColumnSet Create(params ExtDataColumn[] cols)
        {
            return new ExtDataColumnSet(cols);
        }

        /// <summary>
        /// Number of columns.
        /// </summary>
        public int Count
        {
            get
            {
                return myCols.Length;
            }
        }

        /// <summary>
        /// Replaces current state with new column names.
        /// </summary>
        /// <param name="names">Array of columns' names (not case-sensitive).</param>
        /// <remarks>
        /// Usually you create an initial instance of Options, and later use it to insert new column names
        /// in user-specified order and you may set the initial ones aside.
        /// </remarks>
        public void SetNames(string[] names)
        {
            // Each name maps to exactly one entry, so the column count always equals names.Length.
            ArrayList al = new ArrayList();
            foreach (string name in names)
            {
                al.Add(ExtDataColumn.Find(name, ExtDataColumn.Empty));
            }
            myCols = (ExtDataColumn[])al.ToArray(typeof(ExtDataColumn));
            createMaps();
            checkValidity();
        }
        /// <summary>
        /// All column names (in original order).
        /// </summary>
        public string[] GetNames()
        {
            string[] names = new string[myCols.Length];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = myCols[i].Name;
            }
            return names;
        }

        /// <summary>
        /// All column names abbreviated.
        /// </summary>
        public string[] GetShortNames()
        {
            string[] names = new string[myCols.Length];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = myCols[i].ShortName;
            }
            return names;
        }

        /// <summary>
        /// Gets one of the columns (in its original order).
        /// </summary>
        public ExtDataColumn this[int i]
        {
            get
            {
                // Out-of-range indexes return Empty instead of throwing, so extra fields in a line
                // are treated as skipped.
                if (i < 0 || i >= this.Count)
                {
                    return ExtDataColumn.Empty;
                }
                return myCols[i];
            }
        }

        /// <summary>
        /// Gets or replaces the entire set of columns in the internal order.
        /// </summary>
        public ExtDataColumn[] AsArray
        {
            get
            {
                // Returns the internal array itself, not a copy; changing its elements bypasses
                // validation and the name maps.
                return myCols;
            }
            set
            {
                // The maps are rebuilt before validation, as in the constructor.
                myCols = (ExtDataColumn[])value.Clone();
                createMaps();
                checkValidity();
            }
        }

        /// <summary>
        /// Finds known ExtDataColumn by its name or ShortName. Gets defaultResult if it doesn't exist in this instance of ExtDataColumnSet.
        /// </summary>
        public ExtDataColumn Find(string name, ExtDataColumn defaultResult)
        {
            // Keys are stored upper-cased with the invariant culture, so lookup is
            // case-insensitive; a null name gives a null key.
            string key = name == null ? null : name.ToUpper(CultureInfo.InvariantCulture);
            ExtDataColumn result = myColsByName[key] as ExtDataColumn;
            if (result != null)
            {
                return result;
            }
            // Short names are tried only after full names, so a full name wins when both would
            // match.
            result = myColsByShortName[key] as ExtDataColumn;
            if (result != null)
            {
                return result;
            }
            return defaultResult;
        }

        /// <summary>
        /// Finds known ExtDataColumn by its name or ShortName. Gets null if it doesn't exist in this instance of ExtDataColumnSet.
        /// </summary>
        public ExtDataColumn Find(string name)
        {
            return Find(name, null);
        }

        /// <summary>
        /// Finds known ExtDataColumn by applicable TimesSeriesField. Gets null if it doesn't exist in this instance of ExtDataColumnSet.
        /// </summary>
        public ExtDataColumn Find(TimeSeriesField tsField)
        {
            foreach (ExtDataColumn col in myCols)
            {
                if (tsField == col.TimeSeriesField)
                {
                    return col;
                }
            }
            return null;
        }

        /// <summary>
        /// True if this instance of ExtDataColumnSet contains the speicified column name.
        /// </summary>
        public bool Contains(string name)
        {
            string key = name == null ? null : name.ToUpper(CultureInfo.InvariantCulture);
            return myColsByName.Contains(key) || myColsByShortName.Contains(key);
        }

        /// <summary>
        /// True if this instance of ExtDataColumnSet contains all of the speicified column names.
        /// </summary>
        public bool ContainsAll(string[] names)
        {
            foreach (string name in names)
            {
                if (!Contains(name))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Privates.
        /// <summary>
        /// Returns as soon as both a date and a value column are seen; the Date check comes first
        /// so Date never counts as a value column.
        /// </summary>
        private void checkValidity()
        {
            bool dateFound = false;
            bool valueFound = false;
            foreach (ExtDataColumn col in myCols)
            {
                if (col == ExtDataColumn.Date)
                {
                    dateFound = true;
                }
                else if (col != ExtDataColumn.Empty && col != null)
                {
                    valueFound = true;
                }

                if (dateFound && valueFound)
                {
                    return;
                }
            }
            if (!dateFound)
            {
                throw new FormatException("Date column not specified");
            }
            if (!valueFound)
            {
                throw new FormatException("Value column(s) not specified");
            }
        }

        /// <summary>
        /// Empty columns are left out of the maps, so "&lt;Empty&gt;" is never found by name; a
        /// column listed twice makes Hashtable.Add throw ArgumentException.
        /// </summary>
        private void createMaps()
        {
            myColsByName.Clear();
            myColsByShortName.Clear();
            foreach (ExtDataColumn col in myCols)
            {
                if (!col.IsEmpty)
                {
                    myColsByName.Add(col.UpperName, col);
                    myColsByShortName.Add(col.UpperShortName, col);
                }
            }
        }
        #endregion
    }
}
