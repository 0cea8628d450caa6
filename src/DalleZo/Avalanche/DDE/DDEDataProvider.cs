/*
 * Serves live values from value links to DDE clients, either in the XlTable binary format or as
 * plain CF_TEXT. DDEDataProvider wires the DDE server's events: a hot link creates a DataHolder
 * for its topic and item in a DataList and counts references, and a data request turns the
 * matching holder's value into a DDE data handle. Each DataHolder subscribes to its link's value,
 * status and time-zone events and calls NotifyChange, which queues the topic and item. A repeating
 * timer drains that queue and posts DDE advises so that clients fetch the new data. The provider's
 * Enabled state tells the DataList to attach or detach the holders' links.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DDELib;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using AvalancheUI;
using win32;

namespace DalleZo.Avalanche.DDE
{
	/// <summary>
	/// Wraps one value link for one DDE topic and item. It tracks the time-zone offset used to show
	/// DateTime values and turns the current value into XlTable words or text bytes. A link is held
	/// only while the owner is Enabled.
	/// </summary>
	internal class DataHolder : IDisposable
	{
		private IValueLink myLinkData=null;
		private IValueInfo myValInfo=null;
		private ILastTimeSource myLastTimeSource=null;
		private DateTime myLastDateTime;
		/// <summary>
		/// This offset is added to DateTime values before formatting. It comes from the last-time
		/// source when present, otherwise from the value info, and is zero otherwise.
		/// </summary>
		private TimeSpan myTZOffset;
		private ushort[] myXltabledata;
		private string myLinkName;
		private string myDecodedLinkName;
		private string myTopic;
		private DDEDataProvider myOwner;
		private bool myInValueStatusChanged=false;

		public DataHolder(DDEDataProvider owner,string topic,string linkName)
		{
			myOwner=owner;
			myLastTimeSource=null;
			myTZOffset=TimeSpan.Zero;
			myLinkName=linkName;
			// The DDE item name is kept as received and also decoded. The link is looked up by the
			// decoded name, and IsItem accepts either form.
			myDecodedLinkName=DDEItemEncoder.Decode(myLinkName);
			myTopic=topic;
			// If the provider is not yet enabled, no link is fetched here; OnDataProviderEnabled
			// fetches it later.
			if(myOwner.Enabled==DdeEnablements.Enabled)
			{
				myLinkData=ValueLinkSource.GetLink(myDecodedLinkName,false);
				if(myLinkData!=null)
					Initevent();					
			}
		}

		public void Dispose()
		{
			if(myLinkData!=null)
			{
				Deinitevent();
				myLinkData.Dispose();
				myLinkData=null;
			}
			GC.SuppressFinalize(this);
		}

		private void Initevent()
		{
			// The link may also implement the value-info and last-time interfaces, and each is
			// subscribed only if its cast succeeds. When last time is available, its offset
			// overrides the value-info offset.
			myValInfo=myLinkData as IValueInfo;
			if(myValInfo!=null)
			{
				myValInfo.ValueInfoChangedEvent +=new ValueInfoChangedHandler(LinkTimeOffsetChanged);
				myTZOffset=myValInfo.TimeZoneOffset.GetOffsetFromUTC(DateTime.Now);
			}
			myLastTimeSource=myLinkData as ILastTimeSource;
			if(myLastTimeSource!=null)
			{
				myLastTimeSource.LastTimeChangedEvent +=new LastTimeChangedEventHandler(LastTimeChanged);
				if(myLastTimeSource.IsLastTimeAvailable)
				{
					myTZOffset=myLastTimeSource.LastTimeZoneOffset.GetOffsetFromUTC(DateTime.Now);
					myLastDateTime =myLastTimeSource.LastTime;
				}
			}
			if(myLinkData!=null)
			{
				myLinkData.ValueChangedEvent +=new DalleZo.Avalanche.Utility.ValueChangedEventHandler(LinkValueChanged);
				myLinkData.StatusChangedEvent +=new StatusChanged(ValueStatusChanged);
			}
		
			// Both handlers ignore their argument, so calling them with null sends a change
			// notification at once and clients pick up the value without waiting for an event.
			// This also runs when the link is null, as it can be from OnDataProviderEnabled.
			LinkValueChanged(null);
			ValueStatusChanged(null);

		}

		private void Deinitevent()
		{
			if(myLinkData!=null)
			{
				// Removing a newly created delegate works because delegates with the same target
				// and method compare equal.
				myLinkData.StatusChangedEvent-=new StatusChanged(ValueStatusChanged);
				myLinkData.ValueChangedEvent-=new DalleZo.Avalanche.Utility.ValueChangedEventHandler(LinkValueChanged);
			}
			if(myValInfo!=null)
			{
				myValInfo.ValueInfoChangedEvent-=new ValueInfoChangedHandler(LinkTimeOffsetChanged);
				myValInfo=null;
				myTZOffset=TimeSpan.Zero;

			}
			if(myLastTimeSource!=null)
			{
				myLastTimeSource.LastTimeChangedEvent-=new LastTimeChangedEventHandler(LastTimeChanged);
				myTZOffset=TimeSpan.Zero;
			}
		}

		public void OnDataProviderEnabled()
		{
			// Unlike the constructor, this makes no null check. Initevent copes with a null link
			// by leaving every subscription off.
			myLinkData=ValueLinkSource.GetLink(myDecodedLinkName,false);
			Initevent();
		}

		public void OnDataProviderDisabled()
		{
			if(myLinkData!=null)
			{
				Deinitevent();
				myLinkData.Dispose();
				myLinkData=null;
			}
		}

		private void LinkValueChanged(IValueLink iLink)
		{
			// The offset is recomputed on each value change, with the last-time source taking
			// priority over the value info.
			if (myLastTimeSource!=null)
			{
				myTZOffset=myLastTimeSource.LastTimeZoneOffset.GetOffsetFromUTC(DateTime.Now);
			}
			else if(myValInfo!=null)
			{
				myTZOffset=myValInfo.TimeZoneOffset.GetOffsetFromUTC(DateTime.Now);
			}
			else
			{
				myTZOffset=TimeSpan.Zero;
			}

			// Notifications pass the raw item name, which is the name the DDE server registered.
			myOwner.NotifyChange(myTopic,myLinkName);

		}

		private void LinkTimeOffsetChanged(IValueInfo iInfo)
		{
			myTZOffset=iInfo.TimeZoneOffset.GetOffsetFromUTC(DateTime.Now);
			myOwner.NotifyChange(myTopic,myLinkName);
		}

		private void ValueStatusChanged(StatusSource source)
		{
			myOwner.NotifyChange(myTopic,myLinkName);
		}

		private void LastTimeChanged(ILastTimeSource source)
		{
			myTZOffset = source.LastTimeZoneOffset.GetOffsetFromUTC(DateTime.Now);
			myOwner.NotifyChange(myTopic,myLinkName);
		}

		public bool IsItem(string topic,string item)
		{

			// A topic mismatch rules the item out even when the names match.
			if (topic!=myTopic)
			{
				return false;
			}
			else
			{
				return (item==myLinkName)||(item==myDecodedLinkName);
			}
		}

		/// <summary>
		/// When the provider is not Enabled, a status text is returned in place of the value, so
		/// clients see why no data arrives.
		/// </summary>
		private object Value
		{
			get 
			{
				if(myOwner.Enabled == DdeEnablements.Enabled)
				{
					return (myLinkData!=null)?myLinkData.Value:null;
				}
				else if(myOwner.Enabled == DdeEnablements.Disabled)
				{
					return "DDE not enabled";
				}
                else if (myOwner.Enabled == DdeEnablements.NotKnown)
                {
                    return "Checking DDE enablements";
                }
				else
				{
					return "Internal Error";
				}
			}
		}

		private bool Defined
		{
			get
			{
				// Only types listed here can count as defined, and each must pass its own check.
				// Strings, enums and InstrumentType always pass. Null, or any other type, counts
				// as undefined.
				object val=this.Value;
				if (val==null)
					return false;
				Type t=val.GetType();
				if (t==typeof(int))
					return DalleZo.Avalanche.Value.IsDefined((int)this.Value);
				if (t==typeof(long))
					return DalleZo.Avalanche.Value.IsDefined((long)this.Value);
				if (t==typeof(string))
					return true;
				if (t==typeof(double))
					return DalleZo.Avalanche.Value.IsDefined((double)this.Value);
				if (t==typeof(float))
					return DalleZo.Avalanche.Value.IsDefined((float)this.Value);
				if (t==typeof(Price))
					return ((Price)this.Value).IsDefined();
				if (t==typeof(DalleZo.Utility.Date))
					return DalleZo.Avalanche.Value.IsDefined((DalleZo.Utility.Date)this.Value);
				if (t==typeof(DateTime))
					return DalleZo.Avalanche.Value.IsDefined((DateTime)this.Value);
				if (t==typeof(DalleZo.Utility.DateOrDateTime))
					return DalleZo.Avalanche.Value.IsDefined((DalleZo.Utility.DateOrDateTime)this.Value);
				if (t == typeof(TGreek))
					return ((TGreek) this.Value).IsDefined();
				if (t == typeof(TCurrency))
					return ((TCurrency)this.Value).IsDefined();
				if (t == typeof(TVolatility))
					return ((TVolatility) this.Value).IsDefined();
				if (t == typeof(InstrumentType))
					return true;
				if (t.IsEnum)
					return true;
				return false;

			}
		}

		/// <summary>
		/// Builds a one-cell XlTable block as ushorts: six header words, with the type code at
		/// index 4 and the data byte count at index 5, followed by the payload from index 6. Any
		/// listed numeric type becomes an 8-byte double, and text values become a length-prefixed
		/// byte string.
		/// </summary>
		public ushort[] ToXltable()
		{
			int xltableSize=0;
			int strBufferArraySize=0;
			ushort xltableType=0;
			ushort xltableDataSize=0;
			string strBuffer="";

			Type t=null;

			if (this.Defined)
			{
				t=this.Value.GetType();

				if(t==typeof(short))
				{
					xltableSize=6+1;
					xltableType=6;
					xltableDataSize=2;
				}
				else if((t==typeof(string))||t.IsEnum||(t == typeof(InstrumentType)))
				{
					strBuffer=this.Value.ToString();
					// Text is stored as one length byte plus one byte per char, rounded up to
					// whole ushorts. For "ABC" that is 3+1 = 4 bytes, or 2 words with no
					// remainder, giving 8 words in all and a byte count of 4.
					strBufferArraySize=(strBuffer.Length + 1)/2;
					if(((strBuffer.Length+1) % 2)>0)
					{
						strBufferArraySize++;
					}
					xltableSize=6+strBufferArraySize;
					xltableType=2;
					xltableDataSize=Convert.ToUInt16(strBuffer.Length+1);
				}
				else if((t==typeof(double))||(t==typeof(Price))||(t==typeof(float))
					||(t==typeof(int))||(t==typeof(long))||(t==typeof(TGreek))
					||(t==typeof(TCurrency))||
					(t == typeof(TVolatility)))
				{
					// Six header words plus four words for the 8-byte double.
					xltableSize=10;
					xltableType=1;
					xltableDataSize=8;
				}
				else if(t==typeof(bool))
				{
					xltableSize=6+1;
					xltableType=3;
					xltableDataSize=2;
				}
				else if(t==typeof(DateTime))
				{
					DateTime dt=(DateTime)this.Value;
					// DateTime values are shifted by the link's time-zone offset and sent as text
					// in the current culture's long time pattern, not as a number.
					DateTime tmpTime= dt.Add(myTZOffset);
					strBuffer=tmpTime.ToString("T");
					strBufferArraySize=(strBuffer.Length + 1)/2;
					if(((strBuffer.Length+1) % 2)>0)
					{
						strBufferArraySize++;
					}
					xltableSize=6+strBufferArraySize;
					xltableType=2;
					xltableDataSize=Convert.ToUInt16(strBuffer.Length+1);

				}
				else if(t==typeof(DalleZo.Utility.Date))
				{
					DalleZo.Utility.Date date =(DalleZo.Utility.Date)this.Value;
					// A Date, and the date part of a DateOrDateTime, are sent as their ToString
					// text.
					strBuffer=date.ToString();
					strBufferArraySize=(strBuffer.Length + 1)/2;
					if(((strBuffer.Length+1) % 2)>0)
					{
						strBufferArraySize++;
					}
					xltableSize=6+strBufferArraySize;
					xltableType=2;
					xltableDataSize=Convert.ToUInt16(strBuffer.Length+1);
				}
				else if(t==typeof(DalleZo.Utility.DateOrDateTime))
				{
					DalleZo.Utility.DateOrDateTime dt=(DalleZo.Utility.DateOrDateTime)this.Value;
					DalleZo.Utility.Date date =dt.Date;
					strBuffer=date.ToString();
					strBufferArraySize=(strBuffer.Length + 1)/2;
					if(((strBuffer.Length+1) % 2)>0)
					{
						strBufferArraySize++;
					}
					xltableSize=6+strBufferArraySize;
					xltableType=2;
					xltableDataSize=Convert.ToUInt16(strBuffer.Length+1);
				}

			}
			else
			{
				// An undefined value is sent as text: "Downloading..." while the link is
				// downloading, otherwise empty. For the empty string, the single length byte
				// rounds up to 1 word, giving 7 words with a zero length byte.
				t=typeof(string);
				if ((myLinkData!=null)&&(myLinkData.StatusCode == StatusCode.DOWNLOADING))
					strBuffer="Downloading...";
				strBufferArraySize=(strBuffer.Length + 1)/2;
				if(((strBuffer.Length+1) % 2)>0)
				{
					strBufferArraySize++;
				}
				xltableSize=6+strBufferArraySize;
				xltableType=2;
				xltableDataSize=Convert.ToUInt16(strBuffer.Length+1);
				
			}
			// The array is rebuilt on every call, kept in myXltabledata, and returned.
			myXltabledata=new ushort[xltableSize];
			myXltabledata[0]=16;
			myXltabledata[1]=4;
			myXltabledata[2]=1;
			myXltabledata[3]=1;
			myXltabledata[4]=xltableType;
			myXltabledata[5]=xltableDataSize;

			switch (xltableType)
			{
				case 6:
				{
					myXltabledata[6]=(ushort)this.Value;
					break;
				}
				case 1:
				{
                    double val=0;
					if (t.Equals(typeof(Price)))
                    {
                        val = (double)(Price)this.Value;
                    }
                    else if (t.Equals(typeof(int)))
                    {
                        val = (int)this.Value;
                    }
                    else if (t.Equals(typeof(long)))
                    {
                        val = (long)this.Value;
                    }
                    else if (t.Equals(typeof(float)))
                    {
                        val = (float)this.Value;
                    }
                    else if (t.Equals(typeof(TGreek)))
                    {
                        val = (double)(TGreek)this.Value;
                    }
                    else if (t.Equals(typeof(TCurrency)))
                    {
                        val = (double)(TCurrency)this.Value;
                    }
                    else if (t.Equals(typeof(TVolatility)))
                    {
                        val = (double)(TVolatility)this.Value;
                    }
                    else
                    {
                        val = (double)this.Value;
                    }
					// BitConverter gives the double's 8 bytes in machine byte order, and these are
					// copied two at a time into words 6 to 9.
					Byte[] xltableBuffer=BitConverter.GetBytes(val);
					for (int i=0;i<4;i++)
					{
						myXltabledata[6+i]=BitConverter.ToUInt16(xltableBuffer,i*2);
					}
					break;
				}
				case 3:
				{
					Byte[] xltableBuffer=new Byte[2];
					// The bool becomes a 0 or 1 in the low byte of the word.
					xltableBuffer[0]=Convert.ToByte(this.Value);
					myXltabledata[6]=BitConverter.ToUInt16(xltableBuffer, 0);
					break;
				}
				case 2: 
				{
					Byte[] xltableBuffer=new Byte[strBufferArraySize*2];
					//first char contains number of characters
					xltableBuffer[0]=Convert.ToByte(strBuffer.Length);

					// Each char is narrowed to one byte. Convert.ToByte throws OverflowException
					// for characters above 255, and the length byte overflows the same way for
					// text longer than 255.
					for(int i=1;i<=strBuffer.Length;i++)
					{
						xltableBuffer[i]= Convert.ToByte(strBuffer[i-1]);
					}
					// When the text length is even, the last byte of the buffer stays zero as
					// padding. For "AB" the buffer is length byte, A, B, 0.
					for(int i=0;i<strBufferArraySize;i++)
					{
						myXltabledata[6+i]=BitConverter.ToUInt16(xltableBuffer,i*2);
					}
					break;
				}
				default:
				{
					myXltabledata[6]=29;
					break;
				}

			}
			return myXltabledata;
		}
		/// <summary>
		/// Builds the text form for CF_TEXT. A Price is shown as its double, a DateTime is shifted
		/// and time-formatted as in ToXltable, and other values use ToString. An undefined value
		/// gives "Waiting..." while downloading and an empty string otherwise.
		/// </summary>
		public override string ToString()
		{
			object value=this.Value;
			Type t=(value!=null)?value.GetType():null;
			string strVal="";

			if(this.Defined)
			{
				if(t==typeof(Price))
				{
					strVal=((double)(Price)this.Value).ToString();
				}
				else if (t==typeof(DateTime))
				{
					DateTime dt=(DateTime)this.Value;
					DateTime tmpTime= dt.Add(myTZOffset);
					strVal=tmpTime.ToString("T");
				}
				else
					strVal=this.Value.ToString();
			}
			else 
				if ((myLinkData!=null)&&(myLinkData.StatusCode == StatusCode.DOWNLOADING))
					return "Waiting...";
				else 
					return "";
			
			return strVal;

		}

		/// <summary>
		/// Makes a zero-terminated 8-bit copy of ToString. As in ToXltable, Convert.ToByte throws
		/// for characters above 255.
		/// </summary>
		public byte[] ToByteArray()
		{
			string strBuffer=this.ToString();
			Byte[] byteBuffer=new byte[strBuffer.Length+1];
			for (int i=0;i<strBuffer.Length;i++)
			{
				byteBuffer[i]= Convert.ToByte(strBuffer[i]);
			}
			byteBuffer[strBuffer.Length]=0;
			return byteBuffer;
		}
		
		

	}


	/// <summary>
	/// Owns the DDE server, answers its events, and turns holder changes into DDE advises.
	/// </summary>
	public class DDEDataProvider : IDisposable
    {
        /// <summary>
        /// This is the id of the clipboard format registered under the name XlTable, and each
        /// request's format is compared against it.
        /// </summary>
        private int myXltable = DataFormats.GetFormat("XlTable").Id;
        public DDEServer DDE;
        private string myServerName = null;
        /// <summary>
        /// Holds conversation handles as strings; they are added on connect confirm and removed on
        /// disconnect.
        /// </summary>
        private ArrayList myConnectionNames;
        private readonly DataList myDataList;

        private void InitServer()
        {
            DDE.ServerName = myServerName;
            DDE.Connect_confirm += new ConnectedConfirmEventHandler(ddeServer_Connect_confirm);
            DDE.UnRegister += new UnRegisterEventHandler(ddeServer_UnRegister);
            DDE.HotLinkStop += new HotLinkStopEventHandler(ddeServer_HotLinkStop);
            DDE.Connect += new ConnectedEventHandler(ddeServer_Connect);
            DDE.Register += new RegisterEventHandler(ddeServer_Register);
            DDE.HotLinkRequestData += new HotLinkRequestDataEventHandler(ddeServer_HotLinkRequestData);
            DDE.Disconnect += new DisconnectEventHandler(ddeServer_Disconnect);
            DDE.HotLinkStart += new HotLinkStartEventHandler(ddeServer_HotLinkStart);
            DDE.RequestData += new RequestDataEventHandler(ddeServer_RequestData);
        }

        private void ddeServer_Register(object sender, RegisterEventArgs e)
        {
        }
        private void ddeServer_UnRegister(object sender, RegisterEventArgs e)
        {
        }
        private void ddeServer_Connect(object sender, ConnectedEventArgs e)
        {
            // A conversation is accepted only for this server name and a topic that has already
            // been added. Otherwise e.Connect is left unchanged.
            if (e.Server == myServerName)
            {
                if (DDE.Topics.Topic(e.Topic) != null)
                    e.Connect = true;
            }
        }
        private void ddeServer_Connect_confirm(object sender, ConnectedConfirmEventArgs e)
        {
            myConnectionNames.Add(e.ConversationHandle.ToString());
        }
        private void ddeServer_Disconnect(object sender, DisconnectEventArgs e)
        {
            myConnectionNames.Remove(e.ConversationHandle.ToString());
            // When the last conversation ends and AutoClose is set, the form stops DDE, hides its
            // icon and exits the application.
            if (DDE.ConnectionCount == 0 && this.AutoClose)
            {
                DDEform.Instance.DDEStop();
                DDEform.Instance.IconVisible = false;
                Application.Exit();
            }
        }

        private void ddeServer_HotLinkStart(object sender, HotLinkStartEventArgs e)
        {
            // Every hot link on an item raises that item's reference count, but the DataHolder is
            // created only on the first link and shared after that.
            bool accept = false;
            if (DDE.Topics.Exists(e.Topic, e.Item))
            {
                int idx = myDataList.Contains(e.Topic, e.Item);
                if (idx < 0)
                {
                    DDE.Topics.Topic(e.Topic).TopicItems.Item(e.Item).UpRef();
                    myDataList.AddNewData(e.Topic, e.Item);
                    accept = true;
                }
                else
                {
                    DDE.Topics.Topic(e.Topic).TopicItems.Item(e.Item).UpRef();
                    accept = true;
                }
            }
            else if (DDE.Topics.Topic(e.Topic) != null)
            {
                // Unknown items on a known topic are added on demand, except StdDocumentName,
                // which is refused. An unknown topic leaves accept false.
                if (e.Item != "StdDocumentName")
                {
                    // We add ALL items, since we don't know what the client wants
                    DDE.Topics.Topic(e.Topic).TopicItems.AddItem(e.Item);
                    DDE.Topics.Topic(e.Topic).TopicItems.Item(e.Item).UpRef();
                    myDataList.AddNewData(e.Topic, e.Item);
                    accept = true;
                }
            }
            e.Accept = accept;
        }

        private void ddeServer_HotLinkStop(object sender, HotLinkStopEventArgs e)
        {
            // This mirrors HotLinkStart: when the count reaches zero, the item and its DataHolder
            // are removed. The topic and item are looked up without null checks.
            int refCount = DDE.Topics.Topic(e.Topic).TopicItems.Item(e.Item).DownRef();
            if (refCount == 0)
            {
                DDE.Topics.Topic(e.Topic).TopicItems.RemoveItem(e.Item);
                myDataList.RemoveItem(e.Topic, e.Item);
            }
        }

        private void ddeServer_HotLinkRequestData(object sender, HotLinkRequestDataEventArgs e)
        {
            if (DDE.Topics.Exists(e.Topic, e.Item))
            {
                IntPtr p = IntPtr.Zero;
                // Only XlTable and CF_TEXT are served. Any other format, or an item with no
                // holder, returns IntPtr.Zero.
                if (e.ClipboardFormat == myXltable)
                {
                    p = GetData(e.Topic, e.Item);
                }
                else if (e.ClipboardFormat == (int)ClipboardFormat.CF_TEXT)
                {
                    p = GetStringData(e.Topic, e.Item);
                }
                e.OutData = p;
            }
        }
        private void ddeServer_RequestData(object sender, RequestDataEventArgs e)
        {
            if (DDE.Topics.Exists(e.Topic, e.Item))
            {
                IntPtr p = IntPtr.Zero;
                // Uses the same dispatch as the hot-link request, but for one-off requests.
                if (e.ClipboardFormat == myXltable)
                {
                    p = GetData(e.Topic, e.Item);
                }
                else if (e.ClipboardFormat == (int)ClipboardFormat.CF_TEXT)
                {
                    p = GetStringData(e.Topic, e.Item);
                }
                e.OutData = p;
            }
        }
        private IntPtr GetData(string Topic, string Item)
        {
            int idx = myDataList.Contains(Topic, Item);
            IntPtr p = IntPtr.Zero;
            if (idx >= 0)
            {
                DataHolder dt = myDataList.GetItem(idx);
                ushort[] xltabledata = dt.ToXltable();
                // The size is in bytes, two per ushort; for example, the 10 words of a number give
                // 20 bytes.
                int sz = xltabledata.Length * Marshal.SizeOf(typeof(ushort));
                p = DDEML.DdeCreateXLtableDataHandle(DDE.DDEHandle, xltabledata, sz, 0,
                        DDE.Topics.Topic(Topic).TopicItems.Item(Item).ToIntPtr(), (uint)myXltable, 0);
            }
            return p;
        }
        private IntPtr GetStringData(string Topic, string Item)
        {
            int idx = myDataList.Contains(Topic, Item);
            IntPtr p = IntPtr.Zero;
            if (idx >= 0)
            {
                DataHolder dt = myDataList.GetItem(idx);
                // The size of the text data includes its trailing zero byte.
                Byte[] bytebuffer = dt.ToByteArray();
                int sz = bytebuffer.Length;
                p = DDEML.DdeCreateDataHandle(DDE.DDEHandle, bytebuffer, sz, 0,
                        DDE.Topics.Topic(Topic).TopicItems.Item(Item).ToIntPtr(), (uint)ClipboardFormat.CF_TEXT, 0);
            }
            return p;
        }
        /// <summary>
        /// The state starts as NotKnown, so holders show the checking message until it is set.
        /// </summary>
        private DdeEnablements myIsEnabled = DdeEnablements.NotKnown;
        public DDEDataProvider()
        {
            myConnectionNames = new ArrayList();
            myDataList = new DataList(this);
            DDE = new DDEServer();
            InitServer();
        }

        public DDEDataProvider(string ServerName)
        {
            myServerName = ServerName;
            myDataList = new DataList(this);
            myConnectionNames = new ArrayList();
            DDE = new DDEServer();
            InitServer();
        }

        public DDEDataProvider(string ServerName, string TopicName)
        {
            myServerName = ServerName;
            myConnectionNames = new ArrayList();
            myDataList = new DataList(this);
            DDE = new DDEServer();
            // The topic is added before the events are wired, so clients can connect to it once
            // the server starts.
            DDE.Topics.AddTopic(TopicName);
            InitServer();
        }
      
        public DdeEnablements Enabled
        {
            get
            {
                return myIsEnabled;
            }
            set
            {
                // Repeated sets of the same value are ignored. Any state other than Enabled,
                // including NotKnown, tells the data list to detach its links.
                if(myIsEnabled==value)
                    return;
                myIsEnabled=value;
                if (myIsEnabled == DdeEnablements.Enabled)
                {
                    myDataList.OnDataProviderEnabled();
                }
                else
                {
                    myDataList.OnDataProviderDisabled();
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            myDataList.Dispose();
            DDE.Dispose();
            GC.SuppressFinalize(this);
        }

        #endregion

        public DDETopics TopicItems
        {
            get
            {
                return DDE.Topics;
            }
        }
        public bool Start()
        {
            DDE.Start();
            return DDE.IsStarted;
        }
        public bool Stop()
        {
            // Stop empties the data list before stopping the server, whereas the Started setter
            // toggles the server without touching the list.
            myDataList.Clear();
            DDE.Stop();
            return !DDE.IsStarted;
        }
        public bool Started
        {
            get
            {
                return DDE.IsStarted;
            }
            set
            {
                if (DDE.IsStarted != value)
                {
                    if (DDE.IsStarted)
                        DDE.Stop();
                    else
                        DDE.Start();
                }
            }
        }
        public int Connections
        {
            get
            {
                return DDE.ConnectionCount;
            }
        }

        public void NotifyChange(string topic, string item)
        {
            addChangeNotification(topic, item);
        }

        private void addChangeNotification(string topic, string item)
        {
            // Changes are coalesced: a topic and item already pending are not queued twice, so
            // many value changes between timer ticks cause one advise. The key joins topic and
            // item with ';', and fireChangeNotifications splits it at the first ';'.
            string str_item = topic + ";" + item;
            if (!myPendingNotifications.Contains(str_item))
            {
                myPendingNotifications[str_item] = str_item;
                // The repeating timer exists only while notifications are pending. It is created
                // here on demand and disposed once the queue empties.
                if (myNotifyChangeTimer == null)
                {
                    myNotifyChangeTimer = new CommonTimer(1, fireChangeNotifications);
                    myNotifyChangeTimer.Circular = true;
                    myNotifyChangeTimer.Start();
                }
            }
        }

        private void fireChangeNotifications(object source, EventArgs ea)
        {
            // The keys are copied first because entries are removed from the Hashtable inside the
            // loop.
            ArrayList arrayList = new ArrayList(myPendingNotifications.Keys);
            foreach (string str_item in arrayList)
            {
                int idx = str_item.IndexOf(";");
                string topic = str_item.Substring(0, idx);
                string item = str_item.Substring(idx + 1);
                doNotifyChange(topic, item);
                myPendingNotifications.Remove(str_item);
            }
            if (myPendingNotifications.Count == 0)
            {
                myNotifyChangeTimer.Dispose();
                myNotifyChangeTimer = null;
            }
        }

        private Hashtable myPendingNotifications = new Hashtable();
        private CommonTimer myNotifyChangeTimer = null;

        private void doNotifyChange(string topic, string item)
        {
            // Items no longer registered with the server are skipped. DdePostAdvise tells DDEML
            // that the item changed, so clients with hot links on it are sent fresh data.
            DDETopic dTopic = DDE.Topics.Topic(topic);
            if (dTopic != null)
            {
                DDEItem di = dTopic.TopicItems.Item(item);
                if (di != null)
                    DDEML.DdePostAdvise(DDE.DDEHandle, dTopic.ToIntPtr(), di.ToIntPtr());
            }
        }

        /// <summary>
        /// Read by ddeServer_Disconnect to decide whether the application exits after the last
        /// conversation.
        /// </summary>
        private bool myAutoClose=false;

        public bool AutoClose
        {
            get { return myAutoClose; }
            set { myAutoClose = value; }
        }
	
	}
}
