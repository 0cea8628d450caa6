using System.Net;

namespace DalleZo.Utility.NetworkProxies
{
    public interface NetworkProxyHandler
    {
        /// <summary>
        /// Sets the target the proxy will connect to; returns false on failure, with
        /// LastErrorMessage holding the reason.
        /// </summary>
        bool Init(IPAddress destinationIP, ushort destinationPort);
        bool Init(string destinationAddress, ushort destinationPort);

        NetworkProxyHandler Clone();

        string ProxyAddress { get; }
        ushort ProxyPort { get; }
        string ProxyUsername { get; }
        string ProxyPassword { get; }

        /// <summary>
        /// Handshake loop: send while HasSomethingToSend is true, and feed replies to
        /// ProcessReceived until Connected is true.
        /// </summary>
        byte[] GetNextMessage();
        int GetProcessMessageLength();
        bool HasSomethingToSend();
        bool ProcessReceived(byte[] rcvdmsg);

        bool Connected { get; }
        string LastErrorMessage { get; }
    }

}
