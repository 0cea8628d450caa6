/*
 * Locates the RSS data folder under the user's roaming application data and sends load, save and
 * drop of named files there through TextConfigRW, always with the same "bak" and "new" arguments.
 */
using System;
using System.IO;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
	public class RssFolder
	{
		public static string RssDataFolder
		{
			get
			{
				var strPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

				var strDirName = Path.Combine(strPath, "DalleZo Workstation Data");

				var strFSDataFolder = Path.Combine(strDirName, "RSS");
				// Every read of the property checks for the folder and creates it when absent, so
				// callers never receive a path that does not exist.
				if (!Directory.Exists(strFSDataFolder))
					Directory.CreateDirectory(strFSDataFolder);

				return strFSDataFolder;
			}
		}

		public static string Load(string fName)
		{
			return TextConfigRW.Load(fName, "bak", "new", RssDataFolder);
		}

		public static void Save(string content, string fName)
		{
			TextConfigRW.Save(content, fName, "bak", "new", RssDataFolder);
		}

		public static void Drop(string fName)
		{
			TextConfigRW.Drop(fName, "bak", "new", RssDataFolder);
		}
	}
}
