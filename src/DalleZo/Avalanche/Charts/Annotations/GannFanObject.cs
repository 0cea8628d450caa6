using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Annotation Object which will draw nine straight lines fanning out from the first control point.
	/// One line passes through the second control point and the others are drawn at Gann angles
	/// relative to it.  The angles can be changed by the user.
	/// 
	/// Upon instantiation of a Gann Fan, the Color and Line Width properties will be set to the
	/// default values obtained from Settings.
	/// </summary>
	[Serializable]
	public class GannFanObject 	: LayerObjectWithTwoControlPoints3, ControlPoints2, GannFannCommon, DataPointInfoProvider
	{
		private Layer						myLayer;
		private AnchorPoint[]				myControlPoints = new AnchorPoint[2];
		private AnchorPoint[]				myDragControlPoints = new AnchorPoint[2];
		private LineItem[]					myFanLines = new LineItem[9];
		private bool						myStillDrawing;
		private float[]						myGannAngles;
		private bool[]						myVisibleFanLines;
		private bool						myMoving;
		/// <summary>
		/// The nine defaults are in line order from 82.5 down to 7.5 degrees. Index 4, at 45
		/// degrees, is the line through the second control point.
		/// </summary>
		internal static float[]				ourGannAngles	= new float[] {82.5f, 75.0f, 71.25f, 63.75f, 45.0f, 26.25f, 18.75f, 15.0f, 7.5f};
		internal static bool[]				ourVisibleFanLines = new bool[] {true, true, true, true, true, true, true, true, true};
		/// <summary>
		/// Index 4 is green to set apart the 45-degree line through the second control point.
		/// </summary>
		internal static Color[]				ourLineColors = new Color[] {Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Green,
			Color.Blue, Color.Blue, Color.Blue, Color.Blue};
		internal static int[]				ourLineWidths = new int[] {1, 1, 1, 1, 1, 1, 1, 1, 1};

		#region Contructors
		/// <summary>
		/// Initializes a new instance of the <see cref="GannFanObject"/> class.
		/// </summary>
		public GannFanObject()
		{
			myLayer = null;
			// CreateLines must run before ApplyDefault, because ApplyDefault writes color and width
			// onto the lines it creates.
			CreateLines();
			//Get default colors
			ApplyDefault();
		}// ---	end of Constructor	---

		/// <summary>
		/// Initializes a new instance of the <see cref="GannFanObject"/> class.
		/// </summary>
		/// <param name="other">The other GannFanObject object.</param>
		public GannFanObject(GannFanObject other)
		{
			if(this != other)
			{	
				myLayer = null;
				CreateLines();
				//copy points
				ControlPoints p = other;
				// Only the date and value of each point are copied into the new anchors, so the
				// copy does not share point objects with the source.
				myControlPoints[0].SetTo(p.GetPoint(0).GetDateTime(), p.GetPoint(0).GetValue());
				myControlPoints[1].SetTo(p.GetPoint(1).GetDateTime(), p.GetPoint(1).GetValue());
				for (int i = 0; i < myFanLines.Length; i++)
				{
					//Copy all the parameters from other GannFanObject instance
					LineItem	existingLine		= other.GetFanLine(i);
					myFanLines[i].Color				= existingLine.Color;
					myFanLines[i].Extension			= existingLine.Extension;
					myFanLines[i].Selected			= existingLine.Selected;
					myFanLines[i].Width				= existingLine.Width;
					myFanLines[i].OffsetAngle		= existingLine.OffsetAngle;
				}
				// Angles and visibility are copied, so the copy has its own arrays and a change to
				// one fan leaves the other as it is.
				myGannAngles = (float[])other.Angles.Clone();
				myVisibleFanLines = (bool[])other.VisibleLines.Clone();
				using(Graphics g = other.Layer.LayerGroup.Host.CreateGraphics())
				{
					LayerRenderingContext context = other.Layer.GetLayerRenderingContext(g, other.Layer.LayerGroup.Host.RenderingContext);
				}
			}
		}// ---	end of Constructor	---

		/// <summary>
		/// Builds both anchors and all nine lines. Index 4 is the uncalculated line straight
		/// through point 2. The others take their slope from an angle.
		/// </summary>
		private void CreateLines()
		{
			for (int i = 0; i < myControlPoints.Length; ++i)
			{
				myControlPoints[i] = new AnchorPoint(true);
			}
			for (int i = 0; i < myFanLines.Length; ++i)
			{
				// The line index plus one is the data source's point index. GetData uses that
				// value minus one to look up the angle.
				Color	lineColor = (i == 4) ? Color.Green : Color.Blue;
				myFanLines[i] = new LineItem(this, lineColor , new myVisualObjectDataSource(0, i + 1, ((i == 4) ? false : true)));
				myFanLines[i].ExtendForever(LineExtension.ThroughPoint2);
			}
		}// ---	end of CreateLines	---

		/// <summary>
		/// Creates a GannFanObject From the XmlReader.
		/// </summary>
		/// <param name="renderingContext">The Rendering Context.</param>
		/// <param name="kit">The Kit.</param>
		/// <param name="timeSeriesProperties">The Time Series Properties .</param>
		/// <param name="reader">The Reader.</param>
		/// <param name="sharedObjects">The Shared Objects.</param>
		/// <exception cref="InvalidOperationException">Something is wrong with the reader or file.</exception>
		public GannFanObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader, IdToObjectMap sharedObjects)
		{
			using(XmlReadBlock block = new XmlReadBlock(reader, "GannFan"))
			{
				Param.Check(block.GetAttribute("Version") == "1");

				// Both arrays are still null here, because this constructor does not call
				// ApplyDefault. They are sized to the nine lines before reading.
				if (myVisibleFanLines == null)
				{
					myVisibleFanLines = new bool[myFanLines.Length];
				}

				if (myGannAngles == null)
				{
					myGannAngles = new float[myFanLines.Length];
				}

				//controlpoints
				myControlPoints[0] = new AnchorPoint(reader, true);
				myControlPoints[1] = new AnchorPoint(reader, true);

				//fan lines and their properties
				using(XmlReadBlock lblock = new XmlReadBlock(reader, "Lines"))
				{
					for (int i = 0; i < myFanLines.Length; i++)
					{
						using(XmlReadBlock cblock = new XmlReadBlock(reader, "Line"))
						{
							myGannAngles[i]			= XmlUtils.ReadFloatElement(reader, "Angle");
							// Line 4 is rebuilt as uncalculated here too, matching CreateLines, so
							// a loaded fan keeps the same geometry rules.
							myFanLines[i]			= new LineItem(this, XmlUtils.ReadColorElement(reader, "Color"), new myVisualObjectDataSource(0, i + 1, ((i == 4) ? false : true)));
							myFanLines[i].Width		= XmlUtils.ReadIntElement(reader, "Width");
							myVisibleFanLines[i]	= XmlUtils.ReadBoolElement(reader, "Visible");
							myFanLines[i].OffsetAngle	= XmlUtils.ReadDoubleElement(reader, "OffsetAngle");
							// Extension is set directly instead of through ExtendForever as in
							// CreateLines.
							myFanLines[i].Extension = LineExtension.ThroughPoint2;
						}
					}
				}
			}
		}// ---	end of Constructor	---

		#endregion
		#region Save

		/// <summary>
		/// Saves the GannFan to Xml.
		/// </summary>
		/// <param name="writer">The Writer.</param>
		/// <param name="sharedObjects">The Shared Objects.</param>
		/// <param name="pathManager">The Path Manager.</param>
		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
		{
			using (XmlWriteBlock block = new XmlWriteBlock(writer, "GannFan"))
			{
				writer.WriteAttributeString("Version", "1");

				//control points
				myControlPoints[0].Save(writer, sharedObjects);
				myControlPoints[1].Save(writer, sharedObjects);

				//fan lines
				using(XmlWriteBlock lblock = new XmlWriteBlock(writer, "Lines"))
				{
					for (int i = 0; i < myFanLines.Length; i++)
					{
						using(XmlWriteBlock cblock = new XmlWriteBlock(writer, "Line"))
						{
							// Writes one Line element per fan line, in index order. The reader
							// assigns them to the same indices, so the order carries meaning.
							XmlUtils.WriteFloatElement(writer, "Angle", myGannAngles[i]);
							XmlUtils.WriteColorElement(writer, "Color", myFanLines[i].Color);
							XmlUtils.WriteIntElement(writer, "Width", myFanLines[i].Width);
							XmlUtils.WriteBoolElement(writer, "Visible", myVisibleFanLines[i]);
							XmlUtils.WriteDoubleElement(writer, "OffsetAngle", myFanLines[i].OffsetAngle);
						}
					}
				}
			}
		}// ---	end of Save	---
		#endregion
		#region VisualObject related

		/// <summary>
		/// Gets the visual objects.
		/// </summary>
		/// <returns></returns>
		public VisualObject[] GetVisualObjects()
		{
			// The array is sized in a first pass so the result holds only visible lines, with no
			// null slots.
			int visLines = 0; //how many lines are visible
			for (int i = 0; i < myFanLines.Length; i++)
			{
				if (myVisibleFanLines[i])
				{
					visLines++;
				}
			}
			VisualObject[] objects = new VisualObject[visLines];
			visLines = 0;
			for (int i = 0; i < myFanLines.Length; i++)
			{
				if (myVisibleFanLines[i])
				{
					objects[visLines++] = myFanLines[i];
				}
			}
			return objects;
		}// ---	end of GetVisualObjects	---

		#endregion
		#region GetShortName

		/// <summary>
		/// Gets the Short Name of the Object.
		/// </summary>
		/// <returns></returns>
		public string GetShortName()
		{
			return "Gann Fan";
		}// ---	end of GetShortName	---

		/// <summary>
		/// Gets the Long Name of the Object.
		/// </summary>
		/// <returns></returns>
		public string GetLongName()
		{
			return GetShortName();
		}// ---	end of GetLongName	---

		/// <summary>
		/// Gets a Value Indicating whether this instance has First Time.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has first time; otherwise, <c>false</c>.
		/// </value>
		public bool HasFirstTime
		{
			get
			{
				return false;
			}
		}// ---	end of HasFirstTime	---
		#endregion
		/// <summary>
		/// Disposes the Object.
		/// </summary>
		public void Dispose()
		{
		}// ---	end of Dispose	---

		#region myLayer
		/// <summary>
		/// Gets the layer.
		/// </summary>
		/// <value></value>
		public Layer  Layer
		{
			get
			{
				return myLayer;
			}
		}// ---	end of Layer	---
		#endregion

		#region OnConnected
		/// <summary>
		/// Called when Connected the Line.
		/// </summary>
		/// <param name="layer">The layer.</param>
		public void OnConnected(Layer layer)
		{
			Param.NotNull(layer);
			myLayer = layer;
			for (int i = 0; i < myFanLines.Length; i++)
			{
				if (myVisibleFanLines[i])
				{
					// Only visible lines are added to the layer. OnDisconnected and
					// SetFanLineVisible rely on this when deciding what to remove.
					myLayer.AddVisualObject(myFanLines[i]);
				}
			}
		}// ---	end of OnConnected	---
		#endregion

		#region OnDisconnected
		/// <summary>
		/// Called when Disconnected the Line.
		/// </summary>
		public void OnDisconnected()
		{
			for (int i = 0; i < myFanLines.Length; i++)
			{
				if (myVisibleFanLines[i])
				{
					// Removes only the lines whose visible flag is set now. It therefore depends
					// on visibility having been changed only through SetFanLineVisible while
					// connected.
					myLayer.RemoveVisualObject(myFanLines[i]);
				}
			}
			myLayer = null;
		}// ---	end of OnDisconnected	---
		#endregion

		#region OnSelected
		/// <summary>
		/// Called when the Gann Fan is selected.  Set the Boolean that
		/// states whether the Gann Fann is selected on each of the lines as
		/// true.
		/// </summary>
		public void OnSelected()
		{
			for(int i = 0; i < myFanLines.Length; i++)
			{
				myFanLines[i].ForceSelected = true;
			}
		}// ---	end of OnSelected	---
		#endregion

		#region OnDeSelected
		/// <summary>
		/// Called when the Gann Fan is not selected.  Set the Boolean that
		/// states whether the Gann Fann is selected on each of the lines as
		/// false.
		/// </summary>
		public void OnDeselected()
		{
			for(int i = 0; i < myFanLines.Length; i++)
			{
				myFanLines[i].ForceSelected = false;
			}
		}// ---	end of OnDeselected	---
		#endregion

		#region Count
		/// <summary>
		/// Number of Control Points.
		/// </summary>
		/// <value></value>
		public int  Count
		{
			get
			{
				// Returns 10 even though the fan has only two control points. GetPoint throws for
				// any index above 1.
				return 10;
			}
		}// ---	end of Count	---
		#endregion

		#region GetPoint
		/// <summary>
		/// Gets the Control Point at the given index.
		/// </summary>
		/// <param name="Index">The index.</param>
		/// <returns></returns>
		public ControlPoint GetPoint(int Index)
		{	
			return myControlPoints[Index];
		}// ---	end of GetPoint	---
		#endregion

		#region SetStartDrag
		/// <summary>
		/// Sets the Start Drag Point.
		/// </summary>
		/// <param name="x">X position of the Point.</param>
		/// <param name="y">Y position of the Point.</param>
		public void SetStartDrag(int x, int y)
		{
			// Copies of the anchors at drag start are kept, so each move is applied from the
			// starting position and not added up step by step.
			myDragControlPoints[0]	= new AnchorPoint(myControlPoints[0]);
			myDragControlPoints[1]	= new AnchorPoint(myControlPoints[1]);
			myMoving = true;
		}// ---	end of SetStartDrag	---
		#endregion

		/// <summary>
		/// Sets the End Drag Point.
		/// </summary>
		public void SetEndDrag()
		{
			myMoving = false;
		}// ---	end of SetEndDrag	---

		#region MovePoint

		/// <summary>
		/// Moves the Point.
		/// </summary>
		/// <param name="x">X position of the Point.</param>
		/// <param name="y">Y Position of the Point.</param>
		/// <param name="pt">Point to be moved</param>
		public void MovePoint(int x, int y, int pt)
		{
			// A zero offset is skipped, which avoids a needless round trip through pixels that
			// could shift the value by rounding.
			if (x != 0 || y != 0)
			{
				using(Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
				{
					LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
					// The new position is the drag-start pixel plus the offset, converted back to
					// date and value. The int cast on Y truncates the value.
					myControlPoints[pt].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[pt].GetDateTime()) + x),
						context.YToValue((int)context.ValueToY(myDragControlPoints[pt].GetValue()) + y));
					myLayer.LayerGroup.Invalidate();
				}
			}
		}// ---	end of MovePoint	---

		#endregion

		#region Move

		/// <summary>
		/// Moves the Line.
		/// </summary>
		/// <param name="x">X component of the move.</param>
		/// <param name="y">Y component of the move.</param>
		public void Move(int x, int y)
		{
			if (x != 0 || y != 0)
			{
				using(Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
				{
					LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
					// Both anchors shift by the same pixel offset, which moves the whole fan
					// without changing its shape.
					for (int i = 0; i < myControlPoints.Length; i++)
					{
						myControlPoints[i].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[i].GetDateTime()) + x),
							context.YToValue((int)context.ValueToY(myDragControlPoints[i].GetValue()) + y));
					}
					myLayer.LayerGroup.Invalidate();
				}
			}
		}// ---	end of Move	---

		#endregion

		#region IsAnyHit

		/// <summary>
		/// Determines whether is Any Hit. Uses a small square around each Control Point
		/// to determine if it was hit.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <returns></returns>
		public int IsAnyHit(int x, int y)
		{
			int index = -1;
			using(Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
				for (int i = 0; i < (myControlPoints.Length); ++i)
				{
					if (myControlPoints[i].GetVisible())
					{
						int xp = context.DateTimeToX(myControlPoints[i].GetDateTime());
						int yp = (int)context.ValueToY(myControlPoints[i].GetValue());
						// A control point counts as hit within a 9 by 9 pixel square centered on
						// it, 4 pixels each side. The first hit wins.
						if (x >= xp - 4 && x <= xp + 4 && y >= yp - 4 && y <= yp + 4)
						{
							index = i;
							break;
						}							
					}
				}
			}
			// Returns -1 when no visible control point is hit.
			return index;
		}
		#endregion

		#region Copy

		/// <summary>
		/// Makes a Copy of the Object.
		/// </summary>
		/// <returns></returns>
		public WithControlPoints Copy()
		{
			// The new fan is never positioned, so it starts with the source's exact date and
			// value.
			GannFanObject newObject = new GannFanObject(this);
			myLayer.AddLayerObject(newObject);
			return newObject.GetSelectedObject();
		}// ---	end of Copy	---
		#endregion

		#region myMoving
		/// <summary>
		/// Gets a value indicating whether this instance is moving.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is moving; otherwise, <c>false</c>.
		/// </value>
		public bool  IsMoving
		{
			get
			{
				return myMoving;
			}
		}// ---	end of myMoving	---
		#endregion

		#region Move

		/// <summary>
		/// Move to the new location determined by DateTime and Value.
		/// </summary>
		/// <param name="dt">DateTime to move to.</param>
		/// <param name="Value">Value to move to</param>
		public void Move(System.DateTime dt, double Value)
		{
			//no implementation
		}// ---	end of Move	---

		#endregion

		#region MovePoints

		/// <summary>
		/// Moves the Point.
		/// </summary>
		/// <param name="dt">DateTime to move to.</param>
		/// <param name="Value">Value to move to.</param>
		/// <param name="pt">Point to be moved</param>
		public void MovePoint(System.DateTime dt, double Value, int pt)
		{
			// Negative indices are rejected. An index of 2 or more still throws from the array
			// access.
			Param.Check(pt > -1);
			myControlPoints[pt].SetTo(dt, Value);
			myLayer.LayerGroup.Invalidate();
		}// ---	end of MovePoint	---

		#endregion
		#region ShowPropertiesDialog

		/// <summary>
		/// Show Properties dialog for a Gann Fan
		/// </summary>
		/// <param name="parent">The Parent.</param>
		/// <param name="argument">The Argument.</param>
		/// <returns></returns>
		public ObjectWithAPropertiesDialogResult  ShowPropertiesDialog(IWin32Window parent, ObjectWithAPropertiesDialogArgument argument)
		{
			using(GannFanPropDlg dlg = new GannFanPropDlg(this))
			{
				dlg.ShowDialog(parent);
			}
			return null;
		}// ---	end of ShowPropertiesDialog	---
		#endregion

		#region SetStartPosition

		/// <summary>
		/// Sets the start position.
		/// </summary>
		/// <param name="startposition">The startposition.</param>
		public void SetStartPosition(Point startposition)
		{
			// Needs a connected layer. With myLayer null this line throws.
			using(Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
				myControlPoints[0].SetTo(context.XTODateTime(startposition.X), context.YToValue(startposition.Y));
			}
		}// ---	end of SetStartPosition	---

		#endregion

		#region SetEndPosition

		/// <summary>
		/// Sets the end position.
		/// </summary>
		/// <param name="endposition">The endposition.</param>
		public void SetEndPosition(Point endposition)
		{
			using(Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
				myControlPoints[1].SetTo(context.XTODateTime(endposition.X), context.YToValue(endposition.Y));
			}
		}// ---	end of SetEndPosition	---

		/// <summary>
		/// Sets the end position.
		/// </summary>
		/// <param name="dt">DateTime to move to.</param>
		/// <param name="Value">Value to move to.</param>
		public void SetEndPosition(System.DateTime dt,	double Value)
		{
			using(Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
				myControlPoints[1].SetTo(dt, Value);
			}
		}// ---	end of SetEndPosition	---

		#endregion

		#region StillDrawing

		/// <summary>
		/// Gets or sets a value indicating whether [still drawing].
		/// </summary>
		/// <value><c>true</c> if [still drawing]; otherwise, <c>false</c>.</value>
		public bool  StillDrawing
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
		#endregion

		#region SetStartSelection

		/// <summary>
		/// Sets the start selection.
		/// </summary>
		public void  SetStartSelection()
		{
			// Selects line 1, the 75-degree line by default, whatever its visibility.
			myLayer.SelectionManager.SelectedObject = myFanLines[1];
		}// ---	end of SetStartSelection	---

		#endregion

		#region GetFanLine

		/// <summary>
		/// Gets the fan line.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns></returns>
		public LineItem  GetFanLine(int index)
		{
			return myFanLines[index];
		}// ---	end of GetFanLine	---

		#endregion
		#region Angles

		/// <summary>
		/// Gets the angles.
		/// </summary>
		/// <value></value>
		public float[]  Angles
		{
			get
			{
				return myGannAngles;
			}
		}// ---	end of Angles	---
		#endregion

		#region SetAngle

		/// <summary>
		/// Sets the angle.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="Val">The Val.</param>
		public void  SetAngle(int index, float Val)
		{
			myGannAngles[index] = Val;
		}// ---	end of SetAngle	---

		#endregion

		#region GetSelectedObject

		/// <summary>
		/// Gets the selected object.
		/// </summary>
		/// <returns></returns>
		public WithControlPoints  GetSelectedObject()
		{
			// Falls back to the 45-degree line through point 2 when no line is selected.
			WithControlPoints rval = myFanLines[4];

			foreach (LineItem li in myFanLines)
				if (li.Selected)
				{
					rval = li;
					break;
				}

			return rval;
		}// ---	end of GetSelectedObject	---

		#endregion
		#region VisibleLines

		/// <summary>
		/// Gets the visible lines.
		/// </summary>
		/// <value></value>
		public bool[]  VisibleLines
		{
			get
			{
				return myVisibleFanLines;
			}
		}// ---	end of VisibleLines	---

		#endregion

		#region SetFanLineVisible

		/// <summary>
		/// Sets the fan line visible.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="visible">if set to <c>true</c> [visible].</param>
		public void  SetFanLineVisible(int index, bool visible)
		{
			// Acts only on a real change, so the layer never receives the same visual object twice
			// and never removes one that is absent.
			if (myVisibleFanLines[index] != visible)
			{
				myVisibleFanLines[index] = visible;
				if (visible)
				{
					myLayer.AddVisualObject(myFanLines[index]);
				}
				else
				{
					//prevent to make a selected line invisible
					if (myLayer.SelectionManager.SelectedObject == myFanLines[index])
					{
						// Selection moves to a visible line other than this one. The last one
						// found wins. If none is visible, the hidden line stays selected.
						for (int i = 0; i < myVisibleFanLines.Length; ++i)
						{
							if (i != index && myVisibleFanLines[i])
							{
								myLayer.SelectionManager.SelectedObject = myFanLines[i];
							}
						}
					}
					myLayer.RemoveVisualObject(myFanLines[index]);
				}
			}
		}// ---	end of SetFanLineVisible	---
		#endregion

		/// <summary>
		///	Adds sub-objects into the collection. 
		/// </summary>
		/// <param name="collection">Collection to add sub-objects into.</param>
		public void GetDomSubObjects(DomObjectCollection collection)
		{
			for (int i = 0; i < myFanLines.Length; ++i)
			{
				if (myVisibleFanLines[i])
				{
					collection.Add("Gann fan line" + i, myFanLines[i]);
				}
			}
		}// ---	end of GetDomSubObjects	---
