using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Header;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.PlugIn;

namespace DalleZo.Avalanche.Alerts {
	/// <summary>
	/// Grid for price alerts on symbols. Rows come from the manager's price alert list, and each
	/// row is edited in place by a PriceGridRowEditor overlaid on the current row.
	/// </summary>
	public class PriceGrid : AlertsGrid, DomObject {
		private Container components = null; // dummy for disposal

		#region ctor
		public PriceGrid( HeaderControl header ) : base( AlertsManager.Instance.PriceAlerts, "Price", header ) {
			// This call is required by the Windows.Forms designer.
			InitializeComponent();
			MenuFont.ImbueInto( this );

			SuspendLayout();
			// Create and add the right row editor.
			myEditRow = new PriceGridRowEditor( ToolbarBuilder.SymbolHistory );
			myEditRow.Visible = false;
			Controls.Add( myEditRow );
			myEditRow.PerformLayout();	// So that editrow gets height based on component heights.
			// Row height follows the editor's laid-out height plus one pixel for the bottom frame
			// line painted in PaintRow, so the editor covers a row exactly. This needs the
			// PerformLayout call before it.
			myRowHeight = myEditRow.Height + 1;
			ResumeLayout( false );

			// Called last, after myEditRow is created and added, so it has an editor to connect
			// to.
			ConnectEditRowDelegates();
		}
		#endregion
		/// <summary>
		/// Static, so every PriceGrid shares one state. The state outlives a single instance across
		/// tab switches until ResetGridState replaces it.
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
			// Instances that already exist keep working. Later calls pass the fresh state object.
			ourGridState = new GridState();
		}
		#endregion DomObject
		#region API

		// Used for adding a new entry from external source with pre-filled symbol field.
		public void AddNewEntryExternal( string symbol ) {
			AddNewEntry();
			// AddNewEntry is expected to have opened the row editor, so the symbol box can be
			// filled and selected for immediate overtyping.
			SymbolEditWithHistory tb = ((PriceGridRowEditor)myEditRow).cbSymbol;
			tb.Text = symbol;
			tb.SelectAll();
		}

		#endregion API
		/// Clean up any resources being used.
		protected override void Dispose( bool disposing ) {
			// Suppressing finalization here keeps the finalizer from running again after an
			// explicit dispose.
			if( disposing ) GC.SuppressFinalize( this );
			if( disposing && (components != null) ) components.Dispose();
			base.Dispose( disposing );
		}
		#region Component Designer generated code
		/// <summary> Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
		private void InitializeComponent() {
			this.Name = "PriceGrid";
			this.Size = new System.Drawing.Size( 480, 208 );
		}
		#endregion // Component Designer generated code
		#region Grid Virtuals Overridden
		/// <summary>
		/// Paints one row at vertical offset top. Columns follow the header's current leaf order
		/// and widths, so reordering or resizing the header changes the layout without code
		/// changes. Tags not handled by the switch leave their cell as background only.
		/// </summary>
		protected override void PaintRow( Graphics g, int top, AlertEntry ae, bool current ) {
			AlertPriceEntry ape = ae as AlertPriceEntry;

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
			// The background covers the full control width, so space to the right of the last
			// column matches the row colour.
			g.FillRectangle( back, 0, top, Width, myRowHeight );

			// Fill in columns in header order.
			HeaderItem []items = myHeader.LeafColumns;
			int x = 0;
			for ( int i=0; i < items.Length; x += items[i].Width, i++ ) {
				Rectangle recter = new Rectangle( x, top, items[i].Width, myRowHeight-1 );
				switch ( (AlertsFieldTags)items[i].Tag ) {
					case AlertsFieldTags.FldEnabled: {
							// A 13x13 box is centred in the cell. The extra -1 leaves room for the
							// column separator drawn on the cell's last pixel. For a 40-pixel
							// column the box starts at x + 13.
							Rectangle buttonerect = new Rectangle( x + ((items[i].Width - 13 - 1)/2), top + ((myRowHeight - 13)/2), 13, 13 );
							// The fill gives hover and press feedback. Hover alone shows the
							// hot-track colour. When pressed, the fill is dark while the pointer
							// stays on the row and lighter once it leaves.
							if ( ape == myHoverEntry && myActiveEntry == null ) {
								g.FillRectangle( SystemBrushes.HotTrack, buttonerect );
							} else if ( ape == myActiveEntry && ape == myHoverEntry ) {
								g.FillRectangle( SystemBrushes.WindowText, buttonerect );
							} else if ( ape == myActiveEntry && ape != myHoverEntry ) {
								g.FillRectangle( SystemBrushes.ControlDark, buttonerect );
							} else {
								g.FillRectangle( SystemBrushes.Window, buttonerect );
							}
							ControlPaint.DrawCheckBox( g, buttonerect, ( ape.Enabled ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat ) );
							continue;
						}
					case AlertsFieldTags.FldSymbol:
						recter.Inflate(-1, -2);
						// A 4x4 status square sits at the left of the symbol cell. The text shifts
						// 5 pixels right to clear it, even for a status that is neither warning
						// nor error.
						if ( ape.StatusCode != StatusCode.None ) {
							Rectangle smrect = new Rectangle( recter.Left, recter.Top + ((recter.Height - 4)/2), 4, 4 );
							if ( ape.StatusCode == StatusCode.Warning ) {
								g.FillRectangle( Brushes.Orange, smrect );
							} else if ( ape.StatusCode == StatusCode.Error ) {
								g.FillRectangle( Brushes.Red, smrect );
							}
							recter.X += 5;
							recter.Width -= 5;
						}
						g.DrawString( ape.ToString(), Font, fore, recter, left_sf);
						continue;
					case AlertsFieldTags.FldField:
						recter.Inflate(-1, -2);
						g.DrawString( ape.Field, Font, fore, recter, left_sf);
						continue;
					case AlertsFieldTags.FldCurrentValue:
						recter.Inflate(-1, -2);
						g.DrawString( ape.CurrentValue, Font, fore, recter, right_sf);
						continue;
					case AlertsFieldTags.FldAbove:
						recter.Inflate(-1, -2);
						g.DrawString( ape.ValueAbove, Font, fore, recter, center_sf);
						continue;
					case AlertsFieldTags.FldBelow:
						recter.Inflate(-1, -2);
						g.DrawString( ape.ValueBelow, Font, fore, recter, right_sf);
						continue;
					case AlertsFieldTags.FldNote:
						recter.Inflate(-1, -2);
						g.DrawString( ape.Note, Font, fore, recter, left_sf);
						continue;
					case AlertsFieldTags.FldEMailSubject:
						recter.Inflate(-1, -2);
						g.DrawString( ape.EMailSubject, Font, fore, recter, left_sf);
						continue;
				} // end of switch
			} // end of for
			// frame columns
			x = 0;
			// Every column except the last gets a separator. The last column is left open to the
			// control edge.
			for ( int i=0; i < items.Length-1; i++ ) {
				g.DrawLine( SystemPens.Control, x + items[i].Width - 1, top, x + items[i].Width - 1, top + myRowHeight - 1 );
				x += items[i].Width;
			}
			// frame bottom
			g.DrawLine( SystemPens.Control, 0, top + myRowHeight - 1, Width, top + myRowHeight - 1 );
		} // end of PaintRow

