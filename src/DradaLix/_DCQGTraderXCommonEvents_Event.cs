namespace DradaLix {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The control's event interface as a managed event; subscriptions go through the connection
    /// point of _DCQGTraderXCommonEvents by way of the event provider.
    /// </summary>
    [ComVisible(false)]
    [ComEventInterface(typeof(_DCQGTraderXCommonEvents), typeof(_DCQGTraderXCommonEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _DCQGTraderXCommonEvents_Event {
        
        event _DCQGTraderXCommonEvents_LogEventHandler Log;
    }
}
