using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Collections;

using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.HistoricRecord;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.PlugIn;

namespace DalleZo.Avalanche.Utility {
    /// <summary>
    /// Builds of returns IValueLink specific implementations for particular types of value links.
    /// </summary>
    public class ValueLinkSource {

        // prefix strings for all currently defined value links
        public const string P_CONSTANT = "txt:";
        public const string P_LONG_NAME = "len:"; // [market:]symbol
        public const string P_SHORT_NAME = "sen:"; // symbol
        public const string P_RECORD_FIELD = "fld:";
        public const string P_RECORD_EXPRESSION = "rec:";
        public const string P_RECORD_EXPRESSION_TIME = "rtm:";
        public const string P_EXPRESSION = "exp:";
        public const string P_EXPRESSION_TIME = "etm:";

        public static readonly string[] P_ALL = new string[] {
			P_CONSTANT,
			P_LONG_NAME,
            P_SHORT_NAME,
			P_RECORD_FIELD,
            P_RECORD_EXPRESSION,
            P_RECORD_EXPRESSION_TIME,
            P_EXPRESSION,
            P_EXPRESSION_TIME
		};
        /// <summary>
        /// Is true if the linkStr matches any of the hardcoded link stype
        /// </summary>
        /// <param name="linkStr"></param>
        /// <returns></returns>
        public static bool IsPredefinedValueLinkPrefix(string linkStr) {
            foreach (string s in P_ALL) {
                if (linkStr.ToUpper().StartsWith(s.ToUpper(), StringComparison.Ordinal)) {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Is true if this linkStr is a link parsable by this valueLink source
        /// </summary>
        /// <param name="linkStr"></param>
        /// <returns></returns>
        public static bool IsValueLinkPrefix(string linkStr) {
            if (IsPredefinedValueLinkPrefix(linkStr)) {
                return true;
            }
            if (IsUserDefinedValueLinkPrefix(linkStr)) {
                return true;
            }
            return false;
        }

        #region RTD Link Stuff


        private static CharacterSet ourRtdParamDelimiterSet = new CharacterSet(",)'\"(");
        private static string ourRtdLinkDecimalSeparator = null;

        /// <summary>
        /// Reads one parameter of an RTD function call and consumes its trailing ',' or ')'. Quoted
        /// text and nested parentheses are copied with their delimiters, so a ',' or ')' inside
        /// them does not end the parameter. For example, the parameters of *Q(f(a,b), LAST) split
        /// into "f(a,b)" and the field.
        /// </summary>
        private static void extractRtdParameter(Parser p, out string param, out bool isLast) {
            StringBuilder sb = new StringBuilder();
            // Holds the delimiter that ended the last read. After the loop it is ',' or ')', and
            // isLast depends on it.
            char delim = '\0';
            // A null delimSet means we are at the top level of the parameter. Otherwise it holds
            // the characters that can close the open quoted or parenthesised section.
            CharacterSet delimSet = null;
            int parenCount = 0;
            while (true) {
                if (delimSet == null) {
                    // Returning null means the text ended before any ',' or ')' was found, so the
                    // call was never closed.
                    string s1 = p.GetUpToDelimiterFromSet(ourRtdParamDelimiterSet, true, out delim);
                    if (s1 == null) {
                        throw new Exception("Unexpected end of RTD link");
                    }
                    sb.Append(s1);
                    if (delim == ',' || delim == ')') {
                        break; // completed
                    }

                    // start of sub-section
                    sb.Append(delim); // the delim is part of the string
                    if (delim == '(') {
                        // enter sub-sec with parentheses, continue
                        delimSet = new CharacterSet(")(");
                        parenCount = 1;
                    } else {
                        // enter other quoted sub-sec
                        delimSet = new CharacterSet(new char[] { delim });
                    }
                } else {
                    string s2 = p.GetUpToDelimiterFromSet(delimSet, false, out delim);
                    if (s2 == null) {
                        throw new Exception("Delimiter " + delim + " not matched with " + delimSet);
                    }
                    sb.Append(s2);
                    sb.Append(delim); // the delim is part of the string
                    if (delim == '(') {
                        ++parenCount;
                    } else if (delim == ')') {
                        // The section closes only when the outermost parenthesis closes. For
                        // example, "(a(b)c)" reaches zero only at its final ')'.
                        if (--parenCount == 0) {
                            delimSet = null; // done, continue with outer loop
                            delim = '\0';
                        }
                    } else {
                        // The matching quote closes a quoted section. Scanning then goes back to
                        // top-level delimiters.
                        delimSet = null;
                        delim = '\0';
                    }
                }
            }
            param = sb.ToString();
            // Only a top-level ')' marks the last parameter. A ')' that closes a nested section
            // has its delim reset to '\0' before the loop continues.
            isLast = (delim == ')');
        }



        
        /// <summary>
        /// Splits "*NAME(p1, p2, ...)" into its name and raw parameters. It returns false when the
        /// leading '*', the name or the '(' is missing. It throws when parameters are unterminated
        /// or text follows the closing ')'.
        /// </summary>
        private static bool tokenizeRtdFunction(string linkStr, out string fnName, out string[] fnParams) {
            fnName = null;
            fnParams = null;
            Parser p = new Parser(linkStr);
            if (!p.SkipChar('*', false, true)) {
                return false;
            }
            fnName = p.GetNameToken(true);
            if (fnName == null) {
                return false;
            }
            if (!p.SkipChar('(', false, true)) {
                return false;
            }
            List<string> lPar = new List<string>();
            bool isLast;
            // At least one parameter is always read, so "*P()" gives a single empty parameter
            // rather than none.
            do {
                string par;
                extractRtdParameter(p, out par, out isLast);
                lPar.Add(par);
            } while (!isLast);
            // any garbage at end?
            string garbage = p.GetRemainingContent(true).TrimEnd();
            if (garbage.Length > 0) {
                throw new Exception("Unexpected " + garbage);
            }
            fnParams = lPar.ToArray();
            return true;
        }

        /// <summary>
        /// Given an array of strings parsed from an RTD link of the type
        /// *Q|S(symbol-name, field-name), this method returns the appropriate
        /// IValueLink
        /// </summary>
        /// <param name="isSnapshot"></param>
        /// <param name="linkStr"></param>
        /// <param name="fnParams"></param>
        /// <returns></returns>
        internal static IValueLink GetRtdQuoteLink(bool isSnapshot, string linkStr, string[] fnParams) {
            // Quote and snapshot links take exactly a symbol and a field. Missing or extra
            // parameters are rejected here.
            if (fnParams.Length != 2) {
                throw new Exception("Expected parameters: <symbol>, <field>");
            }
            string sourceRecordSrc = fnParams[0];
            string sourceRecordFld = fnParams[1];
            RecordField recordFld = RecordFieldSet.MasterSet.FindByRtdName(sourceRecordFld);
            if (recordFld == null) {
                throw new Exception("Field " + sourceRecordFld +" not found");
            }
            // A leading '=' or a known macro name makes the symbol an expression. The link then
            // evaluates a record expression instead of looking up a market record.
            bool isExpression = sourceRecordSrc.StartsWith("=") || MacroManager.Instance.Contains(sourceRecordSrc);
            // check for expression syntax or macro
            if (isExpression) {
                KitSupport.Kit kit = ValueLinkSource.Kit;
                string convertedExpr = ExpressionConverter.ConvertExpression(sourceRecordSrc, kit);
                RecordDataSource rds = RecordFunctions.RecordExpressionCreator.Create(convertedExpr, kit, true);
                return new RecordExpressionValueLink(linkStr, rds, recordFld);
            }
            // perfectly normal link
            if (recordFld == StandardRecordFields.SYMBOL) {
                return new ShortErgonomicNameValueLink(linkStr, sourceRecordSrc, isSnapshot);
            }



            // Analytics fields need a record built through an analytics template. The default
            // Black Scholes template is used here with no parameters. Other fields use the plain
            // base record.
            if (PlugIn.RecordAnalyticsManager.Instance.IsAnalyticsRecordField(recordFld)) {
                string defaultTemplateName = "Black Scholes";
                string[] analyticsParams = new string [] {};

                Record analyticsRecord = LinkRecordCache.Instance.GetRecord(sourceRecordSrc, isSnapshot, defaultTemplateName, analyticsParams);
                return new RecordFieldLink(linkStr, analyticsRecord, recordFld);
            }
            else {
                Record baseRecord = LinkRecordCache.Instance.GetBaseRecord(sourceRecordSrc, isSnapshot);
                return new RecordFieldLink(linkStr, baseRecord, recordFld);
            }
        }

        internal static void parseFillOption(Parser p, out EFillOption fillOpt) {
            if (p.SkipChar('F', true, false)) {
                fillOpt = EFillOption.Forward;
            } else if (p.SkipChar('B', true, false)) {
                fillOpt = EFillOption.Backwards;
            } else if (p.SkipChar('I', true, false)) {
                fillOpt = EFillOption.Interpolate;
            } else {
                fillOpt = EFillOption.None;
            }            
        }

        /// <summary>
        /// Parses options from the input string.  Valid format is:
        ///  T [ F | B | I ]  # specifies tick aggregation with fill if any
        /// I [ F | B | I ] [ n ]   # specifies intraday aggregation with fill if any
        /// D                     # specifies daily aggregation
        /// W                     # specifies weekly aggregation
        /// M                     # specifies monthly aggregation
        /// </summary>
        /// strAgg the string search
        /// <param name="agg"></param>
        /// <returns></returns>
        internal static bool parseAggregation(string strAgg, out Aggregation agg, out EFillOption fillOpt, out string[] aggDecorators) {
            bool retVal = true;
            Parser p = new Parser(strAgg);
            if (p.SkipChar('T', true, true)) {
                parseFillOption(p, out fillOpt);
                agg = Aggregation.Tick;
            } else if (p.SkipChar('I', true, true)) {                
                parseFillOption(p, out fillOpt);
                // With no minute count, intraday means 1-minute bars. "I" gives Intraday1min and
                // "I15" gives 15-minute intraday.
                if (!p.IsNextDigit(true)) {
                    agg = Aggregation.Intraday1min;
                } else {
                    string intradayMinute = p.GetInt(true);
                    int nIntradayMin = int.Parse(intradayMinute);
                    agg = new Aggregation(AggregationType.Intraday, nIntradayMin);
                }
            } else if (p.SkipChar('D', true, true)) {
                parseFillOption(p, out fillOpt);
                agg = Aggregation.Daily;
            } else if (p.SkipChar('W', true, true)) {
                parseFillOption(p, out fillOpt);
                agg = Aggregation.Weekly;
            } else if (p.SkipChar('M', true, true)) {
                parseFillOption(p, out fillOpt);
                agg = Aggregation.Monthly;
            } else {
                fillOpt = EFillOption.None;
                agg = Aggregation.Daily;
                retVal = false;
            }

            // see if there is a decorator
            if (!extractAggDecorators(p, out aggDecorators)) {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Extracts Intraday Decorator parameters if any and returns a StringArray of the results
        /// </summary>
        /// <param name="p"></param>
        /// <param name="decorators"></param>
        /// <returns></returns>
        internal static bool extractAggDecorators(Parser p, out string[] decorators) {
            List<string> ldec = new List<string>();
            bool retVal = true;
            // Collects each "[...]" group in order. An unclosed '[' stops the scan and returns
            // false, keeping the groups read so far.
            while (p.SkipChar('[', false, true)) {
                string dec = p.GetUpToDelimiter(']', true);
                if (dec == null) {
                    retVal = false;
                    break;
                }
                ldec.Add(dec);
            }
            decorators = ldec.ToArray();
            return retVal;
        }

        internal static bool parseTimeOfDayRange(string s, out TimeOfDayRange todRange) {
            TimeOfDayRange tod = new TimeOfDayRange();
            bool retVal = tod.TrySetString(s);
            if (!retVal) {
                todRange = null;
            } else {
                todRange = tod;
            }
            return retVal;
        }

        internal static bool parseDayOfWeekMask(string s, out DayOfWeekMask dowMask) {
            DayOfWeekMask mask = new DayOfWeekMask();
            bool retVal = mask.SetString_Digits(s);
            if (!retVal) {
                dowMask = null;
            } else {
                dowMask = mask;
            }
            return retVal;
        }
        /// <summary>
        /// Parses the decorators, expecting currently either  or the actual bytes of an overriden
        /// day of week mask and the time-of-day range for the fill (only applies to intraday)
        /// </summary>
        /// <param name="decorators"></param>
        internal static bool parseAggDecorators(string[] decorators, out TimeOfDayRange todRange, out DayOfWeekMask dowMask) {
            todRange = null;
            dowMask = null;
            bool retVal = true;
            // if we are here, then we need Time of day
            if (decorators != null) {
                Parser p = new Parser();
                foreach (string s in decorators) {
                    p.StringToParse = s;
                    if (p.SkipLiteral("tr:", true, true)) {
                        if (!parseTimeOfDayRange(p.GetRemainingContent(true), out todRange)) {
                            retVal = false;
                        }
                    } else if (p.SkipLiteral("dow:", true, true)) {
                        if (!parseDayOfWeekMask(p.GetRemainingContent(true), out dowMask)) {
                            retVal = false;
                        }
                    }
                    // backwards compatibility, without any prefix we assume it is the time of day range
                    else if (!parseTimeOfDayRange(s, out todRange)) {
                        retVal = false;
                    }
                    // Once both a range and a mask have been set, any remaining decorators are
                    // ignored.
                    if (todRange != null && dowMask != null) {
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// True only for intraday aggregation strings whose next letter is F, such as "IF5". "I5"
        /// and "DF" give false.
        /// </summary>
        internal static bool parseIsIntradayFill(string strAgg) {
            Parser p = new Parser(strAgg);
            if (!p.SkipChar('I', true, true)) {
                return false;
            }
            return p.SkipChar('F', true, false);
        }

        /// <summary>
        /// Returns the trimmed text inside the first brackets of an intraday aggregation, after the
        /// optional F and minute count. It returns "" for non-intraday strings, missing brackets or
        /// an unclosed bracket.
        /// </summary>
        internal static string parseIntradayTimeRange(string strAgg) {
            Parser p = new Parser(strAgg);
            if (!p.SkipChar('I', true, true)) {
                return "";
            }
            p.SkipChar('F', true, false);
            p.SkipInt(true);
            // now the brackets
            if (!p.SkipChar('[', false, true)) {
                return "";
            }
            string rng = p.GetUpToDelimiter(']', true);
            if (rng == null) {
                return "";
            }
            // return the whole brackets, but cleaned up.  empty string if not
            // specified
            return rng.Trim();
        }

        /// <summary>
        /// Parses a Date from an input string.  If the input is in OLE date format
        /// (which is just a double cast to a string), then the parse type is ole.
        /// Otherwise it is assumed that the date is parsable according to DateTime.Parse
        /// </summary>
        /// <param name="strOleDate"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        internal static bool ParseOleDate(string strOleDate, ref DateTime dt) {
            if (strOleDate.Length == 0) {
                return false;
            }
            foreach (char c in strOleDate) {
                if (!char.IsDigit(c)) {
                    return false;
                }
            }
            double oleDateVal = double.Parse(strOleDate);
            dt = DateTime.FromOADate(oleDateVal);
            return true;
        }

        /*
         * 
                *H("C","LAST", "B", 36163, 0)

         * */
        /// <summary>
        /// Creates RTD History link from parsed output.
        /// 
        /// Format is:
        /// 
        ///  *H(symbol, field, aggregation_text,
        ///   start_date [optional], bar_index [optional]);
        /// 
        ///  
        /// symbol - is the symbol name
        /// field - is the ester field - e.g., LAST, OPEN, HIGH, LOW, CLOSE, VOLUME
        ///         Master List contained in RecordFieldSet.MasterSet
        /// aggregration_text - is the symbol aggregration.  The spec is:
        ///   AGGREGATION(,) :
        ///                        | T [ F [ B | I] ] # specifies tick aggregation with fill if any
        ///                        | I [ F [ B | I] ] [2- 5, 10, 15, 30]  # specifies intraday aggregation with fill if any
        ///                        | D                                     # specifies daily aggregation
        ///                        | W                                     # specifies weekly aggregation
        ///                        | M                                     # specifies monthly aggregation
        ///                        |
        ///   F - fill with previous value
        ///   B - fill with next value
        ///   I - fill with previous interpolate with next value (if possible) else previous value
        ///   
        ///  For intraday agg, you can restrict the fill by supplying a time-of-day string
        ///  
        ///  *H(symbol, field, aggregration_text,
        ///   start_date [optional], bar_index [optional]);
        ///  
        ///  I F 5[0900-1300]
        ///  
        ///   date_spec  - is specified only if Data_Type is intraday and aggregation type
        ///   is FIXED_INTERVAL_TIME.  It is not parsed by this function; rather the portion inside
        ///   the brackets is extracted in this format.
        ///   
        /// 
        ///   date_spec should not be specified otherwise
        ///  
        ///   start_date - Date.Parse is used for the parse method
        ///  
        ///   bar_index - specifies an index from the current bar back.  0 is the 
        ///     current bar, 1 is the previous, 2 is the previous before that, etc.
        ///     If this parameter is not specifed, it defaults to 0.
        /// </summary>
        /// <param name="linkStr"></param>
        /// <param name="fnParams"></param>
        /// <returns></returns>
        internal static IValueLink GetRtdHistoryLink(string linkStr, string[] fnParams) {
            // The symbol and field are required. Aggregation, start date and bar index are
            // optional and default to "D", undefined and 0.
            if (fnParams.Length < 2) {
                throw new Exception("Expected at least 2 parameters");
            }
            if (fnParams[0].Trim() == "") {
                throw new Exception("Missing Symbol Name");
            }

            string symNameForHistRec = fnParams[0];
            bool isExpression = symNameForHistRec.StartsWith("=") || MacroManager.Instance.Contains(symNameForHistRec);
            SymbolName vqd = new SymbolName(symNameForHistRec);
            string sourceRecordFld = fnParams[1];
            RecordField fldToUse = RecordFieldSet.MasterSet.FindByRtdName(sourceRecordFld);
            // An unknown field is allowed for expressions. Their field is resolved later against
            // the fields of the expression's time series.
            if (fldToUse == null && !isExpression) {
                throw new Exception("Field " + sourceRecordFld + " not found");
            }

            // parse high level parameters
            string strAgg = (fnParams.Length >= 3) ? fnParams[2] : "D";
            Aggregation agg;
            EFillOption fillOpt;
            string[] aggDecorators;
            // Parse results are not checked here. An unrecognised aggregation falls back to Daily,
            // and a bad decorator leaves its range or mask null.
            parseAggregation(strAgg, out agg, out fillOpt, out aggDecorators);
            TimeOfDayRange todRange;
            DayOfWeekMask dowMask;
            parseAggDecorators(aggDecorators, out todRange, out dowMask);

            // test fill option and time of day range for intraday
            if (agg.IsIntraday && todRange==null && fillOpt != EFillOption.None) {
                todRange = TimeOfDayRange.FULL;
            }


            // parse dates etc.
            string strStartDate = (fnParams.Length >= 4) ? fnParams[3] : "";
            DateTime startDate = Value.UndefinedDateTime;
            // Digit-only start dates are read as OLE dates and skip the year check below. Anything
            // else goes through DateTime.Parse with the current culture and must fall between
            // 1902-01-01 and 2038-01-01.
            if (strStartDate.Length > 0 && !ParseOleDate(strStartDate, ref startDate)) {
                startDate = DateTime.Parse(strStartDate);
                // check magic numbers for date in years 2037 and 1902
                if (startDate < new DateTime(1902, 1, 1) || startDate > new DateTime(2038, 1, 1)) {
                    throw new Exception("Invalid Date");
                }
            }
            // A missing or empty fifth parameter means bar 0, the current bar. A non-numeric value
            // throws, and the caller turns that into an invalid link.
            string strBarIndex = (fnParams.Length >= 5) ? (fnParams[4].Length > 0 ? fnParams[4] : "0") : "0";
            int barIndex = Int32.Parse(strBarIndex);

            KitSupport.Kit kit = ValueLinkSource.Kit;
            // The historic record factory must be set up with the current kit before any historic
            // record is requested.
            HistoricRecord.HistoricRTDRecordFactory.InitializeIfNeeded(kit);

            // non-expression
            if (!isExpression) {
                Record hRec = HistoricRecord.HistoricRTDRecordFactory.Instance.GetHistoricRecordFor(vqd, agg, fillOpt, dowMask, todRange, startDate, barIndex);
                return new RecordFieldLink(linkStr, hRec, fldToUse, true);
            }
            string convertedExpr = ExpressionConverter.ConvertExpression(symNameForHistRec, kit);
            TimeSeriesProperties tsProps = new SimpleTimeSeriesProperties(agg);
            FunctionCollection fnColl = DalleZo.Avalanche.Charts.Expressions.ChartDataSourceCreator.GetLayerObjectExpressionFunctions(kit, tsProps);
            DalleZo.Avalanche.Charts.ChartDataSource adSrc = DalleZo.Avalanche.Charts.Expressions.ChartDataSourceCreator.Create(fnColl, convertedExpr, kit, tsProps, true);
            TimeSeries cst = adSrc.GetTimeSeries();

            TimeSeriesField? tsf = null;
            // Matching is case-insensitive. If several fields match, the last one wins.
            foreach(TimeSeriesField field in adSrc.Fields) {
                if (field.Name.ToUpper() == sourceRecordFld.ToUpper()) {
                    fldToUse = new RecordField(field.Name, field.Name, field.FieldType);
                    tsf = field;
                }
            }
            // An expression whose series has no field of the requested name is an error. No
            // default field is used.
            if (tsf.HasValue) {
                TimeSeriesBasedRecord recForExpression = new TimeSeriesBasedRecord(cst, tsf.Value, barIndex);
                return new RecordFieldLink(linkStr, recForExpression, fldToUse, true);
            }
            else {
                throw new Exception("Unknown field " + sourceRecordFld);
            }
        }

        
        /// <summary>
        /// Some meta info about publisher for user to look at
        /// </summary>
        /// <returns></returns>
        internal static IValueLink GetRtdPublisherFieldListLink(string linkStr) {
            StringBuilder result = new StringBuilder();
            foreach (RecordField fld in RecordFieldSet.MasterSet.AsArray) {
                if (!fld.IsPresentable) {
                    continue;
                }
                string rtdName = fld.RtdName.Trim();
                if (rtdName.Length == 0) {
                    continue;
                }
                result.Append("Q").Append('|')
                    .Append(fld.RtdFieldType).Append('|')
                    .Append(rtdName).Append('|')
                    .Append(fld.Caption).Append('|')
                    .Append(fld.Description).Append('\n');
            }
            HistoricRecord.HistoricRTDRecord.BuildRtdPublisherFieldListInfo(result);
            return new ConstantValueLink(linkStr, result.ToString());
        }

        internal static IValueLink GetRtdPublisherFeatureListLink(string linkStr) {
            // Advertises that history links accept an intraday time range decorator.
            return new ConstantValueLink(linkStr, "Feature=IntradayTimeRange;;");
        }

        internal static IValueLink GetRtdPublisherExgListLink(string linkStr) {
            return SymbolLookupValueLinkSource.Instance.GetExgListLink(linkStr);
        }

        internal static IValueLink GetRtdPublisherRootListLink(string linkStr) {
            return SymbolLookupValueLinkSource.Instance.GetRootListLink(linkStr);
        }

        internal static IValueLink GetRtdPublisherTypeListLink(string linkStr) {
            return SymbolLookupValueLinkSource.Instance.GetTypeListLink(linkStr);
        }
        internal static IValueLink GetRtdPublisherMarketListLink(string linkStr) {
            return SymbolLookupValueLinkSource.Instance.GetMarketListLink(linkStr);
        }

        internal static IValueLink GetRtdPublisherClassListLink(string linkStr) {
            return SymbolLookupValueLinkSource.Instance.GetClassListLink(linkStr);
        }

        internal static IValueLink GetRtdPublisherSrchFilterListLink(string linkStr) {
            return SymbolLookupValueLinkSource.Instance.GetSrchFilterListLink(linkStr);
        }

        internal static IValueLink GetRtdPublisherAutoSuggestTypeListLink(string linkStr) {
            return AutoSuggestValueLinkSource.Instance.GetAutoSuggestTypeListLink(linkStr);
        }
        /// <summary>
        /// Returns full info which is dependent on first param
        /// </summary>
        /// <param name="linkStr"></param>
        /// <param name="fnParams"></param>
        /// <returns></returns>
        internal static IValueLink GetRtdPublisherInfoLink(string linkStr, string[] fnParams) {
            // Dispatches on the first parameter, case-insensitively. Any further parameters are
            // ignored. An empty list or an unknown command throws.
            if (fnParams.Length > 0) {
                string cmd = fnParams[0].ToUpper(CultureInfo.InvariantCulture);
                if (cmd == "FIELDLIST") {
                    return GetRtdPublisherFieldListLink(linkStr);
                }
                if (cmd == "FEATURELIST") {
                    return GetRtdPublisherFeatureListLink(linkStr);
                }
                if (cmd == "EXGLIST") {
                    return GetRtdPublisherExgListLink(linkStr);
                }
                if (cmd == "ROOTLIST") {
                    return GetRtdPublisherRootListLink(linkStr);
                }
                if (cmd == "TYPELIST") {
                    return GetRtdPublisherTypeListLink(linkStr);
                }
                if (cmd == "MARKETLIST") {
                    return GetRtdPublisherMarketListLink(linkStr);
                }
                if (cmd == "CLASSLIST") {
                    return GetRtdPublisherClassListLink(linkStr);
                }
                if (cmd == "SRCHFILTERLIST") {
                    return GetRtdPublisherSrchFilterListLink(linkStr);
                }
                if (cmd == "ASTYPELIST") {
                    return GetRtdPublisherAutoSuggestTypeListLink(linkStr);
                }
            }
            throw new Exception("Unknown info field");
        }

        private static double rtdParsePercentParam(int paramIndex, string paramName, bool isOptional, string paramValue) {
            // An empty optional value gives NaN. An empty required value falls through to the
            // parse and fails.
            if (isOptional && paramValue.Length == 0) {
                return double.NaN;
            }
            try {
                // A trailing '%' divides by 100, so "5%" and "0.05" both give 0.05. Parsing uses
                // the invariant culture, so the decimal point must be '.'.
                if (paramValue.EndsWith("%")) {
                    return double.Parse(paramValue.Substring(0, paramValue.Length - 1).Trim() , System.Globalization.CultureInfo.InvariantCulture)/ 100.0d;
                }
                return double.Parse(paramValue.Trim(), System.Globalization.CultureInfo.InvariantCulture);
            } catch (Exception) {
                throw new Exception("Percent value parsing error: '" + paramValue + "' for parameter " + paramName);
            }
        }

        /// <summary>
        /// Both null and whitespace-only parameters count as absent.
        /// </summary>
        private static string rtdNullParamIfEmpty(string param) {
            if (param == null) {
                return null;
            }
            if (param.Trim().Length == 0) {
                return null;
            }
            return param;
        }

        /// <summary>
        /// Indexes past the end count as absent, so optional trailing parameters may be left out.
        /// </summary>
        private static string rtdGetParam(string[] fnParams, int index) {
            if (index >= fnParams.Length) {
                return null;
            }
            return rtdNullParamIfEmpty(fnParams[index]);
        }

        /// <summary>
        /// Given an array of strings parsed from an RTD link of the type
        /// *QBS|SBS(symbol-name, field-name), this method returns the appropriate
        /// IValueLink as described for analytic fields
        /// Currently option-interest-rate as a percentage, and dividend interest
        /// rate as a percentage (for stocks) are also supported.
        /// Also if the field name specified is a base field (not an analytic
        /// field), then the params to analytic calculations are ignored
        /// </summary>
        /// <param name="isSnapshot"></param>
        /// <param name="linkStr"></param>
        /// <param name="fnParams"></param>
        /// <returns></returns>
        internal static IValueLink GetRtdBlackScholesQuoteLink(bool isSnapshot, string linkStr, string[] fnParams) {
            // Two to six parameters: symbol and field, then optional option rate, dividend rate,
            // option implied-vol price field and underlying implied-vol price field. Empty ones
            // become null.
            if (fnParams.Length < 2 || fnParams.Length > 6) {
                throw new Exception("Expected parameters: <symbol>, <field>, [<option-interest-rate>], [<dividend-interest-rate>], [<option-ImpVol-price>], [<under-ImpVol-price>]");
            }
            string sourceRecordSrc = rtdGetParam(fnParams, 0);
            string sourceRecordFld = rtdGetParam(fnParams, 1);
            string optInterestRate = rtdGetParam(fnParams, 2);
            string divInterestRate = rtdGetParam(fnParams, 3);
            string optImpVolPriceFld = rtdGetParam(fnParams, 4);
            string undImpVolPriceFld = rtdGetParam(fnParams, 5);
            if (sourceRecordSrc == null) {
                throw new Exception("Symbol name not specified");
            }
            if (sourceRecordFld == null) {
                throw new Exception("Field name not specified");
            }
            RecordField recordFld = RecordFieldSet.MasterSet.FindByRtdName(sourceRecordFld);
            if (recordFld == null) {
                throw new Exception("Field " + sourceRecordFld + " not found");
            }


            // check if analytic field or base field
            string templateParam = "Black Scholes";
            string[] analyticsParams = new string[] { optInterestRate, divInterestRate, optImpVolPriceFld, undImpVolPriceFld };
            Record analyticsRecord;

            // A base field ignores the analytics parameters and reads the plain record. A field
            // that is neither base nor analytics yields an invalid link instead of throwing.
            if (PlugIn.RecordAnalyticsManager.Instance.IsBaseRecordField(sourceRecordFld)) {
                // is base record field, ignore the analytic params and call
                // the method for a base record 
                analyticsRecord = LinkRecordCache.Instance.GetBaseRecord(sourceRecordSrc, isSnapshot);
            }
            else if (PlugIn.RecordAnalyticsManager.Instance.IsAnalyticsRecordField(sourceRecordFld)) {
                analyticsRecord = LinkRecordCache.Instance.GetRecord(sourceRecordSrc, isSnapshot, templateParam, analyticsParams);
            }
            else {
                // not a base nor analytic record
                return new InvalidValueLink(linkStr, "Unknown field name: " + sourceRecordFld);
            }

            return new RecordFieldLink(linkStr, analyticsRecord, recordFld);
        }


        /// <summary>
        /// Attempts to create value links of the form "*Q|S (sym-name, fld-name)"
        /// If the expression is not of the correct form, this method returns an invalid link
        /// </summary>
        /// <param name="kit"></param>
        /// <param name="linkStr"></param>
        /// <returns></returns>
        internal static IValueLink GetRtdFunctionLink(Kit kit, string linkStr) {
            try {
                string fnName;
                string[] fnParams;
                // Every failure in this method, including exceptions from the builders, comes back
                // as an InvalidValueLink prefixed "RTD Link Error - ". The method does not throw.
                if (!tokenizeRtdFunction(linkStr, out fnName, out fnParams)) {
                    throw new Exception("Functional format not recognized");
                }
                IValueLink resultLink;
                string fnNameUpper = fnName.ToUpper(CultureInfo.InvariantCulture);
                switch (fnNameUpper) {
                    case "Q":// Quote
                        resultLink = GetRtdQuoteLink(false, linkStr, fnParams);
                        break;
                    case "S":// Snapshot
                        resultLink = GetRtdQuoteLink(true, linkStr, fnParams);
                        break;
                    case "H":// History
                        resultLink = GetRtdHistoryLink(linkStr, fnParams);
                        break;
                    case "QBS":// Quote Black Scholes
                        resultLink = GetRtdBlackScholesQuoteLink(false, linkStr, fnParams);
                        break;
                    case "SBS":// Snapshot Black Scholes
                        resultLink = GetRtdBlackScholesQuoteLink(true, linkStr, fnParams);
                        break;
                    case "P":// Publisher Info functions
                        resultLink = GetRtdPublisherInfoLink(linkStr, fnParams);
                        break;
                    default:
                        // try source registrations
                        // bind vallink registrations if not there
                        SymbolLookupValueLinkSource.RegisterIfNeeded();
                        AutoSuggestValueLinkSource.RegisterIfNeeded();
                        IValueLink ivlDispResult = dispatchRtdLink(linkStr, fnNameUpper, fnParams);
                        if (ivlDispResult == null) {
                            throw new Exception("Function name not recognized");
                        }
                        resultLink = ivlDispResult;
                        break;
                }
                return resultLink;
            } catch (Exception e) {
                IValueLink linkForE = new InvalidValueLink(linkStr, "RTD Link Error - " + e.Message);
                return linkForE;
            }
        }

        /// <summary>
        /// Creates value links of the form "=expression[.fieldName]"
        /// If no valid field name follows the last dot, the whole link is the expression and LAST is used
        /// </summary>
        /// <param name="kit"></param>
        /// <param name="linkStr"></param>
        /// <returns></returns>
        internal static IValueLink GetRtdExpressionLink(Kit kit, string linkStr) {
            string srcRec = null;
            string srcFld = null;
            // Only the last dot is considered, and a dot at position 0 is ignored. For example,
            // "=A+B.HIGH" splits into expression "=A+B" and field HIGH when HIGH is a known field.
            int lastDotPos = linkStr.LastIndexOf('.');
            if (lastDotPos > 0) {
                // check to see if right part is a valid field name
                srcFld = linkStr.Substring(lastDotPos+1).ToUpper(CultureInfo.InvariantCulture).Trim();
                RecordField fldInfo = RecordFieldSet.MasterSet.FindByRtdName(srcFld);
                if (fldInfo != null) {
                    // valid field
                    srcRec = linkStr.Substring(0, lastDotPos).ToUpper(CultureInfo.InvariantCulture).Trim();
                }
                // else invalid - srcRec stays null and we will assume full link is
                // the expression and default to LAST
            }
            // Without a valid trailing field, the whole uppercased link is the expression and LAST
            // is read.
            if (srcRec == null) {
                srcRec = linkStr.ToUpper(CultureInfo.InvariantCulture);
                srcFld = "LAST";
            }
            string[] fnParams = new string[] { srcRec, srcFld };
            return GetRtdQuoteLink(false, linkStr, fnParams);
        }

        /// <summary>
        /// Attempts to create value links of the form "* <exgId><rootId>[<contractId>].<fieldName>"
        /// If the expression is not of the correct form, this method returns an invalid link
        /// </summary>
        /// <param name="kit"></param>
        /// <param name="linkStr"></param>
        /// <returns></returns>
        internal static IValueLink GetRtdFieldLink(Kit kit, string linkStr) {
            // A link with no dot, or one that starts with a dot, cannot name a field. For example,
            // "IBM.LAST" splits into symbol "IBM" and field "LAST", both uppercased.
            int lastDotPos = linkStr.LastIndexOf('.');
            if (lastDotPos <= 0) {
                return new InvalidValueLink(linkStr, "RTD field link not recognized");
            }
            string srcRec = linkStr.Substring(0, lastDotPos).ToUpper(CultureInfo.InvariantCulture).Trim();
            string srcFld = linkStr.Substring(lastDotPos + 1).ToUpper(CultureInfo.InvariantCulture).Trim();

            string[] fnParams = new string[] { srcRec, srcFld };
            return GetRtdQuoteLink(false, linkStr, fnParams);
        }

        /// <summary>
        /// linkStr is *Q|S(symbol,field), =expression[.field] or symbol.field
        /// </summary>
        public static IValueLink GetRtdLink(Kit kit, string linkStr) {
            // The first character picks the form: '*' for function links, '=' for expressions,
            // otherwise symbol.field. Errors become invalid links rather than exceptions.
            try {
                if (linkStr.StartsWith("*")) {
                    return GetRtdFunctionLink(kit, linkStr);
                }
                if (linkStr.StartsWith("=")) {
                    return GetRtdExpressionLink(kit, linkStr);
                }
                return GetRtdFieldLink(kit,linkStr);
            } catch (Exception e) {
                return new InvalidValueLink(linkStr, "RTD link error: " + e.Message);
            }
        }

        /// <summary>
        /// Parameter separator for spreadsheet RTD formulas. It is ';' when the current culture
        /// uses ',' as the decimal separator, and ',' otherwise. The value is computed once and
        /// cached for the life of the process, so a later culture change is not picked up.
        /// </summary>
        private static string getRtdLinkParamSeparator() {
            if (ourRtdLinkDecimalSeparator == null) {
                bool commaSeparateParam = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",";
                // by default, we assume comma seperation.
                // revert if locale has a decimal separator 
                ourRtdLinkDecimalSeparator = commaSeparateParam ? ";" : ",";
            }
            return ourRtdLinkDecimalSeparator;
        }
        private static string getRtdLinkStringInternal(string[] paramList) {
            StringBuilder sb = new StringBuilder();
            sb.Append("=RTD(\"ESRTD\"");
            sb.Append(getRtdLinkParamSeparator());
            foreach (string s in paramList) {
                sb.Append(getRtdLinkParamSeparator());
                // Null or empty parameters are written as nothing between separators, which leaves
                // an empty argument in the formula.
                if (s != null && s.Length > 0) {
                    sb.Append("\"");
                    sb.Append(s);
                    sb.Append("\"");
                }
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Puts the RTD function name in front of its parameters.
        /// </summary>
        public static string GetRtdLinkString(string rtdFn, string[] rtdParams) {
            ArrayList arr = new ArrayList();
            arr.Add(rtdFn);
            arr.AddRange(rtdParams);
            return getRtdLinkStringInternal((string[])arr.ToArray(typeof(string)));
        }

        public static string GetRtdLinkString(params string[] paramList) {
            return getRtdLinkStringInternal(paramList);
        }

        /// <summary>
        /// isSnapshot is not used here. The result is the plain symbol, field pair.
        /// </summary>
        public static string GetRtdFieldLinkString(string symbolName, string fieldName, bool isSnapshot) {
            return GetRtdLinkString(symbolName, fieldName);
        }

        public static string GetRtdQuoteLinkString(string symbolName, string fieldName, bool isSnapshot) {
            return GetRtdLinkString(isSnapshot ? "*S" : "*Q", symbolName, fieldName);
        }


        public static string GetRtdHistLinkString(string symbolName, string fieldName, Aggregation agg, DateTime startDate, int index) {
            string strAgg;
            switch (agg.AggregationType) {
                case AggregationType.Tick:
                    strAgg = "T";
                    break;
                case AggregationType.BidsAsksAndTrades:
                    strAgg = "B";
                    break;
                case AggregationType.Intraday:
                    // One-minute intraday is written as plain "I", matching the parser's default.
                    // For example, 5 minutes gives "I5".
                    strAgg = "I" + (agg.IntradayMinutes > 1 ? agg.IntradayMinutes.ToString(CultureInfo.InvariantCulture) : "");
                    break;
                case AggregationType.Daily:
                    strAgg = "D";
                    break;
                case AggregationType.Weekly:
                    strAgg = "W";
                    break;
                case AggregationType.Monthly:
                    strAgg = "M";
                    break;
                case AggregationType.Quarterly:
                    strAgg = "Q";
                    break;
                case AggregationType.Semiannually:
                    strAgg = "S";
                    break;
                case AggregationType.Annually:
                    strAgg = "A";
                    break;
                default:
                    strAgg = "";
                    break;
            }
            // The start date uses the current culture's short date format, which the history
            // parser reads back with DateTime.Parse.
            string startStr = startDate.ToShortDateString();
            string indexStr = index.ToString(CultureInfo.InvariantCulture);

            return GetRtdLinkString(symbolName, fieldName, strAgg, startStr, indexStr);
        }
        
        public static string GetRtdBlackScholesLinkString(string symbolName, string fieldName, bool isSnapshot, 
                                                            double interestRate, double dividendRate, 
                                                            string optImpVolPriceFld, string undImpVolPriceFld) {
            string fnName = isSnapshot ? "*SBS" : "*QBS";
            // Undefined rates become null and are written as empty arguments. The parser then
            // treats them as absent.
            string optInterest = Value.IsDefined(interestRate) ? interestRate.ToString(CultureInfo.InvariantCulture) : null;
            string divInterest = Value.IsDefined(dividendRate) ? dividendRate.ToString(CultureInfo.InvariantCulture) : null;
            return GetRtdLinkString(fnName, symbolName, fieldName, optInterest, divInterest, optImpVolPriceFld, undImpVolPriceFld);
        }

        #endregion

        #region Utilities for Avalanche Pack user/code      

        public static bool IsBaseRecordField(string fldName) {
            return PlugIn.RecordAnalyticsManager.Instance.IsBaseRecordField(fldName);
        }
        public static bool IsBaseRecordField(RecordField fld) {
            return PlugIn.RecordAnalyticsManager.Instance.IsBaseRecordField(fld);
        }

        public static bool IsAnalyticsRecordField(string fldName) {
            return PlugIn.RecordAnalyticsManager.Instance.IsAnalyticsRecordField(fldName);
        }
        public static bool IsAnalyticsRecordField(RecordField fld ) {
            return PlugIn.RecordAnalyticsManager.Instance.IsAnalyticsRecordField(fld);
        }
        #endregion

        /// <summary>
        /// Links marked for preprocessing are wrapped in a proxy instead of being resolved now.
        /// Record field and record expression links get the second proxy type.
        /// </summary>
        public static IValueLink GetLink(string linkStr, bool isSnapshot) {
            if (ValueLinkPreProcessor.IsForPreProcessing(linkStr)) {
                if (IsPPProxy2LinkPrefix(linkStr)) {
                    return new ValueLinkPPProxy2(linkStr, isSnapshot, null);
                }
                return new ValueLinkPPProxy(linkStr, isSnapshot, null);
            }
            return GetLinkInternal(linkStr, isSnapshot);
        }

        public static IValueLink GetLink(string linkStr, Kit localKit) {
            if (ValueLinkPreProcessor.IsForPreProcessing(linkStr)) {
                if (IsPPProxy2LinkPrefix(linkStr)) {
                    return new ValueLinkPPProxy2(linkStr, false, localKit);
                }
                return new ValueLinkPPProxy(linkStr, false, localKit);
            }
            return GetLinkInternal(linkStr, localKit);
        }

        /// <summary>
        /// Only fld:, rec: and rtm: links use the second proxy type. Every other prefix, or no
        /// known prefix, gives false.
        /// </summary>
        private static bool IsPPProxy2LinkPrefix(string s) {
            if (s.StartsWith(P_CONSTANT)) return false;
            if (s.StartsWith(P_LONG_NAME)) return false;
            if (s.StartsWith(P_SHORT_NAME)) return false;
            if (s.StartsWith(P_RECORD_FIELD)) return true;
            if (s.StartsWith(P_RECORD_EXPRESSION)) return true;
            if (s.StartsWith(P_RECORD_EXPRESSION_TIME)) return true;
            if (s.StartsWith(P_EXPRESSION)) return false;
            if (s.StartsWith(P_EXPRESSION_TIME)) return false;
            return false;
        }

        /// <summary>
        /// Tries each built-in prefix in turn, then registered sources. Exceptions from any builder
        /// become an ErrorValueLink carrying the formatted exception, so the method does not throw.
        /// </summary>
        internal static IValueLink GetLinkInternal(string linkStr, bool isSnapshot) {
            try {
                AnalyticsSignatureParser vlp = new AnalyticsSignatureParser(linkStr);
                IValueLink vlnk;
                if (vlp.SkipLiteral(P_CONSTANT, true, false)) {
                    // Constant text keeps its raw remainder, unlike the other prefixes, which pass
                    // true to GetRemainingContent.
                    vlnk = new ConstantValueLink(linkStr, vlp.GetRemainingContent(false));
                } else if (vlp.SkipLiteral(P_LONG_NAME, true, false)) {
                    // [market:]symbol
                    vlnk = new LongErgonomicNameValueLink(linkStr, vlp.GetRemainingContent(true), isSnapshot);
                } else if (vlp.SkipLiteral(P_SHORT_NAME, true, false)) {
                    // symbol
                    vlnk = new ShortErgonomicNameValueLink(linkStr, vlp.GetRemainingContent(true), isSnapshot);
                } else if (vlp.SkipLiteral(P_RECORD_FIELD, true, false)) {
                    vlnk = GetRecordFieldLink(linkStr, vlp, isSnapshot);
                } else if (vlp.SkipLiteral(P_RECORD_EXPRESSION, true, false)) {
                    vlnk = GetRecordExpressionFieldLink(linkStr, vlp.GetRemainingContent(true));
                } else if (vlp.SkipLiteral(P_EXPRESSION, true, false)) {
                    vlnk = new ExpressionValueLink(linkStr, vlp.GetRemainingContent(true));
                } else if (vlp.SkipLiteral(P_EXPRESSION_TIME, true, false)) {
                    vlnk = new ExpressionTimeValueLink(linkStr, vlp.GetRemainingContent(true));
                } else if (vlp.SkipLiteral(P_RECORD_EXPRESSION_TIME, true, false)) {
                    vlnk = GetRecordExpressionTimeLink(linkStr, vlp.GetRemainingContent(true));
                } else if (IsUserDefinedValueLinkPrefix(linkStr)) {
                    IValueLinkSource ivls = getSourceForPrefix(linkStr);
                    vlnk = ivls.GetLink(linkStr);
                } else {
                    vlnk = new ErrorValueLink(linkStr, "Error parsing link " + linkStr);
                }
                return vlnk;

            } catch (Exception ex) {
                return new ErrorValueLink(linkStr, ExceptionFormatter.Format(ex));
            }

        }

        /// <summary>
        /// Just like the other GetLinkInternal method except that the links
        /// are created with the given kit
        /// </summary>
        /// <param name="linkStr"></param>
        /// <param name="localKit"></param>
        /// <returns></returns>
        internal static IValueLink GetLinkInternal(string linkStr, Kit localKit) {
            // Same dispatch as the snapshot overload, but records are built with the given kit.
            // Snapshot mode is not available in this path.
            try {
                AnalyticsSignatureParser vlp = new AnalyticsSignatureParser(linkStr);
                IValueLink vlnk;
                if (vlp.SkipLiteral(P_CONSTANT, true, false)) {
                    vlnk = new ConstantValueLink(linkStr, vlp.GetRemainingContent(false));
                } else if (vlp.SkipLiteral(P_LONG_NAME, true, false)) {
                    vlnk = new LongErgonomicNameValueLink(linkStr, vlp.GetRemainingContent(true), localKit);
                } else if (vlp.SkipLiteral(P_SHORT_NAME, true, false)) {
                    // symbol
                    vlnk = new ShortErgonomicNameValueLink(linkStr, vlp.GetRemainingContent(true), localKit);
                } else if (vlp.SkipLiteral(P_RECORD_FIELD, true, false)) {
                    vlnk = GetRecordFieldLink(linkStr, vlp, localKit);
                } else if (vlp.SkipLiteral(P_RECORD_EXPRESSION, true, false)) {
                    vlnk = GetRecordExpressionFieldLink(linkStr, vlp.GetRemainingContent(true), localKit);
                } else if (vlp.SkipLiteral(P_EXPRESSION, true, false)) {
                    // Plain expression links take no kit in this path either.
                    vlnk = new ExpressionValueLink(linkStr, vlp.GetRemainingContent(true));
                } else if (vlp.SkipLiteral(P_EXPRESSION_TIME, true, false)) {
                    vlnk = new ExpressionTimeValueLink(linkStr, vlp.GetRemainingContent(true));
                } else if (vlp.SkipLiteral(P_RECORD_EXPRESSION_TIME, true, false)) {
                    vlnk = GetRecordExpressionTimeLink(linkStr, vlp.GetRemainingContent(true), localKit);
                } else if (IsUserDefinedValueLinkPrefix(linkStr)) {
                    IValueLinkSource ivls = getSourceForPrefix(linkStr);
                    vlnk = ivls.GetLink(linkStr);
                } else {
                    vlnk = new ErrorValueLink(linkStr, "Error parsing link " + linkStr);
                }
                return vlnk;

            } catch (Exception ex) {
                return new ErrorValueLink(linkStr, ExceptionFormatter.Format(ex));
            }

        }

        /// <summary>
        /// Gets the link string that needs to be stored in the spread database, for queried properties
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string GetConstantValueLinkString(string content) {
            return P_CONSTANT + content;
        }

        /// <summary>
        /// Gets the link string that needs to be stored in the spread database, for symbol full name - market:symbol
        /// </summary>
        /// <param name="symbolName"></param>
        /// <returns></returns>
        public static string GetLongErgonomicNameValueLinkString(string symbolName) {
            return P_LONG_NAME + symbolName;
        }

        /// <summary>
        /// Gets the link string that needs to be stored in the spread database, for symbol short name - symbol
        /// </summary>
        /// <param name="symbolName"></param>
        /// <returns></returns>
        public static string GetShortErgonomicNameValueLinkString(string symbolName) {
            return P_SHORT_NAME + symbolName;
        }

        /// <summary>
        /// Gets the link string that needs to be stored in the spread database, 
        /// so that this link string is not dependent on a particular Avalanche registrations 
        /// so long as they exist at the time of resolution
        /// </summary>
        /// <param name="symbolName"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static string GetRecordFieldLinkString(string symbolName, string fieldName, string analyticsName, string[] analyticsParams) {
            // The composed signature carries the analytics name and parameters. The stored link
            // can therefore be resolved by whatever analytics are registered when it is read.
            return P_RECORD_FIELD + PlugIn.AnalyticsSignatureComposer.ComposeRecordFieldSignature(symbolName, analyticsName, analyticsParams, fieldName);
        }

        /// <summary>
        /// If the field signature is already created returns the link string to
        /// store in spread db.
        /// </summary>
        /// <param name="fldSignature"></param>
        /// <returns></returns>
        public static string GetRecordFieldLinkString(string fldSignature) {
            return P_RECORD_FIELD + fldSignature;
        }




        /// <summary>
        /// Gets the link string that needs to be stored in the spread database
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static string GetExpressionValueLinkString(string expression) {
            return P_EXPRESSION + expression;
        }

       
        public static string GetRecordExpressionValueLinkString(string expression) {
            return P_RECORD_EXPRESSION + expression;
        }
        /// <summary>
        /// Gets the link string that needs to be stored in the spread database
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static string GetExpressionTimeLinkString(string expression) {
            return P_EXPRESSION_TIME + expression;
        }

        public static string GetRecordExpressionTimeLinkString(string expression) {
            return P_RECORD_EXPRESSION_TIME + expression;
        }





        #region Private Static Methods



        /// <summary>
        /// Parses the field signature and builds a record field link from the symbol name and the
        /// given kit. The analytics name and parameters parsed here are not passed on.
        /// </summary>
        private static IValueLink GetRecordFieldLink(string linkStr, AnalyticsSignatureParser p, KitSupport.Kit localKit) {
            string sym;
            string analyticsName;
            string[] analyticsParams;
            string fldName;
            if (!p.ExtractRecordFieldSignature(out sym, out analyticsName, out analyticsParams, out fldName)) {
                return new InvalidValueLink(linkStr, "Error parsing field link");
            }
            // The signature must reach the end of the link. Trailing whitespace is allowed, but
            // any other trailing text makes the link invalid.
            if (!p.IsEOS(true)) {
                return new InvalidValueLink(linkStr, "Unexptected characters after field link: " + p.GetRemainingContent(true));
            }
            RecordField fld = RecordAnalyticsManager.Instance.GetFieldByName(fldName);
            return new RecordFieldLink(linkStr, sym, fld, localKit);
        }

        private static IValueLink GetRecordFieldLink(string linkStr, AnalyticsSignatureParser p, bool isSnapshot) {
            string sym;
            string analyticsName;
            string[] analyticsParams;
            string fldName;
            if (!p.ExtractRecordFieldSignature(out sym, out analyticsName, out analyticsParams, out fldName)) {
                return new InvalidValueLink(linkStr, "Error parsing field link");
            }
            if (!p.IsEOS(true)) {
                return new InvalidValueLink(linkStr, "Unexptected characters after field link: " + p.GetRemainingContent(true));
            }
            Record rec;
            if (PlugIn.RecordAnalyticsManager.Instance.IsBaseRecordField(fldName)) {
                rec = LinkRecordCache.Instance.GetBaseRecord(sym, isSnapshot);
            }
            else if (PlugIn.RecordAnalyticsManager.Instance.IsAnalyticsRecordField(fldName)) {
                // An analytics field with no analytics name uses the manager's default template.
                if (analyticsName == null || analyticsName.Length == 0) {
                    analyticsName = PlugIn.RecordAnalyticsManager.Instance.DefaultTemplateName;
                }
                rec = LinkRecordCache.Instance.GetRecord(sym, isSnapshot, analyticsName, analyticsParams);
            }
            else {
                return new InvalidValueLink(linkStr, "Unknown field name: " + fldName);
            }

            RecordField fld = PlugIn.RecordAnalyticsManager.Instance.GetFieldByName(fldName);
            return new RecordFieldLink(linkStr, rec, fld);
        }

        private static IValueLink GetRecordExpressionTimeLink(string linkStr, string expression) {
            // Uses the kit from the current undo context.
            return GetRecordExpressionTimeLink(linkStr, expression, ValueLinkSource.Kit);
        }

        private static IValueLink GetRecordExpressionTimeLink(string linkStr, string expression, KitSupport.Kit kitToUse) {
            FunctionCollection fnColl = RecordFunctions.RecordExpressionCreator.GetRecordExpressionFunctions(kitToUse);
            string conv = ExpressionConverter.ConvertExpression(expression, kitToUse);
            RecordDataSource rds = RecordFunctions.RecordExpressionCreator.Create(conv, kitToUse, fnColl, true);

            return new RecordExpressionTimeValueLink(linkStr, rds);
        }

        private static IValueLink GetRecordExpressionFieldLink(string linkStr, string expression) {
            return GetRecordExpressionFieldLink(linkStr, expression, ValueLinkSource.Kit);
        }

        private static IValueLink GetRecordExpressionFieldLink(string linkStr, string expression, KitSupport.Kit kitToUse) {
            string conv = ExpressionConverter.ConvertExpression(expression, kitToUse);
            RecordDataSource rds = RecordFunctions.RecordExpressionCreator.Create(conv, kitToUse, true);

            return new RecordExpressionValueLink(linkStr, rds);
        }

        /// <summary>
        /// Get the Kit to use to construct decorator to use to create these valuelinks
        /// </summary>
        /// <returns></returns>
        private static Kit Kit {
            get {
                return UndoBuffer.Get.GetImbuedContext()[typeof(DalleZo.Avalanche.KitSupport.Kit)] as Kit;
            }
        }

        #endregion



        #region Called from the REGISTER and UNREGISTER of the user defined source to manage the entire hierarchy of valuelinks

        /// <summary>
        /// Register component to parse the user defined value links
        /// </summary>
        /// <param name="vlSrc"></param>
        public static void RegisterUserDefinedSource(IValueLinkSource vlSrc) {
            // Registering the same source twice has no effect. Registration order decides which
            // source answers first when several claim the same prefix or function.
            if (!ourUserDefinedSources.Contains(vlSrc)) {
                ourUserDefinedSources.Add(vlSrc);
            }
        }

        /// <summary>
        /// Un-Register the component
        /// </summary>
        /// <param name="vlSrc"></param>
        public static void UnregisterUserDefinedSource(IValueLinkSource vlSrc) {
            // Removing a source that was never registered has no effect.
            ourUserDefinedSources.Remove(vlSrc);
        }

        private static IValueLinkSource getSourceForPrefix(string linkStr) {
            // The first registered source that claims the prefix wins. Null means no source
            // handles the link.
            foreach (IValueLinkSource ivls in ourUserDefinedSources) {
                if (ivls.IsValueLinkPrefix(linkStr)) {
                    return ivls;
                }
            }
            return null;
        }

        private static IValueLink dispatchRtdLink(string linkStr, string rtdFunction, string[] rtdParams) {
            // The first registered source that claims the function name builds the link. Null
            // tells the caller the name is unknown.
            foreach (IValueLinkSource ivls in ourUserDefinedSources) {
                if (ivls.IsRtdFunction(rtdFunction)) {
                    return ivls.GetRtdLink(linkStr, rtdFunction, rtdParams);
                }
            }
            return null;
        }

        /// <summary>
        /// Is true if one of the user defined sources support this link as a prefix
        /// </summary>
        /// <param name="linkStr"></param>
        /// <returns></returns>
        public static bool IsUserDefinedValueLinkPrefix(string linkStr) {
            IValueLinkSource vlSrc = getSourceForPrefix(linkStr);
            if (vlSrc == null) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Shared by every caller and not synchronised, so registration and lookup are expected to
        /// happen on the same thread.
        /// </summary>
        private static ArrayList ourUserDefinedSources = new ArrayList();
        
        #endregion

    }
}
