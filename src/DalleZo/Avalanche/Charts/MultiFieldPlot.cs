using System;
using System.Collections;
using System.Drawing;
using System.Runtime.Serialization;
using System.Xml;
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts
{
    /// <summary>
    /// Abstract base class for Plots that display multiple fields for the 
    /// data point at a given time, for instance BandPlot which displays High and Low.
    /// </summary>
    [Serializable]
    public abstract class MultiFieldPlot : SimplePlotBase, IDeserializationCallback
    {
        #region Fields
        /// <summary>
        /// Each field has one cache at the same index; PopulateCaches and ExpandCaches depend on
        /// this pairing.
        /// </summary>
        private TimeSeriesField[] myFields;
        private ArrayList myValuesCaches;
        #endregion Fields

        #region Construction
        /// <summary>
        /// Initializes an instance of MultiFieldPlot.  Base constructor.
        /// </summary>
        protected MultiFieldPlot(ChartDataSource dataSource, TimeSeriesField[] fields, LayerObject owner, Color[] colorWithAlternate, VisualObjectPriority priority) : base(dataSource)
        {
            // The field array is not checked here, and CreateCaches reads its Length, so a null
            // array fails right away.
            Param.NotNull(dataSource, owner, colorWithAlternate);

            myOwner = owner;
            SetColorWithAlternate(colorWithAlternate);
            myPriority = priority;
            myFields = fields;
            // The caches must exist before event handlers are bound, since an input change walks
            // myValuesCaches.
            CreateCaches();
            BindEventHandlers();
        }

        protected MultiFieldPlot(ChartDataSource dataSource, TimeSeriesField[] fields, LayerObject owner, VisualObjectPriority priority, XmlReader reader, IdToObjectMap sharedObjects) : base(dataSource, reader, sharedObjects)
        {
            // The colours are not set in this constructor; they come from the XML read by the
            // base.
            Param.NotNull(owner);          

            myOwner = owner;
            myPriority = priority;
            myFields = fields;
            CreateCaches();
            BindEventHandlers();
        }
        #endregion Construction

        #region Base class method implementations

        /// <summary>
        /// Releases the unmanaged resources used by the Avalanche.Charts.MultiFieldPlot
        /// and optionally releases the managed resources.
        /// </summary>
        public override void Dispose()
        {
            // Each field cache is disposed after the base class is disposed.
            base.Dispose();
            foreach (TimeSeriesValuesCache cache in myValuesCaches)
            {
                cache.Dispose();
            }
        }

        // Create an instance of TimeSeriesValuesCache for each field.
        private void CreateCaches()
        {
            myValuesCaches = new ArrayList();
            for (int i = 0; i < myFields.Length; i++)
            {
                myValuesCaches.Add(new TimeSeriesValuesCache());
            }
        }

        void IDeserializationCallback.OnDeserialization(object sender)
        {
            OnDeserialization();
        }

        /// <summary>
        /// The Layer that contains this plot.
        /// </summary>
        public override Layer Layer
        {
            get { return myLayer; }
        }

        /// <summary>
        /// Original TimeSeries being referenced by this plot.
        /// </summary>
        protected TimeSeries MyTimeSeries
        {
            get
            {
                return myTimeSeries;
            }
        }

        /// <summary>
        /// This will be called by the base class if the InputSeries of the plot changes.
        /// </summary>
        protected override void OnInputSeriesChanged()
        {
            base.OnInputSeriesChanged();
            foreach (TimeSeriesValuesCache cache in myValuesCaches)
            {
                cache.Invalidate();
            }
        }
        /// <summary>
        /// Each cache drops its values in the changed range. The base is then told about a range
        /// that starts at the earliest cached time before from, up to the end of time, because a
        /// plot may search back to earlier data.
        /// </summary>
        protected override void OnInputSeriesChanged(DateTime from, DateTime to)
        {
            DateTime min = from;
            foreach (TimeSeriesValuesCache cache in myValuesCaches)
            {
                DateTime time = cache.FindLastTimeSmallerThan(from);
                if (time < min)
                {
                    min = time;
                }
                cache.Invalidate(from, to);
            }
            base.OnInputSeriesChanged(min, DateTime.MaxValue);
        }

        /// <summary>
        /// The visible range runs from the date at pixel 0 to the date at the client width of the
        /// layer group.
        /// </summary>
        protected void GetVisibleDateRange(XCoordinateMap map, RenderingContext context, out DateTime from, out DateTime to)
        {
            from = map.XTODateTime(0);
            to = map.XTODateTime(context.GetClientSize(myLayer.LayerGroup).Width);
        }


        // Used in BarPlot to search for a line tahat has a defined value.  Otherwise,
        // searches for a value that is defined.  If your plot line includes suppression
        // of competing months, then you will get that field suppressed value and will
        // need to calculate the suppression yourself. Also, for instance, BandPlot
        // fields of High and Low will search back for the first defined value upto the bar start.
        protected virtual int GetLeftLineDataSearch() { return 0; }

        // Used in OHLC and Candlestick plots to find the high and low.  For gap type
        // and minute and tick type data you want the high and low for the bar.
        // NOTE: This may not work for HiddenTitleBarPlot.
        protected virtual int GetRightMaxLineDataSearch() { return 0; }

        // Some internals to help search for the first field having a defined value.
        private TimeSeriesIterator FindTheFirstDefinedValue(TimeSeriesIterator seriesIt, TimeSeriesField field, DateTime rightBound)
        {
            // If IsAtHead() == true, that means that the first time in the series is equal to or greater than the 'from'
            // Else, we need to go and find one if it is not in the series
            if (seriesIt.IsAtHead() || Value.IsUndefined(seriesIt.ReadDoubleField(field)))
            {
                // The iterator is moved forward past points with undefined values. It returns null
                // when the series ends or passes rightBound before any defined value is found.
                do
                {
                    // Goes to the next Time in the series until there isn't one
                    if (seriesIt.Increment() == false)
                    {
                        // The end of the series was reached
                        return null;
                    }

                    // If the time is greater than 'to', then that means that the series has no data for that range of dates
                    if (seriesIt.Time > rightBound)
                    {
                        // Get out, there's no data
                        return null;
                    }
                } while (!Value.IsDefined(seriesIt.ReadDoubleField(field))); // Keep looping until there is a defined value

                return seriesIt;
            }

            return seriesIt;
        }

        private DateTime From
        {
            get
            {
                // All caches share one range, so the first cache stands for all of them. With no
                // fields, the range is the widest possible.
                if (myValuesCaches.Count > 0)
                    return ((TimeSeriesValuesCache) myValuesCaches[0]).From;
                return DateTime.MinValue;
            }
            set
            {
                foreach (TimeSeriesValuesCache cache in myValuesCaches)
                {
                    cache.From = value;
                }
            }
        }

        private DateTime To
        {
            get
            {
                if (myValuesCaches.Count > 0)
                    return ((TimeSeriesValuesCache)myValuesCaches[0]).To;
                return DateTime.MaxValue;
            }
            set
            {
                foreach (TimeSeriesValuesCache cache in myValuesCaches)
                {
                    cache.To = value;
                }
            }
        }

        private bool IsValid()
        {
            foreach (TimeSeriesValuesCache cache in myValuesCaches)
            {
                if (!cache.Valid)
                    return false;
            }
            return true;
        }

        private void ValidateCaches()
        {
            foreach (TimeSeriesValuesCache cache in myValuesCaches)
            {
                cache.Validate();
            }
        }

        /// <summary>
        /// A field the series lacks ends population for it and for every field after it, leaving
        /// those caches empty.
        /// </summary>
        private void PopulateCaches(DateTime from, DateTime to)
        {
            for (int i = 0; i < myFields.Length; i++)
            {
                TimeSeriesField field = myFields[i];
                TimeSeriesValuesCache cache = (TimeSeriesValuesCache) myValuesCaches[i];

                // The time series doesn't have the field we need, so we can't continue
                if (Array.IndexOf(MyTimeSeries.Fields, field) == -1)
                    return;

                // We get the right bound
                DateTime rightBound = to;

                TimeSeriesIterator series = MyTimeSeries.GetSmallerOrEqualIterator(from);

                // Get the left bounds
                int leftBoundPos;
                // Stepping back may pass from, so cached times can start before from.
                int leftRightLineDataSearch = GetLeftLineDataSearch();
                for (leftBoundPos = 0; leftBoundPos < leftRightLineDataSearch; leftBoundPos++)
                {
                    series.Decrement();
                }

                series = FindTheFirstDefinedValue(series, field, rightBound);
                if (series == null)
                    return;

                // Get the right bound
                int rightBoundPos = 0;
                // Scanning stops at the first defined value past rightBound, which is kept in the
                // cache so lines can reach the right edge. It also stops after
                // rightMaxLineDataSearch undefined points past it.
                int rightMaxLineDataSearch = GetRightMaxLineDataSearch();
                // Lets go right to search for more bars (we don't really know how many bars go here...)
                do
                {
                    double value = series.ReadDoubleField(field);

                    // Add to our cache
                    if (Value.IsDefined(value))
                    {
                        cache.Add(series.Time, value);

                        // NOTE: The time could be lower than the beginning date because of the line data search
                        // Check if we have arrived at the right bounds
                        if (series.Time > rightBound)
                            break;
                    }
                    else
                    {
                        // Check if we have arrived at the right bounds
                        if (series.Time > rightBound)
                        {
                            rightBoundPos++;
                            // With the default search of 0, the first undefined point past
                            // rightBound already ends the scan.
                            if (rightBoundPos >= rightMaxLineDataSearch)
                                break;
                        }
                    }
                } while (series.Increment());
            }
        }

        private void ExpandCaches(DateTime from, DateTime to)
        {
            for (int i = 0; i < myFields.Length; i++)
            {
                TimeSeriesField field = myFields[i];
                TimeSeriesValuesCache cache = (TimeSeriesValuesCache) myValuesCaches[i];

                // The time series doesn't have the field we need, so we can't continue
                if (Array.IndexOf(MyTimeSeries.Fields, field) == -1)
                    return;

                // We get the right bound
                DateTime rightBound = to;

                TimeSeriesIterator series = MyTimeSeries.GetSmallerOrEqualIterator(from);
                if (series == null)
                    return;
                // Points at or before from are already cached, so only later ones are appended.
                while (series.Time <= from) // get to the position AFTER 'from'
                {
                    if (!series.Increment())
                        return;
                }

                // Get the right bound
                int rightBoundPos = 0;
                int rightMaxLineDataSearch = GetRightMaxLineDataSearch();
                // Lets go right to search for more bars (we don't really know how many bars go here...)
                do
                {
                    double value = series.ReadDoubleField(field);

                    // Add to our cache
                    if (Value.IsDefined(value))
                    {
                        cache.Add(series.Time, value);

                        // Check if we have arrived at the right bounds
                        if (series.Time > rightBound)
                            break;
                    }
                    else
                    {
                        // Check if we have arrived at the right bounds
                        if (series.Time > rightBound)
                        {
                            rightBoundPos++;
                            if (rightBoundPos >= rightMaxLineDataSearch)
                                break;
                        }
                    }
                } while (series.Increment());
            }
        }

        /// <summary>
        /// Get the plot data as an array of TimeSeriesValues.  Do not modify the return
        /// from the Plot
        /// </summary>
        protected TimeSeriesValues[] GetLineData(DateTime from, DateTime to)
        {
            // NOTE: Plots will be very dependent of the position on the grid, so we can't just make a cache for all the places
            // We just cache for the last know position
            if (IsValid() && From == from)
            {
                // The cache is reused only when the left edge has not moved. A change of to only
                // appends from the old To; it never trims. A new from rebuilds every cache.
                if (To != to)
                {
                    // Haven't get to 'to' yet, let's take it
                    ExpandCaches(To, to);
                    To = to;
                }
            }
            else
            {
                From = from;
                To = to;
                ValidateCaches();
                PopulateCaches(from, to);
            }

            // The returned arrays are the caches themselves, which is why callers must not change
            // them.
            return (TimeSeriesValues[]) myValuesCaches.ToArray(typeof (TimeSeriesValues));
        }

        /// <summary>
        /// Get the Data Range, that is a range of the minimum and the maximum values that
        /// will be drawn in the display.
        /// </summary>
        public override DoubleRange GetVisibleDataRange(System.Drawing.Graphics g, RenderingContext context, DateTime from, DateTime to)
        {
            // The caches can hold points outside from..to, so each list is first advanced to from
            // and stopped at to.
            TimeSeriesValues[] data = GetLineData(from, to);
            double minVisible = Double.NaN;
            double maxVisible = Double.NaN;

            for (int i = 0; i < data.Length; i++)
            {
                int pos;
                int count = data[i].Count;
                for (pos = 0; pos < count; pos++)
                {
                    if (data[i][pos].Time >= from)
                    {
                        break;
                    }
                }
                for (; pos < count; pos++)
                {
                    if (data[i][pos].Time > to)
                    {
                        break;
                    }
                    double val = data[i][pos].Value;
                    // Do very naive looping and checking to find visible min/max.
                    minVisible = Value.Min(minVisible, val);
                    maxVisible = Value.Max(maxVisible, val);
                }
            }
            // When no value is in range, both ends stay NaN.
            return new DoubleRange(minVisible, maxVisible);
        }
        #endregion Base class method implementations


        #region Special methods
        /// <summary>
        /// Get the values for all pieces of the timeseries.
        /// </summary>
        /// <param name="t">The time for values.</param>
        /// <returns>The values.</returns>
        public double[] GetValues(DateTime t)
        {
            // Get the visible date range
            RenderingContext renderingContext = ScreenRenderingContext.Instance;
            // The visible range here always comes from the screen rendering context, whatever the
            // current output is.
            TimeScale timeScale = myOwner.Layer.ChartContext.TimeScale;
            TimeScaleRenderingContext timeScaleRenderingContext = timeScale.GetTimeScaleRenderingContext(renderingContext.CreateGraphics(timeScale), renderingContext);
            DateTime from, to;
            GetVisibleDateRange(timeScaleRenderingContext, renderingContext, out from, out to);

            // Get the data of the plot
            TimeSeriesValues[] data = GetLineData(from, to);

            // Create an array to contain the data
            double[] values = new double[data.Length];

            // Search for a specific data time within our lists
            for (int i = 0; i < data.Length; i++)
            {
                values[i] = Double.NaN;
                
                // Backwords because most of the times what we need will be found at the end
                for (int j = data[i].Count - 1; j >= 0; j--)
                {
                    // The lists are scanned from newest to oldest, so an earlier time ends the
                    // search. A time not cached gives NaN.
                    if (data[i][j].Time == t)
                    {
                        values[i] = data[i][j].Value;
                        break;
                    }

                    // We found an smaller time, no point in continuing.
                    if (data[i][j].Time < t)
                    {
                        values[i] = Double.NaN;
                        break;
                    }
                }
            }

            return values;
        }
        #endregion Special methods

        /// <summary>
        /// Fields from TimeSeries for cached plot data.
        /// </summary>
        public TimeSeriesField[] Fields
        {
            get { return myFields; }
        }

    }

}
