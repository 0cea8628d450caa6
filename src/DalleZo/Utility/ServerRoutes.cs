using System;
using System.Collections.Generic;

namespace DalleZo.Utility
{
    /// <summary>
    /// Contains primary and backup routes to servers, together with
    /// the hosts and proxies derived from them.
    /// </summary>
    public class ServerRoutes
    {
        /// <summary>
        /// Routes to the primary servers.
        /// </summary>
        public string[] PrimaryRoutes;
        /// <summary>
        /// Routes to lower-priority servers.
        /// </summary>
        public string[] BackupRoutes;

		#region Stripped routes to use to calculate hosts and proxies

		/// <summary>
		/// These are parallel to the route arrays: entry n of the host and proxy arrays belongs to
		/// route n.
		/// </summary>
		string[] PrimaryHosts = null;
		string[] BackupHosts = null;

		string[] PrimaryProxies = null;
		string[] BackupProxies = null;

		#endregion

		#region AllRoutes

		/// <summary>
		/// Gets the whole list of all routes - both primary and backup.
		/// </summary>
		public string[] AllRoutes
		{
			get
			{
                // Throws if either route field has been set to null, since both are public and can
                // be changed.
                string[] result = new string[
					this.PrimaryRoutes.Length + this.BackupRoutes.Length
					];
				this.PrimaryRoutes.CopyTo(result, 0);
				this.BackupRoutes.CopyTo(result, this.PrimaryRoutes.Length);
				return result;
			}
		}
		#endregion

		#region GetOperationalPrimaryRoutes

		/// <summary>
		/// Gets the routes for the primary network of this object so that
		/// those routes which are currently temporarely down are <strong>NOT</strong> listed.
		/// <seealso cref="HostsAndProxies"/>
		/// </summary>
		public string[] GetOperationalPrimaryRoutes(RouteMap routeMap)
		{
			Param.NotNull(routeMap);
			return GetHostsAndProxies(routeMap).OperationalPrimaryRoutes;
		}
		#endregion

		#region HostsAndProxies

		/// <summary>
		/// A container class encapsulating the set of arrays of this kind:
		/// hosts and proxies (<see cref="HostsAndProxies.OperationalPrimaryHosts"/>,
		/// <see cref="HostsAndProxies.OperationalPrimaryProxies"/>,
		/// <see cref="HostsAndProxies.AllHosts"/>,
		/// <see cref="HostsAndProxies.AllProxies"/>) with a number of helper arrays
		/// (e.g. <see cref="HostsAndProxies.AllRoutes"/> - see also
		/// <see cref="GetHostsAndProxies"/> method).
		/// </summary>
		public class HostsAndProxies
		{
			/// <summary>
			/// Contains the list of hosts for the primary network so that those routes which
			/// are currently temporarely down are <strong>NOT</strong> listed.
			/// </summary>
			public string[] OperationalPrimaryHosts;
			/// <summary>
			/// Contains the list of proxies for the primary network so that those routes which
			/// are currently temporarely down are <strong>NOT</strong> listed.
			/// </summary>
			public string[] OperationalPrimaryProxies;

			/// <summary>
			/// Contains the list of routes for the primary network so that those routes which
			/// are currently temporarely down are <strong>NOT</strong> listed.
			/// </summary>
			public string[] OperationalPrimaryRoutes;

			/// <summary>
			/// Combines the Hosts of primary (<see cref="OperationalPrimaryHosts"/>)
			/// and backup networks.
			/// </summary>
			public string[] AllHosts;
			/// <summary>
			/// Combines the Proxies of primary (<see cref="OperationalPrimaryProxies"/>)
			/// and backup networks.
			/// </summary>
			public string[] AllProxies;
			/// <summary>
			/// Combines the Routes of primary (<see cref="OperationalPrimaryRoutes"/>)
			/// and backup networks.
			/// </summary>
			public string[] AllRoutes;
		}
		#endregion

		#region GetHostsAndProxies

