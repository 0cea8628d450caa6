/*
 * Catalogues a fixed set of price formats. Each is a static instance coupling a name and
 * description with a price formatter and a FormatDefinition, both built from a decimal count and
 * primary and secondary fraction denominators. AllDisplay holds the plain decimal and fractional
 * formats for showing prices, AllParsing holds the formatted, classic and fractional ones for
 * reading them, and All is their union. FindDisplay and FindParsing resolve a stored name to an
 * instance, each with its own fallback. Parse converts text to a Price using the instance's
 * formatter and its forced display mode.
 */
using System;
using System.Collections;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Simplifies the selection of specific price formats to read/display prices.
	/// IMPORTANT: this class contains only a subset of the formats available in the Avalanche Framework, PriceParser class.
	/// </summary>
	public class SimplifiedPriceParser
	{
		#region LIST OF AVAILABLE FORMATS

		public static readonly SimplifiedPriceParser dec_0 = new SimplifiedPriceParser("Dec 0", "Decimal 0", 0, 1, 1);
		public static readonly SimplifiedPriceParser dec_1 = new SimplifiedPriceParser("Dec 1", "Decimal 1", 1, 1, 1);
		public static readonly SimplifiedPriceParser dec_2 = new SimplifiedPriceParser("Dec 2", "Decimal 2", 2, 1, 1);
		public static readonly SimplifiedPriceParser dec_3 = new SimplifiedPriceParser("Dec 3", "Decimal 3", 3, 1, 1);
		public static readonly SimplifiedPriceParser dec_4 = new SimplifiedPriceParser("Dec 4", "Decimal 4", 4, 1, 1);

		/// <summary>
		/// Parses in Formatted mode with no fixed decimals, and is also what FindParsing returns
		/// for unknown names.
		/// </summary>
		public static readonly SimplifiedPriceParser fmt_dec = new SimplifiedPriceParser("Formatted Dec", "Decimal 0", 0, 1, 1, true, false);

		/// <summary>
		/// The classic variants force Classic mode when parsing and otherwise match the Dec N
		/// formats.
		/// </summary>
		public static readonly SimplifiedPriceParser cls_dec_0 = new SimplifiedPriceParser("Classic Dec 0", "Decimal 0", 0, 1, 1, false, true);
		public static readonly SimplifiedPriceParser cls_dec_1 = new SimplifiedPriceParser("Classic Dec 1", "Decimal 1", 1, 1, 1, false, true);
		public static readonly SimplifiedPriceParser cls_dec_2 = new SimplifiedPriceParser("Classic Dec 2", "Decimal 2", 2, 1, 1, false, true);
		public static readonly SimplifiedPriceParser cls_dec_3 = new SimplifiedPriceParser("Classic Dec 3", "Decimal 3", 3, 1, 1, false, true);
		public static readonly SimplifiedPriceParser cls_dec_4 = new SimplifiedPriceParser("Classic Dec 4", "Decimal 4", 4, 1, 1, false, true);

		/// <summary>
		/// These are single-fraction formats: Prim is the denominator and Sec is 1, so the
		/// constructor picks PriceFormatter_OneFraction, for example PriceFormatter_OneFraction(8)
		/// for sf_8ths.
		/// </summary>
		public static readonly SimplifiedPriceParser sf_8ths = new SimplifiedPriceParser("8THS", "8THS", 0, 8, 1);
		public static readonly SimplifiedPriceParser sf_16ths = new SimplifiedPriceParser("16THS", "16THS", 0, 16, 1);
		public static readonly SimplifiedPriceParser sf_32nds = new SimplifiedPriceParser("32NDS", "32NDS", 0, 32, 1);
		public static readonly SimplifiedPriceParser sf_64ths = new SimplifiedPriceParser("64THS", "64THS", 0, 64, 1);

		/// <summary>
		/// A Sec above 1 selects PriceFormatter_TwoFractions; for example, df_32_4ths builds
		/// PriceFormatter_TwoFractions(32, 4, false).
		/// </summary>
		public static readonly SimplifiedPriceParser df_32_halfs = new SimplifiedPriceParser("32-HALFS", "32-HALFS", 0, 32, 2);
		public static readonly SimplifiedPriceParser df_32_4ths = new SimplifiedPriceParser("32-4THS", "32-4THS", 0, 32, 4);
		public static readonly SimplifiedPriceParser df_32_8ths = new SimplifiedPriceParser("32-8THS", "32-8THS", 0, 32, 8);
		public static readonly SimplifiedPriceParser df_32_10ths = new SimplifiedPriceParser("32-10THS", "32-10THS", 0, 32, 10);
		public static readonly SimplifiedPriceParser df_64_halfs = new SimplifiedPriceParser("64-HALFS", "64-HALFS", 0, 64, 2);

		#endregion

		public static readonly SimplifiedPriceParser[] All = new SimplifiedPriceParser[] {
			fmt_dec,
			cls_dec_0, cls_dec_1, cls_dec_2, cls_dec_3, cls_dec_4,
			dec_0, dec_1, dec_2, dec_3, dec_4, sf_8ths, sf_16ths, sf_32nds, sf_64ths, df_32_halfs, df_32_4ths, df_32_8ths, df_32_10ths, df_64_halfs
		};

		public static readonly SimplifiedPriceParser[] AllDisplay = new SimplifiedPriceParser[] {
			dec_0, dec_1, dec_2, dec_3, dec_4, sf_8ths, sf_16ths, sf_32nds, sf_64ths, df_32_halfs, df_32_4ths, df_32_8ths, df_32_10ths, df_64_halfs
		};

		/// <summary>
		/// The plain Dec N formats are absent here, so FindParsing("Dec 2") does not find dec_2 and
		/// returns fmt_dec.
		/// </summary>
		public static readonly SimplifiedPriceParser[] AllParsing = new SimplifiedPriceParser[] {
			fmt_dec,
			cls_dec_0, cls_dec_1, cls_dec_2, cls_dec_3, cls_dec_4, sf_8ths, sf_16ths, sf_32nds, sf_64ths, df_32_halfs, df_32_4ths, df_32_8ths, df_32_10ths, df_64_halfs
		};

		public static string[] AllDisplayNames
		{
			get
			{
				ArrayList l = new ArrayList();
				foreach (var item in AllDisplay)
					l.Add(item.Name);
				return (string[])l.ToArray(typeof(string));
			}
		}

		public static string[] AllParseNames
		{
			get
			{
				ArrayList l = new ArrayList();
				foreach (var item in AllParsing)
					l.Add(item.Name);
				return (string[])l.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// Returns the name of dec_2, which is in AllDisplay but not in AllParsing.
		/// </summary>
		public static string DefaultName
		{
			get
			{
				return dec_2.Name;
			}
		}

		/// <summary>
		/// Matches exactly and case-sensitively; any miss, including null, returns dec_2, so the
		/// result is never null.
		/// </summary>
		public static SimplifiedPriceParser FindDisplay(string name)
		{
			foreach (var item in AllDisplay)
				if (item.Name == name)
					return item;
			return dec_2;
		}

		/// <summary>
		/// Matches exactly and case-sensitively; any miss returns fmt_dec rather than null.
		/// </summary>
		public static SimplifiedPriceParser FindParsing(string name)
		{
			foreach (var item in AllParsing)
				if (item.Name == name)
					return item;
			return fmt_dec;
		}

		private string myName;
		private string myDescription;
		public readonly int NDec;
		public readonly int Prim;
		public readonly int Sec;

		private IPriceFormatter myFormatter;
		private FormatDefinition myFormatDef;
		private bool myForceFormatted;
		private bool myForceClassic;

		/// <summary>
		/// Uses the forced mode if one was set, with Formatted taking precedence, and otherwise the
		/// formatter's own parse. On any failure the input is compared with "NULL" in any letter
		/// case, which gives Price.UNDEFINED. Any other text throws FormatException carrying the
		/// input and the original exception.
		/// </summary>
		public Price Parse(string s)
		{
			try
			{
				if (myForceFormatted)
					return myFormatter.Parse(s, ValueDisplayFormat.Formatted);
				else if (myForceClassic)
					return myFormatter.Parse(s, ValueDisplayFormat.Classic);
				else
					return myFormatter.Parse(s);
			}
			catch(Exception e)
			{
				if(s.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "NULL")
					return Price.UNDEFINED;
				else throw new FormatException("Price string not recognized as valid price: " + s, e);
			}
		}

		public string Name { get { return myName; } }
		public string Description { get { return myDescription; } }
		public FormatDefinition FormatDef { get { return myFormatDef; } }

		private SimplifiedPriceParser(string name, string desc, int ndec, int prim, int sec, bool forceFormatted, bool forceClassic)
		{
			myName = name;
			myDescription = desc;
			NDec = ndec;
			Prim = prim;
			Sec = sec;

			// A Prim of 1 means a decimal format with NDec places; the final else is reached only
			// when both Prim and Sec differ from 1.
			if (Prim == 1)
				myFormatter = new PriceFormatter_Decimal(NDec);
			else if (Prim != 1 && Sec == 1)
				myFormatter = new PriceFormatter_OneFraction(Prim);
			else
				myFormatter = new PriceFormatter_TwoFractions(Prim, Sec, false);

			myFormatDef = FormatDefinition.Create(NDec, Prim, Sec);
			myForceFormatted = forceFormatted;
			myForceClassic = forceClassic;
		}

		/// <summary>
		/// Shorthand for a format with neither mode forced.
		/// </summary>
		private SimplifiedPriceParser(string name, string desc, int ndec, int prim, int sec) : this(name, desc, ndec, prim, sec, false, false) { }
	}
}
