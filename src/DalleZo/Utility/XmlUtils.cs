using System;
using System.Xml;
using System.Globalization;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace DalleZo.Utility {
	/// <summary>Utility methods for working with .NET's xml library</summary>
	public static class XmlUtils {
		/// <summary>write a string to an attribute-only element</summary>
		public static void WriteAttributeOnlyElement (this XmlWriter writer, string localName, string val) {
			Param.NotNull (writer, val);
			Param.NotEmpty (localName);
			using (new XmlWriteBlock (writer, localName)) {
				writer.WriteAttributeString ("Value", val);
			}
		}
		
		/// <summary>assumes that reader is on a start-element node with no other nodes inside it</summary>
		public static string ReadAttributeOnlyElement (this XmlReader reader, string localName) {
			Param.NotNull (reader);
			Param.NotEmpty (localName);
			Param.Check (reader.IsEmptyElement);
			// Returns null if the Value attribute is absent; nothing checks the name against
			// localName.
			string val = reader.GetAttribute ("Value");
			// Moves past the empty element, so the next read begins at the following sibling.
			reader.Read();
			return val;
		}
		
		/// <summary>write a Rectangle to an xml block element</summary>
		public static void WriteRectElement (XmlWriter writer, string localName, Rectangle rect) {
			Param.NotNull (writer);
			Param.NotEmpty (localName);
			using (new XmlWriteBlock (writer, localName)) {
				WriteIntAttribute (writer, "x", rect.X);
				WriteIntAttribute (writer, "y", rect.Y);
				WriteIntAttribute (writer, "width", rect.Width);
				WriteIntAttribute (writer, "height", rect.Height);
			}
		}
		
		/// <summary>write a Point to an xml block element</summary>
		public static void WritePointElement (XmlWriter writer, string localName, Point p) {
			Param.NotNull (writer);
			Param.NotEmpty (localName);
			using (new XmlWriteBlock (writer, localName)) {
				WriteIntAttribute (writer, "x", p.X);
				WriteIntAttribute (writer, "y", p.Y);
			}
		}
		
		/// <summary>Reads a point from an attribute-only element</summary>
		public static Point ReadPointElement (XmlReader reader, string localName) {
			Param.NotNull (reader, localName);
			Param.Check (reader.IsEmptyElement);
			int x = ReadIntAttribute (reader, "x");
			int y = ReadIntAttribute (reader, "y");
			reader.Read();
			return new Point (x, y);
		}
		
		/// <summary>write a color to an attribute-only element</summary>
		public static void WriteColorElement (this XmlWriter writer, string localName, Color c) {
			Param.NotNull (writer);
			Param.NotEmpty (localName);
			using (new XmlWriteBlock (writer, localName)) {
				// Lowercase hex of the signed ARGB value; ReadColorElement parses it back as hex
				// into the same int.
				writer.WriteAttributeString ("ARGB", c.ToArgb().ToString ("x", CultureInfo.InvariantCulture));
			}
		}
		
		/// <summary>read a color from an attribute-only element</summary>
		/// <remarks>assumes that reader is on the start node of a node with no other nodes inside it</remarks>
		public static Color ReadColorElement (this XmlReader reader, string localName) {
			Param.NotNull (reader, localName);
			Param.Check (reader.IsEmptyElement);
			Param.Check (reader.Name == localName);
			string sColor = reader.GetAttribute ("ARGB");
			// HexNumber accepts no sign or prefix, which fits the writer's output.
			int iColor = int.Parse (sColor, NumberStyles .HexNumber, CultureInfo.InvariantCulture);
			reader.Read();
			return Color.FromArgb (iColor);
		}
		
		/// <summary>write an int to an attribute of the current element</summary>
		private static void WriteIntAttribute (XmlWriter writer, string name, int val) {
			Param.NotNull (writer);
			Param.NotEmpty (name);
			writer.WriteAttributeString (name, val.ToString (CultureInfo.InvariantCulture));
		}
		
		/// <summary>read an int from an attribute of the current element</summary>
		private static int ReadIntAttribute (XmlReader reader, string name) {
			string s = reader.GetAttribute (name);
			return int.Parse (s, CultureInfo.InvariantCulture);
		}
		
		/// <summary>write an int to an attribute-only element</summary>
		public static void WriteIntElement (this XmlWriter writer, string name, int val) {
			Param.NotNull (writer);
			Param.NotEmpty (name);
			using (new XmlWriteBlock (writer, name)) {
				WriteIntAttribute (writer, "Value", val);
			}
		}
		
		/// <summary>read an int from an attribute-only element</summary>
		public static int ReadIntElement (this XmlReader reader, string name) {
			Param.NotNull (reader, name);
			Param.Check (reader.IsEmptyElement);
			string s = reader.GetAttribute ("Value");
			reader.Read();
			return int.Parse (s, CultureInfo.InvariantCulture);
		}
		
		/// <summary>write a bool to an attribute-only element</summary>
		public static void WriteBoolElement (XmlWriter writer, string name, bool b) {
			Param.NotNull (writer);
			Param.NotEmpty (name);
			using (new XmlWriteBlock (writer, name)) {
				writer.WriteAttributeString ("Value", b.ToString (CultureInfo.InvariantCulture));
			}
		}
		
		/// <summary>read a bool from an attribute-only element</summary>
		public static bool ReadBoolElement (XmlReader reader, string name) {
			Param.NotNull (reader, name);
			Param.Check (reader.IsEmptyElement);
			string s = reader.GetAttribute ("Value");
			reader.Read();
			return bool.Parse (s);
		}
		
		/// <summary>write a DateTime to an attribute-only element</summary>
		public static void WriteDateTimeElement (XmlWriter writer, string name, DateTime t) {
			Param.NotNull (writer);
			Param.NotEmpty (name);
			using (new XmlWriteBlock (writer, name)) {
				// Format "G" drops fractional seconds and the Kind, so a read-back value can
				// differ from the written one.
				writer.WriteAttributeString ("Value", t.ToString ("G", CultureInfo.InvariantCulture));
			}
		}
		
		/// <summary>read a DateTime from an attribute-only element</summary>
		public static DateTime ReadDateTimeElement (XmlReader reader, string name) {
			Param.NotNull (reader, name);
			Param.Check (reader.IsEmptyElement);
			string s = reader.GetAttribute ("Value");
			reader.Read();
			return DateTime.Parse (s, CultureInfo.InvariantCulture);
		}
		
		/// <summary>write a float to an attribute-only element</summary>
		public static void WriteFloatElement (XmlWriter writer, string name, float f) {
			Param.NotNull (writer);
			Param.NotEmpty (name);
			using (new XmlWriteBlock (writer, name)) {
				writer.WriteAttributeString ("Value", f.ToString (CultureInfo.InvariantCulture));
			}
		}
		
		/// <summary>read a float from an attribute-only element</summary>
		public static float ReadFloatElement (XmlReader reader, string name) {
			Param.NotNull (reader, name);
			Param.Check (reader.IsEmptyElement);
			string s = reader.GetAttribute ("Value");
			reader.Read();
			return float.Parse (s, CultureInfo.InvariantCulture);
		}
		
		/// <summary>write a double to an attribute-only element</summary>
		public static void WriteDoubleElement (XmlWriter writer, string name, double f) {
			Param.NotNull (writer);
			Param.NotEmpty (name);
			using (new XmlWriteBlock (writer, name)) {
				writer.WriteAttributeString ("Value", f.ToString (CultureInfo.InvariantCulture));
			}
		}
		
		/// <summary>read a double from an attribute-only element</summary>
		public static double ReadDoubleElement (XmlReader reader, string name) {
			Param.NotNull (reader, name);
			Param.Check (reader.IsEmptyElement);
			string s = reader.GetAttribute ("Value");
			reader.Read();
			return double.Parse (s, CultureInfo.InvariantCulture);
		}
		
		/// <summary>read a pen from an xml block element</summary>
		public static Pen ReadPenElement (XmlReader reader, string name) {
			Param.NotNull (reader);
			Param.NotEmpty (name);
			using (new XmlReadBlock (reader, name)) {
				
				//read pen type; texture and gradient pens are not restored
				PenType type = (PenType) Enum.Parse(typeof (PenType), XmlUtils.ReadAttributeOnlyElement (reader, "PenType"));
				// Only the type element is written for these pen types, so nothing follows; the
				// pen comes back as null.
				if (type == PenType.TextureFill || type == PenType.LinearGradient || type == PenType.PathGradient || type == PenType.HatchFill)
					return null;
				
				Color color = ReadColorElement (reader, "Color");
				// Width and DashStyle are optional and must appear in this order; a missing one
				// falls back to the same default the writer leaves out.
				float width = (reader.Name == "Width") ? ReadFloatElement (reader, "Width") : 1f;
				DashStyle ds = (DashStyle)((reader.Name == "DashStyle") ? Enum.Parse(typeof (DashStyle), XmlUtils.ReadAttributeOnlyElement (reader, "DashStyle")) : DashStyle.Solid);
				
				Pen pen = new Pen (color, width);
				pen.DashStyle = ds;
				
				return pen;
			}
		}
		
		/// <summary>write a pen to an xml block element</summary>
		public static void WritePenElement (XmlWriter writer, string name, Pen pen) {
			Param.NotNull (writer, pen);
			Param.NotEmpty (name);
			using (new XmlWriteBlock (writer, name)) {
				
				XmlUtils.WriteAttributeOnlyElement (writer, "PenType", pen.PenType.ToString (CultureInfo.InvariantCulture));
				if (pen.PenType != PenType.TextureFill && pen.PenType != PenType.LinearGradient && pen.PenType != PenType.PathGradient && pen.PenType != PenType.HatchFill) {
					WriteColorElement (writer, "Color", pen.Color);
					// The defaults, width 1 and solid dash, are left out; the reader fills them
					// back in.
					if (pen.Width != 1f)
						WriteFloatElement (writer, "Width", pen.Width);
					if (pen.DashStyle != DashStyle.Solid)
						XmlUtils.WriteAttributeOnlyElement (writer, "DashStyle", pen.DashStyle.ToString(CultureInfo.InvariantCulture));
				}
			}
		}

		/// <summary>write a font to an xml block element</summary>
		public static void WriteFontElement (XmlWriter writer, string name, Font font) {
			Param.NotNull (writer, font);
			Param.NotEmpty (name);
			using (new XmlWriteBlock (writer, name)) {
				XmlUtils.WriteAttributeOnlyElement (writer, "FaceName", font.Name);
				// Written in points, and the reader rebuilds the font with GraphicsUnit.Point, so
				// the size survives whatever unit the font was made with.
				XmlUtils.WriteFloatElement (writer, "Points", font.SizeInPoints);
				XmlUtils.WriteAttributeOnlyElement (writer, "Style", font.Style.ToString(CultureInfo.InvariantCulture));
			}
		}
		
		/// <summary>read a font from an xml block element</summary>
		public static Font ReadFontElement (XmlReader reader, string name) {
			Param.NotNull (reader);
			Param.NotEmpty (name);
			using (new XmlReadBlock (reader, name)) {
				// Elements are read in the order they were written and must appear in that same
				// order.
				string faceName = XmlUtils.ReadAttributeOnlyElement (reader, "FaceName");
				float points = XmlUtils.ReadFloatElement (reader, "Points");
				FontStyle fs = (FontStyle) Enum.Parse(typeof (FontStyle), XmlUtils.ReadAttributeOnlyElement (reader, "Style"));
				return new Font (faceName, points, fs, GraphicsUnit.Point);
			}
		}
	}
}
