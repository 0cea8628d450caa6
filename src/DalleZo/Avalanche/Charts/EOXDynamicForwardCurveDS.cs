/*
 * Builds a forward curve from a chain of generated contract symbols, one per kept expiry date, and
 * formats the details shown for a point on that curve. PrepareChain splits the root into a product
 * code, a kind letter and, for quarters, a quarter number. It then takes candidate expiries from
 * GetExpDateChain, keeps those still live at the at-date, and turns each into a symbol name, an
 * input data source and a subscribed ergonomic name. OnTimerTick rebuilds the chain once the
 * reference day rolls over. The two info classes carry symbol, expiry and at-date for a curve
 * point, combine them under an operator, and render them as data-point rows; the EOX subclass
 * shows the delivery period instead of the raw expiry date.
 */
using System;
using System.Collections;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Welmenia.Charts;


namespace DalleZo.Avalanche.Charts
{
  /// <summary>
  /// Kind 'M' keeps monthly expiries that pass the months set, up to 84. Any other kind keeps only
  /// expiries that fall in its boundary month, which gives one per year, up to seven.
  /// </summary>
  public class EOXDynamicForwardCurveDataSource : DynamicForwardCurveDataSource
  {
    private const bool includeExpiredContracts = true;

    public EOXDynamicForwardCurveDataSource(Kit kit, TimeSeriesProperties timeSeriesProperties, string root, int alignment, string monthsSet, int minContractNum, int maxContractNum, DateTime atTime, string aggString, bool fullCreate)
      : base(kit, timeSeriesProperties, root, alignment, monthsSet, minContractNum, maxContractNum, atTime, aggString, fullCreate)
    {
        // The unparsed root is kept so that OnTimerTick can rebuild the chain from it;
        // PrepareChain reduces myRoot to the product code.
        myFullRoot = root;
    }

    public EOXDynamicForwardCurveDataSource(Kit kit, TimeSeriesProperties timeSeriesProperties, string root, int alignment, string monthsSet, int minContractNum, int maxContractNum, char unit, int offset, string aggString, bool fullCreate)
      : base(kit, timeSeriesProperties, root, alignment, monthsSet, minContractNum, maxContractNum, unit, offset, aggString, fullCreate)
    {
        myFullRoot = root;
    }

    private string myFullRoot;
    /// <summary>
    /// This is created on the first PrepareChain call, and OnTimerTick dereferences it, so
    /// PrepareChain has to run before the first tick.
    /// </summary>
    private EoxRelativeAtDate myRollingToday;

    private DateTime getNow()
    {
      return DateTime.Now;
    }

    protected override void OnInputErgonomicNameChanged(ErgonomicName n)
    {
      base.OnInputErgonomicNameChanged(n);
    }

    private string getNameFor(DateTime t)
    {
      if (myKind == 'M')
      {
        DateTime tt = IsNatGas ? t.AddDays(14) : t;
        return monthNames[tt.Month - 1] + " " + tt.Year;
      }
      else if (myKind == 'C')
      {
        return "CAL " + t.Year.ToString();
      }
      else if (myKind == 'Q')
      {
        return "Q" + myQuarter + " " + t.Year;
      }
      else if (myKind == 'W')
      {
        return "WIN " + t.Year.ToString();
      }
      else if (myKind == 'S')
      {
        return "SUM " + t.Year.ToString();
      }
      else if (myKind == 'X')
      {
        return "SPR " + t.Year.ToString();
      }
      else
      {
        return t.ToString("d");
      }
    }

    protected override void OnTimerTick(object sender, EventArgs args)
    {
      DateTime atTime = getNow();
      // When the day has rolled, the lists are cleared and the chain is rebuilt before the base
      // tick runs, so the base tick works on the new contracts.
      if (myRollingToday.HasReferenceTimeRolled(atTime))
      {
        myRollingToday.ResetReferenceTime(atTime);
        ClearLists();
        PrepareChain(myFullRoot, true);
      }
      base.OnTimerTick(sender, args);
    }

