/*
 * Selection and editing tool for a chart. Mouse hits are tested in a fixed order: first a visual
 * object in the layer group, then a time-scale object, then the layer group itself. The result
 * goes to a selection manager, sets the cursor and routes double-clicks to a properties-dialog
 * event. Dragging a control-point object uses private fields: OnDragStart sets them, OnDrag reads
 * them, and OnDragEnd or OnDragInterrupted clears them. OnDragEnd also records the move as an
 * undoable action. Holding Ctrl when a drag starts moves a copy instead of the original, and
 * Escape ends a drag of a visual object.
 */
namespace DalleZo.Avalanche.Charts
{
	using System;
	using System.Drawing;
	using DalleZo.Utility;
	using DalleZo.Utility.Undo;
	using System.Windows.Forms;


	/// <summary>
	/// Falls back to the base scrolling and scaling tool whenever the pointer is not over a
	/// selectable object, so empty chart area keeps the base behaviour.
	/// </summary>
	public class SelectionTool : ChartScrollingAndScalingTool
	{
		/// <summary>
		/// While the base class is dragging a layer, the cursor is left entirely to the base.
		/// Otherwise any hit object gives an arrow, and only empty area asks the base for its
		/// cursor.
		/// </summary>
		protected override void SetLayerGroupCursor(LayerGroup layerGroup, MouseEventArgs args)
		{
			if (IsLayerDragInProgress)
			{
				base.SetLayerGroupCursor(layerGroup, args);
				return;
			}

			// Visual objects are tested before time-scale objects, the same priority that OnClick
			// and OnDragStart use.
			VisualObject visualObject = layerGroup.GetObjectAt(args.X, args.Y);
			if (visualObject != null)
			{
				layerGroup.Cursor = Cursors.Arrow;
				return;
			}

			DalleZo.Avalanche.Charts.TimeScaleObject t_object=layerGroup.GetTimeScaleObjectAt(args.X, args.Y);
			if(t_object!=null)
			{
				layerGroup.Cursor = Cursors.Arrow;
				return;
			}

			// not over any object - set the correct cursor
			// set cursor via base class
			base.SetLayerGroupCursor(layerGroup, args);
		}
		/// <summary>
		/// Static, so the CreatorType set through any SelectionTool instance is seen by every
		/// instance.
		/// </summary>
		static Type myCreatorType;

