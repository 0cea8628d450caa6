/*
 * Turns files and folders into ExtDataLink lists and turns links into IExtDataReader objects. For
 * .XLS and .XLSX files it makes one link per worksheet, using ExcelFileReader or
 * ExcelFileReaderEx, and gives an empty array if reading fails. .TXT and .CSV files get a fixed
 * tab or comma separator. Other extensions get a separator found by
 * ExtDataReader_Text.DiscoverSeparator. GetReader later picks an ExcelWorksheet or a text reader
 * from the same link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExtDataReaderFactory
	{
		public static ExtDataLink[] GetDataLinksForFile(string filePath)
		{
			// A missing file gives an empty array rather than null, so the folder scan can
			// AddRange each result without checking.
			if (!File.Exists(filePath)) return new ExtDataLink[0];
			string ext = Path.GetExtension(filePath).ToUpper();
			if (ext == ".XLS")
			{
				try
				{
					ExcelFileReader rd = new ExcelFileReader(filePath);
					var worksheetNames = rd.WorksheetNames;
					ExtDataLink[] links = new ExtDataLink[worksheetNames.Length];
					for (int i = 0; i < links.Length; i++)
						links[i] = new ExtDataLink(filePath, worksheetNames[i]);
					return links;
				}
				catch
				{
					// Any exception while listing the sheets is swallowed, and the file adds no
					// links.
					return new ExtDataLink[0];
				}
			}
			else if (ext == ".XLSX")
			{
				try
				{
					ExcelFileReaderEx rd = new ExcelFileReaderEx(filePath);
					var worksheetNames = rd.WorksheetNames;
					ExtDataLink[] links = new ExtDataLink[worksheetNames.Length];
					for (int i = 0; i < links.Length; i++)
						links[i] = new ExtDataLink(filePath, worksheetNames[i]);
					return links;
				}
				catch
				{
					return new ExtDataLink[0];
				}
			}
			else if (ext == ".TXT")
			{
				// TXT is known to always use TAB as separator
				return new ExtDataLink[1] { new ExtDataLink(filePath, '\t') };
			}
			else if (ext == ".CSV")
			{
				// CSV is known to always use , as separator
				return new ExtDataLink[1] { new ExtDataLink(filePath, ',') };
			}
			else
			{
				// try to find the separator
				char separator = ExtDataReader_Text.DiscoverSeparator(filePath);
				// '\0' means no separator was found, so the file is skipped.
				if (separator == '\0') return new ExtDataLink[0];
				return new ExtDataLink[1] { new ExtDataLink(filePath, separator) };
			}
		}

		public static string[] GetDataLinkStringsForFile(string filePath)
		{
			var ls = GetDataLinksForFile(filePath);
			return ExtDataLink.ToXmlArray(ls);
		}

		public static ExtDataLink[] GetDataLinksForFolder(string folderPath)
		{
			ArrayList links = new ArrayList();

			// Only these three patterns are scanned. Each file goes through GetDataLinksForFile,
			// in the order .xls, then .csv, then .txt.
			var fs1 = Directory.GetFiles(folderPath, "*.xls");
			var fs2 = Directory.GetFiles(folderPath, "*.csv");
			var fs3 = Directory.GetFiles(folderPath, "*.txt");

			foreach (var f in fs1) links.AddRange(GetDataLinksForFile(f));
			foreach (var f in fs2) links.AddRange(GetDataLinksForFile(f));
			foreach (var f in fs3) links.AddRange(GetDataLinksForFile(f));

			// The untyped ArrayList is copied into a typed ExtDataLink array.
			return (ExtDataLink[])links.ToArray(typeof(ExtDataLink));
		}

		public static string[] GetDataLinkStringsForFolder(string folderPath)
		{
			var ls = GetDataLinksForFolder(folderPath);
			return ExtDataLink.ToXmlArray(ls);
		}

		public static IExtDataReader GetReader(ExtDataLink link, bool loadData)
		{
			// The choice follows IsExcelWorksheetLink. Excel links ignore Separator, and text
			// links ignore SheetName.
			if (link.IsExcelWorksheetLink)
			{
				return new ExcelWorksheet(link.FilePath, link.SheetName, loadData);
			}
			else
			{
				return new ExtDataReader_Text(link.FilePath, link.Separator, loadData);
			}
		}

		public static IExtDataReader[] GetReaders(ExtDataLink[] links, bool loadData)
		{
			// Makes one reader per link, in the same order as the links.
			var ret = new IExtDataReader[links.Length];
			for (int i = 0; i < ret.Length; i++)
				ret[i] = GetReader(links[i], loadData);
			return ret;
		}
	}
}
