/*
 * Keeps three per-user startup flags as string values under one key in the current user's
 * registry. Each flag is a BoolRegValue that opens the key on every read or write and caches
 * nothing. A flag is stored as "1" or "0", and a missing value reads as that flag's default.
 * ClearAll deletes all three values, so later reads fall back to their defaults.
 */
using System.Windows.Forms;
using Microsoft.Win32;

namespace DalleZo.Avalanche
{
	public class AppStartupOptions
	{
		public static bool LoadLruWorkspace
		{
			get { return ourLoadLruWorkspace.Value; }
			set { ourLoadLruWorkspace.Value = value; }
		}

		public static bool AlwaysPromptForLogin
		{
			get { return ourAlwaysPromptForLogin.Value; }
			set { ourAlwaysPromptForLogin.Value = value; }
		}

		public static bool SaveLoginInfo
		{
			get { return ourSaveLoginInfo.Value; }
			set { ourSaveLoginInfo.Value = value; }
		}

		public static void ClearAll()
		{
			ourLoadLruWorkspace.Clear();
			ourAlwaysPromptForLogin.Clear();
			ourSaveLoginInfo.Clear();
		}

		private class BoolRegValue
		{
			private string myRegPath;
			private string myRegName;
			private bool myDefaultValue;

			public BoolRegValue(string regPath, string regName, bool defaultVal)
			{
				myRegPath = regPath;
				myRegName = regName;
				myDefaultValue = defaultVal;
			}

			public void Clear()
			{
				// CreateSubKey opens the key or creates it when absent, so clearing and reading
				// also leave the key in place. Passing false to DeleteValue means an already
				// missing value raises no error.
				using(var key = Registry.CurrentUser.CreateSubKey(myRegPath))
					key.DeleteValue(myRegName, false);
			}

			public bool Value
			{
				get
				{
					using(var key = Registry.CurrentUser.CreateSubKey(myRegPath))
					{
						// The cast expects a string value, so a value of another registry type
						// would make it throw. Any string other than "1" reads as false.
						var valAsObj = (string)key.GetValue(myRegName);
						return valAsObj == null ? myDefaultValue : "1" == valAsObj;
					}
				}
				set
				{
					using(var key = Registry.CurrentUser.CreateSubKey(myRegPath))
					{
						var res = (value ? "1" : "0");
						key.SetValue(myRegName, res);
					}
				}
			}
		}

		private const string ourRegPath = @"Software\DalleZo\Workstation\AppStartupOptions";
		private static BoolRegValue ourLoadLruWorkspace
			= new BoolRegValue(ourRegPath, "LoadLruWorkspace", true);
		private static BoolRegValue ourAlwaysPromptForLogin
			= new BoolRegValue(ourRegPath, "AlwaysPromptForLogin", false);
		private static BoolRegValue ourSaveLoginInfo
			= new BoolRegValue(ourRegPath, "SaveLoginInfo", true);
	}
}