		protected override void CopyEntryToEditRow( AlertEntry aent, GridRowEditor rowed ) {
			AlertPriceEntry ape = aent as AlertPriceEntry;
			PriceGridRowEditor ruez = rowed as PriceGridRowEditor;
			ruez.chkEnabled.Checked = ape.Enabled;
			ruez.cbSymbol.Text = ape.Symbol;
			ruez.cbField.Text = ape.Field;
			// The current value stays blank here because it can only be shown once the symbol is
			// resolved.
			ruez.laValue.Text = "";		//we can not fill this field before we Replan symbol field.
			ruez.txtValueAbove.Text = ape.ValueAbove;
			ruez.txtValueBelow.Text = ape.ValueBelow;
			ruez.txtNote.Text = ape.Note;
			ruez.txtEMailSubject.Text = ape.EMailSubject;
			// Called after all fields are filled, so the editor sees a complete set of values.
			ruez.NewValuesSet();
		}
		protected override void CopyEditRowToEntry( GridRowEditor rowed, AlertEntry aent ) {
			AlertPriceEntry ape = aent as AlertPriceEntry;
			PriceGridRowEditor ruez = rowed as PriceGridRowEditor;
			ape.Enabled = ruez.chkEnabled.Checked;
			ape.Symbol = ruez.cbSymbol.Text;
			ape.Field = ruez.cbField.Text;
			// Cleared so a stale value for a previous symbol is never shown. It is filled again
			// once the entry has been checked.
			ape.CurrentValue = "";		//we will fill it in later after we realy verified the valid entry.
			ape.ValueAbove = ruez.txtValueAbove.Text;
			// The text and its parsed double are stored together. Both come from the editor so
			// they cannot drift apart.
			ape.DoubleValAbove = ruez.FieldValueAbove;
			ape.ValueBelow = ruez.txtValueBelow.Text;
			ape.DoubleValBelow = ruez.FieldValueBelow;
			ape.Note = ruez.txtNote.Text;
			ape.EMailSubject = ruez.txtEMailSubject.Text;
		}

		// PopUpMenu management
		protected override MenuItem[] GetSpecificMenuItems( AlertEntry aent ) {
			AlertPriceEntry ape = aent as AlertPriceEntry;
			// Only a non-blank symbol gets symbol-specific menu items. Otherwise an empty array is
			// returned rather than null.
			if ( ape != null && ape.Symbol != null && ape.Symbol.Trim() != "" ) {
				return PopUpMenuManager.Instance.GetMenuItemsForSingle( AlertsTemplate.Instance, ape.Symbol );
			}
			return new MenuItem[0];
		}
		#endregion // Grid Virtuals Overridden
	}
} // end of namespace
