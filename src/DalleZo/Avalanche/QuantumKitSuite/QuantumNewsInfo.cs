using System.Collections;
using System.IO;
using System.Windows.Forms;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.News;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// A class representing the news information of a Quantum (dallezo) server.
	/// </summary>
	internal class QuantumNewsInfo : NewsServerInfo
	{
		/// <summary>
		/// Holds the owning kit, which supplies the connection state and the server queue for every
		/// request.
		/// </summary>
		private QuantumKit mySession;
		private ArrayList myFields;
		private ArrayList myAttributes;
		private MDSNewsFilter myFilter;
		/// <summary>
		/// Stays true until a request has actually been queued, so a connection that comes up later
		/// still triggers the first fetch.
		/// </summary>
		private bool myInitialRequest = true;
            
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="session"> Quantum kit object who owns this quantum news info. </param>
		public QuantumNewsInfo(QuantumKit session)
		{
			Param.Check(session != null);
			
			mySession = session;
			// If the kit is not connected yet, nothing is sent here and
			// OnServerConnectionEstablished makes the first request instead.
			Request();
		}

		/// <summary>
		/// Request a news information update from the server.
		/// </summary>
		public void Request()
		{
			if (mySession.IsConnected()) 
			{
				// Cleared before submitting, so a later connection event does not queue a second
				// initial request.
				this.myInitialRequest = false;
				
				// submit to server queue
				mySession.GetServerConnection().Submit(new RequesterDelegate(MyInfoRequester), new ResponseHandlerDelegate(MyInfoResponseHandler));
			}
		}

		/// <summary>
		/// Called by the kit when the server connection is established.
		/// </summary>
		public void OnServerConnectionEstablished()
		{
			// Only the first connection triggers an automatic request; on reconnects, updates must
			// be asked for through Request.
			if(myInitialRequest)
			{
				this.Request();
			}
		}
		
		/// <summary>
		/// Called by the kit when the server connection is terminated.
		/// </summary>
		public void OnServerConnectionTerminated()
		{
			// do nothing for quantum
		}

		/// <value> A list of possible news fields (columns), 
		/// e.g. HEAD (headline), DAT (date), 
		/// or null if the info is not available.</value>
		public NewsField[] Fields
		{
			get
			{
				// Null means no reply has been applied yet, which callers must tell apart from an
				// empty list.
				if (myFields == null)
				{
					return null;
				}
				// A fresh typed array is built on each call, so callers cannot change the stored
				// list through it.
				NewsField[] newsFields = new NewsField[myFields.Count];
				for (int i = 0; i < myFields.Count; i++)
				{
					newsFields[i] = (NewsField) myFields[i];
				}
				return newsFields;
			}
		}
		
		/// <value> A list of possible news attributes
		/// (things you can ask for info about)
		/// e.g. PROV (provider), SYM (symbol), REG (region), 
		/// or null if the info is not available.</value>
		public NewsAttribute[] Attributes
		{
			get
			{
				if (myAttributes == null)
				{
					return null;
				}
				NewsAttribute[] newsAttributes = new NewsAttribute[myAttributes.Count];
				for (int i = 0; i < myAttributes.Count; i++)
				{
					newsAttributes[i] = (NewsAttribute) myAttributes[i];
				}
				return newsAttributes;
			}
		}
		
		/// <value> An array containing the possible values for an attribute
		/// e.g. Attributes = AgricProvider, Value = { Agencef, AP, Aspen, ...}.
		/// May be null, if the attribute does not exist or has no values.</value>
		public object[] this[NewsAttribute attribute]
		{
			get
			{
				Param.Check(attribute != null);
				
				// Before the first update there is no filter, so every attribute yields null.
				if (myFilter == null)
				{
					return null;
				}
				return myFilter[attribute];
			}
		}
		
		/// <summary>
		/// Copies the data from a QuantumNewsInfoUpdate
		/// and signal newsInfoReceived event.
		/// </summary>
		/// <param name="up">an update object.</param>
		public void ApplyUpdate(NewsServerInfoUpdate up)
		{
			// The cast throws InvalidCastException if any other NewsServerInfoUpdate subtype is
			// passed in.
			QuantumNewsInfoUpdate update = (QuantumNewsInfoUpdate) up;
			
			myFields = update.Fields;
			myAttributes = update.Attributes;
			myFilter = update.Filter;
			// Subscribers are notified only after all three fields are replaced, so handlers see
			// one consistent snapshot.
			NotifySubscribers(update);
		}
		
		/// <summary>
		/// Event sent when news info from the server is ready.
		/// </summary>
		public event NewsInfoReceivedDelegate newsInfoReceivedEvent;
			
		/// <summary>
		/// Designated procedure to create news request.
		/// </summary>
		/// <param name="outStream">BinaryWriter the request will be sent to.</param>
		/// <param name="sequence">A sequence number that the client would like the server to echo.</param>
		private void MyInfoRequester(BinaryWriter outStream, int sequence)
		{
			string command = "jmaf?news&t=i&w=a";
			CommandPackager.SendCommand(outStream, command, sequence);
		}

		/// <summary>
		/// Designated procedure to handle news response.
		/// </summary>
		/// <param name="inStream">BinaryReader the response is being read from.</param>
		private void MyInfoResponseHandler(BinaryReader inStream)
		{
			// The first integer of the reply is a protocol version; only version 3 is understood
			// and any other value aborts parsing.
			int version = QuantumReader.ReadInt32(inStream);
			
			if (3 != version)
			{
				throw new ServerProblemException("QuantumNewsInfo: unexpected protocol number");
			}

			QuantumNewsInfoUpdate update = new QuantumNewsInfoUpdate(mySession);
			update.Read(inStream);
			// Run hands the update back to the kit through DispatchNewsInfoUpdate rather than
			// applying it here.
			update.Run();
		}

		/// <summary>
		/// Notify subscribers of the news info update.
		/// </summary>
		/// <param name="update">the NewsServerInfoUpdate object containing the new info.</param>
		private void NotifySubscribers(NewsServerInfoUpdate update)
		{
			// The delegate is copied to a local first, so a handler that unsubscribes between the
			// check and the call cannot cause a null call.
			NewsInfoReceivedDelegate handler = newsInfoReceivedEvent;
			if (handler != null)
			{
				handler(this, update);
			}
		}
	}
}
