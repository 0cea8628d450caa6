/*
 * Sends plain-text mail over SMTP from a background thread and provides a one-shot sender for
 * checking connection settings. MailSender's worker wakes when AddMailMessage signals, opens one
 * connection, sends queued messages in order through a fixed command sequence, then sends QUIT and
 * closes. A failed connection or a failed message discards the whole queue. TestMailSender sends
 * one test message on its own thread and reports the outcome through a callback posted with
 * MessageQueuePoster, which is suppressed after a cancel. Both senders read each reply with a
 * single read of up to 255 bytes.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Text;
using AvalancheResources;
using DalleZo.Utility;


namespace DalleZo.Avalanche.Alerts
{
	// This class implements SMTP client protocol as defined in RFC 821
	// http://rfc.sunsite.dk/rfc/rfc821.html
	
	public class MailSender: IDisposable
	{
		private string myServerName="";
		private ushort myServerPort=25;
		private string myUsername="";
		private string myRecipientAddr="";
		/// <summary>
		/// Appears only in the From header line; the MAIL FROM command uses the username.
		/// </summary>
		private string mySenderName=CompanyInfo.FullProductName;

		private MailCollection myMails=new MailCollection();

		/// <summary>
		/// True while a connection is open or being opened. OpenConnection refuses a second
		/// connection, and CloseConnection does nothing while this is false.
		/// </summary>
		internal volatile bool myInSending=false;
		private TcpClient myTCPClient=null;
		private NetworkStream myStream=null;

		Thread myThread=null;
		AutoResetEvent myThreadStopped=new AutoResetEvent(false);
		AutoResetEvent myStopThread=new AutoResetEvent(false);
		/// <summary>
		/// AddMailMessage sets myStartSending to wake the worker; Dispose sets myStopThread and
		/// waits on myThreadStopped.
		/// </summary>
		AutoResetEvent myStartSending=new AutoResetEvent(false);

		public MailSender()
		{
			myThread=new Thread(new ThreadStart(SenderThread));
			// The worker starts with the object, and only Dispose ends it.
			myThread.Start();
		}

		/// <summary>
		/// The setters trim each value and turn null into empty. SendSingle then rejects an empty
		/// username or recipient, and OpenConnection rejects an empty server.
		/// </summary>
		public void SetDialogParams(string server, ushort port, string user, string address)
		{
			lock(this)
			{
				ServerName=server;
				ServerPort=port;
				Username  =user;
				RecipientAddr=address;
			}
		}

		public string ServerName
		{
			get {return myServerName;}
			set 
			{
				if(value==null)
				{
					myServerName="";
					return;
				}

				myServerName=value.Trim();
			}
		}

		public ushort ServerPort
		{
			get {return myServerPort;}
			set {myServerPort=value;}
		}

		public string RecipientAddr
		{
			get {return myRecipientAddr;}
			set 
			{
				if(value==null)
				{
					myRecipientAddr="";
					return;
				}

				myRecipientAddr=value.Trim();
			}
		}

		public string SenderName
		{
			get {return mySenderName;}
			set 
			{
				if(value==null)
				{
					mySenderName="";
					return;
				}

				mySenderName=value.Trim();
			}
		}

		public string Username
		{
			get {return myUsername;}
			set 
			{
				if(value==null)
				{
					myUsername="";
					return;
				}

				myUsername=value.Trim();
			}
		}

		public void Dispose()
		{
			// Stop is signalled and the connection closed before waiting, so a worker blocked on a
			// socket read sees the stream close rather than waiting on the server.
			myStopThread.Set();
			CloseConnection();
			myThreadStopped.WaitOne();
		}

		public void AddMailMessage(string subject, string body)
		{
			lock(this)
			{
				// The lock is needed because the worker removes messages from the same collection.
				myMails.Add(new MailMsg(subject, body));
			}
			myStartSending.Set();
		}

		private void SenderThread()
		{
			while(System.Threading.WaitHandle.WaitAny(new WaitHandle[] {myStopThread, myStartSending}) != 0)
			{
				int count;
				lock(this)
				{
					count=myMails.Count;
				}

				if(count>0)
				{
					// When no connection opens, every queued mail is discarded rather than
					// retried. The next AddMailMessage starts fresh.
					if(!OpenConnection())
					{
						lock(this)
						{
							myMails.Clear();
						}
						continue;
					}

					// count is read together with the removal, so the loop ends after the last
					// message queued at that moment. Later adds wake the thread again through
					// myStartSending.
					do
					{
						MailMsg msg;
						lock(this)
						{
							msg=myMails[0];
							myMails.RemoveAt(0);
							count=myMails.Count;
						}

						// Any failed step drops the rest of the queue, and the connection is still
						// closed afterwards.
						if(!SendSingle(msg.Subject, msg.Body))
						{
							lock(this)
							{
								myMails.Clear();
							}
							break;
						}
					}while(count>0);
					
					CloseConnection();
				}
			}

			myThreadStopped.Set();
		}

		private bool WriteToStream(string strLine)
		{
			string line = strLine + "\r\n";
			// Each line ends in CRLF. Under Encoding.ASCII, non-ASCII characters are sent as '?'.
			byte[] smtpdata = Encoding.ASCII.GetBytes(line.ToCharArray()); 
			try
			{
				myStream.Write(smtpdata, 0, smtpdata.Length); 
			}
			catch
			{
				return false;
			}
			return true;
		}

		private bool ReadFromStream(out string strMessage)
		{
			// A single Read of up to 255 bytes is taken as the whole reply.
			byte[] inStream = new byte[255];
			int readcount=1;

			try
			{
				readcount = myStream.Read(inStream, 0, inStream.Length);
			}
			catch
			{
				strMessage="<Exception caught>";
				return false;
			}

			// Read returns 0 when the server has closed the connection.
			if (readcount < 1) 
			{ 
				strMessage="<Invalid response>";
				return false; 
			} 

			strMessage=Encoding.ASCII.GetString(inStream, 0, readcount);
			// SMTP replies start with a three-digit code. A first byte above '3', as in 4xx and
			// 5xx replies, counts as failure, while the reply text is still returned.
			if(inStream[0]>0x33)
				return false;

			// else all is fine...
			return true;
		}

		public bool OpenConnection()
		{
			// Port 0 is treated as unset.
			if(myServerName=="" || myServerPort==0)
				return false;

			lock(this)
			{
				// The check and the set share one lock, so only one caller can move myInSending
				// from false to true.
				if(myInSending)
					return false;

				myInSending=true;
			}

			myTCPClient = new TcpClient(); 
			try
			{
				myTCPClient.Connect(myServerName, myServerPort);
			}
			catch(SocketException)
			{
				// Only SocketException is caught here. The flag is reset so that a later attempt
				// can connect.
				myInSending=false;
				return false;		// drop out without sending the message
			}

			myStream = myTCPClient.GetStream();
			// The server speaks first: its greeting is read here, so that each later reply is read
			// after the command it answers.
			string greeting;
			ReadFromStream(out greeting);
			return true;
		}

		public void CloseConnection()
		{
			// There is nothing to close unless OpenConnection succeeded.
			if(!myInSending)
				return;

			// Dispose on the UI thread may run this while the sender thread does, so each field is
			// read once where it is closed.
			if(myStream!=null)
			{
				// QUIT is sent and its reply read before the stream closes.
				WriteToStream("QUIT"); 
				string response;
				ReadFromStream(out response);
				myStream?.Close();
				myStream=null;
			}
			
			if(myTCPClient!=null)
			{
				myTCPClient?.Close();
				myTCPClient=null;
			}

			myInSending=false;
		}

		public bool SendSingle(string subject, string body)
		{
			// SendSingle writes nothing and returns false unless a connection is open and both the
			// username and the recipient are non-empty.
			if(!myInSending)
				return false;

			if(myUsername=="")
				return false;

			if(myRecipientAddr=="")
				return false;

			// Each command is followed by a read of its reply. The header lines, blank line and
			// body after DATA get no reply until the lone "." ends the message.
			if(!WriteToStream("HELO myhost")) 
				return false;

			string response;
			if(!ReadFromStream(out response))
				return false;

			if(!WriteToStream("MAIL FROM: "+myUsername)) 
				return false;

			if(!ReadFromStream(out response))
				return false;

			if(!WriteToStream("RCPT TO: "+myRecipientAddr)) 
				return false;

			if(!ReadFromStream(out response))
				return false;

			if(!WriteToStream("DATA"))
				return false;

			if(!ReadFromStream(out response))
				return false;

			if(!WriteToStream("From: "+mySenderName)) 
				return false;

			if(!WriteToStream("Subject: "+subject))
				return false;

			if(!WriteToStream("To: "+myRecipientAddr))
				return false;


			// The empty line separates the From, Subject and To headers from the body.
			if(!WriteToStream(""))
				return false;


			if(!WriteToStream(body)) 
				return false;

			if(!WriteToStream("."))
				return false;

			if(!ReadFromStream(out response))
				return false;

			return true;
		}

	}

	// Temporary class used during connection validation
	internal class TestMailSender: IDisposable
	{
		// data members
		private string myServerName="";
		private ushort myServerPort=25;
		private string myUsername="";
		private string myRecipientAddr="";
		private string mySenderName=CompanyInfo.FullProductName;
		
		internal volatile bool myInSending=false;
		/// <summary>
		/// Set from another thread by cancel or Dispose. It makes every later read and write fail
		/// at once and stops FireStatus from reporting.
		/// </summary>
		private volatile bool myAbort=false;

		private TcpClient myTCPClient=null;
		private NetworkStream myStream=null;

		private MailMsg myMailMsg;
		private Thread myThread;
		private AlertsManager.TestEMailStatusCallback myCallback;

		// methods
		public void SendTestEMail(string host, ushort port, string user, string email, AlertsManager.TestEMailStatusCallback callback)
		{
			// Settings are stored unchecked here; SenderThread validates them.
			myServerName=host;
			myServerPort=port;
			myUsername  =user;
			myRecipientAddr=email;
			myCallback=callback;
			
			myMailMsg=new MailMsg(CompanyInfo.FullProductName+" Test Message", "This is a test message coming from "+CompanyInfo.FullProductName);

			// Each call starts its own thread for the one test message.
			myThread=new Thread(new ThreadStart(SenderThread));
			myThread.Start();
		}

		public void CancelTestEMail()
		{
			// Setting myAbort before closing makes the worker's remaining steps fail immediately
			// and silences its report.
			myAbort=true;
			CloseConnection();
		}

		public void Dispose()
		{
			myAbort=true;
			CloseConnection();
		}

		private void FireStatus(bool success, string message)
		{
			// The callback receives success and message through MessageQueuePoster.Post and is
			// never invoked directly from this thread. Nothing is posted after an abort.
			if(!myAbort && myCallback!=null)
				MessageQueuePoster.Post(myCallback, new object[] {success, message});
		}

		private void SenderThread()
		{
			// Checks run in the order username, recipient, host, port, and only the first failure
			// is reported.
			if(myUsername=="")
			{
				FireStatus(false, "Empty Username");
				return;
			}
			if(myRecipientAddr=="")
			{
				FireStatus(false, "Empty Recipient Address");
				return;
			}
			if(myServerName=="")
			{
				FireStatus(false, "Empty Host Name");
				return;
			}
			if(myServerPort==0)
			{
				FireStatus(false, "Invalid Port");
				return;
			}

			if(!OpenConnection())
			{
				FireStatus(false, "Failed to connect to "+myServerName);
				return;
			}

			string errorMessage;
			bool status=SendSingle(myMailMsg.Subject, myMailMsg.Body, out errorMessage);

			if(status)
				FireStatus(true, "OK");
			else
				FireStatus(false, errorMessage);

			// Once a connection is open, every outcome reaches this close.
			CloseConnection();
		}

		private bool WriteToStream(string strLine)
		{
			if(myAbort)
				return false;
			
			string line = strLine + "\r\n";
			byte[] smtpdata = Encoding.ASCII.GetBytes(line.ToCharArray()); 
			try
			{
				myStream.Write(smtpdata, 0, smtpdata.Length); 
			}
			catch
			{
				return false;
			}
			return true;
		}

		private bool ReadFromStream(out string strMessage)
		{
			if(myAbort)
			{
				// During an abort, SendSingle turns this into "Server Message: Aborted", but
				// FireStatus suppresses it.
				strMessage="Aborted";
				return false;
			}

			byte[] inStream = new byte[255];
			int readcount=1;

			try
			{
				readcount = myStream.Read(inStream, 0, inStream.Length);
			}
			catch
			{
				strMessage="<Exception caught>";
				return false;
			}

			if (readcount < 1) 
			{ 
				strMessage="<Invalid response>";
				return false; 
			} 

			strMessage=Encoding.ASCII.GetString(inStream, 0, readcount);
			if(inStream[0]>0x33)
				return false;

			// else all is fine...
			return true;
		}

		public bool OpenConnection()
		{
			if(myServerName=="" || myServerPort==0)
				return false;

			myInSending=true;

			myTCPClient = new TcpClient(); 
			try
			{
				myTCPClient.Connect(myServerName, myServerPort);
			}
			catch(SocketException)
			{
				myInSending=false;
				return false;		// drop out without sending the message
			}

			myStream = myTCPClient.GetStream();
			// The server speaks first: its greeting is read here, so that each later reply is read
			// after the command it answers.
			string greeting;
			ReadFromStream(out greeting);
			return true;
		}

		public void CloseConnection()
		{
			if(!myInSending)
				return;

			// A cancel or Dispose on the UI thread may run this while the worker thread does, so each
			// field is read once where it is closed.
			if(myStream!=null)
			{
				// After an abort, WriteToStream and ReadFromStream return false at once, so QUIT
				// is skipped and only the stream and socket are closed.
				WriteToStream("QUIT"); 
				string response;
				ReadFromStream(out response);
				myStream?.Close();
				myStream=null;
			}
			
			if(myTCPClient!=null)
			{
				myTCPClient?.Close();
				myTCPClient=null;
			}

			myInSending=false;
		}

		/// <summary>
		/// Each failure sets message: a failed write gives a fixed text, and a failed read gives
		/// "Server Message: " plus the reply or the read error text. Example: a "550 ..." answer to
		/// RCPT yields "Server Message: 550 ...".
		/// </summary>
		public bool SendSingle(string subject, string body, out string message)
		{
			if(!WriteToStream("HELO myhost")) 
			{
				message="Unable to write to outgoing stream";
				return false;
			}

			string response;
			if(!ReadFromStream(out response))
			{
				message="Server Message: "+response;
				return false;
			}

			if(!WriteToStream("MAIL FROM: "+myUsername)) 
			{
				message="Unable to write to outgoing stream";
				return false;
			}

			if(!ReadFromStream(out response))
			{
				message="Server Message: "+response;
				return false;
			}

			if(!WriteToStream("RCPT TO: "+myRecipientAddr)) 
			{
				message="Unable to write to outgoing stream";
				return false;
			}

			if(!ReadFromStream(out response))
			{
				message="Server Message: "+response;
				return false;
			}

			if(!WriteToStream("DATA"))
			{
				message="Unable to write to outgoing stream";
				return false;
			}

			if(!ReadFromStream(out response))
			{
				message="Server Message: "+response;
				return false;
			}

			if(!WriteToStream("From: "+mySenderName)) 
			{
				message="Unable to write to outgoing stream";
				return false;
			}

			if(!WriteToStream("Subject: "+subject))
			{
				message="Unable to write to outgoing stream";
				return false;
			}

			if(!WriteToStream("To: "+myRecipientAddr))
			{
				message="Unable to write to outgoing stream";
				return false;
			}


			if(!WriteToStream(""))
			{
				message="Unable to write to outgoing stream";
				return false;
			}


			if(!WriteToStream(body)) 
			{
				message="Unable to write to outgoing stream";
				return false;
			}

			if(!WriteToStream("."))
			{
				message="Unable to write to outgoing stream";
				return false;
			}

			if(!ReadFromStream(out response))
			{
				message="Server Message: "+response;
				return false;
			}

			message="Success";
			return true;
		}	

	} // internal class TestMailSender

	/// <summary>
	/// Stored boxed in MailCollection, so the indexer returns a copy.
	/// </summary>
	internal struct MailMsg
	{
		public string Subject;
		public string Body;

		public MailMsg(string subject, string body)
		{
			Subject=subject;
			Body=body;
		}
	};

	/// <summary>
	/// Typed wrapper over CollectionBase for MailMsg values. Remove, IndexOf and Contains match by
	/// value, through struct equality over Subject and Body.
	/// </summary>
	internal class MailCollection : System.Collections.CollectionBase
	{
		public void Add( MailMsg item ) {List.Add(item);}
		public void Remove( MailMsg item ) {List.Remove(item);}
		public void Clear() {base.Clear();}
		public int IndexOf(MailMsg item) {return List.IndexOf(item);}
		public bool Contains(MailMsg item) {return List.Contains(item);}
	
		public MailMsg this[int index]
		{
			get {return (MailMsg)List[index];}
		}
	}
}
