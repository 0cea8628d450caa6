namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="contractconversion.dataseries.series.datarequest.datadirect.ze.com")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum dailyContractType {

        /// <remarks/>
        Previous_Day,

        /// <remarks/>
        Same_Day,

        /// <remarks/>
        Next_Day,
    }
}
