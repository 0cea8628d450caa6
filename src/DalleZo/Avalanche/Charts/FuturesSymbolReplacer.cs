/*
 * Converts futures symbol names between a short form, with a one- or two-digit year, and a
 * four-digit-year form, and looks up expiration dates for them. Month codes F through Z stand for
 * months 1 through 12, and names are matched, wrapped in single quotes, against the regexes at the
 * end in month-year, year-month, LME and -1C layouts. Whether a contract counts as expired comes
 * from SymbolToExpDateMapper's table when it holds the four-digit name, and otherwise from the
 * current date. Reference days start six hours after midnight of the Time.LocalToUTC result, and
 * IsAfterExpiryDate likewise allows six hours into the day after expiry.
 */
using System;
using System.Text.RegularExpressions;
using DalleZo.Utility;
using System.Collections.Generic;

namespace DalleZo.Avalanche.Charts
{
	public class FuturesSymbolReplacer
	{
      /// <summary>
      /// Builds the four-digit name and looks it up: year 2027, month 3, prefix "CL", suffix "-GB"
      /// gives "CL H2027-GB", or "CL 2027H-GB" when invertedMY. A name missing from the table gives
      /// the 15th of that month, and expiryMonth outside 1 to 12 makes the index below throw.
      /// </summary>
      public static DateTime GetExpDateFor(int contractYear, int expiryMonth, string prefix, string suffix, bool invertedMY)
      {
         char exchangeYearMonthAsChar = "FGHJKMNQUVXZ"[expiryMonth - 1];
         string symbolName;
         if (invertedMY)
            symbolName = prefix + " " + contractYear + exchangeYearMonthAsChar + suffix;
         else
            symbolName = prefix + " " + exchangeYearMonthAsChar + contractYear + suffix;
         if (SymbolToExpDateMapper.HasExpDateFor(symbolName))
            return SymbolToExpDateMapper.GetExpDateFor(symbolName);
         else
            return new DateTime(contractYear, expiryMonth, 15);
      }

      public static string GetSymbol(string symbol)
      {
         // Expands any short year to four digits first, then re-encodes it, so the result uses the
         // current short or long form. A name without a space ("CLH27") is given back without one.
         string spaced = WithSpace(symbol);
         // A name no full-form pattern accepts still comes back unchanged, after
         // GetSymbolNameInAppropriateForm calls Param.Check(false) on it.
         string result = GetSymbolNameInAppropriateForm(GetSymbolNameAlwaysIn4DigitsForm(spaced));
         return spaced == symbol ? result : result.Remove(result.IndexOf(' '), 1);
      }

      /// <summary>
      /// Puts the space after the root of a future or option named without one, as the FS kit's
      /// are ("CLH27" gives "CL H27"), the form the patterns below and ExpChains.tab's keys take;
      /// other names are returned as they are.
      /// </summary>
      private static string WithSpace(string symbolName)
      {
         string root, bareRoot, callOrPut, strike, month, year;
         int monthInt, yearInt;
         return symbolName.IndexOf(' ') < 0 && CommonSymbolNameSegmenter.ProcessSymbolName(symbolName, out root, out bareRoot, out callOrPut, out strike, out month, out year, out monthInt, out yearInt) ? symbolName.Insert(bareRoot.Length, " ") : symbolName;
      }


