/*
 * Tests the tree view library: a TreeModel of Node objects, the TreeViewAdv built over it, and a
 * NodeCheckBox bound by name to a ShouldExport property. The two node classes give that property
 * different types, bool and CheckState, so the one checkbox control covers both a two-state and a
 * three-state value.
 */
using System;
using System.Windows.Forms;
using DalleZo.Windows.Forms.Utility.Tree;
using DalleZo.Windows.Forms.Utility.Tree.NodeControls;
using Xunit;

namespace Avalanche.Tests
{
	public class TreeModelTests
	{
		private class GroupNode : Node
		{
			/// <summary>
			/// CheckState lets the group hold Indeterminate.
			/// </summary>
			public CheckState ShouldExport { get; set; }
		}

		private class EntryNode : Node
		{
			public bool ShouldExport { get; set; }
		}

		[Fact]
		public void CheckBoxTogglesBoundValueAndReportsTheNodePath()
		{
			TreeModel model = new TreeModel();
			GroupNode group = new GroupNode();
			EntryNode entry = new EntryNode();
			group.Nodes.Add(entry);
			model.Nodes.Add(group);
			Assert.Same(group, entry.Parent);
			Assert.Same(model, entry.Model);
			// GetPath lists nodes from the top level down and does not include the model itself.
			Assert.Equal(new object[] { group, entry }, model.GetPath(entry).FullPath);

			using (TreeViewAdv tree = new TreeViewAdv())
			{
				NodeCheckBox checkBox = new NodeCheckBox();
				checkBox.DataPropertyName = "ShouldExport";
				tree.NodeControls.Add(checkBox);
				// The model is set after the node control is added, so the tree is built with the
				// checkbox in place.
				tree.Model = model;

				TreeNodeAdv groupNode = tree.Root.Children[0];
				TreeNodeAdv entryNode = groupNode.Children[0];
				Assert.Same(group, groupNode.Tag);
				Assert.False(groupNode.IsLeaf);
				Assert.True(entryNode.IsLeaf);

				TreePath reported = null;
				checkBox.CheckStateChanged += delegate(object sender, TreePathEventArgs e) { reported = e.Path; };
				// One left click at (2, 2). MouseDown is called directly, with no window shown.
				MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0);

				checkBox.MouseDown(entryNode, click);
				Assert.True(entry.ShouldExport);
				// CheckStateChanged carries the path to the node that changed.
				Assert.Same(entry, reported.LastNode);
				Assert.Equal(new object[] { group, entry }, reported.FullPath);

				// A tri-state value: indeterminate and unchecked become checked, checked unchecked.
				group.ShouldExport = CheckState.Indeterminate;
				checkBox.MouseDown(groupNode, click);
				Assert.Equal(CheckState.Checked, group.ShouldExport);
				checkBox.MouseDown(groupNode, click);
				Assert.Equal(CheckState.Unchecked, group.ShouldExport);

				// The tree follows nodes added to and cleared from the model.
				model.Nodes.Add(new GroupNode());
				// The tree picks up a node added to model.Nodes without being bound again.
				Assert.Equal(2, tree.Root.Children.Count);
				model.Nodes.Clear();
				Assert.Empty(tree.Root.Children);
			}

			Assert.Throws<ArgumentNullException>(() => new TreePathEventArgs(null));
			Assert.Throws<ArgumentException>(() =>
				new TreeModelEventArgs(new TreePath(), new int[] { 0, 1 }, new object[] { entry }));
		}
	}
}
