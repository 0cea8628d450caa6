/*
 * Creates a vertical line annotation when the left mouse button is pressed, dragged and released
 * on a chart's time scale. OnMouseDown builds the object through the factory and adds it to the
 * scale as a live preview, and OnDrag moves it. OnDragEnd, which OnMouseUp also reaches, removes
 * the preview and adds the object again through an AddNewTimeScaleObject command on the undo
 * buffer. myIsDrawingInProgress, set at drag start or mouse up, gates the drag handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	public class TimeScaleVerticalLineTool : TimeScaleObjectWithOneControlPointCreationTool
	{
		public TimeScaleVerticalLineTool(Chart chart) : base(chart, new TimeScaleObjectWithOneControlPointFactory(CreateObject))
		{
			// Description passed to the undo command for each line created.
			this.myActionDescription = "Vertical Line";
		}
		
		private static TimeScaleObjectWithOneControlPoint CreateObject()
		{
			return new TimeScaleVerticalLineObject();
		}
		
		/// <summary>
		/// Static, so the value set through CreatorType is shared by every instance of this tool.
		/// </summary>
		static Type myCreatorType = null;
		public override Type CreatorType { get { return myCreatorType; } set { myCreatorType = value; } }

		bool myIsDrawingInProgress = false;

		public override void OnMouseDown(LayerGroup layerGroup, MouseEventArgs args)
		{
			if ((args.Button & System.Windows.Forms.MouseButtons.Left) != 0)
			{
				TimeScale scale = layerGroup.TimeScale;

				foreach (LayerGroup layers in layerGroup.ChartContext.LayerGroups) layers.OnDataChanged();

				this.myNewObject = this.myObjectFactory();

				scale.AddTimeScaleObject(myNewObject);
				myNewObject.SetPosition(new Point(args.X, args.Y));

				foreach (LayerGroup layers in layerGroup.ChartContext.LayerGroups) layers.Update();
				scale.Invalidate();
			}
		}

		public override void OnDragStart(LayerGroup layerGroup, MouseEventArgs args)
		{
			// A drag only counts as drawing if the mouse-down handler already produced an object.
			myIsDrawingInProgress = (myNewObject != null);

			foreach (LayerGroup layers in layerGroup.ChartContext.LayerGroups) layers.OnDataChanged();
		}

		public override void OnDrag(LayerGroup layerGroup, MouseEventArgs args)
		{
			if (myNewObject != null && myIsDrawingInProgress)
			{
				int x = args.X;
				int y = args.Y;

				myNewObject.SetPosition(new Point(x, y));

				foreach (LayerGroup layers in layerGroup.ChartContext.LayerGroups) layers.Update();
				layerGroup.TimeScale.Invalidate();
				layerGroup.TimeScale.Update();
			}
		}

		public override void OnDragEnd(LayerGroup layerGroup, MouseEventArgs args)
		{
			if (myNewObject != null && myIsDrawingInProgress)
			{
				myNewObject.SetStartSelection();

				foreach (LayerGroup layers in layerGroup.ChartContext.LayerGroups) layers.OnDataChanged();

				myIsDrawingInProgress = false;

				{
					TimeScale scale = layerGroup.TimeScale;
					// The preview is taken off the scale so that the undoable command is what adds
					// the object for good.
					scale.RemoveTimeScaleObject(myNewObject);
					
					TimeScaleObject obj = myNewObject;
					// Cleared before the command runs, so a later OnMouseUp or OnDragEnd finds
					// nothing to commit a second time.
					myNewObject = null;
					UndoBuffer.Get.Execute(new AddNewTimeScaleObject(scale, obj, myActionDescription, layerGroup.ChartContext.Kit, layerGroup.ChartContext.TimeSeriesProperties));
				}
			}
		} 

		/// <summary>
		/// Abandons the preview without touching the undo buffer.
		/// </summary>
		public override void OnDragInterrupted(LayerGroup layerGroup, EventArgs args)
		{
			if (myNewObject != null && myIsDrawingInProgress)
			{
   				TimeScale scale = layerGroup.ChartContext.TimeScale;
				scale.RemoveTimeScaleObject(myNewObject);
				myNewObject = null;

				foreach (LayerGroup layers in layerGroup.ChartContext.LayerGroups) layers.Update();
				scale.Invalidate();
				
				myIsDrawingInProgress = false;
			}
		}

		public override void OnMouseUp(LayerGroup layerGroup, MouseEventArgs args)
		{
			if ((args.Button & System.Windows.Forms.MouseButtons.Left) != 0) 
			{
				// Lets a plain click without a drag commit through OnDragEnd. After a completed
				// drag myNewObject is already null, so nothing happens again.
				this.myIsDrawingInProgress = (myNewObject != null);
				OnDragEnd(layerGroup, args);
			}
		}

		public override void OnClick(LayerGroup layerGroup, MouseEventArgs args)
		{
			if ((args.Button & MouseButtons.Right) == MouseButtons.Right)
			{
				// Right clicks during a drag are ignored so the line in progress is not cancelled.
				if (this.myIsDrawingInProgress) return ;

				Cancel();
				Point mouse = Chart.Host.PointToClient(Cursor.Position);

				// post a dummy mouse-moved event
				// this will cause the manipulated object
				// to be validated, and a new object for manipulation to be auto-selected
				Chart.ChartTool.OnMouseMove(layerGroup, new MouseEventArgs(MouseButtons.None, 0, mouse.X, mouse.Y, 0));
			}
		}
	}
}
