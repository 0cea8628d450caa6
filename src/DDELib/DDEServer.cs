/*
 * Acts as a Windows DDE server by wrapping the DDEML API in a designer component. Start registers
 * a native callback and the service name given by ServerName, so ServerName must be set first.
 * DDECallback then receives each DDEML transaction and turns its two string handles into text. It
 * sends the transaction type to a protected On... raiser. That raiser builds an event-args object,
 * fires the matching public event, and copies any handler-writable field (Connect, Accept,
 * OutData, Status) back into the value handed to DDEML. Confirmed conversations are tracked in a
 * list, which Stop and Dispose use to disconnect them before unregistering the name and
 * uninitializing.
 */
using System;
using System.ComponentModel;
using win32;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;


namespace DDELib
{
    #region Events
 

	/// <summary>
	/// UnRegisterEventHandler also takes RegisterEventArgs, so registration and unregistration
	/// events carry the same base and instance service names.
	/// </summary>
	public delegate void ConnectedEventHandler(object sender, ConnectedEventArgs e);
	public delegate void ConnectedConfirmEventHandler(object sender, ConnectedConfirmEventArgs e);
	public delegate void RegisterEventHandler(object sender, RegisterEventArgs e);
	public delegate void UnRegisterEventHandler(object sender, RegisterEventArgs e);
	public delegate void DisconnectEventHandler(object sender, DisconnectEventArgs e);
	public delegate void HotLinkStartEventHandler(object sender, HotLinkStartEventArgs e);
	public delegate void HotLinkStopEventHandler(object sender, HotLinkStopEventArgs e);
	public delegate void HotLinkRequestDataEventHandler(object sender, HotLinkRequestDataEventArgs e);
	public delegate void RequestDataEventHandler(object sender, RequestDataEventArgs e);
	public delegate void ExecuteEventHandler(object sender, ExecuteEventArgs e);
	public delegate void PokeEventHandler(object sender, PokeEventArgs e);
    #endregion

	[System.Runtime.InteropServices.ComVisible(false)]
	public class DDEServer : System.ComponentModel.Component
	{
		#region Private Global Variable Declarations
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The delegate given to DdeInitialize is kept in this field so the garbage collector
		/// cannot reclaim it while DDEML can still call back through the native pointer.
		/// </summary>
		private DDEML.FNCALLBACK DDECallbackPtr;
		/// <summary>
		/// Set only by Start from DDEInit's result and reset by DDEFinalize; DDEFinalize does
		/// nothing unless it is true, so a second Stop or a Dispose after Stop makes no DDEML
		/// calls.
		/// </summary>
		private bool myIsDDEInitialized = false; 
		/// <summary>
		/// DDEML instance identifier filled by DdeInitialize and passed to every later DDEML call
		/// and to Topics; DDEFinalize puts it back to 0.
		/// </summary>
		private int myDDEHandle = 0;
		/// <summary>
		/// String handle for the registered service name, created in DDEInit and freed in
		/// DDEFinalize after the name is unregistered.
		/// </summary>
		private IntPtr myAppPtr = IntPtr.Zero;
		private string myAppName;
		/// <summary>
		/// Code page for every string-handle call, chosen in the constructors: CP_WINUNICODE when
		/// DDEML.ISUNICODE, otherwise CP_WINANSI.
		/// </summary>
		private int myWINNEUTRAL;
		public DDETopics Topics = null;
		private DDETopic myDDETopic = null;
		/// <summary>
		/// Boxed conversation handles, added on XTYP_CONNECT_CONFIRM and removed on
		/// XTYP_DISCONNECT; ConnectionCount reports its size.
		/// </summary>
		private ArrayList myConnectionsList = null;
		#endregion
		#region Event Declarations
		public event ConnectedEventHandler Connect = null;
		public event ConnectedConfirmEventHandler Connect_confirm;
		public event RegisterEventHandler Register; 
		public event UnRegisterEventHandler UnRegister; 
		public event DisconnectEventHandler Disconnect;
		public event HotLinkStartEventHandler HotLinkStart;
		public event HotLinkStopEventHandler HotLinkStop;
		public event HotLinkRequestDataEventHandler HotLinkRequestData;
		public event RequestDataEventHandler RequestData;
		public event ExecuteEventHandler Execute; 
		public event PokeEventHandler Poke; 

