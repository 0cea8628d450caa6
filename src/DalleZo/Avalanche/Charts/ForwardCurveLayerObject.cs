/*
 * Draws one field of a chart data source as a plot on a chart layer, keeps a header with a status
 * cell and a name cell, and saves and restores itself as XML. One constructor builds a
 * line-and-dot plot from a live data source. The other reads the version 5 XML written by Save,
 * resolves the identity proxy by shared-object id or object path, and builds the plot class by
 * reflection. OnConnected and OnDisconnected attach the plot and header to a layer, and
 * SetChartActiveAndHeadersShown creates or drops the header cells. The Get methods that hand out
 * the data source, its proxy or its parts increment their reference count first, and Dispose
 * releases the references this object holds.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.Charts {

	/// <summary>
	/// Layer object that shows the plot of a time series.
	/// </summary>
	[Serializable]
	public class ForwardCurveLayerObject : LayerObjectWithHeader, Saveable, WithHeaderCellLifecycleManagement,
	    UserEnterableObject, PlotOwner, WithPlotStyleAdditionalSettings, DataPointInfoProvider, IDeserializationCallback, ChartDataSourceProvider {

	    /// <summary>
	    /// colorWithAlternate must hold at least one color; an empty array throws at index 0, and a
	    /// missing second entry makes the alternate color equal the first.
	    /// </summary>
	    public ForwardCurveLayerObject(RenderingContext renderingContext, ChartDataSource dataSource, TimeSeriesField field,
            Color[] colorWithAlternate, string name, PlotStyleAdditionalSettings additionalCreationSettings) {
			Param.NotNull(renderingContext, dataSource);
			myRenderingContext = renderingContext;
			myDataSource = dataSource;
			// This count is released in Dispose, so every constructed object must eventually be
			// disposed.
			myDataSource.IncrementRefCount();
			// The proxy wraps the same data source and serves as this object's saveable identity,
			// which ImbueIdentity can later swap.
			myImbuedIdentity = new ChartDataSourceProxy(myDataSource);
			myField = field;
			InitIndividualFieldsFrom(dataSource);
			myPreferredColor = colorWithAlternate[0];
		    if (colorWithAlternate.Length > 1)
		    {
		        myPreferredAlternateColor = colorWithAlternate[1];
		    } else
		    {
		        myPreferredAlternateColor = myPreferredColor;
            }
			myName = name;
			// The preferred colors must already be set here, because SetPlot pushes them into the
			// new plot.
			LineAndDotPlot plot = new LineAndDotPlot(dataSource, field, this, colorWithAlternate, VisualObjectPriority.Plot);
			SetPlot(plot);
			// This must follow SetPlot, since the setter reads the current plot's style to choose
			// which stored settings to apply.
			PlotStyleAdditionalSettings = additionalCreationSettings;
			// Registers the series, format and offset with the composite status, whose changes
			// reach OnMyStatusChanged.
			myStatus.Add(myTimeSeries, myFormatDef, myTimeZoneOffset);
			// Attaches the handlers marked with ListensTo to their fields' events; Dispose unbinds
			// them.
			EventBinder.Bind(this, typeof(ForwardCurveLayerObject));
		}
		
		/// <summary>
		/// Caches the source's series, name, format and time zone offset; Dispose decrements each
		/// of the four.
		/// </summary>
		private void InitIndividualFieldsFrom(ChartDataSource dataSource) {
			myTimeSeries = dataSource.GetTimeSeries();
			myErgonomicName = dataSource.GetErgonomicName();
			myFormatDef = dataSource.GetFormatDef();
			myTimeZoneOffset = dataSource.GetTimeZoneOffset();
		}
		
		/// <summary>
		/// Element order here must match the reading constructor exactly: flags, names, colors,
		/// identity, plot envelope, then style settings.
		/// </summary>
		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager) {
			using (new XmlWriteBlock(writer, "ForwardCurveLayerObject")) {
				writer.WriteAttributeString("Version", "5");
				XmlUtils.WriteBoolElement(writer, "UserEntered", myIsUserEntered);
				XmlUtils.WriteAttributeOnlyElement(writer, "Expression", myName);
				XmlUtils.WriteAttributeOnlyElement(writer, "Field", myField.Name);
				XmlUtils.WriteColorElement(writer, "Color", myPreferredColor);
				XmlUtils.WriteColorElement(writer, "AlternateColor", myPreferredAlternateColor);
				// A reachable proxy is stored as an object path string, otherwise as an integer id
				// from the shared-object map; the reader tells them apart by trying to parse an
				// int.
				if (pathManager.IsObjectReachable(myImbuedIdentity)) {
					XmlUtils.WriteAttributeOnlyElement(writer, "ImbuedIdentity", pathManager.GetObjectPath(myImbuedIdentity).ToString());
				} else {
					XmlUtils.WriteIntElement(writer, "ImbuedIdentity", sharedObjects[myImbuedIdentity]);
				}
				using (new XmlWriteBlock(writer, "PlotEnvelope")) {
					// The assembly-qualified type name lets the reader rebuild the exact plot
					// class by reflection.
					writer.WriteAttributeString("Type", myPlot.GetType().AssemblyQualifiedName);
					myPlot.Save(writer, sharedObjects);
				}
				myPlotStyleAdditionalSettings.Save(writer, sharedObjects, pathManager);
			}
		}

		// format is version 5
		public ForwardCurveLayerObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties,
            XmlReader reader, IdToObjectMap sharedObjects, ObjectPathManager pathManager) {

            // Reads the layout written by Save; the reader must be positioned on the
            // ForwardCurveLayerObject element.
            Param.NotNull(renderingContext, kit, timeSeriesProperties, reader, sharedObjects);
            myRenderingContext = renderingContext;
			using (XmlReadBlock b = new XmlReadBlock(reader, "ForwardCurveLayerObject")) {
				int version = int.Parse(b.GetAttribute("Version"));
                // Only version 5 is accepted; any other value fails this check.
                Param.Check(version >= 5 && version <= 5);
                myIsUserEntered = XmlUtils.ReadBoolElement(reader, "UserEntered");
				myName = XmlUtils.ReadAttributeOnlyElement(reader, "Expression");
				// Only the field name is stored, so the field is always rebuilt with type double.
				myField = new TimeSeriesField(XmlUtils.ReadAttributeOnlyElement(reader, "Field"), typeof(double));
				myPreferredColor = XmlUtils.ReadColorElement(reader, "Color");
                myPreferredAlternateColor = XmlUtils.ReadColorElement(reader, "AlternateColor");
				string proxyIdString = XmlUtils.ReadAttributeOnlyElement(reader, "ImbuedIdentity");
				// An integer string is looked up in the shared-object map; a path string makes
				// int.Parse throw, and the catch resolves it through the path manager instead.
				try {
					int proxyId = int.Parse(proxyIdString);
					myImbuedIdentity = (ChartDataSourceProxy)sharedObjects[proxyId];
				} catch (Exception) {
					myImbuedIdentity = (ChartDataSourceProxy)pathManager.Resolve(ObjectPath.Parse(proxyIdString));
				}
				// The proxy is retained, and the data source is taken from whatever the proxy
				// currently wraps.
				myImbuedIdentity.IncrementRefCount();
				myDataSource = myImbuedIdentity.GetInner();
				InitIndividualFieldsFrom(myDataSource);
				using (XmlReadBlock envelope = new XmlReadBlock(reader, "PlotEnvelope")) {
					string plotClassName = envelope.GetAttribute("Type");
					Type plotClass = Type.GetType(plotClassName);
					// Two possible constructor types: 
					ConstructorInfo note = plotClass.GetConstructor(new Type[] { typeof(ChartDataSource), typeof(LayerObject), typeof(VisualObjectPriority),
						typeof(XmlReader), typeof(IdToObjectMap) });
					// Plots whose constructor takes no field are tried first; otherwise the
					// constructor that also takes the field is used and myField is passed.
					if (note != null)
					{
						// The plot reads its own XML from the same reader, so it consumes the rest
						// of the envelope.
						SetPlot((Plot)note.Invoke(new object[] { myDataSource, this, VisualObjectPriority.Plot, reader, sharedObjects }));
					}
					else
					{
						note = plotClass.GetConstructor(new Type[] { typeof(ChartDataSource), typeof(TimeSeriesField), typeof(LayerObject),
						typeof(VisualObjectPriority), typeof(XmlReader), typeof(IdToObjectMap) });
						SetPlot((Plot)note.Invoke(new object[] { myDataSource, myField, this, VisualObjectPriority.Plot, reader, sharedObjects }));
					}
					// Same status registration and event binding as the other constructor, done
					// once the plot exists.
					myStatus.Add(myTimeSeries, myFormatDef, myTimeZoneOffset);
					EventBinder.Bind(this, typeof(ForwardCurveLayerObject));
				}
				// Read after the envelope closes, matching the order Save writes them in.
				myPlotStyleAdditionalSettings = PlotStyleAdditionalSettings.Read(reader);
			}
        }

        /// <summary>
        /// The caller receives a counted reference and is responsible for releasing it.
        /// </summary>
        public ChartDataSource GetChartDataSource() {
			myDataSource.IncrementRefCount();
			return myDataSource;
		}

		/// <summary>
		/// The tooltip update is posted to the message queue rather than run inside the status
		/// event.
		/// </summary>
		[ListensTo("myStatus", "StatusChangedEvent")]
		private void OnMyStatusChanged(StatusSource statusSource) {
			MessageQueuePoster.Post(new VoidFunction(UpdateStatusToolTip));
		}//OnMyStatusChanged

		/// <summary>
		/// When headers are hidden the status cell is null and nothing is updated.
		/// </summary>
		private void UpdateStatusToolTip() {
            if(myStatusCell!=null) {
                myStatusCell.ToolTipText = myStatus.StatusDescription.ToString();
            }
		}//UpdateStatusToolTip

		/// <summary>
		/// After binary deserialization the non-serialized rendering context is reset to the screen
		/// instance, events are rebound, and each counted reference is retained again so Dispose's
		/// decrements stay balanced.
		/// </summary>
		void IDeserializationCallback.OnDeserialization(object sender) {
			myRenderingContext = ScreenRenderingContext.Instance;
			EventBinder.Bind(this, typeof(ForwardCurveLayerObject));
			myTimeSeries.IncrementRefCount();
			myFormatDef.IncrementRefCount();
			myErgonomicName.IncrementRefCount();
			myTimeZoneOffset.IncrementRefCount();
			myDataSource.IncrementRefCount();
			myImbuedIdentity.IncrementRefCount();
		}

		/// <summary>
		/// Exposes the plot, data source and proxy under fixed names.
		/// </summary>
		public void GetDomSubObjects(DomObjectCollection collection) {
            collection.Add("Plot", myPlot);
            collection.Add("DataSource",myDataSource);
			collection.Add("ImbuedIdentity", myImbuedIdentity);
		}

		/// <summary>
		/// GetVisualObjects always returns exactly one element, the plot.
		/// </summary>
		public VisualObject GetVisualObject() {
			return GetVisualObjects()[0];
		}

		/// <summary>
		/// Returns a counted reference to the caller.
		/// </summary>
		public ChartDataSourceProxy GetImbuedIdentity() {
			myImbuedIdentity.IncrementRefCount();
			return myImbuedIdentity;
		}

		/// <summary>
		/// Releases the old proxy, retains the new one and points it at this object's data source,
		/// so the identity follows this layer object.
		/// </summary>
		public void ImbueIdentity(ChartDataSourceProxy identity) {
			myImbuedIdentity.DecrementRefCount();
			myImbuedIdentity = identity;
			myImbuedIdentity.IncrementRefCount();
			myImbuedIdentity.SetTo(myDataSource);
		}

		public Header Header {
			get {
				return myHeader;
			}
		}

		/// <summary>
		/// Each cell gets its own component host; the status cell is added before the name cell.
		/// </summary>
		public void OnHeaderShown(Layer layer) {
            myStatusCell = new StatusCell(NewHost(), myStatus, new GetBackgroundPainterFunction(GetBackgroundPainter), GetVisualObject, new FontFunction(GetHeaderFont));
            myHeader.AddCell(myStatusCell);
            mySymbolNameCell = new SimpleHeaderCell(NewHost(), GetHeaderText, GetHeaderCellForeground, GetBackgroundPainter, GetVisualObject, GetHeaderFont);
			myHeader.AddCell(mySymbolNameCell);
		}

		/// <summary>
		/// Nulling the cells makes UpdateStatusToolTip, OnMyErgonomicNameChanged and
		/// InvalidateHeaders skip them while hidden.
		/// </summary>
		public void OnHeaderHidden(Layer layer) {
			myHeader.RemoveAllCells();
			mySymbolNameCell = null;
            myStatusCell = null;
        }


        /// <summary>
        /// The flag makes repeated calls idempotent: calling with true twice creates the cells
        /// once, and calling with false when none exist does nothing.
        /// </summary>
        public void SetChartActiveAndHeadersShown(Layer layer, bool createHeaderCells) {
			if (myAreHeaderCellsCreated == createHeaderCells)
				return;

			myAreHeaderCellsCreated = createHeaderCells;
			if (createHeaderCells) {
				OnHeaderShown(layer);
			} else {
				OnHeaderHidden(layer);
			}
		}


		/// <summary>
		/// The header exists only while connected; cells are created only if the layer's group is
		/// active and showing headers, and never without a group.
		/// </summary>
		public void OnConnected(Layer layer) {
			myLayer = layer;
			myHeader = new Header(NewHost(), layer.GetHeaderBorderColor);
			myLayer.AddVisualObject(myPlot);
			myLayer.AddHeader(myHeader, this);
			if (myLayer.LayerGroup != null) {
				SetChartActiveAndHeadersShown(myLayer, myLayer.LayerGroup.IsActive && myLayer.LayerGroup.ShowingHeaders);
			} else {
				SetChartActiveAndHeadersShown(myLayer, false);
			}
		}

		/// <summary>
		/// Requires a prior OnConnected, since it uses myLayer and myHeader, which are nulled here.
		/// </summary>
		public void OnDisconnected() {
			myLayer.RemoveHeader(myHeader);
			myLayer.RemoveVisualObject(myPlot);
			SetChartActiveAndHeadersShown(myLayer, false);
			myHeader.Dispose();
			myHeader = null;
			myLayer = null;
		}

		public void OnSelected() {
			InvalidateHeaders();
		}

		/// <summary>
		/// The header is always invalidated, so this needs a connected object; the cells only when
		/// both exist.
		/// </summary>
		private void InvalidateHeaders() {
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

		/// <summary>
		/// The plot is disposed only when detached from any layer, after its color handlers are
		/// removed so it no longer updates this object.
		/// </summary>
		public void Dispose() {
			EventBinder.Unbind(this, typeof(ForwardCurveLayerObject));
			if (myLayer == null) {
				Colored coloredPlot = myPlot as Colored;
				if (coloredPlot != null)
					coloredPlot.ColoredChanged -= OnPlotColorChanged;
				AlternateColored alternateColoredPlot = myPlot as AlternateColored;
				if (alternateColoredPlot != null)
					alternateColoredPlot.AlternateColoredChanged -= OnAlternatePlotColorChanged;
				myPlot.Dispose();
			}
			// Removes the status sources, then releases each reference taken in the constructor or
			// deserialization.
			myStatus.Remove(myTimeSeries, myErgonomicName, myFormatDef, myTimeZoneOffset);
			myTimeSeries.DecrementRefCount();
			myFormatDef.DecrementRefCount();
			myErgonomicName.DecrementRefCount();
			myTimeZoneOffset.DecrementRefCount();
			myDataSource.DecrementRefCount();
			myImbuedIdentity.DecrementRefCount();
		}

		public TimeSeries GetTimeSeries() {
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

		/// <summary>
		/// Uses the short chart name when the layer has a non-empty common name and reports this
		/// object as generated; otherwise, for example with a common name of "", the field header
		/// name.
		/// </summary>
		public string GetHeaderText() {
			return myDataSource.GetName((myLayer.GetCommonName() != "" && myLayer.IsGenerated(this))?KindOfName.ChartShort:KindOfName.FieldHeader);
		}

		public string GetCommonName() {
			return myDataSource.GetName(KindOfName.ChartLong);
		}

		/// <summary>
		/// A name change only refreshes the name cell while it is shown.
		/// </summary>
		[ListensTo("myErgonomicName", "ErgonomicNameChanged")]
		public void OnMyErgonomicNameChanged(ErgonomicName n) {
			if (mySymbolNameCell != null)
				mySymbolNameCell.OnCellChanged();
		}

		/// <summary>
		/// Uses the layer group's font when connected to a grouped layer, else the menu font.
		/// </summary>
		public Font GetHeaderFont() {
			if (myLayer != null && myLayer.LayerGroup != null) {
				return myLayer.LayerGroup.Font;
			}
            return MenuFont.Instance;
        }

		public VisualObject[] GetVisualObjects() {
			return new VisualObject[] { myPlot };
		}

		public string GetShortName() {
			return myDataSource.GetName(KindOfName.FieldShort);
		}

		public string GetLongName() {
			return myDataSource.GetName(KindOfName.FieldLong);
		}

		public bool HasFirstTime {
			get {
				return myDataSource.TimeSeriesHasFirstTime;
			}
		}

		/// <summary>
		/// Each header and cell gets a fresh host from the rendering context.
		/// </summary>
		private ComponentHost NewHost() {
			return myRenderingContext.CreateNewComponentHost();
		}

		/// <summary>
		/// On the first call myPlot is null, so nothing is unsubscribed and the plot is added to
		/// the layer rather than replaced.
		/// </summary>
		private void SetPlot(Plot plot) {
			VisualObject oldPlot = myPlot;
			Colored coloredPlot = oldPlot as Colored;
			if (coloredPlot != null)
				coloredPlot.ColoredChanged -= OnPlotColorChanged;
			AlternateColored alternateColoredPlot = oldPlot as AlternateColored;
			if (alternateColoredPlot != null)
				alternateColoredPlot.AlternateColoredChanged -= OnAlternatePlotColorChanged;
			myPlot = plot;
			Colored coloredNewPlot = plot as Colored;
			if (coloredNewPlot != null) {
				// The preferred colors carry over into every new plot, and the handlers keep them
				// current with edits made on the plot.
				coloredNewPlot.Color = myPreferredColor;
				coloredNewPlot.ColoredChanged += OnPlotColorChanged;
			}
			AlternateColored alternateColoredNewPlot = plot as AlternateColored;
			if (alternateColoredNewPlot != null) {
				alternateColoredNewPlot.AlternateColor = myPreferredAlternateColor;
				alternateColoredNewPlot.AlternateColoredChanged += OnAlternatePlotColorChanged;
			}
			if (myLayer != null) {
				if (oldPlot == null) {
					myLayer.AddVisualObject(plot);						
				} else {
					myLayer.ReplaceVisualObject(oldPlot, plot);
				}
			} 
			// The old plot is disposed last, after the layer has switched to the new one.
			if (oldPlot != null)
				oldPlot.Dispose();
		}

		/// <summary>
		/// Keeps the stored color in step with the plot so Save and later plot swaps use the latest
		/// value.
		/// </summary>
		public void OnPlotColorChanged(Colored obj, Color newColor) {
			myPreferredColor = newColor;
		}

		public void OnAlternatePlotColorChanged(AlternateColored obj, Color newColor) {
			myPreferredAlternateColor = newColor;
		}

		/// <summary>
		/// Plots that are not Colored fall back to the chart's foreground color.
		/// </summary>
		public Color GetHeaderCellForeground() {
			Colored coloredPlot = myPlot as Colored;
			if (coloredPlot != null)
				return coloredPlot.Color;

			return myLayer.ChartColors.Foreground;
		}

		public BackgroundPainter GetBackgroundPainter() {
			return myLayer.ChartColors.BackgroundPainter;
		}

		/// <summary>
		/// The getter first copies the live plot's settings into the map under the current style,
		/// so callers and Save see current edits.
		/// </summary>
		public PlotStyleAdditionalSettings PlotStyleAdditionalSettings {
			get {
				// check if current plot has AdditionalSettings
				if (myPlot is WithAdditionalSettings) {
					// remember those settings for current plot
					myPlotStyleAdditionalSettings[PlotStyle] = ((WithAdditionalSettings)myPlot).AdditionalSettings;
				}
				return myPlotStyleAdditionalSettings;
			}
			// Replaces the whole map and applies the entry for the current style, if one exists.
			set {
				myPlotStyleAdditionalSettings = value;
				if (myPlot is WithAdditionalSettings && myPlotStyleAdditionalSettings[PlotStyle] != null) {
						((WithAdditionalSettings)myPlot).AdditionalSettings = myPlotStyleAdditionalSettings[PlotStyle];
				}
			}
		}
		/// <summary>
		/// Changing style replaces the plot: the old plot's settings are stored under its style,
		/// and settings saved for the new style are restored, so Line to Area and back to Line gets
		/// Line's earlier settings.
		/// </summary>
		public PlotStyle PlotStyle {
			get {
				return myPlot.PlotStyle;
			}
			set {
				if (myPlot.PlotStyle != value) {
					// The new style must be one of CompatiblePlotStyles.
					Param.PartOf(CompatiblePlotStyles, value);
					// take AdditionalSettings from old plot and save it for this plot style
					if (myPlot is WithAdditionalSettings) {
						AdditionalSettings oldAdditionalSettings =
							((WithAdditionalSettings)myPlot).AdditionalSettings;
						myPlotStyleAdditionalSettings[myPlot.PlotStyle] = oldAdditionalSettings;
					}
					Plot newPlot = value.CreatePlot.CreatePlot(this, myDataSource, VisualObjectPriority.Plot);
					SetPlot(newPlot);
					// if newly follot has saved AdditionalSettings then set it to this plot
					if (newPlot is WithAdditionalSettings &&
					    myPlotStyleAdditionalSettings.Contains(value)) {
						AdditionalSettings additionalSettings = myPlotStyleAdditionalSettings[value];
						((WithAdditionalSettings)newPlot).AdditionalSettings = additionalSettings;
					}
					// Raised only after the new plot is in place and configured.
					if (PlotStyleChanged != null) {
						PlotStyleChanged(this, value);
					}
					
				}
			}
		}
		public event PlotStyleChanged PlotStyleChanged;

		/// <summary>
		/// Sources with Open, High, Low and Close fields also offer bar and candlestick styles.
		/// </summary>
		public PlotStyle[] CompatiblePlotStyles {
			get {
				if (HasOHLCFields(myDataSource)) {
					return new PlotStyle[] {
						BarPlot.Style,
						CandlestickPlot.Style,
						LinePlot.Style,
						AreaPlot.Style,
						HistogramPlot.Style,
						LevelPlot.Style,
						DotPlot.Style,
						LineAndDotPlot.Style,
					};
				}
				return new PlotStyle[] {
					LinePlot.Style,
					AreaPlot.Style,
					HistogramPlot.Style,
					LevelPlot.Style,
					DotPlot.Style,
					LineAndDotPlot.Style,
				};
			}
		}

		/// <summary>
		/// Determines if data source has Open, High, Low, and Close time series fields.
		/// </summary>
		/// <param name="cds">which data source to test</param>
		/// <returns>true if O,H,L,C are present, false otherwise</returns>
		private bool HasOHLCFields(ChartDataSource cds) {
			// All four fields must be present; a source missing only Low returns false.
			TimeSeriesField[] fields = cds.Fields;

			ArrayList list = new ArrayList(fields);
			return list.Contains(StandardFields.Open) &&
				list.Contains(StandardFields.High) &&
				list.Contains(StandardFields.Low) &&
				list.Contains(StandardFields.Close);
		}

		/// <summary>
		/// A value is shown only for an exact time match: the iterator is dropped if no point is at
		/// or before t or its time differs, leaving "n/a".
		/// </summary>
		public DataPointInfo[] GetInfoFor(DateTime t) {
			Color color = myPlot is Colored ? ((Colored)myPlot).Color : myLayer.ChartColors.Foreground;
			TimeSeriesIterator iter = null;
			// A field absent from the series also leaves the value as "n/a".
			if (Array.IndexOf(myTimeSeries.Fields, myField) != -1) {
				iter = myTimeSeries.GetSmallerOrEqualIterator(t);
				if (iter.IsAtHead() || iter.Time != t)
					iter = null;
			}
			string name = myErgonomicName.ShortName;
			string valueStr = iter != null ? myFormatDef.FormatDef.Format(iter.ReadDoubleField(myField)) : "n/a";
			TimeScale ts = myLayer.TimeScale;
			TimeScaleRenderingContext context = ts.GetTimeScaleRenderingContext(myRenderingContext.CreateGraphics(ts), myRenderingContext);
			int x = context.DateTimeToX(t);
			// The window spans deltaX pixels each side of t; if t maps to x=200, the source is
			// asked about 195 to 205.
			ExtendedTimeSeriesInfoAtTime extls = myDataSource.GetExtendedTimeSeriesInfoAtTime(context.XTODateTime(x - deltaX), t, context.XTODateTime(x + deltaX));
			if (HasOHLCFields(myDataSource)) {
				// Bar and candlestick styles produce one entry per Open, High, Low and Close, with
				// first true only for Open.
				if (PlotStyle == CandlestickPlot.Style || PlotStyle == BarPlot.Style) { // special case for candlestick (OHLC)
					ArrayList dataPointInfoList = new ArrayList();
					bool first = true;
					foreach (TimeSeriesField field in new TimeSeriesField[] { StandardFields.Open, StandardFields.High, StandardFields.Low, StandardFields.Close }) {
						valueStr = "n/a";
						if (Array.IndexOf(myTimeSeries.Fields, field) != -1) {
							iter = myTimeSeries.GetSmallerOrEqualIterator(t);
							if (!iter.IsAtHead() && iter.Time == t)
								valueStr = myFormatDef.FormatDef.Format(iter.ReadDoubleField(field));
						}
						if (extls != null) {
							if (extls.HasTimeToTakeValuesFromOverride) {
								// t is reassigned here, so the following fields' first lookup also
								// uses the override time.
								t = extls.TimeToTakeValuesFromOverride;
								iter = myTimeSeries.GetSmallerOrEqualIterator(t);
								if (!iter.IsAtHead() && iter.Time == t)
									valueStr = myFormatDef.FormatDef.Format(iter.ReadDoubleField(field));
							}
							dataPointInfoList.AddRange(extls.ToDataPointInfoArray(field, valueStr, color, first));
							first = false;
						} else {
							// Without extended info each entry is labeled with the short name plus
							// the field name, for example name.Open.
							dataPointInfoList.AddRange(new DataPointInfo[] { new DataPointInfo(name + "." + field.Name, valueStr, color) });
						}
					}
					return (DataPointInfo[])dataPointInfoList.ToArray(typeof(DataPointInfo));
				}
			}
			// Every other style, and non-OHLC sources, report only this object's field.
			if (extls != null) {
				if (extls.HasTimeToTakeValuesFromOverride) {
					t = extls.TimeToTakeValuesFromOverride;
					iter = myTimeSeries.GetSmallerOrEqualIterator(t);
					if (!iter.IsAtHead() && iter.Time == t)
						valueStr = myFormatDef.FormatDef.Format(iter.ReadDoubleField(myField));
				}
				return extls.ToDataPointInfoArray(valueStr, color);
			} else {
				return new DataPointInfo[] {new DataPointInfo(name, valueStr, color)};
			}
		}
		
		public bool IsUserEntered {
			get { return myIsUserEntered; }
			set { myIsUserEntered = value; }
		}
		
		/// <summary>
		/// Half-width in pixels of the time window used by GetInfoFor.
		/// </summary>
		private const int deltaX = 5;

		/// <summary>
		/// True while the header cells exist; guards SetChartActiveAndHeadersShown.
		/// </summary>
		private bool myAreHeaderCellsCreated = false;
		private DalleZo.Avalanche.TimeSeriesSuite.TimeSeries myTimeSeries;
        private LiveFormatDef myFormatDef;
        private ErgonomicName myErgonomicName;
        private TimeZoneOffset myTimeZoneOffset;
        private DalleZo.Avalanche.Utility.CompositeStatus myStatus = new CompositeStatus();
        private bool myIsUserEntered = false;
        private Layer myLayer;
		private Plot myPlot;
		private Color myPreferredColor;
		private Color myPreferredAlternateColor;
		private Header myHeader;
		private SimpleHeaderCell mySymbolNameCell;
        private StatusCell myStatusCell;
		private readonly ChartDataSource myDataSource;
		private ChartDataSourceProxy myImbuedIdentity;
		private readonly TimeSeriesField myField;
		private string myName;
		/// <summary>
		/// Additional settings kept per plot style, so switching styles does not lose them.
		/// </summary>
		private PlotStyleAdditionalSettings myPlotStyleAdditionalSettings = new PlotStyleAdditionalSettings();
        /// <summary>
        /// Not serialized; OnDeserialization sets it to the screen rendering context.
        /// </summary>
        [NonSerialized]
        private RenderingContext myRenderingContext;

	}

}
