/*
 * Shows time templates and their entries as a checkable tree and returns a chosen subset of them.
 * SetData wraps the templates in a TimeTemplatesTreeModel, and every other member reads that model
 * back from the tree, so SetData has to be called first. The checkbox handler and the two buttons
 * keep each template's three-state box in step with its entries' true/false boxes. The
 * TimeTemplates property rebuilds a collection from the tree, and it honours those boxes only when
 * Filter is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DalleZo.Windows.Forms.Utility.Tree;
using DalleZo.Windows.Forms.Utility.Tree.NodeControls;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DataExport
{
    public partial class TimeTemplatesControl : UserControl
    {
        public TimeTemplatesControl()
        {
            InitializeComponent();
            // Hooked here, after InitializeComponent has created nodeCheckBox.
            nodeCheckBox.CheckStateChanged += nodeCheckBox_CheckStateChanged;
        }

        public void SetData(IEnumerable<TimeTemplate> timeTemplates)
        {
            tvTimeTemplates.Model = new TimeTemplatesTreeModel(timeTemplates);
        }

        /// <summary>
        /// When false, TimeTemplates returns every template and entry whatever their boxes show.
        /// </summary>
        public bool Filter { get; set; }

        void nodeCheckBox_CheckStateChanged(object sender, TreePathEventArgs e)
        {
            var node = e.Path.LastNode as Node;
            // A template's state is pushed down: Checked or Indeterminate marks all its entries
            // for export, and Unchecked clears them.
            if (node is TimeTemplateTreeNode)
            {
                var ttNode = node as TimeTemplateTreeNode;
                foreach (var childNode in ttNode.Nodes)
                {
                    ((TimeTemplateEntryTreeNode)childNode).ShouldExport = !(ttNode.ShouldExport == CheckState.Unchecked);
                }
            }
            else if (node is TimeTemplateEntryTreeNode)
            {
                var ttEntryNode = node as TimeTemplateEntryTreeNode;
                var ttNode = ttEntryNode.Parent as TimeTemplateTreeNode;
                // An entry's change is pulled up. With 3 entries, 0 checked gives Unchecked, 3
                // gives Checked, and 1 or 2 gives Indeterminate.
                var checkedChildren = ttNode.Nodes.Count(n => (n as TimeTemplateEntryTreeNode).ShouldExport);
                if (checkedChildren == 0)
                {
                    ttNode.ShouldExport = CheckState.Unchecked;
                }
                else if (checkedChildren == ttNode.Nodes.Count)
                {
                    ttNode.ShouldExport = CheckState.Checked;
                }
                else
                {
                    ttNode.ShouldExport = CheckState.Indeterminate;
                }
            }
            // Redraws the tree so that boxes changed on other nodes show.
            tvTimeTemplates.Invalidate();
        }

        public TimeTemplatesCollection TimeTemplates
        {
            get
            {
                var templates = new TimeTemplatesCollection();

                // With Filter on, an Indeterminate template is kept, but only its checked entries
                // go into it.
                var timeTemplateNodes = from tt in (tvTimeTemplates.Model as TimeTemplatesTreeModel).Root.Nodes.OfType<TimeTemplateTreeNode>()
                                        where (Filter == false) || (tt.ShouldExport != CheckState.Unchecked)
                                        select tt;

                foreach (var timeTemplateNode in timeTemplateNodes)
                {
                    // Entries are cleared from the clone so that the template holds only the
                    // entries picked below, in tree order.
                    TimeTemplate template = timeTemplateNode.BoundItem.Clone();
                    template.Entries.Clear();

                    var entryNodes = from x in timeTemplateNode.Nodes.OfType<TimeTemplateEntryTreeNode>()
                                     where (Filter == false) || (x.ShouldExport == true)
                                     select x;

                    foreach (var entryNode in entryNodes)
                    {
                        template.Entries.Add(entryNode.BoundItem);
                    }

                    templates.Add(template);
                }
                return templates;
            }
        }

        private void btnCheckAll_Click(object sender, EventArgs e)
        {
            // Sets every template and entry directly, then redraws once.
            var timeTemplateNodes = from tt in (tvTimeTemplates.Model as TimeTemplatesTreeModel).Root.Nodes.OfType<TimeTemplateTreeNode>()
                                    select tt;

            foreach (var timeTemplateNode in timeTemplateNodes)
            {
                timeTemplateNode.ShouldExport = CheckState.Checked;

                foreach (TimeTemplateEntryTreeNode entryNode in timeTemplateNode.Nodes.OfType<TimeTemplateEntryTreeNode>())
                {
                    entryNode.ShouldExport = true;
                }
            }

            tvTimeTemplates.Invalidate();
        }

        private void btnUncheckAll_Click(object sender, EventArgs e)
        {
            // Same as btnCheckAll_Click, but clears every box.
            var timeTemplateNodes = from tt in (tvTimeTemplates.Model as TimeTemplatesTreeModel).Root.Nodes.OfType<TimeTemplateTreeNode>()
                                    select tt;

            foreach (var timeTemplateNode in timeTemplateNodes)
            {
                timeTemplateNode.ShouldExport = CheckState.Unchecked;

                foreach (TimeTemplateEntryTreeNode entryNode in timeTemplateNode.Nodes.OfType<TimeTemplateEntryTreeNode>())
                {
                    entryNode.ShouldExport = false;
                }
            }

            tvTimeTemplates.Invalidate();
        }
    }
}
