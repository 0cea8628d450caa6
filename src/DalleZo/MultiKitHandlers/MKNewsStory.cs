/*
 * Represents one story whose body text is downloaded over HTTP from an address built by
 * WSNNewsCollection.buildStoryUrl. Construction starts the download at once. OnHttpDownloaderEvent
 * stores the text and the modification time, raises newsStoryUpdatedEvent, sets the status and
 * drops the downloader, and dropping it is what makes IsBodyComplete true. The owning collection
 * calls RefreshStory when its periodic check sees a changed time, and dispose cancels any download
 * still running.
 */
using System;
using System.Threading;

using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Utility.News;

namespace DalleZo.MultiKitHandlers
{

internal class MKNewsStory : RefCountedStatusSource, NewsStory
{
	private ServiceAndNumberID myServiceAndNumberID;
	private string myUrl;
	private string myBodyText;
	/// <summary>
	/// MinValue means no modification time is known yet; the TIME field then reports the current
	/// time instead.
	/// </summary>
	private DateTime myLastModifiedTime = DateTime.MinValue;
	NewsStoryUpdatedDelegate myNewsStoryUpdatedDelegate = null;
	/// <summary>
	/// Non-null only while a download is in flight; the completion handler and dispose both reset
	/// it to null.
	/// </summary>
	SimpleTextHttpDownloader myHTTPDownloader = null;

	public MKNewsStory(ServiceAndNumber serviceAndNumber, DateTime lastModifiedTime)
	: base(StatusCode.CHECKING_STATUS, new SimpleStatusDescription(StatusCode.CHECKING_STATUS))
	{
		myServiceAndNumberID = new ServiceAndNumberID(serviceAndNumber.Service, serviceAndNumber.Number);
		myUrl = WSNNewsCollection.buildStoryUrl(myServiceAndNumberID);
		myLastModifiedTime = lastModifiedTime;
		myHTTPDownloader = new SimpleTextHttpDownloader(myUrl);
		myHTTPDownloader.HttpDownloaderEvent += new STHttpDownloaderEventHandler(OnHttpDownloaderEvent);
		myHTTPDownloader.StartDownloading();
	}

	internal void RefreshStory(DateTime lastModifiedTime)
	{
		// Only a strictly newer time starts a download, so passing the same time again does
		// nothing. Replacing the field makes the completion handler ignore any earlier
		// downloader's late event.
		if (lastModifiedTime > myLastModifiedTime)
		{
			myHTTPDownloader = new SimpleTextHttpDownloader(myUrl);
			myHTTPDownloader.HttpDownloaderEvent += new STHttpDownloaderEventHandler(OnHttpDownloaderEvent);
			myHTTPDownloader.StartDownloading();
		}
	}

	protected override void dispose()
	{
		if (myHTTPDownloader != null)
		{
			myHTTPDownloader.CancelDownloading();
			myHTTPDownloader.Dispose();
			myHTTPDownloader = null;
		}
	}

	//## INTERFACE IMPLEMENTATIONS

	// NewsStory

	public object this[NewsField field]
	{
		get
		{
			// Each standard field is derived from the service and number; for example, service DJE
			// and number 42 give the headline "DJE 42". Any other field yields null.
			if (field == StandardNewsFields.HEADLINE)
				return myServiceAndNumberID.Service + " " + myServiceAndNumberID.Number.ToString();
			if (field == StandardNewsFields.NEWS_ID)
				return myServiceAndNumberID;
			if (field == StandardNewsFields.SERVICE)
				return myServiceAndNumberID.Service;
			if (field == StandardNewsFields.TIME)
				return myLastModifiedTime == DateTime.MinValue ?
					DateTime.Now : myLastModifiedTime;
			if (field == StandardNewsFields.STORY_NUM)
				return myServiceAndNumberID.Number;
			if (field == StandardNewsFields.SOURCE)
				return "MK";
			if (field == StandardNewsFields.SYMBOL)
				return "";
			return null;
		}
		// Writes are ignored because every field is computed on read.
		set
		{
		}
	}

	public string KitPrefix
	{
		get
		{
			return "MK";
		}
	}

	public NewsBody Body
	{
		get
		{
			// A new body is built on each call; before a download completes the text is null,
			// which MKNewsBody turns into an empty string.
			return new MKNewsBody(myBodyText);
		}
	}

	public bool IsBodyComplete
	{
		get
		{
			return myHTTPDownloader == null;
		}
	}

	public NewsStoryID ID
	{
		get
		{
			return myServiceAndNumberID;
		}
	}

	public event NewsStoryUpdatedDelegate newsStoryUpdatedEvent
	{
		add
		{
			NewsStoryUpdatedDelegate originalMulticaster;
			NewsStoryUpdatedDelegate comparand;
			NewsStoryUpdatedDelegate replacementMulticaster;

			// Lock-free subscribe: combine with a snapshot, publish it with CompareExchange, and
			// retry if another thread changed the field in between, so no subscriber is lost.
			originalMulticaster = myNewsStoryUpdatedDelegate;
			do {
				comparand = originalMulticaster;
				replacementMulticaster = (NewsStoryUpdatedDelegate)
					Delegate.Combine(comparand, value);
				originalMulticaster = Interlocked.CompareExchange<NewsStoryUpdatedDelegate>
					(ref myNewsStoryUpdatedDelegate, replacementMulticaster, comparand);
			} while (originalMulticaster != comparand);
		}
		remove
		{
			NewsStoryUpdatedDelegate originalMulticaster;
			NewsStoryUpdatedDelegate comparand;
			NewsStoryUpdatedDelegate replacementMulticaster;

			originalMulticaster = myNewsStoryUpdatedDelegate;
			do {
				comparand = originalMulticaster;
				replacementMulticaster = (NewsStoryUpdatedDelegate)
					Delegate.Remove(comparand, value);
				originalMulticaster = Interlocked.CompareExchange<NewsStoryUpdatedDelegate>
					(ref myNewsStoryUpdatedDelegate, replacementMulticaster, comparand);
			} while (originalMulticaster != comparand);
		}
	}

	private void OnHttpDownloaderEvent(SimpleTextHttpDownloader source)
	{
		// Drops events from a downloader that RefreshStory has since replaced or dispose has
		// cleared.
		if (source != myHTTPDownloader) return;
		// Null text counts as a failed download: the previous body and time are kept and the
		// status becomes a warning.
		if (myHTTPDownloader.DownloadedText != null)
		{
			myBodyText = myHTTPDownloader.DownloadedText;
			myLastModifiedTime = myHTTPDownloader.LastModifiedTime;
			if (myNewsStoryUpdatedDelegate != null)
				myNewsStoryUpdatedDelegate(this, new EventArgs());
			SetStatus(StatusCode.ACTIVE_STATUS, new SimpleStatusDescription(StatusCode.ACTIVE_STATUS));
		}
		else
		{
			SetStatus(StatusCode.INACTIVE_WARNING_STATUS, new SimpleStatusDescription(StatusCode.INACTIVE_WARNING_STATUS));
		}
		myHTTPDownloader.Dispose();
		myHTTPDownloader = null;
	}
}


}
