/*
 * Draws a cycle annotation on a chart layer from two time anchor points. It shows a full-height
 * vertical central line at the first point, a cycle item spanning from the first point to the
 * second, and a control line at mid-height between the two points carrying a bar-count label. The
 * visual items get their geometry by calling back into the GetData overloads with the current
 * rendering context, so a drawing uses the control points as they are at that moment. Dragging
 * needs SetStartDrag first: it snapshots the points, and Move or MovePoint then apply pixel
 * offsets to that snapshot. Property edits and default changes go through undoable actions; the
 * defaults are static, shared by new instances, and persisted through SaveSettings and
 * LoadSettings.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.Serialization;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.Charts.Annotations
{
	[Serializable]
	public class CycleObject : LayerObjectWithTwoControlPoints3, ControlPoints2, Saveable, Annotation, ObjectWithAPropertiesDialog,
		DomObjectContainer, DataPointInfoProvider, CycleVisualObjectDataSource, LineVisualObjectDataSource
	{
		/// <summary>
		/// Null until OnConnected and again after OnDisconnected; most members below dereference it
		/// directly, so they may only be called while the object is connected to a layer.
		/// </summary>
		Layer myLayer;
		/// <summary>
		/// Static defaults shared by all instances: CreateObjects colors new items from the two
		/// colors, the creation tool seeds its dialog with all three, and
		/// ChangeDefaultPropertiesAction and LoadSettings replace them.
		/// </summary>
		internal static Color ourCentralLineColor = Color.Black;
		internal static Color ourLinesColor = Color.Gray;
		internal static int ourBarsSpacing = 1;
		/// <summary>
		/// Set by the creation tool's factory; when true, OnConnected shows the control line
		/// straight away and then clears the flag.
		/// </summary>
		bool myStillDrawing;

		LineItem myControlLine;
		LineItem myLineItem;
		CycleItem myCycleItem;
		bool myMoving;
		/// <summary>
		/// Records whether myControlLine is currently added to the layer, so that add and remove
		/// calls stay paired across select, deselect and disconnect.
		/// </summary>
		bool myControlLineVisible;
		/// <summary>
		/// Index 0 is the start (central line) point and index 1 is the end point.
		/// </summary>
		AnchorPoint[] myControlPoints = new AnchorPoint[2];
		/// <summary>
		/// Snapshot taken by SetStartDrag; Move and MovePoint offset from these positions rather
		/// than from the current ones, so offsets during one drag are totals, not increments.
		/// </summary>
		AnchorPoint[] myDragControlPoints = new AnchorPoint[2];

		public CycleObject()
		{
			myLayer = null;
			for (int i = 0; i < myControlPoints.Length; i++)
			{
				myControlPoints[i] = new AnchorPoint(true);
			}
			CreateObjects();
		}

		/// <summary>
		/// Copies only the anchor points and item colors; the new object starts unconnected and not
		/// in drawing mode.
		/// </summary>
		public CycleObject(CycleObject other)
		{
			myLayer = null;
			ControlPoints otherCP = other;
			myControlPoints[0] = new AnchorPoint(otherCP.GetPoint(0));
			myControlPoints[1] = new AnchorPoint(otherCP.GetPoint(1));
			CreateObjects();
			// copy cycle properties
			myControlLine.Color = other.ControlLine.Color;
			myControlLine.Width = other.ControlLine.Width;

			myLineItem.Color = other.Line.Color;
			myCycleItem.Color = other.Cycle.Color;
		}

		/// <summary>
		/// Reads the elements in exactly the order Save writes them.
		/// </summary>
		public CycleObject(RenderingContext renderingContext,Kit kit,TimeSeriesProperties timeSeriesProperties,
				XmlReader reader, IdToObjectMap sharedObjects)
		{
			using (XmlReadBlock CycleInfo = new XmlReadBlock(reader, "Cycle"))
			{
				string realVersion = CycleInfo.GetAttribute("Version");
				// Only version "1" is accepted; any other version fails through Param.Check.
				Param.Check(realVersion == "1");
				myControlPoints[0] = new AnchorPoint(reader, true);
				myControlPoints[1] = new AnchorPoint(reader, true);
				myLineItem = new LineItem(this, XmlUtils.ReadColorElement(reader, "CentralColor"), this);
				myCycleItem = new CycleItem(this, XmlUtils.ReadColorElement(reader, "LineColor"), this);
				// The control line is not stored, so it takes the central line color that was
				// read.
				myControlLine = new LineItem(this, myLineItem.Color, this);
			}
		}

		/// <summary>
		/// The control line and the bar spacing are not written; the spacing is implied by the two
		/// saved points.
		/// </summary>
		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
		{
			using (XmlWriteBlock CycleInfo = new XmlWriteBlock(writer, "Cycle"))
			{
				writer.WriteAttributeString("Version", "1");
				myControlPoints[0].Save(writer, sharedObjects);
				myControlPoints[1].Save(writer, sharedObjects);
				XmlUtils.WriteColorElement(writer, "CentralColor", myLineItem.Color);
				XmlUtils.WriteColorElement(writer, "LineColor", myCycleItem.Color);
			}
		}

		/// <summary>
		/// Bar spacing is measured as the pixel distance between the two points' bar centers
		/// divided by the bar width at the first point, using integer division. For example,
		/// centers at 100 and 160 with a bar width of 6 give 10. When the object is not attached to
		/// a layer group, the getter returns 1 and the setter does nothing.
		/// </summary>
		public int BarsSpacing
		{
			get
			{
				if (myLayer == null || myLayer.LayerGroup == null)
					return 1;

				// A Graphics object is created only to build a rendering context for the pixel
				// conversions and is disposed right after.
				using (Graphics gr = myLayer.LayerGroup.Host.CreateGraphics())
				{
					LayerRenderingContext context = myLayer.GetLayerRenderingContext(gr, myLayer.LayerGroup.Host.RenderingContext);
					return Math.Abs( context.DateTimeToXMid(myControlPoints[0].GetDateTime()) -
						context.DateTimeToXMid(myControlPoints[1].GetDateTime())) / context.GetBarWidth(myControlPoints[0].GetDateTime());
				}
			}
			set
			{
				if (myLayer == null || myLayer.LayerGroup == null)
					return;
				
				using (Graphics gr = myLayer.LayerGroup.Host.CreateGraphics())
				{
					// The sign of the offset follows which point is earlier, so point 1 is placed
					// value bars away from point 0 on the same side it was before. Its value is
					// set to 0.
					bool toLeft = false;
					if (myControlPoints[0].GetDateTime() < myControlPoints[1].GetDateTime())
						toLeft = true;
					LayerRenderingContext context = myLayer.GetLayerRenderingContext(gr, myLayer.LayerGroup.Host.RenderingContext);
					myControlPoints[1].SetTo( context.XTODateTime(context.DateTimeToX(myControlPoints[0].GetDateTime()) +
						context.GetBarWidth(myControlPoints[0].GetDateTime())*value*( toLeft == true ? 1 : -1)), 0);
				}
				// Invalidate is called after the Graphics object is disposed so the new position
				// is repainted.
				myLayer.LayerGroup.Invalidate();
			}
		}
		#region ILayerObject Members

		/// <summary>
		/// Only the central line and the cycle item are returned; the control line is added and
		/// removed separately according to selection.
		/// </summary>
		public VisualObject[] GetVisualObjects()
		{
			VisualObject[] vis= new VisualObject[2];
			vis[0] = myLineItem;
			vis[1] = myCycleItem;
			return vis;
		}

		public string GetShortName()
		{
			return "Cycle";
		}

		public string GetLongName()
		{
			return GetShortName();
		}

		public bool HasFirstTime
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The visibility flag guards the removal so that deselecting twice does not remove the
		/// control line twice.
		/// </summary>
		public void OnDeselected()
		{
			if (myControlLineVisible)
			{
				myLayer.RemoveVisualObjectBelow(myControlLine);
				myControlLineVisible = false;
			}
			myControlLine.ForceSelected = false;
			myLineItem.ForceSelected = false;
			myCycleItem.ForceSelected = false;
		}

		public void OnSelected()
		{
			if (!myControlLineVisible)
			{
				myLayer.AddVisualObjectBelow(myControlLine);
				myControlLineVisible = true;
			}
			myControlLine.ForceSelected = true;
			myLineItem.ForceSelected = true;
			myCycleItem.ForceSelected = true;
		}

		/// <summary>
		/// Attaches the permanent items. The control line is added as well only on the first
		/// connect after the tool creates the object, so that it is visible while the object is
		/// being drawn.
		/// </summary>
		public void OnConnected(Layer layer)
		{
			Param.NotNull(layer);

			myLayer = layer;
			myLayer.AddVisualObjectBelow(myLineItem);
			myLayer.AddVisualObjectBelow(myCycleItem);
			if (myStillDrawing)
			{
				myLayer.AddVisualObjectBelow( myControlLine);
				myControlLineVisible = true;
				myStillDrawing = false;
			}
		}

		/// <summary>
		/// This must pair with an earlier OnConnected, because myLayer is used before it is
		/// cleared.
		/// </summary>
		public void OnDisconnected()
		{
			myLayer.RemoveVisualObjectBelow(myLineItem);
			myLayer.RemoveVisualObjectBelow(myCycleItem);
			if (myControlLineVisible)
			{
				myLayer.RemoveVisualObjectBelow(myControlLine);
			}
			myControlLineVisible = false;
			myLayer = null;
		}

		public Layer Layer
		{
			get
			{
				return myLayer;
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion

		#region IControlPoints2 Members

		/// <summary>
		/// x and y are pixel offsets from the drag-start snapshot of point pt; a zero offset leaves
		/// the point unchanged. SetStartDrag must have run first.
		/// </summary>
		public void MovePoint(int x, int y, int pt)
		{
			if (x != 0 || y != 0)
			{
				using (Graphics gr = myLayer.LayerGroup.Host.CreateGraphics())
				{
					LayerRenderingContext context = myLayer.GetLayerRenderingContext(gr, myLayer.LayerGroup.Host.RenderingContext);
					myControlPoints[pt].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[pt].GetDateTime()) + x),
						context.YToValue(context.ValueToY(myDragControlPoints[pt].GetValue()) + y));
					myLayer.LayerGroup.Invalidate();
				}
			}
		}

		/// <summary>
		/// Handles are tested at mid-height, where the control line is drawn, inside a 9x9 pixel
		/// box. For example, with a point at x 200 and a client height of 400, a hit needs x in
		/// 196..204 and y in 196..204. The method returns the first hit index, or -1.
		/// </summary>
		public int IsAnyHit(int x, int y)
		{
			int idx = -1;
			using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
				{
					for (int i = 0; i < myControlPoints.Length; i++)
					{
						if (myControlPoints[i].GetVisible())
						{
							int X = context.DateTimeToX(myControlPoints[i].GetDateTime());
							int Y = context.ClientSize.Height / 2;
							if (x >= X - 4 && x <= X + 4 && y >= Y - 4 && y <= Y + 4)
							{
								idx = i;
								break;
							}
						}
					}
				}
			}
			return idx;
		}

		public ControlPoint GetPoint(int Index)
		{
			return myControlPoints[Index];
		}

		#endregion

		#region WithControlPoints Members

		/// <summary>
		/// The control line stands for the whole object in selection and dragging.
		/// </summary>
		public virtual WithControlPoints GetSelectedObject()
		{
			return myControlLine;
		}

		/// <summary>
		/// The copy is attached to this object's layer before its control line is returned, so this
		/// object must be connected.
		/// </summary>
		public WithControlPoints Copy()
		{
			CycleObject d = new CycleObject(this);
			myLayer.AddLayerObject(d);
			return d.GetSelectedObject();
		}

		public void SetEndDrag()
		{
			myMoving = false;
		}

		public void SetStartDrag(int x, int y)
		{
			for (int i = 0; i < myDragControlPoints.Length; i++)
			{
				myDragControlPoints[i] = new AnchorPoint(myControlPoints[i]);
			}
			myMoving = true;
		}

		/// <summary>
		/// Only horizontal movement shifts the cycle: both points move by the same x offset from
		/// the drag snapshot, so the spacing is kept, and a purely vertical drag changes nothing.
		/// </summary>
		public void Move(int x, int y)
		{
			if (x != 0)
			{
				using (Graphics gr = myLayer.LayerGroup.Host.CreateGraphics())
				{
					LayerRenderingContext context = myLayer.GetLayerRenderingContext(gr, myLayer.LayerGroup.Host.RenderingContext);
					for (int i = 0; i < 2; i++)
					{
						myControlPoints[i].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[i].GetDateTime()) + x), context.ClientSize.Height / 2);
					}
					myLayer.LayerGroup.Invalidate();
				}
			}
		}

		#endregion

		#region IControlPoints2 Members

		public int Count
		{
			get
			{
				return myControlPoints.Length;
			}
		}

		#endregion

		#region IControlPoints Members

		public bool IsMoving
		{
			get
			{
				return myMoving;
			}
		}
		#endregion

		#region ICycleDataSource Members

		/// <summary>
		/// The cycle item spans the full client height between the x centers of the two points.
		/// </summary>
		public LineVisualObjectData GetData(CycleItem cobj,LayerRenderingContext context)
		{
			ControlPoint pt1 = GetPoint(0);
			ControlPoint pt2 = GetPoint(1);
			return new LineVisualObjectData(context.DateTimeToXMid(pt1.GetDateTime()), 0, context.DateTimeToXMid(pt2.GetDateTime()), context.ClientSize.Height, true, true);
		}
		#endregion

		#region ILineDataSource Members

		/// <summary>
		/// Both line items share this data source. The central line is a full-height vertical line
		/// at point 0, and any other line item, in practice the control line, runs horizontally at
		/// mid-height between the points.
		/// </summary>
		public LineVisualObjectData GetData(LineItem lobj, LayerRenderingContext context)
		{
			ControlPoint pt1 = GetPoint(0);
			ControlPoint pt2 = GetPoint(1);
			if (lobj == myLineItem)
			{
				return new LineVisualObjectData(context.DateTimeToXMid(pt1.GetDateTime()), 0, context.DateTimeToXMid(pt1.GetDateTime()), context.ClientSize.Height, false, false);
			}
			LineVisualObjectData res = new LineVisualObjectData(context.DateTimeToXMid(pt1.GetDateTime()), context.ClientSize.Height / 2, context.DateTimeToXMid(pt2.GetDateTime()), context.ClientSize.Height / 2, true, true);
			res.LineText = "";
			if (pt1.GetDateTime() != pt2.GetDateTime())
			{
				// For example, 60 pixels at a bar width of 6 labels "10 Bars", while a distance
				// under one bar rounds to 0 and leaves the label empty.
				int barsSpacing = Math.Abs(context.DateTimeToXMid(pt1.GetDateTime()) - context.DateTimeToXMid(pt2.GetDateTime())) / context.GetBarWidth(pt1.GetDateTime());
				if (barsSpacing > 0)
					res.LineText = barsSpacing.ToString() + " Bar" + (barsSpacing > 1 ? "s" : "");
			}
			return res;
		}
		#endregion


		#region IControlPoints Members
		public void Move(System.DateTime dt, double Value)
		{
		}

		public void MovePoint(System.DateTime dt, double Value, int pt)
		{
			// Only the lower bound is checked; an index above 1 fails on the array access.
			Param.Check(pt > -1);
			myControlPoints[pt].SetTo(dt, Value);
			myLayer.LayerGroup.Invalidate();
		}
		#endregion

		#region IControlPoints2 Members

		/// <summary>
		/// Pixel positions are converted to time and value through the layer's current rendering
		/// context.
		/// </summary>
		public void SetStartPosition(System.Drawing.Point startposition)
		{
			using (Graphics gr = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(gr, myLayer.LayerGroup.Host.RenderingContext);
				myControlPoints[0].SetTo(context.XTODateTime(startposition.X), context.YToValue(startposition.Y));
			}
		}

		public void SetEndPosition(System.Drawing.Point endposition)
		{
			using (Graphics gr = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(gr, myLayer.LayerGroup.Host.RenderingContext);
				myControlPoints[1].SetTo(context.XTODateTime(endposition.X), context.YToValue(endposition.Y));
			}
		}

		public void SetStartPosition(System.DateTime dt, double Value)
		{
			myControlPoints[0].SetTo(dt, Value);
		}

		public void SetEndPosition(System.DateTime dt, double Value)
		{
			myControlPoints[1].SetTo(dt, Value);
		}
		#endregion

		#region ICycle Members

		public bool StillDrawing
		{
			get
			{
				return myStillDrawing;
			}
			set
			{
				myStillDrawing = value;
			}
		}

		/// <summary>
		/// Selects the control line, the same object GetSelectedObject returns.
		/// </summary>
		public void SetStartSelection()
		{
			myLayer.SelectionManager.SelectedObject = myControlLine;
		}

		public LineItem ControlLine
		{
			get
			{
				return myControlLine;
			}
		}
		public  CycleItem Cycle
		{
			get
			{
				return myCycleItem;
			}

		}
		public LineItem Line
		{
			get
			{
				return myLineItem;
			}

		}

		#endregion

		#region DomObjectContainer Members

		/// <summary>
		/// The control line is listed only while it is shown on the layer.
		/// </summary>
		public void GetDomSubObjects(DomObjectCollection collection)
		{
			if (myControlLineVisible)
				collection.Add("Control line", myControlLine);
			collection.Add("Central Line", myLineItem);
			collection.Add("Cycle Lines", myCycleItem);
		}
		#endregion

		#region DataPointInfoProvider Members

		public DataPointInfo[] GetInfoFor(DateTime t)
		{
			return new DataPointInfo[0];
		}
		#endregion

		/// <summary>
		/// Called by both the default and copy constructors after the points exist; the control
		/// line is also colored from the central line default.
		/// </summary>
		private  void CreateObjects()
		{
			myControlLine = new LineItem(this, ourCentralLineColor, this);
			myLineItem = new LineItem(this, ourCentralLineColor, this);
			myCycleItem = new CycleItem(this, ourLinesColor, this);
		}
		#region ObjectWithAPropertiesDialog Members

		/// <summary>
		/// On OK, the dialog can yield two undoable actions: one for this object and one for the
		/// defaults. They are grouped into a composite only when both exist, so a single undo
		/// reverts both. Every path returns null.
		/// </summary>
		public ObjectWithAPropertiesDialogResult ShowPropertiesDialog(System.Windows.Forms.IWin32Window parent, ObjectWithAPropertiesDialogArgument argument)
		{
			using (CyclePropertyDlg prop = new CyclePropertyDlg(myLineItem.Color, myCycleItem.Color,BarsSpacing))
			{
				if (DialogResult.OK == prop.ShowDialog(parent))
				{
					UserAction changePropertiesAction = null, setDefaultPropertiesAction = null;
					// Skipping unchanged values keeps a no-op OK out of the undo history.
					if (myLineItem.Color != prop.CentralLineColor || myCycleItem.Color != prop.LinesColor || BarsSpacing != prop.BarsSpacing)
					{
						changePropertiesAction = new ChangePropertiesAction(this,
							prop.CentralLineColor, prop.LinesColor, prop.BarsSpacing);
					}
					// Defaults change only when the dialog's default setting was changed and at
					// least one value actually differs from the current defaults.
					if (prop.IsDefaultChanged())
					{
						if (CycleObject.ourCentralLineColor != prop.CentralLineColor
							|| CycleObject.ourLinesColor != prop.LinesColor
							|| CycleObject.ourBarsSpacing != prop.BarsSpacing )
						{
							setDefaultPropertiesAction = new ChangeDefaultPropertiesAction(prop.CentralLineColor, prop.LinesColor,prop.BarsSpacing);
						}
					}

					if (changePropertiesAction != null && setDefaultPropertiesAction != null)
						UndoBuffer.Get.BeginCompositeAction(changePropertiesAction.GetActionName() + " and defaults");

					if (changePropertiesAction != null)
						UndoBuffer.Get.Execute(changePropertiesAction);

					if (setDefaultPropertiesAction != null)
						UndoBuffer.Get.Execute(setDefaultPropertiesAction);

					if (changePropertiesAction != null && setDefaultPropertiesAction != null)
						UndoBuffer.Get.EndCompositeAction();
				}
			}
			return null;
		}
		
		/// <summary>
		/// LoadSettings reads the three values back in this same order.
		/// </summary>
		static void SaveSettings(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter writer = new HierarchicalWriteAdapter(formatter, stream);
			writer.Serialize(ourCentralLineColor, "CentralColor");
			writer.Serialize(ourLinesColor, "LinesColor");
			writer.Serialize(ourBarsSpacing, "BarsSpacing");
			writer.Flush();
		}

		static void LoadSettings(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter reader = new HierarchicalReadAdapter(formatter, stream);
			ourCentralLineColor = (Color)reader.Deserialize();
			ourLinesColor = (Color)reader.Deserialize();
			ourBarsSpacing = (int)reader.Deserialize();
		}

		/// <summary>
		/// Restores the same values as the static field initializers.
		/// </summary>
		static void ResetSettings()
		{
			ourCentralLineColor = Color.Black;
			ourLinesColor = Color.Gray;
			ourBarsSpacing = 1;
		}
		#endregion

		/// <summary>
		/// Perform installs the new defaults and returns an action holding the previous ones;
		/// running that returned action undoes the change. Objects that already exist keep their
		/// colors.
		/// </summary>
		[Serializable]
		public class ChangeDefaultPropertiesAction : DoAndUndoUserAction
		{
			private readonly Color myCentralLineColor, myLinesColor;
			private readonly int myBarsSpacing;

			public ChangeDefaultPropertiesAction(Color centralLineColor, Color linesColor,int barsSpacing)
			{
				myCentralLineColor = centralLineColor;
				myLinesColor = linesColor;
				myBarsSpacing = barsSpacing;
			}

			protected override DoAndUndoUserAction Perform()
			{
				Color oldCentralLineColor = ourCentralLineColor;
				Color oldLinesColor = ourLinesColor;
				int oldBarsSpacing = ourBarsSpacing;
				ourCentralLineColor = myCentralLineColor;
				ourLinesColor = myLinesColor;
				ourBarsSpacing = myBarsSpacing;
				return new ChangeDefaultPropertiesAction(oldCentralLineColor, oldLinesColor, oldBarsSpacing);
			}

			public override string GetActionName()
			{
				return "Change Default Cycle Properties";
			}
		}

		/// <summary>
		/// Perform captures the object's current colors and computed bar spacing before applying
		/// the new ones, and returns the inverse action for undo.
		/// </summary>
		[Serializable]
		public class ChangePropertiesAction : DoAndUndoUserAction
		{
			private readonly Color myCentralLineColor;
			private readonly Color myLinesColor;
			private readonly int myBarsSpacing;
			[SerializeReferenceOnly]
			private readonly CycleObject myObj;

			public ChangePropertiesAction(CycleObject obj,  Color centralLineColor, Color LinesColor, int barsSpacing)
			{
				myCentralLineColor = centralLineColor;
				myLinesColor = LinesColor;
				myBarsSpacing = barsSpacing;
				myObj = obj;
			}

			protected override DoAndUndoUserAction Perform()
			{
				Color oldCentralLineColor = myObj.Line.Color;
				Color oldLinesColor = myObj.Cycle.Color;
				int oldBarsSpacing = myObj.BarsSpacing;
				myObj.Line.Color = myCentralLineColor;
				myObj.Cycle.Color = myLinesColor;
				// The setter moves point 1, and it is a no-op while the object is not attached to
				// a layer group.
				myObj.BarsSpacing = myBarsSpacing;
				// The object must still be on a layer here, because Layer is dereferenced.
				myObj.Layer.OnDataChanged();
				return new ChangePropertiesAction(myObj, oldCentralLineColor, oldLinesColor,oldBarsSpacing);
			}

			public override string GetActionName()
			{
				return "Change Cycle Properties";
			}
		}
	}
}
