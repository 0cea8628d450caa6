using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Threading;

using DalleZo.Utility;
using DalleZo.Utility.XMLRPC.Services;

namespace DalleZo.Avalanche.Authentication
{
	/// <summary>
	/// Signs the user in against the entitlement server over XML-RPC, through
	/// ESignalEntitlementsProxy, in two calls:
	/// <para>GetSalt() answers { status, salt }.</para>
	/// <para>GetServiceBits(username, hash, salt), where hash is
	/// MD5Base64Encode(salt + MD5Base64Encode(password)), answers { status, codes, platts }.</para>
	/// status is an AuthenticationResult value, codes lists the product codes of the
	/// subscription and platts the Platts categories as { code, description } pairs. A code that
	/// is the name of an EnablementsCategories member without its "EC" (for example
	/// "BASEPRODUCT" or "WMAPGWSAG") enables that category; "MAXWINDOWS=4" sets the number of
	/// main windows. A subscription without codes enables nothing.
	/// </summary>
	public class VelleMexXMLRPCAuthenticationHandler : AuthenticationHandler
	{
		/// <param name="address">The server as host, host:port or a full URL.</param>
		public VelleMexXMLRPCAuthenticationHandler(string username, string password, string address)
		{
			Param.NotNull(username, password, address);
			myUsername = username;
			myPassword = password;
			myUrl = address.IndexOf("://") >= 0 ? address : "http://" + address;
		}

		/// <summary>
		/// Runs the two calls and keeps what the server granted. False when the server refused
		/// the user or could not be reached; AuthenticationResult tells which.
		/// </summary>
		public bool Authenticate(bool fetchEnablements, bool forceLogin)
		{
			myResult = AuthenticationResult.CommError;
			myBadCredentials = false;
			myEnablements = new Hashtable();
			myCodes = null;
			myPlatts = null;
			myAuthStage = 0;
			myLastExceptionMessage = "";

			try
			{
				ESignalEntitlementsProxy proxy = new ESignalEntitlementsProxy();
				proxy.Url = myUrl;
				Trace.WriteLine("Starting Authentication on " + myUrl);

				myAuthStage++;
				object[] saltReply = proxy.GetSalt();
				myAuthStage++;
				if (!ReadStatus(saltReply))
					return false;
				string salt = (string)saltReply[1];

				string hash = QuantumAuthenticationHandler.MD5Base64Encode(
					salt + QuantumAuthenticationHandler.MD5Base64Encode(myPassword));
				object[] bitsReply = proxy.GetServiceBits(myUsername, hash, salt);
				myAuthStage++;
				if (!ReadStatus(bitsReply))
					return false;

				if (fetchEnablements)
				{
					ReadEnablements((object[])bitsReply[1], (object[])bitsReply[2]);
				}
				return true;
			}
			catch (WebException e)
			{
				myLastExceptionMessage = e.Message;
				Trace.WriteLine("Authentication failed at stage " + myAuthStage + ": " + e.Message);
				switch (e.Status)
				{
					case WebExceptionStatus.NameResolutionFailure:
						myResult = AuthenticationResult.ServerNotFound;
						break;
					case WebExceptionStatus.ConnectFailure:
						myResult = AuthenticationResult.ServerPortClosed;
						break;
					case WebExceptionStatus.ProxyNameResolutionFailure:
						myResult = AuthenticationResult.ProxyError;
						break;
					case WebExceptionStatus.ProtocolError:
						myResult = AuthenticationResult.ServerNotAvailable;
						break;
					default:
						myResult = AuthenticationResult.CommError;
						break;
				}
				return false;
			}
			catch (Exception e)
			{
				// A fault or a reply of another shape than the protocol's.
				myLastExceptionMessage = e.Message;
				Trace.WriteLine("Authentication failed at stage " + myAuthStage + ": " + e.Message);
				myResult = AuthenticationResult.CommError;
				return false;
			}
		}

