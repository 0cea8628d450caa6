/*
 * Models searched future options by symbol, strike and put or call side, groups them into one pair
 * per strike, and picks a window of strikes around a mid price. SetHits merges hits into pairs by
 * soft strike equality and then sorts the pairs by strike; the binary searches, MinStrike,
 * MaxStrike and the window selection all rely on that ascending order. SelectHits turns the chosen
 * pairs into an ordered list of options according to an OSOptionSelectionMode. Options and pair
 * collections round-trip through NamedValues, either directly or through an IFormatter and a
 * stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.OptionSource
{
    internal class SearchedFutureOptionImpl : SearchedOption
    {
        public SearchedFutureOptionImpl(string symbol, double strikePrice, bool isPut)
        {
            mySymbol = symbol;
            myStrikePrice = strikePrice;
            myIsPut = isPut;
        }

        public SearchedFutureOptionImpl(SearchedOption sfo)
        {
            mySymbol = sfo.Symbol;
            myStrikePrice = sfo.StrikePrice;
            myIsPut = sfo.IsPut;
        }

        /// <summary>
        /// Reads one NamedValues object from the stream and takes its Symbol, StrikePrice and IsPut
        /// entries, the same entries Serialize writes.
        /// </summary>
        public SearchedFutureOptionImpl(IFormatter formatter, Stream stream)
        {
            NamedValues nvs = (NamedValues)formatter.Deserialize(stream);
            SetValues(nvs);
        }

        public void Serialize(IFormatter formatter, Stream stream)
        {
            formatter.Serialize(stream, GetValues());
        }

        /// <summary>
        /// All strike equality and ordering in this file goes through this one comparison, so two
        /// strikes that Value.SoftCompare treats as equal are grouped and matched as a single
        /// strike.
        /// </summary>
        public static int CompareStrikes(double strike1, double strike2)
        {
            return Value.SoftCompare(strike1, strike2);
        }

        public string Symbol
        {
            get { return mySymbol; }
        }

        public double StrikePrice
        {
            get { return myStrikePrice; }
        }

        /// <summary>
        /// Derived from IsPut, so every option is exactly one of call or put.
        /// </summary>
        public bool IsCall
        {
            get { return !IsPut; }
        }

        public bool IsPut
        {
            get { return myIsPut; }
        }

        public NamedValues GetValues()
        {
            return GetValues("sfo");
        }

        public NamedValues GetValues(string nvsName)
        {
            NamedValues nvs = new NamedValues(nvsName);
            nvs.Add("Symbol", mySymbol);
            nvs.Add("StrikePrice", myStrikePrice);
            nvs.Add("IsPut", myIsPut);
            return nvs;
        }

        public void SetValues(NamedValues nvs)
        {
            mySymbol = nvs.GetString("Symbol");
            myStrikePrice = nvs.GetDouble("StrikePrice");
            myIsPut = nvs.GetBoolean("IsPut");
        }

        /// <summary>
        /// Orders options for a selection mode: straddles sort by strike first and side second,
        /// every other mode by side first and strike second.
        /// </summary>
        internal class Comparer : IComparer
        {
            public Comparer(OSOptionSelectionMode optSelMode)
            {
                myOptSelMode = optSelMode;
            }

            public int Compare(object x, object y)
            {
                SearchedOption a = x as SearchedOption;
                SearchedOption b = y as SearchedOption;

                int rslt;

                if (myOptSelMode.IsStraddle)
                {
                    rslt = compareStrike(a, b);
                    if (rslt == 0)
                        rslt = comparePorC(a, b);
                    return rslt;
                }

                rslt = comparePorC(a, b);
                if (rslt == 0)
                    rslt = compareStrike(a, b);

                return rslt;
            }

            public int comparePorC(SearchedOption a, SearchedOption b)
            {
                int rslt;

                // A call sorts before a put unless IsPutsFirst is set; two options on the same
                // side return 0 without consulting the mode.
                if (a.IsPut && b.IsCall)
                    rslt = 1;
                else if (a.IsCall && b.IsPut)
                    rslt = -1;
                else
                    return rslt = 0;

                // Negating flips the order: put against call gives 1, which becomes -1 when
                // IsPutsFirst is set.
                return myOptSelMode.IsPutsFirst ? -rslt : rslt;
            }

            public int compareStrike(SearchedOption a, SearchedOption b)
            {
                return CompareStrikes(a.StrikePrice, b.StrikePrice);
            }

            private OSOptionSelectionMode myOptSelMode;
        }

        private string mySymbol;
        private double myStrikePrice;
        private bool myIsPut;
    }

    /// <summary>
    /// Holds at most one put and one call sharing a strike; either side may be null.
    /// </summary>
    public class SearchedFutureOptionPair
    {
        public SearchedFutureOptionPair(double strikePrice)
        {
            myStrikePrice = strikePrice;
            myPut = null;
            myCall = null;
        }

        public SearchedFutureOptionPair(double strikePrice, string putSymbol, string callSymbol)
        {
            myStrikePrice = strikePrice;
            // A null symbol leaves that side empty, which is how a missing side comes back from
            // SetValues.
            myPut = putSymbol != null ? new SearchedFutureOptionImpl(putSymbol, myStrikePrice, true) : null;
            myCall = callSymbol != null ? new SearchedFutureOptionImpl(callSymbol, myStrikePrice, false) : null;
        }

        public SearchedFutureOptionPair(SearchedOption sfo)
        {
            // The pair takes the option's strike and stores the option on its side, leaving the
            // other side empty.
            myStrikePrice = sfo.StrikePrice;
            if (sfo.IsPut)
            {
                myPut = sfo;
                myCall = null;
            }
            else
            {
                myPut = null;
                myCall = sfo;
            }
        }

        /// <summary>
        /// Replaces any option already on that side and does not check the strike; addHit only
        /// calls it for a pair whose strike matches.
        /// </summary>
        public void Add(SearchedOption sfo)
        {
            if (sfo.IsPut)
            {
                myPut = sfo;
            }
            else
            {
                myCall = sfo;
            }
        }

        public bool IsStrikePrice(double strikePrice)
        {
            return CompareToStrikePrice(strikePrice) == 0;
        }

        public int CompareToStrikePrice(double strikePrice)
        {
            return SearchedFutureOptionImpl.CompareStrikes(myStrikePrice, strikePrice);
        }

        public double StrikePrice
        {
            get { return myStrikePrice; }
        }

        public SearchedOption Put
        {
            get { return myPut; }
        }

        public SearchedOption Call
        {
            get { return myCall; }
        }

        public string PutSymbol
        {
            get { return HasPut ? myPut.Symbol : null; }
        }

        public string CallSymbol
        {
            get { return HasCall ? myCall.Symbol : null; }
        }

        public bool HasPut
        {
            get { return myPut != null; }
        }

        public bool HasCall
        {
            get { return myCall != null; }
        }

        /// <summary>
        /// Sorts pairs by ascending strike for SetHits; Instance is created on first access and
        /// reused afterwards.
        /// </summary>
        internal class StrikeComparer : Comparer<SearchedFutureOptionPair>
        {
            public override int Compare(SearchedFutureOptionPair x, SearchedFutureOptionPair y)
            {
                return SearchedFutureOptionImpl.CompareStrikes(x.StrikePrice, y.StrikePrice);
            }

            public static StrikeComparer Instance
            {
                get
                {
                    if (ourInstance == null)
                        ourInstance = new StrikeComparer();
                    return ourInstance;
                }
            }

            private static StrikeComparer ourInstance = null;
        }

        private SearchedOption myPut;
        private SearchedOption myCall;
        private double myStrikePrice;
    }

    public class SearchedFutureOptionPairCollection
    {
        public SearchedFutureOptionPairCollection()
        {
            // Five is the default search limit used by FindFirstPutBelow and FindFirstCallAbove.
            MaxDistanceFromSearched = 5;
        }

        public SearchedFutureOptionPairCollection(SearchedOption[] hits) : this()
        {
            SetHits(hits);
        }

        public SearchedFutureOptionPairCollection(NamedValues nvs) : this()
        {
            SetValues(nvs);
        }

        public SearchedFutureOptionPairCollection(IFormatter formatter, Stream stream) : this()
        {
            NamedValues nvs = (NamedValues)formatter.Deserialize(stream);
            SetValues(nvs);
        }

        public int TotalStrikeCount
        {
            get { return myPairs.Count; }
        }

        public void Serialize(IFormatter formatter, Stream stream)
        {
            NamedValues nvs = GetValues();
            formatter.Serialize(stream, nvs);
        }

        public NamedValues GetValues(string nvsName)
        {
            NamedValues nvs = new NamedValues(nvsName);

            // Writes Count and then one nested entry per pair, named i_0, i_1 and so on; a side
            // without an option is left out rather than stored as null.
            nvs.Add("Count", myPairs.Count);
            for (int i = 0; i < myPairs.Count; i++)
            {
                string itemName = itemNameFromIndex(i);
                NamedValues elem = new NamedValues(itemName);
                SearchedFutureOptionPair p = myPairs[i];
                elem.Add("StrikePrice", p.StrikePrice);
                elem.AddIfNotNull("Put", p.PutSymbol);
                elem.AddIfNotNull("Call", p.CallSymbol);
                nvs.Add(itemName, elem);
            }

            return nvs;
        }

        public NamedValues GetValues()
        {
            return GetValues("sfoPairs");
        }

        public void SetValues(NamedValues nvs)
        {
            // Replaces all current pairs and rebuilds them in stored order without re-sorting, so
            // the order GetValues wrote is kept.
            myPairs.Clear();

            int count = nvs.GetInt32("Count");
            for (int i = 0; i < count; i++)
            {
                string itemName = itemNameFromIndex(i);
                NamedValues elem = (NamedValues)nvs.Get(itemName);
                double strikePrice = elem.GetDouble("StrikePrice");
                string putSymbol = elem.GetString("Put");
                string callSymbol = elem.GetString("Call");
                myPairs.Add(new SearchedFutureOptionPair(strikePrice, putSymbol, callSymbol));
            }
        }

        public void SetHits(SearchedOption[] hits)
        {
            myPairs.Clear();
            addHits(hits);
            // Sorting happens after merging because addHit appends each new strike at the end in
            // hit order.
            myPairs.Sort(SearchedFutureOptionPair.StrikeComparer.Instance);
        }

        /// <summary>
        /// Copies pairs minIndex through maxIndex inclusive, or returns an empty array when
        /// findMinMaxIndex reports no range.
        /// </summary>
        public SearchedFutureOptionPair[] SelectPairs(double midPrice, int nStrikes)
        {
            List<SearchedFutureOptionPair> rslt = new List<SearchedFutureOptionPair>();

            int minIndex = -1;
            int maxIndex = -1;

            if (findMinMaxIndex(midPrice, nStrikes, out minIndex, out maxIndex))
                for (int i = minIndex; i <= maxIndex; i++)
                    rslt.Add(myPairs[i]);

            return rslt.ToArray();
        }

        public SearchedOption[] SelectHits(double midPrice, int nStrikes, OSOptionSelectionMode optSelMode)
        {
            List<SearchedOption> hits = new List<SearchedOption>();
            SearchedFutureOptionPair[] pairs = SelectPairs(midPrice, nStrikes);

            // for straddles the optSelMode is ignored
            if (optSelMode.IsStraddle)
            {
                // Each pair contributes its call and then its put, so both sides of a strike stay
                // together in ascending strike order.
                foreach (SearchedFutureOptionPair pair in pairs)
                {
                    if (pair.HasCall) hits.Add(pair.Call);
                    if (pair.HasPut) hits.Add(pair.Put);
                }

                return hits.ToArray();
            }

            if (optSelMode.IsOutOfTheMoney)
            {
                // Keeps puts strictly below midPrice, then calls strictly above it, so a strike
                // equal to midPrice contributes nothing: with midPrice 100 and strikes 95, 100 and
                // 105 the result is the 95 put then the 105 call. A NaN midPrice fails both tests
                // and yields an empty array.
                foreach (SearchedFutureOptionPair pair in pairs)
                    if (pair.HasPut && pair.Put.StrikePrice < midPrice)
                        hits.Add(pair.Put);
                foreach (SearchedFutureOptionPair pair in pairs)
                    if (pair.HasCall && pair.Call.StrikePrice > midPrice)
                        hits.Add(pair.Call);
                return hits.ToArray();
            }

            if (optSelMode.IsIncludeCalls && optSelMode.IsIncludePuts)
            {
                // With both sides included, all calls across the window come first and then all
                // puts, or the reverse; each group is in ascending strike order.
                if (optSelMode.IsCallsFirst)
                {
                    foreach (SearchedFutureOptionPair pair in pairs)
                        if (pair.HasCall)
                            hits.Add(pair.Call);
                    foreach (SearchedFutureOptionPair pair in pairs)
                        if (pair.HasPut)
                            hits.Add(pair.Put);
                }
                else
                {
                    foreach (SearchedFutureOptionPair pair in pairs)
                        if (pair.HasPut)
                            hits.Add(pair.Put);
                    foreach (SearchedFutureOptionPair pair in pairs)
                        if (pair.HasCall)
                            hits.Add(pair.Call);
                }
            }
            else if (optSelMode.IsIncludeCalls)
            {
                foreach (SearchedFutureOptionPair pair in pairs)
                    if (pair.HasCall)
                        hits.Add(pair.Call);
            }
            else
            {
                // Reached whenever calls are not included, so puts are returned whether or not
                // IsIncludePuts is set.
                foreach (SearchedFutureOptionPair pair in pairs)
                    if (pair.HasPut)
                        hits.Add(pair.Put);
            }
            return hits.ToArray();
        }

        public SearchedOption[] AllHits
        {
            get
            {
                // Lists every stored option in collection order, with the call before the put
                // within each strike.
                List<SearchedOption> rslt = new List<SearchedOption>();

                foreach (SearchedFutureOptionPair pair in myPairs)
                {
                    if (pair.HasCall) rslt.Add(pair.Call);
                    if (pair.HasPut) rslt.Add(pair.Put);
                }

                return rslt.ToArray();
            }
        }

        public double StrikeInterval
        {
            get { return getStrikeInterval(); }
        }

        public double MinStrike
        {
            get
            {
                // NaN marks an empty collection; otherwise the first and last pairs hold the
                // extreme strikes only because SetHits sorted them.
                if (myPairs.Count == 0)
                    return double.NaN;
                SearchedFutureOptionPair item = myPairs[0];
                return item.StrikePrice;
            }
        }

        public double MaxStrike
        {
            get
            {
                if (myPairs.Count == 0)
                    return double.NaN;
                SearchedFutureOptionPair item = myPairs[myPairs.Count - 1];
                return item.StrikePrice;
            }
        }

        /// <summary>
        /// Binary search for the lowest index whose strike is at or above price, returning -1 for
        /// an empty list or when every strike is below price; an exact soft match returns at once.
        /// high becomes middle rather than middle - 1 because the middle may itself be the answer.
        /// With strikes 90, 95, 100, 105 and price 97: middle 1 (95) is below, so low becomes 2;
        /// middle 2 (100) is above, so high becomes 2; low equals high and 100 is not below 97, so
        /// 2 is returned.
        /// </summary>
        public int FindFirstIndexAbove(double price)
        {
            int low = 0;
            int high = myPairs.Count - 1;

            while (true)
            {
                if (low > high)
                    return -1;

                if (low == high)
                {
                    SearchedFutureOptionPair item = myPairs[low];
                    int cmpr = item.CompareToStrikePrice(price);
                    if (cmpr < 0)
                        return -1;
                    return low;
                }

                int middle = (low + high) / 2;
                SearchedFutureOptionPair middleItem = myPairs[middle];
                int midCompr = middleItem.CompareToStrikePrice(price);
                if (midCompr == 0)
                    return middle;

                if (midCompr < 0)
                    low = middle + 1;
                else
                    high = middle;
            }
        }

        /// <summary>
        /// Mirror search for the highest index whose strike is at or below price. Rounding the
        /// middle up keeps the loop from stalling when low is set to middle.
        /// </summary>
        public int FindFirstIndexBelow(double price)
        {
            int low = 0;
            int high = myPairs.Count - 1;

            while (true)
            {
                if (low > high)
                    return -1;

                if (low == high)
                {
                    SearchedFutureOptionPair item = myPairs[low];
                    int cmpr = item.CompareToStrikePrice(price);
                    // When no strike is at or below price the search narrows to index 0, which is
                    // above price, so -1 is returned.
                    if (cmpr > 0)
                        return -1;
                    return low;
                }

                // With strikes 90, 95, 100, 105 and price 97: middle 2 (100) is above, so high
                // becomes 1; middle 1 (95) is below, so low becomes 1; low equals high and index 1
                // is returned.
                int middle = (low + high + 1) / 2;
                SearchedFutureOptionPair middleItem = myPairs[middle];
                int midCompr = middleItem.CompareToStrikePrice(price);
                if (midCompr == 0)
                    return middle;

                if (midCompr < 0)
                    low = middle;
                else
                    high = middle - 1;
            }
        }

        public int MaxDistanceFromSearched { get; set; }

        /// <summary>
        /// Walks downward from the highest strike at or below price. With the default startPut it
        /// returns the first put met, however far down. With a named startPut it first looks for
        /// that put, returning the next put below it; each index passed before reaching it adds one
        /// to distance, and reaching MaxDistanceFromSearched returns null. With strikes 90, 95,
        /// 100, 105, price 102 and startPut at 100: index 2 holds the start put, then index 1
        /// returns the 95 put.
        /// </summary>
        public SearchedOption FindFirstPutBelow(double price, string startPut = "")
        {
            var distance = 0;
            var found = startPut == string.Empty;

            for (int index = FindFirstIndexBelow(price); index >= 0; index--)
            {
                var put = myPairs[index].Put;

                if (put != null)
                {
                    if (found)
                        return put;
                }

                if (put != null && put.Symbol == startPut)
                    found = true;
                
                if (!found)
                    ++distance;

                if (distance >= MaxDistanceFromSearched)
                    return null;
            }

            return null;
        }

        public SearchedOption FindFirstCallAbove(double price, string startCall = "")
        {
            var distance = 0;
            // Mirrors FindFirstPutBelow upward; a start index of -1 ends the loop at once through
            // the index >= 0 test.
            var found = startCall == string.Empty;

            for (int index = FindFirstIndexAbove(price); index >= 0 && index < myPairs.Count; index++)
            {
                var call = myPairs[index].Call;

                if (call != null)
                {
                    if (found)
                        return call;
                }

                if (call != null && call.Symbol == startCall)
                    found = true;

                if (!found)
                    ++distance;

                if (distance >= MaxDistanceFromSearched)
                    return null;

            }
            return null;
        }

        private void addHits(SearchedOption[] hits)
        {
            foreach (SearchedOption sfo in hits)
                addHit(sfo);
        }

        /// <summary>
        /// Linear scan for a pair with a soft-equal strike; a second hit on the same side of that
        /// strike replaces the first, and a new strike is appended unsorted.
        /// </summary>
        private void addHit(SearchedOption hit)
        {
            foreach (SearchedFutureOptionPair pair in myPairs)
            {
                if (pair.IsStrikePrice(hit.StrikePrice))
                {
                    pair.Add(hit);
                    return;
                }
            }

            myPairs.Add(new SearchedFutureOptionPair(hit));
        }

        /// <summary>
        /// Returns the first pair whose strike is at or above midPrice, the last index when every
        /// strike is below it, and Count / 2 when midPrice is NaN; with strikes 90, 95, 100, 105
        /// and midPrice 97 it returns 2.
        /// </summary>
        private int findMidIndex(double midPrice)
        {
            if (myPairs.Count == 0)
                return -1;

            if (double.IsNaN(midPrice))
                return myPairs.Count / 2;

            for (int i = 0; i < myPairs.Count; i++)
            {
                SearchedFutureOptionPair pair = myPairs[i];
                if (pair.CompareToStrikePrice(midPrice) >= 0)
                    return i;
            }

            return myPairs.Count - 1;
        }

        /// <summary>
        /// Centers a window of nStrikes pairs on findMidIndex and shifts it to stay inside the
        /// list. With six strikes, nStrikes 4 and mid index 4, the window is 2 to 5; with mid index
        /// 5, maxIndex would be 6, so it is clamped to 5 and minIndex becomes 2.
        /// </summary>
        private bool findMinMaxIndex(double midPrice, int nStrikes, out int minIndex, out int maxIndex)
        {
            if (myPairs.Count == 0)
            {
                minIndex = maxIndex = -1;
                return false;
            }

            // Asking for at least as many strikes as exist takes every pair, whatever midPrice is.
            if (nStrikes >= myPairs.Count)
            {
                minIndex = 0;
                maxIndex = myPairs.Count - 1;
                return true;
            }

            int mi = findMidIndex(midPrice);
            if (mi < 0)
            {
                minIndex = maxIndex = -1;
                return false;
            }

            // nStrikes < myPairs.Count, so minStrike must be less then myPairs.Count
            minIndex = mi - nStrikes / 2;
            // Near the start the window is pinned to index 0 and keeps its full width of nStrikes.
            if (minIndex < 0)
            {
                minIndex = 0;
                maxIndex = nStrikes - 1;
                return true;
            }

            maxIndex = minIndex + nStrikes - 1;
            if (maxIndex >= myPairs.Count)
            {
                maxIndex = myPairs.Count - 1;
                minIndex = maxIndex - nStrikes + 1;
                return true;
            }

            // An unclamped window reports success only when minIndex is below maxIndex.
            return minIndex < maxIndex;
        }

        /// <summary>
        /// Smallest gap between neighbouring strikes: with 90, 95 and 105 the gaps are 5 and 10,
        /// giving 5. A single strike gives 1 and an empty collection NaN; Math.Abs keeps each gap
        /// positive even if the pairs are not in ascending order.
        /// </summary>
        private double getStrikeInterval()
        {
            if (myPairs.Count == 0)
                return double.NaN;

            if (myPairs.Count == 1)
                return 1;

            double rslt = double.MaxValue;

            for (int index = 1; index < myPairs.Count; index++)
            {
                SearchedFutureOptionPair preceding = myPairs[index - 1];
                SearchedFutureOptionPair current = myPairs[index];
                double currentInterval = Math.Abs(current.StrikePrice - preceding.StrikePrice);
                rslt = Math.Min(rslt, currentInterval);
            }

            return rslt;
        }

        /// <summary>
        /// Entry names depend only on position, so GetValues and SetValues must share this scheme.
        /// </summary>
        private string itemNameFromIndex(int index)
        {
            return "i_" + index;
        }

        private List<SearchedFutureOptionPair> myPairs = new List<SearchedFutureOptionPair>();
    }
}
