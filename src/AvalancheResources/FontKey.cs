/*
 * A value type that names a font by family, size and style. ToString produces the dictionary key
 * that FontRecordCollection uses, so two keys share a record exactly when their strings match. The
 * constructors that take a Font read the family name from FontFamily.Name and let the size or
 * style be overridden.
 */
using System;
using System.Drawing;

namespace AvalancheResources
{
	[Serializable] internal struct FontKey {
        public FontKey(string familyName,float size,FontStyle style)
        {
            FamilyName=familyName;
            Size=size;
            Style=style;
        }
        public FontKey(Font font) {
            FamilyName=font.FontFamily.Name;
            Size=font.Size;
            Style=font.Style;
        }
        public FontKey(Font font,FontStyle style) {
            FamilyName=font.FontFamily.Name;
            Size=font.Size;
            Style=style;
        }
        public FontKey(Font font,float size) {
            FamilyName=font.FontFamily.Name;
            Size=size;
            Style=font.Style;
        }
        public FontKey(Font font,float size,FontStyle style) {
            FamilyName=font.FontFamily.Name;
            Size=size;
            Style=style;
        }
        public FontKey(FontKey other) {
            FamilyName=other.FamilyName;
            Size=other.Size;
            Style=other.Style;
        }
        public override string ToString()
        {
            // Example: "Arial:10:Bold", or "Arial:10:Bold, Italic" for combined styles. Size uses
            // the current culture, so 10.5 may appear as "10.5" or "10,5".
            return FamilyName+":"+Size.ToString()+":"+Style.ToString();
        }
        public string FamilyName;
        public float  Size;
        public FontStyle Style;
    }
}
