/*
 * Sends a HEAD request for a URL, then records either the parsed Last-Modified time or an error
 * message and notifies listeners. StartChecking creates the request and begins the response.
 * CheckerCallback finishes it, closes the response, clears the stored async result under the lock
 * and posts the event. IsChecking is true only while that result is stored. A failure while
 * starting raises the event at once on the caller's thread and returns false.
 */
using System;
using System.Net;
using System.Globalization;

namespace DalleZo.Utility
{
	/// <summary>
	/// Reads the Last-Modified header of a URL with an asynchronous HEAD request.
	/// </summary>
	public class LastModifiedTimeChecker
	{
		public LastModifiedTimeChecker(string url)
		{
			myUrl = url;
		}

		public event LMTCheckerEventHandler LMTCheckerEvent;

		public bool StartChecking()
		{
			// Reset so an error from an earlier check does not carry over into this one.
			myErrorMessage = null;

			try
			{
				myRequest = WebRequest.Create(myUrl);
				myRequest.Method = "HEAD";
				// Holding the lock across the begin call and the store makes the callback's
				// clearing wait until after the store, so IsChecking cannot stay true once the
				// check has finished.
				lock (myAsrLock)
				{
					IAsyncResult asr = myRequest.BeginGetResponse(new AsyncCallback(CheckerCallback), this);
					if (!asr.CompletedSynchronously)
					{
						myAsr = asr;
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				myErrorMessage = ex.Message;
				OnCheckerEvent();

				return false;
			}
		}

		public void CancelChecking()
		{
			// The callback sets the request to null, so cancelling after completion does nothing.
			// Aborting a pending request makes EndGetResponse throw, and that exception's message
			// is recorded as the error.
			if (myRequest != null)
			{
				myRequest.Abort();
			}
		}

		public bool IsChecking
		{
			get { return myAsr != null; }
		}

		public DateTime LastModifiedTime
		{
			get { return myLastModifiedTime; }
		}

		public string ErrorMessage
		{
			get { return myErrorMessage; }
		}

		public void Dispose()
		{
			CancelChecking();
		}

		private void OnCheckerEvent()
		{
			if (LMTCheckerEvent != null)
			{
				LMTCheckerEvent(this);
			}
		}

		private void CheckerCallback(IAsyncResult asr)
		{
			try
			{
				myResponse = myRequest.EndGetResponse(asr);

				// A missing header or any error leaves DateTime.MinValue, so callers test
				// ErrorMessage to tell them apart.
				if (myResponse.Headers["Last-modified"] != null)
				{
					myLastModifiedTime = DateTime.Parse(myResponse.Headers["Last-modified"],
						CultureInfo.InvariantCulture, DateTimeStyles.None);
				}
				else
				{
					myLastModifiedTime = DateTime.MinValue;
				}

				myErrorMessage = null;
			}

// ReSharper disable EmptyGeneralCatchClause
			catch (Exception ex)
// ReSharper restore EmptyGeneralCatchClause
			{
				myLastModifiedTime = DateTime.MinValue;
				myErrorMessage = ex.Message;
			}

			myRequest = null;

			if (myResponse != null)
			{
				myResponse.Close();
				myResponse = null;
			}

			lock (myAsrLock)
			{
				myAsr = null;
			}

			// Handlers run through MessageQueuePoster, not on the callback thread.
			MessageQueuePoster.Post(new VoidFunction(OnCheckerEvent));
		}

		private string myUrl;
		private IAsyncResult myAsr;
		private readonly object myAsrLock = new object();
		private WebRequest myRequest;
		private WebResponse myResponse;
		private string myErrorMessage;
		private DateTime myLastModifiedTime = DateTime.MinValue;
	}
}
