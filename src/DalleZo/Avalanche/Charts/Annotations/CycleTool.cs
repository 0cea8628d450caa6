/*
 * Creates cycle annotations interactively. A left click places a new cycle at the mouse point on
 * the top layer, selects it and opens the properties dialog seeded with the defaults; bar spacing
 * edits in the dialog move the end point live. On OK the values are applied, and the object is
 * removed and re-added through an undoable action, grouped with any default change so a single
 * undo reverts them. Cancel, a right click or escape removes and disposes the pending object,
 * cancels the tool and simulates a mouse move. Other buttons go to the base tool.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche.Utility;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	[Serializable]
	public class CycleTool : ObjectWithTwoControlPointsCreationTool
	{
		CycleObject myCycleObject;
		/// <summary>
		/// Static, so all CycleTool instances share the same creator type.
		/// </summary>
		static Type myCreatorType;
		public CycleTool( Chart c)
			: base(c, new LayerObjectWithTwoControlPointsFactory(CreateObject))
		{
			myActionDescription = "Cycle";
		}

		public override void OnKeyPress(LayerGroup layerGroup, KeyPressEventArgs key)
		{
			if (key.KeyChar == (char)27)
			{ // escape
				key.Handled = true;
				if (myCycleObject != null)
				{
					Layer layer = myCycleObject.Layer;
					layer.RemoveLayerObject(myCycleObject);
					myCycleObject.Dispose();
					myCycleObject = null;
				}
				// The simulated mouse move lets the chart's current tool react to the pointer
				// right away without waiting for real movement.
				Cancel();
				Point pos = Chart.Host.PointToClient(Cursor.Position);
				Chart.ChartTool.OnMouseMove(layerGroup, new MouseEventArgs(MouseButtons.None, 0, pos.X, pos.Y, 0));
			}
		}

		public override void OnClick(LayerGroup layerGroup, MouseEventArgs args)
		{
			if ((args.Button & MouseButtons.Left) == MouseButtons.Left)
			{
				//Create new LayerObject for cycle
				myCycleObject  = new CycleObject();
				//Install it on the active layer
				layerGroup.TopLayer.AddLayerObject( myCycleObject);
				//Position it at the  postion o the mouse
				myCycleObject.SetStartPosition( new Point(args.X, args.Y));
				// Both points start at the click position, so the spacing is zero until the dialog
				// sets it.
				myCycleObject.SetEndPosition( new Point( args.X, args.Y));
				myCycleObject.SetStartSelection();
				layerGroup.OnDataChanged();
				// Show properties for this Cycle
				using (CyclePropertyDlg prop = new CyclePropertyDlg(CycleObject.ourCentralLineColor,
					CycleObject.ourLinesColor,CycleObject.ourBarsSpacing))
				{
					// Each spacing change in the dialog moves the pending object's end point while
					// the dialog is still open.
					prop.BarsSpacingChanged += OnBarsSpacingChanged;
					if (DialogResult.OK == prop.ShowDialog())
					{
						UserAction setDefaultPropertiesAction = null;
						myCycleObject.Line.Color = prop.CentralLineColor;
						myCycleObject.Cycle.Color = prop.LinesColor;
						myCycleObject.BarsSpacing = prop.BarsSpacing;
						if (prop.IsDefaultChanged())
						{
							if (CycleObject.ourCentralLineColor != prop.CentralLineColor
								|| CycleObject.ourLinesColor != prop.LinesColor
								|| CycleObject.ourBarsSpacing != prop.BarsSpacing)
							{
								setDefaultPropertiesAction = new CycleObject.ChangeDefaultPropertiesAction(prop.CentralLineColor,prop.LinesColor,prop.BarsSpacing);
							}
						}

						Layer layer = myCycleObject.Layer;
						// The object is taken off the layer so that the undoable add action is
						// what attaches it, which lets undo remove it again.
						layer.RemoveLayerObject(myCycleObject);
						UndoBuffer.Get.BeginCompositeAction("Add New Cycle To The Chart" + (setDefaultPropertiesAction != null ? " and Set Defaults" : ""));
						UndoBuffer.Get.Execute(new AddNewObjectToExistingLayerAction(layer, myCycleObject, "Cycle", layer.ChartContext.Kit
							, layer.ChartContext.TimeSeriesProperties));
						if (setDefaultPropertiesAction != null)
							UndoBuffer.Get.Execute(setDefaultPropertiesAction);
						UndoBuffer.Get.EndCompositeAction();
					}
					else
					{
						myCycleObject.Layer.RemoveLayerObject(myCycleObject);
						myCycleObject.Dispose();
					}
					myCycleObject = null;
				}
			}
			else if ((args.Button & MouseButtons.Right) == MouseButtons.Right)
			{
				//if we have just drawn a CycleObject -> remove it from its Top layer
				if (myCycleObject != null)
				{
					Layer layer = myCycleObject.Layer;
					layer.RemoveLayerObject(myCycleObject);
					myCycleObject.Dispose();
					myCycleObject = null;
				}
				//Cancel cycle tool
				Cancel();
				//Simulate Mouse Move
				Point pos = Chart.Host.PointToClient(Cursor.Position);
				Chart.ChartTool.OnMouseMove(layerGroup, new MouseEventArgs(MouseButtons.None, 0, pos.X, pos.Y, 0));
			}
			else
			{
				base.OnClick(layerGroup,args);
			}
		}

		void OnBarsSpacingChanged( int barsSpacing)
		{
			myCycleObject.BarsSpacing = barsSpacing;
		}

		/// <summary>
		/// Used by the base tool's factory. StillDrawing makes the control line appear as soon as
		/// the object is connected.
		/// </summary>
		static LayerObjectWithTwoControlPoints CreateObject()
		{
			CycleObject res = new CycleObject();
			res.StillDrawing = true;
			return res;
		}


		public override Type CreatorType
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
	}
}
