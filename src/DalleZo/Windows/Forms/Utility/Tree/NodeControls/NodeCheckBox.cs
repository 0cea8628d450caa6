using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility.Tree.NodeControls
{
	/// <summary>
	/// A check box bound to a bool or CheckState property of the node. A click checks an
	/// unchecked or indeterminate node and unchecks a checked one, then raises CheckStateChanged
	/// with the node's path.
	/// </summary>
	public class NodeCheckBox : BindableControl
	{
		private const int CHECK_BOX_SIZE = 13;

		public event EventHandler<TreePathEventArgs> CheckStateChanged;

		public override Size MeasureSize(TreeNodeAdv node)
		{
			return new Size(CHECK_BOX_SIZE, CHECK_BOX_SIZE);
		}

		public override void Draw(TreeNodeAdv node, DrawContext context)
		{
			Rectangle bounds = context.Bounds;
			Rectangle box = new Rectangle(bounds.X, bounds.Y + (bounds.Height - CHECK_BOX_SIZE) / 2,
				CHECK_BOX_SIZE, CHECK_BOX_SIZE);
			CheckState state = GetCheckState(node);
			ButtonState buttonState = context.Enabled ? ButtonState.Flat : ButtonState.Inactive | ButtonState.Flat;
			if (state == CheckState.Indeterminate)
				ControlPaint.DrawMixedCheckBox(context.Graphics, box, buttonState | ButtonState.Checked);
			else
				ControlPaint.DrawCheckBox(context.Graphics, box,
					(state == CheckState.Checked) ? buttonState | ButtonState.Checked : buttonState);
		}

		public override void MouseDown(TreeNodeAdv node, MouseEventArgs args)
		{
			if (args.Button != MouseButtons.Left || args.X > CHECK_BOX_SIZE)
				return;
			CheckState state = GetCheckState(node);
			SetCheckState(node, (state == CheckState.Checked) ? CheckState.Unchecked : CheckState.Checked);
		}

		/// <summary>
		/// A bool reads as checked or unchecked; anything else than a CheckState reads unchecked.
		/// </summary>
		public CheckState GetCheckState(TreeNodeAdv node)
		{
			object value = GetValue(node);
			if (value is CheckState)
				return (CheckState)value;
			if (value is bool)
				return (bool)value ? CheckState.Checked : CheckState.Unchecked;
			return CheckState.Unchecked;
		}

		/// <summary>
		/// Stores the state in the bound property, as a bool when the property is one, and raises
		/// CheckStateChanged.
		/// </summary>
		public void SetCheckState(TreeNodeAdv node, CheckState state)
		{
			if (GetPropertyType(node) == typeof(bool))
				SetValue(node, state == CheckState.Checked);
			else
				SetValue(node, state);
			OnCheckStateChanged(node);
		}

		protected virtual void OnCheckStateChanged(TreeNodeAdv node)
		{
			if (CheckStateChanged != null)
			{
				TreePath path = (Parent != null) ? Parent.GetPath(node) : new TreePath();
				CheckStateChanged(this, new TreePathEventArgs(path));
			}
		}
	}
}
