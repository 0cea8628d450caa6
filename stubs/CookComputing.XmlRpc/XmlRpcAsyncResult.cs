// Stand-in for the XML-RPC client library's XmlRpcAsyncResult: the pending call of a BeginInvoke,
// which Abort cancels.
using System;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace CookComputing.XmlRpc
{
	/// <summary>
	/// One asynchronous call. The call runs on a pool thread; Abort cancels its HTTP request, so
	/// EndInvoke then throws a WebException with status RequestCanceled.
	/// </summary>
	public class XmlRpcAsyncResult: IAsyncResult
	{
		private readonly HttpWebRequest myRequest;
		private readonly byte[] myBody;
		private readonly Type myReturnType;
		private readonly AsyncCallback myCallback;
		private readonly object myAsyncState;
		private readonly ManualResetEvent myDone = new ManualResetEvent(false);
		private volatile bool myIsCompleted;
		private volatile bool myAborted;
		private object myResult;
		private ExceptionDispatchInfo myError;

		internal XmlRpcAsyncResult(HttpWebRequest request, byte[] body, Type returnType, AsyncCallback callback, object asyncState)
		{
			myRequest = request;
			myBody = body;
			myReturnType = returnType;
			myCallback = callback;
			myAsyncState = asyncState;
		}

		internal void Start()
		{
			ThreadPool.QueueUserWorkItem(delegate { Run(); });
		}

		private void Run()
		{
			try
			{
				myResult = XmlRpcClientProtocol.Send(myRequest, myBody, myReturnType);
			}
			catch (Exception ex)
			{
				// Some runtimes report an aborted request with another status; callers tell a
				// cancel from a network failure by RequestCanceled.
				if (myAborted && ex is WebException && ((WebException)ex).Status != WebExceptionStatus.RequestCanceled)
					ex = new WebException("The request was aborted", ex, WebExceptionStatus.RequestCanceled, null);
				myError = ExceptionDispatchInfo.Capture(ex);
			}
			myIsCompleted = true;
			myDone.Set();
			if (myCallback != null)
				myCallback(this);
		}

		/// <summary>
		/// Cancels the HTTP request. The callback still runs, and EndInvoke throws a WebException
		/// whose Status is RequestCanceled.
		/// </summary>
		public void Abort()
		{
			myAborted = true;
			myRequest.Abort();
		}

		internal object End()
		{
			myDone.WaitOne();
			if (myError != null)
				myError.Throw();
			return myResult;
		}

		public object AsyncState
		{
			get { return myAsyncState; }
		}

		public WaitHandle AsyncWaitHandle
		{
			get { return myDone; }
		}

		public bool CompletedSynchronously
		{
			get { return false; }
		}

		public bool IsCompleted
		{
			get { return myIsCompleted; }
		}
	}
}
