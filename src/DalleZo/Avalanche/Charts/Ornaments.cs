/*
 * Draws a marker on a value scale at the vertical position of a value: either a text label in a
 * full-width band or a small arrow pointing toward the chart. A delegate supplied at construction
 * is called on every Render to get the text, value and colors, so nothing is cached between
 * paints. Both drawing paths map the value through the scale and skip undefined or off-screen
 * values. They switch to black and white when the context forces it, and style the marker
 * differently when the time scale's timeline ends after its reference time.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.GDI;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.UniversalGDI;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Data a TextualOrnamentDataProvider returns for one paint: the label, the scale value that
	/// sets its vertical position, and its two colors.
	/// </summary>
	public struct TextualOrnamentData
	{
		public readonly string Text;
		public readonly double Value;
		public readonly Color Foreground;
		public readonly Color Background;

		public TextualOrnamentData(string text, double val, Color foreground, Color background)
		{
			Text = text;
			Value = val;
			Foreground = foreground;
			Background = background;
		}
	}

	/// <summary>
	/// Same content as TextualOrnamentData plus an OrnamentType, from which
	/// UniversalValueScaleOrnament.Render picks text, arrow or nothing.
	/// </summary>
	public struct OrnamentData
	{
		public readonly OrnamentType OrnamentType;
		public readonly string Text;
		public readonly double Value;
		public readonly Color Foreground;
		public readonly Color Background;

		public OrnamentData(OrnamentType ornamentType, string text, double val, Color foreground, Color background)
		{
			OrnamentType = ornamentType;
			Text = text;
			Value = val;
			Foreground = foreground;
			Background = background;
		}
	}

	#region TextualValueScaleOrnament

	public class TextualValueScaleOrnament : ValueScaleOrnament
	{
		#region Class members.
		//======================
		
		TextualOrnamentDataProvider	myDataProvider;
		
		#endregion


		#region Constructors.
		//=====================

		public TextualValueScaleOrnament()
		{
		}

		public TextualValueScaleOrnament(TextualOrnamentDataProvider dataProvider)
		{
			myDataProvider = dataProvider;
		}

		#endregion

		/// <summary>
		/// The provider is asked for fresh data on every call, so the label follows whatever it
		/// computes at paint time.
		/// </summary>
		public virtual void Render(ValueScale scale, Graphics g, RenderingContext context, ValueScaleRenderingContext context2)
		{
			TextualOrnamentData data = myDataProvider(scale, g, context, context2);
			RenderText(data, scale, g, context, context2);
		}

		protected static void RenderText(TextualOrnamentData data, ValueScale scale, 
			Graphics g, RenderingContext context, ValueScaleRenderingContext context2)
		{
			//* Reference (and regression) time to be displayed within the scale.
			double val = data.Value;
			// An undefined value draws nothing, and so does a value the scale cannot map to a y
			// coordinate (NaN below).
			if (Value.IsUndefined(val)) return;
			DateTime referenceTime = scale.LayerGroup.TimeScale.ReferenceTime;
			Timeline timeline = scale.LayerGroup.TimeScale.GetTimeline();
			DateTime lastTime = timeline.LastTime;
			// The timeline counts as historical when it ends at or before the reference time;
			// otherwise the two colors are swapped further down, inverting the label.
			bool isHistoricalTime = (lastTime <= referenceTime);

			//* Data conversion.
			float y = scale.ValueToY(val, context2);
			if (float.IsNaN(y)) return;

			//* The time text, border behind it, and new foreground and background colors.

			string text = data.Text;
			SizeF textSize = g.MeasureString(text, scale.Font);
			Size clientSize = context2.ClientSize;
			
			// Skips the label only when it lies wholly outside the client area; the test allows a
			// full text height on each side of y, a little more than the band itself.
			if (y+textSize.Height < 0 || clientSize.Height < y-textSize.Height) return;

			// The band is centered on y with 2 pixels of padding above and below: for a text
			// height of 14, borderTop is y-9 and the band is 18 high.
			float borderTop = y - textSize.Height/2 - 2;
			float borderHeight = textSize.Height + 2*2;

			// Forced black and white replaces both colors before the swap, so a non-historical
			// label prints white on black.
			Color background = context.IsForcedBW ? Color.White : data.Background;
			Color foreground = context.IsForcedBW ? Color.Black : data.Foreground;
			if (!isHistoricalTime)
			{
				Color tmp = background;
				background = foreground;
				foreground = tmp;
			}

			//* Background:

			using (Brush b = new SolidBrush(background))
			{
				g.FillRectangle(b, 0, borderTop, clientSize.Width, borderHeight);
			}

			//* Borders:

			using (Pen p = new Pen(ControlPaint.LightLight(background)))
			{
				//* Top line and left border.

				g.DrawLine(p, 0, borderTop, 
					0, borderTop+borderHeight);
				g.DrawLine(p, 0, borderTop, 
					clientSize.Width-1, borderTop);
			}

			// Dark bottom and right edges against the light top and left edges drawn above give
			// the band a raised look.
			using (Pen p = new Pen(ControlPaint.DarkDark(background)))
			{
				//* Bottom line and right border.

				g.DrawLine(p, 0, borderTop+borderHeight, 
					clientSize.Width-1, borderTop+borderHeight);
				g.DrawLine(p, clientSize.Width-1, borderTop+borderHeight, 
					clientSize.Width-1, borderTop);
			}

			//* The time text itself:

			using (Brush brush = new SolidBrush(foreground))
			{
				// Beside a scale right of the layer group the text is left-aligned 3 pixels in;
				// otherwise it is right-aligned 2 pixels from the far edge, so it sits at the edge
				// facing the chart either way.
				if (scale.GetPos(context) == ValueScalePos.RightOfLayerGroup)
				{
					g.DrawString(text, scale.Font, brush, 3, borderTop+2);
				}
				else /* ValueScalePos.LeftOfLayerGroup */
				{
					StringFormat sf = new StringFormat();
					sf.Alignment = StringAlignment.Far;
					g.DrawString(text, scale.Font, brush, clientSize.Width-2, borderTop+2, sf);
				}
			}
		}
	}

	#endregion

	#region UniversalValueScaleOrnament

	public class UniversalValueScaleOrnament : TextualValueScaleOrnament
	{
		/// <summary>
		/// Half the arrow's height in pixels; its length is this times ARROW_RATIO, truncated to 6.
		/// </summary>
		const int ARROW_SIZE = 2;
		const double ARROW_RATIO = 3.0;

		#region Class members.
		//======================
		
		OrnamentDataProvider	myDataProvider;

		#endregion

		#region Constructors.
		//=====================

		public UniversalValueScaleOrnament(OrnamentDataProvider dataProvider)
		{
			myDataProvider = dataProvider;
		}

		#endregion

		public override void Render(ValueScale scale, Graphics g, RenderingContext context, ValueScaleRenderingContext context2)
		{
			OrnamentData data = myDataProvider(scale, g, context, context2);
			// Any ornament type other than Value or Arrow draws nothing.
			switch(data.OrnamentType)
			{
				default: return;

				case OrnamentType.Value:
					TextualOrnamentData textData = new TextualOrnamentData(data.Text, data.Value, data.Foreground, data.Background);
					RenderText(textData, scale, g, context, context2);
					break;

				case OrnamentType.Arrow:
					RenderArrow(data, scale, g, context, context2);
					break;
			}
		}

		private static void RenderArrow(OrnamentData data, ValueScale scale, 
			Graphics g, RenderingContext context, ValueScaleRenderingContext context2)
		{
			double val = data.Value;
			if (Value.IsUndefined(val)) return;

			float y = scale.ValueToY(val, context2);
			if (float.IsNaN(y)) return;
			// Rounded to whole pixels because the triangle is built from integer Points.
			int yInt = (int)Math.Round(y);

			DateTime referenceTime = scale.LayerGroup.TimeScale.ReferenceTime;
			Timeline timeline = scale.LayerGroup.TimeScale.GetTimeline();
			DateTime lastTime = timeline.LastTime;
			bool isHistoricalTime = (lastTime <= referenceTime);
			Size clientSize = context2.ClientSize;

			if (yInt + ARROW_SIZE < 0  ||
				yInt - ARROW_SIZE > clientSize.Height)
				return;

			Color background = context.IsForcedBW ? Color.White : data.Background;
			Color foreground = context.IsForcedBW ? Color.Black : data.Foreground;
			bool left = (scale.GetPos(context) == ValueScalePos.RightOfLayerGroup);
			// With ARROW_SIZE 2, X3 is 6: for yInt = 50 the tip P1 is (0,50) and the base runs
			// from (6,48) to (6,52).
			int X3 = (int)(ARROW_SIZE*ARROW_RATIO);

			System.Drawing.Point P1 = new System.Drawing.Point(0, yInt);
			System.Drawing.Point P2 = new System.Drawing.Point(X3, yInt-ARROW_SIZE);
			System.Drawing.Point P3 = new System.Drawing.Point(X3, yInt+ARROW_SIZE);
			// A hexagon slightly larger than the triangle, one pixel past the tip and up to two
			// past the base, filled first as a halo.
			System.Drawing.Point[] poly = new System.Drawing.Point[] {
				new System.Drawing.Point(P1.X, P1.Y-1),
				new System.Drawing.Point(P2.X-1, P2.Y-1),
				new System.Drawing.Point(P2.X+2, P2.Y-1),
				new System.Drawing.Point(P3.X+2, P3.Y+2),
				new System.Drawing.Point(P3.X-1, P3.Y+2),
				new System.Drawing.Point(P1.X, P1.Y+1)};

			// Saving the state lets the finally block undo the mirror transform and the anti-alias
			// mode even if drawing throws, so later painting on g is unaffected.
			System.Drawing.Drawing2D.GraphicsState gs = g.Save();
			
			try
			{
				// Beside a scale left of the layer group the drawing is mirrored so the tip lands
				// at x = Width-1 and the arrow still points at the chart.
				if (!left)
				{
					g.TranslateTransform(clientSize.Width-1, 0);
					g.ScaleTransform(-1, 1);
				}

				// Alpha 176 of 255 keeps the halo partly transparent over what is already drawn.
				using (Brush brush = new SolidBrush(Color.FromArgb(176, background.R, background.G, background.B)))
					g.FillPolygon(brush, poly);

				// Only historical views fill the triangle; otherwise it is drawn as an outline
				// only.
				if (isHistoricalTime)
				{
					using (Brush brush = new SolidBrush(foreground))
						g.FillPolygon(brush, new System.Drawing.PointF[]{P1, P2, P3});
				}

				g.SmoothingMode = SmoothingMode.AntiAlias; // Lines look nicer than with SmoothingMode.None, even for large enough Pens.
				// The base in the plain color, the upper edge lighter and the lower edge darker
				// give the arrow the same raised look as the label band.
				using (Pen p = new Pen(foreground))
					g.DrawLine(p, P3, P2);
				using (Pen p = new Pen(ControlPaint.Light(foreground)))
					g.DrawLine(p, P1, P2);
				using (Pen p = new Pen(ControlPaint.Dark(foreground)))
					g.DrawLine(p, P1, P3);
			}
			finally
			{
				g.Restore(gs);
			}
		}

	}

	#endregion
}
