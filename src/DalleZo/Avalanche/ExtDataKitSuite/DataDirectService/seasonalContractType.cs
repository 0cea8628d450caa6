namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="contractconversion.dataseries.series.datarequest.datadirect.ze.com")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum seasonalContractType {

        /// <remarks/>
        Summer,

        /// <remarks/>
        Winter,

        /// <remarks/>
        UK_Summer,

        /// <remarks/>
        UK_Winter,

        /// <remarks/>
        Power_Spring,

        /// <remarks/>
        Power_Summer,

        /// <remarks/>
        Power_Winter,
    }
}
