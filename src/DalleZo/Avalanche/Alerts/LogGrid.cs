/*
 * Draws the AlertsManager alerts log as a scrolling grid of fixed-height rows, one per entry, with
 * columns taken from the HeaderControl's leaf columns. The grid stores only the index of the first
 * visible row. Layout clamps that index and reports scroll parameters through
 * OnScrollParamsChanged, while painting and mouse hit-testing derive rows from it and the row
 * height. Keys, the mouse wheel and SetTopRow all pass through the same clamp. A static copy of
 * the index lets the scroll position be restored after close or deactivation.
 */
using DalleZo.Utility;

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Avalanche.Header;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.PlugIn;

using LorleZo;

namespace DalleZo.Avalanche.Alerts {
    public class LogGrid : UserControl {

        /// <summary>
        /// OnLayout supplies the values: whether to show the scroll bar, the entry count minus one,
        /// the current top row, and the number of whole visible rows.
        /// </summary>
        public delegate void OnScrollParamsChangedDelegate(bool ShowScroll, int ScrollMax, int ScrollPos, int ScrollChange);

        /// <summary>
        /// Shared by every LogGrid instance. The value -1 means no saved position, so onActivate
        /// keeps the current one.
        /// </summary>
        private static int ourTopRow = -1;

        private System.ComponentModel.Container components = null;

        public OnScrollParamsChangedDelegate OnScrollParamsChanged;

        /// <summary>
        /// Index into AlertsLog of the entry drawn at y = 0.
        /// </summary>
        private int myTopRow = 0;
        /// <summary>
        /// Entry under the pointer at mouse down. A click counts only if the release lands on the
        /// same entry with the same button.
        /// </summary>
        private AlertLogEntry myMouseDownEntry;
        /// <summary>
        /// News entry whose context menu is open, read later by OnShowStory.
        /// </summary>
        private AlertLogEntry myRMBEntry;
        private MouseButtons myMouseButton;
        private HeaderControl myHeader;

        /// <summary>
        /// Starting height. The constructor raises it when the font needs more room.
        /// </summary>
        private int myRowHeight = SystemInformation.VerticalScrollBarArrowHeight + 1;

        public LogGrid(HeaderControl header) {
            // ResizeRedraw repaints everything on resize, and AllPaintingInWmPaint with
            // DoubleBuffer draws off-screen to avoid flicker.
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            // Selectable lets the control take focus and receive the navigation keys.
            SetStyle(ControlStyles.Selectable, true);

            InitializeComponent();

            myHeader = header;

            using (Graphics gr = CreateGraphics()) {
                SizeF hSize = gr.MeasureString("H", Font);
                // Text height plus 6 covers the 2-pixel top and bottom inset and the gridline.
                // Example: arrow height 17 gives 18; a 13-pixel font needs 19, so 19 is used.
                if (hSize.Height + 6 > myRowHeight) {
                    myRowHeight = (int)gr.MeasureString("H", Font).Height + 6;
                }
            }

            // Dispose removes the LogChangedEvent handler so the singleton stops calling a
            // disposed grid.
            AlertsManager.Instance.LogChangedEvent += new LogChanged(OnLogChanged);
            TimeDisplay.TimeDisplayChanged += new TimeDisplayChanged(OnTimeDisplayChanged);
        }

        public void OnClosing() {
            // Saves the position in the static field for the next activation to restore.
            ourTopRow = myTopRow;
        }

        /// <summary>
        /// Restores any saved row, clamped by SetTopRow. When focus is true, it becomes the
        /// container's active control so key events reach it.
        /// </summary>
        public void onActivate(bool focus) {
            if (ourTopRow >= 0) {
                SetTopRow(ourTopRow);
            }

            if (focus) {
                if (Parent is ContainerControl) {
                    ((ContainerControl)Parent).ActiveControl = this;
                }
                Focus();
            }
        }

        public void onDeactivate() {
            ourTopRow = myTopRow;
        }

        public void ResetGridState() {
            // Forgets the saved position, so the next activation keeps whatever row is current.
            ourTopRow = -1;
        }

