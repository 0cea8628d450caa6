/*
 * Describes where external data starts: a file path, an optional worksheet name and an optional
 * column separator, where '\0' means no separator. It can be saved and loaded in two ways.
 * Read/Write go through an EasyXmlReader/EasyXmlWriter, and AsXml/Parse go through a NamedValues
 * XML string. It also reports the file's upper-cased extension, whether the link is an Excel
 * worksheet link, and whether the file and the sheet can be found.
 */
using System;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using System.IO;
using System.Globalization;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// An ExtDataLink points to a data start in a file (and a worksheet name in case the
	/// file is for example an Excel file)
	/// </summary>
	public partial class ExtDataLink : IEasyXmlTarget
	{
		/// <summary>
		/// Default blank constructor
		/// </summary>
		public ExtDataLink()
		{
			FilePath = null;
			SheetName = null;
			Separator = '\0';
		}

		public ExtDataLink(EasyXmlReader rd)
		{
			Read(rd);
		}

		public void Read(EasyXmlReader rd)
		{
			FilePath = rd.SafeReadNode("FilePath", null);
			SheetName = rd.SafeReadNode("SheetName", null);
			var strSeparator = rd.SafeReadNode("Separator", "");
			// A missing Separator node gives "", which decodeChar turns into '\0'. This mirrors
			// Write, which leaves the node out when the separator is '\0'.
			Separator = decodeChar(strSeparator);
		}

		public void Write(EasyXmlWriter wr)
		{
			wr.AddNode("FilePath", FilePath);
			wr.AddNodeIfNotEmpty("SheetName", SheetName);
			if (Separator != '\0') wr.AddNode("Separator", encodeChar(Separator));
		}

		/// <summary>
		/// Writes the character's code as at least three digits, so tab (9) becomes "009" and ','
		/// (44) becomes "044". This keeps whitespace separators from being lost in the XML text.
		/// </summary>
		private string encodeChar(char ch)
		{
			int ich = ch;
			return ich.ToString(CultureInfo.InvariantCulture).PadLeft(3, '0');
		}

		/// <summary>
		/// A three-character string that starts with a digit is read as a numeric code, so "009"
		/// gives tab. Any other non-empty string gives its first character, so ";" gives ';'.
		/// </summary>
		private char decodeChar(string chString)
		{
			// numeric code
			if (chString != null && chString.Length == 3 && Char.IsDigit(chString, 0))
				return (char)int.Parse(chString, CultureInfo.InvariantCulture);

			// normal text
			if (chString == null || chString.Length == 0)
				return '\0';
			else
				return chString[0];
		}

		public string Description
		{
			get
			{
				return (IsExcelWorksheetLink ? SheetName + "@" : "") + FilePath;
			}
		}

		public override string ToString()
		{
			return this.AsXml;
		}

		public string AsXml
		{
			get
			{
				NamedValues nv = new NamedValues("ExtDataLink");
				nv.Add("FilePath", FilePath);
				nv.AddIfNotNull("SheetName", SheetName);
				// This path stores the separator through NamedValues as a char, not the
				// three-digit code that Write uses. Parse reads it back with '\0' as the default.
				if (Separator != '\0') nv.Add("Separator", Separator);
				return nv.AsXml;
			}
		}

		public static string[] ToXmlArray(ExtDataLink[] links)
		{
			if (links == null) return null;
			var xs = new string[links.Length];
			for (int i = 0; i < xs.Length; i++)
				xs[i] = links[i].AsXml;
			return xs;
		}

		public static ExtDataLink Parse(string xml)
		{
			ExtDataLink x = new ExtDataLink();
			NamedValues nv = NamedValues.CreateFrom(xml);
			x.FilePath = nv.SafeGetString("FilePath", null);
			x.SheetName = nv.SafeGetString("SheetName", null);
			x.Separator = (char)nv.SafeGet("Separator", '\0');
			return x;
		}

		public static ExtDataLink[] ParseArray(string[] xmls)
		{
			if (xmls == null) return null;
			var xs = new ExtDataLink[xmls.Length];
			for (int i = 0; i < xs.Length; i++)
				xs[i] = Parse(xmls[i]);
			return xs;
		}

		public string FileExtension
		{
			get
			{
				// Upper-casing with the invariant culture lets ".xlsx" and ".XLSX" compare the
				// same in IsExcelWorksheetLink.
				return Path.GetExtension(FilePath).ToUpper(CultureInfo.InvariantCulture);
			}
		}

		public bool IsExcelWorksheetLink
		{
			get
			{
				// A sheet name on a .csv or .txt path does not make this an Excel link; the
				// extension must also be .XLS or .XLSX.
				return SheetName != null && (FileExtension == ".XLS" || FileExtension == ".XLSX");
			}
		}

		public bool FileExists
		{
			get { return File.Exists(FilePath); }
		}

		public bool LinkSourceExists
		{
			get
			{
				if (FileExists == false) return false;
				if (IsExcelWorksheetLink)
				{
					// Opens the worksheet with loadData false, so it only checks whether the named
					// sheet is present.
					var wb = new ExcelWorksheet(FilePath, SheetName, false);
					return wb.SourceExists;
				}
				else
				{
					return true;
				}
			}
		}
	}
}