			#endregion

		#region event raisers
		/// <summary>
		/// toConnect arrives as false from DDECallback, so with no Connect handler the connection
		/// is refused; a handler accepts by setting e.Connect to true.
		/// </summary>
		protected virtual void OnConnect(string Topic, string Server, DDEML.CONVCONTEXT CnvData,  bool Other, ref bool toConnect ) 
		{
			ConnectedEventArgs ConnectData = new ConnectedEventArgs(Topic, Server, CnvData, Other, toConnect);
            if (Connect != null)
			{
				Connect(this, ConnectData);
				toConnect = ConnectData.Connect;
			}

		}
		protected virtual void OnConnect_confirm(IntPtr ConversationHandle, string Topic, string Server, bool Other) 
		{
			ConnectedConfirmEventArgs ConnectConfirmData = new ConnectedConfirmEventArgs(ConversationHandle, Topic, Server, Other);
			if (Connect_confirm != null)
			{
				Connect_confirm(this, ConnectConfirmData);
			}

		}
		protected virtual void OnRegister(string BaseServiceName, string InstServiceName) 
		{
			RegisterEventArgs RegisterData = new RegisterEventArgs(BaseServiceName , InstServiceName);
			if (Register != null)
			{
				Register(this, RegisterData);
			}

		}
		protected virtual void OnUnRegister(string BaseServiceName, string InstServiceName) 
		{
			RegisterEventArgs RegisterData = new RegisterEventArgs(BaseServiceName , InstServiceName);
			if (UnRegister != null)
			{
				UnRegister(this, RegisterData);
			}

		}
		/// <summary>
		/// Other comes from dwData2 in the same way as for connect transactions, so handlers can
		/// tell conversations with another DDEML instance apart.
		/// </summary>
		protected virtual void OnDisconnect(IntPtr ConversationHandle, bool Other)
		{
			DisconnectEventArgs DisconnectData = new DisconnectEventArgs(ConversationHandle, Other);
			if (Disconnect != null)
			{
				Disconnect(this,DisconnectData);
			}
		}
		/// <summary>
		/// Accept starts false, so an advise loop is refused unless a HotLinkStart handler sets
		/// e.Accept to true.
		/// </summary>
		protected virtual void OnHotLinkStart(int ClipboardFormat, IntPtr ConversationHandle, string Topic, string Item , ref bool Accept)
		{
			HotLinkStartEventArgs HotLinkStartData = new HotLinkStartEventArgs(ClipboardFormat,ConversationHandle,Topic, Item, Accept);
			if (HotLinkStart!= null)
			{
				HotLinkStart(this, HotLinkStartData);
				Accept = HotLinkStartData.Accept;
			}
		}
		protected virtual void OnHotLinkStop(int ClipboardFormat, IntPtr ConversationHandle, string Topic, string Item)
		{
			HotLinkStopEventArgs HotLinkStopData = new HotLinkStopEventArgs(ClipboardFormat,ConversationHandle,Topic, Item);
			if (HotLinkStop!= null)
			{
				HotLinkStop(this, HotLinkStopData);
			}
		}

