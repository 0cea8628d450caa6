/*
 * Keeps several ToolbarComboTree copies of one toolbar item in step and routes their events to one
 * proxy. AddItem subscribes to each tree's text-box click, text change, key press and Enter
 * events. Each handler first makes the sender the current item, then forwards to the attached
 * ToolbarComboTreeProxy. Property setters and node methods apply to every copy; Focus and ForceKey
 * act only on the current one. Items and proxies of other types are ignored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Windows.Forms;
using UtilityLibrary.WinControls.VSNetWinFormsUtilities;

namespace LorleZo
{
    public class ToolbarComboTreeController : ToolbarControlController
    {
        public ToolbarComboTreeController(string name)
            : base(name)
        { }

        /// <summary>
        /// Items that are not ToolbarComboTree are neither registered with the base nor subscribed.
        /// </summary>
        public override void AddItem(IToolbarItem item)
        {
            ToolbarComboTree comboTree = item as ToolbarComboTree;
            if (comboTree != null)
            {
                base.AddItem(item);
                comboTree.TextBoxClick += OnTextBoxClick;
                comboTree.TextChanged += OnTextChanged;
                comboTree.KeyPress += OnKeyPress;
                comboTree.EnterKeyPressed += OnEnterKeyPressed;
            }
        }

        /// <summary>
        /// Detaches the same four handlers AddItem attached, then lets the base drop the item.
        /// ToolbarComboTree.Dispose calls this so a disposed box keeps no subscriptions.
        /// </summary>
        public override void RemoveItem(IToolbarItem item)
        {
            ToolbarComboTree comboTree = item as ToolbarComboTree;
            if (comboTree != null)
            {
                comboTree.TextBoxClick -= OnTextBoxClick;
                comboTree.TextChanged -= OnTextChanged;
                comboTree.KeyPress -= OnKeyPress;
                comboTree.EnterKeyPressed -= OnEnterKeyPressed;
                base.RemoveItem(item);
            }
        }

        /// <summary>
        /// Only a ToolbarComboTreeProxy reaches the base here, which the cast in ComboTreeProxy
        /// relies on.
        /// </summary>
        public override void AttachProxy(IToolbarItemProxy proxy)
        {
            ToolbarComboTreeProxy comboTreeProxy = proxy as ToolbarComboTreeProxy;
            if (comboTreeProxy != null)
            {
                base.AttachProxy(comboTreeProxy);
            }
        }
        #region Properties on the current combo-tree ...
        /// <summary>
        /// A direct cast, which throws InvalidCastException if Proxy holds another type; the
        /// forwarding handlers read it only after IsProxyAttached.
        /// </summary>
        protected ToolbarComboTreeProxy ComboTreeProxy
        {
            get
            {
                return (ToolbarComboTreeProxy)Proxy;
            }
        }

        /// <summary>
        /// Read only after HasCurrentItem has been checked.
        /// </summary>
        protected ToolbarComboTree CurrentComboTree
        {
            get
            {
                return (ToolbarComboTree)CurrentItem;
            }
        }

        #region Text property ...

        internal void SetText(string text)
        {
            foreach (ToolbarComboTree c in Items)
            {
                c.Text = text;
            }
        }

        #endregion

        #region SelectedIndex property ...

        internal void SetSelectedIndex(int selectedIndex)
        {
        }

        #endregion

        #region SelectedItem property ...
        internal void SetSelectedItem(object selectedItem)
        {
        }
        #endregion

        #region SelectionStart property ...

        internal void SetSelectionStart(int selectionStart)
        {
            foreach (ToolbarComboTree c in Items)
            {
                c.SelectionStart = selectionStart;
            }
        }

        #endregion

        #region SelectionLength property ...

        internal void SetSelectionLength(int selectionLength)
        {
            foreach (ToolbarComboTree c in Items)
            {
                c.SelectionLength = selectionLength;
            }
        }

        #endregion

        #region ForeColor property ...

        internal void SetForeColor(Color color)
        {
            foreach (ToolbarComboTree c in Items)
            {
                c.ForeColor = color;
            }
        }
        #endregion

        #region Nodes property ...

        /// <summary>
        /// Setter only: every copy receives the same list instance, so DistinctNodeLists later
        /// finds it once and one change shows in all copies.
        /// </summary>
        internal List<TreeNode> Nodes
        {
            set
            {
                foreach (ToolbarComboTree c in Items)
                {
                    c.Nodes = value;
                }
            }
        }

        #endregion

        #endregion
        #region Invoke public combo-tree methods ...

        #region Nodes methods ...

        /// <summary>
        /// Copies that share a list clear it again, which changes nothing further.
        /// </summary>
        internal void Nodes_Clear()
        {
            foreach (ToolbarComboTree c in Items)
            {
                c.Nodes.Clear();
            }
        }

        /// <summary>
        /// The same TreeNode instance is added to each distinct node list of the copies.
        /// </summary>
        internal void Nodes_Add(TreeNode node)
        {
            foreach (List<TreeNode> nodes in DistinctNodeLists())
            {
                nodes.Add(node);
            }
        }

        internal void Nodes_AddRange(TreeNode[] nodes)
        {
            foreach (List<TreeNode> list in DistinctNodeLists())
            {
                list.AddRange(nodes);
            }
        }

        internal void Nodes_Insert(int index, TreeNode node)
        {
            foreach (List<TreeNode> nodes in DistinctNodeLists())
            {
                // List<T>.Insert throws ArgumentOutOfRangeException if index is greater than a
                // list's Count.
                nodes.Insert(index, node);
            }
        }

        /// <summary>
        /// The copies' node lists, each once: copies given one list through Nodes share it, so it
        /// is changed only once.
        /// </summary>
        private List<List<TreeNode>> DistinctNodeLists()
        {
            // Contains on a List of lists compares by reference, because List<T> does not override
            // Equals. Two separate lists with equal contents are both kept. For copies A and B
            // sharing list L and copy C holding M, the result is [L, M].
            List<List<TreeNode>> lists = new List<List<TreeNode>>();
            foreach (ToolbarComboTree c in Items)
            {
                if (!lists.Contains(c.Nodes))
                {
                    lists.Add(c.Nodes);
                }
            }
            return lists;
        }

        #endregion

        internal void FitOptimalSize()
        {
            foreach (ToolbarComboTree c in Items)
            {
                c.FitOptimalSize();
            }
        }

        internal void SelectAll()
        {
            foreach (ToolbarComboTree c in Items)
            {
                c.SelectAll();
            }
        }

        internal void Focus()
        {
            // With no current item the call does nothing.
            if (HasCurrentItem)
            {
                CurrentComboTree.Focus();
            }
        }
        
        internal void ForceKey(char key)
        {
            if (HasCurrentItem)
            {
                CurrentComboTree.ForceKey(key);
            }
        }

        #endregion
        #region Forward item events to proxy ...

        private void OnTextBoxClick(object sender, EventArgs args)
        {
            // The sender is made current before forwarding. While the proxy handles the event,
            // CurrentComboTree, Focus and ForceKey then refer to the box that raised it.
            UpdateCurrentComboTree(sender);
            if (IsProxyAttached)
            {
                ComboTreeProxy.OnTextBoxClick(sender, args);
            }
        }

        private void OnTextChanged(object sender, EventArgs args)
        {
            UpdateCurrentComboTree(sender);
            if (IsProxyAttached)
            {
                ComboTreeProxy.OnTextChanged(sender, args);
            }
        }

        private void OnKeyPress(object sender, KeyPressEventArgs args)
        {
            UpdateCurrentComboTree(sender);
            if (IsProxyAttached)
            {
                // The same KeyPressEventArgs instance is passed on, so a Handled value set by the
                // proxy applies to the original key press.
                ComboTreeProxy.OnKeyPress(sender, args);
            }
        }

        private void OnEnterKeyPressed(object sender, EventArgs args)
        {
            UpdateCurrentComboTree(sender);
            if (IsProxyAttached)
            {
                ComboTreeProxy.OnEnterKeyPressed(sender, args);
            }
        }

        private void OnSelectedValueChanged(object sender, EventArgs args)
        {
            UpdateCurrentComboTree(sender);
            if (IsProxyAttached)
            {
                ComboTreeProxy.OnSelectedValueChanged(sender, args);
            }
        }

        private void OnSelectionChangeCommitted(object sender, EventArgs args)
        {
            UpdateCurrentComboTree(sender);
            if (IsProxyAttached)
            {
                ComboTreeProxy.OnSelectionChangeCommitted(sender, args);
            }
        }

        private void OnSelectedIndexChanged(object sender, EventArgs args)
        {
            UpdateCurrentComboTree(sender);
            if (IsProxyAttached)
            {
                ComboTreeProxy.OnSelectedIndexChanged(sender, args);
            }
        }
        #endregion
        #region Utility methods ...

        private void UpdateCurrentComboTree(object sender)
        {
            // A sender that is not a ToolbarComboTree leaves the current item unchanged.
            ToolbarComboTree comboTree = sender as ToolbarComboTree;
            if (comboTree != null)
            {
                UpdateCurrentItem(comboTree);
            }
        }
        #endregion
    }
}
