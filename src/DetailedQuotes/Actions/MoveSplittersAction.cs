/*
 * Records one move of the form's four splitter distances, two main and two header, on its
 * DetailQuoteDisplayControl so the move can be redone and undone. The constructor takes the new
 * distances from the args. It takes the old ones from the args too, or, where an arg is -1, from
 * the control's current distance, so build the action before the control is changed.
 * PerformUserAction writes the new set and PerformUndoAction writes the old set. Each then calls
 * SetSplitters and returns this same instance.
 */
#region Using directives

using System;
using DalleZo.Utility.Undo;
using DalleZo.Utility;

#endregion

namespace DetailedQuotes.Actions
{
    [Serializable]
    public class MoveSplittersAction : UserAction, UndoAction
    {
        [SerializeReferenceOnly]
        DetailedQuotesForm detailedQuotesForm;

        #region NewValues

        int myMainHorizontalSplitter;

        int myMainVerticalSplitter;

        int myHeaderHorizontalSplitter;

        int myHeaderVerticalSplitter;

        #endregion


        #region OldValues

        int myOldMainHorizontalSplitter;

        int myOldMainVerticalSplitter;

        int myOldHeaderHorizontalSplitter;

        int myOldHeaderVerticalSplitter;

        #endregion

        public MoveSplittersAction(DetailedQuotesForm detailedQuotesForm, SplitterMovedArgs args)
        {
            this.detailedQuotesForm = detailedQuotesForm;

            myMainHorizontalSplitter = args.MainHorizontalSplitter;
            myMainVerticalSplitter = args.MainVerticalSplitter;
            myHeaderHorizontalSplitter = args.HeaderHorizontalSplitter;
            myHeaderVerticalSplitter = args.HeaderVerticalSplitter;

            // -1 is the value SplitterMovedArgs sets for an old distance nobody supplied, and then
            // the control's current distance is used. For example, if OldHeaderHorizontalSplitter
            // is -1 and the control is at 120, the undo value becomes 120; if it is 90, 90 is
            // kept.
            myOldHeaderHorizontalSplitter = args.OldHeaderHorizontalSplitter == -1 ? detailedQuotesForm.DetailQuoteDisplayControl.HorizontalHeaderSplitterDistance : args.OldHeaderHorizontalSplitter;
            myOldHeaderVerticalSplitter = args.OldHeaderVerticalSplitter == -1 ? detailedQuotesForm.DetailQuoteDisplayControl.VerticalHeaderSplitterDistance : args.OldHeaderVerticalSplitter;
            myOldMainHorizontalSplitter = args.OldMainHorizontalSplitter == -1 ? detailedQuotesForm.DetailQuoteDisplayControl.HorizontalMainSplitterDistance : args.OldMainHorizontalSplitter;
            myOldMainVerticalSplitter = args.OldMainVerticalSplitter == -1 ? detailedQuotesForm.DetailQuoteDisplayControl.VerticalMainSplitterDistance : args.OldMainVerticalSplitter;
        }

        #region UndoAction Members

        public string GetActionName()
        {
            return "Move Splitter";
        }

        public DalleZo.Utility.Undo.UndoAction PerformUserAction()
        {
            detailedQuotesForm.DetailQuoteDisplayControl.HorizontalHeaderSplitterDistance = myHeaderHorizontalSplitter;
            detailedQuotesForm.DetailQuoteDisplayControl.VerticalHeaderSplitterDistance = myHeaderVerticalSplitter;
            detailedQuotesForm.DetailQuoteDisplayControl.HorizontalMainSplitterDistance = myMainHorizontalSplitter;
            detailedQuotesForm.DetailQuoteDisplayControl.VerticalMainSplitterDistance = myMainVerticalSplitter;
            // SetSplitters is called once, after all four distances have been assigned.
            detailedQuotesForm.DetailQuoteDisplayControl.SetSplitters();

            // Returning this lets the same object go back on the undo side after a redo.
            return this;
        }

        public DalleZo.Utility.Undo.UserAction PerformUndoAction()
        {
            detailedQuotesForm.DetailQuoteDisplayControl.HorizontalHeaderSplitterDistance = myOldHeaderHorizontalSplitter;
            detailedQuotesForm.DetailQuoteDisplayControl.VerticalHeaderSplitterDistance = myOldHeaderVerticalSplitter;
            detailedQuotesForm.DetailQuoteDisplayControl.HorizontalMainSplitterDistance = myOldMainHorizontalSplitter;
            detailedQuotesForm.DetailQuoteDisplayControl.VerticalMainSplitterDistance = myOldMainVerticalSplitter;
            // The old distances are applied the same way as the new ones: all four are assigned
            // first, then SetSplitters is called.
            detailedQuotesForm.DetailQuoteDisplayControl.SetSplitters();

            return this;
        }

        #endregion
    }
}
