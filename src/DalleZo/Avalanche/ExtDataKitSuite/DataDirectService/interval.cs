using System.Xml.Serialization;

namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="options.datarequest.datadirect.ze.com")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum interval {

        /// <remarks/>
        Minute,

        /// <remarks/>
        Five_Minutes,

        /// <remarks/>
        Ten_Minutes,

        /// <remarks/>
        Fifteen_Minutes,

        /// <remarks/>
        Thirty_Minutes,

        /// <remarks/>
        Hourly,

        /// <remarks/>
        Daily,

        /// <remarks/>
        Weekly,

        /// <remarks/>
        Monthly,

        /// <remarks/>
        Quarterly,

        /// <remarks/>
        Annual,
    }
}
