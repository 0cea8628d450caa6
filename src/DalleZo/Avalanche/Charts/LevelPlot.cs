using System;

using System.Drawing;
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
  /// <summary>
  /// Represents a line visual oscillator object which connects values of the underlying
  /// time series with horizontal to the right and than vertical joints extending to the 
  /// left of the original, single time, value.
  /// </summary>
  /// 
  [Serializable]
  public class LevelPlot : LinePlot
  {
    #region Construction - sets to the default.

    /// <summary>
    /// Creates new LevelPlot.
    /// </summary>
    /// <param name="dataSource">ChartDataSource used for time series.</param>
    /// <param name="field">TimeSeriesField for the time series.</param>
    /// <param name="owner">LayerObject with value scale.</param>
    /// <param name="priority">VisualObjectPriority.</param>
    /// <param name="reader">(SavedData) XmlReader.</param>
    /// <param name="sharedObjects">(SavedData) Shared objects.</param>
    public LevelPlot(ChartDataSource dataSource,
                     TimeSeriesField field,
                     LayerObject owner,
                     VisualObjectPriority priority,

                     //--- Type-Specific serialization.
                     XmlReader reader, IdToObjectMap sharedObjects)
      :
        base(dataSource, field, owner, priority, reader, sharedObjects)
    {

    }

    /// <summary>
    /// Creates a new, fresh LevelPlot.
    /// </summary>
    /// <param name="dataSource">ChartDataSource used for time series.</param>
    /// <param name="field">TimeSeriesField for the time series.</param>
    /// <param name="owner">LayerObject with value scale.</param>
    /// <param name="colorWithAlternate">Plot color.</param>
    /// <param name="priority">VisualObjectPriority.</param>
    public LevelPlot(ChartDataSource dataSource,
                     TimeSeriesField field,
                     LayerObject owner,
                     Color[] colorWithAlternate,
                     VisualObjectPriority priority)
      :
        base(dataSource, field, owner, colorWithAlternate, priority)
    {
      // Sets width through the property, which only asks the layer to redraw if the width actually
      // changes.
      PenWidth = 2;
    }

    #endregion Construction.

    /// <summary>
    /// Overridden in order to draw a level, two points per value.
    /// </summary>
    protected override PointF[] GetLinePoints(Graphics g,
                                              LayerRenderingContext context,
                                              DateTime from, DateTime to)
    {
      //--- Get base values, vectors.
      PointF[] origValues = base.GetLinePoints(g, context, from, to);
      int count = origValues.Length;

      //--- Trivial case?
      if (count <= 1)
        return origValues;

      //--- Initiate extended level values.
      int newCount = (count - 1) * 2 + 1;
      PointF[] result = new PointF[ newCount ];

      //--- Set the first element - not dependent on vertical level parallels.
      result[0] = origValues[0];

      //--- Create level values.
      for (int i = 1; i < count; i++)
      {
        int fine = i * 2 - 1;
        // The corner keeps the previous value at the new point's X, giving a horizontal step
        // followed by a vertical rise; the equal X values are why hit-testing treats xStart >=
        // xEnd as vertical.
        result[fine] = new PointF(origValues[i].X, origValues[i - 1].Y);
        result[fine + 1] = origValues[i];
      }

      //--- Stop.
      return result;
    }


    /// <summary>
    /// Gets the level plot style.
    /// </summary>
    public override PlotStyle PlotStyle
    {
      get { return Style; }
    }

    public new static PlotStyle Style
    {
      get
      {
        return new PlotStyle(new CreateLevelPlot(), "Level Plot", OurIcon);
      }
    }

    #region Inner Implementation - CreatePlot

    [Serializable]
    private class CreateLevelPlot : PlotCreator
    {
      public Plot CreatePlot(LayerObject owner, ChartDataSource dataSource,
                             VisualObjectPriority priority)
      {
        return new LevelPlot(dataSource, StandardFields.DefaultDoubleField, owner,
                              new Color[] { Color.Black },
                              priority);
      }
    }

    #endregion Inner Implementation - CreatePlot

    #region Inner Implementation - Resources

    private static Image OurIcon = new Bitmap(typeof(LevelPlot), "LevelPlotIcon.png");

    #endregion Inner Implementation - Resources
  }
}
