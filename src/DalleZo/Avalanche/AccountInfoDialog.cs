/*
 * Shows which data categories a user's subscription enables, and marks each enabled entry as
 * real-time or delayed. The constructor treats the kit as an enablement search facet and posts
 * InitiateInfoGathering through MessageQueuePoster. That method starts one live search per
 * category plus a separate "TIPNumber" search. Their status callbacks post follow-up work the same
 * way: OnInfoGatheringComplete rebuilds the rows once no category search reports Downloading, and
 * OnTipNumberArrived adds the result to the caption. Rows are painted by a nested scrollable list
 * control that calls back into the dialog for each visible row, and Dispose cancels and releases
 * the searches still held.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using AvalancheResources;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche
{
    public class AccountInfoDialog : Form
    {
        /// <summary>
        /// Row kinds; each one selects a different background, font and icon layout in
        /// mylbItems_DrawItem.
        /// </summary>
        private enum ERowType
        {
            Message,
            Section,
            Entry
        }
        /// <summary>
        /// Immutable row record; the two flags only affect drawing of Entry rows.
        /// </summary>
        private class ListEntry
        {
            public readonly ERowType RowType;
            public readonly string Text;
            public readonly bool Enabled;
            public readonly bool RealTime;
            /// <summary>
            /// Used for Message and Section rows, and for the Entry error row in
            /// OnInfoGatheringComplete; both flags stay false, so an Entry built this way gets no
            /// icon.
            /// </summary>
            public ListEntry(ERowType rowType, string text)
            {
                RowType = rowType;
                Text = text;
                Enabled = false;
                RealTime = false;
            }
            /// <summary>
            /// Param.Check guards that this form is used with Entry rows only, since only those
            /// rows read Enabled and RealTime.
            /// </summary>
            public ListEntry(ERowType rowType, string text, bool enabled, bool realtime)
            {
                Param.Check(rowType == ERowType.Entry);
                RowType = rowType;
                Text = text;
                Enabled = enabled;
                RealTime = realtime;
            }
        }

        /// <summary>
        /// Fixed-height list that paints its own rows. myTopIndex is the first item shown, and the
        /// vertical scroll bar appears only when the items do not fit.
        /// </summary>
        private class AIListBox : UserControl
        {
            private ArrayList myItems = new ArrayList();
            private int myItemHeight = 18;
            public delegate void DrawItemHandler(Graphics g, Rectangle itemrect, ListEntry ent);
            private DrawItemHandler mr;
            private int myTopIndex;
            /// <summary>
            /// The add and remove accessors use a compare-exchange loop. Each builds the new
            /// delegate from the value it read and stores it only if the field still holds that
            /// value; otherwise it retries, so a concurrent change cannot drop a handler.
            /// </summary>
            public event DrawItemHandler DrawItem
            {
                add
                {
                    DrawItemHandler current = mr;
                    DrawItemHandler previous;
                    do
                    {
                        previous = current;
                        DrawItemHandler combined = (DrawItemHandler)Delegate.Combine(previous, value);
                        current = Interlocked.CompareExchange(ref mr, combined, previous);
                    } while (!ReferenceEquals(current, previous));
                }
                remove
                {
                    DrawItemHandler current = mr;
                    DrawItemHandler previous;
                    do
                    {
                        previous = current;
                        DrawItemHandler reduced = (DrawItemHandler)Delegate.Remove(previous, value);
                        current = Interlocked.CompareExchange(ref mr, reduced, previous);
                    } while (!ReferenceEquals(current, previous));
                }
            }

            /// <summary>
            /// Number of rows fully visible, worked out on each paint. It drives wheel and key
            /// scrolling and the scroll bar's LargeChange, and it is zero until the first paint.
            /// </summary>
            private int myVisibleItems;
            private VScrollBar myScrollBar;
            public AIListBox()
            {
                SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                SetStyle(ControlStyles.DoubleBuffer, true);
                SetStyle(ControlStyles.Selectable, true);
                InitializeComponent();
            }
            public void Clear()
            {
                myTopIndex = 0;
                myItems.Clear();
                Invalidate();
            }
            public int ItemHeight
            {
                get { return myItemHeight; }
                set { myItemHeight = value; Invalidate(); }
            }
            /// <summary>
            /// The list itself is returned. Callers add or clear items directly and must call
            /// Invalidate to get a repaint.
            /// </summary>
            public ArrayList Items
            {
                get { return myItems; }
            }
            private void InitializeComponent()
            {
                myScrollBar = new VScrollBar();
                SuspendLayout();
                myScrollBar.Location = new Point(312, 0);
                myScrollBar.Name = "myScrollBar";
                myScrollBar.Size = new Size(16, 256);
                myScrollBar.TabIndex = 0;
                myScrollBar.Visible = false;
                myScrollBar.Scroll += new ScrollEventHandler(OnScroll);
                Controls.AddRange(new Control[] { myScrollBar });
                Name = "AlertsPopUpLogDisplay";
                Size = new Size(328, 256);
                ResumeLayout(false);
            }
            /// <summary>
            /// Items that are not ListEntry arrive here as null through the "as" cast and are
            /// skipped.
            /// </summary>
            private void OnDrawItem(Graphics g, Rectangle itemrect, ListEntry ent)
            {
                if (mr != null && ent != null)
                    mr(g, itemrect, ent);
            }
            /// <summary>
            /// Paint counts the rows that reach the bottom edge, may pull the top index up to fill
            /// space left below the last item, shows or hides the scroll bar, and then draws each
            /// counted row.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                Graphics g = e.Graphics;
                g.FillRectangle(SystemBrushes.Window, ClientRectangle);

                int cur = myTopIndex;
                int curpos = 0;
                int max = 0;
                int itemwidth = Width - (myScrollBar.Visible ? myScrollBar.Width : 0);
                // Counts rows until the bottom is reached, so the last one counted may be cut off.
                // For example, with Height 100 and row height 19, rows start at 0, 19, 38, 57 and
                // 76, giving max 6 and curpos 114.
                while (cur < myItems.Count && curpos < Height)
                {
                    curpos += myItemHeight;
                    ++cur;
                    ++max;
                }
                // When the last item is already on screen while scrolled down, earlier rows are
                // added above as long as each fits whole. This removes blank space below the list,
                // for example after the control grows taller.
                if (cur == myItems.Count && myTopIndex > 0)
                {
                    // Didn't quite fit; take a look at fitting one more on from the top
                    int testcur = myTopIndex - 1;
                    while (testcur >= 0 && curpos + myItemHeight <= Height)
                    {
                        curpos += myItemHeight;
                        --testcur;
                    }
                    if (myTopIndex > (testcur + 1))
                        myTopIndex = testcur + 1;
                }
                bool forceinvalidate = false;
                // A scroll bar is needed if the view is scrolled, the last counted row is clipped,
                // or items remain below.
                if (myTopIndex > 0 || curpos > Height || cur < myItems.Count)
                {
                    if (!myScrollBar.Visible)
                    {
                        myScrollBar.Visible = true;
                        forceinvalidate = true;
                    }
                }
                else if (myScrollBar.Visible)
                {
                    myScrollBar.Visible = false;
                    forceinvalidate = true;
                }
                // Recounts from the possibly changed myTopIndex, so that max and curpos match the
                // rows actually drawn.
                if (forceinvalidate) // Just need to redo the layout
                {
                    cur = myTopIndex;
                    curpos = 0;
                    max = 0;
                    while (cur < myItems.Count && curpos < Height)
                    {
                        curpos += myItemHeight;
                        ++cur;
                        ++max;
                    }
                }
                // A clipped last row is not counted as visible: in the example above, max 6 and
                // curpos 114 give 5.
                myVisibleItems = max - ((curpos > Height) ? 1 : 0);
                if (myScrollBar.Visible)
                    RecalcScrollbar();
                curpos = 0;
                cur = myTopIndex;
                // Rows are as wide as the client area less the scroll bar, when it is shown.
                while (cur < myTopIndex + max)
                {
                    Rectangle itemrect = new Rectangle(0, curpos, itemwidth, myItemHeight);
                    this.OnDrawItem(g, itemrect, myItems[cur] as ListEntry);
                    curpos += myItemHeight;
                    ++cur;
                }
            }
            /// <summary>
            /// Keeps the scroll bar full height against the right edge after a resize.
            /// </summary>
            protected override void OnLayout(LayoutEventArgs e)
            {
                base.OnLayout(e);
                myScrollBar.Height = Height;
                myScrollBar.Left = Width - myScrollBar.Width;
                Invalidate();
            }
            /// <summary>
            /// The scroll bar value is used directly as the index of the top row.
            /// </summary>
            private void OnScroll(Object sender, ScrollEventArgs e)
            {
                myTopIndex = e.NewValue;
                Invalidate();
            }
            /// <summary>
            /// With Maximum at Count-1 and LargeChange equal to the visible rows, the highest value
            /// a WinForms scroll bar reaches is Count minus the visible rows. The thumb therefore
            /// stops when the last item sits at the bottom.
            /// </summary>
            private void RecalcScrollbar()
            {
                myScrollBar.Maximum = myItems.Count - 1;
                myScrollBar.LargeChange = myVisibleItems;
                myScrollBar.Value = myTopIndex;
            }
            /// <summary>
            /// A standard wheel notch of 120 gives 3 rows. The sign is flipped so that rolling
            /// forward scrolls up, and the index is clamped at 0 or at Count minus the visible
            /// rows.
            /// </summary>
            protected override void OnMouseWheel(MouseEventArgs e)
            {
                base.OnMouseWheel(e);
                int scrollamt = -e.Delta / 40;
                if (scrollamt < 0 && myTopIndex > 0) // Scroll up
                {
                    myTopIndex += scrollamt;
                    if (myTopIndex < 0)
                        myTopIndex = 0;
                    Invalidate();
                }
                else if (scrollamt > 0 && myTopIndex + myVisibleItems < myItems.Count) // Scroll down
                {
                    myTopIndex += scrollamt;
                    if (myTopIndex + myVisibleItems > myItems.Count)
                        myTopIndex = myItems.Count - myVisibleItems;
                    Invalidate();
                }
            }
            /// <summary>
            /// Marking these keys as input keys lets them reach OnKeyDown instead of moving focus.
            /// </summary>
            protected override bool IsInputKey(Keys k)
            {
                return base.IsInputKey(k) || k == Keys.Up || k == Keys.Down || k == Keys.PageDown || k == Keys.PageUp || k == Keys.Home || k == Keys.End;
            }
            /// <summary>
            /// Each key is tested on its own. Every branch clamps myTopIndex between 0 and Count
            /// minus the visible rows.
            /// </summary>
            protected override void OnKeyDown(KeyEventArgs e)
            {
                base.OnKeyDown(e);

                if (e.KeyCode == Keys.Home && myTopIndex != 0)
                {
                    myTopIndex = 0;
                    Invalidate();
                }
                if (e.KeyCode == Keys.End && myTopIndex < (myItems.Count - myVisibleItems))
                {
                    myTopIndex = myItems.Count - myVisibleItems;
                    Invalidate();
                }
                if (e.KeyCode == Keys.Down && myTopIndex + myVisibleItems < myItems.Count)
                {
                    ++myTopIndex;
                    if (myTopIndex + myVisibleItems > myItems.Count)
                        myTopIndex = myItems.Count - myVisibleItems;
                    Invalidate();
                }
                if (e.KeyCode == Keys.Up && myTopIndex > 0)
                {
                    --myTopIndex;
                    Invalidate();
                }
                if (e.KeyCode == Keys.PageDown && myTopIndex + myVisibleItems < myItems.Count)
                {
                    myTopIndex += myVisibleItems;
                    if (myTopIndex + myVisibleItems > myItems.Count)
                        myTopIndex = myItems.Count - myVisibleItems;
                    Invalidate();
                }
                if (e.KeyCode == Keys.PageUp && myTopIndex > 0)
                {
                    myTopIndex -= myVisibleItems;
                    if (myTopIndex < 0)
                        myTopIndex = 0;
                    Invalidate();
                }
            }
        }


        #region Data
        /// <summary>
        /// Width in pixels of the icon column on Entry rows; text and the divider line start after
        /// it.
        /// </summary>
        private AIListBox mylbItems;
        private const int myIconWidth = 40;
        private EnablementInfoSearchFacet myEnablementFacet;
        private LiveEnablementInfoSearch myTipSearch;
        /// <summary>
        /// One search per section, in the same order as mySections, so index i matches section i.
        /// </summary>
        ArrayList mySearches = new ArrayList();
        /// <summary>
        /// Each element holds a pair: the display name at index 0 and the category key passed to
        /// the search at index 1.
        /// </summary>
        string[][] mySections;
        /// <summary>
        /// Set to null when the TIP search completes with no hits, which keeps the caption
        /// unchanged.
        /// </summary>
        string myTipNumber = "";

        private Button btnClose;
        private PictureBox pbRealTime;
        private Label laRealTime;
        private PictureBox pbDelayed;
        private Panel legendPanel;
        private Label laDelayed;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Container components;
        #endregion

        /// <summary>
        /// Row height is the font height of "H" plus 4, but never below 19. A placeholder row shows
        /// until the data arrives.
        /// </summary>
        public AccountInfoDialog(Kit kit, string username)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            Graphics g = CreateGraphics();
            mylbItems.ItemHeight = (int)(g.MeasureString("H", Font)).Height + 4;
            if (mylbItems.ItemHeight < 19)
                mylbItems.ItemHeight = 19;
            Text += username;
            mylbItems.DrawItem += new AIListBox.DrawItemHandler(mylbItems_DrawItem);
            mylbItems.Items.Add(new ListEntry(ERowType.Message, "Gathering data..."));
            mylbItems.Invalidate();

            try
            {
                // The cast through object compiles for any kit and fails at run time if the kit
                // lacks the facet. In that case an error row is shown and no search is started.
                myEnablementFacet = (EnablementInfoSearchFacet)(object)kit;
            }
            catch (InvalidCastException)
            {
                mylbItems.Items.Clear();
                mylbItems.Items.Add(new ListEntry(ERowType.Message, "Unable to get data from the server"));
                mylbItems.Invalidate();
                return;
            }
            // Searches are started later, through the poster, rather than inside the constructor.
            MessageQueuePoster.Post(new VoidFunction(InitiateInfoGathering));
        }
        /// <summary>
        /// Every category search is cancelled and its reference count released. The TIP search is
        /// released here only if its callback has not already done so.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                GC.SuppressFinalize(this);
            if (disposing)
            {
                if (myTipSearch != null)
                {
                    myTipSearch.CancelSearch();
                    myTipSearch.DecrementRefCount();
                    myTipSearch = null;
                }
                foreach (LiveEnablementInfoSearch gatherer in mySearches)
                {
                    gatherer.CancelSearch();
                    gatherer.DecrementRefCount();
                }
                mySearches.Clear();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AccountInfoDialog));
            this.mylbItems = new DalleZo.Avalanche.AccountInfoDialog.AIListBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.pbRealTime = new System.Windows.Forms.PictureBox();
            this.laRealTime = new System.Windows.Forms.Label();
            this.pbDelayed = new System.Windows.Forms.PictureBox();
            this.laDelayed = new System.Windows.Forms.Label();
            this.legendPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // mylbItems
            // 
            this.mylbItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mylbItems.CausesValidation = false;
            this.mylbItems.ItemHeight = 19;
            this.mylbItems.Location = new System.Drawing.Point(0, 0);
            this.mylbItems.Name = "mylbItems";
            this.mylbItems.Size = new System.Drawing.Size(608, 376);
            this.mylbItems.TabIndex = 0;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(504, 384);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(96, 24);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            // 
            // pbRealTime
            // 
            this.pbRealTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pbRealTime.BackColor = System.Drawing.SystemColors.Control;
            this.pbRealTime.Image = ((System.Drawing.Image)(resources.GetObject("pbRealTime.Image")));
            this.pbRealTime.Location = new System.Drawing.Point(8, 384);
            this.pbRealTime.Name = "pbRealTime";
            this.pbRealTime.Size = new System.Drawing.Size(24, 24);
            this.pbRealTime.TabIndex = 2;
            this.pbRealTime.TabStop = false;
            // 
            // laRealTime
            // 
            this.laRealTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.laRealTime.BackColor = System.Drawing.SystemColors.Control;
            this.laRealTime.Location = new System.Drawing.Point(26, 384);
            this.laRealTime.Name = "laRealTime";
            this.laRealTime.Size = new System.Drawing.Size(64, 24);
            this.laRealTime.TabIndex = 3;
            this.laRealTime.Text = "- Real Time";
            this.laRealTime.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pbDelayed
            // 
            this.pbDelayed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pbDelayed.BackColor = System.Drawing.SystemColors.Control;
            this.pbDelayed.Image = ((System.Drawing.Image)(resources.GetObject("pbDelayed.Image")));
            this.pbDelayed.Location = new System.Drawing.Point(112, 384);
            this.pbDelayed.Name = "pbDelayed";
            this.pbDelayed.Size = new System.Drawing.Size(24, 24);
            this.pbDelayed.TabIndex = 4;
            this.pbDelayed.TabStop = false;
            // 
            // laDelayed
            // 
            this.laDelayed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.laDelayed.BackColor = System.Drawing.SystemColors.Control;
            this.laDelayed.Location = new System.Drawing.Point(136, 384);
            this.laDelayed.Name = "laDelayed";
            this.laDelayed.Size = new System.Drawing.Size(64, 24);
            this.laDelayed.TabIndex = 5;
            this.laDelayed.Text = "- Delayed";
            this.laDelayed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // legendPanel
            // 
            this.legendPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.legendPanel.BackColor = System.Drawing.SystemColors.Control;
            this.legendPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.legendPanel.Location = new System.Drawing.Point(2, 380);
            this.legendPanel.Name = "legendPanel";
            this.legendPanel.Size = new System.Drawing.Size(200, 32);
            this.legendPanel.TabIndex = 6;
            // 
            // AccountInfoDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(608, 416);
            this.Controls.Add(this.laDelayed);
            this.Controls.Add(this.pbDelayed);
            this.Controls.Add(this.laRealTime);
            this.Controls.Add(this.pbRealTime);
            this.Controls.Add(this.mylbItems);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.legendPanel);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(320, 200);
            this.Name = "AccountInfoDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Current Subscription for User Name: ";
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Every row gets a background and a bottom separator line. Section rows use the control
        /// colour and bold text. Entry rows show an icon only when enabled, centred in the 40-pixel
        /// column: a 16-pixel-wide image sits at left + 12. A vertical divider separates the icon
        /// from the text.
        /// </summary>
        private void mylbItems_DrawItem(Graphics g, Rectangle brect, ListEntry ent)
        {
            Rectangle rect = brect;
            rect.Inflate(-2, -2);
            switch (ent.RowType)
            {
                case ERowType.Message:
                    g.FillRectangle(SystemBrushes.Window, brect);
                    g.DrawLine(SystemPens.WindowText, brect.Left, brect.Bottom - 1, brect.Right - 1, brect.Bottom - 1);
                    g.DrawString(ent.Text, Font, SystemBrushes.WindowText, rect.Location);
                    break;
                case ERowType.Section:
                    // A bold font is created for each section row and released by the using block.
                    using (Font fw_bold = new Font(Font.FontFamily, Font.Size, FontStyle.Bold))
                    {
                        g.FillRectangle(SystemBrushes.Control, brect);
                        g.DrawLine(SystemPens.WindowText, brect.Left, brect.Bottom - 1, brect.Right - 1, brect.Bottom - 1);
                        g.DrawString(ent.Text, fw_bold, SystemBrushes.WindowText, rect.Location);
                    }
                    break;
                case ERowType.Entry:
                    g.FillRectangle(SystemBrushes.Window, brect);
                    if (ent.Enabled && !ent.RealTime)
                    {
                        g.DrawImageUnscaled(AvalancheImages.AccountInfo.DelayedSmall,
                            brect.Left + (myIconWidth - AvalancheImages.AccountInfo.DelayedSmall.Width) / 2,
                            brect.Top + (brect.Height - AvalancheImages.AccountInfo.DelayedSmall.Height) / 2);
                    }
                    else if (ent.Enabled && ent.RealTime)
                    {
                        g.DrawImageUnscaled(AvalancheImages.AccountInfo.RealTimeSmall,
                            brect.Left + (myIconWidth - AvalancheImages.AccountInfo.RealTimeSmall.Width) / 2,
                            brect.Top + (brect.Height - AvalancheImages.AccountInfo.RealTimeSmall.Height) / 2);
                    }

                    g.DrawLine(SystemPens.WindowText, brect.Left + myIconWidth, brect.Top, brect.Left + myIconWidth, brect.Bottom - 1);
                    Rectangle trect = new Rectangle(brect.Left + myIconWidth, brect.Top, brect.Width - myIconWidth, brect.Height);
                    trect.Inflate(-2, -2);

                    g.DrawLine(SystemPens.WindowText, brect.Left, brect.Bottom - 1, brect.Right - 1, brect.Bottom - 1);
                    g.DrawString(ent.Text, Font, SystemBrushes.WindowText, trect.Location);
                    break;
                default:
                    // Should not fall through here
                    break;
            }
        }
        /// <summary>
        /// Descriptions are paired with category keys by index, so the names array must be at least
        /// as long as the categories array.
        /// </summary>
        private void InitiateInfoGathering()
        {
            String[] catnames = myEnablementFacet.GetEnablementInfoCategories();
            String[] catnamesdescr = myEnablementFacet.GetEnablementInfoCategoriesNames();
            ArrayList sections = new ArrayList();
            for (int i = 0; i < catnames.Length; ++i)
                sections.Add(new String[] { catnamesdescr[i], catnames[i] });
            mySections = (string[][])sections.ToArray(typeof(string[]));
            // The TIP search is kept out of mySearches, so it plays no part in the completion
            // check.
            myTipSearch = myEnablementFacet.GetEnablementInfoSearchFor("TIPNumber");
            myTipSearch.StatusChangedEvent += new StatusChanged(OnTipStatusChanged);
            for (int i = 0; i < mySections.GetLength(0); ++i)
            {
                // A callback may fire before all searches are added. OnInfoGatheringComplete then
                // finds the counts differ and returns early.
                LiveEnablementInfoSearch search = myEnablementFacet.GetEnablementInfoSearchFor(mySections[i][1]);
                search.StatusChangedEvent += new StatusChanged(OnStatusChanged);
                mySearches.Add(search);
            }
        }
        /// <summary>
        /// Reads the first hit's ID only on Complete, but any status change releases the reference
        /// and clears the field. Later calls then stop at the null check.
        /// </summary>
        private void OnTipStatusChanged(StatusSource source)
        {
            if (myTipSearch == null)
                return;
            if (myTipSearch.StatusCode == StatusCode.Complete)
            {
                if (myTipSearch.Hits.Length > 0)
                    myTipNumber = myTipSearch.Hits[0].ID;
                else
                    myTipNumber = null;
                MessageQueuePoster.Post(new VoidFunction(OnTipNumberArrived));
            }
            myTipSearch.DecrementRefCount();
            myTipSearch = null;
        }
        /// <summary>
        /// Downloading is treated as the only unfinished state. Completion can be posted more than
        /// once as searches change status, and each post rebuilds the rows.
        /// </summary>
        private void OnStatusChanged(StatusSource source)
        {
            foreach (LiveEnablementInfoSearch gatherer in mySearches)
            {
                if (gatherer.StatusCode == StatusCode.Downloading)
                    return; // We use this as a "complete" status, so if any are still
                // downloading, then we aren't done yet
            }
            MessageQueuePoster.Post(new VoidFunction(OnInfoGatheringComplete));
        }
        private void OnTipNumberArrived()
        {
            if (myTipNumber != null)
                Text += "  Serial Number: " + myTipNumber;
        }

        /// <summary>
        /// For each section it adds a header, then either one error row or one row per hit. Four
        /// named descriptions from section 0 are held back and listed under a "Weather Maps" header
        /// after the section named "News"; without such a section they are not shown.
        /// </summary>
        private void OnInfoGatheringComplete()
        {
            if (mySections.GetLength(0) != mySearches.Count)
                return; // Something bad happened - we can't be sure that all the data is here
            mylbItems.Items.Clear();
            ArrayList postingarr = new ArrayList();
            ArrayList realarr = new ArrayList();
            for (int i = 0; i < mySections.GetLength(0); ++i)
            {
                realarr.Add(new ListEntry(ERowType.Section, mySections[i][0]));
                LiveEnablementInfoSearch gatherer = mySearches[i] as LiveEnablementInfoSearch;
                if (gatherer.StatusCode == StatusCode.Error)
                {
                    realarr.Add(new ListEntry(ERowType.Entry, "Unable to get data"));
                }
                else
                {
                    EnablementInfo[] values = gatherer.Hits;
                    foreach (EnablementInfo info in values)
                    {
                        if (i == 0)
                        {
                            if (info.Description == "US Agriculture" || info.Description == "South America" ||
                                info.Description == "US Energy" || info.Description == "Europe Energy")
                            {
                                postingarr.Add(info);
                                continue;
                            }
                        }
                        realarr.Add(new ListEntry(ERowType.Entry, info.Description, info.Enabled, info.RealTime));
                    }
                }
                if (mySections[i][0] == "News" && postingarr.Count > 0)
                {
                    realarr.Add(new ListEntry(ERowType.Section, "Weather Maps"));
                    foreach (EnablementInfo info in postingarr)
                    {
                        realarr.Add(new ListEntry(ERowType.Entry, info.Description, info.Enabled, info.RealTime));
                    }
                }
            }
            // Rows are replaced in one AddRange and then repainted, since Items does not repaint
            // by itself.
            mylbItems.Items.AddRange((ListEntry[])realarr.ToArray(typeof(ListEntry)));
            mylbItems.Invalidate();
        }

    }
}
