using System.Xml.Serialization;

namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="contractconversion.dataseries.series.datarequest.datadirect.ze.com")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum balanceOfPeriod {

        /// <remarks/>
        Quarter,

        /// <remarks/>
        Season,

        /// <remarks/>
        UK_Season,

        /// <remarks/>
        Power_Season,

        /// <remarks/>
        Annual,
    }
}
