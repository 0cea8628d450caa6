/*
 * COM dispatch interface for logging on and off with a user name and password, reading the login
 * state, proposing a symbol, and getting or setting the user id. Every call is late-bound through
 * IDispatch. Every string crosses as a BSTR, so interop allocates and frees a native string on
 * each call.
 */
namespace DradaLix {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Dispatch interface: calls are bound by DispId, so the ids, not the member order, must match
    /// the control.
    /// </summary>
    [ComImport()]
    [Guid("EE53F4C9-6E5B-4635-A8EC-506790884C1B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _DCQGTraderXCommon {
        
        /// <summary>
        /// InternalCall with the Runtime code type means there is no managed body: COM interop
        /// forwards the call to the object behind the interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1)]
        void Logon([In(), MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string userName, [In(), MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string password);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(2)]
        void Logoff();
        
        /// <summary>
        /// State has only a getter, so managed code can read the login state but never set it.
        /// </summary>
        [DispId(3)]
        [ComAliasName("DradaLix.eLoginState")]
        eLoginState State {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: ComAliasName("DradaLix.eLoginState")]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(4)]
        void ProposeSymbol([MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string symbol);
        
        /// <summary>
        /// Unlike State, UserId can be both read and written, and the value is marshalled as a BSTR
        /// in both directions.
        /// </summary>
        [DispId(5)]
        string UserId {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In()]
            [param: MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
    }
}
