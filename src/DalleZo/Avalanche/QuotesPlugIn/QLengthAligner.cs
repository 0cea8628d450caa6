using System;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.QuotesPlugIn
{
	/// <summary>
	/// Aligns a collection of items, which are sequential and adjacent along a dimension with
	/// fixed spaces between thems, to fit into a specified total length.
	/// </summary>
	/// <remarks>
	/// Elements of the collection is ordered in the following way:
	/// Element1, Space between them, Element2, ..., ElementN-1, Spave between them, ElementN.
	/// The total length is what all N elements and (N-1) spaces have to fit into.
	/// 
	/// 
	/// Spaces may be set to have different values, specifically:
	/// 
	/// (a-----space--b--space2--c------space3-----------------------------------------)
	///
	///  Near part--  - -Mid part- -Mid part-    - - - - Middle Part - - - - - -   - - Far Part- -
	///  abc.length = NearSpacing + MidSpacing + MidSpacing + FarSpacing
	///     
	/// </remarks>
	internal class QLengthAligner
	{
		#region Member variables

		private const string kTotalLength = "TotalLength";
		private const string kNearSpacing = "NearSpacing";
		private const string kMidSpacing = "MidSpacing";
		private const string kFarSpacing = "FarSpacing";
		private const string kLengths = "Lengths";
		private const string kWeights = "Weights";

		private int myTotalLength;
		private int myNearSpacing;
		private int myMidSpacing;
		private int myFarSpacing;

		private int[] myLengths;    // The length of each element in the collection
		private double[] myWeights; // Element's i ratio to all the elements lengths.
		private int[] myPositions;  // The position of element i along the dimension (calculated automatically).

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes in invalied state -- the TotalLength is set to 0 and thus
		/// any Lengths and Weights are zero.
		/// </summary>
		public QLengthAligner()
		{
			// This state holds no elements: Count is 0 and both arrays stay null until Weights,
			// Lengths or InsertAt sets them.
			myTotalLength = 0;
			myNearSpacing = 0;
			myMidSpacing = 0;
			myFarSpacing = 0;

			myLengths = null;
			myWeights = null;
			myPositions = null;
		}

		/// <summary>
		/// Initializes with the specified spacings.
		/// </summary>
		/// <param name="nearSpacing">The spacing from the start to the first element</param>
		/// <param name="midSpacing">The spacing between any two adjacent elements</param>
		/// <param name="farSpacing">The spacing from the last element to the end</param>
		public QLengthAligner(int nearSpacing, int midSpacing, int farSpacing)
		{
			myTotalLength = 0;
			myNearSpacing = nearSpacing;
			myMidSpacing = midSpacing;
			myFarSpacing = farSpacing;

			myLengths = null;
			myWeights = null;
			myPositions = null;
		}

		/// <summary>
		/// Initializes by the specified lenths.
		/// </summary>
		/// <param name="nearSpacing">The spacing from the start to the first element</param>
		/// <param name="midSpacing">The spacing between any two adjacent elements</param>
		/// <param name="farSpacing">The spacing from the last element to the end</param>
		/// <param name="lengths">An array of element lengths</param>
		public QLengthAligner(int nearSpacing, int midSpacing, int farSpacing, int[] lengths)
		{
			myNearSpacing = nearSpacing;
			myMidSpacing = midSpacing;
			myFarSpacing = farSpacing;

			myLengths = lengths;
			// Total length is derived from the given lengths, so it must be computed before the
			// weights are taken from those same lengths.
			myTotalLength = calcTotalLength();
			myWeights = calcWeightsFromLengths();
			myPositions = null;
		}

		/// <summary>
		/// Initializes by the specified weights.
		/// </summary>
		/// <param name="nearSpacing">The spacing from the start to the first element</param>
		/// <param name="midSpacing">The spacing between any two adjacent elements</param>
		/// <param name="farSpacing">The spacing from the last element to the end</param>
		/// <param name="weights">An array of element weights</param>
		public QLengthAligner(int nearSpacing, int midSpacing, int farSpacing, double[] weights)
		{
			myNearSpacing = nearSpacing;
			myMidSpacing = midSpacing;
			myFarSpacing = farSpacing;

			myWeights = weights;
			// No total is given here, so the total is set to the spacings alone; the element
			// lengths that follow come out as zero.
			myTotalLength = calcSpacingLength();
			myLengths = calcLengthsFromWeights();
			myPositions = null;
		}

		public QLengthAligner(NamedValues nvs)
		{
			// Positions are cleared and rebuilt on demand; the stored lengths and weights are used
			// as they are, without being recalculated against each other.
			SetValues(nvs);
		}

		#endregion

		#region Properties

		public NamedValues GetValues(string nvsName)
		{
			NamedValues nvs;

			nvs = new NamedValues(nvsName);
			nvs[kTotalLength] = myTotalLength;
			nvs[kNearSpacing] = myNearSpacing;
			nvs[kMidSpacing] = myMidSpacing;
			nvs[kFarSpacing] = myFarSpacing;
			// Null arrays are left out of the values, so reading them back yields null through
			// SafeGet's default.
			nvs.AddIfNotNull(kLengths, myLengths);
			nvs.AddIfNotNull(kWeights, myWeights);

			return nvs;
		}

		public void SetValues(NamedValues nvs)
		{
			myTotalLength = nvs.GetInt32(kTotalLength);
			myNearSpacing = nvs.GetInt32(kNearSpacing);
			myMidSpacing = nvs.GetInt32(kMidSpacing);
			myFarSpacing = nvs.GetInt32(kFarSpacing);
			myLengths = (int[])nvs.SafeGet(kLengths, null);
			myWeights = (double[])nvs.SafeGet(kWeights, null);
			myPositions = null;
		}

		/// <summary>
		/// Returns the number of elements of the whole collection, which is defined
		/// by the number of weights.
		/// </summary>
		public int Count
		{
			get
			{
				if (myWeights != null)
					return myWeights.Length;

				return 0;
			}
		}

		/// <summary>
		/// Gets and sets the TotalLength property. Calculates the new lengths depending
		/// only on the spacings and weights (i.e. ratios).
		/// </summary>
		public int TotalLength
		{
			get { return myTotalLength; }
			set
			{
				if (value == myTotalLength)
					return;
				
				myTotalLength = value;
				// Weights stay fixed and only lengths are redistributed. For example, weights 0.25
				// and 0.75 with spacings 2, 4 and 2 and a total of 108 leave 100 for the elements,
				// giving lengths 25 and 75.
				myLengths = calcLengthsFromWeights();
				myPositions = null;
			}
		}

		/// <summary>
		/// Gets and sets the near spacing. Recalculates the lengths.
		/// </summary>
		public int NearSpacing
		{
			get { return myNearSpacing; }
			set
			{
				if (value == myNearSpacing)
					return;
				
				myNearSpacing = value;
				myLengths = calcLengthsFromWeights();
				myPositions = null;
			}
		}

		public int MidSpacing
		{
			get { return myMidSpacing; }
			set
			{
				if (value == myMidSpacing)
					return;
				
				myMidSpacing = value;
				myLengths = calcLengthsFromWeights();
				myPositions = null;
			}
		}

		public int FarSpacing
		{
			get { return myFarSpacing; }
			set
			{
				if (value == myFarSpacing)
					return;
				
				myFarSpacing = value;
				myLengths = calcLengthsFromWeights();
				myPositions = null;
			}
		}

		/// <summary>
		/// Gets and sets the lengths property. After the internal length array is set,
		/// the weights are calculated.
		/// </summary>
		public int[] Lengths
		{
			get { return myLengths; }
			set
			{
				// Returning early on equal contents keeps the weights from being rebuilt out of
				// rounded lengths, which would slowly drift them.
				if (isEqual(myLengths, value))
					return;

				myLengths = value;
				myTotalLength = calcTotalLength();
				myWeights = calcWeightsFromLengths();
				myPositions = null;
			}
		}

		/// <summary>
		/// Gets the alinged positions. These are calculated if they are not already.
		/// </summary>
		public int[] Positions
		{
			get
			{
				if (myPositions == null)
					myPositions = calcLengthPositions();

				return myPositions;
			}
		}

		/// <summary>
		/// Gets and sets the Weights properties.
		/// </summary>
		public double[] Weights
		{
			get { return myWeights; }
			set
			{
				// The weights array is kept by reference, and calcLengths normalizes it in place,
				// so the caller's array may be rescaled to sum to 1.
				myWeights = value;
				myLengths = calcLengthsFromWeights();
				myPositions = null;
			}
		}

		#endregion

		#region Modification Methods

		/// <summary>
		/// Inserts an item at the specified index, splitting the weight of the preceding element
		/// in half, and recalculates the Weights and Lengths. The specified element index can be
		/// in the [0, Count] range. Element at index shifts further toward the far end.
		/// </summary>
		public void InsertAt(int insertionIndex)
		{
			if (! (insertionIndex >= 0 && insertionIndex <= Count))
				return;
			if (Count == 0) // If this is the first element, it takes up the whole weight
			{
				myWeights = new double[] { 1.0 };
			}
			else // Increase element count by one, and set the new weights
			{
				// Inserting at 0 is handled like inserting at 1: the new element takes half of the
				// first element's weight and is placed right after it, not before it.
				if (insertionIndex == 0) // If inserting at head, make sure there's an element on the left.
					insertionIndex = 1; // Effectively, insert at index 1

				// Only the weight of the split element changes, so the other elements keep their
				// lengths apart from rounding.
				double wHalf = myWeights[insertionIndex - 1] / 2.0;
				double[] arr = new double[Count + 1];

				for (int i = 0; i < insertionIndex - 1; i++)
					arr[i] = myWeights[i];
				arr[insertionIndex - 1] = wHalf; // previous element
				arr[insertionIndex] = wHalf; // the new element
				for (int i = insertionIndex; i < Count; i++)
					arr[i + 1] = myWeights[i] ;

				myWeights = arr;
			}

			myLengths = calcLengthsFromWeights();
			myPositions = null;
		}

		/// <summary>
		/// Inserts an element to the end of the sequence. Equivalent to InsertAt(Count).
		/// </summary>
		public void Append()
		{
			InsertAt(Count);
		}

		/// <summary>
		/// Removed the element at position removalIndex.
		/// </summary>
		public void RemoveAt(int removalIndex)
		{
			if (! (removalIndex >= 0 && removalIndex < Count))
				return;
			// An empty array rather than null, so Count is 0 and the lengths become an empty array
			// as well.
			if (Count == 1) // If removing the last element, clear the whole structure.
			{
				myWeights = new double[0];
			}
			else
			{
				// Removing index 0 is handled like removing index 1; the first two weights are
				// merged into one, so the total weight is kept.
				if (removalIndex == 0) // if removing the first element
					removalIndex = 1; // Effectively, remove element at index 1

				double[] arr = new double[Count - 1];

				for (int i = 0; i < removalIndex - 1; i++)
					arr[i] = myWeights[i];
				arr[removalIndex - 1] = myWeights[removalIndex - 1] + myWeights[removalIndex];
				for (int i = removalIndex + 1; i < Count; i++)
					arr[i - 1] = myWeights[i];

				myWeights = arr;
			}

			myLengths = calcLengthsFromWeights();
			myPositions = null;
		}

		/// <summary>
		/// Sets the length of the element i and returns the resulting length.
		/// Note that the length of the neighboring element on the right
		/// changes as well when SetLength is called.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public int SetLength(int index, int length)
		{
			// A positive change is limited to what the right-hand neighbour holds, so the result
			// may fall short of the requested length.
			int dLength = length - Lengths[index];
			ChangeLengthBy(index, dLength);
			return Lengths[index];
		}

		/// <summary>
		/// Changes the length of the element i by the specified amount.
		/// Returns the actual amount that has changed.
		/// 
		/// ChangeLengthBy(i, x) is, in fact, a shortcut for ChangeLengthBy(i, +x) and ChangeLengthBy(i + 1, -x)
		/// but also takes care of out-of-range parameters.
		/// </summary>
		/// <param name="index">The element index, the length of which to change</param>
		/// <param name="dLength">The length difference, which length to increase by</param>
		/// <returns>The actual length difference, as some of it might go beyond the fixed size</returns>
		public int ChangeLengthBy(int index, int dLength)
		{
			if (dLength == 0)
				return 0;
			// The last element has no right-hand neighbour to trade length with, so it cannot be
			// resized. Out-of-range indexes also return 0.
			if (index >= Count - 1)
				return 0;
			// Take the difference from the element itself, or from its neighbor on the right,
			// depending on the dLength signs
			if (dLength < 0) // Sizing to the left
			{
				// Limits the change so neither element goes below zero. For example, with lengths
				// 30 and 20, a request of +50 becomes +20 and one of -50 becomes -30.
				dLength = Math.Max(dLength, -Lengths[index]);
			}
			else // Sizing to the right
			{
				dLength = Math.Min(dLength, Lengths[index + 1]);
			}

			// The lengths are copied first, so the Lengths setter sees a new array, finds it
			// different, and recomputes the total and the weights.
			int[] lengths = (int[])Lengths.Clone();
			lengths[index] += dLength;
			lengths[index + 1] -= dLength;

			Lengths = lengths;  // Refresh all the internal state	
			return dLength;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Calculates the length taken up by internal spacings.
		/// </summary>
		/// <returns></returns>
		private int calcSpacingLength()
		{
			// With a single element there is no gap between elements. With Count 0 this gives near
			// plus far minus one mid spacing.
			return myNearSpacing + (this.Count - 1) * myMidSpacing + myFarSpacing;
		}

		/// <summary>
		/// Calculates the length taken up by elements themseves.
		/// </summary>
		/// <returns></returns>
		private int calcSumLength()
		{
			return calcSumLength(myLengths);
		}

		/// <summary>
		/// Calculates the Total Length based on the member variables. Return 0 if some data is invalid.
		/// </summary>
		/// <returns></returns>
		private int calcTotalLength()
		{
			if (myLengths != null && myLengths.Length > 0)
			{
				return myNearSpacing + (myLengths.Length - 1) * myMidSpacing + myFarSpacing + this.calcSumLength();
			}
			return 0;
		}

		/// <summary>
		/// Calculates weighs from existing lengths.
		/// </summary>
		/// <returns></returns>
		private double[] calcWeightsFromLengths()
		{
			return calcWeights(myLengths);
		}

		/// <summary>
		/// Calculates the lengths of elements from the weights and the remaining total space left
		/// after calculating spacings.
		/// </summary>
		/// <returns></returns>
		private int[] calcLengthsFromWeights()
		{
			return calcLengths(myTotalLength - calcSpacingLength(), myWeights);
		}

		/// <summary>
		/// Calculates the position of each element along the dimension. Appropriate spaces are also accounted for.
		/// </summary>
		/// <returns></returns>
		private int[] calcLengthPositions()
		{
			if (myLengths == null || myLengths.Length == 0)
				return new int[0];

			int[] positions = new int[myLengths.Length];
			int currentPosition = myNearSpacing;

			for (int i = 0; i < myLengths.Length; i++)
			{
				positions[i] = currentPosition;
				// The gap is added after every element, but only the starts of elements are
				// stored, so the trailing gap never shows up in the positions.
				currentPosition += myMidSpacing;
				currentPosition += myLengths[i];
			}
			return positions;
		}

		/// <summary>
		/// Checks whether p is between pBegin (inc) and pEnd (exc).
		/// </summary>
		/// <param name="pBegin"></param>
		/// <param name="pEnd"></param>
		/// <param name="p"></param>
		/// <returns></returns>
		private bool isBetween(int pBegin, int pEnd, int p)
		{
			return pBegin <= p && p < pEnd;
		}

		/// <summary>
		/// Checks if the two points are less then 'sensitivity' pixels apart.
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <param name="sensitivity"></param>
		/// <returns></returns>
		private bool isNear(int p1, int p2, int sensitivity)
		{
			return Math.Abs(p1 - p2) <= sensitivity;
		}

		#endregion

		#region Calculation Static Utility Methods

		/// <summary>
		/// Calculates the sum of lengths in an array of lengths. 
		/// </summary>
		/// <param name="lengths">The array that will be summed up</param>
		/// <returns>The sum of all the lengths</returns>
		private static int calcSumLength(int[] lengths)
		{
			// all elements' lengths sheck;
			int sum = 0;
			if (lengths != null)
				foreach (int len in lengths)
					sum += len;
			return sum;
		}

		/// <summary>
		/// Calculates an array of weights for each length, such that the sum of weights is 1.
		/// </summary>
		/// <param name="lengths"></param>
		/// <returns>the weights array, corresponding to the lengths array.</returns>
		private static double[] calcWeights(int[] lengths)
		{
			if (lengths == null)
				return null;
			if (lengths.Length == 0)
				return new double[0];

			double[] w = new double[lengths.Length];
			int sum = calcSumLength(lengths);
			// Equal weights keep the elements in use when every length is zero, and avoid dividing
			// by zero.
			if (sum == 0) // all lengths are zeros, return equal weights!
			{
				for (int i = 0; i < w.Length; i++)
					w[i] = 1.0 / lengths.Length;
			}
			else
			{
				double dSum = sum;
				for (int i = 0; i < w.Length; i++)
					w[i] = lengths[i] / dSum;
			}

			return w;
		}

// Not const, changed by normalizeWeights
		private static void normalizeWeights(double[] weights)
		{
			// let's normalize weights to 1;
			double sumWeight = 0;
			foreach (double weight in weights)
			{
				double w = (double)weight;
				sumWeight += w;
			}

			// This tolerance skips rescaling weights that already sum to 1, so rounding errors are
			// not added to them again and again. A sum of 0 would produce NaN weights.
			if (Math.Abs(sumWeight - 1) >= 1E-10)
			{
				for (int i = 0; i < weights.Length; i++)
					weights[i] /= sumWeight;
			}
		}

		/// <summary>
		/// Calculates an array of lengths each of which is proportional to the weight
		/// coefficient.
		/// </summary>
		/// <param name="sumLength"></param>
		/// <param name="weights"></param>
		/// <returns></returns>
		private static int[] calcLengths(int sumLength, double[] weights)
		{
			if (weights == null)
				return null;
			if (weights.Length == 0)
				return new int[0];

			int[] arr = new int[weights.Length];
			int totalLen = 0;

			normalizeWeights(weights);

			for (int i = 0; i < weights.Length; i++)
			{
				// Rounding each length on its own can miss the target total. For example, 10 split
				// into three equal weights gives 3+3+3=9, and the loop below then brings it to
				// 9+1.
				int length = (int)Math.Round(sumLength * weights[i]);
				arr[i] = length;
				totalLen += length;
			}

			int i1 = 0;

			while (sumLength < totalLen) // while more then sum exists
			{
				// The index wraps from the end toward the start, so extra pixels are taken from or
				// given to the last elements first, one per element per pass.
				if (--i1 < 0) // Symmetric chance for each element to lose its length
					i1 = weights.Length - 1;
				arr[i1]--;
				totalLen--;
			}

			// i1 carries on from the first loop. Only one of the two loops ever runs, because each
			// moves totalLen all the way to sumLength.
			while (sumLength > totalLen)
			{
				if (--i1 < 0)
					i1 = weights.Length - 1;
				arr[i1]++;
				totalLen++;
			}

			return arr;
		}

		/// <summary>
		/// Determines if each elements are equal in a pair of integer arrays.
		/// </summary>
		/// <param name="a1"></param>
		/// <param name="a2"></param>
		/// <returns></returns>
		private static bool isEqual(int[] a1, int[] a2)
		{
			// 1. Reference Equality Test:
			if (a1 == a2)
				return true;
			if (a1 == null || a2 == null)
				return false;
			// 2. Length Check
			if (a1.Length != a2.Length)
				return false;
			// 3. Test each element
			for (int i = 0; i < a1.Length; i++)
				if (a1[i] != a2[i])
					return false;
			return true;
		}

		#endregion
	}
}
