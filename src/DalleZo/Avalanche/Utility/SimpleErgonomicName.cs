/*
 * Holds a short and a long display name with a status, raises one change notification per update
 * through lock-free event accessors, and keeps a manual reference count that clears both names
 * when it reaches zero. The delayed subclass adds an integer delay, shown after the short name,
 * and also notifies when only the delay changes. Its SetNames overloads cooperate so that each
 * call raises at most one notification.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Utility
{
    [Serializable]
    public class SimpleErgonomicName : SimpleStatusSource, ErgonomicName, StatusSource, RefCounted
    {
        private ErgonomicNameChanged myErgonomicNameChanged;
        private string myShortName;
        private string myLongName;
        /// <summary>
        /// Not written by serialization, so a deserialized instance starts with a count of 0 rather
        /// than 1.
        /// </summary>
        [NonSerialized]
        private int myRefCount;

        protected void OnErgonomicNameChanged()
        {
            // Copying the delegate first means a handler removed by another thread between the
            // check and the call cannot leave a null reference to invoke.
            ErgonomicNameChanged ev = myErgonomicNameChanged;
            if (ev != null) ev(this);
        }

        public SimpleErgonomicName(string shortName, string longName)
            : base(StatusCode.Ok, new SimpleStatusDescription(StatusCode.Ok))
        {
            myShortName = shortName;
            myLongName = longName;
            myRefCount = 1;
        }

        public SimpleErgonomicName(string shortName, string longName, StatusCode status)
            : base(status, new SimpleStatusDescription(status))
        {
            myShortName = shortName;
            myLongName = longName;
            myRefCount = 1;
        }

        /// <summary>
        /// Status-only instance: both names stay null and the reference count stays 0, whereas the
        /// other constructors start it at 1.
        /// </summary>
        public SimpleErgonomicName(StatusCode status)
            : base(status, new SimpleStatusDescription(status))
        {
            // Nothing to do
        }

        [DalleZo.Utility.Serialization.NonSerializedEvent]
        public event ErgonomicNameChanged ErgonomicNameChanged
        {
            add
            {
                // Lock-free subscribe: build the combined delegate from the last value seen, and
                // store it only if the field still holds that value. Otherwise another thread
                // changed it, so retry with the value CompareExchange returned.
                ErgonomicNameChanged latestHandler = myErgonomicNameChanged;
                for (; ; )
                {
                    ErgonomicNameChanged oldHandler = latestHandler;
                    ErgonomicNameChanged newHandler = (ErgonomicNameChanged)Delegate.Combine(oldHandler, value);
                    latestHandler = Interlocked.CompareExchange<ErgonomicNameChanged>(ref myErgonomicNameChanged, newHandler, oldHandler);
                    if (latestHandler == oldHandler)
                        break;
                }
            }

            remove
            {
                // Same retry loop as add, using Delegate.Remove on the latest value.
                ErgonomicNameChanged latestHandler = myErgonomicNameChanged;
                for (; ; )
                {
                    ErgonomicNameChanged oldHandler = latestHandler;
                    ErgonomicNameChanged newHandler = (ErgonomicNameChanged)Delegate.Remove(oldHandler, value);
                    latestHandler = Interlocked.CompareExchange(ref myErgonomicNameChanged, newHandler, oldHandler);
                    if (latestHandler == oldHandler)
                        break;
                }
            }
        }

        public string ShortName
        {
            get { return myShortName; }
        }

        public string LongName
        {
            get { return myLongName; }
        }

        /// <summary>
        /// Always false, and assignments are ignored.
        /// </summary>
        public bool IsSnapshot
        {
            get { return false; }
            set { }
        }

        public void Refresh()
        {
            // Nothing to do
        }

        public virtual void SetNames(string shortName, string longName)
        {
            // Each name is compared and replaced separately, but the event is raised at most once,
            // after both are stored, so handlers see both new names.
            bool shouldToggle = false;
            if (myShortName != shortName)
            {
                myShortName = shortName;
                shouldToggle = true;
            }

            if (myLongName != longName)
            {
                myLongName = longName;
                shouldToggle = true;
            }

            if (shouldToggle)
                OnErgonomicNameChanged();
        }

        public void IncrementRefCount()
        {
            myRefCount++;
        }

        public void DecrementRefCount()
        {
            // Only the decrement that lands exactly on 0 clears the names; e.g. a count of 1
            // raised to 2 needs two decrements. Further decrements go negative without clearing
            // again.
            myRefCount--;
            if (myRefCount == 0)
                dispose();
        }

        private void dispose()
        {
            myShortName = null;
            myLongName = null;
        }

        public int RefCount
        {
            get { return GetRefCount(); }
        }

        public int GetRefCount()
        {
            return myRefCount;
        }
    }

    [Serializable]
    public class ErgonomicNameWithDelay : SimpleErgonomicName
    {
        private int myDelay;
        public ErgonomicNameWithDelay(string shortName, string longName, int delay)
            : base(shortName, longName)
        {
            myDelay = delay;
        }

        public ErgonomicNameWithDelay(string shortName, string longName)
            : base(shortName, longName)
        {
            myDelay = 0;
        }

        public ErgonomicNameWithDelay(string shortName, string longName, int delay, StatusCode status)
            : base(shortName, longName, status)
        {
            myDelay = delay;
        }

        public ErgonomicNameWithDelay(string shortName, string longName, StatusCode status)
            : base(shortName, longName, status)
        {
            myDelay = 0;
        }

        public ErgonomicNameWithDelay(StatusCode status)
            : base(status)
        {
            myDelay = 0;
        }

        public string ShortNameWithDelay
        {
            get
            {
                // A nonzero delay is appended in brackets, e.g. short name ABC with delay 15 gives
                // ABC [15].
                if (myDelay != 0)
                    return this.ShortName + " [" + myDelay + "]";
                return this.ShortName;
            }
        }

        public void SetDelay(int delay)
        {
            if (delay != myDelay)
            {
                myDelay = delay;
                OnErgonomicNameChanged();
            }
        }

        /// <summary>
        /// The two-name form resets the delay to 0.
        /// </summary>
        public override void SetNames(string shortName, string longName)
        {
            SetNames(shortName, longName, 0);
        }

        public virtual void SetNames(string shortName, string longName, int delay)
        {
            // Both flags are computed before the delay is stored. The delay is stored before
            // base.SetNames, so handlers raised there already see it. When the names change, that
            // single event also covers a delay change; the event is raised directly only when the
            // delay alone changed.
            bool should_toggle_modified = shortName != this.ShortName
                                          || longName != this.LongName;
            bool should_toggle_delay = !(myDelay == delay);

            myDelay = delay;
            if (should_toggle_modified)
            {
                base.SetNames(shortName, longName);
            }
            else if (should_toggle_delay)
            {
                OnErgonomicNameChanged();
            }
        }
    }
}
