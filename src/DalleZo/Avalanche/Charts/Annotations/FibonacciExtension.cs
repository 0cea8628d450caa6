/*
 * Draws a chart annotation from three anchor points: eight horizontal level lines and two
 * horizontal control lines. Each level sits at point 2's value plus a percentage of the value
 * change from point 0 to point 1. The percentages, visibility flags and line styles are held per
 * instance in parallel eight-slot arrays, and they start from static defaults that can be edited,
 * persisted and reset. The owning layer is set by OnConnected, and most drawing, moving and
 * visibility calls use it, so they need a connected layer. Save and the XmlReader constructor must
 * read and write the same elements in the same order. Mouse drags take a snapshot with
 * SetStartDrag, then Move and MovePoint offset the live points from that snapshot by pixel deltas.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.IO;
using System.Xml;
using System.Globalization;

using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// The annotation object. Index 0 of the control points is the start of the measured move, 1 is
	/// its end, and 2 is the anchor the levels are projected from; the eight retracement slots are
	/// index-aligned across myRetracementLines, myPercentRates and myVisibleRetracements.
	/// </summary>
	[Serializable]
	public class FibonacciExtension : LayerObject, IDisposable, Saveable, ManipulableObject, ControlPoints3, ControlPoints2, ControlPoints, ObjectWithAPropertiesDialog, DomObjectContainer, DomObject, DataPointInfoProvider, ObjectWithLayerProvider, Annotation
	{
		/// <summary>
		/// When set, the Layer property returns this delegate's result instead of myLayer.
		/// </summary>
		private LayerProvider myLayerProvider;
		private Layer myLayer;
		private LineItem myControlLine1;
		private LineItem myControlLine2;
		private bool myDisplayPercents;
		private bool myDisplayPrices;
		private bool myExtendRetracementsForever;
		/// <summary>
		/// Set by SetStartDrag and cleared by SetEndDrag; it is reported through IsMoving.
		/// </summary>
		private bool myMoving;
		private AnchorPoint[] myControlPoints = new AnchorPoint[3];
		/// <summary>
		/// Snapshot of the control points taken by SetStartDrag; both Move overloads that take
		/// pixel offsets read from it, so entries stay null until the first drag starts.
		/// </summary>
		private AnchorPoint[] myDragControlPoints = new AnchorPoint[3];
		private LineItem[] myRetracementLines = new LineItem[8];
		/// <summary>
		/// Percent of the point 0 to point 1 move for each level, e.g. 61.8 means 0.618 of it.
		/// </summary>
		private double[] myPercentRates = new double[8];
		/// <summary>
		/// Only lines flagged here are added to the layer, listed as visual objects and reported in
		/// data-point info.
		/// </summary>
		private bool[] myVisibleRetracements = new bool[8];

		/// <summary>
		/// CreateLines must run before ApplyDefault, because ApplyDefault sets colours and widths on
		/// the line objects it creates.
		/// </summary>
		public FibonacciExtension() : base()
		{
			myLayer = null;
			CreateLines();

			ApplyDefault();
		}

		/// <summary>
		/// Builds the three anchor points and all ten line objects with placeholder colours. Each
		/// retracement line's extension follows myExtendRetracementsForever as it is at the time of
		/// the call.
		/// </summary>
		private void CreateLines()
		{
			for(int i=0; i < myControlPoints.Length; i++) myControlPoints[i] = new AnchorPoint(true);

			// The index passed to the data source picks which control point's value the horizontal
			// control line is drawn at.
			myControlLine1 = new LineItem(this, Color.Green, new MyControlLineDataSource(0));
			myControlLine2 = new LineItem(this, Color.Green, new MyControlLineDataSource(1));

			for(int i=0; i < myRetracementLines.Length; i++)
			{
				myRetracementLines[i] = new LineItem(this, Color.Blue, new MyVisualObjectDataSource(this, i));
				myRetracementLines[i].VisibleText = true;
				myRetracementLines[i].Extension = (myExtendRetracementsForever ? LineExtension.ThroughPoint2 : LineExtension.None);
			}
		}

		/// <summary>
		/// Writes the version attribute, the three points, the flags, both control lines, then one
		/// Line element per retracement slot. The XmlReader constructor reads these in exactly this
		/// order.
		/// </summary>
		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
		{
			using(new XmlWriteBlock(writer, "FibonacciExtension"))
			{
				writer.WriteAttributeString("Version", "1");

				// Write Control Points
				myControlPoints[0].Save(writer, sharedObjects);
				myControlPoints[1].Save(writer, sharedObjects);
				myControlPoints[2].Save(writer, sharedObjects);

				XmlUtils.WriteBoolElement(writer, "DisplayPercents", myDisplayPercents);
				XmlUtils.WriteBoolElement(writer, "DisplayPrices", myDisplayPrices);
				XmlUtils.WriteBoolElement(writer, "ExtendForever", myExtendRetracementsForever);

				using(new XmlWriteBlock(writer, "ControlLine1"))
				{
					XmlUtils.WriteColorElement(writer, "Color", myControlLine1.Color);
					XmlUtils.WriteIntElement(writer, "Width", myControlLine1.Width);
				}

				using(new XmlWriteBlock(writer, "ControlLine2"))
				{
					XmlUtils.WriteColorElement(writer, "Color", myControlLine2.Color);
					XmlUtils.WriteIntElement(writer, "Width", myControlLine2.Width);
				}

				using(new XmlWriteBlock(writer, "Retracements"))
				{
					// Write retracement stuffs
					for(int i=0; i < myRetracementLines.Length; i++)
					{
						using(new XmlWriteBlock(writer, "Line"))
						{
							XmlUtils.WriteColorElement(writer, "Color", myRetracementLines[i].Color);
							XmlUtils.WriteDoubleElement(writer, "Percent", myPercentRates[i]);
							XmlUtils.WriteIntElement(writer, "Width", myRetracementLines[i].Width);
							XmlUtils.WriteBoolElement(writer, "Visible", myVisibleRetracements[i]);
						}
					}
				}
			}
        }

		/// <summary>
		/// Restores an instance written by Save. It builds the line objects inline instead of
		/// calling CreateLines or ApplyDefault, so every value comes from the XML.
		/// </summary>
		public FibonacciExtension(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader, IdToObjectMap sharedObjects)
		{
			using(XmlReadBlock block = new XmlReadBlock(reader, "FibonacciExtension"))
			{
				String version = block.GetAttribute("Version");
				// Throws if the attribute is not an integer; the next check then accepts only
				// version "1".
				Convert.ToInt32(version, CultureInfo.InvariantCulture);
				Param.Check(version == "1");

				// Read Control Points
				myControlPoints[0] = new AnchorPoint(reader, true);
				myControlPoints[1] = new AnchorPoint(reader, true);
				myControlPoints[2] = new AnchorPoint(reader, true);

				myDisplayPercents = XmlUtils.ReadBoolElement(reader, "DisplayPercents");
				myDisplayPrices = XmlUtils.ReadBoolElement(reader, "DisplayPrices");
				myExtendRetracementsForever = XmlUtils.ReadBoolElement(reader, "ExtendForever");

				using(new XmlReadBlock(reader, "ControlLine1"))
				{
					myControlLine1 = new LineItem(this, XmlUtils.ReadColorElement(reader, "Color"), new MyControlLineDataSource(0));
					myControlLine1.Width = XmlUtils.ReadIntElement(reader, "Width");
				}

				using(new XmlReadBlock(reader, "ControlLine2"))
				{
					myControlLine2 = new LineItem(this, XmlUtils.ReadColorElement(reader, "Color"), new MyControlLineDataSource(1));
					myControlLine2.Width = XmlUtils.ReadIntElement(reader, "Width");
				}

				if(myPercentRates == null) myPercentRates = new double[myRetracementLines.Length];
				if(myVisibleRetracements == null) myVisibleRetracements = new bool[myRetracementLines.Length];

				using(new XmlReadBlock(reader, "Retracements"))
				{
					for(int i=0; i < myRetracementLines.Length; i++)
					{
						using(new XmlReadBlock(reader, "Line"))
						{
							// Each Line element is read as Color, Percent, Width, Visible, the
							// same order Save writes them.
							myRetracementLines[i] = new LineItem(this, XmlUtils.ReadColorElement(reader, "Color"), new MyVisualObjectDataSource(this, i));
							myPercentRates[i] = XmlUtils.ReadDoubleElement(reader, "Percent");
							myRetracementLines[i].Width = XmlUtils.ReadIntElement(reader, "Width");
							myVisibleRetracements[i] = XmlUtils.ReadBoolElement(reader, "Visible");
							// Extension is set directly here; the ExtendForever setter would do
							// nothing because the field already holds the loaded value.
							myRetracementLines[i].Extension = (myExtendRetracementsForever ? LineExtension.ThroughPoint2 : LineExtension.None);
							myRetracementLines[i].VisibleText = true;
						}
					}
				}
			}
		}


		/// <summary>
		/// Returns the visible retracement lines first, then the two control lines last. With the
		/// default five visible levels, this gives an array of seven.
		/// </summary>
		public VisualObject[] GetVisualObjects()
		{
			int NumDisplayLines = 2;
			foreach(bool b in myVisibleRetracements) if(b) ++NumDisplayLines;

			int j = 0;
			VisualObject[] Result = new VisualObject[NumDisplayLines];
			
			for(int i=0; i < myRetracementLines.Length; i++)
			{
				if(myVisibleRetracements[i])
				{
					Result[j] = myRetracementLines[i];
					++j;
				}
			}

			Result[j] = myControlLine1; ++j;
			Result[j] = myControlLine2; ++j;
			
			return Result;
		}
		public string GetShortName()
		{
			return "Fibonacci Extension";
		}
		public string GetLongName()
		{
			return GetShortName();
		}

		public bool HasFirstTime
		{
			get { return false; }
		}

		/// <summary>
		/// Both redraw methods dereference myLayer, so they need OnConnected to have run.
		/// </summary>
		public void Redraw()
		{
			myLayer.Invalidate();
		}
		public void FullRedraw()
		{
			myLayer.LayerGroup.OnDataChanged();
		}

		/// <summary>
		/// Copy constructor. The lines are built with their defaults first, then the other
		/// instance's points, styles, percentages and flags are copied onto them.
		/// </summary>
		public FibonacciExtension(FibonacciExtension other)
		{
			myLayer = null;

			ControlPoints cp = other;

			CreateLines();
			// Each point is wrapped in a new AnchorPoint, so moving the copy does not move the
			// source.
			myControlPoints[0] = new AnchorPoint(cp.GetPoint(0) as AnchorPoint);
			myControlPoints[1] = new AnchorPoint(cp.GetPoint(1) as AnchorPoint);
			myControlPoints[2] = new AnchorPoint(cp.GetPoint(2) as AnchorPoint);

			LineItem l = null;

			for(int i=0; i < 8; i++)
			{
				l = other.GetRetracementLine(i);
				myRetracementLines[i].Color = l.Color;
				myRetracementLines[i].Width = l.Width;
				myVisibleRetracements[i] = other.GetVisibleState(i);
				myPercentRates[i] = other.GetRetracementFactor(i);
			}

			// Goes through the setter so the extension mode is pushed to every retracement line;
			// the setter acts only when the value differs from this fresh instance's false.
			ExtendForever = other.ExtendForever;

			myControlLine1.Color = other.ControlLine1.Color;
			myControlLine1.Width = other.ControlLine1.Width;

			myControlLine2.Color = other.ControlLine2.Color;
			myControlLine2.Width = other.ControlLine2.Width;
			myDisplayPercents = other.DisplayPercents;
			myDisplayPrices = other.DisplayPrices;
		}

		public void Dispose()
		{
		}
		
		/// <summary>
		/// Control lines are always forced selected. A retracement line is forced only when it is
		/// not already selected itself, and then the layer group is told its data changed.
		/// </summary>
		public void OnSelected()
		{
			myControlLine1.ForceSelected = true;
			myControlLine2.ForceSelected = true;

			for(int i=0; i < myRetracementLines.Length; i++)
				myRetracementLines[i].ForceSelected = !myRetracementLines[i].Selected;

			myLayer.LayerGroup.OnDataChanged();
		}
		public void OnDeselected()
		{
			myControlLine1.ForceSelected = false;
			myControlLine2.ForceSelected = false;
			for(int i=0; i < myRetracementLines.Length; i++)
				myRetracementLines[i].ForceSelected = false;

			myLayer.LayerGroup.OnDataChanged();
		}


		/// <summary>
		/// Adds only the currently visible retracement lines plus both control lines.
		/// OnDisconnected removes the same set, so visibility must change only through
		/// SetVisibleState while connected.
		/// </summary>
		public void OnConnected(Layer layer)
		{
			Param.NotNull(layer);
			myLayer = layer;
			for(int i=0; i < myRetracementLines.Length; i++)
			{
				if(myVisibleRetracements[i]) myLayer.AddVisualObject(myRetracementLines[i]);
			}

			myLayer.AddVisualObject(myControlLine1);
			myLayer.AddVisualObject(myControlLine2);
		}
		public void OnDisconnected()
		{
			myLayer.RemoveVisualObject(myControlLine1);
			myLayer.RemoveVisualObject(myControlLine2);

			for(int i=0; i < myRetracementLines.Length; i++)
			{
				if(myVisibleRetracements[i]) myLayer.RemoveVisualObject(myRetracementLines[i]);
			}
			
			myLayer = null;
		}

		public Layer Layer
		{
			get { return myLayerProvider == null ? myLayer : myLayerProvider(); }
		}

		/// <summary>
		/// Index must be 0, 1 or 2; any other value throws from the array access.
		/// </summary>
		public ControlPoint GetPoint(int Index)
		{
			return myControlPoints[Index];
		}
		
		/// <summary>
		/// Converts each visible control point to screen pixels and tests a 9x9 pixel box around
		/// it. It returns the first index hit, checked in order 0, 1, 2, or -1 when none is hit.
		/// </summary>
		public int IsAnyHit(int x, int y)
		{
			int Result = -1;

			using(Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
				int xp, yp;
				for(int i=0; i < 3; i++)
				{
					if(myControlPoints[i].GetVisible())
					{
						xp = context.DateTimeToX(myControlPoints[i].GetDateTime());
						yp = (int)context.ValueToY(myControlPoints[i].GetValue());
						if(x >= xp-4 && x <= xp+4 && y >= yp-4 && y <= yp+4)
						{
							Result = i;
							break;
						}
					}
				}
			}

			return Result;
		}

		/// <summary>
		/// Moves all three points by the same pixel offset from the drag snapshot. Each point goes
		/// date to x, adds the offset, then converts back, so the result snaps to whatever the
		/// rendering context's x-to-date mapping yields. A zero offset returns early with no
		/// redraw.
		/// </summary>
		public void Move(int x, int y)
		{
			if(x == 0 && y == 0) return;
			using(Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext renderingContext = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
				for(int i=0; i < 3; i++)
				{
					myControlPoints[i].SetTo(
						renderingContext.XTODateTime(renderingContext.DateTimeToX(myDragControlPoints[i].GetDateTime()) + x),
						renderingContext.YToValue(
						(int)renderingContext.ValueToY(myDragControlPoints[i].GetValue()) + y)
						);
				}
			}

			myLayer.LayerGroup.OnDataChanged();
		}
		/// <summary>
		/// Same pixel-offset conversion as Move but for one point; pt indexes both arrays, and
		/// SetStartDrag must have filled the snapshot.
		/// </summary>
		public void MovePoint(int x, int y, int pt)
		{
			if(x == 0 && y == 0) return;
			using(Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext renderingContext = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
				myControlPoints[pt].SetTo(
					renderingContext.XTODateTime(renderingContext.DateTimeToX(myDragControlPoints[pt].GetDateTime()) + x),
					renderingContext.YToValue(
					(int)renderingContext.ValueToY(myDragControlPoints[pt].GetValue()) + y)
					);
			}

			myLayer.LayerGroup.OnDataChanged();
		}
		/// <summary>
		/// Copies the live points so later Move calls measure offsets from where the drag began
		/// rather than accumulating.
		/// </summary>
		public void SetStartDrag(int x, int y)
		{
			for(int i=0; i < 3; i++)
				myDragControlPoints[i] = new AnchorPoint(myControlPoints[i]);

			myMoving = true;
		}
		public void SetEndDrag()
		{
			myMoving = false;
		}
		/// <summary>
		/// Creates a copy through the copy constructor, adds it to this instance's layer, and
		/// returns the copy's first control line.
		/// </summary>
		public WithControlPoints Copy()
		{
			FibonacciExtension f = new FibonacciExtension(this);
			myLayer.AddLayerObject(f);
			return f.ControlLine1;
		}

		public bool IsMoving { get { return myMoving; } }

		public void Move(DateTime dt, double Value)
		{
		}
		/// <summary>
		/// Rejects negative indexes only; values above 2 throw from the array. It invalidates the
		/// layer group instead of calling OnDataChanged as the pixel-based overloads do.
		/// </summary>
		public void MovePoint(DateTime dt, double Value, int pt)
		{
			Param.Check(pt > -1);
			myControlPoints[pt].SetTo(dt, Value);
			myLayer.LayerGroup.Invalidate();
		}

		private void SetStartPosition(DateTime dt, double Value)
		{
			myControlPoints[0].SetTo(dt, Value);
		}

		/// <summary>
		/// Sets point 1 only; the anchor point 2 is left where it is.
		/// </summary>
		public void SetEndPosition(DateTime dt, double Value)
		{
			myControlPoints[1].SetTo(dt, Value);
		}

		public void SetStartSelection()
		{
			myLayer.SelectionManager.SelectedObject = myControlLine1;
		}

		public LineItem GetSelectedLine()
		{
			if(myControlLine1.Selected)
				return myControlLine1;
			else if(myControlLine2.Selected)
				return myControlLine2;

			for(int i=0; i < myRetracementLines.Length; i++)
				if(myRetracementLines[i].Selected)
					return myRetracementLines[i];

			return myControlLine1;
		}

		public LineItem ControlLine1 { get { return myControlLine1; } }
		public LineItem ControlLine2 { get { return myControlLine2; } }

		public LineItem GetRetracementLine(int index)
		{
			return myRetracementLines[index];
		}

		public double GetRetracementFactor(int index)
		{
			return myPercentRates[index];
		}

		public void SetRetracementFactor(int index, double Value)
		{
			myPercentRates[index] = Value;
		}

		public bool GetVisibleState(int index)
		{
			return myVisibleRetracements[index];
		}

		/// <summary>
		/// Adds or removes the line from the layer only when the flag actually changes, keeping the
		/// layer's contents in step with myVisibleRetracements; a change needs a connected layer.
		/// </summary>
		public void SetVisibleState(int index, bool Value)
		{
			if(myVisibleRetracements[index] != Value)
			{
				if(Value)
					myLayer.AddVisualObject(myRetracementLines[index]);
				else
					myLayer.RemoveVisualObject(myRetracementLines[index]);

				myVisibleRetracements[index] = Value;
			}
		}

		/// <summary>
		/// On change, maps true to ThroughPoint2 and false to None and applies it to every
		/// retracement line; control lines are unaffected.
		/// </summary>
		public bool ExtendForever
		{
			get { return myExtendRetracementsForever; }
			set
			{
				if(myExtendRetracementsForever != value)
				{
					myExtendRetracementsForever = value;
					LineExtension le = LineExtension.None;
					if(myExtendRetracementsForever) le = LineExtension.ThroughPoint2;

					for(int i=0; i < myRetracementLines.Length; i++)
					{
						myRetracementLines[i].ExtendForever(le);
					}
				}
			}
		}
        
		/// <summary>
		/// Plain field setters: they cause no redraw and only take effect the next time the level
		/// data sources build their text.
		/// </summary>
		public bool DisplayPercents
		{
			get { return myDisplayPercents; }
			set { myDisplayPercents = value; }
		}

		public bool DisplayPrices
		{
			get { return myDisplayPrices; }
			set { myDisplayPrices = value; }
		}
        
		/// <summary>
		/// Builds a fresh array on each read from the current line colours, so callers can change
		/// it without touching the lines.
		/// </summary>
		private Color[] LineColors
		{
			get
			{
				Color[] Result = new Color[myRetracementLines.Length];
				for(int i=0; i < Result.Length; i++)
					Result[i] = myRetracementLines[i].Color;
				return Result;
			}
		}
		private int[] LineWidths
		{
			get
			{
				int[] Result = new int[myRetracementLines.Length];
				for(int i=0; i < Result.Length; i++)
					Result[i] = myRetracementLines[i].Width;
				return Result;
			}
		}
        
		#region ObjectWithAPropertiesDialog Members

		/// <summary>
		/// Loads the dialog from current values. On OK it builds new properties and compares them
		/// with both the current and the default properties. An undo command runs only if either
		/// comparison differs, and the method always returns null.
		/// </summary>
		public ObjectWithAPropertiesDialogResult ShowPropertiesDialog(
			IWin32Window parent,
			ObjectWithAPropertiesDialogArgument argument)
		{
			using(FibonacciExtensionPropertiesDlg dlg = new FibonacciExtensionPropertiesDlg())
			{
				dlg.LineColors = LineColors;
				dlg.LineWidths = LineWidths;
				dlg.LinePercents = myPercentRates;
				dlg.DisplayLines = myVisibleRetracements;
				dlg.ControlLine1Color = myControlLine1.Color;
				dlg.ControlLine1Width = myControlLine1.Width;
				dlg.ControlLine2Color = myControlLine2.Color;
				dlg.ControlLine2Width = myControlLine2.Width;
				dlg.ExtendForever = myExtendRetracementsForever;
				dlg.DisplayPrices = myDisplayPrices;
				dlg.DisplayPercents = myDisplayPercents;

				dlg.ShowDialog(parent);
				if(dlg.DialogResult == DialogResult.OK)
				{
					FibonacciExtensionProperties newProps = new FibonacciExtensionProperties();
					newProps.Percents = dlg.LinePercents;
					newProps.DisplayLines = dlg.DisplayLines;
					newProps.LineColors = dlg.LineColors;
					newProps.LineWidths = dlg.LineWidths;
					newProps.ControlLine1Color = dlg.ControlLine1Color;
					newProps.ControlLine1Width = dlg.ControlLine1Width;
					newProps.ControlLine2Color = dlg.ControlLine2Color;
					newProps.ControlLine2Width = dlg.ControlLine2Width;
					newProps.ExtendForever = dlg.ExtendForever;
					newProps.DisplayPrices = dlg.DisplayPrices;
					newProps.DisplayPercents = dlg.DisplayPercents;


					FibonacciExtensionProperties oldProps = Properties;
					FibonacciExtensionProperties currDefaults = DefaultProperties;

					// The outcome depends on how FibonacciExtensionProperties defines !=.
					bool PropsChanged = newProps != oldProps;
					bool DefaultPropChanged = dlg.SetAsDefaults && newProps != currDefaults;
					if(PropsChanged || DefaultPropChanged)
						UndoBuffer.Get.Execute(new ChangeFibonacciExtensionProperties(this, newProps, newProps, PropsChanged, DefaultPropChanged));
				}
			}

			return null;
		}

		#endregion

		/// <summary>
		/// The getter clones the percentage and visibility arrays, so the snapshot does not follow
		/// later edits to this instance.
		/// </summary>
		internal FibonacciExtensionProperties Properties
		{
			get
			{
				FibonacciExtensionProperties props = new FibonacciExtensionProperties();
				props.Percents = (double[])myPercentRates.Clone();
				props.DisplayLines = (bool[])myVisibleRetracements.Clone();
				props.LineColors = LineColors;
				props.LineWidths = LineWidths;
				props.ControlLine1Color = myControlLine1.Color;
				props.ControlLine1Width = myControlLine1.Width;
				props.ControlLine2Color = myControlLine2.Color;
				props.ControlLine2Width = myControlLine2.Width;
				props.ExtendForever = myExtendRetracementsForever;
				props.DisplayPrices = myDisplayPrices;
				props.DisplayPercents = myDisplayPercents;
				return props;
			}
			// Each loop runs over the incoming array's length, so arrays longer than eight slots
			// throw. Visibility goes through SetVisibleState, which needs a connected layer when a
			// flag changes.
			set
			{
				for(int i=0; i < value.Percents.Length; i++)
					SetRetracementFactor(i, value.Percents[i]);
				for(int i=0; i < value.DisplayLines.Length; i++)
					SetVisibleState(i, value.DisplayLines[i]);
				for(int i=0; i < value.LineColors.Length; i++)
					myRetracementLines[i].Color = value.LineColors[i];
				for(int i=0; i < value.LineWidths.Length; i++)
					myRetracementLines[i].Width = value.LineWidths[i];

				myControlLine1.Color = value.ControlLine1Color;
				myControlLine1.Width = value.ControlLine1Width;
				myControlLine2.Color = value.ControlLine2Color;
				myControlLine2.Width = value.ControlLine2Width;
				ExtendForever = value.ExtendForever;
				DisplayPercents = value.DisplayPercents;
				DisplayPrices = value.DisplayPrices;
			}
		}
		/// <summary>
		/// The getter hands out the static arrays themselves and the setter stores the given
		/// references, so arrays passed in or out are shared with the defaults rather than copied.
		/// </summary>
		internal static FibonacciExtensionProperties DefaultProperties
		{
			get
			{
				FibonacciExtensionProperties props = new FibonacciExtensionProperties();
				props.Percents = ourPercents;
				props.DisplayLines = ourVisibleRetracements;
				props.LineColors = ourRetracementColors;
				props.LineWidths = ourRetracementWidths;
				props.ControlLine1Color = ourControlLine1Color;
				props.ControlLine1Width = ourControlLine1Width;
				props.ControlLine2Color = ourControlLine2Color;
				props.ControlLine2Width = ourControlLine2Width;
				props.ExtendForever = ourExtendRetracementsForever;
				props.DisplayPrices = ourDisplayPrices;
				props.DisplayPercents = ourDisplayPercents;

				return props;
			}
			set
			{
				ourPercents = value.Percents;
				ourVisibleRetracements = value.DisplayLines;
				ourRetracementColors = value.LineColors;
				ourRetracementWidths = value.LineWidths;
				ourControlLine1Color = value.ControlLine1Color;
				ourControlLine1Width = value.ControlLine1Width;
				ourControlLine2Color = value.ControlLine2Color;
				ourControlLine2Width = value.ControlLine2Width;
				ourExtendRetracementsForever = value.ExtendForever;
				ourDisplayPrices = value.DisplayPrices;
				ourDisplayPercents = value.DisplayPercents;
			}
		}

		/// <summary>
		/// Each default array holds eight entries, one per retracement slot; ApplyDefault indexes
		/// the colour and width arrays by slot.
		/// </summary>
		internal static double[] ourPercents = new double[] { 0.0, 38.2, 50.0, 61.8, 100.0, 161.8, 33.3, 66.6};
		internal static bool[] ourVisibleRetracements = new bool[] {true, true, true, true, true, false, false, false};
		internal static Color[] ourRetracementColors = new Color[] {Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue};
		internal static int[] ourRetracementWidths = new int[] {1, 1, 1, 1, 1, 1, 1, 1};
		internal static bool ourDisplayControlLine = false;
		internal static Color ourControlLine1Color = Color.Green;
		internal static int ourControlLine1Width = 1;
		internal static Color ourControlLine2Color = Color.Green;
		internal static int ourControlLine2Width = 1;
		internal static bool ourDisplayPercents = true;
		internal static bool ourDisplayPrices = true;
		internal static bool ourExtendRetracementsForever = false;


		/// <summary>
		/// Names each visible level with its slot index appended directly, e.g. "Retracement
		/// Line3"; hidden levels are left out.
		/// </summary>
		public void GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("Control Line 1", myControlLine1);
			collection.Add("Control Line 2", myControlLine2);

			for(int i=0; i < myRetracementLines.Length; i++)
			{
				if(myVisibleRetracements[i])
					collection.Add("Retracement Line" + i, myRetracementLines[i]);
			}

		}

		[Serializable]
		private class MyControlLineDataSource : LineVisualObjectDataSource
		{
			readonly int myLine;
			public MyControlLineDataSource(int line)
			{
				myLine = line;
			}

#region LineVisualObjectDataSource Members

			public LineVisualObjectData GetData(LineItem vobj, LayerRenderingContext context)
			{
				FibonacciExtension feo = (FibonacciExtension)vobj.Owner;
				ControlPoint pt1 = feo.GetPoint(0);
				ControlPoint pt2 = feo.GetPoint(1);
				int x1 = context.DateTimeToXMid(pt1.GetDateTime());
				float y1 = context.ValueToY(pt1.GetValue());
				int x2 = context.DateTimeToXMid(pt2.GetDateTime());
				float y2 = context.ValueToY(pt2.GetValue());
				float y = context.ValueToY((myLine==0 ? pt1 : pt2).GetValue());

				LineVisualObjectData Result = new LineVisualObjectData(x1, y, x2, y, myLine==0, myLine==1);

				return Result;
			}

#endregion
		}

		[Serializable]
		private class MyVisualObjectDataSource : LineVisualObjectDataSource
		{
			readonly int myLineNo;
			int myExtendable;
			readonly FibonacciExtension myOwner;
			public MyVisualObjectDataSource(FibonacciExtension owner, int lineNo)
			{
				myOwner = owner;
				myLineNo = lineNo;
				myExtendable = 1;
			}

			/// <summary>
			/// Projects one level. The move dy is point 1 minus point 0, and the level value is
			/// point 2 plus dy times factor / 100. For example, start 100, end 120, anchor 110 and
			/// factor 61.8 give 110 + 20 x 0.618 = 122.36. The line runs horizontally at that value
			/// from point 1's time to point 2's time.
			/// </summary>
			public LineVisualObjectData GetData(LineItem vobj, LayerRenderingContext context)
			{
				FibonacciExtension feo = myOwner;
				// Points come from the line's owner, while the factor and display flags come from
				// myOwner.
				ControlPoints feoCPS = (ControlPoints)vobj.Owner;
				ControlPoint ptStart = feoCPS.GetPoint(0);
				ControlPoint ptEnd = feoCPS.GetPoint(1);
				ControlPoint ptAnchor = feoCPS.GetPoint(2);
				double dy = ptEnd.GetValue() - ptStart.GetValue();
				DateTime fixTime = ptEnd.GetDateTime();
				DateTime anchTime = ptAnchor.GetDateTime();
				float xFix = context.DateTimeToXMid(fixTime);
				float xAnch = context.DateTimeToXMid(anchTime);
				double Factor = myOwner.GetRetracementFactor(myLineNo);
				double Value = ptAnchor.GetValue() + (dy * Factor / 100.0);
				float yFix = context.ValueToY(Value);
                
				LineVisualObjectData Result = new LineVisualObjectData(xFix, yFix, xAnch, yFix, false, myLineNo == 0);

				// Text combines the formatted price and the percentage as enabled, e.g. "122.36
				// (61.8%)", price only, or "61.8%". Factor.ToString uses the current culture.
				if(feo.DisplayPrices || feo.DisplayPercents)
				{
					string pricetext = "";
					// Uses the Layer property, so a LayerProvider, when set, decides which value
					// scale formats the price.
					FormatDefinition fd = myOwner.Layer.ValueScale.GetFormatDef();

					if(feo.DisplayPrices)
					{
						if(feo.DisplayPercents)
							pricetext = fd.Format(Value) + " (" + Factor.ToString() + "%)";
						else
							pricetext = fd.Format(Value);
					}
					else if(feo.DisplayPercents)
					{
						pricetext = Factor.ToString() + "%";
					}

					Result.LineText = pricetext;
				}

				return Result;
			}

			public int ExtendForever
			{
				get { return myExtendable; }
				set { myExtendable = value; }
			}
		}

#region DataPointInfoProvider Members

		/// <summary>
		/// Ignores the time argument, because the levels are horizontal. For each visible slot it
		/// reports a label such as "Ret 61.8%" and the price from the same formula used for
		/// drawing, or "n/a" when Value.IsDefined rejects the price.
		/// </summary>
		public DataPointInfo[] GetInfoFor(DateTime t)
		{
			Color lc = myRetracementLines[0].Color;
			FormatDefinition format = myLayer.ValueScale.GetFormatDef();
			ArrayList Result = new ArrayList();

			for(int i=0; i < myRetracementLines.Length; i++)
			{
				LineItem item = myRetracementLines[i];
				if(myVisibleRetracements[i])
				{
					double val = myControlPoints[2].GetValue();
					double diff = myControlPoints[1].GetValue() - myControlPoints[0].GetValue();
					double price = (myPercentRates[i] * diff / 100.0) + val;
					lc = item.Color;

					string text = (Value.IsDefined(price) ? format.Format(price) : "n/a");
					Result.Add(new DataPointInfo("Ret " + myPercentRates[i] + "%", text, lc));
				}
			}

			return (DataPointInfo[])Result.ToArray(typeof(DataPointInfo));
		}

#endregion

#region ObjectWithLayerProvider Members

		public LayerProvider LayerProvider
		{
			get { return myLayerProvider; }
			set { myLayerProvider = value; }
		}

#endregion

#region Annotation Members

		/// <summary>
		/// Applies the defaut.
		/// </summary>		
		public virtual void ApplyDefault()
		{
			// Clones the default arrays so editing this instance's percentages or visibility
			// leaves the defaults alone.
			myPercentRates = ourPercents == null ? null : (double[])ourPercents.Clone();
			myVisibleRetracements = ourVisibleRetracements == null ? null : (bool[])ourVisibleRetracements.Clone();

			myControlLine1.Color = ourControlLine1Color;
			myControlLine1.Width = ourControlLine1Width;
			myControlLine2.Color = ourControlLine2Color;
			myControlLine2.Width = ourControlLine2Width;

			myDisplayPercents = ourDisplayPercents;
			myDisplayPrices = ourDisplayPrices;
			myExtendRetracementsForever = ourExtendRetracementsForever;
			
			for(int i=0; i < myRetracementLines.Length; i++)
			{
				myRetracementLines[i].Color = ourRetracementColors[i];
				myRetracementLines[i].Width = ourRetracementWidths[i];
				// Extension is assigned directly rather than through the ExtendForever setter,
				// whose change check compares against the field set just above.
				myRetracementLines[i].Extension = (myExtendRetracementsForever ? LineExtension.ThroughPoint2 : LineExtension.None);
				myRetracementLines[i].VisibleText = true;
			}
		}

		/// <summary>
		/// Writes the static defaults in a fixed sequence; LoadSettings reads them back by
		/// position, so both lists must keep the same order and types.
		/// </summary>
		private static void SaveSettings(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter h = new HierarchicalWriteAdapter(formatter, stream);
			h.Serialize(ourPercents, "Percents");
			h.Serialize(ourVisibleRetracements, "VisibleRetracement");
			h.Serialize(ourRetracementColors, "RetracementColor");
			h.Serialize(ourRetracementWidths, "RetracementWidths");
			h.Serialize(ourDisplayControlLine, "DisplayControlLine");
			h.Serialize(ourControlLine1Color, "ControlLine1Color");
			h.Serialize(ourControlLine1Width, "ControlLine1Width");
			h.Serialize(ourControlLine2Color, "ControlLine2Color");
			h.Serialize(ourControlLine2Width, "ControlLine2Width");
			h.Serialize(ourDisplayPercents, "DisplayPercents");
			h.Serialize(ourDisplayPrices, "DisplayPrices");
			h.Serialize(ourExtendRetracementsForever, "ExtendRetracementForever");
			
			h.Flush();
		}
		
		private static void LoadSettings(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter h = new HierarchicalReadAdapter(formatter, stream);
			ourPercents = (double[])h.Deserialize();
			ourVisibleRetracements = (bool[])h.Deserialize();
			ourRetracementColors = (Color[])h.Deserialize();
			ourRetracementWidths = (int[])h.Deserialize();
			ourDisplayControlLine = (bool)h.Deserialize();
			ourControlLine1Color = (Color)h.Deserialize();
			ourControlLine1Width = (int)h.Deserialize();
			ourControlLine2Color = (Color)h.Deserialize();
			ourControlLine2Width = (int)h.Deserialize();
			ourDisplayPercents = (bool)h.Deserialize();
			ourDisplayPrices = (bool)h.Deserialize();
			ourExtendRetracementsForever = (bool)h.Deserialize();
		}

		/// <summary>
		/// Restores the same values the static field initializers assign.
		/// </summary>
		private static void ResetSettings()
		{
			ourPercents = new double[] { 0.0, 38.2, 50.0, 61.8, 100.0, 161.8, 33.3, 66.6};
			ourVisibleRetracements = new bool[] {true, true, true, true, true, false, false, false};
			ourRetracementColors = new Color[] {Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue};
			ourRetracementWidths = new int[] {1, 1, 1, 1, 1, 1, 1, 1};
			ourDisplayControlLine = false;
			ourControlLine1Color = Color.Green;
			ourControlLine1Width = 1;
			ourControlLine2Color = Color.Green;
			ourControlLine2Width = 1;
			ourDisplayPercents = true;
			ourDisplayPrices = true;
			ourExtendRetracementsForever = false;
		}
		
		#endregion
	}
}
