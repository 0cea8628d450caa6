/*
 * Provides WinForms editors for grid cells, each of which decides which keys it handles itself and
 * which it passes outward. EditHandlers holds a key table for each kind of control; each editor's
 * IsInputKey consults one, and IsControlKey is its negation. The UserControl wrappers
 * CroppedCombo, CroppedDateTimePicker and SymbolEdit each host one editor and forward properties
 * to it. In ProcessDialogKey they hand non-input keys to the KeyHandler subscriber and consume the
 * key when a subscriber exists. The cropped wrappers size and offset the inner control so that its
 * 3D border lies outside their bounds, and SymbolEdit adds a search button that is shown only
 * while it has focus.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Alerts;

using AvalancheResources;
using UtilityLibrary.Win32;
using ShellLib;
namespace DalleZo.Avalanche.Alerts {
	/// <summary>
	/// Each method returns false for keys the editor leaves to the surrounding code and true
	/// otherwise. Keys are compared as whole values, so a modifier changes the result:
	/// Keys.Tab|Keys.Control is not listed and returns true.
	/// </summary>
	public class EditHandlers{
		public static bool IsTextBoxHandleableKey(Keys k) {
			switch (k) {
				case Keys.Return:
				case Keys.Escape:
				case Keys.Tab:
				case Keys.Up:
				case Keys.Down:
				case Keys.Tab | Keys.Shift:
					return false;
				default:
					return true;
			}
		}

		public static bool IsComboBoxHandleableKey(Keys k) {
			switch (k) {
				case Keys.Return:
				case Keys.Escape:
				case Keys.Tab:
				case Keys.Left:
				case Keys.Right:
				case Keys.Tab | Keys.Shift:
				case Keys.Delete:
					return false;
				default:
					return true;
			}
		}

		public static bool IsEditComboBoxHandleableKey(Keys k) {
			switch (k) {
				case Keys.Return:
				case Keys.Escape:
					return false;
				default:
					// Tab returns false with or without Shift, because Shift is masked off first;
					// Tab with Control keeps that bit, so it returns true.
					return ((k & (~Keys.Shift)) != Keys.Tab);
			}
		}

		public static bool IsDateTimePickerHandleableKey(Keys k) {
			switch (k) {
				case Keys.Return:
				case Keys.Escape:
				case Keys.Tab:
				case Keys.Tab | Keys.Shift:
				case Keys.Delete:
					return false;
				default:
					return true;
			}
		}
		
	}

	public class AllCapsTextBox :TextBox {
		public override bool PreProcessMessage(ref Message msg) {
			// For message code 0x102 with a WParam from 97 to 122, adding 'A'-'a' (-32) shifts the
			// value, e.g. 98 becomes 66; other values pass through unchanged.
			if (msg.Msg == 0x102)
				if ((int) msg.WParam >= 97 && (int) msg.WParam <= 122)
					// Make all text caps
					msg.WParam = (IntPtr) (((int) msg.WParam) + 'A' - 'a');
			return base.PreProcessMessage (ref msg);
		}

		/// <summary>
		/// Left with the caret at 0 and nothing selected, or Right with the caret at the end, is
		/// not an input key, so it reaches dialog-key processing in the host; inside the text these
		/// keys move the caret as usual.
		/// </summary>
		protected override bool IsInputKey(Keys k) {
			if (EditHandlers.IsTextBoxHandleableKey(k) &&
				!((k == Keys.Left && SelectionStart == 0 && SelectionLength == 0) ||
				  (k == Keys.Right && SelectionStart == TextLength)))
				return true;

			return false;
		}

		/// <summary>
		/// Hosts such as SymbolEdit call this to decide whether to raise their KeyHandler.
		/// </summary>
		public bool IsControlKey(Keys k) {
			return (!IsInputKey(k));
		}
	}

	public class NumericPassControlTextBox : TextBox {
		protected override void OnKeyPress(KeyPressEventArgs e) {
			// Char.IsDigit accepts any Unicode decimal digit, and code 8 is backspace; any other
			// character is marked handled so the text box does not enter it.
			if (!Char.IsDigit(e.KeyChar) && e.KeyChar != (char)8) {
				e.Handled=true;
				return;
			}
		}
		protected override bool IsInputKey(Keys k) {
			if (EditHandlers.IsTextBoxHandleableKey(k) &&
				!((k == Keys.Left && SelectionStart == 0 && SelectionLength == 0) ||
				(k == Keys.Right && SelectionStart == TextLength)))
				return true;

			return false;
		}

		public bool IsControlKey(Keys k) {
			return (!IsInputKey(k));
		}
	}

	public class PassControlTextBox :TextBox {
		/// <summary>
		/// Applies the same edge rule as AllCapsTextBox, without upper-casing or digit filtering.
		/// </summary>
		protected override bool IsInputKey(Keys k) {
			if (EditHandlers.IsTextBoxHandleableKey(k) &&
				!((k == Keys.Left && SelectionStart == 0 && SelectionLength == 0) ||
				  (k == Keys.Right && SelectionStart == TextLength)))
				return true;

			return false;
		}
	}

	class PassControlComboBox :ComboBox {
		protected override bool IsInputKey(Keys k) {
			return EditHandlers.IsComboBoxHandleableKey(k);
		}

		public bool IsControlKey(Keys k) {
			return (!IsInputKey(k));
		}
	}

	class PassControlEditComboBox :ComboBox {
		public override bool PreProcessMessage(ref Message msg) {
			if (msg.Msg == 0x102)
				if ((int) msg.WParam >= 97 && (int) msg.WParam <= 122)
					// Make all text caps
					msg.WParam = (IntPtr) (((int) msg.WParam) + 'A' - 'a');
			return base.PreProcessMessage (ref msg);
		}

		protected override bool IsInputKey(Keys k) {
			// Uses the edit-combo table, so Up and Down stay input keys for the list while Tab and
			// Shift+Tab do not. Left and Right at the text edges are released as in the text
			// boxes.
			if (EditHandlers.IsEditComboBoxHandleableKey(k) &&
				!((k == Keys.Left && SelectionStart == 0 && SelectionLength == 0) ||
				  (k == Keys.Right && SelectionStart == Text.Length)))
				return true;

			return false;
		}

		public bool IsControlKey(Keys k) {
			return (!IsInputKey(k));
		}

		/// <summary>
		/// Finds the combo's edit child window through GetComboBoxInfo and destroys it, when there
		/// is one, before the base handling runs. cbSize must be set to the structure size first so
		/// that the call fills the structure.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e) {
			ShellApi.ComboBoxInfo cbInfo = new ShellApi.ComboBoxInfo();
			cbInfo.cbSize = Marshal.SizeOf(cbInfo);

			if (ShellApi.GetComboBoxInfo(this.Handle, ref cbInfo)) {
				IntPtr pwd = cbInfo.hwndEdit;
				if (pwd != IntPtr.Zero) 
					WindowsAPI.DestroyWindow(pwd);
			}

			// now proceed as usual
			base.OnHandleDestroyed(e);
		}
	}

	/// <summary>
	/// Hosts a drop-down-list PassControlComboBox and raises DataChanged on both its selection
	/// changes and its text changes.
	/// </summary>
	public class CroppedCombo : UserControl {
		PassControlComboBox myCombo;
		Container components;

		public CroppedCombo() {
			InitializeComponent();
		}

		public override string Text {
			get { return myCombo.Text; }
			set { myCombo.Text = value; }
		}
		public bool Sorted {
			get { return myCombo.Sorted; }
			set { myCombo.Sorted = value; }
		}

		event EventHandler DataChangedHandler;
		public event EventHandler DataChanged {
			add { DataChangedHandler += value; }
			remove { DataChangedHandler -= value; }
		}

		event KeyHandlerType Handler;
		public event KeyHandlerType KeyHandler {
			add { Handler += value; }
			remove { Handler -= value; }
		}

		public ComboBox UnderlyingCombo {
			get { return myCombo; }
		}

		public ComboBox.ObjectCollection Items {
			get { return myCombo.Items; }
		}

		public void FocusComboBox() {
			ActiveControl = myCombo;
		}


		protected override void Dispose( bool disposing ){
			if ( disposing ){
				GC.SuppressFinalize(this);
			}
			if( disposing && (components != null) ){
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		void InitializeComponent() {
			myCombo = new PassControlComboBox();
			SuspendLayout();
			myCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			myCombo.Name = "myCombo";
			myCombo.Size = new Size(80, 21);
			myCombo.TabIndex = 0;
			myCombo.SelectedIndexChanged += new EventHandler(OnDataChanged);
			myCombo.TextChanged += new EventHandler(OnDataChanged);
			
			Controls.AddRange(new Control[] {myCombo});
			Name = "CroppedCombo";
			Size = new Size(80, 24);
			ResumeLayout(false);
		}

		protected override void OnLayout(LayoutEventArgs levent) {
			base.OnLayout(levent);
			// Crops the inner combo's 3D border: the control is two border heights shorter than
			// the combo, and the combo starts one border up and one border left. With a 2-pixel
			// border and a 21-pixel combo, the control is 17 high and the combo sits at (-2, -2).
			Height = myCombo.Height - 2*SystemInformation.Border3DSize.Height;
			myCombo.Top = -SystemInformation.Border3DSize.Height;
			myCombo.Left = -SystemInformation.Border3DSize.Width;
		}

		protected override void OnSizeChanged(EventArgs e) {
			// Widens the combo by both side borders so that its right border is clipped too; a
			// width of 80 with 2-pixel borders gives 84.
			myCombo.Width = Width + 2*SystemInformation.Border3DSize.Width;
		}

		protected override bool ProcessDialogKey(Keys k) {
			// A key the inner combo rejects as input is sent to KeyHandler and consumed, but only
			// when a subscriber exists; otherwise the base dialog handling runs, such as Tab
			// navigation.
			if (myCombo.IsControlKey(k) && Handler != null) {
				Handler(k);
				return true;
			}

			return base.ProcessDialogKey(k);
		}

		void OnDataChanged(object sender, EventArgs e) {
			if (DataChangedHandler != null)
				DataChangedHandler(sender, e);
		}
	}

	class PassControlDateTimePicker :DateTimePicker {
		protected override bool IsInputKey(Keys k) {
			return EditHandlers.IsDateTimePickerHandleableKey(k);
		}

		public bool IsControlKey(Keys k) {
			return (!IsInputKey(k));
		}

		/// <summary>
		/// Feeds a character through the picker's own OnKeyPress, so key-press handling runs
		/// without a real keystroke.
		/// </summary>
		public void ProcessChar(char val) {
			base.OnKeyPress(new KeyPressEventArgs(val));
		}
	}

	/// <summary>
	/// Uses the same cropping, key forwarding and DataChanged scheme as CroppedCombo, around a
	/// PassControlDateTimePicker; here DataChanged is raised only from the picker's TextChanged.
	/// </summary>
	public class CroppedDateTimePicker :UserControl {
		PassControlDateTimePicker myPicker;
		Container components;

		public CroppedDateTimePicker() {
			InitializeComponent();
		}

		public override string Text {
			get { return myPicker.Text; }
			set { myPicker.Text = value; }
		}

		public DateTime Value {
			get { return myPicker.Value; }
			set { myPicker.Value = value; }
		}

		public bool ShowUpDown {
			get { return myPicker.ShowUpDown; }
			set { myPicker.ShowUpDown = value; }
		}

		public string CustomFormat {
			get { return myPicker.CustomFormat; }
			set { myPicker.CustomFormat = value; }
		}

		public DateTimePickerFormat Format {
			get { return myPicker.Format; }
			set { myPicker.Format = value; }
		}

		event EventHandler DataChangedHandler;
		public event EventHandler DataChanged {
			add { DataChangedHandler += value; }
			remove { DataChangedHandler -= value; }
		}

		event KeyHandlerType Handler;
		public event KeyHandlerType KeyHandler {
			add { Handler += value; }
			remove { Handler -= value; }
		}

		public object UnderlyingDateTimePicker {
			get { return myPicker; }
		}

		public void ProcessChar(char val) {
			myPicker.ProcessChar(val);
		}

		protected override void Dispose( bool disposing ){
			if ( disposing ){
				GC.SuppressFinalize(this);
			}
			if( disposing && (components != null) ){
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		void InitializeComponent() {
			myPicker = new PassControlDateTimePicker();
			SuspendLayout();
			myPicker.Name = "myPicker";
			myPicker.Size = new Size(80, 21);
			myPicker.TabIndex = 0;
			myPicker.TextChanged += new EventHandler(OnDataChanged);
			
			Controls.AddRange(new Control[] {myPicker});
			Name = "CroppedDateTimePicker";
			Size = new Size(80, 24);
			ResumeLayout(false);
		}

		protected override void OnLayout(LayoutEventArgs levent) {
			base.OnLayout(levent);
			Height = myPicker.Height - 2*SystemInformation.Border3DSize.Height;
			myPicker.Top = -SystemInformation.Border3DSize.Height;
			myPicker.Left = -SystemInformation.Border3DSize.Width;
		}

		protected override void OnSizeChanged(EventArgs e) {
			myPicker.Width = Width + 2*SystemInformation.Border3DSize.Width;
		}

		protected override bool ProcessDialogKey(Keys k) {
			if (myPicker.IsControlKey(k) && Handler != null) {
				Handler(k);
				return true;
			}

			return base.ProcessDialogKey(k);
		}

		void OnDataChanged(object sender, EventArgs e) {
			if (DataChangedHandler != null)
				DataChangedHandler(sender, e);
		}
	}

	public class SymbolEdit :UserControl {
		AllCapsTextBox myTextBox;
		Button mySearchButton;
		Container components;

		public SymbolEdit() {
			// Makes the UserControl selectable so that it can take focus, which OnGotFocus then
			// passes to the text box.
			SetStyle(ControlStyles.Selectable, true);
			InitializeComponent();
		}

		public TextBox TextBox {
			get { return myTextBox;	}
		}

		public override string Text {
			get { return myTextBox.Text; }
			set { myTextBox.Text = value; }
		}
		
		public void MoveCaretToEnd() {
			myTextBox.SelectionStart = myTextBox.Text.Length;
		}
		
		public void SelectAll() {
			myTextBox.SelectAll();
		}

		public override ContextMenu ContextMenu {
			get { return base.ContextMenu; }
			set {
				base.ContextMenu = value;
				myTextBox.ContextMenu = value;
			}
		}


		public void FocusEditBox() {
			ActiveControl = myTextBox;
		}

		event EventHandler SelectHandler;
		public event EventHandler SelectClick {
			add { SelectHandler += value; }
			remove { SelectHandler -= value; }
		}

		event KeyHandlerType Handler;
		public event KeyHandlerType KeyHandler {
			add { Handler += value; }
			remove { Handler -= value; }
		}

		protected override void Dispose( bool disposing ){
			if ( disposing ){
				GC.SuppressFinalize(this);
			}
			if( disposing && (components != null) ){
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		void InitializeComponent() {
			myTextBox = new AllCapsTextBox();
			mySearchButton = new Button();
			SuspendLayout();
			myTextBox.BackColor = SystemColors.Window;
			myTextBox.BorderStyle = BorderStyle.None;
			myTextBox.AutoSize = false;
			myTextBox.Name = "myTextBox";
			myTextBox.Size = new Size(96, 13);
			myTextBox.TabIndex = 0;
			myTextBox.Text = "";
			myTextBox.TextChanged += new EventHandler(OnTBTextChanged);
			mySearchButton.BackColor = SystemColors.Control;
			mySearchButton.Location = new Point(96, 0);
			mySearchButton.Name = "mySearchButton";
			mySearchButton.Size = new Size(24, 20);
			mySearchButton.TabIndex = 1;
			mySearchButton.Image = global::AvalancheResources.AvalancheImages.Lookup;
			mySearchButton.Text = "";
			mySearchButton.Visible = false;
			mySearchButton.Click += new EventHandler(OnButtonClicked);

			Controls.AddRange(new Control[] {mySearchButton, myTextBox});
			Name = "SymbolEdit";
			Size = new Size(128, 24);
			Enter += new EventHandler(SymbolEdit_Enter);
			Leave += new EventHandler(SymbolEdit_Leave);
			ResumeLayout(false);
		}

		protected override void OnLayout(LayoutEventArgs e) {
			base.OnLayout(e);

			// Centres the borderless text box vertically, 2 pixels from the left: with Height 24
			// and a text box height of 13, Top is (24-13+1)/2 = 6.
			myTextBox.Location = new Point(2, (Height - myTextBox.Height + 1)/2);
			// The search button is visible only between Enter and Leave, so the text box gives up
			// the button's width only while the control has focus; a Width of 128 then leaves 104.
			if (mySearchButton.Visible) {
				myTextBox.Width = Width - mySearchButton.Width;
				mySearchButton.Height = Height;
				mySearchButton.Left = Width - mySearchButton.Width;
			} else {
				myTextBox.Width = Width;
			}
		}

		protected override void OnGotFocus(EventArgs e) {
			myTextBox.Focus();
		}

		private void SymbolEdit_Enter(object sender, EventArgs e) {
			mySearchButton.Visible = true;
		}

		private void SymbolEdit_Leave(object sender, EventArgs e) {
			mySearchButton.Visible = false;
		}

		/// <summary>
		/// Left empty so that changes to the UserControl's own text raise nothing; TextChanged is
		/// raised from OnTBTextChanged instead, when the inner text box changes.
		/// </summary>
		protected override void OnTextChanged(EventArgs e) {}

		void OnTBTextChanged(object sender, EventArgs e) {
			base.OnTextChanged(e);
		}

		void OnButtonClicked(object sender, EventArgs e) {
			if (SelectHandler != null)
				SelectHandler(sender, e);
		}

		protected override bool ProcessDialogKey(Keys k) {
			// Right and Left become Tab and Shift+Tab, dropping any modifiers, so they fall
			// through to base focus movement and never reach KeyHandler. The text box lets them
			// get here only at its text edges.
			if ((k & Keys.KeyCode) == Keys.Right)
				k = Keys.Tab;

			if ((k & Keys.KeyCode) == Keys.Left)
				k = Keys.Tab | Keys.Shift;

			// Return on the focused search button raises SelectClick, the same as a click.
			if (k == Keys.Return && mySearchButton.Focused) {
				OnButtonClicked(mySearchButton, new EventArgs());
				return true;
			}

			// Other keys the text box rejects, such as Return, Escape, Up and Down, go to
			// KeyHandler when it has a subscriber. Tab keys are excluded here so that base
			// handling moves focus.
			if (myTextBox.IsControlKey(k) && Handler != null && (k & Keys.KeyCode) != Keys.Tab) {
				Handler(k);
				return true;
			}

			return base.ProcessDialogKey(k);
		}
	}
}
