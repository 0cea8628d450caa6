using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// Makes the splitter that ControlDocker puts between two docked controls; null asks for a
	/// default one.
	/// </summary>
	public delegate Splitter CreateSplitterDelegate();
}
