using System.Xml.Serialization;

namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://service.datadirect.ze.com/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum order {

        /// <remarks/>
        ASCENDING,

        /// <remarks/>
        DESCENDING,
    }
}
