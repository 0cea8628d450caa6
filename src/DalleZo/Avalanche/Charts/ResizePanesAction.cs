/*
 * Undoable change of a chart's pane proportions. The action stores the before and after proportion
 * arrays; Perform applies the "to" array unless the resize is flagged as already done, always
 * calls Update, and returns the reverse action with the arrays swapped.
 */
using System;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
    [Serializable]
    public class ResizePanesAction : DoAndUndoUserAction
    {
        private int[] myPaneProportionsFrom = null;

        private int[] myPaneProportionsTo = null;

        /// <summary>
        /// Excluded from serialization.
        /// </summary>
        [NonSerialized]
        private bool myIsAlreadyExecuted;

        [SerializeReferenceOnly]
        private Chart myChart = null;

        /// <summary>
        /// Defaults isAlreadyExecuted to true, for a resize already applied to the chart: the first
        /// Perform then only calls Update.
        /// </summary>
        public ResizePanesAction(Chart chart, int[] paneProportionsFrom, int[] paneProportionsTo)
            : this(chart, paneProportionsFrom, paneProportionsTo, true)
        {
        }


        public ResizePanesAction(Chart chart, int[] paneProportionsFrom, int[] paneProportionsTo, bool isAlreadyExecuted)
        {
            myChart = chart;
            this.myPaneProportionsFrom = paneProportionsFrom;
            this.myPaneProportionsTo = paneProportionsTo;
            myIsAlreadyExecuted = isAlreadyExecuted;
        }


        public override string GetActionName()
        {
            return "Resize Pane";
        }


        protected override DoAndUndoUserAction Perform()
        {
            if (!myIsAlreadyExecuted)
            {
                myChart.SetPaneProportions(myPaneProportionsTo);
            }

            myChart.Update();
            // The inverse is built with isAlreadyExecuted false, so it always calls
            // SetPaneProportions, as does every action it returns in turn.
            return new ResizePanesAction(myChart, myPaneProportionsTo, myPaneProportionsFrom, false);
        }
    }
}
