/*
 * Shows the time alerts from AlertsManager as a grid. The AlertsGrid base gets that list, the name
 * "Time" and the header, and calls PaintRow for each row, which draws cells in header order. A
 * hidden TimeGridRowEditor is the in-place editor, and its height fixes the row height. The Day
 * column and the editor's day box describe the date as "Weekdays", "Today", "Tomorrow" or an
 * explicit date. CopyEditRowToEntry turns these back into a date that is fixed when the entry is
 * saved. A TimeDisplay change event repaints the grid, so the 12/24-hour format of the Time column
 * follows the current setting.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Header;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.Alerts {
	public class TimeGrid : AlertsGrid, DomObject {
		/// <summary>
		/// Holds no components here; Dispose disposes it only when it is non-null.
		/// </summary>
		private Container components = null; // dummy for disposal

		#region ctor
		/// <summary>
		/// Besides building the editor like the other alert grids, the constructor subscribes to
		/// the static TimeDisplay event so that time cells are redrawn when the display format
		/// changes.
		/// </summary>
		public TimeGrid( HeaderControl header ) : base( AlertsManager.Instance.TimeAlerts, "Time", header ) {
			// This call is required by the Windows.Forms designer.
			InitializeComponent();
			MenuFont.ImbueInto( this );

			SuspendLayout();
			// Create and add the right row editor.
			myEditRow = new TimeGridRowEditor();
			myEditRow.Visible = false;
			Controls.Add( myEditRow );
			myEditRow.PerformLayout();	// So that editrow gets height based on component heights.
			// The extra pixel holds the bottom frame line, drawn at top + myRowHeight - 1.
			myRowHeight = myEditRow.Height + 1;
			ResumeLayout( false );

			ConnectEditRowDelegates();

			TimeDisplay.TimeDisplayChanged += new TimeDisplayChanged(OnTimeDisplayChanged);
		}
		#endregion
		/// <summary>
		/// Static: one state shared by all TimeGrid instances through the DomObject members.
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
			// Replaces the shared state for every instance.
			ourGridState = new GridState();
		}
		#endregion DomObject
		#region Template States
		protected void OnTimeDisplayChanged() {
			// Only a repaint is needed, because PaintRow reads TimeDisplay.DefaultShowAMPM each
			// time it draws.
			Invalidate();
		}
		#endregion Template States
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
			this.Name = "TimeGrid";
			this.Size = new System.Drawing.Size( 488, 200 );
		}
		#endregion // Component Designer generated code
		#region Grid Virtuals Overridden
		protected override void PaintRow( Graphics g, int top, AlertEntry ae, bool current ) {
			AlertTimeEntry ate = ae as AlertTimeEntry;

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
			g.FillRectangle( back, 0, top, Width, myRowHeight );

			// Fill in columns in header order.
			HeaderItem []items = myHeader.LeafColumns;
			int x = 0;
			// x advances in the for header, so a continue in any case still moves past the current
			// column.
			for ( int i=0; i < items.Length; x += items[i].Width, i++ ) {
				Rectangle recter = new Rectangle( x, top, items[i].Width, myRowHeight-1 );
				switch ( (AlertsFieldTags)items[i].Tag ) {
					case AlertsFieldTags.FldEnabled: {
							// Centres a 13x13 box. In a 41-wide column with a 21-high row, it
							// starts at x + 13 and top + 4.
							Rectangle buttonerect = new Rectangle( x + ((items[i].Width - 13 - 1)/2), top + ((myRowHeight - 13)/2), 13, 13 );
							// Fill shows pointer state: hot-track when hovered with no active
							// entry, dark for active and hovered, control-dark for active but not
							// hovered, window colour otherwise.
							if ( ate == myHoverEntry && myActiveEntry == null ) {
								g.FillRectangle( SystemBrushes.HotTrack, buttonerect );
							} else if ( ate == myActiveEntry && ate == myHoverEntry ) {
								g.FillRectangle( SystemBrushes.WindowText, buttonerect );
							} else if ( ate == myActiveEntry && ate != myHoverEntry ) {
								g.FillRectangle( SystemBrushes.ControlDark, buttonerect );
							} else {
								g.FillRectangle( SystemBrushes.Window, buttonerect );
							}
							ControlPaint.DrawCheckBox( g, buttonerect, ( ate.Enabled ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat ) );
							continue;
						}
					case AlertsFieldTags.FldTime:
						recter.Inflate(-1, -2);
						// A time of 14:05 draws as "02:05 PM" when DefaultShowAMPM is set and as
						// "14:05" otherwise.
						g.DrawString( ate.Time.ToString(TimeDisplay.DefaultShowAMPM ? "hh:mm tt" : "HH:mm"), Font, fore, recter, new StringFormat());
						continue;
					case AlertsFieldTags.FldDay:
						recter.Inflate(-1, -2);
						// The label is worked out at paint time. An entry saved as "Tomorrow"
						// holds a fixed date, so it reads "Tomorrow" one day and "Today" the next,
						// and after that it shows the short date.
						if ( ate.Weekdays ) {
							g.DrawString("Weekdays", Font, fore, recter, new StringFormat());
						} else {
							if (ate.Date==DateTime.Today) {
								g.DrawString("Today", Font, fore, recter, new StringFormat());
							} else if (ate.Date==DateTime.Today + TimeSpan.FromDays(1)) {
								g.DrawString("Tomorrow", Font, fore, recter, new StringFormat());
							} else {
								g.DrawString(ate.Date.ToString("d"), Font, fore, recter, new StringFormat());
							}
						}
						continue;
					case AlertsFieldTags.FldDate:
						recter.Inflate(-1, -2);
						g.DrawString( ate.Date.ToString("d"), Font, fore, recter, new StringFormat());
						continue;
					case AlertsFieldTags.FldNote:
						recter.Inflate(-1, -2);
						g.DrawString( ate.Note, Font, fore, recter, new StringFormat());
						continue;
					case AlertsFieldTags.FldEMailSubject:
						recter.Inflate(-1, -2);
						g.DrawString( ate.EMailSubject, Font, fore, recter, new StringFormat());
						continue;
				}
			}
			// frame columns
			x = 0;
			// Draws separators between columns only, one pixel inside each right edge, so the last
			// column gets none.
			for ( int i=0; i < items.Length-1; i++ ) {
				g.DrawLine( SystemPens.Control, x + items[i].Width - 1, top, x + items[i].Width - 1, top + myRowHeight - 1 );
				x += items[i].Width;
			}
			// frame bottom
			g.DrawLine( SystemPens.Control, 0, top + myRowHeight - 1, Width, top + myRowHeight - 1 );
		} // end of PaintRow

		protected override void CopyEntryToEditRow( AlertEntry aent, GridRowEditor rowed ) {
			AlertTimeEntry ate = aent as AlertTimeEntry;
			TimeGridRowEditor ruez = rowed as TimeGridRowEditor;
			ruez.chkEnabled.Checked = ate.Enabled;
			ruez.dtpTime.Value = ate.Time;
			ruez.dtpDate.Value = ate.Date;
			// Picks the same day label that PaintRow shows. Any date other than today or tomorrow
			// selects the "mm/dd/yyyy" choice, which makes CopyEditRowToEntry read the date
			// picker.
			if ( ate.Weekdays ) {
				ruez.cbDay.Text = "Weekdays";
			} else if ( ate.Date == DateTime.Today ) {
				ruez.cbDay.Text = "Today";
			} else if ( ate.Date == DateTime.Today + TimeSpan.FromDays(1) ) {
				ruez.cbDay.Text = "Tomorrow";
			} else {
				ruez.cbDay.Text = "mm/dd/yyyy";
			}
			ruez.txtNote.Text = ate.Note;
			ruez.txtEMailSubject.Text = ate.EMailSubject;
		}
		protected override void CopyEditRowToEntry( GridRowEditor rowed, AlertEntry aent ) {
			AlertTimeEntry ate = aent as AlertTimeEntry;
			TimeGridRowEditor ruez = rowed as TimeGridRowEditor;
			ate.Enabled = ruez.chkEnabled.Checked;
			// Weekdays is set from the day text before Time is assigned, and AdjustWeekdaysDate
			// runs only after both are set.
			ate.Weekdays = ruez.cbDay.Text == "Weekdays";
			ate.Time = ruez.dtpTime.Value;
			if ( ate.Weekdays ) {
				ate.AdjustWeekdaysDate();
			} else if ( ruez.cbDay.Text == "Today" ) {
				ate.Date = DateTime.Today;
			} else if ( ruez.cbDay.Text == "Tomorrow" ) {
				ate.Date = DateTime.Today + TimeSpan.FromDays(1);
			} else if ( ruez.cbDay.Text == "mm/dd/yyyy" ) {
				ate.Date = ruez.dtpDate.Value;
			}
			ate.Note = ruez.txtNote.Text;
			ate.EMailSubject = ruez.txtEMailSubject.Text;
		}
		#endregion // Grid Virtuals Overridden
	}
} // end of namespace
