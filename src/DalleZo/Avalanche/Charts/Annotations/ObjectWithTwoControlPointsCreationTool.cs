/*
 * Drag-to-create tool for chart annotations defined by two control points, plus a Fibonacci
 * retracement subclass that supplies the object. OnDragStart makes a new object through the
 * factory, adds it to the top layer and puts both ends at the press point, snapped when snapping
 * is on. OnDrag moves the end point and repaints. OnDragEnd takes the object out of the layer and
 * re-adds it through an undoable action, while OnDragInterrupted removes the unfinished object.
 * Right-click or Escape cancel the tool when no drag is under way.
 */
namespace DalleZo.Avalanche.Charts.Annotations
{
	using System;
	using System.Windows.Forms;

	using DalleZo.Utility.Undo;
	using DalleZo.Utility;

	[Serializable]
	public class ObjectWithTwoControlPointsCreationTool : AnnotationTool 
	{
		public ObjectWithTwoControlPointsCreationTool( Chart chart, LayerObjectWithTwoControlPointsFactory objectFactory)
			: base(chart)
		{
			DalleZo.Utility.Param.NotNull( objectFactory );
			myObjectFactory = objectFactory;
		}


		/// <summary>
		/// Left mouse button pressed
		/// </summary>
		public override void OnDragStart(LayerGroup layerGroup, MouseEventArgs args)
		{
			myNewObject = null;
			myIsDrawingInProgress = true;
			myIsDrawingCanceled = false;

			layerGroup.OnDataChanged();

			myNewObject = myObjectFactory();
			layerGroup.TopLayer.AddLayerObject( myNewObject );

			System.Drawing.Point aPoint = new System.Drawing.Point( args.X, args.Y );
			LayerObjectWithTwoControlPoints3 aLayerObjectWithTwoControlPoints =
				myNewObject as LayerObjectWithTwoControlPoints3;

			// With snapping on and a snap point found, a LayerObjectWithTwoControlPoints3 gets
			// both ends set in time and value and the method returns early; any other object takes
			// the snap point's pixel position instead.
			if ( InactiveChartTool.Snap )
			{
				/// Get a snap point and put the position of the begin of the new object there
				SnapData aSnapPoint = SnapData.Zero;
				layerGroup.TopLayer.GetSnapPoint( args.X, args.Y, ref aSnapPoint );
				if ( aSnapPoint.IsEmpty == false ) 
				{
					if ( aLayerObjectWithTwoControlPoints != null )
					{
						aLayerObjectWithTwoControlPoints.SetStartPosition(
							aSnapPoint.DTime, aSnapPoint.Value);
						aLayerObjectWithTwoControlPoints.SetEndPosition(
							aSnapPoint.DTime, aSnapPoint.Value );
						return;
					}
					else
					{
						aPoint.X = (int)aSnapPoint.X;
						aPoint.Y = (int)aSnapPoint.Y;
					}
				}
			}

			myNewObject.SetStartPosition(aPoint);
			myNewObject.SetEndPosition(aPoint);
		}

		/// <summary>
		/// Mouse moved
		/// </summary>
		public override void OnDrag(LayerGroup layerGroup, MouseEventArgs args)
		{
			if ( myNewObject != null && myIsDrawingInProgress )
			{
				int x = args.X;
				int y = args.Y;

				// The cursor's screen position is saved, and if it changes during the snap lookup
				// it is put back below.
				System.Drawing.Point aCursorPosition = Cursor.Position;

				SnapData aSnapPoint = SnapData.Zero;
				if ( InactiveChartTool.Snap )
				{
					myNewObject.Layer.GetSnapPoint( args.X, args.Y, ref aSnapPoint );
					if ( aSnapPoint != SnapData.Zero ) 
					{
						x = (int)(aSnapPoint.X);
						y = (int)(aSnapPoint.Y);
					}
				}
				if ( aCursorPosition != Cursor.Position )
				{
					System.Windows.Forms.Cursor.Position = aCursorPosition;
				}
				// A LayerObjectWithTwoControlPoints2 takes a snapped end in time and value; every
				// other object takes the pixel point, snapped or raw.
				if ( myNewObject is LayerObjectWithTwoControlPoints2 && InactiveChartTool.Snap 
					&& aSnapPoint != SnapData.Zero)
				{
					((LayerObjectWithTwoControlPoints2)(object)myNewObject).SetEndPosition(
						aSnapPoint.DTime, aSnapPoint.Value );
				}
				else
				{
					myNewObject.SetEndPosition(new System.Drawing.Point( x, y ));
				}
				layerGroup.Invalidate();
				layerGroup.Update();
			}
		}

