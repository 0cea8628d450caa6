using System;

namespace DalleZo.Utility 
{

	/// <summary>
	/// The 2-tuple of two objects.
	/// </summary>
	[Serializable]
    public struct Pair {
		/// <summary>
		/// The first object.
		/// </summary>
		public object First;
		/// <summary>
		/// The second object.
		/// </summary>
		public object Second;

		/// <summary>
		/// Constructs an object of this class and initilizes its fields.
		/// </summary>
		/// <param name="first">The first object.</param>
		/// <param name="second">The second object.</param>
		public Pair(object first, object second) {
			First=first;
			Second=second;
		}

		/// <summary>
		/// Overrides <see cref="object.Equals"/>.
		/// </summary>
		public override bool Equals(object other) {
			// A boxed Pair is needed; any other type is unequal.
			if(!(other is Pair))
				return false;

			Pair opair=(Pair)other;
			// Throws if First or Second is null, and GetHashCode does the same.
			return First.Equals(opair.First) && Second.Equals(opair.Second);
		}
        /// <summary>
		/// Overrides <see cref="object.GetHashCode"/>.
		/// </summary>
		public override int GetHashCode() {
			// Equal pairs give equal hashes, since each part uses its own hash.
			return First.GetHashCode() + 435454 * Second.GetHashCode();
		}
	}
}
