/*
 * Small types for eSignal news: a category name and code pair, a story ID compared by its locator
 * string, a one-item collection update, and a story body fetched by an HTTP downloader. The body
 * reports updates through BodyUpdated, exposes its text only after the download ends, and tells
 * its kit when it is disposed.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using DalleZo.Avalanche.News;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	/// <summary>
	/// Description of ESignalNewsCategory.
	/// </summary>
	internal class ESignalNewsCategory
	{
		private string myName;
		
		private string myCode;
		
		public ESignalNewsCategory(string name, string code) 
		{
			myName = name;
			myCode = code;
		}
		
		public string Name{ get{ return myName;}}
		
		public string Code{ get{ return myCode;}}

	}

	/// <summary>
	/// Description of NewsStoryID.
	/// </summary>
	internal class ESignalNewsStoryID : NewsStoryID
	{
		private string myStoryLocator;
		
		public ESignalNewsStoryID(string locator) 
		{
			myStoryLocator = locator;
		}
		
		/// <summary>
		/// Requires a non-null locator.
		/// </summary>
		public override int GetHashCode() 
		{
			return myStoryLocator.GetHashCode();
		}
		
		public override string ToString() 
		{
			return myStoryLocator;
		}
		
		/// <summary>
		/// Orders by string.Compare on the locators; for any other object, including null, it
		/// returns -1, placing this ID first.
		/// </summary>
		public virtual int CompareTo(object other) 
		{
			ESignalNewsStoryID eSignalNewsStoryID = other as ESignalNewsStoryID;
			if (eSignalNewsStoryID != null)
			{
				string t = eSignalNewsStoryID.myStoryLocator;
				return string.Compare(myStoryLocator, t);
			}
			else
			{
				return -1;
			}
		}
		
		/// <summary>
		/// Equal only to another ESignalNewsStoryID whose locator compares equal with
		/// string.Compare.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool Equals(object other) 
		{
			ESignalNewsStoryID eSignalNewsStoryID = other as ESignalNewsStoryID;
			if (eSignalNewsStoryID != null)
			{
				string t = eSignalNewsStoryID.myStoryLocator;
				return string.Compare(myStoryLocator, t) == 0;
			}
			else
			{
				return false;
			}
		}
		
		internal string Locator{ get{ return myStoryLocator;}}

	}

	
	/// <summary>
	/// Description of NewsCollectionUpdate.
	/// </summary>
	internal class ESignalNewsCollectionUpdate : NewsCollectionUpdate
	{
		private NewsUpdateItem myItem;
		
		private bool myIsInitial;
		
		public ESignalNewsCollectionUpdate(NewsUpdateItem item, [MarshalAs(UnmanagedType.U1)] bool isInitial) 
		{
			myItem = item;
			myIsInitial = isInitial;
		}
		
		/// <summary>
		/// Each read builds a new one-element array around the single item.
		/// </summary>
		public virtual NewsUpdateItem[] Items
		{
			get
			{
				NewsUpdateItem[] items = new NewsUpdateItem[1];
				items[0] = myItem;
				return items;
			}
		}
		
		public virtual bool IsInitial
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return myIsInitial;
			}
		}
		
		public virtual bool IsExtension
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return false;
			}
		}
		
		/// <summary>
		/// Updates are not merged; appending leaves this update unchanged.
		/// </summary>
		public virtual void Append(NewsCollectionUpdate other) 
		{
		}

	}

	/// <summary>
	/// Description of NewsBody.
	/// </summary>
	internal partial class ESignalNewsBody : NewsBody, IDisposable
	{
		private SimpleTextHttpDownloader myHttpDownloader;
		
		private ESignalKit myKit;
		
		private string myLocator;
		
		public event VoidFunction BodyUpdated;

		/// <summary>
		/// The kit is always told of the removal, so myKit must be set before disposal.
		/// </summary>
		public virtual void Dispose()
		{
			if (myHttpDownloader != null)
			{
				myHttpDownloader.Dispose();
				myHttpDownloader = null;
			}
			this.myKit.NewsBodyRemoved(this);
		}

		/// <summary>
		/// True only once a downloader exists and has stopped downloading, whether it ended with
		/// text or with an error.
		/// </summary>
		public bool IsComplete
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				int v;
				SimpleTextHttpDownloader simpleTextHttpDownloader = myHttpDownloader;
				if ((simpleTextHttpDownloader == null ? false : !simpleTextHttpDownloader.IsDownloading))
				{
					v = 1;
				}
				else
				{
					v = 0;
				}
				return v != 0;
			}
		}
		
		public virtual string Text
		{
			get
			{
				string errorMessage;
				SimpleTextHttpDownloader simpleTextHttpDownloader = myHttpDownloader;
				// No downloader, or a download still running, gives an empty string; after the
				// download ends, the text comes from the XML reply, or from the downloader's error
				// message when no text arrived.
				if ((simpleTextHttpDownloader == null ? true : simpleTextHttpDownloader.IsDownloading))
				{
					errorMessage = "";
				}
				else if (this.myHttpDownloader.DownloadedText != null)
				{
					errorMessage = ExtractText(this.myHttpDownloader.DownloadedText);
				}
				else
				{
					errorMessage = this.myHttpDownloader.ErrorMessage;
				}
				return errorMessage;
			}
		}
		
		protected void OnBodyUpdated() 
		{
			if (BodyUpdated != null)
			{
				BodyUpdated();
			}
		}
		
		/// <summary>
		/// The downloader argument is not used; every downloader event is forwarded as a body
		/// update.
		/// </summary>
		private void OnDownloaderEvent(SimpleTextHttpDownloader downloader) 
		{
			if (BodyUpdated != null)
			{
				BodyUpdated();
			}
		}

		/// <summary>
		/// The story server answers with an XML document whose text content is the story; a reply
		/// that is not XML is shown as it came.
		/// </summary>
		private static string ExtractText(string downloadedText)
		{
			// Only XmlException is handled; InnerText joins all text nodes under the root with the
			// markup removed, so '<a>x<b>y</b></a>' yields 'xy'.
			try
			{
				XmlDocument document = new XmlDocument();
				document.LoadXml(downloadedText);
				return document.DocumentElement.InnerText;
			}
			catch (XmlException)
			{
				return downloadedText;
			}
		}

	}
}
