/*
 * Shows the news alerts from AlertsManager as a grid. The AlertsGrid base gets that list, the name
 * "News" and the header, and calls PaintRow for each row, which draws cells in the header's
 * leaf-column order. A hidden NewsGridRowEditor is the in-place editor, and its height fixes the
 * row height. CopyEntryToEditRow and CopyEditRowToEntry move an entry's fields into and out of
 * that editor. A StoryID of 0 stands for "no story": it is painted as an empty cell, shown as an
 * empty text box, and an empty box maps back to 0. One static GridState is shared by every
 * NewsGrid through the DomObject members.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Header;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.Alerts {
	public class NewsGrid : AlertsGrid, DomObject {
		/// <summary>
		/// Holds no components here; Dispose disposes it only when it is non-null.
		/// </summary>
		private Container components = null; // dummy for disposal

		#region ctor
		/// <summary>
		/// The editor is built, hidden and laid out before its height is read into myRowHeight. Its
		/// delegates are wired only after myEditRow is set.
		/// </summary>
		public NewsGrid( HeaderControl header ) : base( AlertsManager.Instance.NewsAlerts, "News", header ) {
			// This call is required by the Windows.Forms designer.
			InitializeComponent();
			MenuFont.ImbueInto( this );

			SuspendLayout();
			// Create and add the right row editor.
			myEditRow = new NewsGridRowEditor();
			myEditRow.Visible = false;
			Controls.Add( myEditRow );
			myEditRow.PerformLayout();	// So that editrow gets height based on component heights.
			// The added pixel is the row's bottom frame line, drawn at top + myRowHeight - 1.
			myRowHeight = myEditRow.Height + 1;
			ResumeLayout( false );

			ConnectEditRowDelegates();
		}
		#endregion
		/// <summary>
		/// Static: every NewsGrid instance passes this same state to the base's closing, activation
		/// and deactivation handlers.
		/// </summary>
		private static GridState	ourGridState = new GridState();
		#region DomObject
		//--------------- DomObject overrides --------------------
		public void OnClosing() {
			OnClosing( ourGridState );
		}

		// Called right before we are added to a tabstack
		public void onActivate( bool focus ) {
			onActivate( ourGridState, focus );
		}

		// Called right before we are removed from a tabstack
		public void onDeactivate() {
			onDeactivate( ourGridState );
		}

		// Called when DOMObjects are to reset their states
		public void ResetGridState() {
			// Swaps in a fresh state that all instances then share.
			ourGridState = new GridState();
		}
		#endregion DomObject
		/// Clean up any resources being used.
		protected override void Dispose( bool disposing ) {
			// Finalization is suppressed only on an explicit dispose.
			if( disposing ) GC.SuppressFinalize( this );
			if( disposing && (components != null) ) components.Dispose();
			base.Dispose( disposing );
		}
		#region Component Designer generated code
		/// <summary> Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
		private void InitializeComponent() {
			this.Name = "NewsGrid";
			this.Size = new System.Drawing.Size( 376, 152);
		}
		#endregion // Component Designer generated code
		#region Grid Virtuals Overridden
		protected override void PaintRow( Graphics g, int top, AlertEntry ae, bool current ) {
			AlertNewsEntry ane = ae as AlertNewsEntry;

			StringFormat left_sf  = new StringFormat();
			left_sf.Alignment = StringAlignment.Near;		left_sf.Trimming = StringTrimming.EllipsisCharacter;
			StringFormat right_sf  = new StringFormat();
			right_sf.Alignment = StringAlignment.Far;
			StringFormat center_sf  = new StringFormat();
			center_sf.Alignment = StringAlignment.Center;

			// Use appropriate colors for current or not row.
			Brush		fore;
			Brush		back;
			if ( current ) {
				if ( Focused ) {
					fore = SystemBrushes.HighlightText;
					back = SystemBrushes.Highlight;
				} else {
					fore = SystemBrushes.WindowText;
					back = SystemBrushes.Control;
				}
			} else {
				fore = SystemBrushes.WindowText;
				back = SystemBrushes.Window;
			}
			// Fills the full control width, so space right of the last column matches the row
			// colour.
			g.FillRectangle( back, 0, top, Width, myRowHeight );

			// Fill in columns in header order.
			HeaderItem []items = myHeader.LeafColumns;
			int x = 0;
			// x is advanced in the for header, so each continue still steps past the current
			// column's width.
			for ( int i=0; i < items.Length; x += items[i].Width, i++ ) {
				Rectangle recter = new Rectangle( x, top, items[i].Width, myRowHeight-1 );
				switch ( (AlertsFieldTags)items[i].Tag ) {
					case AlertsFieldTags.FldEnabled: {
							// Centres a 13x13 box. For a 30-wide column and a 19-high row, it
							// starts at x + 8 and top + 3.
							Rectangle buttonerect = new Rectangle( x + ((items[i].Width - 13 - 1)/2), top + ((myRowHeight - 13)/2), 13, 13 );
							// The fill reflects pointer state: hot-track for hover with no active
							// entry, dark for active and hovered, control-dark for active but not
							// hovered, window colour otherwise.
							if ( ane == myHoverEntry && myActiveEntry == null ) {
								g.FillRectangle( SystemBrushes.HotTrack, buttonerect );
							} else if ( ane == myActiveEntry && ane == myHoverEntry ) {
								g.FillRectangle( SystemBrushes.WindowText, buttonerect );
							} else if ( ane == myActiveEntry && ane != myHoverEntry ) {
								g.FillRectangle( SystemBrushes.ControlDark, buttonerect );
							} else {
								g.FillRectangle( SystemBrushes.Window, buttonerect );
							}
							ControlPaint.DrawCheckBox( g, buttonerect, ( ane.Enabled ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat ) );
							continue;
						}
					case AlertsFieldTags.FldKeywords:
						recter.Inflate(-1, -2);
						g.DrawString( ane.Keywords, Font, fore, recter, left_sf);
						continue;
					case AlertsFieldTags.FldService:
						recter.Inflate(-1, -2);
						g.DrawString( ane.Service, Font, fore, recter, left_sf);
						continue;
					case AlertsFieldTags.FldStoryID:
						recter.Inflate(-1, -2);
						// Zero is drawn as nothing, matching the empty text that
						// CopyEntryToEditRow puts in the editor for 0.
						if ( ane.StoryID != 0 ) {
							g.DrawString( ane.StoryID.ToString(), Font, fore, recter, right_sf);
						}
						continue;
					case AlertsFieldTags.FldAutoPrint: {
							// Sized from the system menu check size rather than a fixed 13 px, and
							// drawn with no hover or active fill.
							Rectangle buttonerect = new Rectangle( x + ((items[i].Width - SystemInformation.MenuCheckSize.Width - 1)/2), top + ((myRowHeight - SystemInformation.MenuCheckSize.Height)/2), SystemInformation.MenuCheckSize.Width, SystemInformation.MenuCheckSize.Height );
							ControlPaint.DrawCheckBox( g, buttonerect, ( ane.AutoPrint ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat ) );
							continue;
						}
					case AlertsFieldTags.FldNote:
						recter.Inflate(-1, -2);
						g.DrawString( ane.Note, Font, fore, recter, left_sf);
						continue;
					case AlertsFieldTags.FldEMailSubject:
						recter.Inflate(-1, -2);
						g.DrawString( ane.EMailSubject, Font, fore, recter, left_sf);
						continue;
				}
			}
			// frame columns
			x = 0;
			// Separators go between columns only, one pixel inside each column's right edge, so
			// the last column gets none.
			for ( int i=0; i < items.Length-1; i++ ) {
				g.DrawLine( SystemPens.Control, x + items[i].Width - 1, top, x + items[i].Width - 1, top + myRowHeight - 1 );
				x += items[i].Width;
			}
			// frame bottom
			g.DrawLine( SystemPens.Control, 0, top + myRowHeight - 1, Width, top + myRowHeight - 1 );
		} // end of PaintRow

		protected override void CopyEntryToEditRow( AlertEntry aent, GridRowEditor rowed ) {
			AlertNewsEntry ane = aent as AlertNewsEntry;
			NewsGridRowEditor ruez = rowed as NewsGridRowEditor;
			ruez.chkEnabled.Checked = ane.Enabled;
			ruez.txtKeywords.Text = ane.Keywords;
			ruez.cbService.Text = ane.Service;
			// A StoryID of 0 becomes an empty box, so a round trip through the editor keeps 0.
			ruez.txtStoryID.Text = ane.StoryID != 0  ?  ane.StoryID.ToString() : "";
			ruez.chkAutoPrint.Checked = ane.AutoPrint;
			ruez.txtNote.Text = ane.Note;
			ruez.txtEMailSubject.Text = ane.EMailSubject;
		}
		/// <summary>
		/// Keywords are trimmed on the way back, so surrounding spaces typed in the editor are not
		/// stored. The other text fields are copied as typed.
		/// </summary>
		protected override void CopyEditRowToEntry( GridRowEditor rowed, AlertEntry aent ) {
			AlertNewsEntry ane = aent as AlertNewsEntry;
			NewsGridRowEditor ruez = rowed as NewsGridRowEditor;
			ane.Enabled = ruez.chkEnabled.Checked;
			ane.Keywords = ruez.txtKeywords.Text.Trim();
			ane.Service = ruez.cbService.Text;
			// A blank box maps back to 0. Non-blank text has passed FieldValidate, so UInt32.Parse
			// takes it.
			if ( ruez.txtStoryID.Text.Trim() != "" ) {
				ane.StoryID = UInt32.Parse( ruez.txtStoryID.Text );
			} else {
				ane.StoryID = 0;
			}
			ane.AutoPrint = ruez.chkAutoPrint.Checked;
			ane.Note = ruez.txtNote.Text;
			ane.EMailSubject = ruez.txtEMailSubject.Text;
		}
		#endregion // Grid Virtuals Overridden
	}
} // end of namespace
