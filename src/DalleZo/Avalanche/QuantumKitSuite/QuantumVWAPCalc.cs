using System;

using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.VWAPCalc;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// The volume weighted average price of a symbol's trades between two times, from the kit's
	/// tick snapshot of that range: each trade whose price and size lie within the limits (a limit
	/// of 0 is none) adds its price times its size. Once the trades are in, 100 percent is reported
	/// and then the end; a snapshot that fails ends at once, with no progress, a value of 0 and a
	/// size of 0. The caller holds the one reference.
	/// </summary>
	internal class QuantumVWAPCalc : RefCountedImpl, IVWAPCalc
	{
		private TimeSeriesSnapshot mySnapshot;
		private double myMinPrice;
		private double myMaxPrice;
		private int myMinSize;
		private int myMaxSize;
		private double myVolSum = double.NaN;
		private double mySize = double.NaN;

		public QuantumVWAPCalc(QuantumKit kit, SymbolName symbol, DateTime from, DateTime to,
			double minPrice, double maxPrice, int minSize, int maxSize)
		{
			IncrementRefCount();
			myMinPrice = minPrice;
			myMaxPrice = maxPrice;
			myMinSize = minSize;
			myMaxSize = maxSize;
			mySnapshot = kit.GetRange(symbol, Aggregation.Tick, from, to);
			mySnapshot.StatusChangedEvent += new StatusChanged(OnSnapshotStatusChanged);
		}

		public double CalculatedValue
		{
			get { return mySize == 0 ? 0 : myVolSum / mySize; }
		}

		public double CalculatedSize
		{
			get { return mySize; }
		}

		/// <summary>
		/// Stops listening to the snapshot: no further progress or end is reported.
		/// </summary>
		public void Cancel()
		{
			mySnapshot.StatusChangedEvent -= new StatusChanged(OnSnapshotStatusChanged);
		}

		public event VWAPCalcUpdateDelegate VWAPCalcUpdate;

		protected override void dispose()
		{
			Cancel();
			mySnapshot.Dispose();
		}

		private bool IsWithinLimits(double price, int size)
		{
			return size > 0 && (myMinPrice == 0 || price >= myMinPrice) && (myMaxPrice == 0 || price <= myMaxPrice)
				&& (myMinSize == 0 || size >= myMinSize) && (myMaxSize == 0 || size <= myMaxSize);
		}

		private void OnSnapshotStatusChanged(StatusSource source)
		{
			if (mySnapshot.StatusCode == StatusCode.IN_PROGRESS)
				return;
			Cancel();
			myVolSum = 0;
			mySize = 0;
			if (mySnapshot.StatusCode == StatusCode.OK)
			{
				for (int i = 0; i < mySnapshot.Count; i++)
				{
					double price = (double)mySnapshot.ReadField(i, StandardSnapshotFields.TickValue);
					int size = (int)mySnapshot.ReadField(i, StandardSnapshotFields.Size);
					if (IsWithinLimits(price, size))
					{
						myVolSum += price * size;
						mySize += size;
					}
				}
				if (VWAPCalcUpdate != null)
					VWAPCalcUpdate(100, false);
			}
			if (VWAPCalcUpdate != null)
				VWAPCalcUpdate(100, true);
		}
	}
}
