using System;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Xml.Serialization;

using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;

using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts
{
  [Serializable]
  public struct LineLikePlotAdditionalSettings : AdditionalSettings, Saveable
  {
    public static readonly string Name = "LineLikePlotSettings";
    public readonly DashStyle PenDashStyle;
    public readonly float PenWidth;

    public LineLikePlotAdditionalSettings(DashStyle penDashStyle, float penWidth)
    {
      PenDashStyle = penDashStyle;
      PenWidth = penWidth;
    }

    public void Save(XmlWriter writer, ObjectToIdMap sharedObjects,
                     DalleZo.Utility.Undo.ObjectPathManager pathManager)
    {
      using (var block = new XmlWriteBlock(writer, "LineLikePlotSettings"))
      {
        writer.WriteAttributeString("Version", "1");
        XmlUtils.WriteIntElement(writer, "PenStyle", (int)PenDashStyle);
        XmlUtils.WriteFloatElement(writer, "PenWidth", PenWidth);
      }
    }

    public LineLikePlotAdditionalSettings(XmlReader reader)
    {
      using (var block = new XmlReadBlock(reader, "LineLikePlotSettings"))
      {
        // Only version 1 exists; the value is read but not branched on.
        int version = int.Parse(block.GetAttribute("Version"));

        PenDashStyle = (DashStyle)XmlUtils.ReadIntElement(reader, "PenStyle");
        PenWidth = XmlUtils.ReadFloatElement(reader, "PenWidth");
      }
    }

    public string GetName()
    {
      return Name;
    }
  }


  /// <summary>
  /// Represents a underlying plot for a simple line visual object, sort of
  /// an oscillator that look back and forth in time series.
  /// </summary>
  [Serializable]
  public abstract class LineLikePlot : SingleFieldPlot,
                                       LineConfigurablePlot,
                                       LineWidthConfigurablePlot,
                                       ObjectWithAPropertiesDialog,
                                       WithAdditionalSettings
  {
    /// <summary>
    /// Not referenced by the shown code.
    /// </summary>
    private const int MAX_LOOK_BACK = 100;

    //--- Visual settings.
    protected DashStyle myPenDashStyle;
    protected float myPenWidth = 2.0f;

    #region Construction - sets to the default.

    ///<summary>
    /// Creates new LinePlot.
    ///</summary>
    ///<param name="dataSource">ChartDataSource used for time series.</param>
    /// 
    ///<param name="field">TimeSeriesField for the time series.</param>
    /// 
    ///<param name="owner">LayerObject with value scale.</param>
    /// 
    ///<param name="priority">VisualObjectPriority.</param>
    /// 
    ///<param name="reader">(SavedData) XmlReader.</param>
    /// 
    ///<param name="sharedObjects">(SavedData) Shared objects.</param>
    protected LineLikePlot(ChartDataSource dataSource,
                           TimeSeriesField field,
                           LayerObject owner,
                           VisualObjectPriority priority,

                           //--- Type-Specific serialization.
                           XmlReader reader, IdToObjectMap sharedObjects)
      : base(dataSource, field, owner, priority, reader, sharedObjects)
    {
      // Saved data without a LineLikePlot block falls back to a solid 2-pixel pen.
      if (reader.IsStartElement("LineLikePlot"))
      {
        using (var block = new XmlReadBlock(reader, "LineLikePlot"))
        {
          //--- We only need Version 1.
          int version = int.Parse(block.GetAttribute("Version"));

          myPenDashStyle = (DashStyle)XmlUtils.ReadIntElement(reader, "PenStyle");
          myPenWidth = XmlUtils.ReadFloatElement(reader, "PenWidth");
        }
      }
      else
      {
        myPenDashStyle = DashStyle.Solid;
        myPenWidth = 2.0f;
      }
    }

    ///<summary>
    /// Creates a new, fresh LinePlot.
    ///</summary>
    /// <param name="dataSource">ChartDataSource used for time series.</param>
    /// <param name="field">TimeSeriesField for the time series.</param>
    /// <param name="owner">LayerObject with value scale.</param>
    /// <param name="colorWithAlternate">Plot color.</param>
    /// <param name="priority">VisualObjectPriority.</param>
    protected LineLikePlot(ChartDataSource dataSource,
                           TimeSeriesField field,
                           LayerObject owner,
                           Color[] colorWithAlternate,
                           VisualObjectPriority priority)
      : base(dataSource, field, owner, colorWithAlternate, priority)
    {
    }

    #endregion Construction.

    #region Serialization.

    /// <summary>
    /// Base data is written first because the reading constructor consumes base data before looking
    /// for the LineLikePlot element.
    /// </summary>
    public override void Save(XmlWriter writer, ObjectToIdMap sharedObjects)
    {
      //--- Let SingleFieldPlot implementation be saved first.
      base.Save(writer, sharedObjects);

      using (var block = new XmlWriteBlock(writer, "LineLikePlot"))
      {
        writer.WriteAttributeString("Version", "1");
        XmlUtils.WriteIntElement(writer, "PenStyle", (int)(myPenDashStyle));
        XmlUtils.WriteFloatElement(writer, "PenWidth", myPenWidth);
      }
    }

    #endregion Serialization.

    /// <summary>
    /// Specifies the look-back constraints imposed by the control plot.
    /// </summary>
    /// <returns>Number of bars.</returns>
    protected override int GetLeftLineDataSearch()
    {
      // Ten bars of look-back keep the first segment entering from off-screen when the view starts
      // between points.
      return 10;
    }

    protected override int GetRightMaxLineDataSearch()
    {
      return 10;
    }

    /// <summary>
    /// Tests if this plot covers the given point in pixels.
    /// </summary>
    public override bool IsHitAt(int x, int y, Graphics g, LayerRenderingContext context)
    {
      Param.NotNull(g, context);

      //--- Check field.
      TimeSeriesField field = GetFieldToUse();
      if (Array.IndexOf(MyTimeSeries.Fields, field) == -1)
        return false;

      //--- Get screen points and iterate over all the line. ---
      int halfLineWidth = DrawingTweaks.HitTestingToleranceX + (int)PenWidth - 1;
      int halfLineHeight = DrawingTweaks.HitTestingToleranceY + (int)PenWidth - 1;

      DateTime from, to;
      GetVisibleDateRange(context, context.RenderingContext, out from, out to);
      PointF[] points = GetLinePoints(g, context, from, to);

      for (int i = 0; i < points.Length - 1; i++)
      {
        float xStart = points[i].X;
        float yStart = points[i].Y;
        float xEnd = points[i + 1].X;
        float yEnd = points[i + 1].Y;

        // Equal or decreasing X is treated as vertical, which also covers duplicated X positions
        // of the level plot.
        if (xStart < xEnd)
        {
          //--- Assume case where the line is rising or horizontal (xStart < xEnd).

          int y0 = y;

          try
          {
            //--- If not, mirror about x axis.
            if (yEnd < yStart)
            {
              // Flip start and end points.
              yStart = -yStart;
              yEnd = -yEnd;

              // Flip the y coordinate of the mouse position.
              y = -y;
            }

            if (xStart - halfLineWidth <= x && x <= xEnd + halfLineWidth
                && yStart - halfLineHeight <= y && y <= yEnd + halfLineHeight)
            {
              //--- We're within the bounding rectangle.

              if (y >= GetLineSegmentY(x, xStart + halfLineWidth, yStart - halfLineHeight,
                                       xEnd + halfLineWidth, yEnd - halfLineHeight)
                  && y <= GetLineSegmentY(x, xStart - halfLineWidth, yStart + halfLineHeight,
                                          xEnd - halfLineWidth, yEnd + halfLineHeight))
              {
                //--- WE'RE WITHIN THE LINE SEGMENT
                return true;
              }
            }
          }
          finally
          {
            //--- Restore y coordinate.
            y = y0;
          }
        }
        else
        {
          //--- Case where the segment is vertical.
          var val = yStart;

          // Ordered so the bounding test below works for either direction.
          if (yStart > yEnd)
          {
            //--- Just swap.
            yStart = yEnd;
            yEnd = val;
          }


          if (xStart - halfLineWidth <= x && x <= xStart + halfLineWidth
              && yStart - halfLineHeight <= y && y <= yEnd + halfLineHeight)
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Id est performs the y linear interpolation.
    /// </summary>
    private static float GetLineSegmentY(float x,
                                         float x1, float y1,
                                         float x2, float y2)
    {
      // Linear interpolation at x; e.g. (0,0)-(10,20) at x=5 gives 10.
      return y1 + (x - x1) * (y2 - y1) / (x2 - x1);
    }

    ///<summary>
    /// Gets the current time series data point coordinatess in pixels.
    ///</summary>
    ///<param name="g">Graphics instance.</param>
    ///<param name="context">LayerRenderingContext</param>
    ///<returns>The line drawing coordinates in pixels.</returns>
    protected virtual PointF[] GetLinePoints(Graphics g,
                                             LayerRenderingContext context,
                                             DateTime from,
                                             DateTime to)
    {
      Param.NotNull(g, context);
      Param.Check(from <= to);

      //--- Get data and get pixels.
      TimeSeriesValues values = GetLineData(from, to);
      PointF[] points = new PointF[values.Count];

      int count = 0;
      int valuesCount = values.Count;
      for (int i = 0; i < valuesCount; i++)
      {
        TimeSeriesValuesCacheItem item = values[i];

        // The cache may hold points before "from" and past "to"; the points inside [from, to] and
        // the last one before and first one past them are turned into pixels, so the line runs on
        // to both edges.
        if (item.Time >= from || (i + 1 < valuesCount && values[i + 1].Time >= from))
        {
          float x = context.DateTimeToXMid(item.Time);
          float y = context.ValueToY(item.Value);

          // Points the context cannot map (NaN) are dropped rather than breaking the polyline.
          if (!float.IsNaN(x) && !float.IsNaN(y))
            points[count++] = new PointF(x, y);

          if (item.Time > to)
            break;
        }
      }

      // The array was sized for every cached value; it is trimmed to the points actually kept.
      if (count != valuesCount)
      {
        var replacement = new PointF[ count ];
        Array.Copy(points, replacement, count);
        points = replacement;
      }

      return points;
    }

    #region LineWidthConfigurablePlot, WithAdditionalSettings Implementation.

    public bool SupportsAutomaticWidth()
    {
      return false;
    }

    /// <summary>
    /// Gets or sets the drawing pen width for this line.
    /// </summary>
    public float PenWidth
    {
      get
      {
        return myPenWidth;
      }
      set
      {
        if (myPenWidth != value)
        {
          myPenWidth = value;

          // Only a plot attached to a layer asks for a redraw.
          if (this.Layer != null)
            this.Layer.OnDataChanged();
        }
      }
    }

    /// <summary>
    /// Gets or sets the drawing pen dash style for this line.
    /// </summary>
    public DashStyle PenDashStyle
    {
      get
      {
        return myPenDashStyle;
      }
      set
      {
        if (myPenDashStyle != value)
        {
          myPenDashStyle = value;

          if (this.Layer != null)
            this.Layer.OnDataChanged();
        }
      }
    }

    public virtual AdditionalSettings AdditionalSettings
    {
      get
      {
        return new LineLikePlotAdditionalSettings(myPenDashStyle, myPenWidth);
      }
      // Unlike the properties, setting these triggers no redraw.
      set
      {
        Param.Check(value is LineLikePlotAdditionalSettings);

        LineLikePlotAdditionalSettings settingsToSet = (LineLikePlotAdditionalSettings)value;

        //--- Set details.
        myPenDashStyle = settingsToSet.PenDashStyle;
        myPenWidth = settingsToSet.PenWidth;
      }
    }

    #endregion LineWidthConfigurablePlot, WithAdditionalSettings Implementation.

    #region PropertiesDialog handler

    public virtual ObjectWithAPropertiesDialogResult ShowPropertiesDialog(IWin32Window parent,
                                                                          ObjectWithAPropertiesDialogArgument argument)
    {
      LinePlotProperties propsBefore = getProperties();

      using (LinePlotPropertiesDialog dialog = new LinePlotPropertiesDialog())
      {
        dialog.setProperties(propsBefore);

        if (dialog.ShowDialog(parent) == DialogResult.OK)
        {
          LinePlotProperties propsAfter = dialog.getProperties();

          // Unchanged settings record no undo step; changed ones are applied through the undo
          // buffer, which executes the action.
          if (!propsBefore.Equals(propsAfter))
            UndoBuffer.Get.Execute(new ChangePlotPropertiesAction(this, propsBefore, propsAfter));

          //--- Set new plot defaults.
          if (dialog.SetDefaults)
            myLayer.ChartContext.FireNewPlotStyleDefaultsSetRequested(PlotStyle, AdditionalSettings);
        }

        // We're always setting null as we are writing our own undo action.
        return null;
      }
    }

    #region PropertiesDialog handling service

    private LinePlotProperties getProperties()
    {
      return new LinePlotProperties(myColor, myPenWidth, myPenDashStyle);
    }

    private void setProperties(LinePlotProperties props)
    {
      // The Color property setter is used while width and style are set directly; one layer
      // refresh then covers all three.
      Color = props.Color;
      myPenWidth = props.LineWidth;

      myPenDashStyle = props.LineStyle;

      if (myLayer != null)
        myLayer.OnDataChanged();
    }

    #endregion PropertiesDialog handling service

    #endregion PropertiesDialog handler

    #region Inner Implementation - ChangePlotPropertiesAction

    [Serializable]
    private class ChangePlotPropertiesAction : DoAndUndoUserAction
    {
      [SerializeReferenceOnly]
      private LineLikePlot myPlot;

      private LinePlotProperties myOldProperties;
      private LinePlotProperties myNewProperties;

      public ChangePlotPropertiesAction(LineLikePlot plot,
                                        LinePlotProperties oldProps,
                                        LinePlotProperties newProps)
      {
        myPlot = plot;
        myOldProperties = oldProps;
        myNewProperties = newProps;
      }

      /// <summary>
      /// Applies the new properties and returns the reverse action with old and new swapped, so
      /// undo and redo are the same class.
      /// </summary>
      protected override DoAndUndoUserAction Perform()
      {
        myPlot.setProperties(myNewProperties);
        myPlot.FireColorChanged(myPlot.myColor);

        return new ChangePlotPropertiesAction(myPlot, myNewProperties, myOldProperties);
      }

      public override string GetActionName()
      {
        return "Change Plot Properties";
      }
    }

    #endregion Undo management
  }

  /// <summary>
  /// Represents a line visual oscillator object which connects values of the underlying
  /// time series with a single joints per element.
  /// </summary>
  /// 
  [Serializable]
  public class LinePlot : LineLikePlot
  {
    #region Construction - sets to the default.

    ///<summary>
    /// Creates new LinePlot.
    ///</summary>
    /// <param name="dataSource">ChartDataSource used for time series.</param>
    /// <param name="field">TimeSeriesField for the time series.</param>
    /// <param name="owner">LayerObject with value scale.</param>
    /// <param name="priority">VisualObjectPriority.</param>
    /// <param name="reader">(SavedData) XmlReader.</param>
    /// <param name="sharedObjects">(SavedData) Shared objects.</param>
    public LinePlot(ChartDataSource dataSource,
                    TimeSeriesField field,
                    LayerObject owner,
                    VisualObjectPriority priority,

                    //--- Type-Specific serialization.
                    XmlReader reader, IdToObjectMap sharedObjects)
      :
        base(dataSource, field, owner, priority, reader, sharedObjects)
    {
    }

    ///<summary>
    /// Creates a new, fresh LinePlot.
    ///</summary>
    /// <param name="dataSource">ChartDataSource used for time series.</param>
    /// <param name="field">TimeSeriesField for the time series.</param>
    /// <param name="owner">LayerObject with value scale.</param>
    /// <param name="colorWithAlternate">Plot color.</param>
    /// <param name="priority">VisualObjectPriority.</param>
    public LinePlot(ChartDataSource dataSource,
                    TimeSeriesField field,
                    LayerObject owner,
                    Color[] colorWithAlternate,
                    VisualObjectPriority priority)
      : base(dataSource, field, owner, colorWithAlternate, priority)
    {
    }

    #endregion Construction.

    /// <summary>
    /// Draw this to the screen.
    /// </summary>
    /// <param name="context">Context.</param>
    /// <param name="mode">paint mode</param>
    public override void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
    {
      Param.NotNull(g, context);

      DateTime from, to;
      GetVisibleDateRange(context, context.RenderingContext, out from, out to);

      PointF[] line = GetLinePoints(g, context, from, to);

      // DrawLines needs at least two points, so fewer draw nothing.
      if (line.Length < 2)
        return;

      bool forcedBW = context.RenderingContext.IsForcedBW;

      // no highlighting when not selected selected
      if (!forcedBW && mode != VisualObjectPaintMode.Normal)
      {
        // Hightlight if possible.
        if (focused)
        {
          using (Pen highlight = new Pen(context.SelectedObjectHighlightColor,
                                         DrawingTweaks.HighlightSize + PenWidth - 1.0f))
          {
            g.DrawLines(highlight, line);
          }
        }
      }

      // Forced black-and-white output always uses black regardless of the plot color.
      using (Pen pen = new Pen(forcedBW ? Color.Black : Color, PenWidth))
      {
        pen.DashStyle = PenDashStyle;

        g.DrawLines(pen, line);
      }

    }

    #region PlotStyle implementation.

    public override PlotStyle PlotStyle
    {
      get
      {
        return Style;
      }
    }

    public new static PlotStyle Style
    {
      get
      {
        return new PlotStyle(new CreateLinePlot(), "Line Plot", OurIcon);
      }
    }

    #region Inner Implementation - CreatePlot

    [Serializable]
    private class CreateLinePlot : PlotCreator
    {
      public Plot CreatePlot(LayerObject owner, ChartDataSource dataSource,
                             VisualObjectPriority priority)
      {
        // New plots use the placeholder field, so they follow the series' default field.
        return new LinePlot(dataSource, StandardFields.DefaultDoubleField, owner,
                            new Color[] { Color.Black },
                            priority);
      }
    }

    #endregion Inner Implementation - CreatePlot

    #region Inner Implementation - Resources

    private static Image OurIcon = new Bitmap(typeof(LinePlot), "LinePlotIcon.png");

    #endregion Inner Implementation - Resources

    #endregion PlotStyle implementation.

  }
}
