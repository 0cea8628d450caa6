/*
 * Undoable insertion of a time scale object that is kept only as serialized data. The constructor
 * serializes the given object through the undo buffer's path manager and disposes it; each
 * PerformUserAction rebuilds a fresh object from that data in the time scale's chart context, adds
 * it to the time scale, and returns an UndoAddTimeScaleObject built from the object, this action
 * and the description.
 */
using System;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts
{
    [Serializable]
    public class CopyTimeScaleObjectAction : UserAction
    {
        /// <summary>
        /// Excluded from serialization; holds the object made by the latest PerformUserAction and
        /// is null before the first call.
        /// </summary>
        [NonSerialized]
        private TimeScaleObject myObj = null;
        /// <summary>
        /// Serialized object
        /// </summary>
        private SerializedSaveable myObject;

        /// <summary>
        /// Layer
        /// </summary>
        [SerializeReferenceOnly]
        private TimeScale myTimeScale = null;

        /// <summary>
        /// Description
        /// </summary>
        private string myDescription = "";


        public CopyTimeScaleObjectAction(TimeScaleObject obj, TimeScale timeScale, string description)
        {
            myTimeScale = timeScale;
            SaveableTimeScaleObject c = new SaveableTimeScaleObject(obj);
            myObject = SaveableSerializer.Serialize(c, UndoBuffer.Get.PathManager);
            // The caller's object is disposed right after serialization, so it must not be used
            // after this constructor; only the serialized copy remains.
            obj.Dispose();
            myDescription = description;
        }


        /// <summary>
        /// performs this action and return undo action
        /// </summary>
        public UndoAction PerformUserAction()
        {
            ChartContext chartContext = myTimeScale.ChartContext;
            DeserializationPackage pack = SaveableSerializer.DeserializePartially(myObject, Chart.CreateContext(chartContext));
            // A new instance is built on every call, so each redo yields a new object rather than
            // the previous one.
            myObj = new SaveableTimeScaleObject(ScreenRenderingContext.Instance, chartContext.Kit, chartContext.TimeSeriesProperties, pack.Reader, pack.SharedObjects, UndoBuffer.Get.PathManager).Obj;

            // The object is attached to the time scale before FinishDeserializationOf completes
            // the package.
            myTimeScale.AddTimeScaleObject(myObj);
            SaveableSerializer.FinishDeserializationOf(pack);

            // The undo action receives this action together with the new object and the
            // description.
            return new UndoAddTimeScaleObject(myObj, this, myDescription);
        }


        /// <summary>
        /// Get action name
        /// </summary>
        public string GetActionName()
        {
            return myDescription;
        }

        public TimeScaleObject GetTimeScaleObject
        {
            get { return myObj; }
        }
    }
}
