/*
 * Undoable move of a chart timeline. TimeScalePosition snapshots a TimeScale's right-margin offset
 * and reference time, and SetIn writes a snapshot back; ChangeReferenceTimeAction applies its new
 * snapshot and returns an action with the two snapshots swapped as its inverse.
 */
using System;
using System.Diagnostics;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
    [Serializable]
    public struct TimeScalePosition
    {
        private int myRightMarginOffset;
        private DateTime myReferenceTime;

        /// <summary>
        /// Both fields are captured whatever the mode; SetIn later decides which one is used.
        /// </summary>
        public TimeScalePosition(TimeScale ts)
        {
            myRightMarginOffset = ts.RightMarginOffset;
            myReferenceTime = ts.ReferenceTime;
        }
        private static TimeScalePosition LastTimeImpl()
        {
            // Offset 0 with a default reference time: SetIn takes the first branch and only sets
            // RightMarginOffset to 0, so the time is never read.
            return new TimeScalePosition() { myRightMarginOffset = 0 };
        }
        public void SetIn(TimeScale ts)
        {
            // A nonnegative offset is applied on its own and the stored time is ignored, e.g.
            // offset 5 sets only RightMarginOffset = 5; offset -1 writes the stored reference time
            // first and then sets the offset to -1.
            if (myRightMarginOffset >= 0)
            {
                ts.RightMarginOffset = myRightMarginOffset;
            }
            else
            {
                // A negative value other than -1 trips this assert in debug builds; otherwise it
                // is handled exactly like -1.
                Debug.Assert(myRightMarginOffset == -1);
                ts.ReferenceTime = myReferenceTime;
                ts.RightMarginOffset = -1;
            }
        }
        public DateTime ReferenceTime
        {
            get
            {
                return myReferenceTime;
            }
        }

        public static TimeScalePosition LastTime = LastTimeImpl();
    }


    [Serializable]
    public class ChangeReferenceTimeAction : DoAndUndoUserAction
    {
        [SerializeReferenceOnly]
        private TimeScale myTimeScale;
        private TimeScalePosition myCurrentPos;
        private TimeScalePosition myNewPos;

        public ChangeReferenceTimeAction(TimeScale timeScale, TimeScalePosition currentPos, TimeScalePosition newPos)
        {
            myTimeScale = timeScale;
            myCurrentPos = currentPos;
            myNewPos = newPos;
        }

        override protected DoAndUndoUserAction Perform()
        {
            myNewPos.SetIn(myTimeScale);
            // Constructor order is (current, new), so passing myNewPos first makes the returned
            // action restore myCurrentPos.
            return new ChangeReferenceTimeAction(myTimeScale, myNewPos, myCurrentPos);
        }


        public override string GetActionName()
        {
            return "Move Timeline";
        }
    }
}
