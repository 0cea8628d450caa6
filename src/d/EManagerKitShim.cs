/*
 * Connects the kit's managed events to native structures reached through raw pointers. A
 * time-series listener passes bar and chunk events for one native bar set on to Module1 routines.
 * A symbol collection keeps one holder per symbol; each holder watches that symbol's format
 * definition and releases it when the symbol is removed. A quote listener passes record field
 * changes on to a native quote shim. A process-wide stack of handlers runs them under a lock when
 * the app domain unloads or the process exits, and fixed-layout structs describe native memory.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DalleZo.Avalanche;
using DalleZo.Avalanche.BarSuite;
using DalleZo.Avalanche.ChannelSuite;
using DalleZo.Avalanche.CopyrightSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.LiveOrderSuite;
using DalleZo.Avalanche.LMAXSupport;
using DalleZo.Avalanche.PortfolioPerformanceReportSuite;
using DalleZo.Avalanche.QuotesSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.StreamerSuite;
using DalleZo.Avalanche.SystemSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TradeDataSuite;
using DalleZo.Avalanche.TradingMessageSuite;
using DalleZo.Avalanche.UserSuite;
using DalleZo.Avalanche.VXIndexTrackerSuite;
using DalleZo.Utility;
using DalleZo.Utility.CallbackManagers;

namespace d
{
    internal class MyListenerShim : RandomAccessTimeSeriesListener
    {
        /// <summary>
        /// The listener does not own this pointer, but every event reads it, so the bar set must
        /// stay valid for as long as events can arrive.
        /// </summary>
        unsafe private BarSetShim* myBarSet;
        public unsafe MyListenerShim(BarSetShim* barSet)
        {
            this.myBarSet = barSet;
        }

        public unsafe override void OnBarAdded(DateTime t)
        {
            // Added and changed bars make the same call with only the bar time, so the receiver
            // cannot tell a new bar from an updated one.
            Module1.th(myBarSet, t);
        }

        public unsafe override void OnBarChanged(DateTime t)
        {
            Module1.th(myBarSet, t);
        }

        public unsafe override void OnChunkReceived()
        {
            BarSetShim* barSet = myBarSet;
            // Passes the address of the notifier embedded in the bar set, together with the same
            // bar set viewed as an IBarSet.
            Module1.rz(&barSet->notifier, (IBarSet*)barSet);
        }

        public unsafe override void OnAllChunksReceived()
        {
            BarSetShim* barSet = myBarSet;
            // The flag is set before the final notification, so code reached through it already
            // sees the bar set as finished.
            barSet->isFinished = true;
            Module1.sa(&barSet->notifier, (IBarSet*)barSet);
        }
    }
}

namespace NativeLayouts
{
    /// <summary>
    /// buffer and firstChar share offset 0, so the same bytes hold either a short inline string or
    /// a heap pointer; capacity tells which one is in use.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 28)]
    internal struct StringBuffer
    {
        [FieldOffset(0)] private int buffer;
        [FieldOffset(0)] private short firstChar;
        [FieldOffset(16)] private uint length;
        [FieldOffset(20)] private uint capacity;

        public static unsafe void InitializeRange(StringBuffer* first, StringBuffer* last)
        {
            // Only the first element is set to the empty inline state (capacity 7, length 0,
            // terminator zero) before the whole range is passed on with 0 and uint.MaxValue.
            first->capacity = 7u;
            first->length = 0u;
            first->firstChar = 0;
            Module1.ve(first, last, 0u, uint.MaxValue);
        }

        public static unsafe void Release(StringBuffer* target)
        {
            // Memory is freed only for heap storage: capacity 15 is deleted, capacity 7 is not.
            // Afterwards the fields are reset to the empty inline state, so a second Release frees
            // nothing.
            if (target->capacity > 7u) Module1.delete(target->buffer);
            target->capacity = 7u;
            target->length = 0u;
            target->firstChar = 0;
        }
    }

    internal struct PairIterator
    {
        public static unsafe void ConstructRange(PairIterator* first, PairIterator* last)
        {
        }
    }

    internal struct ChunkCursor
    {
        public static unsafe void ConstructCursor(ChunkCursor* first, ChunkCursor* last)
        {
        }
    }

    internal struct DequeBlock
    {
        public static unsafe void ConstructBlock(DequeBlock* first, DequeBlock* last)
        {
        }
    }
}

internal partial class LiveFormatDefHolder : IDisposable
{
    private LiveFormatDef myFormatDef;
    private string mySymbol;
    private unsafe KitEManager* myKitEManager;
    public unsafe LiveFormatDefHolder(string symbol, LiveFormatDef fd, KitEManager* kitEManager)
    {
        this.myFormatDef = fd;
        this.mySymbol = symbol;
        this.myKitEManager = kitEManager;
        // Subscribes at construction. Dispose can remove the handler with a new delegate because
        // delegates with the same target and method compare equal.
        fd.FormatDefChanged += new FormatDefChanged(OnFormatDefChanged);
    }

    public virtual void Dispose()
    {
        myFormatDef.FormatDefChanged -= new FormatDefChanged(OnFormatDefChanged);
        // Each Dispose also drops one reference, so disposing the same holder twice would
        // decrement the count twice.
        myFormatDef.DecrementRefCount();
    }

    public LiveFormatDef GetFormatDef()
    {
        return myFormatDef;
    }
}

internal class SymbolMarketInfoCollection
{
    /// <summary>
    /// Maps each symbol string to its LiveFormatDefHolder.
    /// </summary>
    private System.Collections.Hashtable myFormatDefHolders;
    private Kit myKit;
    private unsafe KitEManager* myKitEManager;
    public unsafe SymbolMarketInfoCollection(Kit kit, KitEManager* kitEManager)
    {
        this.myFormatDefHolders = new System.Collections.Hashtable();
        this.myKit = kit;
        this.myKitEManager = kitEManager;
    }

    public unsafe void AddSymbol(string symbol)
    {
        // The kit must implement SymbolInfoFacet; otherwise the cast gives null and the next call
        // fails.
        var kitFacet = this.myKit as SymbolInfoFacet;
        LiveFormatDef fd = kitFacet.GetFormatDefFor(new SymbolName(symbol));
        var st2 = new LiveFormatDefHolder(symbol, fd, myKitEManager);
        // Hashtable.Add throws ArgumentException for a symbol that is already present, so a symbol
        // must be removed before it is added again.
        myFormatDefHolders.Add(symbol, st2);
    }

    public void RemoveSymbol(string symbol)
    {
        (myFormatDefHolders[symbol] as LiveFormatDefHolder).Dispose();
        myFormatDefHolders.Remove(symbol);
    }

    public LiveFormatDef GetFormatDef(string symbol)
    {
        // The Hashtable indexer returns null for a missing key, so an unknown symbol makes this
        // method return null.
        var x = (myFormatDefHolders[symbol] as LiveFormatDefHolder);
        if (x != null) return x.GetFormatDef();
        return null;
    }
}

namespace NativeLayouts
{
    internal struct GuardBlock
    {
        public static unsafe void ConstructGuard(GuardBlock* first, GuardBlock* last)
        {
        }
    }
}

internal partial class QuoteShimListener
{
    unsafe private QuoteShim* myShim;
    public unsafe QuoteShimListener(QuoteShim* shim)
    {
        this.myShim = shim;
    }

    public unsafe void OnFieldsChanged(Record record, RecordField[] changedFields)
    {
        Module1.ahg(myShim, record, changedFields);
    }

    /// <summary>
    /// Unhook must receive the same record that was hooked, because the handlers are removed from
    /// that record's events.
    /// </summary>
    public void HookEvents(Record record)
    {
        record.FieldsChangedEvent += new FieldsChangedDelegate(OnFieldsChanged);
        record.StatusChangedEvent += new StatusChanged(OnStatusChanged);
    }

    public void UnhookEvents(Record record)
    {
        record.FieldsChangedEvent -= new FieldsChangedDelegate(OnFieldsChanged);
        record.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
    }
}

namespace c
{
    using System.Collections.Generic;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.Serialization;
    using System.Security;

    /// <summary>
    /// Inherits Stack, so handlers are enumerated in reverse order of registration: the last one
    /// added runs first.
    /// </summary>
    internal class ModuleUninitializer : System.Collections.Stack
    {
        private static System.Object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        internal void AddHandler(System.EventHandler handler)
        {
            bool lockTaken = false;
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                // lockTaken records whether the lock was really acquired, so the finally block
                // exits the monitor only in that case.
                System.Threading.Monitor.Enter(@lock, ref lockTaken);
                // The handler is prepared before it is stored, ahead of the unload path that will
                // invoke it.
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally { if (lockTaken) System.Threading.Monitor.Exit(@lock); }

        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock must exist before the instance is created, because the instance can then
            // receive AddHandler calls and unload events that use it.
            @lock = new System.Object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            System.EventHandler e = new System.EventHandler(SingletonDomainUnload);
            // The same delegate is attached to both DomainUnload and ProcessExit.
            System.AppDomain.CurrentDomain.DomainUnload += e;
            System.AppDomain.CurrentDomain.ProcessExit += e;
        }

        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(object source, System.EventArgs arguments)
        {
            bool lockTaken = false;
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                System.Threading.Monitor.Enter(@lock, ref lockTaken);
                System.Collections.IEnumerator enumerator = GetEnumerator();
                try
                {
                    // Each stored handler is called with the unload event's own source and
                    // arguments while the lock is held.
                    while (enumerator.MoveNext()) { ((System.EventHandler)enumerator.Current).Invoke(source, arguments); }
                }
                finally { System.IDisposable disposable = enumerator as System.IDisposable; if (disposable != null) { disposable.Dispose(); } }
            }
            finally { if (lockTaken) System.Threading.Monitor.Exit(@lock); }
        }
    }

    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : System.Exception
    {
        /// <summary>
        /// Protected serialization constructor, which lets the exception be rebuilt from
        /// SerializationInfo in line with its Serializable attribute.
        /// </summary>
        protected OpenMPWithMultipleAppdomainsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public OpenMPWithMultipleAppdomainsException() : base()
        {
        }
    }
}
