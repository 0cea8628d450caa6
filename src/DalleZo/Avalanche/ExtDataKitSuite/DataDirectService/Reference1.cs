namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.ServiceModel;
    using System.CodeDom.Compiler;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveUnitConversionResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveUnitConversionResponse {
        
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.labelValue[] @return;
        
        public retrieveUnitConversionResponse() {
        }
        
        public retrieveUnitConversionResponse(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.labelValue[] @return) {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAllCurvesResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getAllCurvesResponse {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string @return;
        
        public getAllCurvesResponse() {
        }
        
        public getAllCurvesResponse(string @return) {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAllCurvesByAccessToken", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getAllCurvesByAccessTokenRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string fromDate;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string toDate;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public bool includeReportProperties;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public bool includeResultsetProperties;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=5)]
        public string exportType;
        
        public getAllCurvesByAccessTokenRequest() {
        }
        
        public getAllCurvesByAccessTokenRequest(string accessToken, string fromDate, string toDate, bool includeReportProperties, bool includeResultsetProperties, string exportType) {
            this.accessToken = accessToken;
            this.fromDate = fromDate;
            this.toDate = toDate;
            this.includeReportProperties = includeReportProperties;
            this.includeResultsetProperties = includeResultsetProperties;
            this.exportType = exportType;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDataForAllCurves", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getDataForAllCurvesRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string fromDate;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string toDate;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public bool includeReportProperties;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public bool includeResultsetProperties;
        
        public getDataForAllCurvesRequest() {
        }
        
        public getDataForAllCurvesRequest(string accessToken, string fromDate, string toDate, bool includeReportProperties, bool includeResultsetProperties) {
            this.accessToken = accessToken;
            this.fromDate = fromDate;
            this.toDate = toDate;
            this.includeReportProperties = includeReportProperties;
            this.includeResultsetProperties = includeResultsetProperties;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDataForAllCurvesResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getDataForAllCurvesResponse {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.profileData @return;
        
        public getDataForAllCurvesResponse() {
        }
        
        public getDataForAllCurvesResponse(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.profileData @return) {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurves", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurvesRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string loginId;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string password;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string clientName;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string fromDate;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public string toDate;
        
        [System.Xml.Serialization.XmlElementAttribute("curveNames", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=5)]
        public string[] curveNames;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=6)]
        public bool includeReportProperties;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=7)]
        public bool includeResultsetProperties;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=8)]
        public string exportType;
        
        [System.Xml.Serialization.XmlElementAttribute("propertyFilter", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=9)]
        public DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.labelValue[] propertyFilter;
        
        public getCurvesRequest() {
        }
        
        public getCurvesRequest(string loginId, string password, string clientName, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.labelValue[] propertyFilter) {
            this.loginId = loginId;
            this.password = password;
            this.clientName = clientName;
            this.fromDate = fromDate;
            this.toDate = toDate;
            this.curveNames = curveNames;
            this.includeReportProperties = includeReportProperties;
            this.includeResultsetProperties = includeResultsetProperties;
            this.exportType = exportType;
            this.propertyFilter = propertyFilter;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurvesByAccessToken", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurvesByAccessTokenRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string fromDate;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string toDate;
        
        [System.Xml.Serialization.XmlElementAttribute("curveNames", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string[] curveNames;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public bool includeReportProperties;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=5)]
        public bool includeResultsetProperties;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=6)]
        public string exportType;
        
        [System.Xml.Serialization.XmlElementAttribute("propertyFilter", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=7)]
        public DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.labelValue[] propertyFilter;
        
        public getCurvesByAccessTokenRequest() {
        }
        
        public getCurvesByAccessTokenRequest(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.labelValue[] propertyFilter) {
            this.accessToken = accessToken;
            this.fromDate = fromDate;
            this.toDate = toDate;
            this.curveNames = curveNames;
            this.includeReportProperties = includeReportProperties;
            this.includeResultsetProperties = includeResultsetProperties;
            this.exportType = exportType;
            this.propertyFilter = propertyFilter;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurvesByAccessTokenResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurvesByAccessTokenResponse {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string @return;
        
        public getCurvesByAccessTokenResponse() {
        }
        
        public getCurvesByAccessTokenResponse(string @return) {
            this.@return = @return;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDataForCurves", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getDataForCurvesRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string fromDate;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string toDate;
        
        [System.Xml.Serialization.XmlElementAttribute("curveNames", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string[] curveNames;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public bool includeReportProperties;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=5)]
        public bool includeResultsetProperties;
        
        [System.Xml.Serialization.XmlElementAttribute("propertyFilter", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=6)]
        public DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.labelValue[] propertyFilter;
        
        public getDataForCurvesRequest() {
        }
        
        public getDataForCurvesRequest(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.labelValue[] propertyFilter) {
            this.accessToken = accessToken;
            this.fromDate = fromDate;
            this.toDate = toDate;
            this.curveNames = curveNames;
            this.includeReportProperties = includeReportProperties;
            this.includeResultsetProperties = includeResultsetProperties;
            this.propertyFilter = propertyFilter;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDataForCurvesResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getDataForCurvesResponse {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.profileData @return;
        
        public getDataForCurvesResponse() {
        }
        
        public getDataForCurvesResponse(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.profileData @return) {
            this.@return = @return;
        }
    }
}