      //returns the expiration dates of the chain that are not before the given date, in ascending order
      public static List<DateTime> GetExpDateChain(string root, DateTime notBefore)
      {
         List<DateTime> retVal = new List<DateTime>();

         // root is a chain key as Load builds it, the text before the first space plus any hyphen
         // suffix, such as "CL-GB"; an unknown root gives an empty list.
         List<ExpChainItem> chain = SymbolToExpDateMapper.GetChainFor(root);
         foreach (ExpChainItem e in chain)
         {
            // An expiration equal to notBefore, time of day included, is kept; the chain is
            // already sorted, so the result is ascending.
            if (e.Expiration.CompareTo(notBefore) >= 0)
               retVal.Add(e.Expiration);
         }
         return retVal;
      }
      // Return all the formulas for months between suffixFrom and suffixTo, inclusive
      // Example root: '\NY\OIL-Crude Globex'
      // '\NY\OIL-Crude Globex F2004/%B1-GB
      // '\NY\OIL-Crude Globex F2004/%1B-GB
      public static System.Collections.IList GetSymbolsInRange(
         string root,
         string suffixFrom,
         string suffixTo,
         string monthsRestriction)
      {
         // Backward compatibility
         string pureRoot = root;
         // A root such as "CL-GB" splits at its first hyphen into pureRoot "CL" and trailingSuffix
         // "-GB"; with no hyphen the suffix is empty.
         string trailingSuffix = "";
         int ind = root.IndexOf("-");
         if (ind >= 0)
         {
            pureRoot = root.Substring(0, ind);
            trailingSuffix = root.Substring(ind);
         }

         // Both bounds are expanded to four-digit years so that their parts sit at fixed offsets:
         // suffixFrom "H7" while the current year is 2031 gives "CL H2037-GB".
         string formulaFrom = GetSymbolNameAlwaysIn4DigitsForm(pureRoot + " " + suffixFrom + trailingSuffix);
         string formulaTo = GetSymbolNameAlwaysIn4DigitsForm(pureRoot + " " + suffixTo + trailingSuffix);

         // Extract suffixes
         bool bIsMonthBeforeYear = Char.IsDigit(suffixFrom, 0);
         // bIsMonthBeforeYear is true when suffixFrom starts with a digit, which is the year-first
         // layout. The year-month part lies between pureRoot plus its space and trailingSuffix:
         // "CL H2037-GB" gives "H2037", whose month letter is character 0 and year characters 1 to
         // 4; year first, the year is characters 0 to 3 and the letter character 4.
         string yearMonthSfxFrom = formulaFrom.Substring(
            pureRoot.Length + 1,
            formulaFrom.Length - pureRoot.Length - trailingSuffix.Length - 1);
         string yearMonthSfxTo = formulaTo.Substring(
            pureRoot.Length + 1,
            formulaTo.Length - pureRoot.Length  - trailingSuffix.Length - 1);

         string yearFrom = bIsMonthBeforeYear ? yearMonthSfxFrom.Substring(0, 4) : yearMonthSfxFrom.Substring(1, 4);
         string yearTo   = bIsMonthBeforeYear ? yearMonthSfxTo.Substring(0, 4)   : yearMonthSfxTo.Substring(1, 4);

         string monthFrom = bIsMonthBeforeYear ? yearMonthSfxFrom.Substring(4, 1) : yearMonthSfxFrom.Substring(0, 1);
         string monthTo   = bIsMonthBeforeYear ? yearMonthSfxTo.Substring(4, 1)   : yearMonthSfxTo.Substring(0, 1);

         int const_YearFrom = Int32.Parse(yearFrom);
         int const_YearTo   = Int32.Parse(yearTo);

         // A letter outside the table gives 0, which makes the fallback DateTime below throw.
         int const_MonthFrom = ("FGHJKMNQUVXZ".IndexOf(monthFrom)) + 1;
         int const_MonthTo   = ("FGHJKMNQUVXZ".IndexOf(monthTo)) + 1;

         // The chain is keyed by the whole root, suffix included, matching the keys Load builds.
         List<ExpChainItem> chain = SymbolToExpDateMapper.GetChainFor(root);

         // Each bound is the table's expiration for that four-digit name, or else the 15th of its
         // month; both bounds are inclusive.
         DateTime const_From = SymbolToExpDateMapper.HasExpDateFor(formulaFrom) ? SymbolToExpDateMapper.GetExpDateFor(formulaFrom) : new DateTime(const_YearFrom, const_MonthFrom, 15);
         DateTime const_To   = SymbolToExpDateMapper.HasExpDateFor(formulaTo)   ? SymbolToExpDateMapper.GetExpDateFor(formulaTo) : new DateTime(const_YearTo, const_MonthTo, 15);

         System.Collections.ArrayList symbolsInRange = new System.Collections.ArrayList();
         foreach (ExpChainItem chainItem in chain)
         {
            DateTime dt = chainItem.Expiration;

            if (dt < const_From)
               continue;
            if (dt > const_To)
               continue;

            // Only members as long as the four-digit from-name and ending in the same trailing
            // suffix are kept.
            if (chainItem.Symbol.Length != formulaFrom.Length)
               continue;
            if (!chainItem.Symbol.EndsWith(trailingSuffix))
               continue;

            // An empty monthsRestriction keeps every member; otherwise a symbol stays when any of
            // the restriction's characters occurs anywhere in its year-month part, so "HM" keeps
            // "H2037" and "M2037", and a digit would match against the year.
            if (monthsRestriction != "")
            {
               string yearMonthSfx = chainItem.Symbol.Substring(pureRoot.Length + 1, chainItem.Symbol.Length - pureRoot.Length - trailingSuffix.Length - 1);
               bool restrictionSatisfied = false;
               foreach (char c in monthsRestriction.ToCharArray())
               {
                  if (yearMonthSfx.IndexOf(c.ToString()) >= 0)
                  {
                     restrictionSatisfied = true;
                     break;
                  }
               }
               if (!restrictionSatisfied)
                  continue;
            }
            
            // Results follow chain order, ascending by expiration, each turned back into its
            // current short or long form.
            symbolsInRange.Add(GetSymbolNameInAppropriateForm(chainItem.Symbol));
         }
         return symbolsInRange;
      }

