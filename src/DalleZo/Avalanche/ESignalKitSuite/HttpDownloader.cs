/*
 * Fetches a URL synchronously with WebRequest, reads the whole body into a byte array, and decodes
 * it as ASCII. Failures come back as false plus the exception message rather than as an exception.
 */
using System;
using System.IO;
using System.Collections;
using System.Net;
using System.Text;


namespace DalleZo.Avalanche.ESignalKitSuite
{
	internal class HttpDownloader
	{
		public static bool SyncDownloadText(string url, out string text, out string errMessage)
		{
			WebRequest webRequest = null;
			WebResponse webResponse = null;

			try
			{
				webRequest = WebRequest.Create(url);
				webResponse = webRequest.GetResponse();
				Stream stream = webResponse.GetResponseStream();
				byte[] arr = ByteArrayFromStream(stream);

				// ASCII decoding turns any byte above 127 into '?'.
				text = System.Text.Encoding.ASCII.GetString(arr);
				errMessage = null;

				return true;
			}
			catch (Exception ex)
			{
				text = null;
				errMessage = ex.Message;

				return false;
			}
			finally
			{
				// The finally block closes the response whether reading succeeded or threw.
				if(webResponse != null)
					webResponse.Close();
			}
		}

		/// <summary>
		/// Reads in 16 KB chunks until Read returns 0, copying the bytes one by one into a list and
		/// then into an array.
		/// </summary>
		private static byte[] ByteArrayFromStream(Stream s)
		{
			byte[] buf = new byte[16384];
			ArrayList al = new ArrayList();

			while (true)
			{
				int n = s.Read(buf, 0, buf.Length);
				if (n == 0) break;

				for (int i=0; i<n; i++)
				{
					al.Add(buf[i]);
				}
			}

			return (byte[])(al.ToArray(typeof(byte)));
		}
 
	}
}