    /// <summary>
    /// Moves d calendar days forward, then keeps stepping forward past Saturdays, Sundays and US
    /// holidays. For example, a Friday with d = 1 gives the following Monday, or Tuesday if that
    /// Monday is a listed holiday.
    /// </summary>
    private DateTime AddDays(DateTime dt, int d)
    {
      DateTime result = dt.AddDays(d);
      while (result.DayOfWeek == DayOfWeek.Saturday
        || result.DayOfWeek == DayOfWeek.Sunday
        || USACalendarHolidays.IsUsaHoliday(result))
      {
        result = result.AddDays(1);
      }
      return result;
    }

    /// <summary>
    /// This mirrors AddDays going backward. Taking one day from a first-of-month that falls on a
    /// Monday lands on Sunday, then Saturday, and ends on the preceding Friday.
    /// </summary>
    private DateTime SubtractDays(DateTime dt, int d)
    {
      DateTime result = dt.AddDays(-d);
      while (result.DayOfWeek == DayOfWeek.Saturday
        || result.DayOfWeek == DayOfWeek.Sunday
        || USACalendarHolidays.IsUsaHoliday(result))
      {
        result = result.AddDays(-1);
      }
      return result;
    }

    /// <summary>
    /// Converts local time to UTC and shifts it back two hours before taking the date, so the day
    /// only changes at 02:00 UTC; 01:30 UTC still counts as the previous day.
    /// </summary>
    private DateTime GetDate(DateTime dt)
    {
      DateTime gmt = Time.LocalToUTC(dt);
      DateTime et = gmt.Subtract(TimeSpan.FromHours(2));
      return et.Date;
    }

    /// <summary>
    /// A DateTime.MaxValue at-date means real time, so today is used in its place. For any kind
    /// other than 'M', the dates are then narrowed to those in the kind's boundary month.
    /// </summary>
    private IList GetExpDateChain()
    {
      IList result;
      if (IsNatGas)
      {
        // For natural gas, the expiries come from the shared NG chain, starting one week before
        // the at-date.
        result = FuturesSymbolReplacer.GetExpDateChain("NG",
          this.myAtDate.DateTime.Equals(DateTime.MaxValue) ? GetDate(getNow()).AddDays(-7) : this.myAtDate.DateTime.AddDays(-7));
      }
      else
      {
        result = new ArrayList();
        DateTime tday = GetDate(getNow());
        DateTime atTm = this.myAtDate.DateTime.Equals(DateTime.MaxValue) ? tday : this.myAtDate.DateTime;
        // Walks month starts from the at-date's month. Each step records the last business day
        // before that month's first day, which is the last business day of the preceding month. m
        // counts only month starts after today, so an at-date in the past adds extra earlier
        // entries before the 84 future months are reached.
        DateTime i = new DateTime(atTm.Year, atTm.Month, 1);
        int m = 0;
        while (m < 84)
        {
          DateTime ed = SubtractDays(i, 1);
          result.Add(ed);
          if (i.CompareTo(tday) > 0)
            ++m;
          i = i.AddMonths(1);
        }
      }
      // select those legs belonging to this selector
      if (myKind == 'M')
      {
        return result;
      }
      else
      {
        // With quarter 3, for example, the boundary month is 9, so only September expiries remain,
        // which is one per year.
        int boundaryMonth = getBoundaryMonth();
        ArrayList loo = new ArrayList();
        foreach (DateTime dt in result)
        {
          if (dt.Month == boundaryMonth)
            loo.Add(dt);
        }
        return loo;
      }
    }

    /// <summary>
    /// An unknown kind returns 0, which matches no month, so the filtered chain comes back empty.
    /// </summary>
    private int getBoundaryMonth()
    {
      switch (myKind)
      {
        case 'C': // Calendar
          return 12; // December
        case 'Q': // Quarter
          return myQuarter * 3;
        case 'W': // Winter
          return 2;  // February
        case 'S': // Summer
          if (IsNatGas) return 9;  // NYMEX NG
          else return 8; // August
        case 'X': // Spring
          return 4; // April
        default:
          return 0;
      }
    }

