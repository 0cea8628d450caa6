using System;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	[Serializable]
	public class UserParameters : KitParameters, ICloneable
	{
		public UserParameters()
		{
		}

		public UserParameters(string username, string password)
		{
			Username = username;
			Password = password;
		}

		public object Clone()
		{
			return new UserParameters(Username, Password);
		}

		public string Username;
		public string Password;

		public static UserParameters LoadFromFile(string path)
		{
			string username = null;
			string password = null;

			XmlDocument doc = new XmlDocument();
			doc.Load(path);

			// Element names are matched case-insensitively, and only top-level UserParameters
			// elements are scanned. A repeated UserName or Password keeps the last one.
			foreach (XmlNode node in doc.ChildNodes)
			{
				if (node.Name.ToUpper(CultureInfo.InvariantCulture) == "USERPARAMETERS")
				{
					foreach (XmlNode subNode in node.ChildNodes)
					{
						if (subNode.Name.ToUpper(CultureInfo.InvariantCulture) == "USERNAME")
							username = subNode.InnerText;
						else if (subNode.Name.ToUpper(CultureInfo.InvariantCulture) == "PASSWORD")
							password = subNode.InnerText;
					}
				}
			}

			if (username == null || password == null)
				return null;

			string realPassword = StringObfuscator.Unobfuscate(password);
			if (realPassword == password)
				return null;

			return new UserParameters(username, realPassword);
		}

		public void SaveToFile(string path)
		{
			XmlDocument xmlDoc = new XmlDocument();

			XmlNode infosNode = xmlDoc.CreateNode(XmlNodeType.Element, "UserParameters", "");
			XmlNode usernameNode = xmlDoc.CreateNode(XmlNodeType.Element, "UserName", "");
			usernameNode.InnerText = Username;
			XmlNode passwordNode = xmlDoc.CreateNode(XmlNodeType.Element, "Password", "");
			passwordNode.InnerText = StringObfuscator.Obfuscate(Password);

			infosNode.AppendChild(usernameNode);
			infosNode.AppendChild(passwordNode);
			xmlDoc.AppendChild(infosNode);

			xmlDoc.Save(path);
		}
	}
}
