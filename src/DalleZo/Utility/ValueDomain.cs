/*
 * Describes which values a ValueWithEvent may hold: an exact type, a default, whether null is
 * rejected, an optional inclusive minimum and maximum, and an optional list of allowed values.
 * CheckValue runs these tests in a fixed order and reports the first failure's message through
 * errText.
 */
using System;

namespace DalleZo.Utility
{
    public class ValueDomain
	{
		private Type myValueType;
		private object myDefaultValue;

		private bool myNotNull;
        private System.IComparable myMinValue;
        private System.IComparable myMaxValue;
        private object[] myDomain;

		public ValueDomain(Type valueType, object defaultValue)
        {
            myValueType = valueType;
            myDefaultValue = defaultValue;
            // Null is rejected only when a non-null default is given.
            myNotNull = (defaultValue != null);
            myMinValue = null;
            myMaxValue = null;
			myDomain = null;
		}

        public ValueDomain(Type valueType, object defaultValue, bool notNull)
        {
            myValueType = valueType;
            myDefaultValue = defaultValue;
            myNotNull = notNull;
            myMinValue = null;
            myMaxValue = null;
            myDomain = null;
        }

        public ValueDomain(Type valueType, object defaultValue, System.IComparable minValue, System.IComparable maxValue)
        {
            myValueType = valueType;
            myDefaultValue = defaultValue;
            // A range always rejects null, which also keeps null from reaching CompareTo in
            // CheckValue.
            myNotNull = true;
            myMinValue = minValue;
            myMaxValue = maxValue;
            myDomain = null;
        }

        public ValueDomain(Type valueType, object defaultValue, object[] domain)
        {
            // Debug-only checks: each allowed value must have exactly valueType, and null entries
            // are expected only when valueType itself is null.
            foreach (object o in domain)
            {
                System.Diagnostics.Debug.Assert((o != null) || (valueType == null));
                System.Diagnostics.Debug.Assert((o == null) || o.GetType().Equals(valueType));
            }

            myValueType = valueType;
            myDefaultValue = defaultValue;
            // As in the first constructor, rejecting null follows from the default, not from the
            // list.
            myNotNull = (defaultValue != null);
            myMinValue = null;
            myMaxValue = null;
            myDomain = domain;
        }

		public Type ValueType
		{
			get { return myValueType; }
		}

		public object DefaultValue
		{
			get { return myDefaultValue; }
		}

		public bool NotNull
		{
			get { return myNotNull; }
		}

		public bool IsMinimumDefined
		{
			get { return myMinValue != null; }
		}

		public object Minimum
		{
			get { return myMinValue; }
		}

		public bool IsMaximumDefined
		{
			get { return myMaxValue != null; }
		}

		public object Maximum
		{
			get { return myMaxValue; }
		}

		public bool IsDomainDefined
		{
			get { return myDomain != null; }
		}

		public object[] Domain
		{
			get { return myDomain; }
        }


        private bool CheckValueType(Type t, object val)
        {
            // Null passes any type; otherwise the type must match exactly, so a boxed int checked
            // against typeof(double) fails, as does a subclass instance.
            return val == null || val.GetType().Equals(t);
        }

        public bool CheckValueType(object val)
        {
            return CheckValueType(myValueType, val);
        }

		public bool CheckValue(object val, out string errText)
		{
			if (!CheckValueType(val))
			{
				errText = "Not a compatible valueType";
				return false;
			}

			if (myNotNull && val == null)
			{
				errText = "Null";
				return false;
			}

            // CompareTo(val) > 0 means the minimum is above val; equal values pass, so bounds are
            // inclusive, e.g. with 0 and 10, both 0 and 10 pass and 10.5 fails at the maximum
            // test.
            if (myMinValue != null && myMinValue.CompareTo(val) > 0)
            {
                errText = "Less then minimum";
                return false;
            }

            if (myMaxValue != null && myMaxValue.CompareTo(val) < 0)
            {
                errText = "Greater then maximum";
                return false;
            }

			// An empty list rejects every value, null included.
			if (myDomain != null)
			{
				bool foundInDomain = false;
				foreach (object o in myDomain)
				{
					// Strings match regardless of case through ToUpper, e.g. "abc" matches "ABC";
					// other values use object.Equals.
					if (val is string && o is string && ((string) val).ToUpper().Equals(((string) o).ToUpper()))
					{
						foundInDomain = true;
						break;
					}
					if (object.Equals(val, o))
					{
						foundInDomain = true;
						break;
					}
				}
				if (!foundInDomain)
				{
					errText = "Not in specified domain";
					return false;
				}
			}

			// errText is set on success too, so callers can read it either way.
			errText = "";
			return true;
		}
	}
}
