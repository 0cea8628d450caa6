/*
 * Pairs a column name with its list of string values for XML exchange with the service.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://service.datadirect.ze.com/")]
    public partial class reportAttribute {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string columnName;
        
        /// <summary>
        /// The values repeat as sibling values elements with no wrapper, and a null entry is
        /// written as a nil element, so it keeps its place in the list.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("values", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public string[] values;
    }
}
