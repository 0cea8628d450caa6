/*
 * Undoable change of a plot's line dash style: Perform applies the new style to PenDashStyle and
 * returns an action with the two styles swapped, which restores the old style when performed.
 */
namespace DalleZo.Avalanche.Charts
{
    using System;
    using System.Drawing.Drawing2D;
    using DalleZo.Utility.Undo;

    [Serializable]
    public class ChangePenStyleAction : DoAndUndoUserAction
    {
        [SerializeReferenceOnly]
        private LineConfigurablePlot myPlot;
        private DashStyle myOldStyle;
        private DashStyle myNewStyle;

        public ChangePenStyleAction(LineConfigurablePlot plot, DashStyle oldStyle, DashStyle newStyle)
        {
            this.myPlot = plot;
            this.myOldStyle = oldStyle;
            this.myNewStyle = newStyle;
        }

        protected override DoAndUndoUserAction Perform()
        {
            this.myPlot.PenDashStyle = this.myNewStyle;
            // Unlike the font-size action, this constructor takes (old, new), so the swap passes
            // the new style in the "old" slot.
            return new ChangePenStyleAction(this.myPlot, this.myNewStyle, this.myOldStyle);
        }

        public override string GetActionName()
        {
            return "Change Line Style";
        }
    }
}