    private string IndexToString(int index)
    {
      if (myKind == 'Q')
      {
        // This is string concatenation: kind 'Q', quarter 2 and index 5 give "Q25".
        return "" + myKind + myQuarter + index;
      }
      else
      {
        // Other kinds pad the index to two digits: 'M' with 7 gives "M07", and with 12 gives
        // "M12".
        if (index < 10)
          return myKind + "0" + index;
        else
          return myKind + "" + index;
      }
    }

    private char myKind;
    private int myQuarter;
    private string myRoot = "";
    private DateTime myLastSkippedExpDate = DateTime.MinValue;
    private DateTime myExpDateCorrespondingToFirstAdded = DateTime.MinValue;

    protected override void PrepareChain(string root, bool fullCreate)
    {
      // The root is parsed only once, because the timer-driven rebuild reuses the kind and quarter
      // set here.
      if (myRollingToday == null)
      {
        myRollingToday = new EoxRelativeAtDate('D', 0);
        myRoot = EOX.GetRoot(root);
        // The root's length picks its layout. Three characters mean a natural-gas root with the
        // kind in the last place; four mean a three-character code plus the kind; five add a
        // quarter digit, so "ABCQ2" gives root "ABC", kind 'Q' and quarter 2.
        if (myRoot.Length == 3)
        {
          // NG
          IsNatGas = true;
          myKind = myRoot.ToCharArray()[2];
          myRoot = myRoot.Substring(0, 2);
        }
        else if (myRoot.Length == 4)
        {
          // Most
          IsNatGas = false;
          myKind = myRoot.ToCharArray()[3];
          myRoot = myRoot.Substring(0, 3);
        }
        else if (myRoot.Length == 5)
        {
          // Q1-Q4 
          IsNatGas = false;
          myKind = myRoot.ToCharArray()[3];
          // Character arithmetic turns the digit into its value, for example '2' - '1' + 1 = 2.
          myQuarter = myRoot.ToCharArray()[4] - '1' + 1;
          myRoot = myRoot.Substring(0, 3);
        }
      }
      if (fullCreate)
      {
        // A rebuild first clears the existing lists; the chain is only built while the initialized
        // flag is false.
        if (myInputsAndExpDatesInitialized)
          ClearLists();
        if (!myInputsAndExpDatesInitialized)
        {
          TimeSeriesFacet facet = (TimeSeriesFacet)myKit;
          SymbolInfoFacet symbolFacet = (SymbolInfoFacet)myKit;
          myInputsAndExpDatesInitialized = true;
          IList expDates = GetExpDateChain();
          int j = 0;
          int jj = 0;
          // Holds the month letters to keep; getMonthString's letter for each expiry is looked up
          // in it.
          string oneDigitMonth = SymbolNameEncoder.Decode(this.myMonthsSet);
  
          int i = 0;
          DateTime today = GetDate(getNow());
          DateTime atTime = this.myAtDate.DateTime.Equals(DateTime.MaxValue) ? today : this.myAtDate.DateTime;
          foreach (DateTime expDate in expDates)
          {
            // now1 is the first business day after expiry and now2 is the calendar day after that.
            // For an expiry on a Friday with no holidays, now1 is Monday and now2 is Tuesday, so
            // the contract stays while the at-date is before Monday, or before Tuesday when today
            // is that Monday.
            DateTime now1 = AddDays(expDate, 1);
            DateTime now2 = now1.AddDays(1);
            // the contract is kept when the day after its expiration lies after the at-date,
            // or when that day is today and the at-date falls before the following day
            if (atTime.CompareTo(now1) < 0 || (atTime.CompareTo(now2) < 0 && now1.CompareTo(today) <= 0 && today.CompareTo(now2) < 0))
            {
              // i counts every live expiry, including those the months set skips, and becomes the
              // contract's index in its symbol name. The cap on it matches the defaults in
              // getMaxContractNum.
              ++i;
              if ((myKind == 'M' && i > 84) || (myKind != 'M' && i > 7))
                break;
              if (myKind != 'M' || oneDigitMonth.IndexOf(getMonthString(expDate)) >= 0)
              {
                ++j;
                // The first myMinContractNum - 1 matching contracts are skipped; zero means none
                // are skipped.
                if (j >= this.myMinContractNum || this.myMinContractNum == 0)
                {
                  if (myExpDateCorrespondingToFirstAdded.Equals(DateTime.MinValue))
                  {
                    if (myKind != 'M' || oneDigitMonth.Length == 12)
                    {
                      --jj;
                      if (jj == 0)
                      {
                        this.myExpDateCorrespondingToFirstAdded = expDate;
                      }
                    }
                  }
                  // With root "ABC", kind 'M' and i = 3, the name is "ABCM03-EOX".
                  string name = myRoot + IndexToString(i) + "-EOX";
                  this.mySymbolNameList.Add(name);
                  // The stored expiry is adjusted by ExpDateCorrector for the alignment and
                  // aggregation, while the uncorrected date is the one tested above.
                  DateTime em = ExpDateCorrector.CorrectDateTime(expDate, this.myAlignment, this.myTimeSeriesProperties.Aggregation);
                  this.myExpDateList.Add(em);
                  ChartDataSource cds = new SymbolChartDataSource(new SymbolName(name), this.myInputTimeSeriesProperties, myKit);
                  this.myInputsList.Add(cds);
                  DalleZo.Avalanche.ErgonomicName en = symbolFacet.GetErgonomicNameFor(new SymbolName(name));
                  // The handler is subscribed so that later renames of an input reach this data
                  // source.
                  en.ErgonomicNameChanged += new ErgonomicNameChanged(this.OnInputErgonomicNameChanged);
                  this.myErgonomicNamesList.Add(en);
                  if (j >= getMaxContractNum())
                    break;
                }
              }
            }
          }
          // The handler is called once by hand for the first name, and the combined name is
          // rebuilt and CommonReinit run only after all four lists are filled.
          if (this.myErgonomicNamesList.Count > 0)
            this.OnInputErgonomicNameChanged(this.myErgonomicNamesList[0] as ErgonomicName);
          this.RecreateErgonomicName();
          this.CommonReinit();
        }
      }
    }

