namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://base.datadirect.ze.com/")]
    public partial class labelValue {
        
        private dataType valueTypeField;
        
        private labelValue[] valuesField;
        
        public dataType valueType {
            get {
                return this.valueTypeField;
            }
            set {
                this.valueTypeField = value;
            }
        }
        
        public labelValue[] values {
            get {
                return this.valuesField;
            }
            set {
                this.valuesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://base.datadirect.ze.com/")]
    public enum dataType {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://bean.datadirect.ze.com/xsd")]
    public partial class profileData : labelValue {
        
        private curveData[] multipleCurveDataField;
        
        private string packageNameField;
        
        public curveData[] multipleCurveData {
            get {
                return this.multipleCurveDataField;
            }
            set {
                this.multipleCurveDataField = value;
            }
        }
        
        public string packageName {
            get {
                return this.packageNameField;
            }
            set {
                this.packageNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://bean.datadirect.ze.com/xsd")]
    public partial class curveData : labelValue {
        
        private string clientField;
        
        private bool isPublicField;
        
        private bool isTimeBasedField;
        
        private labelValue[] propertiesField;
        
        public string client {
            get {
                return this.clientField;
            }
            set {
                this.clientField = value;
            }
        }
        
        public bool isPublic {
            get {
                return this.isPublicField;
            }
            set {
                this.isPublicField = value;
            }
        }
        
        public bool isTimeBased {
            get {
                return this.isTimeBasedField;
            }
            set {
                this.isTimeBasedField = value;
            }
        }
        
        public labelValue[] properties {
            get {
                return this.propertiesField;
            }
            set {
                this.propertiesField = value;
            }
        }
    }
}
