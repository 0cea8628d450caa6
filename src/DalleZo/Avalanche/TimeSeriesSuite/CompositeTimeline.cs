/*
 * Merges several timelines into one. Providers are added and removed at run time and
 * reference-counted while held, and their change events are re-raised with the composite as
 * sender. Queries for first and last time, iterators and identity work over the relevant
 * timelines: the providers left after dropping any whose identity object is already present. That
 * list is cached and rebuilt after an add, a remove, an identity change or deserialization.
 * Intraday sessions of all relevant timelines are merged into one sorted weekly list without
 * overlaps, which is cached until a provider's data or identity changes.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.TimeSeriesSuite {
  [Serializable]
  public sealed class CompositeTimeline : RefCountedStatusSource, Timeline, IDeserializationCallback {
    /// <summary>
    /// Caches are cleared first so nothing computed without the new provider survives. The
    /// reference taken here is given back in Remove or dispose. Adding the same instance twice
    /// stores it twice and takes two references.
    /// </summary>
    public void Add(Timeline p) {
      Param.check(p != null);
      InvalidateTimelinesCache();
      myCachedSessions = null;
      p.IncrementRefCount();
      myProviders.Add(p);
      p.TimelineChanged += OnTimelineChanged;
      p.TimelineIdentityChanged += OnTimelineIdentityChanged;
      p.LastTimeChanged += OnLastTimeChanged;
      p.FirstTimeChanged += OnFirstTimeChanged;
      // A new provider can change which timelines are relevant, and so the composite's identity,
      // hence the notification.
      if (myIdentityChanged != null) myIdentityChanged(this);
    }

    public DateTime LastTime {
      get {
        // Latest LastTime among the relevant timelines; with none it stays DateTime.MinValue.
        DateTime curLastTime = DateTime.MinValue;
        foreach (Timeline t in GetRelevantTimelines()) {
          DateTime tlt = t.LastTime; 
          if (tlt > curLastTime) curLastTime = tlt;
        }
        return curLastTime;
      }
    }

    public DateTime FirstTime {
      get {
        // Earliest FirstTime among the relevant timelines; with none DateTime.MaxValue is
        // returned.
        DateTime res = DateTime.MaxValue;
        foreach(Timeline t in GetRelevantTimelines()) {
          DateTime p = t.FirstTime;
          if(p < res) res = p;
        }
        return res;
      }
    }

    public bool HasFirstTime {
      get {
        // True only if every relevant timeline has a first time, and also true when there are none
        // at all.
        foreach(Timeline t in GetRelevantTimelines()) {
          if(!t.HasFirstTime) return false;
        }
        return true;
      }
    }

    /// <summary>
    /// Notifies identity-changed subscribers with this as source; the caches are left as they are.
    /// </summary>
    public void FireTimelineChanged() {
      if(myIdentityChanged != null) {
        myIdentityChanged(this);
      }
    }

    /// <summary>
    /// Restores the provider subscriptions made in Add and gives each provider one reference again,
    /// matching Add. Any caches carried through serialization are dropped so they are rebuilt from
    /// the restored providers.
    /// </summary>
    void IDeserializationCallback.OnDeserialization(object sender) {
      InvalidateTimelinesCache();
      myCachedSessions = null;
      foreach(Timeline it in myProviders) {
        it.IncrementRefCount();
        it.TimelineChanged += OnTimelineChanged;
        it.TimelineIdentityChanged += OnTimelineIdentityChanged;
        it.LastTimeChanged += OnLastTimeChanged;
        it.FirstTimeChanged += OnFirstTimeChanged;
      }
    }

    /// <summary>
    /// Releases the reference Add took on each provider, once per stored entry, and then empties
    /// the list.
    /// </summary>
    protected override void dispose() {
      foreach(Timeline t in myProviders) {
        t.DecrementRefCount();
      }
      myProviders.Clear();
    }

    /// <summary>
    /// Handlers are kept in myIdentityChanged, which Add, Remove, FireTimelineChanged and
    /// OnTimelineIdentityChanged invoke with the composite as source.
    /// </summary>
    [NonSerializedEvent]
    public event TimelineIdentityChanged TimelineIdentityChanged {
      add {
        myIdentityChanged = (TimelineIdentityChanged) System.Delegate.Combine(myIdentityChanged, value);
      }
      remove {
        myIdentityChanged = (TimelineIdentityChanged) System.Delegate.Remove(myIdentityChanged, value);
      }
    }

    /// <summary>
    /// Raised by OnTimelineChanged with the provider's from/to range passed through unchanged.
    /// </summary>
    [NonSerializedEvent]
    public event TimelineChanged TimelineChanged {
      add {
        myTimelineChanged = (TimelineChanged) System.Delegate.Combine(myTimelineChanged, value);
      }
      remove {
        myTimelineChanged = (TimelineChanged) System.Delegate.Remove(myTimelineChanged, value);
      }
    }

    [NonSerializedEvent]
    public event LastTimeChanged LastTimeChanged {
      add {
        myLastTimeChanged = (LastTimeChanged) System.Delegate.Combine(myLastTimeChanged, value);
      }
      remove {
        myLastTimeChanged = (LastTimeChanged) System.Delegate.Remove(myLastTimeChanged, value);
      }
    }

    [NonSerializedEvent]
    public event FirstTimeChanged FirstTimeChanged {
      add {
        myFirstTimeChanged = (FirstTimeChanged) System.Delegate.Combine(myFirstTimeChanged, value);
      }
      remove {
        myFirstTimeChanged = (FirstTimeChanged) System.Delegate.Remove(myFirstTimeChanged, value);
      }
    }

    public bool Contains(Timeline p) {
      return myProviders.Contains(p);
    }

    /// <summary>
    /// The provider must be present. Caches are cleared, handlers detached and the reference taken
    /// by Add released before the entry leaves the list. ArrayList.Remove drops only the first
    /// matching entry, so a provider added twice stays once.
    /// </summary>
    public void Remove(Timeline p) {
      Param.check(p != null);
      Param.check(myProviders.Contains(p));
      InvalidateTimelinesCache();
      myCachedSessions = null;
      p.TimelineChanged -= OnTimelineChanged;
      p.TimelineIdentityChanged -= OnTimelineIdentityChanged;
      p.LastTimeChanged -= OnLastTimeChanged;
      p.FirstTimeChanged -= OnFirstTimeChanged;
      p.DecrementRefCount();
      myProviders.Remove(p);
      if (myIdentityChanged != null) myIdentityChanged(this);
    }

    public int Count {
      get { return myProviders.Count; }
    }

    private bool ContainsSingleInputSchedule {
      get {
        return (myProviders.Count == 1);
      }
    }

    private Timeline GetSingleInputSchedule() {
      return (Timeline) myProviders[0];
    }

    // Implements the Timeline interface.
    public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d) {
      // Providers sharing an identity contribute one iterator between them. With a single relevant
      // timeline, its own iterator is returned without a CompositeTimeIterator wrapper.
      Timeline[] t = GetRelevantTimelines();
      if(t.Length == 1) {
        return t[0].GetSmallerOrEqualTimeIterator(d);
      } else {
        TimeIterator[] timeIts = new TimeIterator[t.Length];
        for(int i = 0; i < timeIts.Length; i++) {
          timeIts[i] = t[i].GetSmallerOrEqualTimeIterator(d);
        }
        return new CompositeTimeIterator(timeIts);
      }
    }

    // Implements the Timeline interface.
    public Aggregation GetAggregation() {
      // Takes the aggregation of the first provider added for the whole composite. At least one
      // provider must be present, since indexing an empty ArrayList throws.
      return ((Timeline) myProviders[0]).GetAggregation();
    }

    private CanonicalSession[] myCachedSessions;  // A null value implies that we don't have it.

    // Implements the Timeline interface.
    public CanonicalSession[] GetSessions() {
      // A null result, as for non-intraday aggregations, is not remembered and is recomputed on
      // each call.
      if(myCachedSessions == null) myCachedSessions = GetSessionsInternal();
      return myCachedSessions;
    }

    private CanonicalSession[] GetSessionsInternal() {
      // Only intraday aggregations have sessions. A single provider is asked directly, without
      // computing relevant timelines.
      if(GetAggregation().AggregationType != AggregationType.Intraday) {
        return null;
      } else if(myProviders.Count == 1) {
        return ((Timeline) myProviders[0]).GetSessions();
      } else {
        Timeline[] a = GetRelevantTimelines();
        if(a.Length == 1) {
          return a[0].GetSessions();
        }
        // Timelines that report null are skipped both in this count and, after compaction, in the
        // copy, so totalSessionCount matches the merged length exactly.
        int totalSessionCount = 0;
        CanonicalSession[][] innerSessions = new CanonicalSession[a.Length][];
        {
          for(int i = 0; i < innerSessions.Length; i++) {
            innerSessions[i] = a[i].GetSessions();
            if(innerSessions[i] != null)
              totalSessionCount += innerSessions[i].Length;
          }
        }
        int numNonNullInnerSessions = 0;
        {foreach(CanonicalSession[] u in innerSessions) {
           if(u != null) numNonNullInnerSessions++;
         }}
        // When no relevant timeline has sessions, the composite reports none, just as a
        // non-intraday one does.
        if(numNonNullInnerSessions == 0) {
          return null;
        } else {
          if(numNonNullInnerSessions != innerSessions.Length) {
            CanonicalSession[][] n = new CanonicalSession[numNonNullInnerSessions][];
            int nc = 0;
            for(int i = 0; i < innerSessions.Length; i++) {
              if(innerSessions[i] != null)
                n[nc++] = innerSessions[i];
            }
            innerSessions = n;
          }
          CanonicalSession[] rres = new CanonicalSession[totalSessionCount];
          int ct = 0;
          for(int i = 0; i < innerSessions.Length; i++) {
            int k = innerSessions[i].Length; 
            Array.Copy(innerSessions[i], 0, rres, ct, k);
            ct += k;
          }
          // Each timeline's sessions are sorted, but one after the other they are not.
          int[] starts = new int[rres.Length];
          for(int i = 0; i < rres.Length; i++) starts[i] = rres[i].StartingMinuteOfWeek;
          // Array.Sort with a key array reorders rres by start minute alongside the keys.
          Array.Sort(starts, rres);
          // Overlapping or touching sessions are cut to end where the next one starts. Example:
          // 540+400 >= 900 gives length 360.
          for(int i = 0; i < rres.Length - 1; i++) {
            // Touching sessions end exactly at the next start and keep their length. Two sessions
            // starting at the same minute leave the first with length 0, which is removed below.
            if(rres[i].StartingMinuteOfWeek + rres[i].Length >= rres[i+1].StartingMinuteOfWeek) {
              rres[i] = new CanonicalSession(rres[i].StartingMinuteOfWeek, rres[i+1].StartingMinuteOfWeek - rres[i].StartingMinuteOfWeek, rres[i].SessionNumber);
            }
          }
          // Example of the wrap with W the minutes in a week: the last session starts at W-60 with
          // length 120 and the first starts at 30. Then W+60 >= W+30, so the last length becomes
          // 30-(W-60)+W = 90.
          if(rres.Length >= 2) {
            // The last session is cut where the first
            // one starts again in the following week.
            if(rres[rres.Length-1].StartingMinuteOfWeek + rres[rres.Length-1].Length >= CanonicalSession.MinutesInAWeek + rres[0].StartingMinuteOfWeek) {
              rres[rres.Length-1] = new CanonicalSession(rres[rres.Length-1].StartingMinuteOfWeek, rres[0].StartingMinuteOfWeek - rres[rres.Length-1].StartingMinuteOfWeek + CanonicalSession.MinutesInAWeek, rres[rres.Length-1].SessionNumber);
            }
          }
          // Zero-length sessions left by equal starts are dropped. Each kept session keeps the
          // SessionNumber it came with from its timeline.
          int emptyCount = 0;
          for(int i = 0; i < rres.Length; i++) {
            if(rres[i].Length == 0) emptyCount++;
          }
          if(emptyCount != 0) {
            CanonicalSession[] result = new CanonicalSession[rres.Length - emptyCount];
            int end = 0;
            for(int i = 0; i < rres.Length; i++)
              if(rres[i].Length != 0) {
                result[end++] = rres[i];
              }
            rres = result;
          }
          return rres;
        }
      }      
    }

    // Implements the Timeline interface.
    public object GetIdentity() {
      // With one relevant timeline, the composite takes on that timeline's identity, so identity
      // comparisons treat the two alike. Otherwise the composite itself is the identity.
      Timeline[] a = GetRelevantTimelines();
      if(a.Length == 1) {
        Timeline b = a[0];
        return b.GetIdentity();
      }
      return this;
    }

    /// <summary>
    /// A data change can alter sessions, so that cache is cleared. The relevant-timeline list
    /// depends only on identities and is kept.
    /// </summary>
    public void OnTimelineChanged(Timeline source, DateTime from, DateTime to) {
      myCachedSessions = null;
      if(myTimelineChanged != null) {
        myTimelineChanged(this, from, to);
      }
    }

    public void OnLastTimeChanged(Timeline source) {
      if(myLastTimeChanged != null) {
        myLastTimeChanged(this);
      }
    }

    public void OnFirstTimeChanged(Timeline source) {
      if(myFirstTimeChanged != null) {
        myFirstTimeChanged(this);
      }
    }

    /// <summary>
    /// An identity change of one provider can make it a duplicate or stop it being one, so both
    /// caches are cleared before subscribers hear of it.
    /// </summary>
    public void OnTimelineIdentityChanged(Timeline source) {
      InvalidateTimelinesCache();
      myCachedSessions = null;
      if(myIdentityChanged != null) {
        myIdentityChanged(this);
      }
    }

    // ------------------------------------------------------------------------------------------------
    //
    // Fast identity. The timelines with distinct identities are cached; the cache is invalidated
    // whenever the result can change (add, remove, identity change).
    //
    // The cached result is null if the data is unavailable.

    private Timeline[] GetRelevantTimelines() {
      if(myCachedRelevantTimelines == null) myCachedRelevantTimelines = GetRelevantTimelinesImpl();
      return myCachedRelevantTimelines;
    }

    private void InvalidateTimelinesCache() {
      myCachedRelevantTimelines = null;
    }
    private Timeline[] myCachedRelevantTimelines;

    /// <summary>
    /// Keeps the first provider, in add order, for each identity object. Identities are compared
    /// with == on object, which is reference equality. Example: providers A, B, C where
    /// C.GetIdentity() returns the same object as A's yield [A, B]. A single provider is returned
    /// without calling GetIdentity, and no providers give an empty array.
    /// </summary>
    private Timeline[] GetRelevantTimelinesImpl() {
      Timeline[] tres = new Timeline[myProviders.Count];
      if(myProviders.Count == 1) {
        tres[0] = (Timeline) myProviders[0];
        return tres;
      }
      int p = 0;
      foreach(Timeline timeline in myProviders) {
        object identity = timeline.GetIdentity();
        bool isDup = false;
        for(int i = 0; i < p; i++) {
          if(tres[i].GetIdentity() == identity) {
            isDup = true;
            break;
          }
        }
        if(!isDup) {
          tres[p++] = timeline;
        }
      }
      // A shorter copy is made only when duplicates were dropped.
      if(p == tres.Length) return tres;
      Timeline[] result = new Timeline[p];
      Array.Copy(tres, result, p);
      return result;
    }
    // -- END of fast identity.

    private ArrayList myProviders = new ArrayList();
    private TimelineIdentityChanged myIdentityChanged;
    private TimelineChanged myTimelineChanged;
    private LastTimeChanged myLastTimeChanged;
    private FirstTimeChanged myFirstTimeChanged;
  }
}
