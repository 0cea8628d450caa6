/*
 * Records a change to a time scale's average bar width as an undoable action. Perform sets the new
 * width and returns a mirror action with the two widths swapped, so running that returned action
 * puts the previous width back.
 */
using System;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
    [Serializable]
    public class ChangeAverageBarWidth : DoAndUndoUserAction
    {
        [SerializeReferenceOnly]
        private TimeScale myTimeScale;

        private int myCurrentBarWidth;
        private int myNewBarWidth;

        public ChangeAverageBarWidth(TimeScale timeScale, int currentBarWidth, int newBarWidth)
        {
            myTimeScale = timeScale;
            myCurrentBarWidth = currentBarWidth;
            myNewBarWidth = newBarWidth;
        }

        protected override DoAndUndoUserAction Perform()
        {
            myTimeScale.AverageBarWidth = myNewBarWidth;
            return new ChangeAverageBarWidth(myTimeScale, myNewBarWidth, myCurrentBarWidth);
        }

        public override string GetActionName()
        {
            return "Change Bar Width";
        }
    }
}
