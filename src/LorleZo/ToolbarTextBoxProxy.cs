/*
 * Presents one logical text box to callers, whichever toolbar boxes actually exist. It caches text
 * and selection: getters read the current box when there is one and fall back to the cache
 * otherwise. Setters store the value first and, when attached, push it through the controller to
 * every box. The controller calls the internal On methods, which re-raise each event with the
 * original sender. PickState and PropagateState copy the cached state from a box and back onto
 * one.
 */
using System;
using System.Windows.Forms;

namespace LorleZo
{
	/// <summary>
	/// Summary description for ToolbarTextBoxProxy.
	/// </summary>
	public class ToolbarTextBoxProxy : ToolbarControlProxy
	{
		public event EventHandler TextBoxClick;
		public event KeyPressEventHandler TextBoxKeyPress;
		public event EventHandler EnterKeyPressed;
		public event KeyEventHandler TextBoxKeyDown;
		public event EventHandler TextBoxTextChanged;
		public event EventHandler TextBoxHandleCreated;

		public ToolbarTextBoxProxy(string name) : base(name)
		{
		}

		protected ToolbarTextBoxController TextBoxController
		{
			get
			{
				return (ToolbarTextBoxController) Controller;
			}
		}

		public ToolbarTextBox CurrentTextBox
		{
			get
			{
				return (ToolbarTextBox) CurrentItem;
			}
		}


		/// <summary>
		/// Each On method re-raises an event with the sending box unchanged, so subscribers can
		/// tell which toolbar copy fired.
		/// </summary>
		internal void OnTextBoxClick(object sender, EventArgs args)
		{
			if (TextBoxClick != null)
			{
				TextBoxClick(sender, args);
			}
		}

		internal void OnTextBoxKeyPress(object sender, KeyPressEventArgs args)
		{
			if (TextBoxKeyPress != null)
			{
				TextBoxKeyPress(sender, args);
			}
		}

		internal void OnEnterKeyPressed(object sender, EventArgs args)
		{
			if (EnterKeyPressed != null)
			{
				EnterKeyPressed(sender, args);
			}
		}

		internal void OnTextBoxKeyDown(object sender, KeyEventArgs args)
		{
			if (TextBoxKeyDown != null)
			{
				TextBoxKeyDown(sender, args);
			}
		}

		internal void OnTextBoxTextChanged(object sender, EventArgs args)
		{
			if (TextBoxTextChanged != null)
			{
				TextBoxTextChanged(sender, args);
			}
		}

		internal void OnTextBoxHandleCreated(object sender, EventArgs args)
		{
			if (TextBoxHandleCreated != null)
			{
				TextBoxHandleCreated(sender, args);
			}
		}

		public string Text
		{
			get
			{
				if (HasCurrentItem)
				{
					return CurrentTextBox.Text;
				}
				else
				{
					return myText;
				}
			}

			set
			{
				// The value is cached even when detached, so PropagateState can apply it to a box
				// attached later.
				myText = value;

				if (IsAttached)
				{
					TextBoxController.SetText(value);
				}
			}
		}

		public int SelectionStart
		{
			get
			{
				if (HasCurrentItem)
				{
					return CurrentTextBox.TextBox.SelectionStart;
				}
				else
				{
					return mySelectionStart;
				}
			}

			set
			{
				// Stored first for the same reason as Text: it survives detachment and is
				// reapplied by PropagateState.
				mySelectionStart = value;

				if (IsAttached)
				{
					TextBoxController.SetSelectionStart(value);
				}
			}
		}

		public int SelectionLength
		{
			get
			{
				if (HasCurrentItem)
				{
					return CurrentTextBox.TextBox.SelectionLength;
				}
				else
				{
					return mySelectionLength;
				}
			}

			set
			{
				mySelectionLength = value;

				if (IsAttached)
				{
					TextBoxController.SetSelectionLength(value);
				}
			}
		}

		public void SelectAll()
		{
			if (IsAttached)
			{
				TextBoxController.SelectAll();
			}
		}

		public void Select()
		{
			if (IsAttached)
			{
				TextBoxController.Select();
			}
		}

		public void Focus()
		{
			if (IsAttached)
			{
				TextBoxController.Focus();
			}
		}


		/// <summary>
		/// Base state is applied first. The selection is restored only when the proxy is enabled
		/// and the cached text is non-empty; with empty text only the text is set.
		/// </summary>
		protected internal override void PropagateState(Control control)
		{
			base.PropagateState(control);

			ToolbarTextBox textBox = (ToolbarTextBox) control;

			textBox.Text = myText;

			if (Enabled && myText.Length > 0)
			{
				textBox.TextBox.SelectionStart = mySelectionStart;
				textBox.TextBox.SelectionLength = mySelectionLength;
			}
		}

		/// <summary>
		/// The reverse of PropagateState: it caches the box's text and selection so the values
		/// outlive that control.
		/// </summary>
		protected internal override void PickState(Control control)
		{
			base.PickState (control);

			ToolbarTextBox textBox = (ToolbarTextBox) control;

			myText = textBox.Text;
			mySelectionStart = textBox.TextBox.SelectionStart;
			mySelectionLength = textBox.TextBox.SelectionLength;
		}


		/// <summary>
		/// Starts as "" so the Length test in PropagateState works before any text is assigned.
		/// </summary>
		private string myText = "";
		private int mySelectionStart;
		private int mySelectionLength;
	}
}
