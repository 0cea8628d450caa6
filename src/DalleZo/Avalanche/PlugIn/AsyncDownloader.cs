/*
 * Downloads a WebRequest's response body into memory and hands it to DownloadCompleted. The
 * constructor starts the request at once. The response callback then starts a chain of 1024-byte
 * reads: each completed read writes its chunk and begins the next, until a read returns zero
 * bytes. Failures raise the event with null instead of a stream.
 */
using System;
using System.IO;
using System.Net;

namespace DalleZo.Avalanche.PlugIn
{
	public class AsyncDownloader
	{
		public event AsyncDownloadCompletedHandler DownloadCompleted;

		public AsyncDownloader(WebRequest request)
		{
			myRequest = request;

			myRequest.BeginGetResponse(new AsyncCallback(OnBeginGetResponse), null);
		}

		private void OnBeginGetResponse(IAsyncResult ar)
		{
			try
			{
				myResponseStream = myRequest.EndGetResponse(ar).GetResponseStream();

				myResponseStream.BeginRead(myBuffer, 0, ourBufferSize, new AsyncCallback(OnRead), null);
			}
			catch (WebException ex)
			{
				if (ex.Response != null)
					ex.Response.Close();

				if (DownloadCompleted != null)
					DownloadCompleted(null);
			}
		}

		private void FailRead()
		{
			myResponseStream.Close();
			myIntermediateStream.Close();

			if (DownloadCompleted != null)
				DownloadCompleted(null);
		}

		private void OnRead(IAsyncResult ar)
		{
			int nBytes;
			try
			{
				nBytes = myResponseStream.EndRead(ar);

				if (nBytes > 0)
				{
					myIntermediateStream.Write(myBuffer, 0, nBytes);
					myResponseStream.BeginRead(myBuffer, 0, ourBufferSize, new AsyncCallback(OnRead), null);
				}
			}
			catch (IOException)
			{
				FailRead();
				return;
			}
			catch (WebException)
			{
				FailRead();
				return;
			}

			if (nBytes <= 0)
			{
				// The memory stream is rewound and passed to the handlers, then closed once they
				// return. A handler must therefore read or copy the data during the call.
				myResponseStream.Close();
				myIntermediateStream.Seek(0, SeekOrigin.Begin);
				
				if (DownloadCompleted != null)
				{
					DownloadCompleted(myIntermediateStream);

					// no need to call handlers if we already closed.
					DownloadCompleted = null;
				}

				myIntermediateStream.Close();
			}
		}

		static int ourBufferSize = 1024;

		private byte[] myBuffer = new byte[ourBufferSize];
		private MemoryStream myIntermediateStream = new MemoryStream();

		private WebRequest myRequest;
		private Stream myResponseStream;
	}
}