		public static DateTime GetExpDateFor(string symbolName)
		{
         // Spaces are inserted first because every pattern needs a space before the month-year
         // code.
         symbolName = WithSpace(symbolName);
         // A name is taken as already quoted when it starts with a quote, and its last character
         // is then dropped as the closing one.
         string symbolNameInQuotes = symbolName.StartsWith("'")? symbolName : "'"+symbolName+"'";
         string symbolNameWithoutQuotes = symbolNameInQuotes.Substring(1,symbolNameInQuotes.Length-2);

         // Forward LME names such as "X M3-LME" count months from now: the result is today's date
         // plus 3 months, with the time dropped.
         Match matchForwardExpiring = myRegexLMEForward.Match(symbolNameInQuotes);
         if(matchForwardExpiring.Success)
         {
            string root = matchForwardExpiring.Groups["root"].Value;
            string months = matchForwardExpiring.Groups["months"].Value;
            int numMonths = Int32.Parse(months);

            DateTime now = DateTime.Now;
            return now.AddMonths(numMonths).Date;
         }

         // The first short-year pattern that matches is expanded to four digits regardless of
         // expiry and then looked up; the year-first patterns pass invertedMY.
         Regex[] allMyRegex = {myRegexRegular, myRegexInverted, myRegexLME, myRegex1C};
         foreach (Regex regex in allMyRegex)
         {
            Match matchExpired = regex.Match(symbolNameInQuotes);
            if(matchExpired.Success)
            {
               string expanded = EvalFromActiveToExpiredAlways(matchExpired, regex==myRegexInverted || regex==myRegexLME);
               return GetExpDateForInternal(expanded.Substring(1,expanded.Length-2));
            }
         }

         // Names already holding a four-digit year match none of the short patterns, since their
         // suffix groups exclude digits, and are looked up as given; unknown names give
         // DateTime.MinValue.
         return GetExpDateForInternal(symbolNameWithoutQuotes);
      }

