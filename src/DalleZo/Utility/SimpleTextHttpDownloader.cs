/*
 * Runs one asynchronous GET and keeps the body as ASCII text, the Last-Modified time and any error
 * message. StartDownloading calls BeginGetResponse, and DownloaderCallback, on a pool thread,
 * reads the body, clears myAsr under a lock and posts the event through MessageQueuePoster.
 * DownloadText wraps this into a blocking call with a timeout by polling IsDownloading.
 */
using System;
using System.Collections;
using System.Text;
using System.Net;
using System.IO;
using System.Globalization;
using System.Threading;

namespace DalleZo.Utility
{
	public class SimpleTextHttpDownloader : IDisposable
	{
		public SimpleTextHttpDownloader(string url)
		{
			myUrl = url;
		}

		public event STHttpDownloaderEventHandler HttpDownloaderEvent;

		/// <summary>
		/// Clears the previous result first. The lock makes the callback's clearing of myAsr happen
		/// after this assignment, so IsDownloading cannot stay true after completion. A synchronous
		/// completion never sets myAsr.
		/// </summary>
		public bool StartDownloading()
		{
			myDownloadedText = null;
			myErrorMessage = null;

			try
			{
				myRequest = WebRequest.Create(myUrl);
				lock (myAsrLock)
				{
					IAsyncResult asr = myRequest.BeginGetResponse(new AsyncCallback(DownloaderCallback), this);
					if (!asr.CompletedSynchronously)
					{
						myAsr = asr;
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				// On this failure path the event is raised directly on the caller's thread, not
				// posted.
				myAsr = null;

				myErrorMessage = ex.Message;
				OnDownloaderEvent();

				return false;
			}
		}

		public void CancelDownloading()
		{
			if (myRequest != null)
			{
				myRequest.Abort();
			}

			myAsr = null;

			myErrorMessage = "Download Cancelled";
		}

		/// <summary>
		/// An empty body gives an empty string, which still counts as completed.
		/// </summary>
		public bool IsCompleted
		{
			get { return myDownloadedText != null; }
		}

		public bool IsDownloading
		{
			get { return myAsr != null; }
		}

		public bool IsError
		{
			get { return myErrorMessage != null; }
		}

		public string DownloadedText
		{
			get { return myDownloadedText; }
		}

		public string ErrorMessage
		{
			get { return myErrorMessage; }
		}

		public void Dispose()
		{
			CancelDownloading();
		}

		public DateTime LastModifiedTime
		{
			get { return myLastModifiedTime; }
		}

		private void OnDownloaderEvent()
		{
			if (HttpDownloaderEvent != null)
			{
				HttpDownloaderEvent(this);
			}
		}

		/// <summary>
		/// A malformed Last-Modified header makes DateTime.Parse throw, which turns the whole
		/// download into an error. ASCII decoding turns bytes above 127 into '?'.
		/// </summary>
		private void DownloaderCallback(IAsyncResult asr)
		{
			try
			{
				myResponse = myRequest.EndGetResponse(asr);

				if (myResponse.Headers["Last-modified"] != null)
				{
					string lmHeader = myResponse.Headers["Last-modified"];
					myLastModifiedTime = DateTime.Parse(myResponse.Headers["Last-modified"],
						CultureInfo.InvariantCulture, DateTimeStyles.None);
				}

				Stream s = myResponse.GetResponseStream();

				byte[] byteArr = ByteArrayFromStream(s);
				myDownloadedText = Encoding.ASCII.GetString(byteArr);

				myErrorMessage = null;
			}

// ReSharper disable EmptyGeneralCatchClause
			catch (Exception ex)
// ReSharper restore EmptyGeneralCatchClause
			{
				myDownloadedText = null;
				myErrorMessage = ex.Message;
			}

			myRequest = null;

			if (myResponse != null)
			{
				myResponse.Close();
				myResponse = null;
			}

			// myAsr is cleared before the event is posted, so handlers see IsDownloading as false.
			lock (myAsrLock)
			{
				myAsr = null;
			}

			MessageQueuePoster.Post(new VoidFunction(OnDownloaderEvent));
		}

		private byte[] ByteArrayFromStream(Stream s)
		{
			byte [] buf = new byte [16384];
			ArrayList ar = new ArrayList();

			int nRead;
			while ((nRead = s.Read(buf, 0, buf.Length)) > 0)
			{
				for (int i = 0; i < nRead; i++)
				{
					ar.Add(buf[i]);
				}
			}

			byte [] byteArr = (byte[]) ar.ToArray(typeof(byte));

			return byteArr;
		}

		/// <summary>
		/// Polls every millisecond, and a timeOutMs of zero or less waits without limit. On timeout
		/// the using block disposes the downloader, which cancels the request. If StartDownloading
		/// fails, myAsr is null, so the loop exits at once and the error message is returned.
		/// </summary>
		public static string DownloadText(string url, int timeOutMs, out string statusText)
		{
			Param.NotEmpty(url);

			using (SimpleTextHttpDownloader downloader = new SimpleTextHttpDownloader(url))
			{
				downloader.StartDownloading();

				StopWatch timer = new StopWatch();
				while (true)
				{
					if (!downloader.IsDownloading)
					{
						break;
					}

					if (timeOutMs > 0 && timer.ElapsedMs > timeOutMs)
					{
						statusText = "Http Request Timed Out";
						return null;
					}

					Thread.Sleep(1);
				}

				if (downloader.ErrorMessage != null)
				{
					statusText = downloader.ErrorMessage;
					return null;
				}
				else
				{
					statusText = "OK";
					return downloader.DownloadedText;
				}
			}
		}

		private string myUrl;
		private IAsyncResult myAsr;
		private readonly object myAsrLock = new object();
		private WebRequest myRequest;
		private WebResponse myResponse;
		private string myDownloadedText;
		private string myErrorMessage;
		private DateTime myLastModifiedTime = DateTime.MinValue;
	}
}
