/*
 * Stands in for a toolbar button, holding its text, tooltip and checked state whether or not a
 * real button is attached. Getters read the current attached button when there is one and fall
 * back to the cached values otherwise. Setters always update the cache and forward the value
 * through the controller when attached. PickState copies a control's values into the cache, and
 * PropagateState pushes the cache back onto a control. DoubleClick and CheckedChanged are raised
 * by internal handlers that the controller side calls.
 */
using System;

using System.Drawing.Design;

using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Runtime.CompilerServices;

using LorleZo;

namespace LorleZo
{
	public class ToolbarButtonProxy
		: ToolbarControlProxy
	{
		private EventHandler DoubleClickEvent;
		public event EventHandler DoubleClick
		{
			add { DoubleClickEvent += value; }
			remove { DoubleClickEvent -= value; }
		}

		private EventHandler CheckedChangedEvent;
		public event EventHandler CheckedChanged
		{
			add { CheckedChangedEvent += value; }
			remove { CheckedChangedEvent -= value; }
		}

		protected ToolbarButtonController ButtonController { get { return (ToolbarButtonController)Controller; } }
		public ToolbarButtonBase CurrentButton { get { return (ToolbarButtonBase)CurrentItem; } }

		public ToolbarButtonProxy(string name)
			: base(name)
		{
		}

		internal void OnDoubleClick(object sender, EventArgs args)
		{
			// With no DoubleClick subscribers, a double-click is handled as a click through
			// OnClick.
			if (DoubleClickEvent != null) DoubleClickEvent(sender, args);
			else OnClick(sender, args);
		}

		internal void OnCheckedChanged(object sender, EventArgs args)
		{
			if (CheckedChangedEvent != null) CheckedChangedEvent(sender, args);
		}

		private string myText = null;
		public string Text
		{
			get
			{
				string text = HasCurrentItem ? CurrentButton.Text : myText;
				// Null from either the button or the cache is turned into "", so callers never get
				// null.
				if (text == null) return "";
				return text;
			}
			set
			{
				myText = value;
				// The value is cached even when detached, so PropagateState can apply it to a
				// button attached later.
				if (IsAttached) ButtonController.SetText(value);
			}
		}
		private string myToolTip = null;
		public string ToolTip
		{
			get
			{
				string text = HasCurrentItem ? CurrentButton.ToolTip : myToolTip;
				if (text == null) return "";
				return text;
			}
			set
			{
				myToolTip = value;
				if (IsAttached) ButtonController.SetToolTip(value);
			}
		}
		private bool myChecked = false;
		public bool Checked
		{
			get
			{
				return HasCurrentItem ? CurrentButton.Checked : myChecked;
			}
			set
			{
				myChecked = value;
				if (IsAttached) ButtonController.SetChecked(value);
			}
		}

		/// <summary>
		/// Used by the controller classes to attach a toolbar item back and forth.
		/// </summary>
		protected internal override void PropagateState(System.Windows.Forms.Control control)
		{
			base.PropagateState(control);

			ToolbarButtonBase itemControl = (ToolbarButtonBase)control;
			// A null text or tooltip leaves the control's own value in place. Checked is always
			// copied because a bool has no unset state.
			if (myText != null) itemControl.Text = myText;
			if (myToolTip != null) itemControl.ToolTip = myToolTip;
			itemControl.Checked = myChecked;
		}

		/// <summary>
		/// Used by the controller classes to attach a button back and forth.
		/// </summary>
		protected internal override void PickState(System.Windows.Forms.Control control)
		{
			base.PickState(control);

			ToolbarButtonBase itemControl = (ToolbarButtonBase)control;
			// PickState copies all three values unconditionally, nulls included.
			myText = itemControl.Text;
			myToolTip = itemControl.ToolTip;
			myChecked = itemControl.Checked;
		}

	}

}
