using System;

namespace DalleZo.Utility.NetworkProxies {
	/// <summary>
	/// Address, port and optional credentials of a SOCKS5 proxy, as read from the proxy setting
	/// file. Without both user name and password the proxy is used without authentication.
	/// </summary>
	[Serializable]
	public class Socks5ProxyParameters {
		private string myProxyAddress;
		private UInt16 myProxyPort;
		private string myProxyUsername;
		private string myProxyPassword;

		public Socks5ProxyParameters(string address, UInt16 port, string username, string password) {
			Param.NotNull(address);
			myProxyAddress = address;
			myProxyPort = port;
			myProxyUsername = username;
			myProxyPassword = password;
		}

		public string ProxyAddress {
			get { return myProxyAddress; }
		}

		public UInt16 ProxyPort {
			get { return myProxyPort; }
		}

		public string ProxyUsername {
			get { return myProxyUsername; }
		}

		public string ProxyPassword {
			get { return myProxyPassword; }
		}
	}
}