    /// <summary>
    /// Returns the code letter of the month after the expiry month, which matches expiries falling
    /// at the end of the preceding month: January gives 'G' and December wraps to 'F'.
    /// </summary>
    private string getMonthString(DateTime expDate)
    {
      int m = expDate.Month;
      int m0 = m - 1;
      m0 = (m0 + 1) % 12;
      return "FGHJKMNQUVXZ".Substring(m0, 1);
    }

    /// <summary>
    /// A nonzero configured maximum wins; otherwise the default is 7 for yearly kinds or 84 for
    /// monthly ones.
    /// </summary>
    private int getMaxContractNum()
    {
      if (myMaxContractNum != 0)
        return myMaxContractNum;
      if (myKind != 'M')
        return 7;
      return 84;
    }

    private bool IsNatGas;

    /// <summary>
    /// Drops the third slash-separated part: "a/b/c/d" gives "a/b/d" and "a/b/c" gives "a/b". Any
    /// other count of parts is returned unchanged.
    /// </summary>
    private string shortenErgonomicName(string s)
    {
      string n = s;
      string[] ns = n.Split('/');
      switch (ns.Length)
      {
        case 4:
          return ns[0] + "/" + ns[1] + "/" + ns[3];
        case 3:
          return ns[0] + "/" + ns[1];
        default:
          return s;
      }
    }

    /// <summary>
    /// Names whose short and long forms are equal are ignored. If every remaining shortened long
    /// name agrees, that name is returned; on any disagreement, or when none remain, the bare root
    /// is returned.
    /// </summary>
    public override string GetCommonName()
    {
      string n = "";
      foreach (ErgonomicName en in myErgonomicNamesList)
      {
        if (en.ShortName != en.LongName)
        {
          if (n == "")
          {
            n = shortenErgonomicName(en.LongName);
          }
          else if (n != shortenErgonomicName(en.LongName))
          {
            return myRoot;
          }
        }
      }
      if (n != "")
        return n;
      return myRoot;
    }

    private static string[] monthNames = {
			"JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC"
		};