      private static DateTime GetExpDateForInternal(string symbolNameWithoutQuotes)
      {
         string symbolNameInQuotes = "'"+symbolNameWithoutQuotes+"'";

         // An LME name with a four-digit year, a month letter and a day number takes its date from
         // the name itself, but only when the table knows the name; otherwise the result is
         // MinValue.
         Match match4DigitYear = myRegexLME4DigitYear.Match(symbolNameInQuotes);
         if(match4DigitYear.Success)
         {
            string year   = match4DigitYear.Groups["year"].Value;
            string month  = match4DigitYear.Groups["month"].Value;
            string day    = match4DigitYear.Groups["day"].Value;

            if(SymbolToExpDateMapper.HasExpDateFor(symbolNameWithoutQuotes))
               return new DateTime(Int32.Parse(year), "FGHJKMNQUVXZ".IndexOf(month) + 1, Int32.Parse(day));
            else
               return DateTime.MinValue;
         }

         if(SymbolToExpDateMapper.HasExpDateFor(symbolNameWithoutQuotes))
            return SymbolToExpDateMapper.GetExpDateFor(symbolNameWithoutQuotes);
         else
            return DateTime.MinValue;
      }

      // Function to get a 1-, 2- or 4-digit year that will unambiguously translate to
      // the given parameters
      public static string EncodeYear(int contractYear, int expiryMonth, string prefix, string suffix, bool invertedMY)
      {
         DateTime now = DateTime.Now;
         // Concatenating with an empty string turns the year into text, whose last one and two
         // characters are the short forms.
         string contractYearStr = "" + contractYear;
         string oneDigitContractYearStr = contractYearStr.Substring(contractYearStr.Length - 1);
         string twoDigitContractYearStr = contractYearStr.Substring(contractYearStr.Length - 2);
         char expiryMonthAsChar = "FGHJKMNQUVXZ"[expiryMonth - 1];
         string symbolName;
         if (invertedMY)
            symbolName = prefix + " " + contractYear + expiryMonthAsChar + suffix;
         else
            symbolName = prefix + " " + expiryMonthAsChar + contractYear + suffix;
         // A name found in the table keeps four digits once past expiry; before that it gets two
         // digits for contract years from 2018 on and one digit for earlier years, so 2027 gives
         // "27" and 2017 gives "7". Without a table entry, a contract whose month is the current
         // one or later is shortened by the same 2018 split, and an earlier one keeps four digits.
         if (SymbolToExpDateMapper.HasExpDateFor(symbolName))
         {
            DateTime expDate   = SymbolToExpDateMapper.GetExpDateFor(symbolName);
            if(IsAfterExpiryDate(now, expDate))
               return contractYearStr;
            else
            {
               if(contractYear >= 2018)
                  return twoDigitContractYearStr;
               else
                  return oneDigitContractYearStr;
            }
         }
         else
         {
            // Heuristic
            if(contractYear >= 2018 && (contractYear > now.Year || (contractYear == now.Year && expiryMonth >= now.Month)))
               return twoDigitContractYearStr;
            else if(contractYear > now.Year || (contractYear == now.Year && expiryMonth >= now.Month))
               return oneDigitContractYearStr;
            else
               return contractYearStr;
         }
      }

      public static string ExpireExpression(string expression)
		{
         // The passes run in this order over the whole expression. Year-first -LME names also
         // match the inverted pattern, where EvalInverted returns them untouched, and the LME pass
         // then converts them.
         return ReplaceLME(ReplaceInverted(ReplaceRegular(expression)));
		}

      private static string ReplaceRegular(string expr)
      {
         return myRegexRegular.Replace(expr, new MatchEvaluator(EvalRegular));
      }

      private static string ReplaceInverted(string expr)
      {
         return myRegexInverted.Replace(expr, new MatchEvaluator(EvalInverted));
      }

      private static string ReplaceLME(string expr)
      {
         return myRegexLME.Replace(expr, new MatchEvaluator(EvalLME));
      }

      // Symbols with these source suffixes keep their current form
      private static string EvalRegular(Match match)
      {
         string versionString = match.Value;
         // match.Value includes the closing quote, which is cut off so the suffix tests can see
         // the real ending.
         if(versionString.EndsWith("'"))
            versionString = versionString.Substring(0, versionString.Length-1).Trim();

         if(versionString.EndsWith("-FX") || versionString.EndsWith("-BA") || versionString.EndsWith("-LME") || 
            versionString.EndsWith("-PX") || versionString.EndsWith("-GB") || versionString.EndsWith("-CL") || versionString.EndsWith("-CE"))
            return match.Value;

         return EvalFromActiveToActiveOrExpired(match, false);
      }

