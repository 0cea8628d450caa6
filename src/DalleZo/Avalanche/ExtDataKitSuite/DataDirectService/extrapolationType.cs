namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="extrapolation.dataseries.series.datarequest.datadirect.ze.com")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum extrapolationType {

        /// <remarks/>
        Converge_to_Target,

        /// <remarks/>
        Increment_by_Value,

        /// <remarks/>
        Increment_by_Percentage,

        /// <remarks/>
        Decrement_by_Value,

        /// <remarks/>
        Decrement_by_Percentage,
    }
}
