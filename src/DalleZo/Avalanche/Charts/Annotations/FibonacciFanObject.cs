/*
 * Implements a Fibonacci fan chart annotation. Two anchor points define a control line, and three
 * fan lines start at the first point and pass through the second point's time at a height set by a
 * percentage between the two points' y positions. The object joins a layer through OnConnected and
 * tracks whether its control line is on the layer separately from the user's wish to show it.
 * Drags move its points from a snapshot taken at drag start, and it reads and writes itself as
 * FibonacciFan XML, taking its initial look from static defaults. The action classes change those
 * defaults or one fan's properties and return the opposite action for undo.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Windows.Forms.Design;

using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Fan lines and the control line are LineItems owned by this object; their geometry comes from
	/// MyVisualObjectDataSource, which reads the anchor points and Percents back through the owner,
	/// so changes to points or percents take effect at the next redraw.
	/// </summary>
	[Serializable]
	public class FibonacciFanObject : LayerObjectWithTwoControlPoints3,LayerObjectWithTwoControlPoints2,LayerObjectWithTwoControlPoints,ControlPoints2,Saveable,ObjectWithAPropertiesDialog,DomObjectContainer,DataPointInfoProvider
	{
		private Layer myLayer;
		/// <summary>
		/// When true at OnConnected, the control line is shown even if ShowControlLine is off, and
		/// OnConnected then clears this flag.
		/// </summary>
		private bool myStillDrawing;

		/// <summary>
		/// myShowControlLine is the user's setting; myControlLineVisible records whether the
		/// control line is currently added to the layer, which selection can make true while the
		/// setting is false.
		/// </summary>
		private bool myShowControlLine;
		private bool myControlLineVisible;

		private LineItem myControlLine;
		private bool myMoving;
		/// <summary>
		/// Reused by GetInfoFor on every call, one slot per fan line; callers get this same array,
		/// overwritten by the next call.
		/// </summary>
		private DataPointInfo[] myDataPointInfo	= new DataPointInfo[3];

		private AnchorPoint[] myControlPoints	= new AnchorPoint[2];
		/// <summary>
		/// Copies of the point positions taken by SetStartDrag; the pixel Move and MovePoint offset
		/// from these, not from the current points.
		/// </summary>
		private AnchorPoint[] myDragControlPoints = new AnchorPoint[2];


		/// <summary>
		/// Percentages per fan line, in the same order as myFanLines; 50 puts a line's second point
		/// halfway between the two anchors' y positions.
		/// </summary>
		private float[] myPercentRates			= new float[] {38.2f,50.0f,61.8f};
		private LineItem[] myFanLines 			= new LineItem[3];

		public FibonacciFanObject()
		{
			myLayer	= null;
			CreateLines();
			// CreateLines must run first, since ApplyDefault writes into the lines it builds.
			ApplyDefault();
		}
		
		// copy constructor
		public FibonacciFanObject(FibonacciFanObject other)
		{
			myLayer = null;
			CreateLines();
			// Values are copied with SetTo into this object's own anchors, so the copy does not
			// share the source's AnchorPoint objects.
			ControlPoints op = other;
			myControlPoints[0].SetTo(op.GetPoint(0).GetDateTime(),op.GetPoint(0).GetValue());
			myControlPoints[1].SetTo(op.GetPoint(1).GetDateTime(),op.GetPoint(1).GetValue());

			myControlLine.Width		= other.ControlLine.Width;
			myControlLine.Color		= other.ControlLine.Color;
			myShowControlLine		= other.ShowControlLine;
			
			for(int i=0;i<3;i++)
			{
				LineItem li	= other.GetFanLine(i);
				myFanLines[i].Color		= li.Color;
				myFanLines[i].ExtendForever(li.Extension);
				myFanLines[i].Selected	= li.Selected;
				myFanLines[i].Width		= li.Width;
			}
			// Cloned so SetPercent on the copy does not change the source's percentages.
			myPercentRates	= other.Percents != null ? (float[])other.Percents.Clone() : null;
		}

		/// <summary>
		/// Builds the fan from XML written by Save; each element is read in sequence, so the order
		/// must match Save exactly. CreateLines and ApplyDefault are not called, so every point and
		/// line comes from the XML.
		/// </summary>
		public FibonacciFanObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader, 
			IdToObjectMap sharedObjects)
		{
			using(XmlReadBlock block = new XmlReadBlock(reader, "FibonacciFan"))
			{
				string	version	= block.GetAttribute("Version");
				// Version 1 data lacks the control line's Visible element; both versions are
				// accepted.
				Param.Check(version == "1" || version=="2");
				myControlPoints[0]	= new AnchorPoint(reader,true);
				myControlPoints[1]	= new AnchorPoint(reader,true);
				using(new XmlReadBlock(reader, "ControlLine"))
				{
					myControlLine = new LineItem(this,XmlUtils.ReadColorElement(reader,"Color"), new MyVisualObjectDataSource());
					myControlLine.Width = XmlUtils.ReadIntElement(reader,"Width");
					if(version == "2")
					{
						myShowControlLine = XmlUtils.ReadBoolElement(reader,"Visible");
					}
					else
					{
						// Version 1: the control line starts hidden.
						myShowControlLine = false;
					}
				}
				using(new XmlReadBlock(reader, "Lines"))
				{
					// Exactly three Line elements are read; each supplies the percent for the fan
					// line at the same index.
					for(int i=0;i<3;i++)
					{
						using(new XmlReadBlock(reader, "Line"))
						{
							myPercentRates[i]	= XmlUtils.ReadFloatElement(reader,"Percent");
							myFanLines[i] = new LineItem(this,XmlUtils.ReadColorElement(reader,"Color"), new MyVisualObjectDataSource(i));
							myFanLines[i].Width = XmlUtils.ReadIntElement(reader,"Width");
							myFanLines[i].Extension = LineExtension.ThroughPoint2; // otherwise the line end point is in the middle
						}
					}
				}
			}
		}
		/// <summary>
		/// Always writes version 2. Fan line extension and selection are not written; loading sets
		/// every fan line's extension to ThroughPoint2.
		/// </summary>
		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager  pathManager)
		{
			using(new XmlWriteBlock(writer,"FibonacciFan"))
			{
				writer.WriteAttributeString("Version", "2");			
				myControlPoints[0].Save(writer,sharedObjects);
				myControlPoints[1].Save(writer,sharedObjects);
				using(new XmlWriteBlock(writer,"ControlLine"))
				{
					XmlUtils.WriteColorElement(writer,"Color",myControlLine.Color);
					XmlUtils.WriteIntElement(writer,"Width",myControlLine.Width);
					XmlUtils.WriteBoolElement(writer,"Visible",myShowControlLine);
				}
				using(new XmlWriteBlock(writer,"Lines"))
				{
					for(int i=0;i<3;i++)
					{
						using(new XmlWriteBlock(writer,"Line"))
						{
							XmlUtils.WriteFloatElement(writer,"Percent",myPercentRates[i]);
							XmlUtils.WriteColorElement(writer,"Color",myFanLines[i].Color);
							XmlUtils.WriteIntElement(writer,"Width",myFanLines[i].Width);
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Gives the object fresh anchor points and lines: the control line in the default color,
		/// and three blue fan lines that extend past their second point. Each fan line's data
		/// source carries its index so it reads the matching percent.
		/// </summary>
		private void CreateLines()
		{
			myMoving = false;
			
			for(int i=0;i<myControlPoints.Length;i++)
			{
				myControlPoints[i] = new AnchorPoint(true);
			}

			
			myControlLine = new LineItem(this,ourColor, new MyVisualObjectDataSource());
			
			for(int i=0;i<myFanLines.Length;i++)
			{
				myFanLines[i] = new LineItem(this,System.Drawing.Color.Blue, new MyVisualObjectDataSource(i));
				myFanLines[i].ExtendForever(LineExtension.ThroughPoint2);
			}
		}
		/// <summary>
		/// Fan lines come first in index order; the control line is appended only while it is on
		/// the layer.
		/// </summary>
		public VisualObject[] GetVisualObjects()
		{
			int	len	= myControlLineVisible? myFanLines.Length+1: myFanLines.Length;
			VisualObject[] vll = new VisualObject[len];
			for(int i = 0;i<myFanLines.Length;i++)
			{
				vll[i] = myFanLines[i];
			}
			if(myControlLineVisible)
			{
				vll[myFanLines.Length] = myControlLine;
			}
			return vll;
		}
		
		public string GetShortName()
		{
			return "Fibonacci Fan";
		}

		public string GetLongName()
		{
			return GetShortName();
		}

		public bool	HasFirstTime
		{
			get{return false;}
		}

		public void Dispose()
		{
		}

		public Layer Layer
		{
			get
			{
				return myLayer;
			}
		}

		/// <summary>
		/// Adds the lines to the layer; the control line is added when ShowControlLine is set or
		/// when StillDrawing is true, so it shows while the points are being placed.
		/// </summary>
		public void OnConnected(Layer layer)
		{
			myLayer = layer;
			for(int i=0;i<myFanLines.Length;i++)
			{
				myLayer.AddVisualObject( myFanLines[i]);
			}

			if(myShowControlLine || myStillDrawing)
			{
				myLayer.AddVisualObject(myControlLine);
				myControlLineVisible = true;
				myStillDrawing = false;
			}
			
		}

		/// <summary>
		/// Needs a connected layer; the control line is removed only if it was added, keeping
		/// myControlLineVisible accurate for the next OnConnected.
		/// </summary>
		public void OnDisconnected()
		{
			for(int i=0;i<myFanLines.Length;i++)
			{
				myLayer.RemoveVisualObject(myFanLines[i]);
			}
			if(myControlLineVisible)
			{
				myLayer.RemoveVisualObject(myControlLine);
				myControlLineVisible = false;
			}
			myLayer = null;
		}

		/// <summary>
		/// Selection always shows the control line, even when ShowControlLine is off, and forces
		/// every line to draw as selected.
		/// </summary>
		public void OnSelected()
		{
			if(!myControlLineVisible)
			{
				myLayer.AddVisualObject(myControlLine);
				myControlLineVisible = true;
			}
			myControlLine.ForceSelected = true;
			for(int i=0;i<myFanLines.Length;i++)
			{
				myFanLines[i].ForceSelected = true;
			}
		}

		/// <summary>
		/// Hides the control line again unless the user setting keeps it shown.
		/// </summary>
		public void OnDeselected()
		{
			if(!myShowControlLine && myControlLineVisible)
			{
				myLayer.RemoveVisualObject(myControlLine);
				myControlLineVisible = false;
			}
			myControlLine.ForceSelected = false;
			for(int i=0;i<myFanLines.Length;i++)
			{
				myFanLines[i].ForceSelected = false;
			}
		}

		public int Count
		{
			get
			{
				return myControlPoints.Length;
			}
		}

		public ControlPoint GetPoint(int index)
		{
			return myControlPoints[index];
		}

		/// <summary>
		/// Snapshots the points so later pixel moves are total offsets from here; must be called
		/// before Move(int,int) or MovePoint(int,int,int), which read these copies.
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

		/// <summary>
		/// x and y are the total pixel offset since SetStartDrag. The start point is turned into
		/// pixels, shifted, and turned back into date and value; a point at x=200 dragged by 15
		/// ends at the date under x=215. A zero offset leaves the point alone and skips the redraw.
		/// </summary>
		public void MovePoint(int x, int y, int pt)
		{
			if(x!=0 || y!=0)
			{
				using(Graphics gr	= myLayer.LayerGroup.Host.CreateGraphics())
				{
					LayerRenderingContext context	= myLayer.GetLayerRenderingContext(gr,myLayer.LayerGroup.Host.RenderingContext);
				
					myControlPoints[pt].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[pt].GetDateTime())+ x),
						context.YToValue((int)context.ValueToY(myDragControlPoints[pt].GetValue())+ y));

					myLayer.LayerGroup.Invalidate();
				}
			}
		}

		/// <summary>
		/// Same conversion as MovePoint, applied to both anchors so the whole fan shifts together.
		/// </summary>
		public void Move(int x, int y)
		{
			if(x!=0 || y!=0)
			{
				using(Graphics gr	= myLayer.LayerGroup.Host.CreateGraphics())
				{
					LayerRenderingContext context	= myLayer.GetLayerRenderingContext(gr,myLayer.LayerGroup.Host.RenderingContext);
				
					for (int i=0;i<myControlPoints.Length;i++)
					{
						myControlPoints[i].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[i].GetDateTime())+ x),
							context.YToValue((int)context.ValueToY(myDragControlPoints[i].GetValue())+ y));
					}
					myLayer.LayerGroup.Invalidate();
				}
			}
		}

		/// <summary>
		/// Returns the index of the first visible anchor whose 9x9 pixel box, 4 pixels each way,
		/// contains the point, or -1. For an anchor drawn at (100,50), a click at (104,46) returns
		/// that anchor's index, while (105,50) misses it.
		/// </summary>
		public int IsAnyHit(int x, int y)
		{
			int hit		= -1;
			using(Graphics gr	= myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context	= myLayer.GetLayerRenderingContext(gr,myLayer.LayerGroup.Host.RenderingContext);

				int x0, y0;
				for(int i = 0; i < myControlPoints.Length; i++)
				{
					if(myControlPoints[i].GetVisible())
					{
						x0 = context.DateTimeToX(myControlPoints[i].GetDateTime());
						y0 = (int)context.ValueToY(myControlPoints[i].GetValue());
						if(x >=	x0-4 && x <= x0+4 && y >= y0-4 && y <= y0+4)
						{
							hit	= i;
							break;
						}
					}
				}
			}
			return hit;
		}

		/// <summary>
		/// The copy is added to this fan's layer; the returned object is the copy's control line
		/// unless one of its fan lines carries a Selected flag copied from this fan.
		/// </summary>
		public WithControlPoints Copy()
		{
			FibonacciFanObject	obj	= new FibonacciFanObject(this);
			myLayer.AddLayerObject(obj);

			return obj.GetSelectedObject();
		}

		public bool IsMoving
		{
			get{return myMoving;}
		}

		public void Move(DateTime dt, double Value)
		{
		}

		/// <summary>
		/// Sets the anchor directly in chart coordinates and redraws; unlike the pixel overloads it
		/// needs no drag snapshot.
		/// </summary>
		public void MovePoint(DateTime dt, double Value, int pt)
		{
			Param.Check(pt > -1);
			
			myControlPoints[pt].SetTo(dt,Value);
			myLayer.LayerGroup.Invalidate();
		}

		/// <summary>
		/// Always returns null after the dialog closes.
		/// </summary>
		public ObjectWithAPropertiesDialogResult ShowPropertiesDialog(IWin32Window parent, ObjectWithAPropertiesDialogArgument argument)
		{
			using(FibonacciFanPropDlg dlg = new FibonacciFanPropDlg(this))
			{
				dlg.ShowDialog(parent);
			}
			return null;
		}

		/// <summary>
		/// Converts the pixel position to date and value with the layer's current rendering
		/// context, so the object must be connected. No redraw is requested here.
		/// </summary>
		public void SetStartPosition(System.Drawing.Point startposition)
		{
			using(Graphics gr	= myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context	= myLayer.GetLayerRenderingContext(gr,myLayer.LayerGroup.Host.RenderingContext);
				myControlPoints[0].SetTo(context.XTODateTime(startposition.X),
					context.YToValue(startposition.Y));
			}
		}

		public void SetEndPosition(System.Drawing.Point endposition)
		{
			using(Graphics gr	= myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context	= myLayer.GetLayerRenderingContext(gr,myLayer.LayerGroup.Host.RenderingContext);
				myControlPoints[1].SetTo(context.XTODateTime(endposition.X),
					context.YToValue(endposition.Y));
			}
		}

		public void SetStartPosition(DateTime dt, double Value)
		{
			myControlPoints[0].SetTo(dt,Value);
		}

		public void SetEndPosition(DateTime dt, double Value)
		{
			myControlPoints[1].SetTo(dt,Value);
		}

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

		public LineItem	ControlLine
		{
			get
			{
				return myControlLine;
			}
		}

		public void SetStartSelection()
		{
			myLayer.SelectionManager.SelectedObject = myControlLine;
		}

		public LineItem GetFanLine(int index)
		{
			return myFanLines[index];
		}

		public float[] Percents
		{
			get
			{
				return myPercentRates;
			}
		}

		/// <summary>
		/// Changes only this fan's own array; the static defaults stay untouched because
		/// ApplyDefault and the copy constructor clone.
		/// </summary>
		public void SetPercent(int index,float Val)
		{
			myPercentRates[index] = Val;
		}
	
		/// <summary>
		/// While the control line is forced selected, the setter only records the value and the
		/// line stays shown; OnDeselected applies the setting later. Otherwise the line is added to
		/// or removed from a connected layer to match.
		/// </summary>
		public bool ShowControlLine
		{
			get
			{
				return myShowControlLine;
			}
			set
			{
				if(myShowControlLine != value)
				{
					myShowControlLine = value;
					if(myControlLine.ForceSelected)
						return;
					if(myLayer != null)
					{
						if(myShowControlLine && !myControlLineVisible)
						{
							myLayer.AddVisualObject(myControlLine);
							myControlLineVisible = true;
						}
						else if(!myShowControlLine && myControlLineVisible)
						{
							myLayer.RemoveVisualObject(myControlLine);
							myControlLineVisible = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the first fan line marked Selected, or the control line if none is.
		/// </summary>
		public WithControlPoints GetSelectedObject()
		{
			WithControlPoints WC = myControlLine;
			
			foreach(LineItem fl in myFanLines)
			{
				if(fl.Selected)
				{
					WC = fl;
					break;
				}
			}
			
			return WC;
		}
		
		#region DomObjectContainer Members

		/// <summary>
		/// The control line is listed only while it is on the layer; fan lines are named by index,
		/// from "Fibonacci fan line0" to "Fibonacci fan line2".
		/// </summary>
		public void GetDomSubObjects(DomObjectCollection collection)
		{
			if(myControlLineVisible)
			{
				collection.Add("Fibonacci fan control line", myControlLine);
			}
			for (int i = myFanLines.GetLowerBound(0); i < myFanLines.Length; i++)
			{
				collection.Add("Fibonacci fan line"+i, myFanLines[i]);
			}
		}

		#endregion

		#region DataPoint Members

		/// <summary>
		/// For time t each fan line reports its own display string if it gives one, else its value
		/// formatted by the layer's value scale, or "n/a" when the value is undefined. Entries
		/// follow fan line order and all carry the name "Fibonacci Fan"; the control line is not
		/// reported.
		/// </summary>
		public DataPointInfo[] GetInfoFor(System.DateTime t)
		{
			System.Drawing.Color	color;
			string						displayString;
			FormatDefinition			fDef	= myLayer.ValueScale.GetFormatDef();
			int i = 0;

			foreach (LineItem line in myFanLines)
			{
				double v = line.GetValueInside(t, out color, out displayString);
				string s = displayString != null ? displayString
					: Value.IsDefined(v) ? fDef.Format(v) : "n/a";
				this.myDataPointInfo[i++] = new DataPointInfo(this.GetShortName(), s, color);
			}
			return (this.myDataPointInfo);
		}

		#endregion

		#region Properties.
		/// <summary>
		/// Defaults shared by every fan; ApplyDefault copies them into new fans, and
		/// DefaultFibonacciFanPropertyAction replaces them.
		/// </summary>
		internal static bool ourShowControlLine				= false;
		internal static float[] ourPercentRates	= new float[] {38.2f,50.0f,61.8f};
		internal static int ourWidth = 1;
		internal static Color ourColor = Color.Green;
		/// <summary>
		/// The control line takes the default color and the fan lines take the default width; fan
		/// line colors stay as CreateLines set them. Percent defaults are cloned so per-fan edits
		/// don't leak back into the defaults.
		/// </summary>
		public virtual void ApplyDefault()
		{
			myShowControlLine		= ourShowControlLine;
			myControlLine.Color		= ourColor;
			myPercentRates			= ourPercentRates != null ? (float[])ourPercentRates.Clone() : null;
			for(int i = 0; i < myFanLines.Length; i++)
			{
				myFanLines[i].Width		= ourWidth;
			}
		}

		/// <summary>
		/// Writes the four defaults in a fixed order that LoadSettings reads back by position; both
		/// methods must change together.
		/// </summary>
		private static void SaveSettings(IFormatter formatter, System.IO.Stream stream)
		{
			HierarchicalWriteAdapter writer = new HierarchicalWriteAdapter(formatter, stream);
			//Saving the default settings for fibonacci fan
			writer.Serialize(ourShowControlLine,"ControlLineVisible");
			writer.Serialize(ourColor,"Color");
			writer.Serialize(ourPercentRates,"PercentRates");
			writer.Serialize(ourWidth,"Width");
			writer.Flush();
		}
		
		/// <summary>
		/// Reads values in the order SaveSettings wrote them; a mismatched order makes a cast
		/// throw.
		/// </summary>
		private static void LoadSettings(IFormatter formatter, System.IO.Stream stream)
		{
			HierarchicalReadAdapter reader = new HierarchicalReadAdapter(formatter, stream);
			//Reading the default settings for fibonacci fan
			ourShowControlLine				= (bool)	reader.Deserialize();
			ourColor					= (Color)	reader.Deserialize();
			ourPercentRates		= (float[])	reader.Deserialize();
			ourWidth					= (int)		reader.Deserialize();
		}
		
		private static void ResetSettings()
		{
			//Restoring the default settings for fibonacci fan
			ourShowControlLine		= false;
			ourPercentRates		= new float[] {38.2f,50.0f,61.8f};
			ourWidth				= 1;
			ourColor				= Color.Green;
		}
		#endregion
		#region MyVisualObjectDataSource class

		/// <summary>
		/// Supplies each line's end points in pixels. The parameterless form is the control line
		/// from anchor 0 to anchor 1; the indexed form is a fan line from anchor 0 to anchor 1's x,
		/// at a height set by that index's percent.
		/// </summary>
		[Serializable]
		private class MyVisualObjectDataSource : LineVisualObjectDataSource
		{
			private int myIndex;
			private int myExtendable;
			private bool myCalculated;
			public MyVisualObjectDataSource()
			{
				myCalculated = false;
			}
			public MyVisualObjectDataSource(int index)
			{
				myIndex = index;
				myCalculated = true;
			}

			public LineVisualObjectData GetData(LineItem vobj, LayerRenderingContext context)
			{
				LineVisualObjectData data = new LineVisualObjectData();
				ControlPoints cp = vobj.Owner as ControlPoints;
				ControlPoint pt0 = cp.GetPoint(0), pt1 = cp.GetPoint(1);
				float x0 = context.DateTimeToXMid(pt0.GetDateTime()), x1 = context.DateTimeToXMid(pt1.GetDateTime());
				float y0 = context.ValueToY(pt0.GetValue()), y1 = context.ValueToY(pt1.GetValue());

				// Worked example: y0=100, y1=200 and 38.2% give d=-100 and vv=200-38.2=161.8, so
				// the fan line ends 38.2% of the way from y1 back toward y0.
				float vv = y1;

				if (myCalculated)
				{
					float d = y0 - y1;
					// The owner must be a FibonacciFanObject; the percent is read on each call, so
					// SetPercent shows at the next redraw.
					FibonacciFanObject fan = cp as FibonacciFanObject;
					vv = y1 + d*fan.Percents[myIndex]/100.0f;
				}
				data.SetData(x0,y0,x1,vv, !myCalculated, !myCalculated);
				return data;
			}
			/// <summary>
			/// Stored only; GetData does not read it.
			/// </summary>
			public int	ExtendForever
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
		}

		#endregion
	}
	/// <summary>
	/// Changes only the static defaults that fans read in ApplyDefault; it does not touch existing
	/// fan objects.
	/// </summary>
	[Serializable]
	public class DefaultFibonacciFanPropertyAction : DoAndUndoUserAction
	{
		private bool	myShowControlLine;
		private float[] myPercentRates;
		private int		myWidth;
		private	Color	myColor;

		public DefaultFibonacciFanPropertyAction(bool showControlLine,float[] percentRates,int width,Color color)
		{
			myShowControlLine	= showControlLine;

			// Copied so later edits to the caller's array don't change the stored defaults.
			myPercentRates = new float[percentRates.Length];
			Array.Copy(percentRates,myPercentRates,percentRates.Length);	

			myWidth	= width;
			myColor	= color;
		}
		/// <summary>
		/// Swaps in the stored values and returns an action holding the previous defaults, so
		/// performing the returned action undoes this one and its own result redoes it.
		/// </summary>
		protected override DoAndUndoUserAction Perform()
		{
			bool		oldShowControlLine	= FibonacciFanObject.ourShowControlLine;
			float[]		oldPercentRates		= FibonacciFanObject.ourPercentRates;
			int			oldWidth			= FibonacciFanObject.ourWidth;
			Color		oldColor			= FibonacciFanObject.ourColor;

			FibonacciFanObject.ourShowControlLine	= myShowControlLine;
			FibonacciFanObject.ourPercentRates		= myPercentRates;
			FibonacciFanObject.ourWidth			= myWidth;
			FibonacciFanObject.ourColor			= myColor;

			return new DefaultFibonacciFanPropertyAction(oldShowControlLine,oldPercentRates,oldWidth,oldColor);
		}
		public override string GetActionName()
		{
			return "Change Default Fibonacci Fan Properties";
		}
	}
	[Serializable]
	public class FibonacciFanPropertyAction : UserAction
	{
		[SerializeReferenceOnly]
		private FibonacciFanObject	myOwner;

		private int					myWidth;
		private bool				myShowControlLine;
		private float[]				myPercents = new float[3];
		private Color				myColor;

		/// <summary>
		/// percents must hold at least three entries; they are narrowed to float.
		/// </summary>
		public FibonacciFanPropertyAction(FibonacciFanObject owner,int width,bool showControlLine,Color color,double[] percents)
		{
			Param.NotNull(owner);

			myOwner				= owner;
			myShowControlLine	= showControlLine;
			myColor				= color;
			myWidth				= width;

			for(int i=0;i<3;i++)
			{
				myPercents[i] = (float) percents[i];
			}
		}
		
		/// <summary>
		/// The undo action is built before anything changes, so it captures the fan's current
		/// state. The single width is applied to all three fan lines, and OnDataChanged needs the
		/// fan to be on a layer.
		/// </summary>
		public UndoAction PerformUserAction()
		{
			FibonacciFanPropertyUndoAction undo	= new FibonacciFanPropertyUndoAction(this,myOwner);

			for(int i=0;i<3;i++)
			{
				myOwner.SetPercent(i,myPercents[i]);
				myOwner.GetFanLine(i).Width	= myWidth;
			}
			myOwner.ShowControlLine		= myShowControlLine;
			myOwner.ControlLine.Color	= myColor;
			myOwner.Layer.OnDataChanged();
			return undo;
		}

		public string GetActionName()
		{
			return "Change Fibonacci Fan Properties";
		}

	}
	[Serializable]
	public class FibonacciFanPropertyUndoAction : UndoAction
	{
		private UserAction				myAction;
		[SerializeReferenceOnly]
		private FibonacciFanObject		myOwner;

		private int						myWidth;
		private bool					myShowControlLine;
		private float[]					myPercents		= new float[3];
		private Color					myColor;


		public FibonacciFanPropertyUndoAction(UserAction action,FibonacciFanObject owner)
		{
			Param.NotNull(action);
			Param.NotNull(owner);

			myAction	= action;
			myOwner		= owner;
			myOwner.Percents.CopyTo(myPercents,0);
			myShowControlLine	= myOwner.ShowControlLine;
			myColor				= myOwner.ControlLine.Color;
			myWidth				= myOwner.GetFanLine(0).Width;
		}

		public string GetActionName()
		{
			return myAction.GetActionName();
		}

		/// <summary>
		/// Restores the snapshot through the same setters as the forward action, so
		/// ShowControlLine's layer handling applies, then returns the original action for redo.
		/// </summary>
		public UserAction PerformUndoAction()
		{
			for(int i=0;i<3;i++)
			{
				myOwner.SetPercent(i,myPercents[i]);
				myOwner.GetFanLine(i).Width	= myWidth;
			}

			myOwner.ShowControlLine			= myShowControlLine;
			myOwner.ControlLine.Color		= myColor;
			myOwner.Layer.OnDataChanged();

			return myAction;
		}
	}
}
