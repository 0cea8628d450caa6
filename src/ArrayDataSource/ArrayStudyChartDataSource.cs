using System.Collections;
using System.Runtime.Serialization;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace ArrayDataSource
{
  /// <summary>
  /// Represents our concrete chart data source type for studies.
  /// </summary>
  public class ArrayStudyChartDataSource :
    StudyChartDataSource
  {
    #region Construction and Destruction
    /// <summary>
    /// Creates a new StudyChartDataSource based on template, parameters and underlying Timeserie,
    /// </summary>
    /// <param name="template">The descrition of the study</param>
    /// <param name="kit">The compiled ActiveX on which the study operates.</param>
    /// <param name="parameters">Parameters to the calculation</param>
    /// <param name="timeSeriesProperties">so far only AggregationProps needed</param>
    public ArrayStudyChartDataSource(StudyTemplate5 template, IDictionary parameters, Kit kit, TimeSeriesProperties timeSeriesProperties) : 
      base(template, parameters, kit, timeSeriesProperties)
    {
    }

    /// <summary>
    /// Serialization constructor for Remoting (unused but must exist)
    /// </summary>
    /// <param name="info">Serialization info for creating the instance at its destination.</param>
    /// <param name="context">Serialization context for creating the instance at its destination.</param>
    public ArrayStudyChartDataSource(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
    #endregion
    #region Overrideable methods
    /// <summary>
    /// Returns our concretely implemented timeseaeries.
    /// </summary>
    /// <param name="input">The underlying time series.</param>
    /// <returns>The study time series.</returns>
    protected override TimeSeries CreateTimeSeries(TimeSeries input)
    {
      // Each study calculation wraps its input series in an ArrayStudyTimeSeries that refers back
      // to this data source.
      return new ArrayStudyTimeSeries(input, this);
    }
    #endregion
  }
}
