/*
 * A value type that names a shared pen by color and whole-number width. ToString gives the
 * "argb:width" string that PenRecordCollection uses as its dictionary key.
 */
using System;
using System.Drawing;

namespace AvalancheResources
{
    [Serializable]
    internal struct PenKey{
        public Color Color;
        public int   Width;
        
        public PenKey(Color c) {
            Color = c;
            // The width defaults to 1 when only a color is given.
            Width=1;
        }
        public PenKey(Color c,int width) {
            Color=c;
            Width=width;
        }
        public PenKey(Pen p) {
            Color= p.Color;
            // Fractional widths round up, so 1.2 becomes 2 while 0 stays 0. Pens that differ only
            // below one unit share a record.
            Width= (int) Math.Ceiling(p.Width);
        }
        public PenKey(PenKey other) {
            Color=other.Color;
            Width=other.Width;
        }
        public override string ToString() {
            // Example: Color.Black with width 1 gives "-16777216:1", because ToArgb returns a
            // signed int.
            return Color.ToArgb().ToString()+":"+Width.ToString();
        }

    }
}
