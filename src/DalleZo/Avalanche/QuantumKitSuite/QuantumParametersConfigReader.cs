/*
 * Loads named service settings from an XML file and serves them by name. ReadParameters must run
 * first: it looks in the user's application-data folder, falls back to the executable's folder,
 * and fills the table that GetParameters reads.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Summary description for QuantumParametersConfigReader.
	/// </summary>
	internal class QuantumParametersConfigReader
	{
		private string myFileName;
		private Hashtable myTable = new Hashtable();

		public QuantumParametersConfigReader(string fileName)
		{
			myFileName = fileName;
		}

		public bool ReadParameters()
		{
			// First, try from this directory
			FileInfo fi = null;

			DirectoryInfo direct = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\DalleZo Workstation Data");
			if (direct.Exists)
				fi = new FileInfo(direct.FullName + "/" + myFileName);
				
			// Reached when the data folder or the file inside it is missing.
			if (fi == null || !fi.Exists)
			{
				// Second, try from exec's directory
				FileInfo app = new FileInfo(System.Windows.Forms.Application.ExecutablePath);
				fi = new FileInfo(app.DirectoryName + "/" + myFileName);
			}

			if (!fi.Exists)
				return false;

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(fi.FullName);

				XmlNode directory = doc.DocumentElement;
				// Any other root element leaves the table empty, yet the read still returns true.
				if (directory.Name.Equals("Directory"))
				{
					foreach (XmlNode enablement_node in directory.ChildNodes)
					{
						// The child element's name is the service key, and a repeated name
						// overwrites the earlier entry.
						string svcName = enablement_node.Name;
						// A missing address attribute throws, which makes the whole read return
						// false while keeping the entries already added.
						string svcAddress = enablement_node.Attributes.GetNamedItem("address").Value;
						int svcPort;

						try
						{
							svcPort = int.Parse(enablement_node.Attributes.GetNamedItem("port").Value);
						}
						catch
						{
							// A missing or non-numeric port falls back to 80.
							svcPort = 80;
						}

						string username = null, password = null;
						if (enablement_node.Attributes.GetNamedItem("username") != null)
							username = enablement_node.Attributes.GetNamedItem("username").Value;
						if (enablement_node.Attributes.GetNamedItem("password") != null)
							password = enablement_node.Attributes.GetNamedItem("password").Value;
					
						myTable[svcName] = new ServiceParameters(svcAddress, svcPort, username, password);
					}
				}

			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		public ServiceParameters GetParameters(string serviceName)
		{
			// Returns null for an unknown name or before a successful read.
			return myTable[serviceName] as ServiceParameters;
		}
	}
}
