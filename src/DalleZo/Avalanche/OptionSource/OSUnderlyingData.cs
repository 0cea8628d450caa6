/*
 * Exposes the underlying futures of an option record set for display: the symbols, months and
 * theoretical prices of every underlier, plus the first underlier's price, readiness and number
 * format. It listens to the record set's StructureChanged and DataChanged events. It raises
 * Changed only when the underlier record ids, or their theoretical prices, differ from cached
 * copies. Each cache is compared first and rebuilt only on a difference, so repeated events with
 * the same data stay silent. Dispose detaches both handlers and drops the record set, after which
 * the properties report empty or default values.
 */
using System;
using System.Collections;
using System.Linq;

using DalleZo.Utility;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.OptionSource
{
	public class OSUnderlyingData : IDisposable
	{
		private IOSRecordSet myRecordSet;

		private FormatDefinition myFormatDef;


		//OSFuturesRecord.RecordId - myCachedUnderRecordIds remove duplicated calculation in a time.
		private long[] myCachedUnderRecordIds;


		/// <summary>
		/// Holds the theoretical prices of AllUnderliers, in order, from the last data event; they
		/// are compared to tell whether any price moved.
		/// </summary>
		private Price[] myCachedTheoreticalPrices;


		public OSUnderlyingData(IOSRecordSet recordSet)
		{
			myRecordSet = recordSet;

			myRecordSet.StructureChanged += new OSRecordSetEventHandler(myRecordSet_StructureChanged);
			myRecordSet.DataChanged += new OSRecordSetEventHandler(myRecordSet_DataChanged);
		}

		public virtual void Dispose()
		{
			if (myRecordSet != null)
			{
				myRecordSet.StructureChanged -= new OSRecordSetEventHandler(myRecordSet_StructureChanged);
				myRecordSet.DataChanged -= new OSRecordSetEventHandler(myRecordSet_DataChanged);
				myRecordSet = null;
			}
		}

		public event OSUnderlyingDataEvent Changed;


		/// <summary>
		/// Every accessor checks this first, so a missing first underlier or a disposed object
		/// yields an empty value rather than dereferencing null.
		/// </summary>
		private bool IsUnderValid
		{
			get { return (myRecordSet != null && myRecordSet.FirstUnderlier != null); }
		}

		private OSFuturesRecord Under
		{
			get
			{
				if (!IsUnderValid)
					return null;
				return myRecordSet.FirstUnderlier;
			}
		}

		public string Symbol
		{
			get
			{
				if (!IsUnderValid)
					return "";
				return Under.Symbol;
			}
		}

		public bool isReady
		{
			get
			{
				if (!IsUnderValid)
					return false;
				// Ready only when the first underlier's RECENT field holds a defined price and its
				// instrument status is Normal.
				if (((Price)Under.InnerInstrument.ReadFieldValue(StandardRecordFields.RECENT)).IsUndefined())
					return false;

				return (Under.InnerInstrument.StatusCode == StatusCode.Normal);
			}
		}

		public Price TheoreticalPrice
		{
			get
			{
				if (!IsUnderValid)
					return Price.UNDEFINED;
				return Under.TheoreticalPrice;
			}
		}

		public FormatDefinition FormatDef
		{
			get
			{
				// The first underlier's format wins. Otherwise a default is created once and
				// reused through myFormatDef.
				if(IsUnderValid)
					return myRecordSet.FirstUnderlier.InnerInstrument.FormatDefinition;
				if (myFormatDef == null)
					myFormatDef = FormatDefinition.Create(2, 1, 1);
				return myFormatDef;
			}
		}

        /// <summary>
        /// 用ArrayList直接包含所有标的代码
        /// </summary>
		public string[] Symbols
		{
			get
			{
				if (!IsUnderValid)
					return new string[0];
				ArrayList al = new ArrayList();
				foreach (OSFuturesRecord under in myRecordSet.AllUnderliers)
				{
					al.Add(under.Symbol);
				}
				return (string[])al.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// 用ArrayList直接包含所有标的月份
		/// </summary>
		public string[] MYs
		{
			get
			{
				if (!IsUnderValid)
					return new string[0];
				ArrayList al = new ArrayList();
				foreach (OSFuturesRecord under in myRecordSet.AllUnderliers)
				{
					al.Add(under.MY);
				}
				return (string[])al.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// 用ArrayList直接包含所有标的理论价
		/// </summary>
		public Price[] TheoreticalPrices
		{
			get
			{
				if (!IsUnderValid)
					return new Price[0];

				ArrayList al = new ArrayList();
				foreach (OSFuturesRecord under in myRecordSet.AllUnderliers)
				{
					al.Add(under.TheoreticalPrice);
				}
				return (Price[])al.ToArray(typeof(Price));
			}
		}

		/// <summary>
		/// 用ArrayList直接包含所有标的理论价(字符串形式)
		/// </summary>
		public string[] StrTheoreticalPrices
		{
			get
			{
				if (!IsUnderValid)
					return new string[0];

				ArrayList al = new ArrayList();
				foreach (OSFuturesRecord under in myRecordSet.AllUnderliers)
				{
					al.Add(FormatDef.Format(under.TheoreticalPrice));
				}
				return (string[])al.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// 用ArrayList直接包含所有标的理论价与首标的的差值(字符串形式)
		/// </summary>
		public string[] StrTheoreticalPriceDiffs
		{
			get
			{
				if (!IsUnderValid)
					return new string[0];

				ArrayList al = new ArrayList();
				foreach (OSFuturesRecord under in myRecordSet.AllUnderliers)
				{
					// The first underlier shows its own price and the others show their difference
					// from it. For example, a first underlier at 1000 and another at 1012.5 give
					// formatted 1000 and 12.5.
					if (under == Under)
					{
						al.Add(FormatDef.Format(under.TheoreticalPrice));
					}
					else
					{
						double v = under.TheoreticalPrice.AsDouble - Under.TheoreticalPrice.AsDouble;
						al.Add(FormatDef.Format(new Price(v)));
					}
				}
				return (string[])al.ToArray(typeof(string));
			}
		}


		private void fireChanged()
		{
			if (Changed != null)
				Changed(this);
		}

		private void myRecordSet_StructureChanged(IOSRecordSet source)
		{
			// Structure events compare record ids only; price changes are left to the data event.
			if (updateCachedUnderRecordIds(source.AllUnderliers))
				fireChanged();
		}

		private void myRecordSet_DataChanged(IOSRecordSet source)
		{
			if (updateCachedTheoreticalPrices(source.AllUnderliers))
				fireChanged();
		}


		/// <summary>
		/// True when both are null, or when both have the same length and the same RecordId at each
		/// position. Order matters, so the same records in a different order count as a change.
		/// </summary>
		private bool equalUnderRecordIds(OSFuturesRecord[] underRecords)
		{
			if (myCachedUnderRecordIds == null && underRecords == null)
				return true;
			if (myCachedUnderRecordIds == null || underRecords == null)
				return false;
			if (myCachedUnderRecordIds.Length != underRecords.Length)
				return false;

			for (int i = 0; i < myCachedUnderRecordIds.Length; ++i)
			{
				if (myCachedUnderRecordIds[i] != underRecords[i].RecordId)
					return false;
			}

			return true;
		}

		private void recreateUnderRecordIds(OSFuturesRecord[] underRecords)
		{
			if (underRecords == null)
			{
				myCachedUnderRecordIds = null;
				return;
			}

			myCachedUnderRecordIds = new long[underRecords.Length];
			for (int i = 0; i < myCachedUnderRecordIds.Length; ++i)
			{
				myCachedUnderRecordIds[i] = underRecords[i].RecordId;
			}
		}

		/// <summary>
		/// Returns true and refreshes the cache when the ids differ, so the caller fires Changed
		/// once per real change. The first non-null list after construction differs from the null
		/// cache and so fires.
		/// </summary>
		private bool updateCachedUnderRecordIds(OSFuturesRecord[] underRecords)
		{
			if (equalUnderRecordIds(underRecords))
				return false;

			recreateUnderRecordIds(underRecords);
			return true;
		}

		private bool equalTheoreticalPrices(OSFuturesRecord[] underRecords)
		{
			if (myCachedTheoreticalPrices == null && underRecords == null)
				return true;
			if (myCachedTheoreticalPrices == null || underRecords == null)
				return false;

			if (myCachedTheoreticalPrices.Length != underRecords.Length)
				return false;

			for (int i = 0; i < myCachedTheoreticalPrices.Length; ++i)
			{
				// SoftCompare decides equality, so prices it treats as equal do not count as a
				// change.
				if (Price.SoftCompare(myCachedTheoreticalPrices[i], underRecords[i].TheoreticalPrice) != 0)
					return false;
			}

			return true;
		}

		private void recreateTheoreticalPrices(OSFuturesRecord[] underRecords)
		{
			if (underRecords == null)
			{
				myCachedTheoreticalPrices = null;
				return;
			}

			myCachedTheoreticalPrices = new Price[underRecords.Length];
			for (int i = 0; i < myCachedTheoreticalPrices.Length; ++i)
			{
				myCachedTheoreticalPrices[i] = underRecords[i].TheoreticalPrice;
			}
		}

		/// <summary>
		/// Same compare-then-rebuild pattern as for record ids, driven by data events.
		/// </summary>
		private bool updateCachedTheoreticalPrices(OSFuturesRecord[] underRecords)
		{
			if (equalTheoreticalPrices(underRecords))
				return false;

			recreateTheoreticalPrices(underRecords);
			return true;
		}
	}
}
