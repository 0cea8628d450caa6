/*
 * Builds a fixed-size login dialog around the control supplied by a KitParametersEditor. It adds a
 * stretched login picture, a painted contact block, three startup-option checkboxes and OK/Cancel
 * buttons. The constructor stores the editor before InitializeComponent, which reads the editor's
 * control, positions everything through alignControls and fills the checkboxes from
 * AppStartupOptions. Validity events from the editor toggle the OK button, and clicking OK writes
 * the checkboxes back to AppStartupOptions before the editor applies its changes.
 * KitParametersDialog_Old is a variant without checkboxes that sizes itself from the login bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.ComponentModel;
using System.Windows.Forms;

using DalleZo.Utility;

using AvalancheResources;

namespace DalleZo.Avalanche.KitSupport
{
public class KitParametersDialog: Form
{
        /// <summary>
        /// Paints a white block holding a heading, an underline and two label/number rows in dark
        /// gray; the dialog overrides the 152x72 size set in InitializeComponent.
        /// </summary>
        private class Contacts: UserControl
        {
                /// <summary>
                /// Required designer variable.
                /// </summary>
                private System.ComponentModel.Container components = null;

                public Contacts()
                {
                        InitializeComponent();
                }

                /// <summary>
                /// Clean up any resources being used.
                /// </summary>
                protected override void Dispose( bool disposing )
                {
                        if( disposing )
                        {
                                GC.SuppressFinalize(this);
                        }
                        if( disposing )
                        {
                                if (components != null)
                                {
                                        components.Dispose();
                                }
                        }
                        base.Dispose( disposing );
                }

		private void InitializeComponent()
		{
			this.Name = "Contacts";
			this.Size = new System.Drawing.Size(152, 72);
		}

                /// <summary>
                /// Fonts are rebuilt from the current Font on every paint and disposed at the end.
                /// Example: if "H" measures 14.2 pixels tall, lineHeight is 14 + 1 = 15, the rule
                /// is drawn at y=14, and the two rows start at y=15 and y=30.
                /// </summary>
                protected override void OnPaint(PaintEventArgs e)
                {
                        base.OnPaint(e);

                        Graphics g= e.Graphics;

			g.FillRectangle(Brushes.White, ClientRectangle);

			Brush brush= Brushes.DarkGray;
			Pen pen= Pens.DarkGray;

			Font normalFont= new Font(Font.Name, Font.Size, Font.Style);
			Font italicFont= new Font(Font.Name, Font.Size, Font.Style | FontStyle.Italic);

			g.TextRenderingHint= TextRenderingHint.AntiAlias;

			int lineHeight, lineWidth, xPos;

			lineHeight= (int)g.MeasureString("H", normalFont).Height+1;	//	Add 1 for descender space

			// The rule starts at the 8-pixel text indent and spans the italic label width plus the
			// width of a sample number, each truncated to whole pixels.
			lineWidth= (int)g.MeasureString("Service:", italicFont).Width + (int)g.MeasureString("(555) 010-0001", italicFont).Width;
			xPos= 8;
			g.DrawString("Contact Us", normalFont, brush, xPos, 0);
			g.DrawLine(pen, xPos, lineHeight-1, xPos+lineWidth, lineHeight-1);

			g.DrawString("Service:", italicFont, brush, xPos, lineHeight);
			// Both numbers are placed after the measured width of "Service:", so they share one
			// column whatever the width of "Sales:".
			g.DrawString("(555) 010-0002", normalFont, brush, xPos + g.MeasureString("Service:", italicFont).Width, lineHeight);
			g.DrawString("Sales:", italicFont, brush, xPos, 2*lineHeight);
			g.DrawString("(555) 010-0003", normalFont, brush, xPos + g.MeasureString("Service:", italicFont).Width, 2*lineHeight);

			normalFont.Dispose();
			italicFont.Dispose();
                }

		/// <summary>
		/// Invalidating makes the next paint rebuild its fonts from the new Font, such as the bold
		/// Arial the dialog assigns.
		/// </summary>
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			Invalidate();
		}
        }

        /// <summary>
        /// myEditor is not created by this form but is the editor's own Control, which is why
        /// Dispose removes it from Controls before disposing the editor.
        /// </summary>
        private PictureBox myLoginPic;
        private Contacts myContacts;
	private Control myEditor;
	private CheckBox myChkUseLastWorkspace;
	private CheckBox myChkDoNotPromptForLogin;
	private CheckBox myChkSaveLoginInfo;
	private Button myOkButton;
        private Button myCancelButton;

        private KitParametersEditor myKitParametersEditor;

        /// <summary>
        /// The editor must be stored before InitializeComponent, which reads its Control and
        /// subscribes to its ControlValidityChanged event.
        /// </summary>
        public KitParametersDialog(KitParametersEditor kitParametersEditor)
        {
                Param.NotNull(kitParametersEditor);

                myKitParametersEditor= kitParametersEditor;

                InitializeComponent();
        }

        public string OkButtonText
        {
                get
                {
                        return myOkButton.Text;
                }
                set
                {
                        myOkButton.Text= value;
                }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
                if( disposing )
                {
                        GC.SuppressFinalize(this);
                }
                if( disposing )
                {
                        // The editor's control is removed first so that base.Dispose, which
                        // disposes the form's child controls, does not reach it; the editor is
                        // then disposed directly.
                        Controls.Remove(myKitParametersEditor.Control);
                        myKitParametersEditor.Dispose();
                }
                base.Dispose( disposing );
        }

	/// <summary>
	/// Picture on the left, editor on the right: picture 329x190 at the origin, contacts 152x50
	/// below it ending at y=240, editor at x=329, and a client area of 505x240.
	/// </summary>
	private void alignControls1()
	{
		myLoginPic.Location= new Point(0, 0);
		myLoginPic.Size= new Size(329, 190);

		myContacts.Location= new Point(0, 190);
		myContacts.Size= new Size(152, 50);

		myEditor.Location= new Point(myLoginPic.Right, 0);
		myEditor.Size = new Size(176, 104);

		myChkUseLastWorkspace.Location = new Point(myEditor.Left + 8, myEditor.Bottom+4);
		myChkUseLastWorkspace.Size = new Size(myEditor.Width - 8, myChkUseLastWorkspace.Height);
		myChkDoNotPromptForLogin.Location = new Point(myChkUseLastWorkspace.Left, myChkUseLastWorkspace.Bottom + 4);
		myChkDoNotPromptForLogin.Size = myChkUseLastWorkspace.Size;
		myChkSaveLoginInfo.Location = new Point(myChkDoNotPromptForLogin.Left, myChkDoNotPromptForLogin.Bottom + 4);
		myChkSaveLoginInfo.Size = myChkDoNotPromptForLogin.Size;

		// Buttons end 8 pixels above the contacts' bottom; with a 23-pixel button height, buttonY
		// is 240 - 23 - 8 = 209.
		int buttonY= myContacts.Bottom - myCancelButton.Height - 8;

		myCancelButton.Location= new Point(myEditor.Right - myCancelButton.Width - 8, buttonY);

		myOkButton.Location= new Point(myCancelButton.Left - myOkButton.Width - 8, buttonY);

		ClientSize= new Size(myEditor.Right, myContacts.Bottom);
	}

	/// <summary>
	/// Mirror of alignControls1: editor at the origin, picture at (176, 8) so its right edge is
	/// 505, Cancel right-aligned to the picture, and an 8-pixel margin giving a client width of
	/// 513.
	/// </summary>
	private void alignControls2()
	{
		myLoginPic.Location = new Point(176, 8);
		myLoginPic.Size = new Size(329, 190);

		myContacts.Location = new Point(0, 190);
		myContacts.Size = new Size(152, 50);

		myEditor.Location = new Point(0, 0);
		myEditor.Size = new Size(176, 104);

		myChkUseLastWorkspace.Location = new Point(myEditor.Left + 8, myEditor.Bottom + 4);
		myChkUseLastWorkspace.Size = new Size(myEditor.Width - 8, myChkUseLastWorkspace.Height);

		myChkDoNotPromptForLogin.Location = new Point(myChkUseLastWorkspace.Left, myChkUseLastWorkspace.Bottom + 4);
		myChkDoNotPromptForLogin.Size = myChkUseLastWorkspace.Size;

		myChkSaveLoginInfo.Location = new Point(myChkDoNotPromptForLogin.Left, myChkDoNotPromptForLogin.Bottom + 4);
		myChkSaveLoginInfo.Size = myChkDoNotPromptForLogin.Size;

		int buttonY = myContacts.Bottom - myCancelButton.Height - 8;

		myCancelButton.Location = new Point(myLoginPic.Right - myCancelButton.Width, buttonY);

		myOkButton.Location = new Point(myCancelButton.Left - myOkButton.Width - 8, buttonY);

		ClientSize = new Size(myLoginPic.Right + 8, myContacts.Bottom);
	}

	/// <summary>
	/// Layout chosen by alignControls: editor 176x104 at the origin, three 16-pixel checkboxes
	/// stacked under it with no gap (y = 104, 120, 136), buttons 4 pixels below them, and the
	/// contacts block 4 pixels below the buttons; the picture fills x 176 to 505 at 233 pixels
	/// tall.
	/// </summary>
	private void alignControls3()
	{
		myLoginPic.Location= new Point(176, 0);
		myLoginPic.Size= new Size(329, 233);

		myEditor.Location = new Point(0, 0);
		myEditor.Size = new Size(176, 104);

		int left= myEditor.Left + 8;
		int height= 16;
		int vspace= 0;
		myChkUseLastWorkspace.Location = new Point(left, myEditor.Bottom);
		myChkUseLastWorkspace.Size = new Size(myEditor.Width - 8, height);
		myChkDoNotPromptForLogin.Location = new Point(left, myChkUseLastWorkspace.Bottom + vspace);
		myChkDoNotPromptForLogin.Size = myChkUseLastWorkspace.Size;
		myChkSaveLoginInfo.Location = new Point(left, myChkDoNotPromptForLogin.Bottom + vspace);
		myChkSaveLoginInfo.Size = myChkDoNotPromptForLogin.Size;

		// buttonY = 152 + 4 = 156. With a 23-pixel button height the contacts block runs from 183
		// to 233, matching the picture's height, so the client area is 505x233.
		int buttonY= myChkSaveLoginInfo.Bottom + 4;

		myCancelButton.Location = new Point(myEditor.Right - myCancelButton.Width - 8, buttonY);
		// OK shares the checkboxes' 8-pixel indent, while Cancel is right-aligned 8 pixels inside
		// the editor's width.
		myOkButton.Location = new Point(myChkSaveLoginInfo.Left, buttonY);

		myContacts.Location = new Point(0, myOkButton.Bottom + 4);
		myContacts.Size = new Size(152, 50);

		ClientSize = new Size(myLoginPic.Right, Math.Max(myLoginPic.Bottom, myContacts.Bottom) );
	}

	/// <summary>
	/// Selects the active layout; InitializeComponent calls it after every control exists and
	/// before any is added to the form.
	/// </summary>
	private void alignControls()
	{
		alignControls3();
	}

        /// <summary>
        /// Creates the controls, then lays them out, loads the checkbox state, wires events and
        /// only then adds them to Controls, all between SuspendLayout and ResumeLayout(false). Tab
        /// order runs editor, the three checkboxes, OK, then Cancel. AcceptButton and CancelButton
        /// map Enter and Esc to the buttons, whose DialogResult values close the dialog. The window
        /// icon is read from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
		myLoginPic = new PictureBox();
		myLoginPic.Image = ourLoginBitmap;
		myLoginPic.SizeMode = PictureBoxSizeMode.StretchImage;

                myContacts= new Contacts();
                myContacts.Font = new Font("Arial", 8.25f, FontStyle.Bold);

                myEditor= myKitParametersEditor.Control;
                myEditor.TabIndex= 0;

                myChkUseLastWorkspace= new CheckBox();
                myChkUseLastWorkspace.Text= "Always Use Last Workspace";
                myChkUseLastWorkspace.TabIndex= 1;

                myChkDoNotPromptForLogin= new CheckBox();
                myChkDoNotPromptForLogin.Text= "Do not Prompt for Login";
                myChkDoNotPromptForLogin.TabIndex= 2;

                myChkSaveLoginInfo= new CheckBox();
                myChkSaveLoginInfo.Text= "Save Login Info";
                myChkSaveLoginInfo.TabIndex= 3;

                myCancelButton = new Button();
                myCancelButton.DialogResult = DialogResult.Cancel;
                myCancelButton.FlatStyle = FlatStyle.System;
                myCancelButton.Font = new Font("Tahoma", 8.25f);
                myCancelButton.Name = "myCancelButton";
                myCancelButton.TabIndex = 5;
                myCancelButton.Text = "Cancel";

                myOkButton = new Button();
                myOkButton.DialogResult = DialogResult.OK;
                myOkButton.FlatStyle = FlatStyle.System;
                myOkButton.Font = new Font("Tahoma", 8.25f);
                myOkButton.Name = "myOkButton";
                myOkButton.TabIndex = 4;
                myOkButton.Text = "Ok";

                SuspendLayout();

		alignControls();

		LoadAppStartupOptions();

                myOkButton.Click += new EventHandler(OnOkButtonClicked);
                myKitParametersEditor.ControlValidityChanged += new VoidFunction(OnContentsChanged);

                AcceptButton= myOkButton;
                CancelButton= myCancelButton;
                ShowInTaskbar= false;
                MaximizeBox= false;
                MinimizeBox= false;
                AutoScaleBaseSize = new Size(5, 14);
                System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(KitParametersDialog));
                Icon = (Icon)resources.GetObject("$this.Icon");
                Controls.AddRange(new Control[] { 
		      myLoginPic, myContacts, myEditor,
		      myChkUseLastWorkspace, myChkDoNotPromptForLogin, myChkSaveLoginInfo,
		      myCancelButton, myOkButton});
                BackColor = Color.White;
                Font = new Font("Tahoma", 8.25f);
                FormBorderStyle = FormBorderStyle.FixedToolWindow;
                Name = "KitParametersDialog";
                StartPosition = FormStartPosition.CenterScreen;
                Text = "Login Parameters";
                ResumeLayout(false);
        }

        /// <summary>
        /// Builds the dialog inline with the geometry of alignControls2, creating, positioning and
        /// configuring each control in one pass rather than separating layout into an align method.
        /// </summary>
        private void InitializeComponent_bak()
        {
		myLoginPic = new PictureBox();

                myContacts= new Contacts();

                myEditor= myKitParametersEditor.Control;
                myEditor.TabIndex= 0;
                myEditor.Location= new Point(0, 0);
                myEditor.Size= new Size(176, 104);

                myChkUseLastWorkspace= new CheckBox();
                myChkUseLastWorkspace.Text= "Always Use Last Workspace";
                myChkUseLastWorkspace.TabIndex= 1;
		myChkUseLastWorkspace.Location = new Point(myEditor.Left+ 8, myEditor.Bottom+4);
		myChkUseLastWorkspace.Size = new Size(myEditor.Width - 8, myChkUseLastWorkspace.Height);

                myChkDoNotPromptForLogin= new CheckBox();
                myChkDoNotPromptForLogin.Text= "Do not Prompt for Login";
                myChkDoNotPromptForLogin.TabIndex= 2;
                myChkDoNotPromptForLogin.Location= new Point(myChkUseLastWorkspace.Left, myChkUseLastWorkspace.Bottom+4);
		myChkDoNotPromptForLogin.Size = myChkUseLastWorkspace.Size;

                myChkSaveLoginInfo= new CheckBox();
                myChkSaveLoginInfo.Text= "Save Login Info";
                myChkSaveLoginInfo.TabIndex= 3;
		myChkSaveLoginInfo.Location = new Point(myChkDoNotPromptForLogin.Left, myChkDoNotPromptForLogin.Bottom + 4);
		myChkSaveLoginInfo.Size = myChkDoNotPromptForLogin.Size;

		myCancelButton = new Button();

                myOkButton = new Button();

		SuspendLayout();

		myLoginPic.Image = ourLoginBitmap;
		myLoginPic.Location = new Point(176, 8);
		myLoginPic.Size = new Size(329, 190);

		myContacts.Font = new Font("Arial", 8.25f, FontStyle.Bold);
		myContacts.Location = new Point(0, 190);
		myContacts.Size= new Size(152, 50);

		LoadAppStartupOptions();

		// buttonY is read before the buttons' text and font are set, so it uses the default button
		// height.
		int buttonY= myContacts.Bottom - myCancelButton.Height - 8;

		myCancelButton.DialogResult = DialogResult.Cancel;
		myCancelButton.FlatStyle = FlatStyle.System;
		myCancelButton.Font = new Font("Tahoma", 8.25f);
		myCancelButton.Name = "myCancelButton";
		myCancelButton.TabIndex = 5;
		myCancelButton.Text = "Cancel";
		myCancelButton.Location= new Point(myLoginPic.Right - myCancelButton.Width, buttonY);

		myOkButton.DialogResult = DialogResult.OK;
		myOkButton.FlatStyle = FlatStyle.System;
		myOkButton.Font = new Font("Tahoma", 8.25f);
		myOkButton.Name = "myOkButton";
		myOkButton.TabIndex = 4;
		myOkButton.Text = "Ok";
		myOkButton.Location= new Point(myCancelButton.Left - myOkButton.Width - 8, buttonY);
		myOkButton.Click+= new EventHandler(OnOkButtonClicked);

		ClientSize= new Size(myLoginPic.Right + 8, myContacts.Bottom);

                myKitParametersEditor.ControlValidityChanged += new VoidFunction(OnContentsChanged);

                AcceptButton= myOkButton;
                CancelButton= myCancelButton;
                ShowInTaskbar= false;
                MaximizeBox= false;
                MinimizeBox= false;
                AutoScaleBaseSize = new Size(5, 14);
                System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(KitParametersDialog));
                Icon = (Icon)resources.GetObject("$this.Icon");
                Controls.AddRange(new Control[] { 
		      myLoginPic, myContacts, myEditor,
		      myChkUseLastWorkspace, myChkDoNotPromptForLogin, myChkSaveLoginInfo,
		      myCancelButton, myOkButton});
                BackColor = Color.White;
                Font = new Font("Tahoma", 8.25f);
                FormBorderStyle = FormBorderStyle.FixedToolWindow;
                Name = "KitParametersDialog";
                StartPosition = FormStartPosition.CenterScreen;
                Text = "Login Parameters";
                ResumeLayout(false);
        }

        /// <summary>
        /// Runs on the editor's ControlValidityChanged event and disables OK whenever the editor
        /// reports invalid contents.
        /// </summary>
        private void OnContentsChanged()
        {
                myOkButton.Enabled= myKitParametersEditor.IsControlValid();
        }

        /// <summary>
        /// Startup options are written first, so they are already stored even if
        /// ApplyControlChanges throws.
        /// </summary>
        private void OnOkButtonClicked(Object sender, EventArgs args)
        {
		SaveAppStartupOptions();
                myKitParametersEditor.ApplyControlChanges();
        }

        /// <summary>
        /// The as-cast yields null if the resource is not a Bitmap.
        /// </summary>
        private static Bitmap ourLoginBitmap
        {
                get
                {
                        return AvalancheLogos.Login as Bitmap;
                }
        }

	/// <summary>
	/// The second checkbox is worded in the negative, so checked means AlwaysPromptForLogin is
	/// false.
	/// </summary>
	private void SaveAppStartupOptions()
	{
		AppStartupOptions.LoadLruWorkspace= myChkUseLastWorkspace.Checked;
		AppStartupOptions.AlwaysPromptForLogin= !myChkDoNotPromptForLogin.Checked;
		AppStartupOptions.SaveLoginInfo= myChkSaveLoginInfo.Checked;
	}

	/// <summary>
	/// Inverse of SaveAppStartupOptions, including the inverted prompt checkbox; it runs during
	/// InitializeComponent, so the dialog opens showing the current settings.
	/// </summary>
	private void LoadAppStartupOptions()
	{
		myChkUseLastWorkspace.Checked= AppStartupOptions.LoadLruWorkspace;
		myChkDoNotPromptForLogin.Checked= !AppStartupOptions.AlwaysPromptForLogin;
		myChkSaveLoginInfo.Checked= AppStartupOptions.SaveLoginInfo;
	}
}
}

namespace DalleZo.Avalanche.KitSupport
{
/// <summary>
/// Variant dialog without startup checkboxes; its OK click only applies the editor's changes.
/// </summary>
public class KitParametersDialog_Old: Form
{
        private Button myOkButton;
        private Button myCancelButton;

        private KitParametersEditor myKitParametersEditor;

        private PictureBox myLoginPic;
        private Panel myBackPanel;
        private Contacts myContacts;

        public KitParametersDialog_Old(KitParametersEditor kitParametersEditor)
        {
                Param.NotNull(kitParametersEditor);

                myKitParametersEditor= kitParametersEditor;

                InitializeComponent();
        }

        public string OkButtonText
        {
                get
                {
                        return myOkButton.Text;
                }
                set
                {
                        myOkButton.Text= value;
                }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
                if( disposing )
                {
                        GC.SuppressFinalize(this);
                }
                if( disposing )
                {
                        Controls.Remove(myKitParametersEditor.Control);
                        myKitParametersEditor.Dispose();
                }
                base.Dispose( disposing );
        }

        /// <summary>
        /// The client area is the editor width plus the bitmap width, by the bitmap height. The
        /// picture sits right of the editor at natural size, and a white panel fills the space
        /// under the editor. Buttons are centred under the editor: with a 176-pixel editor and
        /// 75-pixel buttons, OK lands at (176 - 75 - 75 - 8) / 2 = 9 and Cancel at 92. Controls
        /// added earlier are drawn on top, so the back panel, added last, stays behind the buttons
        /// and contacts.
        /// </summary>
        private void InitializeComponent()
        {
                System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(KitParametersDialog_Old));

                myOkButton= new Button();

                myCancelButton= new Button();

                myLoginPic= new PictureBox();

                myBackPanel= new Panel();

                myContacts= new Contacts();

                Control editorControl= myKitParametersEditor.Control;
                SuspendLayout();
                ClientSize= new Size(editorControl.Width + ourLoginBitmap.Width, ourLoginBitmap.Height);
                editorControl.TabIndex= 0;
                editorControl.Location= new Point(0, 0);

                myKitParametersEditor.ControlValidityChanged += new VoidFunction(OnContentsChanged);

                int buttonY= editorControl.Bottom+ 8;

                myOkButton.DialogResult = DialogResult.OK;
                myOkButton.FlatStyle = FlatStyle.System;
                myOkButton.Font = new Font("Tahoma", 8.25f);
                myOkButton.Location = new Point((editorControl.Width - myOkButton.Width - myCancelButton.Width- 8)/2, buttonY);
                myOkButton.Name = "myOkButton";
                myOkButton.TabIndex = 1;
                myOkButton.Text = "Ok";
                myOkButton.Click += new EventHandler(OnOkButtonClicked);

                myCancelButton.DialogResult = DialogResult.Cancel;
                myCancelButton.FlatStyle = FlatStyle.System;
                myCancelButton.Font = new Font("Tahoma", 8.25f);
                myCancelButton.Location = new Point(myOkButton.Right + 8, buttonY);
                myCancelButton.Name = "myCancelButton";
                myCancelButton.TabIndex = 2;
                myCancelButton.Text = "Cancel";

                myLoginPic.Size= ourLoginBitmap.Size;
                myLoginPic.Image= ourLoginBitmap;
                myLoginPic.Location= new Point(editorControl.Width, 0);

                myBackPanel.Size= new Size(editorControl.Width, ourLoginBitmap.Height-editorControl.Height);
                myBackPanel.Location= new Point(0, editorControl.Height);
                myBackPanel.BackColor= Color.White;

                myContacts.Size= new Size(editorControl.Width, ourLoginBitmap.Height- myOkButton.Bottom + 8);
                myContacts.Location= new Point(0, myOkButton.Bottom + 8);
                myContacts.Font= new Font("Arial", 8.25f, FontStyle.Bold);

                AcceptButton= myOkButton;
                CancelButton= myCancelButton;
                ShowInTaskbar= false;
                MaximizeBox= false;
                MinimizeBox= false;
                AutoScaleBaseSize = new Size(5, 14);
                Controls.AddRange(new Control[] { myCancelButton, myOkButton, myLoginPic, editorControl, myContacts, myBackPanel});
                Font = new Font("Tahoma", 8.25f);
                Icon = (Icon)resources.GetObject("$this.Icon");
                FormBorderStyle = FormBorderStyle.FixedToolWindow;

                Name = "KitParametersDialog";
                StartPosition = FormStartPosition.CenterScreen;
                Text = "Login Parameters";

                ResumeLayout(false);
        }

        private void OnContentsChanged()
        {
                myOkButton.Enabled= myKitParametersEditor.IsControlValid();
        }

        private void OnOkButtonClicked(Object sender, EventArgs args)
        {
                myKitParametersEditor.ApplyControlChanges();
        }

        private static Bitmap ourLoginBitmap
        {
                get
                {
                        return AvalancheLogos.Login as Bitmap;
                }
        }

        /// <summary>
        /// Same painted contact block as the Contacts class in KitParametersDialog; each form holds
        /// its own private copy.
        /// </summary>
        private class Contacts: UserControl
        {
                /// <summary>
                /// Required designer variable.
                /// </summary>
                private System.ComponentModel.Container components = null;

                public Contacts()
                {
                        InitializeComponent();
                }

                /// <summary>
                /// Clean up any resources being used.
                /// </summary>
                protected override void Dispose( bool disposing )
                {
                        if( disposing )
                        {
                                GC.SuppressFinalize(this);
                        }
                        if( disposing )
                        {
                                if (components != null)
                                {
                                        components.Dispose();
                                }
                        }
                        base.Dispose( disposing );
                }

		private void InitializeComponent()
		{
			this.Name = "Contacts";
			this.Size = new System.Drawing.Size(152, 72);
		}

                protected override void OnPaint(PaintEventArgs e)
                {
                        base.OnPaint(e);

                        Graphics g= e.Graphics;

			g.FillRectangle(Brushes.White, ClientRectangle);

			Brush brush= Brushes.DarkGray;
			Pen pen= Pens.DarkGray;

			Font normalFont= new Font(Font.Name, Font.Size, Font.Style);
			Font italicFont= new Font(Font.Name, Font.Size, Font.Style | FontStyle.Italic);

			g.TextRenderingHint= TextRenderingHint.AntiAlias;

			int lineHeight, lineWidth, xPos;

			lineHeight= (int)g.MeasureString("H", normalFont).Height+1;	//	Add 1 for descender space

			lineWidth= (int)g.MeasureString("Service:", italicFont).Width + (int)g.MeasureString("(555) 010-0001", italicFont).Width;
			xPos= 8;
			g.DrawString("Contact Us", normalFont, brush, xPos, 0);
			g.DrawLine(pen, xPos, lineHeight-1, xPos+lineWidth, lineHeight-1);

			g.DrawString("Service:", italicFont, brush, xPos, lineHeight);
			g.DrawString("(555) 010-0002", normalFont, brush, xPos + g.MeasureString("Service:", italicFont).Width, lineHeight);
			g.DrawString("Sales:", italicFont, brush, xPos, 2*lineHeight);
			g.DrawString("(555) 010-0003", normalFont, brush, xPos + g.MeasureString("Service:", italicFont).Width, 2*lineHeight);

			normalFont.Dispose();
			italicFont.Dispose();
                }

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			Invalidate();
		}
        }
}
}