		/// <summary>
		/// OutData starts as IntPtr.Zero; a handler must put a DDE data handle in e.OutData,
		/// otherwise zero goes back to DDEML as the advise data.
		/// </summary>
		protected virtual void OnHotLinkRequestData(int ClipboardFormat, IntPtr ConversationHandle, string Topic, string Item ,int TransactionsLeft, ref IntPtr OutData )
		{
			HotLinkRequestDataEventArgs HotLinkRequestDataData = new HotLinkRequestDataEventArgs(ClipboardFormat, ConversationHandle,Topic, Item, TransactionsLeft, OutData);
			if (HotLinkRequestData !=null)
			{
				HotLinkRequestData(this, HotLinkRequestDataData);
				OutData = HotLinkRequestDataData.OutData;
			}
		}
		/// <summary>
		/// Same contract as OnHotLinkRequestData: the handle left in e.OutData becomes the
		/// callback's return value for XTYP_REQUEST.
		/// </summary>
		protected virtual void OnRequestData(int ClipboardFormat, IntPtr ConversationHandle, string Topic,string Item,  ref IntPtr OutData )
		{
			RequestDataEventArgs RequestDataData = new RequestDataEventArgs(ClipboardFormat, ConversationHandle, Topic, Item, OutData);
			if (RequestData != null)
			{
				RequestData(this, RequestDataData);
				OutData = RequestDataData.OutData;
			}
		}

		/// <summary>
		/// Status starts at 0 and whatever the handler leaves in e.Status becomes the XTYP_EXECUTE
		/// return value.
		/// </summary>
		protected virtual void OnExecute(IntPtr ConversationHandle, string Topic, string Commands, ref UInt16 Status)
		{
			ExecuteEventArgs ExecuteData = new ExecuteEventArgs(ConversationHandle,Topic, Commands, Status);
			if (Execute != null)
			{
				Execute(this, ExecuteData);
				Status = ExecuteData.Status;
			}
		}

		/// <summary>
		/// Data is the raw hdata handle from the callback; Status works as in OnExecute and is
		/// returned for XTYP_POKE.
		/// </summary>
		protected virtual void OnPoke(int ClipboardFormat, IntPtr ConversationHandle, string Topic, string Item, IntPtr Data, ref UInt16 Status)
		{
			PokeEventArgs PokeData = new PokeEventArgs(ClipboardFormat,ConversationHandle, Topic, Item, Data, Status);
			if (Poke != null)
			{
				Poke(this, PokeData);
				Status = PokeData.Status;
			}
		}

		#endregion

		#region constructors , deconstructors and dispose
		/// <summary>
		/// Adding itself to the container lets the container dispose this component; both
		/// constructors pick the code page and create the list and Topics, so they must be kept in
		/// step.
		/// </summary>
		public DDEServer (System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();

			// The code page must match the string form DDEML was bound to, or
			// DdeCreateStringHandle and DdeQueryString would read and write text in the wrong
			// width.
			if (DDEML.ISUNICODE) 
				myWINNEUTRAL = DDEML.CP_WINUNICODE;
			else
				myWINNEUTRAL = DDEML.CP_WINANSI;

			myConnectionsList = new ArrayList();
			Topics = new DDETopics();
		}

		public DDEServer()
		{
			///
			/// This call is required by the designer.
			///
			InitializeComponent();
			if (DDEML.ISUNICODE)
				myWINNEUTRAL = DDEML.CP_WINUNICODE;
			else
				myWINNEUTRAL = DDEML.CP_WINANSI;
			myConnectionsList = new ArrayList();
			Topics = new DDETopics();
		}
		
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
        #endregion

        #region DDE Stuff

        /// <summary>
        /// Builds a topic named "System" on the current instance handle, so it needs a successful
        /// DdeInitialize first. The seven standard item names are added and the topic is put into
        /// Topics only when the DDETopic reports StatusOK, and that status is returned.
        /// </summary>
        private bool CreateSysItems()
		{
			myDDETopic = new DDETopic("System",myDDEHandle);
			if (myDDETopic.StatusOK)
			{
				myDDETopic.TopicItems.AddItem("Topics");
				myDDETopic.TopicItems.AddItem("SysItems");
				myDDETopic.TopicItems.AddItem("ReturnMessage");
				myDDETopic.TopicItems.AddItem("Status");
				myDDETopic.TopicItems.AddItem("Formats");
				myDDETopic.TopicItems.AddItem("Help");
				myDDETopic.TopicItems.AddItem("TopicItemList");
				Topics.AddTopic(myDDETopic);
			}
			return myDDETopic.StatusOK;


		}
		/// <summary>
		/// Clears the whole Topics collection, not only the System topic.
		/// </summary>
		private void FreeSysItems()
		{
			Topics.Clear();
		}

