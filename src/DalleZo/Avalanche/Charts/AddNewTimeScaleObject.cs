/*
 * Undoable user action that adds a time scale object, held as a serialized package, to a
 * TimeScale. The constructor given a live object serializes it and then disposes it. Each run of
 * PerformUserAction therefore rebuilds a new instance from the package, using the stored kit and
 * time-series properties. That instance is added to the time scale, and an UndoAddTimeScaleObject
 * naming this action is returned for redo.
 */
using System;
using System.Collections;

using DalleZo.Utility.Undo;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class AddNewTimeScaleObject : UserAction
	{
		#region Data Members

		[SerializeReferenceOnly]
		private readonly TimeScale myTimeScale;
		private readonly SerializedSaveable myObject;
		private readonly string myDescription;

        [AppDomainLifetime]
        private readonly Kit myKit;
        [SerializeReferenceOnly]
        private readonly TimeSeriesProperties myTimeSeriesProperties;

        #endregion Data Members

		/// <summary>
		/// The chained constructor serializes the object before this body disposes it, so the
		/// package keeps its state; the caller's instance must not be used afterwards.
		/// </summary>
		public AddNewTimeScaleObject(TimeScale timeScale, TimeScaleObject timeScaleObject, string description, Kit kit, TimeSeriesProperties timeSeriesProperties)
: this(timeScale, SaveableSerializer.Serialize(new SaveableTimeScaleObject(timeScaleObject)), description, kit, timeSeriesProperties)
		{
			timeScaleObject.Dispose();
		}

        public AddNewTimeScaleObject(TimeScale timeScale, SerializedSaveable timeScaleObject, string description, Kit kit, TimeSeriesProperties timeSeriesProperties)
		{
			myTimeScale = timeScale;
			myObject = timeScaleObject;
			myDescription = description;
            myKit = kit;
            myTimeSeriesProperties = timeSeriesProperties;
		}

		#region IUndoAction Members

		public string GetActionName()
		{
			return "Add " + myDescription + " to the Chart";
		}

        public UndoAction PerformUserAction()
		{
			// The static CreateContext is used because the action holds a time scale rather than a
			// chart.
			IDictionary context = Chart.CreateContext(myTimeSeriesProperties, myKit);
			
			DeserializationPackage package =  SaveableSerializer.DeserializePartially(myObject, context);
            SaveableTimeScaleObject saveable = new SaveableTimeScaleObject(ScreenRenderingContext.Instance, myKit, myTimeSeriesProperties, package.Reader, package.SharedObjects, UndoBuffer.Get.PathManager);
			TimeScaleObject tsObject = saveable.Obj;
			
			myTimeScale.AddTimeScaleObject(tsObject);

			// The package is finished only after the object has been added to the time scale.
			SaveableSerializer.FinishDeserializationOf(package);
			
			return new UndoAddTimeScaleObject(tsObject, this, GetActionName());
		}

		#endregion IUndoAction Members
	}
}
