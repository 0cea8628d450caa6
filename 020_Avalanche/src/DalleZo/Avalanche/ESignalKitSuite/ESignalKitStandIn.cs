// Stand-in for the "ES" data kit. The real ESignalKit (ESignalKit.cs beside this file) is decompiled
// C++/CLI that drives a native feed engine, which can't be had here, so it stays out of the build (see
// README). This stand-in lets start-up create the kit when KitConfig.xml asks for "ES": it never
// connects and serves no data.
using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility.NetworkProxies;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	/// <summary>
	/// The "ES" kit without its native engine: its connection status stays NotConnected.
	/// </summary>
	public class ESignalKit : Kit, IConnectionStatus
	{
		public ESignalKit(string username, string password, NetworkProxyHandler proxy, EnterpriseServerParameters esparams)
		{
		}

		public virtual string KitPrefix
		{
			get { return "ES"; }
		}

		public virtual EConnectionStatus ConnectionStatus
		{
			get { return EConnectionStatus.NotConnected; }
		}

		public virtual string ConnectionStatusString
		{
			get { return "Not connected"; }
		}

		public virtual string ConnectionStatusDescription
		{
			get { return "The native feed engine of this kit is not available."; }
		}

		public event ConnectionStatusChangedEvent ConnectionStatusChanged
		{
			add { }
			remove { }
		}

		public virtual void Dispose()
		{
		}

		/// <summary>
		/// The stand-in hands out no news bodies, so it has none to forget.
		/// </summary>
		internal void NewsBodyRemoved(ESignalNewsBody body)
		{
		}

		/// <summary>
		/// The stand-in keeps no exchange time-zone offsets, so there is no entry to remove.
		/// </summary>
		public void RemoveExchangeTimeZoneOffset(string exchangeName)
		{
		}
	}
}
