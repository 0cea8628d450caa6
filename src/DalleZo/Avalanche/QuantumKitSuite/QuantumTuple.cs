/*
 * Provides a live quote record for one symbol, filled from a request/response exchange and then
 * from streamed updates. The first ReadField subscribes: SendRequest submits a TupleRequester and
 * a TupleResponseHandler. The handler reads the header and the first snapshot, then
 * PropagateResponse stores the price multiplier, registers ApplyUpdate with the kit and hands
 * format data to the SymbolTracker. Each update passes through CopyValuesFrom, which turns raw
 * integer prices into Price values with that multiplier and keeps three previous values of last,
 * bid, ask, time and contributor. Listeners then get the changed fields, plus their dependent
 * fields, plus EXPIRED whenever the expiry state flips. Connection and expiry events reset this
 * state and subscribe again if the record was ever read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.QuantumKitSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite
{
    internal class QuantumTuple : RefCountedStatusSource, Record
    {
        /// <summary>
        /// Field lists shared by all instances and passed to listeners when only the data-stream
        /// time changes, with or without an expiry flip.
        /// </summary>
        private static RecordField[] dataStreamTimeAndExpired = new RecordField[] { StandardRecordFields.DATA_STREAM_TIME, StandardRecordFields.EXPIRED };

        private static RecordField[] dataStreamTimeAsArray = new RecordField[] { StandardRecordFields.DATA_STREAM_TIME };

        /// <summary>
        /// Last result of GetIsExpired. OnNewDataStreamTime and ParseUpdate compare a fresh expiry
        /// result against it to decide whether to report EXPIRED.
        /// </summary>
        private bool myLastExpiredValue = false;

        /// <summary>
        /// Listener chain behind FieldsChangedEvent. It is null when nobody listens, and every
        /// notification path checks for that.
        /// </summary>
        private FieldsChangedDelegate m;

        private double myMultiplier;
        private readonly SymbolTracker myTracker;
        /// <summary>
        /// Becomes true only after PropagateResponse has parsed the first snapshot. Until then
        /// ApplyUpdate drops streamed updates, and ComputeIsExpired reports not expired.
        /// </summary>
        private bool myInitialUpdateArrived;
        private Hashtable myMap;
        private string myQualifiedName;
        private bool myIsInitialized;

        /// <summary>
        /// Set on the first ReadField, even when there is no connection, so that a later
        /// OnServerConnectionEstablished can still send the request.
        /// </summary>
        private bool mySubscribedEver;

        internal QuantumTuple(SymbolTracker tracker)
            : base(StatusCode.STARTING, new SimpleStatusDescription("Downloading"))
        {
            // The map starts holding only SYMBOL, and the multiplier stays NaN until a response
            // supplies it.
            myTracker = tracker;
            myMap = new Hashtable();
            myMap.Add(StandardRecordFields.SYMBOL, myTracker.GetSymbolName());
            myMultiplier = Double.NaN;
        }

        /// <summary>
        /// Wraps one SetStatus call so it can be posted to MessageQueuePoster as a VoidFunction,
        /// instead of running on the thread that writes the request.
        /// </summary>
        private class TupleStatusSetter
        {
            QuantumTuple myTuple;
            StatusCode myStatusCode;
            StatusDescription myStatusDescription;

            public TupleStatusSetter(QuantumTuple tuple, StatusCode statusCode, StatusDescription statusDescription)
            {
                myTuple = tuple;
                myStatusCode = statusCode;
                myStatusDescription = statusDescription;
            }

            public void Execute()
            {
                myTuple.SetStatus(myStatusCode, myStatusDescription);
            }
        }

        public void OnSymbolExpired()
        {
            // Unregisters streamed updates and resets the record to just its SYMBOL field.
            // Listeners are told that every field changed, and the request is re-sent if the
            // record was ever read and the kit is connected.
            myTracker.Kit.RemoveUpdateHandler(myQualifiedName, ApplyUpdate);
            myMultiplier = Double.NaN;
            myMap = new Hashtable();
            myInitialUpdateArrived = false;
            myQualifiedName = null;
            myIsInitialized = false;
            myMap.Add(StandardRecordFields.SYMBOL, myTracker.GetSymbolName());
            if (m != null) {
                m(this, GetFields());
            }

            if (mySubscribedEver && myTracker.Kit.IsConnected())
            {
                SendRequest();
            }            
        }


        public RecordField[] GetFields()
        {
            return MdsRecordFields.AsArray();
        }

        private class TupleRequester
        {
            private string myCommand;
            private QuantumTuple myTuple;

            public TupleRequester(QuantumTuple tuple, SymbolName symbolName)
            {
                myTuple = tuple;
                // The symbol name goes into the query string with its special characters encoded.
                myCommand = "jmaf?s=" + CharEncoder.EncodeSpecialCharacters(symbolName.ToString())
                            + "&h=n&o=df";
            }

            public void Execute(BinaryWriter outStream, int queryNumber)
            {
                MessageQueuePoster.Post(new VoidFunction(new TupleStatusSetter(myTuple, StatusCode.STARTING, new SimpleStatusDescription("Downloading")).Execute));

                CommandPackager.SendCommand(outStream, myCommand, queryNumber);
            }
        }

        private delegate void PropagateResponseDelegate(string qualifiedName,
                                                        TimeSpan timeZoneOffset,
                                                        string shortName,
                                                        string longName,
                                                        FormatDefinition formatDef,
                                                        double multiplier,
                                                        QuantumUpdate firstSnapshot);

        private class TupleResponseHandler
        {
            private SymbolTracker myTracker;
            private QuantumTuple myTuple;

            public TupleResponseHandler(QuantumTuple tuple, SymbolTracker tracker)
            {
                myTuple = tuple;
                myTracker = tracker;
            }

            public void Execute(BinaryReader inStream)
            {
                try
                {
                    // Only protocol versions 1, 2 and 3 are accepted.
                    int protocolVersion = QuantumReader.ReadInt32(inStream);
                    if (protocolVersion != 1 && protocolVersion != 2 && protocolVersion != 3)
                    {
                        throw new ServerProblemException("QuantumTuple: incompatible and unexpected protocol");
                    }
                    string qualifiedName = QuantumReader.ReadString(inStream);
                    // A qualified name of "error" means the next string is the server's message.
                    // That message becomes the stopped status, and nothing more is read.
                    if (qualifiedName.Equals("error"))
                    {
                        myTuple.SetErrorStatus(new ServerErrorMessage(QuantumReader.ReadString(inStream)));
                        return;
                    }
                    string shortName = QuantumReader.ReadString(inStream);
                    string longName = QuantumReader.ReadString(inStream);
                    // These header values are read in this fixed order, before the first snapshot
                    // and the three trailing integers, to keep the stream aligned.
                    int digitsAfter = QuantumReader.ReadInt32(inStream);
                    int gmtOffset = QuantumReader.ReadInt32(inStream);
                    String expiration = QuantumReader.ReadString(inStream);
                    int denom = QuantumReader.ReadInt32(inStream);
                    int numer = QuantumReader.ReadInt32(inStream);
                    int mantissa = QuantumReader.ReadInt32(inStream);
                    int strikeScale = QuantumReader.ReadInt32(inStream);
                    int dataType = QuantumReader.ReadInt32(inStream);
                    int contractSize = QuantumReader.ReadInt32(inStream);
                    int roundingMethod = QuantumReader.ReadInt32(inStream);
                    QuantumUpdate firstSnapshot = new QuantumUpdate(myTracker.Kit);
                    firstSnapshot.Read(inStream);
                    // Puts the strike scale into the snapshot map, so ParseUpdate stores it in the
                    // record along with the other snapshot fields.
                    firstSnapshot.Map[MdsRecordFields.STRIKE_X] = strikeScale;
                    int serverOffsetToSendStrikeYourself = QuantumReader.ReadInt32(inStream);
                    int currencyDenominator = QuantumReader.ReadInt32(inStream);
                    int tickValue = QuantumReader.ReadInt32(inStream);
                    // Clamping keeps mantissa at or below 0 and both divisors at 1 or more. This
                    // gives a positive multiplier that SetMultiplier accepts, and a non-negative
                    // -mantissa for FormatDefinition.
                    if (mantissa > 0)
                        mantissa = 0;
                    if (denom <= 0)
                        denom = 1;
                    if (numer <= 0)
                        numer = 1;
                    double multiplier;
                    PriceFormatType priceFormatType;
                    switch (dataType)
                    {
                        case 0:
                            priceFormatType = PriceFormatType.NORMAL;
                            // Example: mantissa -2 with denom 1 and numer 1 gives 10^-2 / 1 =
                            // 0.01. Decimal data (type 2) ignores the divisors.
                            multiplier = Math.Pow(10, mantissa)/(denom*numer);
                            break;
                        case 1:
                            priceFormatType = PriceFormatType.NORMAL_WITH_FRACTIONS;
                            multiplier = Math.Pow(10, mantissa)/(denom*numer);
                            break;
                        case 2:
                            priceFormatType = PriceFormatType.DECIMAL;
                            multiplier = Math.Pow(10, mantissa);
                            break;
                        default:
                            throw new ServerProblemException("Protocol problem: tuple received data of type " + dataType
                                                             +
                                                             " which it doesn't know how to handle.");
                    }
                    FormatDefinition formatDef = FormatDefinition.Create(priceFormatType, -mantissa, denom, numer, contractSize);
                    // The GMT offset is a number of minutes, so 300 becomes a five-hour TimeSpan.
                    myTuple.PropagateResponse(qualifiedName, new TimeSpan(0, gmtOffset, 0), shortName, longName, formatDef,
                                              multiplier, firstSnapshot);
                }
                catch (ServerErrorMessage e)
                {
                    // Only ServerErrorMessage is caught here; any other exception leaves Execute.
                    myTuple.SetErrorStatus(e);
                }
            }
        }

        public bool Initialized
        {
            get { return myIsInitialized; }
        }

        /// <summary>
        /// Always false, and assignments are ignored.
        /// </summary>
        public bool IsSnapshot
        {
            get { return false; }
            set { }
        }

        #region Record Members

        public object ReadField(RecordField field)
        {
            // The first read of any field starts the subscription.
            if (!mySubscribedEver)
            {
                if (myTracker.Kit.IsConnected())
                {
                    SendRequest();
                }
                mySubscribedEver = true;
            }
            if (field == StandardRecordFields.EXPIRED)
            {
                return GetIsExpired();
            }
            if (field == StandardRecordFields.DATA_STREAM_TIME)
            {
                return myTracker.Kit.DataStreamTime;
            }
            if (field == StandardRecordFields.KIT_ID)
            {
                return "FS";
            }
            if (field == StandardRecordFields.KIT_Name)
            {
                return "DalleZo";
            }
            // Dependent fields are not stored in the map. They are computed from this record and
            // the tracker's format definition on every read.
            if (DependantFieldComputer.IsDependantField(field))
            {
                return DependantFieldComputer.ComputeDependantField(field, this, myTracker.GetFormatDef());
            }
            object @object = myMap[field];
            if (@object != null)
            {
                return @object;
            }
            else
            {
                // Fields the server never sent read as the undefined value for their type, not as
                // null.
                return Value.GetUndefinedFor(field.FieldType);
            }
        }

        /// <summary>
        /// Computes the expiry state and caches it for change detection elsewhere.
        /// </summary>
        private bool GetIsExpired()
        {
            Date expiryDate = (Date) ReadField(StandardRecordFields.EXPIRATION);
            TimeSpan timeZoneOffset = myTracker.GetTimeZoneOffset().GetOffsetFromUTC(DateTime.Now);
            myLastExpiredValue = ComputeIsExpired(myInitialUpdateArrived, myTracker.Kit.DataStreamTime, expiryDate, timeZoneOffset);
            return myLastExpiredValue;
        }

        private bool ComputeIsExpired(bool initialUpdateArrived, DateTime dataStreamTime, Date expiryDate, TimeSpan timeZoneOffset)
        {
            // Rules, in order: never expired before the first snapshot; expired if the map has no
            // TYPE field; not expired if the expiry date or stream time is undefined; otherwise
            // expired once the stream time, shifted by the symbol's offset from UTC, is past the
            // expiry date's DateTime.
            if (!initialUpdateArrived)
            {
                return false;
            }
            if (!myMap.Contains(StandardRecordFields.TYPE))
            {
                return true;
            }
            if (Value.IsUndefined(expiryDate) || Value.IsUndefined(dataStreamTime))
            {
                return false;
            }
            // Example: with an offset of -5 hours, a stream time of 15:00 is compared as 10:00.
            return dataStreamTime + timeZoneOffset > Date.ToDateTime(expiryDate);
        }

        internal void OnNewDataStreamTime(DateTime t)
        {
            if (m != null)
            {
                Date expiryDate = (Date) ReadField(StandardRecordFields.EXPIRATION);
                TimeSpan timeZoneOffset = myTracker.GetTimeZoneOffset().GetOffsetFromUTC(DateTime.Now);

                // Unlike GetIsExpired, this leaves myLastExpiredValue unchanged and only compares
                // against it.
                bool changedState = ComputeIsExpired(myInitialUpdateArrived, t, expiryDate, timeZoneOffset) != myLastExpiredValue;
                if (changedState)
                {
                    m(this, dataStreamTimeAndExpired);
                }
                else
                {
                    m(this, dataStreamTimeAsArray);
                }
            }
        }

        protected override void dispose()
        {
            // Unregisters streamed updates, tells the tracker about the unsubscribe only if a
            // request was ever sent, and then has the tracker drop this tuple.
            if (myQualifiedName != null)
            {
                myTracker.Kit.RemoveUpdateHandler(myQualifiedName, ApplyUpdate);
                myQualifiedName = null;
            }
            if (mySubscribedEver)
            {
                myTracker.Notify("&u=n");
            }
            myTracker.ClearTuple();
        }

        public void OnServerConnectionEstablished()
        {
            // Clearing the flag makes ApplyUpdate ignore updates until a new response is
            // propagated.
            myQualifiedName = null;
            myInitialUpdateArrived = false;

            if (mySubscribedEver)
            {
                SendRequest();
            }
        }

        public void OnServerConnectionTerminated()
        {
            SetStatus(StatusCode.STOPPED, new SimpleStatusDescription("Disconnected from the server"));
        }

        public void OnConnectionAttemptFailed(Exception e)
        {
            SetStatus(StatusCode.STOPPED, new SimpleStatusDescription(ExceptionFormatter.Format(e)));
        }

        public event FieldsChangedDelegate FieldsChangedEvent
        {
            add
            {
                FieldsChangedDelegate initialHandler;
                FieldsChangedDelegate currentHandler = m;
                // Lock-free add: if another thread swaps m between the read and CompareExchange,
                // the loop rebuilds the combined delegate from the newer value and tries again.
                do {
                    initialHandler = currentHandler;
                    FieldsChangedDelegate newHandler = (FieldsChangedDelegate)Delegate.Combine(initialHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref m, newHandler, initialHandler);
                } while (currentHandler != initialHandler);
            }
            remove
            {
                FieldsChangedDelegate initialHandler;
                FieldsChangedDelegate currentHandler = m;
                // Same retry loop as add, using Delegate.Remove.
                do {
                    initialHandler = currentHandler;
                    FieldsChangedDelegate newHandler = (FieldsChangedDelegate)Delegate.Remove(initialHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref m, newHandler, initialHandler);
                } while (currentHandler != initialHandler);
            }
        }

        public void Refresh()
        {
        }

        #endregion

        private void RotateIfNecessary(RecordField f, RecordField current,
                                       RecordField prev1, RecordField prev2,
                                       RecordField prev3)
        {
            // Acts only when f is the current field. It shifts the old values one step down,
            // oldest first, so none is lost before it is copied. It must run before the new value
            // is stored; for example, LAST 10 followed by an update of 11 leaves PREV1 at 10.
            if (f == current)
            {
                myMap[prev3] = myMap[prev2];
                myMap[prev2] = myMap[prev1];
                myMap[prev1] = myMap[current];
            }
        }

        private void AddDependantFields(ArrayList l, RecordField current,
                                        RecordField prev1, RecordField prev2,
                                        RecordField prev3)
        {
            // When the current field changed, its three previous fields are reported as changed
            // too.
            if (l.IndexOf(current) != -1)
            {
                l.Add(prev1);
                l.Add(prev2);
                l.Add(prev3);
            }
        }

        private void CopyValuesFrom(IDictionary update)
        {
            IDictionaryEnumerator enumerator = update.GetEnumerator();
            while (enumerator.MoveNext())
            {
                RecordField f = (RecordField) enumerator.Entry.Key;

                if (f.FieldType == typeof(Price))
                {                    
                    // Price fields arrive as raw integers, with Int32.MinValue meaning undefined.
                    // An undefined price is stored as Price.UNDEFINED without rotating the
                    // history.
                    var i = (int) enumerator.Entry.Value;
                    if (i != Int32.MinValue)
                    {
                        // All three rotations are tried, but only the one whose current field
                        // equals f acts.
                        RotateIfNecessary(f, StandardRecordFields.LAST, StandardRecordFields.PREV1,
                                          StandardRecordFields.PREV2, StandardRecordFields.PREV3);
                        RotateIfNecessary(f, StandardRecordFields.BID, StandardRecordFields.PREVBID1,
                                          StandardRecordFields.PREVBID2, StandardRecordFields.PREVBID3);
                        RotateIfNecessary(f, StandardRecordFields.ASK, StandardRecordFields.PREVASK1,
                                          StandardRecordFields.PREVASK2, StandardRecordFields.PREVASK3);
                        // Built from the raw integer and the multiplier set by PropagateResponse.
                        myMap[f] = new Price(i, myMultiplier);
                    }
                    else
                    {
                        myMap[f] = Price.UNDEFINED;
                    }
                }
                else if (f.FieldType == typeof(DateTime))
                {
                    DateTime t = (DateTime) enumerator.Entry.Value;
                    // DateTime.MinValue is still stored but does not rotate the time history.
                    if (t != DateTime.MinValue)
                    {
                        RotateIfNecessary(f, StandardRecordFields.LAST_TIME, StandardRecordFields.PREV1_TIME,
                                          StandardRecordFields.PREV2_TIME, StandardRecordFields.PREV3_TIME);
                    }
                    myMap[f] = enumerator.Entry.Value;
                }
                else if (f.FieldType.IsAssignableFrom(enumerator.Entry.Value.GetType()))
                {
                    // Reached for every field whose value matches its declared type, but it
                    // rotates only for CONTRIBUTOR.
                    RotateIfNecessary(f, StandardRecordFields.CONTRIBUTOR, StandardRecordFields.PREV_WHO1,
                                      StandardRecordFields.PREV_WHO2, StandardRecordFields.PREV_WHO3);
                    myMap[f] = enumerator.Entry.Value;
                }
                else
                {
                    // A value of the wrong type is traced and dropped, leaving the old value in
                    // the map.
                    Trace.WriteLine("The Quantum kit expected the field " + f.Name + " to have type " + f.FieldType +
                              ", but the server has sent data of type " + enumerator.Entry.Value.GetType());
                }
            }
        }

        public void ApplyUpdate(QuantumUpdate update)
        {
            // Updates that arrive before the first snapshot has been parsed are discarded.
            if (!myInitialUpdateArrived)
            {
                return;
            }

            ParseUpdate(update);
        }

        public void ParseUpdate(QuantumUpdate update)
        {
            // update must not be null.
            Param.Check(update != null);
            CopyValuesFrom(update.Map);
            if (m != null)
            {
                // The changed-field list is built from the update's keys, and then grows with
                // computed dependents and the previous-value fields.
                ICollection keys = update.Map.Keys;
                ArrayList changedFields = new ArrayList(keys);
                DependantFieldComputer.ExpandListOfChangedFieldsWithDependantFields(changedFields);

                AddDependantFields(changedFields, StandardRecordFields.LAST, StandardRecordFields.PREV1,
                                   StandardRecordFields.PREV2, StandardRecordFields.PREV3);
                AddDependantFields(changedFields, StandardRecordFields.BID, StandardRecordFields.PREVBID1,
                                   StandardRecordFields.PREVBID2, StandardRecordFields.PREVBID3);
                AddDependantFields(changedFields, StandardRecordFields.ASK, StandardRecordFields.PREVASK1,
                                   StandardRecordFields.PREVASK2, StandardRecordFields.PREVASK3);

                Date expiryDate = (Date) ReadField(StandardRecordFields.EXPIRATION);
                TimeSpan timeZoneOffset = myTracker.GetTimeZoneOffset().GetOffsetFromUTC(DateTime.Now);

                // Passes true directly, because PropagateResponse runs this before setting
                // myInitialUpdateArrived.
                bool changedState = ComputeIsExpired(true, myTracker.Kit.DataStreamTime, expiryDate, timeZoneOffset) != myLastExpiredValue;
                if (changedState)
                {
                    changedFields.Add(StandardRecordFields.EXPIRED);
                }

                m(this, (RecordField[]) changedFields.ToArray(typeof(RecordField)));
            }
        }

        private void SetMultiplier(double multiplier)
        {
            if (multiplier <= 0)
            {
                // Rejects zero and negative multipliers.
                throw new ServerProblemException("Multiplyer must be > 0");
            }
            myMultiplier = multiplier;
        }

        private void SendRequest()
        {
            // Submits the request writer, the response reader and the failure callback together.
            myTracker.Kit.GetServerConnection().Submit(new TupleRequester(this, myTracker.GetSymbolName()).Execute, new TupleResponseHandler(this, myTracker).Execute, HandleQueryParsingFailure);
        }

        private void HandleQueryParsingFailure(Exception e)
        {
            SetErrorStatus(e);
            Trace.WriteLine(e);
        }

        private void SetErrorStatus(Exception e)
        {
            // The status text is the symbol name, a colon, and then the server message as sent or
            // the formatted exception.
            string statusMessage = myTracker.GetSymbolName().ToString();
            if (e is ServerErrorMessage)
            {
                statusMessage = statusMessage + ": " + e.Message;
            }
            else
            {
                statusMessage = statusMessage + ": " + ExceptionFormatter.Format(e);
            }
            SetStatus(StatusCode.STOPPED, new SimpleStatusDescription(statusMessage));
        }

        private void PropagateResponse(string qualifiedName, TimeSpan timeZoneOffset, string shortName, string longName,
                                       FormatDefinition formatDef, double multiplier, QuantumUpdate firstSnapshot)
        {
            if (GetRefCount() == 0)
            {
                // already unsubscribed
                return;
            }
            // The multiplier has to be set before ParseUpdate, because CopyValuesFrom uses it to
            // build prices.
            myIsInitialized = true;
            SetMultiplier(multiplier);
            myQualifiedName = qualifiedName;
            myTracker.QualifiedName = qualifiedName;
            myTracker.Kit.AddUpdateHandler(myQualifiedName, ApplyUpdate);
            myTracker.SetErgonomicName(shortName, longName);
            myTracker.SetTimeZoneOffset(timeZoneOffset);
            myTracker.SetFormatDef(formatDef);
            ParseUpdate(firstSnapshot);
            SetStatus(StatusCode.OK, new SimpleStatusDescription("OK"));
            // Set last, so that streamed updates start being applied only after the snapshot is in
            // the map and the status is OK.
            myInitialUpdateArrived = true;
        }
    }
}
