/*
 * Drives any number of CommonTimer instances from one shared WinForms Timer that ticks every 50 ms
 * on the thread whose message loop created it. Starting a CommonTimer registers it with the
 * CommonTimerTicker singleton, which is created on first use. On each tick the ticker measures the
 * real time since its last tick, rounds it to whole milliseconds and passes that count to every
 * registered timer. Each CommonTimer adds the count to its own total and raises its handlers once
 * its Interval is reached, either once before stopping or repeatedly. Stop and Dispose unregister
 * the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
    public class CommonTimerTicker : IDisposable
    {

        /// <summary>
        /// Period of the shared timer. A CommonTimer with a smaller Interval still gets at most one
        /// OnTick call per period, and that call carries the whole elapsed time.
        /// </summary>
        private const int COMMON_TIMER_INTERVAL_MS = 50;

        private DateTime myPrevTickDateTime;
        /// <summary>
        /// Fraction of a millisecond lost to rounding on the previous tick, added back on the next
        /// one so rounding errors do not build up.
        /// </summary>
        private double myMsCorrection;

        private Timer myTimer;


        private CommonTimerCollection myActiveTimers = new CommonTimerCollection();
        /// <summary>
        /// Set only when Register or Unregister really changed the set, so Timer_Tick knows its
        /// snapshot may be out of date.
        /// </summary>
        private bool myTimerCollectionChanged;

        /// <summary>
        /// Stops Timer_Tick from running again while a tick is in progress, for example when a
        /// handler pumps messages.
        /// </summary>
        private bool myInTimer_Tick;

        private CommonTimerTicker()
        {
            myTimer = new Timer();
            myTimer.Interval = COMMON_TIMER_INTERVAL_MS;
            myTimer.Tick += new EventHandler(Timer_Tick);

            myTimer.Enabled = true;

            myPrevTickDateTime = DateTime.Now;
            myMsCorrection = 0;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Clearing the singleton first means the next Instance access builds a new ticker with
            // a new timer.
            ourInstance = null;

            if (myTimer != null) {
                myTimer.Enabled = false;
                myTimer.Tick -= new EventHandler(Timer_Tick);
                myTimer.Dispose();
            }
        }

        #endregion

        internal bool Register(CommonTimer timer)
        {
            bool ni = myActiveTimers.Add(timer);
            if (ni) myTimerCollectionChanged = true;
            return ni;
        }

        internal bool Unregister(CommonTimer timer)
        {
            bool had = myActiveTimers.Remove(timer);
            if (had) myTimerCollectionChanged = true;
            return had;
        }

        internal bool IsRegistered(CommonTimer timer)
        {
            return myActiveTimers.Contains(timer);
        }

        internal int IntervalMs
        {
            get { return myTimer.Interval; }
        }

        /// <summary>
        /// Milliseconds since the last tick, read without consuming them: the rounding carry and
        /// the previous tick time are left unchanged.
        /// </summary>
        internal int ElapsedMsInCurrentInterval
        {
            get { return getCurrentMsDifference(false); }
        }
        
        private int getCurrentMsDifference(bool resetPrevTime)
        {
            DateTime now = DateTime.Now;
            TimeSpan span = now - myPrevTickDateTime;

            // Example: 50.4 ms elapsed with no carry returns 50 and keeps 0.4 as carry; a
            // following 49.8 ms becomes 50.2, returns 50 and keeps 0.2.
            double totalMs = span.TotalMilliseconds + myMsCorrection;
            double roundedMs = Math.Round(totalMs);

            if (resetPrevTime) {
                myPrevTickDateTime = now;
                myMsCorrection = totalMs - roundedMs;
            }

            return (int)roundedMs;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (myInTimer_Tick) return;
            myInTimer_Tick = true;
            try {

            int msFromLastTime = getCurrentMsDifference(true);

            // The loop runs over a copy so handlers can start or stop timers during it. When the
            // set has changed, a timer removed earlier in this pass is skipped, and a timer added
            // now waits for the next tick.
            CommonTimer[] timersList = myActiveTimers.ToArray();
            myTimerCollectionChanged = false;
            foreach (CommonTimer timer in timersList) {
                bool not_changed = myTimerCollectionChanged 
                    ? myActiveTimers.Contains(timer)
                    : true;

                if (not_changed)
                    timer.OnTick(msFromLastTime);
            }

            } finally {
                myInTimer_Tick = false;
            }
        }

        #region Static Members

        private static CommonTimerTicker ourInstance;
        /// <summary>
        /// The first access also starts the 50 ms timer.
        /// </summary>
        internal static CommonTimerTicker Instance
        {
            get {
                if (ourInstance == null)
                    ourInstance = new CommonTimerTicker();

                return ourInstance;
            }
        }
        #endregion
    }

    public class CommonTimer : IDisposable
    {
        public CommonTimer()
        {
        }
        
        public CommonTimer(int intervalMs)
        {
            // Intervals below 1 ms are raised to 1.
            myIntervalMs = Math.Max(intervalMs, 1);
        }

        public CommonTimer(int intervalMs, EventHandler eventHandler)
        {
            myIntervalMs = Math.Max(intervalMs, 1);
            myEventHandler = eventHandler;
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Stop();
        }

        #endregion

        /// <summary>
        /// Circular timers repeat; non-circular timers fire once and stop.
        /// </summary>
        private bool myIsCircular = true;
        private int myIntervalMs = 1;

        private bool myIsEnabled;
        private bool myIsFireAllLateEvents;

        public bool Enabled
        {
            get { return myIsEnabled; }
            set {
                if (myIsEnabled == value) return;
                if (value)
                    Start();
                else
                    Stop();
            }
        }

        public void Start()
        {
            if (myIsEnabled) return;

            // Start always begins a new interval from zero. Calling it on a running timer does
            // nothing, so it does not reset the count.
            myElapsedMs = 0;
            myIsEnabled = true;
            CommonTimerTicker.Instance.Register(this);
        }

        public void Stop()
        {
            if (!myIsEnabled) return;

            myIsEnabled = false;
            CommonTimerTicker.Instance.Unregister(this);
        }

        /// <summary>
        /// Restart zeroes the total of a running timer or starts a stopped one, so the next tick
        /// comes a full Interval from now.
        /// </summary>
        public void Restart()
        {
            if (myIsEnabled) {
                myElapsedMs = 0;
            } else {
                Start();
            }
        }

        public int Interval
        {
            get { return myIntervalMs; }
            set { myIntervalMs = Math.Max(value, 1); }
        }

        public bool FireAllLateEvents
        {
            get { return myIsFireAllLateEvents; }
            set { myIsFireAllLateEvents = value; }
        }

        public bool Circular
        {
            get { return myIsCircular; }
            set { myIsCircular = value; }
        }


        private int myElapsedMs;
        /// <summary>
        /// Called by the ticker with the rounded milliseconds since its previous tick.
        /// </summary>
        internal virtual void OnTick(int elapsedMs)
        {
            if (!myIsEnabled) return;

            myElapsedMs += elapsedMs;
            if (myIntervalMs <= myElapsedMs) {
                if (!myIsCircular) {
                    //только однобразу выполняем
                    FireTick();
                    Stop();
                } else {
                    //цикл
                    if (myIsFireAllLateEvents) {
                        // Example: Interval 20 with 50 ms elapsed fires 2 ticks and keeps 10 ms
                        // toward the next one.
                        int tickCount = myElapsedMs / myIntervalMs;
                        myElapsedMs = myElapsedMs % myIntervalMs;
                        FireTicks(tickCount);
                    } else {
                        // Without FireAllLateEvents any overshoot is dropped: 50 ms on a 20 ms
                        // interval fires once and counts again from zero.
                        myElapsedMs = 0;
                        FireTick();
                    }
                }
            }
        }

        /// <summary>
        /// Handler given to the constructor; it is raised before the public Tick event.
        /// </summary>
        private EventHandler myEventHandler;
        public event EventHandler Tick;

        private void FireTick()
        {
            // Enabled is checked again before each handler, so a handler that calls Stop
            // suppresses the handler after it.
            if (myIsEnabled && myEventHandler != null)
                myEventHandler(this, null);

            if (myIsEnabled && Tick != null)
                Tick(this, null);
        }

        private void FireTicks(int tickCount)
        {
            // Stops early if a handler disables the timer, dropping the remaining late ticks.
            while (myIsEnabled && tickCount-- > 0)
                FireTick();
        }
    }
}
