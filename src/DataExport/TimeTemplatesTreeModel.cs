/*
 * Builds a two-level tree from time templates, with one node per template under Root and, beneath
 * each, one child node per entry of that template, both in enumeration order.
 */
using System.Collections.Generic;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Windows.Forms.Utility.Tree;

namespace DataExport
{
    public class TimeTemplatesTreeModel:TreeModel
    {
        public TimeTemplatesTreeModel(IEnumerable<TimeTemplate> timeTemplates)
        {
            BuildModel(timeTemplates);
        }

        /// <summary>
        /// Clears Nodes before adding, so a later call rebuilds from the new sequence instead of
        /// appending to it; a null sequence throws when the foreach starts.
        /// </summary>
        public void BuildModel(IEnumerable<TimeTemplate> timeTemplates)
        {
            // clear down
            Nodes.Clear();

            foreach (TimeTemplate timeTemplate in timeTemplates)
                AddNode(timeTemplate);
        }

        /// <summary>
        /// All entry children are attached before the template node is added to Root.
        /// </summary>
        private void AddNode(TimeTemplate timeTemplate)
        {
            // create node (and children) that we want to add
            var ttNode = new TimeTemplateTreeNode(timeTemplate);
            
            foreach (TimeTemplateEntry ttEntry in timeTemplate.Entries)
            {
                var node = new TimeTemplateEntryTreeNode(ttEntry);
                ttNode.Nodes.Add(node);
            }

            // add to root node
            Root.Nodes.Add(ttNode);
        }
    }
}
