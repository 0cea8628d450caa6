/*
 * Keeps one time series as a ring buffer of doubles whose slot 0 is the current bar, computed
 * lazily through the abstract ComputeNext. History requirements are collected first, then InitData
 * sizes the buffer to one more than the larger of the internal and external history and fills it
 * with NaN. InitData must run before any read or write, because the buffer is null until then. For
 * each new bar, ScrollData shifts the view back one step, and the first read of index 0, or
 * EnsureCalculated, fills it.
 */
using System;
using System.Collections;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	public abstract class VectorFunction:MarshalByRefObject
	{
		private enum CalculationState {NotCalculated, Calculating, Calculated}

        public bool Marked;

		private double[] myVal;
		/// <summary>
		/// Starts high because ScrollData decrements it on each bar, and AdjustIndex takes it
		/// modulo the buffer length.
		/// </summary>
		private int myCurrentPos = 1073741823;
		private CalculationState myCalculationState = CalculationState.NotCalculated;

		private bool myIsInitialCalculation;

		private int myInternalLength;
		private int mySettleFactor;
		private ArrayList myRegisteredObjects;
		private int myExternalHistory;

		public VectorFunction[] InputFunctions;
		

        public abstract bool StructuralEquals(object o);

		public VectorFunction(int internalLength, int settleFactor)
		{
			myInternalLength = internalLength;
			mySettleFactor = settleFactor;
		}

		public VectorFunction(ArrayList registeredObjects, int internalLength, int settleFactor)
		{
			myRegisteredObjects = registeredObjects;
			myInternalLength = internalLength;
			mySettleFactor = settleFactor;
			registeredObjects.Add(this);
		}
        /// <summary>
        /// Returning null makes the remoting lease never expire.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
		/// <summary>
		/// With length 3 and position 9, index 0 maps to slot 0. After one scroll the position is
		/// 8, so index 1 maps to that same slot and index 0 maps to slot 2.
		/// </summary>
		private int AdjustIndex(int index)
		{
			return (myCurrentPos + index) % myVal.Length;
		}
		public void SetCurrentValue(double currentValue)
		{
			myVal[AdjustIndex(0)] = currentValue;
		}

		public void EnsureCalculated()
		{
			if (myCalculationState == CalculationState.NotCalculated)
			{
				myCalculationState = CalculationState.Calculating;
				SetCurrentValue(CallComputeNext(myIsInitialCalculation));
				myCalculationState = CalculationState.Calculated;
			}
		}
		public double this[int index]
		{
			get
			{
				if (index < 0 || index >= myVal.Length)
				{
					throw new IndexOutOfRangeException();
				}

				if (index == 0)
				{
					if (myCalculationState == CalculationState.NotCalculated)
					{
						myCalculationState = CalculationState.Calculating;
						SetCurrentValue(CallComputeNext(myIsInitialCalculation));
						myCalculationState = CalculationState.Calculated;
					}
					else if (myCalculationState == CalculationState.Calculating)
					{
						throw new InvalidOperationException("Recursive Call");
					}
					else if (myCalculationState != CalculationState.Calculated)
					{
						throw new InvalidOperationException("Illegal Calculation State");
					}
				}

				// Indices above 0 return stored history without triggering any computation.
				return myVal[AdjustIndex(index)];
			}
		}

		public abstract double ComputeNext(bool initial);


		public void InitData()
		{
			int newlen = 1 + Math.Max(myInternalLength, myExternalHistory);

			// The buffer is allocated only once, so later InitData calls reuse its length and only
			// clear it.
			if (myVal == null)
			{
				myVal = new double[newlen];
			}

			for (int i = 0; i < myVal.Length; i++)
			{
				myVal[i] = Double.NaN;
			}

			myCalculationState = CalculationState.NotCalculated;
		}

		public double CallComputeNext(bool initial)
		{
			try
			{
				double d = ComputeNext(initial);

	
				// Infinite results and exceptions both become NaN, so a failing bar reads as
				// undefined.
				if (Double.IsInfinity(d))
				{
					return Double.NaN;
				}

				return d;
			}
			catch(Exception)
			{
				return Double.NaN;
			}
		}

        public void SetInitial(bool initial)
        {
            myIsInitialCalculation = initial;
        }
		public void RequireHistory(int length)
		{
			myExternalHistory = Math.Max(length, myExternalHistory);
		}

        public void RequireInternalHistory(int length)
        {
            myInternalLength = Math.Max(length, myInternalLength);
        }

        public void RequreHistoryByCaller(int length, VectorFunction caller)
        {
            // Another function needing this one's history adds its own external history. For
            // example, a length of 3 from a caller with external history 5 requires 8.
            if (caller != this)
            {
                RequireHistory(length + caller.ExternalHistory);
            }
            else
            {
                RequireInternalHistory(length);
            }
        }


		public int AvailableHistory
		{
			get
			{
				return myVal.Length;
			}
		}
		public int ExternalHistory
		{
			get
			{
				return myExternalHistory;
			}
		}
		public int InternalHistory
		{
			get
			{
				return myInternalLength;
			}
		}
		public int Settle
		{
			get
			{
				return mySettleFactor;
			}
		}

		public void ScrollData()
		{
			myCurrentPos--;
			myCalculationState = CalculationState.NotCalculated;
			SetCurrentValue(Double.NaN);
		}

		public VectorFunction CloneVector()
		{
			VectorFunction result = (VectorFunction)this.MemberwiseClone();
			if (myVal != null)
			{
				// The buffer is copied so the clone can scroll apart from this one.
				result.myVal = (double[])myVal.Clone();
			}
			return result;
		}

        public abstract void SetInputRequirements();
	}
}
