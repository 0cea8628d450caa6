/*
 * Makes one time series from a chart data source into a chart layer object that draws it as a
 * plot, shows header cells, answers data-point queries and saves itself to XML. Both constructors
 * build a plot through SetPlot, which owns the plot's color subscriptions and swaps it into the
 * layer when connected. Ref-counted objects taken from the data source are released in Dispose.
 * OnConnected must come before header or layer-dependent calls, because those read myLayer and
 * myHeader. Changing PlotStyle replaces the plot while keeping each style's additional settings in
 * an envelope keyed by style.
 */
using System;
using System.Drawing;
using System.Xml;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.Charts
{
[Serializable]
	public class ChartDataSourceLayerObject : LayerObjectWithHeader, Saveable,
        ManipulableObject, WithHeaderCellLifecycleManagement, 
        UserEnterableObject, PlotOwner, WithPlotStyleAdditionalSettings, 
        DataPointInfoProvider, DomObjectContainer, 
        System.Runtime.Serialization.IDeserializationCallback, ChartDataSourceProvider
	{
        /// <summary>
        /// Half-width, in time-scale x units, of the window around the hovered time that GetInfoFor
        /// passes to the data source: with centerX 200 the window spans the times at x 195 and x
        /// 205.
        /// </summary>
        private const int deltaX = 5;

        /// <summary>
        /// Tracks whether the status and symbol-name cells currently exist, so
        /// SetChartActiveAndHeadersShown only creates or removes them on a real change.
        /// </summary>
        private bool myAreHeaderCellsCreated;
        private bool myIsUserEntered;
        private Layer myLayer;
        private TimeSeries myTimeSeries;
        private LiveFormatDef myFormatDef;
        private ErgonomicName myErgonomicName;
        private TimeZoneOffset myTimeZoneOffset;
        private Plot myPlot;
        private Color myPreferredColor;
        private Color myPreferredAlternateColor;
        private Header myHeader;
        private SimpleHeaderCell mySymbolNameCell;
        private StatusCell myStatusCell;

        private readonly ChartDataSource myDataSource;
        /// <summary>
        /// Proxy standing for this series' identity; it is saved by path or shared-object id and
        /// re-pointed at myDataSource by ImbueIdentity.
        /// </summary>
        private ChartDataSourceProxy myImbuedIdentity;
        private readonly TimeSeriesField myField;
        /// <summary>
        /// True only when the plotted field is the default field and the series has exactly the
        /// four fields Open, High, Low and Close; this picks the bar plot, the OHLC styles and the
        /// four-value tooltip.
        /// </summary>
        private bool myHasOHLC;
        private string myName;
        /// <summary>
        /// Not serialized, so OnDeserialization has to restore it.
        /// </summary>
        [NonSerialized] private RenderingContext myRenderingContext;
        /// <summary>
        /// Envelope of per-style additional settings; settings for a style are stored when leaving
        /// it and reapplied when returning to it.
        /// </summary>
        private PlotStyleAdditionalSettings myPlotStyleAdditionalSettings = new PlotStyleAdditionalSettings();
        private CompositeStatus myStatus = new CompositeStatus();
        /// <summary>
        /// Style to switch to when the series gains OHLC fields; the next field updates when it
        /// loses them. PlotStyle's setter rewrites whichever one matches the current OHLC state.
        /// </summary>
        private PlotStyle myHighAndLowPreferredPlotStyle = BarPlot.Style;
        private PlotStyle myNoHighAndLowPreferredPlotStyle = LinePlot.Style;
        public ChartDataSourceLayerObject(RenderingContext renderingContext, ChartDataSource dataSource, 
                              TimeSeriesField field, Color[] colorWithAlternate, string name, 
                              PlotStyleAdditionalSettings additionalCreationSettings)
        {
            // The color array is not checked here, but the code below reads element 0, so it must
            // hold at least one color.
            Param.NotNull(renderingContext, dataSource);
            myRenderingContext = renderingContext;
            myDataSource = dataSource;
            // This object keeps its own count on the data source; Dispose releases it.
            myDataSource.IncrementRefCount();

            myImbuedIdentity = new ChartDataSourceProxy(myDataSource);
            
            myField = field;
            // Must run before the OHLC test below, which reads myTimeSeries.
            InitIndividualFieldsFrom(dataSource);
            myPreferredColor = colorWithAlternate[0];
            // A one-color array gives the same color for both, so plots that use an alternate
            // color still get a defined value.
            if (colorWithAlternate.Length > 1)
                myPreferredAlternateColor = colorWithAlternate[1];
            else
                myPreferredAlternateColor = myPreferredColor;
            myName = name;

            TimeSeriesField[] fields = myTimeSeries.Fields;
            // Example: fields {Open, High, Low, Close} with the default field give a bar plot;
            // adding Volume makes the length 5, so a line plot of the field is used instead.
            if (myField == StandardFields.DefaultDoubleField && fields.Length == 4 
                && Array.IndexOf(fields, StandardFields.Open) >= 0 && Array.IndexOf(fields, StandardFields.High) >= 0
                && Array.IndexOf(fields, StandardFields.Low) >= 0 && Array.IndexOf(fields, StandardFields.Close) >= 0)
            {
                BarPlot bp = new BarPlot(dataSource, this, colorWithAlternate, VisualObjectPriority.Symbol);
                SetPlot(bp);
                myHasOHLC = true;
            }
            else
            {
                LinePlot lp = new LinePlot(dataSource, field, this, colorWithAlternate, VisualObjectPriority.Symbol);
                SetPlot(lp);                
            }

            // Set after the plot exists so the setter can push any stored settings for the plot's
            // style into it.
            PlotStyleAdditionalSettings = additionalCreationSettings;

            // Status covers the series, format and time-zone objects; changes come back through
            // OnMyStatusChanged.
            myStatus.Add(myTimeSeries, myFormatDef, myTimeZoneOffset);
            // The ListensTo handlers in this class name myTimeSeries, myStatus and
            // myErgonomicName, and each is assigned before this call.
            EventBinder.Bind(this, typeof(ChartDataSourceLayerObject));
        }

        [ListensTo("myTimeSeries", "FieldsChanged")]
        private void OnTimeSeriesFieldsChanged(TimeSeries source)
        {
            // Keeps the old state so the plot is replaced only when the OHLC state flips, not on
            // every field change.
            var hadOHLC = myHasOHLC;
            TimeSeriesField[] fields = myTimeSeries.Fields;
            myHasOHLC = myField == StandardFields.DefaultDoubleField && fields.Length == 4
                     && Array.IndexOf(fields, StandardFields.Open) >= 0
                     && Array.IndexOf(fields, StandardFields.High) >= 0
                     && Array.IndexOf(fields, StandardFields.Low) >= 0
                     && Array.IndexOf(fields, StandardFields.Close) >= 0;

            // When the series becomes OHLC the last style chosen for OHLC data (bar by default) is
            // restored, and when it stops being OHLC the last non-OHLC style (line by default) is
            // restored; the PlotStyle setter then rebuilds the plot.
            if (myHasOHLC != hadOHLC)
            {
                if (myHasOHLC)
                {
                    PlotStyle = myHighAndLowPreferredPlotStyle;
                }
                else
                {
                    PlotStyle = myNoHighAndLowPreferredPlotStyle;
                }
            }
        }

        /// <summary>
        /// Caches the data source's series, name, format and time-zone objects; Dispose decrements
        /// each of them.
        /// </summary>
        private void InitIndividualFieldsFrom(ChartDataSource dataSource)
        {
            myTimeSeries = dataSource.GetTimeSeries();
            myErgonomicName = dataSource.GetErgonomicName();
            myFormatDef = dataSource.GetFormatDef();
            myTimeZoneOffset = dataSource.GetTimeZoneOffset();
        }

	    public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
		{
		    using (new XmlWriteBlock(writer, "ChartDataSourceLayerObject"))
			{
				// Version 6 is what the reading constructor expects at most; elements below are
				// read back in this same order.
				writer.WriteAttributeString("Version", "6");
				
				XmlUtils.WriteBoolElement(writer, "UserEntered", myIsUserEntered);
				XmlUtils.WriteAttributeOnlyElement(writer, "Expression", myName);
				XmlUtils.WriteAttributeOnlyElement(writer, "Field", myField.Name);
				XmlUtils.WriteColorElement(writer, "Color", myPreferredColor);
				XmlUtils.WriteColorElement(writer, "AlternateColor", myPreferredAlternateColor);
			    // A proxy reachable through the path manager is written as a path string;
			    // otherwise its shared-object id is written as an integer.
			    if (pathManager.IsObjectReachable(myImbuedIdentity))
                {
                    XmlUtils.WriteAttributeOnlyElement(writer, "ImbuedIdentity", "" + pathManager.GetObjectPath(myImbuedIdentity));
                }
                else
                {
                    XmlUtils.WriteIntElement(writer, "ImbuedIdentity", sharedObjects[myImbuedIdentity]);
                }
			    
				using (new XmlWriteBlock(writer, "PlotEnvelope"))
				{
				    // The assembly-qualified type name lets the reading constructor rebuild the
				    // exact plot class by reflection.
				    writer.WriteAttributeString("Type", myPlot.GetType().AssemblyQualifiedName);
					myPlot.Save(writer, sharedObjects);
				}
				PlotStyle.SavePlotStyle(writer, "HighAndLowPreferredPlotStyle", myHighAndLowPreferredPlotStyle);
				PlotStyle.SavePlotStyle(writer, "NoHighAndLowPreferredPlotStyle", myNoHighAndLowPreferredPlotStyle);
                // Reading the getter instead of the field would first copy the current plot's
                // settings into the envelope; the field is written as it stands.
                myPlotStyleAdditionalSettings.Save(writer, sharedObjects, pathManager);
			}
		}

        public ChartDataSourceLayerObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties,
                              XmlReader reader, IdToObjectMap sharedObjects, ObjectPathManager pathManager)
		{
            Param.NotNull(renderingContext, kit, timeSeriesProperties, reader, sharedObjects);
            myRenderingContext = renderingContext;

			using (XmlReadBlock block = new XmlReadBlock(reader, "ChartDataSourceLayerObject"))
			{
                // Files from version 1 to 6 are accepted; elements added in later versions fall
                // back to defaults when absent.
                int version = int.Parse(block.GetAttribute("Version"));
                Param.Check(version >= 1 && version <= 6);
                
                if (version >= 5)
                    myIsUserEntered = XmlUtils.ReadBoolElement(reader, "UserEntered");
                else
                    myIsUserEntered = true;

                myName = XmlUtils.ReadAttributeOnlyElement(reader, "Expression");
				// The field is always rebuilt as a double-valued field, whatever its name.
				myField = new TimeSeriesField(XmlUtils.ReadAttributeOnlyElement(reader, "Field"), typeof(double));
                myPreferredColor = XmlUtils.ReadColorElement(reader, "Color");
                if (version >= 4)
                    myPreferredAlternateColor = XmlUtils.ReadColorElement(reader, "AlternateColor");
                else
                    myPreferredAlternateColor = myPreferredColor;
			    if (version < 2)
			    {
			        // Version 1 files hold the proxy only as a shared-object id.
			        myImbuedIdentity = (ChartDataSourceProxy) sharedObjects[XmlUtils.ReadIntElement(reader, "ImbuedIdentity")];
			    }
			    else
			    {
			        string pathDescription = XmlUtils.ReadAttributeOnlyElement(reader, "ImbuedIdentity");
			        try
			        {
			            // A value that parses as an integer is taken as a shared-object id; any
			            // failure, from parsing or from the lookup, falls through to resolving it
			            // as an object path.
			            var id = int.Parse(pathDescription);
			            myImbuedIdentity = (ChartDataSourceProxy) sharedObjects[id];
			        }
                    catch
                    {
                        myImbuedIdentity = (ChartDataSourceProxy)pathManager.Resolve(ObjectPath.Parse(pathDescription));
			        }
			    }
			    
			    // This count is released in Dispose and in ImbueIdentity.
			    myImbuedIdentity.IncrementRefCount();
                // The data source is taken from the restored proxy, so this object draws whatever
                // the proxy points at.
                myDataSource = myImbuedIdentity.GetInner();
                InitIndividualFieldsFrom(myDataSource);
                
                using (XmlReadBlock plotBlock = new XmlReadBlock(reader, "PlotEnvelope"))
				{
                    String plotTypeName = plotBlock.GetAttribute("Type");
                    Type plotType = Type.GetType(plotTypeName);
                    // Rejects unknown types, types that are not plots and abstract plot types
                    // before any constructor is looked up.
                    Param.Check(plotType != null && typeof(Plot).IsAssignableFrom(plotType)
                                && !plotType.IsAbstract);
                    // Some versions of 4.0 had only one constructor.
				    System.Reflection.ConstructorInfo plotConstructorInfo = 
                        plotType.GetConstructor(
                        new Type[] { typeof(ChartDataSource), typeof(LayerObject), typeof(VisualObjectPriority),
                            typeof(XmlReader), typeof(IdToObjectMap) });
				    // The five-argument constructor is tried first; plot types that also need the
				    // field are built with the six-argument one below.
				    if (plotConstructorInfo != null)
				    {
				        SetPlot((Plot) plotConstructorInfo.Invoke(new object[]
				            {myDataSource, this, VisualObjectPriority.Symbol, reader, sharedObjects}));
				    }
				    else
                    {
				        plotConstructorInfo = plotType.GetConstructor(
                        new Type[] { typeof(ChartDataSource), typeof(TimeSeriesField), typeof(LayerObject), 
                            typeof(VisualObjectPriority),
                            typeof(XmlReader), typeof(IdToObjectMap) });
        				SetPlot((Plot) plotConstructorInfo.Invoke(new object[]
        				            {myDataSource, myField, this, VisualObjectPriority.Symbol, reader, sharedObjects}));
				    }

				    myStatus.Add(myTimeSeries, myFormatDef, myTimeZoneOffset);

                    TimeSeriesField[] fields = myTimeSeries.Fields;
	                // Same OHLC test as the other constructor, done after the plot is built so the
	                // plot type read from the file is kept even if it differs from what the test
	                // would pick.
	                myHasOHLC = myField == StandardFields.DefaultDoubleField && fields.Length == 4
	                            && Array.IndexOf(fields, StandardFields.Open) >= 0
	                            && Array.IndexOf(fields, StandardFields.High) >= 0
	                            && Array.IndexOf(fields, StandardFields.Low) >= 0
	                            && Array.IndexOf(fields, StandardFields.Close) >= 0;
				    
				    EventBinder.Bind(this, typeof(ChartDataSourceLayerObject));
				}
				// Before version 6 the preferred styles keep their field defaults, bar and line.
				if (version >= 6)
				{
				    myHighAndLowPreferredPlotStyle = PlotStyle.ReadPlotStyle(reader, "HighAndLowPreferredPlotStyle");
				    myNoHighAndLowPreferredPlotStyle = PlotStyle.ReadPlotStyle(reader, "NoHighAndLowPreferredPlotStyle");
				}
				if (version >= 3)
				{
                    myPlotStyleAdditionalSettings = PlotStyleAdditionalSettings.Read(reader);
				}
                else
                {
                    myPlotStyleAdditionalSettings = new PlotStyleAdditionalSettings();
                }
			}
		}
        
        /// <summary>
        /// The caller receives a counted reference and is responsible for releasing it.
        /// </summary>
        public ChartDataSource GetChartDataSource()
		{
            myDataSource.IncrementRefCount();
            return myDataSource;
		}

        [ListensTo("myStatus", "StatusChangedEvent")]
        void OnMyStatusChanged(StatusSource statusSource)
        {
            // The tooltip update is posted to the message queue instead of being run inside the
            // status event handler.
            MessageQueuePoster.Post(new VoidFunction(UpdateStatusToolTip));
        }

        private void UpdateStatusToolTip()
        {
            // The status cell exists only while headers are shown, so status changes while hidden
            // are not reflected until OnHeaderShown, which calls this again.
            if (myStatusCell != null)
            {
                myStatusCell.ToolTipText = myStatus.StatusDescription.ToString();
            }
        }

        void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization(object sender)
        {
            // The rendering context is not serialized, so a deserialized object always draws with
            // the screen context.
            myRenderingContext = ScreenRenderingContext.Instance;

            EventBinder.Bind(this, typeof(ChartDataSourceLayerObject));

            // A deserialized copy holds its own references, so it takes one count on each object
            // that Dispose will later release.
            myTimeSeries.IncrementRefCount();
            myFormatDef.IncrementRefCount();
            myErgonomicName.IncrementRefCount();
            myTimeZoneOffset.IncrementRefCount();

            myDataSource.IncrementRefCount();
            myImbuedIdentity.IncrementRefCount();
        }

        public void GetDomSubObjects(DomObjectCollection collection)
        {
            collection.Add("Plot", myPlot);
            collection.Add("DataSource", myDataSource);
            collection.Add("ImbuedIdentity", myImbuedIdentity);
        }

        public VisualObject GetVisualObject()
        {
            // There is only ever one visual object, the current plot.
            return GetVisualObjects()[0];
        }

        /// <summary>
        /// The caller receives a counted reference and is responsible for releasing it.
        /// </summary>
        public ChartDataSourceProxy GetImbuedIdentity()
        {
            myImbuedIdentity.IncrementRefCount();
            return myImbuedIdentity;
        }

        public void ImbueIdentity(ChartDataSourceProxy identity)
        {
            // Releases the count on the old proxy, takes one on the new proxy, and points the new
            // proxy at this object's data source.
            myImbuedIdentity.DecrementRefCount();
            myImbuedIdentity = identity;
            myImbuedIdentity.IncrementRefCount();
            myImbuedIdentity.SetTo(myDataSource);
        }

        public bool HasOHLC
        {
            get { return myHasOHLC; }
        }

        public Header Header
        {
            get { return myHeader; }
        }

        public void OnHeaderShown(Layer layer)
        {
            // The status cell is added before the name cell, so it comes first in the header; the
            // tooltip is filled at once instead of waiting for a status change.
            myStatusCell = new StatusCell(NewHost(), myStatus, GetBackgroundPainter,
                                        GetVisualObject, GetHeaderFont);
            myHeader.AddCell(myStatusCell);
            UpdateStatusToolTip();

            mySymbolNameCell = new SimpleHeaderCell(NewHost(), GetHeaderText, GetHeaderCellForeground,
                                                    GetBackgroundPainter, GetVisualObject, GetHeaderFont);
            myHeader.AddCell(mySymbolNameCell);
        }

        public void OnHeaderHidden(Layer layer)
        {
            // Dropping the references lets UpdateStatusToolTip and OnMyErgonomicNameChanged see
            // that no cells are shown.
            myHeader.RemoveAllCells();
            mySymbolNameCell = null;
            myStatusCell = null;
        }

        public void SetChartActiveAndHeadersShown(Layer layer, bool createHeaderCells)
        {
            // Repeated calls with the same value do nothing, so cells are never added twice or
            // removed when absent.
            if (myAreHeaderCellsCreated == createHeaderCells)
            {
                return;
            }
                
            myAreHeaderCellsCreated = createHeaderCells;
            if (createHeaderCells)
            {
                    OnHeaderShown(layer);
            }
            else
            {
                    OnHeaderHidden(layer);
            }
        }

        public void OnConnected(Layer layer)
        {
            myLayer = layer;

            // The header is created per connection and disposed in OnDisconnected.
            myHeader = new Header(NewHost(), layer.GetHeaderBorderColor);

            myLayer.AddVisualObject(myPlot);
            myLayer.AddHeader(myHeader, this);

            // Cells are shown only when the layer belongs to a group that is both active and
            // showing headers; a layer with no group never shows them.
            if (myLayer.LayerGroup != null)
            {
                SetChartActiveAndHeadersShown(myLayer, myLayer.LayerGroup.IsActive && myLayer.LayerGroup.ShowingHeaders);
            }
            else
            {
                SetChartActiveAndHeadersShown(myLayer, false);
            }
        }

        public void OnDisconnected()
        {
            myLayer.RemoveHeader(myHeader);
            myLayer.RemoveVisualObject(myPlot);

            // Called with the old layer still set so header cells are removed before the header is
            // disposed.
            SetChartActiveAndHeadersShown(myLayer, false);

            myHeader.Dispose();
            myHeader = null;
            myLayer = null;
        }

        public void OnSelected()
        {
            InvalidateHeaders();
        }

        private void InvalidateHeaders()
        {
            myHeader.Invalidate();
            // Cells are invalidated only when connected and created; the header itself must exist,
            // so this is only valid while connected.
            if (myLayer != null && mySymbolNameCell != null && myStatusCell != null)
            {
                mySymbolNameCell.Invalidate();
                myStatusCell.Invalidate();
            }
        }

        public void OnDeselected()
        {
            InvalidateHeaders();
        }

        public Layer Layer
		{
            get { return myLayer; }
        }

        public void Dispose()
        {
            EventBinder.Unbind(this, typeof(ChartDataSourceLayerObject));
            // While connected the layer holds the plot, so the plot is disposed here only when the
            // object is not attached to a layer.
            if (myLayer == null)
			{
				var colored = myPlot as Colored;
				if (colored != null)
					colored.ColoredChanged -= OnPlotColorChanged;
				var alternateColored = myPlot as AlternateColored;
				if (alternateColored != null)
					alternateColored.AlternateColoredChanged -= OnAlternatePlotColorChanged;

				myPlot.Dispose();
			}

            // Balances the status registration made in the constructors.
            myStatus.Remove(myTimeSeries, myErgonomicName, myFormatDef, myTimeZoneOffset);

            myTimeSeries.DecrementRefCount();
            myFormatDef.DecrementRefCount();
            myErgonomicName.DecrementRefCount();
            myTimeZoneOffset.DecrementRefCount();

            // Releases the counts this object holds on the data source and the proxy.
            myDataSource.DecrementRefCount();
            myImbuedIdentity.DecrementRefCount();
        }

        /// <summary>
        /// Each getter in this group takes a count before returning, so every caller must release
        /// what it gets.
        /// </summary>
        public TimeSeries GetTimeSeries()
        {
            myTimeSeries.IncrementRefCount();
            return myTimeSeries;
        }

        public LiveFormatDef GetFormatDef()
        {
            myFormatDef.IncrementRefCount();
            return myFormatDef;
        }

        public ErgonomicName GetErgonomicName()
        {
            myErgonomicName.IncrementRefCount();
            return myErgonomicName;
        }

        public TimeZoneOffset GetTimeZoneOffset()
        {
            myTimeZoneOffset.IncrementRefCount();
            return myTimeZoneOffset;
        }

        public string GetHeaderText()
        {
            // The common name is shown only when the layer has a non-empty common name and reports
            // this object as generated; otherwise the name as entered is shown. Needs a connected
            // layer.
            return myDataSource.GetName(
                (myLayer.GetCommonName() != "" && myLayer.IsGenerated(this))
                ? KindOfName.Common : KindOfName.ShortAsEntered);
        }

        public string GetCommonName()
        {
            return myDataSource.GetName(KindOfName.Common);
        }

        [ListensTo("myErgonomicName", "ErgonomicNameChanged")]
        public void OnMyErgonomicNameChanged(ErgonomicName n)
        {
            // Only a shown name cell needs a redraw; while hidden the new name is picked up when
            // the cell is next created.
            if (mySymbolNameCell != null)
            {
                mySymbolNameCell.OnCellChanged();
            }
        }

        public Font GetHeaderFont()
        {
            // Falls back to the menu font when not connected or when the layer has no group.
            if (myLayer != null && myLayer.LayerGroup != null)
                return myLayer.LayerGroup.Font;
            
            return MenuFont.Instance;
        }

        public VisualObject[] GetVisualObjects()
        {
            return new[] {myPlot};
        }

		public string GetShortName()
		{
            return myDataSource.GetName(KindOfName.ShortAsEntered);
        }

        public string GetLongName()
        {
            return myDataSource.GetName(KindOfName.LongAsEntered);
        }

        public bool HasFirstTime
        {
            get { return myDataSource.TimeSeriesHasFirstTime; }
        }

        /// <summary>
        /// Every header cell and header gets its own host from the current rendering context.
        /// </summary>
        private ComponentHost NewHost()
        {
            return myRenderingContext.CreateNewComponentHost();
        }

		private void SetPlot(Plot plot)
		{
            // The old plot is kept until the end so it can be unsubscribed, replaced in the layer
            // and then disposed.
            VisualObject visualObject = myPlot;
		    var colored = visualObject as Colored;
			if (colored != null)
				colored.ColoredChanged -= OnPlotColorChanged;
            var alternateColored = visualObject as AlternateColored;
            if (alternateColored != null)
                alternateColored.AlternateColoredChanged -= OnAlternatePlotColorChanged;

            // The new plot takes the preferred colors, so a color the user set survives a change
            // of plot style.
            myPlot = plot;
			var plotAsColored = plot as Colored;
			if (plotAsColored != null)
			{
			    plotAsColored.Color = myPreferredColor;
				plotAsColored.ColoredChanged += OnPlotColorChanged;
			}
            var plotAsAlternateColored = plot as AlternateColored;
            if (plotAsAlternateColored != null)
            {
                plotAsAlternateColored.AlternateColor = myPreferredAlternateColor;
                plotAsAlternateColored.AlternateColoredChanged += OnAlternatePlotColorChanged;
            }

            // Only a connected object changes the layer; before OnConnected the plot is added
            // there instead.
            if (myLayer != null)
            {
                if (visualObject == null)
                {
                    myLayer.AddVisualObject(plot);
                }
                else
                {
                    myLayer.ReplaceVisualObject(visualObject, plot);
                }
            }

            if (visualObject != null)
            {
		    // Disposed last, after the layer no longer refers to it.
		    visualObject.Dispose();
            }
        }

        public void OnPlotColorChanged(Colored obj, Color newColor)
        {
            // Keeps the preferred color in step with edits on the plot, so they are saved and
            // carried to the next plot.
            myPreferredColor = newColor;
        }

        public void OnAlternatePlotColorChanged(AlternateColored obj, Color newColor)
        {
            myPreferredAlternateColor = newColor;
        }

        public Color GetHeaderCellForeground()
        {
            var pc = myPlot as Colored;
            // Uses the plot's own color when it has one, else the layer's foreground color; needs
            // a connected layer.
            return pc != null ? pc.Color : myLayer.ChartColors.Foreground;
        }

        public BackgroundPainter GetBackgroundPainter()
        {
            return myLayer.ChartColors.BackgroundPainter;
        }

        public PlotStyleAdditionalSettings PlotStyleAdditionalSettings
        {
            get
            {
                //  Toss current plot's settings into envelope
                var plotAsWithAdditionalSettings = myPlot as WithAdditionalSettings;
                if (plotAsWithAdditionalSettings != null)
                {
                    // The current plot's live settings are stored under the current style first,
                    // so the returned envelope is up to date.
                    myPlotStyleAdditionalSettings[PlotStyle] = plotAsWithAdditionalSettings.AdditionalSettings;
                }
                return myPlotStyleAdditionalSettings;
            }
            set
            {
                myPlotStyleAdditionalSettings = value;
                //  Pull current plot's settings out of envelope
                var plotAsWithAdditionalSettings = myPlot as WithAdditionalSettings;
                // Settings are applied only when the envelope holds an entry for the current
                // style; otherwise the plot keeps its own.
                if (plotAsWithAdditionalSettings != null && myPlotStyleAdditionalSettings[PlotStyle] != null)
                {
                    plotAsWithAdditionalSettings.AdditionalSettings = 
                        myPlotStyleAdditionalSettings[PlotStyle];
                }
            }
        }

        public PlotStyle PlotStyle
        {
            get
            {
                return myPlot.PlotStyle;
            }
            set
            {
                // Setting the current style again does nothing, so the plot is not rebuilt.
                if (myPlot.PlotStyle != value)
                {
                    // The style must be one of CompatiblePlotStyles for the current OHLC state.
                    Param.PartOf(CompatiblePlotStyles, value);

                    //  Toss current plot's settings into envelope
                    AdditionalSettings currentSettings;
                    var plotAsWithAdditionalSettings = myPlot as WithAdditionalSettings;
                    if (plotAsWithAdditionalSettings != null)
                    {
                        currentSettings = plotAsWithAdditionalSettings.AdditionalSettings;
                        // Stored under the old style so returning to that style brings the
                        // settings back.
                        myPlotStyleAdditionalSettings[myPlot.PlotStyle] = currentSettings;
                    }
                    // The new plot comes from the style's factory and is installed through
                    // SetPlot, which carries over colors and handles the layer swap.
                    Plot newPlot = value.CreatePlot.CreatePlot(this, myDataSource, VisualObjectPriority.Symbol);
                    SetPlot(newPlot);

                    //  Pull new plot's settings out of envelope
                    var newPlotAsWithAdditionalSettings = newPlot as WithAdditionalSettings;
                    // Settings are restored only if the envelope already has an entry for this
                    // style.
                    if (newPlotAsWithAdditionalSettings != null && myPlotStyleAdditionalSettings.Contains(value))
                    {
                        AdditionalSettings settings = myPlotStyleAdditionalSettings[value];
                        newPlotAsWithAdditionalSettings.AdditionalSettings = settings;
                    }

                    if (PlotStyleChanged != null)
                    {
                        PlotStyleChanged(this, value);
                    }
                    
                    // Records the style as preferred for the current OHLC state, which
                    // OnTimeSeriesFieldsChanged reuses when that state flips.
                    if (myHasOHLC)
                    {
                        myHighAndLowPreferredPlotStyle = value;
                    }
                    else
                    {
                        myNoHighAndLowPreferredPlotStyle = value;
                    }
                }
            }
        }

        public event PlotStyleChanged PlotStyleChanged;

        public PlotStyle[] CompatiblePlotStyles
		{
			get 
			{
			    // OHLC series allow 8 styles including bar, candlestick and dot; other series
			    // allow 5, none of which needs high and low values.
			    if (myHasOHLC)
				{
					return new[] {
						BarPlot.Style, CandlestickPlot.Style, LinePlot.Style, AreaPlot.Style, 
                        HistogramPlot.Style, LevelPlot.Style, DotPlot.Style, LineAndDotPlot.Style };
				}
				else 
				{
					return new[] {
						LinePlot.Style, AreaPlot.Style, HistogramPlot.Style, LevelPlot.Style, LineAndDotPlot.Style };
				}
			}
		}

        private void AddDataPointForField(TimeSeriesField fld, TimeSeriesIterator it, Color c, System.Collections.ArrayList data, string nameStub)
        {
            // Fields the series lacks are skipped, so fewer than four points can come back.
            if (Array.IndexOf(myTimeSeries.Fields, fld) != -1)
            {
                if (it != null)
                {
                    double val = it.ReadDoubleField(fld);
                    data.Add(new DataPointInfo(nameStub + fld.Name, myFormatDef.FormatDef.Format(val), c));
                }
                else
                {
                    // No iterator means no sample exactly at the requested time, shown as "n/a".
                    data.Add(new DataPointInfo(nameStub + fld.Name, "n/a", c));
                }
            }
        }

        private bool IsOnlyOHLCOnAChart()
        {
            int numActive = 0;
            // Counts symbols and OHLC data-source objects on every layer of every group of the
            // chart; needs a connected layer.
            foreach (LayerGroup lg in myLayer.ChartContext.LayerGroups)
                foreach (Layer l in lg.Layers)
                    foreach (LayerObject lo in l.LayerObjects)
                        if (lo is Symbol)
                            numActive++;
                        else if (lo is ChartDataSourceLayerObject)
                        {
                            ChartDataSourceLayerObject cdslo = lo as ChartDataSourceLayerObject;
                            if (cdslo.HasOHLC)
                                numActive++;
                        }
            // True only when exactly one such object exists, so its values can be shown without a
            // name prefix.
            return numActive == 1;
        }

        /// <summary>Returns the info for data near the specified time.  If the series holds exactly the
        /// Open, High, Low and Close fields, info for each of those fields is returned.</summary>
        public DataPointInfo[] GetInfoFor(DateTime t)
        {
            // Same color rule as the header: the plot's color if it has one, else the layer's
            // foreground.
            Color c = (myPlot is Colored) ? ((Colored)myPlot).Color : myLayer.ChartColors.Foreground;

            TimeSeriesIterator it = null;
            // A value is looked up only when the field is in the series, is the default
            // placeholder, or the series is OHLC.
            if (Array.IndexOf(myTimeSeries.Fields, myField) != -1 ||
                myField == StandardFields.DefaultDoubleField || HasOHLC)
            {
                it = myTimeSeries.GetSmallerOrEqualIterator(t);
                // Only a sample at exactly the requested time counts; an earlier sample or the
                // head position gives "n/a".
                if (it.IsAtHead() || it.Time != t)
                {
                    it = null;
                }
            }
            string shortName = myErgonomicName.ShortName;
            // The default-field placeholder is read through the series' own default field.
            string shortNameVal = (it != null) ? myFormatDef.FormatDef.Format(it.ReadDoubleField(myField == StandardFields.DefaultDoubleField ? myTimeSeries.DefaultField : myField)) : "n/a";

            TimeScale timeScale = myLayer.TimeScale;
            TimeScaleRenderingContext ctx = timeScale.GetTimeScaleRenderingContext(
                myRenderingContext.CreateGraphics(timeScale), myRenderingContext);
            // The window passed to the data source spans deltaX on either side of the time's x
            // position, converted back to times.
            int centerX = ctx.DateTimeToX(t);
            ExtendedTimeSeriesInfoAtTime extendedInfo = myDataSource.GetExtendedTimeSeriesInfoAtTime(
                ctx.XTODateTime(centerX - deltaX), t, ctx.XTODateTime(centerX + deltaX));
            // When the data source supplies extended info, that info decides the result and the
            // OHLC and single-value cases below are skipped.
            if (extendedInfo != null)
            {
                if (extendedInfo.HasTimeToTakeValuesFromOverride)
                {
                    // The override time replaces the requested time; the value is re-read at that
                    // exact time, and if no sample matches, the earlier value or "n/a" remains.
                    t = extendedInfo.TimeToTakeValuesFromOverride;
                    it = myTimeSeries.GetSmallerOrEqualIterator(t);
                    if (! it.IsAtHead() && it.Time == t)
                    {
                        shortNameVal = myFormatDef.FormatDef.Format(it.ReadDoubleField(myField));
                    }
                }
                return extendedInfo.ToDataPointInfoArray(shortNameVal, c);
            }

            //   Special case. Return four data points if this is OHLC bars
            if (HasOHLC)
            {
                System.Collections.ArrayList arr = new System.Collections.ArrayList();

                // With one OHLC object on the chart the labels are the bare field names, such as
                // "Open"; otherwise each label starts with the short name and a dot.
                string nameStub = (IsOnlyOHLCOnAChart()) ? "" : myErgonomicName.ShortName + '.';

                AddDataPointForField(StandardFields.Open, it, c, arr, nameStub);
                AddDataPointForField(StandardFields.High, it, c, arr, nameStub);
                AddDataPointForField(StandardFields.Low, it, c, arr, nameStub);
                AddDataPointForField(StandardFields.Close, it, c, arr, nameStub);

                return ((DataPointInfo[])arr.ToArray(typeof(DataPointInfo)));
            }

            // Plain series return a single point labeled with the short name.
            return new[] { new DataPointInfo(shortName, shortNameVal, c) };
        }
        
        public bool IsUserEntered  
        {
	       get { return myIsUserEntered; }
	       set { myIsUserEntered = value; }
        }
	}
}
