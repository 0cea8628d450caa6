/*
 * Defines an abstract high/low plot that adds up and down colours, a style choice (Traditional,
 * MarketConditions, NBars), a line width and a bar count to the base plot, plus a concrete bar
 * plot that draws open-high-low-close ticks. Settings reach the object from constructors, from XML
 * written by Save, from an AdditionalSettings snapshot, and from the properties dialog. Dialog
 * changes go through an undoable action that swaps old and new property sets. Draw picks pens from
 * the style, the alternate-colour state and black-and-white mode. It then passes them, wrapped in
 * per-bar drawing functions, to the base Draw or AlternateDraw.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Summary description for HighAndLowBasedPlotThatSupportsUpAndDownColors.
	/// </summary>
	public abstract class HighAndLowBasedPlotThatSupportsUpAndDownColors : HighAndLowBasedPlot, ObjectWithAPropertiesDialog, WithAdditionalSettings, LineWidthConfigurablePlot
	{
		/// <summary>
		/// Element name that Save writes and that the XML constructor looks for first; the
		/// constructor also accepts the older "Candlestick" name.
		/// </summary>
		private const string ourXmlBlockName = "HighAndLowBasedPlotThatSupportsUpAndDownColors";

		private Color myUpColor;
		private Color myDnColor;
		private PlotStyleTraditional myPlotStyleTraditional;
		/// <summary>
		/// Line width in pixels; -1.0f means automatic, in which case Draw derives the pen width
		/// from the bar width.
		/// </summary>
		protected float myLineWidth;
		/// <summary>
		/// Bar count passed to AlternateDraw in NBars style; it is 3 wherever it is not read from
		/// settings.
		/// </summary>
		private int myNumberOfBars;

		/// <summary>
		/// Uses a mid green (0,192,0) for up and red for down, delegating to the full constructor.
		/// </summary>
		public HighAndLowBasedPlotThatSupportsUpAndDownColors( ChartDataSource dataSource,
			LayerObject owner, System.Drawing.Color[] colorWithAlternate, VisualObjectPriority priority)
			: this(dataSource, owner, colorWithAlternate, System.Drawing.Color.FromArgb(0, 192, 0), System.Drawing.Color.Red, priority)
		{
		}

		public HighAndLowBasedPlotThatSupportsUpAndDownColors(ChartDataSource dataSource,
			LayerObject owner, System.Drawing.Color[] colorWithAlternate, Color upColor, Color dnColor, VisualObjectPriority priority)
			: base(dataSource, owner, colorWithAlternate, priority)
		{
			myUpColor = upColor;
			myDnColor = dnColor;
			// Defaults are MarketConditions style, automatic line width (-1) and 3 bars.
			myPlotStyleTraditional = PlotStyleTraditional.MarketConditions;
			myLineWidth = -1.0f;
			myNumberOfBars = 3;
		}


		/// <summary>
		/// Reads this class's settings after the base part. If the next element is neither this
		/// block nor the legacy "Candlestick" block, the defaults below apply, and
		/// traditionalDefault picks Traditional or MarketConditions.
		/// </summary>
		public HighAndLowBasedPlotThatSupportsUpAndDownColors(ChartDataSource dataSource,
			LayerObject owner, VisualObjectPriority priority, XmlReader reader, IdToObjectMap sharedObjects, bool traditionalDefault)
			: base(dataSource, owner, priority, reader, sharedObjects)
		{
			string blockName = null;
			if (reader.IsStartElement(ourXmlBlockName))
			{
				blockName = ourXmlBlockName;
			}
			// for backward compatibility only
			else if (reader.IsStartElement("Candlestick"))
			{
				blockName = "Candlestick";
			}

			if (blockName != null)
			{
				using (XmlReadBlock block = new XmlReadBlock(reader, blockName))
				{
					// Versions 1 to 3 are accepted, and elements must be read in the order Save
					// writes them. Example: a version 2 block takes the style from the boolean
					// "Traditional", then reads LineWidth, and NumberOfBars falls back to 3. A
					// version 1 block also gets automatic width -1.
					int version = int.Parse(block.GetAttribute("Version"));
					Param.Check(1 <= version && version <= 3);

					myUpColor = XmlUtils.ReadColorElement(reader, "Up");
					myDnColor = XmlUtils.ReadColorElement(reader, "Dn");
					if (version <= 2)
					{
						bool isTraditional = XmlUtils.ReadBoolElement(reader, "Traditional");
						if (isTraditional)
						{
							myPlotStyleTraditional = PlotStyleTraditional.Traditional;
						}
						else
						{
							myPlotStyleTraditional = PlotStyleTraditional.MarketConditions;
						}
					}
					else if (version >= 3)
					{
						// Version 3 stores the enum as its integer value, so the numeric values of
						// PlotStyleTraditional members decide how saved files load.
						myPlotStyleTraditional = (PlotStyleTraditional) XmlUtils.ReadIntElement(reader, "PlotStyleTraditional");
					}

					if (version >= 2)
					{
						myLineWidth = XmlUtils.ReadFloatElement(reader, "LineWidth");
					}
					else
					{
						myLineWidth = -1.0f;
					}

					if (version >= 3)
					{
						myNumberOfBars = XmlUtils.ReadIntElement(reader, "NumberOfBars");
					}
					else
					{
						myNumberOfBars = 3;
					}
				}
			}
			else
			{
				myUpColor = System.Drawing.Color.FromArgb(0, 192, 0);
				myDnColor = System.Drawing.Color.Red;
				if (traditionalDefault)
				{
					myPlotStyleTraditional = PlotStyleTraditional.Traditional;
				}
				else
				{
					myPlotStyleTraditional = PlotStyleTraditional.MarketConditions;
				}
				myLineWidth = -1.0f;
				myNumberOfBars = 3;
			}
		}

		public override void Save(XmlWriter writer, ObjectToIdMap sharedObjects)
		{
			// The base state is written first, matching the order in which the XML constructor
			// reads it through the base constructor.
			base.Save(writer, sharedObjects);

			using (XmlWriteBlock block = new XmlWriteBlock(writer, ourXmlBlockName))
			{
				// Always writes version 3, so every element the version 3 reader expects is
				// present, in the same order.
				writer.WriteAttributeString("Version", "3");

				XmlUtils.WriteColorElement(writer, "Up", myUpColor);
				XmlUtils.WriteColorElement(writer, "Dn", myDnColor);
				XmlUtils.WriteIntElement(writer, "PlotStyleTraditional", (int) myPlotStyleTraditional);
				XmlUtils.WriteFloatElement(writer, "LineWidth", myLineWidth);
				XmlUtils.WriteIntElement(writer, "NumberOfBars", myNumberOfBars);
			}
		}

		public override bool IsColored
		{
			get
			{
				// True for Traditional and NBars, which draw with the plot's own colour;
				// MarketConditions uses up, down and neutral pens instead.
				return myPlotStyleTraditional != PlotStyleTraditional.MarketConditions;
			}
		}

		public override bool IsAlternateColored
		{
			get
			{
				// Tick and TickBar aggregations turn alternate colouring off, so Draw uses a
				// single pen for them.
				AggregationType aggType = myTimeSeries.GetAggregation().AggregationType;
				return (aggType != AggregationType.Tick  &&  aggType != AggregationType.TickBar);
			}
		}

		public bool SupportsAutomaticWidth()
		{
			return true;
		}

		/// <summary>
		/// The setter stores a value and asks the layer to refresh only when the value changes;
		/// LineWidth below writes the same field without notifying.
		/// </summary>
		public float PenWidth
		{
			get
			{
				return myLineWidth;
			}

			set
			{
				if (myLineWidth != value)
				{
					myLineWidth = value;
					if (Layer != null)
					{
						Layer.OnDataChanged();
					}
				}
			}
		}

		/**
		 * Returns the additional settings, such as Trendlines.
		 * For use when cloning.
		 */
		public AdditionalSettings AdditionalSettings
		{
			get
			{
				// Returns a new value snapshot of the five settings; the setter copies them back
				// without raising change events or refreshing the layer.
				return new UpOrDownPlotAdditionalSettings(myUpColor, myDnColor, myPlotStyleTraditional, myLineWidth, myNumberOfBars);
			}

			set
			{
				// Only this settings type is accepted; Param.Check guards the cast below.
				Param.Check(value is UpOrDownPlotAdditionalSettings);
				UpOrDownPlotAdditionalSettings upOrDownSettings = (UpOrDownPlotAdditionalSettings)value;
				myUpColor = upOrDownSettings.UpColor;
				myDnColor = upOrDownSettings.DnColor;
				myPlotStyleTraditional = upOrDownSettings.PlotStyleTraditional;
				myLineWidth = upOrDownSettings.LineWidth;
				myNumberOfBars = upOrDownSettings.NumberOfBars;
			}
		}

		/**
		 * Returns a representation of properties.
		 * Will be used when making a properties page.
		 */
		private CandlestickProperties getProperties()
		{
			// Combines this class's settings with the base colour fields and the current
			// IsAlternateColored value for the dialog.
			return new CandlestickProperties(myUpColor, myDnColor,
				myColor, myAlternateColor, myPlotStyleTraditional,
				IsAlternateColored, myLineWidth, myNumberOfBars);
		}

		/**
		 * Stores properties.
		 */
		private void setProperties(CandlestickProperties props)
		{
			myPlotStyleTraditional = props.PlotStyleTraditional;
			myUpColor = props.UpColor;
			myDnColor = props.DnColor;
			// Colour and alternate colour go through the base properties rather than the fields;
			// the layer is refreshed once, after all values are set.
			Color = props.Color;
			AlternateColor = props.AlternateColor;
			myLineWidth = props.LineWidth;
			myNumberOfBars = props.NumberOfBars;

			if (myLayer != null)
			{
				myLayer.OnDataChanged();
			}
		}

		/**
		 * Allows the user to update the properties of this object.
		 */
		public ObjectWithAPropertiesDialogResult ShowPropertiesDialog(IWin32Window parent, ObjectWithAPropertiesDialogArgument argument)
		{
			// This snapshot is both the undo state and the comparison baseline, so an OK without
			// changes adds no undo entry.
			CandlestickProperties oldProps = getProperties();

			CandlestickPropertiesDialog dialog = new CandlestickPropertiesDialog();
			dialog.setProperties(oldProps);

			if (dialog.ShowDialog(parent) == DialogResult.OK)
			{
				CandlestickProperties newProps = dialog.getProperties();

				if (!oldProps.Equals(newProps))
				{
					UndoBuffer.Get.Execute(new ChangePlotPropertiesAction(this, oldProps, newProps));
				}

				if (dialog.SetDefaults)
				{
					// Publishes this plot's style and a fresh settings snapshot as new defaults;
					// this runs on OK even when nothing changed.
					myLayer.ChartContext.FireNewPlotStyleDefaultsSetRequested(PlotStyle, AdditionalSettings);
				}
			}

			// design choice; don't allow cursor to change
			return null;
		}

		public Color UpColor
		{
			get
			{
				return myUpColor;
			}

			set
			{
				myUpColor = value;
			}
		}

		public Color DownColor
		{
			get
			{
				return myDnColor;
			}

			set
			{
				myDnColor = value;
			}
		}

		public PlotStyleTraditional PlotStyleTraditional
		{
			get
			{
				return myPlotStyleTraditional;
			}

			set
			{
				if (value != myPlotStyleTraditional)
				{
					myPlotStyleTraditional = value;
					// A style change raises a colour-changed event with the unchanged colour;
					// IsColored reads this style. Setting the same style does nothing.
					FireColorChanged(Color);
				}
			}
		}

		public int NumberOfBars
		{
			get
			{
				return myNumberOfBars;
			}

			set
			{
				if (value != myNumberOfBars)
				{
					myNumberOfBars = value;
					// A different bar count also raises the colour-changed event; setting the same
					// value does nothing.
					FireColorChanged(Color);
				}
			}
		}

		public float LineWidth
		{
			get
			{
				return myLineWidth;
			}

			set
			{
				// Stores without notifying the layer; PenWidth is the notifying route to the same
				// field.
				myLineWidth = value;
			}
		}

		[Serializable]
		private class ChangePlotPropertiesAction : DoAndUndoUserAction
		{
			[SerializeReferenceOnly]
			private HighAndLowBasedPlotThatSupportsUpAndDownColors myPlot;
			private CandlestickProperties myOldProperties;
			private CandlestickProperties myNewProperties;

			public ChangePlotPropertiesAction(HighAndLowBasedPlotThatSupportsUpAndDownColors plot,
				CandlestickProperties oldProps, CandlestickProperties newProps)
			{
				myPlot = plot;
				myOldProperties = oldProps;
				myNewProperties = newProps;
			}

			protected override DalleZo.Utility.Undo.DoAndUndoUserAction Perform()
			{
				myPlot.setProperties(myNewProperties);

				// send color change events out on behalf of setProperties
				// to ensure listeners are notified
				myPlot.FireColorChanged(myPlot.myColor);
				myPlot.FireAlternateColorChanged(myPlot.myAlternateColor);

				// return an action that will undo this
				return new ChangePlotPropertiesAction(myPlot, myNewProperties, myOldProperties);
			}

			public override string GetActionName()
			{
				// Example: for a bar plot the name reads "Change Bar Plot Properties".
				return "Change " + myPlot.PlotStyle.Name + " Properties";
			}
		}
	}


	[Serializable]
	public class BarPlot : HighAndLowBasedPlotThatSupportsUpAndDownColors
	{
		public BarPlot(ChartDataSource dataSource, LayerObject owner, System.Drawing.Color[] colorWithAlternate, VisualObjectPriority priority)
			: base(dataSource, owner, colorWithAlternate, System.Drawing.Color.Green, System.Drawing.Color.Red, priority)
		{
			// Set through the property rather than the field, so it raises a colour-changed event,
			// since the base constructor left MarketConditions.
			PlotStyleTraditional = PlotStyleTraditional.Traditional;
		}


		public BarPlot(ChartDataSource dataSource, LayerObject owner,
			VisualObjectPriority priority, XmlReader reader, IdToObjectMap sharedObjects)
			: base(dataSource, owner, priority, reader, sharedObjects, true)
		{
		}

		public override void Draw(System.Drawing.Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
		{
			// all this weird code does the following: first, it scales the size of the bar based
			// on the size of the uber-big piece of the chart. We use 4.2f because that is what trial/error
			// says is most sufficient to allow like ~3 pixel bars to have half a pixel either side surrounding
			// the area it gets drawn into; and it allows severely squeezed 5 pixel bars to have at least two lit
			// pixels in their highlight strip.
			//
			// then, it makes sure the size doesn't shrink below 1px, and refuses to make the highlight strip
			// to be too big. Hilarity.

			float useableBarWidth = DrawingTweaks.GetUsefulBarWidth(context.GetBarWidthForPainting(DateTime.Now))/4.2f;
			// Example: if GetUsefulBarWidth returns 21, the width is 5; if it returns 3, the
			// result is about 0.71 and is clamped to 1.
			float penWidth = useableBarWidth < 1.0f ? 1.0f : useableBarWidth;
			// The highlight width follows the automatic pen width even when a fixed line width
			// replaces it below.
			float highlightWidth = DrawingTweaks.HighlightSize * penWidth;

            // -1 means automatic; any other stored width overrides the computed one.
            if (myLineWidth != -1.0f)
            {
                penWidth = myLineWidth;		
            }

			// Forced black and white draws every pen black and skips the selection highlight.
			bool isBlackAndWhite = context.RenderingContext.IsForcedBW;
			// The order of drawing is important, so don't change it. Lowest to highest priority gets drawn
			// The highlight goes under everything
			if (!isBlackAndWhite)
			{
				if (mode != VisualObjectPaintMode.NonSelectableObjectMode)
				{
					if (focused)
					{
						using (Pen p = new Pen(context.SelectedObjectHighlightColor, highlightWidth))
						{
							p.StartCap = p.EndCap = LineCap.Square;

							// The highlight pass uses one pen for up, down and neutral bars and is
							// flagged as a highlight.
							Draw(g, context, new DrawBarWithPenFunction(p, p, p, myLayer.ChartColors, true));
						}
					}
				}
			}

			if (PlotStyleTraditional == PlotStyleTraditional.Traditional)
			{
				if (IsAlternateColored)
				{
					using (Pen p = new Pen(isBlackAndWhite ? Color.Black : Color, penWidth))
					using (Pen alternateP = new Pen(isBlackAndWhite ? Color.Black : AlternateColor, penWidth))
					{
						p.StartCap = LineCap.Square; p.EndCap = LineCap.Square;
						alternateP.StartCap = LineCap.Square; alternateP.EndCap = LineCap.Square;

						// Traditional style with alternate colouring: each AlternateDrawBar call
						// picks the main or alternate pen from its isAlternate flag.
						AlternateDraw(g, context, new DrawBarWithAlternatingPensFunction(p, alternateP, myLayer.ChartColors, false));
					}
				}
				else
				{
					using (Pen p = new Pen(isBlackAndWhite ? Color.Black : Color, penWidth))
					{
						p.StartCap = LineCap.Square; p.EndCap = LineCap.Square;

						Draw(g, context, new DrawBarWithPenFunction(p, p, p, myLayer.ChartColors, false));
					}
				}
			}
			else if (PlotStyleTraditional == PlotStyleTraditional.MarketConditions)
			{
				using (Pen up = new Pen(isBlackAndWhite ? Color.Black : UpColor, penWidth))
				using (Pen down = new Pen(isBlackAndWhite ? Color.Black : DownColor, penWidth))
				using (Pen neutral = new Pen(isBlackAndWhite ? Color.Black : Color, penWidth))
				{
                    neutral.StartCap = neutral.EndCap = down.StartCap = down.EndCap = up.StartCap = up.EndCap = LineCap.Square;

                    // MarketConditions: DrawBarWithPenFunction picks the up, down or neutral pen
                    // from each bar's open and close.
                    Draw(g, context, new DrawBarWithPenFunction(up, down, neutral, myLayer.ChartColors, false));
				}
			}
            else if (PlotStyleTraditional == PlotStyleTraditional.NBars)
            {
                if (IsAlternateColored)
                {
                    using (Pen p = new Pen(isBlackAndWhite ? Color.Black : Color, penWidth))
                    using (Pen alternateP = new Pen(isBlackAndWhite ? Color.Black : AlternateColor, penWidth))
                    {
                        p.StartCap = LineCap.Square; p.EndCap = LineCap.Square;
                        alternateP.StartCap = LineCap.Square; alternateP.EndCap = LineCap.Square;

                        // NBars passes NumberOfBars to AlternateDraw; without alternate colouring,
                        // this style draws like Traditional with one pen.
                        AlternateDraw(g, context, new DrawBarWithAlternatingPensFunction(p, alternateP, myLayer.ChartColors, false), NumberOfBars);
                    }
                }
                else
                {
                    using (Pen p = new Pen(isBlackAndWhite ? Color.Black : Color, penWidth))
                    {
                        p.StartCap = LineCap.Square; p.EndCap = LineCap.Square;

                        Draw(g, context, new DrawBarWithPenFunction(p, p, p, myLayer.ChartColors, false));
                    }
                }
            }
		}

		public override PlotStyle PlotStyle
		{
			get
			{
				return Style;
			}

		}

		public static PlotStyle Style
		{
			get
			{
				// Each call builds a new PlotStyle, while the icon is shared.
				return new PlotStyle(new CreateBarPlot(), "Bar Plot", OurIcon);
			}
		}

		/// <summary>
		/// Loaded once from the embedded resource "BarPlotIcon.png" found relative to the BarPlot
		/// type.
		/// </summary>
		private static System.Drawing.Image OurIcon = new System.Drawing.Bitmap(typeof(BarPlot), "BarPlotIcon.png");

		[Serializable]
		private class CreateBarPlot : PlotCreator
		{
			public Plot CreatePlot(LayerObject owner, ChartDataSource dataSource, VisualObjectPriority priority)
			{
				// New bar plots start with black as the main colour and navy as the alternate.
				return new BarPlot(dataSource, owner, new Color[]{Color.Black, Color.Navy}, priority);
			}
		}

		/// <summary>
		/// Draws one bar with either the main or the alternate pen, as the caller's isAlternate
		/// flag selects.
		/// </summary>
		private class DrawBarWithAlternatingPensFunction : AlternateDrawBarFunction
		{
			private Pen myPen;
			private Pen myAlternatePen;
			private ChartColors myChartColors;
			private bool myIsHighlight;
			public DrawBarWithAlternatingPensFunction(Pen pen, Pen alternatePen, ChartColors chartColors, bool isHighlight)
			{
				myPen = pen;
				myAlternatePen = alternatePen;
				myChartColors = chartColors;
				myIsHighlight = isHighlight;
			}

			public void AlternateDrawBar(Graphics g, float open, float high, float low, float close, int x, int barWidth, bool isAlternate)
			{
				DrawBar(g, open, high, low, close, x, barWidth, isAlternate ? myAlternatePen : myPen);
			}

			void DrawBar(Graphics g, float open, float high, float low, float close, int x, int barWidth, Pen p)
			{
				// barWidth gets pixel-corrected, then halved to get the width on
				// either side of 'x'
				int calculatedBarWidth = DrawingTweaks.GetUsefulBarWidth(barWidth);

				// Integer halving: a corrected width of 7 gives ticks 3 pixels long on each side
				// of x.
				int halfBarWidth = calculatedBarWidth/2;

				// Each part is drawn only when its values are defined, so a bar missing open or
				// close still gets its high-low line.
				if (Value.IsDefined(open))
				{
					g.DrawLine(p, x - halfBarWidth, open, x, open);
				}

				if (Value.IsDefined(high) && Value.IsDefined(low))
				{
					g.DrawLine(p, x, high, x, low);
				}

				if (Value.IsDefined(close))
				{
					g.DrawLine(p, x, close, x + halfBarWidth, close);
				}
			}
		}//class

		private class DrawBarWithPenFunction : DrawBarFunction
		{
			private readonly Pen myUpPen;
			private readonly Pen myDnPen;
			private readonly Pen myNeutralPen;
			private readonly ChartColors myChartColors;
			private readonly bool myIsHighlight;

			public DrawBarWithPenFunction(Pen upPen, Pen dnPen, Pen neutralPen, ChartColors chartColors, bool isHighlight)
			{
				myUpPen = upPen;
				myDnPen = dnPen;
				myNeutralPen = neutralPen;
				myChartColors = chartColors;
				myIsHighlight = isHighlight;
			}

			public void DrawBar(Graphics g, float open, float high, float low, float close, int x, int barWidth)
			{
				// Values are screen y positions, where smaller is higher. Open drawn above close
				// (open < close) uses the down pen, open below close uses the up pen, and equal or
				// undefined values use the neutral pen.
				if (Value.IsDefined(open) && Value.IsDefined(close))
				{
					if (open < close)
						DrawBar(g, open, high, low, close, x, barWidth, myDnPen);
					else if (open > close)
						DrawBar(g, open, high, low, close, x, barWidth, myUpPen);
					else
						DrawBar(g, open, high, low, close, x, barWidth, myNeutralPen);
				}
				else
				{
					DrawBar(g, open, high, low, close, x, barWidth, myNeutralPen);
				}
			}

			/// <summary>
			/// Same geometry as DrawBar in the alternating function; only the pen choice differs.
			/// </summary>
			void DrawBar(Graphics g, float open, float high, float low, float close, int x, int barWidth, Pen p)
			{
				// barWidth is already a full-day "bar width" -- just make sure it's
				// an odd number of pixels wide, and divide by 2 to get the width on
				// either side of 'x'
				int calculatedBarWidth = DrawingTweaks.GetUsefulBarWidth(barWidth);

				int halfBarWidth = calculatedBarWidth/2;

				if (Value.IsDefined(open))
				{
					g.DrawLine(p, x - halfBarWidth, open, x, open);
				}

				if (Value.IsDefined(high) && Value.IsDefined(low))
				{
					g.DrawLine(p, x, high, x, low);
				}

				if (Value.IsDefined(close))
				{
					g.DrawLine(p, x, close, x + halfBarWidth, close);
				}
			}
		}
	}
}
