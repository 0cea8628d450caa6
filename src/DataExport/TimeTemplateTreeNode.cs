/*
 * Wraps one time template as a tree node, taking its Name from the bound template and starting its
 * export state as Checked.
 */
using System.Windows.Forms;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Windows.Forms.Utility.Tree;

namespace DataExport
{
    public class TimeTemplateTreeNode : Node
    {
        #region Properties

        public TimeTemplate BoundItem { get; set; }

        /// <summary>
        /// As a CheckState this can also hold Indeterminate, not only Checked and Unchecked.
        /// </summary>
        public CheckState ShouldExport { get; set; }

        public string Name
        {
            get { return BoundItem.Name; }
        }

        #endregion

        public TimeTemplateTreeNode(TimeTemplate timeTemplate)
        {
            BoundItem = timeTemplate;

            ShouldExport = CheckState.Checked;
        }
    }
}
