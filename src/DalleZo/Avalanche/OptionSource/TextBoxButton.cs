/*
 * Combines an uppercase text box with a lookup button into one editor that reports its outcome by
 * raising its own KeyDown with Enter, Escape or Cancel, while Result holds the chosen strings.
 * Enter in the box stores the typed text, and the button opens SymbolChoice.Choose seeded from
 * that text, with EditorTracker suspended around the call. Escape, losing focus or an
 * EditorTracker signal all surface as an Escape KeyDown, so the host learns the edit ended.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DalleZo.Avalanche.Grid.Utilities;
using DalleZo.Avalanche.KitSupport;
using AvalancheRes = AvalancheResources.AvalancheImages;
using  DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.SymbolChoice;

namespace DalleZo.Avalanche.OptionSource
{
	public class TextBoxButton : UserControl
	{
        #region C'Tor and Dispose
		/// <summary>
		/// The button's designer colour is saved and restored because only the control's own
		/// background should match the text box. The ToolTip joins components, so Dispose releases
		/// it.
		/// </summary>
		public TextBoxButton(Kit kit)
		{
			InitializeComponent();
			Color hold = button1.BackColor;
			this.BackColor = this.textBox1.BackColor;
			button1.BackColor = hold;
            button1.Cursor = Cursors.Default;
			myKit = kit;
            EditorTracker.Instance.AddUser(this, new EditorTracker.EventArrivedForHandle(OnEditorTrackerSignal));
            EditorTracker.Instance.AddPeerControl(this, textBox1);
            EditorTracker.Instance.AddPeerControl(this, button1);
            myTooltip = new ToolTip(components);
            myTooltip.SetToolTip(this.button1, "Symbol Search");
		}

		/// <summary>
		/// Unregisters from EditorTracker, undoing the constructor's AddUser, before disposing the
		/// container.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
            if (disposing)
            {
			    // Flush managed resources
                EditorTracker.Instance.RemoveUser(this);
                if (components != null)
                    components.Dispose();
            }
			base.Dispose( disposing );
		}
        #endregion C'Tor and Dispose
		#region Component Designer generated code
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ToolTip myTooltip;
        private System.ComponentModel.Container components = new System.ComponentModel.Container();

        private Kit myKit ;
        /// <summary>
        /// Starts empty rather than null, so Result.Length can be read before any choice.
        /// </summary>
        private string[] myResult = new string[] { };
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
            this.button1.Image = AvalancheRes.Lookup;
            this.button1.Text = "";
            this.button1.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.button1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.button1_KeyDown);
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
        #endregion Component Designer generated code

        #region Resize related
        /// <summary>
        /// Puts the text box on the left and the button at the right edge, both at full height. For
        /// example, width 128 with a 24-wide button gives a 104-wide box and the button at x 104. A
        /// width below 24 is widened to exactly 24, so the box gets zero width.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            textBox1.Height = ClientSize.Height;
            button1.Height = textBox1.Height;

            {
                int sub = this.ClientSize.Width - button1.Width;
                if (sub < 0)
                {
                    sub = 0;
                    this.ClientSize = new Size(button1.Width, this.ClientSize.Height);
                }
                textBox1.Width = sub;
                textBox1.Left = 0;
                textBox1.Top = 0;
                button1.Left = textBox1.Right;
                button1.TabIndex = 0;
                base.OnSizeChanged(e);
            }
        }
        #endregion Resize related
        #region EditorTracker
        /// <summary>
        /// Turns the tracker's signal into the same Escape notice sent on leaving focus; Result is
        /// not cleared.
        /// </summary>
        private void OnEditorTrackerSignal(IntPtr handle)
        {
            KeyEventArgs args = new KeyEventArgs(Keys.Escape);

            args.Handled = true;

            this.OnKeyDown(args);
        }
        #endregion EditorTracker

        #region Private Event handlers
        private void TextBoxButton_Leave(object sender, EventArgs e)
        {
            // this is how the control hosting the textbox or the grid can know that the focus has been lost.
            KeyEventArgs args = new KeyEventArgs(System.Windows.Forms.Keys.Escape);

            args.Handled = true;

            this.OnKeyDown(args);

        }

        private void TextBoxButton_Enter(object sender, EventArgs e)
        {
            ;
        }
        #endregion Private Event handlers
        #region Public properties
        /// <summary>
        /// Text and the selection properties forward to the inner box so the wrapper can place the
        /// caret.
        /// </summary>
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
        public string[] Result
        {
            get
            {
                return myResult;
            }
        }

        private void cancelChoice()
        {
            myResult = new string[] { };
        }

        /// <summary>
        /// Typed input is uppercased by the box, so typing abc yields the single-element result
        /// ABC.
        /// </summary>
        private void textChoice()
        {
            myResult = new string[] { Text };
        }

        private void multiChoice(string[] sel)
        {
            myResult = sel;
        }

        #endregion Public properties

        #region Private Event Handlers

        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
			// KeyData carries modifiers, so only a bare Enter or Escape matches. The result is set
			// before OnKeyDown so KeyDown handlers can read it.
			switch (e.KeyData) 
            {
			    case Keys.Enter:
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
		    switch (e.KeyData) 
            {
			    case Keys.Enter:
                    // Must kill the key down.
                    DalleZo.Windows.Forms.Utility.EditorTracker.Instance.SuspendUser(this);
				    // The picker's selections become Result directly, and the tracker is
				    // reactivated only if it still tracks this control.
				    multiChoice(SymbolChoice.SymbolChoice.Choose(myKit, this.Parent, new Point(0,0), CurSymbolName, true, true));
                    if( DalleZo.Windows.Forms.Utility.EditorTracker.Instance.IsTracking( this ) )
                    { 
                        DalleZo.Windows.Forms.Utility.EditorTracker.Instance.ReactivateUser(this);
                    }
                    // An empty pick raises Cancel instead of the original Enter.
                    if (myResult.Length == 0)
				    {
					    OnKeyDown(new KeyEventArgs(Keys.Cancel));
				    } 
				    else 
				    {
					    OnKeyDown(e);
				    }
				    break;
			    case Keys.Escape:
				    cancelChoice();
				    OnKeyDown(e);
				    break;
            }
        }

        /// <summary>
        /// An empty pick clears Result and raises Cancel; otherwise the selections are stored and a
        /// fresh Enter KeyDown is raised, as with the keyboard path.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            DalleZo.Windows.Forms.Utility.EditorTracker.Instance.SuspendUser(this);
            string[] selections = SymbolChoice.SymbolChoice.Choose(myKit, this.Parent, new Point(0,0), CurSymbolName, true, true);
            DalleZo.Windows.Forms.Utility.EditorTracker.Instance.ReactivateUser(this);
            if (selections.Length == 0)
			{
				cancelChoice();
				OnKeyDown(new KeyEventArgs(Keys.Cancel));
			} 
			else 
			{
				multiChoice(selections);
				OnKeyDown(new KeyEventArgs(Keys.Enter));
			}
        }
        #endregion Private Event Handlers
}
}
