namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="aggregation.dataseries.series.datarequest.datadirect.ze.com")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum aggregationType {

        /// <remarks/>
        Average,

        /// <remarks/>
        Count,

        /// <remarks/>
        Distinct_Count,

        /// <remarks/>
        Maximum,

        /// <remarks/>
        Minimum,

        /// <remarks/>
        Standard_Deviation,

        /// <remarks/>
        Sum,

        /// <remarks/>
        Variance,
    }
}
