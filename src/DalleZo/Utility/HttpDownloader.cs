/*
 * Downloads the body of a URL on a limited thread pool and keeps the latest bytes, an error flag
 * and a change count. It can also go through a route map of alternate targets and proxies. Refresh
 * queues a job, and the worker first sends a HEAD check when content already exists. It then makes
 * up to three download attempts and commits the result under a critical section. After that it
 * raises StatusChanged, and ContentChanged if the bytes differ. myNotBusyEvent is reset while a
 * job is pending, and Dispose sets the disposing flag, aborts the request and waits on that event.
 */
using System;
using System.Collections;
using System.Net;
using System.IO;
using System.Threading;
using System.Drawing;

namespace DalleZo.Utility
{
	public class HttpDownloader : IDisposable
	{
		/// <summary>
		/// Filled only while a body of known length is being read, and read from other threads
		/// through GetProgressInfo.
		/// </summary>
		private DownloadProgressInfo myProgressInfo = new DownloadProgressInfo();

		public HttpDownloader(string url, RouteMap routeMap)
		{
			myUrl = url;

			Uri uri = new Uri(myUrl);
			myRoutes = new RoutesTraverser(uri.Scheme + @"://", uri.PathAndQuery, routeMap, uri.Authority);
		}

		/// <summary>
		/// In-flight reads see the disposing flag and throw, so the worker finishes quickly and
		/// sets myNotBusyEvent. Handlers of the two events run before the worker sets that event,
		/// so calling Dispose from inside a handler blocks.
		/// </summary>
		public virtual void Dispose()
		{
			myIsDisposing = true;

			try
			{
				if (myRequest != null)
				{
					myRequest.Abort();
				}

				if (myResponse != null)
				{
					myResponse.Close();
				}
			}

// ReSharper disable EmptyGeneralCatchClause
			catch
			{
			}
// ReSharper restore EmptyGeneralCatchClause

			myNotBusyEvent.WaitOne();

			// The content is cleared under the lock so callers holding Lock never see it disappear
			// mid-read.
			myCriticalSection.Lock();
			myDownloadedContent = null;
			myCriticalSection.Unlock();
		}

		public void Refresh()
		{
			QueueRequest();
		}

		public string Url
		{
			get { return myUrl; }
		}

		public byte[] DownloadedContent
		{
			get { return myDownloadedContent; }
		}

		public string DownloadedContentAsString
		{
			get
			{
				if (!HasDownloadedContent)
				{
					return null;	
				}

				// StreamReader uses UTF-8 by default and switches only if it finds a byte order
				// mark.
				MemoryStream ms = new MemoryStream(myDownloadedContent);

				StreamReader streamReader = new StreamReader(ms);
				string res = streamReader.ReadToEnd();
				streamReader.Close();

				return res;
			}
		}

