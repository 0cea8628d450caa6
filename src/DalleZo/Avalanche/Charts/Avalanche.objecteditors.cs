using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts {
    #region Charting
    public interface PlotCreator {
        /// <summary>
        /// The priority fixes how the new plot ranks against other visual objects.
        /// </summary>
        Plot CreatePlot(LayerObject owner, ChartDataSource dataSource, VisualObjectPriority priority);
    }
    #endregion Charting
    public interface ControlPoint {
        DateTime GetDateTime();
        double GetValue();
        void SetTo(DateTime dtValue, double Value);
    }
    /// <summary>
    /// Control points are moved in pixel coordinates. SetStartDrag must come before Move or
    /// MovePoint, and SetEndDrag ends the gesture.
    /// </summary>
    public interface ControlPoints {
        ControlPoint GetPoint(int Index);
        /// <summary>
        /// Returns the index of the hit point; the value for a miss is set by the implementation.
        /// </summary>
        int IsAnyHit(int x, int y);
        void Move(int x, int y);
        /// <summary>
        /// pt is the index of the point to move, as returned by IsAnyHit.
        /// </summary>
        void MovePoint(int x, int y, int pt);
        void SetStartDrag(int x, int y);
        void SetEndDrag();
        WithControlPoints Copy();
    }
    /// <summary>
    /// Later versions extend the interface so that older implementations stay valid.
    /// </summary>
    public interface ControlPoints2 : ControlPoints {
        bool IsMoving { get; }
    }
    public interface ControlPoints3 : ControlPoints2, ControlPoints {
        /// <summary>
        /// Moves by data coordinates instead of pixels.
        /// </summary>
        void Move(DateTime dt, double Value);
        void MovePoint(DateTime dt, double Value, int pt);
    }
    public interface DataPointValueProvider {
        double GetValue(DateTime t);
    }
    public enum DataInfoMode { JustInfo, Vertical, Cross, Horizontal,
        None = JustInfo, Bar = Vertical, All = Cross, Value = Cross }
    /// <summary>
    /// Where a new object goes: into a new pane, as an overlay with its own value scale, or into
    /// an existing layer. The windows name these three choices in their own words.
    /// </summary>
    public enum DefaultAddOption { addNewPane, addOverlay, addExistingLayer,
        NewPane = addNewPane, ToNewPane = addNewPane, DropDown = addNewPane, AddLayerToExistingPane = addNewPane, Ask = addNewPane,
        AsOverlay = addOverlay, Superpose = addOverlay, NewOverlayObject = addOverlay, NewLayer = addOverlay,
        ToExistingLayer = addExistingLayer, ExistingPane = addExistingLayer, NewTargetObject = addExistingLayer, LayerInPane = addExistingLayer }
    /// <summary>
    /// Indicator whether an object can be dragged via mouse
    /// </summary>
    public enum ECanDrag { No, Internal, System, None = No }
    public interface ExtendedTimeSeriesInfoAtTime {
        DataPointInfo[] ToDataPointInfoArray(string val, Color color);
        DataPointInfo[] ToDataPointInfoArray(TimeSeriesField fld, string val, Color color, bool withHeader);
        bool HasTimeToTakeValuesFromOverride { get; }
        DateTime TimeToTakeValuesFromOverride { get; }
        ExtendedTimeSeriesInfoAtTime AddSuffix(string s);
        ExtendedTimeSeriesInfoAtTime AddPrefix(string s);
        /// <summary>
        /// Combines two infos with a one-character operator.
        /// </summary>
        ExtendedTimeSeriesInfoAtTime Apply(char oper, ExtendedTimeSeriesInfoAtTime other);
    }
    /// <summary>
    /// This is a delegate to a function that returns a backgroundPaiter.
    /// With this, the Pane knows how to paint its background if needed, but doesn't
    /// own a backgroundPainter itself
    /// </summary>
    public delegate BackgroundPainter GetBackgroundPainterFunction();
    public delegate VisualObject GetVisualObjectFunction();
    /// <summary>
    /// Provide a level for a hline.
    /// If a Highligher is associated with a HorizontalLine it will call GetHorizontalLineLevel to get the level of the horizontal line.
    /// </summary>
    public interface HorizontalLineDataSource {
        /// <summary>
        /// Lets a highlighter ask for the current level of a horizontal line.
        /// </summary>
        double GetHorizontalLineLevel(HorizontalLine line);
    }
    public interface LayerObject : IDisposable, DomObject, Saveable, ManipulableObject {
        void OnConnected(Layer layer);
        void OnDisconnected();
        void OnSelected();
        void OnDeselected();
        Layer Layer { get; }
        string GetShortName();
        string GetLongName();

        /// <summary>
        /// First objects belonging to the layer object are aligned along the first time of the Layer. This would be for example the first time of the alert. All other objects are aligned alonf the LogicalTimeAxis.
        /// </summary>
        bool HasFirstTime { get; }
        VisualObject[] GetVisualObjects(); // Best would be probably to fetch them via a refplot specifically maintained for the visual objects
    }
    public interface LayerObjectWithHeader : LayerObject, IDisposable, DomObject, Saveable, ManipulableObject, WithHeaderCellLifecycleManagement {
        Header Header { get; }
        string GetCommonName();
    }
    public interface TimeScaleOrnament {
        void Render(TimeScale scale, Graphics g, RenderingContext context, TimeScaleRenderingContext context2);
    }

    public interface UserEnterableObject {
        bool IsUserEntered { get; set; }
    }
    public delegate void ValueScaleGenerationModificationRequestedHandler(ValueScale valueScale);
    public enum ValueScalePos { LeftOfLayerGroup, RightOfLayerGroup }
    public enum ValueScaleType { Linear, Logarithmic, Log = Logarithmic }
    /// <summary>
    /// Formats a time using the given offset from UTC.
    /// </summary>
    public delegate string TimeFormatter(DateTime t, TimeSpan utcOffset);
}
