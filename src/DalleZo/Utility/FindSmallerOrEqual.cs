using System;

namespace DalleZo.Utility
{
	/// <summary>
	/// An abstract class to find an index of a target value from an one dimensional array. 
	/// <p>If the target is not found, it returns with the index of a smaler element than the target. </p>
	/// <p>The operation is same, say, as <see cref="System.Array.BinarySearch"/>. </p>
	/// </summary>
	public abstract class FindSmallerOrEqual
	{
		/// <summary> Searches for the target value. </summary>
		public int Find( int bottom, int top )
		{
			// One below the lower bound marks that every element is greater than the target.
			int invalid = bottom - 1;
			int index;
			ComparisonResult x;
			// Standard binary search over the inclusive range [bottom, top].
			while( bottom <= top && top != invalid )
			{
				// Midpoint rounds toward zero; e.g. bottom 0, top 5 gives 2.
				index = ( top + bottom ) / 2;
				x = CompareElementAt( index );
				if( x == ComparisonResult.EqualToTarget )
				{
					return index;
				}
				else if( x == ComparisonResult.GreaterThanTarget )
				{
					top = index - 1;
				}
				else // x == ComparisonResult.LessThanTarget
				{
					bottom = index + 1;
				}
			}
			// On exit top is bottom - 1, so this is the last index whose element is below the
			// target, or bottom - 1 when none is.
			return ( top < bottom ) ? top : bottom;
		}
		
		/// <summary> Returns with the result of the comparison of the element at index with the target. </summary>
		protected abstract ComparisonResult CompareElementAt( int pos );

	}
}
