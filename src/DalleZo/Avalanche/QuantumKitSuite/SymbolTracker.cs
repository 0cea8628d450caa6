/*
 * Keeps the per-symbol state shared by at most one tuple and any number of series, one series per
 * aggregation, and forwards connection, time, expiry and time zone events to them. Handing out the
 * tuple or an existing series raises its reference count. When the last one is cleared, the
 * tracker removes itself from the kit and releases its name, format and time zone objects. It also
 * sends symbol notifications to the server and discards the reply content.
 */
using System;
using System.Collections;
using System.IO;

using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.QuantumKitSuite
{
    internal class SymbolTracker
    {
        private QuantumKit myKit;
        private readonly SymbolName myRequestName;
        /// <summary>
        /// Starts with a default format definition and Okay status until SetFormatDef replaces the
        /// definition.
        /// </summary>
        private SimpleLiveFormatDef myFormatDef = new SimpleLiveFormatDef(FormatDefinition.Create(2, 1, 1), StatusCode.Okay);
        private SimpleErgonomicName myErgonomicName;
        /// <summary>
        /// Starts at a zero offset until SetTimeZoneOffset or OnTimeZoneOffsetChanged sets one.
        /// </summary>
        private SimpleTimeZoneOffset myTimeZoneOffset = new SimpleTimeZoneOffset(TimeSpan.FromTicks(0));
        private QuantumTuple myTuple;
        private ArrayList myTrackedSeries = new ArrayList();
        private string myQualifiedName;

        internal SymbolTracker(QuantumKit session, SymbolName symbol)
        {
            myKit = session;
            myRequestName = symbol;
            myErgonomicName = new SimpleErgonomicName(symbol.Decoded, symbol.Decoded, StatusCode.Okay);
        }

        /// <summary>
        /// Reuses a series of equal aggregation, which FindExistingSeries has already ref-counted.
        /// Otherwise it creates a series with the kit's current gapless-intraday setting and tracks
        /// it.
        /// </summary>
        internal QuantumSeries GetSeriesFor(Aggregation aggregation)
        {
            QuantumSeries result = FindExistingSeries(aggregation);
            if (result == null)
            {
                result = new QuantumSeries(this, aggregation, myKit.GaplessIntraday);
                myTrackedSeries.Add(result);
            }
            return result;
        }

        /// <summary>
        /// Every successful lookup raises the found series' reference count, so it counts as a new
        /// user even if the caller only wanted to check.
        /// </summary>
        internal QuantumSeries FindExistingSeries(Aggregation aggregation)
        {
            foreach (QuantumSeries candidate in myTrackedSeries)
            {
                if (candidate.GetAggregation() == aggregation)
                {
                    candidate.IncrementRefCount();
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// The first call creates the tracker's single tuple, and each later call returns the same
        /// tuple with its count raised.
        /// </summary>
        internal QuantumTuple GetTuple()
        {
            if (myTuple == null)
                myTuple = new QuantumTuple(this);
            else
                myTuple.IncrementRefCount();
            return myTuple;
        }

        internal void OnServerConnectionEstablished()
        {
            if (myTuple != null)
                myTuple.OnServerConnectionEstablished();
            foreach (QuantumSeries series in myTrackedSeries)
            {
                series.OnServerConnectionEstablished();
            }
        }

        internal void OnServerConnectionTerminated()
        {
            if (myTuple != null)
                myTuple.OnServerConnectionTerminated();
            foreach (QuantumSeries series in myTrackedSeries)
            {
                series.OnServerConnectionTerminated();
            }
        }

        /// <summary>
        /// The failure goes to the tuple first and then to each series. An exception from any of
        /// them stops the rest.
        /// </summary>
        internal void OnConnectionAttemptFailed(Exception e)
        {
            if (myTuple != null)
                myTuple.OnConnectionAttemptFailed(e);

            foreach (QuantumSeries series in myTrackedSeries)
            {
                series.OnConnectionAttemptFailed(e);
            }
        }

        internal QuantumKit Kit
        {
            get { return myKit; }
        }

        internal SymbolName GetSymbolName()
        {
            return myRequestName;
        }

        internal ErgonomicName GetErgonomicName()
        {
            return myErgonomicName;
        }

        internal LiveFormatDef GetFormatDef()
        {
            return myFormatDef;
        }

        internal TimeZoneOffset GetTimeZoneOffset()
        {
            return myTimeZoneOffset;
        }

        internal void SetErgonomicName(string shortName, string longName)
        {
            myErgonomicName.SetNames(shortName, longName);
        }

        internal void SetTimeZoneOffset(TimeSpan tzo)
        {
            myTimeZoneOffset.OffsetFromUTC = tzo;
        }

        internal void SetFormatDef(FormatDefinition f)
        {
            myFormatDef.FormatDef = f;
        }

        internal bool IsActive()
        {
            return myTuple != null || myTrackedSeries.Count > 0;
        }

        /// <summary>
        /// Each series is wrapped separately so one failing series does not stop the others. The
        /// tuple call is not wrapped, and an exception there skips every series.
        /// </summary>
        internal void OnNewDataStreamTime(DateTime t)
        {
            if (myTuple != null)
                myTuple.OnNewDataStreamTime(t);
            foreach (QuantumSeries series in myTrackedSeries)
            {
                try
                {
                    series.OnNewDataStreamTime(t);
                }
                catch (Exception e)
                {
                    ExceptionLog.Log(e);
                }
            }
        }

        internal void OnSymbolExpired()
        {
            // The qualified name is dropped before the listeners run, so QualifiedName stays null
            // until it is set again.
            myQualifiedName = null;
            if (myTuple != null)
            {
                try
                {
                    myTuple.OnSymbolExpired();
                }
                catch (Exception e)
                {
                    ExceptionLog.Log(e);
                }
            }

            foreach (QuantumSeries series in myTrackedSeries)
            {
                try
                {
                    series.OnSymbolExpired();
                }
                catch (Exception e)
                {
                    ExceptionLog.Log(e);
                }
            }
        }

        /// <summary>
        /// Removing the last user triggers the tracker's teardown in OnTupleOrSeriesRemoved.
        /// </summary>
        internal void ClearSeries(QuantumSeries t)
        {
            myTrackedSeries.Remove(t);
            OnTupleOrSeriesRemoved();
        }

        internal void ClearTuple()
        {
            myTuple = null;
            OnTupleOrSeriesRemoved();
        }

        private void OnTupleOrSeriesRemoved()
        {
            // Teardown runs only when neither a tuple nor any series remains. It removes the
            // tracker from the kit and drops this tracker's reference on each shared object handed
            // out by the getters.
            if (myTuple == null && myTrackedSeries.Count == 0)
            {
                myKit.RemoveTracker(this);
                myErgonomicName.DecrementRefCount();
                myFormatDef.DecrementRefCount();
                myTimeZoneOffset.DecrementRefCount();
            }
        }

        internal void OnTimeZoneOffsetChanged(TimeSpan timeZoneOffset)
        {
            // The old offset is captured before it is overwritten, and every series gets both the
            // old and new values, even when they are equal.
            TimeSpan oldDelta = myTimeZoneOffset.OffsetFromUTC;
            if (oldDelta != timeZoneOffset)
                myTimeZoneOffset.OffsetFromUTC = timeZoneOffset;
            foreach (QuantumSeries series in myTrackedSeries)
            {
                try
                {
                    series.OnTimeZoneOffsetChanged(oldDelta, timeZoneOffset);
                }
                catch (Exception e)
                {
                    ExceptionLog.Log(e);
                }
            }
        }
        internal bool IsForward
        {
            get
            {
                // True when the request name contains a '!' anywhere.
                return myRequestName.ToString().IndexOf('!') != -1;
            }
        }

        internal void SetGaplessIntraday(bool gapless)
        {
            foreach (QuantumSeries qs in myTrackedSeries)
            {
                // Only Minutes series take the new setting. Series created later read the kit's
                // setting in GetSeriesFor.
                if (qs.GetAggregation().AggregationType == AggregationType.Minutes)
                    qs.SetGaplessIntraday(gapless);
            }
        }

        internal string QualifiedName
        {
            set { myQualifiedName = value; }
            get { return myQualifiedName; }
        }

        internal void Notify(string message)
        {
            // Does nothing while the kit is disconnected. The message is appended to "jmaf?s=" and
            // the request name with no separator.
            if (!myKit.IsConnected())
                return;

            myKit.GetServerConnection().Submit(new RequesterDelegate(new NotificationRequester(myRequestName.ToString(), message).Execute),
                new ResponseHandlerDelegate(new NotificationResponseHandler(message, myRequestName).Execute));
        }

        #region Notification Helper classes

        private class NotificationRequester
        {
            string myCommand;
            public NotificationRequester(string requestName, string message)
            {
                myCommand = "jmaf?s=" + requestName + message;
            }

            public void Execute(BinaryWriter outStream, int sequence)
            {
                CommandPackager.SendCommand(outStream, myCommand, sequence);
            }
        }

        private class NotificationResponseHandler
        {
            string myMessage;
            SymbolName myRequestName;

            public NotificationResponseHandler(string message, SymbolName requestName)
            {
                myMessage = message;
                myRequestName = requestName;
            }

            /// <summary>
            /// The reply must carry protocol 1 or an exception is thrown. An ID of exactly "error",
            /// compared with case here, is followed by a message that is read and dropped. Any
            /// other ID is followed by a bool that is read and ignored. Nothing reaches the caller.
            /// </summary>
            public void Execute(BinaryReader inStream)
            {
                int protocol = QuantumReader.ReadInt32(inStream);
                int QUOTE_PROTOCOL_NUMBER = 1;
                if (QUOTE_PROTOCOL_NUMBER != protocol)
                {
                    throw new ServerProblemException("SymbolTracker: incompatible and unexpected protocol" + protocol);
                }

                string id = QuantumReader.ReadString(inStream);
                if (id.Equals("error"))
                {
                    string message = QuantumReader.ReadString(inStream);
                    return;
                }

                QuantumReader.ReadBool(inStream);
            }
        }

        #endregion
    }
}
