using System;

namespace DalleZo.Avalanche.TimeAndSales
{
	/// <summary>
	/// The Time &amp; Sales row filter. A ticked type is kept and an unticked one dropped; rows
	/// smaller than FilterBySizeValue are dropped; prices outside the minimum and maximum are
	/// dropped, a bound of 0 meaning no bound. The filter is active when any of its three parts is
	/// on. ShowAllData highlights the dropped rows instead of hiding them.
	/// </summary>
	[Serializable]
	public struct STimeAndSalesFilterData
	{
		public bool ShowAllData;

		public bool FilterByType;
		public bool FilterByTypeTrade;
		public bool FilterByTypeBid;
		public bool FilterByTypeAsk;
		public bool FilterByTypeInsert;
		public bool FilterByTypeCancel;

		public bool FilterBySize;
		public int FilterBySizeValue;

		public bool FilterByPrice;
		public double FilterByPriceMinValue;
		public double FilterByPriceMaxValue;

		public bool IsActive
		{
			get { return FilterByType || FilterBySize || FilterByPrice; }
		}

		/// <summary>
		/// An inactive filter that keeps every type once type filtering is switched on.
		/// </summary>
		public static STimeAndSalesFilterData CreateDefault()
		{
			STimeAndSalesFilterData result = new STimeAndSalesFilterData();
			result.FilterByTypeTrade = true;
			result.FilterByTypeBid = true;
			result.FilterByTypeAsk = true;
			result.FilterByTypeInsert = true;
			result.FilterByTypeCancel = true;
			return result;
		}
	}
}
