// Stand-in for the trading platform's component framework (QUAREVIA.Trader.Core.ComponentFramework
// and Core.Config): the UI synchronisation context, a registry of components by interface, the
// path provider contract and the install folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace QUAREVIA.Trader.Core.ComponentFramework
{
	public static class Synchronizer
	{
		/// <summary>
		/// The UI thread's context; work posted here runs on that thread.
		/// </summary>
		public static SynchronizationContext Context;
	}

	/// <summary>
	/// The registered component for the interface T.
	/// </summary>
	public static class ComponentHome<T> where T: class
	{
		private static T ourComponent;

		public static T GetComponent()
		{
			if (ourComponent == null)
				throw new InvalidOperationException("No component registered for " + typeof(T).FullName);
			return ourComponent;
		}

		internal static void Register(T component)
		{
			ourComponent = component;
		}
	}

	public static class ComponentManager
	{
		/// <summary>
		/// Registers the default components: the one-time password provider and the connection
		/// status monitor (which never reports, as the stand-in never connects).
		/// </summary>
		public static void LoadDefault()
		{
			ComponentHome<QUAREVIA.Trader.DataAccess.OneTimePassword.IOneTimePasswordProvider>.Register(new QUAREVIA.Trader.DataAccess.OneTimePassword.OneTimePasswordProvider());
			ComponentHome<QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState.IConnectionStatusMonitor>.Register(new QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState.ConnectionStatusMonitor());
		}
	}

	/// <summary>
	/// Where the component keeps its logs and settings.
	/// </summary>
	public interface IPathProvider
	{
		string LogFilesFolder { get; }
		string SettingsFolder { get; }
	}
}

namespace QUAREVIA.Trader.Core.Config
{
	public static class Configuration
	{
		/// <summary>
		/// The folder of the trading component's assembly.
		/// </summary>
		public static string GetAssemblyPath()
		{
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}
	}
}
