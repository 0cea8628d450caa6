// Stand-in for the factory of the hosted native market profile control: the native engine's
// start-up calls do nothing, and each request gets a plain HostedMarketProfileControl.
namespace HostedMarketProfile
{
	public static class HostedMarketProfileControlCreator
	{
		/// <summary>Starts the native UI runtime; nothing to start here.</summary>
		public static void InitMfc()
		{
		}

		/// <summary>Gives the native engine the data kit; the stand-in reads no data.</summary>
		public static void InitEManager(object kit)
		{
		}

		public static HostedMarketProfileControl GetMarketProfileControlFor(string symbol, object aggregation)
		{
			return new HostedMarketProfileControl();
		}
	}
}
