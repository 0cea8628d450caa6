namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="forwardanalysis.dataseries.series.datarequest.datadirect.ze.com")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum forwardContractAnalysisType {

        /// <remarks/>
        Contract_Average,

        /// <remarks/>
        Contract_Max,

        /// <remarks/>
        Contract_Min,

        /// <remarks/>
        Contract_Count,

        /// <remarks/>
        Contract_Stdev,

        /// <remarks/>
        Contract_Variance,
    }
}
