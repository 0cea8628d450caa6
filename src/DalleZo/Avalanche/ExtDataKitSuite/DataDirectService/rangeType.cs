namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="dateoption.options.datarequest.datadirect.ze.com")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum rangeType {

        /// <remarks/>
        Dynamic_Dates,

        /// <remarks/>
        Dynamic_End_Date,

        /// <remarks/>
        Constant_Dates,

        /// <remarks/>
        Last_Whole_Week_Mon_Sun,

        /// <remarks/>
        Last_Whole_Month,

        /// <remarks/>
        Last_6_Months,

        /// <remarks/>
        Last_Whole_Year,

        /// <remarks/>
        Rolling_Yesterday,

        /// <remarks/>
        Rolling_7_Days,

        /// <remarks/>
        Rolling_30_Days,

        /// <remarks/>
        Rolling_6_Months,

        /// <remarks/>
        Rolling_9_Months,

        /// <remarks/>
        Rolling_365_Days,

        /// <remarks/>
        Current_Day,

        /// <remarks/>
        Current_Week,

        /// <remarks/>
        Current_Month,

        /// <remarks/>
        Current_Quarter,

        /// <remarks/>
        Current_Year,

        /// <remarks/>
        Current_Whole_Week,

        /// <remarks/>
        Current_Whole_Month,

        /// <remarks/>
        Current_Whole_Quarter,

        /// <remarks/>
        Current_Whole_Year,

        /// <remarks/>
        First_Quarter,

        /// <remarks/>
        Second_Quarter,

        /// <remarks/>
        Third_Quarter,

        /// <remarks/>
        Fourth_Quarter,
    }
}
