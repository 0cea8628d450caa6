/*
 * Declares the control's login states, numbered 0 to 3; both enums carry identical names and
 * values, so casting between them keeps each meaning.
 */
namespace DradaLix {
    using System.Runtime.InteropServices.ComTypes;
    
    
    public enum __MIDL___MIDL_itf_QUAREVIATraderXCommon_0000_0000_0001 {
        
        LoggedOn = 0,
        
        LoggingOn = 1,
        
        LoggedOff = 2,
        
        LoggingOff = 3,
    }
    
    public enum eLoginState {
        
        LoggedOn = 0,
        
        LoggingOn = 1,
        
        LoggedOff = 2,
        
        LoggingOff = 3,
    }
}
