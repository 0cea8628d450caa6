using System;
using System.IO;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// One worksheet of an Excel workbook read as rows of cells. .XLSX files are read through
	/// ExcelFileReaderEx, any other extension through the binary ExcelFileReader.
	/// </summary>
	public class ExcelWorksheet : IExtDataReader
	{
		public ExcelWorksheet(string filePath, string sheetName, bool load)
		{
			myFilePath = filePath;
			myName = sheetName;
			if (load)
			{
				Load();
			}
		}

		public ExcelWorksheet(string filePath, string sheetName, ExtDataRow[] rows)
		{
			myFilePath = filePath;
			myName = sheetName;
			setRows(rows);
		}

		/// <summary>
		/// True when the file opens as a workbook and holds a sheet of this name; any read error
		/// counts as missing.
		/// </summary>
		public bool SourceExists
		{
			get
			{
				if (!File.Exists(myFilePath))
				{
					return false;
				}
				try
				{
					return Array.IndexOf(readWorksheetNames(), myName) >= 0;
				}
				catch
				{
					return false;
				}
			}
		}

		public void Load()
		{
			if (isOpenXml)
			{
				using (ExcelFileReaderEx reader = new ExcelFileReaderEx(myFilePath))
				{
					setRows(reader.ReadWorksheetRows(myName));
				}
			}
			else
			{
				using (ExcelFileReader reader = new ExcelFileReader(myFilePath))
				{
					setRows(reader.ReadWorksheetRows(myName));
				}
			}
		}

		public string FilePath { get { return myFilePath; } }
		public string Name { get { return myName; } }

		public int MinRowIndex { get { return myMinRowIndex; } }
		public int MaxRowIndex { get { return myMaxRowIndex; } }
		public ushort MinColIndex { get { return myMinColIndex; } }
		public ushort MaxColIndex { get { return myMaxColIndex; } }

		public ExtDataRow[] Rows { get { return myRows; } }

		private bool isOpenXml
		{
			get { return Path.GetExtension(myFilePath).ToUpperInvariant() == ".XLSX"; }
		}

		private string[] readWorksheetNames()
		{
			if (isOpenXml)
			{
				using (ExcelFileReaderEx reader = new ExcelFileReaderEx(myFilePath))
				{
					return reader.WorksheetNames;
				}
			}
			using (ExcelFileReader reader = new ExcelFileReader(myFilePath))
			{
				return reader.WorksheetNames;
			}
		}

		/// <summary>
		/// Takes the row and column bounds from the rows; with no rows the minima stay above the
		/// maxima, as in ExtDataReader_Text.
		/// </summary>
		private void setRows(ExtDataRow[] rows)
		{
			myRows = rows;
			myMinRowIndex = int.MaxValue;
			myMaxRowIndex = 0;
			myMinColIndex = ushort.MaxValue;
			myMaxColIndex = 0;
			if (rows == null)
			{
				return;
			}
			foreach (ExtDataRow row in rows)
			{
				myMinRowIndex = Math.Min(myMinRowIndex, row.RowIndex);
				myMaxRowIndex = Math.Max(myMaxRowIndex, row.RowIndex);
				if (row.Cells.Length > 0)
				{
					myMinColIndex = (ushort)Math.Min(myMinColIndex, row.MinColIndex);
					myMaxColIndex = (ushort)Math.Max(myMaxColIndex, row.MaxColIndex);
				}
			}
		}

		private string myFilePath;
		private string myName;
		private ExtDataRow[] myRows;
		private int myMinRowIndex = int.MaxValue;
		private int myMaxRowIndex;
		private ushort myMinColIndex = ushort.MaxValue;
		private ushort myMaxColIndex;
	}
}
