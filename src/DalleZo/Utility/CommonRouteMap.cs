namespace DalleZo.Utility
{
	/// <summary>
	/// The route map that the whole program shares.
	/// </summary>
	public class CommonRouteMap
	{
		private static readonly RouteMap ourRouteMap = new SimpleRouteMap();

		private CommonRouteMap()
		{
		}

		public static RouteMap GetRouteMap()
		{
			return ourRouteMap;
		}
	}
}
