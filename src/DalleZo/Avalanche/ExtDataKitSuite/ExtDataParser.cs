/*
 * Turns the external file or Excel sheet named by an ExtDataSymbol into a collection of typed
 * records. Parse resolves the date parser, the price parser and the aggregation kind from the
 * symbol's parsing options, then checks that the source exists. It then walks the reader's rows:
 * comment rows are skipped, and a leading row whose first non-empty cell starts with a letter
 * renames the columns. Every other row becomes a record whose cells are converted according to
 * their column type. Any conversion failure surfaces as an exception, so one bad cell aborts the
 * whole parse.
 */
using System;
using System.Globalization;

using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Parses an external data link, according to a collection of parsing options, returning a collection of records.
	/// </summary>
	public class ExtDataParser
	{
		public static ExtDataRecordCollection Parse(ExtDataSymbol sym)
		{
			ExtDataLink link = sym.Link;
			ExtDataParsingOptions opt = sym.Options;

			ExtDataColumnSet cols = new ExtDataColumnSet(opt.ColumnNames);

			DateParser dateParser = DateParser.Find(opt.DateFormat);

			if (dateParser == null)
				throw new FormatException("Date format not recognized");

			SimplifiedPriceParser priceParser = SimplifiedPriceParser.FindParsing(opt.PriceFormat);

			if (priceParser == null)
				throw new FormatException("Price format not recognized");

			if (!link.FileExists)
				throw new System.IO.IOException("File not found: " + link.FilePath);

			if (link.IsExcelWorksheetLink && !link.LinkSourceExists)
				throw new System.IO.IOException("Excel Worksheet not found: " + link.SheetName);

			// parse file links and excel links
			IExtDataReader reader = ExtDataReaderFactory.GetReader(link, true);

			bool hasColumnNamesHeader = false;
			bool hasData = false;

			// A missing or unknown aggregation name falls back to DailyOrGreater.
			ExtDataAggregationType aggType = ExtDataAggregationType.Find(opt.AggregationType, ExtDataAggregationType.DailyOrGreater);
			ExtDataRecordCollection recCol = new ExtDataRecordCollection(aggType.IsTick, aggType.IsIntraday, aggType.IsDailyOrGreater);

			if (reader.Rows != null)
			{
				foreach (var row in reader.Rows)
				{
					if (isLineCommentRow(row))
						continue;
					else if (!hasColumnNamesHeader && !hasData && isColumnNamesRow(row))
					{
						cols.SetNames(row.ReadAsStringArray());
						hasColumnNamesHeader = true;
					}
					else
					{
						IExtDataRecord record = CreateRecordFor(aggType);
						foreach (var item in row.Cells)
						{
							// Cells map to column metadata by position, and columns marked empty
							// are ignored.
							ExtDataColumn meta = cols[item.ColIndex];
							if (meta.IsEmpty)
								continue;

							// A column that matches none of the typed cases is stored as null.
							object value = null;
							if (meta.IsDouble)
								value = priceParser.Parse(item.ToString()).AsDouble;
							else if (meta.IsDate)
								value = dateParser.Parse(item.ToString());
							else if (meta.IsTime)
								value = TimeParser.Parse(item.ToString());
							else if (meta.IsInt)
								value = parseInt(item.ToString());
							else if (meta.IsLong)
								value = parseLong(item.ToString());
							record.SetValue(meta, value);
						}
						// Missing fields are invented before validation, so CheckDataValidity sees
						// the completed record.
						record.InventMissingFields();
						record.CheckDataValidity();
						recCol.Add(record);
						hasData = true;
					}
				}
			}

			return recCol;
		}

		/// <summary>
		/// Unknown display names end up with dec_2's format definition.
		/// </summary>
		public static FormatDefinition GetFormatDefFor(string priceFormat)
		{
			SimplifiedPriceParser p = SimplifiedPriceParser.FindDisplay(priceFormat);
			if (p == null)
				p = SimplifiedPriceParser.dec_2;
			return p.FormatDef;
		}

		private static IExtDataRecord CreateRecordFor(ExtDataAggregationType aggType)
		{
			if (aggType.IsTick)
				return new ExtDataRecord_Tick();
			else if (aggType.IsIntraday)
				return new ExtDataRecord_Intraday();
			else
				return new ExtDataRecord_DWM();
		}

		/// <summary>Does the first cell of this row start with the line comment token ?</summary>
		private static bool isLineCommentRow(ExtDataRow row)
		{
			string firstChar = row.Cells[0].ToString();

			if (firstChar.StartsWith("//"))
				return true;
			else
				return false;
		}

		/// <summary>Heuristic test: does the first field of this row contain letters ?</summary>
		private static bool isColumnNamesRow(ExtDataRow row)
		{
			foreach (var item in row.Cells)
				if (item.ToString().Length != 0)
					return char.IsLetter(item.ToString()[0]);
			return false;
		}

		/// <summary>
		/// Empty input, or "NULL" in any letter case, gives int.MinValue. Other text is read as an
		/// invariant-culture double and rounded with Math.Round's default half-to-even rule, so
		/// "12.5" gives 12 and "13.5" gives 14. Unparseable text throws FormatException wrapping
		/// the cause.
		/// </summary>
		private static int parseInt(string strValue)
		{
			try
			{
				if (strValue == null || strValue.Length == 0)
					return int.MinValue;
				double d = double.Parse(strValue, CultureInfo.InvariantCulture);
				int r = (int)Math.Round(d, 0);
				return r;
			}
			catch (Exception e)
			{
				if (strValue.ToUpper(CultureInfo.InvariantCulture) == "NULL")
					return int.MinValue;
				else
					throw new FormatException("Integer field format is not recognized", e);
			}
		}

		/// <summary>
		/// Follows the same rules as parseInt, returning long.MinValue for empty input or "NULL".
		/// </summary>
		private static long parseLong(string strValue)
		{
			try
			{
				if (strValue == null || strValue.Length == 0)
					return long.MinValue;
				double d = double.Parse(strValue, CultureInfo.InvariantCulture);
				long r = (long)Math.Round(d, 0);
				return r;
			}
			catch (Exception e)
			{
				if (strValue.ToUpper(CultureInfo.InvariantCulture) == "NULL")
					return long.MinValue;
				else
					throw new FormatException("Integer field format is not recognized", e);
			}
		}
	}
}
