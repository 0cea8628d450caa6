namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="aggregation.dataseries.series.datarequest.datadirect.ze.com")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum cumulativeType {

        /// <remarks/>
        Average,

        /// <remarks/>
        Count,

        /// <remarks/>
        Cumulative_Distribution,

        /// <remarks/>
        Dense_Rank,

        /// <remarks/>
        First,

        /// <remarks/>
        Last,

        /// <remarks/>
        Maximum,

        /// <remarks/>
        Minimum,

        /// <remarks/>
        Ntile,

        /// <remarks/>
        Percent_Rank,

        /// <remarks/>
        Rank,

        /// <remarks/>
        Ratio_to_Report,

        /// <remarks/>
        Row_Number,

        /// <remarks/>
        Standard_Deviation,

        /// <remarks/>
        Sum,

        /// <remarks/>
        Variance,
    }
}
