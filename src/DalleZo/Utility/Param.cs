using System;
using System.Collections;

namespace DalleZo.Utility
{
	/// <summary>
	/// Checks of parameters and of internal state. A failed check throws: an ArgumentNullException
	/// for a null reference, an ArgumentException otherwise.
	/// </summary>
	public class Param
	{
		protected Param()
		{
		}

		#region Conditions
		/// <summary>
		/// Throws when the condition is false.
		/// </summary>
		public static void Check(bool condition)
		{
			if (!condition)
				throw new ArgumentException("Parameter check failed.");
		}

		/// <summary>
		/// Throws with the given message when the condition is false.
		/// </summary>
		public static void Check(bool condition, string message)
		{
			if (!condition)
				throw new ArgumentException(message);
		}

		/// <summary>
		/// Same as Check.
		/// </summary>
		public static void check(bool condition)
		{
			Check(condition);
		}

		/// <summary>
		/// Throws when the value is not one of its enumeration's defined values.
		/// </summary>
		public static void CheckEnum(Enum value)
		{
			NotNull(value);
			if (!Enum.IsDefined(value.GetType(), value))
				throw new ArgumentException("Value " + value + " is not defined in " + value.GetType().Name + ".");
		}
		#endregion

		#region References
		/// <summary>
		/// Throws when the reference is null.
		/// </summary>
		public static void NotNull(object o)
		{
			if (o == null)
				throw new ArgumentNullException(null, "Parameter must not be null.");
		}

		public static void NotNull(object o1, object o2)
		{
			NotNull(o1);
			NotNull(o2);
		}

		public static void NotNull(object o1, object o2, object o3)
		{
			NotNull(o1, o2);
			NotNull(o3);
		}

		public static void NotNull(object o1, object o2, object o3, object o4)
		{
			NotNull(o1, o2, o3);
			NotNull(o4);
		}

		public static void NotNull(object o1, object o2, object o3, object o4, object o5)
		{
			NotNull(o1, o2, o3, o4);
			NotNull(o5);
		}

		/// <summary>
		/// Throws when the reference is not null.
		/// </summary>
		public static void IsNull(object o)
		{
			if (o != null)
				throw new ArgumentException("Parameter must be null.");
		}

		/// <summary>
		/// Throws when the array or one of its elements is null.
		/// </summary>
		public static void ArrayNotNull(Array array)
		{
			NotNull(array);
			foreach (object o in array)
				NotNull(o);
		}

		/// <summary>
		/// Throws when the string is null or empty.
		/// </summary>
		public static void NotEmpty(string s)
		{
			NotNull(s);
			if (s.Length == 0)
				throw new ArgumentException("Parameter must not be empty.");
		}
		#endregion

		#region Membership
		/// <summary>
		/// Throws when the item is not in the collection.
		/// </summary>
		public static void PartOf(IEnumerable collection, object item)
		{
			if (!Contains(collection, item))
				throw new ArgumentException("Item " + item + " is not part of the collection.");
		}

		/// <summary>
		/// Throws when the item is in the collection.
		/// </summary>
		public static void NotPartOf(IEnumerable collection, object item)
		{
			if (Contains(collection, item))
				throw new ArgumentException("Item " + item + " is already part of the collection.");
		}

		private static bool Contains(IEnumerable collection, object item)
		{
			NotNull(collection);
			foreach (object o in collection)
			{
				if (Equals(o, item))
					return true;
			}
			return false;
		}
		#endregion
	}
}
