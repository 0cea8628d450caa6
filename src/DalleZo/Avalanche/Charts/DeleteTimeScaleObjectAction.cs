/*
 * Undoable deletion of a time scale object, paired with a nested undo action that brings it back.
 * PerformUserAction records the object's z-order height, removes it, serializes it, disposes it
 * and selects the time scale. ResurrectTimeScaleObject rebuilds a new instance from that package
 * in the time scale's chart context and inserts it at the recorded value. It then returns a fresh
 * delete action for the new instance, so undo and redo can alternate.
 */
using System;
using System.Collections;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class DeleteTimeScaleObjectAction : UserAction
	{
		[SerializeReferenceOnly]
		private readonly TimeScaleObject myObject;

		public DeleteTimeScaleObjectAction(TimeScaleObject timeScaleObject)
		{
			myObject = timeScaleObject;
		}

		#region CSIAction Members

		public string GetActionName()
		{
			return "Delete Object";
		}

		public UndoAction PerformUserAction()
		{
			TimeScale timeScale = myObject.Owner;
			// Read while the object is still in the time scale, before RemoveTimeScaleObject.
			int index = timeScale.GetObjectZOrderHeight(myObject);
			timeScale.RemoveTimeScaleObject(myObject);

			// Serialized after removal but before Dispose, so the package captures the object's
			// state while it still exists.
			SerializedSaveable packagedObject = SaveableSerializer.Serialize(new SaveableTimeScaleObject(myObject), UndoBuffer.Get.PathManager);
            myObject.Dispose();
            
			timeScale.SelectionManager.SelectedObject = timeScale;

			return new ResurrectTimeScaleObject(timeScale, packagedObject, index);
		}

		#endregion CSIAction Members

		[Serializable]
		public class ResurrectTimeScaleObject : UndoAction
		{
			[SerializeReferenceOnly]
			private readonly TimeScale myTimeScale;
			private SerializedSaveable myPackagedObject;
			private int myTimeScaleObjectIndex;

			public ResurrectTimeScaleObject(TimeScale timeScale, SerializedSaveable package, int timeScaleObjectIndex)
			{
				myTimeScale = timeScale;
				myPackagedObject = package;
				myTimeScaleObjectIndex = timeScaleObjectIndex;
			}

			#region CSIAction Members

			public string GetActionName()
			{
				return "Delete Object";
			}

			public UserAction PerformUndoAction()
			{
                ChartContext chartContext = myTimeScale.ChartContext;
                IDictionary context = Chart.CreateContext(chartContext);
				DeserializationPackage package = SaveableSerializer.DeserializePartially(myPackagedObject, context);
				TimeScaleObject tsObject = new SaveableTimeScaleObject(ScreenRenderingContext.Instance, chartContext.Kit,chartContext.TimeSeriesProperties,package.Reader, package.SharedObjects, UndoBuffer.Get.PathManager).Obj;
				myTimeScale.InsertTimeScaleObject(tsObject, myTimeScaleObjectIndex);
				SaveableSerializer.FinishDeserializationOf(package);

				// The redo action targets the newly built instance, because the original object
				// was disposed when it was deleted.
				return new DeleteTimeScaleObjectAction(tsObject);
			}
			#endregion
		}
	}
}
