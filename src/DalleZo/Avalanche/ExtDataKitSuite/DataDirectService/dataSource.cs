/*
 * Holds one data source in the shape of the service's XML: XmlSerializer maps each public field to
 * an unqualified child element of a type in the service namespace, and the last field is a nested
 * array of report attributes.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://service.datadirect.ze.com/")]
    public partial class dataSource {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string name;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string dataReport;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string observation;
        
        /// <summary>
        /// Each entry becomes its own attributes element with no wrapper, and a null array writes
        /// no element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public reportAttribute[] attributes;
    }
}
