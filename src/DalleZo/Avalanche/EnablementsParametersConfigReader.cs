/*
 * Finds an XML file by the name the caller gives. It looks first in a "DalleZo Workstation Data"
 * folder under the user's application data folder, then beside the executable. From that file it
 * reads a server address, a port and optional credentials. Call ReadParameters before using the
 * properties; until then they are null or zero.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using DalleZo.Utility;

namespace DalleZo.Avalanche {
	class EnablementsParametersConfigReader
	{
		public EnablementsParametersConfigReader(string fileName)
		{
			myFileName = fileName;
		}


		public string ServerAddress
		{
			get { return myAddress; }
		}

		public int ServerPort
		{
			get { return myPort; }
		}

		public string Username
		{
			get { return myUsername; }
		}

		public string Password
		{
			get { return myPassword; }
		}

		public bool ReadParameters()
		{
			// look in the Application Data folder first, so this is used for
			// both ClickOnce and regular installation.
			FileInfo configInfo = null;
			DirectoryInfo dataDirInfo = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\DalleZo Workstation Data");

			if (dataDirInfo.Exists)
				configInfo = new FileInfo(dataDirInfo.FullName + "/" + myFileName);
			
			// that's not found? we have to look in the app's folder
			if (configInfo == null || !configInfo.Exists)
			{
				FileInfo applicationInfo = new FileInfo(Application.ExecutablePath);
				configInfo = new FileInfo(applicationInfo.DirectoryName + "/" + myFileName);
			}

			// When neither location has the file, the method returns false and leaves the stored
			// values untouched.
			if (!configInfo.Exists)
				return false;

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(configInfo.FullName);
				
				XmlNode root = doc.DocumentElement;
				// Only the first child of an Enablements root is examined, and it must be named
				// parameters. Otherwise the method still returns true, with the properties
				// unchanged.
				if (root.Name.Equals("Enablements") && root.ChildNodes.Count > 0)
				{
					XmlNode node = root.ChildNodes[0];
					if (node.Name == "parameters")
					{
						// A missing address attribute throws here, and the outer catch turns that
						// into false. A missing or non-numeric port falls back to 80.
						myAddress = node.Attributes.GetNamedItem("address").Value;
						
						try 
						{
							myPort = Int32.Parse(node.Attributes.GetNamedItem("port").Value);
						}
						catch
						{
							myPort = 80;
						}

						if (node.Attributes.GetNamedItem("username") != null)
							myUsername = node.Attributes.GetNamedItem("username").Value;

						if (node.Attributes.GetNamedItem("password") != null)
							myPassword = node.Attributes.GetNamedItem("password").Value;
					}
				}
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		private string myFileName;
		private string myAddress;
		private int myPort;

		private string myUsername;
		private string myPassword;
	}
}
