/*
 * A user control that pairs an upper-casing text box with a search button for entering a symbol.
 * While visible, it registers itself and both child controls with EditorTracker, and it
 * unregisters when hidden or disposed. A tracker signal that arrives while the control is visible
 * is passed to KeyHandler as Escape. Return and Escape typed in the box go to KeyHandler. A click
 * on the button, or Return while the button has focus, raises SelectClick.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using AvalancheResources;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.QuotesGrid{

	internal delegate void KeyHandlerType(Keys k);

	internal class SymbolEdit : System.Windows.Forms.UserControl{
		private AllCapsTextBox myTextBox;
		private System.Windows.Forms.Button mySearchButton;
		private bool myConnectedToTracker;
		private ToolTip myTooltip;
		private System.ComponentModel.Container components;

		// Ctor
		public SymbolEdit(){
			InitializeComponent();
			myTooltip = new ToolTip();
			myTooltip.SetToolTip(mySearchButton, "Symbol Search");
		}

		/// <summary>
		/// The flag makes repeated Visible changes register the control only once, and Dispose
		/// after hiding unregister nothing.
		/// </summary>
		private void ConnectToTracker(){
			if(myConnectedToTracker)
				return;
			EditorTracker.Instance.AddUser(this, new EditorTracker.EventArrivedForHandle(OnEditorTrackerSignal));
			EditorTracker.Instance.AddPeerControl(this, myTextBox);
			EditorTracker.Instance.AddPeerControl(this, mySearchButton);
			myConnectedToTracker = true;
		}
		private void DisconnectFromTracker(){
			if(!myConnectedToTracker)
				return;
			EditorTracker.Instance.RemoveUser(this);
			myConnectedToTracker = false;
		}

		public TextBox TextBox{
			get{
				return myTextBox;
			}
		}

		public override string Text {
			get{
				return myTextBox.Text;
			}
			set{
				myTextBox.Text = value;
			}
		}


		protected override void OnVisibleChanged(EventArgs e) {
			base.OnVisibleChanged(e);
			if(Visible){
				ConnectToTracker();
			} else{
				DisconnectFromTracker();
			}
		}

		// Select whole text
		public void SelectAll() {
			myTextBox.SelectAll();
		}

		// Move caret to the end of the string
		public void MoveCaretToEnd(){
			myTextBox.SelectionStart = myTextBox.Text.Length;
		}

		public override ContextMenu ContextMenu{
			get{
				return base.ContextMenu;
			}
			// The inner text box gets the same menu, so the menu appears over the box as well as
			// over the rest of the control.
			set{
				base.ContextMenu = value;
				myTextBox.ContextMenu = value;
			}
		}

		public void FocusEditBox(){
			ActiveControl = myTextBox;
		}

		public event System.EventHandler SelectClick;
		public event KeyHandlerType KeyHandler;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if(disposing){
				GC.SuppressFinalize(this);
			}
			if( disposing ){
				// Disconnect from the tracker
				DisconnectFromTracker();

				myTooltip.Dispose();

				if(components != null){
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent() {
			this.myTextBox = new AllCapsTextBox();
			this.mySearchButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// myTextBox
			// 
			this.myTextBox.BackColor = System.Drawing.SystemColors.Window;
			this.myTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.myTextBox.AutoSize = true;
			this.myTextBox.Name = "myTextBox";
			this.myTextBox.Location = new System.Drawing.Point(0, 1);
			this.myTextBox.Size = new System.Drawing.Size(96, 13);
			this.myTextBox.TabIndex = 0;
			this.myTextBox.Text = "";
			this.myTextBox.TextChanged += new System.EventHandler(this.OnTBTextChanged);
			// 
			// mySearchButton
			// 
			this.mySearchButton.BackColor = System.Drawing.SystemColors.Control;
			this.mySearchButton.Location = new System.Drawing.Point(96, 0);
			this.mySearchButton.Name = "mySearchButton";
			this.mySearchButton.Location = new System.Drawing.Point(0, 0);
			this.mySearchButton.Size = new System.Drawing.Size(24, 20);
			this.mySearchButton.TabIndex = 1;
			this.mySearchButton.Image = AvalancheImages.Lookup;
			this.mySearchButton.Text = "";
			this.mySearchButton.Click += new System.EventHandler(this.OnButtonClicked);
			// 
			// SymbolEdit
			// 
			this.Controls.AddRange(new Control[] {
													 this.mySearchButton,
													 this.myTextBox});
			this.Name = "SymbolEdit";
			this.ResumeLayout(false);
		}
		#endregion

		protected override void OnLayout(LayoutEventArgs e) {
			base.OnLayout (e);
			// With Width 120, the button is 40 pixels wide at Left 80, the box is 80 pixels wide,
			// and the button is two pixels taller than the box.
			mySearchButton.Width = Width / 3;
			myTextBox.Width = Width - mySearchButton.Width;
			mySearchButton.Height = myTextBox.Height + 2;
			mySearchButton.Left = Width - mySearchButton.Width;
		}

		protected override void OnGotFocus(EventArgs e) {
			myTextBox.Focus();
		}

		/// <summary>
		/// This override is left empty so that TextChanged is raised only by OnTBTextChanged, which
		/// calls the base method directly when the inner box's text changes.
		/// </summary>
		protected override void OnTextChanged(System.EventArgs e) {
		}


		protected override void OnFontChanged(EventArgs e) {
			base.OnFontChanged (e);
			myTextBox.Font = Font;
			mySearchButton.Font = Font;
		}

		private void OnTBTextChanged(object sender, System.EventArgs e) {
            base.OnTextChanged(e);
		}

		/// <summary>
		/// The tracker user is suspended while SelectClick runs. It is reactivated afterwards only
		/// if the tracker still tracks this control.
		/// </summary>
		private void OnButtonClicked(object sender, System.EventArgs e) {
			if(SelectClick != null){
				EditorTracker.Instance.SuspendUser(this);
				SelectClick(sender, e);
				if(EditorTracker.Instance.IsTracking(this)){
					EditorTracker.Instance.ReactivateUser(this);
				}
			}
		}

		#region  del All Caps
		/// <summary>
		/// Return on the focused search button acts as a click. Modifiers are then masked off, so
		/// Shift+Return still counts as Return, and the key is marked handled once KeyHandler gets
		/// it.
		/// </summary>
		protected override bool ProcessDialogKey(Keys k) {
			if(k == System.Windows.Forms.Keys.Return && mySearchButton.Focused){
				OnButtonClicked(mySearchButton, new System.EventArgs());
				return true;
			}
			Keys code = k & Keys.KeyCode;
			if(myTextBox.IsControlKey(code) && KeyHandler != null){
				KeyHandler(code);
				return true;
			} else{
				return base.ProcessDialogKey (k);
			}
		}
		#endregion

		private void OnEditorTrackerSignal(IntPtr handle){
			if(Visible){
				if(KeyHandler != null){
					KeyHandler(Keys.Escape);
				}
			}
		}

		private class AllCapsTextBox : System.Windows.Forms.TextBox {
			public override bool PreProcessMessage(ref System.Windows.Forms.Message msg) {
				// 0x102 is WM_CHAR. Lowercase a to z are shifted before the box sees them; for
				// example, 'q' (113) becomes 'Q' (81).
				if(msg.Msg == 0x102 && 'a' <= (int) msg.WParam && 'z' >= (int) msg.WParam){
					msg.WParam = (IntPtr) ((int) msg.WParam + 'A' - 'a');
				}
				return base.PreProcessMessage (ref msg);
			}

			/// <summary>
			/// Only these two keys are handed to KeyHandler by ProcessDialogKey.
			/// </summary>
			public bool IsControlKey(System.Windows.Forms.Keys k) {
				return k == Keys.Return || k == Keys.Escape;
			}
		}
	}
}
