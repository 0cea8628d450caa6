/*
 * Fetches CCS data over HTTPS in batches and feeds the XML replies into datasets, which update
 * their records. Initialize builds the datasets and the extension map through CCSDataSetCreator
 * and starts a five-second timer. Each tick collects records due for update into pending batches,
 * and only one batch is in flight at a time, held in myExecutingRequests. The query runs on a
 * worker thread, whose outcome is posted through MessageQueuePoster to ProcessResponse, to a
 * delayed retry, or to marking the batch as failed, and each of those paths starts the next batch.
 * Deinitialize aborts the request, stops both timers and drops queued work.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;

using DalleZo.Avalanche;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.CCS
{
	/// <summary>
	/// Handler object for CCS data.  The manager is implemented as a singleton, accessed through the
	/// Instance Property.
	/// 
	/// To use the CCS system...
	///     Instance property
	///     Initialize()
	///     add symbols to the datafeedmanager
	///     
	///     on close/shutdown/quit/view deinstalled
	///     Deinitialize()
	/// </summary>
	public class CCSManager
	{
		/// <summary>
		/// Sole instance, created on first read of Instance, since the constructor is private.
		/// </summary>
		private static CCSManager ourCCSManager;

		/// <summary>
		/// Initialize passes this by ref to CCSDataSetCreator.CreateAllDataSets, which may replace
		/// it before any query is built from it.
		/// </summary>
		private string myUrl = "https://feed.example";
		/// <summary>
		/// Overwritten by Initialize with the EnablementsHandler credentials, which every query URL
		/// then carries.
		/// </summary>
		private string myUsername = "YOUR_USERNAME";
		private string myPassword = "YOUR_PASSWORD";
		/// <summary>
		/// Fields contributed by all datasets; empty until Initialize and again after Deinitialize.
		/// </summary>
		private RecordField[] myAddedFields = new RecordField[0];
		private Hashtable myFName2FieldMap = new Hashtable();
		/// <summary>
		/// Maps a symbol extension, the text after the last '-', to the dataset serving it; lookups
		/// use the upper-cased extension, so only upper-case keys can match.
		/// </summary>
		private Dictionary<string,CCSDataset> myExt2DatasetMap = new Dictionary<string,CCSDataset>();
		/// <summary>
		/// Datasets keyed by name; ProcessResponse matches the element names of a reply against
		/// these keys.
		/// </summary>
		private Dictionary<string,CCSDataset> myDatasets = new Dictionary<string,CCSDataset>();

		/// <summary>
		/// When set, timer ticks do nothing, but a batch already in flight still completes and the
		/// next queued batch still starts from ProcessResponse.
		/// </summary>
		private bool mySuspendUpdates;
		/// <summary>
		/// FIFO queue of CCSRecord[] batches waiting to be sent.
		/// </summary>
		private ArrayList myPendingRequests = new ArrayList();
		/// <summary>
		/// Batch currently being fetched; null means idle, and ExecuteNextRound starts a new batch
		/// only while it is null.
		/// </summary>
		private CCSRecord[] myExecutingRequests;

		private System.Windows.Forms.Timer myTimer;

		private System.Net.HttpWebRequest myWebRequest;
		/// <summary>
		/// One-shot 10-second delay before a failed request is sent again.
		/// </summary>
		private CommonTimer myRetryTimer;
		private Thread myWebThread;

		private CCSManager()
		{
		}

		/// <summary>
		/// Must run before records are requested: until CreateAllDataSets fills the maps,
		/// GetRecordFor and GetFieldsFor return null for every symbol.
		/// </summary>
		public void Initialize()
		{
			myUsername = EnablementsHandler.Instance.Username;
			myPassword = EnablementsHandler.Instance.Password;

			List<RecordField> vNewFields = new List<RecordField>();
			CCSDataSetCreator.CreateAllDataSets(ref myUrl, vNewFields, myExt2DatasetMap, myDatasets);

			// The callback accepts a server certificate only when SslPolicyErrors is None.
			ServicePointManager.ServerCertificateValidationCallback =
				(sender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
			ServicePointManager.Expect100Continue = true;
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

			myAddedFields = vNewFields.ToArray();

			myTimer = new System.Windows.Forms.Timer();
			// Every 5000 ms OnUpdateTimerTick queues due records and starts a batch if none is
			// running.
			myTimer.Interval = 5000;
			myTimer.Tick += new EventHandler(OnUpdateTimerTick);
			myTimer.Start();
		}

		public void Deinitialize()
		{
			// Aborting makes a blocking GetResponse on the worker thread throw, so it posts a
			// retry; because myWebRequest is null by then, OnWebRetry returns without sending.
			if (myWebRequest != null)
			{
				myWebRequest.Abort();
				myWebRequest = null;
			}

			Thread.Sleep(100);

			if (myRetryTimer != null)
			{
				myRetryTimer.Stop();
				myRetryTimer.Dispose();
				myRetryTimer = null;
			}

			if (myTimer != null)
			{
				myTimer.Stop();
				myTimer.Dispose();
				myTimer = null;
			}

			// With the slot and the queue emptied, a later Initialize starts from fresh batches.
			myAddedFields = new RecordField[0];
			myDatasets.Clear();
			myExecutingRequests = null;
			myPendingRequests.Clear();
		}
		/// <summary>
		/// Pauses only the periodic collection of due records; see mySuspendUpdates.
		/// </summary>
		public void SuspendUpdates()
		{
			mySuspendUpdates = true;
		}

		public void ResumeUpdates()
		{
			mySuspendUpdates = false;
		}
		#region Properties
		public static CCSManager Instance
		{
			get
			{
				if (ourCCSManager == null)
				{
					ourCCSManager = new CCSManager();
				}
				return ourCCSManager;
			}
		}

		public RecordField[] Fields
		{
			get
			{
				return myAddedFields;
			}
		}

		/// <summary>
		/// Base url of the CCS data source.
		/// </summary>
		public string Url
		{
			get
			{
				return myUrl;
			}
			set
			{
				myUrl = value;
			}
		}

		/// <summary>
		/// User name on the CCS data source.
		/// </summary>
		public string Username
		{
			get
			{
				return myUsername;
			}
			set
			{
				myUsername = value;
			}
		}

		/// <summary>
		/// User password on the CCS data source.
		/// </summary>
		public string Password
		{
			get
			{
				return myPassword;
			}
			set
			{
				myPassword = value;
			}
		}
		#endregion

		/// <summary>
		/// Returns true if the CCSManager has enabled the specified exchange.
		/// </summary>
		/// <param name="exchange"></param>
		/// <returns></returns>
		public bool IsHandlingExchange(string exchange)
		{
			// Exact, case-sensitive key match; GetRecordFor and GetFieldsFor upper-case the
			// extension before calling.
			return myExt2DatasetMap.ContainsKey(exchange);
		}

		/// <summary>
		/// Called by enhanced symbol object to get the record object for this symbol.
		/// </summary>
		/// <param name="symbol"></param>
		/// <returns></returns>
		public Record GetRecordFor(string symbol)
		{
			// " abc-xyz " becomes "ABC-XYZ", the extension is "XYZ", and the whole upper-cased
			// symbol, suffix included, is passed on to the dataset.
			symbol = symbol.ToUpper(CultureInfo.InvariantCulture).Trim();
			int i = symbol.LastIndexOf("-");
			// No dash, or a dash as the last character, leaves no extension, so null is returned.
			if (i < 0 || i == symbol.Length - 1)
			{
				return null;
			}
			string vExt = symbol.Substring(i + 1);
			if (IsHandlingExchange(vExt) == false)
			{
				return null;
			}
			return myExt2DatasetMap[vExt].GetRecordFor(symbol, vExt);
		}

		/// <summary>
		/// Called by enhanced symbol object to get the record fields for this symbol.
		/// </summary>
		/// <param name="symbol"></param>
		/// <returns></returns>
		public RecordFieldSet GetFieldsFor(string symbol)
		{
			// Same parsing as GetRecordFor; a new RecordFieldSet is built from the dataset's
			// AllFields on each call.
			symbol = symbol.ToUpper(CultureInfo.InvariantCulture).Trim();
			int i = symbol.LastIndexOf("-");
			if (i < 0 || i == symbol.Length - 1)
			{
				return null;
			}
			string vExt = symbol.Substring(i + 1);
			if (IsHandlingExchange(vExt) == false)
			{
				return null;
			}
			return new RecordFieldSet(myExt2DatasetMap[vExt].AllFields);
		}

		void OnUpdateTimerTick(object sender, EventArgs e)
		{
			if (mySuspendUpdates)
			{
				return;
			}
			UpdateRound();
		}

		private void UpdateRound()
		{
			if (mySuspendUpdates)
			{
				return;
			}

			// Asks each dataset for due records 50 at a time until FindRecordsToUpdate reports
			// none; empty batches are dropped, so every queued batch has at least one record,
			// which PostFSMLQuery relies on.
			foreach(CCSDataset vDataset in myDatasets.Values)
			{
				while(vDataset.FindRecordsToUpdate() > 0)
				{
					CCSRecord[] vUpdates = vDataset.GetRecordsToUpdate(50);
					if (vUpdates.Length > 0)
					{
						myPendingRequests.Add(vUpdates);
					}
				}
			}
			// Starts sending only when idle; otherwise queued batches wait for the current reply
			// or failure to call ExecuteNextRound.
			if (myExecutingRequests == null)
			{
				ExecuteNextRound();
			}
		}

		/// <summary>
		/// Dequeues the oldest batch and sends it; the slot stays taken through retries until
		/// ProcessResponse or SetErrorOnExecutingRecordsAndContinue clears it.
		/// </summary>
		void ExecuteNextRound()
		{
			if (myExecutingRequests != null)
			{
				return;
			}
			if (myPendingRequests.Count == 0)
			{
				return;
			}
			myExecutingRequests = (CCSRecord[])myPendingRequests[0];
			myPendingRequests.RemoveAt(0);

			PostFSMLQuery();
		}

		private void PostFSMLQuery()
		{
			string vDelta = null;
			// Whether the whole batch is a delta query is decided by the first record alone.
			bool vIsUpdate = (myExecutingRequests[0].LastupdateTime != null);
			// if this is a delta update, find the earliest update time
			if (vIsUpdate)
			{
				vDelta = myExecutingRequests[0].LastupdateTime;
				// Times in yyyy-MM-dd HH:mm:ss form sort in time order as strings, so the lowest
				// string is the earliest time and the delta covers every record in the batch.
				for (int i = 1; i < myExecutingRequests.Length; i++)
				{
					if (String.Compare(vDelta, myExecutingRequests[i].LastupdateTime) > 0)
					{
						vDelta = myExecutingRequests[i].LastupdateTime;
					}
				}
			}

			StringBuilder builder = new StringBuilder();
			if (vIsUpdate)
			{
				// The query carries the first record's dataset name, the credentials, the delta
				// with spaces turned into '+', and a comma-separated key list: records A and B
				// give "&key=A,B".
				builder.Append(myUrl + "/content?dataset=" + myExecutingRequests[0].Parent.Name + "&username=" + myUsername + "&pwd=" + myPassword + "&delta=" + vDelta.Replace(" ", "+") + "&key=");
			}
			else
			{
				builder.Append(myUrl + "/content?dataset=" + myExecutingRequests[0].Parent.Name + "&username=" + myUsername + "&pwd=" + myPassword + "&key=");
			}
                // Every symbol but the last gets a trailing comma; the last is appended without
                // one.
                for (int i = 0; i < myExecutingRequests.Length - 1; i++)
                {
                        builder.Append(Uri.EscapeUriString(myExecutingRequests[i].SymbolName) + ",");
                }
				builder.Append(Uri.EscapeUriString(myExecutingRequests[myExecutingRequests.Length - 1].SymbolName));


			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
			myWebRequest = (HttpWebRequest)WebRequest.Create(builder.ToString());
			// GZip and deflate replies are decompressed by the request itself.
			myWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

			ProcessWebRequest();
		}

		/// <summary>
		/// Each send, retries included, gets a new thread, so the blocking GetResponse never runs
		/// on the caller's thread.
		/// </summary>
		private void ProcessWebRequest()
		{
			if (myWebRequest == null)
			{
				return;
			}
			myWebThread = new Thread(new ThreadStart(WebRequestThread));
			myWebThread.Start();
		}

		/// <summary>
		/// Runs on the worker thread and touches no records; every outcome is handed to
		/// MessageQueuePoster.Post instead of calling the handler directly from here.
		/// </summary>
		private void WebRequestThread()
		{
			Stream vStream = null;
			string vResponse = null;
			try
			{
				HttpWebResponse vWebResponse = (HttpWebResponse)myWebRequest.GetResponse();
				vStream = vWebResponse.GetResponseStream();

				Encoding vEncode = System.Text.Encoding.GetEncoding("utf-8"); 
				StreamReader vReader = new StreamReader(vStream, vEncode);
				// The first line of the reply is discarded; only the remainder is parsed as XML.
				vReader.ReadLine();
				vResponse = vReader.ReadToEnd();
				vStream.Close();
				vStream = null;
			}
			catch (Exception vE)
			{
				if (vStream != null)
				{
					vStream.Close();
				}
				if (vE is WebException)
				{
					WebExceptionStatus vStatus = ((WebException)vE).Status;
					Trace.WriteLine("CCSManager: WebException, status = " + vStatus.ToString());
					// HTTP error statuses and protocol violations are final: the batch is marked
					// failed and the queue moves on. Any other failure, such as a timeout or a
					// refused connection, keeps the batch and retries after 10 seconds.
					if (vStatus == WebExceptionStatus.ProtocolError || vStatus == WebExceptionStatus.ServerProtocolViolation)
					{
						MessageQueuePoster.Post(new VoidFunctionString(SetErrorOnExecutingRecordsAndContinue),
												"Protocol error");
						return;
					}
				}
				MessageQueuePoster.Post(new VoidFunction(OnWebDelayedRetry));
				return;
			}
			// Cleared only on success; after a failure myWebRequest is kept so OnWebRetry can
			// reuse its RequestUri.
			myWebRequest = null;
			MessageQueuePoster.Post(new VoidFunctionString(ProcessResponse), vResponse);
		}

		/// <summary>
		/// A fresh HttpWebRequest is built from the old RequestUri, since a request object yields
		/// only one response; a null myWebRequest, as Deinitialize leaves it, cancels the retry.
		/// </summary>
		private void OnWebRetry(object sender, EventArgs e)
		{
			if (myWebRequest == null)
			{
				return;
			}
			myWebRequest = (HttpWebRequest)WebRequest.Create(myWebRequest.RequestUri);
			myWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			ProcessWebRequest();
		}

		private void OnWebDelayedRetry()
		{
			// Fires once after 10000 ms.
			myRetryTimer = new CommonTimer(10000, new EventHandler(OnWebRetry));
			myRetryTimer.Circular = false;
			myRetryTimer.Start();
		}

		/// <summary>
		/// Stamps each record with a time eight hours behind current UTC in yyyy-MM-dd HH:mm:ss
		/// form, so its next query is a delta one, clears IsUpdating and sets Error status; then
		/// frees the slot and starts the next batch.
		/// </summary>
		private void SetErrorOnExecutingRecordsAndContinue(string desc)
		{
			foreach (CCSRecord vRecord in myExecutingRequests)
			{
				vRecord.LastupdateTime = (DateTime.UtcNow - TimeSpan.FromHours(8)).ToString("yyyy-MM-dd HH:mm:ss");
				vRecord.IsUpdating = false;
				vRecord.SetStatus(StatusCode.Error, new SimpleStatusDescription(desc));
			}
			myExecutingRequests = null;
			ExecuteNextRound();
		}

		/// <summary>
		/// Expects a root element named content in any letter case, whose retrieved attribute
		/// becomes the update time; children named after known datasets go to that dataset's
		/// ProcessUpdate, and other children are ignored.
		/// </summary>
		private void ProcessResponse(string xml)
		{

			XmlDocument vResponseDoc = new XmlDocument();

			try
			{
				vResponseDoc.LoadXml(xml);
			}
			catch (Exception)
			{
				// Unparsable text fails the whole batch instead of retrying.
				SetErrorOnExecutingRecordsAndContinue("Error loading XML");
				return;
			}


			XmlNode vContentNode = vResponseDoc.FirstChild;
			if (vContentNode.Name.ToLower() != "content")
			{
				SetErrorOnExecutingRecordsAndContinue("content node named " + vContentNode.Name);
				return;
			}

			string vRetrieved = null;
			XmlNode vRetrievedNode = vContentNode.Attributes.GetNamedItem("retrieved");
			if (vRetrievedNode != null)
			{
				vRetrieved = vRetrievedNode.Value;
			}
			else
			{
				// Without the attribute, the same UTC-minus-eight-hours stamp as in
				// SetErrorOnExecutingRecordsAndContinue is used.
				vRetrieved = (DateTime.UtcNow - TimeSpan.FromHours(8)).ToString("yyyy-MM-dd HH:mm:ss");
			}
			foreach (XmlNode vDataNode in vContentNode.ChildNodes)
			{
				if (myDatasets.ContainsKey(vDataNode.Name))
				{
					myDatasets[vDataNode.Name].ProcessUpdate(vDataNode, vRetrieved);
				}
			}
			// Success also frees the slot and chains to the next queued batch, so batches follow
			// one another without waiting for the timer.
			myExecutingRequests = null;
			ExecuteNextRound();
		}
	}

}
