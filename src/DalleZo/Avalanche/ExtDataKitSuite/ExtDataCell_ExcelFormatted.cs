using System;
using System.Globalization;
using System.Text;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// A numeric Excel cell kept with its number format, so that dates and times read as text the
	/// way the sheet shows them and every other number reads as a plain decimal.
	/// </summary>
	public class ExtDataCell_ExcelFormatted : ExtDataCellBase
	{
		public ExtDataCell_ExcelFormatted(int rowIndex, ushort colIndex, double value, int formatId, string format, DateTime baseDate)
			: base(rowIndex, colIndex)
		{
			myValue = value;
			myFormatId = formatId;
			myFormat = format;
			myBaseDate = baseDate;
		}

		/// <summary>
		/// Dates give the short date text of the day (the time part is dropped), times give
		/// HH:mm:ss, other numbers are rounded to 6 decimals with at least one decimal ("3.0").
		/// </summary>
		public override string ToString()
		{
			if (double.IsNaN(myValue))
			{
				return "";
			}
			switch (GetFormatKind(myFormatId, myFormat))
			{
				case FormatKind.Date:
					return myBaseDate.AddDays(Math.Floor(myValue)).ToShortDateString();
				case FormatKind.Time:
					TimeSpan t = TimeSpan.FromSeconds(Math.Round((myValue - Math.Floor(myValue)) * 24 * 60 * 60));
					return t.Hours.ToString("00") + ":" + t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00");
				default:
					string val = Math.Round(myValue, 6).ToString(CultureInfo.InvariantCulture);
					if (val.IndexOf('.') == -1 && val.IndexOf('E') == -1)
					{
						val += ".0";
					}
					return val;
			}
		}

		public override object ObjValue { get { return myValue; } }
		internal enum FormatKind
		{
			Number,
			Date,
			Time
		}

		/// <summary>
		/// Built-in formats 14-17, 22, 27-36 and 50-58 are dates, 18-21 and 45-47 times. A custom
		/// format is a date when, outside quoted text and brackets, it has a year or day part, and
		/// a time when it has an hour or second part.
		/// </summary>
		internal static FormatKind GetFormatKind(int formatId, string format)
		{
			if ((formatId >= 14 && formatId <= 17) || formatId == 22 || (formatId >= 27 && formatId <= 36) || (formatId >= 50 && formatId <= 58))
			{
				return FormatKind.Date;
			}
			if ((formatId >= 18 && formatId <= 21) || (formatId >= 45 && formatId <= 47))
			{
				return FormatKind.Time;
			}
			if (formatId < 164 || format == null)
			{
				return FormatKind.Number;
			}

			StringBuilder plain = new StringBuilder();
			bool inQuote = false;
			bool inBracket = false;
			for (int i = 0; i < format.Length; i++)
			{
				char c = format[i];
				if (inQuote)
				{
					inQuote = c != '"';
				}
				else if (inBracket)
				{
					// [h], [mm] and [ss] are elapsed times; colours and conditions are skipped.
					if (c == ']')
						inBracket = false;
					else if ("hHsS".IndexOf(c) >= 0)
						plain.Append(char.ToLowerInvariant(c));
				}
				else if (c == '"')
					inQuote = true;
				else if (c == '[')
					inBracket = true;
				else if (c == '\\' || c == '_' || c == '*')
					i++;
				else if (c == ';')
					break;
				else
					plain.Append(char.ToLowerInvariant(c));
			}
			string s = plain.ToString();
			if (s.IndexOf('y') >= 0 || s.IndexOf('d') >= 0)
			{
				return FormatKind.Date;
			}
			if (s.IndexOf('h') >= 0 || s.IndexOf('s') >= 0)
			{
				return FormatKind.Time;
			}
			return FormatKind.Number;
		}

		private double myValue;
		private int myFormatId;
		private string myFormat;
		private DateTime myBaseDate;
	}
}
