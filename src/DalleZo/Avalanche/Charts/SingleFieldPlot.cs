using System;

using System.Drawing;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

using System.Windows.Forms;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;

using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts
{
  /// <summary>
  /// Represents a underlying plot for time series based visual objects.
  /// </summary>
  [Serializable]
  public abstract class SingleFieldPlot : SimplePlotBase, DataPointValueProvider, IDeserializationCallback
  {
    /// <summary>
    /// Field chosen at construction; DefaultDoubleField is a placeholder resolved to the series'
    /// own default field by GetFieldToUse at read time.
    /// </summary>
    private TimeSeriesField myField;

    //--- Provide line data in pieces.
    private TimeSeriesValuesCache myValuesCache = new TimeSeriesValuesCache();

    /// <summary>
    /// Creates new SingleFieldPlot.
    /// </summary>
    /// <param name="dataSource">ChartDataSource used for time series.</param>
    /// <param name="field">TimeSeriesField for the time series.</param>
    /// <param name="owner">LayerObject with value scale.</param>
    /// <param name="priority">VisualObjectPriority.</param>
    /// <param name="reader">(SavedData) XmlReader.</param>
    /// <param name="sharedObjects">(SavedData) Shared objects.</param>
    protected SingleFieldPlot(ChartDataSource dataSource,
                              TimeSeriesField field,
                              LayerObject owner,
                              VisualObjectPriority priority,

                              // Type-Specific serialization.
                              XmlReader reader, IdToObjectMap sharedObjects)
      : base(dataSource, reader, sharedObjects)
    {
      Param.NotNull(owner);

      myOwner = owner;
      myPriority = priority;
      myField = field;

      // Bound before the ornament is created, so both constructors leave the plot in the same
      // state whatever path it was built by.
      BindEventHandlers();

      //--- Create ornament.
      myOrnament = new UniversalValueScaleOrnament(
        new OrnamentDataProvider(GetOrnamentData)
        );
    }

    /// <summary>
    /// Creates a new, fresh SingleFieldPlot.
    /// </summary>
    /// <param name="dataSource">ChartDataSource used for time series.</param>
    /// <param name="field">TimeSeriesField for the time series.</param>
    /// <param name="owner">LayerObject with value scale.</param>
    /// <param name="colorWithAlternate">Plot color.</param>
    /// <param name="priority">VisualObjectPriority.</param>
    public SingleFieldPlot(ChartDataSource dataSource,
                           TimeSeriesField field,
                           LayerObject owner,
                           Color[] colorWithAlternate,
                           VisualObjectPriority priority)
      : base(dataSource)
    {
      Param.NotNull(dataSource, owner, colorWithAlternate);

      myOwner = owner;
      SetColorWithAlternate(colorWithAlternate);
      myPriority = priority;
      myField = field;

      BindEventHandlers();

      //--- Create ornament.
      myOrnament = new UniversalValueScaleOrnament(
        new OrnamentDataProvider(GetOrnamentData)
        );
    }

    /// <summary>
    /// Overriden in order to be used as time series value provider.
    /// </summary>
    /// <param name="field">Any TimeSeriesField.</param>
    /// <returns>True iff it is the main field.</returns>
    protected override bool IsRelevantField(TimeSeriesField field)
    {
      // Compares against the resolved field, so a plot built with DefaultDoubleField still reacts
      // to changes in the series' actual default field.
      return field == GetFieldToUse();
    }

    void IDeserializationCallback.OnDeserialization(object sender)
    {
      OnDeserialization();
    }

    public override Layer Layer
    {
      get
      {
        return myLayer;
      }
    }

    /// <summary>
    /// Gets the range of the time series within the visible time period.
    /// </summary>
    /// <param name="g">Not used.</param>
    /// <param name="context">Not used.</param>
    /// <param name="from">Start date and time.</param>
    /// <param name="to">Start end time.</param>
    /// <returns>Requested range
    /// [double.NaN, double.NaN] if the series is empty.</returns>
    public override DoubleRange GetVisibleDataRange(Graphics g,
                                                    RenderingContext context,
                                                    DateTime from, DateTime to)
    {
      TimeSeriesValues values = GetLineData(from, to);
      double min = double.NaN;
      double max = double.NaN;

      int count = values.Count;
      //--- Skip to from.
      int i = 0;
      // Cached values can start before "from" because population looks back a few bars, so those
      // leading items are skipped and not counted in the range.
      for (; (i < count) && (values[i].Time < from); i++)
        // Nothing. 
        ;

      //--- Scan.
      for (; (i < count) && (values[i].Time <= to); i++)
      {
        double temp = values[i].Value;
        // Min and Max start from NaN; if no value falls inside [from, to] the result stays [NaN,
        // NaN].
        min = Value.Min(min, temp);
        max = Value.Max(max, temp);
      }

      return new DoubleRange(min, max);
    }

    protected TimeSeriesField GetFieldToUse()
    {
      // DefaultDoubleField means "whatever the series treats as default", so it is swapped for the
      // real field only at the moment of use.
      return (myField != StandardFields.DefaultDoubleField)
        ? myField
        : myTimeSeries.DefaultField;
    }

    protected override void OnInputSeriesChanged()
    {
      base.OnInputSeriesChanged();

      // A full change discards every cached value; the next GetLineData sees an invalid cache and
      // repopulates.
      myValuesCache.Invalidate();
    }

    protected override void OnInputSeriesChanged(DateTime from, DateTime to)
    {
      // ASSUMPTION: additions occur only at the end.
      base.OnInputSeriesChanged(from, DateTime.MaxValue);

      // Only items at or after "from" are dropped; the kept prefix lets GetLineData extend to the
      // right instead of rereading everything.
      myValuesCache.Invalidate(from, to);
    }

    /// <summary>
    /// Provides ornament data.
    /// </summary>
    /// <param name="context">Not used.</param>
    /// <param name="g">Not used.</param>
    /// <param name="context2">Not used.</param>
    /// <param name="scale">Not used.</param>
    /// <returns>Ornament data.</returns>
    public OrnamentData GetOrnamentData(ValueScale scale,
                                        Graphics g,
                                        RenderingContext context,
                                        ValueScaleRenderingContext context2)
    {
      // Value shows formatted text on the plot color, Arrow shows only a marker with the colors
      // swapped; any other type yields an empty ornament with NaN.
      switch (GetOrnamentType())
      {
        case OrnamentType.Value:
        {
          double val = GetOrnamentValue(scale, g, context, context2);
          string text = myFormatDef.FormatDef.Format(val);
          return new OrnamentData(OrnamentType.Value,
                                  text, val,
                                  myLayer.ChartColors.Background, Color);
        }

        case OrnamentType.Arrow:
        {
          double val = GetOrnamentValue(scale, g, context, context2);
          return new OrnamentData(OrnamentType.Arrow, null, val,
                                  Color, myLayer.ChartColors.Background);
        }

        default:
          return new OrnamentData(OrnamentType.None, null, double.NaN,
                                  Color.Empty, Color.Empty);
      }
    }

    protected void GetVisibleDateRange(XCoordinateMap map, RenderingContext context,
                                       out DateTime from, out DateTime to)
    {
      from = map.XTODateTime(0);
      // The visible span runs from pixel 0 to the client width of the layer group, converted to
      // times by the map.
      to = map.XTODateTime(context.GetClientSize(myLayer.LayerGroup).Width);
    }

    private double GetOrnamentValue(ValueScale scale,
                                    Graphics g,
                                    RenderingContext context,
                                    ValueScaleRenderingContext context2)
    {
      TimeScale timeScale = scale.LayerGroup.TimeScale;

      TimeScaleRenderingContext timeContext = timeScale.GetTimeScaleRenderingContext(g, context);
      DateTime from, to;
      GetVisibleDateRange(timeContext, context, out from, out to);

      TimeSeriesValues values = GetLineData(from, to);
      // Walks backwards so the first hit is the latest value at or before the time scale's
      // reference time; NaN if every cached value lies after it.
      for (int i = values.Count - 1; i >= 0; i--)
      {
        // return value.
        if (values[i].Time <= timeScale.ReferenceTime)
          return values[i].Value;
      }

      return double.NaN;
    }

    public double GetValue(DateTime t)
    {
      RenderingContext context = ScreenRenderingContext.Instance;
      TimeScale timeScale = myOwner.Layer.ChartContext.TimeScale;

      // Uses the screen rendering context, so the lookup always sees the on-screen visible range,
      // not a print or export range.
      DateTime from, to;
      using (Graphics g = context.CreateGraphics(timeScale))
      {
        TimeScaleRenderingContext timeContext = timeScale.GetTimeScaleRenderingContext(g, context);
        GetVisibleDateRange(timeContext, context, out from, out to);
      }

      TimeSeriesValues values = GetLineData(from, to);
      // Only times inside the visible range are cached; a time outside it yields NaN even when the
      // series has a value there. Scanning stops at the first older item because the cache is in
      // ascending time order.
      for (int i = values.Count - 1; i >= 0; i--)
      {
        // find the same time.
        if (values[i].Time == t)
          return values[i].Value;

        // exit early if too small time.
        if (values[i].Time < t)
          return double.NaN;
      }

      return double.NaN;
    }

    protected TimeSeries MyTimeSeries
    {
      get { return myTimeSeries; }
    }

    public string FieldName
    {
      get
      {
        return myField.Name;
      }
    }

    public string FieldDisplayName
    {
      get
      {
        return myField.DisplayName;
      }
    }

    public Type FieldType
    {
      get
      {
        return myField.FieldType;
      }
    }

    //--- Implementation service.

    private TimeSeriesIterator FindTheFirstDefinedValue(TimeSeriesIterator seriesIt,
                                                        TimeSeriesField field,
                                                        DateTime rightBound)
    {
      // Steps forward past a head position or undefined values until a defined value is found;
      // returns null if the series ends or the bound is passed first.
      if (seriesIt.IsAtHead() || Value.IsUndefined(seriesIt.ReadDoubleField(field)))
      {
        do
        {
          // Cannot increment.
          if (!seriesIt.Increment())
            return null;

          //--- Return an iterator iff it's within the right bound.
          if (seriesIt.Time > rightBound)
            return null;
        } while (!Value.IsDefined(seriesIt.ReadDoubleField(field)));

        return seriesIt;
      }

      // The "not head" and "not defined value"
      // values of the iterator are already correct.
      return seriesIt;
    }

    /// <summary>
    /// Number of bars to step back before "from" when filling the cache; 0 means no look-back.
    /// </summary>
    protected virtual int GetLeftLineDataSearch()
    {
      return 0;
    }

    /// <summary>
    /// Number of undefined values tolerated past the right bound before scanning stops; with 0 the
    /// first undefined value past the bound ends the scan.
    /// </summary>
    protected virtual int GetRightMaxLineDataSearch()
    {
      return 0;
    }

    /// <summary>
    /// Expands (to the right only) the value cache up to two parameters:
    /// from - one of the cache, from which the values will be expanded, but not in.
    /// to - The right border of the expantion.
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    private void ExpandCache(DateTime from, DateTime to)
    {
      //--- Skip field.
      TimeSeriesField field = GetFieldToUse();
      // A field the series does not carry yields no values, leaving the cache valid but empty.
      if (Array.IndexOf(MyTimeSeries.Fields, field) == -1)
        return;

      DateTime rightBound = to;
      // Starts at the item at or before the old cache end and moves strictly past it, so the item
      // already cached at that time is not added twice.
      TimeSeriesIterator seriesIt = MyTimeSeries.GetSmallerOrEqualIterator(from);
      if (seriesIt == null)
        return;

      //--- Go until after the from.
      while (seriesIt.Time <= from)
      {
        // Cannot increment -> OUT.
        if (!seriesIt.Increment())
          return;
      }

      //--- Convert to values.
      int count = 0;
      int max = GetRightMaxLineDataSearch();

      do
      {
        double value = seriesIt.ReadDoubleField(field);
        if (Value.IsDefined(value))
        {
          myValuesCache.Add(seriesIt.Time, value);

          //--- Check right bound.
          if (seriesIt.Time > rightBound)
            return;
        }
        else
        {
          //--- Undefined value beyond the bound. Increment counter.
          if (seriesIt.Time > rightBound)
          {
            count++;
            if (count >= max)
              return;
          }
        }
      } while (seriesIt.Increment());
    }

    private void PopulateCache(DateTime from, DateTime to)
    {
      //--- Skip field.
      TimeSeriesField field = GetFieldToUse();
      if (Array.IndexOf(MyTimeSeries.Fields, field) == -1)
        return;

      //--- Traverse time series from left to right and get values.
      DateTime rightBound = to;
      // Look-back steps make the line start left of the visible edge, so the first segment enters
      // the view instead of starting inside it.
      TimeSeriesIterator seriesIt = MyTimeSeries.GetSmallerOrEqualIterator(from);
      {
        int leftSearch, i;
        for (leftSearch = GetLeftLineDataSearch(), i = 0;
             i < leftSearch;
             i++)
        {
          seriesIt.Decrement();
        }
      }

      //--- Assure first defined value.
      seriesIt = FindTheFirstDefinedValue(seriesIt, field, rightBound);

      // Null means no defined value exists between the look-back start and the right bound.
      if (seriesIt == null) // There are no values that exist at the left
        return;

      //--- Convert to values.
      int count = 0;
      int max = GetRightMaxLineDataSearch();

      do
      {
        double value = seriesIt.ReadDoubleField(field);
        if (Value.IsDefined(value))
        {
          myValuesCache.Add(seriesIt.Time, value);

          //--- Check right bound.
          if (seriesIt.Time > rightBound)
            return;
        }
        else
        {
          //--- Undefined value beyond the bound. Increment counter.
          if (seriesIt.Time > rightBound)
          {
            count++;
            if (count >= max)
              return;
          }
        }
      } while (seriesIt.Increment());
    }

    /// <summary>
    /// Gets TimeSeriesValues for the specified interval.
    /// </summary>
    protected TimeSeriesValues GetLineData(DateTime from, DateTime to)
    {
      //--- Perfect cache match.
      if (myValuesCache.Valid && myValuesCache.From == from)
      {
        // Expand cache if needed, on the right side.
        if (myValuesCache.To != to)
        {
          // Same left edge: only the part after the last cached item is read. A narrower "to" just moves To
          // and leaves extra items, which callers filter by time.
          int cachedCount = myValuesCache.Count;
          ExpandCache(cachedCount > 0 ? myValuesCache[cachedCount - 1].Time : myValuesCache.To, to);

          myValuesCache.To = to;
        }
      }
      //--- Cache missing or mismatch on the left side.
      else
      {
        //--- The dump!
        myValuesCache.From = from;
        myValuesCache.To = to;
        // Validate empties the items and marks valid before filling, so the cache never mixes
        // values from the old range with the new one.
        myValuesCache.Validate();

        PopulateCache(from, to);
      }

      return myValuesCache;
    }

    public override void Dispose()
    {
      base.Dispose();

      myValuesCache.Dispose();
    }
  }

  /// <summary>
  /// Auxillary class.
  /// This is an extension to TimeSeriesValues.
  /// </summary>
  /// 
  internal sealed class TimeSeriesValuesCache : TimeSeriesValues, IDisposable
  {
    private bool myIsValid;

    private int myItemCount;

    private TimeSeriesValuesCacheItem[] myItems = new TimeSeriesValuesCacheItem[0];

    private CacheCleaner myCacheCleaner;

    public TimeSeriesValuesCache()
    {
      // The cleaner frees the item array after two hours without a Touch; every validity check and
      // invalidation counts as use.
      myCacheCleaner = new CacheCleaner(TimeSpan.FromHours(2));

      myCacheCleaner.CleanCache += CleanCache;
    }

    public void Add(DateTime t, double val)
    {
      if (myItems.Length == myItemCount)
      {
        // Grows by doubling with a floor of 100 items, e.g. 0 → 100 → 200 → 400, keeping Add
        // amortised constant time.
        var replacement = new TimeSeriesValuesCacheItem[ Math.Max(myItemCount * 2, 100) ];
        Array.Copy(myItems, replacement, myItemCount);

        myItems = replacement;
      }

      TimeSeriesValuesCacheItem newItem = new TimeSeriesValuesCacheItem();
      newItem.Time = t;
      newItem.Value = val;

      myItems[myItemCount++] = newItem;
    }

    public int Count
    {
      get
      {
        // Reading while invalid is rejected, so callers must go through GetLineData, which
        // validates first.
        Param.Check(myIsValid);

        return myItemCount;
      }
    }

    public TimeSeriesValuesCacheItem this[int index]
    {
      get
      {
        Param.Check(myIsValid);
        Param.Check(index < myItemCount);

        return myItems[index];
      }
    }

    private DateTime myFrom;

    public DateTime From
    {
      get { return myFrom; }
      set { myFrom = value; }
    }

    private DateTime myTo;

    public DateTime To
    {
      get { return myTo; }
      set { myTo = value; }
    }

    public void Invalidate()
    {
      //--- Report recent use to the cleaner.
      myCacheCleaner.Touch();

      myIsValid = false;
      myItemCount = 0;
    }

    /// <summary>
    /// Invalidates the cache from the given time on.
    /// Everything at or to the right of '<from>' is removed;
    /// the cache is kept up to the last item before it.
    /// </summary>
    public void Invalidate(DateTime from, DateTime to)
    {
      if (myIsValid)
      {
        //--- There's something to truncate...
        if (myItemCount > 0)
        {
          //--- Find where to cut.
          int index = FindPositionSmallerThan(from);

          //--- Truncate: remove everything right to index.
          if (index != -1)
          {
            myCacheCleaner.Touch();

            // Keeps items 0..index, the last ones strictly before "from"; To is pulled back to
            // that item's time so the next GetLineData expands from there.
            myItemCount = index + 1;

            //--- Synchronize To with the last kept item to properly expand.
            myTo = this[index].Time;

            return;
          }

          // Nothing lies before "from", so the whole cache is dropped instead of truncated.
          Invalidate();
          return;
        }

        //--- Remove all.
        Invalidate();
      }
    }
    
    public void Validate()
    {
      //--- Report recent use to the cleaner.
      myCacheCleaner.Touch();

      myIsValid = true;
      myItemCount = 0;
    }

    public void Dispose()
    {
      myCacheCleaner.CleanCache -= CleanCache;
      myCacheCleaner.Dispose();
    }

    public bool Valid
    {
      get
      {
        //--- Report recent use to the cleaner.
        myCacheCleaner.Touch();

        return myIsValid;
      }
    }

    /// <summary>
    /// Might return -1 if none.
    /// </summary>
    private int FindPositionSmallerThan(DateTime t)
    {
      int countMinusOne = Count - 1;
      for (int index = countMinusOne; index >= 0; index--)
      {
        if (this[index].Time < t)
          return index;
      }

      //--- Nothing found.
      return -1;
    }

    public DateTime FindLastTimeSmallerThan( DateTime t )
    {
      if (Valid && t != DateTime.MinValue)
      {
        int count = Count;
        int countMinusOne = count - 1;
        const int MAX_LOOK_BACK = 5;

        // Looks at most at the last four items; DateTime.MinValue means none of them is earlier
        // than t, or the cache is invalid, or t is MinValue.
        for (int i = countMinusOne; (i >= 0) && (i > count - MAX_LOOK_BACK); i--)
          if (this[i].Time < t)
            return this[i].Time;
      }

      return DateTime.MinValue;
    }
    
    private void CleanCache()
    {
      myIsValid = false;
      myItemCount = 0;
      // Releases the array, not just the count, so memory is returned; the next GetLineData
      // repopulates.
      myItems = new TimeSeriesValuesCacheItem[ 0 ];
    }
  }
}
