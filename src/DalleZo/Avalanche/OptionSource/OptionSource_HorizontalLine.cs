/*
 * Draws and edits horizontal level lines on a chart: a line across the plot area at a y value, a
 * value tag on the y axis, and an optional text label. The painting hooks, HitTest and the data
 * window all turn myCurrentValue.y into pixels or text through the chart context's measures and
 * y-axis formatter. The context-menu item opens a modal properties dialog that edits value, color,
 * dash style and text. The dialog records an undo step when something changed, and can store color
 * and style as class-wide defaults for lines created later. ZeroLine reuses the drawing but pins
 * the value at 0, ignores drag events and keeps its own defaults.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.OptionSource
{
    /// <summary>
    /// The horizontal line chart tool.
    /// </summary>
    public class HorizontalLine : ChartLine, IChartToolWithPropertyDialog, DomObjectContainer
    {
        /// <summary>
        /// Class-wide defaults that the constructor copies into each new instance; the property
        /// dialog overwrites them when its change-default box is checked, so later lines pick up
        /// the chosen color and dash style.
        /// </summary>
        protected static Color ourColor = Color.Blue;
        protected static DashStyle ourStyle = DashStyle.Solid;

        public HorizontalLine(IChartContext chartContext, VoidFunction cancelThisTool)
            : base(chartContext, cancelThisTool)
        {
            myColor = ourColor;
            myStyle = ourStyle;
            myToolName = "Level Line";
        }

        /// <summary>
        /// Each new line gets a fresh instance, so it starts from the current class-wide color and
        /// style defaults rather than from this line's settings.
        /// </summary>
        protected override ChartLine CreateNewLine()
        {
            return new HorizontalLine(myChartContext, myCancelThisTool);
        }

        /// <summary>
        /// Draws the level across the full plot width at the pixel row of myCurrentValue.y. Nothing
        /// is drawn while the tool is active, when the value is NaN, when the line is hidden, or
        /// when Value.IsUndefined rejects the row.
        /// </summary>
        public override void PlotAreaPaintHook(Graphics g, IChartMeasures measures)
        {
            if (myIsToolActive || double.IsNaN(myCurrentValue.y) || !myVisible)
                return;
            int yPos = (int)measures.ValueToY(myCurrentValue.y);
            if (Value.IsUndefined(yPos))
                return;
            // A selected line, when selections are drawn, gets a 7-pixel highlight at alpha 150
            // under a 2-pixel line in its own color and dash style; otherwise a 1-pixel line is
            // drawn, black in forced black-and-white output.
            if (myChartContext.SelectionManager.SelectedObject == this && measures.DrawSelections)
            {
                Brush outerBrush = new SolidBrush(Color.FromArgb(150, myChartContext.Settings.SelectedObjectHighlightColor));
                Pen outerPen = new Pen(outerBrush, 7);
                g.DrawLine(outerPen, 0, yPos, measures.PlotAreaSize.Width, yPos);
                outerPen.Dispose();
                outerBrush.Dispose();
                Pen innerPen = new Pen(myColor, 2);
                innerPen.DashStyle = myStyle;
                g.DrawLine(innerPen, 0, yPos, measures.PlotAreaSize.Width, yPos);
                innerPen.Dispose();
            }
            else
            {
                Pen linePen = new Pen(measures.IsForcedBW ? Color.Black : myColor, 1);
                linePen.DashStyle = myStyle;
                g.DrawLine(linePen, 0, yPos, measures.PlotAreaSize.Width, yPos);
                linePen.Dispose();
            }
            // The label starts at x=5 and sits just above the line: its top is the row minus the
            // height of "H" in the chart font. For example, a line at y=100 with a 13-pixel font
            // puts the text top at 87. Whitespace-only text is skipped.
            if (myText.Trim() != "")
            {
                int sh = (int)g.MeasureString("H",myChartContext.Settings.Font).Height;
                using (Brush br = new SolidBrush(measures.IsForcedBW ? Color.Black : myColor))
                    g.DrawString(myText, myChartContext.Settings.Font, br, 5, yPos - sh);
            }
        }

        /// <summary>
        /// Draws a filled tag on the y axis with the formatted value, centered vertically on the
        /// line's row, under the same visibility conditions as the plot-area drawing.
        /// </summary>
        public override void YAxisPaintHook(Graphics g, IChartMeasures measures)
        {
            if (myIsToolActive || double.IsNaN(myCurrentValue.y) || !myVisible)
                return;
            double value = myCurrentValue.y;
            string txt = myChartContext.YAxis.AxisSettings.ValueFormatter.Format(value);

            int sh = (int)g.MeasureString("H", myChartContext.Settings.Font).Height;
            int yPos = (int)measures.ValueToY(myCurrentValue.y);
            if (Value.IsUndefined(yPos))
                return;
            // Moves the tag up by half the text height so it is centered on the line: with sh=14
            // and the row at 200, the tag spans 193 to 207.
            yPos -= sh / 2;
            Rectangle rect = new Rectangle(2, yPos, measures.YAxisSize.Width - 4, sh);
            using (Brush brs = new SolidBrush(measures.IsForcedBW ? Color.Black : myColor))
                g.FillRectangle(brs, rect);
            // Light top and left edges plus dark bottom and right edges give the tag a raised
            // bevel; forced black-and-white output uses black for both.
            using (Pen br = new Pen(measures.IsForcedBW ? Color.Black : ControlPaint.LightLight(myColor)))
            {
                g.DrawLine(br, rect.Left, rect.Top, rect.Right, rect.Top);
                g.DrawLine(br, rect.Left, rect.Top, rect.Left, rect.Bottom);
            }
            using (Pen br = new Pen(measures.IsForcedBW ? Color.Black : ControlPaint.DarkDark(myColor)))
            {
                g.DrawLine(br, rect.Left, rect.Bottom, rect.Right, rect.Bottom);
                g.DrawLine(br, rect.Right, rect.Top, rect.Right, rect.Bottom);
            }

            // The text uses the chart background color so it stands out on the filled tag. It is
            // left-aligned with a 1-pixel inset when the axis docks on the right, and otherwise
            // right-aligned against the tag's right edge.
            using (Brush brs = new SolidBrush(measures.IsForcedBW ? Color.White : myChartContext.Settings.BackgroundColor))
            {
                if (myChartContext.YAxis.AxisSettings.AxisDock == EChartYAxisDockStyle.Right)
                    g.DrawString(txt, myChartContext.Settings.Font, brs, rect.Left + 1, rect.Top);
                else
                {
                    StringFormat f = new StringFormat();
                    f.Alignment = StringAlignment.Far;
                    g.DrawString(txt, myChartContext.Settings.Font, brs, rect.Right, rect.Top, f);
                }
            }
        }

        /// <summary>
        /// Only a point within 3 pixels of the row counts, because the comparison is strict: a line
        /// at y=100 is hit at 103 but not at 104. Always false while the tool is active.
        /// </summary>
        public override bool HitTest(Point pos)
        {
            if (myIsToolActive)
                return false;
            int yPos = (int)myChartContext.Measures.ValueToY(myCurrentValue.y);
            if (Value.IsUndefined(yPos) || Value.IsUndefined(pos.Y))
                return false;

            return Math.Abs(yPos - pos.Y) < 4; // sensitive range is a little bigger for the horizontal line
        }

        public virtual MenuItem[] GetContextMenuItems()
        {
            MenuItem itmV = new MenuItem("Modify Level Line...", new EventHandler(OnModifyTool));
            return new MenuItem[] { itmV, new MenuItem("-") };
        }
        /// <summary>
        /// Fills the dialog from the current value, color, dash style and text, with the spinner
        /// typed and formatted like the y axis. Cancelling returns before anything is read back.
        /// </summary>
        public virtual void ExecChartToolPropertyDialog()
        {
            using (LineToolPropertiesDialog dlg = new LineToolPropertiesDialog())
            {
                dlg.Text = "Level Line Properties";
                dlg.spnValue.UpDownType = myChartContext.YAxis.AxisSettings.ValueFormatter.ValueUnit;
                dlg.spnValue.Value = myCurrentValue.y;
                dlg.spnValue.FormatDefinition = myChartContext.YAxis.AxisSettings.ValueFormatter.FormatDef;
                dlg.spnValue.Increment = 1;
                dlg.cpColor.Color = myColor;
                dlg.dspDashStyle.SelectedStyle = myStyle;
                dlg.txtText.Text = myText;
                if (dlg.ShowDialog(myChartContext.PlotArea) != DialogResult.OK)
                    return;
                // Date-typed spinners return OLE Automation dates, so the result is on the same
                // numeric scale as the axis value; other types convert through ObjToDouble.
                double value = 0;
                if (dlg.spnValue.UpDownType == EUpDownType.Date)
                    value = dlg.spnValue.DateValue.ToOADate();
                else
                    value = UniversalUpDown.ObjToDouble(dlg.spnValue.Value);
                // State is assigned and an undo step recorded only when something actually
                // differs, so confirming an unchanged dialog adds no undo entry; the repaint below
                // still runs after any OK.
                if (myCurrentValue.y != value ||
                    myColor != dlg.cpColor.Color ||
                    myText != dlg.txtText.Text ||
                    myStyle != dlg.dspDashStyle.SelectedStyle)
                {
                    myCurrentValue.y = value;
                    myColor = dlg.cpColor.Color;
                    myStyle = dlg.dspDashStyle.SelectedStyle;
                    myText = dlg.txtText.Text;
                    // Copying into the statics changes only the defaults for lines created later;
                    // existing lines keep their own settings.
                    if (dlg.cbChangeDefault.Checked)
                    {
                        ourColor = myColor;
                        ourStyle = myStyle;
                    }
                    myChartContext.SubmitUndo("Change Level Line properties");
                }
                myChartContext.InvalidateContext();
            }
        }
        /// <summary>
        /// Menu handler. Because the dialog method is virtual, a ZeroLine's menu item opens the
        /// ZeroLine dialog.
        /// </summary>
        protected void OnModifyTool(object sender, EventArgs e)
        {
            ExecChartToolPropertyDialog();
        }

        #region DomObjectContainer Members

        /// <summary>
        /// Registers this line with the collection under a fixed key.
        /// </summary>
        public void GetDomSubObjects(DomObjectCollection collection)
        {
            collection.Add("OS Level Line", this);
        }

        #endregion

        #region IProvideDataWindowData Members

        /// <summary>
        /// forXValue is unused because a level line has the same value at every x.
        /// </summary>
        public DataWindowData GetDataWindowData(double forXValue)
        {
            return new DataWindowData
              (
                 "Level Line",
                 myChartContext.YAxis.AxisSettings.ValueFormatter.Format(myCurrentValue.y),
                 myColor
              );
        }
        #endregion
    }
    
    /// <summary>
    /// The zero line chart tool. Has the same properties as a horizontal line, but is not movable.
    /// </summary>
    public class ZeroLine : HorizontalLine, IPermanentObject
    {
        /// <summary>
        /// These statics hide HorizontalLine's, so the zero line starts green, and its dialog's
        /// change-default option leaves the level-line defaults untouched.
        /// </summary>
        protected static Color ourColor = Color.Green;
        protected static DashStyle ourStyle = DashStyle.Solid;

        /// <summary>
        /// The base constructor first assigns HorizontalLine's defaults; the assignments here then
        /// replace them and fix the value at 0.
        /// </summary>
        public ZeroLine(IChartContext chartContext, VoidFunction cancelThisTool)
            : base(chartContext, cancelThisTool)
        {
            myColor = ourColor;
            myStyle = ourStyle;
            myToolName = "Zero Line";
            myCurrentValue = new PointData(0, 0);
        }

        protected override ChartLine CreateNewLine()
        {
            return new ZeroLine(myChartContext, myCancelThisTool);
        }

        public override MenuItem[] GetContextMenuItems()
        {
            MenuItem itmV = new MenuItem("Modify Zero Line...", new EventHandler(OnModifyTool));
            return new MenuItem[] { itmV, new MenuItem("-") };
        }
        /// <summary>
        /// Follows the same flow as the level-line dialog, but the value spinner is disabled and
        /// never read back, so only color, style and text can change.
        /// </summary>
        public override void ExecChartToolPropertyDialog()
        {
            using (LineToolPropertiesDialog dlg = new LineToolPropertiesDialog())
            {
                dlg.Text = "Zero Line Properties";
                dlg.spnValue.UpDownType = myChartContext.YAxis.AxisSettings.ValueFormatter.ValueUnit;
                dlg.spnValue.Value = myCurrentValue.y;
                dlg.spnValue.FormatDefinition = myChartContext.YAxis.AxisSettings.ValueFormatter.FormatDef;
                dlg.spnValue.Increment = 1;
                dlg.spnValue.Enabled = false;
                dlg.cpColor.Color = myColor;
                dlg.dspDashStyle.SelectedStyle = myStyle;
                dlg.txtText.Text = myText;
                if (dlg.ShowDialog(myChartContext.PlotArea) != DialogResult.OK)
                    return;
                
                if (myColor != dlg.cpColor.Color ||
                    myText != dlg.txtText.Text ||
                    myStyle != dlg.dspDashStyle.SelectedStyle)
                {
                    myColor = dlg.cpColor.Color;
                    myStyle = dlg.dspDashStyle.SelectedStyle;
                    myText = dlg.txtText.Text;
                    if (dlg.cbChangeDefault.Checked)
                    {
                        ourColor = myColor;
                        ourStyle = myStyle;
                    }
                    myChartContext.SubmitUndo("Change Zero Line properties");
                }
                myChartContext.InvalidateContext();
            }
        }

        /// <summary>
        /// This empty override replaces the base drag handling, as do the two below, so dragging
        /// leaves the line at the value set in the constructor.
        /// </summary>
        public override void StartDrag(object sender, Point pos)
        {
        }

        public override void EndDrag(object sender, Point pos)
        {
        }

        public override void DragOverParent(object sender, Point pos)
        {
        }

        #region IProvideDataWindowData Members

        /// <summary>
        /// Reports the zero line's fixed value under its own caption, in the line's color;
        /// forXValue is unused.
        /// </summary>
        public DataWindowData GetDataWindowData(double forXValue)
        {
            return new DataWindowData
              (
                 "Zero Line",
                 myChartContext.YAxis.AxisSettings.ValueFormatter.Format(myCurrentValue.y),
                 myColor
              );
        }
        #endregion
    }
}
