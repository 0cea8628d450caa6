/*
 * Times code in two ways. StopWatch measures wall-clock time from DateTime.Now.
 * PerformanceCounters gathers statistics for named events: OnEventStart creates a PerformanceEvent
 * with a unique id and keeps it in PerformanceEvents until OnEventEnd. OnEventEnd ends the event,
 * removes it and adds its duration to the PerformanceCounter keyed by the event's description.
 * PCBlock pairs these two calls in a using block. The singleton Instance and a static id counter
 * are shared by all callers, and updates are guarded by locks on type objects or on the counter
 * table's SyncRoot.
 */
using System;
using System.Collections;

namespace DalleZo.Utility {
	/// <summary>
	/// Starts timing as soon as it is constructed, so an explicit Start is needed only to restart.
	/// </summary>
	public class StopWatch {
        string        myDescription;

        DateTime      myStartDateTime;
        bool          myStopped;
        /// <summary>
        /// Holds the elapsed time captured by Stop; ElapsedMs returns it while stopped and the live
        /// difference otherwise.
        /// </summary>
        double        mySavedElapsedMs;

		public StopWatch(string description) {
            myDescription = description;
            Start();
		}

        public StopWatch() {
            myDescription = "";
            Start();
        }

        /// <summary>
        /// Zeroes the saved total, so Start after Stop begins again from zero rather than resuming.
        /// </summary>
        public void Start() {
            mySavedElapsedMs = 0.0;
            myStartDateTime = DateTime.Now;
            myStopped       = false;
        }

        /// <summary>
        /// A second Stop does nothing, so the saved time is not added twice.
        /// </summary>
        public void Stop() {
            if (!myStopped) {
                mySavedElapsedMs += curDiff();
                myStopped = true;
            }
        }

        public double ElapsedMs {
            get {
                if (myStopped)
                    return mySavedElapsedMs;
                else
                    return curDiff();
            }
        }
        public double ElapsedSeconds {
            get {return ElapsedMs / 1000.0;}
        }
        /// <summary>
        /// E.g. 90000 ms gives 90 seconds and 1.5 minutes.
        /// </summary>
        public double ElapsedMinutes {
            get {return ElapsedSeconds / 60.0;}
        }

        /// <summary>
        /// E.g. description "Load" with 12.6 ms and roundedVal true gives "Load : 13 ms".
        /// </summary>
        public string Describe(bool roundedVal) {
            double val = roundedVal ? Math.Round(ElapsedMs) : ElapsedMs;
            return myDescription + " : " + val + " ms";
        }

        public void SendToDebug(bool roundedVal) {
        }

        /// <summary>
        /// Clamps to zero if the clock reads earlier than the start, e.g. after the system time is
        /// set back.
        /// </summary>
        double curDiff() {
            TimeSpan d = DateTime.Now - myStartDateTime;
            double   ms = d.TotalMilliseconds;
            if (ms < 0.0) 
                ms = 0.0;
            return ms;
        }
    }

    /// <summary>
    /// Records its start time on construction; Duration stays a zero TimeSpan until End is called.
    /// </summary>
    class PerformanceEvent {
        DateTime               myEventStartTime;
        TimeSpan               myDuration;
        string                 myDescription;
        long                   myId;
        /// <summary>
        /// Shared by every event; getId increments it under a type lock, so ids are unique and the
        /// first is 1.
        /// </summary>
        static long            ourPerformanceEventId = 0;

        public PerformanceEvent(string description) {
            myEventStartTime = DateTime.Now;
            myDescription = description;
            myId = getId();
        }

        public void End() {
            myDuration = DateTime.Now - myEventStartTime;
        }

        public string Description {
            get { return myDescription; }
        }

        public long Id {
            get { return myId; }
        }

        public TimeSpan Duration {
            get { return myDuration; }
        }

        static long getId() {
            lock(typeof(PerformanceEvent)) {
                return ++ourPerformanceEventId;
            }
        }
    }

    class PerformanceEvents {
        /// <summary>
        /// Holds only events that have started and not yet ended, keyed by id.
        /// </summary>
        Hashtable myEvents = new Hashtable();
        
        public PerformanceEvent OnEventStart(string description) {
            PerformanceEvent ev = new PerformanceEvent(description);
            lock (typeof(PerformanceEvents)) {
                myEvents.Add(ev.Id, ev);
            }
            return ev;
        }

        /// <summary>
        /// Returns null for an unknown id; because the event is removed, a second call with the
        /// same id also returns null.
        /// </summary>
        public PerformanceEvent OnEventEnd(long eventId) {
            lock (typeof(PerformanceEvents)) {
                PerformanceEvent ev = myEvents[eventId] as PerformanceEvent;
                if (ev != null) {
                    ev.End();
                    myEvents.Remove(eventId);
                }
                return ev;
            }
        }
    }

