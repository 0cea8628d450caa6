namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="aggregation.dataseries.series.datarequest.datadirect.ze.com")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum cumulativeInterval {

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

        /// <remarks/>
        Entire_Date_Range,
    }
}
