/*
 * Shows a multi-line message on the left and a vertical column of clickable links on the right,
 * each link wired to a handler the caller supplies. Any change of message, links, label size or
 * control size runs AlignControls again. AlignControls fits the label into the space left of the
 * widest link and stacks the links downward from the label's top. OptimalSize measures the text
 * and the links so a host can size the control to fit.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
    /// <summary>
    /// Элемент интерфейса отображающий сообщение плюс набор действий, которые связаны
    /// с ссылками, расположенными недалеко от него. Похоже на TaskDialog-и. 
    /// </summary>
    public class MessageWithActionsControl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label lblMessage;
        /// <summary>
        /// LinkLabels added by AddAction, in display order from top to bottom.
        /// </summary>
        private ArrayList myActionControls = new ArrayList();
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public MessageWithActionsControl()
        {
            InitializeComponent();

            // Subscribed after InitializeComponent because the label exists only from then on.
            // AlignControls resizes the label itself, so this handler also runs from inside it,
            // and the nested pass computes the same layout.
            lblMessage.SizeChanged += new EventHandler(lblMessage_SizeChanged);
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
            if( disposing && (components != null) )
            {
                components.Dispose();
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
            this.lblMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(8, 8);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(184, 160);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "<msg>";
            this.Controls.Add(this.lblMessage);
            // 
            // MessageWithActionsControl
            // 
            this.Name = "MessageWithActionsControl";
            this.Size = new System.Drawing.Size(280, 216);
            this.ResumeLayout(false);

        }
        #endregion

        public void SetMessage(string msg)
        {
            // Tabs become four spaces. msg must not be null, since Replace is called on it.
            lblMessage.Text = msg.Replace("\t", new String(' ', 4));
            AlignControls();
        }

        public void AddAction(string label, EventHandler callback)
        {
            LinkLabel ll = new LinkLabel();
            ll.AutoSize = true;
            ll.Text = label;
            Controls.Add(ll);
            myActionControls.Add(ll);

            // Layout runs before the SizeChanged hook is attached; if AutoSize later changes the
            // link's size, ll_SizeChanged lays the control out again.
            AlignControls();

            ll.Click += callback;
            ll.SizeChanged += new EventHandler(ll_SizeChanged);
        }

        public int OptimalWidth {
            get {
                // Sum of left margin, widest message line, gap, widest link and right margin; each
                // margin is 8 px.
                return 8 + getOptimalMsgWidth() + 8 + getMaxActionWidth() + 8;
            }
        }

        public int OptimalHeight
        {
            get {
                // Example: three message lines at 13 px give 3 × 13 + 16 = 55; two 15 px links
                // give 8 + 23 + 23 = 54; the result is 55.
                return Math.Max(getOptimalMsgHeight(), getTotalActionHeight());
            }
        }

        public Size OptimalSize {
            get {
                return new Size(OptimalWidth, OptimalHeight);
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            AlignControls();
        }

        protected void AlignControls()
        {
            lblMessage.Location = new Point(8, 8);
            // Example: client width 280 and widest link 60 give a 196 px label starting at x = 8,
            // and links starting at x = 212.
            lblMessage.Width = ClientSize.Width - 24 - getMaxActionWidth();
            lblMessage.Height = ClientSize.Height - 16;

            int a_left = ClientSize.Width - getMaxActionWidth() - 8;
            int a_top = lblMessage.Top;

            foreach (Control ctl in myActionControls) {
                ctl.Location = new Point(a_left, a_top);
                // Each link sits 8 px below the one above it.
                a_top += ctl.Height + 8;
            }
        }

        private int getMaxActionWidth()
        {
            int maxWidth = 0;
            foreach (Control ctl in myActionControls) {
                maxWidth = Math.Max(maxWidth, ctl.Width);
            }
            return maxWidth;
        }

        private int getTotalActionHeight()
        {
            // Starts with the top margin, so the result is 8 even when there are no links.
            int totalHeight = 8; //min height

            foreach (Control ctl in myActionControls) {
                totalHeight += ctl.Height + 8;
            }
            return totalHeight;
        }

        private int getOptimalMsgWidth()
        {
            int optimalWidth = 0;
            using (Graphics g = lblMessage.CreateGraphics())
            {
                string msg = lblMessage.Text;
                // Lines are split on '\n' only, matching getOptimalMsgHeight. Each line is
                // measured with the label's font and rounded up.
                string[] lines = msg.Split('\n');
                foreach (string line in lines)
                {
                    int lineWidth = (int)Math.Ceiling(g.MeasureString(line, lblMessage.Font).Width);
                    optimalWidth = Math.Max(lineWidth, optimalWidth);
                }
            }
            return optimalWidth;
        }

        private int getOptimalMsgHeight()
        {
            int lineCount = getMsgLines().Length;
            int lineHeight = (int)Math.Ceiling(lblMessage.Font.GetHeight());
            return lineHeight * lineCount + 16;
        }

        private string[] getMsgLines()
        {
            string msg = lblMessage.Text;
            return msg.Split('\n');
        }

        private void lblMessage_SizeChanged(object sender, EventArgs e)
        {
            AlignControls();
        }

        private void ll_SizeChanged(object sender, EventArgs e)
        {
            AlignControls();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter and Cancel are dropped here and never reach base.OnKeyDown, so this control's
            // KeyDown subscribers do not see them.
            if (e.KeyCode == Keys.Enter) return;
            if (e.KeyCode == Keys.Cancel) return;
            base.OnKeyDown(e);
        }
    }
}
