/*
 * Draws a time series as filled squares, one for each defined value in the visible date range,
 * centred on the point's time and value. The square's side is held in myDotSize, where -1 means it
 * is taken from the chart's bar width at each point's time. That value moves along three routes:
 * the "DotPlot" XML element saved after the base plot data, the DotPlotAdditionalSettings struct
 * used for style defaults, and the properties dialog, whose changes run through an undoable
 * action. Draw and IsHitAt both build their rectangles through GetDrawRects, so hit testing uses
 * the same squares that are painted.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;
using System.Reflection;
using System.Xml;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Immutable carrier of a dot plot's dot size, written and read as a "DotPlotSettings" element
	/// that carries a Version attribute. GetName returns that same element name.
	/// </summary>
	[Serializable]
	public struct DotPlotAdditionalSettings : AdditionalSettings, Saveable {
		public readonly float DotSize;

		public DotPlotAdditionalSettings(float dotSize) {
			DotSize = dotSize;
		}		
		/// <summary>
		/// Writes a single DotSize child element, where -1 stands for the automatic size. The
		/// reader below expects exactly this layout.
		/// </summary>
		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, DalleZo.Utility.Undo.ObjectPathManager pathManager) {
			using(XmlWriteBlock m = new XmlWriteBlock(writer, "DotPlotSettings")) {
				writer.WriteAttributeString("Version", "1");
				XmlUtils.WriteFloatElement(writer, "DotSize", DotSize);  
			}
		}

		public DotPlotAdditionalSettings(XmlReader reader) {
			using(XmlReadBlock m = new XmlReadBlock(reader, "DotPlotSettings")) {
				// The version is parsed, but the same single DotSize element is read whatever its
				// value is.
				int version = int.Parse(m.GetAttribute("Version"));
				DotSize = XmlUtils.ReadFloatElement(reader, "DotSize");	
			}
		}
		public static readonly string Name = "DotPlotSettings";
		public string GetName() { return Name; }
	}

	/// <summary>
	/// The dot size starts at -1 for a new plot. Only the XML constructor, the AdditionalSettings
	/// setter and setProperties ever change it.
	/// </summary>
	[Serializable]
	public class DotPlot : SingleFieldPlot, ObjectWithAPropertiesDialog, WithAdditionalSettings
	{
		private static Image OurIcon = new Bitmap(typeof(DotPlot), "DotPlotIcon.png");
        [Serializable]
		public class CreateDotPlot : PlotCreator {
			public Plot CreatePlot(LayerObject owner, ChartDataSource dataSource, VisualObjectPriority priority) {
				return new DotPlot(dataSource, StandardFields.DefaultDoubleField, owner, new Color[]{Color.Black}, priority);
			}
		}

		public static PlotStyle Style { get { return new PlotStyle(new CreateDotPlot(), "Dot Plot", OurIcon); } }

		// By default, the width of the dot is not fixed.  In this case it is set to -1.
		private float myDotSize = -1;

		public DotPlot(ChartDataSource dataSource, TimeSeriesField field, LayerObject owner, Color[] colorWithAlternate, VisualObjectPriority priority) : base(dataSource, field, owner, colorWithAlternate, priority) {		
		}

		/// <summary>
		/// The base constructor consumes its own XML first, and then an optional DotPlot element
		/// follows. When the next element is not DotPlot, the size stays automatic, so a document
		/// without that element still loads.
		/// </summary>
		public DotPlot(ChartDataSource dataSource, TimeSeriesField field, LayerObject owner, VisualObjectPriority priority, XmlReader reader, IdToObjectMap sharedObjects) : base(dataSource, field, owner, priority, reader, sharedObjects) {
			if (reader.IsStartElement("DotPlot")) {
				using(XmlReadBlock m = new XmlReadBlock(reader,"DotPlot")) {
					int version = int.Parse(m.GetAttribute("Version"));
					myDotSize = XmlUtils.ReadFloatElement(reader, "DotSize");				
				}
			}
			else {		
				myDotSize = -1;	//default width is 'auto'
			}	

		}

		/// <summary>
		/// The base data comes before the DotPlot element, which is the same order the XML
		/// constructor reads them in.
		/// </summary>
		public override void Save(XmlWriter writer, ObjectToIdMap sharedObjects) {
			base.Save(writer, sharedObjects);
			using(XmlWriteBlock m = new XmlWriteBlock(writer, "DotPlot")) {
				writer.WriteAttributeString("Version", "1");
				XmlUtils.WriteFloatElement(writer, "DotSize", myDotSize);  
			}
		}

		/// <summary>
		/// Tests the point against each rectangle that Draw fills, using the hit-testing
		/// tolerances, and returns true on the first match.
		/// </summary>
		public override bool IsHitAt(int x, int y, Graphics g, LayerRenderingContext context)
		{
			RectangleF[] rs = GetDrawRects(g, context);
			foreach (RectangleF r in rs) {
				r.Inflate(DrawingTweaks.HitTestingToleranceX, DrawingTweaks.HitTestingToleranceY);
				if (r.Contains(x, y))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Each rectangle is inflated by the given amounts before it is filled. The highlight pass
		/// passes HighlightSize, and the normal pass passes zero.
		/// </summary>
		private void DrawPoints(Graphics g, RectangleF[] rs, Brush b, float xInflate, float yInflate) 
		{
			foreach (RectangleF r in rs) {
				r.Inflate(xInflate, yInflate);
				g.FillRectangle(b, r);
			}
		}

		public override void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
		{
			Param.NotNull(g, context);

			RectangleF[] rs = GetDrawRects(g, context);
            bool bw = context.RenderingContext.IsForcedBW;
            // A highlight appears only in Selected mode with focus, and never in forced
            // black-and-white. It is drawn first so the normal dots cover its centre.
            bool drawHighlighting = bw ? false : (mode == VisualObjectPaintMode.Selected) && focused;
			if (drawHighlighting) 
			{
				using (Brush b = new SolidBrush(context.SelectedObjectHighlightColor)) 
				{
					DrawPoints(g, rs, b, DrawingTweaks.HighlightSize, DrawingTweaks.HighlightSize);
				}
			}
			using (Brush b = new SolidBrush(bw ? Color.Black : Color)) 
			{
				DrawPoints(g, rs, b, 0, 0);
			}
		}	
		#region PlotFactory overrides
		public override PlotStyle PlotStyle {
			get { return Style; }
		}
		#endregion PlotFactory overrides

		#region WithAdditionalSettings implementation

		/// <summary>
		/// The getter snapshots the current size, and the setter rejects any other settings type
		/// through Param.Check before the unboxing cast.
		/// </summary>
		public AdditionalSettings AdditionalSettings {
			get {
				return new DotPlotAdditionalSettings(myDotSize);
			}
			set {
				Param.Check(value is DotPlotAdditionalSettings);
				DotPlotAdditionalSettings v = (DotPlotAdditionalSettings)value;
				myDotSize = v.DotSize;
			}
		}

		#endregion WithAdditionalSettings implementation
		#region ObjectWithAPropertiesDialog Members
	
		/// <summary>
		/// Perform applies the new properties and returns a copy of itself with old and new
		/// swapped. Undoing therefore runs the same code with the roles reversed.
		/// </summary>
		[Serializable] private class ChangePlotPropertiesAction : DoAndUndoUserAction {
			[SerializeReferenceOnly] private DotPlot myPlot;
			private DotPlotProperties myOldProperties, myNewProperties;
			public ChangePlotPropertiesAction(DotPlot plot, DotPlotProperties oldProps, DotPlotProperties newProps) {
				myPlot = plot;
				myOldProperties = oldProps;
				myNewProperties = newProps;
			}

			protected override DoAndUndoUserAction Perform() {
				myPlot.setProperties(myNewProperties);
				// The colour event fires after setProperties has stored the new colour, so
				// listeners read the updated value.
				myPlot.FireColorChanged(myPlot.myColor);
				return new ChangePlotPropertiesAction(myPlot, myNewProperties, myOldProperties);
			}
			public override string GetActionName() { return "Change Plot Properties"; }
		}

		/// <summary>
		/// An undo step is recorded only when OK is pressed and the properties actually differ. The
		/// defaults request reads AdditionalSettings after that step has run, so it carries the new
		/// dot size. The method always returns null.
		/// </summary>
		public ObjectWithAPropertiesDialogResult ShowPropertiesDialog(IWin32Window parent, ObjectWithAPropertiesDialogArgument argument) {
			DotPlotProperties originalProperties = getProperties();
			using(DotPlotPropertiesDialog dialog = new DotPlotPropertiesDialog()) {
				dialog.setProperties(originalProperties);
				if (dialog.ShowDialog(parent) == DialogResult.OK) {
					DotPlotProperties newProperties = dialog.getProperties();
					if (!originalProperties.Equals(newProperties))
						UndoBuffer.Get.Execute(new ChangePlotPropertiesAction(this, originalProperties, newProperties));
					if (dialog.SetDefaults) {
						myLayer.ChartContext.FireNewPlotStyleDefaultsSetRequested(this.PlotStyle, this.AdditionalSettings);
					}
				}
			}
			return null;
		}
		private DotPlotProperties getProperties() {
			return new DotPlotProperties(myColor, myDotSize);
		}
		/// <summary>
		/// When the plot sits on a layer, the layer is told its data changed so it repaints with
		/// the new colour and size.
		/// </summary>
		private void setProperties(DotPlotProperties props) {
			this.Color = props.Color;
			myDotSize = props.DotSize;
			if (myLayer != null)
				myLayer.OnDataChanged();
		}
		#endregion ObjectWithAPropertiesDialog Members

		private Point[] GetPoints(Graphics g, LayerRenderingContext context) {
			ArrayList ptList = new ArrayList();
			TimeSeriesField seriesField = GetFieldToUse();

			// If the field we have to use does not exist in the time series, we don't want to look up that data since
			// it will give an error.  By checking this case we can avoid that.
			if (Array.IndexOf(MyTimeSeries.Fields, seriesField) == -1)
				return new Point[0];

			DateTime fromDate = context.XTODateTime(0);
			DateTime toDate   = context.XTODateTime(context.ClientSize.Width);

			TimeSeriesIterator iter = MyTimeSeries.GetSmallerOrEqualIterator(fromDate);
			if (iter.IsAtHead() || (iter.Time < fromDate)) {
				if (!iter.Increment())
					return new Point[0];
			}

			while(iter.Time <= toDate) {
				DateTime time = iter.Time;
				int x = context.DateTimeToX(time) + (DrawingTweaks.GetUsefulBarWidth(context.GetBarWidthForPainting(iter.Time)) / 2);
				double val = iter.ReadDoubleField(seriesField);
				if (Value.IsDefined(val)) {
					float valY = context.ValueToY(val);
					int y = (int)Math.Round(valY);
					ptList.Add(new Point(x, y));
				}
				if (!iter.Increment())
					break;
			}
			return (Point[])(ptList.ToArray(typeof(Point)));
		}

		private Size GetPointDrawSize(Graphics g, LayerRenderingContext context) 
		{
			int pointDrawWidth = context.GetBarWidthForPainting(DateTime.Now);
			int usefulBarWidth = DrawingTweaks.GetUsefulBarWidth(pointDrawWidth);

			// We want the point to be 1/3 as wide as the column
			// or unitRect dimension in the x direction (here, the Width dimension)
			int width = Math.Max(2, usefulBarWidth / 3);
			// We also want the point to be a square, so we use the same for the height.
			return new Size(width, width);

		}

		/// <summary>
		/// Walks the cached values in time order. It skips those before from and stops at the first
		/// one after to, so the data must be time-ordered. The array is sized for every value and
		/// then trimmed to the squares actually made. For example, a fixed size of 6 at x=100, y=40
		/// gives the rectangle (97, 37, 6, 6).
		/// </summary>
		private RectangleF[] GetRects(TimeSeriesValues lineData, LayerRenderingContext context, DateTime from, DateTime to) {
			int size = lineData.Count;
			RectangleF[] ret = new RectangleF[size];
			int curPos = 0;
			for (int i = 0; i < size; ++i) {
				TimeSeriesValuesCacheItem dateData = lineData[i];

				if (dateData.Time < from)
					continue;
				if (dateData.Time > to)
					break;

				double val = dateData.Value;
				if (Value.IsDefined(val)) {
					int posXd = context.DateTimeToXMid(dateData.Time);
					float posYd = context.ValueToY(val);

					if (Value.IsDefined(posXd) && Value.IsDefined(posYd)) {
						float dotSize;
						// By default we want to calculate the dot width based on the time interval.
						if (myDotSize == -1) 
							dotSize = DrawingTweaks.GetUsefulBarWidth(context.GetBarWidthForPainting(dateData.Time));
						else
							dotSize = myDotSize;
						ret[curPos++]  = new RectangleF(posXd - dotSize / 2, posYd - dotSize / 2, dotSize, dotSize);
					}
				}
			}
			// Values that are undefined or outside the range leave unused slots, so only the first
			// curPos entries are kept.
			if (curPos != ret.Length) {
				RectangleF[] retTrunc = new RectangleF[curPos];
				Array.Copy(ret, retTrunc, curPos);
				ret = retTrunc;
			}
			return ret;
		}
		/// <summary>
		/// The visible date range limits both the data that is fetched and the rectangles that are
		/// built from it.
		/// </summary>
		private RectangleF[] GetRects(LayerRenderingContext context) {
			DateTime from, to;
			GetVisibleDateRange(context, context.RenderingContext, out from, out to);
			// get line data
			TimeSeriesValues td = GetLineData(from, to);
			return GetRects(td, context, from, to);
		}

		/// <summary>
		/// Draw and IsHitAt share this method, so what is painted and what can be hit stay the
		/// same. It ignores g and forwards to GetRects.
		/// </summary>
		private RectangleF[] GetDrawRects(Graphics g, LayerRenderingContext context) 
		{
			return GetRects(context);
		}

	}
}
