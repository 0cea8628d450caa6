using System.Windows.Forms;

namespace LorleZo
{
	/// <summary>
	/// Summary description for TextBoxWithEscapeHandling.
	/// </summary>
	internal class TextBoxWithEscapeHandling : TextBox
	{
		protected override bool IsInputKey(Keys keyData)
		{
			// Escape is treated as an input key, so it reaches the text box's key events instead
			// of being consumed as a dialog key.
			return base.IsInputKey (keyData) || (keyData == Keys.Escape);
		}
	}
}
