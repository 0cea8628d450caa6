/*
 * Draws one highlighted time label on a time scale. A delegate supplies the instant and its
 * colours, FormatTime turns the instant into text, and Render paints a raised box holding that
 * text at the instant's x position. TextualTimeOrnamentData is the immutable value the provider
 * returns for each render.
 */
namespace DalleZo.Avalanche.Charts {

	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DalleZo.Avalanche;
	using DalleZo.Avalanche.TimeSeriesSuite;
	using DalleZo.Utility;

	#region TextualTimeOrnamentData

	public struct TextualTimeOrnamentData {
		#region Properties/fields

		public readonly DateTime     Value;
		public readonly Color        Foreground;
		public readonly Color        Background;

		#endregion

		#region Construction

		public TextualTimeOrnamentData(DateTime val, Color foreground, Color background) {
			this.Value      = val;
			this.Foreground = foreground;
			this.Background = background;
		}

		#endregion
	}
	#endregion

	#region TextualTimeScaleOrnament

	public class TextualTimeScaleOrnament : TimeScaleOrnament {
		#region Properties/fields

		private TextualTimeOrnamentDataProvider myDataProvider;

		#endregion

		#region Construction

		public TextualTimeScaleOrnament(TextualTimeOrnamentDataProvider dataProvider) {
			myDataProvider = dataProvider;
		}

		#endregion

		#region Private

		/// <summary>
		/// Shows only the date when the aggregation has no time part. Otherwise it converts from
		/// UTC into the default display zone, using the scale's offset at t, and appends hours and
		/// minutes, plus seconds when the aggregation has them.
		/// </summary>
		private string FormatTime(TimeScale scale, DateTime t) {
			Aggregation aggr = scale.TimeSeriesProperties.Aggregation;
			if (aggr.HasTime) {
				t = Time.FromUTC(t, scale.GetTimeZoneOffset(t), TimeDisplay.DefaultTimeDisplayZone);
				string d = t.ToString("d");
				if (aggr.HasSeconds) {
					return d + " " + t.ToString("H:mm:ss");
				}
				return d + " " + t.ToString("H:mm");
			}
			return t.ToString("d");
		}

		#endregion

		#region Public

		public void Render(TimeScale scale, Graphics g, RenderingContext context, TimeScaleRenderingContext context2) {
			TextualTimeOrnamentData d = myDataProvider(scale, g, context, context2);
			DateTime value = d.Value;

			int usefulBarWidth = DrawingTweaks.GetUsefulBarWidth(context2.GetBarWidth(d.Value)) / 2;

			string text = FormatTime(scale, value);

			Size clientSize = context2.ClientSize;
			float textWidth = g.MeasureString(text, scale.Font).Width;
			// The box is the text padded by one "H" on each side, and indent is half that padding
			// so the text sits centred; measured widths of 60 and 80 give an indent of 10.
			int border = (int) g.MeasureString ("H" + text + "H", scale.Font).Width;
			float indent = (border - textWidth)/2;

			// Nothing is drawn when the instant lies more than half a box width past either edge,
			// since no part of the box could show.
			if (value < context2.XTODateTime(- border/2) || context2.XTODateTime(context2.ClientSize.Width + border/2) < value) {
				return;
			}

			int x = context2.DateTimeToX (d.Value) + usefulBarWidth;
			int left = x - border / 2;

			// Only an instant inside the visible range pulls the box fully into view; one in the
			// half-box margin keeps its position, so its box is partly cut off.
			if (context2.XTODateTime(0) <= value && value <= context2.XTODateTime(clientSize.Width - 1)) {
				if (left < 0) {
					left = 0;
				} else if (left + border > clientSize.Width) {
					left = clientSize.Width - border;
				}
			}

			Color bgBase = context.IsForcedBW ? Color.White : d.Background;
			Color fg = context.IsForcedBW ? Color.Black : d.Foreground;

			using (Brush brush = new SolidBrush (bgBase))
				g.FillRectangle(brush, left, 0, border, context2.ClientSize.Height);

			// Light top and left edges with dark bottom and right edges make the box look raised.
			using (Pen pen = new Pen (ControlPaint.LightLight(bgBase))) {
				g.DrawLine(pen, left, 0, left + border, 0);
				g.DrawLine(pen, left, 0, left, clientSize.Height - 1);
			}

			using (Pen pen = new Pen (ControlPaint.DarkDark(bgBase))) {
				g.DrawLine(pen,
					left, clientSize.Height - 1,
					left + border, clientSize.Height - 1);
				g.DrawLine(pen,
					left + border, clientSize.Height - 1,
					left + border, 0);
			}

			using (Brush brush = new SolidBrush(fg))
				g.DrawString(text, scale.Font, brush, left + indent, 0);
		}
		#endregion
	}

	#endregion

}
