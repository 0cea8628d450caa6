/*
 * Holds chart appearance settings: line styles, grid, value scale, axis options and the global
 * colors and fonts. ChartSettings is the root object. Its constructor registers one FireChanged
 * delegate on the X axis, Y axis and grid settings, and those objects pass it on to their nested
 * line settings. As a result, a change anywhere in the tree raises
 * ChartSettings.OnPropertyChangedEvent. Most setters notify only when the stored value actually
 * changes. BeginUpdate suppresses root notifications until EndUpdate, which raises exactly one.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using DalleZo.Utility;


namespace DalleZo.Avalanche.OptionSource
{
	public enum EChartGridStyle
	{
		Horizontal,
		Vertical,
		Both,
		None
	}

	public enum EChartValueScaleType
	{
		AutoFit,
		FixedStep
	}

	public enum EUpDownType
	{
		Decimal,
		Binary,
		Integer,
		Price,
		Date,
		Volatility
	}

	public enum EChartXAxisDockStyle
	{
		Top,
		Bottom,
	}

	public enum EChartYAxisDockStyle
	{
		Left,
		Right
	}

	/// <summary>
	/// Raised by ChartValueScaleSettings with itself as the argument when ValueScaleType changes,
	/// just before the general parameterless change notification.
	/// </summary>
	public delegate void OnValueScaleTypeChangedHandler(ChartValueScaleSettings ValueScaleSettings);



	/// <summary>
	/// Describes one drawn line. Each setter compares against the stored field and raises
	/// OnPropertyChangedEvent only on a real change.
	/// </summary>
	public class ChartLineSettings : IChartPropertyChangeNotificator
	{
		private Color			myColor;
		private System.Drawing.Drawing2D.DashStyle myDashStyle;
		private int				myWidth;
		public event VoidFunction OnPropertyChangedEvent;

		/// <summary>
		/// Default line: black, solid, width 1, visible.
		/// </summary>
		public ChartLineSettings()
			: this(Color.Black, System.Drawing.Drawing2D.DashStyle.Solid, 1)
		{
		}

		/// <summary>
		/// The field initializer runs for both constructors, so every line starts visible.
		/// </summary>
		private bool myIsVisible = true;


		public ChartLineSettings(Color color, System.Drawing.Drawing2D.DashStyle dashStyle, int width)
		{
			myColor = color;
			myDashStyle = dashStyle;
			myWidth = width;
		}

		#region  Properties

		public Color Color
		{
			get	
			{ 
				// An unset color (Color.Empty) reads back as black, but the field keeps Empty.
				// Assigning Color.Black to such a line therefore counts as a change and fires.
				if (this.myColor != Color.Empty) return this.myColor;
				return Color.Black;
			}
			set 
			{ 
				if (myColor != value)
				{
					myColor = value; 
					FireChanged();
				}
			}
		}

		public System.Drawing.Drawing2D.DashStyle DashStyle
		{
			get	{ return this.myDashStyle; }
			set 
			{ 
				if (myDashStyle != value)
				{
					myDashStyle = value; 
					FireChanged();
				}
			}
		}

		public int Width
		{
			get	{ return this.myWidth; }
			set 
			{ 
				// Negative widths are clamped to 0 before the comparison. For example, setting -3
				// on a line whose width is already 0 stores nothing new and raises nothing.
				if (value < 0) value = 0;
				if (myWidth != value)
				{
					myWidth = value; 
					FireChanged();
				}
			}
		}

		public bool Visible
		{
			get	{ return this.myIsVisible; }
			set 
			{ 
				if (myIsVisible != value)
				{
					myIsVisible = value; 
					FireChanged();
				}
			}
		}

		/// <summary>
		/// Each read builds a new Pen from the stored color, width and dash style; Visible is not
		/// applied. Pen is IDisposable, so the caller owns each returned instance.
		/// </summary>
		public Pen Pen
		{
			get
			{
				Pen pen = new Pen(myColor, myWidth);
				pen.DashStyle = myDashStyle;
				return pen;
			}
		}

		#endregion Properties


		private void FireChanged()
		{
			if (OnPropertyChangedEvent != null) OnPropertyChangedEvent();
		}


		/// <summary>
		/// Handlers are added, not replaced. Registering the same handler twice makes it run twice
		/// per change.
		/// </summary>
		public void SetPropertyChangedHandler(VoidFunction OnPropertyChangedHandler)
		{
			OnPropertyChangedEvent += OnPropertyChangedHandler;
		}
	}

	public class ChartGridSettings : IChartPropertyChangeNotificator
	{
		private EChartGridStyle	myGridStyle = EChartGridStyle.Both;
		private ChartLineSettings	myHorizontalLine;
		private ChartLineSettings	myVerticalLine;
		/// <summary>
		/// Default alternative color for the grid; it changes only through the AlternativeColor
		/// setter.
		/// </summary>
		private Color			myAlternativeColor = Color.FromArgb(250,250,255);
		public event VoidFunction OnPropertyChangedEvent;

		public ChartGridSettings()
		{
			// Both grid lines start light gray, dotted and one pixel wide.
			myHorizontalLine = new ChartLineSettings(Color.FromArgb(211,211,211), System.Drawing.Drawing2D.DashStyle.Dot, 1);
			myVerticalLine   = new ChartLineSettings(Color.FromArgb(211,211,211), System.Drawing.Drawing2D.DashStyle.Dot, 1);
		}

		#region  Properties

		public EChartGridStyle GridStyle
		{
			get	{ return this.myGridStyle; }
			set 
			{ 
				if (myGridStyle != value)
				{
					myGridStyle = value; 
					FireChanged();
				}
			}
		}

		/// <summary>
		/// Only a getter is exposed, so the line objects wired in SetPropertyChangedHandler are the
		/// ones callers modify.
		/// </summary>
		public ChartLineSettings HorizontalLine
		{
			get	{ return this.myHorizontalLine; }
		}

		public ChartLineSettings VerticalLine
		{
			get	{ return this.myVerticalLine; }
		}

		public Color AlternativeColor
		{
			get	{ return this.myAlternativeColor; }
			set 
			{ 
				if (myAlternativeColor != value)
				{
					myAlternativeColor = value; 
					FireChanged();
				}
			}
		}

		#endregion Properties

		private void FireChanged()
		{
			if (OnPropertyChangedEvent != null) OnPropertyChangedEvent();
		}

		
		public void SetPropertyChangedHandler(VoidFunction OnPropertyChangedHandler)
		{
			// The same handler is also passed to both line objects. A change to either line's
			// color, style, width or visibility then reaches the subscriber just like a grid-level
			// change.
			OnPropertyChangedEvent += OnPropertyChangedHandler;

			myHorizontalLine.SetPropertyChangedHandler(OnPropertyChangedHandler);
			myVerticalLine.SetPropertyChangedHandler(OnPropertyChangedHandler);
		}
	}


	/// <summary>
	/// Value range, scale type and display unit of a chart scale, plus a ValueFormatter whose unit
	/// follows ValueScaleUnit.
	/// </summary>
	public class ChartValueScaleSettings : IChartPropertyChangeNotificator
	{
		/// <summary>
		/// MinValue and MaxValue start at 0 and are set independently; the setters accept any pair
		/// of values.
		/// </summary>
		private double			myMinValue;
		private double			myMaxValue;
		private EChartValueScaleType myValueScaleType = EChartValueScaleType.AutoFit;
		private EUpDownType		myValueScaleUnit = EUpDownType.Decimal;
		private ValueFormatter	myValueFormatter;
		
		public event OnValueScaleTypeChangedHandler OnValueScaleTypeChangedEvent;
		public event VoidFunction OnPropertyChangedEvent;


		public ChartValueScaleSettings()
		{
			// The formatter is created with the default Decimal unit. Later unit changes are
			// pushed to it by the ValueScaleUnit setter.
			myValueFormatter = new ValueFormatter(myValueScaleUnit);
		}

		public EChartValueScaleType ValueScaleType
		{
			get { return this.myValueScaleType; }
			set 
			{ 
				if (myValueScaleType != value)
				{
					myValueScaleType = value;
					// The typed event fires before FireChanged. A listener subscribed to both sees
					// the scale-type notification first.
					if (OnValueScaleTypeChangedEvent != null) OnValueScaleTypeChangedEvent(this);
					FireChanged();
				}
			}
		}

		#region  Properties

		public double MinValue
		{
			get	{ return this.myMinValue; }
			set 
			{ 
				if (myMinValue != value)
				{
					myMinValue = value; 
					FireChanged();
				}
			}
		}

		public double MaxValue
		{
			get	{ return this.myMaxValue; }
			set 
			{ 
				if (myMaxValue != value)
				{
					myMaxValue = value; 
					FireChanged();
				}
			}
		}

		public EUpDownType ValueScaleUnit
		{
			get	{ return this.myValueScaleUnit; }
			set 
			{ 
				if (myValueScaleUnit != value)
				{
					myValueScaleUnit = value;
					// Keeps the exposed formatter's unit equal to ValueScaleUnit, so formatting
					// through ValueFormatter always uses the current unit.
					myValueFormatter.ValueUnit = myValueScaleUnit;
					FireChanged();
				}
			}
		}

		public ValueFormatter ValueFormatter
		{
			get	{ return this.myValueFormatter; }
		}

		#endregion Properties

		/// <summary>
		/// Protected so that setters in the axis subclasses raise the same event.
		/// </summary>
		protected void FireChanged()
		{
			if (OnPropertyChangedEvent != null) OnPropertyChangedEvent();
		}

		
		/// <summary>
		/// Virtual so that ChartAxisSettings can also register the handler on its axis line.
		/// </summary>
		public virtual void SetPropertyChangedHandler(VoidFunction OnPropertyChangedHandler)
		{
			OnPropertyChangedEvent += OnPropertyChangedHandler;
		}
	}


	
	/// <summary>
	/// Adds axis-line styling, a parent-back-color flag, auto sizing and margins to the value scale
	/// settings.
	/// </summary>
	public class ChartAxisSettings : ChartValueScaleSettings
	{
		private ChartLineSettings myLineSettings;
		private bool myUseParentBackColor;
		private int myMargin;
		private bool myAutoSize = true;
		/// <summary>
		/// MarginPercent defaults to 10 and Margin to 0; nothing in this class relates the two
		/// values.
		/// </summary>
		private double myMarginPercent = 10;

		public ChartAxisSettings()
		{
			myLineSettings = new ChartLineSettings();
			// Axis line defaults are silver, solid, width 1. The color is set before any handler
			// exists, so no notification is raised.
			myLineSettings.Color = Color.Silver;
		}

		#region  Properties

		public ChartLineSettings Line
		{
			get	{ return this.myLineSettings; }
		}

		public bool UseParentBackColor
		{
			get	{ return this.myUseParentBackColor; }
			set 
			{ 
				if (myUseParentBackColor != value)
				{
					myUseParentBackColor = value; 
					FireChanged();
				}
			}
		}

		public bool AutoSize
		{
			get	{ return this.myAutoSize; }
			set 
			{ 
				if (myAutoSize != value)
				{
					myAutoSize = value; 
					FireChanged();
				}
			}
		}

		public double MarginPercent
		{
			get	{ return this.myMarginPercent; }
			set 
			{ 
				if (myMarginPercent != value)
				{
					myMarginPercent = value; 
					FireChanged();
				}
			}
		}

		public int Margin
		{
			get	{ return this.myMargin; }
			set 
			{ 
				if (myMargin != value)
				{
					myMargin = value; 
					FireChanged();
				}
			}
		}


		#endregion Properties

		public override void SetPropertyChangedHandler(VoidFunction OnPropertyChangedHandler)
		{
			// The base call subscribes to the axis's own property changes; the next line covers
			// changes to the axis line.
			base.SetPropertyChangedHandler(OnPropertyChangedHandler);
			myLineSettings.SetPropertyChangedHandler(OnPropertyChangedHandler);
		}
	}

	public class ChartXAxisSettings : ChartAxisSettings
	{
		/// <summary>
		/// Public constant exposed for layout code; nothing in this class reads it.
		/// </summary>
		public const int XAxisMinHeight = 20;
		/// <summary>
		/// Not initialized, so X axes start docked to Top, the first enum member.
		/// </summary>
		private EChartXAxisDockStyle myDock;


		#region  Properties

		public EChartXAxisDockStyle AxisDock
		{
			get	{ return this.myDock; }
			set 
			{ 
				if (myDock != value)
				{
					myDock = value; 
					FireChanged();
				}
			}
		}

		#endregion Properties

	
	}

	public class ChartYAxisSettings : ChartAxisSettings
	{
		public const int YAxisMinWidth = 50;


		#region  Properties

		/// <summary>
		/// The backing field is declared below; field order has no effect on initialization here.
		/// </summary>
		public EChartYAxisDockStyle AxisDock
		{
			get	{ return this.myDock; }
			set 
			{ 
				if (myDock != value)
				{
					myDock = value; 
					FireChanged();
				}
			}
		}

		#endregion Properties

		/// <summary>
		/// Y axes start docked on the right.
		/// </summary>
		private EChartYAxisDockStyle myDock = EChartYAxisDockStyle.Right;


	}

	/// <summary>
	/// Root of the settings tree. All nested changes funnel into its FireChanged, and bulk updates
	/// are gated here.
	/// </summary>
	public class ChartSettings : IDisposable
	{
		public const int ActiveSelectionXDistance = 3;
		public const int ActiveSelectionYDistance = 3;
		public event VoidFunction OnPropertyChangedEvent;

		private Color[] myAutoAssignColors;
		private Color	myBackgroundColor;
		private Color	myForegroundColor;
		private Color   mySelectedObjectHighlightColor;
		private Color   mySelectedPanelHighlightColor;
		private Color	myCrosshairsColor;
		private Color	myMarkerColor;
		private Color	myTitleForeColor;
		private Color	myTitleBackColor;
		private Font	myFont;
		private Font	myDataViewFont;
		private Font	myTitleFont;
		/// <summary>
		/// Tracking starts in Cross mode. The colors start as Color.Empty, and the fonts stay null
		/// until they are assigned.
		/// </summary>
		private EDataInfoMode	myTrackingMode = EDataInfoMode.Cross;
		private EAxisTitlesStyle myAxisTitleStyle;
		private EChartHeadersLayout myShowingHeaders;
		private bool	myDrawSelectionRectangles;
		private ChartXAxisSettings myXAxisSettings;
		private ChartYAxisSettings myYAxisSettings;
		private ChartGridSettings myGridSettings;
		
		/// <summary>
		/// While true, FireChanged returns at once. Notifications are dropped, not queued, and
		/// EndUpdate raises one on their behalf.
		/// </summary>
		private bool myIsBulkUpdateInProgress;

		public ChartSettings(ChartXAxisSettings xAxisSettings, ChartYAxisSettings yAxisSettings, ChartGridSettings gridSettings)
		{
			// One delegate instance is shared by the whole tree, so every nested change calls this
			// object's FireChanged.
			VoidFunction handler = new VoidFunction(FireChanged);

			myXAxisSettings = xAxisSettings;
			// All three arguments must be non-null; a null one throws NullReferenceException at
			// its SetPropertyChangedHandler call.
			myXAxisSettings.SetPropertyChangedHandler(handler);
			myYAxisSettings = yAxisSettings;
			myYAxisSettings.SetPropertyChangedHandler(handler);
			myGridSettings = gridSettings;
			myGridSettings.SetPropertyChangedHandler(handler);
		}

	
		private void FireChanged()
		{
			if (myIsBulkUpdateInProgress) return;
			if (OnPropertyChangedEvent != null) OnPropertyChangedEvent();
		}

		#region  Properties

		/// <summary>
		/// This is a single flag, not a counter. With nested Begin/Begin/End/End, the inner
		/// EndUpdate already re-enables notifications and fires.
		/// </summary>
		public void BeginUpdate()
		{
			myIsBulkUpdateInProgress = true;
		}

		public void EndUpdate()
		{
			myIsBulkUpdateInProgress = false;
			// Fires once even if nothing changed during the update.
			FireChanged();
		}
		public Color[] AutoAssignColors
		{
			get	{ return this.myAutoAssignColors; }
			// The array is stored as given, with no comparison and no change notification.
			set { myAutoAssignColors = value;
			}
		}

		public ChartXAxisSettings XAxisSettings
		{
			get	{ return this.myXAxisSettings; }
		}

		public ChartYAxisSettings YAxisSettings
		{
			get	{ return this.myYAxisSettings; }
		}

		public ChartGridSettings GridSettings
		{
			get	{ return this.myGridSettings; }
		}

		public Color ForegroundColor
		{
			get	{ return this.myForegroundColor; }
			set 
			{ 
				if (myForegroundColor != value)
				{
					myForegroundColor = value; 
					FireChanged();
				}
			}
		}

		public Color BackgroundColor
		{
			get	{ return this.myBackgroundColor; }
			set 
			{ 
				if (myBackgroundColor != value)
				{
					myBackgroundColor = value; 
					FireChanged();
				}
			}
		}

		public Color SelectedObjectHighlightColor
		{
			get	{ return this.mySelectedObjectHighlightColor; }
			set 
			{ 
				if (mySelectedObjectHighlightColor != value)
				{
					mySelectedObjectHighlightColor = value; 
					FireChanged();
				}
			}
		}

		public Color SelectedPanelHighlightColor
		{
			get	{ return this.mySelectedPanelHighlightColor; }
			set 
			{ 
				if (mySelectedPanelHighlightColor != value)
				{
					mySelectedPanelHighlightColor = value; 
					// The value is always stored, but it only triggers a notification while
					// selection rectangles are drawn.
					if (myDrawSelectionRectangles) FireChanged();
				}
			}
		}

		public Color CrosshairsColor
		{
			get	{ return this.myCrosshairsColor; }
			set 
			{ 
				if (myCrosshairsColor != value)
				{
					myCrosshairsColor = value; 
					FireChanged();
				}
			}
		}

		public Color MarkerColor
		{
			get	{ return this.myMarkerColor; }
			set 
			{ 
				if (myMarkerColor != value)
				{
					myMarkerColor = value; 
					FireChanged();
				}
			}
		}

		public Color TitleForegroundColor
		{
			get	{ return this.myTitleForeColor; }
			set 
			{ 
				if (myTitleForeColor != value)
				{
					myTitleForeColor = value; 
					FireChanged();
				}
			}
		}

		public Color TitleBackgroundColor
		{
			get	{ return this.myTitleBackColor; }
			set 
			{ 
				if (myTitleBackColor != value)
				{
					myTitleBackColor = value; 
					FireChanged();
				}
			}
		}

		public bool DrawSelectionRectangles
		{
			get	{ return this.myDrawSelectionRectangles; }
			set 
			{ 
				if (myDrawSelectionRectangles != value)
				{
					myDrawSelectionRectangles = value; 
					FireChanged();
				}
			}
		}

		public Font Font
		{
			get	{ return this.myFont; }
			set
			{
				if (myFont != null) myFont.Dispose();
				// Stores a new Font built from the value's name, size and style, so the caller
				// keeps ownership of the font it passed. The previous stored font is disposed
				// first. This setter always fires, even for an equal font, and a null value throws
				// at value.Name.
				myFont = new Font(value.Name, value.Size, value.Style);
				FireChanged();
			}
		}

		public Font DataViewFont
		{
			get	{ return this.myDataViewFont; }
			set
			{
				if (myDataViewFont != null) myDataViewFont.Dispose();
				// Same copy-and-dispose pattern as Font, applied to the data view font.
				myDataViewFont = new Font(value.Name, value.Size, value.Style);
				FireChanged();
			}
		}

		public Font TitleFont
		{
			get	{ return this.myTitleFont; }
			set
			{
				if (myTitleFont != null) myTitleFont.Dispose();
				// Same copy-and-dispose pattern as Font, applied to the title font.
				myTitleFont = new Font(value.Name, value.Size, value.Style);
				FireChanged();
			}
		}

		public Font ActiveTitleFont
		{
			// When the axis title style is Labels, the general Font is returned; any other style
			// returns TitleFont. Either may still be null if it was never assigned.
			get	{ return (myAxisTitleStyle != EAxisTitlesStyle.Labels ? myTitleFont : myFont); }
		}

		public EDataInfoMode TrackingMode
		{
			get	{ return this.myTrackingMode; }
			set 
			{ 
				if (myTrackingMode != value)
				{
					myTrackingMode = value; 
					FireChanged();
				}
			}
		}

		public EAxisTitlesStyle AxisTitleStyle
		{
			get	{ return this.myAxisTitleStyle; }
			set
			{
				if (myAxisTitleStyle != value)
				{
					myAxisTitleStyle = value;
					FireChanged();
				}
			}
		}

		public EChartHeadersLayout ShowingHeaders
		{
			get	{ return this.myShowingHeaders; }
			set 
			{ 
				if (myShowingHeaders != value)
				{
					myShowingHeaders = value; 
					FireChanged();
				}
			}
		}

		#endregion Properties


		#region IDisposable Members

		public void Dispose()
		{
			// Releases the font stored by the Font setter.
			if (myFont != null) myFont.Dispose();
		}

		#endregion
	}

}
