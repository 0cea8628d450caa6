/*
 * Reads a binary Excel (BIFF) workbook. The constructor opens the file, reads the
 * compound-document header and root directory, and finds the workbook stream. It then parses that
 * stream's globals section once into myWorkbookGlobals. Each later worksheet read seeks the same
 * BIFF stream to the sheet's data offset and walks its row blocks through the INDEX and DBCELL
 * records. Cell records become ExtDataRow arrays through ExtDataRowArrayBuilder, and numeric cells
 * carry the number format of their XF index and the workbook base date. Every public read relies
 * on the fields set by the constructor, and these are null after Dispose or Close.
 */
using System;
using System.IO;
using System.Collections;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExcelFileReader : IDisposable
	{
		private string myFilePath;

		private FileStream myFileStream;
		private XlsHeader myHeader;
		private XlsRootDirectory myRootDirectory;
		private XlsDirectoryEntry myWorkbookEntry;
		private XlsBiffStream myBiffStream;

		private XlsWorkbookGlobals myWorkbookGlobals;


		public ExcelFileReader(string excelFilePath)
		{
			myFilePath = excelFilePath;
			
			// FileShare.ReadWrite lets the file open even while another process has it open for
			// writing. The stream stays open for the reader's lifetime because worksheet reads go
			// back to it.
			myFileStream = File.Open(myFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			myHeader = XlsHeader.ReadHeader(myFileStream);

			myRootDirectory = new XlsRootDirectory(myHeader);
			// The stream is looked up under "Workbook" first and then "Book". If neither exists, a
			// FileNotFoundException is thrown; an entry that is not a stream raises a
			// FormatException.
			myWorkbookEntry = myRootDirectory.FindEntry("Workbook");
			if (myWorkbookEntry == null)
			{
				myWorkbookEntry = myRootDirectory.FindEntry("Book");
			}
			if (myWorkbookEntry == null)
			{
				throw new FileNotFoundException("Workbook directory entry not found");
			}
			if (myWorkbookEntry.EntryType != STGTY.STGTY_STREAM)
			{
				throw new FormatException("Invalid workbook directory entry type");
			}

			myBiffStream = new XlsBiffStream(myHeader, myWorkbookEntry.StreamFirstSector);
			// The globals are parsed only here; every worksheet read reuses them and the same
			// myBiffStream.
			myWorkbookGlobals = ReadWorkbookGlobals(myBiffStream);
		}

		public void Dispose()
		{
			// Because of this null check, a second Dispose or Close does nothing harmful.
			if (myFileStream != null)
			{
				myFileStream.Close();
			}

			myFilePath = null;

			myFileStream = null;
		  myHeader = null;
			myRootDirectory = null;
			myWorkbookEntry = null;
			myBiffStream = null;
			myWorkbookGlobals = null;
		}


		/// <summary>
		/// Only the sheets ReadWorkbookGlobals kept (BOUNDSHEET records of worksheet type) appear
		/// here, in stream order.
		/// </summary>
		public string[] WorksheetNames
		{
			get
			{
				ArrayList names = new ArrayList();
				foreach (XlsBiffBoundSheet sheet in myWorkbookGlobals.Sheets)
				{
					names.Add(sheet.SheetName);
				}
				return (string[])names.ToArray(typeof(string));
			}
		}

		public ExtDataRow[] ReadWorksheetRows(string worksheetName)
		{
			ExtDataRow[] rows = null;

			for (int i = 0; i < myWorkbookGlobals.Sheets.Count; i++)
			{
				XlsBiffBoundSheet sheet = (XlsBiffBoundSheet)myWorkbookGlobals.Sheets[i];
				// Matching is exact and case-sensitive, and the first match wins. The result is
				// null if no sheet matches or if the private overload returns null for that sheet.
				if (sheet.SheetName == worksheetName)
				{
					XlsWorksheet worksheet = new XlsWorksheet(i, sheet);
					rows = ReadWorksheetRows(worksheet, myWorkbookGlobals, myBiffStream);
					break;
				}
			}

			return rows;
		}

		/// <summary>
		/// The first rowCount rows of the worksheet as a table of texts, one column per sheet
		/// column; throws when the workbook has no such worksheet.
		/// </summary>
		public System.Data.DataTable GetWorksheetDataTable(string worksheetName, int rowCount)
		{
			ExtDataRow[] rows = ReadWorksheetRows(worksheetName);
			if (rows == null)
			{
				throw new ArgumentException("Worksheet not found: " + worksheetName);
			}
			System.Data.DataTable table = new System.Data.DataTable(worksheetName);
			// The table widens to the longest row seen so far, so shorter rows fill only the
			// leading columns. A rowCount of zero or less yields a table with no rows or columns.
			for (int i = 0; i < rows.Length && i < rowCount; i++)
			{
				string[] values = rows[i].ReadAsStringArray();
				while (table.Columns.Count < values.Length)
				{
					table.Columns.Add();
				}
				table.Rows.Add(values);
			}
			return table;
		}

		public void Close()
		{
			Dispose();
		}

		public ExcelWorksheet ReadWorksheet(string worksheetName)
		{
			ExtDataRow[] rows = ReadWorksheetRows(worksheetName);
			if (rows == null)
			{
				// An unknown name gives null here, whereas GetWorksheetDataTable throws.
				return null;
			}

			return new ExcelWorksheet(myFilePath, worksheetName, rows);
		}

		public ExcelWorksheet[] ReadAllWorksheets()
		{
			ArrayList sheets = new ArrayList();

			for (int i = 0; i < myWorkbookGlobals.Sheets.Count; i++)
			{
				XlsBiffBoundSheet sheet = (XlsBiffBoundSheet)myWorkbookGlobals.Sheets[i];
				XlsWorksheet worksheet = new XlsWorksheet(i, sheet);
				ExtDataRow[] rows = ReadWorksheetRows(worksheet, myWorkbookGlobals, myBiffStream);
				// Sheets whose rows come back null are skipped, so this array can be shorter than
				// WorksheetNames.
				if (rows != null)
				{
					ExcelWorksheet excelWorksheet = new ExcelWorksheet(myFilePath, worksheet.Name, rows);
					sheets.Add(excelWorksheet);
				}
			}

			return (ExcelWorksheet[])sheets.ToArray(typeof(ExcelWorksheet));
		}

		public ExcelWorkbook ReadWorkbook()
		{
		  ExcelWorksheet[] worksheets = ReadAllWorksheets();
			if (worksheets == null)
			{
				return null;
			}

		  return new ExcelWorkbook(myFilePath, worksheets);
		}



		/// <summary>
		/// The first record must be a workbook-globals BOF, otherwise an IOException is thrown.
		/// Records are then read until EOF or until the stream runs out.
		/// </summary>
		private XlsWorkbookGlobals ReadWorkbookGlobals(XlsBiffStream biffStream)
		{
			XlsWorkbookGlobals globals = new XlsWorkbookGlobals();

			biffStream.Seek(0, SeekOrigin.Begin);
			XlsBiffRecord record = biffStream.Read();
			XlsBiffBOF bof = record as XlsBiffBOF;
			if ((bof == null) || (bof.Type != BIFFTYPE.WorkbookGlobals))
			{
				throw new IOException("Stream has invalid data");
			}

			ushort version = bof.Version;

			// Each sheet keeps the encoding in force when its BOUNDSHEET record is read. It starts
			// as UTF-16 and is replaced only by a CODEPAGE record, so only sheets listed after
			// CODEPAGE get the code page encoding.
			System.Text.Encoding encoding = System.Text.Encoding.Unicode;
			// A BOF version of 0x600 or more sets IsV8, which is copied onto each sheet and later
			// onto its INDEX and DIMENSIONS records.
			globals.IsV8 = (version >= 0x600);

			// CONTINUE records are appended to the SST only between the SST and EXTSST records;
			// CONTINUE records anywhere else are ignored.
			bool wantSST = false;
			while ((record = biffStream.Read()) != null)
			{
				switch (record.ID)
				{
				case BIFFRECORDTYPE.INTERFACEHDR:
					globals.InterfaceHdr = (XlsBiffInterfaceHdr)record;
					break;

				case BIFFRECORDTYPE.BOUNDSHEET:
				{
					XlsBiffBoundSheet sheet = (XlsBiffBoundSheet)record;
					// Non-worksheet sheets are dropped, so positions in Sheets can differ from the
					// sheet order in the file.
					if (sheet.Type != XlsBiffBoundSheet.SheetType.Worksheet)
					{
						break;
					}
					sheet.IsV8 = globals.IsV8;
					sheet.UseEncoding = encoding;
					globals.Sheets.Add(sheet);
					break;
				}
				
				case BIFFRECORDTYPE.MMS:
					globals.MMS = record;
					break;

				case BIFFRECORDTYPE.COUNTRY:
					globals.Country = record;
					break;

				case BIFFRECORDTYPE.RECORD1904:
					globals.Record1904 = record;
					record.ReadInt16(0);
					break;

				case BIFFRECORDTYPE.CODEPAGE:
					globals.CodePage = (XlsBiffSimpleValueRecord)record;
					encoding = System.Text.Encoding.GetEncoding(globals.CodePage.Value);
					break;

				case BIFFRECORDTYPE.FONT:
				case BIFFRECORDTYPE.FONT_V34:
					globals.Fonts.Add(record);
					break;

				case BIFFRECORDTYPE.FORMAT:
				case BIFFRECORDTYPE.FORMAT_V23:
					globals.Formats.Add(record);
					break;

				case BIFFRECORDTYPE.XF:
				case BIFFRECORDTYPE.XF_V2:
				case BIFFRECORDTYPE.XF_V3:
				case BIFFRECORDTYPE.XF_V4:
					globals.ExtendedFormats.Add(record);
					break;

				case BIFFRECORDTYPE.SST:
					globals.SST = (XlsBiffSST)record;
					wantSST = true;
					break;

				case BIFFRECORDTYPE.CONTINUE:
					if (wantSST)
					{
						XlsBiffContinue cont = (XlsBiffContinue)record;
						globals.SST.Append(cont);
					}
					break;

				case BIFFRECORDTYPE.EXTSST:
					globals.ExtSST = record;
					wantSST = false;
					break;

				case BIFFRECORDTYPE.EOF:
					// Strings are decoded only at EOF, after all CONTINUE pieces are appended. If
					// the stream ends without EOF, ReadStrings is never called.
					if (globals.SST != null)
					{
						globals.SST.ReadStrings();
					}
					return globals;
				}
			}

			return globals;
		}

		private ExtDataRow[] ReadWorksheetRows(XlsWorksheet sheet, XlsWorkbookGlobals globals, XlsBiffStream biffStream)
		{
			// The sheet must start with a worksheet BOF followed directly by INDEX, otherwise the
			// method returns null.
			biffStream.Seek((int)sheet.DataOffset, SeekOrigin.Begin);

			XlsBiffBOF bof = biffStream.Read() as XlsBiffBOF;
			if ((bof == null) || (bof.Type != BIFFTYPE.Worksheet))
			{
				return null;
			}

			XlsBiffIndex index = biffStream.Read() as XlsBiffIndex;
			if (index == null)
			{
				return null;
			}
			index.IsV8 = sheet.IsV8;

			ExtDataRowArrayBuilder builder = new ExtDataRowArrayBuilder();
		
			XlsBiffRecord record;
			XlsBiffDimensions dim = null;
			// Scans forward for DIMENSIONS, stopping at the first ROW record or at stream end. If
			// a ROW comes first, dim stays null.
			do
			{
				record = biffStream.Read();
				if (record == null)
				{
					break;
				}
				if (record.ID == BIFFRECORDTYPE.DIMENSIONS)
				{
					dim = record as XlsBiffDimensions;
					break;
				}
			} while (record.ID != BIFFRECORDTYPE.ROW);

			if (dim != null)
			{
				dim.IsV8 = sheet.IsV8;
				sheet.Dimensions = dim;
			}

			int firstExistingRow = index.FirstExistingRow;
			int lastExistingRow = index.LastExistingRow;
			// For example, first 0 and last 1 continue, while equal values return null.
			if (lastExistingRow <= firstExistingRow)
			{
				return null;
			}

			uint[] dbCellAddresses = index.DbCellAddresses;
			for (int i = 0; i < dbCellAddresses.Length; i++)
			{
				// Addresses from INDEX that do not hold a DBCELL are skipped.
				XlsBiffDbCell dbCell = biffStream.ReadAt((int)dbCellAddresses[i]) as XlsBiffDbCell;
				if (dbCell == null)
				{
					continue;
				}

				XlsBiffRow row = null;
				int nextRowAddress = dbCell.RowAddress;
				// Skips the run of consecutive ROW records that starts at the block's row address,
				// adding each record's size. nextRowAddress then points at the first cell record
				// after them. The size check stops a zero-size record from looping forever.
				do
				{
					row = biffStream.ReadAt(nextRowAddress) as XlsBiffRow;
					if ((row == null) || (row.Size <= 0))
					{
						break;
					}
					nextRowAddress += row.Size;
				} while (row != null);

				// Cell records are read one after another until the next DBCELL, an EOF, or an
				// unreadable or zero-size record.
				while (true)
				{
					XlsBiffRecord cell = biffStream.ReadAt(nextRowAddress);
					if ((cell == null) || (cell.Size <= 0))
					{
						break;
					}
					nextRowAddress += cell.Size;

					if ((cell is XlsBiffDbCell) || (cell is XlsBiffEOF))
					{
						break;
					}

					// Every cell type is handled through XlsBiffBlankCell and chosen by ID. IDs
					// not listed below add no cell.
					XlsBiffBlankCell blankCell = cell as XlsBiffBlankCell;
					if (blankCell != null)
					{
						switch (blankCell.ID)
						{
						case BIFFRECORDTYPE.INTEGER:
						case BIFFRECORDTYPE.INTEGER_OLD:
							{
								ushort iXF = ((XlsBiffIntegerCell)blankCell).XFormat;
								uint iValue = ((XlsBiffIntegerCell)blankCell).Value;
								// Integer, number and RK cells go through GetFormattedCell so they
								// keep their format; text cells are stored as plain strings.
								builder.Add(GetFormattedCell(blankCell.RowIndex, blankCell.ColumnIndex, globals, iValue, iXF));
							}
							break;

						case BIFFRECORDTYPE.NUMBER:
						case BIFFRECORDTYPE.NUMBER_OLD:
							{
								ushort nXF = ((XlsBiffNumberCell)blankCell).XFormat;
								double nValue = ((XlsBiffNumberCell)blankCell).Value;
								builder.Add(GetFormattedCell(blankCell.RowIndex, blankCell.ColumnIndex, globals, nValue, nXF));
							}
							break;

						case BIFFRECORDTYPE.LABEL:
						case BIFFRECORDTYPE.LABEL_OLD:
						case BIFFRECORDTYPE.RSTRING:
							builder.Add(blankCell.RowIndex, blankCell.ColumnIndex, ((XlsBiffLabelCell)blankCell).Value);
							break;

						case BIFFRECORDTYPE.LABELSST:
							{
								// LABELSST cells hold only an index into the shared string table
								// parsed with the globals.
								string sVal = globals.SST.GetString(((XlsBiffLabelSSTCell)blankCell).SSTIndex);
								builder.Add(blankCell.RowIndex, blankCell.ColumnIndex, sVal);
							}
							break;

						case BIFFRECORDTYPE.RK:
							{
								ushort rkXF = ((XlsBiffRKCell)blankCell).XFormat;
								double rkValue = ((XlsBiffRKCell)blankCell).Value;
								builder.Add(GetFormattedCell(blankCell.RowIndex, blankCell.ColumnIndex, globals, rkValue, rkXF));
							}
							break;
						
						case BIFFRECORDTYPE.MULRK:
							// The column range is inclusive, so columns 2 to 4 give three cells,
							// each with its own XF and value.
							for (int j = blankCell.ColumnIndex; j <= ((XlsBiffMulRKCell)blankCell).LastColumnIndex; j++)
							{
								ushort dXF = ((XlsBiffMulRKCell)blankCell).GetXF((ushort)j);
								double dVal = ((XlsBiffMulRKCell)blankCell).GetValue((ushort)j);
								builder.Add(GetFormattedCell(blankCell.RowIndex, (ushort)j, globals, dVal, dXF));
							}
							break;
						
						case BIFFRECORDTYPE.FORMULA:
						case BIFFRECORDTYPE.FORMULA_OLD:
							{
								((XlsBiffFormulaCell)blankCell).UseEncoding = sheet.UseEncoding;

								// A null value adds no cell. A FORMULAERROR becomes "#" followed
								// by its enum name, a double is formatted like a number cell, and
								// any other result type adds nothing.
								object val = ((XlsBiffFormulaCell)blankCell).Value;
								ushort v_xf = ((XlsBiffFormulaCell)blankCell).XFormat;
								
								if (val == null)
								{
									break;
								}
								
								if (val is FORMULAERROR)
								{
									string errorVal = "#" + ((FORMULAERROR)val).ToString();
									builder.Add(blankCell.RowIndex, blankCell.ColumnIndex, errorVal);
								}
								else if (val is double)
								{
									ExtDataCell_ExcelFormatted numCell = GetFormattedCell(blankCell.RowIndex, blankCell.ColumnIndex, globals, (double)val, v_xf);
									builder.Add(numCell);
								}
							}
							break;
						}
					}

				}
			}

			return builder.GetRows();
		}


		/// <summary>
		/// Returns "" for NaN. Otherwise the value is rounded to 6 decimals in invariant culture,
		/// with ".0" appended when there is no point: 3 gives "3.0" and 2.1234567 gives "2.123457".
		/// </summary>
		private string FormatNumber(double x)
		{
			if (double.IsNaN(x))
			{
				return "";
			}

			double valRounded = Math.Round(x, 6);
			string val = valRounded.ToString(System.Globalization.CultureInfo.InvariantCulture);
			if (val.IndexOf('.') == -1)
			{
				val += ".0";
			}

			return val;
		}

		/// <summary>
		/// Rounds to whole days from BaseDate, so 1.6 gives the day two days after it. The result
		/// uses the current culture's short date form.
		/// </summary>
		private string FormatDate(double x)
		{
			if (double.IsNaN(x))
			{
				return "";
			}

			int days = (int)Math.Round(x);
			System.DateTime dt = myWorkbookGlobals.BaseDate.AddDays(days);

			return dt.ToShortDateString();
		}

		private string FormatCell(XlsWorkbookGlobals globals, double val, ushort xFormat)
		{
			// The XF index decides between date and number text; NaN gives "" either way.
			if (globals.IsDateFormat(xFormat))
			{
				return FormatDate(val);
			}
			return FormatNumber(val);
		}


		/// <summary>
		/// Looks up the format id and format string for the XF and stores the raw value with the
		/// base date, leaving display to the cell object.
		/// </summary>
		private ExtDataCell_ExcelFormatted GetFormattedCell(ushort rowIndex, ushort colIndex, XlsWorkbookGlobals globals, double val, ushort xFormat)
		{
			int nFormatId;
			string sFormat;
			globals.ExtractNumberFormatInfo(xFormat, out nFormatId, out sFormat);
			return new ExtDataCell_ExcelFormatted(rowIndex, colIndex, val, nFormatId, sFormat, globals.BaseDate);
		}
	}
}
