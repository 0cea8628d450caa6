/*
 * Abstract chart plot that draws one data source's time series with a primary and an alternate
 * color. The constructor takes a reference on the data source and pulls the series, format
 * definition and time-zone offset from it. OnConnected registers these with a layer and
 * OnDisconnected removes them again. Series events arrive through EventBinder and become whole or
 * date-ranged layer refreshes, colors persist as versioned XML, and Dispose releases the four
 * references.
 */
using System;
using System.Xml;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using System.Drawing;
using System.Runtime.Serialization;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts {
  [Serializable]
  public abstract class SimplePlotBase : Colored, AlternateColored, Plot, VisualObject, IDisposable, DomObject, IDeserializationCallback, ChartDataSourceSupplier {
    public event ColoredChanged ColoredChanged;
    public event AlternateColoredChanged AlternateColoredChanged;

    public abstract PlotStyle PlotStyle { get; }
    public abstract Layer Layer { get; }

    public abstract void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused);
    public abstract bool IsHitAt(int x, int y, Graphics g, LayerRenderingContext context);
    public abstract DoubleRange GetVisibleDataRange(Graphics g, RenderingContext context, DateTime from, DateTime to);
    /// <summary>
    /// Dispose lowers the counts of all four objects taken here: the data source and the three it
    /// supplies.
    /// </summary>
    protected SimplePlotBase(ChartDataSource dataSource) {
      Param.NotNull(dataSource);
      myDataSource = dataSource;
      myDataSource.IncrementRefCount();

      myTimeSeries = dataSource.GetTimeSeries();
      myFormatDef = dataSource.GetFormatDef();
      myTimeZoneOffset = dataSource.GetTimeZoneOffset();
    }

    /// <summary>
    /// Element 0 is the primary color and element 1, when present, the alternate: {Red} gives Red
    /// twice, {Red, Blue} gives Red and Blue, and later elements are ignored.
    /// </summary>
    protected void SetColorWithAlternate(Color[] colorWithAlternate) {
      myColor = colorWithAlternate[0];
      if (colorWithAlternate.Length > 1) {
        myAlternateColor = colorWithAlternate[1];
      } else {
        myAlternateColor = myColor;
      }
    }

    /// <summary>
    /// this(dataSource) runs first, so the data source reference is taken before the reader is
    /// checked. Version 1 has no AlternateColor element, so the primary color fills it, and Save
    /// always writes version 2.
    /// </summary>
    protected SimplePlotBase(ChartDataSource dataSource, XmlReader reader, IdToObjectMap sharedObjects): this(dataSource) {
      Param.NotNull(dataSource, reader, sharedObjects);
      using (XmlReadBlock block = new XmlReadBlock(reader, "Plot")) {
        int version = int.Parse(block.GetAttribute("Version"));
        Param.Check(version >= 1 && version <= 2 );

        myColor = XmlUtils.ReadColorElement(reader, "Color");
        if (version >= 2) {
          myAlternateColor = XmlUtils.ReadColorElement(reader, "AlternateColor");
        } else {
          myAlternateColor = myColor;
        }
      }
    }

    public virtual void Save(XmlWriter writer, ObjectToIdMap sharedObjects) {
      using (XmlWriteBlock block = new XmlWriteBlock(writer, "Plot")) {
        writer.WriteAttributeString("Version", "2");

        XmlUtils.WriteColorElement(writer, "Color", myColor);
        XmlUtils.WriteColorElement(writer, "AlternateColor", myAlternateColor);
      }
    }

    public Color Color {
      get {
        return getColor();
      }

      // Assigning an equal color does nothing, and a change makes the layer redraw before
      // ColoredChanged fires. The test reads the stored field, not getColor.
      set {
        if (myColor != value) {
          myColor = value;
          if (Layer != null) {
            Layer.OnDataChanged();
          }
          FireColorChanged(value);
        }
      }
    }

    protected void FireColorChanged(Color color) {
      if (ColoredChanged != null) {
        ColoredChanged(this, color);
      }
    }

    public virtual bool IsColored {
      get { return true; }
    }

    public Color AlternateColor {
      get {
        return getAlternateColor();
      }

      set {
        if (myAlternateColor != value) {
          myAlternateColor = value;
          if (Layer != null) {
            Layer.OnDataChanged();
          }
          FireAlternateColorChanged(value);
        }
      }
    }

    protected void FireAlternateColorChanged(Color color) {
      if (AlternateColoredChanged != null) {
        AlternateColoredChanged(this, color);
      }
    }

    /// <summary>
    /// False by default, unlike IsColored; it is virtual so a subclass can report otherwise.
    /// </summary>
    public virtual bool IsAlternateColored {
      get {
        return false;
      }
    }

    protected virtual Color getColor() {
      return myColor;
    }

    protected virtual Color getAlternateColor() {
      return myAlternateColor;
    }

    public ChartDataSource ChartDataSource {
      get {
        return myDataSource;
      }
    }

    void IDeserializationCallback.OnDeserialization(Object sender) {
      OnDeserialization();
    }
    /// <summary>
    /// The NonSerialized series, offset and format definition come back null, so they are fetched
    /// again and the data source count is raised as in the constructor. A restored layer gets the
    /// same registrations as in OnConnected except the ornament, and handlers are bound last.
    /// </summary>
    protected virtual void OnDeserialization() {
      myDataSource.IncrementRefCount();
      myTimeSeries = myDataSource.GetTimeSeries();
      myFormatDef = myDataSource.GetFormatDef();
      myTimeZoneOffset = myDataSource.GetTimeZoneOffset();

      if (myLayer != null) {
        myLayer.AddTimeline(myTimeSeries);
        myLayer.AddTimeZoneOffset(myTimeZoneOffset, myPriority);
        myLayer.AddFormatDef(myFormatDef, myPriority);
      }

      BindEventHandlers();
    }

    public LayerObject Owner {
      get {
        return myOwner;
      }
    }
    public void GetMargins(Graphics g, RenderingContext context, out float top, out float bottom) {
      top = bottom = 0f;
    }

    /// <summary>
    /// OnDisconnected removes these using the same objects, priority and ornament, so none of them
    /// should change while the plot is connected.
    /// </summary>
    public void OnConnected(Layer layer) {
      myLayer = layer;
      myLayer.AddTimeline(myTimeSeries);
      myLayer.AddTimeZoneOffset(myTimeZoneOffset, myPriority);
      myLayer.AddFormatDef(myFormatDef, myPriority);
      if (myOrnament != null) {
        myLayer.AddValueScaleOrnament(myOrnament, this);
      }
    }

    /// <summary>
    /// Requires a prior OnConnected, otherwise myLayer is null and this throws; clearing myLayer
    /// makes the change handlers stop refreshing.
    /// </summary>
    public void OnDisconnected() {
      myLayer.RemoveTimeline(myTimeSeries);
      myLayer.RemoveTimeZoneOffset(myTimeZoneOffset, myPriority);
      myLayer.RemoveFormatDef(myFormatDef, myPriority);

      if (myOrnament != null) {
        myLayer.RemoveValueScaleOrnament(myOrnament, this);
      }
      myLayer = null;
    }

    /// <summary>
    /// The handlers below carry ListensTo with the myTimeSeries field and an event name; Bind and
    /// Unbind are given typeof(SimplePlotBase), the type that declares them.
    /// </summary>
    protected virtual void BindEventHandlers() {
      EventBinder.Bind(this, typeof(SimplePlotBase));
    }

    public virtual void Dispose() {
      EventBinder.Unbind(this, typeof(SimplePlotBase));

      myTimeSeries.DecrementRefCount();
      myFormatDef.DecrementRefCount();
      myTimeZoneOffset.DecrementRefCount();
      myDataSource.DecrementRefCount();
    }

    /// <summary>
    /// Passed on only when all fields changed or IsRelevantField accepts the field, and by default
    /// it accepts every field.
    /// </summary>
    [ListensTo("myTimeSeries", "BarsInRangeChanged")]
    void OnBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField) {
      if (changedField == StandardFields.All || IsRelevantField(changedField)) {
        OnInputSeriesChanged(from, to);
      }
    }

    protected virtual bool IsRelevantField(TimeSeriesField field) {
      return true;
    }

    /// <summary>
    /// Timeline, field-set and identity changes refresh the whole layer, not a date range.
    /// </summary>
    [ListensTo("myTimeSeries", "TimelineChanged")]
    void OnTimelineChanged(Timeline source, DateTime from, DateTime to) {
      OnInputSeriesChanged();
    }

    [ListensTo("myTimeSeries", "FieldsChanged")]
    void OnFieldsChanged(TimeSeries source) {
      OnInputSeriesChanged();
    }

    [ListensTo("myTimeSeries", "TimelineIdentityChanged")]
    void OnIdentityChanged(Timeline source) {
      OnInputSeriesChanged();
    }

    /// <summary>
    /// Both overloads do nothing while the plot has no layer.
    /// </summary>
    protected virtual void OnInputSeriesChanged() {
      if (myLayer != null) {
        myLayer.OnDataChanged();
      }
    }

    protected virtual void OnInputSeriesChanged(DateTime from, DateTime to) {
      if (myLayer != null) {
        myLayer.OnDataChanged(from, to);
      }
    }

    /// <summary>
    /// False for a null owner or for one that is not a UserEnterableObject.
    /// </summary>
    private static bool IsUserEntered(LayerObject obj) {
      UserEnterableObject uEObj = obj as UserEnterableObject;
      return (uEObj != null && uEObj.IsUserEntered);
    }

    /// <summary>
    /// Needs a connected layer, since the ornament types come from myLayer's chart colors.
    /// </summary>
    protected OrnamentType GetOrnamentType() {
      if (IsUserEntered(myOwner)) {
        return myLayer.ChartContext.ChartColors.UserEnteredObjectOrnamentType;
      } else {
        return myLayer.ChartContext.ChartColors.NonUserEnteredObjectOrnamentType;
      }
    }
    
    protected Color myColor;
    protected LayerObject myOwner;
    [NonSerialized]
    protected TimeSeries myTimeSeries;
    
    protected Layer myLayer;
    [NonSerialized]
    protected TimeZoneOffset myTimeZoneOffset;
    [NonSerialized]
    protected LiveFormatDef myFormatDef;
    protected VisualObjectPriority myPriority;
    protected TextualValueScaleOrnament myOrnament;
    protected Color myAlternateColor;
    private ChartDataSource myDataSource;
  }
}
