namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Combines the hash codes of several values into one; null values count as zero.
	/// </summary>
	internal static class HashUtil
	{
		public static int Hash(params object[] values)
		{
			unchecked
			{
				int hash = 17;
				foreach (object value in values)
				{
					hash = hash * 31 + (value == null ? 0 : value.GetHashCode());
				}
				return hash;
			}
		}
	}
}
