/*
 * Describes the dispatch-only interface the control calls to send log text. It also declares the
 * delegate type that a managed Log handler must match.
 */
namespace DradaLix {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    [ComImport()]
    [Guid("5B16CF12-E053-43E7-B875-F61D7F03856C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _DCQGTraderXCommonEvents {
        
        /// <summary>
        /// The control invokes this by dispatch id 105, so the id must not change.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(105)]
        [PreserveSig()]
        void Log([MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string pValue);
    }
    
    [ComVisible(false)]
    public delegate void _DCQGTraderXCommonEvents_LogEventHandler([MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string pValue);
}
