namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="interpolation.dataseries.series.datarequest.datadirect.ze.com")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum interpolationType {

        /// <remarks/>
        Previous,

        /// <remarks/>
        Next,

        /// <remarks/>
        Average,

        /// <remarks/>
        Moving_Average,
    }
}
