using System.Windows.Forms;

namespace DalleZo.Avalanche.DataExchange
{
	/// <summary>
	/// Tells the user that a copy or paste failed because another application holds the
	/// clipboard (ClipboardException).
	/// </summary>
	public class DataExchangeExceptionDialog
	{
		public static void Execute(IWin32Window owner)
		{
			MessageBox.Show(owner,
				"The clipboard is in use by another application. Please try again.",
				global::AvalancheResources.CompanyInfo.FullProductName,
				MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}
}
