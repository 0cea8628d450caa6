using System;
using System.Text;
using System.Runtime.InteropServices;

namespace DDELib
{
	/// <summary>
	/// Owns one DDEML string handle for a data item name, plus a use counter that callers keep in
	/// step with their subscriptions.
	/// </summary>
	[ComVisible(false)]
	public class DDEItem: IDisposable
	{
		#region private
		/// The DDE server itemName
		private string myItemName;
		/// Handle to the DDEML instance manager
		private Int32	myDDEHandle;
		/// The DdeString handle to the item name which is supplied by the DDEML
		private IntPtr myItemPtr;
		// Codepage to use whe creating strings for DDEML functions
		private Int32 myWINNEUTRAL;
		// Refernce counter for deleting DataItems.
		private Int32 myRefCount;
		#endregion
		#region Constructor
		public DDEItem()
		{
			myItemName = "";
			myItemPtr = IntPtr.Zero;
			myDDEHandle=0;
			if(win32.DDEML.ISUNICODE)
				myWINNEUTRAL = win32.DDEML.CP_WINUNICODE;
			else
				myWINNEUTRAL = win32.DDEML.CP_WINANSI;
		}

		public DDEItem(string ItemName)
		{
			myItemName = ItemName;
			myDDEHandle=0;
			myItemPtr = IntPtr.Zero;
			if(win32.DDEML.ISUNICODE)
				myWINNEUTRAL = win32.DDEML.CP_WINUNICODE;
			else
				myWINNEUTRAL = win32.DDEML.CP_WINANSI;
		}

		/// <summary>
		/// The handle is created at once. If DDEML fails, it stays zero and StatusOK is false.
		/// </summary>
		public DDEItem(string ItemName, Int32 newDDEHandle)
		{
			myItemName = ItemName;
			myDDEHandle=newDDEHandle;
			if(win32.DDEML.ISUNICODE)
			{
				myWINNEUTRAL = win32.DDEML.CP_WINUNICODE;
			}
			else
			{
				myWINNEUTRAL = win32.DDEML.CP_WINANSI;
			}
			/// use the DdeCreateStringHandle from the DDEMl to create a
			/// Item handle
			/// (by using DdeCreateStringHandle, the item handle is unique)
			myItemPtr = win32.DDEML.DdeCreateStringHandle(myDDEHandle, myItemName, myWINNEUTRAL );
		}
		#endregion

		#region utitlity-methods
		/// <summary>
		/// AttachToHandle links the DDEItem to a already existing DDE connection
		/// </summary>
		/// <param name="newDDEHandle">Receives the DDEInstance handle</param>
		public void AttachToHandle(Int32 newDDEHandle)
		{
			// Free old String Handle
			Release();

			// The name is kept, so the new handle is made from the same string under the new
			// instance.
			myDDEHandle = newDDEHandle;
			/// use the DdeCreateStringHandle from the DDEMl to create a
			/// Item handle
			/// (by using DdeCreateStringHandle, the item handle is unique)
			myItemPtr = win32.DDEML.DdeCreateStringHandle(myDDEHandle, myItemName, myWINNEUTRAL );
		}

		/// <summary>
		/// Release the handle to the DDEML core code
		/// </summary>
		public void Release()
		{
			if (myItemPtr != IntPtr.Zero)
			{
				win32.DDEML.DdeFreeStringHandle(this.myDDEHandle, myItemPtr);
				myItemPtr = IntPtr.Zero;
				myDDEHandle=0;
			}
		}

		/// <summary>
		/// Extracts the Handle from this class so it can be passed to another
		/// instance. After this calls, the handle in this class is set to invalid.
		/// </summary>
		/// <param name="outPtr">IntPtr to receive the handle</param>
		public void Detach(ref IntPtr outPtr)
		{
			// Hands over ownership: the caller must free outPtr, and this instance no longer frees
			// or compares with it.
			outPtr = myItemPtr;
			myItemPtr = IntPtr.Zero;
			myDDEHandle = 0;
			myItemName = "";
		}