		/// <summary>
		/// The base handles the click first. Then left and right buttons both select the first hit
		/// in priority order: visual object, then time-scale object, and finally the layer group
		/// itself when nothing else is under the pointer.
		/// </summary>
		public override void OnClick(LayerGroup layerGroup, MouseEventArgs args)
		{
			base.OnClick(layerGroup, args);
			if ((args.Button == MouseButtons.Left)||(args.Button ==MouseButtons.Right))
			{
				VisualObject visualObject = layerGroup.GetObjectAt(args.X, args.Y);
				if (visualObject != null)
				{
					mySelectionManager.SelectedObject = visualObject;
					return;
				}

				DalleZo.Avalanche.Charts.TimeScaleObject t_object=layerGroup.GetTimeScaleObjectAt(args.X, args.Y);
				if(t_object!=null)
				{
					mySelectionManager.SelectedObject = t_object;
					return;
				}

				mySelectionManager.SelectedObject = layerGroup;
			}
		}
		/// <summary>
		/// Raised with the object whose properties dialog is wanted; the null check before each
		/// raise means nothing happens when there are no subscribers.
		/// </summary>
		public event ObjectWithAPropertiesDialogDoubleClickedHandler ObjectWithAPropertiesDialogDoubleClicked;
		/// <summary>
		/// Raises the event only when the time-scale object implements ObjectWithAPropertiesDialog;
		/// any other object or null is ignored.
		/// </summary>
		public override void OnDoubleClick(DalleZo.Avalanche.Charts.TimeScaleObject timeScaleObject, MouseEventArgs args)
		{
			if (timeScaleObject!=null)
			{
				if (timeScaleObject is DalleZo.Utility.ObjectWithAPropertiesDialog)
				{
					DalleZo.Utility.ObjectWithAPropertiesDialog objectWithAPropertiesDialog = timeScaleObject as DalleZo.Utility.ObjectWithAPropertiesDialog;

					if (ObjectWithAPropertiesDialogDoubleClicked != null)
					{
						ObjectWithAPropertiesDialogDoubleClicked(objectWithAPropertiesDialog);
					}
				}
			}
		}
		/// <summary>
		/// A layer object that implements the dialog interface is passed as is. Otherwise the event
		/// gets its single visual object, if that object implements the interface.
		/// </summary>
		public override void OnDoubleClick(LayerObject layerObject, MouseEventArgs args)
		{
			if (layerObject != null)
			{
				if (layerObject is DalleZo.Utility.ObjectWithAPropertiesDialog)
				{
					DalleZo.Utility.ObjectWithAPropertiesDialog objectWithAPropertiesDialog = layerObject as DalleZo.Utility.ObjectWithAPropertiesDialog;

					if (ObjectWithAPropertiesDialogDoubleClicked != null)
					{
						ObjectWithAPropertiesDialogDoubleClicked(objectWithAPropertiesDialog);
					}
				}
				else
				{
					// object has to be owner of one of the visual objects
					VisualObject[] arr = layerObject.GetVisualObjects();
					// A layer object with zero or two or more visual objects raises nothing,
					// because the intended target would be ambiguous.
					if (arr.Length == 1)
					{
						if (arr[0] is DalleZo.Utility.ObjectWithAPropertiesDialog)
						{
							DalleZo.Utility.ObjectWithAPropertiesDialog objectWithAPropertiesDialog = arr[0] as DalleZo.Utility.ObjectWithAPropertiesDialog;

							if (ObjectWithAPropertiesDialogDoubleClicked != null)
							{
								ObjectWithAPropertiesDialogDoubleClicked(objectWithAPropertiesDialog);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Only the left button counts. A hit visual object is mapped to its owner layer object and
		/// sent through the overload above. Empty area does nothing here, unlike OnClick, which
		/// selects the layer group.
		/// </summary>
		public override void OnDoubleClick(LayerGroup layerGroup, MouseEventArgs args)
		{
			if (args.Button == MouseButtons.Left)
			{
				VisualObject visualObject = layerGroup.GetObjectAt(args.X, args.Y);
				if (visualObject != null)
				{
					LayerObject layerObject = visualObject.Owner;
					OnDoubleClick(layerObject, args);
					return;
				}

				DalleZo.Avalanche.Charts.TimeScaleObject t_object = layerGroup.GetTimeScaleObjectAt(args.X, args.Y);
				if (t_object != null)
				{
					OnDoubleClick(t_object, args);
					return;
				}
			}
		}
		/// <summary>
		/// Both mouse buttons select the value scale, after the base click handling.
		/// </summary>
		public override void OnClick(ValueScale valueScale, MouseEventArgs args)
		{
			base.OnClick(valueScale, args);
			if ((args.Button == MouseButtons.Left)||(args.Button ==MouseButtons.Right))
			{
				mySelectionManager.SelectedObject = valueScale;
			}
		}

		/// <summary>
		/// Both mouse buttons select the time scale, after the base click handling.
		/// </summary>
		public override void OnClick(TimeScale timeScale, MouseEventArgs args)
		{
			base.OnClick(timeScale, args);
			if ((args.Button == MouseButtons.Left)||(args.Button ==MouseButtons.Right))
			{
				mySelectionManager.SelectedObject = timeScale;
			}
		}
		/// <summary>
		/// Character 27 is Escape. Only a visual-object drag reacts to it; a time-scale-object drag
		/// is not ended here.
		/// </summary>
		public override void OnKeyPress(LayerGroup layerGroup, KeyPressEventArgs k)
		{
			if (k.KeyChar == (char)27)
			{
				if (myMoveVisualObject)
				{
					// Cursor.Position is in screen coordinates, so it is converted to the host
					// control's client coordinates before building synthetic mouse arguments.
					Point mousePointer = ((Control)layerGroup.Host).PointToClient(Cursor.Position);
					// Ends the drag through the normal OnDragEnd path, so the move made so far is
					// kept and recorded in the undo buffer. OnMouseMove then refreshes the cursor
					// for the new state.
					OnDragEnd(layerGroup, new MouseEventArgs(MouseButtons.None, 0, mousePointer.X, mousePointer.Y, 0));
					OnMouseMove(layerGroup, new MouseEventArgs(MouseButtons.None, 0, mousePointer.X, mousePointer.Y, 0));
					k.Handled = false;

				}
			}
			
			base.OnKeyPress(layerGroup, k);
		}
		/// <summary>
		/// Hand is shown on entry until the next OnMouseMove recomputes the cursor.
		/// </summary>
		public override void OnMouseEnter(LayerGroup layerGroup, EventArgs args)
		{
			layerGroup.Cursor = Cursors.Hand;
		}
		/// <summary>
		/// Possible positions of the cursor to be evaluated : Option is that cursor is over a ControlPoint-Object
		/// </summary>
		public override void OnMouseMove(LayerGroup layerGroup, MouseEventArgs args)
		{

			// During a visual-object drag, hit testing is skipped and the cursor follows the drag
			// mode. It is a cross when a single control point is being stretched (index 0 or
			// above), and an arrow for a whole-object move or any other owner.
			if (myMoveVisualObject)
			{
				VisualObject visualObject = mySelectionManager.SelectedObject as VisualObject;
				if (visualObject != null)
				{
					ControlPoints controlPointVisual = visualObject.Owner as ControlPoints;
					if (controlPointVisual != null)
					{
						if (myStretchingPoint > -1)
						{
							layerGroup.Cursor = Cursors.Cross;
						}
						else
						{
							layerGroup.Cursor = Cursors.Arrow;
						}
						return;
					}
					else
					{
						layerGroup.Cursor = Cursors.Arrow;
						return;
					}
				}
			}
			// Outside a drag, a cross appears only over a control point of the control-point
			// object that is already selected. That object may be selected either as one of its
			// visual objects or as the layer object itself; every other hit shows an arrow.
			VisualObject v = layerGroup.GetObjectAt(args.X, args.Y);
			if (v != null)
			{
				if (v.Owner is ControlPoints)
				{
					if ((mySelectionManager.SelectedObject is VisualObject && ((VisualObject)mySelectionManager.SelectedObject).Owner == v.Owner) || (mySelectionManager.SelectedObject is LayerObject && (LayerObject)mySelectionManager.SelectedObject == v.Owner))
					{

						ControlPoints controlPoints = v.Owner as ControlPoints;
						int cpIndex = controlPoints.IsAnyHit(args.X,args.Y);
						if (cpIndex > -1)
						{
							layerGroup.Cursor = Cursors.Cross;
						}
						else
						{
							layerGroup.Cursor = Cursors.Arrow;
						}
					}
					else
					{
						layerGroup.Cursor = Cursors.Arrow;
					}
				}
				else
				{
					layerGroup.Cursor = Cursors.Arrow;
				}
				return;
			}
			// not over any object - set the correct cursor
			// set cursor via base class
			SetLayerGroupCursor(layerGroup, args);
		}


		// Drag
		private bool myMoveVisualObject = false;
		/// <summary>
		/// At most one of the two drag flags is set, because each branch of OnDragStart returns
		/// right after setting its flag; OnDrag and OnDragEnd branch on them in the same order.
		/// </summary>
		private bool myMoveTimeScaleObject = false;
		/// <summary>
		/// Pointer position at drag start. Offsets in OnDrag are measured from here, so each call
		/// passes the total offset since the start, not the step since the last move.
		/// </summary>
		private int myStartDragX = 0, myStartDragY = 0;
		/// <summary>
		/// Control-point index from IsAnyHit at drag start; -1 means the whole object moves. OnDrag
		/// also treats -2 like a point index when snapping.
		/// </summary>
		private int myStretchingPoint = -1;
		/// <summary>
		/// Last offset computed by OnDrag, passed to the move action on drag end and reset to 0
		/// afterwards.
		/// </summary>
		private int myXn, myYn;
		/// <summary>
		/// Set when Ctrl was held at drag start; OnDragEnd uses it to record a clone-and-move
		/// instead of a plain move.
		/// </summary>
		private bool myIsDraggingCopy = false;
		/// <summary>
		/// First makes sure the hit object is selected. For a visual object or the layer group it
		/// notifies the top layer; for a time-scale object it notifies every layer group. The
		/// selection check compares only with the visual object, so a selected time-scale object is
		/// assigned again.
		/// </summary>
		public override void OnDragStart(LayerGroup layerGroup, MouseEventArgs args)
		{
			VisualObject visualObject = layerGroup.GetObjectAt(args.X, args.Y);
			DalleZo.Avalanche.Charts.TimeScaleObject t_object=layerGroup.GetTimeScaleObjectAt(args.X,args.Y);

			if (mySelectionManager.SelectedObject != visualObject)
			{
				if (visualObject != null)
				{
					mySelectionManager.SelectedObject = visualObject;
					layerGroup.TopLayer.OnDataChanged();
				}
				else if(t_object !=null)
				{
					mySelectionManager.SelectedObject = t_object;
					foreach (LayerGroup lg in layerGroup.ChartContext.LayerGroups)
					{
						lg.OnDataChanged();
					}
				}
				else
				{
					mySelectionManager.SelectedObject = layerGroup;
					layerGroup.TopLayer.OnDataChanged();
				}
			}
			if (visualObject != null)
			{

				if (visualObject.Owner is ControlPoints)
				{
					ControlPoints cp = null;
					// With Ctrl held, the owner is copied, the copy's visual object becomes the
					// selection and the drag works on the copy, leaving the original in place.
					if ((Control.ModifierKeys & Keys.Control) != 0)
					{
						VisualObject clone = ((ControlPoints)visualObject.Owner).Copy() as VisualObject;
						mySelectionManager.SelectedObject = clone;
						cp = clone.Owner as ControlPoints;
						myIsDraggingCopy = true;
					}
					else
					{
						cp = visualObject.Owner as ControlPoints;
					}
					myMoveVisualObject = true;
					myStartDragX = args.X;
					myStartDragY = args.Y;
					// Whether the drag stretches one point or moves the whole object is decided
					// once, from the hit at the start position.
					myStretchingPoint = cp.IsAnyHit(myStartDragX, myStartDragY);
					cp.SetStartDrag(args.X, args.Y);
					layerGroup.Invalidate();
					return;
				}
			}
			// Reached when no visual object was hit or its owner has no control points.
			if(t_object!=null)
			{
				if(t_object is ControlPoints)
				{
					ControlPoints cp=null;
					if ((Control.ModifierKeys & Keys.Control) != 0)
					{
						ControlPoints clone= ((ControlPoints)t_object).Copy().ControlPoints;
						mySelectionManager.SelectedObject = clone;
						cp = clone;
						myIsDraggingCopy = true;
					}
					else
					{
						cp = t_object as ControlPoints;
					}
					myMoveTimeScaleObject = true;
					myStartDragX = args.X;
					myStartDragY = args.Y;
					myStretchingPoint = cp.IsAnyHit(myStartDragX, myStartDragY);
					cp.SetStartDrag(args.X, args.Y);

					foreach(LayerGroup lg in layerGroup.ChartContext.LayerGroups)
					{
						lg.Invalidate();
					}
					layerGroup.TimeScale.Invalidate();
					return;
				}

			}
			// Anything that is not a control-point object gets the base drag behaviour.
			base.OnDragStart(layerGroup, args);
		}

		public override void OnDrag(LayerGroup layerGroup, MouseEventArgs args)
		{
			if (myMoveVisualObject)
			{
				VisualObject visualObject = mySelectionManager.SelectedObject as VisualObject;
				SnapData snapPoint = SnapData.Zero;
				int iBarWidth = 0;
				if (visualObject != null)
				{
					ControlPoints controlPointVisual = visualObject.Owner as ControlPoints;
					//Test for ControlPointRectangle by XToDateTime
					using (Graphics g = layerGroup.Host.CreateGraphics())
					{
						LayerRenderingContext lrc = visualObject.Owner.Layer.GetLayerRenderingContext(g, layerGroup.Host.RenderingContext);
						DateTime dt = lrc.XTODateTime(args.X);
						iBarWidth = DrawingTweaks.GetUsefulBarWidth(lrc.GetBarWidth(dt));
					}
					// Half a bar width is added to X. For example, with a drag start at X 100, a
					// useful bar width of 8 and the pointer at 110, startDragX is 114 and myXn
					// becomes 14.
					int startDragX = (args.X + iBarWidth / 2);
					int startDragY = args.Y;
					Point cP = Cursor.Position;
					// When snapping is on and a point is being stretched, or the index is -2, the
					// layer's snap point near the pointer replaces the pointer coordinates if one
					// is found.
					if (InactiveChartTool.Snap)
					{
						if (myStretchingPoint > -1 || myStretchingPoint == -2)
						{
							visualObject.Owner.Layer.GetSnapPoint(args.X, args.Y, ref snapPoint);

							if (snapPoint != SnapData.Zero)
							{
								startDragX = (int)snapPoint.X;
								startDragY = (int)snapPoint.Y;
							}
						}
					}
					// A snapped ControlPoints3 point is moved straight to the snap date and value,
					// and the method returns without updating myXn and myYn. The cursor is put
					// back if it changed while the snap point was looked up.
					if (InactiveChartTool.Snap && !(snapPoint.IsEmpty) && visualObject.Owner is ControlPoints3)
					{
						if (myStretchingPoint > -1 || myStretchingPoint == -2)
						{
							if (cP != Cursor.Position)
							{
								Cursor.Position = cP;
							}
							((ControlPoints3)visualObject.Owner).MovePoint(snapPoint.DTime, snapPoint.Value, myStretchingPoint);
							return;
						}
					}
					// Total offset from the drag start, recomputed on every call.
					myXn = startDragX - myStartDragX;
					myYn = startDragY - myStartDragY;
					if (myXn != 0 || myYn != 0)
					{
						if (myStretchingPoint > -1)
						{
							// When a point of a ControlPoints3 object is stretched, it is placed
							// at the absolute date and value under the current mouse position.
							// Other objects get the pixel offset instead.
							if (visualObject.Owner is ControlPoints3)
							{
								using (Graphics g = layerGroup.Host.CreateGraphics())
								{
									LayerRenderingContext lrc = visualObject.Owner.Layer.GetLayerRenderingContext(g, layerGroup.Host.RenderingContext);
									Control ctrl = layerGroup.Host as Control;
									Point p = ctrl.PointToClient(Control.MousePosition);
									DateTime dt = lrc.XTODateTime(p.X);
									double d = lrc.YToValue(p.Y);
									((ControlPoints3)visualObject.Owner).MovePoint(dt, d, myStretchingPoint);
								}
							}
							else
								controlPointVisual.MovePoint(myXn, myYn, myStretchingPoint);

						}
						else
						{
							controlPointVisual.Move(myXn, myYn);
						}
					}

					// Repaints the layer group right away so the drag is visible.
					layerGroup.Update();
					return;
				}
				// The selection is no longer a visual object, so the base class handles the drag.
				base.OnDrag(layerGroup, args);
				return;
			}
			else if(myMoveTimeScaleObject)
			{
				// Mirrors the visual-object branch without snapping and uses a rendering context
				// for the whole layer group. A stretched ControlPoints3 point gets the date under
				// the mouse and a value of 0.
				DalleZo.Avalanche.Charts.TimeScaleObject t_object = mySelectionManager.SelectedObject as DalleZo.Avalanche.Charts.TimeScaleObject;
				int iBarWidth = 0;
				if(t_object!=null)
				{
					DalleZo.Avalanche.Charts.ControlPoints controlPoints=t_object as ControlPoints;
					using(Graphics g=layerGroup.Host.CreateGraphics())
					{
						LayerGroupRenderingContext layerGroupRenderingContext =new LayerGroupRenderingContext(g,layerGroup.Host.RenderingContext,layerGroup);

						DateTime dt = layerGroupRenderingContext.XTODateTime(args.X);
						iBarWidth = DrawingTweaks.GetUsefulBarWidth(layerGroupRenderingContext.GetBarWidth(dt));
					}
					int startDragX = (args.X + iBarWidth / 2);
					int startDragY = args.Y;

					myXn = startDragX - myStartDragX;
					myYn = startDragY - myStartDragY;
					if (myXn != 0 || myYn!=0)
					{
						if(myStretchingPoint>-1)
						{
							if(t_object is ControlPoints3)
							{
								using(Graphics g=layerGroup.Host.CreateGraphics())
								{
									LayerGroupRenderingContext layerGroupRenderingContext =new LayerGroupRenderingContext(g,layerGroup.Host.RenderingContext,layerGroup);
									Control ctrl=layerGroup.Host as Control;
									Point p=ctrl.PointToClient(Control.MousePosition);
									DateTime dt=layerGroupRenderingContext.XTODateTime(p.X);
									((ControlPoints3)t_object).MovePoint(dt,0,myStretchingPoint);

								}
							}
							else
								controlPoints.MovePoint(myXn,myYn,myStretchingPoint);
						}
						else
						{
							controlPoints.Move(myXn,myYn);
						}
					}
					// Time-scale objects are drawn in every layer group, so all of them are
					// updated.
					foreach(LayerGroup lg in layerGroup.ChartContext.LayerGroups)
					{
						lg.Update();
					}			
					return;
				}
				base.OnDrag(layerGroup, args);
				return;
			}
			base.OnDrag(layerGroup, args);
		}

		/// <summary>
		/// The flag is cleared first so that no later OnDrag keeps moving the object.
		/// </summary>
		public override void OnDragEnd(LayerGroup layerGroup, MouseEventArgs args)
		{
			if (myMoveVisualObject)
			{
				// abort any pending OnDrag
				myMoveVisualObject = false;
				VisualObject visualObject = mySelectionManager.SelectedObject as VisualObject;
				LayerObject layerObject = null;
				SnapData snapPoint = SnapData.Zero;
				
				if (visualObject != null)
				{
					// The final snap applies only to a ControlPoints3 owner while stretching a
					// point with index 0 or above; -2 does not snap here.
					if (InactiveChartTool.Snap && myStretchingPoint > -1)
					{
						visualObject.Owner.Layer.GetSnapPoint(args.X, args.Y, ref snapPoint);

						if (snapPoint != SnapData.Zero)
						{
							if ((visualObject.Owner is ControlPoints3))
							{
								((ControlPoints3)visualObject.Owner).MovePoint(snapPoint.DTime, snapPoint.Value, myStretchingPoint);
								layerGroup.OnDataChanged();
								layerGroup.Update();
							}
						}
					}
				}
				if (visualObject != null)
				{
					layerObject = visualObject.Owner;
					ControlPoints cp = layerObject as ControlPoints;

					// The copy is taken out of its layer and added back through CopyObjectAction.
					// That step and a zero-offset MoveObjectAction are grouped in one composite
					// action, so a single undo reverts the clone and the move together.
					if (myIsDraggingCopy)
					{
						myIsDraggingCopy = false;
						// Remove Object from Layer immediatly
						Layer layer = layerObject.Layer;
						layer.RemoveLayerObject(layerObject);
						UndoBuffer.Get.BeginCompositeAction("Clone and Move " + layerObject.GetLongName());
						CopyObjectAction actionCopy = new CopyObjectAction(layerObject, layer, "Clone " + layerObject.GetLongName());
						UndoBuffer.Get.Execute(actionCopy);
						layerObject = actionCopy.GetLayerObject;
						UndoBuffer.Get.Execute(new MoveObjectAction(layerObject, layerObject.Layer, "Move object", myStretchingPoint, 0, 0, true));
						UndoBuffer.Get.EndCompositeAction();
					}
					else
					{
						// Records the move with the stretched point index and the final offset
						// from OnDrag.
						UndoBuffer.Get.Execute(new MoveObjectAction(layerObject, layerObject.Layer, "Move object", myStretchingPoint, myXn, myYn, true));
					}
					cp.SetEndDrag();
					layerGroup.OnDataChanged();
				}

				// Clears the offsets and stretching index so the next drag starts fresh.
				myXn = myYn = 0;
				myStretchingPoint = -1;
				return;
			}
			else if(myMoveTimeScaleObject)
			{
				// Same flow with time-scale actions. The copy is removed from the time scale, and
				// every layer group is notified afterwards.
				myMoveTimeScaleObject=false;
				DalleZo.Avalanche.Charts.TimeScaleObject t_object = mySelectionManager.SelectedObject as DalleZo.Avalanche.Charts.TimeScaleObject;
				if(t_object!=null)
				{
					DalleZo.Avalanche.Charts.ControlPoints controlPoints = t_object as DalleZo.Avalanche.Charts.ControlPoints;
					if(myIsDraggingCopy)
					{
						myIsDraggingCopy=false;
						// Remove Object from Layer immediatly
						layerGroup.TimeScale.RemoveTimeScaleObject(t_object);

						UndoBuffer.Get.BeginCompositeAction("Clone and Move "+t_object.GetName());
						CopyTimeScaleObjectAction actionCopy=new CopyTimeScaleObjectAction(t_object,layerGroup.TimeScale,"Clone "+t_object.GetName());
						UndoBuffer.Get.Execute(actionCopy);
						t_object = actionCopy.GetTimeScaleObject;
						UndoBuffer.Get.Execute(new MoveTimeScaleObjectAction(t_object,layerGroup,"Move object",myStretchingPoint,0,0,true));
						UndoBuffer.Get.EndCompositeAction();
					}
					else
					{
						UndoBuffer.Get.Execute(new MoveTimeScaleObjectAction(t_object,layerGroup,"Move object",myStretchingPoint,myXn,myYn,true));
					}
					controlPoints.SetEndDrag();

					foreach(LayerGroup lg in layerGroup.ChartContext.LayerGroups)
					{
						lg.OnDataChanged();
					}
				}

				myXn = myYn = 0;
				myStretchingPoint = -1;
				return;
			}
			// No control-point drag was active, so the base ends its own drag.
			base.OnDragEnd(layerGroup, args);
		}
		/// <summary>
		/// Ends the drag without recording any undo action: the flags are cleared, the control
		/// points finish their drag and the views are notified. Unlike OnDragEnd, it always calls
		/// the base afterwards.
		/// </summary>
		public override void OnDragInterrupted(LayerGroup layerGroup, MouseEventArgs args)
		{
			if (myMoveVisualObject)
			{
				// abort any pending OnDrag
				myMoveVisualObject = false;
				myIsDraggingCopy=false;
				
				VisualObject visualObject = (VisualObject)mySelectionManager.SelectedObject ;

				ControlPoints controlPoints = visualObject.Owner as ControlPoints;
				controlPoints.SetEndDrag();
				
				layerGroup.OnDataChanged();

				myXn = myYn = 0;
			}
			else if (myMoveTimeScaleObject)
			{
				myMoveTimeScaleObject = false;
				myIsDraggingCopy = false;

				ControlPoints controlPoints = mySelectionManager.SelectedObject as ControlPoints;
				controlPoints.SetEndDrag();

				foreach (LayerGroup lg in layerGroup.ChartContext.LayerGroups)
				{
					lg.OnDataChanged();
				}

				myXn = myYn = 0;
			}
			base.OnDragInterrupted(layerGroup, args);
		}

		/// <summary>
		/// Maps the selection to what can be manipulated: a layer object or time-scale object as
		/// is, a visual object as its owner, and anything else as null. The checks run in sequence,
		/// so the last matching type decides.
		/// </summary>
		public override ManipulableObject GetManipulatedObject()
		{
			ManipulableObject	manipulableObject = null;
			
			if (mySelectionManager.SelectedObject is LayerObject)
			{
				manipulableObject = mySelectionManager.SelectedObject as LayerObject;
			}

			if (mySelectionManager.SelectedObject is VisualObject)
			{
				manipulableObject = ((VisualObject)mySelectionManager.SelectedObject).Owner;

			}
			if(mySelectionManager.SelectedObject is DalleZo.Avalanche.Charts.TimeScaleObject)
			{
				manipulableObject=(DalleZo.Avalanche.Charts.TimeScaleObject)mySelectionManager.SelectedObject;
			}
			return manipulableObject;
		}
		/// <summary>
		/// Receives every selection this tool makes; it is the context's manager unless another one
		/// is passed to the constructor.
		/// </summary>
		SelectionManager mySelectionManager;
		ChartContext myContext;
		/// <summary>
		/// Returns the tools CreatorType.
		/// </summary>
		public override System.Type CreatorType
		{
			get
			{
				return myCreatorType;
			}
			set
			{
				myCreatorType = value;
			}
		}
		/// <summary>
		/// Uses the selection manager owned by the chart context.
		/// </summary>
		public SelectionTool(ChartContext context):base(context)
		{
			myContext = context;
			mySelectionManager = context.SelectionManager;
		}

		/// <summary>
		/// Lets the caller supply a selection manager other than the context's own.
		/// </summary>
		public SelectionTool(SelectionManager selectionManager, ChartContext context):base(context)
		{
			myContext = context;
			mySelectionManager = selectionManager;
		}
	}
}