      private static string EvalInverted(Match match)
      {
         string versionString = match.Value;
         if(versionString.EndsWith("'"))
            versionString = versionString.Substring(0, versionString.Length-1).Trim();

         // Of the year-first names matched here, only those ending in -ICE, -SGX or -EEX are
         // converted; all others come back as matched.
         if(!versionString.EndsWith("-ICE") && !versionString.EndsWith("-SGX") && !versionString.EndsWith("-EEX"))
            return match.Value;

         return EvalFromActiveToActiveOrExpired(match, true);
      }

      private static string EvalLME(Match match)
      {
         return EvalFromActiveToActiveOrExpired(match, true);
      }

      // If invalid symbol name is passed in, the same (invalid) name is returned
      // Input / output should all use naming convention with 4 digit year
      private static string GetSymbolNameAlwaysIn4DigitsForm(string symbolName)
      {
         // The first matching short-year pattern is expanded whatever the expiry, so "X H7" while
         // the current year is 2031 gives "X H2037"; the quotes are stripped from the result.
         string symbolNameInQuotes = symbolName.StartsWith("'")? symbolName : "'"+symbolName+"'";
         string symbolNameWithoutQuotes = symbolNameInQuotes.Substring(1,symbolNameInQuotes.Length-2);
         Regex[] allMyRegex = {myRegexRegular, myRegexInverted, myRegexLME, myRegex1C};
         foreach (Regex regex in allMyRegex)
         {
            Match matchExpired = regex.Match(symbolNameInQuotes);
            if(matchExpired.Success)
            {
               string expanded = EvalFromActiveToExpiredAlways(matchExpired, regex==myRegexInverted || regex==myRegexLME);
               return expanded.Substring(1,expanded.Length-2);
            }
         }

         return symbolNameWithoutQuotes;
      }

      // This should never change the semantics of the symbol name or convert an invalid one to a valid
      private static string GetSymbolNameInAppropriateForm(string symbolName)
      {
         string symbolNameInQuotes = symbolName.StartsWith("'")? symbolName : "'"+symbolName+"'";
         string symbolNameWithoutQuotes = symbolNameInQuotes.Substring(1,symbolNameInQuotes.Length-2);
         // Only the four-digit patterns are tried here, and the matched year is re-encoded by
         // EncodeYear; the result has no quotes.
         Regex[] allMyRegex = {myRegexRegularFull, myRegexInvertedFull, myRegexLMEFull, myRegex1CFull};
         foreach (Regex regex in allMyRegex)
         {
            Match match = regex.Match(symbolNameInQuotes);
            if(match.Success)
            {
               return EvalFromExpiredToActiveOrExpired(match, regex==myRegexInvertedFull || regex==myRegexLMEFull);
            }
         }

         Param.Check(false);

         return symbolNameWithoutQuotes;
      }

      private static string EvalFromActiveToExpiredAlways(Match match, bool invertedMY)
      {
         string year  = match.Groups["year"].Value;
         string month = match.Groups["month"].Value;
         int monthNumber = ("FGHJKMNQUVXZ".IndexOf(month));

         Param.Check(year.Length == 1 || year.Length == 2);

         DateTime now = DateTime.Now;
         string nowYear = now.Year.ToString();
         string sameLengthNowYear = nowYear.Substring(nowYear.Length - year.Length);
         // A short year is placed in the window from the current year onward. While the current
         // year is 2031, "5" gives 5 + 2030 = 2035, and "0", being below "1", gives 0 + 2030 + 10
         // = 2040; two-digit years use 100 instead of 10. The string comparison works because both
         // sides have the same length, and the result keeps its quotes.
         int const_Cut1Year    = year.Length == 2 ? 100 : 10;
         int const_PastCut1Year= now.Year / const_Cut1Year;
         int yearSuggestion = Int32.Parse(year) + const_PastCut1Year * const_Cut1Year + (year.CompareTo(sameLengthNowYear) < 0 ? (const_Cut1Year) : 0);

         if(invertedMY)
            return match.Result("'${prefix} "+yearSuggestion+"${month}${suffix}'");
         else
            return match.Result("'${prefix} ${month}"+yearSuggestion+"${suffix}'");
      }

