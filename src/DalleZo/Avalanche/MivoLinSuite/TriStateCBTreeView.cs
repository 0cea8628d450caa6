using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DalleZo.Avalanche.MivoLinSuite
{
	/// <summary>
	/// A tree view with check boxes. With CheckBoxesTriState on, checking a node checks or clears
	/// all nodes below it, and a node above is checked when all its children are, indeterminate when
	/// some are, and clear when none are. Nodes that IsNodeEnabled refuses cannot be checked.
	/// </summary>
	public class TriStateCBTreeView : TreeView
	{
		private Dictionary<TreeNode, CheckState> myStates = new Dictionary<TreeNode, CheckState>();
		private bool mySettingState;

		public bool CheckBoxesTriState { get; set; }

		/// <summary>
		/// Decides whether the user may check a node; null allows every node.
		/// </summary>
		public Func<TreeNode, bool> IsNodeEnabled { get; set; }

		public CheckState GetState(TreeNode node)
		{
			CheckState state;
			if (myStates.TryGetValue(node, out state))
				return state;
			return node.Checked ? CheckState.Checked : CheckState.Unchecked;
		}

		/// <summary>
		/// Sets the node, and with CheckBoxesTriState its subtree, then brings the nodes above it in
		/// line.
		/// </summary>
		public void SetState(TreeNode node, CheckState state)
		{
			bool wasSetting = mySettingState;
			mySettingState = true;
			try
			{
				setNode(node, state);
				if (CheckBoxesTriState)
				{
					if (state != CheckState.Indeterminate)
						setSubtree(node, state);
					updateParents(node.Parent);
				}
			}
			finally
			{
				mySettingState = wasSetting;
			}
		}

		protected override void OnBeforeCheck(TreeViewCancelEventArgs e)
		{
			if (!mySettingState && IsNodeEnabled != null && !IsNodeEnabled(e.Node))
				e.Cancel = true;
			base.OnBeforeCheck(e);
		}

		protected override void OnAfterCheck(TreeViewEventArgs e)
		{
			if (!mySettingState)
				SetState(e.Node, e.Node.Checked ? CheckState.Checked : CheckState.Unchecked);
			base.OnAfterCheck(e);
		}

		private void setNode(TreeNode node, CheckState state)
		{
			myStates[node] = state;
			bool check = state == CheckState.Checked;
			if (node.Checked != check)
				node.Checked = check;
		}

		private void setSubtree(TreeNode node, CheckState state)
		{
			foreach (TreeNode child in node.Nodes)
			{
				if (IsNodeEnabled != null && !IsNodeEnabled(child))
					continue;
				setNode(child, state);
				setSubtree(child, state);
			}
		}

		private void updateParents(TreeNode parent)
		{
			for (; parent != null; parent = parent.Parent)
			{
				int checkedCount = 0;
				bool mixed = false;
				foreach (TreeNode child in parent.Nodes)
				{
					CheckState s = GetState(child);
					if (s == CheckState.Checked)
						checkedCount++;
					else if (s == CheckState.Indeterminate)
						mixed = true;
				}
				CheckState state = checkedCount == parent.Nodes.Count && parent.Nodes.Count > 0 ? CheckState.Checked
					: (checkedCount > 0 || mixed ? CheckState.Indeterminate : CheckState.Unchecked);
				setNode(parent, state);
			}
		}
	}
}
