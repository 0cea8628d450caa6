/*
 * Keeps an ordered list of named news filters and raises NewsFilterListChangedEvent after each
 * change made through Filters, Add, Remove or the name indexer. Names are matched without regard
 * to case. Entries are found by ArrayList.Contains, that is by Equals on NewsFilterInfo.
 */
using System;
using System.Security;
using System.Collections;
using System.Collections.Generic;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.Utility.News {
// Information about a particular filter.

[Serializable()]
public class NewsFilterInfo {

public NewsFilterInfo(string name, DalleZo.Avalanche.News.NewsFilter filter) {
	myName = name;
	myFilter = filter;
}

public string Name {
	set { myName = value; }
	get { return myName; }
}

public DalleZo.Avalanche.News.NewsFilter Filter {
	set { myFilter = value; }
	get { return myFilter; }
}

private string myName;
private DalleZo.Avalanche.News.NewsFilter myFilter;
}


// A collection of named filters

[Serializable()]
public class NewsFilterList {

// An array of NewsFilterInfo objects
public NewsFilterInfo[] Filters {
	get { return ((NewsFilterInfo[]) myFilters.ToArray(typeof(NewsFilterInfo))); }
	// Replacing the contents raises the change event once, not once per element.
	set { myFilters.Clear(); foreach (NewsFilterInfo o in value) { myFilters.Add(o); } OnNewsFilterListChanged(); }
}

// add a NewsFilterInfo
public void Add(NewsFilterInfo info) {
	Param.Check(info != null);
	Param.Check(!myFilters.Contains(info));
	myFilters.Add(info);
	OnNewsFilterListChanged();
}

// remove a NewsFilterInfo
public void Remove(NewsFilterInfo info) {
	Param.Check(info != null);
	Param.Check(myFilters.Contains(info));
	myFilters.Remove(info);
	OnNewsFilterListChanged();
}

// Search for a filter by name (case insensitive)
public NewsFilterInfo this[string name] {
	get {
		foreach (NewsFilterInfo info in myFilters) {
			if (0 == String.Compare(info.Name, name, true)) {
				return info;
			}
		}
		return null;
	}

	set {
		NewsFilterInfo oldInfo = null;
		foreach (NewsFilterInfo info in myFilters) {
			if (0 == String.Compare(info.Name, name, true)) {
				oldInfo = info;
				break;
			}
		}		
		// The setter only replaces an existing entry. The new one is appended at the end, so its
		// position in Filters changes, and its own Name is not compared with the key.
		Param.NotNull(oldInfo);		
		myFilters.Remove(oldInfo);
		myFilters.Add(value);
		OnNewsFilterListChanged();
	}
}

// clone this into a new list
public object Clone() {
	NewsFilterList newList = new NewsFilterList();
	// The new list holds the same NewsFilterInfo objects, so renaming an entry through one list is
	// seen in the other.
	newList.Filters = this.Filters;
	return newList;
}

[NonSerializedEvent]
public event NewsFilterListChanged NewsFilterListChangedEvent;
protected virtual void OnNewsFilterListChanged() {
    if (NewsFilterListChangedEvent != null) {
        NewsFilterListChangedEvent(this);
	}
}

// adapt .NET ArrayList to the NewsFilterInfo[] schema.
[SerializeAsIList]
private ArrayList myFilters = new ArrayList();
}

}