    class PerformanceCounter {
        string myDescription;
        long   myEventCount;
        double myTotalEventMs;
        double myMinEventMs;
        double myMaxEventMs;

        public PerformanceCounter(string description) {
            myDescription = description;
            Reset();
        }

        public void Reset() {
            lock (typeof(PerformanceCounter)) {
                myEventCount = 0;
                myTotalEventMs = 0;
                // NaN marks "no events yet", so the first Add takes its duration as the minimum
                // instead of comparing it with zero.
                myMinEventMs = double.NaN;
                myMaxEventMs = 0;
            }
        }

        /// <summary>
        /// Null events are ignored. E.g. durations of 5 and 3 ms give a count of 2, a total of 8, a
        /// min of 3, a max of 5 and an average of 4.
        /// </summary>
        internal void Add(PerformanceEvent ev) {
            lock (typeof(PerformanceCounter)) {
                if (ev != null) {
                    myEventCount++;
                    double ms = ev.Duration.TotalMilliseconds;
                    myTotalEventMs += ms;
                    myMinEventMs = double.IsNaN(myMinEventMs) ? 
                        ms : Math.Min(ms, myMinEventMs);
                    myMaxEventMs = Math.Max(myMaxEventMs, ms);
                }
            }
        }

        public long EventCount {
            get { return myEventCount;}
        }

        public double TotalMs {
            get { return myTotalEventMs;}
        }

        /// <summary>
        /// With no events this is 0.0 / 0, which yields NaN.
        /// </summary>
        public double AverageMs {
            get { return myTotalEventMs/myEventCount;}
        }

        public double MaxMs {
            get { return myMaxEventMs;}
        }

        public double MinMs {
            get { return myMinEventMs;}
        }

        public string Describe() {
            lock(typeof(PerformanceCounter)) {
                return myDescription + 
                    "\n\tNumber of events :" + EventCount +
                    "\n\tTotal   time     :" + TotalMs + " ms" +
                    "\n\tAverage time     :" + AverageMs + " ms" +
                    "\n\tMax     time     :" + MaxMs + " ms" +
                    "\n\tMin     time     :" + MinMs + " ms";
            }
        }

        public void SendToDebug() {
        }
    }

    public class PerformanceCounters {
        Hashtable                 myCounters = new Hashtable();
        PerformanceEvents         myEvents   = new PerformanceEvents();
        static PerformanceCounters ourInstance;

        /// <summary>
        /// Hashtable.Add throws if a counter with this name is already registered.
        /// </summary>
        internal static PerformanceCounter Define(string pcName) {
            Param.NotNull(pcName);
            PerformanceCounter pc = new PerformanceCounter(pcName);
            lock(Instance.myCounters.SyncRoot) {
                Instance.myCounters.Add(pcName, pc);
            }
            return pc;
        }

        /// <summary>
        /// The counter name becomes the event's description; pass the returned id to OnEventEnd.
        /// </summary>
        public static long OnEventStart(string pcName) {
            Param.NotNull(pcName);
            PerformanceEvent ev = Instance.myEvents.OnEventStart(pcName);
            return ev.Id;
        }

        /// <summary>
        /// Looks up the counter by the event's description and creates it on first use, so Define
        /// is not required before timing.
        /// </summary>
        public static void OnEventEnd(long eventId) { 
            PerformanceEvent ev = Instance.myEvents.OnEventEnd(eventId);
            PerformanceCounter pc;
            lock(Instance.myCounters.SyncRoot) {
                pc = Instance.myCounters[ev.Description] as PerformanceCounter;
                if (pc == null) {
                    pc = new PerformanceCounter(ev.Description);
                    Instance.myCounters.Add(ev.Description, pc);
                }
                pc.Add(ev);
            }
        }

        public static string DescribeAll() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("Performance counters START:");
            lock (Instance.myCounters.SyncRoot) {
                foreach (PerformanceCounter pc in Instance.myCounters.Values)
                    sb.Append("\n" + pc.Describe());
            }
            sb.Append("\nPerformance counters END.");
            return sb.ToString();
        }

        public static PerformanceCounters Instance {
            get {
                // Creates the single instance lazily on first access.
                if (ourInstance == null)
                    ourInstance = new PerformanceCounters();
                return ourInstance;
            }
        }
    }

    /// <summary>
    /// Construct this at the start of a using block: the constructor starts an event and Dispose
    /// ends it and records its duration.
    /// </summary>
    public class PCBlock: IDisposable {
        long myPcId;

        public PCBlock(string pcName) {
            Param.NotNull(pcName);
            myPcId = PerformanceCounters.OnEventStart(pcName);
        }

        public void Dispose() {
            PerformanceCounters.OnEventEnd(myPcId);
        }
    }
}
