/*
 * Host-facing contract that adds synchronous logoff, symbol proposal, and connection, help, load
 * and initialization events to the lifecycle controller.
 */
using System;
using QUAREVIA.Trader.Services.Lifecycle;

namespace QUAREVIA.Trader.ComponentController
{
    public interface ITraderControl : IApplicationLifecycleController
    {
        void SyncLogoff();

        void ProposeSymbol(string symbol);

        event Action<string> ConnectionStatusChanged;

        event Action HelpRequested;

        event Action LoadCompleted;

        event Action Initialized;
    }
}