		/// <summary>
		/// Attach a string handle and a DDE instance to a class instance. The
		/// myItemName property is generated.
		/// </summary>
		/// <param name="inPtr"></param>
		/// <param name="newDDEhandle"></param>
		public void Attach(IntPtr inPtr, Int32 newDDEhandle)
		{
			// A zero handle is ignored. Otherwise this instance now owns inPtr and frees it under
			// newDDEhandle.
			if(inPtr != IntPtr.Zero)
			{
				// Free old string handle
				Release();
				
				myItemPtr = inPtr;
				myDDEHandle = newDDEhandle;

				// Names are read back into a 255-character buffer, so longer names are cut short.
				System.Text.StringBuilder name = new System.Text.StringBuilder(255);

				win32.DDEML.DdeQueryString
					(myDDEHandle, myItemPtr, name, name.Capacity, myWINNEUTRAL);

				myItemName = name.ToString();
			}
		}
		#endregion

		#region Properties
		public string ItemName
		{
			get{return myItemName;}
		}

		public IntPtr ItemHandle
		{
			get{return myItemPtr;}
		}

		public Int32 DDEHandle
		{
			get{return myDDEHandle;}
		}

		public bool StatusOK
		{
			get
			{
				return (myItemPtr != IntPtr.Zero);
			}
		}
		#endregion

		#region Utilities
		public bool IsEqual(IntPtr inPtr)
		{
			// Returns true for handles of the same string compared without regard to case. A zero
			// handle on either side does not match a real one.
			return 0 == win32.DDEML.DdeCmpStringHandles(inPtr, this.myItemPtr);
		}
		/// <summary>
		/// Check the itemName in inTopic with the itemName of the Item
		/// </summary>
		/// <param name="inTopic">a Itemname of a DDEItem</param>
		/// <returns></returns>
		public bool IsEqual(string inTopic)
		{
			bool equal = false;
			// An item without a handle never matches by name. Otherwise the match is exact and
			// case-sensitive.
			if(myItemPtr != IntPtr.Zero)
			{
				equal = myItemName.Equals(inTopic);
			}
			return equal;
		}
		/// <summary>
		/// Increase the referencecounter for this DDEDataItem.
		/// </summary>
		/// <returns>New value for the referencecounter</returns>
		public Int32 UpRef()
		{
			// No upper bound: every UpRef needs a matching DownRef before the counter can reach 0
			// again.
			this.myRefCount +=1;
			return myRefCount;
		}

		/// <summary>
		/// Decrease the referencecounter for this DDEDataItem.
		/// </summary>
		/// <returns>New value for the referencecounter</returns>
		public Int32 DownRef()
		{
			// The counter never drops below 0, so extra DownRef calls keep returning 0. Callers
			// can treat 0 as "no longer in use".
			if(myRefCount > 0)
			{
				this.myRefCount -=1;
			}
			return myRefCount;
		}

		/// <summary>
		/// Overrides the ToString()-method
		/// </summary>
		/// <returns>The itemName</returns>
		public override string ToString()
		{
			return myItemName;
		}

		/// <summary>
		/// Return the DdeStringHandle for this item
		/// </summary>
		/// <returns>The DdeStringHandle</returns>
		public virtual IntPtr ToIntPtr()
		{
			return myItemPtr;
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			if(myItemPtr != IntPtr.Zero)
			{
				win32.DDEML.DdeFreeStringHandle(this.myDDEHandle, myItemPtr);
				this.myDDEHandle=0;
				this.myItemName="";
				this.myItemPtr = IntPtr.Zero;
				// The counter is reset only when a handle was freed. An item without a handle
				// keeps its count.
				this.myRefCount=0;
			}
			System.GC.SuppressFinalize(this);
		}

		#endregion
	}
}
