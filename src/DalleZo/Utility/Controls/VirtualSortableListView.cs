/*
 * A list view in virtual (owner-data) mode. Items live in a managed ArrayList, and the native
 * control is told only how many rows exist. It then asks for each cell's text through
 * notifications that WndProc answers from that list. Add, AddRange and Clear change the list and
 * send the new count. Selection and scrolling are done with messages by row index. Clicking a
 * column sets the sort column or reverses the direction, sorts the list with this class as its
 * IComparer, and sends the count again so the rows redraw. Exceptions from native calls are caught
 * and ignored.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using UtilityLibrary.Win32;
using System.Collections;
namespace DalleZo.Utility.Controls 
{
   public class VirtualSortableListView : ListView, IComparer
      {
      /// <summary>
      /// The backing store: a row index in the native control is an index into this list.
      /// </summary>
      private ArrayList myItems=new ArrayList();
      private const int LVN_COLUMNCLICK=-108;
      private const int LVN_GETDISPINFOA=-150;
      private const int LVN_GETDISPINFOW=-177;
      private const int OCN_NOTIFY=0x204E;
      private const int LVM_ENSUREVISIBLE=4115;
      private const int LVM_SETITEMSTATE=4139;
      private const int LVM_SETITEMCOUNT=4143;
      private const int LVS_OWNERDATA=4096;
      private const int LVIS_SELECTED=2;
      private int mySortingColumn;
      /// <summary>
      /// The column order used for comparing: the chosen column first, then the rest in their usual
      /// order.
      /// </summary>
      private int[] mySortingOrder;
      public VirtualSortableListView()
	     {
		  ColumnClick+=new ColumnClickEventHandler(OnColumnClick);
		  ListViewItemSorter=this;
	     }
      public ListViewItem[] SelectedItemsEx
	    {
	     get
	        {
            ListViewItem[] selected=new ListViewItem[SelectedIndices.Count];
			for(int i=0;i<SelectedIndices.Count;i++)
		       {
               // SelectedIndices are row numbers, which map straight to positions in myItems.
               selected[i]=(ListViewItem)myItems[SelectedIndices[i]];
		       }
		    return selected;
		    }
        }
      public ListViewItem[] ItemsEx
	    {
	     get
	        {
            return (ListViewItem[])myItems.ToArray(typeof(ListViewItem));
            }
        }
        public int Count
        {
            get
            {
                return myItems.Count;
            }
        }
      public void Repaint()
   	    {
		 try
	     {
	      // Sending the current count again makes the control redraw its rows. Failures are
	      // ignored.
	      WindowsAPI.SendMessage(Handle,LVM_SETITEMCOUNT,myItems.Count,0x00000002);
         }catch(Exception){}
		}
         
      public void SetSelected(int index,bool select)
    	 {
	      LVITEM itm=new LVITEM();
   	      itm.mask=0x0008;
      	  itm.state=(uint)(select?LVIS_SELECTED:0);
	      itm.stateMask=0x0002;
	      // The message carries a pointer, so the LVITEM is copied into unmanaged memory for the
	      // call and freed afterwards.
	      IntPtr itemPtr=Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LVITEM)));
	      Marshal.StructureToPtr(itm,itemPtr,false);
          try
	       {
	        WindowsAPI.SendMessage(Handle,LVM_SETITEMSTATE,index,itemPtr);
			}catch(Exception)
			{}
	      Marshal.FreeHGlobal(itemPtr);
		 }

      public void SelectAll()
    	 {
	      LVITEM itm=new LVITEM();
   	      itm.mask=0x0008;
      	  itm.state=0x0002;
	      itm.stateMask=0x0002;
	      IntPtr itemPtr=Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LVITEM)));
	      Marshal.StructureToPtr(itm,itemPtr,false);
          try
	       {
   	        // One message per row, all reusing the same buffer that holds the selected state.
   	        for(int i=0;i<myItems.Count;i++)
                {
                WindowsAPI.SendMessage(Handle,LVM_SETITEMSTATE,i,itemPtr);
                }
			}catch(Exception){}
	      Marshal.FreeHGlobal(itemPtr);
		 }
      public void DeselectAll()
    	 {
	      LVITEM itm=new LVITEM();
   	      itm.mask=0x0008;
      	  itm.state=0;
	      itm.stateMask=0x0002;
	      IntPtr itemPtr=Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LVITEM)));
	      Marshal.StructureToPtr(itm,itemPtr,false);
          try
	       {
   	        for(int i=0;i<myItems.Count;i++)
                {
                WindowsAPI.SendMessage(Handle,LVM_SETITEMSTATE,i,itemPtr);
                }
			}catch(Exception){}
	      Marshal.FreeHGlobal(itemPtr);
		 }

      public void EnsureVisibleEx(int index)
    	 {
		  // Indexes outside the list are ignored instead of being sent to the control.
		  if(index<0||index>=myItems.Count)
		    {
             return;
			}
		  try
	       {
			WindowsAPI.SendMessage(Handle,LVM_ENSUREVISIBLE,index,0);
             }catch(Exception)
			{}
	      }
      public int SortingColumn
	    {
      	 get
    	    {
             return mySortingColumn;
        	}
	     set
     	    {
	          // The array is sized on first use from the column count at that time.
	          if(mySortingOrder==null)
	              mySortingOrder=new int[Columns.Count];
             mySortingColumn=value;
	         // Example with 4 columns and column 2 chosen: the order becomes [2, 0, 1, 3].
	         mySortingOrder[0]=mySortingColumn;
             for(int i=1;i<Columns.Count;i++)
                 {
                  mySortingOrder[i]=(i<=mySortingColumn)?i-1:i;
                 }
	        }
	    }
   	 
      public void Add(ListViewItem item)
    	 {
	      myItems.Add(item);
	      SetItemCount(myItems.Count);
          }
      public void AddRange(ListViewItem[] items)
    	 {
	      myItems.AddRange(items);
	      SetItemCount(myItems.Count);
          }
      public void Clear()
    	 {
	      myItems.Clear();
	      SetItemCount(0);
          }
      protected override CreateParams CreateParams
	    {
      	 get
    	    {
             CreateParams cp=base.CreateParams;
	       // The owner-data style makes the control hold no items of its own and ask for text as
	       // it needs it.
	       cp.Style |= LVS_OWNERDATA;
      	 return cp;
        	}
	    }
	  [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	     public struct StringHelper
	         {
	          /// <summary>
	          /// The text is marshalled into a fixed 260-character Unicode buffer, so longer text
	          /// is cut off.
	          /// </summary>
	          [MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
	          public string data;
			 }
	  /// <summary>
	  /// Reads the notify header plus the next field, which WndProc checks before reading the full
	  /// item.
	  /// </summary>
	  private struct NMHDRExt
          {
	           public IntPtr hwndFrom;
	           public IntPtr idFrom;
	           public int code;
	           public uint mask;
     	  }
      private struct LVNOTIFY
          {
	           public NMHDR Header;
	           public LVITEM Item;
          }      	  
      protected override void Dispose(bool disposing)
    	 {
      	  if(disposing)
        		GC.SuppressFinalize(this);
	      base.Dispose(disposing);
		 }
      protected override void WndProc(ref Message m)
         {
	     // Display-info requests, in both their ANSI and Unicode codes, are answered here and
	     // never reach the base class. Other notify codes are dropped, except column clicks and
	     // -3. All other messages go to the base.
	     if(m.Msg==OCN_NOTIFY)
            {
             NMHDR header=(NMHDR)Marshal.PtrToStructure(m.LParam,typeof(NMHDR));
		     if(header.code==LVN_GETDISPINFOA||header.code==LVN_GETDISPINFOW)
     	        {
		         NMHDRExt ext=(NMHDRExt)Marshal.PtrToStructure(m.LParam,typeof(NMHDRExt));
                 // Text is written only when the lowest mask bit is set. The string is copied into
                 // the buffer the control supplies at pszText.
                 if((ext.mask&1)!=0)
             		{
                     LVNOTIFY notify=(LVNOTIFY)Marshal.PtrToStructure(m.LParam,typeof(LVNOTIFY));
                     StringHelper strH=new StringHelper();	    
             		 // A row past the end of the list gets an empty string. Sub-item 0 gets the
             		 // item's Text, and any other column gets that sub-item's text, or an empty
             		 // string if the item has fewer sub-items.
             		 if (myItems.Count <= notify.Item.iItem) 
     			 {
      		          strH.data="";
		          Marshal.StructureToPtr(strH,notify.Item.pszText,false);
              		  } 
                      else if (notify.Item.iSubItem == 0) 
                          { 
              	           strH.data=((ListViewItem)myItems[notify.Item.iItem]).Text;
		              Marshal.StructureToPtr(strH,notify.Item.pszText,false);
             		  } 
                        else 
                      {
               	       strH.data=(notify.Item.iSubItem<((ListViewItem)myItems[notify.Item.iItem]).SubItems.Count)?((ListViewItem)myItems[notify.Item.iItem]).SubItems[notify.Item.iSubItem].Text:"";
      		           Marshal.StructureToPtr(strH,notify.Item.pszText,false);
                      }
           		     m.Result=(IntPtr)0;
       				}
			     return;
                 }else 
				   {
                   if(header.code!=LVN_COLUMNCLICK&&header.code!=-3) 
				       {
                        return;
					   }
			       }
   		    }
        try
		   {
	       base.WndProc(ref m);
            }catch(Exception)
			 {}
         }
	  protected void SetItemCount(int count) {
       try
	     {		
		  // A zero count is sent with a different flag value from a non-zero count.
		  if (count != 0)
		      {
               WindowsAPI.SendMessage(Handle,LVM_SETITEMCOUNT,count,3);
		      } 
            else 
                  {
                   WindowsAPI.SendMessage(Handle,LVM_SETITEMCOUNT,count,0);
                  }
		  }catch(Exception){}		

           }
	  /// <summary>
	  /// Compares sub-items in mySortingOrder, ignoring case through ToUpper. A missing sub-item
	  /// sorts before a present one, two missing ones are skipped, and the first difference
	  /// decides. If every column matches the result is 0.
	  /// </summary>
	  private int InternalCompare(object x, object y) {
          ListViewItem itemx=x as ListViewItem;
          ListViewItem itemy=y as ListViewItem;
     
              if (mySortingOrder == null) 
                  {
                   mySortingOrder = new int[Columns.Count];

                   mySortingOrder[0] = mySortingColumn;
             	   for (int i = 1; i < Columns.Count; i++) 
 			        {
                     mySortingOrder[i] = (i <= mySortingColumn)?i-1 : i;
     			    }
                  }
     		      for (int i = 0; i < Columns.Count; i++) 
 			        {
                     if (mySortingOrder[i] >= itemx.SubItems.Count || itemx.SubItems[mySortingOrder[i]] == null) 
				         {
                       if (mySortingOrder[i] < itemy.SubItems.Count && itemy.SubItems[mySortingOrder[i]] != null) 
      				       {
                        return -1;
				            }
                        // both subitems are null, move to the next subitem
                        continue;
  				        } 
                     else 
                     {
                      if (mySortingOrder[i] >= itemy.SubItems.Count || itemy.SubItems[mySortingOrder[i]] == null) 
				    	  {
                         // itemx is not null, itemy is, sort it over
                         return 1;
                  		  }
						  int val = itemx.SubItems[mySortingOrder[i]].Text.ToUpper().CompareTo(itemy.SubItems[mySortingOrder[i]].Text.ToUpper());
						  if (val != 0)
						      {
                               return val;
						      }
							
                         }
                     }
                 // all sub items are equal
                     return 0;
            }
      public int Compare(object x, object y) {
               // With no sort order set, every pair compares as equal. Descending order negates
               // the ascending result.
               if (Sorting == SortOrder.None) return 0;
               return Sorting == SortOrder.Ascending ? InternalCompare(x, y) : -InternalCompare(x, y);
           }
    	 private void OnColumnClick(object sender,ColumnClickEventArgs e)
    	    {
      	     // Clicking the current column reverses the direction, and clicking a new column makes
      	     // it the sort column in ascending order.
      	     if (mySortingColumn == e.Column) 
    	     {
         	      if (Sorting == SortOrder.Ascending)
    	             {
   	                  Sorting = SortOrder.Descending;
   	                 } else 
   	                     {
                          Sorting = SortOrder.Ascending;
    	                     }
                 } else {
                         SortingColumn = e.Column;
                         Sorting = SortOrder.Ascending;

                  }
                  SortEx();
             }
      private void SortEx()
          {
	       // Sorts the backing list itself. The count is then sent again and the view repainted,
	       // so the rows show the new order.
	       myItems.Sort(this);
	       SetItemCount(myItems.Count);
	       Repaint();
          }
    }

}
