namespace DalleZo.Utility.Controls
{
	using System.Drawing;

	/// <summary>
	/// Fired when a color selection changes.
	/// </summary>
	public delegate void ColorChanged(Color newColor);

	/// <summary>
	/// How a button shows its drop down part.
	/// </summary>
	public enum DropDownStyle
	{
		NoDropDown,
		Composite,
		Separate
	}

	/// <summary>
	/// Part of a button where the mouse was pressed.
	/// </summary>
	public enum MouseDownPosition
	{
		/// <summary>
		/// DownArrow only applies when a drop-down part is drawn, that is, when DropDownStyle is
		/// not NoDropDown.
		/// </summary>
		Button,
		DownArrow
	}

	/// <summary>
	/// Paints a flat button.
	/// </summary>
	public interface SuperFlatButtonLookAndFeel
	{
		/// <summary>
		/// Every piece of button state is passed in, so the control must supply its current state
		/// on each paint call.
		/// </summary>
		void PaintButton(Graphics g, bool isMouseOver, bool isMouseDown, bool enabled, bool focused, Font font, string text, Image image, Rectangle rect, DropDownStyle dropDownStyle, MouseDownPosition mouseDownPosition);
	}
}
