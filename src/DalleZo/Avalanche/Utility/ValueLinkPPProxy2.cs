/*
 * Extends the preprocessed value link proxy so it also exposes value-info and last-time data,
 * passing each query to the Inner link when Inner implements IValueInfo or ILastTimeSource.
 * Pre-processor changes and inner status changes both call fireExtraEvents, which raises the
 * value-info and last-time events with this proxy as sender.
 */
using System;
using System.Diagnostics;

using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.Utility
{
    [DebuggerDisplay("Proxy2: {DebugDisplay}")]
    public class ValueLinkPPProxy2 : ValueLinkPPProxy, IValueInfo, ILastTimeSource
    {
        #region constructors

        public ValueLinkPPProxy2(string linkStr, bool isSnapshot, Kit localKit)
            : base(linkStr, isSnapshot, localKit)
        {
        }

        #endregion

        #region IValueInfo members

        /// <summary>
        /// The event that is fired when the value-info is changed. Listen to this event whenever you need to detect changes in <see>ErgonomicName</see>,<see>LiveFormatDef</see>,<see>TimeZoneOffset</see>.
        /// </summary>
        public event ValueInfoChangedHandler ValueInfoChangedEvent;

        public DalleZo.Avalanche.ErgonomicName ErgonomicName
        {
            get
            {
                // Returns null rather than throwing when there is no inner value-info;
                // LiveFormatDef and TimeZoneOffset follow the same rule.
                if (InnerValueInfo == null)
                    return null;

                return InnerValueInfo.ErgonomicName;
            }
        }

        public LiveFormatDef LiveFormatDef
        {
            get
            {
                if (InnerValueInfo == null)
                    return null;
                return InnerValueInfo.LiveFormatDef;
            }
        }

        public TimeZoneOffset TimeZoneOffset
        {
            get
            {
                if (InnerValueInfo == null)
                    return null;
                return InnerValueInfo.TimeZoneOffset;
            }
        }

        #endregion

        #region ILastTimeSource members

        public event LastTimeChangedEventHandler LastTimeChangedEvent;

        public bool IsLastTimeAvailable
        {
            get
            {
                // Reports false when there is no inner time source, so callers can test this
                // before reading LastTime or LastTimeZoneOffset.
                if (InnerLastTimeSource == null)
                    return false;

                return InnerLastTimeSource.IsLastTimeAvailable;
            }
        }

        public DateTime LastTime
        {
            // Unlike IsLastTimeAvailable, this has no null check: with no inner ILastTimeSource
            // the access throws NullReferenceException, so check IsLastTimeAvailable first.
            // LastTimeZoneOffset behaves the same way.
            get { return InnerLastTimeSource.LastTime; }
        }

        public TimeZoneOffset LastTimeZoneOffset
        {
            get { return InnerLastTimeSource.LastTimeZoneOffset; }
        }

        #endregion

        #region PP and inner events

        protected override void OnPreProcessor_Changed(ValueLinkPreProcessor source)
        {
            base.OnPreProcessor_Changed(source);
            fireExtraEvents();
        }

        protected override void OnInner_StatusChangedEvent(StatusSource source)
        {
            base.OnInner_StatusChangedEvent(source);
            fireExtraEvents();
        }

        protected override void OnInner_ValueChangedEvent(IValueLink link)
        {
            // Unlike the two handlers above, a value change raises no extra events; only the base
            // handling runs.
            base.OnInner_ValueChangedEvent(link);
        }

        private void fireExtraEvents()
        {
            // Each event is raised only when the matching inner interface is present and someone
            // has subscribed, so listeners are not told about data the proxy cannot supply.
            if (InnerValueInfo != null && ValueInfoChangedEvent != null)
                ValueInfoChangedEvent(this);

            if (InnerLastTimeSource != null && LastTimeChangedEvent != null)
                LastTimeChangedEvent(this);
        }

        #endregion

        #region privates

        private IValueInfo InnerValueInfo
        {
            // The cast is redone on every read, giving null when Inner is null or does not
            // implement the interface, so each query reflects the current Inner.
            get { return Inner as IValueInfo; }
        }

        private ILastTimeSource InnerLastTimeSource
        {
            get { return Inner as ILastTimeSource; }
        }

        #endregion
    }
}
