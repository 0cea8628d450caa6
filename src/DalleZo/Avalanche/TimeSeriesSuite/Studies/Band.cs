/*
 * Holds one named band of a study (a name, two field strings and a color), set up for both binary
 * and XML serialization, with a copy constructor for duplicating it.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Soap;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    [Serializable]
    public class Band
    {
        public string Name;
        public string Field1;
        public string Field2;
        [XmlIgnore]
        public Color Color;
        /// <summary>
        /// XmlSerializer skips Color, so XML stores it as this ARGB integer; FromArgb restores the
        /// channel values but not a known-color name.
        /// </summary>
        [XmlElement]
        public int ColorAsARGB
        {
            get
            {
                return Color.ToArgb();
            }
            set
            {
                Color = Color.FromArgb(value);
            }
        }

        public Band()
        {
        }

        public Band(string name, string field1, string field2, Color color)
        {
            // The name is upper-cased here, unlike in the copy constructor, which keeps it as
            // given.
            this.Name = name.ToUpper();
            this.Field1 = field1;
            this.Field2 = field2;
            this.Color = color;
        }

        public Band(Band other)
        {
            this.Name = other.Name;
            this.Field1 = other.Field1;
            this.Field2 = other.Field2;
            this.Color = other.Color;
        }
    }
}
