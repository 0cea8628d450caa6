/*
 * Wraps one time template entry as a tree node, showing its interval and its start and end minutes
 * as display text, with an export flag that starts as true.
 */
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Windows.Forms.Utility.Tree;

namespace DataExport
{
    public class TimeTemplateEntryTreeNode : Node
    {
        #region Properties

        public TimeTemplateEntry BoundItem { get; set; }

        public bool ShouldExport { get; set; }

        public string Interval
        {
            get
            {
                // An interval of zero shows as the text I-Default rather than the number.
                return BoundItem.Interval == 0 ? "I-Default" : BoundItem.Interval.ToString();
            }
        }

        public string StartTime
        {
            get
            {
                return FormatTime(BoundItem.StartTime);
            }
        }

        public string EndTime
        {
            get
            {
                return FormatTime(BoundItem.EndTime);
            }
        }

        #endregion

        public TimeTemplateEntryTreeNode(TimeTemplateEntry timeTemplateEntry)
        {
            BoundItem = timeTemplateEntry;

            ShouldExport = true;
        }

        #region Static methods

        /// <summary>
        /// Splits a minute count into whole hours and two-digit minutes, so 135 gives 2:15 and 60
        /// gives 1:00; hours do not wrap at 24, so 1500 gives 25:00.
        /// </summary>
        public static string FormatTime(int mins)
        {
            int hours = mins / 60;
            return hours + ":" + (mins % 60).ToString("00");
        }
        #endregion
    }
}
