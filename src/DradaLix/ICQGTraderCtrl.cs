/*
 * Declares the COM interface through which managed code drives the trader control: log on with a
 * user name and password, log off, read the login state, propose a symbol, and get or set the user
 * id. The interface is based on IUnknown, so the runtime calls each member by its slot in
 * declaration order. Members must therefore keep their order. Every string crosses as a BSTR.
 */
namespace DradaLix {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    [ComImport()]
    [Guid("B48390D1-B83E-4644-8A73-CCEAF0E206DD")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICQGTraderCtrl {
        
        /// <summary>
        /// State can report LoggingOn as well as LoggedOn, so read it rather than assume the logon
        /// has finished when this returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Logon([In(), MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string userName, [In(), MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string password);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Logoff();
        
        [DispId(1610678274)]
        [ComAliasName("DradaLix.eLoginState")]
        eLoginState State {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: ComAliasName("DradaLix.eLoginState")]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ProposeSymbol([In(), MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string symbol);
        
        [DispId(1610678276)]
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