      private static string EvalFromActiveToActiveOrExpired(Match match, bool invertedMY)
      {
         string year  = match.Groups["year"].Value;
         string month = match.Groups["month"].Value;
         int monthNumber = ("FGHJKMNQUVXZ".IndexOf(month)) + 1;

         Param.Check(year.Length == 1 || year.Length == 2);

         DateTime now = DateTime.Now;
         string nowYear = now.Year.ToString();
         string sameLengthNowYear = nowYear.Substring(nowYear.Length - year.Length);
         int const_Cut1Year    = year.Length == 2 ? 100 : 10;
         int const_PastCut1Year= now.Year / const_Cut1Year;
         int yearSuggestion = Int32.Parse(year) + const_PastCut1Year * const_Cut1Year + (year.CompareTo(sameLengthNowYear) < 0 ? (const_Cut1Year) : 0);

         string expiredIfInExpiredSetActivePlease;
         string expiredIfInExpiredSet;
         string activeIfInActiveSet;

         // Three forms are built: the unquoted four-digit name for the table lookup, and the
         // quoted four-digit and quoted original names, one of which is returned.
         if(invertedMY)
         {
            expiredIfInExpiredSetActivePlease= match.Result("${prefix} "+yearSuggestion+"${month}${suffix}");
            expiredIfInExpiredSet    = match.Result("'${prefix} "+yearSuggestion+"${month}${suffix}'");
            activeIfInActiveSet      = match.Result("'${prefix} ${year}${month}${suffix}'");
         }
         else
         {
            expiredIfInExpiredSetActivePlease= match.Result("${prefix} ${month}"+yearSuggestion+"${suffix}");
            expiredIfInExpiredSet    = match.Result("'${prefix} ${month}"+yearSuggestion+"${suffix}'");
            activeIfInActiveSet      = match.Result("'${prefix} ${month}${year}${suffix}'");
         }

         // A table entry decides through IsAfterExpiryDate. Without one, yearSuggestion is never
         // below the current year, so only a contract in the current year whose month has passed
         // counts as expired: in month 6 of 2031, "X H1" becomes "'X H2031'".
         if(SymbolToExpDateMapper.HasExpDateFor(expiredIfInExpiredSetActivePlease))
         {
            DateTime expDate   = SymbolToExpDateMapper.GetExpDateFor(expiredIfInExpiredSetActivePlease);
            if(IsAfterExpiryDate(now, expDate))
               return expiredIfInExpiredSet;
            else
               return activeIfInActiveSet;
         }
         else
         {
            // Heuristic
            if(yearSuggestion < DateTime.Now.Year || (yearSuggestion == now.Year && monthNumber < now.Month))
               return expiredIfInExpiredSet;
            else
               return activeIfInActiveSet;
         }
      }

      private static string EvalFromExpiredToActiveOrExpired(Match match, bool invertedMY)
      {
         string year   = match.Groups["year"].Value;
         string month  = match.Groups["month"].Value;
         string prefix = match.Groups["prefix"].Value;
         string suffix = match.Groups["suffix"].Value;
         int monthNumber = ("FGHJKMNQUVXZ".IndexOf(month)) + 1;
         int yearNumber  = Int32.Parse(year);

         string ix;
         // The four-digit year and the month number go to EncodeYear, whose digits replace the
         // year; the result is unquoted.
         ix = EncodeYear(yearNumber, monthNumber, prefix, suffix, invertedMY);

         if(invertedMY)
            return match.Result("${prefix} " + ix + "${month}${suffix}");
         else
            return match.Result("${prefix} ${month}" + ix + "${suffix}");
      }

