/*
 * Edits one news alert row in the alerts grid: keywords, news service, story ID and an auto-print
 * check, beside the enabled check, note and e-mail subject held by GridRowEditor. The constructor
 * fills the service combo from the AlertsManager singleton and subscribes to its service-name
 * event so the list is rebuilt on change, and Dispose removes that subscription.
 * SetColumnsAndWidths places each control under its header column by tag, and two overrides
 * translate between tags and controls. AnythingChanged keeps keywords and story ID mutually
 * exclusive, and FieldValidate enforces the same rule plus a numeric story ID.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using DalleZo.Windows.Forms;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Header;

namespace DalleZo.Avalanche.Alerts {
    public class NewsGridRowEditor : GridRowEditor {
        public  AllCapsTextBox	            txtKeywords;

        public  CroppedCombo                cbService;
        public  NumericPassControlTextBox   txtStoryID;
        public  CheckBox                    chkAutoPrint;

        private System.ComponentModel.Container components = null;

        public NewsGridRowEditor() {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            MenuFont.ImbueInto( this );
            // The subscription is made before the first fill, so a later names change always
            // rebuilds the combo from the manager's current list.
            AlertsManager.Instance.NewsServiceNamesChangedEvent += new NewsServiceNamesChanged( OnServiceNamesChanged );
            FinishInitializing();
            cbService.Items.AddRange( AlertsManager.Instance.NewsServiceNames );
        }
        /// <summary>
        /// Keywords is disabled only while the story ID has text (see AnythingChanged), and in that
        /// case focus defaults to the story ID instead.
        /// </summary>
        public override Control DefaultSelectableControl { get { return txtKeywords.Enabled ? txtKeywords : txtStoryID; } }
        /// <summary>
        /// Clearing first keeps the combo from collecting duplicates when the names are reloaded.
        /// </summary>
        private void OnServiceNamesChanged() {
            cbService.Items.Clear();
            cbService.Items.AddRange( AlertsManager.Instance.NewsServiceNames );
        }
        /// <summary>
        /// The row fails when both fields are blank, when only a story ID is given while the
        /// service is the all-services entry, or when the story ID is not a number that fits a
        /// UInt32, such as pasted letters or "5000000000". On failure the error control and text
        /// are recorded and focus moves to the field to correct.
        /// </summary>
        public override bool FieldValidate( bool showErrorNotification ) {
            // Non-blank keywords skip this block entirely and go on to the story ID and keyword
            // checks.
            if( txtKeywords.Text.Trim() == "" && ( txtStoryID.Text.Trim() == "" || cbService.Text == AlertsManager.NEWS_ALLSERVICES ) ) {
                if( txtStoryID.Text.Trim() == "" ) {
                    if( showErrorNotification ) {
                        InputValidator.ShowHint( " ", 0, "Either Keywords or Story ID field must be filled", true, txtKeywords );
                    }
                    myErrorControl = txtKeywords;
                    myErrorDesc = "either Keywords or Story ID field must be filled";
                    ActiveControl = txtKeywords;
                } else {
                    if( showErrorNotification ) {
                        InputValidator.ShowHint( " ", 0, "A specific Service must be selected", true, cbService );
                    }
                    myErrorDesc = "a specific Service must be selected";
                    myErrorControl = cbService;
                    ActiveControl = cbService;
                    cbService.FocusComboBox();
                }
                return false;
            }
            uint storyID;
            // A blank story ID passes. Only whether the text parses matters, and the parsed value
            // is discarded.
            if( txtStoryID.Text.Trim() != "" && !UInt32.TryParse( txtStoryID.Text, out storyID ) ) {
                if( showErrorNotification ) {
                    InputValidator.ShowHint( txtStoryID.Text, 0, "Story ID must be a number from 0 to " + UInt32.MaxValue, true, txtStoryID );
                }
                myErrorDesc = "the Story ID must be a number from 0 to " + UInt32.MaxValue;
                myErrorControl = txtStoryID;
                ActiveControl = txtStoryID;
                return false;
            }
            // AlertsManager reports bad keywords by throwing, and the exception message becomes
            // both the hint and the stored error description.
            if( txtKeywords.Text.Trim() != "" ) {
                try {
                    AlertsManager.Instance.ValidateNewsKeywords( txtKeywords.Text.Trim() );
                } catch( Exception e ) {
                    if( showErrorNotification ) {
                        InputValidator.ShowHint( txtKeywords.Text, 0, e.Message, true, txtKeywords );
                    }
                    myErrorDesc = e.Message;
                    myErrorControl = txtKeywords;
                    ActiveControl = txtKeywords;
					return false;
                }
			}
			return true;
        }

        /// <summary>
        /// The keystroke that started editing replaces any keywords text.
        /// </summary>
        public override void PassAlphaNumeric( string val ) {
            txtKeywords.Text = val;
            txtKeywords.SelectionStart = 1;     // just after the char
        }
        public override void SetColumnsAndWidths( HeaderItem[] hItems ) {
            // Layout runs only when the header has exactly one item per child control. Otherwise
            // the method returns without calling base or moving anything.
            if( hItems.Length != Controls.Count ) {
                return;
            }
            base.SetColumnsAndWidths( hItems );
            int left = 0;
            // left accumulates column widths. For widths 20, 100 and 80, the columns start at 0,
            // 20 and 120, and keywords in the second column lands at 21 with width 98.
            for( int i = 0; i < hItems.Length; left += hItems[i].Width, ++i ) {
                int width = hItems[i].Width;
                // A tag not handled here moves no control, but its width still advances left.
                switch( ( AlertsFieldTags ) hItems[i].Tag ) {
                    case AlertsFieldTags.FldEnabled:
                        chkEnabled.Left = left + 1;
                        chkEnabled.Width = width - 3;
                        break;
                    case AlertsFieldTags.FldKeywords:
                        txtKeywords.Left = left + 1;
                        txtKeywords.Width = width - 2;
                        break;
                    case AlertsFieldTags.FldService:
                        cbService.Left = left + 1;
                        cbService.Width = width - 2;
                        break;
                    case AlertsFieldTags.FldStoryID:
                        txtStoryID.Left = left + 3;
                        txtStoryID.Width = width - 5;
                        break;
                    case AlertsFieldTags.FldAutoPrint:
                        chkAutoPrint.Left = left;
                        chkAutoPrint.Width = width - 1;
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
        /// <summary>
        /// Matching is by reference, and any control not listed yields FldNone.
        /// </summary>
        protected override AlertsFieldTags GetFieldTagForControl( Control control ) {
            if( control == chkEnabled ) { return AlertsFieldTags.FldEnabled; }
			if( control == txtKeywords) { return AlertsFieldTags.FldKeywords; }
			if( control == txtStoryID) { return AlertsFieldTags.FldStoryID; }
			if( control == cbService ) { return AlertsFieldTags.FldService; }
			if( control == chkAutoPrint ) { return AlertsFieldTags.FldAutoPrint; }
            if( control == txtNote ) { return AlertsFieldTags.FldNote; }
            if( control == txtEMailSubject ) { return AlertsFieldTags.FldEMailSubject; }
            return AlertsFieldTags.FldNone;
        }
        /// <summary>
        /// This is the inverse of GetFieldTagForControl. Tags of other alert kinds return null.
        /// </summary>
        protected override Control GetControlForFieldTag( AlertsFieldTags tag ) {
            switch( tag ) {
                case AlertsFieldTags.FldEnabled: return chkEnabled;
                case AlertsFieldTags.FldKeywords: return txtKeywords;
                case AlertsFieldTags.FldService: return cbService;
                case AlertsFieldTags.FldStoryID: return txtStoryID;
                case AlertsFieldTags.FldAutoPrint: return chkAutoPrint;
                case AlertsFieldTags.FldNote: return txtNote;
                case AlertsFieldTags.FldEMailSubject: return txtEMailSubject;
                default: return null;
            }
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                GC.SuppressFinalize( this );
            }
            if( disposing ) {
                // Delegate equality compares target and method, so this new instance removes the
                // one added in the constructor. Without the removal, the singleton manager would
                // keep a reference to this editor and go on calling it after disposal.
                AlertsManager.Instance.NewsServiceNamesChangedEvent -= new NewsServiceNamesChanged( OnServiceNamesChanged );
                if( components != null ) {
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
            this.cbService = new CroppedCombo();
            this.txtStoryID = new NumericPassControlTextBox();
            this.chkAutoPrint = new CheckBox();
            this.txtKeywords = new AllCapsTextBox();
            this.SuspendLayout();
            // 
            // cbService
            // 
            cbService.Location = new System.Drawing.Point( 216, 0 );
            cbService.Name = "cbService";
            cbService.Size = new System.Drawing.Size( 80, 17 );
            cbService.TabIndex = 3;
            cbService.Sorted = true;
            cbService.DataChanged += new EventHandler( AnythingChanged );
            cbService.KeyHandler += new KeyHandlerType( OnHandleKey );
            // 
            // txtStoryID
            //
            txtStoryID.BorderStyle = System.Windows.Forms.BorderStyle.None;
            txtStoryID.Location = new System.Drawing.Point( 336, 0 );
            txtStoryID.Name = "txtStoryID";
            txtStoryID.Size = new System.Drawing.Size( 80, 14 );
            txtStoryID.TabIndex = 4;
            txtStoryID.Text = "";
            txtStoryID.TextAlign = HorizontalAlignment.Right;
            txtStoryID.TextChanged += new EventHandler( AnythingChanged );
            // 
            // chkAutoPrint
            // 
            chkAutoPrint.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
            chkAutoPrint.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            chkAutoPrint.Location = new System.Drawing.Point( 424, 0 );
            chkAutoPrint.Name = "chkAutoPrint";
            chkAutoPrint.Size = new System.Drawing.Size( 72, 16 );
            chkAutoPrint.TabIndex = 5;
            chkAutoPrint.CheckedChanged += new EventHandler( AnythingChanged );
            // 
            // txtKeywords
            //
            txtKeywords.BorderStyle = System.Windows.Forms.BorderStyle.None;
            txtKeywords.Location = new System.Drawing.Point( 96, 0 );
            txtKeywords.Name = "txtKeywords";
            txtKeywords.Size = new System.Drawing.Size( 88, 14 );
            txtKeywords.TabIndex = 2;
            txtKeywords.Text = "";
            txtKeywords.TextChanged += new EventHandler( AnythingChanged );
            // 
            // NewsGridRowEditor
            // 
            BackColor = SystemColors.Window;
            this.Controls.AddRange( new Control[] { chkAutoPrint ,
                                                     txtStoryID,
                                                     cbService,
                                                     txtKeywords} );
            this.Name = "NewsGridRowEditor";
            this.Size = new System.Drawing.Size( 728, 23 );
            this.ResumeLayout( false );
        }
        #endregion
        /// <summary>
        /// The base handler runs first, then mutual exclusion is applied. Typing "IBM" in keywords
        /// disables the story ID, and clearing keywords enables it again. The raw Text is compared,
        /// so keywords made only of spaces still disable the story ID even though FieldValidate
        /// trims them.
        /// </summary>
        protected override void AnythingChanged( object sender, EventArgs e ) {
            base.AnythingChanged( sender, e );
            if( sender == txtKeywords ) {
                txtStoryID.Enabled = txtKeywords.Text == "";
            }
            if( sender == txtStoryID ) {
                txtKeywords.Enabled = txtStoryID.Text == "";
            }
        }
    }
}
