/*
 * Lets a user build an ordered list of chosen items from a pool. The left list holds every
 * available item and the right list holds the chosen ones, with a block of fixed items pinned at
 * its top that cannot be removed or moved past. Host code fills both lists through the Create
 * methods and reads the result with GetSelectedItems. Chosen items stay in the available list, and
 * after each change setButtons recomputes which of them are disabled and which buttons are
 * enabled. The fixed and multi-select collections hold the per-item rules that the add, remove and
 * move helpers check, and content changes are reported through SomethingChangedEvent.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace DalleZo.Utility
{
    /// <summary>
    /// Summary description for ItemListSelectionControl.
    /// </summary>
    public class ItemListSelectionControl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Button btnMoveDown;
        private System.Windows.Forms.Button btnMoveUp;
        /// <summary>
        /// Owner-drawn list of chosen items. It is told which items are fixed, and its own change
        /// event is forwarded to this control's listeners.
        /// </summary>
        private DragDropListBox listBoxSelectedItems;
        /// <summary>
        /// Sorted pool of items that hides its disabled entries, so chosen items that are not
        /// multi-select drop out of view without being removed.
        /// </summary>
        private DragDropListBox listBoxAvailableItems;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Minimal wrapper over CollectionBase; Contains uses the list's Equals comparison, and
        /// Clear and Count come from the base class.
        /// </summary>
        private class Collection : CollectionBase
        {
            public void Add(object obj)
            {
                List.Add(obj);
            }
            public bool Contains(object obj)
            {
                return List.Contains(obj);
            }
        }
        /// <summary>
        /// Items that may appear in the selected list more than once; they are never disabled in
        /// the available list.
        /// </summary>
        private Collection myMultiSel = new Collection();
        /// <summary>
        /// Fixed items in the order they were created. Count is also the index of the first movable
        /// row in the selected list: with two fixed items, rows 0 and 1 are pinned.
        /// </summary>
        private Collection myFixedSel = new Collection();
        /// <summary>
        /// Re-entry guard for setButtons. If updating the disabled items raises a selection event,
        /// the nested call returns at once.
        /// </summary>
        private bool myInSetButtons = false;
        /// <summary>
        /// Re-entry guard for the selection handler shared by both list boxes.
        /// </summary>
        private bool inSelectedValueChanged = false;
        
        /// <summary>
		/// Summary description for ItemListSelectionControl.
		/// </summary>
		public ItemListSelectionControl()
        {
            InitializeComponent();
        } // ItemListSelectionControl()
        
        /// <summary>
        /// Both list boxes are owner-drawn with fixed row heights, so the row height is set from
        /// the control font. The height of a measured "H" plus one pixel is used, for example 13 +
        /// 1 = 14 pixels.
        /// </summary>
        public void SetListBoxesItemHeights()
        {
            int newHeight;
            using (Graphics g = CreateGraphics())
            {
                newHeight = g.MeasureString("H", this.Font).ToSize().Height + 1;
            }
            listBoxAvailableItems.ItemHeight = newHeight;
            listBoxSelectedItems.ItemHeight = newHeight;
        } // SetListBoxesItemHeights()		
		
		/// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Finalization is suppressed only on an explicit Dispose call, before components and
            // the base class are released.
            if (disposing) 
                System.GC.SuppressFinalize(this);
            if( disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        } // Dispose()

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnMoveDown = new System.Windows.Forms.Button();
            this.btnMoveUp = new System.Windows.Forms.Button();
            this.listBoxSelectedItems = new DragDropListBox();
            this.listBoxAvailableItems = new DragDropListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnMoveDown
            // 
            this.btnMoveDown.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnMoveDown.Location = new System.Drawing.Point(456, 64);
            this.btnMoveDown.Name = "btnMoveDown";
            this.btnMoveDown.Size = new System.Drawing.Size(56, 24);
            this.btnMoveDown.TabIndex = 7;
            this.btnMoveDown.Text = "Down";
            this.btnMoveDown.Click += new System.EventHandler(this.btnMoveDown_Click);
            // 
            // btnMoveUp
            // 
            this.btnMoveUp.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnMoveUp.Location = new System.Drawing.Point(456, 32);
            this.btnMoveUp.Name = "btnMoveUp";
            this.btnMoveUp.Size = new System.Drawing.Size(56, 24);
            this.btnMoveUp.TabIndex = 6;
            this.btnMoveUp.Text = "Up";
            this.btnMoveUp.Click += new System.EventHandler(this.btnMoveUp_Click);
            // 
            // listBoxSelectedItems
            // 
            this.listBoxSelectedItems.AllowDrop = true;
            this.listBoxSelectedItems.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.listBoxSelectedItems.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.listBoxSelectedItems.HideDisabledItems = false;
            this.listBoxSelectedItems.Location = new System.Drawing.Point(264, 32);
            this.listBoxSelectedItems.Name = "listBoxSelectedItems";
            this.listBoxSelectedItems.RemoveOnDragAway = true;
            this.listBoxSelectedItems.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBoxSelectedItems.Size = new System.Drawing.Size(184, 199);
            this.listBoxSelectedItems.TabIndex = 5;
            this.listBoxSelectedItems.SomethingChangedEvent += new System.EventHandler(this.listBoxSelectedItems_SomethingChangedEvent);
            this.listBoxSelectedItems.DoubleClick += new System.EventHandler(this.listBoxSelectedItems_DoubleClick);
            this.listBoxSelectedItems.DragDrop += new System.Windows.Forms.DragEventHandler(this.listBoxSelectedItems_DragDrop);
            this.listBoxSelectedItems.SelectedValueChanged += new System.EventHandler(this.listBoxSelectedItems_SelectedValueChanged);
            // 
            // listBoxAvailableItems
            // 
            this.listBoxAvailableItems.AllowDrop = true;
            this.listBoxAvailableItems.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left));
            this.listBoxAvailableItems.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.listBoxAvailableItems.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.listBoxAvailableItems.HideDisabledItems = true;
            this.listBoxAvailableItems.Location = new System.Drawing.Point(8, 32);
            this.listBoxAvailableItems.Name = "listBoxAvailableItems";
            this.listBoxAvailableItems.RemoveOnDragAway = false;
            this.listBoxAvailableItems.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBoxAvailableItems.Size = new System.Drawing.Size(184, 199);
            this.listBoxAvailableItems.Sorted = true;
            this.listBoxAvailableItems.TabIndex = 0;
            this.listBoxAvailableItems.DoubleClick += new System.EventHandler(this.listBoxAvailableItems_DoubleClick);
            this.listBoxAvailableItems.DragDrop += new System.Windows.Forms.DragEventHandler(this.listBoxAvailableItems_DragDrop);
            this.listBoxAvailableItems.SelectedValueChanged += new System.EventHandler(this.listBoxSelectedItems_SelectedValueChanged);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(184, 16);
            this.label1.TabIndex = 6;
            this.label1.Text = "Available items:";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label2.Location = new System.Drawing.Point(304, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(184, 16);
            this.label2.TabIndex = 7;
            this.label2.Text = "Selected items:";
            // 
            // btnAdd
            // 
            this.btnAdd.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnAdd.Location = new System.Drawing.Point(200, 32);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(56, 24);
            this.btnAdd.TabIndex = 1;
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnRemove.Location = new System.Drawing.Point(200, 64);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(56, 24);
            this.btnRemove.TabIndex = 4;
            this.btnRemove.Text = "Remove";
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // ItemListSelectionControl
            // 
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listBoxAvailableItems);
            this.Controls.Add(this.listBoxSelectedItems);
            this.Controls.Add(this.btnMoveDown);
            this.Controls.Add(this.btnMoveUp);
            this.Name = "ItemListSelectionControl";
            this.Size = new System.Drawing.Size(520, 240);
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// Lays the controls out in four columns: available list, Add/Remove buttons, selected
        /// list, Up/Down buttons. The margins between them are fixed, and the two lists share the
        /// width that is left.
        /// </summary>
        private void AlignControls()
        {
            const int xmargin = 8;
            const int ymargin = 8;
            int labelHeight = label1.Height;
            Size btnSize = btnAdd.Size;
            // For a 520 by 240 client area with 56 by 24 buttons: (520 - 24 - 112) / 2 = 192
            // pixels per list.
            int listBoxWidth = (ClientSize.Width - 3 * xmargin - 2 * btnSize.Width) / 2;
            // With 16-pixel labels: 240 - 16 - 8 = 216. The lists start at y = 24, so they reach
            // the bottom edge exactly.
            int listBoxHeight = ClientSize.Height - labelHeight - ymargin;
            Size listSize = new Size(listBoxWidth, listBoxHeight);
            Size labelSize = new Size(listBoxWidth, labelHeight);
            Point curPt = new Point(0, 0);
            label1.Bounds = new Rectangle(curPt, labelSize);
            curPt.Y += labelHeight + ymargin;
            listBoxAvailableItems.Bounds = new Rectangle(curPt, listSize);
            curPt.X += listBoxWidth + xmargin;
            btnAdd.Bounds = new Rectangle(curPt, btnSize);
            curPt.Y += btnSize.Height + ymargin;
            btnRemove.Bounds = new Rectangle(curPt, btnSize);
            curPt.X += btnSize.Width + xmargin;
            // The second half starts again at the top, right of the Add/Remove column (x = 264 in
            // the example above).
            curPt.Y = 0;
            label2.Bounds = new Rectangle(curPt, labelSize);
            curPt.Y += labelHeight + ymargin;
            listBoxSelectedItems.Bounds = new Rectangle(curPt, listSize);
            curPt.X += listBoxWidth + xmargin;
            btnMoveUp.Bounds = new Rectangle(curPt, btnSize);
            curPt.Y += btnSize.Height + ymargin;
            btnMoveDown.Bounds = new Rectangle(curPt, btnSize);
        } // AlignControls()

        /// <summary>
        /// Layout is recomputed on each resize instead of relying on anchoring.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            AlignControls();
        } // OnResize()

        /// <summary>
        /// An item may be added to the selected list if it is multi-select or not yet there.
        /// </summary>
        private bool isSelectableInAvailableItems(object item)
        {
            return
                (myMultiSel.Contains(item)) ||
                (!listBoxSelectedItems.Items.Contains(item)); 
        } // isSelectableInAvailableItems()

        private bool isSelectableInAvailableItems(int index)
        {
            return isSelectableInAvailableItems(listBoxAvailableItems.Items[index]);
        } // isSelectableInAvailableItems()

        /// <summary>
        /// Only fixed items are barred from leaving the selected list.
        /// </summary>
        private bool isSelectableInSelectedItems(object item)
        {
            return !myFixedSel.Contains(item);
        } // isSelectableInSelectedItems()

        private bool isSelectableInSelectedItems(int index)
        {
            return isSelectableInSelectedItems(listBoxSelectedItems.Items[index]);
        } // isSelectableInSelectedItems()

        /// <summary>
        /// Disabled items are refreshed first so the checks below see the current selected list.
        /// Add and Remove look only at the first selected row of each list. Up and Down are enabled
        /// whenever any row is selected; the move helpers themselves refuse moves that are not
        /// possible.
        /// </summary>
        private void setButtons()
        {
            if (myInSetButtons)
            {   
                return;
            }
            myInSetButtons = true;
            setDisabledItems();
            this.btnAdd.Enabled = 
                (listBoxAvailableItems.SelectedItem != null) &&
                isSelectableInAvailableItems(listBoxAvailableItems.SelectedItem);             
            this.btnRemove.Enabled = 
                (listBoxSelectedItems.SelectedItem != null) &&
                isSelectableInSelectedItems(listBoxSelectedItems.SelectedItem);
            this.btnMoveUp.Enabled = (listBoxSelectedItems.SelectedItem != null); 
            this.btnMoveDown.Enabled = (listBoxSelectedItems.SelectedItem != null); 
            myInSetButtons = false;
        } // setButtons()

        public void ClearAllItems()
        {
            // Resets the control completely, so fixed and multi-select marks do not carry over to
            // a new item set.
            myFixedSel.Clear();
            myMultiSel.Clear();
            listBoxAvailableItems.Items.Clear();
            listBoxSelectedItems.Items.Clear();
            setButtons();
        } // ClearAllItems()

        /// <summary>
        /// Makes an item permanently selected. It leaves the available list and any earlier
        /// position in the selected list. Duplicate calls change nothing.
        /// </summary>
        public void CreateFixedItem(object item)
        {
            if (myFixedSel.Contains(item))
                return;
            if (listBoxAvailableItems.Items.Contains(item))
                listBoxAvailableItems.Items.Remove(item);
            if (listBoxSelectedItems.Items.Contains(item))
                listBoxSelectedItems.Items.Remove(item);
            // Inserting at the current fixed count keeps the fixed block at the top in creation
            // order. With fixed A and B, a new fixed C goes to index 2, ahead of all movable
            // items.
            listBoxSelectedItems.Items.Insert(myFixedSel.Count, item);
            listBoxSelectedItems.AddFixedItem(item);
            myFixedSel.Add(item);
            setButtons();
        } // CreateFixedItem()

        public void CreateFixedItems(IList items)
        {
            foreach(object item in items)
                CreateFixedItem(item);
        } // CreateFixedItems()

        /// <summary>
        /// Adds an item to the pool once; items that are already fixed are ignored. A false
        /// multiSelect does not clear a multi-select mark set by an earlier call.
        /// </summary>
        public void CreateItem(object item, bool multiSelect)
        {
            if (myFixedSel.Contains(item))
                return;
            if (!listBoxAvailableItems.Items.Contains(item))
                listBoxAvailableItems.Items.Add(item);
            if ((multiSelect) && (!myMultiSel.Contains(item)))
                myMultiSel.Add(item);
            setButtons();
        } // CreateItem()

        public void CreateItems(IList items, bool multiSelect)
        {
            foreach(object item in items)
                CreateItem(item, multiSelect);
        } // CreateItems()

        /// <summary>
        /// Adds an item to the pool if needed and chooses it. Fixed items are ignored.
        /// </summary>
        public void CreateSelectedItem(object item)
        {
            if (myFixedSel.Contains(item))
                return;
            if (!listBoxAvailableItems.Items.Contains(item))
                listBoxAvailableItems.Items.Add(item);
            // Appended with no check against the selected list, so repeated calls add the item
            // again.
            listBoxSelectedItems.Items.Add(item);
            setButtons();
        } // CreateSelectedItem()

        public void CreateSelectedItems(IList items)
        {
            foreach(object item in items)
                CreateSelectedItem(item);
        } // CreateSelectedItems()

        /// <summary>
        /// Returns the selected list in display order, with the fixed items first.
        /// </summary>
        public object[] GetSelectedItems()
        {
            object[] res = new object[listBoxSelectedItems.Items.Count];
            listBoxSelectedItems.Items.CopyTo(res, 0);
            return res;
        } // GetSelectedItems(void)

        public System.Array GetSelectedItems(Type t)
        {
            ArrayList tmpList = new ArrayList(GetSelectedItems());
            // ArrayList.ToArray(Type) throws InvalidCastException if any selected item is not of
            // type t.
            return tmpList.ToArray(t);
        } // GetSelectedItems(Type)

        public string Label1 
        {
            get { return label1.Text; }
            set { label1.Text = value; }
        } // Label1
        
        public string Label2 
        {
            get { return label2.Text; }
            set { label2.Text = value; }
        } // Label2

         #region Stuff taken from ListControl

        /// <summary>
        /// Appends the rows chosen in the available list to the selected list, skipping items that
        /// are already there unless they are multi-select. The call to lbGetSelectedItems removes
        /// nothing from the available list, because canRemoveFrom refuses it.
        /// </summary>
        private void addToSelected()
        {
            object[] items = lbGetSelectedItems(listBoxAvailableItems, true);
            int cnt = 0;
            foreach(object item in items)
            {
                if (canAddTo(item, listBoxSelectedItems))
                {
                    listBoxSelectedItems.Items.Add(item);
                    cnt ++;
                }
            } // foreach(object item in items)
            // Selects just the newly appended rows. If the selected list had 3 items and 2 were
            // added, cnt2 = 5 - 2 = 3, so rows 3 and 4 end up selected.
            int cnt2 = listBoxSelectedItems.Items.Count - cnt;
            for (int i = 0; i < listBoxSelectedItems.Items.Count; i ++)
                listBoxSelectedItems.SetSelected(i, (i >= cnt2));
            // Listeners are told only when at least one item was actually added.
            if (cnt > 0)
                OnSomethingChanged();
        }  // addToSelected()

        /// <summary>
        /// Rebuilds the selected list from the whole pool. Non-fixed items are dropped first,
        /// walking backwards so the indices stay valid; then every available row is selected and
        /// added; finally the available selection is cleared.
        /// </summary>
        private void addAllToSelected()
        {
            for (int i = listBoxSelectedItems.Items.Count - 1; i >= 0; i --)
            {
                object item = listBoxSelectedItems.Items[i];
                if (canRemoveFrom(item, listBoxSelectedItems))
                    listBoxSelectedItems.Items.Remove(item);
            } // for (int i = ...)
            for (int i = 0; i < listBoxAvailableItems.Items.Count; i ++)
                listBoxAvailableItems.SetSelected(i, true);
            addToSelected();
            for (int i = 0; i < listBoxAvailableItems.Items.Count; i ++)
                listBoxAvailableItems.SetSelected(i, false);
        } // addAllToSelected()

        /// <summary>
        /// Takes the highlighted non-fixed rows out of the selected list. canAddTo always refuses
        /// the available list, so the loop adds nothing; the pool already holds these items and is
        /// only repainted so they show as enabled again.
        /// </summary>
        private void removeFromSelected()
        {
            object[] items = lbGetSelectedItems(listBoxSelectedItems, true);
            int cnt = 0;
            foreach(object item in items)
            {
                if (canAddTo(item, listBoxAvailableItems))
                {
                    cnt ++;
                    listBoxAvailableItems.Items.Add(item);
                } // if (canAddTo(item, listBoxAvailableItems))
            } // foreach(object item in items)
            listBoxAvailableItems.Invalidate();
            // Fires whenever any row was highlighted, including the case where every highlighted
            // row was fixed and stayed.
            if (items.Length > 0)
                OnSomethingChanged();
        } // removeFromSelected()
			
        /// <summary>
        /// Selects every row and removes them; fixed rows stay because canRemoveFrom refuses them.
        /// </summary>
        private void removeAllFromSelected()
        {
            for (int i = 0; i < listBoxSelectedItems.Items.Count; i ++)
                listBoxSelectedItems.SetSelected(i, true);
            removeFromSelected();
            listBoxAvailableItems.Invalidate();
        } // removeAllFromSelected()

        /// <summary>
        /// The available list never loses items through these helpers. The selected list loses any
        /// item that is not fixed.
        /// </summary>
        private bool canRemoveFrom(object item, ListBox lb)
        {
            if (lb == this.listBoxAvailableItems)
                return false;
            return isSelectableInSelectedItems(item);
        } // canRemoveFrom()

        private bool canRemoveFrom(int index, ListBox lb)
        {
            return canRemoveFrom(lb.Items[index], lb);
        } // canRemoveFrom()
			
        /// <summary>
        /// The available list never gains items through these helpers. The selected list accepts an
        /// item under the isSelectableInAvailableItems rule.
        /// </summary>
        private bool canAddTo(object item, ListBox lb)
        {
            if (lb == this.listBoxAvailableItems)
                return false;
            return isSelectableInAvailableItems(item);
        } // canAddTo()

        /// <summary>
        /// The selected items are copied before any removal, because removing rows changes
        /// SelectedItems.
        /// </summary>
        private object[] lbGetSelectedItems(ListBox lb, bool remove)
        {
            object[] res = new object[lb.SelectedItems.Count];
            for (int i = lb.SelectedItems.Count - 1; i >= 0; i --)
                res[i] = lb.SelectedItems[i];
            if (remove)
                lbRemoveSelectedItems(lb);
            return res;
        } // lbGetSelectedItems()

        /// <summary>
        /// Returns a sorted copy of the indices so callers can rely on ascending order.
        /// </summary>
        private int[] lbGetSelectedIndices(ListBox lb)
        {
            int[] res =  new int[lb.SelectedIndices.Count];
            lb.SelectedIndices.CopyTo(res, 0);
            System.Array.Sort(res);
            return res;
        } // lbGetSelectedIndices()

        private void lbRemoveSelectedItems(ListBox lb)
        {
            int[] sel = lbGetSelectedIndices(lb);
            // Removes from the highest index down so lower indices still point at the same rows.
            // With selection [1, 3], row 3 goes first, then row 1.
            for (int i = sel.Length - 1; i >= 0; i --)
            {
                int ind = sel[i];
                if (canRemoveFrom(ind, lb))
                    lb.Items.RemoveAt(sel[i]);
            }
        } // lbRemoveSelectedItems()

        /// <summary>
        /// Selection flags are read before the swap and put back afterwards, so each flag follows
        /// its item to its new row.
        /// </summary>
        private void swapLbItems(ListBox lb, int index1, int index2)
        {
            bool sel1 = lb.SelectedIndices.Contains(index1);
            bool sel2 = lb.SelectedIndices.Contains(index2);
            object tmp = lb.Items[index1];
            lb.Items[index1] = lb.Items[index2];
            lb.Items[index2] = tmp;
            lb.SetSelected(index2, sel1);
            lb.SetSelected(index1, sel2);
        } // swapLbItems()

        private void lbMoveItemUp(ListBox lb, int index)
        {
            // Rows inside the fixed block do not move, and the first movable row cannot move into
            // the block. With 2 fixed items, index 2 stays and index 3 swaps with 2.
            if (index <= myFixedSel.Count)
                return;
            swapLbItems(lb, index, index - 1);
        } // lbMoveItemUp()

        private void lbMoveItemDown(ListBox lb, int index)
        {
            if (index == lb.Items.Count - 1)
                return;
            // The last row and rows inside the fixed block stay where they are.
            if (index < myFixedSel.Count)
                return;
            swapLbItems(lb, index, index + 1);
        } // lbMoveItemDown()

        /// <summary>
        /// Selected rows in the fixed block are dropped first. If the top remaining row already
        /// sits at the first movable slot, nothing moves, so the selected rows never overtake each
        /// other.
        /// </summary>
        private void lbMoveSelectedItemsUp(ListBox lb)
        {
            ArrayList inds = new ArrayList(lbGetSelectedIndices(lb));
            int i = 0; 
            while (i < inds.Count)
            {
                if ((int)inds[i] < myFixedSel.Count)
                    inds.RemoveAt(i);
                else i ++;
            }
            int[] selInds = (int[])inds.ToArray(typeof(int)); 
            if (selInds.Length == 0)
                return;
            if (selInds[0] == myFixedSel.Count)
                return;
            // Ascending order moves each row into the slot just freed. With 1 fixed item and rows
            // [2, 3] selected, row 2 moves to 1 and then row 3 moves to 2.
            for (int j = 0; j < selInds.Length; j ++)
                lbMoveItemUp(lb, selInds[j]);
            OnSomethingChanged();
        } // lbMoveSelectedItemsUp()
				
        private void lbMoveSelectedItemsDown(ListBox lb)
        {
            int[] selInds = lbGetSelectedIndices(lb);
            if (selInds.Length == 0)
                return;
            // Nothing moves if the bottom selected row is already last.
            if (selInds[selInds.Length - 1] == lb.Items.Count - 1)
                return;
            // Works from the bottom up so a moving row never swaps with a selected row that has
            // not moved yet. Fixed rows are skipped inside lbMoveItemDown.
            for (int i = selInds.Length - 1; i >= 0; i --)
                lbMoveItemDown(lb, selInds[i]);
            OnSomethingChanged();
        } // lbMoveSelectedItemsDown()

        #endregion

        /// <summary>
        /// Double-clicking a pool row chooses the highlighted rows, just like the Add button.
        /// </summary>
        private void listBoxAvailableItems_DoubleClick(object sender, System.EventArgs e)
        {
            addToSelected();
            setButtons();
        }

        private void listBoxSelectedItems_DoubleClick(object sender, System.EventArgs e)
        {
            removeFromSelected();
            setButtons();
        }

        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            addToSelected();
            setButtons();
        }

        private void btnRemove_Click(object sender, System.EventArgs e)
        {
            removeFromSelected();
            setButtons();
        }

        private void btnMoveUp_Click(object sender, System.EventArgs e)
        {
            lbMoveSelectedItemsUp(listBoxSelectedItems);
            setButtons();
        }

        private void btnMoveDown_Click(object sender, System.EventArgs e)
        {
            lbMoveSelectedItemsDown(listBoxSelectedItems);
            setButtons();
        }

        private void deselectUnselectable()
        {
        }

        /// <summary>
        /// Collects the pool rows and the rows currently disabled, with duplicates removed.
        /// Including the disabled rows means they are checked again and can be enabled once they
        /// leave the selected list. An item is disabled when it is in the selected list and not
        /// multi-select.
        /// </summary>
        private void setDisabledItems()
        {
            Collection setted = new Collection();
            foreach(object item in this.listBoxAvailableItems.Items)
                if (!setted.Contains(item))
                    setted.Add(item);
            foreach(object item in this.listBoxAvailableItems.GetDisabledItems())
                if (!setted.Contains(item))
                    setted.Add(item);
            foreach(object item in setted)
            {
                bool isDisabled = 
                    listBoxSelectedItems.Contains(item) &&
                    !myMultiSel.Contains(item);
                listBoxAvailableItems.SetDisabledItem(item, isDisabled);
            } // foreach(object item in setted)
        } // setDisabledItems()

        /// <summary>
        /// Both list boxes route their selection changes here, so any selection change in either
        /// list refreshes the buttons and disabled items. setButtons runs after the flag is
        /// cleared.
        /// </summary>
        private void listBoxSelectedItems_SelectedValueChanged(object sender, System.EventArgs e)
        {
            if (inSelectedValueChanged)
            {
                return;
            }
            inSelectedValueChanged = true;
            deselectUnselectable();
            inSelectedValueChanged = false;
            setButtons();
        }
        
        private void listBoxSelectedItems_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
        }

        private void listBoxAvailableItems_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
        }

        public event System.EventHandler SomethingChangedEvent;

        /// <summary>
        /// Raised with null event data; handlers must not rely on the EventArgs argument.
        /// </summary>
        private void OnSomethingChanged()
        {
            if (SomethingChangedEvent != null)
                SomethingChangedEvent(this, null);
        }
 
        /// <summary>
        /// Changes the selected list reports on its own are passed on to this control's listeners.
        /// </summary>
        private void listBoxSelectedItems_SomethingChangedEvent(object sender, System.EventArgs e)
        {
            OnSomethingChanged();
        }

    }
}
