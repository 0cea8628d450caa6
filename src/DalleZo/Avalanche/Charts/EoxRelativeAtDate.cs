/*
 * Sets the reference time to the UTC date two hours earlier.
 */
using System;

namespace DalleZo.Avalanche.Charts
{  
  public class EoxRelativeAtDate: RelativeAtDate
  {
    public EoxRelativeAtDate(char anUnit, int anOffset) : base (anUnit, anOffset) {}
    protected override System.DateTime TranslateDateTimeToReferenceTime(DateTime now)
    {
      DateTime utcNow = DalleZo.Utility.Time.LocalToUTC(now);
      // At 01:30 UTC, the result is the previous day's date.
      return ( utcNow.Subtract(TimeSpan.FromHours(2)).Date );
    }
  }
}