    /// <summary>
    /// This uses the same agreement test as GetCommonName. When the names agree, they already
    /// describe the curve, so only the at-date is returned ("[Real Time]" for MaxValue); otherwise
    /// the name as entered is returned.
    /// </summary>
    public override string GetIndividualName()
    {
      string n = "";
      foreach (ErgonomicName en in myErgonomicNamesList)
      {
        if (en.ShortName != en.LongName)
        {
          if (n == "")
          {
            n = shortenErgonomicName(en.LongName);
          }
          else if (n != shortenErgonomicName(en.LongName))
          {
            return GetNameAsEntered();
          }
        }
      }
      if (n != "")
      {
        if (this.myAtDate.DateTime == DateTime.MaxValue)
          return "[Real Time]";
        else
          return ForwardCurveExtendedTimeSeriesInfoAtTime.FormatTime(this.myAtDate.DateTime);
      }
      return GetNameAsEntered();
    }

    public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d)
    {
      ExtendedTimeSeriesInfoAtTime x = base.GetExtendedTimeSeriesInfoAtTime(d);
      if (x == null)
        return null;
      // Wraps the base result so that labels can show the period for this kind, quarter and gas
      // flag. The cast assumes the base returns the forward-curve info type.
      return new EOXForwardCurveExtendedTimeSeriesInfoAtTime((ForwardCurveExtendedTimeSeriesInfoAtTime)x, IsNatGas, myKind, myQuarter);
    }

