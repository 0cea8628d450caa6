/*
 * Undoable change of a value scale's scaling: autoscale versus a fixed range, lock state, and log
 * versus linear type. Perform applies the "new" settings and returns an action with current and
 * new settings swapped, so performing it restores the earlier state.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class ChangeValueScaleScaling : DoAndUndoUserAction
	{
		[SerializeReferenceOnly]
		private ValueScale myValueScale;

		private bool myCurrentAutoScale;
		private DoubleRange myCurrentRange;

		private bool myNewAutoScale;
		private DoubleRange myNewRange;
        private bool myCurrentlyLocked;
		private bool myNewLocked;
        private bool myCurrentlyLog;
        private bool myNewLog;

		public ChangeValueScaleScaling(ValueScale valueScale, bool currentAutoScale, DoubleRange currentRange, 
            bool currentlyLocked, bool currentIsLog,
            bool newAutoScale, DoubleRange newRange, bool newLocked, bool newIsLog)
        {
			myValueScale = valueScale;

			myCurrentAutoScale = currentAutoScale;
			myCurrentRange = currentRange;
            myCurrentlyLocked = currentlyLocked;
			myCurrentlyLog = currentIsLog;

			myNewAutoScale = newAutoScale;
			myNewRange = newRange;
            myNewLocked = newLocked;
			myNewLog = newIsLog;
		}

        override protected DoAndUndoUserAction Perform()
        {
            // With autoscale on, only SetAutoscale runs; myNewRange and myNewLocked are not
            // applied in this branch.
            if (myNewAutoScale)
            {
                myValueScale.SetAutoscale();
            }
            else
            {
                myValueScale.SetRange(myNewRange.From, myNewRange.To);
                // Must be done after 'SetRange' because otherwise if it was locked
                // it won't let you modify the range.
                myValueScale.IsLocked = myNewLocked;
            }
            // The type is set in both branches, e.g. newIsLog true gives ValueScaleType.Log even
            // when autoscaling.
            myValueScale.Type = (myNewLog ? ValueScaleType.Log : ValueScaleType.Linear);

            // The constructor takes the current values before the new ones, so passing the new
            // values first makes them the starting state of the returned action.
            return new ChangeValueScaleScaling(myValueScale, myNewAutoScale, myNewRange, myNewLocked, myNewLog, myCurrentAutoScale, myCurrentRange, myCurrentlyLocked, myCurrentlyLog);
        }


		public override string GetActionName()
		{
			return "Change scaling";
		}
	}
}
