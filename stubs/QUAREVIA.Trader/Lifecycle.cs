// Stand-in for the trading platform's lifecycle services (QUAREVIA.Trader.Services.Lifecycle and
// its ComApi and Utility parts): the sign-in states, the controller contract the host drives, and
// the UI synchronisation set-up.
using System;
using System.Threading;
using System.Windows.Forms;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Services.Lifecycle
{
	public enum LogonState
	{
		NotAuthenticated,
		TraderAuthenticated,
		LoggedOn,
		LoggingOff
	}

	public enum ApplicationMode
	{
		DataAccessLayer
	}

	/// <summary>
	/// Sign-in and sign-out of the trading component.
	/// </summary>
	public interface IApplicationLifecycleController
	{
		event Action<string> LocalizedMessageReceived;
		LogonState LogonState { get; }
		string ClientId { get; set; }
		void Logon(string userName, string password);
		bool Logoff(bool isForcedLogoff);
	}
}

namespace QUAREVIA.Trader.Services.Lifecycle.ComApi
{
	/// <summary>
	/// Menu actions of the trading platform's COM interface.
	/// </summary>
	public interface IComApiMenuHandler
	{
	}
}

namespace QUAREVIA.Trader.Services.Lifecycle.Utility
{
	public static class SynchronizerHelper
	{
		/// <summary>
		/// Takes the UI thread's WinForms context as Synchronizer.Context, creating one when the
		/// thread has none yet.
		/// </summary>
		public static void InitializeFromWinFormsContext()
		{
			SynchronizationContext current = SynchronizationContext.Current;
			Synchronizer.Context = current is WindowsFormsSynchronizationContext ? current : new WindowsFormsSynchronizationContext();
		}
	}
}