#region GetInfoFor

		/// <summary>
		/// Gets the info for time <c>t</c>.
		/// </summary>
		/// <param name="t">The t.</param>
		/// <returns></returns>
		public DataPointInfo[] GetInfoFor(DateTime t)
		{
			ArrayList		infos	= new ArrayList();
			// Colors start at line 0's color, but GetValueInside overwrites them on every visible
			// line.
			Color			valueColor = myFanLines[0].Color;
			string			formattedValue;
			FormatDefinition	definition	= myLayer.ValueScale.GetFormatDef();
			for (int counter=0; counter<myFanLines.Length; counter++)
			{
				if(myVisibleFanLines[counter])
				{
					LineItem	line	= myFanLines[counter];
					double		val		= line.GetValueInside(t, out valueColor, out formattedValue);
					// A formatted value from the line takes priority. Otherwise the value is
					// formatted by the scale, or shown as "n/a" when undefined.
					string		valueAsString	= formattedValue == null ? Value.IsDefined(val) ? definition.Format(val) : "n/a" : formattedValue;
					infos.Add(new DataPointInfo(GetShortName(), valueAsString, valueColor));
				}
			}
			return (DataPointInfo[])infos.ToArray(typeof(DataPointInfo));
		}// ---	end of GetInfoFor	---
		#endregion

		#region ApplyDefault

		/// <summary>
		/// Applys the defaults.
		/// </summary>
		public virtual void  ApplyDefault()
		{
			// The static default arrays are copied, so each fan given defaults has its own arrays
			// and SetAngle or a visibility change alters only that fan.
			myVisibleFanLines = (bool[])ourVisibleFanLines.Clone();
			myGannAngles = (float[])ourGannAngles.Clone();
			for (int counter = 0; counter < myFanLines.Length; ++counter)
			{
				myFanLines[counter].Color = ourLineColors[counter];
				myFanLines[counter].Width = ourLineWidths[counter];
			}
		}// ---	end of ApplyDefault	---
		#endregion

		#region Save And Load

		/// <summary>
		/// Save the properties for GannFan to a Formatter.
		/// </summary>
		/// <param name="formatter">Formatter that does the Save.</param>
		/// <param name="stream">Stream that Formatter uses to save.</param>
		private static void SaveSettings(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
		{
			// The order written here must match LoadSettings: angles, visibility, colors, widths.
			HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);
			adapter.Serialize(ourGannAngles, "GannAngles");
			adapter.Serialize(ourVisibleFanLines, "VisibleFanLines");
			adapter.Serialize(ourLineColors, "LineColor");
			adapter.Serialize(ourLineWidths, "LineWidths");
			adapter.Flush();
		}// ---	end of SaveSettings	---

		/// <summary>
		/// Loads the GannFan properties.
		/// </summary>
		/// <param name="formatter">Formatter that does the Load.</param>
		/// <param name="stream">Stream that Formatter uses to save.</param>
		private static void LoadSettings(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
		{
			HierarchicalReadAdapter adapter	= new HierarchicalReadAdapter(formatter, stream);
			// Loaded arrays are not length-checked. Anything shorter than nine entries makes
			// ApplyDefault and GetData index out of range.
			ourGannAngles						= (float[])adapter.Deserialize();
			ourVisibleFanLines					= (bool[])adapter.Deserialize();
			ourLineColors						= (Color[])adapter.Deserialize();
			ourLineWidths						= (int[])adapter.Deserialize();
		}// ---	end of LoadSettings	---

		/// <summary>
		/// Resets the GannFan properties.
		/// </summary>
		private static void ResetSettings()
		{
			// Fresh arrays are created here. Fans already given defaults keep their own copies.
			ourGannAngles = new float[] {82.5f, 75.0f, 71.25f, 63.75f, 45.0f, 26.25f, 18.75f, 15.0f, 7.5f};
			ourVisibleFanLines = new bool[] {true, true, true, true, true, true, true, true, true};
			ourLineColors = new Color[] {Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Green,
											Color.Blue, Color.Blue, Color.Blue, Color.Blue};
			ourLineWidths = new int[] {1, 1, 1, 1, 1, 1, 1, 1, 1};
		}// ---	end of ResetSettings	---
		#endregion
		#region SetStartPosition

		/// <summary>
		/// Sets the Start Position.
		/// </summary>
		/// <param name="dt">The DateTime.</param>
		/// <param name="Value">The Value.</param>
		public void  SetStartPosition(DateTime dt, double Value)
		{
			myControlPoints[0].SetTo(dt, Value);
		}// ---	end of SetStartPosition	---

		#endregion

		#region myVisualObjectDataSource

		/// <summary>
		/// Serializable because each line holds this as its data source, and the lines are
		/// serialized with the fan.
		/// </summary>
		[Serializable]
		private class myVisualObjectDataSource : LineVisualObjectDataSource
		{
			private int					myPoint1;
			private int					myPoint2;
			private int					myExtendable;
			private bool				myCalculated;

			public myVisualObjectDataSource(int pt1, int pt2)
			{
				myPoint1 = pt1;
				myPoint2 = pt2;
			}// ---	end of Constructor	---

			public myVisualObjectDataSource(int pt1, int pt2, int extendable)
			{
				myPoint1 = pt1;
				myPoint2 = pt2;
				myExtendable = extendable;
			}// ---	end of Constructor	---

			public myVisualObjectDataSource(int pt1, int pt2, bool calculated)
			{
				myPoint1 = pt1;
				myPoint2 = pt2;
				myCalculated = calculated;
			}// ---	end of Constructor	---

			public LineVisualObjectData GetData(LineItem vobj, LayerRenderingContext context)
			{
				LineVisualObjectData newData = new LineVisualObjectData();

				ControlPoints controlPoints = (ControlPoints)vobj.Owner;
				ControlPoint pt1 = controlPoints.GetPoint(0);
				ControlPoint pt2 = controlPoints.GetPoint(1);

				float x1 = context.DateTimeToXMid(pt1.GetDateTime());
				float x2 = context.DateTimeToXMid(pt2.GetDateTime());

				float y1 = context.ValueToY(pt1.GetValue());
				float y2 = context.ValueToY(pt2.GetValue());

				float y3 = y2;

				// A calculated line keeps x at point 2 and moves y so the slope fits its angle. At
				// 45 degrees tan is 1, so y3 = y2. At 63.75 degrees tan is about 2.03, so the y
				// change is roughly doubled.
				if (myCalculated)
				{
					// The owner must be a GannFanObject for calculated lines, otherwise this is
					// null and the next line throws.
					GannFanObject me = controlPoints as GannFanObject;
					y3 = y1 + (y2 - y1) * (float)System.Math.Tan(me.Angles[myPoint2 - 1] * Math.PI / 180.0);
				}

				// The last flag is true only for the line through point 2. Calculated lines pass
				// false.
				newData.SetData(x1, y1, x2, y3, true, !myCalculated);

				return newData;
			}

			public int ExtendForever
			{
				get
				{
					return myExtendable;
				}
				set
				{
					myExtendable = value;
				}
			}
		}// ---	end of myVisualObjectDataSource	---
		#endregion
	}// ---	end of GannFanObject	---
}
