/*
 * Defines the chart annotation tools: a catalogue of named tool descriptors, a factory that builds
 * tools by reflection and turns them to and from text, and a base class that turns mouse and key
 * input into chart actions. A saved tool is written as its assembly-qualified type name, a '|',
 * and the tool's own SaveToString text; CreateChartTool reverses this. SelectionTool picks,
 * deletes and drags objects found by the context's hit test. ChartLine subclasses place new lines
 * by press, drag and release, and submit undo steps through the shared IChartContext.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
namespace DalleZo.Avalanche.OptionSource
{
    /// <summary>
    /// Pairs a display name and icon with the tool type that the factory instantiates; the image is
    /// cloned, so this object holds its own copy and a null image throws at construction.
    /// </summary>
    public class ChartToolInfo {
		private Image myImage;
		private string myName;
		
		private Type myToolType;
		public ChartToolInfo (string name, Image image, Type toolType) {
			myName = name;
			myImage = (Image) image.Clone ();
			myToolType = toolType;
		}
		
		public string Name {
			get {return myName;}
		}

		public Image Image {
			get {return myImage;}
		}

		public Type ToolType {
			get { return myToolType;}
		}
	}
	
	public class OSChartTools {
		public static readonly ChartToolInfo Selection = new ChartToolInfo ("Selection", AvalancheResources.AvalancheImages.Annotations.SelectionTool, typeof (SelectionTool));
		public static readonly ChartToolInfo Line = new ChartToolInfo ("Line", AvalancheResources.AvalancheImages.Annotations.LineTool, typeof (TwoPointLine));
		public static readonly ChartToolInfo Ray = new ChartToolInfo ("Ray", AvalancheResources.AvalancheImages.Annotations.RayTool, typeof (RayLine));
		public static readonly ChartToolInfo HorizontalLine = new ChartToolInfo ("Level Line", AvalancheResources.AvalancheImages.Annotations.LevelLineTool, typeof (HorizontalLine));
		public static readonly ChartToolInfo VerticalLine = new ChartToolInfo ("Vertical Line", AvalancheResources.AvalancheImages.Annotations.VerticalLineTool, typeof (VerticalLine));
		public static readonly ChartToolInfo ZeroLine = new ChartToolInfo ("Zero Line", AvalancheResources.AvalancheImages.Annotations.LevelLineTool, typeof (ZeroLine));
		public static readonly ChartToolInfo TextTool = new ChartToolInfo ("Text tool", AvalancheResources.AvalancheImages.Annotations.TextTool, typeof (TextTool));
		
		/// <summary>
		/// ZeroLine is left out here but kept in AllWithInternalOnes, so name lookups, the name
		/// list and IsOSChartTool do not see it.
		/// </summary>
		public static readonly ChartToolInfo[] All = new ChartToolInfo[] {Selection, Line, Ray, HorizontalLine, VerticalLine, TextTool};
		
		public static readonly ChartToolInfo[] AllWithInternalOnes = new ChartToolInfo[] {Selection, Line, Ray, HorizontalLine, VerticalLine, ZeroLine, TextTool};

		/// <summary>
		/// ChartToolInfo does not override Equals, so this is a reference match against the static
		/// instances; an equal-looking new ChartToolInfo returns false.
		/// </summary>
		public static bool IsOSChartTool (ChartToolInfo ctInfo) {
			foreach (ChartToolInfo ci in All)
				if (ci.Equals (ctInfo))
					return true;
			return false;
		}
		
		/// <summary>
		/// Matching ignores case by upper-casing both sides with the invariant culture, so "level
		/// line" finds HorizontalLine; a null name throws, and no match returns null.
		/// </summary>
		public static ChartToolInfo GetChartToolInfoByName (string name) {
			foreach (ChartToolInfo ci in All) {
				if (ci.Name.ToUpper (System.Globalization.CultureInfo.InvariantCulture) == name.ToUpper (System.Globalization.CultureInfo.InvariantCulture))
					return ci;
			}
			
			return null;
		}
		
		public static string[] GetChartToolNames () {
			string[] toolNames = new string[All.Length];
			for (int i = 0; i < All.Length; i++) {
				toolNames[i] = All [i].Name;
			}
			return toolNames;
		}
	}
	
	public class ChartToolFactory {
		/// <summary>
		/// Returns null when toolType has no public constructor taking (IChartContext,
		/// VoidFunction).
		/// </summary>
		public static IChartTool CreateChartTool (Type toolType, 
		                                           string toolContent, 
		                                           IChartContext chartContext, 
		                                           VoidFunction cancelThisTool, 
		                                           bool setActiveTool) {
			System.Reflection.ConstructorInfo cntrInfo = toolType.GetConstructor (new Type [] {typeof(IChartContext), typeof (VoidFunction)});

			IChartTool res = null;
			
			if (cntrInfo != null) {
				res = (IChartTool) cntrInfo.Invoke (new object [] {chartContext, cancelThisTool});
				// The tool becomes the context's active tool before its saved content is restored,
				// and Active is set last, so restored state cannot leave Active differing from
				// setActiveTool.
				if (setActiveTool && chartContext != null)
					chartContext.ActiveTool = res;
				
				if (toolContent != null)
					res.RestoreFromString (toolContent);
				
				res.Active = setActiveTool;
			}
			
			return res;
		}
		
		public static IChartTool CreateChartTool (string fromString, IChartContext chartContext, VoidFunction cancelThisTool, bool setActiveTool) {
			if (fromString == null)
				return null;
			// The split is capped at two parts, so a '|' inside the tool's own content stays in
			// the second part; a string with no '|' yields one part and null.
			string[] toolStrAll = fromString.Split (new Char[] {'|'}, 2);
			if (toolStrAll.Length != 2)
				return null;
				
			// Type.GetType returns null for an unknown name, and then null is returned.
			Type toolType = Type.GetType (toolStrAll [0]);
			if (toolType == null)
				return null;
			return CreateChartTool (toolType, toolStrAll [1], chartContext, cancelThisTool, setActiveTool);
		}
		
		public static string ChartToolToString (IChartTool chartTool) {
			if (chartTool == null)
				return null;
			// For a tool whose SaveToString returns null, concatenation gives "TypeName|", which
			// reads back as empty content rather than null.
			return chartTool.GetType ().AssemblyQualifiedName + "|" + chartTool.SaveToString ();
		}
	}

	/// <summary>
	/// Gives every tool no-op input and paint hooks, null save text and null cursor, plus Escape
	/// handling and value snapping that subclasses build on.
	/// </summary>
	public class ChartToolBase : IChartTool {
		protected IChartContext myChartContext;
		protected VoidFunction myCancelThisTool;
		protected bool myIsToolActive;
		protected bool myVisible = true;
		protected string myToolName = "";

		/// <summary>
		/// Throws for a null context, so tools built on this base always have one and later calls
		/// through myChartContext are not null-checked.
		/// </summary>
		public ChartToolBase (IChartContext chartContext, VoidFunction cancelThisTool) {
			if (chartContext == null)
				throw (new ChartException ("Valid ChartContext expected"));
			myChartContext = chartContext;
			myCancelThisTool = cancelThisTool;
		}

		#region IChartTool Members

		public virtual bool Active {
			get { return myIsToolActive; }
			set { myIsToolActive = value; }
		}

		public bool Visible {
			get { return myVisible; }
			set { myVisible = value; }
		}

		public virtual void OnKeyDown (KeyEventArgs e) {
			
		}

		public virtual void OnKeyPress (KeyPressEventArgs e) {
			// Character 27 is Escape: it deactivates the tool and then lets the owner cancel it
			// through the callback, if one was given.
			if (e.KeyChar == 27) {
				Active = false;
				if (myCancelThisTool != null)
					myCancelThisTool ();
			}
		}

		public virtual void OnMouseDown (MouseEventArgs e) {
			
		}

		public virtual void OnMouseMove (MouseEventArgs e) {
			
		}

		public virtual void OnMouseUp (MouseEventArgs e) {
			
		}

		public virtual void OnDoubleClick (EventArgs e) {
			
		}

		public virtual void PlotAreaPaintHook(Graphics g, IChartMeasures measures) {
			
		}

		public virtual void XAxisPaintHook (Graphics g, IChartMeasures measures) {
			
		}

		public virtual void YAxisPaintHook (Graphics g, IChartMeasures measures) {
			
		}

		public virtual Cursor GetCursor (object target, MouseEventArgs e) {
			return null;
		}

		public virtual string SaveToString () {
			return null;
		}

		public virtual void RestoreFromString (string str) {
			
		}

		/// <summary>
		/// Rounds newValue to the nearest refValue + k*minStep, with halves going up. For refValue
		/// 10, minStep 2 and newValue 13.4: shift 3.4, floor(1.7) is 1 but floor(4.4/2) is 2, so
		/// the result is 14.
		/// </summary>
		private double NewDiscreteValue (double refValue, double minStep, double newValue) {
			double shift = newValue - refValue;
			double add = minStep;

			// Snaps to the nearest multiple of minStep from refValue, rounding half upward.
			// With refValue 0, minStep 0.5 and newValue 1.3, shift/minStep floors to 2, and
			// (1.3+0.25)/0.5 also floors to 3? No: 1.55/0.5 = 3.1 floors to 3, so the result is
			// 1.5. For 1.2, 1.45/0.5 floors to 2, giving 1.0.
			if (Math.Floor (shift / minStep) != Math.Floor ((shift + add / 2) / minStep)) {
				return refValue + Math.Floor ((shift + add / 2) / minStep) * minStep;
			}
			return refValue + Math.Floor ((shift) / minStep) * minStep;
		}

		/// <summary>
		/// Maps a pixel point to chart values, flipping Y against the Y axis client height because
		/// pixel Y grows downward. DiscreteValues snaps each axis to its formatter's step unless
		/// that step is zero. DefinedValues moves only x to the closest x among all series and
		/// leaves y at the mouse value.
		/// </summary>
		protected PointData CalculateNewValue (Point pos, EDataInfoValueEvaluation valueEvaluationType) {
			PointData res = new PointData(myChartContext.Measures.XToValue (pos.X),
				myChartContext.Measures.YToValue (myChartContext.YAxis.ClientSize.Height - pos.Y));

			if (valueEvaluationType == EDataInfoValueEvaluation.DiscreteValues) {
				if (myChartContext.Settings.XAxisSettings.ValueFormatter.MinimalStep != 0)
					res.x = NewDiscreteValue (myChartContext.Settings.XAxisSettings.ValueFormatter.ReferenceValue,
					                          myChartContext.Settings.XAxisSettings.ValueFormatter.MinimalStep,
					                          res.x);
				if (myChartContext.Settings.YAxisSettings.ValueFormatter.MinimalStep != 0)
					res.y = NewDiscreteValue (myChartContext.Settings.YAxisSettings.ValueFormatter.ReferenceValue,
					                          myChartContext.Settings.YAxisSettings.ValueFormatter.MinimalStep,
					                          res.y);
			}
			else if (valueEvaluationType == EDataInfoValueEvaluation.DefinedValues) {
				double minDist = double.MaxValue;
				// With no series headers the nearest point stays res, so x is left unchanged.
				PointData nearestPoint = res;
				foreach (IChartSeriesHeader igm in myChartContext.SeriesHeadersManager.GetSeriesHeaders ())
				{
					IChartSeries s = igm.ChartSeries;
					
					PointData pd = s.GetClosestXValue(res.x, myChartContext);
					double dist = Math.Abs (res.x - pd.x);
					if (dist < minDist) {
						minDist = dist;
						nearestPoint = pd;
					}
				}
				
				if (res.x != nearestPoint.x)
					res.x = nearestPoint.x;
			}
			
			return res;
		}

		#endregion
	}

	public class SelectionTool : ChartToolBase {
		private bool myDnDInProgress;
		private bool myReadyForDnD;
		private object myDnDObject;
		private Point myStartDnDPoint = Point.Empty;
		
		public SelectionTool (IChartContext chartContext, VoidFunction cancelThisTool) : base (chartContext, cancelThisTool) {}
		
		public override void OnKeyDown (KeyEventArgs e) {
			base.OnKeyDown (e);
			// A permanent object is only hidden; any other visual object is removed from the
			// manager. In both cases the selection is cleared first and one undo step is recorded.
			if (e.KeyCode == Keys.Delete && myChartContext.SelectionManager.SelectedObject != null && myChartContext.SelectionManager.SelectedObject is IVisualObject) {
				IVisualObject vo = (IVisualObject) myChartContext.SelectionManager.SelectedObject;
				myChartContext.SelectionManager.SelectedObject = null;
				if (vo is IPermanentObject)
					vo.Visible = false;
				else
					myChartContext.VisualObjectManager.RemoveVisualObject (vo);
				myChartContext.SubmitUndo ("Delete object");
			}
		}

		public override void OnMouseDown (MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				object target = myChartContext.VisualObjectManager.HitTest (new Point (e.X, e.Y));
				// Only arms a drag; the object is not selected and nothing moves until the mouse
				// passes the system drag threshold in OnMouseMove.
				if (target != null && target is IChartDnDParent) {
					myStartDnDPoint = new Point (e.X, e.Y);
					myReadyForDnD = true;
					myDnDObject = target;
				}
			}
		}
		
		public override void OnMouseMove (MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				if (myDnDInProgress && myDnDObject is IChartDnDParent) {
					((IChartDnDParent) myDnDObject).DragOverParent (this, new Point (e.X, e.Y));
				}
				else if (myReadyForDnD) {
					// The drag starts once movement on either axis reaches
					// SystemInformation.DragSize, so small jitter during a click still counts as a
					// click.
					if (Math.Abs (myStartDnDPoint.X - e.X) >= SystemInformation.DragSize.Width || Math.Abs (myStartDnDPoint.Y - e.Y) >= SystemInformation.DragSize.Height) {
						myDnDInProgress = true;
						((IChartDnDParent) myDnDObject).StartDrag (this, myStartDnDPoint);
						((IChartDnDParent) myDnDObject).DragOverParent (this, new Point (e.X, e.Y));
						// The dragged object is selected as soon as the drag begins, not only when
						// it ends.
						myChartContext.SelectionManager.SelectedObject = myDnDObject;
					}
				}
			}
		}
		
		public override void OnMouseUp (MouseEventArgs e) {
			if (e.Button == MouseButtons.Left && myDnDInProgress && myDnDObject is IChartDnDParent) {
				((IChartDnDParent) myDnDObject).EndDrag (this, new Point (e.X, e.Y));
				myChartContext.SelectionManager.SelectedObject = myDnDObject;
			}
			else {
				// Any release that is not the end of a left drag, right releases included, re-runs
				// the hit test; a tool under the pointer first gets the mouse-up, and empty space
				// selects the plot area.
				object target = myChartContext.VisualObjectManager.HitTest (new Point (e.X, e.Y));
				if (target != null) {
					if (target is IChartTool)
						((IChartTool) target).OnMouseUp (e);
					myChartContext.SelectionManager.SelectedObject = target;
				}
				else {
					myChartContext.SelectionManager.SelectedObject = myChartContext.PlotArea;
				}
			}
			
			// Drag state is cleared on every release, so each press has to arm a new drag.
			myDnDInProgress = false;
			myReadyForDnD = false;
			myDnDObject = null;
			myStartDnDPoint = Point.Empty;
		}

		public override void OnDoubleClick (EventArgs e) {
			if (myChartContext.SelectionManager.SelectedObject is IChartToolWithPropertyDialog)
				((IChartToolWithPropertyDialog) myChartContext.SelectionManager.SelectedObject).ExecChartToolPropertyDialog ();
		}

		/// <summary>
		/// Returns null outside the plot area. While a press has armed a drag on a tool, that tool
		/// chooses the cursor even if the pointer has left it; series headers get the default
		/// cursor.
		/// </summary>
		public override Cursor GetCursor (object target, MouseEventArgs e) {
			if (target is ChartPlotArea) {
				if (e == null)
					return Cursors.Default;
				if (myDnDObject != null && myDnDObject is IChartTool) {
					return ((IChartTool) myDnDObject).GetCursor (target, e);
				}
				object t = myChartContext.VisualObjectManager.HitTest (new Point (e.X, e.Y));
				if (t != null) {
					if (t is IChartSeriesHeader)
						return Cursors.Default;
					else if (t is IChartTool)
						return ((IChartTool)t).GetCursor (target, e);
				}
			}
			
			return null;
		}
	}
	
	/// <summary>
	/// Works in two roles: the tool instance the user holds makes new lines, and each line added to
	/// the chart is a separate instance made by CreateNewLine that is placed and dragged through
	/// SetNewPosition.
	/// </summary>
	public abstract class ChartLine : ChartToolBase, IVisualObject, IChartDnDParent {

		protected Point myCurrentPosition = Point.Empty;
		protected PointData myCurrentValue = PointData.Empty;
		protected Color myColor;
		protected DashStyle myStyle;
		protected string myText = "";
		protected ChartLine myNewLine;
		
		public ChartLine(IChartContext chartContext, VoidFunction cancelThisTool) : base (chartContext, cancelThisTool) { } 

		protected abstract ChartLine CreateNewLine ();

		public override Cursor GetCursor (object target, MouseEventArgs e) {
			if (target is ChartPlotArea && (! (myChartContext.ActiveTool is SelectionTool)))
				return Cursors.Cross;
			return Cursors.Default;
		}
		
		public abstract bool HitTest (Point pos);
		
		/// <summary>
		/// The line is added to the visual object manager on press, so it is drawn and moves with
		/// the mouse before the release.
		/// </summary>
		public override void OnMouseDown (MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				myNewLine = CreateNewLine ();
				myNewLine.SetNewPosition (new Point(e.X, e.Y));
				myChartContext.VisualObjectManager.AddVisualObject (myNewLine);
			}
		}
		
		PointData myOldValue;
		
		public override void OnMouseUp (MouseEventArgs e) {
			// A right release drops the line being placed; if none is pending, it asks the owner
			// to cancel the tool.
			if (e.Button == MouseButtons.Right) { // currently means `cancel'
				if (myNewLine != null) {
					myChartContext.VisualObjectManager.RemoveVisualObject (myNewLine);
					myNewLine = null;
				}
				else
					if (myCancelThisTool != null)
						myCancelThisTool ();
					
			}
			// Undo is recorded only for a placement that is still pending here; after a
			// right-button discard myNewLine is already null, so nothing is recorded.
			if (myIsToolActive && myNewLine != null)
				myChartContext.SubmitUndo ("Add new " + myToolName + " to the chart");
			myNewLine = null;
		}
		
		public override void OnMouseMove (MouseEventArgs e) {
			if (myIsToolActive && myNewLine != null)
				myNewLine.SetNewPosition (new Point (e.X, e.Y));
		}
		
		/// <summary>
		/// The chart value is recomputed from the pixel, with the same Y flip as CalculateNewValue,
		/// and the context is invalidated only when the pixel position actually changes.
		/// </summary>
		public virtual void SetNewPosition (Point newPos) {
			if (myCurrentPosition != newPos) {
				myCurrentPosition = newPos;
				myCurrentValue = new PointData (
					myChartContext.Measures.XToValue (myCurrentPosition.X),
					myChartContext.Measures.YToValue (myChartContext.YAxis.ClientSize.Height - myCurrentPosition.Y));
				myChartContext.InvalidateContext();
			}
		}
		
		/// <summary>
		/// The five fields are written in a fixed order that RestoreFromString reads back in the
		/// same order, so adding or moving a field means changing both methods.
		/// </summary>
		public override string SaveToString () {
			HierarchicalXmlFormatter xmlAssembler = new HierarchicalXmlFormatter ();
			xmlAssembler.BeginWrite ();
			xmlAssembler.Serialize (myCurrentValue, "CurrentValue");
			xmlAssembler.Serialize (myColor, "Color");
			xmlAssembler.Serialize (myStyle, "Style");
			xmlAssembler.Serialize (myText, "Text");
			xmlAssembler.Serialize (myVisible, "Visible");
			xmlAssembler.EndWrite ();
			return xmlAssembler.ContentAsXml;
		}
		
		public override void RestoreFromString (string str) {
			HierarchicalXmlFormatter xmlRestorer = new HierarchicalXmlFormatter ();
			xmlRestorer.BeginRead (str);
			// Only the value is required; a failure while reading any later field is swallowed, so
			// fields read before it take their new values and the rest keep their current ones.
			myCurrentValue = (PointData) xmlRestorer.Deserialize ();
			try {
				myColor = (Color) xmlRestorer.Deserialize ();
				myStyle = (DashStyle) xmlRestorer.Deserialize ();
				myText = (string) xmlRestorer.Deserialize ();
				myVisible = (bool) xmlRestorer.Deserialize ();
			}
			catch (Exception) {
			}
			xmlRestorer.EndRead ();
			// The pixel position is not stored; it is rebuilt from the restored value through the
			// chart's current measures.
			myCurrentPosition = myChartContext.Measures.ValueToPoint (myCurrentValue);
		}

		#region IChartDnDParent Members

		/// <summary>
		/// Keeps the value at drag start so EndDrag can tell whether the drop moved the line.
		/// </summary>
		public virtual void StartDrag (object sender, Point pos) {
			myOldValue = myCurrentValue;
		}

		public virtual void EndDrag (object sender, Point pos) {
			SetNewPosition (pos);
			// A drop that ends at the starting value records no undo step.
			if (myCurrentValue != myOldValue) {
				myChartContext.SubmitUndo ("Move object");
			}
		}

		public virtual void DragOverParent (object sender, Point pos) {
			SetNewPosition (pos);
		}
		#endregion

		#region IChartDnDParent Members


		public virtual void DragPaintHook (object sender, Graphics g, Rectangle clipRect) {
			// nothing
		}

		#endregion
	}
}
