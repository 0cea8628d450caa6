/*
 * Carries the four new splitter distances of a move and, optionally, the four distances from
 * before it, for MoveSplittersAction to consume.
 */
namespace DetailedQuotes.Actions
{
    #region Using directives


    #endregion

    public class SplitterMovedArgs
    {
        public int MainHorizontalSplitter { get; set; }

        public int MainVerticalSplitter { get; set; }

        public int HeaderHorizontalSplitter { get; set; }

        public int HeaderVerticalSplitter { get; set; }

        public int OldMainHorizontalSplitter { get; set;}

        public int OldMainVerticalSplitter { get; set; }

        public int OldHeaderHorizontalSplitter { get; set; }

        public int OldHeaderVerticalSplitter { get; set; }

        public SplitterMovedArgs(int mainHorizontalSplitter, int mainVerticalSplitter, int headerHorizontalSplitter, int headerVerticalSplitter)
        {
            MainHorizontalSplitter = mainHorizontalSplitter;
            MainVerticalSplitter = mainVerticalSplitter;
            HeaderHorizontalSplitter = headerHorizontalSplitter;
            HeaderVerticalSplitter = headerVerticalSplitter;

            // The old values start as -1. MoveSplittersAction replaces -1 with the control's
            // current distance, so set the Old properties after construction only to supply
            // explicit undo values.
            OldHeaderHorizontalSplitter = OldHeaderVerticalSplitter = OldMainHorizontalSplitter = OldMainVerticalSplitter = -1;
        }
    }
}
