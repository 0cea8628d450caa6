/*
 * Draws a horizontal annotation line at one value across the whole width of a chart layer, and
 * shows that value as a text label on the layer's value scale. A single anchor point holds the
 * level. The line item gets its endpoints from GetData, and the scale label gets its text from
 * GetOrnamentData, so both follow the point whenever it changes. OnConnected must run before
 * anything that uses the layer, and OnDisconnected detaches everything and clears it. Static
 * defaults for color, dash style and width style every new line, and they can be saved, loaded,
 * reset or changed through undoable actions, as dialog edits to a single line also are.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Level line
	/// Implementation of LayerObject that draws horizontal line on specified level thru the entire Layer.
	/// </summary>
	[Serializable]
	public class LineLevelObject : LayerObjectWithOneControlPoint2, ControlPoints2, LineVisualObjectDataSource, DataPointInfoProvider, ObjectWithAPropertiesDialog
	{
		#region Static members

		/// <summary>
		/// Shared defaults used only by the parameterless constructor; changing them leaves
		/// existing lines as they are.
		/// </summary>
		private static Color ourColor = Color.Blue;
		private static DashStyle ourDashStyle = DashStyle.Solid;
		internal static int ourLineWidth = 1;

		#endregion Static members

		#region Private members

		/// <summary>
		/// Null until OnConnected and again after OnDisconnected; dragging, positioning, copying,
		/// info, label and dialog code all dereference it.
		/// </summary>
		private Layer myLayer;
		private AnchorPoint myControlPoint;
		/// <summary>
		/// Snapshot of the anchor taken at drag start, so each Move offsets from the start instead
		/// of adding up offsets.
		/// </summary>
		private AnchorPoint myDragControlPoint;
		private LineItem myHorizontalLine;
		private bool myIsMoving;
		/// <summary>
		/// Drawn with the line through LineText in GetData; empty unless read from version 2 data,
		/// copied or set by the dialog.
		/// </summary>
		private String myText = "";
		private TextualValueScaleOrnament myOrnament;

		#endregion Private members

		#region Constructors

		/// <summary>
		/// Constructor, initializes control point, capable representer, data
		/// </summary>
		public LineLevelObject()
		{			
			myControlPoint = new AnchorPoint(false);
			myHorizontalLine = new LineItem(this, ourColor, this);
			myHorizontalLine.DashStyle = ourDashStyle;
			myHorizontalLine.Width = ourLineWidth;
			// The label reads the level through GetOrnamentData at render time, so it never holds
			// a stale value.
			myOrnament = new TextualValueScaleOrnament(new TextualOrnamentDataProvider(GetOrnamentData));
		}

		/// <summary>
		/// Copy constructor. Makes member-wise copy of other object. If other object parameter is reference to this object does not perform any copying.
		/// </summary>
		/// <param name="other">LineLevelObject to make copy of.</param>
		public LineLevelObject(LineLevelObject other)
		{					
			if (other != this)
			{
				// The copy gets its own anchor point, so moving the copy does not move the
				// original.
				myControlPoint = new AnchorPoint(other.GetPoint(0));
				// Copies the style but not the layer, so the copy stays unconnected until
				// something connects it.
				myHorizontalLine = new LineItem(this, other.Line.Color, this);
				myHorizontalLine.Extension = other.Line.Extension;
				myHorizontalLine.Width = other.Line.Width;
				myHorizontalLine.DashStyle = other.Line.DashStyle;
				myText = other.myText;
				myOrnament = new TextualValueScaleOrnament(new TextualOrnamentDataProvider(GetOrnamentData));
			}
		}

		/// <summary>
		/// Constructs LayerObject from stream.
		/// </summary>
		/// <param name="renderingContext">Context to construct object in</param>
		/// <param name="kit">Kit to construct object in</param>
		/// <param name="reader">Xml representation of this object</param>
		public LineLevelObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader, IdToObjectMap sharedObjects)
		{			
			using (XmlReadBlock block = new XmlReadBlock(reader, "LevelLine"))
			{
				// Only versions 1 and 2 pass the check; Save always writes 2.
				int version = int.Parse(block.GetAttribute("Version"), CultureInfo.InvariantCulture);
				Param.Check(version >= 1 && version <= 2);

				// Elements are read in the exact order Save writes them: point, color, width, then
				// the version 2 extras.
				myControlPoint = new AnchorPoint(reader, false);
				myHorizontalLine = new LineItem(
					this, 
					XmlUtils.ReadColorElement(reader, "Color"), 
					this);

				myHorizontalLine.Width = XmlUtils.ReadIntElement(reader, "Width");

				// Version 1 data has no text or line style, so text stays empty and the line keeps
				// the dash style LineItem starts with.
				if (version == 2)
				{
					myText = XmlUtils.ReadAttributeOnlyElement(reader, "Text");
					myHorizontalLine.DashStyle = (DashStyle)XmlUtils.ReadIntElement(reader, "LineStyle");
				}
			}

			myOrnament = new TextualValueScaleOrnament(new TextualOrnamentDataProvider(GetOrnamentData));
		}

		/// <summary>
		/// Saves LayerObject into stream.
		/// </summary>
		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
		{
			// Order here must match the reading constructor, which reads elements in sequence.
			using (XmlWriteBlock block = new XmlWriteBlock(writer, "LevelLine"))
			{
				writer.WriteAttributeString("Version", "2");
				myControlPoint.Save(writer, sharedObjects);
				XmlUtils.WriteColorElement(writer, "Color", myHorizontalLine.Color);
				XmlUtils.WriteIntElement(writer, "Width", myHorizontalLine.Width);
				XmlUtils.WriteAttributeOnlyElement(writer, "Text", myText);
				XmlUtils.WriteIntElement(writer, "LineStyle", (int)myHorizontalLine.DashStyle);
			}
		}

		#endregion Constructors

		#region LayerObjectWithManyControlPoints overrides

		public void MovePoint(int x, int y, int pt)
		{			
		}

		/// <summary>
		/// Returns -2 for every point, whatever the coordinates.
		/// </summary>
		public int IsAnyHit(int x, int y)
		{
			return -2;
		}

		/// <summary>
		/// There is only one point, so the index is ignored and Count is always 1.
		/// </summary>
		public ControlPoint GetPoint(int Index)
		{
			return myControlPoint;
		}

		public int Count
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// Adds the copy to this object's layer, so this object must be connected; the caller gets
		/// the copy's line item rather than the copy itself.
		/// </summary>
		public WithControlPoints Copy()
		{
			LineLevelObject copy = new LineLevelObject(this);			
			myLayer.AddLayerObject(copy);
			return copy.Line;
		}

		public void SetEndDrag()
		{
			myIsMoving = false;
		}

		public void SetStartDrag(int x, int y)
		{
			myDragControlPoint = new AnchorPoint(myControlPoint);
			myIsMoving = true;
		}

		public void Move(int x, int y)
		{
			// Only a zero offset both ways is skipped: a drag that comes back to the start height
			// with some sideways offset puts the level back at its start.
			if (x != 0 || y != 0)
			{
				using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
				{	
					LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
					// The date stays at the drag-start date and only the level moves: for example,
					// a start level drawn at pixel 120 with y = -30 becomes whatever value
					// YToValue gives for pixel 90. The x offset only matters for the zero check
					// above.
					myControlPoint.SetTo(myDragControlPoint.GetDateTime(), context.YToValue((int)context.ValueToY(myDragControlPoint.GetValue()) + y));
					myLayer.LayerGroup.Invalidate();
					// The value scale is invalidated and updated at once so its label follows the
					// line during the drag.
					myLayer.ValueScale.Invalidate();
					myLayer.ValueScale.Update();
				}
			}
		}

		public void Move(DateTime dt, double Value)
		{
			myControlPoint.SetTo(dt, Value);
			myLayer.LayerGroup.Invalidate();
			myLayer.ValueScale.Invalidate();
			myLayer.ValueScale.Update();
		}

		/// <summary>
		/// The point index is ignored because there is only one point.
		/// </summary>
		public void MovePoint(DateTime dt, double Value, int pt)
		{
			myControlPoint.SetTo(dt, Value);
			myLayer.LayerGroup.Invalidate();
			myLayer.ValueScale.Invalidate();
			myLayer.ValueScale.Update();
		}

		/// <summary>
		/// Unlike Move, this sets both date and value from the pixel position and only invalidates
		/// the layer group, not the value scale.
		/// </summary>
		public void SetPosition(Point p)
		{			
			using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
			{				
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
				myControlPoint.SetTo(context.XTODateTime(p.X), context.YToValue(p.Y));
				myLayer.LayerGroup.Invalidate();
			}
		}

		public void SetStartSelection()
		{
		}

		public void SetPosition(DateTime dt, double Value)
		{
			myControlPoint.SetTo(dt, Value);
			myLayer.LayerGroup.Invalidate();
		}
		public void OnDeselected()
		{
		}

		public string GetShortName()
		{
			return "Line Level";
		}

		public string GetLongName()
		{
			return GetShortName();
		}

		public bool HasFirstTime
		{
			get { return false; }
		}

		public void OnSelected()
		{
		}

		/// <summary>
		/// Undoes OnConnected's registrations, then clears the layer, so the layer-using methods
		/// fail until the next connect.
		/// </summary>
		public void OnDisconnected()
		{
			myLayer.RemoveValueScaleOrnament(myOrnament, myHorizontalLine);
			myLayer.RemoveVisualObject(myHorizontalLine);
			myLayer = null;
		}

		public VisualObject[] GetVisualObjects()
		{
			return new VisualObject[] { myHorizontalLine };
		}

		public Layer Layer
		{
			get
			{
				return myLayer;
			}
		}

		/// <summary>
		/// A null layer is rejected before anything is registered.
		/// </summary>
		public void OnConnected(Layer layer)
		{
			Param.NotNull(layer);
			myLayer = layer;
			myLayer.AddVisualObject(myHorizontalLine);
			myLayer.AddValueScaleOrnament(myOrnament, myHorizontalLine);
		}

		public void Dispose()
		{
		}

		#endregion LayerObjectWithManyControlPoints overrides

		#region DOM

		public void GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("Line Level", myHorizontalLine);
		}

		#endregion DOM

		#region LineVisualObject implementation.

		/// <summary>
		/// The line always runs from x = 0 to the client width, so the anchor's date plays no part
		/// in drawing. For example, a level drawn at pixel 85 in a 600-pixel-wide area gives (0,85)
		/// to (600,85).
		/// </summary>
		public LineVisualObjectData GetData(LineItem vobj, LayerRenderingContext context)
		{			
			LineVisualObjectData result = default(LineVisualObjectData);
			float x1 = 0;
			float y1 = context.ValueToY(myControlPoint.GetValue());			
						
			float x2 = context.ClientSize.Width;			
			float y2 = y1; // Level line is horisontal, y1 == y2.
			result.SetData(x1, y1, x2, y2, false, false);			
			result.LineText = myText;
			return result;
		}

		public bool IsMoving
		{
			get
			{
				return myIsMoving;
			}
		}

		#endregion LineVisualObject implementation.

		#region DataPointInfoProvider implementation.

		/// <summary>
		/// The time argument is ignored: a level line has the same value at every time, so the
		/// result is always one entry with the level formatted by the value scale.
		/// </summary>
		public DataPointInfo[] GetInfoFor(DateTime t)
		{
			FormatDefinition fd = myLayer.ValueScale.GetFormatDef();
			double Value = myControlPoint.GetValue();
			string ValueStr = fd.Format(Value);
			DataPointInfo[] result = new DataPointInfo[] {
							new DataPointInfo (GetShortName (), ValueStr, myHorizontalLine.Color)
					};
			return result;
		}

		#endregion DataPointInfoProvider implementation.


		#region Ornaments

		/// <summary>
		/// The label carries the formatted level and the raw value, with white and the line's color
		/// as its colors.
		/// </summary>
		public TextualOrnamentData GetOrnamentData(ValueScale scale, Graphics g, RenderingContext context, ValueScaleRenderingContext context2)
		{
			FormatDefinition fd = myLayer.ValueScale.GetFormatDef();
			double value = myControlPoint.GetValue();
			string valueStr = fd.Format(value);
			return new TextualOrnamentData(valueStr, value, Color.White, myHorizontalLine.Color);
		}

		#endregion Ornaments

		#region Public properties

		public LineItem Line
		{
			get { return myHorizontalLine; }
		}

		#endregion Public properties

		/// <summary>
		/// Shows dialog for editing particular properties of this layer object.
		/// </summary>
		/// <param name="parent">Parent window for the dialog.</param>
		/// <param name="argument"></param>
		public ObjectWithAPropertiesDialogResult ShowPropertiesDialog(IWin32Window parent, ObjectWithAPropertiesDialogArgument argument)
		{
			// The dialog starts from the current level, style and text, and uses the value scale's
			// format.
			using (LevelLineDlg dlg = new LevelLineDlg(myControlPoint.GetValue(), myLayer.ValueScale.FormatDef, myHorizontalLine.Color, myText, myHorizontalLine.DashStyle, myHorizontalLine.Width))
			{
				if (DialogResult.OK == dlg.ShowDialog(parent))
				{
					UserAction objAction = null;
					UserAction defAction = null;

					// An undo entry is made only if some field actually changed; the level is
					// compared as an exact double.
					if (myControlPoint.GetValue() != dlg.Level
						|| myHorizontalLine.Color != dlg.Color
						|| myText != dlg.LineText
						|| myHorizontalLine.DashStyle != dlg.LineStyle
						|| myHorizontalLine.Width != dlg.LineWidth)
					{
						objAction = new ChangePropertiesAction(this, dlg.Level, dlg.Color, dlg.LineText, dlg.LineStyle, dlg.LineWidth);
					}

					// Defaults change only when the dialog reports it and color, style or width
					// differ; level and text are never defaults.
					if (dlg.IsDefaultChanged())
					{
						if (ourColor != dlg.Color
							|| ourDashStyle != dlg.LineStyle
							|| ourLineWidth != dlg.LineWidth)
						{
							defAction = new ChangeDefaultPropertiesAction(dlg.Color, dlg.LineStyle, dlg.LineWidth);
						}
					}
		
					// When both actions exist they are wrapped in one composite, so a single undo
					// reverts both; begin and end use the same test so they always pair.
					if (objAction != null && defAction != null)
					{
						UndoBuffer.Get.BeginCompositeAction(objAction.GetActionName() + " and defaults");
					}
	
					if (objAction != null)
					{
						UndoBuffer.Get.Execute(objAction);
					}

					if (defAction != null)
					{
						UndoBuffer.Get.Execute(defAction);
					}

					if (objAction != null && defAction != null)
					{
						UndoBuffer.Get.EndCompositeAction();
					}
				}
			}

			// Every path returns null, including OK and Cancel.
			return null;	
		}

		/// <summary>
		/// Writes a version, then color, dash style and width; LoadSettings reads them back in that
		/// order.
		/// </summary>
		private static void SaveSettings(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter wa = new HierarchicalWriteAdapter(formatter, stream);

			wa.Serialize(2, "Version");
			wa.Serialize(ourColor, "Color");
			wa.Serialize(ourDashStyle, "DashStyle");
			wa.Serialize(ourLineWidth, "LineWidth");
			wa.Flush();
		}

		private static void LoadSettings(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter ra = new HierarchicalReadAdapter(formatter, stream);

			int version = (int)ra.DeserializeIfNodeName("Version", 1);
			ourColor = (Color)ra.Deserialize();
			ourDashStyle = (DashStyle)ra.Deserialize();

			// Version 1 settings store no width, so the width falls back to 1.
			if (version >= 2)
			{
				ourLineWidth = (int)ra.DeserializeIfNodeName("LineWidth", 1);
			}
			else
			{
				ourLineWidth = 1;
			}
		}

		/// <summary>
		/// Restores the same values as the field initializers.
		/// </summary>
		private static void ResetSettings()
		{
			ourColor = Color.Blue;
			ourDashStyle = DashStyle.Solid;
			ourLineWidth = 1;
		}

		/// <summary>
		/// Changes the shared defaults. Perform swaps in the stored values and returns an action
		/// holding the values it replaced, so performing that one restores them.
		/// </summary>
		[Serializable]
		public class ChangeDefaultPropertiesAction : DoAndUndoUserAction
		{
			private readonly Color myColor;
			private readonly DashStyle myStyle;
			private readonly int myWidth;
		
			public ChangeDefaultPropertiesAction (Color color, DashStyle style, int width)
			{
				myColor = color;
				myStyle = style;
				myWidth = width;
			}

			/// <summary>
			/// Old values are captured before assignment so the returned action holds what was
			/// replaced.
			/// </summary>
			protected override DoAndUndoUserAction Perform ()
			{
				Color clr = ourColor;
				DashStyle ds = ourDashStyle;
				int lw = ourLineWidth;

				ourColor = myColor;
				ourDashStyle = myStyle;
				ourLineWidth = myWidth;

				return new ChangeDefaultPropertiesAction (clr, ds, lw);
			}

			public override string GetActionName ()
			{
				return "Change Default Level Line Properties";
			}
		}


		/// <summary>
		/// Applies dialog edits to one line, using the same swap pattern: Perform returns an action
		/// holding the previous level, color, text, style and width.
		/// </summary>
		[Serializable]
		public class ChangePropertiesAction : DoAndUndoUserAction
		{
			private readonly Color myColor;
			private readonly String myText;
			private readonly DashStyle myStyle;
			private readonly int myWidth;
			private readonly double myLevel;

			[SerializeReferenceOnly]
			private readonly LineLevelObject myObj;

			public ChangePropertiesAction(LineLevelObject obj, double level, Color color, String text, DashStyle style, int width)
			{
				myLevel = level;
				myColor = color;
				myText = text;
				myStyle = style;
				myWidth = width;
				myObj = obj;
			}

			protected override DoAndUndoUserAction Perform()
			{
				double level = myObj.myControlPoint.GetValue();
				Color color = myObj.myHorizontalLine.Color;
				String text = myObj.myText;
				DashStyle style = myObj.myHorizontalLine.DashStyle;
				int width = myObj.myHorizontalLine.Width;

				// Keeps the anchor's date and replaces only its level.
				myObj.myControlPoint.SetTo(myObj.myControlPoint.GetDateTime(), myLevel);
				myObj.myHorizontalLine.Color = myColor;
				myObj.myText = myText;
				myObj.myHorizontalLine.DashStyle = myStyle;
				myObj.myHorizontalLine.Width = myWidth;
				// Requires the object to be connected; this tells the layer to refresh after the
				// change.
				myObj.Layer.OnDataChanged();

				return new ChangePropertiesAction(myObj, level, color, text, style, width);
			}

			public override string GetActionName()
			{
				return "Change Level Line Properties";
			}
		}
	}
}
