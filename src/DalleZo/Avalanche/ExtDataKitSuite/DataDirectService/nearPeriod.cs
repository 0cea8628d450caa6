namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="contractconversion.dataseries.series.datarequest.datadirect.ze.com")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum nearPeriod {

        /// <remarks/>
        Month,

        /// <remarks/>
        January,

        /// <remarks/>
        February,

        /// <remarks/>
        March,

        /// <remarks/>
        April,

        /// <remarks/>
        May,

        /// <remarks/>
        June,

        /// <remarks/>
        July,

        /// <remarks/>
        August,

        /// <remarks/>
        September,

        /// <remarks/>
        October,

        /// <remarks/>
        November,

        /// <remarks/>
        December,

        /// <remarks/>
        Quarterly_Averages,

        /// <remarks/>
        Q1,

        /// <remarks/>
        Q2,

        /// <remarks/>
        Q3,

        /// <remarks/>
        Q4,

        /// <remarks/>
        Seasonal_Averages,

        /// <remarks/>
        Summer,

        /// <remarks/>
        Winter,

        /// <remarks/>
        UK_Season,

        /// <remarks/>
        UK_Summer,

        /// <remarks/>
        UK_Winter,

        /// <remarks/>
        Power_Season,

        /// <remarks/>
        Power_Spring,

        /// <remarks/>
        Power_Summer,

        /// <remarks/>
        Power_Winter,

        /// <remarks/>
        Annual_Averages,
    }
}
