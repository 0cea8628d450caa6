/*
 * Enumerates the ways an export's extent can be chosen, pairing each ERange value with a display
 * name. It offers lookups in both directions over All, plus a list of names for display. Both
 * lookups scan All in order and return null when nothing matches.
 */
using System;
using System.Collections;

namespace DataExport
{
    public class Range
    {
        public readonly ERange ID;
        public readonly string Name;

        private Range(ERange id, string name)
        {
            ID = id;
            Name = name;
        }

        public static Range AllAvailableData = new Range(ERange.AllAvailableData, "All Available Data");
        public static Range NumberOfRecords = new Range(ERange.NumberOfRecords, "Number Of Records");
        public static Range NumberOfDays = new Range(ERange.NumberOfDays, "Number Of Days");
        public static Range DateRange = new Range(ERange.DateRange, "Date Range");

        public static Range[] All = new Range[] { AllAvailableData, NumberOfRecords, NumberOfDays, DateRange };

        /// <summary>
        /// Builds a new array on every read, in All order: "All Available Data", "Number Of
        /// Records", "Number Of Days", "Date Range".
        /// </summary>
        public static string[] AllNames
        {
            get
            {
                ArrayList names = new ArrayList();

                foreach (Range r in All)
                {
                    names.Add(r.Name);
                }

                return (string[])names.ToArray(typeof(string));
            }
        }

        public static Range GetById(ERange id)
        {
            foreach (Range r in All)
            {
                if (r.ID == id)
                {
                    return r;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses an exact, case-sensitive match, so "date range" gives null.
        /// </summary>
        public static Range GetByName(string name)
        {
            foreach (Range r in All)
            {
                if (r.Name == name)
                {
                    return r;
                }
            }

            return null;
        }
    }
}
