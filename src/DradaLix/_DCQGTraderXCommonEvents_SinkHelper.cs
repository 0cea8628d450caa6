/*
 * Receives the control's Log calls and passes the text on to the single delegate it holds.
 */
namespace DradaLix {
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _DCQGTraderXCommonEvents_SinkHelper : _DCQGTraderXCommonEvents {
        
        public _DCQGTraderXCommonEvents_LogEventHandler m_LogDelegate;
        
        public int m_dwCookie;
        
        /// <summary>
        /// With no delegate set, the message is dropped and no error is raised.
        /// </summary>
        public void Log(string a) {
            if ((m_LogDelegate != null)) {
                m_LogDelegate(a);
            }
        }
        
        internal _DCQGTraderXCommonEvents_SinkHelper() {
            m_dwCookie = 0;
            m_LogDelegate = null;
        }
    }
}
