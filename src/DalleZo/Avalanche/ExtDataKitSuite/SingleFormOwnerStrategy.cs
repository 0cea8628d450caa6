using System;
using System.Windows.Forms;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Shows every form and message over one owner window.
	/// </summary>
	public class SingleFormOwnerStrategy : IFormOwnerStrategy
	{
		public SingleFormOwnerStrategy(IWin32Window owner)
		{
			myOwner = owner;
		}

		public DialogResult ShowModalForm(Form form)
		{
			return form.ShowDialog(myOwner);
		}

		public void ShowError(Exception error)
		{
			MessageBox.Show(myOwner, error.Message, "External data", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private IWin32Window myOwner;
	}
}
