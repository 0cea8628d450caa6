namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="subanalytic.series.datarequest.datadirect.ze.com")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum correlationType {

        /// <remarks/>
        Levels,

        /// <remarks/>
        Percentage_Returns,

        /// <remarks/>
        Log_Returns,
    }
}