        private void OnLogChanged() {
            // At row 0 the view stays at the start of the log. Otherwise the top index advances by
            // one before the parent's layout pass, and OnLayout clamps it to the new count.
            if (myTopRow == 0) {
                Parent.PerformLayout();
                Invalidate();
            } else {
                myTopRow++;
                Parent.PerformLayout();
            }
        }

        private void OnTimeDisplayChanged() {
            Invalidate();
        }

        public void SetTopRow(int row) {
            // The largest allowed top row is Count minus whole visible rows, so the last page
            // stays full. Example: 50 entries, Height 200, row height 20 gives a maximum of 40, so
            // 45 becomes 40.
            if (row > AlertsManager.Instance.AlertsLog.Count - Height / myRowHeight) {
                row = AlertsManager.Instance.AlertsLog.Count - Height / myRowHeight;
            }

            // A negative row, or a maximum below zero when every entry fits, becomes 0.
            if (row < 0) {
                row = 0;
            }

            // Returning here skips a layout pass and repaint when nothing moved.
            if (row == myTopRow) {
                return;
            }

            myTopRow = row;
            // Layout runs OnLayout, which reports the new position to the scroll bar owner.
            PerformLayout();
            Invalidate();
        }

        protected override void OnLayout(LayoutEventArgs e) {
            base.OnLayout(e);

            if (Height < 0) {
                return;
            }

            // Counts only whole rows. A partly visible bottom row does not count.
            int visibleRows = Height / myRowHeight;

            // A resize or a shorter log can leave the top row past the last full page, so it is
            // clamped again here.
            if (myTopRow > AlertsManager.Instance.AlertsLog.Count - visibleRows) {
                myTopRow = AlertsManager.Instance.AlertsLog.Count - visibleRows;
                if (myTopRow < 0) {
                    myTopRow = 0;
                }
            }

            if (OnScrollParamsChanged != null && AlertsManager.Instance.AlertsLog != null) {
                // ShowScroll stays true while scrolled away from 0, even if everything fits, so
                // the user can scroll back. Example: 5 entries, 10 visible rows, top 0 gives
                // false.
                OnScrollParamsChanged(AlertsManager.Instance.AlertsLog.Count > visibleRows || myTopRow != 0, AlertsManager.Instance.AlertsLog.Count - 1, myTopRow, visibleRows);
            }
        }