      private static bool IsAfterExpiryDate(DateTime now, DateTime expDate)
      {
         // The contract stays active until six hours into the day after expDate: an expDate at
         // midnight of day D gives a cutoff of 06:00 on D+1. That instant is passed through
         // Time.UTCToLocal before it is compared with now.
         DateTime endOfDateInEST = expDate.AddDays(1).AddHours(6);
         DateTime endOfDateInGMT = Time.UTCToLocal(endOfDateInEST);
         return now.CompareTo(endOfDateInGMT) > 0;
      }

      public static DateTime TranslateDateTimeToReferenceTime(DateTime now)
      {
         // The time goes through Time.LocalToUTC, six hours are subtracted and the time of day is
         // dropped, so a converted 05:59 still belongs to the previous day and 06:00 starts the
         // new one.
         DateTime nowEST = Time.LocalToUTC(now);
         return nowEST.Subtract(TimeSpan.FromHours(6)).Date;
      }

      public static DateTime TranslateNowToReferenceTime()
      {
         return TranslateDateTimeToReferenceTime(DateTime.Now);
      }

      /// <summary>
      /// Every pattern expects the name in single quotes with a space before the month-year code.
      /// The short patterns take a one- or two-digit year and a suffix without digits, so
      /// four-digit names fail them.
      /// </summary>
      static Regex myRegexRegular = new Regex(@"'(?<prefix>[^']+) (?<month>[FGHJKMNQUVXZ])(?<year>[0-9][0-9]?)(?<suffix>[^'0-9]*)'");
      static Regex myRegexInverted = new Regex(@"'(?<prefix>[^']+) (?<year>[0-9][0-9]?)(?<month>[FGHJKMNQUVXZ])(?<suffix>[^'0-9]*)'");
      /// <summary>
      /// LME suffixes have no hyphen before the final -LME.
      /// </summary>
      static Regex myRegexLME = new Regex(@"'(?<prefix>[^']+) (?<year>[0-9][0-9]?)(?<month>[FGHJKMNQUVXZ])(?<suffix>[^'-]*-LME)'");
      /// <summary>
      /// "-1C" contains a digit, which the regular suffix group refuses, so these names need their
      /// own pattern.
      /// </summary>
      static Regex myRegex1C  = new Regex(@"'(?<prefix>[^']+) (?<month>[FGHJKMNQUVXZ])(?<year>[0-9][0-9]?)(?<suffix>-1C)'");
      static Regex myRegexLMEForward = new Regex(@"'(?<root>[^']+) M(?<months>[0-9]+)-LME'");
      static Regex myRegexLME4DigitYear = new Regex(@"'(?<prefix>[^']+) (?<year>[0-9][0-9][0-9][0-9])(?<month>[FGHJKMNQUVXZ])(?<day>[0-9]+)(?<suffix>[^'0-9]*-LME)'");

      /// <summary>
      /// The Full patterns require exactly four year digits and are used to shorten names again.
      /// </summary>
      static Regex myRegexRegularFull = new Regex(@"'(?<prefix>[^']+) (?<month>[FGHJKMNQUVXZ])(?<year>[0-9][0-9][0-9][0-9])(?<suffix>[^'0-9]*)'");
      static Regex myRegexInvertedFull = new Regex(@"'(?<prefix>[^']+) (?<year>[0-9][0-9][0-9][0-9])(?<month>[FGHJKMNQUVXZ])(?<suffix>[^'0-9]*)'");
      static Regex myRegexLMEFull = new Regex(@"'(?<prefix>[^']+) (?<year>[0-9][0-9][0-9][0-9])(?<month>[FGHJKMNQUVXZ])(?<suffix>[^'-]*-LME)'");
      static Regex myRegex1CFull  = new Regex(@"'(?<prefix>[^']+) (?<month>[FGHJKMNQUVXZ])(?<year>[0-9][0-9][0-9][0-9])(?<suffix>-1C)'");
   }
}
