using System;
using System.Collections.Generic;

namespace DalleZo.Utility
{
	/// <summary>
	/// The plainest RouteMap: each server is its own only (primary) route. A route reported down
	/// counts as down for DownTime, after which it is tried again.
	/// </summary>
	public class SimpleRouteMap : RouteMap
	{
		public static readonly TimeSpan DownTime = TimeSpan.FromMinutes(5);

		private readonly Dictionary<string, DateTime> myDownSince = new Dictionary<string, DateTime>();

		public void PrimaryRouteIsTemporarelyDown(string server)
		{
			Param.NotNull(server);
			lock (myDownSince)
				myDownSince[server] = DateTime.UtcNow;
		}

		public bool IsPrimaryRouteTemporarelyDown(string server)
		{
			Param.NotNull(server);
			lock (myDownSince)
			{
				DateTime since;
				if (!myDownSince.TryGetValue(server, out since))
					return false;
				if (DateTime.UtcNow - since < DownTime)
					return true;
				myDownSince.Remove(server);
				return false;
			}
		}

		public ServerRoutes GetRouteMapFor(string server)
		{
			Param.NotNull(server);
			return new ServerRoutes(new string[] { server }, new string[0], new string[0], new string[0],
				delegate { return !IsPrimaryRouteTemporarelyDown(server); });
		}
	}
}