		/// <summary>
		/// The order matters: the callback delegate must exist before DdeInitialize, and the
		/// service-name string handle needs the instance handle that DdeInitialize returns.
		/// DdeNameService signals success with a nonzero result. The second call, with
		/// DNS_FILTEROFF, turns off service-name filtering, so connect transactions arrive for any
		/// service name. Topics gets the instance handle only on full success.
		/// </summary>
		private bool DDEInit()
		{
			bool rc = false;
			DDECallbackPtr = new DDEML.FNCALLBACK(DDECallback);
			myDDEHandle = 0;
			UInt32 retStatus = DDEML.DdeInitialize(out myDDEHandle, DDECallbackPtr, 0, 0);
			rc = (retStatus == DDEML.DMLERR_NO_ERROR);
			if (rc)
			{
				//create service name and register it

				myAppPtr = DDEML.DdeCreateStringHandle(myDDEHandle, myAppName, myWINNEUTRAL);
				rc = DDEML.DdeNameService(myDDEHandle, myAppPtr, (IntPtr) 0 , DDEML.DDE_FREGISTER)!= IntPtr.Zero;

				if (rc) 
				{
					DDEML.DdeNameService(myDDEHandle, myAppPtr, (IntPtr) 0, DDEML.DNS_FILTEROFF);
					Topics.DDEHandle = myDDEHandle;	
				}

			}
			return rc;

		}

		/// <summary>
		/// Tears down in reverse of DDEInit: disconnect every tracked conversation, unregister the
		/// service name, free its string handle, clear topics, then call DdeUninitialize and reset
		/// the handle and flag.
		/// </summary>
		private bool DDEFinalize()
		{
			bool rc = false;
			if (myIsDDEInitialized)
			{
				// force a disconnect from all active conversations.
				int cnt = 0;
				if (myConnectionsList.Count > 0)
				{
					for (cnt=0; cnt<myConnectionsList.Count ; cnt++ ) 
					{
						DDEML.DdeDisconnect((IntPtr)myConnectionsList[cnt]);

					}
					myConnectionsList.Clear();
				}
				DDEML.DdeNameService(myDDEHandle, myAppPtr, (IntPtr) 0 , DDEML.DDE_FUNREGISTER);

				// free the string handles
				DDEML.DdeFreeStringHandle(myDDEHandle, myAppPtr);
				Topics.Clear();
				DDEML.DdeUninitialize(myDDEHandle);
				myDDEHandle = 0;
				myIsDDEInitialized = false;
			}
			return rc;
		}

		private void DumpInValues(UInt32 uFmt, IntPtr hsz1, IntPtr hsz2)
		{
			StringBuilder _wndName = new StringBuilder(255);
			DDEML.DdeQueryString(myDDEHandle, hsz1, _wndName, _wndName.Capacity, myWINNEUTRAL);
			DDEML.DdeQueryString(myDDEHandle, hsz2, _wndName, _wndName.Capacity, myWINNEUTRAL);

		}

		/// <summary>
		/// DdeAccessData gives a pointer and a size in bytes, so in Unicode mode the character
		/// count is size / 2. Execute data carries its terminator, which is cut at the first NUL.
		/// For example, "[Open]" plus NUL is 14 bytes, giving 7 characters with the NUL at index 6,
		/// so "[Open]" is returned. If access fails, an empty string is returned.
		/// </summary>
		private string GetExecuteString(IntPtr hData)
		{
			int size;
			IntPtr p = DDEML.DdeAccessData(hData, out size);
			if (p == IntPtr.Zero) return string.Empty;
			string s = DDEML.ISUNICODE ? Marshal.PtrToStringUni(p, size / 2) : Marshal.PtrToStringAnsi(p, size);
			// The string is already copied into managed memory here, so releasing the data access
			// cannot affect it.
			DDEML.DdeUnaccessData(hData);
			int end = s.IndexOf('\0');
			return end >= 0 ? s.Substring(0, end) : s;
		}
		
