/*
 * Wraps an AtDate so the comparers can sort it and it can be shown as a label. Equality and
 * hashing both go through ToString. Holders with the same label are equal, for example absolute
 * dates on the same day at different times.
 */
using System;

namespace DalleZo.Avalanche.Charts
{
    internal class ExpDateHolder
    {
        public readonly AtDate AtDate;

        public ExpDateHolder(AtDate atDate)
        {
            AtDate = atDate;
        }

        /// <summary>
        /// The comparers pass one shared now, so both sides of a comparison resolve against the
        /// same reference time.
        /// </summary>
        public DateTime GetDateTime(DateTime now)
        {
            return AtDate.GetDateTime(now);
        }

        public override string ToString()
        {
            if (AtDate.IsAbsolute)
            {
                DateTime dt = AtDate.DateTime;
                // DateTime.MaxValue is shown as "Real Time" instead of as a date.
                if (dt.Equals(DateTime.MaxValue))
                {
                    return "Real Time";
                }

                return AtDate.DateTime.ToShortDateString();
            }
            else
            {
                // Assumes every non-absolute AtDate is a RelativeAtDate; any other subtype throws
                // InvalidCastException here.
                RelativeAtDate relAtDate = (RelativeAtDate)AtDate;
                // Offset 0 reads "Today" whatever the unit. Offset 1 gets a singular label, for
                // example 'W' gives "-1 Week".
                if (relAtDate.Offset == 0)
                {
                    return "Today";
                }
                else if (relAtDate.Offset == 1)
                {
                    switch (relAtDate.Unit)
                    {
                        case 'D':
                            return "-1 Day";
                        case 'W':
                            return "-1 Week";
                        case 'M':
                            return "-1 Month";
                    }
                }

                // Other offsets get plural labels, for example Offset 3 with 'M' gives "-3
                // Months". An unknown unit falls through to the empty string.
                switch (relAtDate.Unit)
                {
                    case 'D':
                        return "-" + relAtDate.Offset + " Days";
                    case 'W':
                        return "-" + relAtDate.Offset + " Weeks";
                    case 'M':
                        return "-" + relAtDate.Offset + " Months";
                }
            }

            return "";
        }

        public override bool Equals(object obj)
        {
            // Equal labels mean equal holders, which keeps this consistent with GetHashCode below.
            return ToString().Equals(obj.ToString());
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
