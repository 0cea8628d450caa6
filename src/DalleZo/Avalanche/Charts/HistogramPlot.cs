/*
 * Draws a time series as 3D-shaded bars, each running from a baseline to a defined value. The bar
 * width is either fixed or -1, which means the chart's bar width at that time. The width is saved
 * in a "HistogramPlot" XML element after the base data, copied through
 * HistogramPlotAdditionalSettings for style defaults, and changed from a properties dialog through
 * an undoable action that swaps the old and new values. IsHitAt scans the visible values inside a
 * horizontal tolerance window and then checks the vertical span of each bar.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;
using System.Reflection;
using System.Runtime;
using System.Xml;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Immutable carrier of a histogram plot's bar width, where -1 means automatic. It is saved as
	/// a "HistogramPlotSettings" element whose name GetName also returns.
	/// </summary>
	[Serializable]
	public struct HistogramPlotAdditionalSettings : AdditionalSettings, Saveable 
	{
		public readonly float HistogramWidth;
		public HistogramPlotAdditionalSettings(float histogramWidth) 
		{
			HistogramWidth = histogramWidth;
		}

		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, DalleZo.Utility.Undo.ObjectPathManager pathManager) {
			using(XmlWriteBlock m = new XmlWriteBlock(writer, "HistogramPlotSettings")) {
				writer.WriteAttributeString("Version", "1");
				XmlUtils.WriteFloatElement(writer, "HistogramWidth", HistogramWidth);
			}
		}

		/// <summary>
		/// The reader must be positioned on a HistogramPlotSettings element. The version is parsed,
		/// but the single HistogramWidth element is read whatever its value is.
		/// </summary>
		public HistogramPlotAdditionalSettings(XmlReader reader) {
			using(XmlReadBlock m = new XmlReadBlock(reader, "HistogramPlotSettings")) {
				int version = int.Parse(m.GetAttribute("Version"));
				HistogramWidth = XmlUtils.ReadFloatElement(reader, "HistogramWidth");
			}
		}

		public static readonly string Name = "HistogramPlotSettings";
		public string GetName() { return Name; }
	}

	[Serializable]
	public class HistogramPlot : SingleFieldPlot, ObjectWithAPropertiesDialog, WithAdditionalSettings
	{
		// By default, the width of the histogram bar is not fixed.  In this case it is set to -1.
		private float myHistogramWidth = -1;

		[Serializable] private class CreateHistogramPlot : PlotCreator {
			public Plot CreatePlot(LayerObject owner, ChartDataSource dataSource, VisualObjectPriority priority) {
				return new HistogramPlot(dataSource,StandardFields.DefaultDoubleField,owner,new Color[]{Color.Black},priority);
			}
		}

		private static Image OurIcon = new Bitmap(typeof(LinePlot), "LinePlotIcon.png");
		public static PlotStyle Style { get { return new PlotStyle(new CreateHistogramPlot(), "Histogram Plot", OurIcon); } }

		/// <summary>
		/// After the base data, the HistogramPlot element is optional. Without it the width stays
		/// automatic and loading still succeeds.
		/// </summary>
		public HistogramPlot(ChartDataSource dataSource, TimeSeriesField field, LayerObject owner, VisualObjectPriority priority, XmlReader reader, IdToObjectMap sharedObjects) : base(dataSource, field, owner, priority, reader, sharedObjects) {
			if (reader.IsStartElement("HistogramPlot")) {
				using(XmlReadBlock m = new XmlReadBlock(reader,"HistogramPlot")) {
					int version = int.Parse(m.GetAttribute("Version"));
					myHistogramWidth = XmlUtils.ReadFloatElement(reader, "HistogramWidth");
				}
			}
			else {
				myHistogramWidth = -1;	//default width is 'auto'
			}	
		}

		/// <summary>
		/// The base data is written before the HistogramPlot element, matching the order the XML
		/// constructor reads them in.
		/// </summary>
		public override void Save(XmlWriter writer, ObjectToIdMap sharedObjects) {
			base.Save(writer, sharedObjects);
			using(XmlWriteBlock m = new XmlWriteBlock(writer, "HistogramPlot")) {
				writer.WriteAttributeString("Version", "1");
				XmlUtils.WriteFloatElement(writer, "HistogramWidth", myHistogramWidth);
			}
		}

		public HistogramPlot(ChartDataSource dataSource, TimeSeriesField field, LayerObject owner, Color[] colorWithAlternate, VisualObjectPriority priority)
			: base(dataSource, field, owner, colorWithAlternate, priority) 
		{

		}
		/// <summary>
		/// The window xLeft..xRight spans x ± toleranceX in time. Values before it are skipped, and
		/// the first value after it ends the search. For example, with a bar at pos 100, a useful
		/// width of 10 and a tolerance of 3, any x in [92, 108) passes. The point must then lie
		/// strictly between the bar's value y and the zero y, widened by toleranceY.
		/// </summary>
		public override bool IsHitAt(int x, int y, Graphics g, LayerRenderingContext context) {
			DateTime from, to;
			GetVisibleDateRange(context, context.RenderingContext, out from, out to);
			// get line data
			TimeSeriesValues td = GetLineData(from, to);

			int toleranceX = DrawingTweaks.HitTestingToleranceX;
			int toleranceY = DrawingTweaks.HitTestingToleranceY;

			DateTime xLeft = context.XTODateTime(x - toleranceX);
			DateTime xRight = context.XTODateTime(x + toleranceX);
			float valueZero = context.ValueToY(0);
			int n = td.Count;
			for (int i = 0; i < n; ++i) {
				DateTime time = td[i].Time;
				if (time < xLeft)
					continue;

				if (time > xRight)	// data is ordered in time, so rest of the data is outside the box
					return false;

				int pos = context.DateTimeToXMid(time);
				// A fixed width is truncated by the int cast, so 7.8 becomes 7.
				int usefulBarWidth = DrawingTweaks.GetUsefulBarWidth((myHistogramWidth == -1) ? context.GetBarWidthForPainting(time) : (int)myHistogramWidth );

				if ((pos - usefulBarWidth / 2 - toleranceX <= x) && (x < pos + usefulBarWidth / 2 + toleranceX)) {
					double value = td[i].Value;
					if (Value.IsDefined(value)) {
						float valueY = context.ValueToY(value);
						float minValue = Math.Min(valueY, valueZero);
						float maxValue = Math.Max(valueY, valueZero);
						if (((minValue - toleranceY) < y) && (y < (maxValue + toleranceY)))
							return true;
					}
				}
			}
			return false;

		}
		public override void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
		{
			Param.NotNull(g, context);

			DateTime from, to;
			GetVisibleDateRange(context, context.RenderingContext, out from, out to);
			// get line data
			TimeSeriesValues td = GetLineData(from, to);
            bool bw = context.RenderingContext.IsForcedBW;

			// The highlight brush is created only when needed and is released in finally, even if
			// drawing throws.
			Brush highlighting=null;
			try {
                if (!bw && mode == VisualObjectPaintMode.Selected) {
					if (focused)
						highlighting = new SolidBrush(context.SelectedObjectHighlightColor);
				}

				//set up the default histogram base
				float valueZero;

				// When the whole scale is positive, bars rise from the scale minimum, and when it
				// is all negative they hang from the maximum. Otherwise they start at zero. For
				// example, on a 50..150 scale a value of 120 is drawn from the y of 50 up to the y
				// of 120.
				if (context.ValueScaleMax > 0 && context.ValueScaleMin > 0)
					valueZero = context.ValueToY(context.ValueScaleMin);
				else if (context.ValueScaleMax < 0 && context.ValueScaleMin < 0)
					valueZero = context.ValueToY(context.ValueScaleMax);
				else
					valueZero = context.ValueToY(0);


				using (SolidBrush b = new SolidBrush(bw ? Color.Black : Color)) {
					using (Pen light = new Pen(bw ? Color.Black : ControlPaint.Light(Color))) {
						using (Pen dark = new Pen(bw ? Color.Black : ControlPaint.Dark(Color))) {
							int n = td.Count;
							for (int i = 0; i < n; ++i) {
								double value = td[i].Value;
								if (Value.IsDefined(value)) {
									int x = context.DateTimeToXMid(td[i].Time);
									float y = context.ValueToY(value);
									
									// A value that maps to no screen position yields no bar.
									if (float.IsNaN(y))
									{
										continue;
									}
									int width = (myHistogramWidth == -1) ? context.GetBarWidthForPainting(td[i].Time) : (int)myHistogramWidth;
									int usefulBarWidth = DrawingTweaks.GetUsefulBarWidth(width);
									// Ordering the two ends gives the rectangle a non-negative
									// height whether the value lies above or below the baseline.
									float minValue = Math.Min(y,valueZero), maxValue = Math.Max(y,valueZero);
									RectangleF rect = new RectangleF(x - usefulBarWidth / 2, minValue, usefulBarWidth,
										maxValue - minValue);
									if (highlighting != null) {
										RectangleF highlightingRect = rect;
										// The sideways growth of the highlight is capped by the
										// spare space between the full width and the useful width.
										// For example, a tolerance of 3, a width of 12 and a
										// useful width of 10 widen each side by 2.
										int xInflate = Math.Min(DrawingTweaks.HitTestingToleranceX, width - usefulBarWidth);
										highlightingRect.Inflate(xInflate, DrawingTweaks.HitTestingToleranceY);
										g.FillRectangle(highlighting, highlightingRect);
									}
                                    // The bar is filled with the main brush and edged with lighter
                                    // and darker shades of the plot colour, all black in forced
                                    // black-and-white.
                                    Rect3DFunctions.Fill(g, rect, b, light, dark);
								}
							}
						}
					}
				}
			}
			finally {
				if (highlighting != null) {
					highlighting.Dispose();
					highlighting = null;
				}
			} 
			
		}	
		#region PlotFactory overrides
		public override PlotStyle PlotStyle {
			get { return Style; }
		}
		#endregion PlotFactory overrides
	
		#region WithAdditionalSettings implementation

		/// <summary>
		/// The getter snapshots the current width, and the setter rejects any other settings type
		/// through Param.Check before unboxing.
		/// </summary>
		public AdditionalSettings AdditionalSettings {
			get {
				return new HistogramPlotAdditionalSettings(myHistogramWidth);
			}
			set {
				Param.Check(value is HistogramPlotAdditionalSettings);
				HistogramPlotAdditionalSettings v = (HistogramPlotAdditionalSettings)value;
				myHistogramWidth = v.HistogramWidth;
			}
		}

		#endregion WithAdditionalSettings implementation

		#region ObjectWithAPropertiesDialog Members
	
		/// <summary>
		/// Perform applies the new properties and returns the reverse action with old and new
		/// swapped. Undo and redo therefore share one code path.
		/// </summary>
		[Serializable] private class ChangePlotPropertiesAction : DoAndUndoUserAction {
			[SerializeReferenceOnly] private HistogramPlot myPlot;
			private HistogramPlotProperties myOldProperties, myNewProperties;
			public ChangePlotPropertiesAction(HistogramPlot plot, HistogramPlotProperties oldProps, HistogramPlotProperties newProps) {
				myPlot = plot;
				myOldProperties = oldProps;
				myNewProperties = newProps;
			}

			protected override DoAndUndoUserAction Perform() {
				myPlot.setProperties(myNewProperties);
				myPlot.FireColorChanged(myPlot.myColor);
				return new ChangePlotPropertiesAction(myPlot, myNewProperties, myOldProperties);
			}
			public override string GetActionName() { return "Change Plot Properties"; }
		}

		/// <summary>
		/// An undo step is recorded only on OK with changed properties. The defaults request then
		/// reads the already-updated AdditionalSettings. The method always returns null.
		/// </summary>
		public ObjectWithAPropertiesDialogResult ShowPropertiesDialog(IWin32Window parent, ObjectWithAPropertiesDialogArgument argument) {
			HistogramPlotProperties originalProperties = getProperties();
			using(HistogramPlotPropertiesDialog dialog = new HistogramPlotPropertiesDialog()) {
				dialog.setProperties(originalProperties);
				if (dialog.ShowDialog(parent) == DialogResult.OK) {
					HistogramPlotProperties newProperties = dialog.getProperties();
					if (!originalProperties.Equals(newProperties))
						UndoBuffer.Get.Execute(new ChangePlotPropertiesAction(this, originalProperties, newProperties));
					if (dialog.SetDefaults) {
						myLayer.ChartContext.FireNewPlotStyleDefaultsSetRequested(this.PlotStyle, this.AdditionalSettings);
					}
				}
			}
			return null;
		}
		private HistogramPlotProperties getProperties() {
			return new HistogramPlotProperties(myColor, myHistogramWidth);
		}
		/// <summary>
		/// Only a plot attached to a layer notifies it of a change. That notification makes the new
		/// colour and width show.
		/// </summary>
		private void setProperties(HistogramPlotProperties props) {
			this.Color = props.Color;
			myHistogramWidth = props.HistogramWidth;
			if (myLayer != null)
				myLayer.OnDataChanged();
		}
		#endregion ObjectWithAPropertiesDialog Members
	}
}
