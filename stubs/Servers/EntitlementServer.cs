// Part of the stand-in servers (stubs/Servers): stands in for the entitlement (sign-in and
// subscription) server that EnablementsHandler reaches through the XML-RPC authentication
// handler and ESignalEntitlementsProxy. It signs the accounts of MarketData.txt in and
// answers that nothing is paid for: no product codes. Only a test's own call of SetPaidCodes
// changes that; no setting, argument or file does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandInServers
{
	/// <summary>
	/// GetSalt() answers { status, salt }; GetServiceBits(user, hash, salt), where hash is
	/// MD5Base64(salt + MD5Base64(password)) and salt one this server gave out, answers
	/// { status, codes, platts }. Status 0 is signed in, 1 a user name and password that do not
	/// match; codes are the subscription's product codes, platts pairs of code and description.
	/// </summary>
	public class EntitlementServer
	{
		private const int SUCCESSFUL = 0;
		private const int USERNAME_PASSWORD_MISMATCH = 1;

		private readonly MarketData myData;
		private readonly HashSet<string> mySalts = new HashSet<string>();
		private readonly Dictionary<string, string[]> myPaidCodes = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
		private readonly Random myRandom = new Random();

		public EntitlementServer(MarketData data)
		{
			myData = data;
		}

		public Dictionary<string, Func<object[], object>> Methods
		{
			get
			{
				Dictionary<string, Func<object[], object>> methods = new Dictionary<string, Func<object[], object>>();
				methods["GetSalt"] = GetSalt;
				methods["GetServiceBits"] = GetServiceBits;
				return methods;
			}
		}

		/// <summary>
		/// For tests only: the product codes the user's subscription holds from now on.
		/// </summary>
		public void SetPaidCodes(string user, params string[] codes)
		{
			lock (myPaidCodes)
				myPaidCodes[user] = codes;
		}

		private object GetSalt(object[] p)
		{
			byte[] bytes = new byte[12];
			lock (mySalts)
			{
				myRandom.NextBytes(bytes);
				string salt = Convert.ToBase64String(bytes);
				mySalts.Add(salt);
				return new object[] { SUCCESSFUL, salt };
			}
		}

		private object GetServiceBits(object[] p)
		{
			string user = (string)p[0];
			string hash = (string)p[1];
			string salt = (string)p[2];
			bool issued;
			lock (mySalts)
				issued = mySalts.Remove(salt);
			if (!issued || myData.SignIn(user, hash, password => MarketData.MD5Base64(salt + MarketData.MD5Base64(password))) == null)
				return new object[] { USERNAME_PASSWORD_MISMATCH, new object[0], new object[0] };

			string[] codes;
			lock (myPaidCodes)
				codes = myPaidCodes.TryGetValue(user, out codes) ? codes : new string[0];
			return new object[] { SUCCESSFUL, codes, new object[0] };
		}
	}
}
