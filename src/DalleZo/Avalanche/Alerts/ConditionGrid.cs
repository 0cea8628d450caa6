/*
 * Shows the condition alerts from AlertsManager as a grid. The AlertsGrid base gets that alert
 * list, the name "Condition" and the header, and calls PaintRow for each row, which draws the
 * entry's cells in the header's leaf-column order. One hidden ConditionGridRowEditor, fed with the
 * condition history, is the in-place editor. CopyEntryToEditRow loads an entry into it and
 * CopyEditRowToEntry writes the edited values back. The editor's laid-out height sets the height
 * of every painted row. The DomObject members pass the base one static GridState, so all
 * ConditionGrid instances share it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Header;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.Alerts {
	/// <summary>
	/// Primary exported class for ConditionGrid
	/// </summary>
	public class ConditionGrid : AlertsGrid, DomObject {
		/// <summary>
		/// Holds no components here; Dispose disposes it only when it is non-null.
		/// </summary>
		private Container components = null; // dummy for disposal

		#region ctor
		/// <summary>
		/// The editor must exist and be laid out before myRowHeight is read. Its delegates can be
		/// connected only after myEditRow is assigned.
		/// </summary>
		public ConditionGrid( HeaderControl header ) : base( AlertsManager.Instance.ConditionAlerts, "Condition", header ) {
			// This call is required by the Windows.Forms designer.
			InitializeComponent();
			MenuFont.ImbueInto( this );

			SuspendLayout();
			// Create and add the right row editor.
			myEditRow = new ConditionGridRowEditor( AlertsManager.Instance.ConditionHistory );
			myEditRow.Visible = false;
			Controls.Add( myEditRow );
			myEditRow.PerformLayout();	// So that editrow gets height based on component heights.
			// The extra pixel leaves room for the bottom frame line, which PaintRow draws at top +
			// myRowHeight - 1.
			myRowHeight = myEditRow.Height + 1;
			ResumeLayout( false );

			ConnectEditRowDelegates();
		}
		#endregion
		/// <summary>
		/// Static, so every ConditionGrid passes the same state to the base's closing, activation
		/// and deactivation logic.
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
			// Replaces the shared state for all instances, not only for this one.
			ourGridState = new GridState();
		}
		#endregion DomObject
		/// Clean up any resources being used.
		protected override void Dispose( bool disposing ) {
			// Suppressing finalization only on an explicit dispose keeps the finalizer path
			// unchanged.
			if( disposing ) GC.SuppressFinalize( this );
			if( disposing && (components != null) ) components.Dispose();
			base.Dispose( disposing );
		}
		#region Component Designer generated code
		/// <summary> Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
		private void InitializeComponent() {
			this.Name = "ConditionGrid";
			this.Size = new System.Drawing.Size( 480, 208 );
		}
		#endregion // Component Designer generated code
		#region Grid Virtuals Overridden
		protected override void PaintRow( Graphics g, int top, AlertEntry ae, bool current ) {
			AlertConditionEntry ace = ae as AlertConditionEntry;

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
			// The background spans the whole control width, so the area right of the last column
			// gets the row colour too.
			g.FillRectangle( back, 0, top, Width, myRowHeight );

			// Fill in columns in header order.
			HeaderItem []items = myHeader.LeafColumns;
			int x = 0;
			// x advances in the loop header, so each case's continue still moves x past the
			// current column.
			for ( int i=0; i < items.Length; x += items[i].Width, i++ ) {
				Rectangle recter = new Rectangle( x, top, items[i].Width, myRowHeight-1 );
				switch ( (AlertsFieldTags)items[i].Tag ) {
					case AlertsFieldTags.FldEnabled: {
							// Centres a 13x13 box in the cell. With a column width of 40 and a row
							// height of 20, it starts at x + 13 and top + 3.
							Rectangle buttonerect = new Rectangle( x + ((items[i].Width - 13 - 1)/2), top + ((myRowHeight - 13)/2), 13, 13 );
							// The box fill shows pointer state: hot-track when hovered with no
							// active entry, dark while the active entry is also hovered,
							// control-dark when the active entry is no longer hovered, window
							// colour otherwise.
							if ( ace == myHoverEntry && myActiveEntry == null ) {
								g.FillRectangle( SystemBrushes.HotTrack, buttonerect );
							} else if ( ace == myActiveEntry && ace == myHoverEntry ) {
								g.FillRectangle( SystemBrushes.WindowText, buttonerect );
							} else if ( ace == myActiveEntry && ace != myHoverEntry ) {
								g.FillRectangle( SystemBrushes.ControlDark, buttonerect );
							} else {
								g.FillRectangle( SystemBrushes.Window, buttonerect );
							}
							ControlPaint.DrawCheckBox( g, buttonerect, ( ace.Enabled ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat ) );
							continue;
						}
					case AlertsFieldTags.FldExpression:
						recter.Inflate(-1, -2);
						// A 4x4 marker sits vertically centred at the cell's left edge (orange for
						// Warning, red for Error), and the text moves 5 px right past it.
						if ( ace.StatusCode != StatusCode.None ) {
							Rectangle smrect = new Rectangle( recter.Left, recter.Top + ((recter.Height - 4)/2), 4, 4 );
							if ( ace.StatusCode == StatusCode.Warning ) {
								g.FillRectangle( Brushes.Orange, smrect );
							} else if ( ace.StatusCode == StatusCode.Error ) {
								g.FillRectangle( Brushes.Red, smrect );
							}
							recter.X += 5;
							recter.Width -= 5;
						}
						g.DrawString( ace.ToString(), Font, fore, recter, left_sf);
						continue;
					case AlertsFieldTags.FldNote:
						recter.Inflate(-1, -2);
						g.DrawString( ace.Note, Font, fore, recter, left_sf);
						continue;
					case AlertsFieldTags.FldEMailSubject:
						recter.Inflate(-1, -2);
						g.DrawString( ace.EMailSubject, Font, fore, recter, left_sf);
						continue;
				}
			}
			// frame columns
			x = 0;
			// Stops one short of the last column, so separators are drawn only between columns, at
			// each column's right edge minus one pixel.
			for ( int i=0; i < items.Length-1; i++ ) {
				g.DrawLine( SystemPens.Control, x + items[i].Width - 1, top, x + items[i].Width - 1, top + myRowHeight - 1 );
				x += items[i].Width;
			}
			// frame bottom
			g.DrawLine( SystemPens.Control, 0, top + myRowHeight - 1, Width, top + myRowHeight - 1 );
		} // end of PaintRow

		protected override void CopyEntryToEditRow( AlertEntry aent, GridRowEditor rowed ) {
			AlertConditionEntry ace = aent as AlertConditionEntry;
			ConditionGridRowEditor ruez = rowed as ConditionGridRowEditor;
			ruez.chkEnabled.Checked = ace.Enabled;
			ruez.cbExpression.Text = ace.Expression;
			ruez.txtNote.Text = ace.Note;
			ruez.txtEMailSubject.Text = ace.EMailSubject;
			// Called last, once every control holds the entry's values.
			ruez.NewValuesSet();
		}
		/// <summary>
		/// Copies control text as it stands, with no trimming, so the entry gets exactly what the
		/// editor shows.
		/// </summary>
		protected override void CopyEditRowToEntry( GridRowEditor rowed, AlertEntry aent ) {
			AlertConditionEntry ace = aent as AlertConditionEntry;
			ConditionGridRowEditor ruez = rowed as ConditionGridRowEditor;
			ace.Enabled = ruez.chkEnabled.Checked;
			ace.Expression = ruez.cbExpression.Text;
			ace.Note = ruez.txtNote.Text;
			ace.EMailSubject = ruez.txtEMailSubject.Text;
		}
		#endregion // Grid Virtuals Overridden
	}
} // end of namespace