        protected override void Dispose( bool disposing ) {
            if (disposing) {
                GC.SuppressFinalize(this);
            }

            if( disposing ) {
                // Without this, the singleton's event would keep referencing the grid after
                // disposal.
                AlertsManager.Instance.LogChangedEvent -= new LogChanged(OnLogChanged);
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
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        private void PaintRow(Graphics g, int top, AlertLogEntry e) {
            // Walks the leaf columns left to right, adding each width to find the next column's
            // left edge. The cell height leaves the row's last pixel for the bottom line.
            HeaderItem[] header = myHeader.LeafColumns;

            int left = 0;
            for (int FieldIdx = 0; FieldIdx < header.Length; left += header[FieldIdx].Width, FieldIdx++) {
                Rectangle drawArea = new Rectangle(left, top, header[FieldIdx].Width, myRowHeight - 1);

                // The cast requires each leaf column's Tag to hold an AlertsFieldTags value. Tags
                // other than the two handled leave the cell blank.
                AlertsFieldTags field = (AlertsFieldTags)header[FieldIdx].Tag;
                switch (field) {
                    case AlertsFieldTags.FldLogTime: {
                            // Insets the text 1 pixel horizontally and 2 vertically inside the
                            // cell.
                            drawArea.Inflate(-1, -2);
                            // Local short date, then the time in 12- or 24-hour form as
                            // TimeDisplay.DefaultShowAMPM selects.
                            g.DrawString(e.Time.ToLocalTime().ToString("d") + " " + e.Time.ToLocalTime().ToString(TimeDisplay.DefaultShowAMPM ? "hh:mm:ss tt" : "HH:mm:ss"), Font, SystemBrushes.WindowText, drawArea, new StringFormat());
                        }
                        break;
                    case AlertsFieldTags.FldLogMessage: {
                            drawArea.Inflate(-1, -2);
                            string message;
                            switch (e.Type) {
                                case LogEntryType.PriceAlert: {
                                    // Price alerts append the trigger date and time, converted
                                    // with the entry's TZO into the default display zone.
                                    message = e.Message + " - " + Time.FromUTC(e.Time, e.TZO, TimeDisplay.DefaultTimeDisplayZone).ToString("d") + " at " + TimeDisplay.Format(e.Time, e.TZO, TimeDisplay.DefaultTimeDisplayZone, false, TimeDisplay.DefaultShowAMPM, true);
                                }
                                    break;
                                default:
                                    message = e.Message;
                                    break;
                            }
                            g.DrawString(message, Font, SystemBrushes.WindowText, drawArea, new StringFormat());
                        }
                        break;
                }
            }

            // Separators go at the right edge of every column except the last. A horizontal line
            // across the full width closes the row.
            int part = 0;
            for (int FieldIdx = 0; FieldIdx < header.Length - 1; FieldIdx++) {
                g.DrawLine(SystemPens.Control, part + header[FieldIdx].Width - 1, top, part + header[FieldIdx].Width - 1, top + myRowHeight - 1);
                part += header[FieldIdx].Width;
            }

            g.DrawLine(SystemPens.Control, 0, top + myRowHeight - 1, Width, top + myRowHeight - 1);
        }

        protected override void OnPaint(PaintEventArgs e) {
            Graphics g = e.Graphics;
            // Clears the invalidated area first, since rows below the last entry are never drawn.
            g.FillRectangle(SystemBrushes.Window, e.ClipRectangle);

            if (AlertsManager.Instance.AlertsLog == null) {
                base.OnPaint(e);
                return;
            }

            // Draws one more row than fit whole, to cover a partly visible bottom row. Example:
            // Height 205, row height 20 draws up to 11 rows.
            for (int row = myTopRow; row - myTopRow < Height / myRowHeight + 1 && row < AlertsManager.Instance.AlertsLog.Count; row++) {
                PaintRow(g, (row - myTopRow) * myRowHeight, AlertsManager.Instance.AlertsLog[row]);
            }

            base.OnPaint(e);
        }

        private int CalcRowTop(AlertLogEntry ent) {
            int RowNum = AlertsManager.Instance.AlertsLog.IndexOf(ent);

            // Gives a negative result for entries scrolled above the view.
            return (RowNum - myTopRow) * myRowHeight;
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);

            myMouseDownEntry = CalcEntryFromY(e.Y);
            myMouseButton = e.Button;
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);

            AlertLogEntry upEntry = CalcEntryFromY(e.Y);

            // Releasing on another row or with another button cancels the click.
            if (upEntry != myMouseDownEntry || myMouseButton != e.Button) {
                myMouseDownEntry = null;
                return;
            }

            // A right-click below the last entry offers only clearing, and only when the log has
            // entries.
            if (upEntry == null && e.Button == MouseButtons.Right) {
                if (AlertsManager.Instance.AlertsLog.Count > 0) {
                    ContextMenu Menu = new ContextMenu(new MenuItem[] { new MenuItem("Clear Alerts Log", new EventHandler(OnClearLog)) });
                    Menu.Show(this, new Point(e.X, e.Y));
                }
            } else if (e.Button == MouseButtons.Right) {
                myRMBEntry = null;
                // Price alerts with a non-blank symbol get the plug-in items for that symbol, then
                // a separator and the clear item.
                if (upEntry.Type == LogEntryType.PriceAlert && upEntry.Symbol != null && upEntry.Symbol.Trim() != "") {
                    ArrayList customItems = new ArrayList();
                    customItems.AddRange(PopUpMenuManager.Instance.GetMenuItemsForSingle(AlertsTemplate.Instance, upEntry.Symbol));

                    ContextMenu Menu = new ContextMenu();

                    if (customItems.Count != 0) {
                        Menu.MenuItems.AddRange((MenuItem[])customItems.ToArray(typeof(MenuItem)));
                    }

                    if (AlertsManager.Instance.AlertsLog.Count > 0) {
                        if (Menu.MenuItems.Count > 0) {
                            Menu.MenuItems.Add(new MenuItem("-"));
                        }
                        Menu.MenuItems.Add(new MenuItem("Clear Alerts Log", new EventHandler(OnClearLog)));
                    }

                    if (Menu.MenuItems.Count > 0) {
                        Menu.Show(this, new Point(e.X, e.Y));
                    }
                } else if (upEntry.Type == LogEntryType.NewsAlert && upEntry.NewsStory != null) {
                    // Kept because the menu handler receives only the menu item as sender.
                    myRMBEntry = upEntry;
                    ContextMenu menu = new ContextMenu(new MenuItem[] { new MenuItem("Show Story \"" + upEntry.NewsStory[StandardNewsFields.HEADLINE] + "\"", new EventHandler(OnShowStory)) });
                    if (AlertsManager.Instance.AlertsLog.Count > 0) {
                        menu.MenuItems.Add(new MenuItem("-"));
                        menu.MenuItems.Add(new MenuItem("Clear Alerts Log", new EventHandler(OnClearLog)));
                    }
                    menu.Show(this, new Point(e.X, e.Y));
                } else if (AlertsManager.Instance.AlertsLog.Count > 0) {
                    ContextMenu Menu = new ContextMenu(new MenuItem[] { new MenuItem("Clear Alerts Log", new EventHandler(OnClearLog)) });
                    Menu.Show(this, new Point(e.X, e.Y));
                }

                myMouseDownEntry = null;
            }
        }

