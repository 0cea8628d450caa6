using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AvalancheUI
{
	/// <summary>
	/// Tells the user once, on the first activation of a main window after the program was
	/// updated, which version now runs. The last version seen is kept in the user's settings.
	/// </summary>
	public class ReleaseInfoChecker
	{
		public static readonly ReleaseInfoChecker Instance = new ReleaseInfoChecker();

		private const string VALUE_NAME = "ReleaseInfoVersion";
		private bool myIsChecked = false;

		private ReleaseInfoChecker()
		{
		}

		public void CheckReleaseInfo(IWin32Window owner)
		{
			if (myIsChecked)
				return;
			myIsChecked = true;

			string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			string seenVersion;
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ApplicationMainBase.RegistryKeyName + "\\Settings"))
			{
				seenVersion = (string)key.GetValue(VALUE_NAME);
				if (seenVersion == version)
					return;
				key.SetValue(VALUE_NAME, version);
			}
			// A first installation has nothing to compare with.
			if (seenVersion != null)
			{
				MessageBox.Show(owner, AvalancheResources.CompanyInfo.FullProductName + " has been updated to version " + version + ".",
					AvalancheResources.CompanyInfo.FullProductName);
			}
		}
	}
}