		/// <summary>
		/// Entry point DDEML calls for every transaction, with a signature matching
		/// DDEML.FNCALLBACK. hsz1 and hsz2 are read as text before dispatch. Most cases break to
		/// the shared return of pRetData, which stays IntPtr.Zero unless a case or handler sets it.
		/// Connect and connect-confirm return early.
		/// </summary>
		public IntPtr DDECallback(uint uType, uint uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, IntPtr dwData1, IntPtr dwData2)
		{
            IntPtr pRetData = IntPtr.Zero;
			StringBuilder _wndName = new StringBuilder(255);
			// One 255-character buffer is reused: ToString copies the topic text before the second
			// query overwrites the buffer.
			DDEML.DdeQueryString(myDDEHandle, hsz1, _wndName, _wndName.Capacity, myWINNEUTRAL);
			String Topic = _wndName.ToString();
			// The second string is the service name for connect transactions and the item name for
			// request, advise and poke, so it is passed as Item to those raisers.
			DDEML.DdeQueryString(myDDEHandle, hsz2, _wndName, _wndName.Capacity, myWINNEUTRAL);
			String Server = _wndName.ToString();
			bool other = false;
			int clipFormat = 0 ;
			UInt16 status = 0;
            DDEML.CONVCONTEXT cnvData = new DDEML.CONVCONTEXT();
			clipFormat = Convert.ToInt32(uFmt);


			switch(uType)
			{
				case DDEML.XTYP_REGISTER:
					// For registration transactions the two handles hold the base and instance
					// service names, which is how RegisterEventArgs receives them.
					OnRegister(Topic, Server);
					break;
				case DDEML.XTYP_UNREGISTER:
					OnUnRegister(Topic, Server);
					break;
				case DDEML.XTYP_CONNECT:
					cnvData = new DDEML.CONVCONTEXT();
					// dwData1 may be zero, in which case the default CONVCONTEXT is kept instead
					// of marshaling from a null pointer.
					if (!dwData1.Equals(IntPtr.Zero)) 
						cnvData = (DDEML.CONVCONTEXT) Marshal.PtrToStructure(dwData1,typeof(DDEML.CONVCONTEXT));

					// dwData2 is zero when the client is a different DDEML instance, so Other is
					// true for conversations with another application.
					other = (dwData2.ToInt32().Equals(0));
					bool toConnect = false;
					OnConnect(Topic, Server,cnvData, other, ref toConnect);
					// The accept decision becomes 1 or 0 as the callback result, which DDEML reads
					// as accept or refuse.
					pRetData = (IntPtr) Convert.ToInt32(toConnect);
					return pRetData;
				case DDEML.XTYP_CONNECT_CONFIRM:
					// Each confirmed conversation is recorded here so DDEFinalize can disconnect
					// it at Stop.
					myConnectionsList.Add(hconv);
					other = (dwData2.ToInt32().Equals(0));
					OnConnect_confirm(hconv, Topic, Server,other);
					return IntPtr.Zero; // confirm has no return value;
				case DDEML.XTYP_DISCONNECT :
					myConnectionsList.Remove(hconv);
					other =  (dwData2.ToInt32().Equals(0));
					OnDisconnect(hconv, other);
					break;
				case DDEML.XTYP_ADVSTART:
					// The bool `other`, still false here, is reused as the Accept flag; its 1 or 0
					// result tells DDEML whether to start the advise loop.
					OnHotLinkStart(clipFormat, hconv, Topic, Server,ref other);
					pRetData = (IntPtr) Convert.ToInt32(other);
					break;
				case DDEML.XTYP_REQUEST:
    				OnRequestData(clipFormat, hconv, Topic, Server, ref pRetData);
					break;
				case DDEML.XTYP_ADVREQ:
					int transLeft;
					// The low word of dwData1 is passed to handlers as the count of advise
					// requests still waiting.
					transLeft = DDEML.LoWord(dwData1.ToInt32());
					OnHotLinkRequestData(clipFormat, hconv, Topic, Server, transLeft, ref pRetData);
					break;
				case DDEML.XTYP_ADVSTOP:
					OnHotLinkStop(clipFormat, hconv, Topic, Server);
					break;
				case DDEML.XTYP_EXECUTE:
					OnExecute(hconv, Topic, GetExecuteString(hdata), ref status);
					// Status is widened to the pointer-sized return value DDEML reads as the
					// acknowledgement flags.
					pRetData = (IntPtr) status;
					break;
				case DDEML.XTYP_POKE:
					OnPoke(clipFormat, hconv, Topic, Server, hdata, ref status);
					pRetData = (IntPtr) status;
					break;
				// These transaction types get no handler and fall through to return IntPtr.Zero.
				case DDEML.XTYP_WILDCONNECT:
					break;
				case DDEML.XTYP_ERROR:
					break;
				case DDEML.XTYP_MONITOR:
					break;
				default:
					break;

			}
            
			return pRetData;
		}



