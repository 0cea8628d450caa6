/*
 * Fills a tree model with one top-level ExpressionShortcutTreeNode per macro, in input order, at
 * construction; BuildModel can be called again to rebuild it.
 */
using System.Collections.Generic;
using DalleZo.Avalanche.Expressions;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Windows.Forms.Utility.Tree;

namespace DataExport
{
    public class ExpressionShortcutsTreeModel : TreeModel
    {
        public ExpressionShortcutsTreeModel(IEnumerable<MacroRecord> macros)
        {
            BuildModel(macros);
        }
        
        public void BuildModel(IEnumerable<MacroRecord> macros)
        {
            // Clearing first makes a second call replace the nodes instead of appending
            // duplicates.
            Nodes.Clear();
            foreach (var mac in macros)
            {
                Nodes.Add(new ExpressionShortcutTreeNode(mac));
            }
        }
    }
}
