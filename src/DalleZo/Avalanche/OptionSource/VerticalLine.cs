/*
 * Draws and edits vertical lines at an x value: a full-height line in the plot area, an optional
 * label turned to run upward beside it, and a value tag on the x axis. SetNewPosition turns a
 * pointer position into an x value, using the evaluation mode chosen at construction, and then
 * redraws the chart. HitTest, painting and the properties dialog all read that value back through
 * the chart measures and the x-axis formatter. The dialog, reached from the context menu, changes
 * value, color, dash style and text, submits an undo step when something changed, and can update
 * the class-wide defaults used by new lines.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche;

namespace DalleZo.Avalanche.OptionSource
{
    /// <summary>
    /// The vertical line chart tool.
    /// </summary>
    public class VerticalLine : ChartLine, IChartToolWithPropertyDialog, DomObjectContainer
    {
        /// <summary>
        /// Defaults that the constructor copies into each new line, replaced by the dialog when its
        /// change-default box is checked; they are separate from HorizontalLine's statics.
        /// </summary>
        protected static Color ourColor = Color.Blue;
        protected static DashStyle ourStyle = DashStyle.Solid;

        /// <summary>
        /// Mode handed to CalculateNewValue whenever a pointer position is turned into a value.
        /// </summary>
        private EDataInfoValueEvaluation myValueEvaluation;

        /// <summary>
        /// Uses DefinedValues as the evaluation mode.
        /// </summary>
        public VerticalLine(IChartContext chartContext, VoidFunction cancelThisTool)
            : this(chartContext, cancelThisTool, EDataInfoValueEvaluation.DefinedValues)
        {
        }

        public VerticalLine(IChartContext chartContext, VoidFunction cancelThisTool, EDataInfoValueEvaluation valueEvaluation)
            : base(chartContext, cancelThisTool)
        {
            myColor = ourColor;
            myStyle = ourStyle;
            myValueEvaluation = valueEvaluation;
            myToolName = "Vertical Line";
        }

        /// <summary>
        /// Passing myValueEvaluation gives the new line the same evaluation mode as this one.
        /// </summary>
        protected override ChartLine CreateNewLine()
        {
            return new VerticalLine(myChartContext, myCancelThisTool, myValueEvaluation);
        }

        /// <summary>
        /// A selected line gets a 7-pixel highlight at alpha 150 under a 2-pixel line in its own
        /// color; other lines get a 1-pixel line, black in forced black-and-white output. Nothing
        /// is drawn while the tool is active or when the x value is NaN.
        /// </summary>
        public override void PlotAreaPaintHook(Graphics g, IChartMeasures measures)
        {
            if (myIsToolActive || double.IsNaN(myCurrentValue.x))
                return;
            int xPos = (int)measures.ValueToX(myCurrentValue.x);
            if (myChartContext.SelectionManager.SelectedObject == this && measures.DrawSelections)
            {
                Brush outerBrush = new SolidBrush(Color.FromArgb(150, myChartContext.Settings.SelectedObjectHighlightColor));
                Pen outerPen = new Pen(outerBrush, 7);
                g.DrawLine(outerPen, xPos, 0, xPos, measures.PlotAreaSize.Height);
                outerPen.Dispose();
                outerBrush.Dispose();
                Pen innerPen = new Pen(myColor, 2);
                innerPen.DashStyle = myStyle;
                g.DrawLine(innerPen, xPos, 0, xPos, measures.PlotAreaSize.Height);
                innerPen.Dispose();
            }
            else
            {
                Pen linePen = new Pen(measures.IsForcedBW ? Color.Black : myColor, 1);
                linePen.DashStyle = myStyle;
                g.DrawLine(linePen, xPos, 0, xPos, measures.PlotAreaSize.Height);
                linePen.Dispose();
            }
            if (myText.Trim() != "")
            {
                SizeF sh = g.MeasureString(myText, myChartContext.Settings.Font);
                using (Brush br = new SolidBrush(measures.IsForcedBW ? Color.Black : myColor))
                {
                    // Rotating -90 degrees about the bottom end of the line makes the text read
                    // upward from the bottom of the plot area, in a strip just left of the line as
                    // wide as the text height. The finally block restores the saved transform, so
                    // later drawing on g is not rotated even if drawing throws.
                    Matrix origTransform = g.Transform;
                    try
                    {
                        Matrix rotMatrix = origTransform.Clone();
                        float plotAreaHeight = measures.PlotAreaSize.Height;
                        rotMatrix.RotateAt(-90, new PointF(xPos, plotAreaHeight));
                        g.Transform = rotMatrix;
                        g.DrawString(myText, myChartContext.Settings.Font, br, xPos, plotAreaHeight - sh.Height);
                    }
                    finally
                    {
                        g.Transform = origTransform;
                    }
                }
            }
        }
        /// <summary>
        /// Draws a beveled tag on the x axis with the formatted x value, centered on the line's
        /// column with 3 pixels of margin above and below.
        /// </summary>
        public override void XAxisPaintHook(Graphics g, IChartMeasures measures)
        {
            if (myIsToolActive || double.IsNaN(myCurrentValue.x))
                return;
            double value = myCurrentValue.x;
            int xPos = (int)measures.ValueToX( myCurrentValue.x );
            string txt = myChartContext.XAxis.AxisSettings.ValueFormatter.Format(value);
            SizeF shOrig = g.MeasureString(txt,myChartContext.Settings.Font);
            float widthOrig = shOrig.Width;

            //Set the width of the vertical line to the fixed width
            //of the date value.
            int width = (int)g.MeasureString("H" + txt + "H", myChartContext.Settings.Font).Width;
            //However, the string must be located in the middle.
            //Get the offset that must be added to the
            //leftpoint of the vertical line.
            float offStr = (width - widthOrig) / 2;

            // Example: text 60 pixels wide padded to 76 gives offStr 8; with xPos 300 the tag
            // starts at 262 and the text at 270.
            int left = xPos - width / 2;
            Rectangle rect = new Rectangle(left, 3, width, measures.XAxisSize.Height - 6);
            using (Brush brs = new SolidBrush(measures.IsForcedBW ? Color.Black : myColor))
                g.FillRectangle(brs, rect);
            // Light top and left edges plus dark bottom and right edges draw the raised bevel;
            // forced black-and-white output uses black for both.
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

            // The text uses the background color so it contrasts with the filled tag.
            using (Brush brs = new SolidBrush(measures.IsForcedBW ? Color.White : myChartContext.Settings.BackgroundColor))
                g.DrawString(txt, myChartContext.Settings.Font, brs, left + offStr, rect.Top);
        }

        /// <summary>
        /// Runs only when the position changed, which avoids redundant repaints. After the value is
        /// computed, X is replaced by that value's own pixel column, so the stored position matches
        /// where the line is drawn rather than the raw pointer; Y is kept as given.
        /// </summary>
        public override void SetNewPosition(Point newPos)
        {
            if (myCurrentPosition != newPos)
            {
                myCurrentPosition = newPos;
                myCurrentValue = CalculateNewValue(myCurrentPosition, myValueEvaluation);
                myCurrentPosition.X = (int)myChartContext.Measures.ValueToX(myCurrentValue.x);
                myChartContext.InvalidateContext();
            }
        }

        /// <summary>
        /// The comparison is strict, so a line at x=300 is hit at 303 but not at 304; always false
        /// while the tool is active.
        /// </summary>
        public override bool HitTest(Point pos)
        {
            if (myIsToolActive)
                return false;
            int xPos = (int)myChartContext.Measures.ValueToX(myCurrentValue.x);
            if (Value.IsUndefined(xPos) || Value.IsUndefined(pos.X))
                return false;
            return Math.Abs(xPos - pos.X) < 4; // sensitive range is a little bigger for the vertical line, as its height is a little smaller as the horizontal line's width
        }

        public MenuItem[] GetContextMenuItems()
        {
            MenuItem itmV = new MenuItem("Modify Vertical Line...", new EventHandler(OnModifyTool));
            return new MenuItem[] { itmV, new MenuItem("-") };
        }

        /// <summary>
        /// Same flow as the level-line dialog, but on the x axis: it is prefilled from the current
        /// state and Cancel changes nothing. Date values come back as OLE Automation dates. Only an
        /// actual change assigns state, optionally updates the statics and submits an undo step;
        /// the repaint follows any OK.
        /// </summary>
        public void ExecChartToolPropertyDialog()
        {
            using (LineToolPropertiesDialog dlg = new LineToolPropertiesDialog())
            {
                dlg.Text = "Vertical Line Properties";
                dlg.spnValue.UpDownType = myChartContext.XAxis.AxisSettings.ValueFormatter.ValueUnit;
                dlg.spnValue.Value = myCurrentValue.x;
                dlg.spnValue.FormatDefinition = myChartContext.XAxis.AxisSettings.ValueFormatter.FormatDef;
                dlg.spnValue.Increment = 1;
                dlg.cpColor.Color = myColor;
                dlg.dspDashStyle.SelectedStyle = myStyle;
                dlg.txtText.Text = myText;
                if (dlg.ShowDialog(myChartContext.PlotArea) != DialogResult.OK)
                    return;
                double value = 0;
				if (dlg.spnValue.UpDownType == EUpDownType.Date)
					value = dlg.spnValue.DateValue.ToOADate();
				else
					value = UniversalUpDown.ObjToDouble(dlg.spnValue.Value);
				if (myCurrentValue.x != value ||
                    myColor != dlg.cpColor.Color ||
                    myText != dlg.txtText.Text ||
                    myStyle != dlg.dspDashStyle.SelectedStyle)
                {
                    myCurrentValue.x = value;
                    myColor = dlg.cpColor.Color;
                    myStyle = dlg.dspDashStyle.SelectedStyle;
                    myText = dlg.txtText.Text;
                    if (dlg.cbChangeDefault.Checked)
                    {
                        ourColor = myColor;
                        ourStyle = myStyle;
                    }
					myChartContext.SubmitUndo("Change Vertical Line properties");
				}
                myChartContext.InvalidateContext();
            }
        }
        /// <summary>
        /// Handler behind the menu item built in GetContextMenuItems.
        /// </summary>
        private void OnModifyTool(object sender, EventArgs e)
        {
            ExecChartToolPropertyDialog();
        }

		#region DomObjectContainer Members

		/// <summary>
		/// Registers this line with the collection under a fixed key.
		/// </summary>
		public void GetDomSubObjects(DalleZo.Utility.Undo.DomObjectCollection collection)
		{
			collection.Add("OS Vertical Line", this);
		}

		#endregion
	}
}
