using System.Collections.Generic;
using DalleZo.Avalanche.ExtDataKitSuite;
using DalleZo.Windows.Forms.Utility.Tree;

namespace DataExport
{
    public class ExternalDataTreeModel : TreeModel
    {
        public ExternalDataTreeModel(IEnumerable<ExtDataSymbolBase> externalDataSymbols)
        {
            BuildModel(externalDataSymbols);
        }

        /// <summary>
        /// Clears the nodes first, so a second call replaces the list instead of appending to it.
        /// Nodes are added in enumeration order, and an empty sequence leaves the tree empty.
        /// </summary>
        public void BuildModel(IEnumerable<ExtDataSymbolBase> externalDataSymbols)
        {
            Nodes.Clear();
            foreach (var e in externalDataSymbols)
            {
                Nodes.Add(new ExternalDataTreeNode(e));
            }
        }
    }

    public class ExternalDataTreeNode : Node
    {
        public ExtDataSymbolBase BoundItem { get; set; }

        public bool ShouldExport { get; set; }

        /// <summary>
        /// These getters read BoundItem on every call, so they reflect a reassigned BoundItem or
        /// later changes to the bound symbol.
        /// </summary>
        public string Symbol
        {
            get { return BoundItem.Name; }
        }

        public string Category
        {
            get { return BoundItem.Category; }
        }

        public string Description
        {
            get { return BoundItem.Description; }
        }

        public string File
        {
            get { return BoundItem.DisplayPath; }
        }

        public string Sheet
        {
            get { return BoundItem.DisplayAttributes; }
        }

        public ExternalDataTreeNode(ExtDataSymbolBase expressionShortcut)
        {
            BoundItem = expressionShortcut;
            // Every new node starts marked for export.
            ShouldExport = true;
        }
    }
}
