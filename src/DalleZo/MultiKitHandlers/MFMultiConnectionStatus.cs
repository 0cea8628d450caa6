/*
 * Combines the connection states of several kits into one IConnectionStatus. The constructor
 * subscribes to each kit's change event, and every change makes the object recompute its aggregate
 * status and raise its own event with itself as the source. The status, string and description
 * properties all walk the same kit array on each read, so nothing is cached. The description
 * builds on the aggregate status and then adds each kit's own text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.MultiKitHandlers
{
    class MFMultiConnectionStatus : IConnectionStatus
    {
        /// <summary>
        /// Each kit must implement IConnectionStatus, or the cast throws InvalidCastException. An
        /// empty array leaves the aggregate reporting Connected, because no kit changes the
        /// starting value.
        /// </summary>
        public MFMultiConnectionStatus(Kit[] kits)
        {
            myKits = kits;

            foreach (Kit kit in myKits)
            {
                IConnectionStatus k = (IConnectionStatus)kit;
                k.ConnectionStatusChanged += OnKitConnectionStatusChanged;
            }
        }

        #region IConnectionStatus Members

        public string ConnectionStatusString
        {
            get
            {
                // Each kit adds a line of the form "prefix: status", in array order and ending
                // with a newline. An empty array yields an empty string.
                StringBuilder s = new StringBuilder();
                foreach (Kit kit in myKits)
                {
                    IConnectionStatus k = (IConnectionStatus)kit;
                    s.Append(kit.KitPrefix + ": ");
                    s.Append(k.ConnectionStatusString);
                    s.Append("\n");
                }
                return s.ToString();
            }
        }

        public string ConnectionStatusDescription
        {
            get
            {
                StringBuilder s = new StringBuilder();

                // The aggregate is read before the flags are scanned. The Connecting and
                // CONNECTION_ERROR cases then use hasConnected to choose between a full message
                // and "Partially Connected".
                EConnectionStatus es = ConnectionStatus;

                bool hasConnected = false;
                bool hasError = false;
                foreach (Kit kit in myKits)
                {
                    IConnectionStatus k = (IConnectionStatus)kit;
                    if (k.ConnectionStatus == EConnectionStatus.Connected)
                        hasConnected = true;
                    if (k.ConnectionStatus == EConnectionStatus.Error)
                        hasError = true;
                }

                s.Append("Connection Status: ");
                switch (es)
                {
                    case EConnectionStatus.Connected:
                        s.Append("Connected\n\nEstablished connection with the server(s)\n");
                        break;

                    case EConnectionStatus.Connecting:
                        if (!hasConnected)
                            s.Append("Connecting\n\nAttempting to establish connection\nwith the server(s)\n");
                        else
                            s.Append("Partially Connected\n");
                        break;

                    case EConnectionStatus.CONNECTION_ERROR:
                        if (!hasConnected)
                            s.Append("Error connecting to the server(s)\n");
                        else
                            s.Append("Partially Connected\n");
                        break;

                    case EConnectionStatus.DISCONNECTED:
                    default:
                        // In this branch an erroring kit forces "Not connected" even when another
                        // kit is connected.
                        if (!hasConnected || hasError)
                            s.Append("Not connected\n\nDisconnected from\nthe server(s)\n");
                        else
                            s.Append("Partially Connected\n");
                        break;
                }

                foreach (Kit kit in myKits)
                {
                    IConnectionStatus k = (IConnectionStatus)kit;
                    s.Append(kit.KitPrefix + ": ");
                    s.Append(k.ConnectionStatusDescription);
                    s.Append("\n");
                }

                return s.ToString();
            }
        }

        public EConnectionStatus ConnectionStatus
        {
            get
            {
                bool hasConnected = false;
                bool hasError = false;
                foreach (Kit kit in myKits)
                {
                    IConnectionStatus k = (IConnectionStatus)kit;
                    if (k.ConnectionStatus == EConnectionStatus.Connected)
                        hasConnected = true;
                    if (k.ConnectionStatus == EConnectionStatus.Error)
                        hasError = true;
                }

                // Example: kits Connected and Connecting give hasConnected true, so the early
                // return yields PartiallyConnected. Kits Connected and NotConnected set res to
                // NotConnected with no error, which also gives PartiallyConnected.
                EConnectionStatus res = EConnectionStatus.Connected;
                foreach (Kit kit in myKits)
                {
                    IConnectionStatus k = (IConnectionStatus)kit;
                    // Any Connecting kit wins over everything else, including an Error on another
                    // kit, because it returns before the error check.
                    if (k.ConnectionStatus == EConnectionStatus.Connecting)
                    {
                        return hasConnected ? EConnectionStatus.PartiallyConnected : EConnectionStatus.Connecting;
                    }
                    if (k.ConnectionStatus == EConnectionStatus.NotConnected ||
                        k.ConnectionStatus == EConnectionStatus.DISCONNECTED ||
                        k.ConnectionStatus == EConnectionStatus.Error)
                    {
                        res = EConnectionStatus.NotConnected;
                    }
                }
                // Error outranks a mix of connected and disconnected kits once no kit is still
                // connecting.
                if (hasError)
                    return EConnectionStatus.Error;

                // This returns Connected when every kit is Connected, and NotConnected when no kit
                // is. Only a mix falls through to PartiallyConnected.
                if (!hasConnected || (res == EConnectionStatus.Connected))
                    return res;
                else
                    return EConnectionStatus.PartiallyConnected;
            }
        }

        public event ConnectionStatusChangedEvent ConnectionStatusChanged
        {
            add
            {
                // Handlers are combined and removed under a lock on this instance.
                lock (this)
                {
                    myConnectionStatusChangedEvent = (ConnectionStatusChangedEvent)System.Delegate.Combine(
                        myConnectionStatusChangedEvent, value);
                }
            }
            remove
            {
                lock (this)
                {
                    myConnectionStatusChangedEvent = (ConnectionStatusChangedEvent)System.Delegate.Remove(
                        myConnectionStatusChangedEvent, value);
                }
            }
        }

        /// <summary>
        /// The kit and status passed in are ignored. The whole aggregate is recomputed, so
        /// subscribers always see the combined state, never a single kit's state.
        /// </summary>
        void OnKitConnectionStatusChanged(IConnectionStatus source, EConnectionStatus status)
        {
            if (myConnectionStatusChangedEvent != null)
                myConnectionStatusChangedEvent(this, ConnectionStatus);
        }
        #endregion

        private ConnectionStatusChangedEvent myConnectionStatusChangedEvent;
        /// <summary>
        /// The array order fixes the order of the per-kit lines in both strings.
        /// </summary>
        private Kit [] myKits;
    }
}
