/*
 * Keeps one authenticated TCP session to a server and turns its byte stream into replies to
 * requests and pushed updates. Connecting runs as a chain of ConnectionState objects: resolve an
 * optional proxy, resolve each primary and then each backup route name, connect to each address,
 * run the proxy exchange, and then read length-prefixed messages for as long as the session lasts.
 * Each state starts one asynchronous operation, and its completion, posted back through
 * MessageQueuePoster, picks the next state. Message bodies go to a swappable function that moves
 * from salt, to authentication result, to the reply-and-update handler. While a direct session
 * runs over a backup route, a one-minute timer drives a second chain of states that probes the
 * primary routes and drops the session after two successful probes in a row.
 */
using System;
using System.Collections;
using System.Diagnostics;

using DalleZo.Avalanche.Authentication;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;
using DalleZo.Utility.NetworkProxies;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;

using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace DalleZo.Avalanche.QuantumKitSuite
{
    /// <summary>
    /// Instances are single use: myConnectionNeeded is only ever cleared, so after Disconnect
    /// neither the state machine nor Submit does any further work, and a new connection needs a new
    /// instance.
    /// </summary>
    internal class ServerConnection
    {
        /// <summary>
        /// Shared by every instance, so the text of the last exception that ended a connection is
        /// still readable after the failing instance is replaced.
        /// </summary>
        private static string ourLastDisconnectMessage = "";
        /// <summary>
        /// Counts, across all instances, the Disconnect calls that get past the guard; it is only
        /// written to the trace.
        /// </summary>
        private static int ourDisconnectCount = 0;

        /// <summary>
        /// Millisecond units for the Windows Forms timer intervals and the socket receive timeout;
        /// MINUTE works out to 60000.
        /// </summary>
        private const int SECOND = 1000;
        private const int MINUTE = 60*SECOND;

        /// <summary>
        /// The delegate returns its own type, so each message handler names the handler for the
        /// next message; ReceivingMessageState stores the returned value back into
        /// myCurrentProcessMessageFunction.
        /// </summary>
        private delegate ProcessReceivedMessageFunction ProcessReceivedMessageFunction(byte[] bytes);

        /// <summary>
        /// Cleared for good by Disconnect; after that, async completions are ignored and Submit
        /// drops its requests.
        /// </summary>
        private bool myConnectionNeeded = true;

        /// <summary>
        /// True only between a SUCCESSFUL authentication result and the next Disconnect; a TCP
        /// connect alone does not set it.
        /// </summary>
        private bool amIConnected = false;

        /// <summary>
        /// The live session socket. ConnectToTheServerState sets it once a connect succeeds, and
        /// CloseMySocket clears it when the socket is handed to CloseSocketLater.
        /// </summary>
        private Socket mySocket;

        /// <summary>
        /// Set to ReceiveSalt by the constructor; it advances each time a received message body is
        /// processed.
        /// </summary>
        private ProcessReceivedMessageFunction myCurrentProcessMessageFunction;

        //-----------------------
        /**
         * While connected to the server at the backup address,
         * this timer tries to connect to the primary one.
         */
        //-----------------------
        private Timer myPrimaryRouteChecker;

        //-----------------------
        /**
         * State of the only worker thread that checks the primary route.
         */
        //-----------------------

        private PrimaryRouteCheckState myPrimaryRouteCheckState;

        /// <summary>
        /// Current step of the connect-and-read chain; it is replaced only after the next state's
        /// Execute has started without throwing.
        /// </summary>
        private ConnectionState myConnectionState;

        /// <summary>
        /// Holds the deferred closer most recently created by CloseMySocket.
        /// </summary>
        private CloseSocketLater myCloseSocketLater;

        /// <summary>
        /// Set when the server answers authentication with USERNAME_PASSWORD_MISMATCH or
        /// NOT_AUTHORIZED, and exposed through IsDisconnectedBecauseOfBadCredentials.
        /// </summary>
        private bool amIDisconnectedBecauseOfBadCredentials = false;

        /// <summary>
        /// Set when an AlternateLoginException reaches OnAsyncOperationCompleted, which follows a
        /// pushed ALTERNATE_LOGIN_DISCONNECT update.
        /// </summary>
        private bool amIDisconnectedBecauseOfAlternateLogin = false;

        //-----------------------
        /**
         Client's method Disconnect(true) was called.
        */
        //-----------------------
        private bool amIDisconnectedOnPurpose = false;

        /// <summary>
        /// Maps each request number to its ResponseAndErrorHandler; an entry is removed when the
        /// reply carrying that number arrives.
        /// </summary>
        private Hashtable myPendingRequests = new Hashtable();

        /// <summary>
        /// Incremented before use, so the first request number handed out is 2.
        /// </summary>
        private int myQueryNumber = 1;

        /// <summary>
        /// Traffic totals read by GetStatistics. The inbound counters only include messages handled
        /// after authentication, and they count body lengths without the 4-byte header.
        /// </summary>
        private long myTotalInMessages = 0;

        private long myTotalInBytes = 0;

        private long myTotalOutMessages = 0;

        private long myTotalOutBytes = 0;

        /**
         * The container for this class.
         */
        private readonly QuantumKit myKit;

        private readonly string myServer;

        /// <summary>
        /// Used for direct connects, as the target port given to the proxy handler, and for
        /// primary-route probes.
        /// </summary>
        private readonly int myPort;

        private readonly string myUsername;

        private readonly string myPassword;

        private readonly ServerConnectionListener myConnectionListener;

        /// <summary>
        /// Keeps per-route health: the connect chain and the probes report failed primary routes to
        /// it, and it decides when a switch back to a primary route may be tried.
        /// </summary>
        private readonly RouteMap myRouteMap;

        /// <summary>
        /// Null means direct connects; otherwise every session connect goes through this proxy
        /// handler.
        /// </summary>
        private readonly NetworkProxyHandler myNetworkProxy;

        /// <summary>
        /// Checks the arguments (routeMap and networkProxy are not checked, and networkProxy may be
        /// null), asks the route map for the server's operational primary routes and its backup
        /// routes, and picks the first state. It starts that state at once, so the first DNS lookup
        /// is already under way when the constructor returns; that lookup's completion comes back
        /// through ArbitraryThreadAsyncCallback like every later step.
        /// </summary>
        public ServerConnection(QuantumKit session, string server, int port, string username, string password, ServerConnectionListener connectionListener, RouteMap routeMap, NetworkProxyHandler networkProxy)
        {
            Param.Check(session != null);
            Param.Check(server != null);
            Param.Check(port >= 0);
            Param.Check(username != null);
            Param.Check(password != null);
            Param.Check(connectionListener != null);

            myKit = session;
            myServer = server;
            myPort = port;
            myUsername = username;
            myPassword = password;
            myConnectionListener = connectionListener;
            // The first message body after the hello is expected to be the salt.
            myCurrentProcessMessageFunction = ReceiveSalt;
            myRouteMap = routeMap;
            myNetworkProxy = networkProxy;

            ServerRoutes serverRoutes = routeMap.GetRouteMapFor(server);
            string[] primaryRoutes = serverRoutes.GetOperationalPrimaryRoutes(routeMap);
            string[] backupRoutes = serverRoutes.BackupRoutes;
            if (myNetworkProxy != null)
            {
                myConnectionState = new ResolveProxyDnsState(myNetworkProxy, primaryRoutes, backupRoutes);
            }
            else
            {
                myConnectionState = new ResolveDnsState(primaryRoutes, backupRoutes, null, null);
            }

            myConnectionState.Execute(this, ArbitraryThreadAsyncCallback);
        }

        /// <summary>
        /// Called after every completed receive, including zero-byte ones, so the listener sees
        /// activity even while a message is only partly read.
        /// </summary>
        private void OnSocketActivity()
        {
            myConnectionListener.OnSocketActivity(this);
        }

        /// <summary>
        /// Drops the bytes without any error when no socket is attached or the socket is no longer
        /// connected; completion is handled through BeginWriteCallback.
        /// </summary>
        private void SendAsynchronously(byte[] bytes)
        {
            if (mySocket != null && mySocket.Connected)
            {
                mySocket.BeginSend(bytes, 0, bytes.Length, SocketFlags.None, BeginWriteCallback, null);
            }
        }

        /// <summary>
        /// First protocol step after the hello. The body must be exactly 16 bytes (128 bits). It is
        /// combined with the stored credentials and the session id to build the credentials
        /// message, and the next body is then handled by ReceiveAuthenticationResult. Any other
        /// length throws, which OnAsyncOperationCompleted turns into a disconnect.
        /// </summary>
        private ProcessReceivedMessageFunction ReceiveSalt(byte[] salt)
        {
            if (salt.Length != 16)
            {
                throw new ServerProblemException("Expected 128-bit salt, received msg of length " + salt.Length + " bytes.");
            }
            else
            {
                Trace.WriteLine("Sending the credentials.");
                SendAsynchronously(QuantumAuthenticationHandler.GetCredentialsMessage(salt, myUsername, myPassword, EnablementsHandler.Instance.SessionID, true));
                return ReceiveAuthenticationResult;
            }
        }

        /// <summary>
        /// Reads a one-byte status cast to AuthenticationResult. Only SUCCESSFUL continues: it
        /// marks the session up, tells the listener and moves on to ReceiveQueryResultsAndUpdates.
        /// Every other value, including values the switch does not list, falls through to the
        /// throw, so the session ends with the result's name as LastDisconnectMessage. The two
        /// credential failures set the bad-credentials flag before that throw.
        /// </summary>
        private ProcessReceivedMessageFunction ReceiveAuthenticationResult(byte[] bytes)
        {
            if (bytes.Length != 1)
            {
                throw new ServerProblemException("Expected auth status code, received msg of length " + bytes.Length + " bytes.");
            }
            else
            {
                AuthenticationResult authenticationResult = (AuthenticationResult)bytes[0];
                Trace.WriteLine("Authentication finished. Authentication result: " + authenticationResult);
                switch (authenticationResult)
                {
                    case AuthenticationResult.SUCCESSFUL:
                        NotifyListenerOfConnectionEstablished();
                        return ReceiveQueryResultsAndUpdates;

                    case AuthenticationResult.USERNAME_PASSWORD_MISMATCH:
                    case AuthenticationResult.NOT_AUTHORIZED:
                        amIDisconnectedBecauseOfBadCredentials = true;
                        break;
                }
                throw new ServerErrorMessage(authenticationResult.ToString());
            }
        }

        /// <summary>
        /// Handles every message after authentication and always names itself as the next handler.
        /// Layout: one UpdateCode byte; then, for SUBSCRIPTION_RESULTS, a four-byte sequence number
        /// that BinaryReader reads little-endian (unlike the big-endian length header), followed by
        /// a body the registered handler reads. Any other code is a pushed update. Exceptions not
        /// absorbed here reach OnAsyncOperationCompleted and end the session.
        /// </summary>
        private ProcessReceivedMessageFunction ReceiveQueryResultsAndUpdates(byte[] bytes)
        {
            // Counted before parsing, so messages that later fail still add to the inbound
            // statistics.
            NewInMessage(bytes.Length);
            BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
            try
            {
                UpdateCode updateType = (UpdateCode)reader.ReadByte();
                if (updateType != UpdateCode.SUBSCRIPTION_RESULTS)
                {
                    DispatchAdviseMessage(reader, updateType);
                }
                else
                {
                    //
                    //  This is a server response stream with answers to our requests.
                    //
                    int sequenceNumber = reader.ReadInt32();
                    // Messages with this sequence number skip the pending-request table, and their
                    // remaining body is discarded. bytes.Length - 5 covers the code byte plus the
                    // four sequence bytes, so a 20-byte message skips 15 bytes.
                    if (sequenceNumber == 11259375)
                    {
                        //  Check response.
                        reader.ReadBytes(bytes.Length - 5);
                    }
                    else
                    {
                        //  Response handler and the optional error handler are packed into one object.
                        ResponseAndErrorHandler handlers = GetResponseHandlerFor(sequenceNumber);
                        // The handler gets the reader positioned just after the sequence number
                        // and is expected to consume the rest of the message; the position check
                        // further down only warns when it does not.
                        try
                        {
                            //
                            //  There are two types of delegates:
                            //  (1) ResponseHandlerDelegate handles successful responses
                            //  (2) ResponseErrorDelegate handles responses with errors
                            //  Attempt to call the response handler.
                            //
                            handlers.ResponseHandler(reader);
                        }
                        catch (Exception e)
                        {
                            //  Execution has reached here because an exception was thrown while trying to call the response handler.
                            //  In a hope to recover, we will try to call the error handler.
                            if (handlers.ErrorHandler != null)
                            {
                                // When an error handler exists, the exception is absorbed here and
                                // the session stays up.
                                handlers.ErrorHandler(e);
                            }
                            else
                            {
                                // Without an error handler, the exception escapes to the outer
                                // catch, is logged with the message dump, and ends the session.
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Records the exception, how far parsing got and the full message bytes, then
                // rethrows so the session ends.
                Trace.WriteLine("An exception was thrown while processing a message from the server. The exception, followed by message bytes, follows:");
                Trace.WriteLine(e);
                Trace.WriteLine("The reader stopped reading the stream at byte " + reader.BaseStream.Position);
                Trace.WriteLine(BytesToString.Format(bytes));
                throw;
            }

            // Reached only when parsing succeeded. Unread bytes are traced, but the message is not
            // rejected. Updates for a replaced connection seek to the end of the stream, so they
            // do not trigger this warning.
            if (reader.BaseStream.Position != bytes.Length)
            {
                Trace.WriteLine("Warning: only " + reader.BaseStream.Position +
                    " bytes have been read from a message that has " + bytes.Length + " bytes. Dumping the message content:");
                Trace.WriteLine(BytesToString.Format(bytes));
            }

            return ReceiveQueryResultsAndUpdates;
        }

        /// <summary>
        /// Called from ConnectToTheServerState after a direct connect succeeds on a backup route.
        /// It starts the probe cycle with no earlier success recorded. It uses a Windows Forms
        /// timer, which ticks on the thread that runs the message loop.
        /// </summary>
        private void OnBackupConnectionEstablished()
        {
            //
            //  This method runs in the main thread.
            //
            myPrimaryRouteCheckState = new MyWaitToCheckPrimaryRouteState(false);
            myPrimaryRouteChecker = new Timer();
            myPrimaryRouteChecker.Interval = MINUTE;
            myPrimaryRouteChecker.Tick += new EventHandler(OnPrimaryRouteChecker);
            myPrimaryRouteChecker.Start();
        }

        /// <summary>
        /// Each tick lets the current probe state choose what comes next. States with a lookup or
        /// connect in flight return themselves, and they replace myPrimaryRouteCheckState directly
        /// when their work completes.
        /// </summary>
        private void OnPrimaryRouteChecker(object sender, EventArgs args)
        {
            myPrimaryRouteCheckState = myPrimaryRouteCheckState.OnMinuteElapsed(this);
        }

        /// <summary>
        /// Disconnect has already issued Shutdown. The Close itself is deferred by about five
        /// seconds through CloseSocketLater, and the field is cleared at once, so later sends and
        /// BeginWriteCallbackLater find no socket.
        /// </summary>
        private void CloseMySocket()
        {
            if (mySocket != null)
            {
                myCloseSocketLater = new CloseSocketLater(mySocket);
                mySocket = null;
            }
        }

        /// <summary>
        /// Completion callback passed to every state's asynchronous operation; it may run on a pool
        /// thread. It only posts the result through MessageQueuePoster, so the state step runs
        /// where Windows Forms timers and dialogs can be created. WaitBeforeDisconnectingState
        /// calls it with null from its own timer.
        /// </summary>
        private void ArbitraryThreadAsyncCallback(IAsyncResult result)
        {
            MessageQueuePoster.Post(
                new AsyncCallback(OnAsyncOperationCompleted),
                new object[] { result }
            );
        }

        /// <summary>
        /// Advances the connection state machine by one step. GetNextState consumes the finished
        /// operation, the returned state starts its own operation, and only then does it become
        /// current; a state may return itself to repeat its operation. An exception from either
        /// call records its message, sets the alternate-login flag when that is the cause, and
        /// disconnects without the do-not-reconnect flag.
        /// </summary>
        private void OnAsyncOperationCompleted(IAsyncResult result)
        {
            // Completions that arrive after Disconnect are discarded, which stops the chain.
            if (!myConnectionNeeded)
            {
                return;
            }
            try
            {
                ConnectionState newState = myConnectionState.GetNextState(this, result);
                newState.Execute(this, ArbitraryThreadAsyncCallback);
                myConnectionState = newState;
            }
            catch (Exception e)
            {
                if (e is AlternateLoginException)
                {
                    amIDisconnectedBecauseOfAlternateLogin = true;
                }

                Trace.WriteLine(e);
                ourLastDisconnectMessage = e.Message;
                Disconnect(false);
            }
        }

        /// <summary>
        /// Message of the last exception that ended a connection through OnAsyncOperationCompleted,
        /// shared by all instances.
        /// </summary>
        public static string LastDisconnectMessage
        {
            get { return ourLastDisconnectMessage; }
        }

        /// <summary>
        /// Same as the three-argument overload with no error handler, so an exception from the
        /// response handler ends the session.
        /// </summary>
        public void Submit(RequesterDelegate request, ResponseHandlerDelegate responseHandler)
        {
            Submit(request, responseHandler, null);
        }

        /// <summary>
        /// Registers the handlers under a fresh request number, lets the requester write the whole
        /// request into a memory buffer, and sends the bytes; it does nothing after Disconnect.
        /// Exceptions from the requester or from starting the send are logged and swallowed.
        /// Hashtable.Add sits outside the try, so a duplicate request number would throw out of
        /// this method.
        /// </summary>
        public void Submit(RequesterDelegate request, ResponseHandlerDelegate responseHandler, ResponseErrorDelegate errorHandler)
        {
            if (!myConnectionNeeded)
            {
                return;
            }

            //
            //  This method runs in this process's main thread.
            //
            int requestNumber = Interlocked.Increment(ref myQueryNumber);
            // Registered before any bytes leave, so the handler is already in place when the
            // matching reply is processed.
            myPendingRequests.Add(requestNumber, new ResponseAndErrorHandler(responseHandler, errorHandler));
            try
            {
                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);
                // Replies are matched only by the sequence number they carry, so the requester is
                // given the number to put into the message.
                request(writer, requestNumber);
                byte[] bytes = stream.ToArray();
                SendAsynchronously(bytes);
                NewOutMessage(bytes.Length);
            }
            catch (Exception e)
            {
                ExceptionLog.Log(e);
            }
        }

        /// <summary>
        /// Runs on whatever thread completes the send and only posts the result onward.
        /// </summary>
        private void BeginWriteCallback(IAsyncResult result)
        {
            MessageQueuePoster.Post(new AsyncCallback(BeginWriteCallbackLater), new object[] { result });
        }

        /// <summary>
        /// Completes the send. The call is skipped if the socket has already been cleared, and send
        /// errors are logged without disconnecting.
        /// </summary>
        private void BeginWriteCallbackLater(IAsyncResult result)
        {
            try
            {
                if (mySocket != null)
                {
                    mySocket.EndSend(result);
                }
            }
            catch (Exception e)
            {
                ExceptionLog.Log(e);
            }
        }

        /// <summary>
        /// The probe timer is stopped on every call, but the shutdown, trace line, flags and
        /// listener notification happen only on the first call. doNotReconnect does nothing except
        /// set IsDisconnectedOnPurpose.
        /// </summary>
        public void Disconnect(bool doNotReconnect)
        {
            //
            //  This method may be called from the main thread
            //  or from a secondary thread.
            //
            if (myPrimaryRouteChecker != null)
            {
                myPrimaryRouteChecker.Stop();
                myPrimaryRouteChecker.Dispose();
            }

            if (!myConnectionNeeded)
            {
                return;
            }

            myConnectionNeeded = false;

            if (mySocket != null)
            {
                try
                {
                    // Shutdown stops both directions before the close is deferred. If Shutdown
                    // throws, CloseMySocket is skipped and the field is simply cleared.
                    mySocket.Shutdown(SocketShutdown.Both);

                    CloseMySocket();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Ignoring exception: " + e.Message);
                    mySocket = null;
                }
            }

            Trace.WriteLine("Disconnected. " + (ourDisconnectCount += 1));

            if (doNotReconnect)
            {
                amIDisconnectedOnPurpose = true;
            }

            // Runs after myConnectionNeeded is already false, so a listener that calls Submit or
            // Disconnect from here gets no effect.
            NotifyListenerOfConnectionDeath();
        }

        /// <summary>
        /// Looks up and removes in one step, so each reply is consumed once; a number with no entry
        /// gives null.
        /// </summary>
        private ResponseAndErrorHandler GetResponseHandlerFor(int sequenceNumber)
        {
            ResponseAndErrorHandler result = (ResponseAndErrorHandler)myPendingRequests[sequenceNumber];
            myPendingRequests.Remove(sequenceNumber);
            return result;
        }

        public bool IsConnected()
        {
            return amIConnected;
        }

        public bool IsDisconnectedBecauseOfBadCredentials
        {
            get { return amIDisconnectedBecauseOfBadCredentials; }
        }

        public bool IsDisconnectedBecauseOfAlternateLogin
        {
            get { return amIDisconnectedBecauseOfAlternateLogin; }
        }

        public bool IsDisconnectedOnPurpose
        {
            get { return amIDisconnectedOnPurpose; }
        }

        /// <summary>
        /// ALTERNATE_LOGIN_DISCONNECT queues the dialog and then throws. The throw unwinds through
        /// ReceiveQueryResultsAndUpdates to OnAsyncOperationCompleted, which sets the
        /// alternate-login flag and disconnects. Other updates run only while this object is still
        /// the kit's current connection; otherwise the reader jumps to the end, so the rest is
        /// dropped without the unread-bytes warning.
        /// </summary>
        private void DispatchAdviseMessage(BinaryReader stream, UpdateCode updateType)
        {
            if (updateType == UpdateCode.ALTERNATE_LOGIN_DISCONNECT)
            {
                MessageQueuePoster.Post(new VoidFunction(OnAlternateLoginDisconnect));
                throw new AlternateLoginException("");
            }
            else if (myKit.GetServerConnection() == this)
            {
                try
                {
                    // The factory picks the update class from the code; the update then reads its
                    // own fields from the same reader and applies them. Any failure is logged and
                    // the session continues.
                    AbstractUpdate update = QuantumUpdateFactory.CreateUpdateFor(updateType, myKit);
                    update.Read(stream);
                    update.Run();
                }
                catch (Exception e)
                {
                    // Event handler threw an exception. Report it to the person responsible to fix it.
                    ExceptionLog.Log(e);
                }
            }
            else
            {
                //
                // ServerConnection has been replaced with a new one.
                // Sequestrate the rest of the advisory messages in the socket buffer.
                //
                stream.BaseStream.Seek(0, SeekOrigin.End);
            }
        }

        /// <summary>
        /// Posted from DispatchAdviseMessage. Retry asks the kit to reconnect; any other answer
        /// leaves this connection closed.
        /// </summary>
        private void OnAlternateLoginDisconnect()
        {
            AlternateLoginDialog dialog = new AlternateLoginDialog();
            DialogResult result = dialog.ShowDialog(Form.ActiveForm);
            if (result == DialogResult.Retry)
            {
                myKit.ReconnectToServer();
            }
        }

        /// <summary>
        /// Counts one inbound message body; the 4-byte length header is not included.
        /// </summary>
        private void NewInMessage(int length)
        {
            myTotalInMessages += 1L;
            myTotalInBytes += length;
        }

        private void NewOutMessage(int length)
        {
            myTotalOutMessages += 1L;
            myTotalOutBytes += length;
        }

        /// <summary>
        /// Returns running totals since construction; nothing in the class resets them.
        /// </summary>
        public void GetStatistics(out long totInMsgs, out long totInBytes, out long totOutMsgs, out long totOutBytes)
        {
            totInMsgs = myTotalInMessages;
            totInBytes = myTotalInBytes;
            totOutMsgs = myTotalOutMessages;
            totOutBytes = myTotalOutBytes;
        }

        private delegate void DispatchUpdateDelegate(AbstractUpdate update);

        /// <summary>
        /// Called only from ReceiveAuthenticationResult, on SUCCESSFUL.
        /// </summary>
        private void NotifyListenerOfConnectionEstablished()
        {
            amIConnected = true;
            myConnectionListener.OnServerConnectionEstablished(this);
        }

        /// <summary>
        /// Called only from Disconnect, at most once per instance.
        /// </summary>
        private void NotifyListenerOfConnectionDeath()
        {
            amIConnected = false;
            myConnectionListener.OnServerConnectionTerminated(this);
        }

        private void NotifyListenerOfConnectionAttemptFailure(Exception e)
        {
            myConnectionListener.OnConnectionAttemptFailed(this, e);
        }

        /// <summary>
        /// IO exceptions get a one-line note; any other exception is traced in full.
        /// </summary>
        private void ReportException(Exception e)
        {
            if (e is System.IO.IOException)
            {
                Trace.WriteLine("Thread interrupted because of a IO problem.");
            }
            else
            {
                Trace.WriteLine("Thread interrupted with the following exception:\n" + e.ToString());
            }
        }

        /// <summary>
        /// Idle probe state that counts down whole minutes before the next primary-route check.
        /// Starting from 5, the ticks produce 4, 3, 2, 1 and 0, and the sixth tick, seeing 0,
        /// starts the check. Checks therefore begin about six minutes apart. It carries whether the
        /// previous probe succeeded, so two successes in a row can be recognised.
        /// </summary>
        private class MyWaitToCheckPrimaryRouteState : PrimaryRouteCheckState
        {
            private readonly int myMinutes;
            private readonly bool myPrevCheckSuccessful;

            public MyWaitToCheckPrimaryRouteState(bool prevCheckSuccessful) : this(5, prevCheckSuccessful)
            {
            }

            private MyWaitToCheckPrimaryRouteState(int minutes, bool prevCheckSuccessful)
            {
                myMinutes = minutes;
                myPrevCheckSuccessful = prevCheckSuccessful;
            }

            #region PrimaryRouteCheckState Members

            public PrimaryRouteCheckState OnMinuteElapsed(ServerConnection connection)
            {
                if (myMinutes == 0)
                {
                    //
                    //  5 minutes have elapsed.
                    //  If routes policy allows, try to connect to the primary route.
                    //
                    ServerRoutes serverRoutes = connection.myRouteMap.GetRouteMapFor(connection.myServer);
                    // When the route map says a switch is not due yet, the wait restarts and the
                    // success flag is cleared.
                    if (serverRoutes.IsItGoodTimeToAttemptToSwitchToPrimary())
                    {
                        string[] primaryRoutes = serverRoutes.PrimaryRoutes;
                        // Probes every listed primary route, starting with the first, not only the
                        // operational ones the connect chain used; the new state starts its DNS
                        // lookup in its constructor.
                        return new MyResolveRoutesDns(primaryRoutes, myPrevCheckSuccessful, connection);
                    }
                    else
                    {
                        return new MyWaitToCheckPrimaryRouteState(false);
                    }
                }
                else
                {
                    // The success flag is carried through the countdown unchanged.
                    return new MyWaitToCheckPrimaryRouteState(myMinutes - 1, myPrevCheckSuccessful);
                }
            }

            public void OnDisconnecting()
            {
                //
                //  We don't have to do anything here.
                //
            }

            #endregion
        }

        /// <summary>
        /// Probe step that resolves the first route name in its list. The result arrives later and
        /// replaces the connection's probe state directly; minute ticks leave this state in place
        /// meanwhile.
        /// </summary>
        private class MyResolveRoutesDns : PrimaryRouteCheckState
        {
            private readonly string[] myRoutes;
            private readonly bool myPrevCheckSuccessful;


            /// <summary>
            /// Set by OnDisconnecting; once set, a late DNS result changes nothing.
            /// </summary>
            private bool myIsDisconnected = false;

            private readonly ServerConnection myServerConnection;

            public MyResolveRoutesDns(string[] routes, bool prevCheckSuccessful, ServerConnection serverConnection)
            {
                myRoutes = routes;
                myPrevCheckSuccessful = prevCheckSuccessful;
                myServerConnection = serverConnection;
                // Starts the lookup immediately, so routes must hold at least one name.
                Dns.BeginResolve(routes[0], OnDnsResolveCompleted, null);
            }

            #region PrimaryRouteCheckState Members

            public PrimaryRouteCheckState OnMinuteElapsed(ServerConnection connection)
            {
                return this;
            }

            public void OnDisconnecting()
            {
                myIsDisconnected = true;
            }

            #endregion

            private void OnDnsResolveCompleted(IAsyncResult result)
            {
                MessageQueuePoster.Post(new AsyncCallback(OnDnsResolveCompletedOnMainThread), new object[] { result });
            }

            /// <summary>
            /// A lookup error counts as an empty address list. With addresses, the next step tries
            /// to connect to them and carries the remaining route names. With none, the route is
            /// reported down and the next name is resolved; after the last name, the wait restarts
            /// with the success flag cleared.
            /// </summary>
            private void OnDnsResolveCompletedOnMainThread(IAsyncResult result)
            {
                IPAddress[] addresses = new IPAddress[0];
                try
                {
                    IPHostEntry hostEntry = Dns.EndResolve(result);
                    addresses = hostEntry.AddressList;
                }
                catch (Exception)
                {
                    //
                    //  Ehh, there was a problem!
                    //  Ignore it. Next time.
                    //
                }

                if (!myIsDisconnected)
                {
                    if (addresses.Length != 0)
                    {
                        myServerConnection.myPrimaryRouteCheckState = new MyTestPrimaryRouteConnection(myRoutes[0], addresses, GetRoutesTail(), myPrevCheckSuccessful, myServerConnection);
                    }
                    else
                    {
                        myServerConnection.myRouteMap.PrimaryRouteIsTemporarelyDown(myRoutes[0]);

                        if (myRoutes.Length > 1)
                        {
                            myServerConnection.myPrimaryRouteCheckState = new MyResolveRoutesDns(GetRoutesTail(), myPrevCheckSuccessful, myServerConnection);
                        }
                        else
                        {
                            myServerConnection.myPrimaryRouteCheckState = new MyWaitToCheckPrimaryRouteState(false);
                        }
                    }
                }
            }

            /// <summary>
            /// Copy of the list without its first entry: {A, B, C} gives {B, C}, and a single entry
            /// gives an empty array.
            /// </summary>
            private string[] GetRoutesTail()
            {
                string[] result = new string[myRoutes.Length - 1];
                Array.Copy(myRoutes, 1, result, 0, result.Length);
                return result;
            }
        }

        /// <summary>
        /// Probe step that opens a throwaway direct TCP connection to one address of a primary
        /// route, without any proxy, only to learn whether it is reachable.
        /// </summary>
        private class MyTestPrimaryRouteConnection : PrimaryRouteCheckState
        {
            private readonly string myRouteBeingChecked;
            private readonly Socket mySocket;
            private readonly IPAddress[] myAddresses;
            private readonly string[] myRoutes;
            private readonly bool myPrevCheckSuccessful;

            private bool myIsDisconnected = false;

            private readonly ServerConnection myServerConnection;

            public MyTestPrimaryRouteConnection(string routeBeingChecked, IPAddress[] addresses, string[] routes, bool previousCheckSuccessful, ServerConnection connection)
            {
                myRouteBeingChecked = routeBeingChecked;
                myAddresses = addresses;
                myRoutes = routes;
                myPrevCheckSuccessful = previousCheckSuccessful;
                myServerConnection = connection;
                mySocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                mySocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 30 * SECOND);
                // Tries the first address; a failure moves to a new state holding the rest of the
                // address list.
                mySocket.BeginConnect(new IPEndPoint(myAddresses[0], myServerConnection.myPort), new AsyncCallback(OnConnectCompleted), null);
            }

            #region PrimaryRouteCheckState Members

            public PrimaryRouteCheckState OnMinuteElapsed(ServerConnection connection)
            {
                return this;
            }

            public void OnDisconnecting()
            {
                myIsDisconnected = true;
            }

            #endregion

            /// <summary>
            /// Runs on the connect completion thread; it only traces a success and posts the
            /// result.
            /// </summary>
            private void OnConnectCompleted(IAsyncResult result)
            {
                if (mySocket.Connected)
                {
                    Trace.WriteLine("Connected to " + mySocket.RemoteEndPoint.ToString());
                }
                MessageQueuePoster.Post(new AsyncCallback(OnAsyncOperationCompletedOnMainThread), new object[] { result });
            }

            /// <summary>
            /// A successful probe socket is closed at once, since it is used only to test
            /// reachability. While not disconnected, a success that follows an earlier success
            /// disconnects the session; a new instance's constructor then starts from the
            /// operational primary routes. A first success restarts the wait with the flag set, so
            /// the next check, about six minutes later, must also succeed. A failure tries the next
            /// address, then the next route, then restarts the wait with the flag cleared.
            /// </summary>
            private void OnAsyncOperationCompletedOnMainThread(IAsyncResult result)
            {
                bool canConnect = false;
                try
                {
                    mySocket.EndConnect(result);
                    canConnect = true;
                }
                catch (Exception)
                {
                    //
                    // Ignore the expected exception.
                    //
                }

                if (canConnect)
                {
                    mySocket.Close();
                }

                if (!myIsDisconnected)
                {
                    if (canConnect)
                    {
                        if (myPrevCheckSuccessful)
                        {
                            //
                            //  The primary server has been reachable twice in a row.
                            //  Disconnect so that the connection is re-established over the primary route.
                            //
                            myServerConnection.Disconnect(false);
                        }
                        else
                        {
                            //
                            //  Re-start monitoring.
                            //
                            myServerConnection.myPrimaryRouteCheckState = new MyWaitToCheckPrimaryRouteState(true);
                        }
                    }
                    else
                    {
                        // Same route, next address, keeping the remaining route list.
                        if (myAddresses.Length > 1)
                        {
                            myServerConnection.myPrimaryRouteCheckState = new MyTestPrimaryRouteConnection(myRouteBeingChecked, GetAddressesTail(), myRoutes, myPrevCheckSuccessful, myServerConnection);
                        }
                        else
                        {
                            myServerConnection.myRouteMap.PrimaryRouteIsTemporarelyDown(myRouteBeingChecked);

                            // myRoutes already excludes the route being checked, so this moves on
                            // to the next name.
                            if (myRoutes.Length > 0)
                            {
                                myServerConnection.myPrimaryRouteCheckState = new MyResolveRoutesDns(myRoutes, myPrevCheckSuccessful, myServerConnection);
                            }
                            else
                            {
                                myServerConnection.myPrimaryRouteCheckState = new MyWaitToCheckPrimaryRouteState(false);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Same tail copy as GetRoutesTail, for addresses: three addresses become the last two.
            /// </summary>
            private IPAddress[] GetAddressesTail()
            {
                IPAddress[] result = new IPAddress[myAddresses.Length - 1];
                Array.Copy(myAddresses, 1, result, 0, result.Length);
                return result;
            }
        }

        /// <summary>
        /// One step of the connection chain. Execute starts exactly one asynchronous operation
        /// whose completion must reach the given callback. GetNextState consumes that completion
        /// and returns the state to run next, which may be the same object to repeat the operation.
        /// </summary>
        private interface ConnectionState
        {
            void Execute(ServerConnection connection, AsyncCallback callback);

            ConnectionState GetNextState(ServerConnection connection, IAsyncResult result);
        }


        /// <summary>
        /// First step when a proxy is configured: it resolves the proxy's host name. There is no
        /// fallback: a failed or empty lookup goes straight to the wait-then-disconnect state. On
        /// success, the proxy addresses travel with every later state.
        /// </summary>
        private class ResolveProxyDnsState : ConnectionState
        {
            private readonly NetworkProxyHandler myNetworkProxy;
            private readonly string[] myPrimaryRoutes;
            private readonly string[] myBackupRoutes;

            public ResolveProxyDnsState(NetworkProxyHandler networkProxy, string[] primaryRoutes, string[] backupRoutes)
            {
                myPrimaryRoutes = primaryRoutes;
                myBackupRoutes = backupRoutes;
                myNetworkProxy = networkProxy;
            }

            #region ConnectionState Members

            public void Execute(ServerConnection connection, AsyncCallback callback)
            {
                Trace.WriteLine("Resolving proxy host name " + myNetworkProxy.ProxyAddress);
                Dns.BeginResolve(myNetworkProxy.ProxyAddress, callback, null);
            }

            public ConnectionState GetNextState(ServerConnection connection, IAsyncResult result)
            {
                IPHostEntry entry = null;
                try
                {
                    entry = Dns.EndResolve(result);
                }
                catch (Exception e)
                {
                    return new WaitBeforeDisconnectingState(e);
                }

                if (entry.AddressList.Length == 0)
                {
                    return new WaitBeforeDisconnectingState(new Exception("No IP addresses associated with the requested proxy server name"));
                }
                else
                {
                    return new ResolveDnsState(myPrimaryRoutes, myBackupRoutes, myNetworkProxy, entry.AddressList);
                }
            }

            #endregion
        }

        /// <summary>
        /// Resolves the head of the primary list, or the head of the backup list once the primary
        /// list is empty, and passes on both lists without that head. Example: with primary {A, B}
        /// and backup {C}, A is resolved and the next state gets {B} and {C}. After B, the primary
        /// list is empty, so C is resolved as a backup route.
        /// </summary>
        private class ResolveDnsState : ConnectionState
        {

            private readonly string[] myPrimaryRoutes;
            private readonly string[] myBackupRoutes;
            private readonly bool myCurrentRouteIsPrimary;

            private readonly NetworkProxyHandler myNetworkProxy;
            private IPAddress[] myProxyAddressList;

            public ResolveDnsState(string[] primaryRoutes, string[] backupRoutes, NetworkProxyHandler networkProxy, IPAddress[] proxyAddressList)
            {
                myNetworkProxy = networkProxy;
                myProxyAddressList = proxyAddressList;
                myPrimaryRoutes = primaryRoutes;
                myBackupRoutes = backupRoutes;
                // Fixed at construction, so Execute and GetNextState agree on which list the head
                // came from.
                myCurrentRouteIsPrimary = myPrimaryRoutes.Length > 0;
            }

            #region ConnectionState Members

            public void Execute(ServerConnection connection, AsyncCallback callback)
            {
                string route = myCurrentRouteIsPrimary ? myPrimaryRoutes[0] : myBackupRoutes[0];
                Trace.WriteLine("Resolving host name " + route);
                Dns.BeginResolve(route, callback, null);
            }

            public ConnectionState GetNextState(ServerConnection connection, IAsyncResult result)
            {
                IPHostEntry entry = null;
                string[] primaryRoutes = myPrimaryRoutes;
                string[] backupRoutes = myBackupRoutes;
                // Removes the head from the same list Execute used. The original arrays keep the
                // head, so it can still be reported down or named as the route being connected.
                if (primaryRoutes.Length > 0)
                {
                    primaryRoutes = new string[myPrimaryRoutes.Length - 1];
                    Array.Copy(myPrimaryRoutes, 1, primaryRoutes, 0, primaryRoutes.Length);
                }
                else
                {
                    backupRoutes = new string[myBackupRoutes.Length - 1];
                    Array.Copy(myBackupRoutes, 1, backupRoutes, 0, backupRoutes.Length);
                }
                // True when the route just resolved was the last one; a failure then ends in
                // WaitBeforeDisconnectingState instead of another lookup.
                bool noMoreRoutes = primaryRoutes.Length == 0 && backupRoutes.Length == 0;

                try
                {
                    entry = Dns.EndResolve(result);
                }
                catch (Exception e)
                {
                    // Only primary routes are reported to the route map; backup failures are not
                    // recorded.
                    if (myCurrentRouteIsPrimary)
                    {
                        connection.myRouteMap.PrimaryRouteIsTemporarelyDown(myPrimaryRoutes[0]);
                    }
                    if (noMoreRoutes)
                    {
                        return new WaitBeforeDisconnectingState(e);
                    }
                    else
                    {
                        return new ResolveDnsState(primaryRoutes, backupRoutes, myNetworkProxy, myProxyAddressList);
                    }
                }

                if (entry.AddressList.Length == 0)
                {
                    if (noMoreRoutes)
                    {
                        return new WaitBeforeDisconnectingState(new Exception("No IP addresses associated with the requested server name"));
                    }
                    else
                    {
                        return new ResolveDnsState(primaryRoutes, backupRoutes, myNetworkProxy, myProxyAddressList);
                    }
                }
                else
                {
                    // The next state gets the route name, its addresses and the lists still left,
                    // so if every address fails it can move on to the following route.
                    return new ConnectToTheServerState(myCurrentRouteIsPrimary ? myPrimaryRoutes[0] : myBackupRoutes[0], entry.AddressList, myCurrentRouteIsPrimary, primaryRoutes, backupRoutes, myNetworkProxy, myProxyAddressList);
                }
            }

            #endregion
        }

        /// <summary>
        /// Connects to the resolved addresses of one route, one at a time, either directly or
        /// through the proxy. myConnectionNum indexes the server addresses and myProxyConnectionNum
        /// the proxy addresses. A failure bumps the relevant index and returns this, so
        /// OnAsyncOperationCompleted calls Execute again with a new socket.
        /// </summary>
        private class ConnectToTheServerState : ConnectionState
        {
            IPAddress[] myAddresses;
            int myConnectionNum = 0;

            Socket mySocket;

            private readonly string[] myPrimaryRoutes;
            private readonly string[] myBackupRoutes;
            private readonly bool myCurrentRouteIsPrimary;
            private readonly string myCurrentRoute;


            private readonly NetworkProxyHandler myNetworkProxy;
            private IPAddress[] myProxyAddressList;
            int myProxyConnectionNum = 0;

            public ConnectToTheServerState(string currentRoute, IPAddress[] addresses, bool currentRouteIsPrimary, string[] primaryRoutes, string[] backupRoutes, NetworkProxyHandler networkProxy, IPAddress[] proxyAddressList)
            {
                myAddresses = addresses;
                myCurrentRoute = currentRoute;
                myCurrentRouteIsPrimary = currentRouteIsPrimary;
                myPrimaryRoutes = primaryRoutes;
                myBackupRoutes = backupRoutes;
                myNetworkProxy = networkProxy;
                myProxyAddressList = proxyAddressList;
            }

            #region ConnectionState Members

            /// <summary>
            /// With a proxy, the handler is told the real target address and port, and the socket
            /// connects to the current proxy address instead of the server.
            /// </summary>
            public void Execute(ServerConnection connection, AsyncCallback callback)
            {
                Trace.WriteLine("Connecting to " + myAddresses[myConnectionNum]);
                if (myNetworkProxy != null)
                {
                    Trace.WriteLine("Using proxy " + myNetworkProxy.GetType().ToString());
                    myNetworkProxy.Init(myAddresses[myConnectionNum], (ushort)connection.myPort);
                    mySocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    mySocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 30 * SECOND);
                    mySocket.BeginConnect(new IPEndPoint(myProxyAddressList[myProxyConnectionNum], myNetworkProxy.ProxyPort), callback, null);
                }
                else
                {
                    mySocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    mySocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 30 * SECOND);
                    mySocket.BeginConnect(new IPEndPoint(myAddresses[myConnectionNum], connection.myPort), callback, null);
                }
            }

            /// <summary>
            /// On success, the socket becomes the session socket. A proxied connection first sends
            /// the proxy handler's opening message and then reads a reply of the size the handler
            /// asks for. A direct connection sends the hello, starts primary-route probing when
            /// this route is a backup, and reads the first length header. The proxied path never
            /// calls OnBackupConnectionEstablished.
            /// </summary>
            public ConnectionState GetNextState(ServerConnection connection, IAsyncResult result)
            {
                try
                {
                    mySocket.EndConnect(result);
                    connection.mySocket = mySocket;
                    if (myNetworkProxy != null)
                    {
                        connection.SendAsynchronously(myNetworkProxy.GetNextMessage());
                        return new ReadProxyMessageState(this, myNetworkProxy.GetProcessMessageLength());
                    }
                    else
                    {
                        Trace.WriteLine("Sending the initial hello.");
                        connection.SendAsynchronously(QuantumAuthenticationHandler.GetHelloMessage());
                        if (!myCurrentRouteIsPrimary)
                        {
                            connection.OnBackupConnectionEstablished();
                        }
                        return new ReadHeaderBytesState();
                    }
                }
                catch (Exception e)
                {
                    // The failed socket is closed here; the next Execute makes a fresh one.
                    mySocket.Close();
                    mySocket = null;
                    if (myNetworkProxy != null)
                    {
                        // A proxy connect failure tries the next proxy address with the same
                        // server address. With two proxy addresses, index 0 fails and becomes 1
                        // (retry), then 1 fails and becomes 2, which equals the length, so the
                        // attempt ends without trying other routes.
                        myProxyConnectionNum++;

                        if (myProxyConnectionNum < myProxyAddressList.Length)
                        {
                            return this;
                        }
                        else
                        {
                            return new WaitBeforeDisconnectingState(e);
                        }
                    }
                    else
                    {
                        // On a direct failure, the next address of this route is tried. After the
                        // last address, the route is reported down if it is primary, and the next
                        // route is resolved, or the attempt waits and disconnects when no routes
                        // are left.
                        myConnectionNum++;
                        if (myConnectionNum < myAddresses.Length)
                        {
                            return this;
                        }
                        else
                        {
                            if (myCurrentRouteIsPrimary)
                            {
                                connection.myRouteMap.PrimaryRouteIsTemporarelyDown(myCurrentRoute);
                            }
                            if (myPrimaryRoutes.Length == 0 && myBackupRoutes.Length == 0)
                            {
                                return new WaitBeforeDisconnectingState(e);
                            }
                            else
                            {
                                return new ResolveDnsState(myPrimaryRoutes, myBackupRoutes, myNetworkProxy, myProxyAddressList);
                            }
                        }
                    }
                }
            }

            #endregion

            /// <summary>
            /// Used when the proxy connected but reported that it could not reach the current
            /// server address. Advances the server address index, not the proxy index, and
            /// otherwise follows the same route fallback as a direct failure. If nothing is left,
            /// the proxy's message becomes the exception text.
            /// </summary>
            internal ConnectionState GoToNextRoute(ServerConnection connection, string proxyErrorMessage)
            {
                mySocket.Close();
                mySocket = null;
                myConnectionNum++;
                if (myConnectionNum < myAddresses.Length)
                {
                    return this;
                }
                else
                {
                    if (myCurrentRouteIsPrimary)
                    {
                        connection.myRouteMap.PrimaryRouteIsTemporarelyDown(myCurrentRoute);
                    }
                    if (myPrimaryRoutes.Length == 0 && myBackupRoutes.Length == 0)
                    {
                        return new WaitBeforeDisconnectingState(new Exception(proxyErrorMessage));
                    }
                    else
                    {
                        return new ResolveDnsState(myPrimaryRoutes, myBackupRoutes, myNetworkProxy, myProxyAddressList);
                    }
                }
            }
        }

        /// <summary>
        /// Closes an already shut-down socket about five seconds later, checking once a second on a
        /// Windows Forms timer. Errors from Close are ignored.
        /// </summary>
        private class CloseSocketLater
        {
            private Socket mySocket;
            private Timer myTimer;

            private DateTime myStart;

            public CloseSocketLater(Socket socket)
            {
                mySocket = socket;
                myStart = DateTime.Now;

                myTimer = new Timer();
                myTimer.Interval = 1000;
                myTimer.Tick += new EventHandler(OnMyTimerTick);
                myTimer.Start();
            }

            private void OnMyTimerTick(object sender, EventArgs args)
            {
                DateTime now = DateTime.Now;
                // With start time T, ticks at T+1 through T+5 seconds normally fail both tests,
                // and the first tick later than T+5 s closes the socket. The now < myStart test
                // also closes it at once if the clock jumps backwards, so a clock change cannot
                // hold it open for long.
                if (now < myStart || now > myStart + TimeSpan.FromSeconds(5))
                {
                    myTimer.Stop();
                    myTimer.Dispose();
                    try
                    {
                        mySocket.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Final state of a failed attempt. Execute waits ten one-second ticks and then calls the
        /// callback with null, which comes back through the usual posting path. GetNextState then
        /// rethrows the stored exception, so OnAsyncOperationCompleted records its message and
        /// disconnects about ten seconds after the failure.
        /// </summary>
        private class WaitBeforeDisconnectingState : ConnectionState
        {
            private Timer myTimer;
            private AsyncCallback myCallback;
            private int mySecondsCountDown = 10;
            private readonly Exception myException;

            public WaitBeforeDisconnectingState(Exception e)
            {
                myException = e;
            }

            #region ConnectionState Members

            public void Execute(ServerConnection connection, AsyncCallback callback)
            {
                Trace.WriteLine("Sleeping for 10 seconds.");
                myCallback = callback;
                myTimer = new Timer();
                myTimer.Tick += new EventHandler(OnTimerTick);
                myTimer.Interval = SECOND;
                myTimer.Start();
            }

            public ConnectionState GetNextState(ServerConnection connection, IAsyncResult result)
            {
                throw myException;
            }

            #endregion

            private void OnTimerTick(object sender, EventArgs args)
            {
                mySecondsCountDown -= 1;
                // Tick 1 leaves 9 and tick 10 reaches 0, so the callback fires once; the timer is
                // disposed before the callback so it cannot fire again.
                if (mySecondsCountDown == 0)
                {
                    myTimer.Stop();
                    myTimer.Dispose();
                    myCallback(null);
                }
            }

        }

        /// <summary>
        /// Base for states that need a fixed number of bytes from the session socket. Each receive
        /// asks for the bytes still missing, at the current offset. A short read returns this, so
        /// the same buffer is continued: a 4-byte header arriving as 3 bytes and then 1 takes two
        /// receives, the second for 1 byte at offset 3. A zero-byte read means the peer closed the
        /// connection, and it ends the session.
        /// </summary>
        private abstract class StreamReadingState : ConnectionState
        {
            private byte[] myBytes;
            private int myNumRead = 0;

            public StreamReadingState(int byteCount)
            {
                myBytes = new byte[byteCount];
            }

            #region ConnectionState Members

            public void Execute(ServerConnection connection, AsyncCallback callback)
            {
                connection.mySocket.BeginReceive(myBytes, myNumRead, myBytes.Length - myNumRead, SocketFlags.None, callback, null);
            }

            public ConnectionState GetNextState(ServerConnection connection, IAsyncResult asyncResult)
            {
                int numJustRead;
                numJustRead = connection.mySocket.EndReceive(asyncResult);
                connection.OnSocketActivity();
                if (numJustRead != 0)
                {
                    myNumRead += numJustRead;
                    if (myNumRead == myBytes.Length)
                    {
                        return GetNextState(connection, myBytes);
                    }
                    else
                    {
                        return this;
                    }
                }
                else
                {
                    throw new Exception("End of data stream reached before the required number of bytes has been read.");
                }
            }

            #endregion

            /// <summary>
            /// Called once with the full buffer, whose length always equals the count given to the
            /// constructor.
            /// </summary>
            protected abstract ConnectionState GetNextState(ServerConnection connection, byte[] bytes);
        }

        /// <summary>
        /// Reads the 4-byte length that comes before each message body sent after the hello.
        /// </summary>
        private class ReadHeaderBytesState : StreamReadingState
        {
            public ReadHeaderBytesState() : base(4)
            { }

            protected override ConnectionState GetNextState(ServerConnection connection, byte[] bytes)
            {
                // Big-endian: the bytes 00 00 01 02 give 258. A first byte of 0x80 or more makes
                // the int negative, and the range check rejects it.
                int length = bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3];

                // Allows 1 through 10485760 bytes (10 × 1024 × 1024); a zero length is refused,
                // and so is anything larger.
                if (length < 1 || length > 10485760)
                {
                    throw new ServerProblemException("The server tried to send a message " + length + " bytes long. Only messages between 1 byte and 10 M are allowed.");
                }

                return new ReceivingMessageState(length);
            }
        }

        /// <summary>
        /// Carries the proxy exchange in messages whose sizes the proxy handler chooses, before any
        /// protocol bytes are sent.
        /// </summary>
        private class ReadProxyMessageState : StreamReadingState
        {
            private ConnectToTheServerState myParentState;

            public ReadProxyMessageState(ConnectToTheServerState parentState, int length)
                : base(length)
            {
                myParentState = parentState;
            }

            protected override ConnectionState GetNextState(ServerConnection connection, byte[] bytes)
            {
                // The base class always fills exactly the requested length, so this only differs
                // if the handler's expected length has changed since the state was created.
                if (bytes.Length != connection.myNetworkProxy.GetProcessMessageLength())
                {
                    throw new ServerProblemException("Expected " + connection.myNetworkProxy.GetProcessMessageLength() +
                        " bytes, received msg of length " + bytes.Length + " bytes.");
                }
                else
                {
                    // If ProcessReceived is true and more remains to send, the exchange continues.
                    // If it is true and the handler reports Connected, the tunnel is up and the
                    // hello follows, as on a direct connection. If it is true but neither holds,
                    // the session ends with the proxy's error. If it is false, the proxy could not
                    // reach this target, so GoToNextRoute tries the next server address or route.
                    if (connection.myNetworkProxy.ProcessReceived(bytes))
                    {
                        if (connection.myNetworkProxy.HasSomethingToSend())
                        {
                            connection.SendAsynchronously(connection.myNetworkProxy.GetNextMessage());
                            return new ReadProxyMessageState(myParentState, connection.myNetworkProxy.GetProcessMessageLength());
                        }
                        else if (connection.myNetworkProxy.Connected)
                        {
                            Trace.WriteLine("Sending the initial hello.");
                            connection.SendAsynchronously(QuantumAuthenticationHandler.GetHelloMessage());
                            return new ReadHeaderBytesState();
                        }
                        else
                        {
                            throw new ServerProblemException("Proxy error: " + connection.myNetworkProxy.LastErrorMessage);
                        }
                    }
                    else
                    {
                        Trace.WriteLine("Proxy returned error: " + connection.myNetworkProxy.LastErrorMessage);
                        return myParentState.GoToNextRoute(connection, connection.myNetworkProxy.LastErrorMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Reads one message body of the header's length, hands it to the current processing
        /// function, stores the function it returns, and goes back to reading a header.
        /// </summary>
        private class ReceivingMessageState : StreamReadingState
        {
            public ReceivingMessageState(int length)
                : base(length)
            { }

            protected override ConnectionState GetNextState(ServerConnection connection, byte[] bytes)
            {
                // If the processing function throws, the field keeps its previous value and the
                // exception ends the session.
                connection.myCurrentProcessMessageFunction = connection.myCurrentProcessMessageFunction(bytes);
                return new ReadHeaderBytesState();
            }
        }

        /// <summary>
        /// Pairs the success handler with the optional error handler for one pending request;
        /// ErrorHandler may be null.
        /// </summary>
        private class ResponseAndErrorHandler
        {
            public ResponseHandlerDelegate ResponseHandler;

            public ResponseErrorDelegate ErrorHandler;

            public ResponseAndErrorHandler(ResponseHandlerDelegate responseHandler, ResponseErrorDelegate errorHandler)
            {
                ResponseHandler = responseHandler;
                ErrorHandler = errorHandler;
            }
        }

        /// <summary>
        /// Marks a disconnect caused by the server's ALTERNATE_LOGIN_DISCONNECT, so
        /// OnAsyncOperationCompleted can set the matching flag.
        /// </summary>
        private class AlternateLoginException : Exception
        {
            public AlternateLoginException(string s) : base(s)
            {
            }
        }

        /// <summary>
        /// One step of the primary-route probe cycle. OnMinuteElapsed is driven by the one-minute
        /// timer and returns the state to keep; OnDisconnecting lets a state with a lookup or
        /// connect in flight ignore its result.
        /// </summary>
        private interface PrimaryRouteCheckState
        {
            PrimaryRouteCheckState OnMinuteElapsed(ServerConnection connection);

            void OnDisconnecting();
        }
    }
}
