/*
 * Shows external data symbols in a multi-column tree, where each row's checkbox is bound to that
 * row's ShouldExport flag. The control returns either every symbol or only the checked ones.
 * SetData must run before ExternalDataSymbols or either Check All or Uncheck All button is used,
 * because each of those reads the tree model that SetData installs. The buttons and the checkbox
 * handler invalidate the tree after a flag changes, so the rows redraw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.ExtDataKitSuite;

namespace DataExport
{
    public partial class ExternalDataConfigurationControl : UserControl
    {
        public ExternalDataConfigurationControl()
        {
            InitializeComponent();
            nodeCheckBox.CheckStateChanged += new EventHandler<DalleZo.Windows.Forms.Utility.Tree.TreePathEventArgs>(nodeCheckBox_CheckStateChanged);
        }

        /// <summary>
        /// Each call builds a new model from the given symbols and replaces the tree's current
        /// model.
        /// </summary>
        public void SetData(IEnumerable<ExtDataSymbolBase> macros)
        {
            var model = new ExternalDataTreeModel(macros);
            tvExternalDataConfig.Model = model;
        }

        /// <summary>
        /// When false, ExternalDataSymbols ignores the checkboxes and returns every symbol.
        /// </summary>
        public bool Filter
        {
            get;
            set;
        }

        void nodeCheckBox_CheckStateChanged(object sender, DalleZo.Windows.Forms.Utility.Tree.TreePathEventArgs e)
        {
            tvExternalDataConfig.Invalidate();
        }

        public IEnumerable<ExtDataSymbolBase> ExternalDataSymbols
        {
            get
            {
                if (!Filter)
                {
                    // Only top-level nodes under Root are read. ToArray takes a snapshot, so later
                    // checkbox changes do not alter the returned sequence.
                    return (tvExternalDataConfig.Model as DalleZo.Windows.Forms.Utility.Tree.TreeModel).Root.Nodes
                        .OfType<ExternalDataTreeNode>()
                        .Select(es => es.BoundItem)
                        .ToArray();
                }
                                    
                return (tvExternalDataConfig.Model as DalleZo.Windows.Forms.Utility.Tree.TreeModel).Root.Nodes
                        .OfType<ExternalDataTreeNode>()
                        .Where(es => es.ShouldExport)
                        .Select(es => es.BoundItem)
                        .ToArray();
            }
        }

        void btnCheckAll_Click(object sender, EventArgs e)
        {
            // Sets the flag on top-level nodes only, then invalidates the tree so the checkboxes
            // redraw with the new value.
            foreach (var symbol in (tvExternalDataConfig.Model as DalleZo.Windows.Forms.Utility.Tree.TreeModel).Root.Nodes.OfType<ExternalDataTreeNode>())
            {
                symbol.ShouldExport = true;
            }
            tvExternalDataConfig.Invalidate();
        }

        void btnUncheckAll_Click(object sender, EventArgs e)
        {
            foreach (var symbol in (tvExternalDataConfig.Model as DalleZo.Windows.Forms.Utility.Tree.TreeModel).Root.Nodes.OfType<ExternalDataTreeNode>())
            {
                symbol.ShouldExport = false;
            }
            tvExternalDataConfig.Invalidate();
        }

    }
}
