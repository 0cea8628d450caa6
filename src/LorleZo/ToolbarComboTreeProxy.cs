/*
 * Keeps one combo-tree toolbar item in step across all its on-screen ToolbarComboTree copies and
 * passes their events on to subscribers. Setters store each value in a cache field and, while
 * attached, hand it to ToolbarComboTreeController, which writes it into every copy. Getters read
 * the controller's current copy when there is one. When a box is shown, PropagateState writes the
 * cache into it, and PickState reads text, selection and colour back, so the next box starts from
 * the same state. Events run the other way: the controller makes the sending copy current, then
 * calls the internal On* methods here.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

using UtilityLibrary.WinControls.VSNetWinFormsUtilities;

namespace LorleZo
{
    /// <summary>
    /// State store for the combo tree on the proxy side. While no box is current, getters return
    /// the cached values; setters always update the cache and push the value to every copy while
    /// attached.
    /// </summary>
    public class ToolbarComboTreeProxy : ToolbarControlProxy
    {
        #region Events declaration ...

        /// <summary>
        /// Subscribers get the copy that raised the event as sender, not this proxy, along with the
        /// same args instance that copy raised.
        /// </summary>
        public event EventHandler TextBoxClick;
        public event EventHandler TextChanged;
        public event KeyPressEventHandler KeyPress;
        public event EventHandler EnterKeyPressed;
        public event EventHandler SelectedValueChanged;
        public event EventHandler SelectionChangeCommitted;
        public event EventHandler SelectedIndexChanged;
        #endregion

        #region Fields declaration ...

        /// <summary>
        /// Starts empty rather than null, so the Length check in PropagateState works before any
        /// text has been set.
        /// </summary>
        private string myText = "";

        /// <summary>
        /// Starts as an empty list, so the first box attached gets a list that later Nodes_Add
        /// calls can grow. After the setter or PropagateState runs, this is the same instance the
        /// copies hold.
        /// </summary>
        private List<TreeNode> myNodes = new List<TreeNode>();

        /// <summary>
        /// The getter returns this field only while no box is current.
        /// </summary>
        private TreeNode mySelectedNode;

        /// <summary>
        /// These two are restored into a box only when PropagateState's enabled-and-non-empty-text
        /// check passes.
        /// </summary>
        private int mySelectionStart = 0;
        private int mySelectionLength = 0;

        /// <summary>
        /// PropagateState assigns this value as it is. Color.Empty on a WinForms control makes the
        /// box take its parent's colour.
        /// </summary>
        private Color myForeColor = Color.Empty;

        /// <summary>
        /// The first time state is pushed to a box it goes through a separate text path; after that
        /// the text is always copied.
        /// </summary>
        private bool myFirstAttach = true;

        #endregion

        public ToolbarComboTreeProxy(string name)
            : base(name)
        { }

        #region Forwarded on the controller events ...

        /// <summary>
        /// The controller calls this after making sender the current item, so a handler that reads
        /// Text or SelectionStart gets that copy's values.
        /// </summary>
        internal void OnTextBoxClick(object sender, EventArgs args)
        {
            if (TextBoxClick != null)
            {
                TextBoxClick(sender, args);
            }
        }

        internal void OnTextChanged(object sender, EventArgs args)
        {
            if (TextChanged != null)
            {
                TextChanged(sender, args);
            }
        }

        internal void OnKeyPress(object sender, KeyPressEventArgs args)
        {
            if (KeyPress != null)
            {
                KeyPress(sender, args);
            }
        }

        internal void OnEnterKeyPressed(object sender, EventArgs args)
        {
            if (EnterKeyPressed != null)
            {
                EnterKeyPressed(sender, args);
            }
        }

        internal void OnSelectedValueChanged(object sender, EventArgs args)
        {
            if (SelectedValueChanged != null)
            {
                SelectedValueChanged(sender, args);
            }
        }

        internal void OnSelectionChangeCommitted(object sender, EventArgs args)
        {
            if (SelectionChangeCommitted != null)
            {
                SelectionChangeCommitted(sender, args);
            }
        }

        internal void OnSelectedIndexChanged(object sender, EventArgs args)
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(sender, args);
            }
        }
        #endregion
        #region Properties on the controller ...

        protected ToolbarComboTreeController ComboTreeController
        {
            get
            {
                return (ToolbarComboTreeController)Controller;
            }
        }
        #endregion

        #region Properties on the current combo-tree ...
        public ToolbarComboTree CurrentComboTree
        {
            get
            {
                return (ToolbarComboTree)CurrentItem;
            }
        }

        #region Text property ...
        /// <summary>
        /// The getter reads the live box, so typed text shows at once. myText catches up only
        /// through this setter or through PickState.
        /// </summary>
        public string Text
        {
            get
            {
                if (!HasCurrentItem)
                {
                    return myText;
                }
                return CurrentComboTree.Text;
            }
            set
            {
                myText = value;
                if (IsAttached)
                {
                    ComboTreeController.SetText(value);
                }
            }
        }
        #endregion

        #region Nodes property ...
        public List<TreeNode> Nodes
        {
            get
            {
                if (!HasCurrentItem)
                {
                    return myNodes;
                }
                // Usually the same instance as myNodes, because the setter and PropagateState give
                // every box this list, so a change made through it shows in all copies.
                return CurrentComboTree.Nodes;
            }
            set
            {
                // A null value is cached as it is; PropagateState then leaves a new box's nodes
                // and optimal size untouched.
                myNodes = value;
                if (IsAttached)
                {
                    ComboTreeController.Nodes = value;
                }
            }
        }
        #endregion

        #region SelectedNode property ...
        public TreeNode SelectedNode
        {
            get
            {
                if (!HasCurrentItem)
                {
                    return mySelectedNode;
                }
                return CurrentComboTree.SelectedNode;
            }
            set
            {
                mySelectedNode = value;
                if (IsAttached)
                {
                    ComboTreeController.SetSelectedItem(value);
                }
            }
        }
        #endregion

        #region SelectionStart property ...

        public int SelectionStart
        {
            get
            {
                if (!HasCurrentItem)
                {
                    return mySelectionStart;
                }
                return CurrentComboTree.SelectionStart;
            }
            set
            {
                // The value is not checked against the text length here; each copy gets it
                // unchanged.
                mySelectionStart = value;
                if (IsAttached)
                {
                    ComboTreeController.SetSelectionStart(value);
                }
            }
        }
        #endregion

        #region SelectionLength property ...

        public int SelectionLength
        {
            get
            {
                if (!HasCurrentItem)
                {
                    return mySelectionLength;
                }
                return CurrentComboTree.SelectionLength;
            }
            set
            {
                mySelectionLength = value;
                if (IsAttached)
                {
                    ComboTreeController.SetSelectionLength(value);
                }
            }
        }
        #endregion

        #region ForeColor property ...
        public Color ForeColor
        {
            get
            {
                if (!HasCurrentItem)
                {
                    return myForeColor;
                }
                return CurrentComboTree.ForeColor;
            }
            set
            {
                myForeColor = value;
                if (IsAttached)
                {
                    ComboTreeController.SetForeColor(value);
                }
            }
        }
        #endregion

        #region Invoke public combo-tree methods ...

        /// <summary>
        /// Unlike the property setters, these methods keep no cache, so a call made while not
        /// attached does nothing and is not replayed later. PropagateState does, however, run
        /// FitOptimalSize for each new box that gets cached nodes.
        /// </summary>
        public void FitOptimalSize()
        {
            if (IsAttached)
            {
                ComboTreeController.FitOptimalSize();
            }
        }
        
        public void SelectAll()
        {
            if (IsAttached)
            {
                ComboTreeController.SelectAll();
            }
        }

        /// <summary>
        /// Only the controller's current copy takes focus or the forced key; with no current copy
        /// nothing happens, even while attached.
        /// </summary>
        public void Focus()
        {
            if (IsAttached)
            {
                ComboTreeController.Focus();
            }
        }
        
        public void ForceKey(char key)
        {
            if (IsAttached)
            {
                ComboTreeController.ForceKey(key);
            }
        }

        #endregion
        #endregion

        #region Propagate properties to the current combo-tree ...
        /// <summary>
        /// Pushes the cached state into a newly attached box. Nodes are assigned before
        /// FitOptimalSize so the size is measured from those nodes. The selection is restored only
        /// when the proxy is enabled and the text is non-empty.
        /// </summary>
        protected internal override void PropagateState(Control control)
        {
            base.PropagateState(control);
            // This is a hard cast: a control that is not a ToolbarComboTree throws
            // InvalidCastException here, after the base state has already been pushed.
            ToolbarComboTree ctt = (ToolbarComboTree)control;
            if (myNodes != null)
            {
                ctt.Nodes = myNodes;
                ctt.FitOptimalSize();
            }
            if (myFirstAttach)
            {
                bool hideText = false;
                // hideText is always false, so this condition always holds and the text is always
                // copied.
                if (myText != "" || !hideText)
                {
                    ctt.Text = myText;
                }
                myFirstAttach = false;
            }
            else
            {
                ctt.Text = myText;
            }
            // For example, text "abc" with start 1 and length 2 selects "bc" again. With empty
            // text or a disabled proxy, the box keeps its own selection.
            if (Enabled && myText.Length > 0)
            {
                ctt.SelectionStart = mySelectionStart;
                ctt.SelectionLength = mySelectionLength;
            }
            // Applied on every attach, Color.Empty included, so the cached colour always replaces
            // the box's current one.
            ctt.ForeColor = myForeColor;
        }

        /// <summary>
        /// Saves the box's text, selection and colour so that PropagateState can restore them
        /// later. Nodes are not read back, because they share the same list.
        /// </summary>
        protected internal override void PickState(Control control)
        {
            base.PickState(control);

            ToolbarComboTree ctt = (ToolbarComboTree)control;
            // These four are the only values read back, and the next PropagateState writes them
            // into the next box. Because the text is read first, the Length check in
            // PropagateState reflects this box's final text.
            myText = ctt.Text;
            mySelectionStart = ctt.SelectionStart;
            mySelectionLength = ctt.SelectionLength;
            myForeColor = ctt.ForeColor;
        }
        #endregion
    }
}
