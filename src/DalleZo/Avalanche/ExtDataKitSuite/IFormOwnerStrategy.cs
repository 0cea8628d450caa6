using System;
using System.Windows.Forms;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Decides which window owns the forms and messages that a job shows.
	/// </summary>
	public interface IFormOwnerStrategy
	{
		DialogResult ShowModalForm(Form form);
		void ShowError(Exception error);
	}
}
