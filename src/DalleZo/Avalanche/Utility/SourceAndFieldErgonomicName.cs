/*
 * Builds a display name for a data series from its source's name and a field. The default field
 * shows the source name alone, and any other field appends "." and the field name, so a source
 * named S with field High reads "S.High". The first constructor compares against
 * StandardFields.DefaultDoubleField, the second against the time series' own default field.
 */
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Utility
{
    public class
    SourceAndFieldErgonomicName
        : CompoundErgonomicName
    {
        public
        SourceAndFieldErgonomicName(
            ChartDataSource	dataSource,
            TimeSeriesField	field
            )
        {
            if( field == StandardFields.DefaultDoubleField )
            {
                Append( dataSource.GetErgonomicName() );
            }
            else
            {
                Append( dataSource.GetErgonomicName() );
                Append( ".", "." );
                Append( field.Name, field.Name );
            }
        }


        public
        SourceAndFieldErgonomicName(
            TimeSeries timeSeries,
            ErgonomicName	sourceName,
            TimeSeriesField	field
            )
        {
            if( timeSeries.DefaultField == field )
            {
                Append( sourceName );
            }
            else
            {
                Append( sourceName );
                Append( ".", "." );
                Append( field.Name, field.Name );
            }
        }
    }
}
