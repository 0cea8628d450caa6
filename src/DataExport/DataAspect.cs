/*
 * Defines the fixed set of data columns an export can contain and groups them into one column list
 * per time period. Each column has an ID used for field lookups and a display Name.
 * GetApplicableAspects picks the list for a TimePeriod, and GetApplicableAspectNames turns that
 * list into display names. GetById and GetByName search AllAspects in order and return null when
 * nothing matches.
 */
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DataExport
{
    public class DataAspect
    {
        public readonly string ID;
        public readonly string Name;

        /// <summary>
        /// Single-name form: ID and Name are the same string.
        /// </summary>
        private DataAspect(string name)
        {
            ID = name;
            Name = name;
        }

        private DataAspect(string id, string name)
        {
            ID = id;
            Name = name;
        }

        /// <summary>
        /// Looks the field up by ID, not Name, on every access. So TickValue is resolved as
        /// "TickValue" even though it displays as "Close".
        /// </summary>
        public TimeSeriesField Field
        {
            get { return StandardSnapshotFields.GetAspectByName(ID); }
        }

        public static readonly DataAspect Date = new DataAspect("Date");
        public static readonly DataAspect Time = new DataAspect("Time");
        public static readonly DataAspect TickValue = new DataAspect("TickValue", "Close");
        public static readonly DataAspect Size = new DataAspect("Size");
        public static readonly DataAspect TickCount = new DataAspect("TickCount", "Tick Count");
        public static readonly DataAspect Open = new DataAspect("Open");
        public static readonly DataAspect High = new DataAspect("High");
        public static readonly DataAspect Low = new DataAspect("Low");
        public static readonly DataAspect Close = new DataAspect("Close");
        public static readonly DataAspect Volume = new DataAspect("Volume");
        public static readonly DataAspect OpenInt = new DataAspect("OpenInt", "OpenInt");

        /// <summary>
        /// Sets the search order for GetById and GetByName; an aspect left out of this array can't
        /// be found by either.
        /// </summary>
        public static readonly DataAspect[] AllAspects = new DataAspect[] { Date, Time, TickValue, Size, TickCount, Open, High, Low, Close, Volume, OpenInt };

        public static readonly DataAspect[] TickAspects = new DataAspect[] { Date, Time, TickValue, Size };
        public static readonly DataAspect[] IntraDayAspects = new DataAspect[] { Date, Time, Open, High, Low, Close, Volume, TickCount };
        public static readonly DataAspect[] DailyAspects = new DataAspect[] { Date, Open, High, Low, Close, Volume, OpenInt };
        /// <summary>
        /// Weekly and Monthly share the same array instance as Daily, so an element written through
        /// any of the three is seen by all.
        /// </summary>
        public static readonly DataAspect[] WeeklyAspects = DailyAspects;
        public static readonly DataAspect[] MonthlyAspects = DailyAspects;

        public static DataAspect GetById(string id)
        {
            foreach (DataAspect da in AllAspects)
            {
                if (da.ID == id)
                {
                    return da;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first match in AllAspects order. TickValue comes before Close and both are
        /// named "Close", so GetByName("Close") returns TickValue.
        /// </summary>
        public static DataAspect GetByName(string name)
        {
            foreach (DataAspect da in AllAspects)
            {
                if (da.Name == name)
                {
                    return da;
                }
            }

            return null;
        }

        /// <summary>
        /// Compares by reference against the TimePeriod instances. This works because TimePeriod's
        /// constructor is private, so its five static fields are the only instances; null or any
        /// other value gives null.
        /// </summary>
        public static DataAspect[] GetApplicableAspects(TimePeriod tp)
        {
            if (tp == TimePeriod.Tick)
            {
                return TickAspects;
            }

            if (tp == TimePeriod.IntraDay)
            {
                return IntraDayAspects;
            }

            if (tp == TimePeriod.Daily)
            {
                return DailyAspects;
            }

            if (tp == TimePeriod.Weekly)
            {
                return WeeklyAspects;
            }

            if (tp == TimePeriod.Monthly)
            {
                return MonthlyAspects;
            }

            return null;
        }

        /// <summary>
        /// Maps the chosen list to display names in order, so Tick gives Date, Time, Close, Size.
        /// Returns null when the period has no list.
        /// </summary>
        public static string[] GetApplicableAspectNames(TimePeriod tp)
        {
            DataAspect[] aspects = GetApplicableAspects(tp);
            if (aspects == null)
            {
                return null;
            }

            string[] names = new string[aspects.Length];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = aspects[i].Name;
            }

            return names;
        }
    }
}
