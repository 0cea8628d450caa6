/*
 * Loads proxy and enterprise-server settings from an XML file in a fixed subfolder of the
 * machine-wide application-data folder and exposes them through read-only properties. The
 * constructor only stores the file name. Nothing is filled in until ReadParameters runs; before
 * that the properties hold their defaults: HTTP proxy on, SOCKS off, null URI and SOCKS
 * parameters, and a fresh EnterpriseServerParameters. ReadParameters walks the children of a
 * ProxyConfig root and routes SocksProxy, HTTPProxy and EnterpriseServer elements into the private
 * fields. ReadIntAttribute supplies the defaults for the numeric failover settings.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Globalization;

namespace DalleZo.Utility.NetworkProxies {
	/// <summary>
	/// This class is responsible for reading Proxy setting files.
	/// </summary>
	public class ProxyParametersConfigReader {
		private string myFileName;
		private Socks5ProxyParameters mySocks5Parameters;
		private bool myUseSocksProxy;
		private bool myUseHTTPOverSocksProxy;
		private string myWebProxyUri;
		/// <summary>
		/// The HTTP proxy defaults to on; only an explicit enabled="no" on an HTTPProxy element
		/// turns it off.
		/// </summary>
		private bool myUseHTTPProxy = true;
		private EnterpriseServerParameters myESParameters = new EnterpriseServerParameters();

		/// <summary>
		/// The file name is resolved relative to the velleMex folder under the shared
		/// application-data folder.
		/// </summary>
		public ProxyParametersConfigReader(string fileName) {
			myFileName = fileName;
		}

		/// <summary>
		/// Read the parameters from file.
		/// </summary>
		/// <returns>True, if the parameter file were found and read succesfully</returns>
		public bool ReadParameters() {
			// parsFile stays null when the folder is missing, so a missing folder and a missing
			// file both return false before any parsing.
			FileInfo parsFile = null;
			DirectoryInfo folder = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\eSignal");
			if (folder.Exists) {
				parsFile = new FileInfo(folder.FullName + @"/" + myFileName);
			} 
			if (parsFile == null || !parsFile.Exists)
				return false; // nothing to read 
			try {
				XmlDocument doc = new XmlDocument();
				// Clearing the resolver keeps Load from fetching any external DTDs or entities the
				// file references.
				doc.XmlResolver = null;
				doc.Load(parsFile.FullName);
				// The root element is read, after any leading XML declaration.
				XmlNode chiefNode = doc.DocumentElement;
				// A root with any other name is not treated as an error: the method returns true
				// with nothing read.
				if (chiefNode.Name.Equals("ProxyConfig")) {
					foreach (XmlNode node in chiefNode.ChildNodes) {
						if (node.Name == "SocksProxy") {
							// A SocksProxy element without an address attribute throws here, and
							// the outer catch turns that into a false result.
							string addr = node.Attributes.GetNamedItem("address").Value;
							UInt16 port;
							// A missing, non-numeric or out-of-range port (e.g. "70000", beyond
							// UInt16) lands in the catch and falls back to 80.
							try {
								port = UInt16.Parse(node.Attributes.GetNamedItem("port").Value);
							} catch {
								port = 80;
							}
							string user = null;
							string pass = null;
							if (node.Attributes.GetNamedItem("username") != null)
								user = node.Attributes.GetNamedItem("username").Value;
							if (node.Attributes.GetNamedItem("password") != null)
								pass = node.Attributes.GetNamedItem("password").Value;
							mySocks5Parameters = new Socks5ProxyParameters(addr, port, user, pass);
							
							// Unlike HTTPProxy, a SocksProxy element with no enabled attribute
							// switches SOCKS on. When the attribute is present, only "yes" in any
							// case does, so "Yes" gives true and "true" gives false.
							string enabled = null;
							if (node.Attributes.GetNamedItem("enabled") != null) {
								enabled = node.Attributes.GetNamedItem("enabled").Value;
							} else {
								myUseSocksProxy = true;
							}
							if (enabled != null && 
								enabled.ToUpper(CultureInfo.InvariantCulture) == "YES") {
								myUseSocksProxy = true;
							}
						} else if (node.Name == "HTTPProxy") {
							string enabled = null;
							if (node.Attributes.GetNamedItem("enabled") != null) {
								enabled = node.Attributes.GetNamedItem("enabled").Value;
							}
							if (enabled != null &&
								enabled.ToUpper(CultureInfo.InvariantCulture) == "NO") {
								myUseHTTPProxy = false;
							}
							if (node.Attributes.GetNamedItem("address") != null) {
								string addr2 = node.Attributes.GetNamedItem("address").Value;
								UInt16 port2;
								try {
									port2 = UInt16.Parse(node.Attributes.GetNamedItem("port").Value);
								} catch {
									port2 = 80;
								}
								// The literal address "socks" marks HTTP over the SOCKS tunnel;
								// the placeholder stays in myWebProxyUri until WebProxyUri
								// replaces it.
								if (addr2 == "socks")
									myUseHTTPOverSocksProxy = true;
								myWebProxyUri = @"http://" + addr2 + (port2 != 80 ? ":" + port2.ToString() : "");
							}
						} else if (node.Name == "EnterpriseServer") {
							string enabled = null;
							if (node.Attributes.GetNamedItem("enabled") != null) {
								enabled = node.Attributes.GetNamedItem("enabled").Value;
							}
							// The enterprise-server flags are only ever set to true in this
							// method, so a later element or value does not turn one back off.
							if (enabled != null &&
								enabled.ToUpper(CultureInfo.InvariantCulture) == "YES") {
								myESParameters.UseEnterpriseServer = true;
							}
							string addr = null;
							if (node.Attributes.GetNamedItem("address") != null) {
								addr = node.Attributes.GetNamedItem("address").Value;
							}
							// A blank or whitespace-only address keeps whatever address
							// EnterpriseServerParameters already held.
							if (addr != null && addr.Trim().Length > 0)
								myESParameters.EnterpriseServerAddress = addr;
							string useforauth = null;
							if (node.Attributes.GetNamedItem("useforauth") != null) {
								useforauth = node.Attributes.GetNamedItem("useforauth").Value;
							}
							if (useforauth != null &&
								useforauth.ToUpper(CultureInfo.InvariantCulture) == "YES") {
								myESParameters.UseForAuthentication = true;
							}
							string usebroadcast = null;
							if (node.Attributes.GetNamedItem("usebroadcast") != null) {
								usebroadcast = node.Attributes.GetNamedItem("usebroadcast").Value;
							}
							if (usebroadcast != null &&
								usebroadcast.ToUpper(CultureInfo.InvariantCulture) == "YES") {
								myESParameters.UseBroadcast = true;
							}
							if (node.ChildNodes.Count > 0) {
								// Failover line
								XmlNode fonode = node.FirstChild;
								if (fonode.Name == "Failover") {
									string foenabled = null;
									if (fonode.Attributes.GetNamedItem("enabled") != null) {
										foenabled = fonode.Attributes.GetNamedItem("enabled").Value;
									}
									if (foenabled != null &&
										foenabled.ToUpper(CultureInfo.InvariantCulture) == "YES") {
										myESParameters.UseFailover = true;
									}
									// The numeric failover settings are read only when failover is
									// enabled; otherwise they keep the values
									// EnterpriseServerParameters already has.
									if (myESParameters.UseFailover) {
										myESParameters.FailoverType = ReadIntAttribute(fonode, "type", 0);
										myESParameters.BCGapErrors = ReadIntAttribute(fonode, "gaperrors", -1);
										myESParameters.BCGapSeconds = ReadIntAttribute(fonode, "gapseconds", -1);
										myESParameters.BCErrors = ReadIntAttribute(fonode, "bcasterrors", -1);
										myESParameters.BCSeconds = ReadIntAttribute(fonode, "bcastseconds", -1);
										myESParameters.BCTimeout = ReadIntAttribute(fonode, "bcasttimeout", -1);
										myESParameters.TCPTimeout = ReadIntAttribute(fonode, "tcptimeout", -1);
										myESParameters.TCPRetries = ReadIntAttribute(fonode, "tcpretries", -1);
									}
								}
							}
						}
					}
				}
				return true;
			} catch (Exception) {
				return false;
			}
		}
		/// <summary>
		/// The Socks5 proxy parameters.
		/// </summary>
		public Socks5ProxyParameters Socks5Parameters {
			get { return mySocks5Parameters; }
		}
		/// <summary>
		/// Choose if Socks Proxy should be used
		/// </summary>
		public bool UseSocksProxy {
			get { return myUseSocksProxy; }
		}
		/// <summary>
		/// Proxy information for the WebProxy class.
		/// 
		/// "socks" will be replaced with "127.0.0.1";
		/// </summary>
		public string WebProxyUri {
			get { 
				// Stays null until an HTTPProxy element with an address has been read.
				if (myWebProxyUri != null) return myWebProxyUri.Replace("socks", "127.0.0.1"); 
				return null;
			}
		}
		/// <summary>
		/// Choose if HTTP Proxy should be used
		/// </summary>
		public bool UseHTTPProxy {
			get { return myUseHTTPProxy;}
		}
		/// <summary>
		/// If true, the proxy configuration contain the term "socks" as address, so use 127.0.0.1 as address
		/// </summary>
		public bool UseHTTPOverSocksProxy {
			get { return myUseHTTPOverSocksProxy; }
		}
		/// <summary>
		/// Parameters for the External Enterprise Server
		/// </summary>
		public EnterpriseServerParameters EnterpriseServerParameters {
			get { return myESParameters; }
		}

		/// <summary>
		/// Returns defaultval when the attribute is absent or Int32.Parse rejects it. For example,
		/// gaperrors="abc" or "3.5" gives -1, and "12" gives 12.
		/// </summary>
		private int ReadIntAttribute(XmlNode node, string name, int defaultval) {
			int res = defaultval;
			string str = null;
			if (node.Attributes.GetNamedItem(name) != null) {
				str = node.Attributes.GetNamedItem(name).Value;
			}
			if (str != null) {
				try {
					res = Int32.Parse(str);
				} catch (Exception) {
					res = defaultval;
				}
			}
			return res;
		}
	}
}
