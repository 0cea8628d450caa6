/*
 * Hosts a borderless TextBox, draws a drop-down arrow next to it and drives an ACPopup below it.
 * The popup shows MRU history strings when LookupMode is 0, or AutoCompleteSymbol entries from
 * LookupList when it is positive. In mode 0, typing filters the history by prefix and shows the
 * popup again. In positive modes, typing raises TextChangedByUser and hides the popup until the
 * caller sets LookupList. Up and Down step mySelectedIndex through the popup's FilteredItems,
 * copying each item's text into the box. While the text box has focus, the control acts as an
 * application message filter and hides the popup on clicks outside it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DalleZo.Utility;
using UtilityLibrary.General;

namespace UtilityLibrary.WinControls
{
	public class AutoCompleteTextBox : System.Windows.Forms.UserControl, IMessageFilter
	{
		protected const int ARROW_WIDTH = 12;
		private bool myUseInToolbar = true;

		private System.ComponentModel.IContainer components;
		protected System.Windows.Forms.TextBox myTextBox;

		protected ACPopup myACPopup;

		/// <summary>
		/// Set while the popup is shown; DrawComboBoxArrowSelected and PaintOrdinaryCombo use it to
		/// draw the arrow as pressed.
		/// </summary>
		private bool DroppedDown;

		/// <summary>
		/// Starts at -1, which is neither mode, so the popup gets no items until LookupMode is set
		/// to 0 or above.
		/// </summary>
		protected int myLookupMode = -1;
		protected string[] myMRUHistory;
		protected AutoCompleteSymbol[] myACList;

		/// <summary>
		/// -1 means the box holds text the user typed; otherwise it is an index into
		/// myACPopup.FilteredItems.
		/// </summary>
		protected int mySelectedIndex = -1;
		/// <summary>
		/// Typed text, saved when arrow-key browsing begins and put back when stepping past either
		/// end of the list.
		/// </summary>
		protected string mySavedText = "";
		/// <summary>
		/// Last text seen as typed. Arrow-key browsing does not update it, so OnTextBox_KeyUp
		/// compares against it to spot real edits.
		/// </summary>
		protected string myLastKnownText = "";

		/// <summary>
		/// Cached by CalculateMRUWidth and CalculateACWidth; ShowDropDown uses these as minimum
		/// popup widths and to place the tab stops.
		/// </summary>
		protected int myMRUWidth;
		protected int myACWidth;
		protected int myACSymbolWidth;
		protected int myACDescriptionWidth;
		protected int myACExchangeWidth;

		public AutoCompleteTextBox()
		{
			SetStyle(ControlStyles.ResizeRedraw, true);

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			myACPopup = new ACPopup(Font);
			myACPopup.SelectedIndexChanged = new VoidFunction(OnListSelectedIndexChanged);

			myTextBox.TextChanged += new EventHandler(OnTextBox_TextChanged); 
			myTextBox.MouseEnter += new EventHandler(OnTextBox_MouseEnter);
			myTextBox.MouseLeave += new EventHandler(OnTextBox_MouseLeave);
			myTextBox.GotFocus += new EventHandler(OnTextBox_GotFocus);
			myTextBox.LostFocus += new EventHandler(OnTextBox_LostFocus);
			myTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(OnTextBox_KeyDown);
			myTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(OnTextBox_KeyUp);
			myTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(OnTextBox_KeyPress);
		}

		public bool UseInToolbar
		{
			get
			{
				return myUseInToolbar;
			}
			set
			{
				myUseInToolbar = value;

				PerformLayout();
				Invalidate();
			}
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			myACPopup.SetFont(Font);
		}


		#region From original textbox
		public override string Text
		{
			get
			{
				return myTextBox.Text;
			}
			set
			{
				myTextBox.Text = value;
				// Recorded so that a text set from code is not taken as a user edit at the next
				// KeyUp.
				myLastKnownText = value;
			}
		}

		public int SelectionStart
		{
			get
			{
				return myTextBox.SelectionStart;
			}
			set
			{
				myTextBox.SelectionStart = value;
			}
		}

		public int SelectionLength
		{
			get
			{
				return myTextBox.SelectionLength;
			}
			set
			{
				myTextBox.SelectionLength = value;
			}
		}

		public CharacterCasing CharacterCasing
		{
			get
			{
				return myTextBox.CharacterCasing;
			}
			set
			{
				myTextBox.CharacterCasing = value;
			}
		}

		public object SelectedItem
		{
			get
			{
				// Returns the raw text when nothing is browsed; otherwise it returns the browsed
				// entry, which is a string in mode 0 or an AutoCompleteSymbol in positive modes.
				if ( mySelectedIndex == -1 )
					return myTextBox.Text;

				return myACPopup.FilteredItems[mySelectedIndex];
			}
		}

		public void SelectAll()
		{
			myTextBox.SelectAll();
		}

		public event EventHandler TextChangedByUser;

		public event EventHandler EnterKeyPressed;
		public event EventHandler RightButtonArrowClick;
		#endregion

		public int LookupMode
		{
			get
			{
				return myLookupMode;
			}
			set
			{
				// Mode 0 loads the history only when it is non-empty. A positive mode hides the
				// popup and empties it until LookupList arrives. A negative mode is only passed
				// on.
				if ( myLookupMode == value )
					return;

				myLookupMode = value;
				myACPopup.LookupMode = value;
				Invalidate();
				if ( ( myLookupMode == 0 ) && ( myMRUHistory != null ) && ( myMRUHistory.Length > 0 ) )
				{
					myACPopup.Items = myMRUHistory;
					mySelectedIndex = -1;
				}
				if ( myLookupMode > 0 )
				{
					if ( myACPopup.Visible )
						HideDropDown();

					myACPopup.Items = new Object[0];
				}
				myACPopup.LookupMode = value;
			}
		}

		public string[] MRUHistory
		{
			get
			{
				return myMRUHistory;
			}
			set
			{
				myMRUHistory = value;
				// The width is recalculated on every set, even outside mode 0, so switching to
				// mode 0 later has it ready.
				CalculateMRUWidth();
				if ( myLookupMode == 0 )
				{
					myACPopup.Items = myMRUHistory;
					mySelectedIndex = -1;
				}
			}
		}

		public AutoCompleteSymbol[] LookupList
		{
			get
			{
				return myACList;
			}
			set
			{
				myACList = value;

				// When the text box is not focused, the list is only stored: the width is not
				// recalculated and the popup is not loaded.
				if ( !myTextBox.Focused ) 
					return;

				CalculateACWidth();
				if ( myLookupMode > 0 )
				{
					myACPopup.Items = myACList;
					mySelectedIndex = -1;

					// This conditional check is so that the popup
					// doesn't blow away when lookup list comes in a little late
					if ( myTextBox.Focused )
						ShowDropDown();
				}
			}
		}

		/// <summary>
		/// Replaces the selection, or appends and moves the caret to the end. myLastKnownText is
		/// not updated, so the next non-arrow KeyUp also sees the text as changed.
		/// </summary>
		public void ForceKey( char c )
		{
			if ( myTextBox.SelectedText != "" )
			{
				myTextBox.SelectedText = c.ToString();
			}
			else
			{
				myTextBox.Text += c.ToString();
				myTextBox.SelectionStart = Text.Length;
			}

			if ( TextChangedByUser != null ) 
				TextChangedByUser( this, null );
		}

		private void CalculateMRUWidth()
		{
			int width = 0;
			if ( ( myMRUHistory != null ) && ( myMRUHistory.Length > 0 ) )
			{
				using ( Graphics g = CreateGraphics() )
				{
					for ( int i=0; i<myMRUHistory.Length; i++ )
					{
						int textWidth = (int)( Math.Ceiling( g.MeasureString( myMRUHistory[i], Font ).Width ) );
						if ( width < textWidth ) 
							width = textWidth;
					}
				}
			}

			// 4 pixels of padding; a null or empty history gives a width of 4.
			myMRUWidth = width + 4;
		}

		private void CalculateACWidth()
		{
			int width = 0;
			int descWidth = 0;
			int exchWidth = 0;

			if ( ( myACList != null ) && ( myACList.Length > 0 ) )
			{
				using ( Graphics g = CreateGraphics() )
				{
					for ( int i=0; i<myACList.Length; i++ )
					{
						int totWidth;

						SizeF sizeF = g.MeasureString( myACList[i].SymbolName, Font );
						totWidth = (int)( Math.Ceiling( sizeF.Width ) );
						if ( totWidth > width ) 
							width = totWidth;

						sizeF = g.MeasureString( myACList[i].SymbolDescription, Font );
						totWidth = (int)( Math.Ceiling( sizeF.Width ) );
						if ( totWidth > descWidth ) 
							descWidth = totWidth;

						totWidth = (int)( Math.Ceiling( g.MeasureString( myACList[i].Exchange, Font ).Width ) );
						if ( totWidth > exchWidth ) 
							exchWidth = totWidth;
					}
				}
			}

			// The three column maxima plus 24 pixels of gaps; for example, symbol 60, description
			// 120 and exchange 30 give 234.
			myACWidth = width + descWidth + exchWidth + 24;
			myACSymbolWidth = width;
			myACDescriptionWidth = descWidth;
			myACExchangeWidth = exchWidth;
		}

		private void OnListSelectedIndexChanged()
		{
			// Set by HandleUpKey and HandleDownKey while they move the list selection, so arrow
			// keys don't copy text twice or raise EnterKeyPressed.
			if ( !myIgnoreSelectedIndexChange )
			{
				if ( myACPopup.SelectedIndex >= 0 )
				{
					Object item = myACPopup.FilteredItems[myACPopup.SelectedIndex];
					// Copying the text and raising EnterKeyPressed makes a pick in the list count
					// the same as pressing Enter on that text.
					myTextBox.Text = ( item is string ? (string)item : ( (AutoCompleteSymbol)item ).SymbolName );
					myLastKnownText = myTextBox.Text;
					if ( EnterKeyPressed != null ) 
						EnterKeyPressed( this, null );
				}
			}
		}

		private void OnTextBox_TextChanged(object sender, EventArgs e)
		{
			OnTextChanged( e );
		}

		private void OnTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			// KeyData includes modifier keys, so Shift+Up and similar combinations fall to default
			// and go unhandled. Enter is marked handled only when EnterKeyPressed has a
			// subscriber.
			switch ( e.KeyData )
			{
				case Keys.Up: 
					HandleUpKey();
					e.Handled = true;
					break;
				case Keys.Down:
					HandleDownKey();
					e.Handled = true;
					break;
				case Keys.Enter:
					if ( EnterKeyPressed != null ) 
					{
						EnterKeyPressed( this, null );
						e.Handled = true;
					}
					break;
				case Keys.Right:
					break;
				default:
					return;
			}
		}

		private bool myIgnoreSelectedIndexChange;
		/// <summary>
		/// Cycles upward. From -1, a visible popup jumps to the last item and a hidden one to the
		/// first. With three items shown: -1, 2, 1, 0, then back to -1 with the saved text
		/// restored. With the popup hidden, index 0 stays at 0.
		/// </summary>
		private void HandleUpKey()
		{
			if ( ( myACPopup.FilteredItems == null ) || ( myACPopup.FilteredItems.Length == 0 ) )
				return;

			if ( mySelectedIndex < 0 )
			{
				mySavedText = myLastKnownText;

				if ( myACPopup.Visible ) 
					mySelectedIndex = myACPopup.FilteredItems.Length - 1;
				else 
					mySelectedIndex = 0;

				Object item = myACPopup.FilteredItems[mySelectedIndex];
				myTextBox.Text = ( item is string ? (string)item : ( (AutoCompleteSymbol)item ).SymbolName );
				myTextBox.SelectAll();
			}
			else if ( mySelectedIndex == 0 )
			{
				if ( myACPopup.Visible )
				{
					mySelectedIndex = -1;
					myTextBox.Text = mySavedText;
				}
			}
			else
			{
				mySelectedIndex--;
				Object item = myACPopup.FilteredItems[mySelectedIndex];
				myTextBox.Text = ( item is string ? (string)item : ( (AutoCompleteSymbol)item ).SymbolName );
				myTextBox.SelectAll();
			}

			if ( myACPopup.Visible )
			{
				myIgnoreSelectedIndexChange = true;
				myACPopup.SelectedIndex = mySelectedIndex;
				myIgnoreSelectedIndexChange = false;
			}
		}

		/// <summary>
		/// Cycles downward: -1, 0, 1, and so on up to the last item, then back to -1 with the saved
		/// text restored, but only while the popup is visible; when it is hidden, the last item
		/// stays selected.
		/// </summary>
		private void HandleDownKey()
		{
			if ( ( myACPopup.FilteredItems == null ) || ( myACPopup.FilteredItems.Length == 0 ) )
				return;

			if ( mySelectedIndex < 0 )
			{
				mySavedText = myLastKnownText;
				mySelectedIndex = 0;
				Object item = myACPopup.FilteredItems[mySelectedIndex];
				myTextBox.Text = ( item is string ? (string)item : ( (AutoCompleteSymbol)item ).SymbolName );
				myTextBox.SelectAll();
			}
			else if ( mySelectedIndex == myACPopup.FilteredItems.Length - 1 )
			{
				if ( myACPopup.Visible )
				{
					mySelectedIndex = -1;
					myTextBox.Text = mySavedText;
					// Puts the caret after the restored text instead of leaving all of it
					// selected.
					myTextBox.Select( mySavedText.Length, mySavedText.Length );
				}
			}
			else
			{
				mySelectedIndex++;
				Object item = myACPopup.FilteredItems[mySelectedIndex];
				myTextBox.Text = ( item is string ? (string)item : ( (AutoCompleteSymbol)item ).SymbolName );
				myTextBox.SelectAll();
			}

			// Keeps the list highlight on the same row as the text box without triggering
			// OnListSelectedIndexChanged.
			if ( myACPopup.Visible )
			{
				myIgnoreSelectedIndexChange = true;
				myACPopup.SelectedIndex = mySelectedIndex;
				myIgnoreSelectedIndexChange = false;
			}
		}

		private void OnTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			// Up and Down are left out because they change the text themselves while browsing, and
			// that must not count as typing.
			if (	( myLastKnownText != myTextBox.Text )
				&&	( e.KeyData != Keys.Up )
				&&	( e.KeyData != Keys.Down ) )
			{
				myLastKnownText = myTextBox.Text;
				if ( myLookupMode == 0 )
				{
					myACPopup.Filter = myLastKnownText;
					mySelectedIndex = -1;
					if ( myACPopup.Visible ) 
						myACPopup.SelectedIndex = mySelectedIndex;
					// Forces the popup to hide and show again so its height matches the new
					// filtered count.
					ShowDropDown( true );
				}
				else
				{
					if ( TextChangedByUser != null ) 
						TextChangedByUser( this, null );
					mySelectedIndex = -1;
					HideDropDown();
				}
			}
		}

		private void OnTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// A carriage return is marked handled and not passed to this control's KeyPress
			// listeners; Enter itself is dealt with in KeyDown.
			if ( e.KeyChar == '\r' )
				e.Handled = true;
			else 
				OnKeyPress( e );
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);

			if ( myUseInToolbar )
			{
				myTextBox.Location = new System.Drawing.Point( 3, ( Height - myTextBox.Height ) / 2 );
				// Leaves room at the right, one scroll-bar width, for the drawn arrow; the toolbar
				// style uses 3 pixels of margin and the plain style 2.
				myTextBox.Width = Width - 4 - SystemInformation.VerticalScrollBarWidth;
				myTextBox.Height = Height - 4;
			}
			else
			{
				myTextBox.Location = new System.Drawing.Point( 2, ( Height - myTextBox.Height ) / 2 );
				myTextBox.Width = Width - 2 - SystemInformation.VerticalScrollBarWidth;
				myTextBox.Height = Height - 2;
			}
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter (e);
			if ( !myUseInToolbar )
				return;

			using ( Graphics g = CreateGraphics() )
			{
				DrawComboBoxBorder( g, SystemColors.Highlight );
				DrawComboBoxArrowSelected( g, false );
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			// Bounds is in parent coordinates, so the mouse position is converted to the parent's
			// client coordinates first. Moving onto the inner text box stays inside Bounds and is
			// ignored.
			if ( Parent == null || Bounds.Contains( Parent.PointToClient( Control.MousePosition ) ) )
				return;

			base.OnMouseLeave (e);
			if ( !myUseInToolbar )
				return;

			if ( !ContainsFocus && !myTextBox.ContainsFocus )
			{
				using ( Graphics g = CreateGraphics() )
				{
					DrawComboBoxBorder( g, SystemColors.Control );
					DrawComboBoxArrowNormal( g, false );
				}
			}
		}

		private void OnTextBox_MouseEnter(object sender, EventArgs e)
		{
			if ( !myUseInToolbar ) 
				return;

			Graphics g = CreateGraphics();
			DrawComboBoxBorder( g, SystemColors.Highlight );
			DrawComboBoxArrowSelected( g, false );
			g.Dispose();
		}

		private void OnTextBox_MouseLeave(object sender, EventArgs e)
		{
			if ( !myUseInToolbar )
				return;

			if ( Parent == null || Bounds.Contains( Parent.PointToClient( Control.MousePosition ) ) )
				return;

			if ( !ContainsFocus && !myTextBox.ContainsFocus )
			{
				Graphics g = CreateGraphics();
				DrawComboBoxBorder( g, SystemColors.Control );
				DrawComboBoxArrowNormal( g, false );
				g.Dispose();
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			// Only clicks on the arrow area to the right of the text box act. A right click raises
			// RightButtonArrowClick and a left click toggles the popup.
			if ( e.X < myTextBox.Right ) return;

			if ( e.Button == MouseButtons.Right )
			{
				if ( RightButtonArrowClick != null )
					RightButtonArrowClick( this, null );

				return;
			}

			if ( e.Button != MouseButtons.Left ) return;

			ToggleDropDown();
		}

		private void ShowDropDown()
		{
			ShowDropDown( false );
		}

		private void ShowDropDown( bool forceReshow )
		{
			// If the popup is visible and not forced, nothing happens. A forced reshow hides it
			// first so the new bounds take effect.
			if ( myACPopup.Visible && !forceReshow ) return;
			if ( forceReshow && myACPopup.Visible )
				myACPopup.Hide();

			int width = Width;
			if ( myLookupMode > 0 )
			{
				if ( width < myACWidth )
					width = myACWidth;
				// Tab stops are scaled by 2/3; a symbol width of 60 and a description width of 120
				// give offsets 0, 46 and 130.
				myACPopup.SetTabOffsets( new int[] { 0, ( myACSymbolWidth + 10 ) * 2/3, ( myACSymbolWidth + myACDescriptionWidth + 15 ) * 2/3 } );
			}
			else
			{
				if ( width < myMRUWidth )
					width = myMRUWidth;
			}
			// Height shows at most 10 rows. With a row height of 15 and a label of 20, 4 items
			// give 82 pixels, and 25 items give 172.
			if ( myACPopup.FilteredItems.Length < 10 )
				myACPopup.Bounds = new Rectangle( 0, 0, width, myACPopup.ListRowHeight * myACPopup.FilteredItems.Length + myACPopup.LabelHeight + 2 );
			else
				myACPopup.Bounds = new Rectangle( 0, 0, width, myACPopup.ListRowHeight * 10 + myACPopup.LabelHeight + 2 );

			myACPopup.Show( this, 0, Height );
			DroppedDown = true;
			Invalidate();
		}

		private void HideDropDownDelayed()
		{
			MessageQueuePoster.Post( new VoidFunction( HideDropDown ) );
		}

		private void HideDropDown()
		{
			// Needed because a deferred hide can run after Dispose has set myACPopup to null.
			if ( myACPopup == null ) return;
			if ( myACPopup.Visible ) myACPopup.Hide();
			DroppedDown = false;
			Invalidate();
		}

		private void ToggleDropDown()
		{
			if ( myACPopup.Visible ) 
			{
				HideDropDown();
				return;
			}

			ShowDropDown();
		}

		private void OnTextBox_LostFocus(object sender, EventArgs e)
		{
			if ( myUseInToolbar )
			{
				using ( Graphics g = CreateGraphics() )
				{
					DrawComboBoxBorder( g, SystemColors.Control );
					DrawComboBoxArrowNormal( g, false );
				}
			}

			HideDropDownDelayed();

			// The filter is only registered between GotFocus and LostFocus, so outside clicks are
			// watched only while the box is being edited.
			Application.RemoveMessageFilter( this );
		}

		private void OnTextBox_GotFocus(object sender, EventArgs e)
		{
			if ( myUseInToolbar )
			{
				using ( Graphics g = CreateGraphics() )
				{
					DrawComboBoxBorder( g, SystemColors.Highlight );
					DrawComboBoxArrowSelected( g, false );
				}
			}

			Application.AddMessageFilter( this );
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint (pe);

			if ( !myUseInToolbar )
			{
				PaintOrdinaryCombo( pe.Graphics );
				return;
			}

			// DrawDisableState creates its own Graphics instead of using pe.Graphics.
			if ( !Enabled )
			{
				DrawDisableState();
				return;
			}

			PaintComboBoxBackground( pe.Graphics, SystemColors.Window );
			ClientRectangle.Inflate( -3, -3 );

			if ( !ContainsFocus )
			{
				DrawComboBoxBorder( pe.Graphics, SystemColors.Control );
				DrawComboBoxArrowNormal( pe.Graphics, false );
			}
			else
			{
				DrawComboBoxBorder( pe.Graphics, SystemColors.Highlight );
				DrawComboBoxArrowSelected( pe.Graphics, false );
			}
		}

		private void PaintOrdinaryCombo( Graphics g )
		{
			g.FillRectangle( SystemBrushes.Window, ClientRectangle );
			
			ControlPaint.DrawBorder( g, ClientRectangle, SystemColors.Control, ButtonBorderStyle.Inset );

			Rectangle arrowRect = new Rectangle(
				Width - SystemInformation.VerticalScrollBarWidth - SystemInformation.Border3DSize.Width,
				SystemInformation.Border3DSize.Height,
				SystemInformation.VerticalScrollBarWidth,
				Height - 2 * SystemInformation.Border3DSize.Height
				);
			
			g.FillRectangle( SystemBrushes.Control, arrowRect );

			// The arrow button looks pressed (Inset) while the popup is shown and raised (Outset)
			// otherwise.
			ControlPaint.DrawBorder( g, arrowRect, SystemColors.Control, DroppedDown
			                                                             	? ButtonBorderStyle.Inset
			                                                             	: ButtonBorderStyle.Outset );
			
			DrawArrowGlyph( g, !Enabled );
		}

		private void DrawDisableState()
		{
			using ( Graphics g = CreateGraphics() )
			{
				PaintComboBoxBackground( g, SystemColors.Control );
				DrawComboBoxBorder( g, SystemColors.ControlDark );
				DrawComboBoxArrowNormal( g, true );
			}
		}

		private void PaintComboBoxBackground( Graphics g, Color backColor )
		{
			Rectangle rect = ClientRectangle;
			rect.Inflate( -1, -1 );
			g.FillRectangle( new SolidBrush( backColor ), rect );
		}
		
		private void DrawComboBoxBorder( Graphics g, Color color )
		{
			Pen pen = new Pen( new SolidBrush( color ), 1.0f );
			g.DrawRectangle( 
				pen,
				ClientRectangle.Left,
				ClientRectangle.Top,
				ClientRectangle.Width - 1,
				ClientRectangle.Height - 1 );
		}

		/// <summary>
		/// When enabled, it first wipes the enlarged box white through DrawComboBoxArrowSelected
		/// with erase, then fills the exact box. When disabled, it fills the enlarged box and draws
		/// a grey glyph.
		/// </summary>
		private void DrawComboBoxArrowNormal( Graphics g, bool disable )
		{
			int left, top, width, height;
			CalculateArrowBoxCoordinates( out left, out top, out width, out height );

			if ( !disable )
			{
				DrawComboBoxArrowSelected( g, true );
				
				g.FillRectangle( 
					new SolidBrush( ColorUtil.VSNetControlColor ),
					left, top, width, height
					);
			}
			else
			{
				// Fix for rendering artifacts
				// Simply leave the box border if the combo is disabled and just draw
				// the grayed-out glyph in the box center.
				g.FillRectangle( 
					new SolidBrush( ColorUtil.VSNetControlColor ),
					left - 1, top - 1, width + 2, height + 2
					);
			}

			DrawArrowGlyph( g, disable );
		}

		private void DrawComboBoxArrowSelected( Graphics g, bool erase )
		{
			int left, top, width, height;
			CalculateArrowBoxCoordinates( out left, out top, out width, out height );

			if ( !erase )
			{
				// Uses the pressed colour while the popup is shown and the selection colour
				// otherwise, each with a Highlight outline.
				if ( !DroppedDown )
				{
					g.FillRectangle( 
						new SolidBrush( ColorUtil.VSNetSelectionColor ),
						left - 1, top - 1, width + 2, height + 2
						);

					g.DrawRectangle( 
						new Pen( new SolidBrush( SystemColors.Highlight ), 1.0f ),
						left - 1, top - 2, width + 2, height + 3
						);
				}
				else
				{
					g.FillRectangle( 
						new SolidBrush( ColorUtil.VSNetPressedColor ),
						left - 1, top - 1, width + 2, height + 2
						);

					g.DrawRectangle( 
						new Pen( new SolidBrush( SystemColors.Highlight ), 1.0f ),
						left - 1, top - 1, width + 2, height + 3
						);
				}
			}
			else
			{
				g.FillRectangle( 
					Brushes.White,
					left - 1, top - 1, width + 2, height + 2
					);
			}

			DrawArrowGlyph( g, false );
		}

		/// <summary>
		/// Inset 2 pixels from the right, top and bottom. On a 231x29 toolbar control this gives
		/// left 217, top 2, width 12 and height 25.
		/// </summary>
		private void CalculateArrowBoxCoordinates( out int left, out int top, out int width, out int height )
		{
			Rectangle boxRect = ClientRectangle;

			if ( !myUseInToolbar )
			{
				width = SystemInformation.VerticalScrollBarWidth;
				left = boxRect.Right - width - 2;
				top = boxRect.Top + 2;
				height = boxRect.Height - 4;
			}
			else
			{
				width = AutoCompleteTextBox.ARROW_WIDTH;
				left = boxRect.Right - width - 2;
				top = boxRect.Top + 2;
				height = boxRect.Height - 4;
			}
		}

		/// <summary>
		/// Draws a small triangle below the box centre. Lookup modes above 0 add a short horizontal
		/// bar over it, and other modes a vertical stroke. For the box 217,2,12,25, the triangle is
		/// (221,14), (226,14), (223,17).
		/// </summary>
		private void DrawArrowGlyph( Graphics g, bool disable )
		{
			int left, top, width, height;
			CalculateArrowBoxCoordinates( out left, out top, out width, out height );

			// Arrow glyph
			Point[] arrowPoints =
				{
					new Point(
						left + width/2 - 2,
						top + height/2
						),
					new Point(
						left + width/2 + 3,
						top + height/2
						),
					new Point(
						left + width/2,
						top + height/2 - 1 + 4
						)
				};

			Point[] linePoints = new Point[2];
			if ( myLookupMode > 0 )
			{
				linePoints[0] = new Point(
					left + width/2 - 2,
					top + height/2 - 2 );

				linePoints[1] = new Point(
					left + width/2 + 2,
					top + height/2 - 2 );
			}
			else
			{
				linePoints[0] = new Point(
					left + width/2,
					top + height/2 - 4 );

				linePoints[1] = new Point(
					left + width/2,
					top + height/2 );
			}

			if ( disable )
			{
				Brush disableBrush = new SolidBrush( SystemColors.ControlDark );
				g.FillPolygon( disableBrush, arrowPoints );
				disableBrush.Dispose();

				Pen pen = new Pen( SystemColors.ControlDark );
				g.DrawLines( pen, linePoints );
				pen.Dispose();
			}
			else
			{
				g.FillPolygon( Brushes.Black, arrowPoints );
				g.DrawLines( Pens.Black, linePoints );
			}
		}

		#region IMessageFilter Members

		public bool PreFilterMessage(ref Message m)
		{
			// Clicks in the non-client area, such as a caption, hide the popup unless they land on
			// the popup itself.
			if ( m.Msg == API.WM_NCLBUTTONDOWN )
			{
				if ( !IsPopupWindow( m.HWnd ) )
					HideDropDown();
			}
			else if ( ( m.Msg == API.WM_LBUTTONDOWN ) || ( m.Msg == API.WM_RBUTTONDOWN ) )
			{
				// The click coordinates are relative to the window that received them. Clicks in
				// the popup are left alone; others are mapped to this control to test whether the
				// click fell outside it.
				Point p = new Point( m.LParam.ToInt32() );
				// FromHandle returns null for windows that are not WinForms controls; such clicks
				// hide the popup unless IsPopupWindow claims the window.
				Control target = Control.FromHandle( m.HWnd );

				if ( target == null )
				{
					if ( !IsPopupWindow( m.HWnd ) )
						HideDropDown();
				}
				else if ( !IsPopupWindow( m.HWnd ) )
				{
					p = target.PointToScreen( p );
					p = this.PointToClient( p );

					// Clicks inside this control's rectangle keep the popup open, so clicking in
					// the text box or on the arrow does not close it.
					if ( p.X < 0 || p.Y < 0 || p.X > this.Width || p.Y > this.Height )
					{
						HideDropDown();
					}
				}
			}

			// Always false, so every message still reaches its window; the filter only watches.
			return false;
		}

		private bool IsPopupWindow( IntPtr hWnd )
		{
			// FromChildHandle also resolves child windows to their owning control, so clicks on
			// the popup's inner list count as inside it.
			Control c = Control.FromChildHandle( hWnd );
			return ( c != null ) && ( myACPopup != null ) && myACPopup.Contains( c );
		}

		#endregion
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.myTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// myTextBox
			// 
			this.myTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.myTextBox.Location = new System.Drawing.Point( 1, 1 );
			this.myTextBox.Name = "myTextBox";
			this.myTextBox.Size = new System.Drawing.Size( 207, 13 );
			this.myTextBox.TabIndex = 0;
			// 
			// AutoCompleteTextBox
			// 
			this.Controls.Add( this.myTextBox );
			this.Name = "AutoCompleteTextBox";
			this.Size = new System.Drawing.Size( 231, 29 );
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The popup is a separate window the control owns, so it is disposed here with the
			// managed resources.
			if ( ( disposing ) && ( myACPopup != null ) )
			{
				myACPopup.Dispose();
				myACPopup = null;
			}

			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

	}
}
