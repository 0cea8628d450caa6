using System.Xml.Serialization;

namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="options.datarequest.datadirect.ze.com")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum observeDST {

        /// <remarks/>
        MERGED,

        /// <remarks/>
        YES,

        /// <remarks/>
        NO,
    }
}
