/*
 * Tests a news story against a list of entries, each holding a name, a type string and a filter.
 * Match walks the entries in order and returns true at the first entry whose type-specific test
 * accepts the story. Entries with a type other than Keyword, FSN or Filter are skipped. Unlike
 * NewsFilterList, changes here raise no event.
 */
using System;
using System.Collections;

using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.News;

// A list of filters and their types: Keyword, FSN or Filter.
namespace DalleZo.Avalanche.Utility.News {

// Information about a particular filter
public class NewsAutoPrintInfo {
	public NewsAutoPrintInfo(string name, string type, NewsFilter filter) {
		myName = name;
		myType = type;
		myFilter = filter;
	}
	public string Name {
		get {
			return myName;
		}
	}
	public string Type {
		get {
			return myType;
		}
	}
	public NewsFilter Filter {
		get {
			return myFilter;
		}
	}

	private string myName;
	private string myType;
	private NewsFilter myFilter;
}

// A collection of NewsAutoPrintInfo
public class NewsAutoPrintList {
	// An array of NewsAutoPrintInfo objects
	public NewsAutoPrintInfo[] NewsAutoPrintItems {
		get { return ((NewsAutoPrintInfo[]) myNewsAutoPrintItems.ToArray(typeof(NewsAutoPrintInfo))); }
	}

	// add a NewsAutoPrintInfo
	public void Add(NewsAutoPrintInfo info) {
		Param.Check(info != null);
		Param.Check(!myNewsAutoPrintItems.Contains(info));
		myNewsAutoPrintItems.Add(info);
	}

	// remove a NewsAutoPrintInfo
	public void Remove(NewsAutoPrintInfo info) {
		Param.Check(info != null);
		Param.Check(myNewsAutoPrintItems.Contains(info));
		myNewsAutoPrintItems.Remove(info);
	}

	public void Clear() {
		myNewsAutoPrintItems.Clear();
	}

	public bool Match(NewsStory story) {
		Param.Check(story != null);
		// The loop runs over the array copy returned by NewsAutoPrintItems, so a change to the
		// list during matching does not disturb it.
		foreach (NewsAutoPrintInfo info in NewsAutoPrintItems) {
			switch (info.Type) {
				case "Keyword":
					if (MatchKeyword(story, info.Filter)) {
						return true;
					}
					break;
				case "FSN":
					if (MatchFSN(story, info.Filter)) {
						return true;
					}
					break;
				case "Filter":
					if (MatchFilter(story, info.Filter)) {
						return true;
					}
					break;
			}
		}
		return false;
	}

	private bool MatchKeyword(NewsStory story, NewsFilter filter) {
		// get headline from story
		string headline = (string) story[StandardNewsFields.HEADLINE];
		if (filter[StandardNewsAttributes.SEARCH_STRING].Length > 0) {
			// Only the first search string in the filter is used. A headline matches if it
			// contains any token, ignoring case, so the token rate matches the headline Rates
			// Rise.
			UniversalSearchString search = (UniversalSearchString) filter[StandardNewsAttributes.SEARCH_STRING].GetValue(0);
			foreach (string word  in search.getTokens()) {
				if (headline.ToUpper().IndexOf(word.Trim().ToUpper()) >= 0) {
					return true;
				}
			}
		}
		return false;
	}

	private bool MatchFSN(NewsStory story, NewsFilter filter) {
		// get the service and story number from story
		string service = (string) story[StandardNewsFields.SERVICE];
		// The story number must be stored as a boxed ulong, because any other boxed type makes
		// this unboxing cast throw.
		ulong number = (ulong) story[StandardNewsFields.STORY_NUM];
	
		// check if they match
		if (filter[StandardNewsAttributes.SERVICE_NUM].Length > 0) {
			foreach (ServiceAndNumberID svc in filter[StandardNewsAttributes.SERVICE_NUM]) {
				// A match needs both the service and the number of the same pair to be equal.
				if (service == svc.Service && number == svc.Number) {
					return true;
				}
			}
		}		
		return false;
	}

	/// <summary>
	/// Every criterion that the filter leaves empty counts as met, so a filter with no attributes
	/// accepts all stories.
	/// </summary>
	private bool MatchFilter(NewsStory story, NewsFilter filter) {
		bool tokensMatch = false;
		bool serviceMatch = false;
		bool categoryMatch = false;
		bool timeMatch = false;

		// get headline, service, category and time from story
		string headline = (string) story[StandardNewsFields.HEADLINE];
		string service = (string) story[StandardNewsFields.SERVICE];
		string category = (string) story[StandardNewsFields.CATEGORY];
		DateTime time = (DateTime) story[StandardNewsFields.TIME];

		// get filter tokens
		if (filter[StandardNewsAttributes.SEARCH_STRING].Length > 0) {
			UniversalSearchString search = (UniversalSearchString) filter[StandardNewsAttributes.SEARCH_STRING].GetValue(0);
			foreach (string word  in search.getTokens()) {
				// Unlike MatchKeyword, this test is case-sensitive, so the token rate does not
				// match the headline Rates Rise.
				if (headline.IndexOf(word) >= 0) {
					tokensMatch = true;
				}
			}
		} else {
			tokensMatch = true;
		}

		// get filter service
		if (filter[StandardNewsAttributes.SERVICE].Length > 0) {
			foreach (string svc in filter[StandardNewsAttributes.SERVICE]) {
				if (service == svc) {
					serviceMatch = true;
				}
			}
		} else {
			serviceMatch = true;
		}
		// get filter category
		if (filter[StandardNewsAttributes.CATEGORY].Length > 0) {
			foreach (string cat in filter[StandardNewsAttributes.CATEGORY]) {
				if (category == cat) {
					categoryMatch = true;
				}
			}
		} else {
			categoryMatch = true;
		}

		// get filter time
		if (filter[StandardNewsAttributes.BEGIN_TIME].Length > 0 && filter[StandardNewsAttributes.END_TIME].Length > 0) {
			DateTime beginTime = ((NewsDateTime) filter[StandardNewsAttributes.BEGIN_TIME][0]).DateTime;
			DateTime endTime = ((NewsDateTime) filter[StandardNewsAttributes.END_TIME][0]).DateTime;
			if (time >= beginTime && time <= endTime) {
				timeMatch = true;
			}
		} else {
			timeMatch = true;
		}

		// timeMatch is already true inside this branch, so the method returns true when all four
		// criteria hold.
		if (tokensMatch && serviceMatch && categoryMatch && timeMatch) {
			return timeMatch;
		}

		return false;
	}
	private ArrayList myNewsAutoPrintItems = new ArrayList();
}


}
