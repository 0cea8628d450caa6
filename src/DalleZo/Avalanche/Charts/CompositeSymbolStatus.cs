/*
 * Combines the status of a time series, an optional record, a name object and a group of other
 * sources into one status code, and caches that code until any of them raises a change. An error
 * from the group or the time series wins first, then any downloading state, and a record or name
 * error counts only while the time series has no data at or before now. Every attached source's
 * change event goes to OnStatusChanged, which clears the cache and re-raises the event with this
 * object as sender. GetStatusCode reads the time series and the name object without null checks,
 * so both must be attached before StatusCode or StatusDescription is read.
 */
using System;
using System.Collections.Generic;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts
{
    class CompositeSymbolStatus : StatusSource
    {
        /// <summary>
        /// Last computed combined code; it is only meaningful while myCachedStatusCodeValid is
        /// true.
        /// </summary>
        StatusCode myCachedStatusCode;
        /// <summary>
        /// Cleared by OnStatusChanged and by the retry path in StatusDescription, so the next
        /// StatusCode read recomputes.
        /// </summary>
        bool myCachedStatusCodeValid = false;

        /// <summary>
        /// Holds the sources added through AddOtherStatusSources; its own change event is hooked in
        /// the constructor, so it never needs an explicit add.
        /// </summary>
        CompositeStatus myCompositeStatus = new CompositeStatus();
        Record myRecord; // no ref-counting
        TimeSeries myTimeSeries; // no ref-counting
        ErgonomicName myErgonomicName; // no ref-counting

        public CompositeSymbolStatus()
        {
            myCompositeStatus.StatusChangedEvent += OnStatusChanged;
        }

        /// <summary>
        /// Replaces the reference without detaching a previously set record, whose handler stays
        /// subscribed; RemoveRecordStatusSource is the only path that unsubscribes.
        /// </summary>
        public void AddRecordStatusSource(Record r)
        {
            myRecord = r;
            myRecord.StatusChangedEvent += OnStatusChanged;
        }

        /// <summary>
        /// Safe to call when nothing is attached; it unsubscribes before dropping the reference so
        /// the record stops calling back into this object.
        /// </summary>
        public void RemoveRecordStatusSource()
        {
            if (myRecord != null)
            {
                myRecord.StatusChangedEvent -= OnStatusChanged;
                myRecord = null;
            }
        }

        public void AddTimeSeriesStatusSource(TimeSeries ts)
        {
            myTimeSeries = ts;
            myTimeSeries.StatusChangedEvent += OnStatusChanged;
        }

        public void RemoveTimeSeriesStatusSource()
        {
            if (myTimeSeries != null)
            {
                myTimeSeries.StatusChangedEvent -= OnStatusChanged;
                myTimeSeries = null;
            }
        }

        public void AddErgonomicNameStatusSource(ErgonomicName e)
        {
            myErgonomicName = e;
            myErgonomicName.StatusChangedEvent += OnStatusChanged;
        }

        public void RemoveErgonomicNameStatusSource()
        {
            if (myErgonomicName != null)
            {
                myErgonomicName.StatusChangedEvent -= OnStatusChanged;
                myErgonomicName = null;
            }
        }



        public void AddOtherStatusSources(StatusSource s1, StatusSource s2)
        {
            myCompositeStatus.Add(s1, s2);
        }

        public void RemoveOtherStatusSources(StatusSource s1, StatusSource s2)
        {
            myCompositeStatus.Remove(s1, s2);
        }



        /// <summary>
        /// Checks run in priority order, for example group Ok, time series Downloading and record
        /// Error returns Downloading, because the downloading return comes before the record check.
        /// </summary>
        StatusCode GetStatusCode()
        {
            bool hasDownloadingStatus = false;

            if (myCompositeStatus.StatusCode == StatusCode.Error)
            {
                return StatusCode.Error;
            }
            if (myCompositeStatus.StatusCode == StatusCode.Downloading)
            {
                hasDownloadingStatus = true;
            }

            if (myTimeSeries.StatusCode == StatusCode.Error)
            {
                return StatusCode.Error;
            }
            if (myTimeSeries.StatusCode == StatusCode.Downloading)
            {
                hasDownloadingStatus = true;
            }

            if (hasDownloadingStatus)
            {
                return StatusCode.Downloading;
            }

            // A record error alone is not fatal: it becomes Error only if the time series has no
            // point at or before now, otherwise control falls through toward Ok.
            if (myRecord != null && myRecord.StatusCode == StatusCode.Error)
            {
                // the following works for paint-based strategies
                var it = myTimeSeries.GetSmallerOrEqualIterator(DateTime.Now);
                if (it.IsAtHead()) // there is NO data smaller or equal to NOW
                {
                    return StatusCode.Error;
                }
            }

            if (myErgonomicName.StatusCode == StatusCode.Error)
            {
                // the following works for paint-based strategies
                var it = myTimeSeries.GetSmallerOrEqualIterator(DateTime.Now);
                if (it.IsAtHead()) // there is NO data smaller or equal to NOW
                {
                    return StatusCode.Error;
                }
            }

            return StatusCode.Ok;
        }

        #region StatusSource
        /// <summary>
        /// Computes lazily and reuses the value until a change event or the description fallback
        /// clears the flag.
        /// </summary>
        public StatusCode StatusCode
        {
            get
            {
                if (!myCachedStatusCodeValid)
                {
                    myCachedStatusCode = GetStatusCode();
                    myCachedStatusCodeValid = true;
                }
                return myCachedStatusCode;
            }
        }

        /// <summary>
        /// Returns the description of the first source, in the order group, time series, record,
        /// name, whose code equals the combined code.
        /// </summary>
        public StatusDescription StatusDescription
        {
            get
            {
                StatusCode scomposite = StatusCode;
                if (myCompositeStatus.StatusCode == scomposite)
                {
                    return myCompositeStatus.StatusDescription;
                }
                else if (myTimeSeries.StatusCode == scomposite)
                {
                    return myTimeSeries.StatusDescription;
                }
                else if (myRecord != null && myRecord.StatusCode == scomposite)
                {
                    return myRecord.StatusDescription;
                }
                else if (myErgonomicName != null && myErgonomicName.StatusCode == scomposite)
                {
                    return myErgonomicName.StatusDescription;
                }

                // If no source matched, the cached code may be stale, so it is recomputed once and
                // the same search is repeated; null is returned if that also finds nothing.
                myCachedStatusCodeValid = false;
                scomposite = StatusCode;
                if (myCompositeStatus.StatusCode == scomposite)
                {
                    return myCompositeStatus.StatusDescription;
                }
                else if (myTimeSeries.StatusCode == scomposite)
                {
                    return myTimeSeries.StatusDescription;
                }
                else if (myRecord != null && myRecord.StatusCode == scomposite)
                {
                    return myRecord.StatusDescription;
                }
                else if (myErgonomicName != null && myErgonomicName.StatusCode == scomposite)
                {
                    return myErgonomicName.StatusDescription;
                }
                return null;
            }
        }

        [DalleZo.Utility.Serialization.NonSerializedEventAttribute()]
        public event StatusChanged StatusChangedEvent;
        #endregion

        #region OnStatusChange
        /// <summary>
        /// The cache is invalidated before raising the event so that handlers reading StatusCode
        /// get a freshly computed value.
        /// </summary>
        public void OnStatusChanged(StatusSource s)
        {
            myCachedStatusCodeValid = false;
            if (StatusChangedEvent != null)
                StatusChangedEvent(this);
        }
        #endregion
    }
}
