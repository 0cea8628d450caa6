using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DalleZo.Utility.NetworkProxies
{
	/// <summary>
	/// A local HTTP proxy on 127.0.0.1 that carries every HTTP request through a network proxy
	/// (such as SOCKS), for the web requests of the program, which speak HTTP proxies only. Each
	/// client connection gets its own tunnel: CONNECT host:port is answered with 200 and then
	/// relayed both ways; any other request is sent on whole to the host of its absolute URI.
	/// </summary>
	public class HTTP2NetworkProxy : IDisposable
	{
		#region Fields
		private readonly NetworkProxyHandler myNetworkProxy;
		private TcpListener myListener;
		private Thread myAcceptThread;
		private int myPort = -1;
		private string myLastErrorMessage = "";
		private volatile bool myDisposed = false;
		#endregion // Fields

		#region Constructor
		/// <summary>
		/// Listens on the given port. When that port is -1 or taken and the port is not fixed, any
		/// free port is used; a fixed port that can't be had leaves the bridge uninitialized.
		/// </summary>
		public HTTP2NetworkProxy(NetworkProxyHandler networkProxy, int port, bool fixedPort)
		{
			myNetworkProxy = networkProxy;
			try
			{
				myListener = new TcpListener(IPAddress.Loopback, port > 0 ? port : 0);
				myListener.Start();
			}
			catch (SocketException e)
			{
				myListener = null;
				if (fixedPort)
				{
					myLastErrorMessage = "Local port " + port + " is not available: " + e.Message;
					return;
				}
				myListener = new TcpListener(IPAddress.Loopback, 0);
				myListener.Start();
			}
			myPort = ((IPEndPoint)myListener.LocalEndpoint).Port;
			myAcceptThread = new Thread(new ThreadStart(AcceptLoop));
			myAcceptThread.IsBackground = true;
			myAcceptThread.Name = "HTTP2NetworkProxy";
			myAcceptThread.Start();
		}
		#endregion // Constructor

		#region Properties
		public bool Initialized
		{
			get { return myListener != null; }
		}

		public int Port
		{
			get { return myPort; }
		}

		public string LastErrorMessage
		{
			get { return myLastErrorMessage; }
		}
		#endregion // Properties

		#region Relaying
		private void AcceptLoop()
		{
			while (!myDisposed)
			{
				TcpClient client;
				try
				{
					client = myListener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				Thread thread = new Thread(new ParameterizedThreadStart(Serve));
				thread.IsBackground = true;
				thread.Start(client);
			}
		}

		private void Serve(object state)
		{
			using (TcpClient client = (TcpClient)state)
			{
				try
				{
					NetworkStream clientStream = client.GetStream();
					byte[] head = ReadHead(clientStream);
					string headText = Encoding.ASCII.GetString(head);
					string[] requestLine = headText.Substring(0, headText.IndexOf("\r\n")).Split(' ');
					bool isConnect = requestLine[0].ToUpperInvariant() == "CONNECT";
					string host;
					int port;
					if (isConnect)
					{
						int colon = requestLine[1].LastIndexOf(':');
						host = requestLine[1].Substring(0, colon);
						port = int.Parse(requestLine[1].Substring(colon + 1));
					}
					else
					{
						Uri uri = new Uri(requestLine[1]);
						host = uri.Host;
						port = uri.Port;
					}

					using (TcpClient server = OpenTunnel(host, port))
					{
						NetworkStream serverStream = server.GetStream();
						if (isConnect)
						{
							byte[] established = Encoding.ASCII.GetBytes("HTTP/1.0 200 Connection established\r\n\r\n");
							clientStream.Write(established, 0, established.Length);
						}
						else
						{
							serverStream.Write(head, 0, head.Length);
						}
						Thread upstream = new Thread(delegate() { Copy(clientStream, serverStream); });
						upstream.IsBackground = true;
						upstream.Start();
						Copy(serverStream, clientStream);
						upstream.Join(1000);
					}
				}
				catch (Exception e)
				{
					myLastErrorMessage = e.Message;
				}
			}
		}

		/// <summary>
		/// Connects to the network proxy and has it open a connection to host:port.
		/// </summary>
		private TcpClient OpenTunnel(string host, int port)
		{
			NetworkProxyHandler proxy = myNetworkProxy.Clone();
			TcpClient server = new TcpClient(proxy.ProxyAddress, proxy.ProxyPort);
			if (!proxy.Init(host, (ushort)port))
			{
				server.Close();
				throw new IOException(proxy.LastErrorMessage);
			}
			NetworkStream stream = server.GetStream();
			BinaryReader reader = new BinaryReader(stream);
			while (proxy.HasSomethingToSend())
			{
				byte[] message = proxy.GetNextMessage();
				stream.Write(message, 0, message.Length);
				if (!proxy.ProcessReceived(reader.ReadBytes(proxy.GetProcessMessageLength())))
					break;
			}
			if (!proxy.Connected)
			{
				server.Close();
				throw new IOException(proxy.LastErrorMessage);
			}
			return server;
		}

		/// <summary>
		/// Reads up to and including the blank line that ends the request head.
		/// </summary>
		private static byte[] ReadHead(Stream stream)
		{
			MemoryStream head = new MemoryStream();
			int matched = 0;
			byte[] end = { 13, 10, 13, 10 };
			while (matched < end.Length)
			{
				int b = stream.ReadByte();
				if (b < 0)
					throw new IOException("Connection closed before the request head ended");
				head.WriteByte((byte)b);
				matched = (b == end[matched]) ? matched + 1 : (b == end[0] ? 1 : 0);
			}
			return head.ToArray();
		}

		private static void Copy(Stream from, Stream to)
		{
			byte[] buffer = new byte[8192];
			try
			{
				int read;
				while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
				{
					to.Write(buffer, 0, read);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				to.Close();
			}
		}
		#endregion // Relaying

		#region IDisposable Members
		public void Dispose()
		{
			myDisposed = true;
			if (myListener != null)
			{
				myListener.Stop();
				myListener = null;
			}
		}
		#endregion
	}
}
