// Stand-in for the trading platform's data access parts (QUAREVIA.Trader.DataAccess.*): the
// one-time password provider, the connection status monitor and the update check result. No
// trading server is reached.
using System;

namespace QUAREVIA.Trader.DataAccess.OneTimePassword
{
	public interface IOneTimePasswordProvider
	{
		/// <summary>
		/// The handler asks the user for a one-time password (given the prompt) and returns it, or
		/// null when cancelled.
		/// </summary>
		void RegisterRequestHandler(Func<string, string> handler);
	}

	internal class OneTimePasswordProvider: IOneTimePasswordProvider
	{
		private Func<string, string> myHandler;

		public void RegisterRequestHandler(Func<string, string> handler)
		{
			myHandler = handler;
		}
	}
}

namespace QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState
{
	public class ConnectionStatusEventArgs: EventArgs
	{
		private readonly object myConnectionQualityInfo;

		public ConnectionStatusEventArgs(object connectionQualityInfo)
		{
			myConnectionQualityInfo = connectionQualityInfo;
		}

		public object ConnectionQualityInfo
		{
			get { return myConnectionQualityInfo; }
		}
	}

	public interface IConnectionStatusMonitor
	{
		event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
	}

	/// <summary>
	/// Never connected, so it never reports a change.
	/// </summary>
	internal class ConnectionStatusMonitor: IConnectionStatusMonitor
	{
		public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged
		{
			add { }
			remove { }
		}
	}
}

namespace QUAREVIA.Trader.DataAccess.SCWebService
{
	/// <summary>
	/// The answer of an update check.
	/// </summary>
	public class CheckForUpdateResult
	{
	}
}
