namespace DalleZo.Utility
{
    using System;
    using System.Globalization;

    /// <summary>
    /// The type of a NamedParameter: parses its text, formats its value and gives the safe value
    /// used while the parameter is unset. Text is written in the invariant culture; empty text
    /// parses to "unset" (null), except for Text, where it is the empty string.
    /// </summary>
    public abstract class NamedParameterType
    {
        public static readonly NamedParameterType Bool = new BoolType();
        public static readonly NamedParameterType DateTime = new DateTimeType();
        public static readonly NamedParameterType Double = new DoubleType();
        public static readonly NamedParameterType Int = new IntType();
        public static readonly NamedParameterType Text = new TextType();

        /// <summary>
        /// The value an unset parameter of this type stands for.
        /// </summary>
        public abstract object SafeValue
        {
            get;
        }

        /// <summary>
        /// The value of the text; null for null or empty text.
        /// </summary>
        public virtual object Parse(string s)
        {
            if (s == null || s.Length == 0)
                return null;
            return ParseValue(s);
        }

        /// <summary>
        /// The text of the value; empty for an unset (null) value.
        /// </summary>
        public string ToString(object value)
        {
            return value == null ? "" : FormatValue(value);
        }

        /// <summary>
        /// The text of the value as an RTD parameter; the same text as ToString.
        /// </summary>
        public string ToRtdString(object value)
        {
            return ToString(value);
        }

        protected abstract object ParseValue(string s);

        protected virtual string FormatValue(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private class BoolType : NamedParameterType
        {
            public override object SafeValue
            {
                get { return false; }
            }

            protected override object ParseValue(string s)
            {
                return bool.Parse(s.Trim());
            }
        }

        private class DateTimeType : NamedParameterType
        {
            public override object SafeValue
            {
                get { return System.DateTime.MinValue; }
            }

            protected override object ParseValue(string s)
            {
                return System.DateTime.Parse(s.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            protected override string FormatValue(object value)
            {
                return ((System.DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }
        }

        private class DoubleType : NamedParameterType
        {
            public override object SafeValue
            {
                get { return 0.0; }
            }

            protected override object ParseValue(string s)
            {
                return double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            protected override string FormatValue(object value)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
        }

        private class IntType : NamedParameterType
        {
            public override object SafeValue
            {
                get { return 0; }
            }

            protected override object ParseValue(string s)
            {
                return int.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
        }

        private class TextType : NamedParameterType
        {
            public override object SafeValue
            {
                get { return ""; }
            }

            public override object Parse(string s)
            {
                return s;
            }

            protected override object ParseValue(string s)
            {
                return s;
            }
        }
    }
}
