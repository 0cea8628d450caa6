using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DalleZo.Utility;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// The text chart tool: a text placed at a point of the chart, in chart values, so that it
	/// follows the scales. The text is asked for when the tool is placed; a text left empty is
	/// removed again.
	/// </summary>
	public class TextTool : ChartLine, IChartToolWithPropertyDialog
	{
		/// <summary>
		/// Type-wide default colour of new texts; "Change default" in the dialog overwrites it.
		/// </summary>
		protected static Color ourColor = Color.Black;

		public TextTool(IChartContext chartContext, VoidFunction cancelThisTool)
			: base(chartContext, cancelThisTool)
		{
			myColor = ourColor;
			myStyle = DashStyle.Solid;
			myToolName = "Text";
		}

		protected override ChartLine CreateNewLine()
		{
			return new TextTool(myChartContext, myCancelThisTool);
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
			TextTool placed = myIsToolActive && e.Button == MouseButtons.Left ? myNewLine as TextTool : null;
			if (placed != null)
			{
				placed.editProperties(false);
				if (placed.myText.Trim() == "")
				{
					myChartContext.VisualObjectManager.RemoveVisualObject(placed);
					myNewLine = null;
				}
			}
			base.OnMouseUp(e);
		}

		/// <summary>
		/// The area the text covers on the plot, its top left corner at the point.
		/// </summary>
		private Rectangle getTextBounds(Graphics g, IChartMeasures measures)
		{
			PointF p = measures.ValueToPointF(myCurrentValue);
			SizeF size = g.MeasureString(myText, myChartContext.Settings.Font);
			return new Rectangle((int)p.X, (int)p.Y, (int)size.Width + 1, (int)size.Height + 1);
		}

		public override void PlotAreaPaintHook(Graphics g, IChartMeasures measures)
		{
			if (PointData.IsNaN(myCurrentValue) || !myVisible || myText.Trim() == "")
				return;
			Rectangle bounds = getTextBounds(g, measures);
			if (myChartContext.SelectionManager.SelectedObject == this && measures.DrawSelections)
			{
				using (Brush highlight = new SolidBrush(Color.FromArgb(150, myChartContext.Settings.SelectedObjectHighlightColor)))
					g.FillRectangle(highlight, bounds);
			}
			using (Brush brush = new SolidBrush(measures.IsForcedBW ? Color.Black : myColor))
				g.DrawString(myText, myChartContext.Settings.Font, brush, bounds.Left, bounds.Top);
		}

		public override bool HitTest(Point pos)
		{
			if (myIsToolActive || PointData.IsNaN(myCurrentValue) || myText.Trim() == "")
				return false;
			using (Graphics g = myChartContext.PlotArea.CreateGraphics())
				return getTextBounds(g, myChartContext.Measures).Contains(pos);
		}

		public MenuItem[] GetContextMenuItems()
		{
			MenuItem modify = new MenuItem("Modify Text...", new System.EventHandler(OnModifyTool));
			return new MenuItem[] { modify, new MenuItem("-") };
		}

		public void ExecChartToolPropertyDialog()
		{
			editProperties(true);
		}

		/// <summary>
		/// Edits text and colour; a change is an undo step of its own unless the text is being
		/// placed, where the placing is the step.
		/// </summary>
		private void editProperties(bool submitUndo)
		{
			using (LineToolPropertiesDialog dlg = new LineToolPropertiesDialog())
			{
				dlg.Text = "Text Properties";
				dlg.spnValue.Enabled = false;
				dlg.dspDashStyle.Enabled = false;
				dlg.cpColor.Color = myColor;
				dlg.txtText.Text = myText;
				if (dlg.ShowDialog(myChartContext.PlotArea) != DialogResult.OK)
					return;
				if (myColor != dlg.cpColor.Color || myText != dlg.txtText.Text)
				{
					myColor = dlg.cpColor.Color;
					myText = dlg.txtText.Text;
					if (dlg.cbChangeDefault.Checked)
						ourColor = myColor;
					if (submitUndo)
						myChartContext.SubmitUndo("Change Text properties");
				}
				myChartContext.InvalidateContext();
			}
		}

		private void OnModifyTool(object sender, System.EventArgs e)
		{
			ExecChartToolPropertyDialog();
		}
	}
}
