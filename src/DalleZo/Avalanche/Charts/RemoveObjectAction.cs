using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Utility;
using System.Collections;
namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// This class serves as its own undo. Perform returns an action that moves the object back to
	/// its previous position; for example, moving from 2 to 5 returns an action that moves it to 2.
	/// </summary>
	[Serializable]
	public class RepositionLayerObjectAction : DoAndUndoUserAction
	{
		[SerializeReferenceOnly]
		private LayerObject myLayerObject;
		private int myPosition;

		public RepositionLayerObjectAction(LayerObject layerObject, int position)
		{
			myLayerObject = layerObject;
			myPosition = position;
		}

		protected override DoAndUndoUserAction Perform()
		{
			Layer layer = myLayerObject.Layer;
			int prevPosition = layer.FindPositionOfLayerObject(myLayerObject);
			layer.RepositionLayerObject(myLayerObject, myPosition);
			return new RepositionLayerObjectAction(myLayerObject, prevPosition);
		}

		public override string GetActionName()
		{
			return "Reposition Object";
		}
	}

	/// <summary>
	/// This class is able to replace an object on a layer with a new, deserialized layer object.  It needs to contain both the new object and the 
	/// serialized version of it to allow undo; the new object is used only to to serialize on undo.  A UndoReplaceObject UndoAction is created
	/// with the new object, the original packaged object, the position and previous z-heights; this allows undo.
	/// </summary>
	[Serializable]
	public class ReplaceObjectAction : UserAction
	{
		[SerializeReferenceOnly]
		private LayerObject myObjectToReplace;

		[SerializeReferenceOnly]
		private Chart myChart;
		private SerializedSaveable myNewObject;
		private bool myIsNewObjectEnteredByUser;
		
		public ReplaceObjectAction(LayerObject prevObj, SerializedSaveable newObj, Chart chart)
			: this(prevObj, newObj, chart, false)
		{
		}
		
		public ReplaceObjectAction(LayerObject prevObj, SerializedSaveable newObj, Chart chart, bool isNewObjectEnteredByUser)
		{
			myObjectToReplace = prevObj;
			myNewObject = newObj;
			myChart = chart;
			myIsNewObjectEnteredByUser = isNewObjectEnteredByUser;
		}

		#region IUndoAction Members

		public string GetActionName()
		{
			return "Replace Object";
		}

		public UndoAction PerformUserAction()
		{
			IDictionary context = myChart.CreateContext();
			DeserializationPackage package = SaveableSerializer.DeserializePartially(myNewObject, context);
			SaveableLayerObject saveable = new SaveableLayerObject(ScreenRenderingContext.Instance, this.myChart.Kit, this.myChart.TimeSeriesProperties, package.Reader, package.SharedObjects, UndoBuffer.Get.PathManager);
			LayerObject newObj = saveable.Obj;

			// The new object is marked user-entered when the flag is set or when the replaced
			// object was user-entered, so that status carries across the replacement.
			if(newObj is UserEnterableObject && (myIsNewObjectEnteredByUser || (myObjectToReplace is UserEnterableObject && ((UserEnterableObject)myObjectToReplace).IsUserEntered)))
				((UserEnterableObject)newObj).IsUserEntered = true;

			if( newObj is ChartDataSourceProvider && myObjectToReplace is ChartDataSourceProvider)
			{
				ChartDataSourceProvider provider = (ChartDataSourceProvider)newObj;
				ChartDataSourceProvider otherProvider = (ChartDataSourceProvider)myObjectToReplace;

				/*
				 * "ping-pong" identities between the replaced provider and the replacee
				 * ensures that the preserved imbued identity made it into the new
				 * instance.
				 */
				
				/*
				 * store and restore a refcount for the replacee's identity around the ping-pong
				 */
				
				ChartDataSourceProxy replaceeId = otherProvider.GetImbuedIdentity();
				
				// The replaced provider is given a throwaway proxy, and its identity passes to the
				// new provider. Both local proxies are then released, in keeping with the refcount
				// note above.
				ChartDataSourceProxy dummyId = new ChartDataSourceProxy();
				otherProvider.ImbueIdentity(dummyId);
				provider.ImbueIdentity(replaceeId);
				
				replaceeId.DecrementRefCount();
				dummyId.DecrementRefCount();
			}

			Layer layer = myObjectToReplace.Layer;
			
			int index = layer.GetLayerObjectIndex(myObjectToReplace);

			// Z heights of every old visual object are recorded before removal. Undo reapplies
			// them by position to the restored object's visual objects.
			VisualObject[] oldVisualObjects = myObjectToReplace.GetVisualObjects();
			int[] oldObjectHeights = new int[oldVisualObjects.Length];
			
			for (int i = 0; i < oldVisualObjects.Length; i++)
			{
				oldObjectHeights[i] = layer.GetObjectZOrderHeight(oldVisualObjects[i]);
			}
			
			int oldObjectIndex = layer.GetLayerObjectIndex(myObjectToReplace);
			
			layer.RemoveLayerObject( myObjectToReplace );
			layer.AddLayerObject(newObj);
			
			VisualObject[] newVisualObjects = newObj.GetVisualObjects();
			
			// give the new VisContainer the height of the old VisContainer
			// some objects have multiple VisContainer but only occupy one height
			// so use lowest height
			
			if(newVisualObjects.Length == 1)
			{
				// A single new visual object takes the lowest old height. For example, old heights
				// {7, 3, 5} give 3. If the old object had no visual objects, the value stays at
				// MaxValue and no height is set.
				int lowestHeight = Int32.MaxValue;
				for(int i = 0; i < oldObjectHeights.Length; i++)
				{
					lowestHeight = Math.Min(lowestHeight, oldObjectHeights[i]);
				}
				if(lowestHeight != Int32.MaxValue)
				{
					layer.SetObjectZOrderHeight(newVisualObjects[0], lowestHeight);
				}
			}

			// The new object is added at the end and then moved to the old object's index among
			// the layer objects.
			layer.RepositionLayerObject(newObj, oldObjectIndex);

			layer.LayerGroup.Host.Focus();
			layer.LayerGroup.SelectionManager.SelectedObject = layer.LayerGroup;

			// The replaced object is serialized only after it has left the layer and before it is
			// disposed. Undo restores from this copy.
			SaveableLayerObject SavedPrevLayerObject = new SaveableLayerObject( myObjectToReplace );
			SerializedSaveable oldObjAsSaveable = SaveableSerializer.Serialize(SavedPrevLayerObject, UndoBuffer.Get.PathManager);

			myObjectToReplace.Dispose();

			SaveableSerializer.FinishDeserializationOf(package, false);
			// The undo receives the live new object so it can remove it, the new object's package
			// for redo, and the old object's package, index and heights for the restore.
			return new UndoReplaceObject(newObj, myNewObject, oldObjAsSaveable, index, oldObjectHeights, myChart);
		}

		#endregion

		[Serializable]
		public class UndoReplaceObject : UndoAction
		{
			[SerializeReferenceOnly]
			private readonly LayerObject myNewObj;
            private SerializedSaveable myNewObjAsPackage;

			private SerializedSaveable myPackagedObject;
			private int[] myObjectHeights;

			[SerializeReferenceOnly]
			private Chart myChart;

			private int myLayerObjectIndex;

			public UndoReplaceObject(LayerObject newObj, SerializedSaveable newObjAsPackage, SerializedSaveable package, int layerObjectIndex , int[] objectHeights, Chart chart)
			{
				myNewObj = newObj;
				myNewObjAsPackage = newObjAsPackage;
				myPackagedObject = package;
				myObjectHeights = objectHeights;
				myChart = chart;
				myLayerObjectIndex = layerObjectIndex;
			}

			#region IUndoAction Members

			public string GetActionName()
			{
				return "Replace Object";
			}

			public UserAction PerformUndoAction()
			{
				// The layer is taken from the live new object, and the restored object goes back
				// into that layer.
				Layer layer = myNewObj.Layer;
				
				IDictionary context = myChart.CreateContext();
				DeserializationPackage package = SaveableSerializer.DeserializePartially(myPackagedObject, context);
				SaveableLayerObject saveable = new SaveableLayerObject(ScreenRenderingContext.Instance, myChart.Kit, myChart.TimeSeriesProperties, package.Reader, package.SharedObjects, UndoBuffer.Get.PathManager);
				LayerObject layerObj = saveable.Obj;

				// The new object is removed before insertion, so myLayerObjectIndex refers to the
				// layer without it.
				layer.RemoveLayerObject( myNewObj );
				layer.InsertLayerObject(layerObj, myLayerObjectIndex);

				// This mirrors perform. The identity moves from the new provider back to the
				// restored one, and the new provider keeps a throwaway proxy.
				if(myNewObj is ChartDataSourceProvider && layerObj is ChartDataSourceProvider)
				{
					ChartDataSourceProvider provider = (ChartDataSourceProvider)myNewObj;
					ChartDataSourceProvider otherProvider = (ChartDataSourceProvider)layerObj;

					/*
					 * "ping-pong" identities between the replaced provider and the replacee
					 * ensures that the preserved imbued identity made it into the new
					 * instance.
					 */

					/*
					 * store and restore a refcount for the replacee's identity around the ping-pong
					 */
					
					ChartDataSourceProxy replaceeId = provider.GetImbuedIdentity();

					ChartDataSourceProxy dummyId = new ChartDataSourceProxy();
					provider.ImbueIdentity(dummyId);
					otherProvider.ImbueIdentity(replaceeId);

					replaceeId.DecrementRefCount();
					dummyId.DecrementRefCount();
				}

				VisualObject[] visualObjects = layerObj.GetVisualObjects();

				// Heights pair with visual objects by position. The restored object must yield at
				// least as many visual objects as heights recorded, or myObjectHeights is indexed
				// past its end.
				Pair[] visObjectHeightPairArray = new Pair[visualObjects.Length];
				for(int i = 0; i < visObjectHeightPairArray.Length; i++)
				{
					visObjectHeightPairArray[i].First = visualObjects[i];
					visObjectHeightPairArray[i].Second = myObjectHeights[i];
				}

				// Heights are applied in HeightComparer order rather than in visual-object order.
				Array.Sort(visObjectHeightPairArray, new Chart.HeightComparer());

				foreach(Pair pair in visObjectHeightPairArray)
				{
					layer.SetObjectZOrderHeight((VisualObject)pair.First, (int)pair.Second);
				}

				// The new object is disposed only after its identity has been handed back.
				myNewObj.Dispose();

				SaveableSerializer.FinishDeserializationOf(package, false);
				// Redo replaces the restored object with the same new-object package. The
				// user-entered flag is not passed, so that status comes from the restored object.
				return new ReplaceObjectAction( layerObj, myNewObjAsPackage, myChart);
			}

			#endregion
		}
	}
}