		#endregion

        #region public elements
		/// <summary>
		/// Read only by DDEInit, so setting it after Start does not change the registered service
		/// name.
		/// </summary>
		public string ServerName
		{
			get {return myAppName;}
			set 
			{
				myAppName = value ;
			
			}
		
		}
		public int DDEHandle
		{
			get {return myDDEHandle; }
		}
		/// <summary>
		/// Records DDEInit's result; when false, LastErrorText gives the DDEML error for the
		/// current handle.
		/// </summary>
		public void Start()
		{
			myIsDDEInitialized = DDEInit();
		}

		public bool IsStarted
		{
			get {return myIsDDEInitialized ;}
		}

		public void Stop()
		{
			DDEFinalize();
		}

		public string LastErrorText
		{
			// Asks DDEML for the last error on the current instance handle and turns the code into
			// text.
			get {return DDEML.GetDDEML_ErrorText(DDEML.DdeGetLastError(myDDEHandle));}

		}
		public int ConnectionCount
		{
			get {return myConnectionsList.Count;}
		}
        #endregion

		/// <summary>
		/// DDEFinalize runs only when disposing is true, while Topics is disposed on both paths.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) 
			{
				DDEFinalize();
			}	
			Topics.Dispose();
		}
	}
}




#region class event args
namespace DDELib
{
	/// <summary>
	/// Connect is the only writable property; its value after the handlers run decides whether
	/// DDECallback accepts the conversation.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ConnectedEventArgs : System.EventArgs 
	{
		private string myTopic;
		private string myServer;
		private DDEML.CONVCONTEXT myCnvData;
		private bool myOther;
		private bool myConnect;
		public ConnectedEventArgs(string Topic, string Server, DDEML.CONVCONTEXT CnvData, bool Other , bool Connect )
		{
			myTopic = Topic;
			myServer = Server;
			myCnvData = CnvData;
			myOther = Other;
			myConnect = Connect;
		}

		public string Topic
		{
			get {return myTopic;}
		}
		public string Server
		{
			get {return myServer;}
		}
		public DDEML.CONVCONTEXT CnvData
		{
			get {return myCnvData;}
		}
		public bool Other
		{
			get {return myOther;}
		}
		public bool Connect
		{
			get {return myConnect;}
			set {myConnect = value;}
		}
	}
	/// <summary>
	/// Raised after DDEML confirms a conversation, once its handle has been added to the server's
	/// connection list.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ConnectedConfirmEventArgs : System.EventArgs 
	{
		private IntPtr myConversationHandle;
		private string myTopic;
		private string myServer;
		private bool myOther;
		public ConnectedConfirmEventArgs(IntPtr ConversationHandle, string Topic, string Server, bool Other )
		{
			myConversationHandle = ConversationHandle;
			myTopic = Topic;
			myServer = Server;
			myOther = Other;
		}
		public IntPtr ConversationHandle
		{
			get {return myConversationHandle;}
		}
		public string Topic
		{
			get {return myTopic;}
		}
		public string Server
		{
			get {return myServer;}
		}
		public bool Other
		{
			get {return myOther;}
		}
	}
	/// <summary>
	/// Holds the base and instance service names that DDECallback reads from hsz1 and hsz2.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class RegisterEventArgs : System.EventArgs 
	{
		private string myBaseServiceName;
		private string myInstServiceName;

		public RegisterEventArgs(string BaseServiceName, string InstServiceName)
		{
			myBaseServiceName = BaseServiceName;
			myInstServiceName = InstServiceName;
		}
		public string BaseServiceName
		{
			get {return myBaseServiceName;}
		}
		public string InstServiceName
		{
			get {return myInstServiceName;}
		}
	}
	/// <summary>
	/// ConversationHandle is the handle just removed from the server's connection list.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DisconnectEventArgs : System.EventArgs 
	{
		private IntPtr myConversationHandle;
		private bool myOther;
		public DisconnectEventArgs(IntPtr ConversationHandle, bool Other)
		{
			myConversationHandle = ConversationHandle;
			myOther = Other;
		}
		public IntPtr ConversationHandle
		{
			get {return myConversationHandle;}
		}
		public bool Other
		{
			get {return myOther;}
		}
	}
	/// <summary>
	/// Item holds the text of hsz2; Accept is written back to decide whether the advise loop
	/// starts.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class HotLinkStartEventArgs : System.EventArgs 
	{
		private int myClipboardFormat;
		private IntPtr myConversationHandle;
		private string myTopic;
		private string myItem;
		private bool myAccept;
		public HotLinkStartEventArgs(int ClipboardFormat, IntPtr ConversationHandle, string Topic, string Item, bool Accept)
		{
			myClipboardFormat = ClipboardFormat;
			myConversationHandle = ConversationHandle;
			myTopic = Topic;
			myItem = Item;
			myAccept = Accept;
		}

		public int ClipboardFormat
		{
			get {return myClipboardFormat;}
		}
		public IntPtr ConversationHandle
		{
			get {return myConversationHandle;}
		}
		public string Topic
		{
			get {return myTopic;}
		}
		public string Item
		{
			get {return myItem;}
		}
		public bool Accept
		{
			get {return myAccept;}
			set {myAccept = value;}
		}
	}
	[System.Runtime.InteropServices.ComVisible(false)]
	public class HotLinkStopEventArgs : System.EventArgs 
	{
		private int myClipboardFormat;
		private IntPtr myConversationHandle;
		private string myTopic;
		private string myItem;
		public HotLinkStopEventArgs(int ClipboardFormat, IntPtr ConversationHandle, string Topic, string Item)
		{
			myClipboardFormat = ClipboardFormat;
			myConversationHandle = ConversationHandle;
			myItem = Item;
			myTopic = Topic;
		}
		public int ClipboardFormat
		{
			get {return myClipboardFormat;}
		}
		public IntPtr ConversationHandle
		{
			get {return myConversationHandle;}
		}
		public string Topic
		{
			get {return myTopic;}
		}
		public string Item
		{
			get {return myItem;}
		}
	}
	/// <summary>
	/// TransactionsLeft is the low-word count from dwData1; OutData is read back as the data handle
	/// for the advise update.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class HotLinkRequestDataEventArgs : System.EventArgs 
	{
		private int myClipboardFormat;
		private IntPtr myConversationHandle;
		private string myTopic;
		private string myItem;
		private int myTransactionsLeft;
		private IntPtr myOutData;
		public HotLinkRequestDataEventArgs(int ClipboardFormat, IntPtr ConversationHandle, string Topic, string Item, 
			int TransactionsLeft, IntPtr OutData)
		{
			myClipboardFormat = ClipboardFormat;
			myConversationHandle = ConversationHandle;
			myTopic = Topic;
			myItem = Item;
			myTransactionsLeft = TransactionsLeft;
			myOutData = OutData;
		}
		public int ClipboardFormat
		{
			get {return myClipboardFormat;}
		}
		public IntPtr ConversationHandle
		{
			get {return myConversationHandle;}
		}
		public string Topic
		{
			get {return myTopic;}
		}
		public string Item
		{
			get {return myItem;}
		}
		public int TransactionsLeft
		{
			get {return myTransactionsLeft;}
		}
		public IntPtr OutData
		{
			get {return myOutData;}
			set {myOutData = value;}
		}
	}
	[System.Runtime.InteropServices.ComVisible(false)]
	public class RequestDataEventArgs : System.EventArgs 
	{
		private int myClipboardFormat;
		private IntPtr myConversationHandle;
		private string myTopic;
		private string myItem;
		private IntPtr myOutData;
		public RequestDataEventArgs(int ClipboardFormat, IntPtr ConversationHandle, string Topic, string Item, IntPtr OutData)
		{
			myClipboardFormat = ClipboardFormat;
			myConversationHandle = ConversationHandle;
			myTopic = Topic;
			myItem = Item;
			myOutData = OutData;
		}
		public int ClipboardFormat
		{
			get {return myClipboardFormat;}
		}
		public IntPtr ConversationHandle
		{
			get {return myConversationHandle;}
		}
		public string Topic
		{
			get {return myTopic;}
		}
		public string Item
		{
			get {return myItem;}
		}
		public IntPtr OutData
		{
			get {return myOutData;}
			set {myOutData = value;}
		}

	}

