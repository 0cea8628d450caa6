using System;

namespace DalleZo.Utility.NetworkProxies {
	/// <summary>
	/// Settings of the enterprise server from the proxy setting file: whether it is used, its
	/// address, whether it authenticates and broadcasts, and the failover limits. A limit of -1
	/// means "not set".
	/// </summary>
	[Serializable]
	public class EnterpriseServerParameters {
		private bool myUseEnterpriseServer;
		private string myEnterpriseServerAddress = "localhost";
		private bool myUseForAuthentication;
		private bool myUseBroadcast;
		private bool myUseFailover;
		private int myFailoverType;
		private int myBCGapErrors = -1;
		private int myBCGapSeconds = -1;
		private int myBCErrors = -1;
		private int myBCSeconds = -1;
		private int myBCTimeout = -1;
		private int myTCPTimeout = -1;
		private int myTCPRetries = -1;

		public bool UseEnterpriseServer {
			get { return myUseEnterpriseServer; }
			set { myUseEnterpriseServer = value; }
		}

		/// <summary>
		/// The host of the enterprise server; "localhost" until the setting file names one.
		/// </summary>
		public string EnterpriseServerAddress {
			get { return myEnterpriseServerAddress; }
			set { Param.NotEmpty(value); myEnterpriseServerAddress = value; }
		}

		public bool UseForAuthentication {
			get { return myUseForAuthentication; }
			set { myUseForAuthentication = value; }
		}

		public bool UseBroadcast {
			get { return myUseBroadcast; }
			set { myUseBroadcast = value; }
		}

		public bool UseFailover {
			get { return myUseFailover; }
			set { myUseFailover = value; }
		}

		public int FailoverType {
			get { return myFailoverType; }
			set { myFailoverType = value; }
		}

		public int BCGapErrors {
			get { return myBCGapErrors; }
			set { myBCGapErrors = value; }
		}

		public int BCGapSeconds {
			get { return myBCGapSeconds; }
			set { myBCGapSeconds = value; }
		}

		public int BCErrors {
			get { return myBCErrors; }
			set { myBCErrors = value; }
		}

		public int BCSeconds {
			get { return myBCSeconds; }
			set { myBCSeconds = value; }
		}

		public int BCTimeout {
			get { return myBCTimeout; }
			set { myBCTimeout = value; }
		}

		public int TCPTimeout {
			get { return myTCPTimeout; }
			set { myTCPTimeout = value; }
		}

		public int TCPRetries {
			get { return myTCPRetries; }
			set { myTCPRetries = value; }
		}
	}
}
