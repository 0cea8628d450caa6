/*
 * Wraps an inner chain and exposes only the items that pass a set of filters: valid options only,
 * underlying, expiration and option symbol. The filtered list is built lazily by GetItems and
 * cached until a filter setter clears it. The first pass calls IncludeItem without prefix
 * matching. If that pass finds nothing and an option-symbol filter is set, a second pass matches
 * by prefix. IncludeItem may fill in the working underlying and MY filters from the first matching
 * item, so each rebuild first resets them.
 */
using System;
using System.Collections;
using System.Globalization;


namespace DalleZo.Avalanche.ESignalKitSuite
{
	public class ESignalChainInternal_Filter : ESignalChainInternal_Proxy
	{
		/// <summary>
		/// Cached filtered list; null means the next Count or GetItemAt rebuilds it from the inner
		/// chain.
		/// </summary>
		private ArrayList myItems;
		/// <summary>
		/// Working underlying filter, which IncludeItem may fill in during a rebuild when the user
		/// set none.
		/// </summary>
		private string myUnderlyingFilter;
		/// <summary>
		/// Underlying filter as set through the property; each rebuild restores the working value
		/// from it.
		/// </summary>
		private string myUserUnderlyingFilter;
		private string myOptionSymbolFilter;
		/// <summary>
		/// MY value of the first item accepted in the prefix pass; every later item in that pass
		/// must have the same MY.
		/// </summary>
		private string myMYFilter;
		/// <summary>
		/// Parsed form of the option-symbol filter, used by the non-prefix pass.
		/// </summary>
		private ESSSymbolSegmenter myOptionSymbolSegmenter;
		private bool myIncludeExpiredFilter;
		private bool myValidOptionsOnlyFilter;
		
		public ESignalChainInternal_Filter(IESignalChainInternal inner) : base (inner)
		{
			myItems = null;
			myUnderlyingFilter = null;
			myOptionSymbolFilter = null;
			myMYFilter = null;
			myIncludeExpiredFilter = false;
			myValidOptionsOnlyFilter = false;
		}
		
		public ESignalChainInternal_Filter()
		{
			myItems = null;
			myUnderlyingFilter = null;
			myOptionSymbolFilter = null;
			myMYFilter = null;
			myIncludeExpiredFilter = false;
			myValidOptionsOnlyFilter = false;
		}
		
		public override int Count
		{
			get
			{
				return GetItems().Count;
			}
		}
		
		public override ESignalChainItemInternal GetItemAt(int index)
		{
			return (ESignalChainItemInternal) GetItems()[index];
		}
		
		public string UnderlyingFilter
		{
			get
			{
				return myUnderlyingFilter;
			}
			set
			{
				// Upper-cased with the invariant culture because IncludeItem compares it with
				// upper-cased item values, which makes the match case-insensitive; null turns the
				// filter off.
				string xvalue;
				if (value != null)
					xvalue = value.ToUpper(CultureInfo.InvariantCulture);
				else
					xvalue = null;
				myUnderlyingFilter = xvalue;
				myUserUnderlyingFilter = xvalue;
				InvalidateCache();
			}
		}
		
		public bool IncludeExpiredFilter
		{
			get
			{
				return myIncludeExpiredFilter;
			}
			set
			{
				myIncludeExpiredFilter = (value);
				InvalidateCache();
			}
		}
		
		public string OptionSymbolFilter
		{
			get
			{
				return myOptionSymbolFilter;
			}
			set
			{
				string xvalue;
				if (value != null)
					xvalue = value.ToUpper(CultureInfo.InvariantCulture);
				else
					xvalue = null;
				myOptionSymbolFilter = xvalue;
				// The segmenter is rebuilt along with the text, so the non-prefix pass matches
				// against the new filter.
				myOptionSymbolSegmenter = new ESSSymbolSegmenter(xvalue);
				InvalidateCache();
			}
		}
		
		public bool ValidOptionsOnlyFilter
		{
			get
			{
				return myValidOptionsOnlyFilter;
			}
			set
			{
				myValidOptionsOnlyFilter = (value);
				InvalidateCache();
			}
		}
		
		protected override void OnChainStatusChanged()
		{
			raise_ChainStatusChanged(this, null);
		}
		
