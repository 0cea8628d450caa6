/*
 * Wraps one MacroRecord as a tree node whose name, category, description and expression properties
 * read through to that record, plus an export flag that starts true.
 */
using DalleZo.Avalanche.Expressions;
using DalleZo.Windows.Forms.Utility.Tree;

namespace DataExport
{
    public class ExpressionShortcutTreeNode : Node
    {
        public MacroRecord BoundItem { get; set; }

        public bool ShouldExport { get; set; }
        
        /// <summary>
        /// These read BoundItem on each access, so a null BoundItem makes them throw.
        /// </summary>
        public string Name { get { return BoundItem.Name; } }

        public string Category { get { return BoundItem.Category; } }

        public string Description { get { return BoundItem.Description; } }

        public string Expression { get { return BoundItem.Expression; } }

        public ExpressionShortcutTreeNode(MacroRecord expressionShortcut)
        {
            BoundItem = expressionShortcut;
            ShouldExport = true;
        }
    }
}
