/*
 * Turns a futures root, a year and a season into the contract symbols for that season's months,
 * split into active and expired lists. The constructor builds a "1!" continuation symbol from the
 * root, keeping any hyphen suffix and trailing "=digit" part, and subscribes to that record and to
 * the root's futures chain. InitializeResolver runs once both are ready, and again on later chain
 * or field events. It rebuilds only when the continuation's DTE rises above the last value seen.
 * It then sorts each season month as active or expired against the real front contract, fills the
 * four arrays, sets status Ok and raises SymbolsChanged.
 */
namespace DalleZo.Avalanche.Expressions
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;

	using DalleZo.Utility;

	using Avalanche.Utility;
	using Avalanche.KitSupport;
	using Avalanche.RecordSuite;
	
	public class SeasonAverageSymbolsResolver : RefCountedStatusSource
	{
		public delegate void SymbolsChangedDelegate();

		/// <summary>
		/// Raised after each rebuild of the symbol arrays, once status is already Ok.
		/// </summary>
		public event SymbolsChangedDelegate SymbolsChanged;

		#region Instance fields

		private KitSupport.Kit myKit;
		private string myRoot;
		private int myYear;
		private ESeason mySeason;
		private SymbolName myOneBangSymbolName;
		private RecordSuite.Record myOneBangRecord;
		private bool myInvertedMY;
		private IFuturesChain myFuturesChain;
		/// <summary>
		/// Month letters the chain actually trades, built once on the first rebuild.
		/// </summary>
		private string myYearlyMonths;
		/// <summary>
		/// Starts at -1 so the first DTE read counts as a roll; a lower DTE is stored without
		/// rebuilding.
		/// </summary>
		private int myFrontDTE = -1;
		private string mySeasonMonths = "";
		private string[] myActiveSymbols = new string[0];
		private string[] myExpiredSymbols = new string[0];
		private string[] myActiveMYs = new string[0];
		private string[] myExpiredMYs = new string[0];
		/// <summary>
		/// Maps a four-digit year number to the year text the chain's own symbols use; the first
		/// symbol seen for a year wins.
		/// </summary>
		private Dictionary<int, string> myYearCodes = new Dictionary<int, string>();

		#endregion // Instance fields

		public SeasonAverageSymbolsResolver(Kit kit, string root, int year, ESeason season)
			: base(StatusCode.Busy, new SimpleStatusDescription("Resolving"))
		{
			myKit = kit;
			myRoot = new SymbolName(root.ToUpper(CultureInfo.InvariantCulture)).Decoded.Trim();
			myYear = year;
			mySeason = season;

			mySeasonMonths = "";
			// Letters are in season order, so Winter wraps from X and Z to F, G and H; ESNone
			// keeps the empty string.
			switch (mySeason)
			{
				case ESeason.ESSummer:
					mySeasonMonths = "JKMNQUV";
					break;

				case ESeason.ESWinter:
					mySeasonMonths = "XZFGH";
					break;

				case ESeason.ESWholeYear:
					mySeasonMonths = "FGHJKMNQUVXZ";
					break;

				case ESeason.ESWholeYearAlt:
					mySeasonMonths = "FGHJKMNQUVXZ";
					break;

				case ESeason.ESQuarter1:
					mySeasonMonths = "FGH";
					break;

				case ESeason.ESQuarter2:
					mySeasonMonths = "JKM";
					break;

				case ESeason.ESQuarter3:
					mySeasonMonths = "NQU";
					break;

				case ESeason.ESQuarter4:
					mySeasonMonths = "VXZ";
					break;

				case ESeason.ESSemiAnnual1:
					mySeasonMonths = "FGHJKM";
					break;

				case ESeason.ESSemiAnnual2:
					mySeasonMonths = "NQUVXZ";
					break;
			}

			int hyphenIndex = myRoot.IndexOf("-");
			int equalIndex = myRoot.IndexOf("=");
			string oneBangSymbolName;
			string segment0 = "";
			string segment1 = "";
			myInvertedMY = false;
			string rootTrimmed = myRoot;
			// Splits off a trailing "=" plus one digit, so "AB=2" gives segment1 "=2" and
			// rootTrimmed "AB".
			if (equalIndex > 0 &&
				equalIndex == myRoot.Length - 2 &&
				Char.IsDigit(myRoot[myRoot.Length - 1]))
			{
				segment1 = rootTrimmed.Substring(equalIndex);
				rootTrimmed = rootTrimmed.Substring(0, equalIndex).Trim();
			}

			// The hyphen always sits before the "=" part, so its index from myRoot still fits
			// rootTrimmed: "AB-ICE=2" becomes "AB 1!-ICE=2".
			if (hyphenIndex > 0)
			{
				segment0 = rootTrimmed.Substring(hyphenIndex);
				oneBangSymbolName = rootTrimmed.Substring(0, hyphenIndex) + " 1!" + segment0 + segment1;
				// For these suffixes the year goes before the month letter in every built contract
				// code.
				myInvertedMY = segment0 == "-ICE" || segment0 == "-SGX" || segment0 == "-EEX";
			}
			else
			{
				oneBangSymbolName = rootTrimmed + " 1!" + segment1;
			}

			myOneBangSymbolName = new SymbolName(oneBangSymbolName);
			// The casts throw unless the kit implements these facets; the chain is looked up by
			// the bare root without suffixes.
			myFuturesChain = ((IFuturesChainFacet)myKit).GetFuturesChainFor(rootTrimmed);
			myFuturesChain.StatusChanged += OnFuturesChainStatusChanged;

			myOneBangRecord = ((RecordSuite.RecordFacet)kit).GetRecordFor(myOneBangSymbolName, false);
			myOneBangRecord.StatusChangedEvent += OnOneBangRecordStatusChanged;
			myOneBangRecord.FieldsChangedEvent += OnOneBangRecordFieldsChanged;
			myOneBangRecord.ReadField(RecordSuite.StandardRecordFields.LAST);
			// If both sources are already ready, resolve now; otherwise the status and field
			// handlers trigger it later.
			if (myOneBangRecord.StatusCode == StatusCode.Ok && myFuturesChain.IsReady)
			{
				InitializeResolver();
			}
		}

		public string[] ActiveSymbols
		{
			get { return myActiveSymbols; }
		}

		public string[] ExpiredSymbols
		{
			get { return myExpiredSymbols; }
		}

		public string[] ActiveMYs
		{
			get { return myActiveMYs; }
		}

		public string[] ExpiredMYs
		{
			get { return myExpiredMYs; }
		}

		/// <summary>
		/// Format and time zone come from the continuation symbol, not from the individual
		/// contracts.
		/// </summary>
		public LiveFormatDef GetFormatDef()
		{
			return ((SymbolInfoFacet)myKit).GetFormatDefFor(myOneBangSymbolName);
		}

		public TimeZoneOffset GetTimeZoneOffset()
		{
			return ((SymbolInfoFacet)myKit).GetTimeZoneOffsetFor(myOneBangSymbolName);
		}

		/// <summary>
		/// Unhooks and releases the record by ref count and disposes the chain; nulling both makes
		/// a repeat call skip them.
		/// </summary>
		protected override void dispose()
		{
			if (myOneBangRecord != null)
			{
				myOneBangRecord.FieldsChangedEvent -= OnOneBangRecordFieldsChanged;
				myOneBangRecord.StatusChangedEvent -= OnOneBangRecordStatusChanged;
				myOneBangRecord.DecrementRefCount();
				myOneBangRecord = null;
			}

			if (myFuturesChain != null)
			{
				myFuturesChain.Dispose();
				myFuturesChain = null;
			}
		}

		private void InitializeResolver()
		{
			if (myFuturesChain == null ||
				!myFuturesChain.IsReady ||
				myOneBangRecord.StatusCode != StatusCode.Ok)
			{
				return;
			}

			int frontDTE = (int)myOneBangRecord.ReadField(RecordSuite.StandardRecordFields.DTE);
			if (myFrontDTE == frontDTE)
			{
				return; // nothing to see here ...
			}

			// A falling DTE is the normal countdown to expiry, so only the stored value moves; a
			// rise means the front contract rolled.
			if (myFrontDTE > frontDTE)
			{
				myFrontDTE = frontDTE;
				return; // no roll ye
			}

			// Resolves the continuation to the contract it currently points at.
			ErgonomicName ergoName = ((SymbolInfoFacet)myKit).GetErgonomicNameFor(myOneBangSymbolName, false);
			string realSymbol = ergoName.ShortName;
			ergoName.DecrementRefCount();

			// stop rebirthing on continuation updates, I know you don't need to
			// continue doing this ... it's ok it won't rebirth the actives and
			// expireds will not change after the roll.
			if (realSymbol.IndexOf("!") > 0)
			{
				return;
			}
			const string MONTH_CODES =		"FGHJKMNQUVXZ";

			myFrontDTE = frontDTE;

			// Marks each month number the segmenter finds in the chain. For example, contracts in
			// months 3, 6, 9 and 12 give "HMUZ".
			if (myYearlyMonths == null || myYearlyMonths == "")
			{
				bool[] yearlyTester = new bool[12];
				for (int i = 0; i < myFuturesChain.Count; i++)
				{
					IFuturesChainItem chainItem = myFuturesChain[i];
					string l_prefixPart, l_corePart, l_suffixPart1, l_suffixPart2, l_suffixPart3, l_suffixPart4;
					int monthCode, yearNum;
					DalleZo.Utility.CommonSymbolNameSegmenter.ProcessSymbolName(
						chainItem.Symbol,
						out l_prefixPart,
						out l_corePart,
						out l_suffixPart1,
						out l_suffixPart2,
						out l_suffixPart3,
						out l_suffixPart4,
						out monthCode,
						out yearNum);

					if (monthCode > 0)
					{
						yearlyTester[monthCode - 1] = true;
					}

					if (yearNum > 0 && !myYearCodes.ContainsKey(yearNum))
					{
						myYearCodes[yearNum] = l_suffixPart4;
					}
				}

				myYearlyMonths = "";
				for (int i = 0; i < 12; i++)
				{
					if (yearlyTester[i])
					{
						myYearlyMonths += MONTH_CODES[i];
					}
				}
			}


			int dummyMonthCode, dummyYearNum;
			string l_prefixPart1, l_corePart1, l_suffixPart11, l_suffixPart12, l_suffixPart13, l_suffixPart14;
			// Only the front contract's month number and year number are used, as the cutoff
			// between expired and active.
			DalleZo.Utility.CommonSymbolNameSegmenter.ProcessSymbolName(
				realSymbol,
				out l_prefixPart1,
				out l_corePart1,
				out l_suffixPart11,
				out l_suffixPart12,
				out l_suffixPart13,
				out l_suffixPart14,
				out dummyMonthCode,
				out dummyYearNum);

			ArrayList actives = new ArrayList();
			ArrayList expireds = new ArrayList();
			int yearMY = 0;
			int frontMonth = 0;

			// frontMonth holds a four-digit year, and yearMY the year as the caller wrote it. A
			// one-digit year already past in this decade moves to the next decade.
			int yyyyNow = System.DateTime.Now.Year;
			if (myYear < 10)
			{
				yearMY = myYear;
				if ((yyyyNow % 10) > myYear)
				{
					frontMonth = (yyyyNow - (yyyyNow % 10)) + myYear + 10;
				}
				else
				{
					frontMonth = (yyyyNow - (yyyyNow % 10)) + myYear;
				}
			}
			else if (myYear < 100)
			{
				yearMY = myYear;
				if ((yyyyNow % 100) > myYear)
				{
					// A two-digit year already past moves to the next century, unless that lands
					// over 80 years ahead. With the current year ending 24 and myYear 20, +100
					// would be 96 years on, so it stays 4 years back.
					frontMonth = (yyyyNow - (yyyyNow % 100)) + myYear + 100;
					if (frontMonth - yyyyNow > 80)
					{
						frontMonth -= 100;
					}
				}
				else
				{
					frontMonth = (yyyyNow - (yyyyNow % 100)) + myYear;
				}
			}
			else
			{
				yearMY = myYear % 100;
				frontMonth = myYear;
			}
			
			// Keeps only the season months the chain trades, as numbers 1 to 12 taken from their
			// position in MONTH_CODES.
			ArrayList yearlySeasonMonths = new ArrayList();
			for (int i = 0; i < mySeasonMonths.Length; i++)
			{
				if (myYearlyMonths.IndexOf(mySeasonMonths[i]) >= 0)
				{
					yearlySeasonMonths.Add(MONTH_CODES.IndexOf(mySeasonMonths[i]) + 1);
				}
			}

			// Starting from the first season letter avoids a year step on the first pass. A later
			// drop, such as Winter's 12 then 1, advances both year forms.
			int priorMonthCode = MONTH_CODES.IndexOf(mySeasonMonths[0]) + 1;

			for (int i = 0; i < yearlySeasonMonths.Count; i++)
			{
				int nextMonthCode = (int)yearlySeasonMonths[i];

				if (priorMonthCode > nextMonthCode)
				{
					frontMonth++;
					yearMY++;
				}
				priorMonthCode = nextMonthCode;

				// Earlier than the front contract's year and month counts as expired; the front
				// month itself stays active. Expired codes always use the four-digit year.
				if (frontMonth <	dummyYearNum ||
					frontMonth ==	dummyYearNum && nextMonthCode < dummyMonthCode)
				{
					// expired
					if (myInvertedMY)
					{
						expireds.Add(frontMonth.ToString() + MONTH_CODES[nextMonthCode - 1]);
					}
					else
					{
						expireds.Add(MONTH_CODES[nextMonthCode - 1] + frontMonth.ToString());
					}
					continue;
				}

				// Active codes use the chain's own year text when it has that year, and otherwise
				// fall back to yearMY.
				if (myYearCodes.ContainsKey(frontMonth))
				{
					if (myInvertedMY)
					{
						actives.Add(myYearCodes[frontMonth] + MONTH_CODES[nextMonthCode - 1]);
					}
					else
					{
						actives.Add(MONTH_CODES[nextMonthCode - 1] + myYearCodes[frontMonth]);
					}
					continue;
				}

				if (myInvertedMY)
				{
					actives.Add(yearMY.ToString() + MONTH_CODES[nextMonthCode - 1]);
				}
				else
				{
					actives.Add(MONTH_CODES[nextMonthCode - 1] + yearMY.ToString());
				}
			}

			myExpiredMYs = (string[])expireds.ToArray(typeof(string));
			myActiveMYs = (string[])actives.ToArray(typeof(string));

			// Splits the root again, so suffixes can follow the month-year code. Root "AB-ICE"
			// with active "25Z" gives "'AB 25Z-ICE'".
			int hyphenIndex = myRoot.IndexOf("-");
			int equalIndex = myRoot.IndexOf("=");
			string rootTrimmed = myRoot;
			string segment0 = "";
			string segment1 = "";
			if (equalIndex > 0 &&
				equalIndex == myRoot.Length - 2 &&
				Char.IsDigit(myRoot[myRoot.Length - 1]))
			{
				segment1 = rootTrimmed.Substring(equalIndex);
				rootTrimmed = rootTrimmed.Substring(0, equalIndex);
			}

			if (hyphenIndex > 0)
			{
				segment0 = rootTrimmed.Substring(hyphenIndex);
				rootTrimmed = rootTrimmed.Substring(0, hyphenIndex);
			}

			myActiveSymbols = new string[actives.Count];
			for (int i = 0; i < actives.Count; i++)
			{
				myActiveSymbols[i] = "'" + rootTrimmed + " " + (string)actives[i] + segment0 + segment1 + "'";
			}

			myExpiredSymbols = new string[expireds.Count];
			for (int i = 0; i < expireds.Count; i++)
			{
				myExpiredSymbols[i] = "'" + rootTrimmed + " " + (string)expireds[i] + segment0 + segment1 + "'";
			}

			// Status becomes Ok before the event fires, so handlers see a resolved state.
			SetStatus(
				StatusCode.Ok,
				new SimpleStatusDescription("Ok"));
			if (SymbolsChanged != null) SymbolsChanged();
		}

		private static string BaseSeasonFnName(ESeason season)
		{
			// Any value outside these cases, including ESNone, gives "UNDEFINED".
			switch (season)
			{
				case ESeason.ESSummer:
					return "SUMMER";

				case ESeason.ESWinter:
					return "WINTER";

				case ESeason.ESWholeYear:
					return "ANNUAL";

				case ESeason.ESWholeYearAlt:
					return "CAL";

				case ESeason.ESQuarter1:
					return "QUARTER1";

				case ESeason.ESQuarter2:
					return "QUARTER2";

				case ESeason.ESQuarter3:
					return "QUARTER3";

				case ESeason.ESQuarter4:
					return "QUARTER4";

				case ESeason.ESSemiAnnual1:
					return "SEMIANNUAL1";

				case ESeason.ESSemiAnnual2:
					return "SEMIANNUAL2";

				default:
					return "UNDEFINED";
			}
		}

		/// <summary>
		/// The expired variant adds an "E" prefix, so ESWinter with useExpired gives "EWINTER".
		/// </summary>
		public static string SeasonToFunctionName(ESeason season, bool useExpired)
		{
			string baseName = BaseSeasonFnName(season);
			if (!useExpired)
			{
				return baseName;
			}

			return "E" + baseName;
		}

		private void OnFuturesChainStatusChanged(object sender, EventArgs e)
		{
			// A chain error is final here; any other chain status change tries a resolve, which
			// returns early if not ready.
			if (myFuturesChain.IsError)
			{
				SetStatus(
					StatusCode.Error,
					new SimpleStatusDescription("Unable to get futures chain for " + myRoot));
				return;
			}
			InitializeResolver();
		}

		private void OnOneBangRecordFieldsChanged(RecordSuite.Record record, RecordSuite.RecordField[] changedFields)
		{
			// Skips only when DTE is the first changed field. Any other list re-runs
			// InitializeResolver, whose DTE comparison decides whether to rebuild.
			if (Array.IndexOf(changedFields, RecordSuite.StandardRecordFields.DTE) == 0)
			{
				return;
			}
			InitializeResolver();
		}

		private void OnOneBangRecordStatusChanged(StatusSource source)
		{
			// Only errors are passed on; a record turning Ok waits for a field or chain event to
			// resolve.
			if (myOneBangRecord.StatusCode == StatusCode.Error)
			{
				SetStatus(
					StatusCode.Error,
					new SimpleStatusDescription("Unable to resolve symbols"));
			}
		}
	}
}
