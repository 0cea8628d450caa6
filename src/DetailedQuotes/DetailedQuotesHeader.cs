/*
 * Shows a header strip for one quoted symbol, drawing its name, last price, net and percent
 * change, and a trade or update time taken from the data source's symbol record. RefreshData
 * copies the record fields into private state and invalidates. OnPaint then recomputes the layout
 * through RecalculateSizesAndCheckForSizeChange and draws four lines of text. That layout step
 * raises SuggestedSizeChanged whenever the computed width or height differs from the last one. The
 * Properties setter supplies the brushes, fonts and colours that layout and painting use, so it
 * needs to run before a symbol is refreshed or painted. Right-click menus and drag-and-drop are
 * handed to an injected delegate and handler, and this control only draws the drag feedback.
 */
namespace DetailedQuotes
{
    using DetailedQuotes.Actions;
    using DalleZo.Avalanche;
    using DalleZo.Avalanche.DataExchange;
    using DalleZo.Avalanche.RecordSuite;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using System.Drawing.Text;

    public class DetailedQuotesHeader : UserControl
    {
        /// <summary>
        /// Raised through OnSuggestedSizeChanged by the layout step, and only when the computed
        /// size differs from the previously reported one.
        /// </summary>
        public event SuggestedSizeChangedDelegate SuggestedSizeChanged;

        /// <summary>
        /// Bit masks tested against DragEventArgs.KeyState and QueryContinueDragEventArgs.KeyState,
        /// where Windows Forms reports these mouse buttons and modifier keys as separate bits.
        /// </summary>
        private const int RIGHT_BUTTON_PRESSED = 2;
        private const int SHIFT_KEY_PRESSED = 4;
        private const int CTRL_KEY_PRESSED = 8;
        private const int MIDDLE_BUTTON_PRESSED = 16;

        /// <summary>
        /// Small indicator placed in the top-left corner; its visibility is driven by both
        /// ShowStatus and the status code.
        /// </summary>
        private StatusControl myStatusControl;

        private bool myShowStatus;

        private DetailedQuotesGrid.PopupMenuItemsDelegateType myPopupMenuItemsDelegate;

        private DetailedQuotesDataSource myDataSource;

        private DetailedQuotesProperties myProperties;

        /// <summary>
        /// Brushes are created on the first ApplyProperties call and then recoloured in place, so
        /// later property changes do not allocate new brushes.
        /// </summary>
        private SolidBrush backgroundBrush;
        private SolidBrush symbolBrush;
        private SolidBrush lastPriceBrush;
        private SolidBrush tradeTimeBrush;

        /// <summary>
        /// Fonts come from the properties object; ApplyProperties swaps them when they differ and
        /// disposes the replaced instance.
        /// </summary>
        private Font symbolFont;
        private Font lastPriceTextFont;
        private Font tradeTimeTextFont;
        private Font changedTextFont;

        /// <summary>
        /// Snapshot of the symbol record taken by RefreshData and read by the text properties and
        /// OnPaint.
        /// </summary>
        private DateTime tradeTime;
        private Price last;
        private Price netChange;
        private double percentChange;
        private string myCurrentSymbolName;
        /// <summary>
        /// Starts at zero, so the first layout pass with a non-zero size always raises
        /// SuggestedSizeChanged.
        /// </summary>
        private int myPreviousWidth = 0;
        private int myPreviousHeight = 0;
        /// <summary>
        /// isRecent marks a price taken from RECENT instead of LAST, and isUpdateTime marks a time
        /// taken from UPDATE_TIME instead of LAST_TIME.
        /// </summary>
        private bool isRecent;
        private bool isUpdateTime;

        /// <summary>
        /// Measured bounds of sample strings, used to reserve fixed-width slots so the layout does
        /// not shift with every price tick.
        /// </summary>
        private System.Drawing.RectangleF netChangeStringSize;
        private System.Drawing.RectangleF tradeTimeStringSize;
        private System.Drawing.RectangleF lastPriceStringSize;
        private System.Drawing.RectangleF symbolStringSize;
        private System.Drawing.RectangleF lastPriceRealStringSize;

        /// <summary>
        /// Positions computed by the layout step and used when drawing.
        /// </summary>
        private Point lastPriceLocation;
        private Point netChangeLocation;
        private Point tradeTimeLocation;
        private Point symbolLocation;

        private System.ComponentModel.IContainer components;

