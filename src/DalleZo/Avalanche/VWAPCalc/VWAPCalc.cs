namespace DalleZo.Avalanche.VWAPCalc
{
	using System;
	using System.Runtime.CompilerServices;
	using DalleZo.Utility;

	/// <summary>
	/// Delegate, used to signal handlers about the percentage of volume weighted average price calculation.
	/// </summary>
	/// <param name="percentDone">A value from 0..100 representing the part of the calculation that is completed.</param>
	/// <param name="finished">True if the object is complete, otherwise false.</param>
	public delegate void VWAPCalcUpdateDelegate(double percentDone, bool finished);

	/// <summary>
	/// IVWAPCalc is an interface of volume weighted average price calculation process.
	/// </summary>
	public interface IVWAPCalc : RefCounted
	{
		/// <summary>
		/// Returns calculated value or NaN if not yet available.
		/// </summary>
		double CalculatedValue
		{
			// NaN compares unequal to everything, itself included, so test both results with
			// double.IsNaN, never with == double.NaN.
			get;
		}

		/// <summary>
		/// Returns calculated size or NaN if not yet available.
		/// </summary>
		double CalculatedSize
		{
			get;
		}

		/// <summary>
		/// Cancels the calculation of the VWAP.
		/// </summary>
		void Cancel();

		/// <summary>
		/// Signals object to the send the percentage of completion.
		/// </summary>
		event VWAPCalcUpdateDelegate VWAPCalcUpdate;
	}

	
	/// <summary>
	/// Interface for a simple class, better called factory, that returns an implementation of the IVWAPCalc. 
	/// </summary>
	public interface VWAPCalcFacet
	{
		/// <summary>
		/// Returns an obejct implementing IVWAPCalc.
		/// </summary>
		/// <param name="symbol"></param>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <param name="minPrice"></param>
		/// <param name="maxPrice"></param>
		/// <param name="minSize"></param>
		/// <param name="maxSize"></param>
		/// <returns></returns>
		IVWAPCalc GetVWAPCalcFor(SymbolName symbol, DateTime from, DateTime to, 
			double minPrice, double maxPrice, int minSize, int maxSize);
	}
}
