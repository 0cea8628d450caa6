/*
 * Wraps the creatable COM trader control so managed code can create it with new and call it
 * directly. Every member is extern: the runtime forwards each call to the COM object and marshals
 * strings as BSTRs. The public members carry dispatch ids 1 to 5. The explicit ICQGTraderCtrl
 * members route calls made through that interface to its own slots. The Log event is tied to the
 * control's outgoing event interface.
 */
namespace DradaLix {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    /// <summary>
    /// The source interface list is a null-separated string ending in a double null; its single
    /// name is the interface whose Log calls feed the Log event.
    /// </summary>
    [ComImport()]
    [ComSourceInterfaces("DradaLix._DCQGTraderXCommonEvents\0\0")]
    [ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
    [Guid("DE435309-78EC-4D7C-B79A-C0F1C4EDE719")]
    public class QUAREVIATraderXCommonClass : _DCQGTraderXCommon, QUAREVIATraderXCommon, _DCQGTraderXCommonEvents_Event, ICQGTraderCtrl {
        
        /// <summary>
        /// Dispatch ids pick the member for callers that go through IDispatch, so each id here must
        /// match the one the control uses.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1)]
        public virtual extern void Logon([In(), MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string userName, [In(), MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string password);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(2)]
        public virtual extern void Logoff();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(4)]
        public virtual extern void ProposeSymbol([MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string symbol);
        
        /// <summary>
        /// Read-only here; the value is one of the four eLoginState states.
        /// </summary>
        [DispId(3)]
        [ComAliasName("DradaLix.eLoginState")]
        public virtual extern eLoginState State {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: ComAliasName("DradaLix.eLoginState")]
            get;
        }
        
        [DispId(5)]
        public virtual extern string UserId {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In()]
            [param: MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// The runtime handles adding and removing handlers, connecting to the control's event
        /// source so each log message arrives as a call to the delegate.
        /// </summary>
        public virtual extern event _DCQGTraderXCommonEvents_LogEventHandler Log;
        
        /// <summary>
        /// Sits alongside the public Logon so that a call made through an ICQGTraderCtrl reference
        /// uses that interface's slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        extern void global::DradaLix.ICQGTraderCtrl.Logon([In(), MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string userName, [In(), MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string password);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        extern void global::DradaLix.ICQGTraderCtrl.Logoff();
        
        [ComAliasName("DradaLix.eLoginState")]
        extern eLoginState global::DradaLix.ICQGTraderCtrl.State {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: ComAliasName("DradaLix.eLoginState")]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        extern void global::DradaLix.ICQGTraderCtrl.ProposeSymbol([In(), MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string symbol);
        
        extern string global::DradaLix.ICQGTraderCtrl.UserId {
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
