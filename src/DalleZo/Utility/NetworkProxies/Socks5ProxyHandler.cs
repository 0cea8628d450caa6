/*
 * Drives the client side of a SOCKS5 handshake as a state machine that builds outgoing bytes and
 * interprets replies without touching a socket itself. The caller runs Init with the destination,
 * then loops while HasSomethingToSend: send GetNextMessage, read exactly GetProcessMessageLength
 * bytes, and pass them to ProcessReceived, which is what advances myStep. The sequence is method
 * negotiation, then a username/password exchange when both credentials are set and the server
 * picks that method, then a CONNECT request. It ends in Connected, or in Error with
 * LastErrorMessage saying why.
 */
namespace DalleZo.Utility.NetworkProxies {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Net;
    using System.Net.Sockets;
    using DalleZo.Utility;
    using System.Diagnostics;
    public class Socks5ProxyHandler : NetworkProxyHandler {
        enum S5PStates {
            NotInitialized,
            SendCredentialsNegotiation,
            SendCredentials,
            SendConnect,
            Connected,
            Error
        }
        /// <summary>
        /// Indexed directly by the reply code of a failed CONNECT; the last entry covers any code
        /// beyond the table.
        /// </summary>
        private static String[] ourSocksErrorMessages = {
            "Operation completed successfully",
            "General SOCKS server failure",
            "Connection not allowed by ruleset",
            "Network unreachable",
            "Host unreachable",
            "Connection refused",
            "TTL expired",
            "Command not supported",
            "Address type not supported",
            "Unknown SOCKS error"
        };
        private Socks5ProxyParameters myProxyParameters;
        /// <summary>
        /// Only Init and ProcessReceived change myStep. GetNextMessage reads it but leaves it
        /// alone, so calling it twice returns the same message.
        /// </summary>
        private S5PStates myStep = S5PStates.NotInitialized;
        /// <summary>
        /// Only one of myDestinationIP and myDestinationAddress is in use at a time. A non-null
        /// address wins in SendConnect, and Init and each setter clear the other field (IP to
        /// IPAddress.None, address to null).
        /// </summary>
        private IPAddress myDestinationIP = IPAddress.None;
        private string myDestinationAddress;
        private UInt16 myDestinationPort;
        private string myErrorMessage = "No Errors";
        public Socks5ProxyHandler(Socks5ProxyParameters pars) {
            myProxyParameters = pars;
        }
        /// <summary>
        /// The clone shares the parameters object but starts NotInitialized with no destination, so
        /// it needs Init before use.
        /// </summary>
        public NetworkProxyHandler Clone() {
            return new Socks5ProxyHandler(myProxyParameters);
        }
        public Socks5ProxyParameters ProxyParameters {
            get {
                return myProxyParameters;
            }
            set {
                Param.NotNull(value);
                myProxyParameters = value;
            }
        }
        public IPAddress DestinationIP {
            get {
                return myDestinationIP;
            }
            set {
                Param.NotNull(value);
                myDestinationIP = value;
                myDestinationAddress = null;
            }
        }
        public string DestinationAddress {
            get {
                return myDestinationAddress;
            }
            set {
                Param.NotNull(value);
                myDestinationAddress = value;
                myDestinationIP = IPAddress.None;
            }
        }
        public UInt16 DestinationPort {
            get {
                return myDestinationPort;
            }
            set {
                myDestinationPort = value;
            }
        }
        /// <summary>
        /// These getters return null or 0 when no parameters are set, whereas HasProxyCredentials
        /// dereferences them directly.
        /// </summary>
        public string ProxyAddress {
            get {
                if (myProxyParameters != null) return myProxyParameters.ProxyAddress;
                return null;
            }
        }
        public UInt16 ProxyPort {
            get {
                if (myProxyParameters != null) return myProxyParameters.ProxyPort;
                return 0;
            }
        }
        public string ProxyUsername {
            get {
                if (myProxyParameters != null) return myProxyParameters.ProxyUsername;
                return null;
            }
        }
        public string ProxyPassword {
            get {
                if (myProxyParameters != null) return myProxyParameters.ProxyPassword;
                return null;
            }
        }
        public string LastErrorMessage {
            get {
                return myErrorMessage;
            }
        }
        public bool Connected {
            get {
                return myStep == S5PStates.Connected;
            }
        }
        /// <summary>
        /// Resets the handshake to its first step and clears the previous error, so a handler that
        /// ended in Error or Connected can be reused for a new destination.
        /// </summary>
        public bool Init(IPAddress destinationIP, UInt16 destinationPort) {
            Param.NotNull(destinationIP);
            Param.Check(destinationPort != 0);
            myStep = S5PStates.SendCredentialsNegotiation;
            myErrorMessage = "No Errors";
            myDestinationIP = destinationIP;
            myDestinationAddress = null;
            myDestinationPort = destinationPort;
            return true;
        }
        public bool Init(string destinationAddress, UInt16 destinationPort) {
            Param.NotNull(destinationAddress);
            Param.Check(destinationPort != 0);
            myStep = S5PStates.SendCredentialsNegotiation;
            myErrorMessage = "No Errors";
            myDestinationIP = IPAddress.None;
            myDestinationAddress = destinationAddress;
            myDestinationPort = destinationPort;
            return true;
        }
        /// <summary>
        /// Writes the bytes for the current step into a scratch buffer and returns a copy trimmed
        /// to the written length. NotInitialized returns null, while Connected and Error fall
        /// through the switch and return an empty array.
        /// </summary>
        public byte[] GetNextMessage() {
            byte[] buff = new byte[4096];
            byte[] tmp;
            int len = 0;
            // send version, number of auth methods, available methods
            switch(myStep) {
                case S5PStates.NotInitialized:
                    return null;
                case S5PStates.SendCredentialsNegotiation:
                    // The greeting is version 5, a method count, then the methods: 05 01 00
                    // without credentials, or 05 02 00 02 offering method 0 and method 2 with
                    // them.
                    buff[len++] = 0x05;
                    buff[len++] = (byte)(HasProxyCredentials ? 2 : 1);
                    buff[len++] = 0x00;
                    if (HasProxyCredentials) buff[len++] = 0x02;
                    Trace.WriteLine("Proxy: Sending credentials negotiation");
                    break;
                case S5PStates.SendCredentials:
                    // Sub-negotiation message: 0x01, then the username and the password, each
                    // preceded by its length. For example, "bob" and "pw" give 01 03 62 6F 62 02
                    // 70 77, eight bytes.
                    buff[len++] = 0x01;
                    buff[len++] = (byte)myProxyParameters.ProxyUsername.Length;
                    tmp = Encoding.ASCII.GetBytes(myProxyParameters.ProxyUsername);
                    tmp.CopyTo(buff, len);
                    len += tmp.Length;
                    buff[len++] = (byte)myProxyParameters.ProxyPassword.Length;
                    tmp = Encoding.ASCII.GetBytes(myProxyParameters.ProxyPassword);
                    tmp.CopyTo(buff, len);
                    len += tmp.Length;
                    Trace.WriteLine("Proxy: Sending credentials");
                    break;
                case S5PStates.SendConnect:
                    buff[len++] = 0x05; // socks version
                    buff[len++] = 0x01; // CONNECT command
                    buff[len++] = 0x00; // reserved field must be 0
                    // A domain name is sent with a one-byte length prefix. "example.com" on port
                    // 443 gives 05 01 00 03 0B, the 11 name bytes, then 01 BB: eighteen bytes.
                    if (myDestinationAddress != null) {
                        buff[len++] = 0x03; // Domainname
                        tmp = Encoding.ASCII.GetBytes(myDestinationAddress);
                        buff[len++] = (byte)tmp.Length;
                        tmp.CopyTo(buff, len);
                        len += tmp.Length;
                    } else {
                        switch(myDestinationIP.AddressFamily) {
                                case AddressFamily.InterNetwork:
                                buff[len++] = 0x01; // IP V4
                                    tmp = myDestinationIP.GetAddressBytes();
                                    tmp.CopyTo(buff, len);
                                    len += tmp.Length;
                                    break;
                                case AddressFamily.InterNetworkV6:
                                    buff[len++] = 0x04; // IP V6
                                    tmp = myDestinationIP.GetAddressBytes();
                                    tmp.CopyTo(buff, len);
                                    len += tmp.Length;
                                    break;
                        }
                    }
                    // The port is written high byte first: 443 = 0x01BB goes out as 01 then BB.
                    buff[len++] = (byte)(myDestinationPort >> 8);
                    buff[len++] = (byte)(myDestinationPort & 0xFF);
                    Trace.WriteLine("Proxy: Sending connection request");
                    break;
            }
            byte[] res = new byte[len];
            Array.Copy(buff, res, len);
            return res;
        }
        /// <summary>
        /// Tells the caller how many reply bytes to read before calling ProcessReceived. Method
        /// selection and credential status replies are two bytes. A CONNECT reply has a fixed size
        /// that matches an IPv4 bound address (4+4+2=10) or an IPv6 one (4+16+2=22).
        /// </summary>
        public int GetProcessMessageLength() {
            switch(myStep) {
                case S5PStates.NotInitialized:
                    return 0;
                case S5PStates.SendCredentialsNegotiation:
                case S5PStates.SendCredentials:
                    return 2;
                case S5PStates.SendConnect:
                    // A domain destination leaves myDestinationIP as IPAddress.None, which is an
                    // IPv4 address, so it also expects a 10-byte reply.
                    if (myDestinationIP.AddressFamily == AddressFamily.InterNetwork)
                        return 10; // same message format as reply
                    return 22;
            }
            return 0;
        }
        /// <summary>
        /// True only in the three sending states, so the caller's loop stops at Connected or Error
        /// and does not start before Init.
        /// </summary>
        public bool HasSomethingToSend() {
            return myStep != S5PStates.NotInitialized &&
                myStep != S5PStates.Connected &&
                myStep != S5PStates.Error;
        }
        [ParametersChecked]
        public bool ProcessReceived(byte[] rcvdmsg) {
            switch(myStep) {
                case S5PStates.NotInitialized:
                    myErrorMessage = "Proxy not initialized";
                    myStep = S5PStates.Error;
                    return false;
                case S5PStates.SendCredentialsNegotiation:
                    // 255 in the method byte means the server accepted none of the offered
                    // methods.
                    if (rcvdmsg[1] == 255) {
                        myErrorMessage = "No authentication methods available";
                        myStep = S5PStates.Error;
                        return false;
                    }
                    // The credential step runs only when credentials are configured and the server
                    // chose method 2. Any other accepted choice, such as 0, goes straight to
                    // CONNECT.
                    if (HasProxyCredentials && rcvdmsg[1] == 2) {
                        myStep = S5PStates.SendCredentials;
                        } else {
                        myStep = S5PStates.SendConnect;
                        }
                    return true;
                case S5PStates.SendCredentials:
                    // Any nonzero status from the credential exchange is treated as a rejection.
                    if (rcvdmsg[1] != 0) {
                        myErrorMessage = "Bad Proxy Credentials";
                        myStep = S5PStates.Error;
                        return false;
                        }
                    myStep = S5PStates.SendConnect;
                    return true;
                case S5PStates.SendConnect:
                    if (rcvdmsg[1] != 0) {
                        int index = rcvdmsg[1];
                        // Codes beyond the table are clamped to the final entry: reply code 5
                        // yields "Connection refused", and 12 yields "Unknown SOCKS error".
                        if (index >= ourSocksErrorMessages.Length) index = ourSocksErrorMessages.Length - 1;
                        myErrorMessage = ourSocksErrorMessages[index];
                        myStep = S5PStates.Error;
                        return false;
                    }
                    Trace.WriteLine("Proxy: Connected");
                    myStep = S5PStates.Connected;
                    return true;
                // Reached when a reply arrives after Connected or Error, which moves even a
                // connected handler into Error.
                default:
                    myErrorMessage = "Unexpected Socks5ProxyHandler state";
                    myStep = S5PStates.Error;
                    return false;
               }
        }
        /// <summary>
        /// Both strings must be non-null, though empty strings still count as credentials. Because
        /// myProxyParameters is read without a null check, parameters must be set before the
        /// negotiation steps run.
        /// </summary>
        private bool HasProxyCredentials {
            get {
                return myProxyParameters.ProxyUsername != null && myProxyParameters.ProxyPassword != null;
            }
        }
    }
}