		/// <summary>
		/// Takes the status of a reply; false when it is not SUCCESSFUL.
		/// </summary>
		private bool ReadStatus(object[] reply)
		{
			myResult = (AuthenticationResult)Convert.ToInt32(reply[0], CultureInfo.InvariantCulture);
			myBadCredentials =
				myResult == AuthenticationResult.USERNAME_PASSWORD_MISMATCH ||
				myResult == AuthenticationResult.NOT_AUTHORIZED ||
				myResult == AuthenticationResult.BadUsername ||
				myResult == AuthenticationResult.BadUsernameOrPassword;
			return myResult == AuthenticationResult.SUCCESSFUL;
		}

		private void ReadEnablements(object[] codes, object[] platts)
		{
			myEnablements[EnablementsCategories.ECMaxWindows] = 1;

			ArrayList allCodes = new ArrayList();
			foreach (object rawCode in codes)
			{
				string code = ((string)rawCode).Trim().ToUpper(CultureInfo.InvariantCulture);
				allCodes.Add(code);

				string name = code;
				string value = null;
				int eq = code.IndexOf('=');
				if (eq >= 0)
				{
					name = code.Substring(0, eq);
					value = code.Substring(eq + 1);
				}

				EnablementsCategories ec;
				if (!TryGetCategory(name, out ec))
					continue;
				if (value == null)
					myEnablements[ec] = true;
				else
					myEnablements[ec] = int.Parse(value, CultureInfo.InvariantCulture);
			}
			myCodes = (string[])allCodes.ToArray(typeof(string));

			ArrayList cats = new ArrayList();
			foreach (object rawPair in platts)
			{
				object[] pair = (object[])rawPair;
				cats.Add(new PlattsCat((string)pair[0], (string)pair[1]));
			}
			myPlatts = (PlattsCat[])cats.ToArray(typeof(PlattsCat));
		}

		private static bool TryGetCategory(string name, out EnablementsCategories ec)
		{
			foreach (EnablementsCategories c in Enum.GetValues(typeof(EnablementsCategories)))
			{
				if (string.Compare(c.ToString(), "EC" + name, true, CultureInfo.InvariantCulture) == 0)
				{
					ec = c;
					return true;
				}
			}
			ec = EnablementsCategories.ECBaseProduct;
			return false;
		}

		#region AuthenticationHandler
		public void AuthenticateAsync(VoidFunctionBool callBack, bool fetchEnablements, bool forceLogin, bool systemCleanupOnError)
		{
			Param.NotNull(callBack);
			myCallback = callBack;
			myFetchEnablements = fetchEnablements;
			myForceLogin = forceLogin;
			myThread = new Thread(new ThreadStart(AsyncOp));
			myThread.IsBackground = true;
			myThread.Start();
		}

		public void AbortAsync()
		{
			if (myThread != null && myThread.IsAlive)
			{
				myThread.Abort();
			}
			myThread = null;
		}

		public AuthenticationResult AuthenticationResult
		{
			get { return myResult; }
		}

		public bool BadCredentials
		{
			get { return myBadCredentials; }
		}

		public string LastExceptionMessage
		{
			get { return myLastExceptionMessage; }
		}

		public int AuthStage
		{
			get { return myAuthStage; }
		}

		public bool GetBoolEnablementFor(EnablementsCategories ec)
		{
			object value = myEnablements[ec];
			return value is bool && (bool)value;
		}

		public int GetIntEnablementFor(EnablementsCategories ec)
		{
			object value = myEnablements[ec];
			return value is int ? (int)value : 0;
		}

		public PlattsCat[] GetPlattsCategories()
		{
			return myPlatts;
		}

		public string[] GetEnabledCodes()
		{
			return myCodes;
		}
		#endregion

		private void AsyncOp()
		{
			bool opResult;
			try
			{
				opResult = Authenticate(myFetchEnablements, myForceLogin);
			}
			catch
			{
				opResult = false;
			}
			MessageQueuePoster.Post(myCallback, opResult);
		}

		private string myUsername;
		private string myPassword;
		private string myUrl;
		private AuthenticationResult myResult = AuthenticationResult.CommError;
		private bool myBadCredentials = false;
		private string myLastExceptionMessage = "";
		private int myAuthStage = 0;
		private Hashtable myEnablements = new Hashtable();
		private string[] myCodes;
		private PlattsCat[] myPlatts;

		private VoidFunctionBool myCallback;
		private bool myFetchEnablements;
		private bool myForceLogin;
		private Thread myThread;
	}
}
