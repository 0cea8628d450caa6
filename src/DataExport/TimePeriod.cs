/*
 * Enumerates the data granularities an export supports, pairing each ETimePeriod value with a
 * display name. The private constructor means the five static instances are the only ones, so
 * callers such as DataAspect.GetApplicableAspects can compare them by reference. AllNames, GetById
 * and GetByName all work from All in its declared order.
 */
using System.Collections;

namespace DataExport
{
    public class TimePeriod
    {
        public readonly ETimePeriod ID;
        public readonly string Name;

        private TimePeriod(ETimePeriod id, string name)
        {
            ID = id;
            Name = name;
        }

        public static readonly TimePeriod Tick = new TimePeriod(ETimePeriod.Tick, "Tick");
        public static readonly TimePeriod IntraDay = new TimePeriod(ETimePeriod.IntraDay, "IntraDay");
        public static readonly TimePeriod Daily = new TimePeriod(ETimePeriod.Daily, "Daily");
        public static readonly TimePeriod Weekly = new TimePeriod(ETimePeriod.Weekly, "Weekly");
        public static readonly TimePeriod Monthly = new TimePeriod(ETimePeriod.Monthly, "Monthly");

        public static readonly TimePeriod[] All = new TimePeriod[] { Tick, IntraDay, Daily, Weekly, Monthly };

        /// <summary>
        /// Returns a fresh array on each read: Tick, IntraDay, Daily, Weekly, Monthly.
        /// </summary>
        public static string[] AllNames
        {
            get
            {
                ArrayList names = new ArrayList();

                foreach (TimePeriod tp in All)
                {
                    names.Add(tp.Name);
                }

                return (string[])names.ToArray(typeof(string));
            }
        }

        /// <summary>
        /// Scans All in order and returns null for an ETimePeriod value that has no entry there.
        /// </summary>
        public static TimePeriod GetById(ETimePeriod id)
        {
            foreach (TimePeriod tp in All)
            {
                if (tp.ID == id)
                {
                    return tp;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses an exact, case-sensitive match against Name, so "daily" returns null.
        /// </summary>
        public static TimePeriod GetByName(string name)
        {
            foreach (TimePeriod tp in All)
            {
                if (tp.Name == name)
                {
                    return tp;
                }
            }

            return null;
        }
    }
}
