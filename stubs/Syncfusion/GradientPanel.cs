// Stand-in for the Syncfusion GradientPanel: a Panel that fills its background with a gradient of
// GradientColors and draws a border in BorderColor.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
	public class GradientPanel: Panel
	{
		private Color myBorderColor = SystemColors.ControlDark;
		private bool myGradientBackground;
		private Color[] myGradientColors;
		private bool myVerticalGradient;

		public GradientPanel()
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
		}

		public Color BorderColor
		{
			get { return myBorderColor; }
			set { myBorderColor = value; Invalidate(); }
		}

		public bool GradientBackground
		{
			get { return myGradientBackground; }
			set { myGradientBackground = value; Invalidate(); }
		}

		/// <summary>
		/// The gradient runs from the first colour to the last.
		/// </summary>
		public Color[] GradientColors
		{
			get { return myGradientColors; }
			set { myGradientColors = value; Invalidate(); }
		}

		/// <summary>
		/// Top to bottom when set, left to right otherwise.
		/// </summary>
		public bool VerticalGradient
		{
			get { return myVerticalGradient; }
			set { myVerticalGradient = value; Invalidate(); }
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Rectangle area = ClientRectangle;
			if (!myGradientBackground || myGradientColors == null || myGradientColors.Length == 0 || area.Width <= 0 || area.Height <= 0)
				base.OnPaintBackground(e);
			else
			{
				Color first = myGradientColors[0];
				Color last = myGradientColors[myGradientColors.Length - 1];
				using (LinearGradientBrush brush = new LinearGradientBrush(area, first, last, myVerticalGradient ? LinearGradientMode.Vertical : LinearGradientMode.Horizontal))
					e.Graphics.FillRectangle(brush, area);
			}
			if (area.Width > 0 && area.Height > 0)
			{
				using (Pen pen = new Pen(myBorderColor))
					e.Graphics.DrawRectangle(pen, 0, 0, area.Width - 1, area.Height - 1);
			}
		}
	}
}
