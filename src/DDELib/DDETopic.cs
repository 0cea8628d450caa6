using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DDELib
{
	/// <summary>
	/// Owns one DDEML string handle for the topic name and the list of this topic's items. The
	/// handle is always freed with the instance handle stored next to it.
	/// </summary>
	[ComVisible(false)]
	public class DDETopic: IDisposable
	{
		#region private
		// The DDE server topic name
		private string myTopicName;
		// The DdeString handle to the topic name which is supplied by the DDEML
		private IntPtr	myTopicPtr;
		// Hold a collection of the DDEItems of this topic
		public DDEItems	TopicItems;
		// Handle to the DDEML instance manager
		private Int32	myDDEHandle;
		// Codepage to use whe creating strings for DDEML functions
		private Int32 myWINNEUTRAL;
		#endregion
		#region Constructor
		public DDETopic()
		{
			TopicItems = new DDEItems();
			this.myDDEHandle = 0;
			myTopicName = "";
			myTopicPtr = IntPtr.Zero;
			// The code page has to match the character set of the DDEML declarations, or created
			// and queried strings will not read back as the same name.
			if(win32.DDEML.ISUNICODE)
				myWINNEUTRAL = win32.DDEML.CP_WINUNICODE;
			else
				myWINNEUTRAL = win32.DDEML.CP_WINANSI;
		}

		public DDETopic(string locTopicName)
		{
			TopicItems = new DDEItems();
			this.myDDEHandle = 0;
			this.myTopicName = locTopicName;
			myTopicPtr = IntPtr.Zero;
			if(win32.DDEML.ISUNICODE)
				myWINNEUTRAL = win32.DDEML.CP_WINUNICODE;
			else
				myWINNEUTRAL = win32.DDEML.CP_WINANSI;
		}

		public DDETopic(string locTopicName, Int32 newDDEHandle)
		{
			// The items get the same instance handle so they can create their own string handles
			// under it.
			TopicItems = new DDEItems(newDDEHandle);
			this.myDDEHandle = newDDEHandle;
			this.myTopicName = locTopicName;
			if(win32.DDEML.ISUNICODE)
			{
				myWINNEUTRAL = win32.DDEML.CP_WINUNICODE;
			}
			else
			{
				myWINNEUTRAL = win32.DDEML.CP_WINANSI;
			}
			/// use the DdeCreateStringHandle from the DDEMl to create a
			/// Topic handle
			/// (by using DdeCreateStringHandle, the topic handle is unique)
			myTopicPtr = win32.DDEML.DdeCreateStringHandle(myDDEHandle, myTopicName, myWINNEUTRAL );
		}
		#endregion
		private void CreateDDETopic()
		{
			// A handle is made only when an instance handle is known and a name is set. Otherwise
			// the topic stays without a handle, and StatusOK reports false.
			if( this.myDDEHandle != 0 && myTopicName != null)
			{
				/// use the DdeCreateStringHandle from the DDEMl to create a
				/// Topic handle
				/// (by using DdeCreateStringHandle, the topic handle is unique)
				myTopicPtr = win32.DDEML.DdeCreateStringHandle(myDDEHandle, myTopicName, myWINNEUTRAL );
				/// Assign the DDE_HANDLE to the item
				TopicItems.DDEHAndle=this.myDDEHandle;
			}
		}
		/// <summary>
		/// AttachToHandle links the DDETopic to a already existing DDE connection
		/// </summary>
		/// <param name="newDDEHandle">Receives the DDEInstance handle</param>
		public void AttachToHandle(Int32 newDDEHandle)
		{
			// Free old String Handle
			Release();
			this.myDDEHandle = newDDEHandle;
			/// use the DdeCreateStringHandle from the DDEMl to create a
			/// Topic handle
			/// (by using DdeCreateStringHandle, the topic handle is unique)
			myTopicPtr = win32.DDEML.DdeCreateStringHandle(myDDEHandle, myTopicName, myWINNEUTRAL );
			/// Assign the DDE_HANDLE to the item
			TopicItems.DDEHAndle=this.myDDEHandle;
		}

		/// <summary>
		/// Takes over a string handle that already exists. This instance frees it later with
		/// newDDEhandle. A zero handle is ignored and leaves everything unchanged.
		/// </summary>
		public void Attach(IntPtr inPtr, Int32 newDDEhandle)
		{
			if(inPtr != IntPtr.Zero)
			{
				// Free old String Handle
				Release();
				this.myDDEHandle = newDDEhandle;
				myTopicPtr = inPtr;
				// The old items belonged to the previous topic, so they are dropped.
				TopicItems.Clear();
				TopicItems.DDEHAndle=this.myDDEHandle;
				// DdeQueryString writes at most the buffer capacity, so names longer than 254
				// characters come back cut short.
				StringBuilder name = new StringBuilder(255);
				win32.DDEML.DdeQueryString(myDDEHandle, myTopicPtr, name, name.Capacity, myWINNEUTRAL);
				myTopicName = name.ToString();

			}
		}

		/// <summary>
		/// Release the handle to the DDEML core code
		/// </summary>
		public void Release()
		{
			if (myTopicPtr != IntPtr.Zero)
			{
				// Only frees when a handle exists. It clears the instance handle and the item
				// list, so the topic must be attached again before use.
				win32.DDEML.DdeFreeStringHandle(this.myDDEHandle, myTopicPtr);
				myTopicPtr = IntPtr.Zero;
				myDDEHandle=0;
				TopicItems.Clear();
			}
		}
		#region Properties
		public string TopicName
		{
			get {return myTopicName;}
			set
			{
				// Setting the name rebuilds the handle only once an instance handle is attached.
				// Before that, only the string changes.
				myTopicName=value;
				/// generate the topic handle, if we have created this instance
				/// by passing the DDE_HANDLE in the constructor
				CreateDDETopic();
			}
		}

		public IntPtr TopicHandle
		{
			get{return myTopicPtr;}
		}

		public Int32 DDEHandle
		{
			get{return myDDEHandle;}
		}

		public bool StatusOK
		{
			get
			{
				return (myTopicPtr != IntPtr.Zero);
			}
		}
		#endregion

		#region Utilities
		#region IsEqual
		/// <summary>
		/// Check if a IntPtr handle has the same value as the topicHandle
		/// </summary>
		/// <param name="inPtr">a IntPtr handle</param>
		/// <returns></returns>
		public bool IsEqual(IntPtr inPtr)
		{
			// DdeCmpStringHandles returns 0 for equal handles and compares without regard to case,
			// unlike the string overload below.
			return 0 == win32.DDEML.DdeCmpStringHandles(inPtr, this.myTopicPtr);
		}
		/// <summary>
		/// Check the topicName in inTopic with the topicName of the Topic
		/// </summary>
		/// <param name="inTopic">a Topicname of a DDETopic</param>
		/// <returns></returns>
		public bool IsEqual(string inTopic)
		{
			bool equal = false;
			// A name counts as equal only once a handle exists, and the comparison is exact and
			// case-sensitive.
			if(myTopicPtr != IntPtr.Zero)
			{
				equal = myTopicName.Equals(inTopic);
			}
			return equal;
		}
		/// <summary>
		/// Overrides the ToString()-method
		/// </summary>
		/// <returns>The topicName</returns>
		public override string ToString()
		{
			return myTopicName;
		}

		/// <summary>
		/// Return the DdeStringHandle for this topic
		/// </summary>
		/// <returns>The DdeStringHandle</returns>
		public virtual IntPtr ToIntPtr()
		{
			return myTopicPtr;
		}

		#endregion
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			if(myTopicPtr != IntPtr.Zero)
			{
				// The handle is freed under the same instance handle it was created with, so the
				// fields are reset only after the call.
				win32.DDEML.DdeFreeStringHandle(this.myDDEHandle, myTopicPtr);
				this.myTopicName="";
				this.myDDEHandle=0;
				this.myTopicPtr=IntPtr.Zero;
			}
			// The items are disposed even when the topic never got a handle of its own.
			this.TopicItems.Dispose();
			System.GC.SuppressFinalize(this);
		}

		#endregion
	}
}
