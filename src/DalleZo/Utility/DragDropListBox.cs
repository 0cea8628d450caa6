/*
 * A list box whose items can be reordered by dragging within it, or moved between two such boxes,
 * with items kept in extra categories on top of the normal selection. Fixed items sit as a block
 * at the top, and no drop or insert can land above them. Disabled items are drawn greyed in
 * italics, never count as selected, and can be hidden from the list while still being tracked. A
 * single left click on a selected item arms a drag, the next mouse move starts an OLE move with
 * the box itself as the data, and the target reads the dragged items back from the source. Add,
 * insert, remove and move calls share a nesting counter, so a batch raises SomethingChangedEvent
 * at most once.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility.CommonCollections;
using Microsoft.Win32;
using DalleZo.Serialization.CleanXml;

namespace DalleZo.Utility
{
		/// <summary>
		/// drag drop enabled listbox whose contents can (programmatically) be organized in 3 categories: fixed items, 
		/// disabled items and selected items. Everything else (included with programmatic dragging, changing of 
		/// selected items etc) is handled through the 
		/// control itself.
		/// </summary>
		public class DragDropListBox : ListBox {
			/// <summary>
			/// Fixed items occupy indices 0 to Count-1 of Items in the order they were added; drops
			/// and inserts are clamped so nothing lands before them.
			/// </summary>
			CommonCollections.ObjectCollection myFixedItems=new CommonCollections.ObjectCollection();
			/// <summary>
			/// Disabled items stay here even while HideDisabledItems has taken them out of Items,
			/// which is why RemoveItem also checks this list.
			/// </summary>
			CommonCollections.ObjectCollection myDisabledItems=new CommonCollections.ObjectCollection();
			/// <summary>
			/// Insertion position under the cursor during a drag, from the fixed count up to
			/// Items.Count, or -1 when no marker should be painted.
			/// </summary>
			int myDragOverIndex = -1;
			bool myDragPossible;
			bool myDragStarted;
			object[] myDragItems;
			bool myHideDisabledItems;
			/// <summary>
			/// Cached italic copy of the item font for disabled rows, rebuilt by createDisabledFont
			/// and released in Dispose.
			/// </summary>
			Font myDisabledFont;
			bool myRemoveOnDragAway;

			/// <summary>
			/// Opaque stops the background from being erased before each paint, and double
			/// buffering reduces flicker from the frequent Invalidate calls. Without AllowDrop the
			/// drag events would not arrive.
			/// </summary>
			public DragDropListBox() : base() {
				SetStyle(ControlStyles.DoubleBuffer,true);
				SetStyle(ControlStyles.Opaque,true);
				AllowDrop=true;
			}


			#region overriding specific methods
			/// <summary>
			/// Releases the cached disabled font whether or not the call comes from Dispose(), then
			/// lets the base control clean up.
			/// </summary>
			protected override void Dispose(bool disposing) {
				if(disposing) {
					GC.SuppressFinalize(this);
				}
				if(myDisabledFont!=null) {
					myDisabledFont.Dispose();
					myDisabledFont=null;
				}
				base.Dispose(disposing);
			}

			/// <summary>
			/// Repaints after key navigation so the custom selection painting keeps up. With Shift
			/// or Control held, key down does not repaint, but OnKeyUp still does.
			/// </summary>
			protected override void OnKeyDown(KeyEventArgs e) {
				base.OnKeyDown (e);
				if(e.Shift==false && e.Control==false)   Invalidate();
			}

			protected override void OnKeyUp(KeyEventArgs e) {
				base.OnKeyUp (e);
				Invalidate();
			}

			protected override void OnKeyPress(KeyPressEventArgs e) {
				base.OnKeyPress (e);
				Invalidate();
			}

			/// <summary>
			/// Any earlier drag state is dropped first. A single left click on an already selected
			/// item captures the selected items, minus fixed and disabled ones, as the drag
			/// payload. If none remain, no drag is armed. In the armed case only a repaint is
			/// requested, and MouseDown subscribers are not notified.
			/// </summary>
			protected override void OnMouseDown(MouseEventArgs e) {
				InternalDragDropClear();
				bool doInvalidate=false;
				if( e.Button==MouseButtons.Left &&  e.Clicks==1) {
					int index=this.IndexFromPoint(e.X, e.Y);
					if(index!=-1 && (SelectedIndices.Contains(index)==true)) {
						myDragItems=GetSelectedItems(false);
						myDragPossible= (myDragItems.Length>0);
						PrintSelectedItems();
						doInvalidate=true;
					}
				}
				if(doInvalidate==true) Invalidate(); else base.OnMouseDown (e);
			}


			/// <summary>
			/// The first move after arming starts the drag, and DoDragDrop does not return until
			/// the drop or cancel finishes. Every other move, including the first one after that
			/// return, clears the drag state.
			/// </summary>
			protected override void OnMouseMove(MouseEventArgs e) {
				if(myDragPossible==true && myDragStarted==false) {
					myDragStarted=true;
					DoDragDrop(this, DragDropEffects.Move);
				}
				else {
					InternalDragDropClear();
					base.OnMouseMove(e);
				}
			}

			protected override void OnMouseUp(MouseEventArgs e) {
				base.OnMouseUp (e);
				InternalDragDropClear();
				Invalidate();
			}

			/// <summary>
			/// Only data carrying a DragDropListBox is accepted. For anything else the effect is
			/// left unset and the drop is refused.
			/// </summary>
			protected override void OnDragEnter(DragEventArgs de) {
				if(de.Data.GetDataPresent(typeof(DragDropListBox))==true) {
					de.Effect=DragDropEffects.Move;
				}
			}

			/// <summary>
			/// Maps the cursor to an insertion index. Below the last row IndexFromPoint gives -1,
			/// which becomes Items.Count (append), and a position above the fixed block is pushed
			/// to just after it. With 2 fixed items and the cursor over row 0, the index becomes 2.
			/// Repainting only on change avoids a redraw at every drag-over event.
			/// </summary>
			protected override void OnDragOver(DragEventArgs de) {
				Point p=new Point(de.X,de.Y);
				int dragOverIndex = this.IndexFromPoint(this.PointToClient(p));
				if ( dragOverIndex == -1 ) dragOverIndex = Items.Count;
				if(dragOverIndex<myFixedItems.Count)  dragOverIndex=myFixedItems.Count;
				if ( dragOverIndex != myDragOverIndex ) {
					myDragOverIndex = dragOverIndex;
					Invalidate();
				}
			}

			protected override void OnDragLeave(EventArgs e) {
				myDragOverIndex = -1;
				Invalidate();
			}


			/// <summary>
			/// The counter stays raised across the whole drop, so the nested remove, insert and
			/// move calls stay silent and one event fires at the end.
			/// </summary>
			protected override void OnDragDrop(DragEventArgs de) {
				disableChangedEvent();

				DragDropListBox sourceListBox = (DragDropListBox) de.Data.GetData(typeof(DragDropListBox));

				Point p=new Point(de.X,de.Y);
				int dragOverIndex = this.IndexFromPoint(this.PointToClient(p));

				if ( dragOverIndex == -1 ) dragOverIndex = Items.Count;
				if(dragOverIndex<myFixedItems.Count)  dragOverIndex=myFixedItems.Count;
				
				// Reads the payload from the source box, which may be this one; it is null unless
				// the source's drag actually started.
				object[] dragItems=sourceListBox.GetDraggedItems();
				// Within one box the items are reordered. Across boxes the source is told first,
				// and it removes them only if its RemoveOnDragAway is set; the items are then
				// inserted here unselected and enabled.
				if( sourceListBox == this) { // Local OLE Drag and Drop
					ClearSelected();
					MoveItems(dragOverIndex, dragItems, true, false);
				}
				else { // External OLE Drag and Drop
					ClearSelected();
					sourceListBox.ClearSelected();
					sourceListBox.ItemsDraggedAway(dragItems);
					InsertItems(dragOverIndex, dragItems, true, false);
				}
				base.OnDragDrop (de);
				OnSelectedValueChanged(new EventArgs());
				Invalidate();
				enableChangedEvent(true);
			}
			#endregion

			#region drag drop
			protected void InternalDragDropClear() {
				myDragPossible=false;
				myDragStarted=false;
				myDragItems=null;
				myDragOverIndex=-1; 
			}

			public bool IsDraggingActive() {
				return myDragPossible==true && myDragItems!=null;
			}

			public bool IsDraggedItem(object item) {
				if(myDragPossible==true && myDragItems!=null) {
					foreach(object o in myDragItems) {
						if(item.Equals(o))  return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Returns null until the first mouse move has started the drag, so a drop target never
			/// receives a merely armed selection.
			/// </summary>
			public object[] GetDraggedItems() {
				if(myDragStarted==true) return myDragItems;
				else return null;
			}
			#endregion
		
			#region hide disabled items
			void hideDisabled() {
				foreach(object item in myDisabledItems) {
					if(Items.Contains(item)==true) Items.Remove(item);
				}
			}

			/// <summary>
			/// Restored items are appended at the end of Items, not at their earlier positions.
			/// </summary>
			void unhideDisabled() {
				foreach(object item in myDisabledItems) {
					if(Items.Contains(item)==false) Items.Add(item);
				}
			}

			public bool HideDisabledItems {
				get {
					return myHideDisabledItems;
				}
				set {
					if(myHideDisabledItems==value) return;
					myHideDisabledItems=value;
					if(myHideDisabledItems==true) hideDisabled();
					else unhideDisabled();
				}
			}

			/// <summary>
			/// Keeps the cached font unless its family or size differ from the item font. A new
			/// font carries the source style plus italic, and a change of style alone keeps the old
			/// font.
			/// </summary>
			void createDisabledFont(Font fromFont) {
				if(myDisabledFont!=null) {
					if(myDisabledFont.FontFamily!=fromFont.FontFamily  ||  myDisabledFont.Size!=fromFont.Size) {
						myDisabledFont.Dispose();
						myDisabledFont=null;
					}
				}
				if(myDisabledFont==null) {
					myDisabledFont=new Font(fromFont.FontFamily, fromFont.Size, fromFont.Style | FontStyle.Italic);
				}
			}
			#endregion

			#region remove items
			public bool RemoveOnDragAway {
				get {
					return myRemoveOnDragAway;
				}
				set {
					myRemoveOnDragAway=value;
				}
			}

			/// <summary>
			/// Called on the source box after a drop elsewhere. The closing call raises
			/// SomethingChangedEvent only when removal is enabled. The removal inside stays silent
			/// because the counter is still raised.
			/// </summary>
			protected void ItemsDraggedAway(object[] draggedItems) {
				disableChangedEvent();
				if(myRemoveOnDragAway==true) RemoveItems(draggedItems);
				OnSelectedValueChanged(new EventArgs());
				Invalidate();
				enableChangedEvent(myRemoveOnDragAway);
			}
			#endregion

			#region overriding paint item
			/// <summary>
			/// Paints each row itself. Disabled items use the cached italic font with greyed text,
			/// on InactiveCaption when selected. Other items use the highlight colours when
			/// selected. Indices outside Items are ignored.
			/// </summary>
			protected override void OnDrawItem(DrawItemEventArgs e) {
				if(DesignMode==true) { base.OnDrawItem(e); return; }

				Graphics g = e.Graphics;
				Rectangle rcBounds = e.Bounds;

				// index is negative if listbox is empty, stupid bug of compact framework
				int index = e.Index;
				if(index<0 || index>=this.Items.Count) {
					return;
				}
				object item = this.Items[index];

				// Apparently drawing string disabled does some unforeseen back-coloring
				// so I need to clear whole area otherwise I am getting fragmented disabled characters
				// instead of a nice string
				// the drawstringdisabled uses internally textrenderer (I suspect), whick uses internally setlayeredwindowattributes
				// or updatelayeredwindow (SLOW)

				string text = item.ToString();
				if(IsDisabled(item)==true) {
					createDisabledFont(e.Font);
					if((e.State & DrawItemState.Selected)!=0) g.FillRectangle(SystemBrushes.InactiveCaption, rcBounds);
					else g.FillRectangle(SystemBrushes.Window, rcBounds);
						
					ControlPaint.DrawStringDisabled(g, text, myDisabledFont, SystemColors.Window, rcBounds, new StringFormat());
				}
				else {
					if(IsSelected(item)) {
						g.FillRectangle(SystemBrushes.Highlight, rcBounds);
						g.DrawString(item.ToString(),  e.Font, SystemBrushes.HighlightText,  rcBounds);
					}
					else {
						g.FillRectangle(SystemBrushes.Window, rcBounds);
						g.DrawString(item.ToString(),  e.Font,  SystemBrushes.WindowText,  rcBounds);
					}
				}

				// The drop marker is a small triangle on the boundary at myDragOverIndex, drawn in
				// two halves. The row at the index draws the half on its top edge, and the row
				// above draws the half on its bottom edge. When appending at Items.Count, only the
				// last row's half appears.
				bool isDragOverItem = (index == myDragOverIndex) ;
				bool isDragOverItemTop = (index ==  myDragOverIndex -1);
				if (isDragOverItem)
				{
					// The triangle side is a third of the row height, at least one pixel; a
					// 15-pixel row gives 5.
					int sideLength = Math.Max(rcBounds.Height/3,1);
					Point p1 = new Point ( rcBounds.Left, rcBounds.Top );
					Point p2 = new Point ( rcBounds.Left + sideLength, rcBounds.Top - sideLength);
					Point p3 = new Point ( rcBounds.Left + sideLength, rcBounds.Top + sideLength);
					Point[] arPoints = new Point[] { p1, p2, p3 };

					g.FillPolygon(SystemBrushes.ControlText, arPoints);
				}
				else if (isDragOverItemTop)
				{
					int sideLength = Math.Max(rcBounds.Height/3,1);
					Point p1 = new Point ( rcBounds.Left, rcBounds.Bottom );
					Point p2 = new Point ( rcBounds.Left + sideLength, rcBounds.Bottom + sideLength);
					Point p3 = new Point ( rcBounds.Left + sideLength, rcBounds.Bottom - sideLength);
					Point[] arPoints = new Point[] { p1, p2, p3 };
					
					g.FillPolygon(SystemBrushes.ControlText, arPoints);
				}
			}
			#endregion

			/// <summary>
			/// Checks only Items, so a disabled item hidden by HideDisabledItems reports false here
			/// while IsDisabled reports true.
			/// </summary>
			public bool Contains(object item) {
				return this.Items.Contains(item);
			}

			public bool IsFixed(object item) {
				return this.myFixedItems.Contains(item);
			}

			/// <summary>
			/// Disabled items are never reported as selected, even when the underlying ListBox
			/// selection includes them.
			/// </summary>
			public bool IsSelected(object item) {
				if(IsDisabled(item)==true) return false;
				return this.SelectedItems.Contains(item);
			}


			public bool IsDisabled(object item) {
				return this.myDisabledItems.Contains(item);
			}


			/// <summary>
			/// Skips disabled items and, unless asked otherwise, fixed ones. The order follows
			/// SelectedItems.
			/// </summary>
			private object[] GetSelectedItems(bool includeFixedItems) {
				ArrayList selectedItems=new ArrayList();
				foreach(object item in this.SelectedItems) {
					if(IsDisabled(item)==true) continue;
					if(includeFixedItems==false && myFixedItems.Contains(item)==true) continue;
					selectedItems.Add(item);
				}
				return (object[]) selectedItems.ToArray(typeof(object));
			}

			#region changing item classification madness
			public int[] GetSelectedIndices() {
				int[] indices=new int[SelectedIndices.Count];
				this.SelectedIndices.CopyTo(indices, 0);
				return indices;
			}

			/// <summary>
			/// For an item not in Items, IndexOf gives -1, which SetSelected rejects with an
			/// ArgumentOutOfRangeException.
			/// </summary>
			public void SetSelectedItem(object item, bool isSelected) {
				SetSelected(this.Items.IndexOf(item), isSelected);
			}

			public void SetSelectedItems(object[] items, bool isSelected) {
				foreach(object item in items) {
					SetSelectedItem(item, isSelected);
				}
			}

			public object[] GetDisabledItems() {
				return myDisabledItems.AsArray();
			}

			/// <summary>
			/// Brings both Items membership and the disabled list in line with the request. An item
			/// belongs in Items unless it is disabled while HideDisabledItems is on. So enabling an
			/// item that is not in Items appends it, and disabling one while hiding is on removes
			/// it from Items.
			/// </summary>
			public void SetDisabledItem(object item, bool isDisabled) {
				bool isInItems = Items.Contains(item);
				bool isInDisabledItems=myDisabledItems.Contains(item);
				bool toContain = (!HideDisabledItems || !isDisabled);
				bool toDisable=isDisabled;

				if(isInItems!=toContain) {
					if(isInItems==true) {
						Items.Remove(item);
					}
					else if(toContain==true) {
						Items.Add(item);
					}
				}

				if(isInDisabledItems!=toDisable) {
					if(isInDisabledItems==true) {
						myDisabledItems.Remove(item);
					}
					else if(toDisable==true) {
						myDisabledItems.Add(item);
					}
				}
			}

			public void SetDisabledItems(object[] items, bool isDisabled) {
				foreach(object item in items) {
					SetDisabledItem(item, isDisabled);
				}
			}

			/// <summary>
			/// Each new fixed item goes to index Count-1 of the fixed list, keeping the block at
			/// the top in the order added. With Items [a, b] and no fixed items, adding c gives [c,
			/// a, b]. Returns false if the item is already fixed.
			/// </summary>
			public bool AddFixedItem(object item) {
				if(myFixedItems.Contains(item)==false) {
					myFixedItems.Add(item);
					if(Items.Contains(item)==true) Items.Remove(item);
					Items.Insert(myFixedItems.Count-1, item);
					return true;
				}
				else {
					return false;
				}
			}

			public void AddFixedItems(object[] items) {
				foreach(object item in items) { AddFixedItem(item); }
			}

			/// <summary>
			/// Duplicates are refused. The item is appended, then selected or not, then possibly
			/// disabled, which takes it straight back out of Items if disabled items are hidden.
			/// </summary>
			public bool AddItem(object item, bool isSelected, bool isDisabled) {
				bool isItem=Items.Contains(item);
				if(isItem==false) {
					Items.Add(item);
					SetSelectedItem(item, isSelected);
					SetDisabledItem(item, isDisabled);
					OnSomethingChanged();
					return true;
				}
				return false;
			}

			/// <summary>
			/// Raises SomethingChangedEvent once at the end, and only if at least one item was new.
			/// </summary>
			public void AddItems(object[] items, bool isSelected, bool isDisabled) {
				disableChangedEvent();
				bool anyAdded=false;
				foreach(object o in items) {
					if(AddItem(o, isSelected, isDisabled)) anyAdded=true;
				}
				enableChangedEvent(anyAdded);
			}


			/// <summary>
			/// Valid indices run from the fixed count to Items.Count inclusive; with 2 fixed items
			/// and 5 items that is 2 to 5. An existing item or any other index returns false with
			/// no change.
			/// </summary>
			public bool InsertItem(int index, object item, bool isSelected, bool isDisabled) {
				bool isItem=Items.Contains(item);
				bool isIndexViable= (myFixedItems.Count <= index && index <= Items.Count);
				if(isItem==true || isIndexViable==false) {
					return false;
				}
				if(isItem==false) Items.Insert(index, item);
				SetSelectedItem(item, isSelected);
				SetDisabledItem(item, isDisabled);
				OnSomethingChanged();
				return true;
			}

			/// <summary>
			/// The position advances only after a successful insert, so the items keep their given
			/// order and skipped ones leave no gap.
			/// </summary>
			public void InsertItems(int index, object[] items, bool isSelected, bool isDisabled) {
				disableChangedEvent();
				int moveIndex=index;
				foreach(object o in items) {
					if(InsertItem(moveIndex, o, isSelected, isDisabled)) {
						moveIndex++;
					}
				}
				enableChangedEvent(moveIndex>index);
			}

			/// <summary>
			/// Also accepts an item that is only in the disabled list, as when it is hidden. Fixed
			/// and disabled status are dropped with the item.
			/// </summary>
			public bool RemoveItem(object item){
				bool isItem=Items.Contains(item);
				if(isItem==false && myDisabledItems.Contains(item)==false) return false;			
				if(isItem==true) Items.Remove(item);
				if(myFixedItems.Contains(item)) myFixedItems.Remove(item);
				if(myDisabledItems.Contains(item)) myDisabledItems.Remove(item);
					
				OnSomethingChanged();
				return true;
			}

			public void RemoveItems(object[] items) {
				disableChangedEvent();
				bool anyChange=false;
				foreach(object o in items) {
					if(RemoveItem(o)) anyChange=true;
				}
				enableChangedEvent(anyChange);
			}

			/// <summary>
			/// toIndex is a position in the list before removal, so it is reduced by one when
			/// moving down, because the removal shifts later rows up. Moving the item at 1 to index
			/// 4 inserts it at 3, just before the item that was at 4. Fixed status is lost, and
			/// disabled status is replaced by the argument.
			/// </summary>
			public bool MoveItem(object item, int toIndex, bool isSelected, bool isDisabled) {
				int fromIndex = Items.IndexOf(item);
				bool isItem= (fromIndex != -1);
				bool isIndexViable= (myFixedItems.Count <= toIndex && toIndex <= Items.Count);

				if(isItem==false || isIndexViable==false) {
					return false;
				}
				if(fromIndex<toIndex) toIndex--;

				disableChangedEvent();
				RemoveItem(item);
				InsertItem(toIndex, item, isSelected, isDisabled);
				enableChangedEvent(true);
				return true;
			}


			int[] SortedIndicesOf(object[] items) {
				ArrayList indices=new ArrayList();
				for(int i=0; i<items.Length; i++) {
					indices.Add(Items.IndexOf(items[i]));
				}
				indices.Sort();
				return (int[]) indices.ToArray(typeof(int));
			}

			object[] ItemsAt(int[] indices) {
				ArrayList items=new ArrayList();
				for(int i=0; i<indices.Length; i++) {
					items.Add(Items[indices[i]]);
				}
				return (object[]) items.ToArray(typeof(object));
			}

			object[] SortItemsByIndices(object[] items) {
				return ItemsAt(SortedIndicesOf(items));
			}


			/// <summary>
			/// Worked case: in [a, b, c, d, e, f], moving d and b to index 5 first orders them as
			/// b, d. Two of their indices lie below 5, so after removal leaves [a, c, e, f] they go
			/// in at 3, giving [a, c, e, b, d, f].
			/// </summary>
			public void MoveItems(int toIndex, object[] items, bool isSelected, bool isDisabled) {
				// order the itmes in their original relative order, otherwise the process will fail
				int[] indices=SortedIndicesOf(items);
				object[] orderedItems=ItemsAt(indices);
				// determine the real insert position
				// to practically say - when moving to a new index, when you decide to move forward, that
				// is to insert at higher index than the original position, the actual insert position is at
				// toIndex-(number of itemst that are below toIndex - i.e. originall it was at lower index)
				int timesDecrease=0;
				foreach(int index in indices) {if(index<toIndex) timesDecrease++;}
				int actualInsertIndex=toIndex-timesDecrease;
				
				// The outer counter keeps the nested RemoveItems and InsertItems silent, so only
				// the closing call fires.
				disableChangedEvent();
				RemoveItems(orderedItems);
				InsertItems(actualInsertIndex, orderedItems, isSelected, isDisabled);
				enableChangedEvent(true);
			}
			#endregion


			/// <summary>
			/// Debug.WriteLine output appears only in builds with DEBUG defined.
			/// </summary>
			private void PrintSelectedItems() {
				foreach(object o in SelectedItems) {
					System.Diagnostics.Debug.WriteLine(o.ToString());
				}
			}


			#region Event changing madness
			// SomethingChangedEvent is fired when the listbox has some change made to it, in
			// order to avoid multiple firings when multpile actions are invoked

			int myDisableChangedEventCnt=0;		
			/// <summary>
			/// Calls nest: each disable needs a matching enableChangedEvent, and the event can fire
			/// only once the count is back to zero.
			/// </summary>
			void disableChangedEvent() {
				myDisableChangedEventCnt++;
			}

			/// <summary>
			/// Decrements before firing, so only the outermost call of a nested batch actually
			/// raises the event; inner calls with fire set are swallowed.
			/// </summary>
			void enableChangedEvent(bool fire) {
				myDisableChangedEventCnt--;
				if(fire) OnSomethingChanged();
			}

			public event EventHandler SomethingChangedEvent;
			/// <summary>
			/// Handlers receive this box as the sender and null as the event arguments.
			/// </summary>
			private void OnSomethingChanged() {
				if(myDisableChangedEventCnt==0 && SomethingChangedEvent!=null) SomethingChangedEvent(this, null);
			}
			#endregion
		}
}
