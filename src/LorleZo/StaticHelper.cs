/*
 * Delegate types for color-change callbacks and callbacks that take a toolbar.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LorleZo {
	public delegate void ColorChangedHandler(object sender, Color newColor);
	public delegate void ToolbarDelegate(Toolbar toolbar);
}
