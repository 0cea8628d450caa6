namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="subanalytic.series.datarequest.datadirect.ze.com")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum volatilityUnit {

        /// <remarks/>
        Lognormal_Volatility,

        /// <remarks/>
        Volatility_To_Moving_Average_Ratio,
    }
}