        protected void OnShowStory(Object sender, EventArgs e) {
            if (myRMBEntry != null && myRMBEntry.NewsStory != null) {
                AlertsManager.Instance.DisplayNewsStory(myRMBEntry.NewsStory);
            }
            // Cleared whatever the outcome, so a stale entry is never reused.
            myRMBEntry = null;
        }

        protected void OnClearLog(Object sender, EventArgs e) {
            // Empties the shared log itself, not just this view.
            AlertsManager.Instance.AlertsLog.Clear();
        }

        protected override void OnMouseWheel(MouseEventArgs e) {
            base.OnMouseWheel(e);

            // One wheel notch is 120, and a positive delta scrolls toward row 0. Example: -240
            // moves down two rows. Integer division drops deltas below 120.
            int ScrollAmount = -e.Delta / 120;
            SetTopRow(myTopRow + ScrollAmount);
        }

        private AlertLogEntry CalcEntryFromY(int Y) {
            // Example: Y 45, row height 20, top row 3 gives entry 5. Past the end of the log
            // returns null.
            int RowNum = (Y / myRowHeight) + myTopRow;

            if (RowNum < 0 || RowNum >= AlertsManager.Instance.AlertsLog.Count) {
                return null;
            } else {
                return AlertsManager.Instance.AlertsLog[RowNum];
            }
        }

        protected override bool IsInputKey(Keys k) {
            // These keys are normally used for focus navigation. Marking them as input keys sends
            // them to OnKeyDown instead.
            return base.IsInputKey(k) 
                || k == Keys.Up 
                || k == Keys.Down 
                || k == Keys.Prior 
                || k == Keys.Next 
                || k == Keys.Home
                || k == Keys.End
                ;
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);

            if (e.KeyCode == Keys.Home) {
                SetTopRow(0);
                e.Handled = true;
            }

            if (e.KeyCode == Keys.End) {
                // Targets the last full page. SetTopRow raises a negative value to 0.
                SetTopRow(AlertsManager.Instance.AlertsLog.Count - Height/myRowHeight);
                e.Handled = true;
            }

            if (e.KeyCode == Keys.Down) {
                SetTopRow(myTopRow + 1);
                e.Handled = true;
            }

            if (e.KeyCode == Keys.Up) {
                SetTopRow(myTopRow - 1);
                e.Handled = true;
            }

            // Page keys move by one screenful of whole rows. With Ctrl held they are left
            // unhandled.
            if (e.KeyCode == Keys.Next && !e.Control) {
                SetTopRow(myTopRow + Height / myRowHeight);
                e.Handled = true;
            }

            if (e.KeyCode == Keys.Prior && !e.Control) {
                SetTopRow(myTopRow - Height / myRowHeight);
                e.Handled = true;
            }
        }
    }
}
