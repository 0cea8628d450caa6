using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.OptionSource
{
    /// <summary>
    /// Implements IChartSeries using chart data
    /// </summary>
    public class ChartSeries : IChartSeries, IPointDataChangedNotificator, IDisposable
    {
        /// <summary>
        /// Parameterless form leaves the series without a data source or format function, so
        /// min/max stay cleared and measures stay invalid until DataSource is set.
        /// </summary>
        public ChartSeries()
            : this(null, null)
        {
        }

        public ChartSeries(IChartPointDataSource dataSource, FormatDoubleFunction formatFunction)
        {
            myLine = new ChartLineSettings();

            myDataSource = dataSource;
            
            myFormatFunction = formatFunction;

            // Min/max are computed once here and again only when DataSource is replaced or
            // OnDataChanged runs; edits to the data in between leave them stale.
            FindMinMaxValues();
        }

        #region Member Variables

        public FormatDoubleFunction FormatDoubleFunction
        {
            get
            {
                return myFormatFunction;
            }
            set
            {
                myFormatFunction = value;
            }
        }

        /// <summary>
        /// Will set min/max values to empty
        /// </summary>
        private void ResetMinMaxValues()
        {
            myMinValue.Clear();
            myMaxValue.Clear();
        }

        /// <summary>
        /// Min/Max values will be recalculated for
        /// the visible part
        /// </summary>
        private void FindMinMaxValues()
        {
            ResetMinMaxValues();

            // With no source or no points, min/max stay in their cleared state from
            // ResetMinMaxValues.
            if ((myDataSource != null) && (myDataSource.GetData().Length > 0))
            {
                PointData[] data = myDataSource.GetData();

                // X range is taken from the first and last points, so the data must already be
                // sorted by x ascending.
                myMinValue.x = data[0].x;
                myMaxValue.x = data[data.Length - 1].x;

                // NaN values are ignored
                double min, max;
                foreach (PointData pd in data)
                {
                    // Seeds the running min with the first non-NaN y; a NaN point reuses the
                    // current min, so it never changes the result.
                    min = double.IsNaN(myMinValue.y) ? pd.y : myMinValue.y;
                    // If every y is NaN the min stays NaN, because Math.Min returns NaN when
                    // either argument is NaN.
                    max = double.IsNaN(pd.y) ? myMinValue.y : pd.y;
                    myMinValue.y = Math.Min(min, max);

                    // Same seeding as for the min, so with points y = NaN, 3, 1 the min ends at 1
                    // and the max at 3.
                    min = double.IsNaN(myMaxValue.y) ? pd.y : myMaxValue.y;
                    max = double.IsNaN(pd.y) ? myMaxValue.y : pd.y;
                    myMaxValue.y = Math.Max(min, max);
                }
            }
        }

        public IChartPointDataSource DataSource
        {
            get
            {
                return myDataSource;
            }
            set
            {
                // first, change the datasource
                myDataSource = value;

                // invalidate the start/end indexes
                myStartIndex = -1;
                myEndIndex = -1;
                
                // then fill the min/max values again
                FindMinMaxValues();
            }
        }

        public ChartLineSettings Line
        {
            get
            {
                return myLine;
            }
        }

        public EChartSinglePointAction SinglePointAction
        {
            get
            {
                return mySinglePointAction;
            }
            set
            {
                mySinglePointAction = value;
            }
        }

        /// <summary>
        /// Tells where the chart starts from, from the predefined
        /// data set. If no measures are set, it returns -1
        /// </summary>
        public int StartIndex
        {
            get
            {
                return myStartIndex;
            }
        }

        /// <summary>
        /// Tells where the chart ends from, from the predefined
        /// data set. If no measures are set, it returns -1
        /// </summary>
        public int EndIndex
        {
            get
            {
                return myEndIndex;
            }
        }

        public PointData MinValue
        {
            get
            {
                return myMinValue;
            }
        }

        public PointData MaxValue
        {
            get
            {
                return myMaxValue;
            }
        }

        public string MinValueStr
        {
            get
            {
                // Throws if no format function was supplied, including through the parameterless
                // constructor.
                return string.Format("Min: {0}", myFormatFunction.Invoke(myMinValue.y));
            }
        }

        public string MaxValueStr
        {
            get
            {
                return string.Format("Max: {0}", myFormatFunction.Invoke(myMaxValue.y));
            }
        }

        public bool ValidMeasures
        {
            get
            {
                // no datasource,ValidMeasures=false
                return myStartIndex != -1;
            }
        }

        #endregion // Member Variables

        #region Private Members
        
        private IChartPointDataSource myDataSource;

        // holds the area calculated for later speed
        private int myStartIndex = -1;
        private int myEndIndex = -1;

        private ChartLineSettings myLine;
        private EChartSinglePointAction mySinglePointAction = 
            EChartSinglePointAction.HorizontalLine;

        // holds the min and the max for both x and y axis
        private PointData myMinValue;
        private PointData myMaxValue;

        private FormatDoubleFunction myFormatFunction;

        #endregion // Private Members
        
        #region IChartSeries Members

        /// <summary>
        /// Converts the visible x window into data indexes, which GetLocalMeasures then uses as its
        /// search bounds.
        /// </summary>
        public void ResetMeasures(double startValue, double endValue)
        {
            if (myDataSource == null)
            {
                myStartIndex = -1;
                myEndIndex = -1;
                return;
            }

            // get Y value at the window start and the window end
            myStartIndex = myDataSource.GetStartPointXIndex(startValue);
            myEndIndex = myDataSource.GetEndPointXIndex(endValue);
        }

        /// <summary>
        /// Searches only inside the cached window, so ResetMeasures must have run since the last
        /// data change.
        /// </summary>
        public void GetLocalMeasures(double localStartValue, double localEndValue, out int localStartIndex, out int localEndIndex)
        {
            // initialize in case of failures
            localStartIndex = -1;
            localEndIndex = -1;

            if ((myDataSource == null) || (myStartIndex < 0))
            {
                // cannot do anything
                // the caller must know when it makes sense to call this function
                // and call it accordingly
                return;
            }

            // get the indices
            localStartIndex = myDataSource.GetStartPointXIndex(localStartValue, myStartIndex, myEndIndex);
            localEndIndex = myDataSource.GetEndPointXIndex(localEndValue, myStartIndex, myEndIndex);
        }

        #endregion

        #region IPointDataChangedNotificator Members

        public void OnDataChanged()
        {
            // invalidate the start/end indexes
            myStartIndex = -1;
            myEndIndex = -1;

            // refind max values
            FindMinMaxValues();

            // forward the message to subscribers
            if (OnDataChangedEvent != null)
            {
                // Subscribers run after min/max are recomputed, so they see the new range.
                OnDataChangedEvent.Invoke();
            }
        }

        #endregion

        public event VoidFunction OnDataChangedEvent;

        #region IChartSeries Members

        // may return double.NaN of it is undefined
        public double GetYValue(double xValue, IChartContext context)
        {
            double result = double.NaN;

            // Unlike the measure methods, this requires a data source and throws without one.
            PointData[] pds = myDataSource.GetData();
            
            if (pds.Length == 0)
            {
                return result;
            }

            if (pds.Length == 1)
            {
                // single point in the data source
                if ((pds[0].x == xValue) || (mySinglePointAction == EChartSinglePointAction.HorizontalLine))
                {
                    result = pds[0].y;
                }
            }
            else
            {
                // there are a minimum of two points
                // find if xValue falls in between any two
                if ((pds[0].x <= xValue) && (pds[pds.Length - 1].x >= xValue))
                {
                    // the xValue is in the range
                    if (!ValidMeasures)
                    {
                        // the measures were not valid
                        // ask the context to get them calculated
                        ResetMeasures(context.Measures.XValueScaleRange.From,
                            context.Measures.XValueScaleRange.To);
                    }

                    if (ValidMeasures)
                    {
                        // calculate the indexes
                        int start_idx, end_idx;
                        GetLocalMeasures(xValue, xValue, out start_idx, out end_idx);

                        if (start_idx == end_idx)
                        {
                            // exact pd
                            result = pds[start_idx].y;
                        }
                        else
                        {
                            // Linear interpolation, e.g. points (1, 10) and (3, 20) at x = 2 give
                            // 10 + 10/2 * 1 = 15.
                            result = pds[start_idx].y + (pds[end_idx].y - pds[start_idx].y)
                                /(pds[end_idx].x - pds[start_idx].x) * (xValue - pds[start_idx].x);
                        }
                    }
                }
            }

            return result;
        }

        public PointData GetClosestXValue(double xValue, IChartContext context)
        {
            PointData result = PointData.Empty;

            PointData[] pds = myDataSource.GetData();

            if (pds.Length == 0)
            {
                return result;
            }

            if (pds.Length == 1)
            {
                result = pds[0];
            }
            else
            {
                // Values before the first point or after the last snap to that end point without
                // touching the measures.
                if (pds[0].x > xValue)
                {
                    result = pds[0];
                }
                else if (pds[pds.Length - 1].x < xValue)
                {
                    result = pds[pds.Length - 1];
                }
                else
                {
                    // the xValue is in the range
                    // sure we have valid measures?
                    if (!ValidMeasures)
                    {
                        // the measures were not valid
                        // ask the context to get them calculated
                        ResetMeasures(context.Measures.XValueScaleRange.From,
                            context.Measures.XValueScaleRange.To);
                    }

                    if (ValidMeasures)
                    {
                        // calculate the indexes
                        int start_idx, end_idx;
                        GetLocalMeasures(xValue, xValue, out start_idx, out end_idx);

                        // nothing is out of bound
                        if (start_idx == end_idx)
                        {
                            result = pds[start_idx];
                        }
                        else
                        {
                            // On an exact tie the end point wins, because the comparison is
                            // strict.
                            if (Math.Abs(xValue - pds[start_idx].x)
                                < (Math.Abs(pds[end_idx].x - xValue)))
                            {
                                result = pds[start_idx];
                            }
                            else
                            {
                                result = pds[end_idx];
                            }
                        }
                    }
                }
            }
            return result;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (myDataSource != null)
            {
                // Unsubscribes OnDataChanged from the source's event so the source no longer calls
                // into a disposed series.
                myDataSource.OnDataChangedEvent -= OnDataChanged;
            }
        }

        #endregion
    }
}
