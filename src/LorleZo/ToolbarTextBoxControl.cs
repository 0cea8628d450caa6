/*
 * Wraps a borderless text box inside a user control that draws its own one-pixel border and keeps
 * the inner box inset from it. The constructor sizes the control to the inner box and then
 * positions the box, and OnResize repositions it on every resize. Focus, enter and leave, and
 * mouse events on the inner box all invalidate the control, so the border colour follows hover and
 * focus. Text, colours, font and several events are forwarded to or from the inner box, and the
 * Enter key can be raised as its own event.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LorleZo
{
	/// <summary>
	/// Summary description for ToolbarTextBoxControl.
	/// </summary>
	public class ToolbarTextBoxControl : UserControl
	{
		private const int VERTICAL_BORDER_WIDTH = 2;
		private const int HORIZONTAL_BORDER_WIDTH = 2;

		private TextBox myTextBox; 
		private System.ComponentModel.Container components = null;
		private bool myFirstClick;
		private bool mySelectAllOnFocus = true;

		public ToolbarTextBoxControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// We can add styles here .
			// This style allows the control to be double buffered avoiding any flicker
			SetStyle(ControlStyles.AllPaintingInWmPaint |
				ControlStyles.DoubleBuffer ,true);

			// Assigning BackColor runs OnBackColorChanged, which copies the colour back to the
			// inner box, so both start matched.
			BackColor = myTextBox.BackColor;
			ClientSize = myTextBox.Size;
			
			// Align the controls in the parent
			AlignControls();

			// These handlers are attached before any caller can subscribe through TextBoxKeyPress,
			// so they run first; an Enter key marked handled here is seen as handled by later
			// subscribers.
			myTextBox.TextChanged += myTextBox_TextChanged;
			myTextBox.KeyPress += myTextBox_KeyPress;
			myTextBox.HideSelection = true;
		}

		public TextBox TextBox
		{ get { return myTextBox; } }

		public override string Text
		{
			get
			{
				return myTextBox.Text;
			}
			set
			{
				myTextBox.Text = value;
			}
		}
		
		public event EventHandler TextBoxClick
		{
			add
			{
				myTextBox.Click += value;
			}
			remove
			{
				myTextBox.Click -= value;
			}
		}
		public event KeyPressEventHandler TextBoxKeyPress
		{
			add
			{
				myTextBox.KeyPress += value;
			}
			remove
			{
				myTextBox.KeyPress -= value;
			}
		}
		public event KeyEventHandler TextBoxKeyDown
		{
			add
			{
				myTextBox.KeyDown += value;
			}
			remove
			{
				myTextBox.KeyDown -= value;
			}
		}
		public event EventHandler TextBoxTextChanged
		{
			add
			{
				myTextBox.TextChanged += value;
			}
			remove
			{
				myTextBox.TextChanged -= value;
			}
		}
		public event EventHandler TextBoxHandleCreated
		{
			add
			{
				myTextBox.HandleCreated += value;
			}
			remove
			{
				myTextBox.HandleCreated -= value;
			}
		}
		
		public void SelectAll()
		{
			myTextBox.SelectAll();
			Invalidate();
		}
		/// <summary>
		/// With a selection, the character replaces it; otherwise it is appended to the end of the
		/// text, whatever the caret position, and the caret is moved to the end.
		/// </summary>
		public void ForceKey(char c)
		{
			if (myTextBox.SelectedText != "")
			{
				myTextBox.SelectedText = c.ToString();
			}
			else
			{
				myTextBox.Text += c.ToString();
				myTextBox.SelectionStart = myTextBox.TextLength;
			}
		}

		// Standard stuff
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);

			// Refit the stuff when we resize
			AlignControls();
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			myTextBox.BackColor = BackColor;
			base.OnBackColorChanged (e);
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			myTextBox.ForeColor = ForeColor;
			base.OnForeColorChanged (e);
		}
		
		/// <summary>
		/// Only the setter is overridden, so reading Font uses the inherited getter while setting
		/// it also updates the inner box.
		/// </summary>
		public override Font Font
		{
			set
			{
				base.Font = value;
				myTextBox.Font = value;
			}
		}

		/// <summary>
		/// The box is centred vertically with a two-pixel side inset: for a client height of 22 and
		/// a box height of 16, the offset is 22 - 16 - 2 = 4 and top is 2 + 4/2 = 4, while the
		/// width is the client width minus 4.
		/// </summary>
		private void AlignControls()
		{
			int verticalOffset = ClientSize.Height - myTextBox.Height - VERTICAL_BORDER_WIDTH;
			int horizontalOffset = HORIZONTAL_BORDER_WIDTH;
			int top = HORIZONTAL_BORDER_WIDTH + verticalOffset/2;
			int width = ClientSize.Width - 2* HORIZONTAL_BORDER_WIDTH;
			int height = myTextBox.Height -2* VERTICAL_BORDER_WIDTH;
			
			myTextBox.Bounds = new Rectangle(horizontalOffset, top, width, height);			
		}

		private bool IsMouseOverControl()
		{
			Point screenPt = Control.MousePosition;
			Point clientPt = PointToClient(screenPt);
			return myTextBox.Bounds.Contains(clientPt);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			Rectangle rc = ClientRectangle;
			// The mouse test is made against the inner box's bounds because hovering over the
			// child does not count as hovering over this control.
			Color borderColor = (IsMouseOverControl() || ContainsFocus)
				? SystemColors.ActiveCaption
				: SystemColors.ActiveBorder;
			ControlPaint.DrawBorder(e.Graphics, rc, borderColor, ButtonBorderStyle.Solid);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter (e);

			Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave (e);

			Invalidate();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			myTextBox = new TextBoxWithEscapeHandling();
			SuspendLayout();
			
			// myTextBox
			myTextBox.BorderStyle = BorderStyle.None;
			myTextBox.Location = new System.Drawing.Point(1, 1);
			myTextBox.Name = "myTextBox";
			myTextBox.TabIndex = 0;
			myTextBox.Text = "";

			// Subscribe to all events
			myTextBox.MouseEnter += myTextBox_MouseEnter;
			myTextBox.MouseLeave += myTextBox_MouseLeave;
			myTextBox.Enter += myTextBox_Enter;
			myTextBox.Leave += myTextBox_Leave;
			myTextBox.GotFocus += myTextBox_GotFocus;
			myTextBox.Click += myTextBox_Click;

			
			Controls.Add(myTextBox);

			// ToolbarTextBoxControl
			Name = "ToolbarTextBoxControl";
			Size = new System.Drawing.Size(104, 18);

			// Resume layout

			ResumeLayout(false);
		}
		#endregion

		private void myTextBox_MouseEnter(object sender, EventArgs e)
		{
			Invalidate();
		}

		private void myTextBox_MouseLeave(object sender, EventArgs e)
		{
			Invalidate();
		}

		private void myTextBox_Leave(object sender, EventArgs e)
		{
			Invalidate();
		}

		private void myTextBox_Enter(object sender, EventArgs e)
		{
			Invalidate();
		}

		/// <summary>
		/// Focus selects all text and arms myFirstClick so that the click which gave focus can
		/// restore the selection.
		/// </summary>
		private void myTextBox_GotFocus(object sender, EventArgs e)
		{
			myFirstClick = true;
			if(mySelectAllOnFocus)
			{
				SelectAll();
			}
			Invalidate();
		}

		private void myTextBox_Click(object sender, EventArgs e)
		{
			// Only the first click after focus, and only if that click left the selection empty,
			// selects everything again; later clicks keep normal caret placement.
			if(myFirstClick && mySelectAllOnFocus && myTextBox.SelectionLength == 0)
			{
				SelectAll();
			}
			myFirstClick = false;
		}

		/// <summary>
		/// Inner text edits are re-raised as this control's TextChanged, matching the Text property
		/// that reads through to the inner box.
		/// </summary>
		private void myTextBox_TextChanged(object sender, EventArgs e)
		{
			OnTextChanged (e);
		}

		#region More events...
		private EventHandler EnterKeyPressedEvent;
		public event EventHandler EnterKeyPressed
		{
			add
			{
				EnterKeyPressedEvent += value;
			}
			remove
			{
				EnterKeyPressedEvent -= value;
			}
		}

		private void myTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if(EnterKeyPressedEvent != null)
			{
				// Character 13 is raised as EnterKeyPressed and marked handled, but only while at
				// least one handler is subscribed; otherwise the key passes through unchanged.
				if(e.KeyChar == (char)13)
				{
					EnterKeyPressedEvent(this, null);
					e.Handled = true;
				}
			}
		}
		#endregion

		public bool SelectAllOnFocus
		{
			get
			{
				return mySelectAllOnFocus;
			}
			set
			{
				mySelectAllOnFocus = value;
			}
		}
	}
}
