/*
 * Holds one fixed DateTime as an AtDate whose value never depends on the current time; equality
 * and hashing both use that stored value, so equal instances hash alike.
 */
using System;

namespace DalleZo.Avalanche.Charts
{
   /// <summary>
   /// An absolute AT_DATE at a fixed date and time
   /// </summary>
   [Serializable]
   public class AbsoluteAtDate : AtDate
   {
      private readonly DateTime myDateTime;
      
      public AbsoluteAtDate(DateTime dateTime)
      {
         myDateTime = dateTime;
      }

      //
      // AtDate implementation
      //

      public bool IsRelative
      { get { return false; } }
      
      public bool IsAbsolute
      { get { return true; } }

      public DateTime DateTime
      { get { return myDateTime; } }
      
      /// <summary>
      /// The now argument is ignored, so the result is the same at any time.
      /// </summary>
      public DateTime GetDateTime(DateTime now)
      { return myDateTime; }

      public override bool Equals(object obj)
      {
         if(obj is AbsoluteAtDate)
            return myDateTime.Equals(((AbsoluteAtDate)obj).myDateTime);
         else
            return false;
      }

      public override int GetHashCode()
      {
         return myDateTime.GetHashCode();
      }
   }
}
