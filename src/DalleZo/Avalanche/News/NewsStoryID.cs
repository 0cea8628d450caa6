using System;

namespace DalleZo.Avalanche.News
{
	/// <summary>
	/// Identifies one news story within its kit. Identifiers compare by value (Equals and
	/// GetHashCode) and order stories through CompareTo.
	/// </summary>
	public interface NewsStoryID : IComparable
	{
	}
}
