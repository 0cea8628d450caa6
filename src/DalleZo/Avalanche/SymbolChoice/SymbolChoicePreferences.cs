/*
 * A modal preferences dialog that edits a SymbolChoiceDefaults object. Its constructor copies the
 * current settings into the controls. Each control's event handler then writes changes straight
 * back into that same object, which GetResult returns.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DalleZo.Avalanche.SymbolChoice {
	internal class SymbolChoicePreferences : System.Windows.Forms.Form {
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.RadioButton rbChooseSearchType;
		private System.Windows.Forms.RadioButton rbAutoSearchType;
		private System.Windows.Forms.ListBox myDefaultSymbolType;
		private System.Windows.Forms.CheckBox chkSessionSymbols;

		private SymbolChoiceDefaults myDefaults;

		public SymbolChoicePreferences(SymbolChoiceDefaults defaults) {
			InitializeComponent();
			myDefaults = defaults;
			foreach (SymbolType type in SymbolType.AsArray()) {
				myDefaultSymbolType.Items.Add(type);
			}
			// Preselects the types whose TypeCode matches a saved type. The match is by code, not
			// reference, since the list holds the instances from SymbolType.AsArray().
			foreach (SymbolType type in myDefaults.AutoSelSymbolTypes) {
				for (int i = 0; i < myDefaultSymbolType.Items.Count; i++) {
					if (type.TypeCode == ((SymbolType)myDefaultSymbolType.Items[i]).TypeCode) {
						myDefaultSymbolType.SetSelected(i, true);
					}
				}
			}
			// The handler is attached only after preselection, so the SetSelected calls above do
			// not rewrite AutoSelSymbolTypes.
			myDefaultSymbolType.SelectedIndexChanged += new EventHandler(myDefaultSymbolType_SelectedIndexChanged);
			if (myDefaults.SearchTypeAutomatic) {
				this.rbAutoSearchType.Checked = true;
			} else {
				this.rbChooseSearchType.Checked = true;
			}
			// The checkbox shows session symbols, which is the inverse of the stored
			// HideSessionSymbols flag.
			this.chkSessionSymbols.Checked = !myDefaults.HideSessionSymbols;
		}

		/// <summary>
		/// Get the result
		/// </summary>
		/// <returns></returns>
		public SymbolChoiceDefaults GetResult() {
			// Returns the instance that was passed in. Handlers change it while the user clicks,
			// so it holds those edits whether the dialog closes with OK or Cancel.
			return myDefaults;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				GC.SuppressFinalize(this);
			}
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// The label and type list are hidden and placed at y=152, below the 136-pixel client
		/// height.
		/// </summary>
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.rbChooseSearchType = new System.Windows.Forms.RadioButton();
			this.rbAutoSearchType = new System.Windows.Forms.RadioButton();
			this.myDefaultSymbolType = new System.Windows.Forms.ListBox();
			this.chkSessionSymbols = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 152);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(192, 21);
			this.label1.TabIndex = 0;
			this.label1.Text = "Automatically select symbols of type:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label1.Visible = false;
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(192, 104);
			this.button1.Name = "button1";
			this.button1.TabIndex = 4;
			this.button1.Text = "OK";
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(272, 104);
			this.button2.Name = "button2";
			this.button2.TabIndex = 5;
			this.button2.Text = "Cancel";
			// 
			// rbChooseSearchType
			// 
			this.rbChooseSearchType.Location = new System.Drawing.Point(16, 16);
			this.rbChooseSearchType.Name = "rbChooseSearchType";
			this.rbChooseSearchType.Size = new System.Drawing.Size(264, 24);
			this.rbChooseSearchType.TabIndex = 2;
			this.rbChooseSearchType.Text = "Choose search type from the search dialog";
			this.rbChooseSearchType.Click += new System.EventHandler(this.OnSearchTypeClick);
			// 
			// rbAutoSearchType
			// 
			this.rbAutoSearchType.Location = new System.Drawing.Point(16, 40);
			this.rbAutoSearchType.Name = "rbAutoSearchType";
			this.rbAutoSearchType.Size = new System.Drawing.Size(336, 24);
			this.rbAutoSearchType.TabIndex = 3;
			this.rbAutoSearchType.Text = "Search first by ID, then by Description if no match is found";
			this.rbAutoSearchType.Click += new System.EventHandler(this.OnSearchTypeClick);
			// 
			// myDefaultSymbolType
			// 
			this.myDefaultSymbolType.Location = new System.Drawing.Point(8, 152);
			this.myDefaultSymbolType.Name = "myDefaultSymbolType";
			this.myDefaultSymbolType.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.myDefaultSymbolType.Size = new System.Drawing.Size(152, 17);
			this.myDefaultSymbolType.TabIndex = 1;
			this.myDefaultSymbolType.Visible = false;
			// 
			// chkSessionSymbols
			// 
			this.chkSessionSymbols.Location = new System.Drawing.Point(16, 80);
			this.chkSessionSymbols.Name = "chkSessionSymbols";
			this.chkSessionSymbols.Size = new System.Drawing.Size(144, 16);
			this.chkSessionSymbols.TabIndex = 6;
			this.chkSessionSymbols.Text = "Show Session Symbols";
			this.chkSessionSymbols.Click += new System.EventHandler(this.OnSessionSymbolsClick);
			// 
			// SymbolChoicePreferences
			// 
			this.AcceptButton = this.button1;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(362, 136);
			this.ControlBox = false;
			this.Controls.Add(this.chkSessionSymbols);
			this.Controls.Add(this.myDefaultSymbolType);
			this.Controls.Add(this.rbAutoSearchType);
			this.Controls.Add(this.rbChooseSearchType);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SymbolChoicePreferences";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Symbol Search Preferences";
			this.ResumeLayout(false);
		}

		#region Event Handlers
		private void myDefaultSymbolType_SelectedIndexChanged(object sender, EventArgs e) {
			// Replaces the array with the current multi-selection each time the selection changes.
			myDefaults.AutoSelSymbolTypes = new SymbolType[myDefaultSymbolType.SelectedItems.Count];
			myDefaultSymbolType.SelectedItems.CopyTo(myDefaults.AutoSelSymbolTypes, 0);
			// but don't close the dialog
		}

		private void OnSearchTypeClick(object sender, EventArgs e) {
			myDefaults.SearchTypeAutomatic = this.rbAutoSearchType.Checked;
		}

		private void OnSessionSymbolsClick(object sender, EventArgs e) {
			myDefaults.HideSessionSymbols = !this.chkSessionSymbols.Checked;
		}
		#endregion
	}
}
