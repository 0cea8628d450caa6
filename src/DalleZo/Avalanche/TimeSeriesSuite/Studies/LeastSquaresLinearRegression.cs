/*
 * Fits a least-squares straight line to the most recent bars of one numeric field of a chart data
 * source's time series, and draws it on a chart layer as a single line item. A constructor, or the
 * XML-loading constructor, takes a reference-counted data source and subscribes to its time series
 * events. OnConnected then places the line and two header cells on a layer, and OnDisconnected
 * takes them off again. Dispose releases the subscriptions and reference counts. The fitted line
 * is computed lazily and cached; every time series event clears the cache and asks the layer to
 * redraw. Dialog edits go through undoable actions, and the static default bar count and colour
 * are saved and loaded through a formatter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Annotations;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using System.Globalization;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    /// <summary>
    /// An instance is attached to at most one layer at a time: OnConnected requires myLayer to be
    /// null, and OnDisconnected resets it to null.
    /// </summary>
    public class LeastSquaresLinearRegression : LayerObject, IDisposable, Saveable, ManipulableObject,
        LineVisualObjectDataSource, DataPointInfoProvider, DomObjectContainer, DomObject,
        ObjectWithAPropertiesDialog, Annotation
    {
        //constructors

        public LeastSquaresLinearRegression(
            ChartDataSource cds,
            int barCount,
            string field)
        {
            Param.NotNull(cds);
            // A count of 1 passes this check, but ComputeLineData needs two defined values, so
            // such a study never shows a line.
            Param.Check(barCount >= 1);

            myDataSource = cds;
            // Balanced by DecrementRefCount in Dispose.
            myDataSource.IncrementRefCount();

            myBarCount = barCount;
            myField = field;

            // The colour is copied from the static default at construction, so a later change of
            // defaults leaves this line's colour unchanged.
            myLineItem = new LineItem(this, ourDefaultColor, this);

            // Must run after myDataSource is assigned, because it reads the time series and the
            // name from it.
            InitBasedOnDataSource();
        }

        public LeastSquaresLinearRegression(
            RenderingContext context,
            Kit kit,
            TimeSeriesProperties timeSeriesProperties,
            XmlReader reader,
            IdToObjectMap sharedObjects)
        {
            // Reads the elements in exactly the order Save writes them: BarCount, DataSource,
            // Field, Color.
            using (XmlReadBlock block = new XmlReadBlock(reader, "LeastSquaresLinearRegression"))
            {
                // Only version "1" is accepted; any other value fails the check.
                Param.Check(block.GetAttribute("version") == "1");
                myBarCount = reader.ReadIntElement("BarCount");
                // The stored integer is an id into sharedObjects, so the data source must already
                // be present in that map.
                myDataSource = (ChartDataSource)sharedObjects[reader.ReadIntElement("DataSource")];
                myDataSource.IncrementRefCount();
                myField = reader.ReadAttributeOnlyElement("Field");
                myLineItem = new LineItem(this, reader.ReadColorElement("Color"), this);
            }
            // Setting the context here means OnConnected keeps it instead of taking the host's
            // context.
            myRenderingContext = context;
            InitBasedOnDataSource();
        }

        private void InitBasedOnDataSource()
        {
            // The time series and the name obtained here are released with DecrementRefCount in
            // Dispose, together with the handlers added below.
            myTimeSeries = myDataSource.GetTimeSeries();
            myTimeSeries.BarsInRangeChanged += OnInputBarsInRangeChanged;
            myTimeSeries.FieldsChanged += OnInputFieldsChanged;
            myTimeSeries.LastTimeChanged += OnInputLastTimeChanged;
            myTimeSeries.TimelineChanged += OnInputTimelineChanged;
            myTimeSeries.TimelineIdentityChanged += OnInputTimelineIdentityChanged;
            myInputName = myDataSource.GetErgonomicName();
            myInputName.ErgonomicNameChanged += OnInputErgonomicNameChanged;
            // Dispose removes this same pair; the combined status is what the status cell
            // displays.
            myStatus.Add(myTimeSeries, myInputName);
        }


        //LayerObject implementation

        public void OnDeselected()
        {
        }

        public string GetShortName()
        {
            return "Least Squares Linear Regression";
        }

        public string GetLongName()
        {
            return GetShortName();
        }

        public bool HasFirstTime { get { return false; } }

        public void OnSelected()
        {
        }

        /// <summary>
        /// Reverses OnConnected. Clearing myLayer at the end lets the Param.IsNull check in
        /// OnConnected pass on a later reconnect.
        /// </summary>
        public void OnDisconnected()
        {
            Param.NotNull(myLayer);
            
            //Remove the object from the layer, this is how we disconnect the op.
            myLayer.RemoveVisualObject(myLineItem);

            // The true/false flags match those used when each cell was added in OnConnected.
            myLayer.RemoveCellFromCommonheader(myStatusCell, true);
            myLayer.RemoveCellFromCommonheader(myHeaderCell, false);
            myStatusCell.Dispose();
            myHeaderCell.Dispose();
            myStatusCell = null;
            myHeaderCell = null;
            myLayer = null;
        }

        public VisualObject[] GetVisualObjects()
        {
            return new VisualObject[] { myLineItem };
        }

        public Layer Layer { get { return myLayer; } }

        public void OnConnected(Layer layer)
        {
            Param.NotNull(layer);
            Param.IsNull(myLayer);

            myLayer = layer;
            myLayer.AddVisualObject(myLineItem);

            // The host's context is used only when the loading constructor has not supplied one.
            if (myRenderingContext == null)
            {
                myRenderingContext = layer.LayerGroup.Host.RenderingContext;
            }

            //header cells for input plot

            myStatusCell = new StatusCell(myRenderingContext.CreateNewComponentHost(), myStatus,
                new GetBackgroundPainterFunction(GetBackgroundPainter),
                new GetVisualObjectFunction(GetVisualObject),
                new FontFunction(GetFont));
            layer.AddCellToCommonHeader(myStatusCell, true);

            myHeaderCell = new SimpleHeaderCell(myRenderingContext.CreateNewComponentHost(),
                new StringFunction(GetHeaderText),
                new ColorFunction(GetForegroundColor),
                new GetBackgroundPainterFunction(GetBackgroundPainter),
                new GetVisualObjectFunction(GetVisualObject),
                new FontFunction(GetFont));
            layer.AddCellToCommonHeader(myHeaderCell, false);
        }

        /// <summary>
        /// Does not touch the layer or the header cells; those are released only by OnDisconnected.
        /// </summary>
        public void Dispose()
        {
            myDataSource.DecrementRefCount();
            myStatus.Remove(myTimeSeries, myInputName);
            myTimeSeries.BarsInRangeChanged -= OnInputBarsInRangeChanged;
            myTimeSeries.FieldsChanged -= OnInputFieldsChanged;
            myTimeSeries.LastTimeChanged -= OnInputLastTimeChanged;
            myTimeSeries.TimelineChanged -= OnInputTimelineChanged;
            myTimeSeries.TimelineIdentityChanged -= OnInputTimelineIdentityChanged;
            myTimeSeries.DecrementRefCount();
            myInputName.ErgonomicNameChanged -= OnInputErgonomicNameChanged;
            myInputName.DecrementRefCount();
        }

        //Serializable implementation

        public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
        {
            using (XmlWriteBlock block = new XmlWriteBlock(writer, "LeastSquaresLinearRegression"))
            {
                writer.WriteAttributeString("version", "1");
                writer.WriteIntElement("BarCount", myBarCount);
                // Writes the data source's shared id rather than the source itself; the loading
                // constructor resolves it through its map.
                writer.WriteIntElement("DataSource",sharedObjects[myDataSource]);
                writer.WriteAttributeOnlyElement("Field", myField);
                writer.WriteColorElement("Color", myLineItem.Color);
            }
        }

        //LineVisualObjectDataSource implementation

        public LineVisualObjectData GetData(LineItem vobj, LayerRenderingContext context)
        {
            // Serves only its own line item; any other item fails the check.
            Param.Check(vobj == myLineItem);

            LineVisualObjectData data = new LineVisualObjectData();
            LineData lineData = GetLineData();
            if (lineData.Visible)
            {
                // Converts the fitted endpoints from time and value into x and y coordinates using
                // the layer's current scale.
                data.SetData(
                    context.DateTimeToX(lineData.T1), context.ValueToY(lineData.Price1),
                    context.DateTimeToX(lineData.T2), context.ValueToY(lineData.Price2),
                    false, false);
            }
            else
            {
                data.IsVisible = false;
            }
            return data;
        }

        //figure out the line data based on the input  ymbols
        //always uses the data in the input symbols (not the layer)
        private LineData GetLineData()
        {
            // The cache is cleared by OnInputsChanged, so recomputation waits until the next
            // request after an input change.
            if (!isMyCachedLineDataValid)
            {
                myCachedLineData = ComputeLineData();
                isMyCachedLineDataValid = true;
            }
            return myCachedLineData;
        }

        private LineData ComputeLineData()
        {
            TimeSeriesField field = TimeSeriesField.None;
            // "Default" selects the series' default field. Any other name picks the first
            // double-typed field whose name matches ignoring case in the invariant culture, so
            // "close" matches a field named "Close".
            if (myField == "Default")
            {
                field = myTimeSeries.DefaultField;
            }
            else
            {
                foreach (TimeSeriesField f in myTimeSeries.Fields)
                {
                    if (f.Name.ToUpper(CultureInfo.InvariantCulture) == myField.ToUpper(CultureInfo.InvariantCulture) &&
                        f.FieldType == typeof(double))
                    {
                        field = f;
                        break;
                    }
                }
            }
            LineData lineData = new LineData();
            // No usable field hides the line instead of failing.
            if (field == TimeSeriesField.None)
            {
                lineData.Visible = false;
                return lineData;
            }

            // Starts at the last bar at or before LastTime; being at the head here means there is
            // no such bar.
            TimeSeriesIterator it = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);
            if (it.IsAtHead())
            {
                lineData.Visible = false;
                return lineData;
            }
            // c counts the bars in the window, including the last bar. For example, with
            // myBarCount 10 and only 4 bars, the iterator steps back past the first bar to the
            // head with c = 5. It is then moved forward to the first bar and c becomes 4.
            int c = 1;
            while (c < myBarCount && !it.IsAtHead())
            {
                it.Decrement();
                c++;
            }
            if (it.IsAtHead())
            {
                it.Increment();
                c--;
            }
            // T1 is the oldest bar in the window, whether or not its value is defined.
            DateTime from = it.Time;

            double sum_xy = 0.0;
            double sum_x = 0.0;
            double sum_y = 0.0;
            double sum_x_sqr = 0.0;
            int numBars = 0;
            DateTime to = from;
            // Walks forward over all c bars. Bars with undefined values are skipped for the sums
            // but still move the iterator and update the end time.
            for (int i = 1; i <= c; ++i)
            {
                double y = it.ReadDoubleField(field);
                if (Value.IsDefined(y))
                {
                    ++numBars;
                    sum_xy += (numBars * y);
                    sum_x += numBars;
                    sum_y += y;
                    sum_x_sqr += ((double)numBars * numBars);
                }
                to = it.Time;
                it.Increment();
            }

            // Fewer than two bars in the window have a defined value, so there is no line to fit.
            if (numBars < 2)
            {
                lineData.Visible = false;
                return lineData;
            }

            // Least-squares slope over x = 1..numBars, the position among defined bars only, so
            // undefined values do not leave gaps. Example: y = 2, 4, 6 gives sum_x=6,
            // sum_x_sqr=14, sum_y=12, sum_xy=28, so b = (84-72)/(42-36) = 2.
            double b = (numBars * sum_xy - sum_x * sum_y) / (numBars * sum_x_sqr - sum_x * sum_x);
            // Intercept of the fit. Continuing the example above: a = (12 - 2*6)/3 = 0, so Price1
            // = 2 and Price2 = 6.
            double a = (sum_y - b * sum_x) / numBars;
            // The endpoints are the fitted values at x = 1 and x = numBars.
            double price1 = a + b * 1.0;
            double price2 = a + b * numBars;
            // T2 is the time of the last bar read in the window.

            lineData.Visible = true;
            lineData.T1 = from;
            lineData.T2 = to;
            lineData.Price1 = price1;
            lineData.Price2 = price2;

            return lineData;
        }

        private void OnInputBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
        {
            OnInputsChanged();
        }

        /// <summary>
        /// The redraw request is made only while connected; an unattached study just marks its
        /// cache stale.
        /// </summary>
        private void OnInputsChanged()
        {
            isMyCachedLineDataValid = false;
            if (myLayer != null)
            {
                myLayer.OnDataChanged();
            }
        }

        /// <summary>
        /// Each of these handlers ignores its arguments, because any change of the input
        /// invalidates the whole fit.
        /// </summary>
        private void OnInputFieldsChanged(TimeSeries source) { OnInputsChanged(); }

        private void OnInputLastTimeChanged(Timeline source) { OnInputsChanged(); }

        private void OnInputTimelineChanged(Timeline source, DateTime from, DateTime to) { OnInputsChanged(); }

        private void OnInputTimelineIdentityChanged(Timeline source) { OnInputsChanged(); }

        //DomObjectContainer

        public void GetDomSubObjects(DomObjectCollection collection)
        {
            // Exposes the line item as a sub-object named "Line".
            collection.Add("Line", myLineItem);
        }

        //ObjectWithAPropertiesDialog

        public ObjectWithAPropertiesDialogResult ShowPropertiesDialog(
            IWin32Window parent,
            ObjectWithAPropertiesDialogArgument argument)
        {
            using (PeriodAndColorPropertiesDialog dlg = new PeriodAndColorPropertiesDialog())
            {
                dlg.Color = myLineItem.Color;
                dlg.NumBars = myBarCount;

                // Cancel changes nothing. OK creates an action only for values that actually
                // differ from the current ones.
                if (dlg.ShowDialog(parent) == DialogResult.OK)
                {
                    //apply the settings
                    UserAction changeStudyAction = null;
                    UserAction changeDefaultsAction = null;

                    if (this.myLineItem.Color != dlg.Color || this.myBarCount != dlg.NumBars)
                    {
                        changeStudyAction = new ChangeStudySettings(this, dlg.NumBars, dlg.Color);
                    }
                    if (dlg.SaveSettingsAsDefault)
                    {
                        if (ourDefaultBarCount != dlg.NumBars || ourDefaultColor != dlg.Color)
                        {
                            changeDefaultsAction = new ChangeDefaultStudySettings(dlg.NumBars, dlg.Color);
                        }
                    }

                    // When both the study and the defaults change, they are wrapped in one
                    // composite action, so a single undo reverts both.
                    if (changeStudyAction != null && changeDefaultsAction != null)
                    {

                        UndoBuffer.Get.Execute(new CompositeAction2(
                            new UserAction[] { changeStudyAction, changeDefaultsAction },
                            "Change Least Squares Linear Regression Properties and Defaults"));
                    }
                    else if (changeStudyAction != null)
                    {
                        UndoBuffer.Get.Execute(changeStudyAction);
                    }
                    else if (changeDefaultsAction != null)
                    {
                        UndoBuffer.Get.Execute(changeDefaultsAction);
                    }
                }
            }

            // Every path returns null.
            return null;
        }

        #region Operations

        /// <summary>
        /// Undo works by swapping: Perform applies the stored settings and returns a new action
        /// holding the previous ones, and running that action restores them.
        /// </summary>
        [Serializable]
        class ChangeStudySettings : DoAndUndoUserAction
        {
            public ChangeStudySettings(LeastSquaresLinearRegression study, int barCount, Color color)
            {
                myStudy = study;
                myBarCount = barCount;
                myColor = color;
            }

            protected override DoAndUndoUserAction Perform()
            {
                int oldBarCount = myStudy.myBarCount;
                Color oldColor = myStudy.myLineItem.Color;

                // The colour is always applied, but only a bar count change recomputes the line,
                // since the colour does not affect its geometry.
                myStudy.myLineItem.Color = myColor;
                if (oldBarCount != myBarCount)
                {
                    myStudy.myBarCount = myBarCount;
                    myStudy.OnInputsChanged();
                }

                return new ChangeStudySettings(myStudy, oldBarCount, oldColor);
            }

            public override string GetActionName()
            {
                return "Change Study Properties";
            }

            [SerializeReferenceOnly]
            LeastSquaresLinearRegression myStudy;
            int myBarCount;
            Color myColor;
        }

        [Serializable]
        class ChangeDefaultStudySettings : DoAndUndoUserAction
        {
            public ChangeDefaultStudySettings(int barCount, Color color)
            {
                myBarCount = barCount;
                myColor = color;
            }

            /// <summary>
            /// Uses the same swap pattern on the static defaults. Existing studies keep their own
            /// bar count and colour.
            /// </summary>
            protected override DoAndUndoUserAction Perform()
            {
                int oldBarCount = ourDefaultBarCount;
                Color oldColor = ourDefaultColor;

                ourDefaultBarCount = myBarCount;
                ourDefaultColor = myColor;

                return new ChangeDefaultStudySettings(oldBarCount, oldColor);
            }

            public override string GetActionName()
            {
                return "Change Least Squares Linear Regression Defaults";
            }

            int myBarCount;
            Color myColor;
        }
        #endregion Operations

        //properties

        public static int DefaultBarCount { get { return ourDefaultBarCount; } }


        /// <summary>
        /// Writes the bar count, then the colour. LoadSettings reads and casts them in the same
        /// order, so the two methods must stay in step.
        /// </summary>
        private static void SaveSettings(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
            HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);
            adapter.Serialize(ourDefaultBarCount, "DefaultBarCount");
            adapter.Serialize(ourDefaultColor, "DefaultColor");
            adapter.Flush();
        }

        private static void LoadSettings(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
            HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter, stream);
            ourDefaultBarCount = (int)adapter.Deserialize();
            ourDefaultColor = (Color)adapter.Deserialize();
        }

        private static void ResetSettings()
        {
            // These are the same values as the static field initializers.
            ourDefaultBarCount = 10;
            ourDefaultColor = Color.Blue;
        }


        //Avalanche.InputErgonomicNameChanged
        private void OnInputErgonomicNameChanged(ErgonomicName n)
        {
            // The header cell exists only while connected, so a name change at any other time is
            // ignored. Only the header text depends on the name, so the line cache is left
            // untouched.
            if (myHeaderCell != null)
            {
                myHeaderCell.OnCellChanged();
            }
        }

        private string GetHeaderText()
        {
            // For example, a bar count of 10 gives "LIN (<short name>, 10)".
            return "LIN (" + myInputName.ShortName + ", " + myBarCount + ")";
        }

        private Color GetForegroundColor() { return myLineItem.Color; }

        /// <summary>
        /// This and GetFont read myLayer, so they are valid only while connected; the header cells
        /// that call them exist only during that time.
        /// </summary>
        private BackgroundPainter GetBackgroundPainter() { return myLayer.ChartColors.BackgroundPainter; }

        private VisualObject GetVisualObject() { return myLineItem; }

        private Font GetFont() { return myLayer.ChartColors.Font; }

        //Avalanche.Charts.DataPointInfoProvider implementation

        public DataPointInfo[] GetInfoFor(DateTime t)
        {
            LineData lineData = GetLineData();

            string valueString = "n/a";
            // Times outside the fitted span report "n/a".
            if (lineData.T1 <= t && lineData.T2 >= t)
            {
                using (Graphics grfx = myLayer.LayerGroup.Host.CreateGraphics())
                {
                    LayerRenderingContext context = myLayer.GetLayerRenderingContext(
                        grfx, myLayer.LayerGroup.Host.RenderingContext);

                    // The interpolation is done in pixel space and the result is converted back to
                    // a value. With t1X=100, pr1Y=200, t2X=300 and pr2Y=100, the slope is -0.5 and
                    // the intercept is 250, so tX=200 gives y=150.
                    float tX = context.DateTimeToX(t);
                    float t1X = context.DateTimeToX(lineData.T1);
                    float t2X = context.DateTimeToX(lineData.T2);
                    float pr1Y = context.ValueToY(lineData.Price1);
                    float pr2Y = context.ValueToY(lineData.Price2);
                    float slope = (pr2Y - pr1Y) / (t2X - t1X);
                    float yInterc = pr1Y - slope * t1X;
                    float y = slope * tX + yInterc;
                    FormatDefinition fd = myLayer.ValueScale.GetFormatDef();
                    // The cast to int truncates y to a whole pixel before YToValue, so the
                    // reported value has pixel precision.
                    valueString = fd.Format(context.YToValue((int)y));
                }
            }
            return new DataPointInfo[]{
                new DataPointInfo("LIN", valueString, myLineItem.Color)};
        }

        //implementation

        struct LineData
        {
            public DateTime T1;
            public DateTime T2;
            public double Price1;
            public double Price2;
            /// <summary>
            /// When Visible is false the other fields are not set, and GetData draws nothing.
            /// </summary>
            public bool Visible;
        }

        /// <summary>
        /// The default colour is read by the first constructor; the default bar count is only
        /// exposed through DefaultBarCount and changed by the settings actions.
        /// </summary>
        private static int ourDefaultBarCount = 10;
        private static Color ourDefaultColor = Color.Blue;

        private RenderingContext myRenderingContext;
        private Layer myLayer;
        private LineItem myLineItem;
        private ChartDataSource myDataSource;
        private int myBarCount;
        private string myField;
        private TimeSeries myTimeSeries;
        private ErgonomicName myInputName;
        private CompositeStatus myStatus = new CompositeStatus();
        private LineData myCachedLineData;
        /// <summary>
        /// Starts false, so the first GetLineData call computes the line.
        /// </summary>
        private bool isMyCachedLineDataValid;
        /// <summary>
        /// This cell and myStatusCell are null before OnConnected and after OnDisconnected.
        /// </summary>
        private SimpleHeaderCell myHeaderCell;
        private StatusCell myStatusCell;
    }
}
