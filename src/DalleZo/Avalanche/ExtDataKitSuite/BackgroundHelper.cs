using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Gives the windows of the external data kit one background colour.
	/// </summary>
	public class BackgroundHelper
	{
		public static readonly BackgroundHelper Instance = new BackgroundHelper();

		private BackgroundHelper()
		{
		}

		public void BackColorOf(Control control)
		{
			control.BackColor = SystemColors.Control;
		}
	}
}
