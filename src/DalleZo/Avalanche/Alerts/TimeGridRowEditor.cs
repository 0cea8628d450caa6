/*
 * Edits one time alert row: a time picker, a day combo and a date picker, beside the enabled
 * check, note and e-mail subject held by GridRowEditor. The constructor sets the time format from
 * TimeDisplay and subscribes to its change event, then fills the day combo from
 * AlertsFields.DayItems. Choosing a day in the combo drives the date picker, setting and locking
 * it for fixed choices and unlocking it for free entry. Column layout and tag/control mapping
 * follow the same scheme as NewsGridRowEditor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Alerts {
	public class TimeGridRowEditor : GridRowEditor {
		public  CroppedCombo		cbDay;
		public  CroppedDateTimePicker	dtpDate;
		public  CroppedDateTimePicker	dtpTime;
		
		private System.ComponentModel.Container components = null;

		public TimeGridRowEditor() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			DalleZo.Windows.Forms.Utility.MenuFont.ImbueInto( this );
			// This overrides the designer's "HH:mm". With AM/PM shown, 16:08 displays as 4:08 PM;
			// otherwise it displays as 16:08. OnTimeDisplayChanged applies the same two formats.
			dtpTime.CustomFormat = TimeDisplay.DefaultShowAMPM ? "h:mm tt" : "H:mm";
			TimeDisplay.TimeDisplayChanged += new TimeDisplayChanged( OnTimeDisplayChanged );
			FinishInitializing();
			cbDay.Items.AddRange( AlertsFields.DayItems );
		}
		public override Control DefaultSelectableControl { get { return dtpTime; } }

		#region Overrides
		public override void NewValuesSet() {
		}
		/// <summary>
		/// Time, day and date all come from pickers or a fixed list, so no field here is checked
		/// and the row always passes.
		/// </summary>
		public override bool FieldValidate( bool showNotificationWindow ) {
			return true;
		}
		/// <summary>
		/// Only a leading digit is forwarded, so "7" starts time entry and a letter is dropped. val
		/// must be non-empty, because Char.IsDigit throws for index 0 of an empty string.
		/// </summary>
		public override void PassAlphaNumeric( string val ) {
			if( Char.IsDigit( val, 0 ) ) {
				dtpTime.ProcessChar( val[0] );
			}
		}
		public override void SetColumnsAndWidths( DalleZo.Avalanche.Header.HeaderItem[] hItems ) {
			if( hItems.Length != Controls.Count ) {
				return;
			}
			base.SetColumnsAndWidths( hItems );
			int left = 0;
			// left is the running sum of preceding column widths, and each control is inset from
			// its column edge.
			for( int i = 0; i < hItems.Length; left += hItems[i].Width, ++i ) {
				int width = hItems[i].Width;
				switch( ( AlertsFieldTags ) hItems[i].Tag ) {
					case AlertsFieldTags.FldEnabled:
						chkEnabled.Left = left + 1;
						chkEnabled.Width = width - 3;
						break;
					case AlertsFieldTags.FldTime:
						dtpTime.Left = left + 1;
						dtpTime.Width = width - 2;
						break;
					case AlertsFieldTags.FldDay:
						cbDay.Left = left + 1;
						cbDay.Width = width - 2;
						break;
					case AlertsFieldTags.FldDate:
						dtpDate.Left = left + 1;
						dtpDate.Width = width - 2;
						break;
                    case AlertsFieldTags.FldNote:
						txtNote.Left = left + 2;
                        txtNote.Width = width - 3;
						break;
                    case AlertsFieldTags.FldEMailSubject:
						txtEMailSubject.Left = left + 2;
                        txtEMailSubject.Width = width - 3;
						break;
				}
			}
			this.Refresh();
		}
		protected void OnTimeDisplayChanged() {
			dtpTime.CustomFormat = TimeDisplay.DefaultShowAMPM ? "h:mm tt" : "H:mm";
		}
        protected override AlertsFieldTags GetFieldTagForControl( Control control ) {
            if( control == chkEnabled ) { return AlertsFieldTags.FldEnabled; }
			if( control == dtpTime) { return AlertsFieldTags.FldTime; }
			if( control == cbDay) { return AlertsFieldTags.FldDay; }
			if( control == dtpDate ) { return AlertsFieldTags.FldDate; }
			if( control == txtNote ) { return AlertsFieldTags.FldNote; }
			if( control == txtEMailSubject ) { return AlertsFieldTags.FldEMailSubject; }
			return AlertsFieldTags.FldNone;
		}
        protected override Control GetControlForFieldTag( AlertsFieldTags tag ) {
            switch( tag ) {
                case AlertsFieldTags.FldEnabled: return chkEnabled;
                case AlertsFieldTags.FldTime: return dtpTime;
                case AlertsFieldTags.FldDay: return cbDay;
                case AlertsFieldTags.FldDate: return dtpDate;
                case AlertsFieldTags.FldNote: return txtNote;
                case AlertsFieldTags.FldEMailSubject: return txtEMailSubject;
                default: return null;
            }
        }
		#endregion

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				GC.SuppressFinalize( this );
			}
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.cbDay = new CroppedCombo();
            this.dtpDate = new CroppedDateTimePicker();
            this.dtpTime = new CroppedDateTimePicker();
            this.SuspendLayout();
            //
            // cbDay
            //
            this.cbDay.Location = new System.Drawing.Point( 176, 0 );
            this.cbDay.Name = "cbDay";
            this.cbDay.Size = new System.Drawing.Size( 72, 17 );
            this.cbDay.TabIndex = 3;
            this.cbDay.Sorted = false;
            this.cbDay.KeyHandler += new KeyHandlerType( OnHandleKey );
            this.cbDay.DataChanged += new EventHandler( AnythingChanged );
            //
            // dtpDate
            //
            this.dtpDate.CustomFormat = null;
            this.dtpDate.Format = DateTimePickerFormat.Short;
            this.dtpDate.Location = new System.Drawing.Point( 272, 0 );
            this.dtpDate.Name = "dtpDate";
            this.dtpDate.ShowUpDown = true;
            this.dtpDate.Size = new System.Drawing.Size( 104, 17 );
            this.dtpDate.TabIndex = 4;
            this.dtpDate.Value = new DateTime( 2003, 2, 5, 16, 8, 0, 473 );
            this.dtpDate.DataChanged += new EventHandler( AnythingChanged );
            //
            // dtpTime
            //
            this.dtpTime.CustomFormat = "HH:mm";
            this.dtpTime.Format = DateTimePickerFormat.Custom;
            this.dtpTime.Location = new System.Drawing.Point( 96, 0 );
            this.dtpTime.Name = "dtpTime";
            this.dtpTime.ShowUpDown = true;
            this.dtpTime.Size = new System.Drawing.Size( 72, 17 );
            this.dtpTime.TabIndex = 2;
            this.dtpTime.Value = new DateTime( 2003, 2, 3, 19, 43, 28, 648 );
            this.dtpTime.DataChanged += new EventHandler( AnythingChanged );
            // 
            // TimeGridRowEditor
            // 
            this.BackColor = SystemColors.Window;
            this.Controls.AddRange( new Control[]
                                        {
                                            this.dtpDate,
                                            this.dtpTime,
                                            this.cbDay
                                        } );
            this.Name = "TimeGridRowEditor";
            this.Size = new System.Drawing.Size( 728, 23 );
            this.ResumeLayout( false );
        }
		#endregion
		protected override void AnythingChanged( object sender, EventArgs e ) {
			base.AnythingChanged( sender, e );
			// A change raised with either the wrapper or its inner combo as sender counts as a day
			// change.
			if( sender == cbDay || sender == cbDay.UnderlyingCombo ) {
				OnDayChanged();
			}
		}
		/// <summary>
		/// "Today" sets the date to midnight today and locks the picker. "Tomorrow" adds one day,
		/// which rolls over month and year ends, and also locks it. "mm/dd/yyyy" unlocks the picker
		/// and leaves its value as is.
		/// </summary>
		private void OnDayChanged() {
			if( cbDay.Text == "Today" ) {
				dtpDate.Value = DateTime.Today;
				dtpDate.Refresh();
				dtpDate.Enabled = false;
				return;
			}
			if( cbDay.Text == "Tomorrow" ) {
				dtpDate.Value = DateTime.Today + new TimeSpan( 1, 0, 0, 0 );
				dtpDate.Refresh();
				dtpDate.Enabled = false;
				return;
			}
			if( cbDay.Text == "mm/dd/yyyy" ) {
				dtpDate.Enabled = true;
				return;
			}
			// Any other day entry keeps the current date value but locks the picker.
			dtpDate.Refresh();
			dtpDate.Enabled = false;
		}
	}
}
