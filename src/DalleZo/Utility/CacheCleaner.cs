/*
 * Raises a CleanCache event on each instance once its interval passes with no Touch call. All
 * instances share one WinForms timer ticking every 10 seconds. The first instance creates it with
 * a handler that caches the current time, each instance adds its own tick handler, and the last
 * Dispose stops and releases it. Touch and the checks read only the cached time, so timing is
 * accurate to about 10 seconds.
 */
using System;
using System.Windows.Forms;

namespace DalleZo.Utility
{
    public delegate void CleanCacheHandler();

    public class CacheCleaner : IDisposable
    {
        static Timer ourTimer = null;
        static int ourInstanceCount = 0;
        static DateTime myCurrentTimeCache = DateTime.Now;

        CleanCacheHandler myCleanCache;
        readonly TimeSpan myTimeSpan;
        DateTime myLastTouchTime = DateTime.Now;

        public CacheCleaner(TimeSpan interval)
        {
            // The 10-second floor matches the shared tick, which is the finest granularity the
            // check can have.
            Param.Check(interval >= TimeSpan.FromSeconds(10));
            if (ourInstanceCount == 0)
            {
                ourTimer = new Timer();
                ourTimer.Interval = 10000;
                ourTimer.Start();
                // Added before any instance handler, so on each tick the cached time is refreshed
                // before the instances test it.
                ourTimer.Tick += new EventHandler(OnUpdateCurrentTime);
            }

            myTimeSpan = interval;
            ourInstanceCount++;
            ourTimer.Tick += new EventHandler(OnTimerTick);
        }

        public void Dispose()
        {
            ourTimer.Tick -= new EventHandler(OnTimerTick);
            ourInstanceCount--;
            if (ourInstanceCount == 0)
            {
                ourTimer.Tick -= new EventHandler(OnUpdateCurrentTime);
                ourTimer.Stop();
                ourTimer.Dispose();
                ourTimer = null;
            }
        }

        public event CleanCacheHandler CleanCache
        {
            add { myCleanCache += value; }
            remove { myCleanCache -= value; }
        }

        public void Touch()
        {
            myLastTouchTime = myCurrentTimeCache;
        }

        /// <summary>
        /// Example: with an interval of 60 s and a last touch at T, the event fires on the first
        /// tick whose cached time exceeds T+60 s, up to about 10 s late. Touch then restarts the
        /// wait.
        /// </summary>
        void OnTimerTick(object sender, EventArgs args)
        {
            // UI thread is a single thread and following code is executed only form this ...
            if (myCurrentTimeCache > (myLastTouchTime + myTimeSpan))
            {
                if (myCleanCache != null)
                    myCleanCache();
                Touch();
            }
        }

        void OnUpdateCurrentTime(object sender, EventArgs args)
        {
            myCurrentTimeCache = DateTime.Now;
        }
    }
}
