using System;
using System.Drawing;
using System.Globalization;

namespace DalleZo.Utility
{
	/// <summary>
	/// Utility class with helper functions for easing typical
	/// marshaling operations with EasyXmlWriter and EasyXmlReader.
	/// </summary>
	public class EasyXmlUtil
	{
		#region String marshaling
		
		/// <summary>
		/// Writes the specified nullable string value to the
		/// specified EasyXmlWriter object.
		/// </summary>
		/// <param name="wr"></param>
		/// <param name="nodeName"></param>
		/// <param name="val"></param>
		public static void WriteString(EasyXmlWriter wr, string nodeName, string val)
		{
			Param.NotNull(wr);
			Param.NotEmpty(nodeName);

			string toWrite;

			// Nulls and empty strings are told apart by their encoding: null becomes "", ""
			// becomes ".", and every value starting with "." gets one more leading dot. For
			// example "" is stored as ".", and ".a" as "..a".
			if (val == null) // if null, we write an empty string
			{
				toWrite = String.Empty;
			}
			else if (val == "") // if empty string, we write a dot
			{
				toWrite = ".";
			}
			else if (val.StartsWith(".")) // else, we write '..' for '.'
				 // or '.' + value
			{
				toWrite = "." + val;
			}
			else // and straightly write up the other values
				toWrite = val;

			wr.AddNode(nodeName, toWrite);
		}

		/// <summary>
		/// Reads the specified nullable string value from the
		/// specified EasyXmlReader object.
		/// </summary>
		/// <param name="rd"></param>
		/// <param name="nodeName"></param>
		/// <returns></returns>
		public static string ReadString(EasyXmlReader rd, string nodeName)
		{
			Param.NotNull(rd);
			Param.NotEmpty(nodeName);

			string readVal = rd.ReadNode(nodeName);

			string val;
			// Reverses WriteString: "" gives null, "." gives "", "..a" gives ".a", and other text
			// is returned as it stands.
			if (readVal == String.Empty)
			{
				val = null;
			}
			else if (readVal == ".")
			{
				val = String.Empty;
			}
			else if (readVal.StartsWith("."))
			{
				val = readVal.Substring(1);
			}
			else
				val = readVal;

			return val;
		}

		#endregion

		#region Boolean marshaling
		
		/// <summary>
		/// Writes the specified bool value to the
		/// specified EasyXmlWriter object.
		/// </summary>
		/// <param name="wr"></param>
		/// <param name="nodeName"></param>
		/// <param name="val"></param>
		public static void WriteBool(EasyXmlWriter wr, string nodeName, bool val)
		{
			Param.NotNull(wr);
			Param.NotEmpty(nodeName);

			string toWrite = val ? "true" : "false";

			wr.AddNode(nodeName, toWrite);
		}

		/// <summary>
		/// Reads the specified bool value from the specified
		/// EasyXmlReader object.
		/// </summary>
		/// <param name="rd"></param>
		/// <param name="nodeName"></param>
		/// <returns></returns>
		public static bool ReadBool(EasyXmlReader rd, string nodeName)
		{
			Param.NotNull(rd);
			Param.NotEmpty(nodeName);

			string readVal = rd.ReadNode(nodeName);
			// Only the exact lowercase "true" gives true; "True", "1" or any other text gives
			// false.
			bool val = readVal == "true" ? true : false;

			return val;
		}
		#endregion

		#region Integer marshaling
		
		/// <summary>
		/// Writes the specified int value to the
		/// specified EasyXmlWriter object.
		/// </summary>
		/// <param name="wr"></param>
		/// <param name="nodeName"></param>
		/// <param name="val"></param>
		public static void WriteInt(EasyXmlWriter wr, string nodeName, int val)
		{
			Param.NotNull(wr);
			Param.NotEmpty(nodeName);

			string toWrite = val.ToString(CultureInfo.InvariantCulture);

			wr.AddNode(nodeName, toWrite);
		}

		/// <summary>
		/// Reads the specified int value from the specified
		/// EasyXmlReader object.
		/// </summary>
		/// <param name="rd"></param>
		/// <param name="nodeName"></param>
		/// <returns></returns>
		public static int ReadInt(EasyXmlReader rd, string nodeName)
		{
			Param.NotNull(rd);
			Param.NotEmpty(nodeName);

			string readVal = rd.ReadNode(nodeName);
			int val = int.Parse(readVal, CultureInfo.InvariantCulture);

			return val;
		}

