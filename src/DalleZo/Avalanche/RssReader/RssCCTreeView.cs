/*
 * Shows RSS categories as root nodes with their channels as children, rebuilt from the RssManager
 * whenever its category or channel set changes and only repainted otherwise. The current object is
 * cached in mySelectedRssObject. updateSelectedRssObject refreshes it from the selected node's Tag
 * and announces it through SelectedRssObjectChanged, while the selection setters search the tree
 * for a node whose Tag is that same object. The public commands open category or channel dialogs
 * or delete through the manager, then reload the tree with an object to reselect. Nodes paint
 * themselves from the shared theme, and the context menu is rebuilt on each popup from the parent
 * RssControl's items plus a local Open Link item.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using DalleZo.Windows.Forms.Utility;

using DalleZo.Avalanche.RssReader.Dialogs;
using DalleZo.Utility;

using AvalancheResources;

using String = System.String;

namespace DalleZo.Avalanche.RssReader
{
    public class RssCCTreeView : TreeViewEx
    {
     //------------------------------------------------------------------------
        
     //------------------------------------------------------------------------
        public RssCCTreeView(RssManager rssManager)
        {
            // ResizeRedraw repaints on resize, which matters because node painting stretches each
            // row to the current client width.
            SetStyle(ControlStyles.ResizeRedraw, true);
            
            myManager = rssManager;
            // Removed again in Dispose; otherwise the manager's event keeps a reference to this
            // control and would call Load on it after disposal.
            myManager.Changed += myManager_Changed;

            //
            // load tree at start ups
            //
            Load(null);

            //
            // init context menu.
            //
            initContextMenu();

            //
            // init theme
            //
            Theme = new RssCategoryTreeTheme();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                myManager.Changed -= myManager_Changed;
            }

            base.Dispose(disposing);
        }

     //------------------------------------------------------------------------

        private void Load(IRssObject toSelect)
        {
            // BeginUpdate and EndUpdate suppress redraws while every node is rebuilt.
            BeginUpdate();

            // All nodes are recreated, so selection cannot survive through node objects and is
            // restored by object identity through SelectedRssObject.
            Nodes.Clear();

            // Categories become root nodes in the order returned, each holding its channels. The
            // tree is only two levels deep, which the search in the SelectedRssObject setter
            // relies on.
            RssCategory[] cats = myManager.GetCategories(true, true);
            foreach (RssCategory cat in cats)
            {
                var catNode = new CategoryTreeNode(cat);
                Nodes.Add(catNode);

                RssChannel[] channels = myManager.GetChannelsForCategory(cat);
                foreach (RssChannel ch in channels)
                {
                    var chNode = new ChannelTreeNode(ch);
                    catNode.Nodes.Add(chNode);
                }
            }

            // With null, the setter would ignore the value anyway; the selection is left to
            // whatever the TreeView holds after clearing.
            if (toSelect != null)
            {
                SelectedRssObject = toSelect;
            }

            EndUpdate();
            
			// Covers the cases where no AfterSelect was raised, such as toSelect being null or not
			// found. The cached object is reset to the actual selection, and the event fires only
			// if the reference differs.
			updateSelectedRssObject();
        }

        /// <summary>
        /// Null when a channel or nothing is selected.
        /// </summary>
        public RssCategory SelectedRssCategory
        {
            get
            {
                return (SelectedRssObject as RssCategory);
            }
            set 
            { 
                SelectedRssObject = value; 
            }
        }

		// will return the RssCategory if the selected tree node is not a channel or the category
		// of a channel if the selected item is a child channel node
		public RssCategory SelectedRssCategoryExt
		{
			get
			{
				if (SelectedNode == null)
					return null;

				if (SelectedNode.Tag is RssCategory)
					return SelectedNode.Tag as RssCategory;

				// For a channel node, the parent is its category node, so the channel's category
				// is returned.
				if (SelectedNode.Parent != null)
					return SelectedNode.Parent.Tag as RssCategory;

				return null;
			}
		}

		public RssChannel SelectedRssChannel
        {
            get
            {
                return (SelectedRssObject as RssChannel);
            }
            set 
            { 
                SelectedRssObject = value; 
            }
        }

        /// <summary>
        /// The getter returns the cached value, which changes only in updateSelectedRssObject and
        /// not directly when SelectedNode changes.
        /// </summary>
        public IRssObject SelectedRssObject
        {
            get
            {
                return mySelectedRssObject;
            }
            set
            {
                // Null is ignored, so the selection cannot be cleared through this property.
                if (value == null)
                {
                    return;
                }

                // Matching is by reference on Tag over roots and their direct children only. An
                // object not in the tree leaves the selection unchanged, and if the same object
                // sits under more than one category, the first in tree order is selected.
                foreach (TreeNode tn in Nodes)
                {
                    if (tn.Tag == value)
                    {
                        // Setting SelectedNode raises AfterSelect, which refreshes the cache and
                        // fires SelectedRssObjectChanged.
                        SelectedNode = tn;
                        return;
                    }

                    foreach (TreeNode childTn in tn.Nodes)
                    {
                        if (childTn.Tag == value)
                        {
                            SelectedNode = childTn;
                            return;
                        }
                    }
                }
            }
        }

        public event EventHandler SelectedRssObjectChanged;

        private IRssObject getSelectedRssObject()
        {
            TreeNode node = SelectedNode;

            if (node == null)
            {
                return null;
            }
            
            // A Tag that is not an IRssObject yields null.
            return (node.Tag as IRssObject);
        }

        private void updateSelectedRssObject()
        {
            IRssObject newObj = getSelectedRssObject();

            // This is a reference comparison, so reselecting the same object after a reload
            // recreates its node but fires no event.
            if (newObj != mySelectedRssObject)
            {
                mySelectedRssObject = newObj;

                if (SelectedRssObjectChanged != null)
                {
                    // Listeners get null event args and must read SelectedRssObject themselves.
                    SelectedRssObjectChanged(this, null);
                }
            }
        }

     //------------------------------------------------------------------------

        private void InitializeComponent()
        {
            FullRowSelect = true;
            HideSelection = false;
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            // Base runs first, so AfterSelect handlers run before SelectedRssObjectChanged is
            // raised.
            base.OnAfterSelect(e);
            updateSelectedRssObject();
        }

     //------------------------------------------------------------------------

        public RssCategoryTreeTheme Theme
        {
            get
            {
                return myTheme;
            }
            set
            {
                // The first assignment stores value.Clone() rather than value itself. Later ones
                // call Assign on that stored instance, so myTheme keeps its identity. A null value
                // throws in either branch.
                if (myTheme == null)
                {
                    myTheme = value.Clone();
                }
                else
                {
                    myTheme.Assign(value);
                }

                //
                // set properties
                //
                this.Font = myTheme.Font.CreateFont();
                // The control's own colours come from the category item colours. Channel rows use
                // FeedItem colours only in their own painting.
                this.BackColor = myTheme.CategoryItem.Bg;
                this.ForeColor = myTheme.CategoryItem.Fg;

                // Forces all nodes to repaint with the new theme.
                Invalidate();
            }
        }

     //------------------------------------------------------------------------

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The node under the pointer is selected before base handling, so the context menu
            // built in cm_Popup, including the Open Link state, refers to the clicked node, also
            // on right-click.
            TreeNode tn = GetNodeAt(e.X, e.Y);
            if (tn != null)
            {
                if (tn != SelectedNode)
                {
                    SelectedNode = tn;
                }
            }

            base.OnMouseDown(e);
        }

        protected override void OnPaintTreeNode(TreeNode tNode, Graphics g, bool hasFocus)
        {
            // Only these two node types get custom drawing from myTheme; base painting runs
            // afterwards for every node.
            if (tNode is CategoryTreeNode)
            {
                (tNode as CategoryTreeNode).Paint(g, myTheme, hasFocus);
            }
            else if (tNode is ChannelTreeNode)
            {
                (tNode as ChannelTreeNode).Paint(g, myTheme, hasFocus);
            }

            base.OnPaintTreeNode(tNode, g, hasFocus);
        }

     //------------------------------------------------------------------------

        private bool areCategoriesChanged()
        {
            // Returns true when the root nodes differ from myManager.Categories in count or in the
            // object at any index. For example, 3 roots against 4 categories returns true without
            // comparing items.
            if (Nodes.Count != myManager.Categories.Count)
            {
                return true;
            }
            for (int i = 0; i < Nodes.Count; i++)
            {
                TreeNode tn = Nodes[i];
                RssCategory cat = myManager.Categories[i];
                if (cat != tn.Tag)
                {
                    return true;
                }
            }
            return false;
        }

        private void myManager_Changed(RssManager sender, RssManager.ChangedEventArgs ea)
        {
            // A set change rebuilds the tree and tries to reselect the current object. Other
            // changes only repaint, which is enough because Paint reads names and titles from the
            // objects rather than from node Text.
            if (ea.CategorySetChanged || ea.ChannelSetChanged)
            {
                Load(SelectedRssObject);
            }
            else
            {
                // just refresh
                Invalidate();
            }
        }

        /// <summary>
        /// Walks up the parent chain to the nearest Form; the result is null when there is none and
        /// is passed to dialogs and error boxes as their owner.
        /// </summary>
        private Form ParentForm
        {
            get
            {
                Control c = Parent;
                while (true)
                {
                    if (c == null)
                        return null;

                    if (c is Form)
                        return c as Form;

                    c = c.Parent;
                }
            }
        }

        /// <summary>
        /// The nearest RssControl ancestor; cm_Popup uses it without a null check, so this tree
        /// must sit inside an RssControl when its menu opens.
        /// </summary>
        private RssControl ParentRssControl
        {
            get
            {
                Control c = Parent;
                while (true)
                {
                    if (c == null)
                        return null;

                    if (c is RssControl)
                        return c as RssControl;

                    c = c.Parent;
                }
            }
        }

     //------------------------------------------------------------------------
     //  Public commands
     //------------------------------------------------------------------------


        public void AddNewCategory()
        {
            // A non-null result is the added category, which the reload then selects.
            RssCategory cat = CategoryDialog.AddNew(ParentForm, myManager);

            if (cat != null)
            {
                Load(cat);
            }
        }

        public void EditSelectedCategory()
        {
            if (SelectedRssCategory == null)
            {
                return;
            }

            // The edited category is reselected after the reload.
            RssCategory cat = CategoryDialog.Edit(ParentForm, myManager, SelectedRssCategory);

            if (cat != null)
            {
                Load(cat);
            }
        }

        public void DeleteSelectedCategory()
        {
            if (SelectedRssCategory == null)
            {
                return;
            }
            
            try
            {
                // The neighbour must be found before deletion, while the selected node still
                // exists in the tree.
                IRssObject toSelect = suitableToSelectAfterDeleteSelected();

                // If DeleteCategory throws, no reload happens and the message is shown in an error
                // box.
                myManager.DeleteCategory(SelectedRssCategory);

                Load(toSelect);
            }
            catch (Exception ex)
            {
                RssUtility.ShowError(ParentForm, ex.Message, "Delete Category Failed");
            }
        }

     //------------------------------------------------------------------------

        public void AddNewChannel()
        {
            // Passes the category of the selection (the parent for a channel), or null when
            // nothing is selected.
            RssChannel ch = ChannelDialog.AddNew(ParentForm, myManager, SelectedRssCategoryExt);
            if (ch != null)
            {
                Load(ch);
            }
        }

        public void EditSelectedChannel()
        {
            if (SelectedRssChannel == null)
            {
                return;
            }

            // The channel's current category is passed along with the channel to edit.
            RssChannel ch = ChannelDialog.Edit(ParentForm, myManager, SelectedRssChannel, SelectedRssCategoryExt);
            if (ch != null)
            {
                Load(ch);
            }
        }

        public void DeleteSelectedChannel()
        {
            if (SelectedRssChannel == null)
            {
                return;
            }

            try
            {
                // Same neighbour choice as for categories, taken before the channel is deleted.
                IRssObject toSelect = suitableToSelectAfterDeleteSelected();

                myManager.DeleteChannel(SelectedRssChannel);

                Load(toSelect);
            }
            catch (Exception ex)
            {
                RssUtility.ShowError(ParentForm, ex.Message, "Delete Channel Failed");
            }
        }

        //------------------------------------------------------------------------
        
        private IRssObject suitableToSelectAfterDeleteSelected()
        {
            // The preference order is next sibling, then previous sibling, then parent. For
            // example, deleting the third of three channels selects the second, and deleting a
            // category's only channel selects that category.
            if (SelectedNode == null)
            {
                return null;
            }

            if (SelectedNode.NextNode != null)
            {
                // A Tag that is not an IRssObject gives null, and Load then selects nothing.
                return SelectedNode.NextNode.Tag as IRssObject;
            }

            if (SelectedNode.PrevNode != null)
            {
                return SelectedNode.PrevNode.Tag as IRssObject;
            }

            if (SelectedNode.Parent != null)
            {
                return SelectedNode.Parent.Tag as IRssObject;
            }

            return null;
        }

		//------------------------------------------------------------------------

		public event VoidFunctionString LinkRequest;

		protected void fireLinkRequest(String link)
		{
			// The event is raised only when there is a subscriber; with none, the link request is
			// dropped.
			if (LinkRequest != null)
			{
				LinkRequest(link);
			}
		}

		//------------------------------------------------------------------------

		private String getSelectedItemLink()
		{
			//
			// this operation makes sense only for channel items
			//
			if (SelectedRssChannel == null)
			{
				return null;
			}

			// A null or whitespace-only link counts as none. For example, "  " gives null, which
			// disables Open Link.
			String ret = SelectedRssChannel.Link;

			if (ret == null)
			{
				return null;
			}

			if (ret.Trim().Length == 0)
			{
				return null;
			}

			return ret;
		}

		private void actionOpenLink()
		{
			// Rechecked here because the item's Enabled state was fixed when the menu opened.
			if (!canOpenLink())
			{
				return;
			}

			fireLinkRequest(getSelectedItemLink());
		}

		private bool canOpenLink()
		{
			return (getSelectedItemLink() != null);
		}

		private void initContextMenu()
		{
			//
			// delay init context menu
			//
			ContextMenu = new ContextMenu(new MenuItem[] {new MenuItem("-")});
			// The menu items are rebuilt in cm_Popup on every opening, replacing the initial
			// separator, so they reflect the selection at that moment.
			ContextMenu.Popup += cm_Popup;
		}

		private MenuItem[] getLocalContextMenuItems()
		{
			MenuItem miOpen = new MenuItem("Open Link");
			miOpen.Click += miOpenLink_Click;
			// Enabled is computed once, when the menu is built.
			miOpen.Enabled = canOpenLink();

			return (new MenuItem[] { miOpen });
		}

		//------------------------------------------------------------------------

		void miOpenLink_Click(object sender, EventArgs e)
		{
			actionOpenLink();
		}

        void cm_Popup(object sender, EventArgs e)
        {
            // Items are cleared and rebuilt in this order: the RssControl's global items, a
            // separator, then the local items.
            ContextMenu.MenuItems.Clear();

            // 1. add global context menu items
            ContextMenu.MenuItems.AddRange(ParentRssControl.GetMenuItems());

            // 2. add liner
            ContextMenu.MenuItems.Add(new MenuItem("-"));

            // 3. add local context menu items
            ContextMenu.MenuItems.AddRange(getLocalContextMenuItems());
        }

		//------------------------------------------------------------------------
		//  Classes
		//------------------------------------------------------------------------

        internal class CategoryTreeNode : System.Windows.Forms.TreeNode
        {
            //--------------------------------------------------------------------
            public CategoryTreeNode(RssCategory cat)
                : base(cat.Name)
            {
                // The category is stored in Tag, which the tree's selection code reads; the
                // Category property is a typed view of Tag.
                Category = cat;
            }

            //--------------------------------------------------------------------
            public RssCategory Category
            {
                get
                {
                    return (Tag) as RssCategory;
                }
                set
                {
                    Tag = value;
                }
            }

            //--------------------------------------------------------------------
            public void Paint(Graphics g, RssCategoryTreeTheme theme, bool hasFocus)
            {
                // Selected rows use the system highlight colours regardless of the theme.
                Color bodyBg = (IsSelected) ? SystemColors.Highlight : theme.CategoryItem.Bg;
                Color bodyFg = (IsSelected) ? SystemColors.HighlightText : theme.CategoryItem.Fg;
                Brush bgBrush = new SolidBrush(bodyBg);
                Brush fgBrush = new SolidBrush(bodyFg);
                Font font = TreeView.Font;
                
                // The folder image follows the node's expansion state.
                Image img = (IsExpanded) ? AvalancheImages.Rss.FolderOpened : AvalancheImages.Rss.FolderClosed;
                string text = Category.Name;

                Rectangle textRect = Bounds;
                // The row is stretched from the node's left edge to the client's right edge. For
                // example, with Left 20 and client width 200, the width is 180.
                textRect.Width = TreeView.ClientSize.Width - textRect.Left;

                // The background is one pixel taller than the row, for example 16 becomes 17.
                Rectangle textRectExt = new Rectangle(textRect.X, textRect.Y, textRect.Width, textRect.Height + 1);
                // A square icon box whose side equals the row height sits at the row's left.
                Rectangle imgRect = new Rectangle(textRect.X, textRect.Y, textRect.Height, textRect.Height);
                // Text starts 3 px right of the icon and is inset 1 px top and bottom. For
                // example, with X 20, height 16 and width 180, the icon spans 20–36 and the text
                // is at x 39, width 161, height 14.
                RectangleF drawRect = new RectangleF(
                    imgRect.Right + 3,
                    textRect.Y + 1,
                    textRect.Width - imgRect.Width - 3,
                    textRect.Height - 2);
                
                g.FillRectangle(bgBrush, textRectExt);
                RssPaint.DrawImage(g, img, imgRect);
                g.DrawString(text, font, fgBrush, drawRect);

                // Brushes are created on each paint and disposed here. The font belongs to the
                // TreeView and is not disposed.
                bgBrush.Dispose();
                fgBrush.Dispose();
            }
        }

        internal class ChannelTreeNode : System.Windows.Forms.TreeNode
        {
            /// <summary>
            /// Node Text is set once here, but painting reads the channel's current display title.
            /// </summary>
            public ChannelTreeNode(RssChannel ch)
                : base(ch.GetDisplayTitle())
            {
                Channel = ch;
            }

            public RssChannel Channel
            {
                get
                {
                    return Tag as RssChannel;
                }
                set
                {
                    Tag = value;
                }
            }

            public void Paint(Graphics g, RssCategoryTreeTheme theme, bool hasFocus)
            {
                Color bodyBg = (IsSelected) ? SystemColors.Highlight : theme.FeedItem.Bg;
                Color bodyFg = (IsSelected) ? SystemColors.HighlightText : theme.FeedItem.Fg;
                Brush bgBrush = new SolidBrush(bodyBg);
                Brush fgBrush = new SolidBrush(bodyFg);
                Font font = TreeView.Font;
                
                // Falls back to the default feed icon when the channel has no image.
                Image img = Channel.Image;
                if (img == null)
                {
                    img = AvalancheImages.Rss.DefaultFeedIcon;
                }
                
                string text = Channel.GetDisplayTitle();

                Rectangle textRect = Bounds;
                textRect.Width = TreeView.ClientSize.Width - textRect.Left;

                Rectangle imgRect = new Rectangle(textRect.X, textRect.Y, textRect.Height, textRect.Height);
                RectangleF drawRect = new RectangleF(
                    imgRect.Right + 3,
                    textRect.Y + 1,
                    textRect.Width - imgRect.Width - 3,
                    textRect.Height - 2);

                // Unlike category rows, the background fills the row height unchanged.
                g.FillRectangle(bgBrush, textRect);
                RssPaint.DrawImage(g, img, imgRect);
                g.DrawString(text, font, fgBrush, drawRect);

                bgBrush.Dispose();
                fgBrush.Dispose();
            }
        }

        //------------------------------------------------------------------------

        private IRssObject mySelectedRssObject;

        private RssManager myManager;
        private RssCategoryTreeTheme myTheme;
    }
}
