namespace DalleZo.Avalanche
{
	/// <summary>
	/// One entry of the user's subscription: a product or exchange, whether it is enabled, and
	/// whether its data comes in real time or delayed.
	/// </summary>
	public interface EnablementInfo
	{
		string ID { get; }

		string Description { get; }

		bool Enabled { get; }

		bool RealTime { get; }
	}
}