		public Image DownloadedContentAsImage
		{
			get
			{
				if (!HasDownloadedContent)
				{
					return null;
				}

				try
				{
					// The MemoryStream is left open because Image.FromStream needs its stream for
					// the image's lifetime. Bytes that are not an image give null.
					MemoryStream ms = new MemoryStream(myDownloadedContent);

					return Image.FromStream(ms);
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Goes up only when newly downloaded bytes differ from the stored ones.
		/// </summary>
		public int DownloadedContentVersion
		{
			get { return myDownloadedContentUpdateCount; }
		}

		/// <summary>
		/// Holds the Last-Modified time reported by the HTTP response, not the local time of the
		/// download.
		/// </summary>
		public DateTime LastDownloaded
		{
			get { return myDownloadedContentDateTime; }
		}

		public bool HasDownloadedContent
		{
			get { return myDownloadedContent != null; }
		}

		public bool IsDownloading
		{
			get { return myIsDownloading; }
		}

		public virtual bool IsError
		{
			get { return myIsError; }
		}

		/// <summary>
		/// Error takes precedence over Downloading and Empty, and the error flag stays set while a
		/// new attempt runs, so a retry still reports "Error" until it succeeds.
		/// </summary>
		public virtual string StatusText
		{
			get 
			{
				if (IsError)
				{
					return "Error";
				}

				if (IsDownloading)
				{
					return "Downloading";
				}

				if (!HasDownloadedContent)
				{
					return "Empty";
				}

				return "Ok";
			}	
		}

		public virtual string LastErrorText
		{
			get { return myLastErrorText; } 
		}

		public event HttpDownloaderEventHandler StatusChangedEvent;
		public event HttpDownloaderEventHandler ContentChangedEvent;

		/// <summary>
		/// Lock, TryLock and Unlock use the same critical section as the worker's commit step, so
		/// holding it delays a running download's result.
		/// </summary>
		public void Lock()
		{
			myCriticalSection.Lock();
		}

		public bool TryLock(int toutMs)
		{
			return myCriticalSection.TryLock(toutMs);
		}

		public void Unlock()
		{
			myCriticalSection.Unlock();
		}

		protected virtual void OnStatusChanged()
		{
			if (StatusChangedEvent != null)
			{
				StatusChangedEvent(this);
			}
		}

		protected virtual void FireStatusChanged()
		{
			OnStatusChanged();
		}

		protected virtual void OnContentChanged()
		{
			if (ContentChangedEvent != null)
			{
				ContentChangedEvent(this);
			}
		}

		protected virtual void FireContentChanged()
		{
			OnContentChanged();
		}

		/// <summary>
		/// Returns false without queuing if the downloader is disposing or a job is still pending.
		/// WaitOne(0) only polls whether myNotBusyEvent is signalled. The event is reset before
		/// posting so that a second Refresh sees the job as busy. If posting fails, that state is
		/// rolled back and the failure is recorded as an error.
		/// </summary>
		private bool QueueRequest()
		{
			bool res;

			myCriticalSection.Lock();
			if (myIsDisposing)
			{
				res = false;
			}
			else
			{
				if (!myNotBusyEvent.WaitOne(0, false))
				{
					res = false;
				}
				else
				{
					res = true;
				}
			}

			bool isPosted = false;
			if (res)
			{
				myNotBusyEvent.Reset();
				myIsDownloading = true;
				isPosted = LimitedThreadPool.Instance.QueueUserWorkItem(new WaitCallback(ThreadProc));
				if (!isPosted)
				{
					myIsDownloading = false;
					myNotBusyEvent.Set();
					myIsError = true;
					myLastErrorText = "Internal Error : Error posting work item to thread pool";
				}
			}
			myCriticalSection.Unlock();

			// Raised after Unlock, on the caller's thread, and only when posting failed.
			if (res && !isPosted)
			{
				OnStatusChanged();
			}

			return isPosted;
		}

		static HttpDownloader()
		{
		}

		private static int ourUsedThreadCount;
		private static void IncUsedThreadCount()
		{
			++ourUsedThreadCount;
		}

		private static void DecUsedThreadCount()
		{
			--ourUsedThreadCount;
		}

		/// <summary>
		/// If ThreadProcInternal throws, for example from an event handler, the busy event is still
		/// set here so that Dispose and later Refresh calls do not block.
		/// </summary>
		private void ThreadProc(Object stateInfo)
		{
			try
			{
				ThreadProcInternal(stateInfo);
			}
// ReSharper disable EmptyGeneralCatchClause
			catch (Exception)
// ReSharper restore EmptyGeneralCatchClause
			{
				myIsDownloading = false;
				myNotBusyEvent.Set();
			}
		}

		private void ThreadProcInternal(Object stateInfo)
		{
			IncUsedThreadCount();

			// With no stored content the HEAD check is skipped. If the source is not newer,
			// nothing is downloaded and no event fires.
			bool isEmpty = myDownloadedContent == null;
			bool isUpdated = isEmpty || isSourceUpdated();
			if (!isUpdated)
			{
				myIsDownloading = false;
				myNotBusyEvent.Set();

				DecUsedThreadCount();
				return;
			}

			byte[] newDownloadedContent = null;
			string newErrorText = "";
			bool isOk = false;

			// Each of the three attempts may itself walk through several routes inside Download.
			for (int i = 0, iLim = 3; i < iLim; i++)
			{
				isOk = Download(out newDownloadedContent, out newErrorText);

				if (isOk)
				{
					break;
				}
			}

			myCriticalSection.Lock();
			bool posted;
			bool doDownload;
			// A result that arrives during disposal is discarded, and no event fires.
			if (myIsDisposing)
			{
				posted = false;
				doDownload = false;
			}
			else
			{
				if (isOk)
				{
					myIsError = false;
					myLastErrorText = null;

					// If the new bytes are identical to the stored ones, the version does not
					// change and ContentChanged is skipped, but StatusChanged still fires.
					doDownload = !IsEqual(myDownloadedContent, newDownloadedContent);
					if (doDownload)
					{
						myDownloadedContent = newDownloadedContent;
						myDownloadedContentUpdateCount++;
					}
					posted = true;
				}
				else
				{
					myIsError = true;
					myLastErrorText = newErrorText;

					doDownload = false;
					posted = true;
				}
			}
			myIsDownloading = false;
			myCriticalSection.Unlock();

			// Events are raised after Unlock, so a handler on another thread that takes Lock does
			// not wait on this worker.
			if (posted)
			{
				FireStatusChanged();
			}

			if (doDownload)
			{
				FireContentChanged();
			}

			myNotBusyEvent.Set();

			DecUsedThreadCount();
		}

		public static Image DownloadImage(string url, out string errorText)
		{
			Param.NotNull(url);

			return DownloadImage(url, null, out errorText);
		}

		/// <summary>
		/// Blocks the calling thread. Without a route map it makes one try. With a route map, each
		/// failure marks the route down and, if more routes remain, the loop runs again on the next
		/// one, which is what isDone=true means here. errorText keeps the last failure, and a
		/// failure returns null.
		/// </summary>
		public static Image DownloadImage(string url, RouteMap routeMap, out string errorText)
		{
			Param.NotNull(url);

			RoutesTraverser routes = null;
			if (routeMap != null)
			{
				Uri uri = new Uri(url);
				routes = new RoutesTraverser(uri.Scheme + @"://", uri.PathAndQuery, routeMap, uri.Authority);
			}

			Image image;
			bool isDone;
			do
			{
				isDone = false;

				WebRequest myRequest = null;
				WebResponse myResponse = null;
				Stream myResponseStream = null;
				image = null;
				errorText = null;

				try
				{
					if (routes != null)
					{
						myRequest = WebRequest.Create(routes.Target);
						if (routes.Proxy != null)
						{
							myRequest.Proxy = new WebProxy(routes.Proxy);
						}
					}
					else
					{
						myRequest = WebRequest.Create(url);
					}

					myResponse = myRequest.GetResponse();
					myResponseStream = myResponse.GetResponseStream();

					// The whole body is buffered before decoding, and the stream stays open for
					// the image.
					MemoryStream imageStream = new MemoryStream();
					byte[] imageBuffer = new byte[5 * 1024];
					int nRead;
					while ((nRead = myResponseStream.Read(imageBuffer, 0, imageBuffer.Length)) > 0)
					{
						imageStream.Write(imageBuffer, 0, nRead);
					}
					imageStream.Position = 0;

					image = Image.FromStream(imageStream);
				}
				catch (Exception ex)
				{
					errorText = "Error downloading " + url + " : " + ex;
					if (routes != null)
					{
						routes.SignalRouteDown();
						if (!routes.IsLastRoute)
						{
							routes.MoveToNextRoute();
							isDone = true;
						}
					}
				}
				finally
				{
					if (myResponseStream != null)
					{
						myResponseStream.Close();
					}

					if (myResponse != null)
					{
						myResponse.Close();
					}
				}
			} while (isDone);

			return image;
		}

		/// <summary>
		/// Returns false unless a read with a known Content-Length is in progress.
		/// </summary>
		public bool GetProgressInfo(out int total, out int current)
		{
			return myProgressInfo.Read(out total, out current);
		}

		/// <summary>
		/// Used when the length is unknown. Bytes are collected one at a time, and disposal is
		/// checked before every read, which aborts the download by throwing
		/// HttpDownloaderDisposingException.
		/// </summary>
		private byte[] ByteArrayFromStream(Stream s)
		{
			byte [] buf = new byte[5 * 1024];
			ArrayList ar = new ArrayList();

			int nRead;
			while (true)
			{
				CheckDisposing();

				nRead = s.Read(buf, 0, buf.Length);
				if (nRead == 0)
				{
					break;
				}

				for(int i = 0; i < nRead; i++)
				{
					ar.Add(buf[i]);
				}
			}

			byte [] byteArr = (byte[]) ar.ToArray(typeof(byte));
			
			return byteArr;
		}

		/// <summary>
		/// Fills a buffer of exactly the declared length. For example, if 100 bytes are declared
		/// but the stream ends after 60, the result is a 60-byte copy. If the buffer fills, the
		/// rest of the stream is drained and appended, so a body longer than declared is kept
		/// whole.
		/// </summary>
		private byte[] ByteArrayFromStream(Stream s, int contentLength)
		{
			if (contentLength < 0)
			{
				return ByteArrayFromStream(s);
			}

			byte [] buf = new byte[contentLength];
			int offset = 0;

			int bytesToRead = contentLength;
			myProgressInfo.Init(contentLength);

			int nRead;
			while (true)
			{
				CheckDisposing();

				nRead = s.Read(buf, offset, bytesToRead);
				if (nRead == 0)
				{
					// EOF
					break;
				}

				offset += nRead;
				bytesToRead -= nRead;
				if (bytesToRead == 0)
				{
					break;
				}

				myProgressInfo.Update(offset + 1);
			}

			byte[] resultBytes;
			if (bytesToRead > 0)
			{
				resultBytes = new byte[offset];
				Array.Copy(buf, resultBytes, offset);
			}
			else
			{
				byte[] additionalBytes = ByteArrayFromStream(s);
				if (additionalBytes.Length > 0)
				{
					resultBytes = new byte[buf.Length + additionalBytes.Length];
					Array.Copy(buf, resultBytes, buf.Length);
					Array.Copy(additionalBytes, 0, resultBytes, buf.Length, additionalBytes.Length);
				}
				else
				{
					resultBytes = buf;
				}
			}

			myProgressInfo.Deinit();

			return resultBytes;
		}

		internal class HttpDownloaderDisposingException : ApplicationException
		{
			public HttpDownloaderDisposingException()
			{
			}

			public override string Message
			{
				get { return "Http Download Canceled"; }
			}
		}

		/// <summary>
		/// Access is guarded by a Monitor so that readers on other threads get a total and current
		/// value from the same update.
		/// </summary>
		private class DownloadProgressInfo
		{
			private bool Initialized;
			private int Total;
			private int Current;

			public void Init(int total)
			{
				Monitor.Enter(this);
				Total = total;
				Current = 0;
				Initialized = true;
				Monitor.Exit(this);
			}

			public void Update(int current)
			{
				Monitor.Enter(this);
				Current = current;
				Monitor.Exit(this);
			}

			public void Deinit()
			{
				Monitor.Enter(this);
				Initialized = false;
				Monitor.Exit(this);
			}

			public bool Read(out int total, out int current)
			{
				Monitor.Enter(this);
				total = Total;
				current = Current;
				bool retValue = Initialized;
				Monitor.Exit(this);
				return retValue;
			}
		}

		private void CheckDisposing()
		{
			if (myIsDisposing)
			{
				throw new HttpDownloaderDisposingException();
			}
		}

		/// <summary>
		/// Two references to the same array, or two nulls, count as equal, and a single null does
		/// not. Otherwise the arrays must match in length and in every byte.
		/// </summary>
		private static bool IsEqual(byte[] a1, byte[] a2)
		{
			if (a1 == a2)
			{
				return true;
			}

			if (a1 == null || a2 == null)
			{
				return false;
			}

			if (a1.Length != a2.Length)
			{
				return false;
			}

			for (int i = 0; i < a1.Length; i++)
			{
				if (a1[i] != a2[i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Starts again from the first route and sends a HEAD request, comparing its Last-Modified
		/// time with dt. The response is kept in a field so Dispose can close it. Any failure marks
		/// the route down and tries the next one. When all routes are used up, or there is no route
		/// map, it returns true, so a failed check leads to a full download.
		/// </summary>
		private bool isSourceUpdatedAfter(DateTime dt)
		{
			if (myRoutes != null)
			{
				myRoutes.MoveToFirstRoute();
			}

			while (true)
			{
				try
				{
					if (myRoutes != null)
					{
						myRequest = WebRequest.Create(myRoutes.Target);
						if (myRoutes.Proxy != null)
						{
							myRequest.Proxy = new WebProxy(myRoutes.Proxy);
						}
					}
					else
					{
						myRequest = WebRequest.Create(myUrl);
					}

					myRequest.Method = "HEAD";
					myResponse = myRequest.GetResponse();
					myRequest = null;

					HttpWebResponse response = myResponse as HttpWebResponse;
					bool isSourceUpdated = response.LastModified > dt;

					return isSourceUpdated;
				}
// ReSharper disable EmptyGeneralCatchClause
				catch
// ReSharper restore EmptyGeneralCatchClause
				{
					if (myRoutes != null)
					{
						myRoutes.SignalRouteDown();
						if (!myRoutes.IsLastRoute)
						{
							myRoutes.MoveToNextRoute();
							continue;
						}
					}

					return true;
				}
				finally
				{
					if (myResponse != null)
					{
						myResponse.Close();
					}
				}
			}
		}

		private bool isSourceUpdated()
		{
			return isSourceUpdatedAfter(myDownloadedContentDateTime);
		}

		/// <summary>
		/// Continues from the route the HEAD check stopped on. The custom headers, Accept and
		/// UserAgent apply only to this GET request. On failure it moves to the next route without
		/// marking the current one down. Success means content is non-null, so an empty body counts
		/// as success.
		/// </summary>
		private bool Download(out byte[] content, out string errorText)
		{
			Stream myResponseStream = null;
			content = null;
			errorText = null;

			bool again;
			do
			{
				again = false;

				try
				{
					CheckDisposing();

					if (myRoutes != null)
					{
						myRequest = WebRequest.Create(myRoutes.Target);
						if (myRoutes.Proxy != null)
						{
							myRequest.Proxy = new WebProxy(myRoutes.Proxy);
						}
					}
					else
					{
						myRequest = WebRequest.Create(myUrl);
					}

					foreach (string key in myHeaderCollection.AllKeys)
					{
						string s = myHeaderCollection[key];
						myRequest.Headers.Set(key, s);
					}

					HttpWebRequest httpWebRequest = myRequest as HttpWebRequest;
					if (httpWebRequest != null)
					{
						if (myHeaderAccept != null)
						{
							httpWebRequest.Accept = myHeaderAccept;
						}
						if (myHeaderUserAgent != null)
						{
							httpWebRequest.UserAgent = myHeaderUserAgent;
						}
					}

					myResponse = myRequest.GetResponse();
					myRequest = null;

					myResponseStream = myResponse.GetResponseStream();

					// ContentLength is -1 when the length is unknown, and both that and 0 go to
					// the unbounded reader.
					int contentLength = (int) myResponse.ContentLength;
					if (contentLength > 0)
					{
						content = ByteArrayFromStream(myResponseStream, contentLength);
					}
					else
					{
						content = ByteArrayFromStream(myResponseStream);
					}

					HttpWebResponse httpWebResponse = myResponse as HttpWebResponse;
					if (httpWebResponse != null)
					{
						// This time is what the next HEAD check compares against.
						myDownloadedContentDateTime = httpWebResponse.LastModified;
					}
				}
				catch (Exception ex)
				{
					errorText = "Downloading error: " + ex;
					if (myRoutes != null && !myRoutes.IsLastRoute)
					{
						myRoutes.MoveToNextRoute();
						again = true;
					}
				}
				finally
				{
					if (myResponse != null)
					{
						myResponse.Close();
					}
				}
			} while (again);

			return content != null;
		}

		public string HeaderAccept
		{
			get { return myHeaderAccept; }
			[ParametersChecked]
			set { myHeaderAccept = value; }
		}

		public string HeaderUserAgent
		{
			get { return myHeaderUserAgent; }
			[ParametersChecked]
			set { myHeaderUserAgent = value; }
		}

		public WebHeaderCollection RequestHeaders
		{
			get { return myHeaderCollection; }
		}

		private string myUrl;
		private RoutesTraverser myRoutes;
		/// <summary>
		/// The request and response are kept as fields so that Dispose can abort or close them from
		/// another thread.
		/// </summary>
		private WebRequest myRequest;
		private WebResponse myResponse;
		private byte[] myDownloadedContent;
		private DateTime myDownloadedContentDateTime = DateTime.MinValue;
		private bool myIsDownloading;
		private int myDownloadedContentUpdateCount;
		private string myLastErrorText = String.Empty;
		private CriticalSection myCriticalSection = new CriticalSection();
		private bool myIsError;
		/// <summary>
		/// Signalled means idle. It starts signalled so that the first Refresh and Dispose do not
		/// block.
		/// </summary>
		private System.Threading.ManualResetEvent myNotBusyEvent = new System.Threading.ManualResetEvent(true);
		private bool myIsDisposing;
		private WebHeaderCollection myHeaderCollection = new WebHeaderCollection();
		private string myHeaderAccept;
		private string myHeaderUserAgent;
	}
}
