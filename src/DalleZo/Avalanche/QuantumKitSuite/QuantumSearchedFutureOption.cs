/*
 * Holds a future option found by a search. Put/call, year and month are parsed once from a
 * dot-separated quid in the constructor and then exposed as read-only properties.
 */
using System;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	internal class QuantumSearchedFutureOption : SearchedFutureOption
	{
    #region Variables

    private string mySymbol;
    private double myStrikePrice;
    private bool myPut;
    private bool myCall;
    private int myMonth;
    private int myYear;
    private string myQuid;
    
    #endregion
    
    public QuantumSearchedFutureOption(string symbol, double strikePrice, string quid)
    {
      mySymbol = symbol;
      myStrikePrice = strikePrice;
      myQuid = quid;

      // Fields 3, 4 and 5 of the quid hold the call/put marker, the year and the month; a marker
      // other than "C" or "P" leaves both IsCall and IsPut false.
      string[] values = quid.Split('.');
      if (values[3] == "C")
      {
        myCall = true;
      }
      else if (values[3] == "P")
      {
        myPut = true;
      }

      // The parse stops at the first failure. A good year followed by a bad month leaves the year
      // set and the month at zero.
      try
      {
        myYear = int.Parse(values[4]);
        myMonth = int.Parse(values[5]);
      }
      catch
      {
      }
    }

    public string Symbol
    {
      get {return mySymbol;}
    }

    public double StrikePrice
    {
      get { return myStrikePrice; }
    }

    public bool IsPut
    {
      get { return myPut; }
    }

    public bool IsCall
    {
      get { return myCall; }
    }

    public int Month
    {
      get { return myMonth; }
    }

    public int Year
    {
      get { return myYear; }
    }
    /// <summary>
    /// Built from Year and Month, and always falls on the first day of that month.
    /// </summary>
    public DateTime ExpirationDate
    {
      get { return new DateTime(Year, Month, 1); }
    }

    /// <summary>
    /// The series as a month letter and the last digit of the year, e.g. "H4" for March 2024;
    /// empty when the month is unknown.
    /// </summary>
    public string MY
    {
      // The year part keeps only its last digit, so a Year of 117 contributes "7".
      get { return (Month < 1 || Month > 12) ? "" : "FGHJKMNQUVXZ"[Month - 1] + (Year % 10).ToString(); }
    }
	}
}
