/*
 * A node control that turns the bound value into text, measures it with the owning tree's font,
 * and draws it on one line, ending in an ellipsis when it is too long. Its colour follows the
 * enabled and selection state of the draw context. Its alignment follows the TextAlign of its
 * column.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility.Tree.NodeControls
{
	/// <summary>
	/// Shows the bound property of the node as text, aligned as its column says.
	/// </summary>
	public class NodeTextBox : BindableControl
	{
		private const TextFormatFlags BASE_FLAGS =
			TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix |
			TextFormatFlags.EndEllipsis;

		public override Size MeasureSize(TreeNodeAdv node)
		{
			// Measuring falls back to the default control font when there is no parent tree, while
			// Draw always uses context.Font, so the two can differ.
			Font font = (Parent != null) ? Parent.Font : Control.DefaultFont;
			return TextRenderer.MeasureText(GetLabel(node), font);
		}

		public override void Draw(TreeNodeAdv node, DrawContext context)
		{
			Color color;
			// Disabled wins over selected: a selected row in a disabled tree is drawn in grey
			// text.
			if (!context.Enabled)
				color = SystemColors.GrayText;
			else if (context.DrawSelection == DrawSelectionMode.Active)
				color = SystemColors.HighlightText;
			else
				color = SystemColors.ControlText;
			TextRenderer.DrawText(context.Graphics, GetLabel(node), context.Font, context.Bounds, color,
				BASE_FLAGS | GetAlignmentFlags());
		}

		/// <summary>
		/// The text shown for the node: the bound value, or an empty string.
		/// </summary>
		protected virtual string GetLabel(TreeNodeAdv node)
		{
			object value = GetValue(node);
			// Convert.ToString formats with the current culture, so numbers and dates follow the
			// user's settings.
			return (value == null) ? string.Empty : Convert.ToString(value);
		}

		private TextFormatFlags GetAlignmentFlags()
		{
			// Left alignment is used when there is no tree, when columns are off, or when Column
			// is out of range (for example -1).
			if (Parent == null || !Parent.UseColumns || Column < 0 || Column >= Parent.Columns.Count)
				return TextFormatFlags.Left;
			switch (Parent.Columns[Column].TextAlign)
			{
				case HorizontalAlignment.Right:
					return TextFormatFlags.Right;
				case HorizontalAlignment.Center:
					return TextFormatFlags.HorizontalCenter;
				default:
					return TextFormatFlags.Left;
			}
		}
	}
}
