using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using LorleZo;
using DalleZo.Windows.Forms.Utility;
using ShellLib;
using UtilityLibrary.Win32;

namespace LorleZo
{
	/// <summary>
	/// Base for toolbar text combo boxes.
	/// </summary>
	public class ToolbarTextComboBoxBase
		: UtilityLibrary.WinControls.TextComboBox
	{
		/// <summary>
		/// Makes the combobox always visible. The default is to fade it in and out
		/// when the mouse enters and leaves the toolbar.
		/// </summary>
		public ToolbarTextComboBoxBase()
			: base(true)
		{
		}
	}
}