		/// <summary>
		/// Gets hosts and proxies with all its variations - primary from those which
		/// are non-temporarely down, all others, proxies from all others).
		/// </summary>
		/// <param name="routeMap"></param>
		public HostsAndProxies GetHostsAndProxies(RouteMap routeMap)
		{
			Param.NotNull(routeMap);

			var hosts = new System.Collections.ArrayList();
			var proxies = new System.Collections.ArrayList();
			var routes = new System.Collections.ArrayList();
			int n;

			for (n = 0; n < this.PrimaryRoutes.Length; ++n)
			{
				var primRoute = this.PrimaryRoutes[n];
				// Only primary routes are filtered; backup routes are always included.
				if (!routeMap.IsPrimaryRouteTemporarelyDown(primRoute))
				{
					// Indexing by n depends on PrimaryHosts and PrimaryProxies keeping the same
					// length as PrimaryRoutes; replacing PrimaryRoutes after construction breaks
					// this.
					hosts.Add(this.PrimaryHosts[n]);
					proxies.Add(this.PrimaryProxies[n]);
					routes.Add(this.PrimaryRoutes[n]);
				}
			}

			var result = new HostsAndProxies();

			// When every primary is down and there is no backup, all primaries are returned so the
			// caller always has some route to try. With backups present, the primary lists may be
			// empty.
			if ((hosts.Count == 0) && (this.BackupRoutes.Length == 0))
			{
				// These are the object's own arrays, not copies, so changing the result changes
				// this object.
				result.OperationalPrimaryHosts = this.PrimaryHosts;
				result.OperationalPrimaryProxies = this.PrimaryProxies;
				result.OperationalPrimaryRoutes = this.PrimaryRoutes;
			}
			else
			{
				result.OperationalPrimaryHosts = (string[])hosts.ToArray(typeof(string));
				result.OperationalPrimaryProxies = (string[])proxies.ToArray(typeof(string));
				result.OperationalPrimaryRoutes = (string[])routes.ToArray(typeof(string));
			}

			// now the general stuff
			result.AllHosts = new string[result.OperationalPrimaryHosts.Length + this.BackupHosts.Length];
			// Operational primaries come first, then backups, so the order of the All arrays gives
			// primaries priority.
			result.OperationalPrimaryHosts.CopyTo(result.AllHosts, 0);
			this.BackupHosts.CopyTo(result.AllHosts, result.OperationalPrimaryHosts.Length);

			result.AllProxies = new string[result.OperationalPrimaryProxies.Length + this.BackupProxies.Length];
			result.OperationalPrimaryProxies.CopyTo(result.AllProxies, 0);
			this.BackupProxies.CopyTo(result.AllProxies, result.OperationalPrimaryProxies.Length);

			result.AllRoutes = new string[result.OperationalPrimaryRoutes.Length + this.BackupRoutes.Length];
			result.OperationalPrimaryRoutes.CopyTo(result.AllRoutes, 0);
			this.BackupRoutes.CopyTo(result.AllRoutes, result.OperationalPrimaryRoutes.Length);

			return result;
		}
		#endregion

		/// <summary>
		/// Callback used to verify whether the current moment is good for
		/// switching to the primary route.
		/// </summary>
		public CanSwitchDelegate IsItGoodTimeToAttemptToSwitchToPrimary;

		/// <summary>
		/// Lifecycle constructor.
		/// </summary>
		public ServerRoutes(string[] primary, string[] backup, string[] primOverrides, string[] backOverrides,
			CanSwitchDelegate isItGoodTimeToAttemptToSwitchToPrimary)
        {
            Param.ArrayNotNull(primary);
			Param.ArrayNotNull(backup);
			Param.NotNull(isItGoodTimeToAttemptToSwitchToPrimary);
			// At least one primary route is required; the fallback in GetHostsAndProxies depends
			// on it.
			Param.Check(primary.Length > 0);

            this.PrimaryRoutes = primary;
			this.BackupRoutes = backup;

			// Secondary trick - an array of hosts which initially equals to primary servers,
			// unless there is an overriding for each particular valid primary server element.
			
			this.PrimaryHosts = new string[primary.Length];
			this.PrimaryProxies = new string[primary.Length];
			for (int n = 0; n < primary.Length; ++n)
			{
				// An override replaces the host, and the original route becomes its proxy. Without
				// one, the route itself is the host and the proxy is null. For example, primary
				// {"a","b"} with overrides {"x"} gives hosts {"x","b"} and proxies {"a",null}.
				if (n < primOverrides.Length)
				{
					this.PrimaryHosts[n] = primOverrides[n];
					this.PrimaryProxies[n] = primary[n];
				}
				else
				{
					this.PrimaryHosts[n] = primary[n];
					this.PrimaryProxies[n] = null;
				}
			}

			// Same for backup servers
			this.BackupHosts = new string[backup.Length];
			this.BackupProxies = new string[backup.Length];
			for (int n = 0; n < backup.Length; ++n)
			{
				// backOverrides and primOverrides are not checked for null here; a null array
				// throws NullReferenceException on Length.
				if (n < backOverrides.Length)
				{
					this.BackupHosts[n] = backOverrides[n];
					this.BackupProxies[n] = backup[n];
				}
				else
				{
					this.BackupHosts[n] = backup[n];
					this.BackupProxies[n] = null;
				}
			}

			this.IsItGoodTimeToAttemptToSwitchToPrimary = isItGoodTimeToAttemptToSwitchToPrimary;
        }
    }
}
