/*
 * Presents study results as a time series iterator over an input iterator, with one VectorFunction
 * per output field taken from the data source. The function graph is gathered once into a
 * traversal list by a marked depth-first walk, so each function appears once. Every calculation
 * phase visits the functions in that order. The first read rewinds the input by up to the largest
 * history-plus-settle need, replays forward to fill the functions' buffers, then computes the
 * current bar. Later Increments compute one new bar each, while Decrement drops the computed state
 * so the next read replays again.
 */
using System;
using System.Collections;

using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Utility.Marshaling;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	/// <summary>
	/// Summary description for StudyIterator.
	/// </summary>
	public class StudyIterator:MarshalByRefObject, TimeSeriesIterator
	{
		private TimeSeriesIterator myInputIterator;
		/// <summary>
		/// True once ComputeAllValues has reached the current bar. Increment computes incrementally
		/// only while this holds.
		/// </summary>
		private bool myValuesComputed;
		private FieldAndFunctionPair[] myFieldAndFunctionPairs;
		/// <summary>
		/// Same indexes as myFieldAndFunctionPairs, so ReadDoubleField finds a field's function by
		/// position.
		/// </summary>
		private readonly VectorFunction[] myFunctionsCache;
		/// <summary>
		/// Each reachable function once, in preorder: a function comes before its inputs.
		/// </summary>
		private readonly VectorFunction[] myFunctionsListInTraversalOrder;

		private readonly StudyTimeSeriesDataSource myDataSource;

		#region Public Methods

		public StudyIterator(TimeSeriesIterator inputIterator, StudyTimeSeriesDataSource dataSource)
		{
			// The pairs must be set first: ExtractFunctions reads them, and BuildFunctionList
			// reads the cache it produces.
			myFieldAndFunctionPairs = dataSource.GetFieldAndFunctionPairs(inputIterator);
			myInputIterator = inputIterator;
			myFunctionsCache = ExtractFunctions(myFieldAndFunctionPairs);
			myFunctionsListInTraversalOrder = BuildFunctionList();
			myDataSource = dataSource;
		}

		/// <summary>
		/// Returning null gives this remoted object an unlimited lease, so it is not dropped while
		/// proxies are held.
		/// </summary>
		public override object InitializeLifetimeService(){return null;}

		/// <summary>
		/// Extracts VectorFunction instances from 'pairs'
		/// </summary>
		/// <param name="pairs">must not be null</param>
		/// <returns>Returns an empty array if 'pairs' is empty</returns>
		public static VectorFunction[] ExtractFunctions(FieldAndFunctionPair[] pairs)
		{			
			// A null pairs array, or a Function holding something other than a VectorFunction,
			// throws here.
			VectorFunction[] funcs = new VectorFunction[pairs.Length];

			for (int i = 0; i < funcs.Length; ++i) 
				funcs[i] = (VectorFunction)(pairs[i].Function.GetContainedValue());

			return funcs;
		}
		#endregion		

		#region StudyIterator Implementation of TimeSeriesIterator interface

		public bool Increment()
		{
			bool result = myInputIterator.Increment();
			// When the input did not move, or nothing is computed yet, computation waits for the
			// next read.
			if (result && myValuesComputed)
				ComputeAllValuesIncremental();
			return result;
		}

		public bool Decrement()
		{
			// There is no step-back computation, so the next read replays history through
			// ComputeAllValues.
			myValuesComputed=false;
			return myInputIterator.Decrement();
		}

		public bool IsAtHead()
		{
			return myInputIterator.IsAtHead();
		}

		public DateTime Time
		{
			get
			{
				return myInputIterator.Time;
			}
		}

		public object ReadField(TimeSeriesField field)
		{
			// For now all fields are double.
			return ReadDoubleField(field);
		}

		public int ReadIntField(TimeSeriesField field)
		{
			// Integer reads are not served. If Param.Check(false) returns, the caller gets
			// Int32.MinValue, the same as Value.UndefinedInt.
			Param.Check(false);
			return Int32.MinValue;
		}

		public long ReadLongField(TimeSeriesField field)
		{
			Param.Check(false);
			return Int64.MinValue;
		}

		public double ReadDoubleField(TimeSeriesField field)
		{
			if (!myValuesComputed)
				ComputeAllValues();

			// Linear search by field, where the first matching pair wins. A field with no pair
			// yields NaN, the undefined double.
			for (int i=0; i<myFieldAndFunctionPairs.Length; ++i) {
				if (myFieldAndFunctionPairs[i].Field == field) {
					return myFunctionsCache[i][0];
				}
			}
			return Double.NaN;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Builds a function list sorted in traversal order for the cached functions
		/// </summary>
		/// <returns>the function list</returns>
		private VectorFunction[] BuildFunctionList()
		{
			// The first pass uses Marked to skip functions shared by several fields. The second
			// pass clears the flags so a later build over the same shared objects, such as a
			// copy's, starts unmarked.
			ArrayList functions = new ArrayList();
			for (int i=0; i<myFunctionsCache.Length; i++)
				BuildFunctionList(myFunctionsCache[i], functions);
			for (int i=0; i<myFunctionsCache.Length; i++)
				ResetMark(myFunctionsCache[i]);
			return (VectorFunction[])functions.ToArray(typeof(VectorFunction));
		}

		private int GetMaxHistory()
		{
			int history = 0;
			for (int i=0; i<myFunctionsListInTraversalOrder.Length; i++)
			{
				VectorFunction func = myFunctionsListInTraversalOrder[i];
				// For example, ExternalHistory 20 plus Settle 5 needs 25 bars. The maximum over
				// all functions sets the rewind depth.
				int funcHistory = func.ExternalHistory + func.Settle;
				if ( funcHistory > history )
					history = funcHistory;
			}
			return history;
		}

		private void ScrollData()
		{
			for (int i=0; i<myFunctionsListInTraversalOrder.Length; i++)
				myFunctionsListInTraversalOrder[i].ScrollData();
		}

		/// <summary>
		/// The loop runs only while the flag is or was true. After the first false call,
		/// prevInitial stays false and later false calls skip the loop.
		/// </summary>
		private void SetInitial(bool initial, ref bool prevInitial)
		{
            if (initial || prevInitial)
            {
                for (int i = 0; i < myFunctionsListInTraversalOrder.Length; i++)
                    myFunctionsListInTraversalOrder[i].SetInitial(initial);
                prevInitial = initial;
            }
		}

		private void ForceCalculation()
		{
			for (int i=0; i<myFunctionsListInTraversalOrder.Length; i++)
				myFunctionsListInTraversalOrder[i].EnsureCalculated();
		}

		private void InitData()
		{
			for (int i=0; i<myFunctionsListInTraversalOrder.Length; i++)
				myFunctionsListInTraversalOrder[i].InitData();
		}
			
		private void BuildFunctionList(VectorFunction f, ArrayList result)
		{
			// Marked stops repeat visits to shared inputs and endless recursion on cycles.
			if (!f.Marked) {
				f.Marked = true;
				result.Add(f);
				VectorFunction[] inputFunctions = f.InputFunctions;
				for (int i=0; i<inputFunctions.Length; ++i)
					BuildFunctionList(inputFunctions[i], result);
			}
		}

		private void ResetMark(VectorFunction function)
		{
			if (function.Marked) {
				function.Marked = false;
				VectorFunction[] inputFunctions = function.InputFunctions;
				for (int i=0; i<inputFunctions.Length; ++i)
					ResetMark(inputFunctions[i]);
			}
		}

		private void ComputeAllValues()
		{
			int maxHistory = GetMaxHistory();

			InitData();
			
			// For example, with maxHistory 25 and only 10 earlier bars, the rewind stops at head
			// after 10 steps. Then 15 warm-up steps run on the head bar, 10 steps walk forward to
			// the original bar, and the final step computes it. With 25 or more earlier bars, the
			// warm-up loop runs zero times.
			int IteratorIncrements = 0;

			// the input iterator is moved to the beginning of time
			while(!myInputIterator.IsAtHead() && IteratorIncrements < maxHistory)
			{
				IteratorIncrements++;
				myInputIterator.Decrement();
			}

			// Starts true so the first SetInitial(true) reaches every function.
			bool prevInitial=true;

			SetInitial(true, ref prevInitial );

			// we compute functions from the beginning until we get 'history' values
			// in circular buffers and sufficient data to calculate the functions
			// 'populated' functions are not calculated for 'settle' values
			for (int i=IteratorIncrements; i<maxHistory; ++i)			
			{
				ScrollData();
				ForceCalculation();
				// Only the first replay step runs with initial true.
				SetInitial(false, ref prevInitial );
			}
			// we compute 'iterator increments' count of functions after that
			for (int i=0; i<IteratorIncrements; ++i)
			{
				ScrollData();
				ForceCalculation();
				SetInitial(false, ref prevInitial );
				// Compute comes before the move, so each step's values belong to the bar before
				// the increment.
				myInputIterator.Increment();
			}

            //compute the current (head) values
			ScrollData();
			ForceCalculation();
			// From here, Increment advances the state one bar at a time.
			myValuesComputed = true;
		}

		/// <summary>
		/// Perform Computation for one bar only
		/// </summary>
		private void ComputeAllValuesIncremental()
		{
			// The same per-bar step as the replay loops, without touching the initial flags.
			ScrollData();
			ForceCalculation();
		}

		/// <summary>
		/// Compares references over the first count entries only. It returns false when count is 0.
		/// </summary>
		private static bool ContainsIdentity(VectorFunction[] array, int count, object identity)
		{
			bool result = false;
			for (int i=0; i<count; ++i)
				if (array[i] == identity)
				{
					result = true;
					break;
				}
			return result;
		}

		#endregion
		 
		#region Making Copy
		public TimeSeriesIterator MakeCopy()
		{
			// The copy gets fresh pairs for the copied input and starts uncomputed, so its first
			// read replays history.
			return new StudyIterator(myInputIterator.MakeCopy(), myDataSource);
		}

		/// <summary>
		/// Reuses the given pairs, so their functions are shared with the source, and takes the
		/// computed flag as given.
		/// </summary>
		public StudyIterator(TimeSeriesIterator inputIterator, 
							FieldAndFunctionPair[] pairs,
							bool valuesComputed)
		{
			myInputIterator = inputIterator;
			myFieldAndFunctionPairs = pairs;
			myValuesComputed = valuesComputed;
			myFunctionsCache = ExtractFunctions(myFieldAndFunctionPairs);
			myFunctionsListInTraversalOrder = BuildFunctionList();
		}

		public void ReplaceInputIterator(TimeSeriesIterator newIterator)
		{
			// Rebinds every field-bound function in the graph before swapping the input, so all
			// reads follow the new iterator.
			for(int i=0; i<myFunctionsListInTraversalOrder.Length; ++i)
			{
				VectorFunction func = myFunctionsListInTraversalOrder[i];
				FieldBoundIteratorValueFunction fbFunc = func as FieldBoundIteratorValueFunction;
				if (fbFunc != null)
					fbFunc.ReplaceInputIterator(newIterator);
			 }

			myInputIterator = newIterator;
		}
		#endregion
	}
}
