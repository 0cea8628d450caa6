/*
 * Undoable change of a plot's pen width: Perform sets PenWidth to the new width and returns an
 * action with old and new widths swapped as its inverse.
 */
using System;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
    [Serializable]
    public class ChangePenWidthAction : DoAndUndoUserAction
    {
        [SerializeReferenceOnly]
        private LineWidthConfigurablePlot myPlot;
        private float myOldWidth;
        private float myNewWidth;

        public ChangePenWidthAction(LineWidthConfigurablePlot plot, float oldWidth, float newWidth)
        {
            myPlot = plot;
            myOldWidth = oldWidth;
            myNewWidth = newWidth;
        }


        override protected DoAndUndoUserAction Perform()
        {
            myPlot.PenWidth = myNewWidth;
            // Constructor order is (old, new); passing (new, old) makes the returned action
            // restore myOldWidth.
            return new ChangePenWidthAction(myPlot, myNewWidth, myOldWidth);
        }


        public override string GetActionName()
        {
            return "Change Line Width";
        }
    }
}
