namespace DradaLix {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The trading control's coclass interface: its dispatch members and its Log event, created
    /// as QUAREVIATraderXCommonClass.
    /// </summary>
    [ComImport()]
    [Guid("EE53F4C9-6E5B-4635-A8EC-506790884C1B")]
    [CoClass(typeof(QUAREVIATraderXCommonClass))]
    public interface QUAREVIATraderXCommon : _DCQGTraderXCommon, _DCQGTraderXCommonEvents_Event {
    }
}
