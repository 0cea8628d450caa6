/*
 * A user control that wraps an editable combo box and offers past entries two ways: a drop-down of
 * up to 20 most-recent items and shell auto-complete over the complete history, both rebuilt from
 * a StringHistory whose Changed event drives the refresh. Typed text survives focus changes:
 * losing focus or pressing Tab stores it, and Enter and Leave put it back. Layout shifts the combo
 * left and up by one 3D border and, while the control is inactive, widens it by a scroll-bar width
 * so its right end is clipped. Right and Left arrows become focus moves, and other control keys go
 * to KeyHandler subscribers.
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
	public class ComboBoxWithHistory: UserControl
	{
		private PassControlEditComboBox myComboBox;
		private System.ComponentModel.Container components;
		/// <summary>
		/// True between Enter and Leave; OnLayout reads it to choose the combo width.
		/// </summary>
		private bool myActive;
		/// <summary>
		/// Text captured on lost focus or Tab; null means nothing to restore.
		/// </summary>
		private string mySavedText;
		private StringHistory myStringHistory;
		/// <summary>
		/// Created only once the combo has a window handle and a history is set.
		/// </summary>
		private ShellAutoComplete myAutoCompleteObject;

		public ComboBoxWithHistory()
		{
			// Lets the user control itself take focus, which OnGotFocus passes on to the combo.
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

		public event KeyHandlerType KeyHandler;
	
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				System.GC.SuppressFinalize(this);

			if( disposing )
			{
				// Detach from the history so its Changed event no longer reaches a disposed
				// control; removing via a new delegate works because delegates match by target and
				// method.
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

			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.myComboBox });
			this.Name = "ComboBoxWithHistory";
			this.Size = new System.Drawing.Size(128, 24);
			this.Enter += new EventHandler( ComboBoxWithHistory_Enter );
			this.Leave += new EventHandler( ComboBoxWithHistory_Leave );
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
			// 2*Left is negative, so subtracting it adds both borders: with a border of 2 and
			// Width 128 the combo spans 132 pixels from -2.
			if( myActive )
			{
				myComboBox.Width = Width - 2*myComboBox.Left;
			}
			else
			{
				// The extra scroll-bar width pushes the combo's right end past the control's edge,
				// e.g. 132 + 17 = 149 pixels, so that part is clipped while inactive.
				myComboBox.Width = Width - 2*myComboBox.Left + SystemInformation.VerticalScrollBarWidth;
			}
		}


		protected override void OnGotFocus( EventArgs e )
		{
			// Focus is forwarded to the inner combo.
			myComboBox.Focus();
		}

		private void OnComboBoxLostFocus(object sender, EventArgs e)
		{
			mySavedText =	myComboBox.Text;
		}

		private void ComboBoxWithHistory_Enter(object sender, EventArgs e)
		{
			// Relayout first so the combo has its active width, then restore the saved text and
			// clear it so it is applied once.
			myActive = true;
			PerformLayout();
			if( mySavedText != null )
				myComboBox.Text =	mySavedText;
			mySavedText =	null;
		}

		private void ComboBoxWithHistory_Leave(object sender, EventArgs e)
		{
			myActive = false;
			PerformLayout();
			// The saved text is not cleared here, so a later Enter restores it again.
			if( mySavedText != null )
				myComboBox.Text =	mySavedText;
		}

		/// <summary>
		/// Left empty so this control raises TextChanged only through OnCBTextChanged, i.e. when
		/// the inner combo's text changes.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
		}

		private void OnCBTextChanged(object sender, EventArgs e)
		{
			base.OnTextChanged( e );
		}

		protected override bool ProcessDialogKey(Keys k)
		{
			// Right arrow acts as Tab and moves focus forward.
			if( (k & Keys.KeyCode) == Keys.Right )	
				k = Keys.Tab;
			// LButton (1) | Back (8) makes key code 9, which is Tab, so with Shift this is
			// Shift+Tab and moves focus backward.
			if( (k & Keys.KeyCode) == Keys.Left )	
				k = Keys.LButton | Keys.Back | Keys.Shift;
			
			// Tab, including the remapped arrows, keeps the text for Leave to restore; any other
			// dialog key discards it.
			if( (k & Keys.KeyCode) == Keys.Tab )
				mySavedText =	myComboBox.Text;
			else
				mySavedText =	null;

			// Tab always takes the normal focus path; a key the combo's IsControlKey accepts goes
			// to KeyHandler only when there is a subscriber, and is then consumed.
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
				// Assigning the same instance is a no-op, so the handler is never attached twice.
				if( myStringHistory == value )
					return;
				if( myStringHistory != null )
					myStringHistory.Changed -= new StringHistoryChangedEventHandler(OnStringHistory_Changed);
				myStringHistory = value; // protect from Changed handler
				if( myStringHistory != null )
					myStringHistory.Changed += new StringHistoryChangedEventHandler(OnStringHistory_Changed);
				// Force a full refresh of drop-down and auto-complete; with a null history both
				// steps do nothing and the old items stay.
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
			// A selection is replaced by the character; otherwise it is appended and the caret
			// moved to the end, e.g. "AB" plus 'C' gives "ABC" with the caret at 3.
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
			// Auto-complete binds to a window handle, so it is rebuilt whenever the handle is
			// created.
			recreateAutoCompleteObject();
		}

		private void updateMruList( string s )
		{
			// Null or empty strings are ignored; the combo items are not touched here.
			if( myStringHistory != null && s != null && s.Length > 0 )
			{
				myStringHistory.SetMRUItem(s);

			}
		}
		private void recreateMruList()
		{
			if( myStringHistory != null )
			{
				// Clear then add, so the drop-down holds exactly the current list.
				string[] l = myStringHistory.GetMRUList(20);
				myComboBox.Items.Clear();
				myComboBox.Items.AddRange( l );
			}
		}

		private void updateAutoCompleteObject()
		{
			// Without a handle there is nothing to bind to; OnHandleCreated builds the object
			// later.
			if( !myComboBox.IsHandleCreated )
				return;
			if( myStringHistory != null )
			{
				if( myAutoCompleteObject == null )
					myAutoCompleteObject = createAutoCompleteObject();
				else
				{
					// Relies on ListSource being the SourceCustomList set in
					// createAutoCompleteObject; only its list is swapped.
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
			// Only drops the reference; the next create builds a fresh object.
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
			// GetComboBoxInfo needs cbSize set to the struct size before the call.
			cbInfo.cbSize = Marshal.SizeOf( cbInfo);
			// If the call fails, no edit handle is set and setup continues; if it succeeds without
			// an edit child, an exception is thrown.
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
			// Suggest matches in a drop-down and also complete the typed text inline.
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
			if( myStringHistory != null )
				return myStringHistory.CompleteHistory;
			return new string[0];
		}

		private void OnStringHistory_Changed(StringHistory source, bool mruChanged, bool histChanged)
		{
			// Each flag refreshes only its own part, so a MRU-only change leaves auto-complete
			// alone.
			if(mruChanged )
				recreateMruList();
			if( histChanged )
				updateAutoCompleteObject();
		}
	}
}
