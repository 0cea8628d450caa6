/*
 * Placeholder time zone offset with Ok status. It reports a zero offset from UTC for every time,
 * so times pass through unchanged. Refresh and snapshot changes are ignored.
 */
using System;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche
{
    class NullTimeZoneOffset : NullRefCountedStatusSource, TimeZoneOffset
    {
        public NullTimeZoneOffset() : base(StatusCode.Ok)
        {
        }

        public event TimeZoneOffsetChanged TimeZoneOffsetChanged;

        public TimeSpan GetOffsetFromUTC(DateTime t)
        {
            return new TimeSpan(0);
        }

        public bool IsSnapshot
        {

            get { return false; }
            set { return; }
        }

        public void Refresh()
        {
        }
    }
}
