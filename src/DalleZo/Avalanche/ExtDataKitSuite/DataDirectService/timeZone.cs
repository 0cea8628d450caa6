namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="options.datarequest.datadirect.ze.com")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    public enum timeZone {

        /// <remarks/>
        IGNORED,

        /// <remarks/>
        GMT_MINUS_12,

        /// <remarks/>
        GMT_MINUS_11,

        /// <remarks/>
        GMT_MINUS_10,

        /// <remarks/>
        GMT_MINUS_9,

        /// <remarks/>
        GMT_MINUS_8,

        /// <remarks/>
        GMT_MINUS_7,

        /// <remarks/>
        GMT_MINUS_6,

        /// <remarks/>
        GMT_MINUS_5,

        /// <remarks/>
        GMT_MINUS_4,

        /// <remarks/>
        GMT_MINUS_3,

        /// <remarks/>
        GMT_MINUS_2,

        /// <remarks/>
        GMT_MINUS_1,

        /// <remarks/>
        GMT,

        /// <remarks/>
        GMT_PLUS_1,

        /// <remarks/>
        GMT_PLUS_2,

        /// <remarks/>
        GMT_PLUS_3,

        /// <remarks/>
        GMT_PLUS_4,

        /// <remarks/>
        GMT_PLUS_5,

        /// <remarks/>
        GMT_PLUS_6,

        /// <remarks/>
        GMT_PLUS_7,

        /// <remarks/>
        GMT_PLUS_8,

        /// <remarks/>
        GMT_PLUS_9,

        /// <remarks/>
        GMT_PLUS_10,

        /// <remarks/>
        GMT_PLUS_11,

        /// <remarks/>
        GMT_PLUS_12,
    }
}
