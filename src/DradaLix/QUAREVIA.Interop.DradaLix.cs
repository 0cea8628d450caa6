/*
 * Bridges COM connection-point events to .NET delegates for the Log event. The constructor only
 * stores the connection point container. The first subscription calls Init, which finds the
 * connection point and creates the sink list. Each add advises a new sink that holds the handler,
 * and each remove unadvises one matching sink. Removing the last sink releases the connection
 * point and clears both fields, so a later add runs Init again.
 */
namespace DradaLix
{
    /// <summary>
    /// EventProvider class for _DCQGTraderXCommonEvents
    /// </summary>
    internal sealed partial class _DCQGTraderXCommonEvents_EventProvider : _DCQGTraderXCommonEvents_Event, System.IDisposable
    {
        /// <summary>
        /// Manager that controls connection points.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// List of _DCQGTraderXCommonEvents_SinkHelper instances.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Connection point for _DCQGTraderXCommonEvents events.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Finds the connection point on the stored container by a fixed interface GUID and starts
        /// an empty sink list, replacing any earlier one.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pCP = null;
            System.Guid TempGUID;
            TempGUID = new System.Guid(new byte[] { 18, 207, 22, 91, 83, 224, 231, 67, 184, 117, 246, 29, 127, 3, 133, 108 });
            m_ConnectionPointContainer.FindConnectionPoint(ref TempGUID, out pCP);
            m_ConnectionPoint = pCP;
            m_aEventSinkHelpers = new System.Collections.ArrayList();

        }

        /// <summary>
        /// Subscribe to and unsubscribe from the Log event.
        /// </summary>
        public event _DCQGTraderXCommonEvents_LogEventHandler Log
        {
        add
        {
            _DCQGTraderXCommonEvents_SinkHelper EventSink_Helper;
            int cookie = 0;
            // Locking on this makes the lazy Init, the Advise call and the list update happen
            // together, so concurrent add and remove calls cannot interleave.
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                // Each subscription gets its own sink and Advise cookie, so adding the same
                // handler twice gives two sinks, and each needs its own remove.
                EventSink_Helper = new _DCQGTraderXCommonEvents_SinkHelper();
                m_ConnectionPoint.Advise(EventSink_Helper, out cookie);
                EventSink_Helper.m_dwCookie = cookie;
                EventSink_Helper.m_LogDelegate = value;
                m_aEventSinkHelpers.Add(EventSink_Helper);
            }
        }
        remove
        {
            int savedSize;
            int i;
            lock (this)
            {
                if (m_aEventSinkHelpers != null)
                {
                    savedSize = m_aEventSinkHelpers.Count;
                    for (i = 0; i < savedSize; i++)
                    {
                        _DCQGTraderXCommonEvents_SinkHelper helper = (_DCQGTraderXCommonEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Only the first sink whose delegate equals the one being removed is
                        // unadvised; a handler that was never added changes nothing.
                        if (helper.m_LogDelegate != null && helper.m_LogDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            // savedSize is the count taken before RemoveAt, so a value of 1 means
                            // the list is now empty.
                            if (savedSize == 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="cpc">A connection point manager.</param>
        public _DCQGTraderXCommonEvents_EventProvider(System.Object cpc)
        {
            // The cast throws InvalidCastException if cpc does not implement
            // IConnectionPointContainer; no connection point is looked up until the first add.
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)cpc;
        }
        /// <summary>
        /// Dispose resources.
        /// </summary>
        public void Dispose()
        {
            System.GC.SuppressFinalize(this);
        }
    }
}
