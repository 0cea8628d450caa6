/*
 * Gives typed access to a NewsFilter. Each setting is stored under a standard attribute as an
 * object array, and a null entry means undefined. Lists of services or categories are stored one
 * element per string. Keywords are wrapped in a single UniversalSearchString. Times are wrapped in
 * a single NewsDateTimeWrap, and the maximum count is one boxed ulong. The getters unwrap the
 * stored value. For a missing value they return null for strings, the current time for dates and 0
 * for the count, so the Is…Defined members tell whether a value was actually set.
 */
using System;

using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Utility.News;

namespace Avalanche.Application.News
{
	public class NewsFilterWrapper
	{
		#region Construction
		public NewsFilterWrapper(NewsFilter filter)
		{
			UnderlyingFilter = filter;
		}
		#endregion

		#region Properties
		#region UnderlyingFilter
		private NewsFilter myUnderlyingFilter;
		public NewsFilter UnderlyingFilter
		{
			get { return myUnderlyingFilter; }
			set { myUnderlyingFilter = value; }
		}
		#endregion
		public ulong CollectionID
		{
			// No null check: reading this with a null UnderlyingFilter throws.
			get { return myUnderlyingFilter.CollectionID; }
		}
		#region Services
		public string[] Services
		{
			get { return getStringArray(StandardNewsAttributes.SERVICE); }
			set { setStringArray(StandardNewsAttributes.SERVICE, value); }
		}
		#endregion
		#region Categories
		public string[] Categories
		{
			get { return getStringArray(StandardNewsAttributes.CATEGORY); }
			set { setStringArray(StandardNewsAttributes.CATEGORY, value); }
		}
		#endregion
		#region Keywords
		public string Keywords
		{
			get { return getSearchString(StandardNewsAttributes.SEARCH_STRING); }
			set { setSearchString(StandardNewsAttributes.SEARCH_STRING, value); }
		}
		#endregion
		#region FromDateTime
		public bool IsFromDateTimeDefined
		{
			get { return isDefined(StandardNewsAttributes.BEGIN_TIME); }
		}

		public void ClearFromDateTime()
		{
			clear(StandardNewsAttributes.BEGIN_TIME);
		}

		/// <summary>
		/// When BEGIN_TIME is unset this returns DateTime.Now, not a sentinel, so check
		/// IsFromDateTimeDefined first.
		/// </summary>
		public DateTime FromDateTime
		{
			get { return getDateTime(StandardNewsAttributes.BEGIN_TIME); }
			set { setDateTime(StandardNewsAttributes.BEGIN_TIME, value); }
		}
		#endregion
		#region ToDateTime
		public bool IsToDateTimeDefined
		{
			get { return isDefined(StandardNewsAttributes.END_TIME); }
		}

		public void ClearToDateTime()
		{
			clear(StandardNewsAttributes.END_TIME);
		}

		public DateTime ToDateTime
		{
			get { return getDateTime(StandardNewsAttributes.END_TIME); }
			set { setDateTime(StandardNewsAttributes.END_TIME, value); }
		}
		#endregion
		#region MaxCount
		public bool IsMaxCountDefined
		{
			get { return isDefined(StandardNewsAttributes.COUNT); }
		}

		public void ClearMaxCount()
		{
			clear(StandardNewsAttributes.COUNT);
		}

		/// <summary>
		/// Returns 0 both when unset and when 0 was stored; IsMaxCountDefined separates the two.
		/// </summary>
		public ulong MaxCount
		{
			get { return getUlong(StandardNewsAttributes.COUNT); }
			set { setUlong(StandardNewsAttributes.COUNT, value); }
		}
		#endregion
		#endregion
		#region Helper methods
		private bool isDefined(NewsAttribute attr)
		{
			return (myUnderlyingFilter[attr] != null);
		}

		private void clear(NewsAttribute attr)
		{
			myUnderlyingFilter[attr] = null;
		}
		private void setStringArray(NewsAttribute attr, string[] strVals)
		{
			// Passing null removes the attribute rather than storing an empty list.
			if (strVals == null)
			{
				clear(attr);
				return;
			}
			// Copies into a fresh object array, e.g. {"A","B"} becomes object[]{"A","B"}, so later
			// changes to the caller's array do not reach the filter.
			object[] objs = new object[strVals.Length];
			for (int i = 0; i < objs.Length; i++)
			{
				objs[i] = strVals[i];
			}
			myUnderlyingFilter[attr] = objs;
		}
		private string[] getStringArray(NewsAttribute attr)
		{
			object[] objs = myUnderlyingFilter[attr];
			if (objs == null) return null;
			string[] strVals = new string[objs.Length];
			for (int i = 0; i < objs.Length; i++)
			{
				// Throws InvalidCastException if the filter holds a non-string element under this
				// attribute.
				strVals[i] = (string) objs[i];
			}
			return strVals;
		}

		private void setSearchString(NewsAttribute attr, string strVal)
		{
			if (strVal == null)
			{
				clear(attr);
				return;
			}
			myUnderlyingFilter[attr] = new object[] {new UniversalSearchString(strVal)};
		}
		private string getSearchString(NewsAttribute attr)
		{
			object[] objs = myUnderlyingFilter[attr];
			if (objs == null) return null;
			// Only the first element is read, because setSearchString always stores exactly one.
			UniversalSearchString usStr = (UniversalSearchString) objs[0];
			return usStr.FilterText;
		}

		private void setDateTime(NewsAttribute attr, DateTime dtVal)
		{
			NewsDateTimeWrap wrapper = new NewsDateTimeWrap();
			wrapper.DateTime = dtVal;
			myUnderlyingFilter[attr] = new object[] {wrapper};
		}

		private DateTime getDateTime(NewsAttribute attr)
		{
			object[] objs = myUnderlyingFilter[attr];
			// A missing time yields the current clock time, which differs on each call.
			if (objs == null) return DateTime.Now;
			NewsDateTime newsDT = (NewsDateTime) objs[0];
			return newsDT.DateTime;
		}

		private void setUlong(NewsAttribute attr, ulong ulVal)
		{
			myUnderlyingFilter[attr] = new object[] {ulVal};
		}
		private ulong getUlong(NewsAttribute attr)
		{
			object[] objs = myUnderlyingFilter[attr];
			if (objs == null) return 0;
			// Unboxing requires the stored object to be exactly a ulong; another numeric type
			// throws.
			return (ulong) objs[0];
		}
		#endregion
	}
}
