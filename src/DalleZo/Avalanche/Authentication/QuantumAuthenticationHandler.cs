/*
 * Logs a user into a market data server over a length-prefixed binary protocol and can also
 * collect the feature enablements the server grants. Authenticate either uses a reader and writer
 * supplied by the caller, or opens its own TCP connection by walking the routes of a RouteMap,
 * optionally through a NetworkProxyHandler. It sends a hello message, receives a 16-byte salt,
 * answers with the salted MD5 hash built by GetCredentialsMessage, and reads a one-byte status. On
 * request it then parses an enablement list into a Hashtable that GetBoolEnablementFor and
 * GetIntEnablementFor read. DataSender frames every outgoing message with a 4-byte big-endian
 * length, and ReadMessageLength reads the same framing back, while AuthenticateAsync runs the
 * whole sequence on a worker thread and posts the boolean result to a callback.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Collections;
using System.Text;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;
using System.Diagnostics;
using DalleZo.Utility.NetworkProxies;

namespace DalleZo.Avalanche.Authentication
{
    /// <summary>
    /// Implements the Quantum version of Authentication.
    /// </summary>
    public class QuantumAuthenticationHandler: AuthenticationHandler
	{
		/// <summary>
		/// Numeric enablement codes the server may list; each matching code switches on one or more
		/// EnablementsCategories entries in the parse loop of Authenticate.
		/// </summary>
		private const int BASE_ENABLED = 779;
		private const int DDE_ENABLED = 782;
		private const int TS_ENABLED = 784;
		private const int FOOTPRINT_ENABLED = 809;
		private const int MPROFILE_ENABLED = 514;
		private const int WMGWSAG_ENABLED = 1286;
		private const int WMGWSEEN_ENABLED = 1289;
		private const int WMGWSEN_ENABLED = 1287;
		private const int WMGWSWCC_ENABLED = 1288;
		private const int DATA_EXPORT_ENABLED = 806;
		private const int TI_STUDIES_ENABLED = 805;

		/// <summary>
		/// Window-count codes: seeing either one raises ECMaxWindows to 2 or 4, and never lowers a
		/// higher value already stored.
		/// </summary>
		private const int MAX_2MAINWINDOWS = 807;
		private const int MAX_4MAINWINDOWS = 808;

		#region Authentication Related Variables
		private bool myBadCredentials = false;
		/// <summary>
		/// Progress counter exposed through AuthStage: 0 while connecting, 1 once streams exist,
		/// then incremented after each send and each read, so after a failure it holds the number
		/// of the last completed step.
		/// </summary>
		private int myAuthStage = 0;
		private AuthenticationResult myResult = AuthenticationResult.CommError;
		private RoutesTraverser myRoutes;
		private int myPort;
		private string myUsername;
		private string myPassword;
		private string mySessionID;
		private string myLastExceptionMessage = "";

		private BinaryReader myReader;
		private BinaryWriter myWriter;
		private TcpClient mySocket;
		/// <summary>
		/// Maps EnablementsCategories to a boxed bool, or a boxed int for ECMaxWindows; it is
		/// rebuilt on each enablement fetch, and categories never added read as false or 0.
		/// </summary>
		private Hashtable myEnablements = new Hashtable();
		private VoidFunctionBool myCallback = null;
		private System.Threading.Thread myThread;
		private NetworkProxyHandler myNetworkProxy;
		/// <summary>
		/// True when the caller supplied the reader and writer; then no route, socket or proxy is
		/// used and those streams are never closed here.
		/// </summary>
		private bool myOuterStream;
		private bool myFetchEnablements;
		private bool myForceLogin;
		#endregion

		/// <summary>
		/// Uses the caller's already-open streams; username, password, reader and writer must not
		/// be null, and sessionID is needed later by GetCredentialsMessage.
		/// </summary>
		public QuantumAuthenticationHandler(
			string username, string password, string sessionID,
			BinaryReader reader, BinaryWriter writer,
			NetworkProxyHandler networkProxy)
		{
			Param.NotNull(username, password, reader, writer);
			myUsername = username;
			myPassword = password;
			mySessionID = sessionID;
			myReader = reader;
			myWriter = writer;
			myNetworkProxy = networkProxy;
			myOuterStream = true;
		}

		/// <summary>
		/// Defers connecting to Authenticate, which resolves and tries the routes from routeMap,
		/// starting at address, on the given non-zero port.
		/// </summary>
		public QuantumAuthenticationHandler(
			string username, string password, string sessionID,
			string address, int port,
			RouteMap routeMap,
			NetworkProxyHandler networkProxy)
		{
			Param.NotNull(username, password, address);
			Param.Check(port != 0);
			myRoutes = new RoutesTraverser(routeMap, address);
			myUsername = username;
			myPassword = password;
			mySessionID = sessionID;
			myPort = port;
			myNetworkProxy = networkProxy;
			myOuterStream = false;
		}
		/// <summary>
		/// Always reads as empty; assigned values are discarded.
		/// </summary>
		public string AuthenticationAddress { get { return ""; } set {} }
		/// <summary>
		/// Performs the Quantum Authentication protocol.
		/// </summary>
		/// <param name="fetchEnablements">
		/// Indicates whether to fetch the user's Enablements data from the server. The 
		/// Enablements are available through the property <see cref="GetIntEnablementFor"/> and
		/// <see cref="GetBoolEnablementFor"/>.
		/// </param>
		/// <param name="forceLogin">
		/// If the user is already logged in and forceLogin is <c>false</c>, Authenticate() 
		/// will return <c>false</c>, 
		/// and the property <see cref="AuthenticationResult"/> will return 
		/// <see cref="Authentication.AuthenticationResult.CurrentlyLoggedIn"/>.
		/// </param>
		/// <returns>The result of the Authentication</returns>
		public bool Authenticate(bool fetchEnablements, bool forceLogin)
		{
			// Each pass tries one route; a resolution or connection failure marks it down and
			// continues with the next, and running out of routes returns false with ServerNotFound
			// or ServerPortClosed.
			while (true)
			{
				myResult = AuthenticationResult.CommError;
				myAuthStage = 0;
				myLastExceptionMessage = "Generic socket error";

				if (!myOuterStream)
				{
					Trace.WriteLine("Starting Authentication on " + myRoutes.Route + ":" + myPort);
				}
				else
				{
					Trace.WriteLine("Starting Authentication on Quantum stream");
				}

				// A supplied stream needs no connection, so the loop ends right after the result
				// and stage are reset.
				if (myOuterStream)
					break;

				// Open the socket, look up the address
				IPHostEntry hostEntry;

				// Resolving here first means a bad host name is reported as ServerNotFound, while
				// a refused connection later is reported as ServerPortClosed.
				try
				{
					// Convert the host name to an IP address
					hostEntry = Dns.Resolve(myRoutes.Route);

					// Logs every resolved address comma-separated on one line; the address list
					// itself is used for connecting only on the proxy path.
					Trace.Write("Address " + myRoutes.Route + " resolved to ");
					for(int i = 0; i<hostEntry.AddressList.Length; i++)
					{
						Trace.Write(hostEntry.AddressList[i].ToString());
						if (i != hostEntry.AddressList.Length - 1)
							Trace.Write(", ");
						else Trace.WriteLine("");
					}
				}
				catch(Exception e) 
				{
					Trace.WriteLine("Unable to resolve address " + myRoutes.Route + ": " + e.Message);
					myRoutes.SignalRouteDown();
					if (myRoutes.IsLastRoute) 
					{
						myResult = AuthenticationResult.ServerNotFound;
						return false;
					}
					myRoutes.MoveToNextRoute();
					continue;
				}

				try
				{
					// Without a proxy, TcpClient connects by host name and gets a 30-second
					// receive timeout; with a proxy, each resolved address is tried through it in
					// turn.
					if(myNetworkProxy == null)
					{
						// Create TCP client.
						mySocket = new TcpClient(myRoutes.Route, myPort);
						mySocket.ReceiveTimeout = 30 * 1000;
					}
					else
					{
						foreach (IPAddress address in hostEntry.AddressList)
						{
							try
							{
								// Opens a fresh proxy connection for each target address; failing
								// to reach the proxy itself returns ServerPortClosed at once,
								// without trying further addresses or routes.
								mySocket = new TcpClient(myNetworkProxy.ProxyAddress, (int)myNetworkProxy.ProxyPort);
								mySocket.ReceiveBufferSize = 30 * 1000;
							}
							catch (Exception e)
							{
								Trace.WriteLine("Unable to connect to the proxy: " + e.Message);
								myResult = AuthenticationResult.ServerPortClosed;
								return false;
							}

							myNetworkProxy.Init(address, (ushort)myPort);
							NetworkStream proxyStream = mySocket.GetStream();
							myReader = new BinaryReader(proxyStream);
							myWriter = new BinaryWriter(new BufferedStream(proxyStream));

							// Handshake with the proxy: send each pending message, read a reply of
							// the length the proxy handler expects, and stop early when it rejects
							// a reply.
							while (myNetworkProxy.HasSomethingToSend())
							{
								myWriter.Write(myNetworkProxy.GetNextMessage());
								myWriter.Flush();
								byte[] proxyReply = myReader.ReadBytes(myNetworkProxy.GetProcessMessageLength());
								if (!myNetworkProxy.ProcessReceived(proxyReply))
									break;
							}

							// On refusal the streams and socket are closed before the next address
							// is tried, so only a connected attempt stays open.
							if (!myNetworkProxy.Connected)
							{
								Trace.WriteLine("Proxy returned error: " + myNetworkProxy.LastErrorMessage);
								myWriter.Close();
								myReader.Close();
								mySocket.Close();
							}
							else
							{
								break;
							}
						}
						// Every address was refused: throwing sends control to the stage-0
						// handler, which moves on to the next route.
						if (!myNetworkProxy.Connected)
						{
							throw new Exception(myNetworkProxy.LastErrorMessage);
						}
					}
				}
				catch(Exception e)
				{
					Trace.WriteLine("Authentication failed at stage 0: " + e.Message);
					myRoutes.SignalRouteDown();
					if (myRoutes.IsLastRoute) 
					{
						myResult = AuthenticationResult.ServerPortClosed;
						return false;
					}
					myRoutes.MoveToNextRoute();
					continue;
				}

				break;
			} // while(true)

			// The proxy and outer-stream paths already have a reader and writer; only the direct
			// socket needs them built here, with writes buffered until Flush.
			if(!myOuterStream && myNetworkProxy == null)
			{
				NetworkStream softSocketStream = mySocket.GetStream();
				myReader = new BinaryReader(softSocketStream);
				myWriter = new BinaryWriter(new BufferedStream(softSocketStream));
			}

			myAuthStage++;
	
			// Start the Auth Protocol
			try
			{

				// Hello goes first; the framed reply must be a 16-byte salt, checked against the
				// announced length (a short read means the socket closed) and against the expected
				// size.
				myWriter.Write(GetHelloMessage());
				myWriter.Flush();
				myAuthStage++;
				int length;

				length = ReadMessageLength();
				myAuthStage++;
				byte[] message = myReader.ReadBytes(length);
				myAuthStage++;
				if (message.Length != length)
				{
					throw new ServerProblemException(
						"The server indicated a message of length " + length 
						+ " bytes, but the socket got closed after " 
						+ message.Length + " bytes.");
				}
				if (message.Length != 16)
				{
					throw new ServerProblemException(
						"Expected 128-bit salt, received msg of "
						+ "length " + length + " bytes.");
				}

				// Sends the salted hash of the password; the reply must be exactly one status
				// byte.
				myWriter.Write(GetCredentialsMessage(message, myUsername, myPassword, mySessionID, forceLogin));
				myWriter.Flush();

				myAuthStage++;
				length = ReadMessageLength();
				myAuthStage++;
				message = myReader.ReadBytes(length);
				myAuthStage++;
				if (message.Length != length)
				{
					throw new ServerProblemException(
						"The server indicated a message of length " + length 
						+ " bytes, but the socket got closed after " 
						+ message.Length + " bytes.");
				}
				if (message.Length != 1)
				{
					throw new ServerProblemException(
						"Expected auth status code, received msg of "
						+ "length " + length + " bytes.");
				}
	
				int authStatus;
				authStatus = message[0];

				// The status byte is cast straight to AuthenticationResult, so 0 means success and
				// any other value is kept as the failure reason.
				myResult = (AuthenticationResult) authStatus;

				// Any non-zero status closes the connection and returns false without fetching
				// enablements.
				if (authStatus != 0)
				{
					myBadCredentials = (authStatus == 2 || authStatus == 1); // CAN_NO_LOGIN, or BAD_CREDENTIALS
					CloseConnection();
					return false;
				}
	
				if (fetchEnablements)
				{
					// Enablement request: a framed pair of ints, 0 then 1, written little-endian
					// by BinaryWriter.
					DataSender sender = new DataSender();
					sender.Writer.Write((int) 0);
					sender.Writer.Write((int) 1);
					myWriter.Write(sender.GetContent());
					myWriter.Flush();
					myAuthStage++;

					int origLen, seqNo;
					System.IO.BinaryReader binReader;
					// Reads framed replies until one is not a keep-alive; each reply starts with a
					// 0xFF byte and a 4-byte sequence number.
					while (true)
					{
						length = ReadMessageLength();
						myAuthStage++;
				
						message = myReader.ReadBytes(length);
						myAuthStage++;
				
						if (message.Length != length)
						{
							throw new ServerProblemException(
								"The server indicated a message of length " + length 
								+ " bytes, but the socket got closed after " 
								+ message.Length + " bytes.");
						}
				
						System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(message);
						binReader = new System.IO.BinaryReader(memoryStream);
						byte header = (byte) binReader.ReadByte();
						if (header != 0xFF)
							throw new ServerProblemException("The header byte is wrong.");
						seqNo = binReader.ReadInt32();
						if (seqNo == 0xABCDEF) // this is a keep-alive message
						{
							// Skips the rest of the keep-alive (its length minus the 5 header
							// bytes already read) and undoes the two stage increments, so
							// AuthStage counts only the real reply.
							binReader.ReadBytes(length-5);
							myAuthStage-=2;
						}
						else
							break;
					}

					// The enablement reply must carry sequence number 0, followed by a count of
					// 4-byte codes.
					if (seqNo != 0)
						throw new ServerProblemException(
							"Expected sequence number 0, received " 
							+ seqNo + ".");

					origLen = binReader.ReadInt32();

					// The count must match the bytes left after the 9-byte header; for example, a
					// 17-byte message leaves 8 bytes, so origLen must be 2.
					if (origLen != (message.Length - binReader.BaseStream.Position) / 4)
						throw new ServerProblemException(
							"Expected " + (origLen*4) + " enablement info bytes, received " 
							+ (message.Length - binReader.BaseStream.Position) + ".");

					myEnablements = new Hashtable();

					// ECMaxWindows starts at 1, so the int casts below always find a value; for
					// codes 808 then 807 it becomes 4 and stays 4.
					myEnablements[EnablementsCategories.ECMaxWindows] = 1;
					myEnablements[EnablementsCategories.ECPlatts] = null; // we get something like this from the server, but it is worthless
					for (int i = 0; i < origLen; i++)
					{
						// Codes that match no constant are ignored, and repeated codes just
						// rewrite the same entries.
						int enablementNo = binReader.ReadInt32();
						if (enablementNo == BASE_ENABLED)
						{
							myEnablements[EnablementsCategories.ECBaseProduct] = true;
							myEnablements[EnablementsCategories.ECQuotesBoard] = true;
							myEnablements[EnablementsCategories.ECQuotesGrid] = true;
							myEnablements[EnablementsCategories.ECCharts] = true;
							myEnablements[EnablementsCategories.ECOptionBoard] = true;
							myEnablements[EnablementsCategories.ECOptionSource] = true;
							myEnablements[EnablementsCategories.ECDataTable] = true;
							myEnablements[EnablementsCategories.ECCashGrain] = true;
						}
						if (enablementNo == DDE_ENABLED)
						{
							myEnablements[EnablementsCategories.ECDDE] = true;
						}
						if (enablementNo == TS_ENABLED)
						{
							myEnablements[EnablementsCategories.ECTimeAndSales] = true;
						}
						if (enablementNo == FOOTPRINT_ENABLED)
						{
							myEnablements[EnablementsCategories.ECFootprint] = true;
						}
						if (enablementNo == MPROFILE_ENABLED)
						{
							myEnablements[EnablementsCategories.ECMarketProfile] = true;
						}
						if (enablementNo == WMGWSAG_ENABLED)
						{
							myEnablements[EnablementsCategories.ECWMapGWSAG] = true;
						}
						if (enablementNo == WMGWSEEN_ENABLED)
						{
							myEnablements[EnablementsCategories.ECWMapGWSEEN] = true;
						}
						if (enablementNo == WMGWSEN_ENABLED)
						{
							myEnablements[EnablementsCategories.ECWMapGWSEN] = true;
						}
						if (enablementNo == WMGWSWCC_ENABLED)
						{
							myEnablements[EnablementsCategories.ECWMapGWSWCC] = true;
						}
						if (enablementNo == DATA_EXPORT_ENABLED)
						{
							myEnablements[EnablementsCategories.ECDataExport] = true;
						}
						if (enablementNo == TI_STUDIES_ENABLED)
						{
							myEnablements[EnablementsCategories.ECTIStudies] = true;
						}

						if (enablementNo == MAX_2MAINWINDOWS && (int)myEnablements[EnablementsCategories.ECMaxWindows] < 2)
						{
							myEnablements[EnablementsCategories.ECMaxWindows] = 2;
						}
						if (enablementNo == MAX_4MAINWINDOWS && (int)myEnablements[EnablementsCategories.ECMaxWindows] < 4)
						{
							myEnablements[EnablementsCategories.ECMaxWindows] = 4;
						}
					}
				}
	
				// Success path: the connection is closed if it was opened here, and true is
				// returned.
				CloseConnection();
			} // try
			catch (Exception e)
			{
				// On failure the handler's own socket and streams are closed and cleared; protocol
				// problems become CommError with false, while any other exception, including end
				// of stream on ReadByte, is rethrown to the caller.
				myLastExceptionMessage = e.Message;
				if (!myOuterStream)
				{
					// Exception caught, so this is an unusual point to close these streams. 
					// Therefore, catching exceptions from here is not interesting.
					try
					{
						myReader.Close();
						myWriter.Close();
						mySocket.Close();
					}
					catch (Exception) {}
					myReader = null;
					myWriter = null;
					mySocket = null;
				}
				if (e is ServerProblemException)
				{
					Trace.WriteLine("ServerProblemException: " + ((ServerProblemException)e).Message);
					myResult = AuthenticationResult.CommError;
					return false;
				}
				else
				{
					throw;
				}
			}
			return true;
		}

		public string LastExceptionMessage
		{
			get {return myLastExceptionMessage;}
		}

		/// <summary>
		/// Gets the message indicating that Avalanche connects and specifies the application
		/// type to the market data server.
		/// </summary>
		public static byte [] GetHelloMessage()
		{
			// Builds the framed hello: int 3, the UTF-8 byte length of the application name, then
			// its bytes; with the 15-byte name the body is 23 bytes and the frame 27.
			DataSender sender = new DataSender();
			sender.Writer.Write((int) 3); // operation = SUBMIT_CREDENTIALS
			string appName = "Workstation " + "2.0";
			sender.Writer.Write(System.Text.Encoding.UTF8.GetBytes(appName).Length);
			sender.Writer.Write(System.Text.Encoding.UTF8.GetBytes(appName));
			byte[] helloMessage = sender.GetContent();
			return helloMessage;
		}

		public static byte[] GetCredentialsMessage(
			byte[] salt, string username, string plainPwd, string sessionID,
			bool forceLogin)
		{
			// The password's 16-byte MD5 digest, round-tripped through Base64, is appended to the
			// 16-byte salt, and that 32-byte buffer is hashed again, so only a salt-dependent
			// 16-byte value is sent.
			string encPassword = MD5Base64Encode(plainPwd);
			byte[] encPassBytes = Convert.FromBase64String(encPassword);
			byte[] saltAndPass = new byte[16 + encPassBytes.Length];
			salt.CopyTo(saltAndPass, 0);
			encPassBytes.CopyTo(saltAndPass, 16);

			MD5 md = new MD5CryptoServiceProvider();
			byte[] authResult = md.ComputeHash(saltAndPass);

			DataSender sender = new DataSender();
			// Body layout: force-login byte, session ID padded with spaces to 40 characters, int
			// username byte length, username bytes, then the 16-byte hash; sessionID must be
			// non-null for PadRight.
			sender.Writer.Write((byte) (forceLogin? 1: 0));
			sender.Writer.Write(System.Text.Encoding.UTF8.GetBytes(sessionID.PadRight(40, ' ')));
			sender.Writer.Write((int) System.Text.Encoding.UTF8.GetBytes(username).Length);
			sender.Writer.Write(System.Text.Encoding.UTF8.GetBytes(username));
			sender.Writer.Write(authResult);

			return sender.GetContent();
		}

		public static string MD5Base64Encode(string pass)
		{
			MD5 md5 = new MD5CryptoServiceProvider();
			// ASCII encoding turns any non-ASCII character into '?', so such passwords hash as if
			// those characters were question marks.
			byte [] res = md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(pass));

			return Convert.ToBase64String(res);
		}

		/// <summary>
		/// Close the connection, if we opened it (not our right to close the inner stream).
		/// Called after successfully finishing except enablements fetching.
		/// </summary>
		private void CloseConnection()
		{
			// The fields are nulled after closing so the handler keeps no references to closed
			// streams.
			if (!myOuterStream)
			{
				// The authenticate() has finished successfully. Therefore, the closing of the
				// stream should succeed. If not, return the success of the operation.
				// No visible error handling. In the worst case the connection will be not
				// closed, because of a protocol error.
				try
				{
					myReader.Close();
					myWriter.Close();
					mySocket.Close();
				}
				catch (Exception) {}
				myReader = null;
				myWriter = null;
				mySocket = null;
			}
		}

		#region Async operation support functions
		/// <summary>
		/// The options are stored in fields because ThreadStart takes no arguments; AsyncOp reads
		/// them on the new thread, so a second call before the first finishes overwrites them.
		/// </summary>
		public void AuthenticateAsync(VoidFunctionBool callBack, bool fetchEnablements, bool forceLogin, bool systemCleanupOnError)
		{
			Param.NotNull(callBack);
			myCallback = callBack;
			myFetchEnablements = fetchEnablements;
			myForceLogin = forceLogin;
			myThread = new System.Threading.Thread(new System.Threading.ThreadStart(AsyncOp));
			myThread.Start();
		}

		public void AbortAsync()
		{
			// Does nothing once the worker has finished or was never started.
			if (myThread != null && myThread.IsAlive) 
			{
				myThread.Abort();
				myThread = null;
			}
		}
		#endregion

		public AuthenticationResult AuthenticationResult
		{
			get {return myResult;}
		}

		public bool BadCredentials
		{
			get {return myBadCredentials;}
		}

		public bool GetBoolEnablementFor(EnablementsCategories ec)
		{
			// The cast requires a stored boxed bool; ECMaxWindows holds an int and must be read
			// through GetIntEnablementFor.
			if (!myEnablements.Contains(ec))
				return false;
			return (bool)myEnablements[ec];
		}

		public int GetIntEnablementFor(EnablementsCategories ec)
		{
			if (!myEnablements.Contains(ec))
				return 0;
			// ECMaxWindows is at least 1 after any enablement fetch, and 0 if no fetch was made.
			return (int)myEnablements[ec];
		}

		/// <summary>
		/// Gets the Platts Categories available to the user. Not provided by this handler.
		/// </summary>
		/// <returns>Always <c>null</c>.</returns>
		public PlattsCat[] GetPlattsCategories()
		{
			return null;
		}

		/// <summary>
		/// Gets the enabled data product codes. Not provided by this handler.
		/// </summary>
		/// <returns>Always <c>null</c>.</returns>
		public string [] GetEnabledCodes()
		{
			return null;
		}

		/// <summary>
		/// Gets the stage of the Quantum authentication protocol.
		/// </summary>
		public int AuthStage { get { return myAuthStage; } }

		#region Communication-related functions
		/// <summary>
		/// Determines the length of the message by reading the first 4 bytes.
		/// </summary>
		/// <returns>The server message length.</returns>
		/// <exception cref="ServerProblemException"/>
		private int ReadMessageLength()
		{
			// Reads a 4-byte big-endian length, unlike the little-endian ints inside message
			// bodies: bytes 00 00 01 00 give 256.
			byte b1 = myReader.ReadByte();
			byte b2 = myReader.ReadByte();
			byte b3 = myReader.ReadByte();
			byte b4 = myReader.ReadByte();
			int res = b1 << 24 | b2 << 16 | b3 << 8 | b4;
			// Lengths below 1 or above 5*1024*1024 (5,242,880) bytes are rejected before any
			// buffer is read; a set top byte bit makes res negative, so that case fails too.
			if (res < 1 || res > 5*1024*1024)
			{
				throw new ServerProblemException(
					"The server tried to send a message " + res 
					+ " bytes long. Only messages between 1 byte and 1M are allowed.");
			}
			return res;
		}
		#endregion

		/// <summary>
		/// The private method which runs in a thread whenever the caller starts 
		/// an operation calling AuthenticateAsync().
		/// </summary>
		private void AsyncOp()
		{
			bool opResult;
			// Catching exceptions from the thread.Start() seems to be useless.
			try 
			{
				// Any exception from Authenticate becomes false, so a run that completes posts the
				// callback exactly once.
				opResult = Authenticate(myFetchEnablements, myForceLogin);
			} 
			catch 
			{
				opResult = false;
			}
			// The result reaches the callback through MessageQueuePoster instead of a direct call
			// on the worker thread.
			MessageQueuePoster.Post(myCallback, opResult);
		}
	}

	#region Helper classes for Quantum
	/// <summary>
	/// Formats bytes as a hex dump, 16 per row, followed by their printable characters.
	/// </summary>
	class BytesToString
	{
		/// <summary>
		/// A full row is 16 hex pairs, each followed by one space (two after every fourth), for 52
		/// characters; it is padded to column 53, then gets 16 characters and a newline, 70 in all.
		/// </summary>
		public static string Format(byte [] bytes)
		{
			StringBuilder sb = new StringBuilder();
			for(int i=0; i<bytes.Length; i+=16)
			{
				StringBuilder sb1 = new StringBuilder(16);
				for(int j=0; j<16; j++)
				{
					if(i+j >= bytes.Length)
						break;

					byte b = bytes[i+j];
					sb.Append(((int) b).ToString("x2"));

					if(j%4 == 3)
						sb.Append("  ");
					else
						sb.Append(' ');

					// Bytes from 0x20 up to 127 print as themselves; all others print as a dot.
					if(0x20 <= b && b < 128)
						sb1.Append((char) b);
					else
						sb1.Append('.');
				}
				// Padding uses the whole builder's length mod 70, which is the column within the
				// current row because every earlier row is exactly 70 characters long.
				while(sb.Length % 70 != 53)
					sb.Append(' ');
				sb.Append(sb1.ToString());
				sb.Append('\n');
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// Class to help out with write the data to the stream to help calculate the length
	/// and such. It also provides all the methods for writing the different types. For
	/// more infromation on the types and methods see the documentation for BinaryReader
	/// and BinaryWriter.
	/// </summary>
	class DataSender
	{
		private MemoryStream myStream;
		private BinaryWriter myWriter;

		/// <summary>
		/// Starts an empty body with 100 bytes of initial capacity; callers write through Writer
		/// and then call GetContent once.
		/// </summary>
		public DataSender()
		{
			myStream = new MemoryStream(100);
			myWriter = new BinaryWriter(myStream);
		}

		public byte[] GetContent()
		{
			// Closing the writer flushes it, and MemoryStream.ToArray still works after the close,
			// but the sender cannot be written to again.
			myWriter.Close();

			byte[] content = myStream.ToArray();
			int length = content.Length;

			// Prepends the body length as 4 big-endian bytes to match ReadMessageLength: a 23-byte
			// body gets 00 00 00 17.
			byte[] output = new byte[4 + length];
			output[0] = (byte)((length >> 24) & 0xFF);
			output[1] = (byte)((length >> 16) & 0xFF);
			output[2] = (byte)((length >>  8) & 0xFF);
			output[3] = (byte)((length)       & 0xFF);

			Array.Copy(content, 0, output, 4, length);
			return output;
		}

		/// <summary>
		/// Writes go into the in-memory body, with ints in little-endian order as BinaryWriter
		/// writes them.
		/// </summary>
		public BinaryWriter Writer
		{
			get { return myWriter; }
		}

	} // class DataSender
	#endregion
}
