/*
 * Merges the news server descriptions of several kits into one. A kit that is not a NewsFacet
 * contributes nothing. A description whose Fields is still null counts as not yet loaded, and the
 * constructor subscribes to its received event. Until every pending description has loaded, all
 * three getters return null; after that they return the union of the kits' values, with duplicates
 * removed and in first-seen order. OnNewsInfoReceived raises this object's own event once no
 * description is pending.
 */
using System;
using System.Collections;
using System.Threading;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Utility.News;

namespace DalleZo.MultiKitHandlers
{

internal class MultiNewsServerInfo : NewsServerInfo
{
	private NewsInfoReceivedDelegate myNewsInfoReceivedDelegate = null;
	private bool myGotAllInfos = false;
	private Kit[] myKits;
	/// <summary>
	/// Same order as myKits; an entry is null for a kit without a news facet.
	/// </summary>
	private NewsServerInfo[] myServerInfos;

	public MultiNewsServerInfo(Kit[] kits)
	{
		myKits = kits;
		myServerInfos = new NewsServerInfo[kits.Length];
		int i = 0;
		// Starts true and is cleared by any pending description, so an empty kit array is ready at
		// once and yields empty arrays.
		myGotAllInfos = true;
		foreach (Kit kit in kits)
		{
			NewsFacet newsFacet = kit as NewsFacet;
			myServerInfos[i] = (newsFacet != null) ? newsFacet.GetNewsServerInfo() : null;
			if (myServerInfos[i] != null && myServerInfos[i].Fields == null)
			{
				myServerInfos[i].newsInfoReceivedEvent += new NewsInfoReceivedDelegate(OnNewsInfoReceived);
				myGotAllInfos = false;
			}
			++i;
		}
	}

	public object[] this[NewsAttribute attribute]
	{
		get
		{
			if (!myGotAllInfos) return null;
			ArrayList arrayList = new ArrayList();
			foreach (NewsServerInfo newsServerInfo in myServerInfos)
			{
				// A null entry here is a kit without a news facet; a loaded description may still
				// return null for an attribute it lacks.
				if (newsServerInfo == null) continue;
				object[] values = newsServerInfo[attribute];
				if (values == null) continue;
				foreach (object value in values)
					if (!arrayList.Contains(value)) arrayList.Add(value);
			}
			// For SERVICE_EXT the merged list gains this extra service at the end unless an equal
			// entry already came from a kit.
			StandardNewsService service = new StandardNewsService("WSN ", "Workstation News", new string[] {"WSN"});
			if (attribute == StandardNewsAttributes.SERVICE_EXT && !arrayList.Contains(service))
				arrayList.Add(service);
			return arrayList.ToArray();
		}
	}

	public NewsField[] Fields
	{
		get
		{
			if (!myGotAllInfos) return null;
			ArrayList arrayList = new ArrayList();
			foreach (NewsServerInfo newsServerInfo in myServerInfos)
			{
				if (newsServerInfo == null) continue;
				// Reached only once every non-null description has reported non-null Fields.
				foreach (NewsField @field in newsServerInfo.Fields)
					if (!arrayList.Contains(@field)) arrayList.Add(@field);
			}
			return (NewsField[])arrayList.ToArray(typeof(NewsField));
		}
	}

	public NewsAttribute[] Attributes
	{
		get
		{
			if (!myGotAllInfos) return null;
			ArrayList arrayList = new ArrayList();
			foreach (NewsServerInfo newsServerInfo in myServerInfos)
			{
				if (newsServerInfo == null) continue;
				foreach (NewsAttribute attribute in newsServerInfo.Attributes)
					if (!arrayList.Contains(attribute)) arrayList.Add(attribute);
			}
			return (NewsAttribute[])arrayList.ToArray(typeof(NewsAttribute));
		}
	}

	private void OnNewsInfoReceived(NewsServerInfo nsInfo, EventArgs e)
	{
		// Every event rechecks all descriptions rather than just nsInfo, so the merged event is
		// not raised while any description is still pending.
		foreach (NewsServerInfo newsServerInfo in myServerInfos)
			if (newsServerInfo != null && newsServerInfo.Fields == null) return;
		myGotAllInfos = true;
		if (myNewsInfoReceivedDelegate != null)
			myNewsInfoReceivedDelegate(this, new EventArgs());
	}

	public event NewsInfoReceivedDelegate newsInfoReceivedEvent
	{
		add
		{
			NewsInfoReceivedDelegate originalMulticaster;
			NewsInfoReceivedDelegate comparand;
			NewsInfoReceivedDelegate replacementMulticaster;

			// Same CompareExchange retry loop as the other event accessors: retry until the field
			// still holds the snapshot the new delegate was built from.
			originalMulticaster = myNewsInfoReceivedDelegate;
			do {
				comparand = originalMulticaster;
				replacementMulticaster = (NewsInfoReceivedDelegate)
					Delegate.Combine(comparand, value);
				originalMulticaster = Interlocked.CompareExchange<NewsInfoReceivedDelegate>
					(ref myNewsInfoReceivedDelegate, replacementMulticaster, comparand);
			} while (originalMulticaster != comparand);
		}
		remove
		{
			NewsInfoReceivedDelegate originalMulticaster;
			NewsInfoReceivedDelegate comparand;
			NewsInfoReceivedDelegate replacementMulticaster;

			originalMulticaster = myNewsInfoReceivedDelegate;
			do {
				comparand = originalMulticaster;
				replacementMulticaster = (NewsInfoReceivedDelegate)
					Delegate.Remove(comparand, value);
				originalMulticaster = Interlocked.CompareExchange<NewsInfoReceivedDelegate>
					(ref myNewsInfoReceivedDelegate, replacementMulticaster, comparand);
			} while (originalMulticaster != comparand);
		}
	}
}


}
