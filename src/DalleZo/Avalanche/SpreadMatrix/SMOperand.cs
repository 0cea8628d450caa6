using System;

namespace DalleZo.Avalanche.SpreadMatrix
{
    /// <summary>
    /// Represents an operand in the spread matrix cell.
    /// </summary>
    internal class SMOperand : IDisposable, StatusSource
    {
        /// <summary>
        /// Data source.
        /// </summary>
        private InstrumentSuite.InstrumentSource myInstrumentSource;
        /// <summary>
        /// Associated instrument.
        /// </summary>
        private InstrumentSuite.Instrument myInstrument;
        private int myIndex = -1;    // index in the operand grid or list
        private int myIndex2 = -1;   // second index for the operand grid
        /// <summary>
        /// Represents an operand in the spread matrix cell.
        /// </summary>
        /// <param name="iSrc">instrument suite instrument source</param>
        /// <param name="sym">symbol</param>
        /// <param name="index">operand index</param>
        public SMOperand(InstrumentSuite.InstrumentSource iSrc, string sym, int index)
        {
            // Index and XIndex share the same backing field, so this sets the value that XIndex
            // also reports.
            Index = index;
            // Init fires status and content events, so the index must be set first for handlers
            // that read it.
            Init(iSrc, sym);
        }
        /// <summary>
        /// Represents an operand in the spread matrix cell.
        /// </summary>
        /// <param name="iSrc">instrument suite instrument source</param>
        /// <param name="sym">symbol</param>
        /// <param name="xIndex">operand x index</param>
        /// <param name="yIndex">operand y index</param>
        public SMOperand(InstrumentSuite.InstrumentSource iSrc, string sym, int xIndex, int yIndex)
        {
            // XIndex writes the same field as Index, so a two-index operand also reports XIndex
            // through Index.
            XIndex = xIndex;
            YIndex = yIndex;
            Init(iSrc, sym);
        }
        /// <summary>
        /// Dispose of resources
        /// </summary>
        public void Dispose()
        {
            // Unsubscribes from and disposes the current instrument. The source is not disposed
            // here because it was passed in from outside.
            Deinit();
        }
        /// <summary>
        /// Symbol
        /// </summary>
        public string Symbol
        {
            // Reads through the current instrument, which Deinit sets to null, so this must not be
            // used after Dispose.
            get { return myInstrument.Symbol; }
            // Assigning a different symbol replaces the instrument and fires both events.
            // Assigning the same symbol does nothing.
            set { Update(value); }
        }
        /// <summary>
        /// Expression
        /// </summary>
        public string Expression
        {
            // Expression and Symbol read and write the same value.
            get { return myInstrument.Symbol; }
            set { Update(value); }
        }
        /// <summary>
        /// Ergonomic name
        /// </summary>
        public string ErgonomicName
        {
            get { return myInstrument.ShortErgonomicName; }
        }
        /// <summary>
        /// Returns field value as an object
        /// </summary>
        /// <param name="fld">record field</param>
        /// <returns>object</returns>
        public object ObjValue(RecordSuite.RecordField fld)
        {
            return myInstrument.ReadFieldValue(fld);
        }
        /// <summary>
        /// Returns field value as an object
        /// </summary>
        /// <param name="fldName">record field name</param>
        /// <returns>object</returns>
        public object ObjValue(string fldName)
        {
            return myInstrument.ReadFieldValue(fldName);
        }
        /// <summary>
        /// Converts object into a double, or NaN if not convertable
        /// </summary>
        /// <param name="val">object</param>
        /// <returns>value converted to double</returns>
        private double convertToDouble(object val)
        {
            // Only Price and double convert. Any other type, including boxed int or decimal, gives
            // NaN, so callers must test with double.IsNaN.
            if (val != null)
            {
                Type t = val.GetType();
                if (t == typeof(Price))
                {
                    return (double)(Price)val;
                }
                else if (t == typeof(double))
                {
                    return (double)val;
                }
            }
            return double.NaN;
        }
        /// <summary>
        /// Converts object into an integer
        /// </summary>
        /// <param name="val">object</param>
        /// <returns>value converted to int, or int.MinValue if not convertable</returns>
        private int convertToInt(object val)
        {
            // Only a boxed int converts. Boxed long or double values also give int.MinValue, which
            // callers must treat as "no value".
            if (val != null)
            {
                Type t = val.GetType();
                if (t == typeof(int))
                {
                    return (int)val;
                }
            }
            return int.MinValue;
        }
        /// <summary>
        /// Converts object into a date time, or undefined date if not convertable
        /// </summary>
        /// <param name="val">object</param>
        /// <returns>value converted to DateTime</returns>
        private DateTime convertToDateTime(object val)
        {
            // Null and non-DateTime values give Value.UndefinedDateTime rather than throwing.
            // Callers compare against that sentinel.
            if (val != null)
            {
                Type t = val.GetType();
                if (t == typeof(DateTime))
                {
                    return (DateTime)val;
                }
            }
            return Value.UndefinedDateTime;
        }
        /// <summary>
        /// Converts an object to a string
        /// </summary>
        /// <param name="val">object</param>
        /// <returns>string</returns>
        public string convertToString(object val)
        {
            // Null maps to an empty string, so display code never needs its own null check.
            if (val == null)
            {
                return string.Empty;
            }
            return val.ToString();
        }
        /// <summary>
        /// Returns field value as double
        /// </summary>
        /// <param name="fld">record field</param>
        /// <returns>double</returns>
        public double DblValue(RecordSuite.RecordField fld)
        {
            return convertToDouble(ObjValue(fld));
        }
        /// <summary>
        /// Returns field value as double
        /// </summary>
        /// <param name="fldName">record field</param>
        /// <returns>double</returns>
        public double DblValue(string fldName)
        {
            return convertToDouble(ObjValue(fldName));
        }
        /// <summary>
        /// Returns field value as int
        /// </summary>
        /// <param name="fld">record field</param>
        /// <returns>int</returns>
        public int IntValue(RecordSuite.RecordField fld)
        {
            return convertToInt(ObjValue(fld));
        }
        /// <summary>
        /// Returns field value as int
        /// </summary>
        /// <param name="fldName">record field name</param>
        /// <returns>int</returns>
        public int IntValue(string fldName)
        {
            return convertToInt(ObjValue(fldName));
        }
        /// <summary>
        /// Returns field value as DateTime
        /// </summary>
        /// <param name="fld">record field</param>
        /// <returns>DateTime</returns>
        public DateTime DateTimeValue(RecordSuite.RecordField fld)
        {
            return convertToDateTime(ObjValue(fld));
        }
        /// <summary>
        /// Returns field value as DateTime
        /// </summary>
        /// <param name="fldName">record field name</param>
        /// <returns>DateTime</returns>
        public DateTime DateTimeValue(string fldName)
        {
            return convertToDateTime(ObjValue(fldName));
        }
        /// <summary>
        /// Returns field value as a string.
        /// </summary>
        /// <param name="fld">record field</param>
        /// <returns>string</returns>
        public string FormattedValue(RecordSuite.RecordField fld)
        {
            return myInstrument.ReadFormattedFieldValue(fld);
        }
        /// <summary>
        /// Returns field value as a string.
        /// </summary>
        /// <param name="fldName">record field name</param>
        /// <returns>string</returns>
        public string FormattedValue(string fldName)
        {
            return myInstrument.ReadFormattedFieldValue(fldName);
        }
        /// <summary>
        /// Returns the value formatted for display, according to the format definition.
        /// </summary>
        /// <param name="fldValue">object instance (double, Price, DateTime, or string) to format</param>
        /// <returns>formatted value, or empty string if conversion not possible</returns>
        public string FormatFieldValue(object fldValue)
        {
            // A missing value formats as an empty string and is never passed to the instrument
            // formatter.
            if (fldValue == null)
            {
                return string.Empty;
            }
            // The type test is exact, so a boxed double such as 101.25 is wrapped as a Price and
            // formatted with price rules. A Price is passed through unchanged.
            if (fldValue.GetType() == typeof(double))
            {
                // This is a bit of a hack until our internal classes
                // can distinguish between a price and a double.
                double d = (double)fldValue;
                Price p = new Price(d);
                return myInstrument.FormatFieldValue(p);
            }
            return myInstrument.FormatFieldValue(fldValue);
        }
        /// <summary>
        /// Format definition for this instrument/field
        /// </summary>
        /// <returns>FormatDefinition</returns>
        public FormatDefinition FormatDefinition
        {
            get { return myInstrument.FormatDefinition; }
        }
        /// <summary>
        /// Description - i.e. name and value
        /// </summary>
        public string Description
        {
            get
            {
                string symStr = this.ErgonomicName;
                // When the status is not NoError the error description is shown, so a stale last
                // price is never shown as if valid.
                string valueStr = StatusCode == StatusCode.NoError ? this.FormattedValue(RecordSuite.StandardRecordFields.LAST) : this.StatusDescription.ToString();
                // For example, a name of "ABC" with a last value of "101.25" gives "ABC : 101.25".
                return symStr  + " : " + valueStr;
            }
        }
        /// <summary>
        /// Operand index
        /// </summary>
        public int Index
        {
            get { return myIndex; }
            set { myIndex = value; }
        }
        /// <summary>
        /// Operand index - x 
        /// </summary>
        public int XIndex
        {
            // Shares myIndex with Index. Only YIndex has a separate field.
            get { return myIndex; }
            set { myIndex = value; }
        }
        /// <summary>
        /// Operand index - y 
        /// </summary>
        public int YIndex
        {
            get { return myIndex2; }
            set { myIndex2 = value; }
        }
        /// <summary>
        /// Add or remove this method from the StatusChanged event.
        /// </summary>
        public event StatusChanged StatusChangedEvent;
        /// <summary>
        /// Add or remove this method from the ContentChanged event.
        /// </summary>
        internal event SMOperandEvent ContentChangedEvent;
        /// <summary>
        /// Status Code of the underlying instrument
        /// </summary>
        public StatusCode StatusCode
        {
            get { return myInstrument.StatusCode; }
        }
        /// <summary>
        /// Returns a text description of the overall status. The description represents the status with the highest precedence.
        /// </summary>
        public StatusDescription StatusDescription
        {
            get { return myInstrument.StatusDescription; }
        }
        /// <summary>
        /// Initialize the operand with an instrument source.
        /// </summary>
        /// <param name="iSrc">instrument source</param>
        private void Init(InstrumentSuite.InstrumentSource iSrc, string symbol)
        {
            // Create an instrument
            InstrumentSuite.Instrument instr = iSrc.CreateInstrument(symbol);

            // The new instrument is created before the old one is released. If CreateInstrument
            // throws, the operand keeps its current instrument and subscriptions.
            Deinit();

            myInstrumentSource = iSrc;
            myInstrument = instr;

            // We need this to make sure we have the instrument's status code code
            myInstrument.ReadFieldValue(RecordSuite.StandardRecordFields.LAST);
            // Handlers are attached only after the first read, so that read cannot raise events
            // for a half-initialized operand.
            myInstrument.StatusChangedEvent += myInstrument_StatusChangedEvent;
            myInstrument.ContentChangedEvent += myInstrument_ContentChangedEvent;
            // Subscribers learn of the new instrument at once rather than waiting for its first
            // change.
            FireAll();
        }
        /// <summary>
        /// Update from another operand and re-initialize
        /// </summary>
        private void Update(string symbol)
        {
            // Comparing against the current symbol avoids recreating an identical instrument and
            // firing redundant events.
            if (symbol == this.Symbol)
            {
                return;
            }
            // The original source is reused, so a symbol change never switches data source.
            Init(myInstrumentSource, symbol);
        }
        /// <summary>
        /// Handle instrument content changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void myInstrument_ContentChangedEvent(object sender, EventArgs e)
        {
            FireContentChanged();
        }
        /// <summary>
        /// Handle instrument's changed status code
        /// </summary>
        /// <param name="source">status source</param>
        private void myInstrument_StatusChangedEvent(StatusSource source)
        {
            FireStatusChanged();
        }
        /// <summary>
        /// Dispose of the instance
        /// </summary>
        private void Deinit()
        {
            if (myInstrument != null)
            {
                // Handlers are removed before Dispose, so the old instrument can no longer call
                // back into this operand.
                myInstrument.StatusChangedEvent -= myInstrument_StatusChangedEvent;
                myInstrument.ContentChangedEvent -= myInstrument_ContentChangedEvent;
                myInstrument.Dispose();
                // Nulling the field makes Deinit safe to call twice, once from Init and again from
                // Dispose.
                myInstrument = null;
            }
        }
        /// <summary>
        /// Fire status changed event
        /// </summary>
        private void FireStatusChanged()
        {
            // Null when nobody is subscribed.
            if (StatusChangedEvent != null)
            {
                StatusChangedEvent(this);
            }
        }
        /// <summary>
        /// Fire content changed event
        /// </summary>
        private void FireContentChanged()
        {
            if (ContentChangedEvent != null)
            {
                ContentChangedEvent(this);
            }
        }
        /// <summary>
        /// Fire all events
        /// </summary>
        private void FireAll()
        {
            // Status goes first, so a content handler already sees the current status, as
            // Description relies on.
            FireStatusChanged();
            FireContentChanged();
        }
    }

}
