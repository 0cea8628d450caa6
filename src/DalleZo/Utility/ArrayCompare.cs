namespace DalleZo.Utility
{
	/// <summary>
	/// An utility class to compare two arrays.
	/// </summary>
	public class ArrayCompare
	{
		/// <summary>
		/// Compares two arrays.
		/// </summary>
		/// <param name="a1">An array to compare.</param>
		/// <param name="a2">Another array to compare.</param>
		/// <returns>true if the two arrays are equal.</returns>
		public static bool Compare( object[] a1, object[] a2 )
		{
			// Arrays of different length never match; a null array throws here.
			if( a1.Length != a2.Length )
			{
				return false;
			}
			for( int i = 0; i < a1.Length; i++ )
			{
				// Uses object.Equals, so equal but separate objects, including boxed values,
				// compare equal.
				if( !object.Equals( a1[i], a2[i] ) )
				{
					return false;
				}
			}
			return true;
		}
	}
}
