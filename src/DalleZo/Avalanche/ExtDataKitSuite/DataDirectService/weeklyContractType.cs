namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="forwardanalysis.dataseries.series.datarequest.datadirect.ze.com")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum weeklyContractType {

        /// <remarks/>
        Weekday_Mon_Fri,

        /// <remarks/>
        Weekend_Sat_Sun,

        /// <remarks/>
        Week_Sun_Mon,

        /// <remarks/>
        Weekk_Sun_Tue,

        /// <remarks/>
        Week_Sun_wed,

        /// <remarks/>
        Week_Sun_THU,

        /// <remarks/>
        Week_Sun_Fri,

        /// <remarks/>
        Week_Sun_Sat,

        /// <remarks/>
        Week_Mon_Tue,

        /// <remarks/>
        Week_Mon_Wed,

        /// <remarks/>
        Week_Mon_Thu,

        /// <remarks/>
        Week_Mon_Sat,

        /// <remarks/>
        Week_Mon_Sun,

        /// <remarks/>
        Week_Tue_Wed,

        /// <remarks/>
        Week_Tue_Thu,

        /// <remarks/>
        Week_Tue_Fri,

        /// <remarks/>
        Week_Tue_Sat,

        /// <remarks/>
        Week_Tue_Sun,

        /// <remarks/>
        Week_Tue_Mon,

        /// <remarks/>
        Week_Wed_Thu,

        /// <remarks/>
        Week_Wed_Fri,

        /// <remarks/>
        Week_Wed_Sat,

        /// <remarks/>
        Week_Wed_Sun,

        /// <remarks/>
        Week_Wed_Mon,

        /// <remarks/>
        Week_Wed_Tue,

        /// <remarks/>
        Week_Thu_Fri,

        /// <remarks/>
        Week_Thu_Sat,

        /// <remarks/>
        Week_Thu_Sun,

        /// <remarks/>
        Week_Thu_Mon,

        /// <remarks/>
        Week_Thu_Tue,

        /// <remarks/>
        Week_Thu_Wed,

        /// <remarks/>
        Week_Fri_Sat,

        /// <remarks/>
        Week_Fri_Sun,

        /// <remarks/>
        Week_Fri_Mon,

        /// <remarks/>
        Week_Fri_Tue,

        /// <remarks/>
        Week_Fri_Wed,

        /// <remarks/>
        Week_Fri_Thu,

        /// <remarks/>
        Week_Sat_Mon,

        /// <remarks/>
        Week_Sat_Tue,

        /// <remarks/>
        Week_Sat_Wed,

        /// <remarks/>
        Week_Sat_Thu,

        /// <remarks/>
        Week_Sat_Fri,
    }
}