        public void OnSuggestedSizeChanged(object sender, Size suggestedSize, SizeChangeReason reason)
        {
            if (this.SuggestedSizeChanged != null)
            {
                this.SuggestedSizeChanged(sender, suggestedSize, reason);
            }
        }

        /// <summary>
        /// The control is double-buffered and cannot take focus. The status indicator is a 7x7
        /// square at (2,2), added after ShowStatus is set, so its visibility depends on the status
        /// the new StatusControl starts with.
        /// </summary>
        public DetailedQuotesHeader()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.Selectable, false);
            this.InitializeComponent();
            this.myStatusControl = new StatusControl();
            this.myStatusControl.Location = new Point(2, 2); 
            this.myStatusControl.Size = new Size(7, 7);
            this.myStatusControl.Visible = true;
            ShowStatus = true;
            this.Controls.Add(myStatusControl);
            
        }

        public StatusHolder Status
        {
            set 
            {
                // The indicator is shown only while ShowStatus is on and the status code is
                // anything other than sc_OK.
                this.myStatusControl.Status = value;
                this.myStatusControl.Visible = this.ShowStatus && (myStatusControl.Status.StatusCode == StatusCode.sc_OK ? false : true);
            }
        }

        public bool ShowStatus 
        {
            get
            {
                return myShowStatus;
            }
            set
            {
                // A status that has not been assigned yet counts as not OK, so the indicator stays
                // visible until an OK status arrives.
                this.myStatusControl.Visible =
                    (value && ( myStatusControl.Status == null || myStatusControl.Status.StatusCode != StatusCode.sc_OK));
                myShowStatus = value;
            }
        }

        public DetailedQuotesGrid.PopupMenuItemsDelegateType PopupMenuItemsDelegate
        {
            set { this.myPopupMenuItemsDelegate = value;  }
        }

        public DetailedQuotesDataSource DataSource 
        {
            set { this.myDataSource = value; }
            get { return this.myDataSource;  }
        }

        public DetailedQuotesProperties Properties 
        {
            set 
            {
                this.myProperties = value;
                this.ApplyProperties(myProperties);
            }
            get { return this.myProperties; }
        }

        /// <summary>
        /// Each colour is compared with the current brush and copied only when it differs. Each
        /// font is compared by Equals and replaced when it differs. Only a font change triggers a
        /// new layout, because colours do not affect measured sizes, and recoloured brushes take
        /// effect on the next paint.
        /// </summary>
        private void ApplyProperties(DetailedQuotesProperties myProperties)
        {
            if (myProperties == null)
            {
                return;
            }
            if (backgroundBrush == null)
            {
                backgroundBrush = new SolidBrush(myProperties.GeneralBackgroundColor);
            }
            else
            {
                Color oldColor = backgroundBrush.Color;
                if (!oldColor.Equals(myProperties.GeneralBackgroundColor))
                {
                    backgroundBrush.Color = myProperties.GeneralBackgroundColor;
                }
            }
            if (symbolBrush == null)
            {
                symbolBrush = new SolidBrush(myProperties.SymbolColor);
            }
            else
            {
                Color oldColor = symbolBrush.Color;
                if (!oldColor.Equals(myProperties.SymbolColor))
                {
                    symbolBrush.Color = myProperties.SymbolColor;
                }
            }
            if (lastPriceBrush == null)
            {

                lastPriceBrush = new SolidBrush(myProperties.LastColor);
            }
            else
            {
                Color oldColor = lastPriceBrush.Color;
                if (!oldColor.Equals(myProperties.LastColor))
                {
                    lastPriceBrush.Color = myProperties.LastColor;
                }
            }
            if (tradeTimeBrush == null)
            {
                tradeTimeBrush = new SolidBrush(myProperties.TradeTimeColor);
            }
            else
            {
                if (!tradeTimeBrush.Color.Equals(myProperties.TradeTimeColor))
                {
                    tradeTimeBrush.Color = myProperties.TradeTimeColor;
                }
            }
            // Set when any of the four fonts is assigned for the first time or replaced, so a
            // single layout pass covers all the font changes.
            bool fontChanged = false;
            if (symbolFont == null)
            {
                symbolFont = myProperties.SymbolTextFont;
                fontChanged = true;
            }
            else
            {
                if (!symbolFont.Equals(myProperties.SymbolTextFont))
                {
                    symbolFont.Dispose();
                    symbolFont = myProperties.SymbolTextFont;
                    fontChanged = true;
                }
            }
            if (lastPriceTextFont == null)
            {
                fontChanged = true;
                lastPriceTextFont = myProperties.LastTextFont;
            }
            else
            {
                if (!lastPriceTextFont.Equals(myProperties.LastTextFont))
                {
                    lastPriceTextFont.Dispose();
                    lastPriceTextFont = myProperties.LastTextFont;
                    fontChanged = true;
                }
            }
            if (tradeTimeTextFont == null)
            {
                tradeTimeTextFont = myProperties.TradeTimeTextFont;
                fontChanged = true;
            }
            else
            {
                if (!tradeTimeTextFont.Equals(myProperties.TradeTimeTextFont))
                {
                    tradeTimeTextFont.Dispose();
                    tradeTimeTextFont = myProperties.TradeTimeTextFont;
                    fontChanged = true;
                }
            }
            if (changedTextFont == null)
            {
                changedTextFont = myProperties.ChangedTextFont;
                fontChanged = true;

            }
            else
            {
                if (!changedTextFont.Equals(myProperties.ChangedTextFont))
                {
                    changedTextFont.Dispose();
                    changedTextFont = myProperties.ChangedTextFont;
                    fontChanged = true;
                }
            }
            if (fontChanged)
            {
                RecalculateSizesAndCheckForSizeChange(SizeChangeReason.FontChanged);
            }
        }

        /// <summary>
        /// A null data source leaves the control untouched. A data source without a symbol still
        /// invalidates, so OnPaint clears the area to the background colour and draws no text.
        /// </summary>
        public void RefreshData()
        {
            if (myDataSource == null)
            {
                return;
            }
            if (myDataSource.Symbol == null)
            {
                this.Invalidate();
                return;
            }

            // When LAST_TIME is undefined the time falls back to UPDATE_TIME, and isUpdateTime
            // switches the label from "Trade time" to "Update time".
            tradeTime =(DateTime) myDataSource.Symbol.ReadField(StandardRecordFields.LAST_TIME);
            isUpdateTime = false;
            if (Value.IsUndefined(tradeTime))
            {
                isUpdateTime = true;
                tradeTime = (DateTime)myDataSource.Symbol.ReadField(StandardRecordFields.UPDATE_TIME);
            }
            // RECENT is used only when LAST is undefined. isRecent is true only when that fallback
            // actually yields a defined price, which appends "[R]" to the displayed price.
            last = (Price)myDataSource.Symbol.ReadField(StandardRecordFields.LAST);
            if (Value.IsUndefined(last)) // If LAST is undefined than try to read the RECENT field
            {
                last = (Price)myDataSource.Symbol.ReadField(StandardRecordFields.RECENT);
                if (Value.IsDefined(last))
                {
                    isRecent = true;
                }
                else
                {
                    isRecent = false;
                }
            }
            else // If LAST is defined, then there is no meaning to show RECENT.
            {
                isRecent = false; 
            }
            netChange = (Price)myDataSource.Symbol.ReadField(StandardRecordFields.NET_CHANGE);
            percentChange =(double) myDataSource.Symbol.ReadField(StandardRecordFields.PERCENT_CHANGE);
            // A new symbol name triggers a layout pass with the SymbolChanged reason; an unchanged
            // name only repaints.
            if (myDataSource.Symbol.ErgonomicName != myCurrentSymbolName)
            {
                myCurrentSymbolName = myDataSource.Symbol.ErgonomicName;
                RecalculateSizesAndCheckForSizeChange(SizeChangeReason.SymbolChanged);
            }
            this.Invalidate();
        }

        /// <summary>
        /// Measures sample strings in each font to reserve fixed slots, plus the real last-price
        /// text, then stacks the symbol, price and trade-time lines vertically. For example, a
        /// symbol height of 20 puts the price line at y = 23. If the trade-time sample is 150 wide,
        /// the price sample 60 and the change sample 100, then width = max(ceil(162)+2,
        /// (int)(160*1.1)) = max(164, 176) = 176.
        /// </summary>
        void RecalculateSizesAndCheckForSizeChange(SizeChangeReason changeReason)
        {
            // Reading Handle forces the window handle to be created if it does not exist yet, so
            // measuring works even before the control is shown.
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(this.Handle))
            {

                netChangeStringSize = Utils.MeasureDisplayStringWidth(g, "000.000 (000.00)%", changedTextFont);
                tradeTimeStringSize = Utils.MeasureDisplayStringWidth(g, "Trade Time:" + DateTime.Now.ToString(), tradeTimeTextFont);
                lastPriceStringSize = Utils.MeasureDisplayStringWidth(g, "0000.000", lastPriceTextFont);
                symbolStringSize = Utils.MeasureDisplayStringWidth(g, "SYMBOL", symbolFont);
                // Only this measurement depends on live data; the change column is positioned just
                // past the actual price text.
                lastPriceRealStringSize = Utils.MeasureDisplayStringWidth(g, lastPriceText, lastPriceTextFont);

                symbolLocation = new Point(10, 3);
                lastPriceLocation = new Point(symbolLocation.X, symbolLocation.Y + (int)System.Math.Ceiling(symbolStringSize.Height));
                // The change text sits 40% of the price line's height lower than the price, so the
                // trade-time line goes below whichever of the two ends lower.
                netChangeLocation = new Point((int)(lastPriceRealStringSize.Width + 4),
                    (int)((lastPriceLocation.Y + 0.4*lastPriceStringSize.Height)));
                tradeTimeLocation = new Point(lastPriceLocation.X,
                    (int)System.Math.Max(lastPriceLocation.Y +
                    lastPriceStringSize.Height,
                    netChangeLocation.Y +
                    netChangeStringSize.Height));

                int width = System.Math.Max((int)System.Math.Ceiling(tradeTimeStringSize.Width * 1.08)+2,
                    (int)(System.Math.Ceiling((double)(lastPriceStringSize.Width +
                    netChangeStringSize.Width)) * 1.1));
                // Height reaches the bottom of the trade-time line plus one pixel.
                int height = (int)System.Math.Ceiling((double)(tradeTimeLocation.Y + tradeTimeStringSize.Height))+1;


                // Reporting only real changes keeps the per-paint recalculation from flooding
                // listeners with identical sizes.
                if ((myPreviousWidth != width) || (myPreviousHeight != height))
                {
                    this.myPreviousWidth = width;
                    this.myPreviousHeight = height;
                    this.OnSuggestedSizeChanged(this, new Size(width, height), changeReason);

                }
            }
        }

        /// <summary>
        /// Combines the symbol-formatted net change with the percent change. For example, with
        /// percentChange 1.234 the text is "+" followed by the net change, then " (1.23%)". No sign
        /// is added for zero or negative percentages, and the percent part is dropped when
        /// percentChange is undefined.
        /// </summary>
        private string netChangeText
        {
            get
            {
            if (Value.IsDefined(netChange) && (this.DataSource != null) && this.DataSource.Symbol != null)
            {
                string netChangeString = String.Format("{0:0.00}", DataSource.Symbol.Format(netChange));
                string percentString = String.Format("({0:0.00}%)", percentChange);
                return (percentChange > 0.0 ? "+" : string.Empty) + netChangeString +
                    (Value.IsDefined(percentChange) ? " " + percentString : string.Empty);
            }
                return string.Empty;
            }
        }

        /// <summary>
        /// Empty until a defined price and a symbol exist; "[R]" flags a price read from RECENT.
        /// </summary>
        private string lastPriceText
        {
            get
            {
                if ((DataSource != null)&&(DataSource.Symbol != null)&&Value.IsDefined(last))
                {
                    return DataSource.Symbol.Format(last) + (isRecent ? "[R]" : string.Empty);
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// Formats the time with the current symbol's settings; the prefix reflects whether
        /// RefreshData fell back to the update time.
        /// </summary>
        private string tradeTimeText
        {
            get
            {
            if (Value.IsDefined(tradeTime))
            {
                string timeType = isUpdateTime ? "Update" : "Trade";
                return string.Format("{0} time: {1}", timeType, Utils.FormatDateTime(tradeTime, DataSource.Symbol));

            }
                return string.Empty;
            }
        }
        private string symbolText
        {
            get
            {
                if (myDataSource != null && myDataSource.Symbol != null)
                {
                    return myDataSource.Symbol.ErgonomicName;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Fills the whole client area with the background brush before checking for a symbol, so
        /// an empty data source still paints a solid background.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.myDataSource == null)
            {
                return;
            }
            Graphics g = e.Graphics;
            g.FillRectangle(backgroundBrush,
                0, 0, Width, Height);
            if (myDataSource.Symbol == null)
            {
                return;

            }

            // The change colour follows the sign of the percent change, or the net change when the
            // percent is undefined. For example, an undefined percent with a net change of -0.5
            // gives DownColor, and both undefined gives ZeroColor.
            Color changeColor = myProperties.ZeroColor;
            double changeValue;
            if (Value.IsDefined(this.percentChange))
            {
                changeValue = this.percentChange;
            }
            else if (Value.IsDefined(this.netChange.AsDouble)) 
            {
                changeValue = this.netChange.AsDouble;
            }
            else
            {
                changeValue = 0;
            }
            if (changeValue > 0)
            {
                changeColor = myProperties.UpColor;
            }
            else if (changeValue < 0)
            {
                changeColor = myProperties.DownColor;
            }

            // Created for each paint because the colour depends on the current change value, and
            // disposed at the end of OnPaint.
            SolidBrush changeBrush = new SolidBrush(changeColor);

            // Layout is recomputed on every paint because the width of the live price text moves
            // the change column.
            this.RecalculateSizesAndCheckForSizeChange(SizeChangeReason.TextSizeChanged);

            // Each line is clipped to the control width, with no wrapping and an ellipsis when the
            // text does not fit.
            g.DrawString(symbolText, symbolFont, symbolBrush,
                new Rectangle(new Point(symbolLocation.X, symbolLocation.Y),
                new Size(Width-2, (int)symbolStringSize.Height)),
                new StringFormat()
                {
                    FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit,
                    Alignment = StringAlignment.Near,
                    LineAlignment = StringAlignment.Near,
                    Trimming = StringTrimming.EllipsisCharacter
                });
            // The price is drawn at x = 2, not at the symbol's x of 10; only its y comes from the
            // layout.
            g.DrawString(lastPriceText, lastPriceTextFont, lastPriceBrush, new Rectangle(new Point(2, lastPriceLocation.Y),
                new Size(Width-2, (int)lastPriceStringSize.Height)),
                new StringFormat()
                {
                    FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit,
                    Alignment = StringAlignment.Near,
                    LineAlignment = StringAlignment.Near,
                    Trimming = StringTrimming.EllipsisCharacter
                });
            // The change text starts at 1.1 times the real price width plus 2. For example, a
            // price 50 wide puts it at x = 57 with a rectangle Width - 55 - 2 wide. It is
            // vertically centred in a box as tall as the taller of the two lines.
            g.DrawString(netChangeText, changedTextFont, changeBrush,
                new Rectangle(new Point((int)(((double)lastPriceRealStringSize.Width )* 1.1+2), lastPriceLocation.Y),
                    new Size(Width-(int)(((double)lastPriceRealStringSize.Width )* 1.1) - 2, (int)Math.Max(lastPriceStringSize.Height, netChangeStringSize.Height))),
                    new StringFormat()
                    {
                        FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit,
                        Alignment = StringAlignment.Near,
                        LineAlignment = StringAlignment.Center,
                        Trimming = StringTrimming.EllipsisCharacter
                    });
            g.DrawString(tradeTimeText, tradeTimeTextFont, tradeTimeBrush, new Rectangle(new Point(2, tradeTimeLocation.Y),
                new Size(Width - 2, (int)tradeTimeStringSize.Height)),
                new StringFormat()
                {
                    FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit,
                    Alignment = StringAlignment.Near,
                    LineAlignment = StringAlignment.Near,
                    Trimming = StringTrimming.EllipsisCharacter
                });
            changeBrush.Dispose();


        }

        /// <summary>
        /// All text rectangles depend on Width, so a resize needs a full repaint.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.Invalidate();
        }

        /// <summary>
        /// On a right-button release the menu items come from the injected delegate, called with
        /// true, and the menu is shown at the mouse position.
        /// </summary>
        private void DetailedQuotesHeader_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && myPopupMenuItemsDelegate != null)
            {
                ContextMenu contextMenu = new ContextMenu();
                contextMenu.MenuItems.AddRange(this.myPopupMenuItemsDelegate(true));
                if (contextMenu != null)
                {
                    contextMenu.Show(this, new Point(e.X, e.Y));
                }
            }
        }



        /// <summary>
        /// Decides whether drags are accepted and performs the drop; without it every drag shows no
        /// effect.
        /// </summary>
        private IDQDnDHandler mySystemDnDHandler;

        public IDQDnDHandler DnDHandler
        {
            set
            {
                this.mySystemDnDHandler = value;
            }
        }

        private DNDFeedbackPainter myDNDPainter;

        /// <summary>
        /// Defaults to an empty array, so the feedback painter always receives a non-null list.
        /// </summary>
        private string[] myDNDSymbols = new string[0];

        /// <summary>
        /// A property that set the list of symbols that may be show as alternatives for the DND in the form
        /// </summary>
        public string[] DNDSymbols
        {
            set { myDNDSymbols = value; }
        }

        /// <summary>
        /// The feedback painter is created only when a handler exists, it accepts the drag, and the
        /// data carries the "DalleZoDESymbol" format.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);
            if (mySystemDnDHandler == null)
            {
                return;
            }
            if (!mySystemDnDHandler.OnSystemDragEnter(drgevent))
            {
                return;
            }
            // Drag feedback is shown only for data in the "DalleZoDESymbol" format that the
            // handler accepts.
            if (!drgevent.Data.GetDataPresent("DalleZoDESymbol"))
            {
                return;
            }
            Point clientDragPoint = new Point(drgevent.X, drgevent.Y);
            myDNDPainter = new DNDFeedbackPainter(this, true, myDNDSymbols);
            myDNDPainter.Enter(clientDragPoint);
        }


        /// <summary>
        /// Any refusal sets the effect to None. Otherwise Shift without Ctrl gives Move when the
        /// source allows it, and every other combination gives Copy.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);
            if (mySystemDnDHandler == null || !mySystemDnDHandler.OnSystemDragOver(drgevent) ||
                (!drgevent.Data.GetDataPresent("DalleZoDESymbol")))
            {
                drgevent.Effect = DragDropEffects.None;
                return;
            }

            Point clientDragPoint = new Point(drgevent.X, drgevent.Y);
            if ((drgevent.KeyState
                & (
                SHIFT_KEY_PRESSED)) != 0
                && (drgevent.KeyState & (CTRL_KEY_PRESSED)) == 0
                && (drgevent.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
            {
                drgevent.Effect = DragDropEffects.Move;
            }
            else
            {
                drgevent.Effect = DragDropEffects.Copy;

            }
            if (myDNDPainter != null)
            {
                myDNDPainter.Move(clientDragPoint);
            }
        }
        /// <summary>
        /// Tears down the feedback painter so a later DragEnter starts with a fresh one.
        /// </summary>
        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);

            if (myDNDPainter != null)
            {
                myDNDPainter.Leave();
                myDNDPainter.Dispose();
                myDNDPainter = null;
            }
        }

        /// <summary>
        /// Feedback is removed before the handler runs, and the handler receives -1 for both extra
        /// arguments.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);


            if (myDNDPainter != null)
            {
                myDNDPainter.Leave();
                myDNDPainter.Dispose();
                myDNDPainter = null;
            }

            if (mySystemDnDHandler != null)
            {
                Point clientDragPoint = new Point(drgevent.X, drgevent.Y);
                mySystemDnDHandler.OnSystemDragDrop(drgevent,-1,-1);
            }

        }
        /// <summary>
        /// Pressing the right or middle mouse button during a drag cancels it.
        /// </summary>
        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent)
        {
            base.OnQueryContinueDrag(qcdevent);
            if ((qcdevent.KeyState & (RIGHT_BUTTON_PRESSED | MIDDLE_BUTTON_PRESSED)) != 0)
            {
                qcdevent.Action = DragAction.Cancel;
            }
        }

        /// <summary>
        /// Brushes and fonts are disposed whether or not disposing is true, after the base
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
            if (this.backgroundBrush != null)
            {
                this.backgroundBrush.Dispose();
            }
            if (this.lastPriceBrush != null)
            {
                this.lastPriceBrush.Dispose();
            }
            if (this.symbolBrush != null)
            {
                this.symbolBrush.Dispose();
            }
            if (this.tradeTimeBrush != null)
            {
                this.tradeTimeBrush.Dispose();
            }
            if (this.symbolFont != null)
            {
                this.symbolFont.Dispose();      
            }
            if (this.changedTextFont != null)
            {
                this.changedTextFont.Dispose();
            }
            if (this.lastPriceTextFont != null)
            {
                this.lastPriceTextFont.Dispose();
            }
            if (this.tradeTimeTextFont != null)
            {
                this.tradeTimeTextFont.Dispose();
            }


        }


        /// <summary>
        /// AllowDrop enables the drag events handled above, and the MouseUp hook opens the context
        /// menu.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DetailedQuotesHeader
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DetailedQuotesHeader";
            this.Size = new System.Drawing.Size(401, 209);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DetailedQuotesHeader_MouseUp);
            this.ResumeLayout(false);

        }
    }

}