    public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2)
    {
      ExtendedTimeSeriesInfoAtTime x = base.GetExtendedTimeSeriesInfoAtTime(d1, d, d2);
      if (x == null)
        return null;
      return new EOXForwardCurveExtendedTimeSeriesInfoAtTime((ForwardCurveExtendedTimeSeriesInfoAtTime)x, IsNatGas, myKind, myQuarter);
    }

  }

  /// <summary>
  /// Describes one curve point. An empty SymbolName means the point has no single contract, and an
  /// AtDate of MinValue means mixed at-dates.
  /// </summary>
  public class ForwardCurveExtendedTimeSeriesInfoAtTime : ExtendedTimeSeriesInfoAtTime
  {
    public readonly string SymbolName;
    public readonly DateTime ExpDate;
    public readonly string DescriptiveName;
    public readonly DateTime AtDate;

    public ForwardCurveExtendedTimeSeriesInfoAtTime(string descriptiveName, DateTime atDate, string symbolName, DateTime expDate)
    {
      this.DescriptiveName = descriptiveName;
      this.AtDate = atDate;
      this.SymbolName = symbolName;
      this.ExpDate = expDate;
    }

    public bool HasTimeToTakeValuesFromOverride
    {
      get
      {
        // DateTime.MinValue marks an absent expiry, so there is then no time to take values from.
        return ExpDate != DateTime.MinValue;
      }
    }
    public DateTime TimeToTakeValuesFromOverride
    {
      get
      {
        return ExpDate;
      }
    }

    /// <summary>
    /// Only a non-empty symbol name is extended, so an empty one stays empty and keeps meaning "no
    /// single contract".
    /// </summary>
    public ExtendedTimeSeriesInfoAtTime AddSuffix(string s)
    {
      if (SymbolName != "")
      {
        return new ForwardCurveExtendedTimeSeriesInfoAtTime(this.DescriptiveName + s, this.AtDate, this.SymbolName + s, ExpDate);
      }
      return new ForwardCurveExtendedTimeSeriesInfoAtTime(this.DescriptiveName + s, this.AtDate, this.SymbolName, ExpDate);
    }

    public ExtendedTimeSeriesInfoAtTime AddPrefix(string s)
    {
      if (SymbolName != "")
      {
        return new ForwardCurveExtendedTimeSeriesInfoAtTime(s + this.DescriptiveName, this.AtDate, s + this.SymbolName, ExpDate);
      }
      return new ForwardCurveExtendedTimeSeriesInfoAtTime(s + this.DescriptiveName, this.AtDate, this.SymbolName, ExpDate);
    }

    /// <summary>
    /// Joins two points as in "A - B". It returns null if the other point is not a forward-curve
    /// info. Both symbols are kept only when the expiries match; otherwise the side that has a
    /// symbol and a non-MaxValue expiry keeps its symbol and expiry, the other side shows "*", and
    /// when neither qualifies the symbol is left empty.
    /// </summary>
    public ExtendedTimeSeriesInfoAtTime Apply(char oper, ExtendedTimeSeriesInfoAtTime other)
    {
      string op = " " + oper + " ";
      ForwardCurveExtendedTimeSeriesInfoAtTime o = other as ForwardCurveExtendedTimeSeriesInfoAtTime;
      if (o == null)
        return null;
      if (SymbolName != "" && o.SymbolName != "" && ExpDate == o.ExpDate)
      {
        return new ForwardCurveExtendedTimeSeriesInfoAtTime(this.DescriptiveName + op + o.DescriptiveName, MixDates(this.AtDate, o.AtDate), this.SymbolName + op + o.SymbolName, ExpDate);
      }
      else if (SymbolName != "" && ExpDate != DateTime.MaxValue)
      {
        return new ForwardCurveExtendedTimeSeriesInfoAtTime(this.DescriptiveName + op + o.DescriptiveName, MixDates(this.AtDate, o.AtDate), this.SymbolName + op + "*", ExpDate);
      }
      else if (o.SymbolName != "" && o.ExpDate != DateTime.MaxValue)
      {
        return new ForwardCurveExtendedTimeSeriesInfoAtTime(this.DescriptiveName + op + o.DescriptiveName, MixDates(this.AtDate, o.AtDate), "*" + op + o.SymbolName, o.ExpDate);
      }
      return new ForwardCurveExtendedTimeSeriesInfoAtTime(this.DescriptiveName + op + o.DescriptiveName, MixDates(this.AtDate, o.AtDate), "", ExpDate);
    }

    /// <summary>
    /// Differing at-dates collapse to MinValue, which the row formatters display as "*".
    /// </summary>
    private static DateTime MixDates(DateTime atDate1, DateTime atDate2)
    {
      if (atDate1 == atDate2)
        return atDate1;
      return DateTime.MinValue;
    }

    internal static string FormatTime(DateTime t)
    {
      return t.ToString("d");
    }

    public virtual DataPointInfo[] ToDataPointInfoArray(string val, System.Drawing.Color color)
    {
      // MaxValue shows as "Real Time", MinValue as "*", and any other at-date as a short date.
      string timeStamp = (this.AtDate == DateTime.MaxValue) ? "Real Time" : (this.AtDate == DateTime.MinValue) ? "*" : FormatTime(this.AtDate);
      if (SymbolName != "")
      {
        return new DataPointInfo[]
	{
		new DataPointInfo(SymbolName + "\tEXP", FormatTime(this.ExpDate), color),
		new DataPointInfo("["+timeStamp+"]", val, color)
	};
      }
      else
      {
        return new DataPointInfo[]
	{
		new DataPointInfo(DescriptiveName + "\tEXP", "*", color),
		new DataPointInfo("["+timeStamp+"]", val, color)
	};
      }
    }

    /// <summary>
    /// Without a header, both branches give the same single row tagged with the field name.
    /// </summary>
    public virtual DataPointInfo[] ToDataPointInfoArray(TimeSeriesField fld, string val, System.Drawing.Color color, bool withHeader)
    {
      string timeStamp = (this.AtDate == DateTime.MaxValue) ? "Real Time" : (this.AtDate == DateTime.MinValue) ? "*" : FormatTime(this.AtDate);
      if (withHeader)
      {
        if (SymbolName != "")
        {
          return new DataPointInfo[]
	{
		new DataPointInfo(SymbolName + "\tEXP", FormatTime(this.ExpDate), color),
		new DataPointInfo("["+timeStamp+"]." + fld.Name, val, color)
	};
        }
        else
        {
          return new DataPointInfo[]
	{
		new DataPointInfo(DescriptiveName + "\tEXP", "*", color),
		new DataPointInfo("["+timeStamp+"]." + fld.Name, val, color)
	};
        }
      }
      else
      {
        if (SymbolName != "")
        {
          return new DataPointInfo[]
	{
		new DataPointInfo("["+timeStamp+"]." + fld.Name, val, color)
	};
        }
        else
        {
          return new DataPointInfo[]
	{
		new DataPointInfo("["+timeStamp+"]." + fld.Name, val, color)
	};
        }
      }
    }
  }

  /// <summary>
  /// Keeps the kind, quarter and gas flag from the data source, so that rows name the delivery
  /// period instead of the expiry date.
  /// </summary>
  public class EOXForwardCurveExtendedTimeSeriesInfoAtTime : ForwardCurveExtendedTimeSeriesInfoAtTime
  {
    public readonly bool IsNatGas;
    public readonly char Kind;
    public readonly int Quarter;

    public EOXForwardCurveExtendedTimeSeriesInfoAtTime(ForwardCurveExtendedTimeSeriesInfoAtTime tsi, bool isNatGas, char kind, int quarter)
      : base(tsi.DescriptiveName, tsi.AtDate, tsi.SymbolName, tsi.ExpDate)
    {
      this.IsNatGas = isNatGas;
      this.Kind = kind;
      this.Quarter = quarter;
    }

    private static string[] monthNames = {
			"Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"
		};

    private string FormatExpDate(DateTime t)
    {
      if (Kind == 'M')
      {
        // For gas, adding 14 days moves an expiry in the second half of a month into the next
        // month, and that month is the one named.
        DateTime tt = IsNatGas ? t.AddDays(14) : t;
        return monthNames[tt.Month - 1] + " " + tt.Year;
      }
      else if (Kind == 'C')
      {
        int y = t.Year;
        return y.ToString();
      }
      else if (Kind == 'Q')
      {
        // With quarter 2, this gives "Q2/" followed by the expiry's year.
        return "Q" + Quarter + "/" + t.Year;
      }
      else if (Kind == 'W')
      {
        return "Winter " + t.Year.ToString();      
      }
      else if (Kind == 'S')
      {
        return "Summer " + t.Year.ToString();
      }
      else if (Kind == 'X')
      {
        return "Spring " + t.Year.ToString();
      }
      else
      {
        return t.ToString("d");
      }
    }

    /// <summary>
    /// Unlike the base class, the descriptive name labels the header row, and its value is the
    /// formatted period.
    /// </summary>
    public override DataPointInfo[] ToDataPointInfoArray(string val, System.Drawing.Color color)
    {
      string timeStamp = (this.AtDate == DateTime.MaxValue) ? "Real Time" : (this.AtDate == DateTime.MinValue) ? "*" : FormatTime(this.AtDate);
      if (!SymbolName.Equals(""))
      {
        return new DataPointInfo[]
			{
				new DataPointInfo(DescriptiveName, FormatExpDate(this.ExpDate), color),
				new DataPointInfo("["+timeStamp+"]", val, color)
			};
      }
      else
      {
        return new DataPointInfo[]
			{
				new DataPointInfo(DescriptiveName, "*", color),
				new DataPointInfo("["+timeStamp+"]", val, color)
			};
      }
    }

    public override DataPointInfo[] ToDataPointInfoArray(TimeSeriesField fld, string val, System.Drawing.Color color, bool withHeader)
    {
      string timeStamp = (this.AtDate == DateTime.MaxValue) ? "Real Time" : (this.AtDate == DateTime.MinValue) ? "*" : FormatTime(this.AtDate);
      if (withHeader)
      {
        if (!SymbolName.Equals(""))
        {
          return new DataPointInfo[]
			{
				new DataPointInfo(DescriptiveName, FormatExpDate(this.ExpDate), color),
				new DataPointInfo("["+timeStamp+"]." + fld.Name, val, color)
			};
        }
        else
        {
          return new DataPointInfo[]
			{
				new DataPointInfo(DescriptiveName, "*", color),
				new DataPointInfo("["+timeStamp+"]." + fld.Name, val, color)
			};
        }
      }
      else
      {
        if (!SymbolName.Equals(""))
        {
          return new DataPointInfo[]
			{
				new DataPointInfo("["+timeStamp+"]." + fld.Name, val, color)
			};
        }
        else
        {
          return new DataPointInfo[]
			{
				new DataPointInfo("["+timeStamp+"]." + fld.Name, val, color)
			};
        }
      }
    }
  }
}