	/// <summary>
	/// Commands is the execute text with its NUL terminator removed, or empty when the data could
	/// not be accessed.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ExecuteEventArgs : System.EventArgs 
	{
		private IntPtr myConversationHandle;
		private string myTopic;
		private string myCommands;
		private UInt16 myStatus;
		public ExecuteEventArgs(IntPtr ConversationHandle, string Topic, string Commands, UInt16 Status)
		{
			myConversationHandle = ConversationHandle;
			myTopic = Topic;
			myCommands = Commands;
			myStatus = Status;
		}
		public IntPtr ConversationHandle
		{
			get {return myConversationHandle;}
		}
		public string Topic
		{
			get {return myTopic;}
		}
		public string Commands
		{
			get {return myCommands;}
		}
		public UInt16 Status
		{
			get {return myStatus;}
			set {myStatus = value;}
		}

	}
	/// <summary>
	/// Data is the raw DDE data handle from the poke; Status is the only value read back after the
	/// handlers run.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class PokeEventArgs : System.EventArgs 
	{
		private int myClipboardFormat;
		private IntPtr myConversationHandle;
		private string myTopic;
		private string myItem;
		private IntPtr myData;
		private UInt16 myStatus;
		public PokeEventArgs(int ClipboardFormat, IntPtr ConversationHandle, string Topic, string Item, IntPtr Data, UInt16 Status)
		{
			myClipboardFormat = ClipboardFormat;
			myConversationHandle = ConversationHandle;
			myTopic = Topic;
			myItem = Item;
			myData = Data;
			myStatus = Status;
		}

		public int ClipboardFormat
		{
			get {return myClipboardFormat;}
		}
		public IntPtr ConversationHandle
		{
			get {return myConversationHandle;}
		}
		public string Topic
		{
			get {return myTopic;}
		}
		public string Item
		{
			get {return myItem;}
		}
		public IntPtr Data
		{
			get {return myData;}
		}
		public UInt16 Status
		{
			get {return myStatus;}
			set {myStatus = value;}
		}

	}

	#endregion
}
