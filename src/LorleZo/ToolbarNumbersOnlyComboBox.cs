/*
 * Toolbar text combo box that, after base handling, swallows every typed character except digits
 * and character code 8.
 */
using System;
using System.Windows.Forms;

namespace LorleZo
{
	public class ToolbarNumbersOnlyComboBox : ToolbarTextComboBox
	{
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (!Char.IsDigit(e.KeyChar) && e.KeyChar != 8)
			{
				e.Handled = true;
			}
		}
	}
}