		/// <summary>
		/// Checks run in order: option validity, underlying, expiration, then symbol; the first
		/// failing check rejects the item. With useOptionNamePrefix the option symbol must start
		/// with the filter text; otherwise the segmenter decides.
		/// </summary>
		protected virtual bool IncludeItem(ESignalChainItemInternal item, bool useOptionNamePrefix)
		{
			if (myValidOptionsOnlyFilter && !item.IsValidOption())
				return false;
			if (myUnderlyingFilter != null && !item.Underlying.ToUpper(CultureInfo.InvariantCulture).Equals(myUnderlyingFilter))
				return false;
			// Expired items are dropped unless IncludeExpiredFilter is set. When the expiration
			// text is missing or malformed, the segmenter parsed from the option symbol decides.
			if (!myIncludeExpiredFilter)
			{
				DateTime now = DateTime.UtcNow;
				
				bool isExpirationDefined = item.IsExpirationDateDefined;
				if (isExpirationDefined == false)
				{
					ESSSymbolSegmenter product = new ESSSymbolSegmenter(item.OptionSymbol);
					if (product.IsExpired)
						return false;
				}
				else
				{
					DateTime exp = item.ExpirationUtcTime;
					// A positive result means the current UTC time is past the item's end-of-day
					// expiration.
					int cmp = DateTime.Compare(now, exp);
					if (cmp > 0)
						return false;
				}
			}
			string mY;
			// Prefix pass: the first accepted item fixes the underlying (if unset) and the MY for
			// the rest. For example, if the first match has MY "X" and a later match has "Y", that
			// later item is rejected.
			if (myOptionSymbolFilter != null && useOptionNamePrefix)
			{
				if (!item.OptionSymbol.ToUpper(CultureInfo.InvariantCulture).StartsWith(myOptionSymbolFilter))
					return false;
				if (myUnderlyingFilter == null)
					myUnderlyingFilter = item.Underlying.ToUpper(CultureInfo.InvariantCulture);
				
				// The loop body runs once; break accepts the item and falling through to return
				// rejects it.
				do
				{
					mY = myMYFilter;
					if (mY == null) // first time
					{
						myMYFilter = item.MY;
						break;
					}
					if (mY.Equals(item.MY))
						break;
					return false;
				} while (0 == 0);
			}
			else
			{
				// Non-prefix pass: the upper-cased symbol must match the segmenter for the item's
				// month and year; the first match then fixes the underlying when the user set
				// none.
				if (myOptionSymbolSegmenter != null)
				{
					string s = item.Symbol.ToUpper(CultureInfo.InvariantCulture);
					if (!myOptionSymbolSegmenter.IsMatch(s, item.Month, item.Year))
						return false;
					if (myUnderlyingFilter == null)
						myUnderlyingFilter = item.Underlying.ToUpper(CultureInfo.InvariantCulture);
				}
			}
			return true;
		}
		
		protected virtual void InvalidateCache()
		{
			myItems = null;
		}
		
		protected ArrayList GetItems()
		{
			int i;
			if (myItems == null)
			{
				myItems = new ArrayList();
				// IncludeItem changes these two fields during a rebuild, so they are reset here to
				// keep the previous build from narrowing this one.
				myUnderlyingFilter = myUserUnderlyingFilter;
				myMYFilter = null;
				i = 0;
				// The guard keeps an empty inner chain from reading index 0.
				if (0 < myInner.Count)
				{
					while (true)
					{
						ESignalChainItemInternal item = myInner.GetItemAt(i);
						if (IncludeItem(item, false))
							myItems.Add(item);
						i = i + 1;
						if (!(i < myInner.Count))
							break;
					}
				}
				// The prefix pass is a fallback that runs only when the exact pass found no items.
				// The working underlying is still unset here, because it is only filled in when an
				// item is accepted.
				if (myItems.Count == 0)
				{
					if (myOptionSymbolFilter != null)
					{
						i = 0;
						if (0 < myInner.Count)
						{
							while (true)
							{
								ESignalChainItemInternal item = myInner.GetItemAt(i);
								if (IncludeItem(item, true))
									myItems.Add(item);
								i = i + 1;
								if (!(i < myInner.Count))
									break;
							}
						}
					}
				}
			}
			return myItems;
		}
	}
}
