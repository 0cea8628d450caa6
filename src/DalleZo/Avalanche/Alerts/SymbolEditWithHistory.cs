/*
 * A user control that pairs an editable combo box with a search button, raising SelectClick when
 * the button is clicked or pressed with Return while focused. The combo draws past entries from a
 * StringHistory: its Changed event rebuilds a drop-down of up to 20 recent items and the list
 * behind shell auto-complete, which is attached once the combo has a window handle. While the
 * control holds focus the button sits at its right edge; on Leave it moves out of view and the
 * combo widens, clipped at the right. Text is saved on lost focus or Tab and restored on Enter and
 * Leave, and arrow keys are remapped to focus moves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using LorleZo;
using ShellLib;
using AvalancheResources;

namespace DalleZo.Avalanche.Alerts
{
	public class SymbolEditWithHistory: UserControl
	{
		private PassControlEditComboBox myComboBox;
		private System.Windows.Forms.Button mySearchButton;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Set on Enter, cleared on Leave; OnLayout uses it to show or hide the search button.
		/// </summary>
		private bool myActive;
		/// <summary>
		/// Pending text to put back into the combo; null when there is none.
		/// </summary>
		private string mySavedText;
		private StringHistory myStringHistory;
		/// <summary>
		/// Exists only while a history is set and the combo's handle has been created.
		/// </summary>
		private ShellAutoComplete myAutoCompleteObject;

		public SymbolEditWithHistory()
		{
			// Without this the user control could not take focus itself to forward it to the
			// combo.
			SetStyle(ControlStyles.Selectable, true);
			InitializeComponent();
		}

		public ComboBox ComboBox
		{
			get
			{
				return myComboBox;
			}
		}

		public override string Text 
		{
			get
			{
				return myComboBox.Text;
			}
			set
			{
				myComboBox.Text = value;
			}
		}

		public void MoveCaretToEnd()
		{
			myComboBox.Select( myComboBox.Text.Length, 0);
		}

		public void SelectAll()
		{
			myComboBox.SelectAll();
		}

		public override ContextMenu ContextMenu
		{
			get
			{
				return base.ContextMenu;
			}
			set
			{
				base.ContextMenu = value;
				myComboBox.ContextMenu = value;
			}
		}

		public void FocusComboBox()
		{
			ActiveControl = myComboBox;
		}

		public event EventHandler	SelectClick;

		public event KeyHandlerType KeyHandler;
	
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				System.GC.SuppressFinalize(this);

			if( disposing )
			{
				// Unhook from the history so it holds no reference back to this control after
				// disposal.
				if( myStringHistory != null )
					myStringHistory.Changed -= new StringHistoryChangedEventHandler(OnStringHistory_Changed);
				myStringHistory = null;
				destroyAutoCompleteObject();
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.myComboBox = new PassControlEditComboBox();
			this.mySearchButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// myComboBox
			// 
			this.myComboBox.Name = "myComboBox";
			this.myComboBox.Size = new System.Drawing.Size(96, 13);
			this.myComboBox.TabIndex = 0;
			this.myComboBox.Text = "";
			this.myComboBox.TextChanged += new EventHandler( OnCBTextChanged );
			this.myComboBox.LostFocus += new EventHandler( OnComboBoxLostFocus );
			// 
			// mySearchButton
			// 
			this.mySearchButton.BackColor = System.Drawing.SystemColors.Control;
			this.mySearchButton.Location = new System.Drawing.Point(96, 0);
			this.mySearchButton.Name = "mySearchButton";
			this.mySearchButton.Size = new System.Drawing.Size(24, 20);
			this.mySearchButton.TabIndex = 1;
			this.mySearchButton.Image =AvalancheResources.AvalancheImages.Lookup;
			this.mySearchButton.Text = "";
			this.mySearchButton.Click += new EventHandler( OnButtonClicked );
			// 
			// SymbolEdit
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.mySearchButton, this.myComboBox });
			this.Name = "SymbolEdit";
			this.Size = new System.Drawing.Size(128, 24);
			this.Enter += new EventHandler( SymbolEdit_Enter );
			this.Leave += new EventHandler( SymbolEdit_Leave );
			this.ResumeLayout(false);
		}

		protected override void OnVisibleChanged( EventArgs e )
		{
			base.OnVisibleChanged (e);
			mySavedText = null;	// do not keep partial text across view changes
		}

		protected override void OnLayout( LayoutEventArgs e )
		{
			base.OnLayout (e);
			//
			// make our combo extend beyond one side of ourselves
			//
			myComboBox.Top =	- SystemInformation.Border3DSize.Height;
			myComboBox.Left =	- SystemInformation.Border3DSize.Width;
			if( myActive )
			{
				// The combo leaves room for the button and gains both border widths, e.g. Width
				// 128, button 24, border 2: 128 - 24 + 4 = 108.
				myComboBox.Width = Width - mySearchButton.Width - 2*myComboBox.Left;
				mySearchButton.Height = Height;
				// Button spans the full height at the right edge.
				mySearchButton.Left = Width - mySearchButton.Width;
			}
			else
			{
				// Placing the button at Left = Width puts it just outside the control, so it is
				// not shown.
				mySearchButton.Left = Width;
				// The added scroll-bar width runs the combo past the right edge, where it is
				// clipped.
				myComboBox.Width = Width - 2*myComboBox.Left + SystemInformation.VerticalScrollBarWidth;
			}
		}


		protected override void OnGotFocus( EventArgs e )
		{
			// Hands focus straight to the inner combo.
			myComboBox.Focus();
		}

		private void OnComboBoxLostFocus(object sender, EventArgs e)
		{
			mySavedText =	myComboBox.Text;
		}

		private void SymbolEdit_Enter(object sender, EventArgs e)
		{
			// Layout first so the button and width are in place before the saved text returns;
			// clearing stops it being reapplied.
			myActive = true;
			PerformLayout();
			if( mySavedText != null )
				myComboBox.Text =	mySavedText;
			mySavedText =	null;
		}

		private void SymbolEdit_Leave(object sender, EventArgs e)
		{
			myActive = false;
			PerformLayout();
			// Restores without clearing, so the same text comes back on the next Enter too.
			if( mySavedText != null )
				myComboBox.Text =	mySavedText;
		}

		/// <summary>
		/// Suppressed so TextChanged subscribers hear only of the inner combo's changes, via
		/// OnCBTextChanged.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
		}

		private void OnCBTextChanged(object sender, EventArgs e)
		{
			base.OnTextChanged( e );
		}

		private void OnButtonClicked(object sender, EventArgs e)
		{
			// Raised with the button as sender, whether from a click or from Return in
			// ProcessDialogKey.
			if( SelectClick != null )
				SelectClick( sender, e );
		}

		protected override bool ProcessDialogKey(Keys k)
		{
			// Right arrow moves focus forward like Tab.
			if( (k & Keys.KeyCode) == Keys.Right )	
				k = Keys.Tab;
			// LButton (1) | Back (8) equals Tab's key code 9, so this becomes Shift+Tab.
			if( (k & Keys.KeyCode) == Keys.Left )	
				k = Keys.LButton | Keys.Back | Keys.Shift;
			
			// Exact comparison: Return with any modifier does not trigger the search here.
			if( k == Keys.Return && mySearchButton.Focused )
			{
				OnButtonClicked( mySearchButton, new EventArgs() );
				return true;
			}
			
			// Save the text on a focus move so Leave can restore it; other keys drop it.
			if( (k & Keys.KeyCode) == Keys.Tab )
				mySavedText =	myComboBox.Text;
			else
				mySavedText =	null;

			// Tab goes to default processing; control keys recognised by the combo go to a
			// KeyHandler subscriber when there is one, and are consumed.
			if( !myComboBox.IsControlKey( k) || KeyHandler == null || (k & Keys.KeyCode) == Keys.Tab )
				return base.ProcessDialogKey (k);
			KeyHandler( k );
			return true;
		}

		public StringHistory StringHistory
		{
			get
			{
				return myStringHistory;
			}
			set
			{
				// Reassigning the current history does nothing, avoiding a double subscription.
				if( myStringHistory == value )
					return;
				if( myStringHistory != null )
					myStringHistory.Changed -= new StringHistoryChangedEventHandler(OnStringHistory_Changed);
				myStringHistory = value; // protect from Changed handler
				if( myStringHistory != null )
					myStringHistory.Changed += new StringHistoryChangedEventHandler(OnStringHistory_Changed);
				// Full refresh of both the drop-down and auto-complete for the new history.
				OnStringHistory_Changed( myStringHistory, true, true );
				
			}
		}

		public void SetMRUItem( string s )
		{
			updateMruList( s );
		}

		//
		// simulate key press in the combo
		//
		public void ForceKey( char c )
		{
			// Replaces selected text with the character, or else appends it and places the caret
			// after it.
			if( myComboBox.SelectedText != "" )
				myComboBox.SelectedText = c.ToString();
			else
			{
				myComboBox.Text += c.ToString();
				myComboBox.SelectionStart = myComboBox.Text.Length;
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
			// Rebuilt on every handle creation because the object is tied to the combo's edit
			// window.
			recreateAutoCompleteObject();
		}

		private void updateMruList( string s )
		{
			// Empty or null strings are not recorded.
			if( myStringHistory != null && s != null && s.Length > 0 )
			{
				myStringHistory.SetMRUItem(s);

			}
		}
		private void recreateMruList()
		{
			if( myStringHistory != null )
			{
				// At most 20 recent entries replace the drop-down items.
				string[] l = myStringHistory.GetMRUList(20);
				myComboBox.Items.Clear();
				myComboBox.Items.AddRange( l );
			}
		}

		private void updateAutoCompleteObject()
		{
			// No handle yet: OnHandleCreated creates the object later.
			if( !myComboBox.IsHandleCreated )
				return;
			if( myStringHistory != null )
			{
				if( myAutoCompleteObject == null )
					myAutoCompleteObject = createAutoCompleteObject();
				else
				{
					// Updates the existing list source in place instead of rebuilding the object.
					SourceCustomList sr = (SourceCustomList)myAutoCompleteObject.ListSource;
					sr.StringList = GetCustomList();
				}
			
			}
		}

		private void recreateAutoCompleteObject()
		{
			destroyAutoCompleteObject();
			if( myStringHistory != null )
				myAutoCompleteObject = createAutoCompleteObject();
		}

		private void destroyAutoCompleteObject()
		{
			// Drops only this control's reference.
			if( myAutoCompleteObject != null )
				myAutoCompleteObject = null;
		}

		private ShellAutoComplete createAutoCompleteObject()
		{
			ShellAutoComplete ac = new ShellAutoComplete();

			//
			// try to get the handle of the (possibly internal) EDIT control
			// in case our ComboBox has the DropDown style
			//
			ShellApi.ComboBoxInfo cbInfo = new ShellApi.ComboBoxInfo();
			// The struct size must be filled in before GetComboBoxInfo is called.
			cbInfo.cbSize = Marshal.SizeOf( cbInfo);
			// A failed call leaves EditHandle unset; success without an edit child throws.
			if(ShellApi.GetComboBoxInfo(myComboBox.Handle, ref cbInfo))
			{
				if( cbInfo.hwndEdit != IntPtr.Zero )
					ac.EditHandle = cbInfo.hwndEdit;
				else
					throw new Exception("ComboBox must have the DropDown style!");
			}

			//
			// set the options that dictate the behavior of the auto-complete object
			//
			ac.ACOptions	=	0;
			// Both suggestion drop-down and inline completion are on.
			ac.ACOptions |=	ShellAutoComplete.AutoCompleteOptions.AutoSuggest;
			ac.ACOptions |=	ShellAutoComplete.AutoCompleteOptions.AutoAppend;

			//
			// set the custom-list, this can also be done
			// by supplying an ActiveX enumerator object
			//
			SourceCustomList ld = new SourceCustomList();
			ld.StringList = GetCustomList();
			ac.ListSource = ld;

			//
			// make auto-complete work its magic
			//
			ac.SetAutoComplete(true);
			return ac;
		}

		private string[] GetCustomList()
		{
			// The complete history feeds auto-complete; the MRU list feeds the drop-down.
			if( myStringHistory != null )
				return myStringHistory.CompleteHistory;
			return new string[0];
		}

		private void OnStringHistory_Changed(StringHistory source, bool mruChanged, bool histChanged)
		{
			// mruChanged rebuilds the drop-down; histChanged refreshes the auto-complete list.
			if(mruChanged )
				recreateMruList();
			if( histChanged )
				updateAutoCompleteObject();
		}
	}
}
