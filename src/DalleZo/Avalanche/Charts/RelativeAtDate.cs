/*
 * An AtDate lying a number of days, weeks or months before a reference day, which is
 * FuturesSymbolReplacer's reference day for a given time. The constructor stores the reference day
 * for the current time; the DateTime property works from that stored day, while GetDateTime
 * recomputes the day for the time passed in. HasReferenceTimeRolled tells whether the stored day
 * is stale, and ResetReferenceTime refreshes it. ToString and Parse use forms such as "-10D" and
 * "0".
 */
using System;

namespace DalleZo.Avalanche.Charts
{
   /// <summary>
   /// Relative AT_DATE, like 10D, 4W, are relative to the next roll time
   /// </summary>
   [Serializable]
   public class RelativeAtDate : AtDate
   {
      public readonly char Unit; // 'D', 'W' or 'M'
      public readonly int Offset; // going this many days/weeks/months back
      DateTime myReferenceTime;

      public RelativeAtDate(char anUnit, int anOffset)
      {
         Unit = anUnit;
         Offset = anOffset;
         ResetReferenceTime(DateTime.Now);
      }

      //
      // AtDate implementation
      //

      public bool IsRelative
      { get { return true; } }
      
      public bool IsAbsolute
      { get { return false; } }

      public DateTime DateTime
      { get { return CalculateDateTimeFromReferenceTime(myReferenceTime); } }

      DateTime CalculateDateTimeFromReferenceTime(DateTime referenceTime)
      {
         // A unit other than D, W or M leaves DateTime.MaxValue.
         DateTime retVal = DateTime.MaxValue;
         if (Unit == 'D')
            retVal = referenceTime.Subtract(TimeSpan.FromDays(Offset));
         else if (Unit == 'W')
            retVal = referenceTime.Subtract(TimeSpan.FromDays(7*Offset));
         else if (Unit == 'M')
            retVal = referenceTime.AddMonths(-1*Offset);
         return retVal;
      }

      public bool HasReferenceTimeRolled(DateTime now)
      {
         DateTime refDate = TranslateDateTimeToReferenceTime(now);
         return !refDate.Equals(myReferenceTime);
      }

      public void ResetReferenceTime(DateTime now)
      {
         myReferenceTime = TranslateDateTimeToReferenceTime(now);
      }

      public DateTime GetDateTime(DateTime now)
      {
         return CalculateDateTimeFromReferenceTime(TranslateDateTimeToReferenceTime(now));
      }

      protected virtual DateTime TranslateDateTimeToReferenceTime(DateTime now)
      {
         return FuturesSymbolReplacer.TranslateDateTimeToReferenceTime(now);
      }

      public override bool Equals(object obj)
      {
         if(obj is RelativeAtDate)
         {
            RelativeAtDate other = (RelativeAtDate)obj;
            // Any two zero offsets are equal whatever their units; ToString gives "0" for both, so
            // their hashes agree too.
            if(Offset == 0 && other.Offset == 0)
               return true;
            else
               return Unit == other.Unit && Offset == other.Offset;
         }
         else
            return false;
      }

      public override int GetHashCode()
      {
         return ToString().GetHashCode();
      }

      public override string ToString()
      {
         if(Offset == 0)
            return "0";
         else
            return "-" + Offset.ToString() + Unit;
      }

      /// <summary>
      /// "-10D" loses its sign, then its last character becomes the unit and the rest the offset,
      /// 10; "10D" parses the same way. The unit is not checked, and a string with no digits before
      /// it throws.
      /// </summary>
      public static RelativeAtDate Parse(string datePart)
      {
         if(datePart == "0")
            return new RelativeAtDate('D', 0);
         if(datePart.StartsWith("-"))
            datePart = datePart.Substring(1);
         char unit = datePart.ToCharArray()[datePart.Length - 1];
         int offset = Int32.Parse(datePart.Substring(0, datePart.Length-1));
         return new RelativeAtDate(unit, offset);
      }
   }
}
