/*
 * Combines an upper-casing text box and a lookup button into one in-place editor. Return in the
 * text box stores its text as a single-element Result. The button, or Return on it, opens the
 * symbol chooser and stores the chosen symbols. Escape or an empty choice clears Result. Each
 * outcome is re-raised as a KeyDown event of this control, and the host reads Result from there.
 * Losing focus, or a signal from EditorTracker, simulates Escape unless formula editing was
 * switched on. InPlaceEditTBBWrapper adapts the control to InPlaceEditCtrlWrapper and sets up its
 * starting text and formula mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AvalancheResources;
using DalleZo.Avalanche.Grid.Utilities;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.SymbolChoice;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.QuotesPlugIn
{
    /// <summary>
    /// Summary description for TextBoxButton.
    /// </summary>
    public class TextBoxButton : UserControl
    {
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button button1;
        private ToolTip myTooltip;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private Kit myKit;
        private bool myIsFormulaEdit = false;

        public TextBoxButton(Kit kit)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // The button's colour is saved first. Otherwise setting this control's BackColor would
            // carry into the button through WinForms ambient colour inheritance.
            Color c = button1.BackColor;
            BackColor = textBox1.BackColor;
            button1.BackColor = c;
            button1.Cursor = Cursors.Default;
            //
            myKit = kit;
            // OnEditorTrackerSignal is the callback the tracker uses for this control. The text
            // box and button are registered as its peers.
            EditorTracker.Instance.AddUser(this, OnEditorTrackerSignal);
            EditorTracker.Instance.AddPeerControl(this, textBox1);
            EditorTracker.Instance.AddPeerControl(this, button1);
            myTooltip = new ToolTip();
            myTooltip.SetToolTip(button1, "Symbol Search");
            //
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
            if(disposing)
            {
                // Unregistering here stops the tracker from calling back into a disposed control.
                EditorTracker.Instance.RemoveUser(this);
                myTooltip.Dispose();
                if (components != null)
                {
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
        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(104, 13);
            this.textBox1.TabIndex = 0;
            this.textBox1.Text = "TEXTBOX1";
            this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyDown);
            // 
            // button1
            // 
            this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.Location = new System.Drawing.Point(104, 0);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(24, 16);
            this.button1.TabIndex = 1;
            this.button1.Image = AvalancheImages.Lookup;
            this.button1.Text="";
            this.button1.ImageAlign = ContentAlignment.MiddleCenter;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.button1.KeyDown += new System.Windows.Forms.KeyEventHandler(button1_KeyDown);
            // 
            // TextBoxButton
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.textBox1,
																		  this.button1});
            this.Name = "TextBoxButton";
            this.Size = new System.Drawing.Size(128, 40);
            this.Enter += new System.EventHandler(this.TextBoxButton_Enter);
            this.Leave += new System.EventHandler(this.TextBoxButton_Leave);
            this.ResumeLayout(false);

        }
        #endregion

        // resizing logic
        protected override void OnSizeChanged(EventArgs e)
        {
            textBox1.Height = ClientSize.Height;

            button1.Height = textBox1.Height;

            {
                // Example: width 100 with a 24-wide button leaves 76 for the text box. At width
                // 10, the control is widened to the button's width. That raises this method again,
                // and then the width comes out to exactly 0.
                int textBoxWidth = ClientSize.Width - button1.Width;
                if (textBoxWidth < 0)
                {
                    textBoxWidth = 0;
                    ClientSize = new Size(button1.Width, ClientSize.Height);
                }
                textBox1.Width = textBoxWidth;
                textBox1.Left = 0;
                textBox1.Top = 0;
                button1.Left = textBox1.Right;
                button1.TabIndex = 0;
                base.OnSizeChanged(e);
            }
        }

        #region Helpers
        protected void SimulateOnEscapeKeyDown()
        {
            // Only raises this control's KeyDown with Escape. It does not clear Result.
            KeyEventArgs e = new KeyEventArgs(Keys.Escape);
            e.Handled = true;
            OnKeyDown(e);
        }

        private bool IsParentHandle(System.IntPtr handle)
        {
            return Parent != null ? Parent.Handle == handle : false;
        }

        public bool IsFormulaEdit
        {
            // Text starting with "=" counts as formula editing even when the flag is false. The
            // focus handlers below test only the flag.
            get { return myIsFormulaEdit || textBox1.Text.StartsWith("="); }
            set { myIsFormulaEdit = value; }
        }
        #endregion

        private void OnEditorTrackerSignal(System.IntPtr handle)
        {
            // Only the explicit flag keeps the edit alive when the tracker signals.
            if (myIsFormulaEdit)
            {
                return;
            }
            SimulateOnEscapeKeyDown();
        }

        private void TextBoxButton_Leave(object sender, System.EventArgs e)
        {
            if (myIsFormulaEdit)
            {
                return;
            }
            SimulateOnEscapeKeyDown();
        }

        private void TextBoxButton_Enter(object sender, System.EventArgs e)
        {

        }

        public override string Text
        {
            get
            {
                return textBox1.Text;
            }
            set
            {
                textBox1.Text = value;
            }
        }

        public int TextLength
        {
            get
            {
                return textBox1.TextLength;
            }
        }

        public int SelectionStart
        {
            get
            {
                return textBox1.SelectionStart;
            }
            set
            {
                textBox1.SelectionStart = value;
            }
        }

        public int SelectionLength
        {
            get
            {
                return textBox1.SelectionLength;
            }
            set
            {
                textBox1.SelectionLength = value;
            }
        }

        public bool IsButtonVisible
        {
            get
            {
                return button1.Visible;
            }
            set
            {
                button1.Visible = value;
            }
        }

        /// <summary>
        /// Starts as an empty array, so callers see "no choice" until a key or click sets it.
        /// </summary>
        private string[] myResult = new string[0];
        public string[] Result
        {
            get
            {
                return myResult;
            }
        }

        private void cancelChoice()
        {
            myResult = new string[0];
        }

        #region choice for single command
        private void textChoice()
        {
            // A single element holding the typed text, whatever it contains.
            myResult = new string[1] { Text };
        }

        #endregion
        #region choice for multiple symbols
        private void multiChoice(string[] sel)
        {
            myResult = sel;
        }



        #endregion

        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return and Escape are acted on. Result is set before the event is raised, so
            // handlers of this control's KeyDown see it.
            switch(e.KeyData)
            {
                case Keys.Return:
                    textChoice();
                    OnKeyDown(e);
                    break;
                case Keys.Escape:
                    cancelChoice();
                    OnKeyDown(e);
                    break;
            }
        }

        private SymbolName CurSymbolName
        {
            get
            {
                return new SymbolName(textBox1.Text);
            }
        }

        private void button1_KeyDown(object sender, KeyEventArgs e)
        {
            switch(e.KeyData)
            {
                case Keys.Return:
                    // suspend focus tracking while chooser window is up
                    EditorTracker.Instance.SuspendUser(this);

                    // Choose runs while tracking is suspended, so focus moving to the chooser
                    // window does not cancel the edit.
                    multiChoice(SymbolChoice.SymbolChoice.Choose(myKit, Parent, new Point(0, 0), CurSymbolName, true, true));

                    // ReactivateUser, but only if IsTracking hasn't been invalidated
                    // by some updated call from within Choose() method
                    if (EditorTracker.Instance.IsTracking(this))
                    {
                        EditorTracker.Instance.ReactivateUser(this);
                    }
                    // Keys.Cancel tells the host that the chooser closed without a selection.
                    if (myResult.Length == 0)
                    {
                        this.OnKeyDown(new KeyEventArgs(Keys.Cancel));
                    }
                    else
                    {
                        this.OnKeyDown(e);
                    }
                    break;
                case Keys.Escape:
                    cancelChoice();
                    OnKeyDown(e);
                    break;
            }
        }

        private void button1_Click(object sender, System.EventArgs e)
        {
            // suspend focus tracking while chooser window is up
            EditorTracker.Instance.SuspendUser(this);

            string[] choice = SymbolChoice.SymbolChoice.Choose(myKit, Parent, new Point(0, 0), CurSymbolName, true, true);

            // reactivate user back
            EditorTracker.Instance.ReactivateUser(this);

            if (choice.Length == 0)
            {
                cancelChoice();
                this.OnKeyDown(new KeyEventArgs(Keys.Cancel));
            }
            else
            {
                multiChoice(choice);
                // A click with a selection is reported as Return, so the host handles it the same
                // as a confirmed keyboard choice.
                this.OnKeyDown(new KeyEventArgs(Keys.Return));
            }
        }
    }

    /// <summary>
    /// This class is a quick hack that makes TextBoxButton look like 
    /// Avalanche.Grid.Utilities.InPlaceEditCtrl so that I can reuse
    /// legacy code
    /// </summary>
    public class InPlaceEditTBBWrapper : InPlaceEditCtrlWrapper
    {
        private TextBoxButton myTbb;

        /// <summary>
        /// Constructor for combo box creation
        /// </summary>
        public InPlaceEditTBBWrapper(TextBoxButton tbb)
            : base(tbb)
        {
            myTbb = tbb;
        }

        public InPlaceEditTBBWrapper(Kit kit, string keyPressed, string initCtx, Font useFont)
            : base(new TextBoxButton(kit))
        {
            // The base constructor received the newly created control. It is read back from the
            // base field and cast.
            myTbb = (TextBoxButton)myControl;
            // A key that started the edit replaces the text and puts the caret after it. Otherwise
            // the cell's current content is shown.
            if (keyPressed.Length > 0)
            {
                myTbb.Text = keyPressed;
                myTbb.SelectionStart = myTbb.TextLength;
                myTbb.SelectionLength = 0;
            }
            else
            {
                myTbb.Text = initCtx;
            }
            // Formula text widens the editor to the full row and hides the lookup button. Setting
            // the flag also stops focus loss from cancelling the edit.
            if(myTbb.Text.StartsWith("="))
            {
                ExpandToFullRow = true;
                myTbb.IsButtonVisible = false;
                myTbb.IsFormulaEdit = true;
            }
            if (useFont != null)
            {
                myTbb.Font = useFont;
            }
        }

        // inform which cells we want to remain active during event focus shift
        public override bool WantsToRemainActive(Control ctrlWithFocus)
        {
            // While editing a formula, the editor stays active when focus moves to the control
            // that hosts it.
            return IsFormulaEdit && myTbb.Parent == ctrlWithFocus;
        }

        public bool IsFormulaEdit { get { return myTbb.IsFormulaEdit; } }

        public bool AppendToFormula(string toAppend)
        {
            // Null or empty text returns false and leaves the formula unchanged.
            if (toAppend == null || toAppend.Length == 0) return false;
            myTbb.Text = myTbb.Text + toAppend;
            // Moves the caret to the end, so further typing continues after the appended text.
            myTbb.SelectionStart = myTbb.TextLength;
            return true;
        }
        public void Focus()
        {
            myTbb.Select();
        }
 
        public override string[] GetResult()
        {
            return myTbb.Result;
        }


        public Font Font
        {
            set{myTbb.Font = value;}
        }
    }
}
