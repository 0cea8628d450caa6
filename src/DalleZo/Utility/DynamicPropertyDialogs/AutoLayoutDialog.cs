/*
 * A modal form that arranges caller-supplied input controls in rows, each beside its prompt, with
 * OK and Cancel at the bottom and an optional "default" checkbox. SetControls replaces the form's
 * children and assigns tab order. It wraps each prompt in a Label, or in a SectionHeaderControl
 * when the row has no control, and raises myShouldLayout. OnLayout does real work only while that
 * flag is set. It then runs one of two passes: a row layout, or a list layout when the only
 * control is a MultiChoiceList. Either pass sizes the form, places the buttons and clears the
 * flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility.Controls;

namespace DalleZo.Utility.DynamicPropertyDialogs
{
    /// <summary>
    /// Summary description for AutoLayoutDialog.
    /// </summary>
    // Unsuppoted layout of dialogs having CheckBox and control (not label) at the same row
    public class AutoLayoutDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ErrorProvider myErrorProvider;
        private CheckBox chkDefault;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        // Layout variables
        private Control[] myControls;
        /// <summary>
        /// Parallel to myControls by index. An entry is null when its row has no prompt.
        /// </summary>
        private Control[] myPrompts;
        /// <summary>
        /// These store the preferred sizes given to SetControls. The value -1 means the default
        /// size.
        /// </summary>
        private int myPreferredHeight = -1;
        private int myPreferredWidth  = -1;

        /// <summary>
        /// Gaps in pixels. HSpacing separates prompt from control and OK from Cancel; VSpacing
        /// separates rows.
        /// </summary>
        private int  myHSpacing = 5;
        private int  myVSpacing = 5;
        private int  myBorderWidth = 8;
        private int  myBorderHeight = 8;
        /// <summary>
        /// The layout pass runs only while this is true. SetControls and the spacing, border and
        /// Sizable setters raise it, and each layout pass clears it at its end.
        /// </summary>
        private bool myShouldLayout = false;
        /// <summary>
        /// Read by SetControls, which adds the checkbox only when this is true, and by the row
        /// layout, which reserves room for it.
        /// </summary>
        private bool isMyDefaultCheckboxVisible = false;
        
		/// <summary>
		/// Constructor
		/// </summary>
		public AutoLayoutDialog()
		{
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
		}
        #region UI settings
         /// <summary>
        /// Gets or sets whether dialog is sizable
        /// </summary>
        public bool Sizable
        {
            get
            {
                return FormBorderStyle == FormBorderStyle.Sizable;
            }
            set
            {
                // A sizable form also gets minimize and maximize boxes. Otherwise it returns to
                // the fixed dialog border.
                FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;
                MinimizeBox = MaximizeBox = value;
                // Flags a fresh layout so the next layout pass re-sizes the form for the changed
                // border.
                myShouldLayout = true;
                Invalidate();
            }
        }

        /// <summary>
        /// The method allow set description for auto initialized default CheckBox
        /// </summary>
        /// <param name="description"></param>
        public void UseDefaultCheckbox(string description)
        {
            // Call this before SetControls. SetControls clears all children and re-adds chkDefault
            // only if this flag is already true. Nothing resets the flag afterwards.
            chkDefault.Text = description;
            isMyDefaultCheckboxVisible = true;
        }

        /// <summary>
        /// This is the state of the "default" checkbox after the dialog closes. It is meaningful
        /// only if UseDefaultCheckbox was called.
        /// </summary>
        public bool DefaultChecked
        {
            get
            {
                return chkDefault.Checked;
            }
            set
            {
                chkDefault.Checked = value;
            }
        }

        /// <summary>
        /// Gets or sets inner caption of the dialog
        /// </summary>
        public string Caption
        {
            get
            {
                return Text;
            }
            set
            {
                Text = value;
            }
        }

        /// <summary>
        /// Gets or sets horizontal space between prompt and input elements of the dialog
        /// </summary>
        public int HSpacing
        {
            get
            {
                return myHSpacing;
            }
            set
            {
                // Changing any spacing or border value flags a fresh layout, so the form
                // recomputes row positions and size.
                myHSpacing = value;
                myShouldLayout = true;
                Invalidate();
            }
        }
        
        /// <summary>
        /// Gets or sets vertical space between prompt and input elements of the dialog
        /// </summary>
        public int VSpacing
        {
            get
            {
                return myVSpacing;
            }
            set
            {
                myVSpacing = value;
                myShouldLayout = true;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets width of the dialog border
        /// </summary>
        public int BorderWidth
        {
            get
            {
                return myBorderWidth;
            }
            set
            {
                myBorderWidth = value;
                myShouldLayout = true;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets height of the dialog border
        /// </summary>
        public int BorderHeight
        {
            get
            {
                return myBorderHeight;
            }
            set
            {
                myBorderHeight = value;
                myShouldLayout = true;
                Invalidate();
            }
        }
        
        /// <summary>
        /// Gets or sets dialog border. The same size is set horizontally and vertically
        /// </summary>
        public int BorderSize
        {
            // Returns only the horizontal border; BorderHeight may differ if it was set
            // separately.
            get
            {
                return myBorderWidth;
            }
            set
            {
                myBorderWidth = myBorderHeight = value;
                myShouldLayout = true;
                Invalidate();
            }
        }

        #endregion
        #region Dialog controls settings

        /// <summary>
        /// Sets dialog controls
        /// </summary>
        /// <param name="Prompts">Description strings of the controls</param>
        /// <param name="controls">Array of input controls</param>
        public void SetControls(string[] Prompts, Control[] controls)
        {
            // With -1 for both preferred sizes, the default height and width are used.
            SetControls(Prompts, controls, -1);
        }

        /// <summary>
        /// Sets dialog controls
        /// </summary>
        /// <param name="Prompts">Description strings of the controls</param>
        /// <param name="controls">Array of input controls</param>
        /// <param name="PreferredHeight">Preferred height of the dialog, -1 if default height should be used</param>
        public void SetControls(string[] Prompts, Control[] controls, int PreferredHeight)
        {
            SetControls(Prompts, controls, PreferredHeight, -1);
        }

        /// <summary>
        /// Sets dialog controls
        /// </summary>
        /// <param name="Prompts">Description strings of the controls</param>
        /// <param name="controls">Array of input controls</param>
        /// <param name="PreferredHeight">Preferred height of the dialog, -1 if default height should be used</param>
        /// <param name="PreferredWidth">Preferred width of the dialog, -1 if default width should be used</param>
        public void SetControls(string[] Prompts, Control[] controls, int PreferredHeight, int PreferredWidth)
        {
            // The flag is raised before ResumeLayout(true) below. That call runs OnLayout with the
            // new controls already in place.
            myShouldLayout = true;
            SuspendLayout();
            // This also removes the designer-created OK, Cancel and checkbox. They are added back
            // at the end so they come after the new controls.
            Controls.Clear();
            Controls.AddRange(controls);
            myControls = controls;
            // Tab order skips null controls. For controls [textBox, null, comboBox], textBox gets
            // 1 and comboBox 2, then chkDefault 3, OK 4 and Cancel 5.
            int tabIndex = 0;
            for (int i = 0; i < myControls.Length; i++)
            {
                if (myControls[i] != null)
                {
                    myControls[i].TabStop = true;
                    myControls[i].TabIndex = ++tabIndex;
                }
            }
            chkDefault.TabIndex = ++tabIndex;
            btnOK.TabIndex = ++tabIndex;
            btnCancel.TabIndex = ++tabIndex;
            // Sized by controls, while the loop walks Prompts. Prompts must not be longer than
            // controls; a shorter array leaves the trailing prompts null.
            myPrompts = new Control[controls.Length];
            for (int i = 0; i < Prompts.Length; i++)
            {
                if (Prompts[i] != null)
                {
                    // A prompt that has a control becomes a plain left-aligned label in the prompt
                    // column.
                    if (controls[i] != null)
                    {
                        System.Windows.Forms.Label label = new System.Windows.Forms.Label();
                        label.Text = Prompts[i];
                        label.TextAlign = ContentAlignment.MiddleLeft;
                        Controls.Add(label);
                        myPrompts[i] = label;
                    }
                    else
                    {
                        // A prompt without a control becomes an auto-sized section header. The row
                        // layout later stretches it across the full width.
                        SectionHeaderControl shc = new SectionHeaderControl();
                        shc.Text = Prompts[i];
                        shc.AutoSize = true;
                        Controls.Add(shc);
                        myPrompts[i] = shc;
                    }
                }
            }
            this.myPreferredHeight = PreferredHeight;
            this.myPreferredWidth = PreferredWidth;

            if (isMyDefaultCheckboxVisible)
                this.Controls.Add(chkDefault);

            this.Controls.Add(btnOK);
            this.Controls.Add(btnCancel);
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
            // Resuming with performLayout true triggers OnLayout right away, while myShouldLayout
            // is set.
            ResumeLayout(true);
        }
        #endregion
        #region Multilist dialog
        /// <summary>
        /// Sets up a single MultiChoiceList. chkDefault gets a tab index but is not re-added, so
        /// this dialog never shows it. myPrompts is left as it was; the list layout does not read
        /// it.
        /// </summary>
        public void SetControls(MultiChoiceList lb)
        {
            myShouldLayout = true;
            SuspendLayout();
            Controls.Clear();
            Controls.Add(lb);
            myControls = new Control[]{lb};
            int tabIndex = 0;
            for (int i = 0; i < myControls.Length; i++)
            {
                if (myControls[i] != null)
                {
                    myControls[i].TabStop = true;
                    myControls[i].TabIndex = ++tabIndex;
                }
            }
            this.chkDefault.TabIndex = ++tabIndex;
            this.btnOK.TabIndex = ++tabIndex;
            this.btnCancel.TabIndex = ++tabIndex;
            this.myPreferredHeight = -1;
            this.myPreferredWidth = -1;            
            this.Controls.Add(btnOK);
            this.Controls.Add(btnCancel);
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
            ResumeLayout(true);
        }
        #endregion
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                GC.SuppressFinalize(this);
            }
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.myErrorProvider = new System.Windows.Forms.ErrorProvider();
            this.chkDefault = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(256, 248);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(72, 24);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(336, 248);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(72, 24);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            // 
            // myErrorProvider
            // 
            this.myErrorProvider.ContainerControl = this;
            // 
            // chkDefault
            // 
            this.chkDefault.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.chkDefault.Location = new System.Drawing.Point(256, 216);
            this.chkDefault.Name = "chkDefault";
            this.chkDefault.Size = new System.Drawing.Size(170, 24);
            this.chkDefault.TabIndex = 2;
            this.chkDefault.Text = "Use these settings as default";
            // 
            // AutoLayoutDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(426, 288);
            this.ControlBox = false;
            this.Controls.Add(this.chkDefault);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoLayoutDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AutoLayoutDlg";
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Works in two passes over the rows. The first pass sets heights, tops and column widths.
        /// The second sets left edges once the widest prompt is known. Then the form is sized and
        /// the buttons are placed.
        /// </summary>
        private void DoCheckBoxesLayout(LayoutEventArgs e)
        {
            // A first row with a control starts at BorderHeight. A first row without one, such as
            // a section header, starts at VSpacing.
            int Top = myControls.Length > 0 && myControls[0] != null  ? myBorderHeight : myVSpacing;
            int MaxPromptWidth = 0;
            int MaxControlWidth = 0;
            Graphics g = this.CreateGraphics();
            int i;
            int height;
            int width;

            // Consecutive radio buttons take back the VSpacing gap, so a group of them stacks with
            // no space between rows.
            for (i = 0; i < myControls.Length; i++)
            {
                if (i > 0 &&
                    ((myControls[i] is RadioButton) && (myControls[i - 1] is RadioButton)))
                {
                    Top -= VSpacing;
                }

                // The row height becomes the larger of the control and prompt heights. A row
                // without a control counts as 0.
                height = (myControls[i] != null) ? myControls[i].Height : 0;

                // A checkbox or radio button with no text of its own takes the prompt text. It is
                // widened to the measured text plus HSpacing plus the system caption-button width.
                // The prompt label is blanked, so the text shows only once. Because the control's
                // Text is now non-empty, later layout passes skip this step.
                if (myControls[i] is CheckBox || myControls[i] is RadioButton) // For radio buttons
                {
                    if (myPrompts[i] != null && myControls[i].Text == "")
                    {
                        myControls[i].Text = myPrompts[i].Text;
                        myControls[i].Width = (int)g.MeasureString(myPrompts[i].Text, Font).Width +
                            myHSpacing + SystemInformation.CaptionButtonSize.Width;
                        myPrompts[i].Text = "";
                    }
                }
                if (myPrompts[i] != null)
                {
                    if (height < myPrompts[i].Height)
                        height = myPrompts[i].Height;
                    // A prompt column entry is its measured text plus HSpacing. A section header
                    // counts 0 here, so it never widens the prompt column.
                    if (myControls[i] != null)
                        myPrompts[i].Width = (int)g.MeasureString(myPrompts[i].Text, Font).Width + myHSpacing;
                    else
                        myPrompts[i].Width = 0;
                }
                // Centers both items in the row. With row height 24 and a 20-pixel control, the
                // control sits at Top + 2.
                if (myPrompts[i] != null)
                    myPrompts[i].Top = Top + (height - myPrompts[i].Height) / 2;
                if (myControls[i] != null)
                    myControls[i].Top = Top + (height - myControls[i].Height) / 2;

                if (myPrompts[i] != null)
                    MaxPromptWidth = Math.Max(MaxPromptWidth, myPrompts[i].Width);
                MaxControlWidth = Math.Max(MaxControlWidth, myControls[i] != null ? myControls[i].Width : 0);
                

                // Every row, including a header-only row, advances Top by its height plus
                // VSpacing.
                Top += height + myVSpacing;
            }

            g.Dispose();

            // The width is never below 300. Prompts of 80 and controls of 150 with default spacing
            // give 80 + 150 + 16 + 5 = 251, which becomes 300.
            width = Math.Max(MaxPromptWidth + MaxControlWidth + 2 * myBorderWidth + myHSpacing, 300);

            // Fix width for section headers
            foreach (Control prompt in myPrompts)
            {
                // Headers span the full computed width and are placed at Left 0 below, ignoring
                // the border.
                if (prompt is SectionHeaderControl)
                    prompt.Width = width;
            }

            for (i = 0; i < myControls.Length; i++)
            {
                if (myPrompts[i] != null)
                {
                    if (myPrompts[i] is SectionHeaderControl)
                        myPrompts[i].Left = 0;
                    else
                        myPrompts[i].Left = myBorderWidth;
                }
                if (myControls[i] != null)
                {
                    // A control without a prompt starts at the border. Otherwise it starts past
                    // the widest prompt plus HSpacing.
                    myControls[i].Left = myPrompts[i] == null ? BorderWidth : MaxPromptWidth + myBorderWidth + myHSpacing;
                    // ClientSize here is still the size from before this pass. The Right anchor
                    // set now makes the text or combo box follow the form edge when ClientSize
                    // changes below.
                    if (myControls[i] is TextBox || myControls[i] is ComboBox)
                    {
                        myControls[i].Width = ClientSize.Width - myBorderWidth - myControls[i].Left;
                        myControls[i].Anchor |= AnchorStyles.Left | AnchorStyles.Right;
                    }   
                }
            }

            // Adds the bottom border below the last row, before the buttons.
            Top += BorderHeight;

            // The height covers the rows, the OK button, the checkbox when shown, and a final
            // border.
            ClientSize = new System.Drawing.Size(width, Top + btnOK.Height + (isMyDefaultCheckboxVisible ? chkDefault.Height : 0) + myBorderHeight);
            // A sizable dialog cannot shrink below the size just laid out.
            this.MinimumSize = this.Size;

            /*** Layout buttons ***/
          
            int min_width = btnCancel.Width + btnOK.Width + myBorderWidth * 2 + myHSpacing;
            // With 72-pixel buttons and default spacing this minimum is 165, below the 300 already
            // enforced above.
            if (min_width > ClientSize.Width)
            {
                ClientSize = new System.Drawing.Size(min_width, ClientSize.Height);
            }
            

            // With the checkbox shown, it takes the full row at Top - VSpacing, and the buttons go
            // below it.
            if (this.isMyDefaultCheckboxVisible)
            {
                chkDefault.Top = Top - myVSpacing;
                btnOK.Top = Top + chkDefault.Height + myVSpacing;
                chkDefault.Left = myBorderWidth;
                chkDefault.Width = ClientSize.Width - 2 * myBorderWidth;
            }
            else
            {
                btnOK.Top = btnCancel.Top = Top;
            }

            btnCancel.Top = btnOK.Top;
            btnCancel.Left = ClientSize.Width - btnCancel.Width - myBorderWidth;
            btnOK.Left = btnCancel.Left - btnOK.Width - myHSpacing;

            // Clearing the flag stops later layout events, such as resizes, from redoing the pass.
            // Anchors handle those instead.
            myShouldLayout = false;
        }

        /// <summary>
        /// The list is at least 200 wide, and with default borders at least 284 (300 - 16). Its
        /// height is a quarter of the height of the working area of the screen holding the list. On
        /// a 1040-pixel-high working area the list is 260 tall, and the client height is 260 + 16 +
        /// 24 + 8 = 308.
        /// </summary>
        private void DoListBoxLayout(LayoutEventArgs e)
        {
            MultiChoiceList list = (MultiChoiceList)myControls[0];
            list.SetBounds(myBorderWidth, myBorderHeight,
                Math.Max(300 - 2 * myBorderWidth, Math.Max(200, list.GetRowWidth())), Screen.GetWorkingArea(list).Height / 4);
            int width = Math.Max(list.Width + 2 * myBorderWidth, 300);
            ClientSize = new System.Drawing.Size(width, list.Height + 2 * myBorderHeight + btnOK.Height + myBorderHeight);
            this.MinimumSize = this.Size;
            int min_width = btnCancel.Width + btnOK.Width + myBorderWidth * 2 + myHSpacing;
            if (min_width > ClientSize.Width)
            {
                ClientSize = new System.Drawing.Size(min_width, ClientSize.Height);
            }

            // Anchoring all four sides lets the list grow and shrink with a sizable form.
            list.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            // Called after the list's bounds and anchors are final.
            list.FixColumnWidths();
            // The buttons sit one BorderHeight below the list and are right-aligned with HSpacing
            // between them.
            btnOK.Top = btnCancel.Top = list.Top + list.Height + myBorderHeight;
            btnCancel.Left = ClientSize.Width - btnCancel.Width - myBorderWidth;
            btnOK.Left = btnCancel.Left - btnOK.Width - myHSpacing;
            myShouldLayout = false;
        }

        /// <summary>
        /// Process OnLayout event
        /// </summary>
		protected override  void OnLayout(LayoutEventArgs e)
		{
            // Before SetControls nothing is laid out; this covers the layout done during
            // InitializeComponent. In that case, and in the missing-prompts case below,
            // base.OnLayout is not called.
            if (myControls == null)
                return;
            if (myShouldLayout)
            {

                // The list layout is chosen whenever the first control is a MultiChoiceList,
                // whatever else follows it.
                if (myControls.Length > 0 && myControls[0] is MultiChoiceList)
                    DoListBoxLayout(e);
                else
                {
                    if (myPrompts == null)
                        return;
                    DoCheckBoxesLayout(e);
                }
            }
            // Reached whether or not the flag was set, so docking and anchoring still apply on
            // later layouts.
            base.OnLayout (e);
		}
	}
}
