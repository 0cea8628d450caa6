namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://service.datadirect.ze.com/")]
    public partial class BuilderException {
    }
}