		/// <summary>
		/// Left button up
		/// </summary>
		public override void OnDragEnd(LayerGroup layerGroup, MouseEventArgs args)
		{
			if ( myNewObject != null && myIsDrawingInProgress )
			{
				myNewObject.SetStartSelection();
				myIsDrawingInProgress = false;
				Layer aLayer = myNewObject.Layer;
				layerGroup.OnDataChanged();
				// The object is removed and then re-added by the undo action, so the addition is
				// recorded and can be undone; myNewObject is cleared before Execute runs.
				aLayer.RemoveLayerObject( myNewObject );
				UserAction aAction = new AddNewObjectToExistingLayerAction( 
					aLayer, 
					myNewObject, 
					myActionDescription, 
					aLayer.ChartContext.Kit,
					aLayer.ChartContext.TimeSeriesProperties );
				myNewObject = null;
				UndoBuffer.Get.Execute( aAction );
			}
		}

		/// <summary>
		/// Action interrupted
		/// </summary>
		public override void OnDragInterrupted(LayerGroup layerGroup, System.EventArgs args)
		{
			if ( myNewObject != null && myIsDrawingInProgress )
			{
				layerGroup.TopLayer.RemoveLayerObject(myNewObject);
				myNewObject = null;
				layerGroup.OnDataChanged();
				myIsDrawingInProgress = false;
				// Records the interruption so OnKeyPress can swallow the next Escape without
				// cancelling the tool.
				myIsDrawingCanceled = true;
			}
		}

		/// <summary>
		/// Cancels the tool when the right mouse button is clicked while no drawing is in progress.
		/// </summary>
		public override void OnClick(LayerGroup layerGroup, MouseEventArgs args)
		{
			if ( (args.Button & MouseButtons.Right) != 0)
			{
				// A right-click during a drag is ignored.
				if (myIsDrawingInProgress)
				{
					return;
				}
				Cancel();
				// After cancelling, the chart's current tool gets a button-less move at the
				// cursor's client position, so it can react to where the mouse is now.
				System.Drawing.Point aPosition = Chart.Host.PointToClient( Cursor.Position );
				Chart.ChartTool.OnMouseMove( layerGroup, 
					new MouseEventArgs( MouseButtons.None, 0 , aPosition.X , aPosition.Y , 0 ) );
			}
			else
			{
				base.OnClick( layerGroup, args );
			}
		}

		/// <summary>
		/// Check for Escape
		/// </summary>
		public override void OnKeyPress( LayerGroup layerGroup, System.Windows.Forms.KeyPressEventArgs key )
		{
			if ( key.KeyChar.Equals('\u001b') )
			{
				key.Handled = true;
				// After an interrupted drag, the first Escape only clears the flag; a later Escape
				// cancels the tool.
				if ( myIsDrawingCanceled )
				{
					myIsDrawingCanceled = false;
					return;
				}
				Cancel();
				System.Drawing.Point aPosition = Chart.Host.PointToClient( Cursor.Position );
				Chart.ChartTool.OnMouseMove( layerGroup, 
					new MouseEventArgs( MouseButtons.None, 0 , aPosition.X , aPosition.Y , 0 ) );
			}
			else
			{
				base.OnKeyPress( layerGroup, key );
			}
		}

		public override ManipulableObject GetManipulatedObject()
		{
			return myNewObject;
		}
		private LayerObjectWithTwoControlPoints myNewObject;
		private LayerObjectWithTwoControlPointsFactory myObjectFactory;
		private bool myIsDrawingInProgress = false;
		private bool myIsDrawingCanceled = false;
		protected string myActionDescription;

	}

	#region [===== Fibonacci Retracement =====]

	/// Fibonacci Retracement Tool
	[ Serializable ]
	public class FibonacciRetracementTool : ObjectWithTwoControlPointsCreationTool
	{		
        public FibonacciRetracementTool(Chart c): base(c, new LayerObjectWithTwoControlPointsFactory(CreateObject))
        {
			myActionDescription = "Fibonacci Retracement";
		}

		static private LayerObjectWithTwoControlPoints CreateObject()
		{
			FibonacciRetrObject aObject = new FibonacciRetrObject();
			aObject.StillDrawing = true;
			return aObject;
		}

		public override void OnDragEnd(LayerGroup layerGroup, MouseEventArgs args)
		{
			base.OnDragEnd( layerGroup, args );
			// Signals a data change again after the base class has executed the add action.
			layerGroup.OnDataChanged();
		}

		#region [===== Creator =====]
		public override System.Type CreatorType
		{
			// Backed by a static field, so the creator type is shared by all
			// FibonacciRetracementTool instances, and setting it on one changes it for all.
			get { return FibonacciRetracementTool.myCreatorType; }
			set { FibonacciRetracementTool.myCreatorType = value; }
		}
		private static System.Type myCreatorType;
		#endregion
	}
	#endregion
}
