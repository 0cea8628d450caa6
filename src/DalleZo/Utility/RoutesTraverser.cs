using System;

namespace DalleZo.Utility
{
	/// <summary>
	/// Walks the routes that a RouteMap gives for a server: the operational primary routes first,
	/// then the backup routes. Without a route map, or for a server the map doesn't know, the
	/// server itself is the only route; a null server has no route.
	/// </summary>
	public class RoutesTraverser
	{
		private readonly string myPrefix;
		private readonly string mySuffix;
		private readonly RouteMap myRouteMap;
		private readonly string[] myRoutes;
		private readonly string[] myHosts;
		private readonly string[] myProxies;
		private readonly int myPrimaryCount;
		private int myIndex;

		public RoutesTraverser(RouteMap routeMap, string server) : this("", "", routeMap, server)
		{
		}

		/// <summary>
		/// Target is prefix + host + suffix, e.g. "http://" + host + "/path".
		/// </summary>
		public RoutesTraverser(string prefix, string suffix, RouteMap routeMap, string server)
		{
			Param.NotNull(prefix, suffix);
			myPrefix = prefix;
			mySuffix = suffix;
			myRouteMap = routeMap;

			ServerRoutes serverRoutes = (routeMap != null && server != null) ? routeMap.GetRouteMapFor(server) : null;
			if (serverRoutes != null)
			{
				ServerRoutes.HostsAndProxies hostsAndProxies = serverRoutes.GetHostsAndProxies(routeMap);
				myRoutes = hostsAndProxies.AllRoutes;
				myHosts = hostsAndProxies.AllHosts;
				myProxies = hostsAndProxies.AllProxies;
				myPrimaryCount = hostsAndProxies.OperationalPrimaryRoutes.Length;
			}
			else if (server != null)
			{
				myRoutes = myHosts = new string[] { server };
				myProxies = new string[] { null };
				myPrimaryCount = 1;
			}
			else
			{
				myRoutes = myHosts = myProxies = new string[0];
			}
		}

		public int Length
		{
			get { return myRoutes.Length; }
		}

		/// <summary>
		/// The current route; null when there is none.
		/// </summary>
		public string Route
		{
			get { return myIndex < Length ? myRoutes[myIndex] : null; }
		}

		/// <summary>
		/// The address to ask on the current route; null when there is none.
		/// </summary>
		public string Target
		{
			get { return myIndex < Length ? myPrefix + myHosts[myIndex] + mySuffix : null; }
		}

		/// <summary>
		/// The proxy through which the current route reaches its host; null for a direct route.
		/// </summary>
		public string Proxy
		{
			get { return myIndex < Length ? myProxies[myIndex] : null; }
		}

		public bool IsLastRoute
		{
			get { return myIndex >= Length - 1; }
		}

		public void MoveToFirstRoute()
		{
			myIndex = 0;
		}

		public void MoveToNextRoute()
		{
			if (!IsLastRoute)
				++myIndex;
		}

		/// <summary>
		/// Tells the route map that the current route, when it is a primary one, is down.
		/// </summary>
		public void SignalRouteDown()
		{
			if (myRouteMap != null && myIndex < myPrimaryCount && Route != null)
				myRouteMap.PrimaryRouteIsTemporarelyDown(Route);
		}
	}
}
