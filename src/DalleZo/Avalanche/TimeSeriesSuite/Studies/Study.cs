/*
 * Connects a study chart data source to the plots, bands and level lines that show it on a chart
 * layer, and keeps their looks, header cells and status in step. Almost every shared object the
 * study touches is reference counted. The constructors, OnDeserialization and the Get accessors
 * take references, and Dispose gives one back for each, so these must stay balanced. A study is
 * built from a source, from a template with settings, or from the XML that Save writes. All three
 * paths run InitFromDataSource and then CreateVisualObjects before any looks are applied. Edits go
 * through the nested properties dialog, which returns undoable actions and template default
 * changes for the owning window to apply.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	/// <summary>
	/// The layer object of a study on a chart: one plot per plot of its template, one band per
	/// band and one horizontal line per level line, all drawn from a study data source. The study's
	/// settings (periods, fields, colours) are edited in its properties dialog; the source, with
	/// its identity, can feed other studies.
	/// </summary>
	[Serializable]
	public class Study : LayerObjectWithHeader, Saveable, ManipulableObject, WithHeaderCellLifecycleManagement,
		UserEnterableObject, ObjectWithAPropertiesDialog, DataPointInfoProvider, DomObjectContainer,
		ChartDataSourceProvider, HorizontalLineDataSource, IDeserializationCallback
	{
		#region Member variables

		/// <summary>
		/// Set by OnConnected and cleared by OnDisconnected. Null means the study is on no layer;
		/// Dispose, InputsChanged and SetLooks all check for this.
		/// </summary>
		private Layer myLayer;
		private bool myIsUserEntered = true;
		/// <summary>
		/// Records whether header cells exist now, so SetChartActiveAndHeadersShown only adds or
		/// removes them when the state really changes.
		/// </summary>
		private bool myAreHeaderCellsCreated;
		private DalleZo.Avalanche.Charts.Header myHeader;
		private SimpleHeaderCell myNameCell;
		private StatusCell myStatusCell;
		/// <summary>
		/// Not serialized; OnDeserialization sets it to the screen rendering context.
		/// </summary>
		[NonSerialized]
		private RenderingContext myRenderingContext;

		private StudyChartDataSource myDataSource;
		/// <summary>
		/// A proxy that other studies can take as their input; it points at this study's source,
		/// and ImbueIdentity can swap in a different proxy.
		/// </summary>
		private ChartDataSourceProxy myImbuedIdentity;
		private TimeSeries myTimeSeries;
		private LiveFormatDef myFormatDef;
		private ErgonomicName myErgonomicName;
		private TimeZoneOffset myTimeZoneOffset;
		/// <summary>
		/// Combines the status of the series, the format and the time zone; the header's status
		/// cell shows this status and its description.
		/// </summary>
		private CompositeStatus myStatus = new CompositeStatus();

		/// <summary>
		/// One plot per plot definition of the template (band definitions excepted), in the same
		/// order.
		/// </summary>
		private SimplePlotBase[] myPlots;
		/// <summary>
		/// Same length and order as myPlots: myPlotDefinitions[i] is the definition that plot i was
		/// made from.
		/// </summary>
		private PlotDefinition[] myPlotDefinitions;
		private BandPlot[] myBands;
		private HorizontalLine[] myLevelLines;
		/// <summary>
		/// Parallel to myLevelLines; GetHorizontalLineLevel reads each line's level from here.
		/// </summary>
		private double[] myLevelLineValues;

		/// <summary>
		/// The study's settings, shared with its data source: periods, enum choices and the
		/// bound source fields, by property name.
		/// </summary>
		protected IDictionary myProperties;

		#endregion

		#region Construction

		/// <summary>
		/// A study drawing the given source; it takes over the caller's reference to the source.
		/// </summary>
		public Study(RenderingContext renderingContext, StudyChartDataSource studyDataSource, Kit kit,
			TimeSeriesProperties timeSeriesProperties)
		{
			Param.NotNull(renderingContext, studyDataSource);
			myRenderingContext = renderingContext;
			myDataSource = studyDataSource;
			// A new proxy around the new source is the study's identity until ImbueIdentity
			// replaces it.
			myImbuedIdentity = new ChartDataSourceProxy(myDataSource);
			InitFromDataSource();
			CreateVisualObjects();
			StudyTemplate5 template = myDataSource.Template;
			// Plots take the template's colour. Line-like definitions also give their pen width
			// and dash style; other plots get width 1 and a solid line.
			for (int i = 0; i < myPlots.Length; i++)
			{
				ApplyPlotLooks(i, myPlotDefinitions[i].Color, GetDefaultPenWidth(myPlotDefinitions[i]), GetDefaultDashStyle(myPlotDefinitions[i]));
			}
			// Band i matches template band i, because CreateVisualObjects builds one band per
			// template band, in order.
			for (int i = 0; i < myBands.Length; i++)
			{
				myBands[i].Color = template.Bands[i].Color;
			}
			for (int i = 0; i < myLevelLines.Length; i++)
			{
				LevelLine line = template.LevelLines[i];
				myLevelLineValues[i] = line.Value;
				SetLevelLineLooks(i, line.Color, line.Width, line.DashStyle);
			}
		}

		/// <summary>
		/// A study of the template with the given settings; a setting left out takes the
		/// template's default.
		/// </summary>
		public Study(RenderingContext renderingContext, StudyTemplate5 template, IDictionary parameters, Kit kit,
			TimeSeriesProperties timeSeriesProperties)
			: this(renderingContext, new StudyChartDataSource(template, parameters, kit, timeSeriesProperties), kit, timeSeriesProperties)
		{
		}

		/// <summary>
		/// Reads what Save writes.
		/// </summary>
		public Study(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties,
			XmlReader reader, IdToObjectMap sharedObjects, ObjectPathManager pathManager)
		{
			Param.NotNull(renderingContext, reader, sharedObjects);
			myRenderingContext = renderingContext;
			using (XmlReadBlock block = new XmlReadBlock(reader, XmlElementName))
			{
				// Only version 1 is accepted; any other version fails the check.
				int version = int.Parse(block.GetAttribute("Version"));
				Param.Check(version == 1);
				myIsUserEntered = XmlUtils.ReadBoolElement(reader, "UserEntered");
				string identity = XmlUtils.ReadAttributeOnlyElement(reader, "ImbuedIdentity");
				int id;
				// The identity is saved either as a shared-object id or as an object path; text
				// that parses as an integer is read as an id.
				if (int.TryParse(identity, out id))
				{
					myImbuedIdentity = (ChartDataSourceProxy) sharedObjects[id];
				}
				else
				{
					myImbuedIdentity = (ChartDataSourceProxy) pathManager.Resolve(ObjectPath.Parse(identity));
				}
				// The proxy comes from a shared map or a path, so the study takes its own
				// reference here, which Dispose gives back.
				myImbuedIdentity.IncrementRefCount();
				ChartDataSource inner = myImbuedIdentity.GetInner();
				myDataSource = inner as StudyChartDataSource;
				// The proxy must currently point at a study source, or the check fails.
				Param.Check(myDataSource != null);
				InitFromDataSource();
				CreateVisualObjects();

				// Looks are read in the order Save writes them. The element counts come from the
				// template through CreateVisualObjects, not from the XML.
				using (new XmlReadBlock(reader, "Plots"))
				{
					for (int i = 0; i < myPlots.Length; i++)
					{
						using (new XmlReadBlock(reader, "Plot"))
						{
							Color color = XmlUtils.ReadColorElement(reader, "Color");
							// Numbers are parsed with the invariant culture, matching Save, so a
							// file loads the same under any regional setting.
							float width = float.Parse(XmlUtils.ReadAttributeOnlyElement(reader, "Width"), System.Globalization.CultureInfo.InvariantCulture);
							DashStyle style = (DashStyle) Enum.Parse(typeof(DashStyle), XmlUtils.ReadAttributeOnlyElement(reader, "DashStyle"));
							ApplyPlotLooks(i, color, width, style);
						}
					}
				}
				using (new XmlReadBlock(reader, "Bands"))
				{
					for (int i = 0; i < myBands.Length; i++)
					{
						// Band colours are plain Color elements, one per band, with no wrapper
						// element of their own.
						myBands[i].Color = XmlUtils.ReadColorElement(reader, "Color");
					}
				}
				using (new XmlReadBlock(reader, "LevelLines"))
				{
					for (int i = 0; i < myLevelLines.Length; i++)
					{
						using (new XmlReadBlock(reader, "LevelLine"))
						{
							myLevelLineValues[i] = double.Parse(XmlUtils.ReadAttributeOnlyElement(reader, "Value"), System.Globalization.CultureInfo.InvariantCulture);
							Color color = XmlUtils.ReadColorElement(reader, "Color");
							float width = float.Parse(XmlUtils.ReadAttributeOnlyElement(reader, "Width"), System.Globalization.CultureInfo.InvariantCulture);
							DashStyle style = (DashStyle) Enum.Parse(typeof(DashStyle), XmlUtils.ReadAttributeOnlyElement(reader, "DashStyle"));
							SetLevelLineLooks(i, color, width, style);
						}
					}
				}
			}
		}

		private const string XmlElementName = "Study";

		/// <summary>
		/// Takes the series, format, name and time zone of the source, each with a reference
		/// released in Dispose.
		/// </summary>
		private void InitFromDataSource()
		{
			myProperties = myDataSource.GetProperties();
			myTimeSeries = myDataSource.GetTimeSeries();
			myFormatDef = myDataSource.GetFormatDef();
			myErgonomicName = myDataSource.GetErgonomicName();
			myTimeZoneOffset = myDataSource.GetTimeZoneOffset();
			myStatus.Add(myTimeSeries, myFormatDef, myTimeZoneOffset);
			// Dispose removes these handlers again; while they stay attached, the status and name
			// objects keep a reference to the study.
			myStatus.StatusChangedEvent += new StatusChanged(OnStatusChanged);
			myErgonomicName.ErgonomicNameChanged += new ErgonomicNameChanged(OnErgonomicNameChanged);
		}

		/// <summary>
		/// The plots, bands and level lines of the template, drawn from the source's fields.
		/// </summary>
		private void CreateVisualObjects()
		{
			StudyTemplate5 template = myDataSource.Template;
			TimeSeriesField[] fields = myDataSource.GetTimeSeriesFields();
			ArrayList plots = new ArrayList();
			ArrayList definitions = new ArrayList();
			for (int i = 0; i < template.Plots.Count; i++)
			{
				PlotDefinition definition = template.Plots[i];
				if (definition.PlotType == PlotType.Band)
				{
					continue;
				}
				// fields is indexed by position in the template, not by position in myPlots. With
				// template plots A, band B and C, plot C gets fields[2] but lands at myPlots[1].
				plots.Add(CreatePlot(definition, fields[i]));
				definitions.Add(definition);
			}
			myPlots = (SimplePlotBase[]) plots.ToArray(typeof(SimplePlotBase));
			myPlotDefinitions = (PlotDefinition[]) definitions.ToArray(typeof(PlotDefinition));

			myBands = new BandPlot[template.Bands.Count];
			for (int i = 0; i < myBands.Length; i++)
			{
				Band band = template.Bands[i];
				// The band's two edges are looked up by name among the source's fields.
				myBands[i] = new BandPlot(myDataSource, FindField(fields, band.Field1), FindField(fields, band.Field2),
					this, new Color[] { band.Color }, VisualObjectPriority.Study);
			}

			myLevelLines = new HorizontalLine[template.LevelLines.Count];
			myLevelLineValues = new double[myLevelLines.Length];
			for (int i = 0; i < myLevelLines.Length; i++)
			{
				// The study implements HorizontalLineDataSource; GetHorizontalLineLevel finds each
				// line by identity in myLevelLines.
				myLevelLines[i] = new HorizontalLine(this, this);
			}
		}

		private static TimeSeriesField FindField(TimeSeriesField[] fields, string name)
		{
			foreach (TimeSeriesField field in fields)
			{
				// Names compare without regard to case. With no match, a new double field is
				// returned with the name upper-cased, so 'upper' becomes 'UPPER'.
				if (string.Compare(field.Name, name, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
				{
					return field;
				}
			}
			return new TimeSeriesField(name.ToUpper(System.Globalization.CultureInfo.InvariantCulture), typeof(double));
		}

		private SimplePlotBase CreatePlot(PlotDefinition definition, TimeSeriesField field)
		{
			Color[] colors = new Color[] { definition.Color };
			switch (definition.PlotType)
			{
				case PlotType.Area:
					return new AreaPlot(myDataSource, field, this, colors, VisualObjectPriority.Study);
				case PlotType.Histogram:
					return new HistogramPlot(myDataSource, field, this, colors, VisualObjectPriority.Study);
				case PlotType.Dot:
					return new DotPlot(myDataSource, field, this, colors, VisualObjectPriority.Study);
				case PlotType.Level:
					return new LevelPlot(myDataSource, field, this, colors, VisualObjectPriority.Study);
				default:
					// Any other plot type is drawn as a line plot.
					return new LinePlot(myDataSource, field, this, colors, VisualObjectPriority.Study);
			}
		}

		private static float GetDefaultPenWidth(PlotDefinition definition)
		{
			LineLikePlotDefinition lineLike = definition as LineLikePlotDefinition;
			// Definitions that are not line-like default to width 1 and a solid line, the same
			// values that Save and GetLooks use for plots without a pen.
			return lineLike != null ? lineLike.PenWidth : 1F;
		}

		private static DashStyle GetDefaultDashStyle(PlotDefinition definition)
		{
			LineLikePlotDefinition lineLike = definition as LineLikePlotDefinition;
			return lineLike != null ? lineLike.PenDashStyle : DashStyle.Solid;
		}

		#endregion

		#region Saving and disposing

		/// <summary>
		/// Writes the identity (the source goes with it) and the looks of plots, bands and level
		/// lines, in template order.
		/// </summary>
		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
		{
			using (new XmlWriteBlock(writer, XmlElementName))
			{
				writer.WriteAttributeString("Version", "1");
				XmlUtils.WriteBoolElement(writer, "UserEntered", myIsUserEntered);
				// A path is written when the path manager can reach the identity; otherwise the
				// identity must be in the shared-object map, and its id is written instead.
				if (pathManager != null && pathManager.IsObjectReachable(myImbuedIdentity))
				{
					XmlUtils.WriteAttributeOnlyElement(writer, "ImbuedIdentity", "" + pathManager.GetObjectPath(myImbuedIdentity));
				}
				else
				{
					XmlUtils.WriteAttributeOnlyElement(writer, "ImbuedIdentity", sharedObjects[myImbuedIdentity].ToString());
				}
				using (new XmlWriteBlock(writer, "Plots"))
				{
					for (int i = 0; i < myPlots.Length; i++)
					{
						using (new XmlWriteBlock(writer, "Plot"))
						{
							XmlUtils.WriteColorElement(writer, "Color", myPlots[i].Color);
							LineLikePlot lineLike = myPlots[i] as LineLikePlot;
							// Plots without a pen still write width 1 and Solid, so the reader
							// always finds both elements.
							XmlUtils.WriteAttributeOnlyElement(writer, "Width", (lineLike != null ? lineLike.PenWidth : 1F).ToString(System.Globalization.CultureInfo.InvariantCulture));
							XmlUtils.WriteAttributeOnlyElement(writer, "DashStyle", (lineLike != null ? lineLike.PenDashStyle : DashStyle.Solid).ToString());
						}
					}
				}
				using (new XmlWriteBlock(writer, "Bands"))
				{
					foreach (BandPlot band in myBands)
					{
						XmlUtils.WriteColorElement(writer, "Color", band.Color);
					}
				}
				using (new XmlWriteBlock(writer, "LevelLines"))
				{
					for (int i = 0; i < myLevelLines.Length; i++)
					{
						using (new XmlWriteBlock(writer, "LevelLine"))
						{
							// The 'R' format round-trips the double, so a reloaded level equals
							// the saved one exactly.
							XmlUtils.WriteAttributeOnlyElement(writer, "Value", myLevelLineValues[i].ToString("R", System.Globalization.CultureInfo.InvariantCulture));
							XmlUtils.WriteColorElement(writer, "Color", myLevelLines[i].Color);
							XmlUtils.WriteAttributeOnlyElement(writer, "Width", myLevelLines[i].Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
							XmlUtils.WriteAttributeOnlyElement(writer, "DashStyle", myLevelLines[i].DashStyle.ToString());
						}
					}
				}
			}
		}

		/// <summary>
		/// Releases what the study holds; the visual objects go with it only while it is on no
		/// layer (the layer disposes them otherwise).
		/// </summary>
		public void Dispose()
		{
			// Once connected, the layer holds the visual objects and disposes them itself.
			if (myLayer == null)
			{
				foreach (VisualObject visualObject in GetVisualObjects())
				{
					visualObject.Dispose();
				}
			}
			myStatus.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
			myErgonomicName.ErgonomicNameChanged -= new ErgonomicNameChanged(OnErgonomicNameChanged);
			// The listeners come off first. Then each reference taken by InitFromDataSource, the
			// constructors or OnDeserialization is given back once.
			myStatus.Remove(myTimeSeries, myFormatDef, myTimeZoneOffset);
			myTimeSeries.DecrementRefCount();
			myFormatDef.DecrementRefCount();
			myErgonomicName.DecrementRefCount();
			myTimeZoneOffset.DecrementRefCount();
			myDataSource.DecrementRefCount();
			myImbuedIdentity.DecrementRefCount();
		}

		/// <summary>
		/// After binary deserialization: the screen draws again, and the references Dispose
		/// releases are taken anew.
		/// </summary>
		void IDeserializationCallback.OnDeserialization(object sender)
		{
			// The rendering context is not serialized, so after loading the study draws through
			// the screen context.
			myRenderingContext = ScreenRenderingContext.Instance;
			// These references are taken here so that a study loaded from a binary stream has as
			// many references as Dispose gives back.
			myTimeSeries.IncrementRefCount();
			myFormatDef.IncrementRefCount();
			myErgonomicName.IncrementRefCount();
			myTimeZoneOffset.IncrementRefCount();
			myDataSource.IncrementRefCount();
			myImbuedIdentity.IncrementRefCount();
		}

		public void GetDomSubObjects(DomObjectCollection collection)
		{
			for (int i = 0; i < myPlots.Length; i++)
			{
				// Names are the kind followed by the index, such as 'Plot0', 'Band1' or
				// 'LevelLine0'.
				collection.Add("Plot" + i, myPlots[i]);
			}
			for (int i = 0; i < myBands.Length; i++)
			{
				collection.Add("Band" + i, myBands[i]);
			}
			for (int i = 0; i < myLevelLines.Length; i++)
			{
				collection.Add("LevelLine" + i, myLevelLines[i]);
			}
			collection.Add("DataSource", myDataSource);
			collection.Add("ImbuedIdentity", myImbuedIdentity);
		}

		#endregion

		#region Data source, settings and fields

		/// <summary>
		/// The study's data source, with a reference for the caller to release.
		/// </summary>
		public StudyChartDataSource GetStudyChartDataSource()
		{
			// The caller owns the added reference and must release it.
			myDataSource.IncrementRefCount();
			return myDataSource;
		}

		public ChartDataSourceProxy GetImbuedIdentity()
		{
			// As with the data source, the caller must release the added reference.
			myImbuedIdentity.IncrementRefCount();
			return myImbuedIdentity;
		}

		/// <summary>
		/// Takes the given identity and points it at this study's source.
		/// </summary>
		public void ImbueIdentity(ChartDataSourceProxy identity)
		{
			myImbuedIdentity.DecrementRefCount();
			myImbuedIdentity = identity;
			myImbuedIdentity.IncrementRefCount();
			// Every study that uses this proxy as its input now draws from this study's source.
			myImbuedIdentity.SetTo(myDataSource);
		}

		/// <summary>
		/// The source recomputes after its settings or inputs changed; the chart redraws.
		/// </summary>
		public void InputsChanged()
		{
			// The source recomputes first, so the layer's redraw sees the new values.
			myDataSource.InputsChanged();
			if (myLayer != null)
			{
				myLayer.OnDataChanged();
			}
		}

		/// <summary>
		/// A study of one plot can stand for its field where a single value is asked for.
		/// </summary>
		public bool IsWithDefaultField()
		{
			return myDataSource.IsWithDefaultField();
		}

		/// <summary>
		/// The fields the study computes, one per plot of its template.
		/// </summary>
		public TimeSeriesField[] Fields
		{
			get { return myDataSource.GetTimeSeriesFields(); }
		}

		/// <summary>
		/// The name of the field the plot draws, null for a plot not of this study.
		/// </summary>
		public string FindFieldNameByPlot(Plot plot)
		{
			int index = Array.IndexOf(myPlots, plot);
			// Single-field plots report their bound field name; other plots fall back to the
			// definition's name; a plot not in myPlots gives null.
			return index < 0 ? null : myPlots[index] is SingleFieldPlot ? ((SingleFieldPlot) myPlots[index]).FieldName : myPlotDefinitions[index].Name;
		}

		public StudyTemplate5 Template
		{
			get { return myDataSource.Template; }
		}

		public bool IsUserEntered
		{
			get { return myIsUserEntered; }
			set { myIsUserEntered = value; }
		}

		/// <summary>
		/// A level line stands at the value the study gives it.
		/// </summary>
		public double GetHorizontalLineLevel(HorizontalLine line)
		{
			int index = Array.IndexOf(myLevelLines, line);
			// A line this study does not own gets NaN.
			return index < 0 ? double.NaN : myLevelLineValues[index];
		}

		private void ApplyPlotLooks(int index, Color color, float width, DashStyle style)
		{
			myPlots[index].Color = color;
			LineLikePlot lineLike = myPlots[index] as LineLikePlot;
			// Width and dash style apply only to line-like plots; other plots keep only the
			// colour.
			if (lineLike != null)
			{
				lineLike.PenWidth = width;
				lineLike.PenDashStyle = style;
			}
		}

		private void SetLevelLineLooks(int index, Color color, float width, DashStyle style)
		{
			myLevelLines[index].Color = color;
			myLevelLines[index].Width = width;
			myLevelLines[index].DashStyle = style;
		}

		#endregion

		#region LayerObject

		public void OnConnected(Layer layer)
		{
			myLayer = layer;
			// Each connection builds a new header with a host from the rendering context;
			// OnDisconnected disposes it.
			myHeader = new DalleZo.Avalanche.Charts.Header(NewHost(), layer.GetHeaderBorderColor);
			foreach (VisualObject visualObject in GetVisualObjects())
			{
				myLayer.AddVisualObject(visualObject);
			}
			myLayer.AddHeader(myHeader, this);
			// Header cells are created only when the layer group exists, is active and is showing
			// headers.
			SetChartActiveAndHeadersShown(myLayer, myLayer.LayerGroup != null && myLayer.LayerGroup.IsActive && myLayer.LayerGroup.ShowingHeaders);
		}

		public void OnDisconnected()
		{
			myLayer.RemoveHeader(myHeader);
			foreach (VisualObject visualObject in GetVisualObjects())
			{
				myLayer.RemoveVisualObject(visualObject);
			}
			// The cells are removed and the flag is reset before the header is disposed, so a
			// later OnConnected can create them again.
			SetChartActiveAndHeadersShown(myLayer, false);
			myHeader.Dispose();
			myHeader = null;
			myLayer = null;
		}

		public void OnSelected()
		{
			InvalidateHeader();
		}

		public void OnDeselected()
		{
			InvalidateHeader();
		}

		private void InvalidateHeader()
		{
			if (myHeader != null)
			{
				myHeader.Invalidate();
			}
			// The name and status cells are always created and cleared together, so checking one
			// covers both.
			if (myNameCell != null)
			{
				myNameCell.Invalidate();
				myStatusCell.Invalidate();
			}
		}

		public Layer Layer
		{
			get { return myLayer; }
		}

		public string GetShortName()
		{
			return myDataSource.GetName(KindOfName.ShortAsEntered);
		}

		public string GetLongName()
		{
			return myDataSource.GetName(KindOfName.LongAsEntered);
		}

		public string GetCommonName()
		{
			return myDataSource.GetName(KindOfName.Common);
		}

		public bool HasFirstTime
		{
			get { return myDataSource.TimeSeriesHasFirstTime; }
		}

		/// <summary>
		/// Plots first, then bands, then level lines.
		/// </summary>
		public VisualObject[] GetVisualObjects()
		{
			ArrayList all = new ArrayList(myPlots);
			all.AddRange(myBands);
			all.AddRange(myLevelLines);
			return (VisualObject[]) all.ToArray(typeof(VisualObject));
		}

		#endregion

		#region Header

		public DalleZo.Avalanche.Charts.Header Header
		{
			get { return myHeader; }
		}

		public void OnHeaderShown(Layer layer)
		{
			// The status cell is added first and the name cell second; both share the background,
			// first-visual-object and font callbacks.
			myStatusCell = new StatusCell(NewHost(), myStatus, GetBackgroundPainter, GetFirstVisualObject, GetHeaderFont);
			myHeader.AddCell(myStatusCell);
			myNameCell = new SimpleHeaderCell(NewHost(), GetHeaderText, GetHeaderCellForeground, GetBackgroundPainter,
				GetFirstVisualObject, GetHeaderFont);
			myHeader.AddCell(myNameCell);
		}

		public void OnHeaderHidden(Layer layer)
		{
			// With the cell references gone, UpdateStatusToolTip and OnErgonomicNameChanged do
			// nothing while headers are hidden.
			myHeader.RemoveAllCells();
			myNameCell = null;
			myStatusCell = null;
		}

		public void SetChartActiveAndHeadersShown(Layer layer, bool createHeaderCells)
		{
			// A repeated call with the same value does nothing, so cells are never added twice or
			// removed twice.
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

		/// <summary>
		/// The template's short name alone while the chart abbreviates headers, the displayed name
		/// otherwise.
		/// </summary>
		private string GetHeaderText()
		{
			if (myLayer != null && myLayer.ChartContext != null && myLayer.ChartContext.AbbreviateHeaderText)
			{
				return myDataSource.GetAbbreviatedName();
			}
			return myDataSource.GetName(KindOfName.ShortAsDisplayed);
		}

		private Color GetHeaderCellForeground()
		{
			// With no plots the chart's foreground colour is used, which needs a connected layer.
			return myPlots.Length > 0 ? myPlots[0].Color : myLayer.ChartColors.Foreground;
		}

		private BackgroundPainter GetBackgroundPainter()
		{
			return myLayer.ChartColors.BackgroundPainter;
		}

		private VisualObject GetFirstVisualObject()
		{
			VisualObject[] visualObjects = GetVisualObjects();
			return visualObjects.Length > 0 ? visualObjects[0] : null;
		}

		private Font GetHeaderFont()
		{
			if (myLayer != null && myLayer.LayerGroup != null)
			{
				return myLayer.LayerGroup.Font;
			}
			// Without a layer group, the menu font is used.
			return MenuFont.Instance;
		}

		private ComponentHost NewHost()
		{
			return myRenderingContext.CreateNewComponentHost();
		}

		private void OnStatusChanged(StatusSource source)
		{
			// The tooltip is updated later through the message queue rather than inside the status
			// event.
			MessageQueuePoster.Post(new VoidFunction(UpdateStatusToolTip));
		}

		private void UpdateStatusToolTip()
		{
			if (myStatusCell != null)
			{
				myStatusCell.ToolTipText = myStatus.StatusDescription.ToString();
			}
		}

		private void OnErgonomicNameChanged(ErgonomicName name)
		{
			if (myNameCell != null)
			{
				myNameCell.OnCellChanged();
			}
		}

		#endregion

		#region Data inspection

		/// <summary>
		/// One value per plot at the time, named after the study (and the field, with several);
		/// "n/a" where the study has no value at exactly that time.
		/// </summary>
		public DataPointInfo[] GetInfoFor(DateTime t)
		{
			// The iterator stops at the last entry at or before t, and values are shown only when
			// that entry's time equals t exactly. With entries at 10:00 and 10:05, t = 10:03 lands
			// on 10:00, so every plot shows 'n/a'.
			TimeSeriesIterator it = myTimeSeries.GetSmallerOrEqualIterator(t);
			bool atTime = !it.IsAtHead() && it.Time == t;
			string name = myErgonomicName.ShortName;
			ArrayList info = new ArrayList();
			for (int i = 0; i < myPlots.Length; i++)
			{
				string fieldName = FindFieldNameByPlot(myPlots[i]);
				string value = "n/a";
				if (atTime)
				{
					double v = it.ReadDoubleField(new TimeSeriesField(fieldName, typeof(double)));
					// A NaN value also stays 'n/a'.
					if (!double.IsNaN(v))
					{
						value = myFormatDef.FormatDef.Format(v);
					}
				}
				// With one plot the label is the study's short name; with several it is
				// name.field, so name 'S' with field 'UPPER' gives 'S.UPPER'.
				info.Add(new DataPointInfo(myPlots.Length > 1 ? name + "." + fieldName : name, value, myPlots[i].Color));
			}
			return (DataPointInfo[]) info.ToArray(typeof(DataPointInfo));
		}

		#endregion

		#region Properties dialog

		/// <summary>
		/// The study's settings dialog. The result carries the change of the study, held back
		/// for the window to run through its undo buffer, and the defaults the user changed.
		/// </summary>
		public virtual ObjectWithAPropertiesDialogResult ShowPropertiesDialog(IWin32Window parent, ObjectWithAPropertiesDialogArgument argument)
		{
			StudyPropertiesDialogArgument studyArgument = argument as StudyPropertiesDialogArgument;
			using (StudyPropertiesDialog dialog = new StudyPropertiesDialog(this, studyArgument))
			{
				// Cancel gives null. OK gives the dialog's result, whose Action may itself be null
				// when no setting or look changed.
				if (dialog.ShowDialog(parent) != DialogResult.OK)
				{
					return null;
				}
				return dialog.Result;
			}
		}

		/// <summary>
		/// Current looks, by kind: plot colours, widths and dash styles; band colours; level line
		/// values, colours, widths and dash styles.
		/// </summary>
		internal StudyLooks GetLooks()
		{
			// The array lengths follow the study's current counts, so SetLooks expects a
			// StudyLooks built for this same study.
			StudyLooks looks = new StudyLooks(myPlots.Length, myBands.Length, myLevelLines.Length);
			for (int i = 0; i < myPlots.Length; i++)
			{
				looks.PlotColors[i] = myPlots[i].Color;
				LineLikePlot lineLike = myPlots[i] as LineLikePlot;
				// Plots without a pen report width 1 and Solid.
				looks.PlotWidths[i] = lineLike != null ? lineLike.PenWidth : 1F;
				looks.PlotDashStyles[i] = lineLike != null ? lineLike.PenDashStyle : DashStyle.Solid;
			}
			for (int i = 0; i < myBands.Length; i++)
			{
				looks.BandColors[i] = myBands[i].Color;
			}
			for (int i = 0; i < myLevelLines.Length; i++)
			{
				looks.LevelLineValues[i] = myLevelLineValues[i];
				looks.LevelLineColors[i] = myLevelLines[i].Color;
				looks.LevelLineWidths[i] = myLevelLines[i].Width;
				looks.LevelLineDashStyles[i] = myLevelLines[i].DashStyle;
			}
			return looks;
		}

		internal void SetLooks(StudyLooks looks)
		{
			for (int i = 0; i < myPlots.Length; i++)
			{
				ApplyPlotLooks(i, looks.PlotColors[i], looks.PlotWidths[i], looks.PlotDashStyles[i]);
			}
			for (int i = 0; i < myBands.Length; i++)
			{
				myBands[i].Color = looks.BandColors[i];
			}
			for (int i = 0; i < myLevelLines.Length; i++)
			{
				myLevelLineValues[i] = looks.LevelLineValues[i];
				SetLevelLineLooks(i, looks.LevelLineColors[i], looks.LevelLineWidths[i], looks.LevelLineDashStyles[i]);
			}
			// Only the layer is told to redraw; the source is not asked to recompute.
			if (myLayer != null)
			{
				myLayer.OnDataChanged();
			}
		}

		internal PlotDefinition[] PlotDefinitions
		{
			get { return myPlotDefinitions; }
		}

		internal IDictionary Properties
		{
			get { return myProperties; }
		}

		/// <summary>
		/// Points every setting bound to the old source at the new one.
		/// </summary>
		internal void ReplaceDataSource(string propertyName, ChartDataSource newSource)
		{
			IDictionary dataSources = myDataSource.GetDataSources();
			ChartDataSource oldSource = (ChartDataSource) dataSources[propertyName];
			// The new source gets its reference before the old one is released, so rebinding a
			// setting to the source it already has never drops that source's count to zero in
			// between.
			newSource.IncrementRefCount();
			dataSources[propertyName] = newSource;
			// The keys are copied first, because replacing values while enumerating the live key
			// collection can invalidate the enumerator.
			foreach (object key in new ArrayList(myProperties.Keys))
			{
				DataSourceAndField pair = myProperties[key] as DataSourceAndField;
				// Only field settings bound to the old source move. A new pair is stored rather
				// than the old one being changed, and it keeps the same field name.
				if (pair != null && pair.DataSource == oldSource)
				{
					DataSourceAndField newPair = new DataSourceAndField();
					newPair.DataSource = newSource;
					newPair.Field = pair.Field;
					myProperties[key] = newPair;
				}
			}
			oldSource.DecrementRefCount();
		}

		#endregion

		#region Nested types of the properties dialog

		/// <summary>
		/// Checks an expression typed into the dialog, showing a hint at the control when it is
		/// wrong; it may rewrite the expression.
		/// </summary>
		public delegate bool ValidateExpressionAndShowHint(ref string expression, Control c);

		/// <summary>
		/// Makes a chart data source of an expression, with a reference for the caller.
		/// </summary>
		public delegate ChartDataSource ProvideChartDataSourceFromExpression(string expression);

		/// <summary>
		/// What the window tells the dialog: whether the study's template is one the user keeps
		/// (only then can defaults change), the chart, and how expressions are checked.
		/// </summary>
		public class StudyPropertiesDialogArgument : ObjectWithAPropertiesDialogArgument
		{
			private readonly StudyTemplateCollectionContainsGuid myContainsGuid;
			private readonly ChartContext myChart;
			private readonly ValidateExpressionAndShowHint myValidate;

			public StudyPropertiesDialogArgument(StudyTemplateCollectionContainsGuid containsGuid, ChartContext chart,
				ValidateExpressionAndShowHint validate)
			{
				myContainsGuid = containsGuid;
				myChart = chart;
				myValidate = validate;
			}

			public bool CanChangeDefaultsOf(Guid guid)
			{
				// Without a collection check, no defaults can change.
				return myContainsGuid != null && myContainsGuid(guid);
			}

			public ChartContext Chart
			{
				get { return myChart; }
			}

			public bool Validate(ref string expression, Control c)
			{
				// Without a validator, every expression is accepted as typed.
				return myValidate == null || myValidate(ref expression, c);
			}
		}

		/// <summary>
		/// The outcome of the dialog: the change of the study (null when only looks or nothing
		/// changed... looks are part of it too), a held change of an input source, and the
		/// template defaults to change.
		/// </summary>
		public class StudyPropertiesDialogResult : ObjectWithAPropertiesDialogResult
		{
			private readonly UserAction myAction;
			private readonly object myHeldPropertyAction;
			private readonly PropertyDefaultValueChanged[] myDefaultChanges;

			public StudyPropertiesDialogResult(UserAction action, object heldPropertyAction, PropertyDefaultValueChanged[] defaultChanges)
			{
				myAction = action;
				myHeldPropertyAction = heldPropertyAction;
				// A null list becomes an empty one, so callers never see null.
				myDefaultChanges = defaultChanges ?? new PropertyDefaultValueChanged[0];
			}

			public UserAction Action
			{
				get { return myAction; }
			}

			/// <summary>
			/// A ChangeDataSourcePropertyHolder when an input expression changed, else null.
			/// </summary>
			public object HeldPropertyAction
			{
				get { return myHeldPropertyAction; }
			}

			public PropertyDefaultValueChanged[] GetAllDefaultPropertyValueChanges()
			{
				return myDefaultChanges;
			}

			public bool AreThereAnyDefaultPropertyValueChanges()
			{
				return myDefaultChanges.Length > 0;
			}
		}

		/// <summary>
		/// A new input expression for a source setting; the window makes the source, since only
		/// it knows the chart's kit and time series properties.
		/// </summary>
		public class ChangeDataSourcePropertyHolder
		{
			private readonly Study myStudy;
			private readonly string myPropertyName;
			private readonly string myExpression;

			public ChangeDataSourcePropertyHolder(Study study, string propertyName, string expression)
			{
				myStudy = study;
				myPropertyName = propertyName;
				myExpression = expression;
			}

			public string PropertyName
			{
				get { return myPropertyName; }
			}

			public string Expression
			{
				get { return myExpression; }
			}

			public UserAction GetAction(ProvideChartDataSourceFromExpression provider)
			{
				// The provider hands over a reference. The action takes its own reference, and the
				// provider's is released here.
				ChartDataSource source = provider(myExpression);
				UserAction action = new ChangeDataSourceAction(myStudy, myPropertyName, source);
				source.DecrementRefCount();
				return action;
			}
		}

		/// <summary>
		/// Binds a source setting to another source; the inverse binds the old one again.
		/// </summary>
		[Serializable]
		private class ChangeDataSourceAction : DoAndUndoUserAction
		{
			[SerializeReferenceOnly]
			private Study myStudy;
			private string myPropertyName;
			private ChartDataSource mySource;

			public ChangeDataSourceAction(Study study, string propertyName, ChartDataSource source)
			{
				myStudy = study;
				myPropertyName = propertyName;
				mySource = source;
				// Each action holds its own reference to the source it will bind.
				mySource.IncrementRefCount();
			}

			protected override DoAndUndoUserAction Perform()
			{
				// The inverse captures the source bound right now, so undo rebinds it; running the
				// inverse builds the next inverse the same way.
				ChartDataSource current = (ChartDataSource) myStudy.myDataSource.GetDataSources()[myPropertyName];
				DoAndUndoUserAction inverse = new ChangeDataSourceAction(myStudy, myPropertyName, current);
				myStudy.ReplaceDataSource(myPropertyName, mySource);
				return inverse;
			}

			public override string GetActionName()
			{
				return "Change Study Input";
			}
		}

		/// <summary>
		/// Sets settings and looks of the study; the inverse sets the ones it had.
		/// </summary>
		[Serializable]
		internal class ChangeStudySettingsAction : DoAndUndoUserAction
		{
			[SerializeReferenceOnly]
			private Study myStudy;
			private Hashtable myProperties;
			private StudyLooks myLooks;

			public ChangeStudySettingsAction(Study study, Hashtable properties, StudyLooks looks)
			{
				myStudy = study;
				myProperties = properties;
				myLooks = looks;
			}

			protected override DoAndUndoUserAction Perform()
			{
				Hashtable previous = new Hashtable();
				foreach (DictionaryEntry entry in myProperties)
				{
					object current = myStudy.myProperties[entry.Key];
					DataSourceAndField pair = current as DataSourceAndField;
					// For a source-and-field setting only the field name is remembered, so the
					// inverse restores just the field and keeps whichever source is bound. For
					// example, a pair (S, 'CLOSE') changed to 'high' becomes (S, 'HIGH'), and undo
					// sets 'CLOSE' back on S.
					previous[entry.Key] = pair != null ? (object) pair.Field : current;
					if (pair != null)
					{
						DataSourceAndField newPair = new DataSourceAndField();
						newPair.DataSource = pair.DataSource;
						// Field names are stored in upper case, including the ones that come back
						// through the inverse action.
						newPair.Field = ((string) entry.Value).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
						myStudy.myProperties[entry.Key] = newPair;
					}
					else
					{
						myStudy.myProperties[entry.Key] = entry.Value;
					}
				}
				// The current looks are read before the new ones are set, so the inverse restores
				// them all at once.
				StudyLooks previousLooks = myStudy.GetLooks();
				myStudy.SetLooks(myLooks);
				return new ChangeStudySettingsAction(myStudy, previous, previousLooks);
			}

			public override string GetActionName()
			{
				return "Change Study Properties";
			}
		}

		/// <summary>
		/// Runs a change of the study's settings or inputs and lets the study recompute, on undo
		/// and redo as well.
		/// </summary>
		[Serializable]
		public class NotifyStudyOfChangedInputsAction : UserAction
		{
			[SerializeReferenceOnly]
			private Study myStudy;
			private UserAction myInner;
			private string myName;

			public NotifyStudyOfChangedInputsAction(Study study, UserAction inner, string name)
			{
				myStudy = study;
				myInner = inner;
				myName = name;
			}

			public string GetActionName()
			{
				return myName;
			}

			public UndoAction PerformUserAction()
			{
				UndoAction undo = myInner.PerformUserAction();
				// The study recomputes after the inner change, and again after each undo and redo,
				// so the chart shows values for the settings in force.
				myStudy.InputsChanged();
				return new NotifyStudyOfChangedInputsUndo(myStudy, undo, myName);
			}
		}

		[Serializable]
		private class NotifyStudyOfChangedInputsUndo : UndoAction
		{
			[SerializeReferenceOnly]
			private Study myStudy;
			private UndoAction myInner;
			private string myName;

			public NotifyStudyOfChangedInputsUndo(Study study, UndoAction inner, string name)
			{
				myStudy = study;
				myInner = inner;
				myName = name;
			}

			public string GetActionName()
			{
				return myName;
			}

			public UserAction PerformUndoAction()
			{
				UserAction redo = myInner.PerformUndoAction();
				myStudy.InputsChanged();
				return new NotifyStudyOfChangedInputsAction(myStudy, redo, myName);
			}
		}

		/// <summary>
		/// A default of the study's template the user changed in the dialog, named by the
		/// template's Guid and the setting (or plot, band, level line) name.
		/// </summary>
		public abstract class PropertyDefaultValueChanged
		{
			private readonly Guid myGuid;
			private readonly string myPropertyName;

			protected PropertyDefaultValueChanged(Guid guid, string propertyName)
			{
				myGuid = guid;
				myPropertyName = propertyName;
			}

			public Guid Guid
			{
				get { return myGuid; }
			}

			public string PropertyName
			{
				get { return myPropertyName; }
			}
		}

		public class IntPropertyDefaultValueChanged : PropertyDefaultValueChanged
		{
			public readonly IntValue OldValue;
			public readonly IntValue NewValue;

			public IntPropertyDefaultValueChanged(Guid guid, string propertyName, IntValue oldValue, IntValue newValue)
				: base(guid, propertyName)
			{
				OldValue = oldValue;
				NewValue = newValue;
			}
		}

		public class DoublePropertyDefaultValueChanged : PropertyDefaultValueChanged
		{
			public readonly DoubleValue OldValue;
			public readonly DoubleValue NewValue;

			public DoublePropertyDefaultValueChanged(Guid guid, string propertyName, DoubleValue oldValue, DoubleValue newValue)
				: base(guid, propertyName)
			{
				OldValue = oldValue;
				NewValue = newValue;
			}
		}

		public class EnumPropertyDefaultValueChanged : PropertyDefaultValueChanged
		{
			public readonly EnumValue OldValue;
			public readonly EnumValue NewValue;

			public EnumPropertyDefaultValueChanged(Guid guid, string propertyName, EnumValue oldValue, EnumValue newValue)
				: base(guid, propertyName)
			{
				OldValue = oldValue;
				NewValue = newValue;
			}
		}

		/// <summary>
		/// A field of a source setting; DataSourcePropertyName names the source setting.
		/// </summary>
		public class FieldPropertyDefaultValueChanged : PropertyDefaultValueChanged
		{
			public readonly string DataSourcePropertyName;
			public readonly string OldValue;
			public readonly string NewValue;

			public FieldPropertyDefaultValueChanged(Guid guid, string dataSourcePropertyName, string propertyName,
				string oldValue, string newValue)
				: base(guid, propertyName)
			{
				DataSourcePropertyName = dataSourcePropertyName;
				OldValue = oldValue;
				NewValue = newValue;
			}
		}

		public class DataSourcePropertyDefaultValueChanged : PropertyDefaultValueChanged
		{
			public readonly string OldValue;
			public readonly string NewValue;

			public DataSourcePropertyDefaultValueChanged(Guid guid, string propertyName, string oldValue, string newValue)
				: base(guid, propertyName)
			{
				OldValue = oldValue;
				NewValue = newValue;
			}
		}

		public class PlotColorDefaultValueChanged : PropertyDefaultValueChanged
		{
			public readonly Color OldValue;
			public readonly Color NewValue;

			public PlotColorDefaultValueChanged(Guid guid, string plotName, Color oldValue, Color newValue)
				: base(guid, plotName)
			{
				OldValue = oldValue;
				NewValue = newValue;
			}
		}

		public class BandColorDefaultValueChanged : PropertyDefaultValueChanged
		{
			public readonly Color OldValue;
			public readonly Color NewValue;

			public BandColorDefaultValueChanged(Guid guid, string bandName, Color oldValue, Color newValue)
				: base(guid, bandName)
			{
				OldValue = oldValue;
				NewValue = newValue;
			}
		}

		public class LinePlotDashStyleDefaultValueChanged : PropertyDefaultValueChanged
		{
			public readonly DashStyle OldValue;
			public readonly DashStyle NewValue;

			public LinePlotDashStyleDefaultValueChanged(Guid guid, string plotName, DashStyle oldValue, DashStyle newValue)
				: base(guid, plotName)
			{
				OldValue = oldValue;
				NewValue = newValue;
			}
		}

		public class LinePlotLineWidthDefaultValueChanged : PropertyDefaultValueChanged
		{
			public readonly float OldValue;
			public readonly float NewValue;

			public LinePlotLineWidthDefaultValueChanged(Guid guid, string plotName, float oldValue, float newValue)
				: base(guid, plotName)
			{
				OldValue = oldValue;
				NewValue = newValue;
			}
		}

		public class LevelLineLooksDefaultValueChanged : PropertyDefaultValueChanged
		{
			public readonly Color OldColor;
			public readonly Color NewColor;
			public readonly float OldWidth;
			public readonly float NewWidth;
			public readonly DashStyle OldStyle;
			public readonly DashStyle NewStyle;

			public LevelLineLooksDefaultValueChanged(Guid guid, string lineName, Color oldColor, Color newColor,
				float oldWidth, float newWidth, DashStyle oldStyle, DashStyle newStyle)
				: base(guid, lineName)
			{
				OldColor = oldColor;
				NewColor = newColor;
				OldWidth = oldWidth;
				NewWidth = newWidth;
				OldStyle = oldStyle;
				NewStyle = newStyle;
			}
		}

		public class LevelLineValueDefaultValueChanged : PropertyDefaultValueChanged
		{
			public readonly double OldValue;
			public readonly double NewValue;

			public LevelLineValueDefaultValueChanged(Guid guid, string lineName, double oldValue, double newValue)
				: base(guid, lineName)
			{
				OldValue = oldValue;
				NewValue = newValue;
			}
		}

		/// <summary>
		/// Several default changes made as one.
		/// </summary>
		public class CompositePropertyDefaultValueChanged : PropertyDefaultValueChanged
		{
			private readonly PropertyDefaultValueChanged[] myChanges;

			public CompositePropertyDefaultValueChanged(Guid guid, PropertyDefaultValueChanged[] changes)
				: base(guid, "")
			{
				myChanges = changes;
			}

			public PropertyDefaultValueChanged[] GetAll()
			{
				return myChanges;
			}
		}

		#endregion

		/// <summary>
		/// The looks of a study's plots, bands and level lines, index by index.
		/// </summary>
		[Serializable]
		internal class StudyLooks
		{
			public Color[] PlotColors;
			public float[] PlotWidths;
			public DashStyle[] PlotDashStyles;
			public Color[] BandColors;
			public double[] LevelLineValues;
			public Color[] LevelLineColors;
			public float[] LevelLineWidths;
			public DashStyle[] LevelLineDashStyles;

			public StudyLooks(int plots, int bands, int levelLines)
			{
				PlotColors = new Color[plots];
				PlotWidths = new float[plots];
				PlotDashStyles = new DashStyle[plots];
				BandColors = new Color[bands];
				LevelLineValues = new double[levelLines];
				LevelLineColors = new Color[levelLines];
				LevelLineWidths = new float[levelLines];
				LevelLineDashStyles = new DashStyle[levelLines];
			}
		}

		#region Properties dialog form
		/// <summary>
		/// One row per setting of the template, then one per plot, band and level line with its
		/// looks. OK turns what changed into a StudyPropertiesDialogResult; a wrong entry keeps the
		/// dialog open.
		/// </summary>
		private class StudyPropertiesDialog : Form
		{
			/// <summary>
			/// Labels are 140 pixels wide, and each row moves myY down by 26 pixels.
			/// </summary>
			private const int LabelWidth = 140;
			private const int RowHeight = 26;

			private readonly Study myStudy;
			private readonly StudyPropertiesDialogArgument myArgument;
			/// <summary>
			/// mySettings, mySettingEditors and mySourceOfSetting are index-aligned. Entry i holds
			/// a setting, its editor and, for a field setting, the name of the source setting it
			/// belongs to; for other settings that name is null.
			/// </summary>
			private readonly ArrayList mySettings = new ArrayList();
			private readonly ArrayList mySettingEditors = new ArrayList();
			private readonly ArrayList mySourceOfSetting = new ArrayList();
			private ColorAndLineStyleControl[] myPlotControls;
			private ColorAndLineStyleControl[] myBandControls;
			private ColorAndLineStyleControl[] myLevelLineControls;
			private TextBox[] myLevelLineValueBoxes;
			private CheckBox mySaveAsDefault;
			private StudyPropertiesDialogResult myResult;
			/// <summary>
			/// The running vertical position: each added row moves it down, and its final value
			/// sets the dialog's height.
			/// </summary>
			private int myY = 10;

			public StudyPropertiesDialog(Study study, StudyPropertiesDialogArgument argument)
			{
				myStudy = study;
				myArgument = argument;
				StudyTemplate5 template = study.Template;
				// The template's long name titles the dialog when it has one; otherwise the
				// study's short name is used.
				Text = (template.LongName != null && template.LongName.Length > 0 ? template.LongName : study.GetShortName()) + " Properties";
				FormBorderStyle = FormBorderStyle.FixedDialog;
				MaximizeBox = false;
				MinimizeBox = false;
				ShowInTaskbar = false;
				StartPosition = FormStartPosition.CenterParent;

				AddSettingRows(template);
				AddLooksRows(template);

				mySaveAsDefault = new CheckBox();
				mySaveAsDefault.Text = "Save settings as default";
				mySaveAsDefault.Location = new Point(10, myY);
				mySaveAsDefault.Size = new Size(LabelWidth + 220, 22);
				// The box is disabled unless the window says the template's defaults can change;
				// OnOk ignores the box whenever it is disabled.
				mySaveAsDefault.Enabled = argument != null && argument.CanChangeDefaultsOf(template.Guid);
				Controls.Add(mySaveAsDefault);
				myY += RowHeight + 6;

				Button ok = new Button();
				ok.Text = "OK";
				ok.Location = new Point(LabelWidth + 60, myY);
				ok.Click += new EventHandler(OnOk);
				Button cancel = new Button();
				cancel.Text = "Cancel";
				// Cancel closes the dialog through its DialogResult. OK has no DialogResult of its
				// own; OnOk sets one only when every entry reads.
				cancel.DialogResult = DialogResult.Cancel;
				cancel.Location = new Point(ok.Right + 10, myY);
				Controls.Add(ok);
				Controls.Add(cancel);
				AcceptButton = ok;
				CancelButton = cancel;
				// The client size comes from the rows laid out, so the dialog fits its content.
				ClientSize = new Size(LabelWidth + 250, myY + ok.Height + 10);
			}

			public StudyPropertiesDialogResult Result
			{
				get { return myResult; }
			}

			private void AddRow(string label, Control editor)
			{
				Label text = new Label();
				text.Text = label;
				text.Location = new Point(10, myY + 3);
				text.Size = new Size(LabelWidth, 20);
				editor.Location = new Point(10 + LabelWidth, myY);
				Controls.Add(text);
				Controls.Add(editor);
				myY += RowHeight;
			}

			/// <summary>
			/// Numbers, choices, input sources and their fields, in template order; read-only
			/// settings are left out.
			/// </summary>
			private void AddSettingRows(StudyTemplate5 template)
			{
				IDictionary dataSources = myStudy.myDataSource.GetDataSources();
				foreach (StudyTemplateField field in template.Fields)
				{
					StudyTemplateProperty property = field.Value;
					// Read-only settings and non-enterable int settings get no row, so OnOk never
					// reads or changes them.
					if (property.ReadOnly)
					{
						continue;
					}
					if (property is IntProperty)
					{
						IntProperty intProperty = (IntProperty) property;
						if (intProperty.NonEnterable)
						{
							continue;
						}
						NumericUpDown upDown = new NumericUpDown();
						// The limits are clamped to ±1,000,000,000 and the current value is
						// clamped into them, because NumericUpDown throws on a value outside its
						// range. For example, a setting with minimum 1 that holds 0 shows 1, and
						// OK then records a change to 1.
						upDown.Minimum = Math.Max(intProperty.MinimumValue, -1000000000);
						upDown.Maximum = Math.Min(intProperty.MaximumValue, 1000000000);
						upDown.Value = Math.Min(upDown.Maximum, Math.Max(upDown.Minimum, (int) myStudy.myProperties[property.Name]));
						upDown.Size = new Size(80, 20);
						AddSetting(property, upDown, null);
					}
					else if (property is DoubleProperty)
					{
						TextBox box = new TextBox();
						// The value is shown in the current culture, which OnOk's TryParse also
						// uses.
						box.Text = ((double) myStudy.myProperties[property.Name]).ToString();
						box.Size = new Size(80, 20);
						AddSetting(property, box, null);
					}
					else if (property is EnumProperty)
					{
						EnumValue current = (EnumValue) myStudy.myProperties[property.Name];
						ComboBox combo = new ComboBox();
						combo.DropDownStyle = ComboBoxStyle.DropDownList;
						combo.Size = new Size(150, 21);
						foreach (string name in GetEnumNames(current))
						{
							combo.Items.Add(name);
						}
						combo.SelectedItem = current.Value;
						AddSetting(property, combo, null);
					}
					else if (property is DataSourceAndFieldsProperty)
					{
						DataSourceAndFieldsProperty sourceProperty = (DataSourceAndFieldsProperty) property;
						ChartDataSource source = (ChartDataSource) dataSources[property.Name];
						TextBox box = new TextBox();
						box.Text = GetSourceExpression(source);
						box.Size = new Size(200, 20);
						// The source's row comes first, then one row for each field of that
						// source; each field row records the source setting's name.
						AddSetting(property, box, null);
						foreach (FieldProperty fieldProperty in sourceProperty.Fields)
						{
							DataSourceAndField pair = myStudy.myProperties[fieldProperty.Name] as DataSourceAndField;
							TextBox fieldBox = new TextBox();
							// A field setting that is not bound as a source pair shows the
							// template's default.
							fieldBox.Text = pair != null ? pair.Field : fieldProperty.DefaultValue;
							fieldBox.Size = new Size(100, 20);
							AddSetting(fieldProperty, fieldBox, sourceProperty.Name);
						}
					}
				}
			}

			private void AddSetting(StudyTemplateProperty property, Control editor, string sourcePropertyName)
			{
				mySettings.Add(property);
				mySettingEditors.Add(editor);
				mySourceOfSetting.Add(sourcePropertyName);
				AddRow(property.Name, editor);
			}

			private static string[] GetEnumNames(EnumValue current)
			{
				try
				{
					Type enumType = RuntimeEnumSupport.FindEnumType(current.Name);
					if (enumType != null)
					{
						return Enum.GetNames(enumType);
					}
				}
				catch (ArgumentException)
				{
				}
				// When the enum type cannot be found, or the lookup throws an ArgumentException,
				// the list holds only the current value.
				return new string[] { current.Value };
			}

			private static string GetSourceExpression(ChartDataSource source)
			{
				string name = source.GetName(KindOfName.LongAsEntered);
				// A leading '=' is dropped, so '=CLOSE' is shown and compared as 'CLOSE'.
				return name.StartsWith("=") ? name.Substring(1) : name;
			}

			private void AddLooksRows(StudyTemplate5 template)
			{
				StudyLooks looks = myStudy.GetLooks();
				PlotDefinition[] definitions = myStudy.PlotDefinitions;
				myPlotControls = new ColorAndLineStyleControl[definitions.Length];
				for (int i = 0; i < definitions.Length; i++)
				{
					myPlotControls[i] = new ColorAndLineStyleControl();
					myPlotControls[i].Color = looks.PlotColors[i];
					myPlotControls[i].LineWidth = looks.PlotWidths[i];
					myPlotControls[i].DashStyle = looks.PlotDashStyles[i];
					AddRow("Plot " + definitions[i].Name, myPlotControls[i]);
				}
				// Bands get a colour control only; OnOk reads back nothing but the colour.
				myBandControls = new ColorAndLineStyleControl[looks.BandColors.Length];
				for (int i = 0; i < myBandControls.Length; i++)
				{
					myBandControls[i] = new ColorAndLineStyleControl();
					myBandControls[i].Color = looks.BandColors[i];
					AddRow("Band " + template.Bands[i].Name, myBandControls[i]);
				}
				myLevelLineControls = new ColorAndLineStyleControl[looks.LevelLineValues.Length];
				myLevelLineValueBoxes = new TextBox[myLevelLineControls.Length];
				for (int i = 0; i < myLevelLineControls.Length; i++)
				{
					myLevelLineValueBoxes[i] = new TextBox();
					// The value is shown in the current culture, matching the TryParse in OnOk.
					myLevelLineValueBoxes[i].Text = looks.LevelLineValues[i].ToString();
					myLevelLineValueBoxes[i].Size = new Size(80, 20);
					AddRow("Level " + template.LevelLines[i].Name, myLevelLineValueBoxes[i]);
					myLevelLineControls[i] = new ColorAndLineStyleControl();
					myLevelLineControls[i].Color = looks.LevelLineColors[i];
					myLevelLineControls[i].LineWidth = looks.LevelLineWidths[i];
					myLevelLineControls[i].DashStyle = looks.LevelLineDashStyles[i];
					// The level's looks go on a second row, with an empty label, below its value
					// box.
					AddRow("", myLevelLineControls[i]);
				}
			}

			/// <summary>
			/// Reads the rows; a number or expression that does not read keeps the dialog open with
			/// the entry focused.
			/// </summary>
			private void OnOk(object sender, EventArgs e)
			{
				StudyTemplate5 template = myStudy.Template;
				// Defaults are collected only when the box is both enabled and checked.
				bool saveAsDefault = mySaveAsDefault.Enabled && mySaveAsDefault.Checked;
				Hashtable changed = new Hashtable();
				ArrayList defaults = new ArrayList();
				ChangeDataSourcePropertyHolder held = null;
				IDictionary dataSources = myStudy.myDataSource.GetDataSources();

				// Settings are read in row order; the first entry that does not read ends OK and
				// nothing is applied.
				for (int i = 0; i < mySettings.Count; i++)
				{
					StudyTemplateProperty property = (StudyTemplateProperty) mySettings[i];
					Control editor = (Control) mySettingEditors[i];
					object current = myStudy.myProperties[property.Name];
					if (property is IntProperty)
					{
						IntProperty intProperty = (IntProperty) property;
						int value = (int) ((NumericUpDown) editor).Value;
						if (value != (int) current)
						{
							changed[property.Name] = value;
						}
						// A default is recorded when the template has none or a different one,
						// even if the study's own value did not change.
						if (saveAsDefault && (intProperty.DefaultValue == null || intProperty.DefaultValue.Value != value))
						{
							defaults.Add(new IntPropertyDefaultValueChanged(template.Guid, property.Name, intProperty.DefaultValue, new IntValue(value)));
						}
					}
					else if (property is DoubleProperty)
					{
						DoubleProperty doubleProperty = (DoubleProperty) property;
						double value;
						// The value must parse and lie within the template's minimum and maximum,
						// both inclusive.
						if (!double.TryParse(editor.Text, out value) || value < doubleProperty.MinimumValue || value > doubleProperty.MaximumValue)
						{
							RefuseEntry(editor, property.Name + " needs a number between " + doubleProperty.MinimumValue + " and " + doubleProperty.MaximumValue + ".");
							return;
						}
						if (value != (double) current)
						{
							changed[property.Name] = value;
						}
						if (saveAsDefault && (doubleProperty.DefaultValue == null || doubleProperty.DefaultValue.Value != value))
						{
							defaults.Add(new DoublePropertyDefaultValueChanged(template.Guid, property.Name, doubleProperty.DefaultValue, new DoubleValue(value)));
						}
					}
					else if (property is EnumProperty)
					{
						EnumProperty enumProperty = (EnumProperty) property;
						EnumValue currentValue = (EnumValue) current;
						EnumValue value = new EnumValue(currentValue.Name, (string) ((ComboBox) editor).SelectedItem);
						if (!value.Equals(currentValue))
						{
							changed[property.Name] = value;
						}
						if (saveAsDefault && !value.Equals(enumProperty.DefaultValue))
						{
							defaults.Add(new EnumPropertyDefaultValueChanged(template.Guid, property.Name, enumProperty.DefaultValue, value));
						}
					}
					else if (property is DataSourceAndFieldsProperty)
					{
						DataSourceAndFieldsProperty sourceProperty = (DataSourceAndFieldsProperty) property;
						string expression = editor.Text.Trim();
						string currentExpression = GetSourceExpression((ChartDataSource) dataSources[property.Name]);
						// Expressions compare without regard to case, so changing only the case
						// counts as no change.
						if (string.Compare(expression, currentExpression, true) != 0)
						{
							// The validator may rewrite the expression; the rewritten text is what
							// is held and compared with the default.
							if (myArgument != null && !myArgument.Validate(ref expression, editor))
							{
								editor.Focus();
								return;
							}
							// Only the first changed source expression is held in the result.
							if (held == null)
							{
								held = new ChangeDataSourcePropertyHolder(myStudy, property.Name, expression);
							}
						}
						string defaultExpression = sourceProperty.DefaultValue != null ? sourceProperty.DefaultValue.ToString() : null;
						if (saveAsDefault && string.Compare(expression, defaultExpression, true) != 0)
						{
							defaults.Add(new DataSourcePropertyDefaultValueChanged(template.Guid, property.Name, defaultExpression, expression));
						}
					}
					else if (property is FieldProperty)
					{
						FieldProperty fieldProperty = (FieldProperty) property;
						// Field names are trimmed and upper-cased, so ' high ' reads as 'HIGH'; an
						// empty name is refused.
						string value = editor.Text.Trim().ToUpper(System.Globalization.CultureInfo.InvariantCulture);
						if (value.Length == 0)
						{
							RefuseEntry(editor, property.Name + " needs a field name.");
							return;
						}
						DataSourceAndField pair = current as DataSourceAndField;
						if (pair == null || pair.Field != value)
						{
							changed[property.Name] = value;
						}
						if (saveAsDefault && string.Compare(value, fieldProperty.DefaultValue, true) != 0)
						{
							// The default change carries the source setting's name that AddSetting
							// recorded for this row.
							defaults.Add(new FieldPropertyDefaultValueChanged(template.Guid, (string) mySourceOfSetting[i], property.Name,
								fieldProperty.DefaultValue, value));
						}
					}
				}

				StudyLooks currentLooks = myStudy.GetLooks();
				StudyLooks looks = new StudyLooks(myPlotControls.Length, myBandControls.Length, myLevelLineControls.Length);
				bool looksChanged = false;
				PlotDefinition[] definitions = myStudy.PlotDefinitions;
				for (int i = 0; i < myPlotControls.Length; i++)
				{
					looks.PlotColors[i] = myPlotControls[i].Color;
					looks.PlotWidths[i] = myPlotControls[i].LineWidth;
					looks.PlotDashStyles[i] = myPlotControls[i].DashStyle;
					// Looks are compared here with Color equality, but defaults below compare ARGB
					// values. A named colour and an unnamed one with the same ARGB therefore count
					// as a change of look but not as a change of default.
					looksChanged |= looks.PlotColors[i] != currentLooks.PlotColors[i] || looks.PlotWidths[i] != currentLooks.PlotWidths[i]
						|| looks.PlotDashStyles[i] != currentLooks.PlotDashStyles[i];
					if (saveAsDefault)
					{
						PlotDefinition definition = definitions[i];
						if (definition.Color.ToArgb() != looks.PlotColors[i].ToArgb())
						{
							defaults.Add(new PlotColorDefaultValueChanged(template.Guid, definition.Name, definition.Color, looks.PlotColors[i]));
						}
						LineLikePlotDefinition lineLike = definition as LineLikePlotDefinition;
						if (lineLike != null && lineLike.PenWidth != looks.PlotWidths[i])
						{
							defaults.Add(new LinePlotLineWidthDefaultValueChanged(template.Guid, definition.Name, lineLike.PenWidth, looks.PlotWidths[i]));
						}
						if (lineLike != null && lineLike.PenDashStyle != looks.PlotDashStyles[i])
						{
							defaults.Add(new LinePlotDashStyleDefaultValueChanged(template.Guid, definition.Name, lineLike.PenDashStyle, looks.PlotDashStyles[i]));
						}
					}
				}
				for (int i = 0; i < myBandControls.Length; i++)
				{
					looks.BandColors[i] = myBandControls[i].Color;
					looksChanged |= looks.BandColors[i] != currentLooks.BandColors[i];
					Band band = template.Bands[i];
					if (saveAsDefault && band.Color.ToArgb() != looks.BandColors[i].ToArgb())
					{
						defaults.Add(new BandColorDefaultValueChanged(template.Guid, band.Name, band.Color, looks.BandColors[i]));
					}
				}
				for (int i = 0; i < myLevelLineControls.Length; i++)
				{
					double value;
					// A level that does not parse stops OK; levels have no range check.
					if (!double.TryParse(myLevelLineValueBoxes[i].Text, out value))
					{
						RefuseEntry(myLevelLineValueBoxes[i], "The level needs a number.");
						return;
					}
					looks.LevelLineValues[i] = value;
					looks.LevelLineColors[i] = myLevelLineControls[i].Color;
					looks.LevelLineWidths[i] = myLevelLineControls[i].LineWidth;
					looks.LevelLineDashStyles[i] = myLevelLineControls[i].DashStyle;
					looksChanged |= value != currentLooks.LevelLineValues[i] || looks.LevelLineColors[i] != currentLooks.LevelLineColors[i]
						|| looks.LevelLineWidths[i] != currentLooks.LevelLineWidths[i] || looks.LevelLineDashStyles[i] != currentLooks.LevelLineDashStyles[i];
					LevelLine line = template.LevelLines[i];
					if (saveAsDefault && line.Value != value)
					{
						defaults.Add(new LevelLineValueDefaultValueChanged(template.Guid, line.Name, line.Value, value));
					}
					if (saveAsDefault && (line.Color.ToArgb() != looks.LevelLineColors[i].ToArgb() || line.Width != looks.LevelLineWidths[i]
						|| line.DashStyle != looks.LevelLineDashStyles[i]))
					{
						defaults.Add(new LevelLineLooksDefaultValueChanged(template.Guid, line.Name, line.Color, looks.LevelLineColors[i],
							line.Width, looks.LevelLineWidths[i], line.DashStyle, looks.LevelLineDashStyles[i]));
					}
				}

				// With no setting or look changes, no settings action is made; the result can
				// still carry a held source change and default changes.
				UserAction action = (changed.Count > 0 || looksChanged) ? new ChangeStudySettingsAction(myStudy, changed, looks) : null;
				myResult = new StudyPropertiesDialogResult(action, held,
					(PropertyDefaultValueChanged[]) defaults.ToArray(typeof(PropertyDefaultValueChanged)));
				// Setting DialogResult closes the modal dialog with OK.
				DialogResult = DialogResult.OK;
			}

			private void RefuseEntry(Control editor, string message)
			{
				// The warning uses the dialog's title; focus returns to the entry that failed, and
				// the dialog stays open.
				MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				editor.Focus();
			}
		}
		#endregion
	}
}