        /// <summary>
        /// Writes the specified hex int value to the
        /// specified EasyXmlWriter object.
        /// </summary>
        /// <param name="wr"></param>
        /// <param name="nodeName"></param>
        /// <param name="val"></param>
        public static void WriteHexInt(EasyXmlWriter wr, string nodeName, int val)
        {
            Param.NotNull(wr);
            Param.NotEmpty(nodeName);

            // Lowercase hex with no prefix. A negative value is written in two's complement, so -1
            // becomes "ffffffff", and ReadHexInt reads it back as -1.
            string toWrite = val.ToString("x", CultureInfo.InvariantCulture);

            wr.AddNode(nodeName, toWrite);
        }

        /// <summary>
        /// Reads the specified hex int value from the specified
        /// EasyXmlReader object.
        /// </summary>
        /// <param name="rd"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static int ReadHexInt(EasyXmlReader rd, string nodeName)
        {
            Param.NotNull(rd);
            Param.NotEmpty(nodeName);

            string readVal = rd.ReadNode(nodeName);
            int val = int.Parse(readVal, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

            return val;
        }


		#endregion

		#region Float marshaling
		
		/// <summary>
		/// Writes the specified float value to the
		/// specified EasyXmlWriter object.
		/// </summary>
		/// <param name="wr"></param>
		/// <param name="nodeName"></param>
		/// <param name="val"></param>
		public static void WriteFloat(EasyXmlWriter wr, string nodeName, float val)
		{
			Param.NotNull(wr);
			Param.NotEmpty(nodeName);

			// The default float format can round off low digits, so a value may come back slightly
			// different from what was written.
			string toWrite = val.ToString(CultureInfo.InvariantCulture);

			wr.AddNode(nodeName, toWrite);
		}

		/// <summary>
		/// Reads the specified float value from the specified
		/// EasyXmlReader object.
		/// </summary>
		/// <param name="rd"></param>
		/// <param name="nodeName"></param>
		/// <returns></returns>
		public static float ReadFloat(EasyXmlReader rd, string nodeName)
		{
			Param.NotNull(rd);
			Param.NotEmpty(nodeName);

			string readVal = rd.ReadNode(nodeName);
			float val = float.Parse(readVal, CultureInfo.InvariantCulture);

			return val;
		}
		#endregion

		#region Double marshaling
		
		/// <summary>
		/// Writes the specified double value to the
		/// specified EasyXmlWriter object.
		/// </summary>
		/// <param name="wr"></param>
		/// <param name="nodeName"></param>
		/// <param name="val"></param>
		public static void WriteDouble(EasyXmlWriter wr, string nodeName, double val)
		{
			Param.NotNull(wr);
			Param.NotEmpty(nodeName);

			string toWrite = val.ToString(CultureInfo.InvariantCulture);

			wr.AddNode(nodeName, toWrite);
		}

		/// <summary>
		/// Reads the specified double value from the specified
		/// EasyXmlReader object.
		/// </summary>
		/// <param name="rd"></param>
		/// <param name="nodeName"></param>
		/// <returns></returns>
		public static double ReadDouble(EasyXmlReader rd, string nodeName)
		{
			Param.NotNull(rd);
			Param.NotEmpty(nodeName);

			string readVal = rd.ReadNode(nodeName);
			double val = double.Parse(readVal, CultureInfo.InvariantCulture);

			return val;
		}
		#endregion

		#region System.Drawing.Point marshaling

		/// <summary>
		/// Writes the specified point value to the
		/// specified EasyXmlWriter object.
		/// </summary>
		/// <param name="wr"></param>
		/// <param name="nodeName"></param>
		/// <param name="val"></param>
		public static void WritePoint(EasyXmlWriter wr, string nodeName, Point val)
		{
			Param.NotNull(wr);
			Param.NotEmpty(nodeName);

			using (wr.AutoWriteNode(nodeName))
			{
				WriteInt(wr, "x", val.X);
				WriteInt(wr, "y", val.Y);
			}
		}

		/// <summary>
		/// Reads the specified point value from the specified
		/// EasyXmlReader object.
		/// </summary>
		/// <param name="rd"></param>
		/// <param name="nodeName"></param>
		/// <returns></returns>
		public static Point ReadPoint(EasyXmlReader rd, string nodeName)
		{
			Param.NotNull(rd);
			Param.NotEmpty(nodeName);
			
			using (IDisposable nodeBlock = rd.AutoReadNode(nodeName))
			{
				// AutoReadNode never returns null, so this check never fires; a missing node leads
				// to ReadInt looking for "x" on the parent, where it throws.
				if (nodeBlock == null)
					return Point.Empty;

				int x = ReadInt(rd, "x");
				int y = ReadInt(rd, "y");

				return new Point(x, y);
			}
		}
		#endregion

		#region System.Drawing.Size marshaling

		/// <summary>
		/// Writes the specified size value to the
		/// specified EasyXmlWriter object.
		/// </summary>
		/// <param name="wr"></param>
		/// <param name="nodeName"></param>
		/// <param name="val"></param>
		public static void WriteSize(EasyXmlWriter wr, string nodeName, Size val)
		{
			Param.NotNull(wr);
			Param.NotEmpty(nodeName);

			using (wr.AutoWriteNode(nodeName))
			{
				WriteInt(wr, "width", val.Width);
				WriteInt(wr, "height", val.Height);
			}
		}

		/// <summary>
		/// Reads the specified size value from the specified
		/// EasyXmlReader object.
		/// </summary>
		/// <param name="rd"></param>
		/// <param name="nodeName"></param>
		/// <returns></returns>
		public static Size ReadSize(EasyXmlReader rd, string nodeName)
		{
			Param.NotNull(rd);
			Param.NotEmpty(nodeName);
			
			using (IDisposable nodeBlock = rd.AutoReadNode(nodeName))
			{
				if (nodeBlock == null)
					return Size.Empty;

				int width = ReadInt(rd, "width");
				int height = ReadInt(rd, "height");

				return new Size(width, height);
			}
		}
		#endregion

		#region System.Drawing.Rectangle marshaling
		
		/// <summary>
		/// Writes the specified rectangle value to the
		/// specified EasyXmlWriter object.
		/// </summary>
		/// <param name="wr"></param>
		/// <param name="nodeName"></param>
		/// <param name="val"></param>
		public static void WriteRectangle(EasyXmlWriter wr, string nodeName, Rectangle val)
		{
			Param.NotNull(wr);
			Param.NotEmpty(nodeName);

			using (wr.AutoWriteNode(nodeName))
			{
				WriteInt(wr, "x", val.X);
				WriteInt(wr, "y", val.Y);
				WriteInt(wr, "width", val.Width);
				WriteInt(wr, "height", val.Height);
			}
		}

		/// <summary>
		/// Reads the specified rectangle value from the specified
		/// EasyXmlReader object.
		/// </summary>
		/// <param name="rd"></param>
		/// <param name="nodeName"></param>
		/// <returns></returns>
		public static Rectangle ReadRectangle(EasyXmlReader rd, string nodeName)
		{
			Param.NotNull(rd);
			Param.NotEmpty(nodeName);
			
			using (IDisposable nodeBlock = rd.AutoReadNode(nodeName))
			{
				if (nodeBlock == null)
					return Rectangle.Empty;

				int x = ReadInt(rd, "x");
				int y = ReadInt(rd, "y");
				int width = ReadInt(rd, "width");
				int height = ReadInt(rd, "height");

				return new Rectangle(x, y, width, height);
			}
		}
		#endregion

		#region System.Drawing.Color marshaling
		
		/// <summary>
		/// Writes the specified color value to the
		/// specified EasyXmlWriter object.
		/// </summary>
		/// <param name="wr"></param>
		/// <param name="nodeName"></param>
		/// <param name="val"></param>
		public static void WriteColor(EasyXmlWriter wr, string nodeName, Color val)
		{
			Param.NotNull(wr);
			Param.NotEmpty(nodeName);

			// ToArgb loses the colour's name, so a named colour reads back as the equivalent plain
			// ARGB colour.
			WriteHexInt(wr, nodeName, val.ToArgb());
		}

		/// <summary>
		/// Reads the specified color value from the specified
		/// EasyXmlReader object.
		/// </summary>
		/// <param name="rd"></param>
		/// <param name="nodeName"></param>
		/// <returns></returns>
		public static Color ReadColor(EasyXmlReader rd, string nodeName)
		{
			Param.NotNull(rd);
			Param.NotEmpty(nodeName);

			int colorVal = ReadHexInt(rd, nodeName);
			Color val = Color.FromArgb(colorVal);

			return val;
		}
		#endregion

		#region System.Enum marshaling
		
		/// <summary>
		/// Writes the specified enum value to the
		/// specified EasyXmlWriter object.
		/// </summary>
		/// <param name="wr"></param>
		/// <param name="nodeName"></param>
		/// <param name="enumVal"></param>
		public static void WriteEnum(EasyXmlWriter wr, string nodeName, Enum enumVal)
		{
			Param.NotNull(wr);
			Param.NotEmpty(nodeName);

			// Flags values are written as comma-separated names, for example "Bold, Italic", which
			// Enum.Parse accepts again.
			string val = enumVal.ToString(CultureInfo.InvariantCulture);
			WriteString(wr, nodeName, val);
		}

		/// <summary>
		/// Reads the specified enum value from the specified
		/// EasyXmlReader object.
		/// </summary>
		/// <param name="rd"></param>
		/// <param name="nodeName"></param>
		/// <param name="enumType"></param>
		public static Enum ReadEnum(EasyXmlReader rd, string nodeName, Type enumType)
		{
			Param.NotNull(rd);
			Param.NotEmpty(nodeName);

			string str = ReadString(rd, nodeName);
			// Enum.Parse is case-sensitive and throws on names it does not know, and on the null
			// that ReadString returns for an empty node.
			Enum val = (Enum)Enum.Parse(enumType, str);

			return val;
		}
		#endregion

		#region System.Drawing.FontStyle marshaling
		
		/// <summary>
		/// Writes the specified font style value to the
		/// specified EasyXmlWriter object.
		/// </summary>
		/// <param name="wr"></param>
		/// <param name="nodeName"></param>
		/// <param name="fontStyle"></param>
		public static void WriteFontStyle(EasyXmlWriter wr,
			string nodeName, FontStyle fontStyle)
		{
			Param.NotNull(wr);
			Param.NotEmpty(nodeName);

			WriteEnum(wr, nodeName, fontStyle);
		}

		/// <summary>
		/// Reads the specified font style value from the specified
		/// EasyXmlReader object.
		/// </summary>
		/// <param name="rd"></param>
		/// <param name="nodeName"></param>
		/// <returns></returns>
		public static FontStyle ReadFontStyle(EasyXmlReader rd, string nodeName)
		{
			Param.NotNull(rd);
			Param.NotEmpty(nodeName);
			
			return (FontStyle)ReadEnum(rd, nodeName, typeof(FontStyle));
		}
		#endregion

		#region System.Drawing.Font marshaling
		
		/// <summary>
		/// Writes the specified font value to the
		/// specified EasyXmlWriter object.
		/// </summary>
		/// <param name="wr"></param>
		/// <param name="nodeName"></param>
		/// <param name="val"></param>
		public static void WriteFont(EasyXmlWriter wr, string nodeName, Font val)
		{
			Param.NotNull(wr);
			Param.NotEmpty(nodeName);
			
			string faceName = val.Name;
			// The size is stored in points and read back with GraphicsUnit.Point, so fonts made in
			// other units keep their size but not their unit.
			float pointSize = val.SizeInPoints;
			FontStyle fontStyle = val.Style;

			using (wr.AutoWriteNode(nodeName))
			{
				WriteString(wr, "faceName", faceName);
				WriteFloat(wr, "sizeInPoints", pointSize);
				WriteFontStyle(wr, "style", fontStyle);
			}
		}

		/// <summary>
		/// Reads the specified font value from the specified
		/// EasyXmlReader object.
		/// </summary>
		/// <param name="rd"></param>
		/// <param name="nodeName"></param>
		/// <returns></returns>
		public static Font ReadFont(EasyXmlReader rd, string nodeName)
		{
			Param.NotNull(rd);
			Param.NotEmpty(nodeName);

			using (IDisposable block = rd.AutoReadNode(nodeName))
			{
				// Nothing checks whether the node was entered, so a missing font node makes these
				// reads run on the parent.
				string faceName = ReadString(rd, "faceName");
				float pointSize = ReadFloat(rd, "sizeInPoints");
				FontStyle fontStyle = ReadFontStyle(rd, "style");

				Font val = new Font(faceName, pointSize, fontStyle,
					GraphicsUnit.Point);

				return val;
			}
		}
		#endregion		
	}
}
