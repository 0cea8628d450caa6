using System;
using System.Windows.Forms;
using System.Drawing;

using DalleZo.Utility.Undo;
using DalleZo.Utility;


namespace DalleZo.Avalanche.Charts.Annotations
{
	
	/// <summary>
	/// Places one new one-control-point object per left click. Right click or Esc cancels the tool.
	/// </summary>
	[Serializable]
	public class TimeScaleObjectWithOneControlPointCreationTool : AnnotationTool
	{
		protected TimeScaleObjectWithOneControlPoint myNewObject;
		protected TimeScaleObjectWithOneControlPointFactory myObjectFactory;
		protected string myActionDescription;


		public TimeScaleObjectWithOneControlPointCreationTool(Chart chart, TimeScaleObjectWithOneControlPointFactory objectFactory) : base(chart)
		{
			Param.NotNull(objectFactory);

			this.myObjectFactory = objectFactory;
		}

		public override void OnKeyPress(LayerGroup layerGroup, System.Windows.Forms.KeyPressEventArgs key)
		{
			//  <ESC>  terminates drawing
			if (key.KeyChar.Equals((char)27))
			{
				key.Handled = true;

				base.Cancel();

				Point mouse = Chart.Host.PointToClient(Cursor.Position);

				// post a dummy mouse-moved event
				// this will cause the manipulated object
				// to be validated, and a new object for manipulation to be auto-selected
				Chart.ChartTool.OnMouseMove(layerGroup, new MouseEventArgs(MouseButtons.None, 0, mouse.X, mouse.Y, 0));
				
			}
			else base.OnKeyPress (layerGroup, key);
		}
		public override ManipulableObject GetManipulatedObject() { return myNewObject; }

		public override void OnClick(LayerGroup layerGroup, MouseEventArgs args)
		{
			if ((args.Button & MouseButtons.Left) == MouseButtons.Left)
			{
				TimeScale scale = layerGroup.TimeScale;

				myNewObject = myObjectFactory();

				// The object is added to the scale only long enough to position it and mark its
				// start selection. It is removed again before being handed to the undoable
				// AddNewTimeScaleObject command.
				scale.AddTimeScaleObject(myNewObject);
				myNewObject.SetPosition(new Point(args.X, args.Y));
				myNewObject.SetStartSelection();

				foreach (LayerGroup layers in layerGroup.ChartContext.LayerGroups) layers.OnDataChanged();

				scale.RemoveTimeScaleObject(myNewObject);

				TimeScaleObject obj = myNewObject;
				// Cleared before Execute, so GetManipulatedObject returns null once the object
				// belongs to the undo command.
				myNewObject = null;
				UndoBuffer.Get.Execute(new AddNewTimeScaleObject(scale, obj, myActionDescription, scale.ChartContext.Kit, scale.ChartContext.TimeSeriesProperties));
			}
			else if ((args.Button & MouseButtons.Right) == MouseButtons.Right)
			{
				// Right click cancels the tool instead of placing an object.
				Cancel();
				Point mouse = Chart.Host.PointToClient(Cursor.Position);

				// post a dummy mouse-moved event
				// this will cause the manipulated object
				// to be validated, and a new object for manipulation to be auto-selected
				Chart.ChartTool.OnMouseMove(layerGroup, new MouseEventArgs(MouseButtons.None, 0, mouse.X, mouse.Y, 0));
			}
			else base.OnClick (layerGroup, args);
		}
	}

}
