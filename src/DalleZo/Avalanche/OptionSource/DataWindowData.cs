using System;
using System.Drawing;

namespace DalleZo.Avalanche.OptionSource
{
    /// <summary>
    /// A struct used to hold the data for the various display models that can be
    /// shown on the DataWindow.
    /// </summary>
    public struct DataWindowData
    {
        /// <summary>
        /// The Foreground Color of the Name and Value
        /// </summary>
        public readonly Color Color;

        /// <summary>
        /// The text displayed on the left hand side ... usually a Parameter Name
        /// </summary>
        public readonly String Name;

        /// <summary>
        /// The text displayed on the right hand side ... usually a Parameter Value
        /// </summary>
        public readonly String Value;

        public DataWindowData(String name, String val, Color c)
        {
            Name = name;
            Value = val;
            Color = c;
        }

        public static bool operator ==(DataWindowData d1, DataWindowData d2)
        {
            // Color equality also compares the colour's name, so Color.Red and the same ARGB from
            // Color.FromArgb make different rows. Strings compare ordinally by value, and two
            // nulls match.
            return d1.Color == d2.Color && d1.Name == d2.Name && d1.Value == d2.Value;
        }

        public static bool operator !=(DataWindowData d1, DataWindowData d2)
        {
            return !(d1 == d2);
        }

        public override bool Equals(object other)
        {
            // A null or any other type returns false instead of throwing on the cast.
            return other is DataWindowData && this == (DataWindowData)other;
        }
    }
}
