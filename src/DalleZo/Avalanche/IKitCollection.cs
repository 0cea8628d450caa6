using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// The kits a multikit is made of, each known by its ID (its KitPrefix).
	/// </summary>
	public interface IKitCollection
	{
		int Count { get; }

		string[] KitIDs { get; }

		bool Contains(string kitID);

		/// <summary>
		/// The kit with the ID, or null when the collection has none.
		/// </summary>
		Kit KitByID(string kitID);
	}
}
