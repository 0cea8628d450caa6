/*
 * Plots one field of a chart data source as a layer object in a chart, along with its header cells
 * and status tooltip. Its state is saved to and restored from XML or binary serialization. The
 * data source and the handles taken from it are reference counted: they are raised when obtained
 * or handed out, and lowered once each in Dispose. A layer drives the lifecycle. OnConnected adds
 * the plot and header, SetChartActiveAndHeadersShown creates or removes the header cells, and
 * OnDisconnected undoes both. Changing PlotStyle replaces the plot through SetPlot, and the
 * settings for each style are kept so that switching back restores them.
 */
using System;
using System.Xml;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.Charts {
    [Serializable]
	public class SeasonalLayerObject : LayerObjectWithHeader, LayerObject, IDisposable, Saveable, ManipulableObject,
	                                   WithHeaderCellLifecycleManagement, UserEnterableObject, PlotOwner,
	                                   WithPlotStyleAdditionalSettings, DataPointInfoProvider, DomObjectContainer,
	                                   DomObject, IDeserializationCallback, ChartDataSourceProvider {

		/// <summary>
		/// Records whether OnHeaderShown has run without a matching OnHeaderHidden, so
		/// SetChartActiveAndHeadersShown acts only on a real change of state.
		/// </summary>
		private bool myAreHeaderCellsCreated = false; 
		
		/// <summary>
		/// Backing delegate for the PlotStyleChanged event. It is null while nobody subscribes, so
		/// it is checked before it is raised.
		/// </summary>
		private PlotStyleChanged PlotStyleChangedEvent = null;
		
		private bool myIsUserEntered = false;

		/*IMPLEMENTATION*/
		private Layer myLayer = null;
		/// <summary>
		/// These four handles are filled from the data source by InitIndividualFieldsFrom, and each
		/// is decremented once in Dispose.
		/// </summary>
		private TimeSeries myTimeSeries;
		private LiveFormatDef myFormatDef;
		private ErgonomicName myErgonomicName;
		private TimeZoneOffset myTimeZoneOffset;

		/// <summary>
		/// Only one plot exists at a time; SetPlot replaces and disposes the previous one.
		/// </summary>
		private Plot myPlot = null;
		/// <summary>
		/// The preferred colours mirror the plot's colours through the change handlers, so a
		/// replacement plot and Save both use the latest user choice.
		/// </summary>
		private Color myPreferredColor;
		private Color myPreferredAlternateColor;

		// gui
		private Header myHeader = null;
        /// <summary>
        /// The header cells stay null while headers are hidden, and every use checks for null
        /// first.
        /// </summary>
        private SimpleHeaderCell mySymbolNameCell = null;
		private StatusCell myStatusCell = null;

		// the source of our data:
		private readonly ChartDataSource myDataSource; 
		/// <summary>
		/// Starts as a proxy over myDataSource. ImbueIdentity can swap in another proxy, which is
		/// then pointed back at myDataSource.
		/// </summary>
		private ChartDataSourceProxy myImbuedIdentity; 

		// used to pick data out of the chart
		private readonly TimeSeriesField myField; 
		
		/// <summary>
		/// Saved and read under the "Expression" element.
		/// </summary>
		private string myName;

		/// <summary>
		/// Not serialized; OnDeserialization sets it to the screen rendering context.
		/// </summary>
		[NonSerialized]
		private RenderingContext myRenderingContext = null;
		
		/// <summary>
		/// Holds additional settings keyed by PlotStyle, so each style keeps its own settings
		/// across style switches.
		/// </summary>
		private PlotStyleAdditionalSettings myPlotStyleAdditionalSettings = new PlotStyleAdditionalSettings();
		/// <summary>
		/// Combines the status of the time series, format definition and time-zone offset; any
		/// change leads to a tooltip refresh.
		/// </summary>
		private CompositeStatus myStatus = new CompositeStatus();

		/// <summary>
		/// colorWithAlternate needs at least one element, because index 0 is read without a length
		/// check.
		/// </summary>
		public SeasonalLayerObject(RenderingContext renderingContext, ChartDataSource dataSource, TimeSeriesField field,
		                           Color[] colorWithAlternate, string name,
		                           PlotStyleAdditionalSettings additionalCreationSettings) {
			Param.NotNull(renderingContext, dataSource);
			myRenderingContext = renderingContext;
			// Takes a counted reference that this object holds until Dispose.
			myDataSource = dataSource; myDataSource.IncrementRefCount();
			myImbuedIdentity = new ChartDataSourceProxy(myDataSource);
			myField = field;

			// Must run before myStatus.Add below, because the status components are the fields it
			// assigns.
			InitIndividualFieldsFrom(dataSource);
			// For example, {Red} gives Red for both colours, while {Red, Blue} makes Blue the
			// alternate.
			myPreferredColor = colorWithAlternate[0];
			if (colorWithAlternate.Length > 1) 
				myPreferredAlternateColor = colorWithAlternate[1];
			else
				myPreferredAlternateColor = myPreferredColor;
			myName = name;
			// The layer is still unset here, so SetPlot only applies the preferred colours and
			// subscribes to colour changes; the plot reaches a layer later in OnConnected.
			Plot plot = new LinePlot(dataSource, field, this, colorWithAlternate,VisualObjectPriority.Overlay); 
			SetPlot(plot);
			// Assigned through the property after the plot exists, so the entry for the line
			// style, if it is not null, is pushed into the plot.
			this.PlotStyleAdditionalSettings = additionalCreationSettings;

			myStatus.Add(myTimeSeries, myFormatDef, myTimeZoneOffset);
			// Runs last, after myStatus and myErgonomicName, which the ListensTo attributes name,
			// are assigned.
			EventBinder.Bind(this, typeof(SeasonalLayerObject));
		}

		private void InitIndividualFieldsFrom(ChartDataSource dataSource) {
			myTimeSeries = dataSource.GetTimeSeries();
			myErgonomicName = dataSource.GetErgonomicName();
			myFormatDef = dataSource.GetFormatDef();
			myTimeZoneOffset = dataSource.GetTimeZoneOffset();
		}
		
		/// <summary>
		/// The elements are written in the exact order the reading constructor consumes them:
		/// UserEntered, Expression, Field, colours, ImbuedIdentity, PlotEnvelope, then the
		/// per-style settings.
		/// </summary>
		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager) {
			using (new XmlWriteBlock(writer, XmlId)) {
				writer.WriteAttributeString("Version", "2");
				XmlUtils.WriteBoolElement(writer, "UserEntered", myIsUserEntered);
				XmlUtils.WriteAttributeOnlyElement(writer, "Expression", myName);
				XmlUtils.WriteAttributeOnlyElement(writer, "Field", myField.Name);
				XmlUtils.WriteColorElement(writer, "Color", myPreferredColor);
	            XmlUtils.WriteColorElement(writer, "AlternateColor", myPreferredAlternateColor);

                // A proxy reachable through the path manager is written as a path string;
                // otherwise its integer shared-object id is written. The reader tells the two
                // apart by trying to parse an integer first.
                if (pathManager.IsObjectReachable(myImbuedIdentity)) { 
                    XmlUtils.WriteAttributeOnlyElement(writer, "ImbuedIdentity", pathManager.GetObjectPath(myImbuedIdentity).ToString()); 
                } else { 
                    XmlUtils.WriteIntElement(writer, "ImbuedIdentity", sharedObjects[myImbuedIdentity]); 
                } 

				using (new XmlWriteBlock(writer, "PlotEnvelope")) {
					// The assembly-qualified name lets the reader find the plot type again by
					// reflection.
					writer.WriteAttributeString("Type", myPlot.GetType().AssemblyQualifiedName);
					myPlot.Save(writer, sharedObjects); 
				}
				
				myPlotStyleAdditionalSettings.Save(writer, sharedObjects, pathManager);
			}
		}

		public SeasonalLayerObject(RenderingContext renderingContext, Kit kit,
		                           TimeSeriesProperties timeSeriesProperties,
		                           XmlReader reader, IdToObjectMap sharedObjects, ObjectPathManager pathManager) {
			Param.NotNull(renderingContext, kit, timeSeriesProperties, reader, sharedObjects);
			myRenderingContext = renderingContext;
			using (XmlReadBlock block = new XmlReadBlock(reader, XmlId)) {
				int version = int.Parse(block.GetAttribute("Version"));
				// Only versions 1 and 2 are accepted. Version 1 has no UserEntered element and is
				// treated as user entered.
				Param.Check(version == 1 || version == 2);
				if (version >= 2) 
					this.myIsUserEntered = XmlUtils.ReadBoolElement(reader, "UserEntered");
				else 
					this.myIsUserEntered = true;
				
				myName = XmlUtils.ReadAttributeOnlyElement(reader, "Expression");
                // On reload the field is always typed as double, whatever the saved field's type
                // was.
                myField = new TimeSeriesField(XmlUtils.ReadAttributeOnlyElement(reader, "Field"), typeof(double));
                myPreferredColor = XmlUtils.ReadColorElement(reader, "Color");
                myPreferredAlternateColor = XmlUtils.ReadColorElement(reader, "AlternateColor");

                string idAsText = XmlUtils.ReadAttributeOnlyElement(reader, "ImbuedIdentity"); 
                // If parsing the integer or the shared-object lookup or cast throws, the same text
                // is resolved as an object path instead.
                try { 
                    int id = int.Parse(idAsText); 
                    myImbuedIdentity = (ChartDataSourceProxy) sharedObjects[id]; 
                } catch { 
                    myImbuedIdentity = (ChartDataSourceProxy) pathManager.Resolve(ObjectPath.Parse(idAsText)); 
                } 
                myImbuedIdentity.IncrementRefCount(); 
                // The data source is taken from the proxy, so it is the proxy that the reload
                // resolves.
                myDataSource = myImbuedIdentity.GetInner();

                InitIndividualFieldsFrom(myDataSource);

				using (XmlReadBlock plotBlock = new XmlReadBlock(reader, "PlotEnvelope")) {
					string typeName = plotBlock.GetAttribute("Type");
					Type type = Type.GetType(typeName);
					// The saved type must exist, derive from Plot and be concrete before a
					// constructor is looked up on it.
					Param.Check(type != null && typeof(Plot).IsAssignableFrom(type) && !type.IsAbstract);
					ConstructorInfo cInfo = type.GetConstructor(
					                                            new Type[] {
					                                            	typeof(ChartDataSource), typeof(LayerObject), typeof(VisualObjectPriority), 
					                                            	typeof(XmlReader), typeof(IdToObjectMap)
					                                            });
                    // First tries a plot constructor without a field. The fallback constructor
                    // takes a field, and StandardFields.DefaultDoubleField is passed to it rather
                    // than myField.
                    if (cInfo != null) {
                        SetPlot((Plot) cInfo.Invoke(new object[] {
                            myDataSource, this, VisualObjectPriority.Overlay, reader, 
                            sharedObjects
                        }));
                    } else {
												cInfo = type.GetConstructor(
												                            new Type[] {
												                            	typeof(ChartDataSource), typeof(TimeSeriesField), typeof(LayerObject), 
												                            	typeof(VisualObjectPriority), typeof(XmlReader), typeof(IdToObjectMap)
												                            });
											SetPlot((Plot) cInfo.Invoke(new object[] {
											                            	myDataSource, StandardFields.DefaultDoubleField, this, 
											                            	VisualObjectPriority.Overlay, reader, sharedObjects
											                            }));
                    }

					myStatus.Add(myTimeSeries, myFormatDef, myTimeZoneOffset);
					EventBinder.Bind(this, typeof(SeasonalLayerObject));
				}
				// Read last, matching Save. It is assigned to the field rather than through the
				// property, so the plot keeps the settings it read from its own XML.
				myPlotStyleAdditionalSettings = PlotStyleAdditionalSettings.Read(reader);
			}
		}

		/// <summary>
		/// Raises the count before handing out the data source, the same way the other getters do.
		/// </summary>
		public ChartDataSource GetChartDataSource() {
			myDataSource.IncrementRefCount();
			return myDataSource;
		}

		[ListensTo("myStatus", "StatusChangedEvent")]
		private void OnMyStatusChanged(StatusSource statusSource) { 
			// Does not update the tooltip directly; UpdateStatusToolTip is posted to the message
			// queue and runs later.
			MessageQueuePoster.Post(new VoidFunction(UpdateStatusToolTip));
		}
		
		/// <summary>
		/// Does nothing while the status cell does not exist, meaning headers are hidden.
		/// </summary>
		private void UpdateStatusToolTip() {
			if (myStatusCell != null) 
				myStatusCell.ToolTipText = myStatus.StatusDescription.ToString();
		}
		
		/// <summary>
		/// After binary deserialization, the rendering context is set to the screen instance and
		/// events are bound again. Each held handle gets one increment, matching the six decrements
		/// in Dispose.
		/// </summary>
		void IDeserializationCallback.OnDeserialization(object sender) {
			this.myRenderingContext = ScreenRenderingContext.Instance;
			EventBinder.Bind(this, typeof(SeasonalLayerObject));
			
			myTimeSeries.IncrementRefCount();
			myFormatDef.IncrementRefCount();
			myErgonomicName.IncrementRefCount();
			myTimeZoneOffset.IncrementRefCount();
			myDataSource.IncrementRefCount();
			myImbuedIdentity.IncrementRefCount();
		}
		
		/// <summary>
		/// Exposes the plot, data source and proxy as named children.
		/// </summary>
		public void GetDomSubObjects(DomObjectCollection collection) { 
			collection.Add("Plot", myPlot);
			collection.Add("DataSource", myDataSource);
			collection.Add("ImbuedIdentity", myImbuedIdentity);
		}

		public VisualObject GetVisualObject() {
			// GetVisualObjects always returns a one-element array holding the plot.
			return this.GetVisualObjects()[0];
		}
		
		// imbued identity makes us consider ourselves to be someone else
		public ChartDataSourceProxy GetImbuedIdentity() {
			// The caller receives a counted reference.
			myImbuedIdentity.IncrementRefCount();
			return myImbuedIdentity;
		}
		
		public void ImbueIdentity(ChartDataSourceProxy identity) {
			// Releases the old proxy before taking the new one, then points the new proxy at this
			// object's data source.
			myImbuedIdentity.DecrementRefCount();
			myImbuedIdentity = identity;
			myImbuedIdentity.IncrementRefCount();
			myImbuedIdentity.SetTo(myDataSource);
		}

    	public Header Header {
			get { return myHeader; }
		}
		
        /// <summary>
        /// Needs myHeader, so it only works after OnConnected. The status cell is added before the
        /// name cell.
        /// </summary>
        public void OnHeaderShown(Layer layer) {
			myStatusCell = new StatusCell(NewHost(), myStatus, new GetBackgroundPainterFunction(GetBackgroundPainter), new GetVisualObjectFunction(GetVisualObject), new FontFunction(GetHeaderFont));
			myHeader.AddCell(myStatusCell);

            mySymbolNameCell = new SimpleHeaderCell(NewHost(), new StringFunction(GetHeaderText),
                                    new ColorFunction(GetHeaderCellForeground),
                                    new GetBackgroundPainterFunction(GetBackgroundPainter),
                                    new GetVisualObjectFunction(GetVisualObject),
                                    new FontFunction(GetHeaderFont));
            myHeader.AddCell(mySymbolNameCell);
		}
		
		/// <summary>
		/// Clearing the cell references turns UpdateStatusToolTip and the name-change handler into
		/// no-ops.
		/// </summary>
		public void OnHeaderHidden(Layer layer) {
			myHeader.RemoveAllCells();
			this.mySymbolNameCell = null;
			this.myStatusCell = null;
		}
		
        public void SetChartActiveAndHeadersShown(Layer layer, bool createHeaderCells) { 
			// Repeated calls with the same value do nothing, so cells are never added twice.
			if (myAreHeaderCellsCreated != createHeaderCells) {
				myAreHeaderCellsCreated = createHeaderCells; 
				if (createHeaderCells) 
					this.OnHeaderShown(layer); 
				else 
					this.OnHeaderHidden(layer);
			}
		}

		public void OnConnected(Layer layer) {
			myLayer = layer;
			// The header must exist before AddHeader. Cells are shown only when the layer's group
			// is both active and showing headers; with no group they stay hidden.
			myHeader = new Header(NewHost(), new ColorFunction(layer.GetHeaderBorderColor)); 
			myLayer.AddVisualObject(myPlot);
			myLayer.AddHeader(myHeader, this);
			if (myLayer.LayerGroup != null) {    
				SetChartActiveAndHeadersShown(myLayer, myLayer.LayerGroup.IsActive && myLayer.LayerGroup.ShowingHeaders);
			} else {
				SetChartActiveAndHeadersShown(myLayer, false);
			}
		}

		public void OnDisconnected() {
			myLayer.RemoveHeader(myHeader);
			myLayer.RemoveVisualObject(myPlot);
			// Cells are removed before myHeader is disposed and nulled, because OnHeaderHidden
			// uses myHeader.
			SetChartActiveAndHeadersShown(myLayer, false);
			myHeader.Dispose();
			myHeader = null;
			myLayer = null;
		}
		
		public void OnSelected() {
			InvalidateHeaders();
		}

		private void InvalidateHeaders() {
			// The header itself is invalidated unconditionally, so this needs a connected layer.
			// The cells are invalidated only when all three are present.
			myHeader.Invalidate();
			if (myLayer != null && mySymbolNameCell != null && myStatusCell != null) {
			    mySymbolNameCell.Invalidate();
				myStatusCell.Invalidate();
			}
		}

		public void OnDeselected() {
			InvalidateHeaders();
		}

		public Layer Layer {
			get {
				return myLayer;
			}
		}
		
		public void Dispose() {
			EventBinder.Unbind(this, typeof(SeasonalLayerObject));
			// The plot is unsubscribed from and disposed here only when no layer is set.
			if (myLayer == null) {
				if (myPlot is Colored)
					((Colored) myPlot).ColoredChanged -= OnPlotColorChanged;
				if (myPlot is AlternateColored) 
					((AlternateColored) myPlot).AlternateColoredChanged -= OnAlternatePlotColorChanged;
				myPlot.Dispose();
			}
			myStatus.Remove(myTimeSeries, myErgonomicName, myFormatDef, myTimeZoneOffset);
			myTimeSeries.DecrementRefCount();
			myFormatDef.DecrementRefCount();
			myErgonomicName.DecrementRefCount();
			myTimeZoneOffset.DecrementRefCount();
			myDataSource.DecrementRefCount();
			myImbuedIdentity.DecrementRefCount();
		}

		public TimeSeries GetTimeSeries() {
			// Each getter raises the count before returning the shared handle.
			myTimeSeries.IncrementRefCount();
			return myTimeSeries;
		}

		public LiveFormatDef GetFormatDef() {
			myFormatDef.IncrementRefCount();
			return myFormatDef;
		}

		public ErgonomicName GetErgonomicName() {
			myErgonomicName.IncrementRefCount();
			return myErgonomicName;
		}

		public TimeZoneOffset GetTimeZoneOffset() {
			myTimeZoneOffset.IncrementRefCount();
			return myTimeZoneOffset;
		}
		
		public string GetHeaderText() {
			return myErgonomicName.ShortName;
		}

		public string GetCommonName() {
			return myDataSource.GetName(KindOfName.CommonName);
		}
		
		/// <summary>
		/// Refreshes the name cell, if shown, so the header text picks up the new short name.
		/// </summary>
		[ListensTo("myErgonomicName", "ErgonomicNameChanged")]
		public void OnMyErgonomicNameChanged(ErgonomicName n) {
			if (mySymbolNameCell != null) 
				mySymbolNameCell.OnCellChanged();
		}

        /// <summary>
        /// Uses the layer group's font when connected to a group, and otherwise the menu font.
        /// </summary>
        public System.Drawing.Font GetHeaderFont() {
			if (myLayer != null && myLayer.LayerGroup != null) 
				return myLayer.LayerGroup.Font;
			return MenuFont.Instance;
		}

		public VisualObject[] GetVisualObjects() {
			VisualObject[] array = new VisualObject[1];
			array[0] = myPlot;
			return array;
		}
		
		public string GetShortName() {
			return myDataSource.GetName(KindOfName.ShortName);
		}
		
		public string GetLongName() {
			return myDataSource.GetName(KindOfName.LongName);
		}

		public bool HasFirstTime {
			get { return myDataSource.TimeSeriesHasFirstTime; }
		}
		
		private ComponentHost NewHost() {
			return myRenderingContext.CreateNewComponentHost();
		}
		
		/// <summary>
		/// Unsubscribes from the old plot before replacing it, so its colour changes no longer
		/// reach this object.
		/// </summary>
		private void SetPlot(Plot plot) {
			VisualObject oldPlot = myPlot;
			if (oldPlot is Colored)
				((Colored) oldPlot).ColoredChanged -= OnPlotColorChanged;
			if (oldPlot is AlternateColored)
				((AlternateColored) oldPlot).AlternateColoredChanged -= OnAlternatePlotColorChanged;
			myPlot = plot;
			// The preferred colours are pushed into the new plot before subscribing, so the plot
			// keeps the user's colours across style changes.
			if (plot is Colored) {
				((Colored) plot).Color = myPreferredColor;
				((Colored) plot).ColoredChanged += OnPlotColorChanged;
			}
			if (plot is AlternateColored) {
				((AlternateColored) plot).AlternateColor = myPreferredAlternateColor;
				((AlternateColored) plot).AlternateColoredChanged += OnAlternatePlotColorChanged;
			}
			// The layer is touched only when connected: the plot is added if there was none, or it
			// replaces the old one in place.
			if (myLayer != null) {
				if (oldPlot == null) {
					myLayer.AddVisualObject(plot);
				} else {
					myLayer.ReplaceVisualObject(oldPlot, plot);
				}
			}
			// The old plot is disposed last, after the layer no longer refers to it.
			if (oldPlot != null) {
				oldPlot.Dispose();
			}
		}
		public void OnPlotColorChanged(Colored obj, Color newColor) {
			this.myPreferredColor = newColor;
		}

		public void OnAlternatePlotColorChanged(AlternateColored obj, Color newColor) {
			this.myPreferredAlternateColor = newColor;
		}

		/// <summary>
		/// Needs a connected layer when the plot does not implement Colored.
		/// </summary>
		public Color GetHeaderCellForeground() {
			if (myPlot is Colored) 
				return ((Colored) myPlot).Color;
			return myLayer.ChartColors.Foreground;
		}

		public BackgroundPainter GetBackgroundPainter() {
			return myLayer.ChartColors.BackgroundPainter;
		}
		
		public PlotStyleAdditionalSettings PlotStyleAdditionalSettings {
			get {
				// Copies the plot's live settings into the entry for the current style before
				// returning, so callers see recent edits.
				if (myPlot is WithAdditionalSettings) { 
					myPlotStyleAdditionalSettings[PlotStyle] = ((WithAdditionalSettings) myPlot).AdditionalSettings;
				} 
				return myPlotStyleAdditionalSettings;
			}
			set {
			    myPlotStyleAdditionalSettings = value;
                // Replaces the whole map, but pushes into the plot only a non-null entry for the
                // current style.
                if (myPlot is WithAdditionalSettings && myPlotStyleAdditionalSettings[PlotStyle] != null) { 
					((WithAdditionalSettings) myPlot).AdditionalSettings = myPlotStyleAdditionalSettings[PlotStyle];
				}
	        }
		}

/*MISC.*/
		public PlotStyle PlotStyle {
			get {
				return myPlot.PlotStyle;
			}
			
			set {
				// Same style: no change. Otherwise the value must be one of CompatiblePlotStyles.
				// The current plot's settings are stored under the old style, a plot of the new
				// style is built and installed, any stored settings for the new style are
				// restored, and then subscribers are notified.
				if (myPlot.PlotStyle != value) {
					Param.PartOf(this.CompatiblePlotStyles, value);
					AdditionalSettings settings; 
					if (myPlot is WithAdditionalSettings) { 
						settings = ((WithAdditionalSettings) myPlot).AdditionalSettings;
						myPlotStyleAdditionalSettings[myPlot.PlotStyle] = settings;
					}  
					Plot newPlot = value.CreatePlot.CreatePlot(this, myDataSource, VisualObjectPriority.Overlay);
					SetPlot(newPlot);
					if (newPlot is WithAdditionalSettings && myPlotStyleAdditionalSettings.Contains(value)) {
						AdditionalSettings s = myPlotStyleAdditionalSettings[value];
						((WithAdditionalSettings) newPlot).AdditionalSettings = s;
					}
					if (PlotStyleChangedEvent != null) {
						PlotStyleChangedEvent(this, value);
					}
				}
			}
		}

		public event PlotStyleChanged PlotStyleChanged{
			add{
				this.PlotStyleChangedEvent += value;
			}
			remove{
				this.PlotStyleChangedEvent -= value;
			}
		}
		
		public PlotStyle[] CompatiblePlotStyles {
			get {
				TimeSeriesField[] myFields = myTimeSeries.Fields;
				// Bar and candlestick styles are offered only when the series has both High and
				// Low. For example, a series without High gets the four line-type styles.
				if (Array.IndexOf(myFields, StandardFields.High) != -1 &&
				    Array.IndexOf(myFields, StandardFields.Low) != -1)
					return new PlotStyle[] {BarPlot.Style, CandlestickPlot.Style, LinePlot.Style, AreaPlot.Style,
										DotPlot.Style, LevelPlot.Style};
				return new PlotStyle[] {LinePlot.Style, AreaPlot.Style,
										DotPlot.Style, LevelPlot.Style};
			}
		}
		
		public DataPointInfo[] GetInfoFor(DateTime t) {
			ArrayList data = new ArrayList();
			
			Color plotColor = (myPlot is Colored) ? ((Colored) myPlot).Color :
			                                  myLayer.ChartColors.Foreground;
			
			TimeSeriesIterator tsIterator = null;
			
			// The iterator stops at the latest point at or before t. Only an exact time match
			// counts; otherwise every value shows "n/a".
			tsIterator = myTimeSeries.GetSmallerOrEqualIterator(t);
			if (tsIterator.IsAtHead() || tsIterator.Time != t) 
				tsIterator = null;
			
			string symbolName = myErgonomicName.ShortName;
			string nameStub = symbolName + ".";
            
            // Open, High and Low are listed in that order, then the series' default field. Each
            // appears only if the series has that field.
            AddDataPointForField(StandardFields.Open, tsIterator, plotColor,
                                 data, nameStub);
            AddDataPointForField(StandardFields.High, tsIterator, plotColor,
                                 data, nameStub);
            AddDataPointForField(StandardFields.Low, tsIterator, plotColor,
                                 data, nameStub);
            
            
			if (myTimeSeries.DefaultField != TimeSeriesField.None) { 
                AddDataPointForField(myTimeSeries.DefaultField, tsIterator, plotColor,
                                 data, nameStub);
            }
			
			// A single entry is renamed to the bare symbol. For example, "ABC.Close" with value
			// 12.5 becomes "ABC" with 12.5.
			if (data.Count == 1) {
				DataPointInfo dataPointInfo = (DataPointInfo) data[0];
				return new DataPointInfo[] {
				                   	new DataPointInfo(symbolName, dataPointInfo.Value, dataPointInfo.Color)
				                   }; 
			} 
			return (DataPointInfo[]) data.ToArray(typeof(DataPointInfo));
		}

        private void AddDataPointForField(TimeSeriesField fld, TimeSeriesIterator it, Color c, 
                                          ArrayList data, string nameStub) 
        {
			TimeSeriesField[] myFields = myTimeSeries.Fields;
			// Fields the series lacks add nothing. Present fields are formatted through the format
			// definition, or shown as "n/a" when there is no exact point.
			if (Array.IndexOf(myFields, fld) != -1) {
				if (it != null) {
					double val = it.ReadDoubleField(fld);
					data.Add(new DataPointInfo(nameStub + fld.Name, myFormatDef.FormatDef.Format(val),
					                           c));
				} else {
					data.Add(new DataPointInfo(nameStub + fld.Name, "n/a", c));
				}
			}
        }

		public bool IsUserEntered {
			get { return myIsUserEntered; }
			set { myIsUserEntered = value; }
		}
		
        /// <summary>
        /// Element name shared by Save and the reading constructor.
        /// </summary>
        const string XmlId = "SeasonalLayerObject";
    }
}
