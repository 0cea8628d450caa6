/*
 * Models a chart line annotation from two time-and-value anchor points and a LineItem that draws
 * it on a layer. A line starts either from the shared static defaults or from its XML element, and
 * Save writes that element back. OnConnected links it to a layer. Pixel positions from the mouse
 * are turned into times and values through a rendering context built on a short-lived Graphics,
 * and GetData turns them back into pixels for drawing. A drag calls SetStartDrag first, then Move
 * or MovePoint with the total offset each time, then SetEndDrag.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// The line item is built with this object as both of its object arguments; GetData(LineItem,
	/// context) then supplies its pixel coordinates and end-point texts.
	/// </summary>
	[Serializable]
	public class LineObject : LayerObjectWithTwoControlPoints3, ControlPoints2, Annotation, ObjectWithAPropertiesDialog, DataPointInfoProvider, ManipulableObject, LineVisualObjectDataSource
	{
		/// <summary>
		/// Index 0 is the start point, set by SetStartPosition; index 1 is the end point, set by
		/// SetEndPosition. The array always has two entries, so Count returns 2.
		/// </summary>
		protected AnchorPoint[] myControlPoints = new AnchorPoint[2];

		/// <summary>
		/// This is null until OnConnected and again after OnDisconnected. Most methods dereference
		/// it, so they need a connected line.
		/// </summary>
		private Layer myLayer;
		protected LineItem myLine;
		/// <summary>
		/// Only stored and returned through StillDrawing; nothing in this class reads it.
		/// </summary>
		private bool myStillDrawing = false;

		/// <summary>
		/// structures storing point o drag, for separated move for separated poinds
		/// </summary>
		private AnchorPoint[] myDragControlPoints = new AnchorPoint[2];
		/// <summary>
		/// True from SetStartDrag until SetEndDrag, exposed through IsMoving.
		/// </summary>
		private bool myMoving;
		/// <summary>
		/// The EnableDrawing setter mirrors this flag into the line item.
		/// </summary>
		private bool myEnableDrawing = true;

		/// <summary>
		/// These shared defaults are applied to every new line and persisted through SaveSettings
		/// and LoadSettings. Those two methods must keep the same field order.
		/// </summary>
		internal static bool ourDisplayEndPointPrices = true;
		internal static LineExtension ourExtend = LineExtension.None;
		internal static Color ourColor = Color.Red;
		internal static int ourLineWidth = 1;

		/// <summary>
		/// Chains to the colour constructor, which has already set myMoving to false.
		/// </summary>
		public LineObject()
			: this(Color.Red)
		{
			myMoving = false;
		}

		public LineObject(Color clr)
		{
			myLayer = null;
			myMoving = false;
			myControlPoints[0] = new AnchorPoint(true);
			myControlPoints[1] = new AnchorPoint(true);
			// The colour argument is not used; the line starts with the shared default colour, and
			// ApplyDefault then overwrites the style again.
			myLine = new LineItem(this, ourColor, this);
			ApplyDefault();
		}

		public LineObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader, IdToObjectMap sharedObjects)
		{
			// The element name follows GetShortName, so a subclass that overrides the name reads
			// and writes its own element. It is a virtual call made during construction.
			using (XmlReadBlock block = new XmlReadBlock(reader, GetShortName() + "Annotation"))
			{
				// int.Parse throws if the Version attribute is missing or not a number.
				int version = int.Parse(block.GetAttribute("Version"));
				// Versions 1 to 3 are read, and Save always writes 3. Only version 1 carries an
				// extra Text element, which is read and dropped so the reader stays aligned.
				Param.Check(version == 1 || version == 2 || version == 3);
				// The reads must follow the order Save writes: the two points, then Color, Width,
				// Extension, ShowPrices and ShowText.
				myControlPoints[0] = new AnchorPoint(reader, true);
				myControlPoints[1] = new AnchorPoint(reader, true);

				Color color = XmlUtils.ReadColorElement(reader, "Color");
				myLine = new LineItem(this, color, this);
				myLine.Width = XmlUtils.ReadIntElement(reader, "Width");
				string extension = XmlUtils.ReadAttributeOnlyElement(reader, "Extension");
				// Save stores the enum member name with ToString, and that name is converted back
				// here.
				myLine.Extension = (LineExtension)(StringToEnum.Convert(extension, typeof(LineExtension)));
				myLine.DisplayEndPointPrices = XmlUtils.ReadBoolElement(reader, "ShowPrices");
				myLine.VisibleText = XmlUtils.ReadBoolElement(reader, "ShowText");
				if (version == 1)
				{
					XmlUtils.ReadAttributeOnlyElement(reader, "Text");
				}
			}
		}
		/// <summary>
		/// Writes version 3, which never has the Text element, so the constructor skips Text only
		/// for version 1 files.
		/// </summary>
		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
		{
			using (XmlWriteBlock block = new XmlWriteBlock(writer, GetShortName() + "Annotation"))
			{
				writer.WriteAttributeString("Version", "3");
				myControlPoints[0].Save(writer, sharedObjects);
				myControlPoints[1].Save(writer, sharedObjects);
				XmlUtils.WriteColorElement(writer, "Color", myLine.Color);
				XmlUtils.WriteIntElement(writer, "Width", myLine.Width);
				XmlUtils.WriteAttributeOnlyElement(writer, "Extension", myLine.Extension.ToString());
				XmlUtils.WriteBoolElement(writer, "ShowPrices", myLine.DisplayEndPointPrices);
				XmlUtils.WriteBoolElement(writer, "ShowText", myLine.VisibleText);
			}
		}

		#region LayerObject Members
		/// <summary>
		/// Returns a new one-element array on each call, holding the line item.
		/// </summary>
		public VisualObject[] GetVisualObjects()
		{
			VisualObject[] list = new VisualObject[1];
			list[0] = myLine;
			return list;
		}

		/// <summary>
		/// Virtual, and also used for the XML element name and the label in GetInfoFor, so
		/// overriding it changes both.
		/// </summary>
		public virtual string GetShortName()
		{
			return "Line";
		}

		public string GetLongName()
		{
			return GetShortName();
		}

		public bool HasFirstTime
		{
			get { return false; }
		}
		#endregion

		#region Clonable Members

		/// <summary>
		/// The copy starts with no layer; Copy connects it by adding it to this object's layer.
		/// </summary>
		public LineObject(LineObject other)
		{
			// A copy of itself leaves every field unset, including the line item.
			if (this != other)
			{
				myMoving = false;
				ControlPoints controlPoints = other;
				myControlPoints[0] = new AnchorPoint(controlPoints.GetPoint(0));
				myControlPoints[1] = new AnchorPoint(controlPoints.GetPoint(1));
				// The style is copied field by field from the other line item, with the colour
				// passed to the constructor.
				LineItem otherLine = other.GetLine();
				myLine = new LineItem(this, otherLine.Color, this);
				myLine.DisplayEndPointPrices = otherLine.DisplayEndPointPrices;
				myLine.Width = otherLine.Width;
				myLine.VisibleText = otherLine.VisibleText;
				myLine.Extension = otherLine.Extension;
			}
		}
		/// <summary>
		/// The line must be connected, since myLayer is dereferenced.
		/// </summary>
		public void SetStartSelection()
		{
			myLayer.SelectionManager.SelectedObject = myLine;
		}

		#endregion

		#region VisualObjects interaction
		/// <summary>
		/// A null layer is rejected before the line item is registered with it.
		/// </summary>
		public void OnConnected(Layer layer)
		{
			Param.NotNull(layer);
			myLayer = layer;
			myLayer.AddVisualObject(myLine);
		}

		/// <summary>
		/// Fails if the line is not connected, because myLayer is then null.
		/// </summary>
		public void OnDisconnected()
		{
			myLayer.RemoveVisualObject(myLine);
			myLayer = null;
		}

		/// <summary>
		/// Both selection flags of the line item are set together, and OnDeselected clears both.
		/// </summary>
		public void OnSelected()
		{
			myLine.Selected = true;
			myLine.ForceSelected = true;	
		}

		public void OnDeselected()
		{
			myLine.Selected = false;
			myLine.ForceSelected = false;
			// Deselecting always re-enables drawing of the line item.
			EnableDrawing = true;
		}

		public Layer Layer
		{
			get { return this.myLayer; }
		}

		#endregion

		#region IDisposable Members
		public void Dispose()
		{
		}
		#endregion

		#region Initialization

		/// <summary>
		/// Converts a pixel position into a time and value for point 0. It uses a rendering context
		/// built on a Graphics that is disposed at the end of the call.
		/// </summary>
		public void SetStartPosition(Point startposition)
		{
			Param.NotNull(myLayer);
			using (Graphics graphics = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(graphics, myLayer.LayerGroup.Host.RenderingContext);
				myControlPoints[0].SetTo(context.XTODateTime(startposition.X), context.YToValue(startposition.Y));
			}
		}

		public void SetEndPosition(Point endposition)
		{
			Param.NotNull(myLayer);
			using (Graphics graphics = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(graphics, myLayer.LayerGroup.Host.RenderingContext);
				myControlPoints[1].SetTo(context.XTODateTime(endposition.X), context.YToValue(endposition.Y));
			}
		}

		/// <summary>
		/// Needs no layer, because the time and value are given directly.
		/// </summary>
		public void SetEndPosition(DateTime dt, double Value)
		{
			myControlPoints[1].SetTo(dt, Value);
		}

		public bool StillDrawing
		{
			get { return myStillDrawing; }
			set	{ myStillDrawing = value; }
		}
		#endregion

		#region ControlPoints Members

		public int Count
		{
			get { return myControlPoints.Length;}
		}

		public ControlPoint GetPoint(int Index)
		{
			return myControlPoints[Index];
		}

		#endregion

		#region ManipulationObject Members

		/// <summary>
		/// Returns 0 or 1 for the handle under the pixel, or -1. Points that are not valid are
		/// skipped. For example, a useful bar width of 10 gives Width 5; with DateTimeToX at 100,
		/// px is 105, so x from 101 to 109 hits.
		/// </summary>
		public int IsAnyHit(int x, int y)
		{
			int bResult = -1;
			using (Graphics graphics = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(graphics, myLayer.LayerGroup.Host.RenderingContext);
				int px;
				int py;
				int Width = 0;

				for (int i = 0; i < 2; i++)
				{
					if (myControlPoints[i].IsValid)
					{
						Width = DrawingTweaks.GetUsefulBarWidth(context.GetBarWidth(myControlPoints[i].GetDateTime())) / 2;
						px = context.DateTimeToX(myControlPoints[i].GetDateTime()) + Width;
						py = (int)context.ValueToY(myControlPoints[i].GetValue());
						// End-point handles sit at the bar's mid-pixel, half the usable bar width
						// right of the bar's start, with a 4 pixel tolerance. Point 0 wins if both
						// handles overlap.
						if (x >= px - 4 && x <= px + 4 && y >= py - 4 && y <= py + 4)
						{
							bResult = i;
							break;
						}
					}
				}
			}
			return bResult;
		}

		/// <summary>
		/// Nothing happens for a zero offset. Otherwise every point moves from its snapshot, so
		/// SetStartDrag must have run, or myDragControlPoints still holds nulls. For example, a
		/// snapshot at pixel (200, 50) with offset (15, -10) becomes (215, 40), which is converted
		/// back to a time and value.
		/// </summary>
		public void Move(int x, int y)
		{
			if (x != 0 || y != 0)
			{
				using (Graphics graphics = myLayer.LayerGroup.Host.CreateGraphics())
				{
					LayerRenderingContext context = myLayer.GetLayerRenderingContext(graphics, myLayer.LayerGroup.Host.RenderingContext);
					for (int i = 0; i < myControlPoints.Length; i++)
					{
						// Each point is recomputed from its drag-start snapshot plus the total
						// offset; see SetStartDrag.
						myControlPoints[i].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[i].GetDateTime()) + x), context.YToValue((int)context.ValueToY(myDragControlPoints[i].GetValue()) + y));
						myLayer.LayerGroup.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Same as Move, but only point pt moves, measured from its own snapshot.
		/// </summary>
		public void MovePoint(int x, int y, int pt)
		{
			if (x != 0 || y != 0)
			{
				using (Graphics graphics = myLayer.LayerGroup.Host.CreateGraphics())
				{
					LayerRenderingContext context = myLayer.GetLayerRenderingContext(graphics, myLayer.LayerGroup.Host.RenderingContext);
					// pt selects the control point directly and must be 0 or 1.
					myControlPoints[pt].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[pt].GetDateTime()) + x), context.YToValue((int)context.ValueToY(myDragControlPoints[pt].GetValue()) + y));
					myLayer.LayerGroup.Invalidate();
				}
			}
		}
		public void Move(DateTime dt, double Value)
		{
		}

		/// <summary>
		/// Sets the point directly, with no drag snapshot, and repaints the layer group.
		/// </summary>
		public void MovePoint(DateTime dt, double Value, int pt)
		{
			Param.Check( pt > -1 );
			myControlPoints[pt].SetTo(dt, Value);
			myLayer.LayerGroup.Invalidate();
		}

		/// <summary>
		/// Snapshots the current points, so later offsets are measured from where the drag began.
		/// </summary>
		public void SetStartDrag(int x, int y)
		{
			myDragControlPoints[0] = new AnchorPoint(myControlPoints[0]);
			myDragControlPoints[1] = new AnchorPoint(myControlPoints[1]);
			myMoving = true;
		}

		public void SetEndDrag()
		{
			myMoving = false;

		}
		#endregion

		#region ObjectWithControlPoints Members
		/// <summary>
		/// The new line joins this object's layer, so this object must be connected. The caller
		/// gets the copy's line item, not the LineObject.
		/// </summary>
		public WithControlPoints Copy()
		{
			LineObject newLine = new LineObject(this);
			myLayer.AddLayerObject(newLine);

			return newLine.GetLine();
		}
		public bool IsMoving
		{
			get { return myMoving; }
		}
		#endregion

		public LineItem GetLine()
		{
			return myLine;
		}

		/// <summary>
		/// Setting this also sets the line item's EnableDrawing, so the two stay equal.
		/// </summary>
		public bool EnableDrawing
		{
			get
			{
				return myEnableDrawing;
			}
			set
			{
				myEnableDrawing = value;
				myLine.EnableDrawing = value;
			}
		}

		/// <summary>
		/// The dialog is shown modally and disposed afterwards. The result is always null.
		/// </summary>
		public ObjectWithAPropertiesDialogResult ShowPropertiesDialog(IWin32Window parent, ObjectWithAPropertiesDialogArgument argument)
		{
			using (LinePropDlg dlg = new LinePropDlg(this))
			{
				dlg.ShowDialog(parent);
			}
			return null;
		}

		/// <summary>
		/// Hidden only when there is no extension and both times fall on the same side of the
		/// visible range. Otherwise both points are mapped to bar-middle X and value Y.
		/// </summary>
		public LineVisualObjectData GetData(LineItem vobj, LayerRenderingContext context)
		{
			LineVisualObjectData data;
			data = new LineVisualObjectData();
			ControlPoint pv0;
			ControlPoint pv1;

			pv0 = this.GetPoint(0);
			pv1 = this.GetPoint(1);
			DateTime dt0 = pv0.GetDateTime();
			DateTime dt1 = pv1.GetDateTime();

			// With any extension the line is always computed, since an extended line can cross the
			// view even when both ends lie outside it.
			if (vobj.Extension == LineExtension.None && ((dt0 < context.FirstVisibleTime && dt1 < context.FirstVisibleTime)
				|| (dt0 > context.LastVisibleTime && dt1 > context.LastVisibleTime)))
			{
				data.IsVisible = false;
				return data;
			}

			float iX0 = context.DateTimeToXMid(pv0.GetDateTime());
			float iV0 = context.ValueToY(pv0.GetValue());
			float iX1 = context.DateTimeToXMid(pv1.GetDateTime());
			float iV1 = context.ValueToY(pv1.GetValue());
			data.SetData(iX0, iV0, iX1, iV1, true, true);
			// The end-point texts use the connected layer's value-scale format.
			data.PointText1 = myLayer.ValueScale.FormatDef.Format(pv0.GetValue());
			data.PointText2 = myLayer.ValueScale.FormatDef.Format(pv1.GetValue());
			return data;
		}

		public bool DisplayEndPointPrices
		{
			get
			{
				return myLine.DisplayEndPointPrices;
			}
			set
			{
				myLine.DisplayEndPointPrices = value;
			}
		}

		#region DomObjectContainer Members

		/// <summary>
		/// Exposes the line item as the single sub-object, named "Line".
		/// </summary>
		public void GetDomSubObjects(DalleZo.Utility.Undo.DomObjectCollection collection)
		{
			collection.Add("Line", myLine);
		}

		#endregion

		#region for default settings, and show the same user modifications on next opened object
		private static void SaveSettings(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);
			adapter.Serialize(ourDisplayEndPointPrices, "DisplayEndPointPrices");
			adapter.Serialize(ourExtend, "Extend");
			adapter.Serialize(ourColor, "Color");
			adapter.Serialize(ourLineWidth, "LineWidth");

			adapter.Flush();
		}

		/// <summary>
		/// Fields are read in the order SaveSettings wrote them. A stream in another order makes a
		/// cast throw.
		/// </summary>
		private static void LoadSettings(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter, stream);
			ourDisplayEndPointPrices = (bool)adapter.Deserialize();
			ourExtend = (LineExtension)adapter.Deserialize();
			ourColor = (Color)adapter.Deserialize();
			ourLineWidth = (int)adapter.Deserialize();
		}

		/// <summary>
		/// Restores the same values as the field initialisers.
		/// </summary>
		private static void ResetSettings()
		{
			ourDisplayEndPointPrices = true;
			ourExtend = LineExtension.None;
			ourColor = Color.Red;
			ourLineWidth = 1;
		}
		#region undo/redo 
		/// <summary>
		/// Builds an undoable action from the given values. This method does not change the shared
		/// defaults itself.
		/// </summary>
		public virtual UserAction GetApplyGlobalAction(Color clr, int width, LineExtension extension, bool displayPrices)
		{
			return new DefaultLinePropertiesAction(clr, width, extension, displayPrices);
		}

		/// <summary>
		/// This is true when any argument differs from the shared defaults; the arguments are
		/// compared directly with the shared fields.
		/// </summary>
		public virtual bool IsDefaultChanged(Color clr, int width, LineExtension extension, bool displayPrices)
		{
			return clr != ourColor || width != ourLineWidth || displayPrices != ourDisplayEndPointPrices || extension != ourExtend;
		}
		#endregion

		/// <summary>
		/// Copies the four shared defaults onto the line item and leaves VisibleText alone. The
		/// constructor calls this, so an override runs during construction.
		/// </summary>
		public virtual void ApplyDefault()
		{
			myLine.DisplayEndPointPrices = ourDisplayEndPointPrices;
			myLine.Extension = ourExtend;
			myLine.Color = ourColor;
			myLine.Width = ourLineWidth;
		}

		#endregion

		#region Start position and data info
		/// <summary>
		/// Sets point 0 directly, without converting any pixels.
		/// </summary>
		public void SetStartPosition(DateTime dt, double Value)
		{
			myControlPoints[0].SetTo(dt, Value);
		}

		/// <summary>
		/// Always returns a single entry, labelled with GetShortName and coloured by the line item.
		/// </summary>
		public virtual DataPointInfo[] GetInfoFor(DateTime t)
		{
			FormatDefinition formatDef = myLayer.ValueScale.GetFormatDef();
			Color color;

			// With tick aggregation the line item works out the value and may return text in place
			// of a number. Otherwise the value is interpolated from both control points. An
			// undefined value shows as "n/a".
			if (myLayer.ChartContext.TimeSeriesProperties.Aggregation == Aggregation.Tick)
			{
				string text;
				double val = myLine.GetValueInside(t, out color, out text);
				// Text from the line item takes precedence over the number.
				string valString = text != null ? text : Value.IsDefined(val) ? formatDef.Format(val) : "n/a";
				return new DataPointInfo[1] { new DataPointInfo(this.GetShortName(), valString, color) };
			}
			else
			{
				AnchorPoint pnt0 = myControlPoints[0];
				AnchorPoint pnt1 = myControlPoints[1];
				double val = myLine.GetValueInside(t, out color, pnt0.GetValue(), pnt0.GetDateTime(), pnt1.GetValue(), pnt1.GetDateTime());
				string valString = Value.IsDefined(val) ? formatDef.Format(val) : "n/a";
				return new DataPointInfo[1] { new DataPointInfo(this.GetShortName(), valString, color) };
			}
		}

		#endregion
	}
}
