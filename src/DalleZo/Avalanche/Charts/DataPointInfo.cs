/*
 * Holds a data point's name, value text and color as one immutable value. Equality compares all
 * three fields, while IsHavingSameInfoAs ignores color. Equals and GetHashCode build on the same
 * fields, so equal instances hash alike.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;


namespace DalleZo.Avalanche.Charts
{
    /// <summary>
    /// This structure is used to contain text representation of data-points intended to be shown in the DataPointDisplay
    /// </summary>
    public struct DataPointInfo
    {
        // the ctor
        public DataPointInfo(string name, string val, Color c)
        {
            Name = name;
            Value = val;
            Color = c;
        }
        public readonly Color Color;
        public readonly string Name;
        public readonly string Value;


        // an equality operator
        public static bool operator == (DataPointInfo x, DataPointInfo y)
        {
            return (x.Color == y.Color && x.Name == y.Name && x.Value == y.Value);
        }

		public bool IsHavingSameInfoAs(DataPointInfo other)
		{
			// Color is ignored here, so two points differing only in color match here but not
			// under ==.
			return (Name == other.Name && Value == other.Value);
		}

        // this represents 'no values'
        public static DataPointInfo NoValue
        {
            get
            {
                // Each access creates a new instance, yet all of them compare equal under ==
                // because their fields match.
                return new DataPointInfo("/-/", "<&-&>", Color.Beige);
            }
        }


        // an in-equality operator
        public static bool operator != (DataPointInfo x, DataPointInfo y)
        {
            return !(x == y);
        }

        // override
        public override bool Equals(object other)
        {
            // A null argument or any other type fails this check and returns false.
            if (other is DataPointInfo)
            {
                DataPointInfo temp = (DataPointInfo)other;
                return (this == temp);
            }
            return false;
        }

        // override
        public override int GetHashCode()
        {
            return Color.GetHashCode() + Name.GetHashCode() * 1000 + Value.GetHashCode() * 1000000;
        }
    }    
}
