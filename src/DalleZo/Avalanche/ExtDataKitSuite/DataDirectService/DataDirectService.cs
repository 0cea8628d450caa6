namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    using System.Diagnostics;
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    public partial class mainData : object {
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public labelValue[] childValues;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public string[] childValues2;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public string[] columnLabels;
        
        /// <remarks/>
        public string errInfo;
        
        /// <remarks/>
        public int noresult;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public string[] rowLabels;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public double[][] values;
    }
    
    public partial class labelValue : object {
        /// <remarks/>
        public string label;
        
        /// <remarks/>
        public string value;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    public partial class userProfile : object {
        /// <remarks/>
        public string profileName;
        
        /// <remarks/>
        public string profileOwner;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    [System.Xml.Serialization.XmlRootAttribute("getDataForProfile", Namespace="http://services.datakit.example/AvalancheExtDataKitService/", IsNullable=false)]
    public partial class getDataForProfileRequest {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string accessToken;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string profileOwner;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string profileName;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string order;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string maxResults;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string startDate;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string endDate;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string forecastDate;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tradeDateStart;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tradeDateEnd;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    public partial class getDataForProfileResponse {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public mainData @return;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    [System.Xml.Serialization.XmlRootAttribute("getAllUsersForClientWithProfiles", Namespace="http://services.datakit.example/AvalancheExtDataKitService/", IsNullable=false)]
    public partial class getAllUsersForClientWithProfilesRequest {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string accessToken;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    public partial class getAllUsersForClientWithProfilesResponse {
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public userProfile[] @return;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    [System.Xml.Serialization.XmlRootAttribute("getAllProfilesForClient", Namespace="http://services.datakit.example/AvalancheExtDataKitService/", IsNullable=false)]
    public partial class getAllProfilesForClientRequest {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string accessToken;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string filterTypes;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    public partial class getAllProfilesForClientResponse {
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public userProfile[] @return;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    [System.Xml.Serialization.XmlRootAttribute("getAllUsersForClient", Namespace="http://services.datakit.example/AvalancheExtDataKitService/", IsNullable=false)]
    public partial class getAllUsersForClientRequest {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string accessToken;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    public partial class getAllUsersForClientResponse {
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public userProfile[] @return;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    [System.Xml.Serialization.XmlRootAttribute("isTokenValid", Namespace="http://services.datakit.example/AvalancheExtDataKitService/", IsNullable=false)]
    public partial class isTokenValidRequest {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string accessToken;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    public partial class isTokenValidResponse {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool @return;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    [System.Xml.Serialization.XmlRootAttribute("getDataForProfileTemplate", Namespace="http://services.datakit.example/AvalancheExtDataKitService/", IsNullable=false)]
    public partial class getDataForProfileTemplateRequest {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string accessToken;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string dataFormat;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string profileName;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string profileOwner;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("dataSeriesNo", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int[] dataSeriesNo;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public labelValue[] attrValues;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    public partial class getDataForProfileTemplateResponse {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    [System.Xml.Serialization.XmlRootAttribute("getRawDataForProfileTemplate", Namespace="http://services.datakit.example/AvalancheExtDataKitService/", IsNullable=false)]
    public partial class getRawDataForProfileTemplateRequest {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string accessToken;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string profileName;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string profileOwner;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("dataSeriesNo", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int[] dataSeriesNo;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public labelValue[] attrValues;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    public partial class getRawDataForProfileTemplateResponse {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public mainData @return;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    [System.Xml.Serialization.XmlRootAttribute("getRawDataForTemplateConfig", Namespace="http://services.datakit.example/AvalancheExtDataKitService/", IsNullable=false)]
    public partial class getRawDataForTemplateConfigRequest {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string accessToken;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string profileName;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string profileOwner;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string configName;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://services.datakit.example/AvalancheExtDataKitService/")]
    public partial class getRawDataForTemplateConfigResponse {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public mainData @return;
    }
}

namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    public partial class getDataForProfileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal getDataForProfileCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public mainData Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((mainData)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    public partial class getAllUsersForClientWithProfilesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal getAllUsersForClientWithProfilesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public userProfile[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((userProfile[])(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    public partial class getAllProfilesForClientCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal getAllProfilesForClientCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public userProfile[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((userProfile[])(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    public partial class getAllUsersForClientCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal getAllUsersForClientCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public userProfile[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((userProfile[])(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    public partial class isTokenValidCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal isTokenValidCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    public partial class getDataForProfileTemplateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal getDataForProfileTemplateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    public partial class getRawDataForProfileTemplateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal getRawDataForProfileTemplateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public mainData Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((mainData)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
    public interface DataDirectServiceChannel : DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService, System.ServiceModel.IClientChannel {
    }
    
    public partial class DataDirectServiceClient : System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>, DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService {
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetDataForProfile(string accessToken, string profileOwner, string profileName, string order, string maxResults, string startDate, string endDate, string forecastDate, string tradeDateStart, string tradeDateEnd, System.AsyncCallback callback, object asyncState) {
            getDataForProfileRequest inValue = new getDataForProfileRequest();
            inValue.accessToken = accessToken;
            inValue.profileOwner = profileOwner;
            inValue.profileName = profileName;
            inValue.order = order;
            inValue.maxResults = maxResults;
            inValue.startDate = startDate;
            inValue.endDate = endDate;
            inValue.forecastDate = forecastDate;
            inValue.tradeDateStart = tradeDateStart;
            inValue.tradeDateEnd = tradeDateEnd;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetDataForProfile(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForProfileResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetDataForProfile(System.IAsyncResult result) {
            return base.Channel.EndgetDataForProfile(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public mainData EndgetDataForProfile(System.IAsyncResult result) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForProfileResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetDataForProfile(result);
            return retVal.@return;
        }
        
        private System.IAsyncResult OnBegingetDataForProfile(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string profileOwner = ((string)(inValues[1]));
            string profileName = ((string)(inValues[2]));
            string order = ((string)(inValues[3]));
            string maxResults = ((string)(inValues[4]));
            string startDate = ((string)(inValues[5]));
            string endDate = ((string)(inValues[6]));
            string forecastDate = ((string)(inValues[7]));
            string tradeDateStart = ((string)(inValues[8]));
            string tradeDateEnd = ((string)(inValues[9]));
            return this.BegingetDataForProfile(accessToken, profileOwner, profileName, order, maxResults, startDate, endDate, forecastDate, tradeDateStart, tradeDateEnd, callback, asyncState);
        }
        
        private object[] OnEndgetDataForProfile(System.IAsyncResult result) {
            mainData retVal = this.EndgetDataForProfile(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetDataForProfileCompleted(object state) {
            if ((this.getDataForProfileCompleted != null)) {
                System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getDataForProfileCompleted(this, new getDataForProfileCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void getDataForProfileAsync(string accessToken, string profileOwner, string profileName, string order, string maxResults, string startDate, string endDate, string forecastDate, string tradeDateStart, string tradeDateEnd) {
            this.getDataForProfileAsync(accessToken, profileOwner, profileName, order, maxResults, startDate, endDate, forecastDate, tradeDateStart, tradeDateEnd, null);
        }
        
        /// <remarks/>
        public void getDataForProfileAsync(string accessToken, string profileOwner, string profileName, string order, string maxResults, string startDate, string endDate, string forecastDate, string tradeDateStart, string tradeDateEnd, object userState) {
            if ((this.onBegingetDataForProfileDelegate == null)) {
                this.onBegingetDataForProfileDelegate = new BeginOperationDelegate(this.OnBegingetDataForProfile);
            }
            if ((this.onEndgetDataForProfileDelegate == null)) {
                this.onEndgetDataForProfileDelegate = new EndOperationDelegate(this.OnEndgetDataForProfile);
            }
            if ((this.ongetDataForProfileCompletedDelegate == null)) {
                this.ongetDataForProfileCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDataForProfileCompleted);
            }
            this.InvokeAsync(this.onBegingetDataForProfileDelegate, new object[] {
                        accessToken,
                        profileOwner,
                        profileName,
                        order,
                        maxResults,
                        startDate,
                        endDate,
                        forecastDate,
                        tradeDateStart,
                        tradeDateEnd}, this.onEndgetDataForProfileDelegate, this.ongetDataForProfileCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientWithProfilesResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getAllUsersForClientWithProfiles(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientWithProfilesRequest request) {
            return base.Channel.getAllUsersForClientWithProfiles(request);
        }
        
        /// <remarks/>
        public userProfile[] getAllUsersForClientWithProfiles(string accessToken) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientWithProfilesRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientWithProfilesRequest();
            inValue.accessToken = accessToken;
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientWithProfilesResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getAllUsersForClientWithProfiles(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetAllUsersForClientWithProfiles(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientWithProfilesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetAllUsersForClientWithProfiles(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetAllUsersForClientWithProfiles(string accessToken, System.AsyncCallback callback, object asyncState) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientWithProfilesRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientWithProfilesRequest();
            inValue.accessToken = accessToken;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetAllUsersForClientWithProfiles(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientWithProfilesResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetAllUsersForClientWithProfiles(System.IAsyncResult result) {
            return base.Channel.EndgetAllUsersForClientWithProfiles(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public userProfile[] EndgetAllUsersForClientWithProfiles(System.IAsyncResult result) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientWithProfilesResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetAllUsersForClientWithProfiles(result);
            return retVal.@return;
        }
        
        private System.IAsyncResult OnBegingetAllUsersForClientWithProfiles(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            return this.BegingetAllUsersForClientWithProfiles(accessToken, callback, asyncState);
        }
        
        private object[] OnEndgetAllUsersForClientWithProfiles(System.IAsyncResult result) {
            userProfile[] retVal = this.EndgetAllUsersForClientWithProfiles(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetAllUsersForClientWithProfilesCompleted(object state) {
            if ((this.getAllUsersForClientWithProfilesCompleted != null)) {
                System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getAllUsersForClientWithProfilesCompleted(this, new getAllUsersForClientWithProfilesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void getAllUsersForClientWithProfilesAsync(string accessToken) {
            this.getAllUsersForClientWithProfilesAsync(accessToken, null);
        }
        
        /// <remarks/>
        public void getAllUsersForClientWithProfilesAsync(string accessToken, object userState) {
            if ((this.onBegingetAllUsersForClientWithProfilesDelegate == null)) {
                this.onBegingetAllUsersForClientWithProfilesDelegate = new BeginOperationDelegate(this.OnBegingetAllUsersForClientWithProfiles);
            }
            if ((this.onEndgetAllUsersForClientWithProfilesDelegate == null)) {
                this.onEndgetAllUsersForClientWithProfilesDelegate = new EndOperationDelegate(this.OnEndgetAllUsersForClientWithProfiles);
            }
            if ((this.ongetAllUsersForClientWithProfilesCompletedDelegate == null)) {
                this.ongetAllUsersForClientWithProfilesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetAllUsersForClientWithProfilesCompleted);
            }
            this.InvokeAsync(this.onBegingetAllUsersForClientWithProfilesDelegate, new object[] {
                        accessToken}, this.onEndgetAllUsersForClientWithProfilesDelegate, this.ongetAllUsersForClientWithProfilesCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllProfilesForClientResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getAllProfilesForClient(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllProfilesForClientRequest request) {
            return base.Channel.getAllProfilesForClient(request);
        }
        
        /// <remarks/>
        public userProfile[] getAllProfilesForClient(string accessToken, string filterTypes) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllProfilesForClientRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllProfilesForClientRequest();
            inValue.accessToken = accessToken;
            inValue.filterTypes = filterTypes;
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllProfilesForClientResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getAllProfilesForClient(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetAllProfilesForClient(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllProfilesForClientRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetAllProfilesForClient(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetAllProfilesForClient(string accessToken, string filterTypes, System.AsyncCallback callback, object asyncState) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllProfilesForClientRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllProfilesForClientRequest();
            inValue.accessToken = accessToken;
            inValue.filterTypes = filterTypes;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetAllProfilesForClient(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllProfilesForClientResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetAllProfilesForClient(System.IAsyncResult result) {
            return base.Channel.EndgetAllProfilesForClient(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public userProfile[] EndgetAllProfilesForClient(System.IAsyncResult result) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllProfilesForClientResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetAllProfilesForClient(result);
            return retVal.@return;
        }
        
        private System.IAsyncResult OnBegingetAllProfilesForClient(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string filterTypes = ((string)(inValues[1]));
            return this.BegingetAllProfilesForClient(accessToken, filterTypes, callback, asyncState);
        }
        
        private object[] OnEndgetAllProfilesForClient(System.IAsyncResult result) {
            userProfile[] retVal = this.EndgetAllProfilesForClient(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetAllProfilesForClientCompleted(object state) {
            if ((this.getAllProfilesForClientCompleted != null)) {
                System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getAllProfilesForClientCompleted(this, new getAllProfilesForClientCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void getAllProfilesForClientAsync(string accessToken, string filterTypes) {
            this.getAllProfilesForClientAsync(accessToken, filterTypes, null);
        }
        
        /// <remarks/>
        public void getAllProfilesForClientAsync(string accessToken, string filterTypes, object userState) {
            if ((this.onBegingetAllProfilesForClientDelegate == null)) {
                this.onBegingetAllProfilesForClientDelegate = new BeginOperationDelegate(this.OnBegingetAllProfilesForClient);
            }
            if ((this.onEndgetAllProfilesForClientDelegate == null)) {
                this.onEndgetAllProfilesForClientDelegate = new EndOperationDelegate(this.OnEndgetAllProfilesForClient);
            }
            if ((this.ongetAllProfilesForClientCompletedDelegate == null)) {
                this.ongetAllProfilesForClientCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetAllProfilesForClientCompleted);
            }
            this.InvokeAsync(this.onBegingetAllProfilesForClientDelegate, new object[] {
                        accessToken,
                        filterTypes}, this.onEndgetAllProfilesForClientDelegate, this.ongetAllProfilesForClientCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getAllUsersForClient(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientRequest request) {
            return base.Channel.getAllUsersForClient(request);
        }
        
        /// <remarks/>
        public userProfile[] getAllUsersForClient(string accessToken) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientRequest();
            inValue.accessToken = accessToken;
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getAllUsersForClient(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetAllUsersForClient(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetAllUsersForClient(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetAllUsersForClient(string accessToken, System.AsyncCallback callback, object asyncState) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientRequest();
            inValue.accessToken = accessToken;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetAllUsersForClient(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetAllUsersForClient(System.IAsyncResult result) {
            return base.Channel.EndgetAllUsersForClient(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public userProfile[] EndgetAllUsersForClient(System.IAsyncResult result) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getAllUsersForClientResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetAllUsersForClient(result);
            return retVal.@return;
        }
        
        private System.IAsyncResult OnBegingetAllUsersForClient(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            return this.BegingetAllUsersForClient(accessToken, callback, asyncState);
        }
        
        private object[] OnEndgetAllUsersForClient(System.IAsyncResult result) {
            userProfile[] retVal = this.EndgetAllUsersForClient(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetAllUsersForClientCompleted(object state) {
            if ((this.getAllUsersForClientCompleted != null)) {
                System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getAllUsersForClientCompleted(this, new getAllUsersForClientCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void getAllUsersForClientAsync(string accessToken) {
            this.getAllUsersForClientAsync(accessToken, null);
        }
        
        /// <remarks/>
        public void getAllUsersForClientAsync(string accessToken, object userState) {
            if ((this.onBegingetAllUsersForClientDelegate == null)) {
                this.onBegingetAllUsersForClientDelegate = new BeginOperationDelegate(this.OnBegingetAllUsersForClient);
            }
            if ((this.onEndgetAllUsersForClientDelegate == null)) {
                this.onEndgetAllUsersForClientDelegate = new EndOperationDelegate(this.OnEndgetAllUsersForClient);
            }
            if ((this.ongetAllUsersForClientCompletedDelegate == null)) {
                this.ongetAllUsersForClientCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetAllUsersForClientCompleted);
            }
            this.InvokeAsync(this.onBegingetAllUsersForClientDelegate, new object[] {
                        accessToken}, this.onEndgetAllUsersForClientDelegate, this.ongetAllUsersForClientCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.isTokenValidResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.isTokenValid(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.isTokenValidRequest request) {
            return base.Channel.isTokenValid(request);
        }
        
        /// <remarks/>
        public bool isTokenValid(string accessToken) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.isTokenValidRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.isTokenValidRequest();
            inValue.accessToken = accessToken;
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.isTokenValidResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).isTokenValid(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BeginisTokenValid(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.isTokenValidRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginisTokenValid(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginisTokenValid(string accessToken, System.AsyncCallback callback, object asyncState) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.isTokenValidRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.isTokenValidRequest();
            inValue.accessToken = accessToken;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BeginisTokenValid(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.isTokenValidResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndisTokenValid(System.IAsyncResult result) {
            return base.Channel.EndisTokenValid(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndisTokenValid(System.IAsyncResult result) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.isTokenValidResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndisTokenValid(result);
            return retVal.@return;
        }
        
        private System.IAsyncResult OnBeginisTokenValid(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            return this.BeginisTokenValid(accessToken, callback, asyncState);
        }
        
        private object[] OnEndisTokenValid(System.IAsyncResult result) {
            bool retVal = this.EndisTokenValid(result);
            return new object[] {
                    retVal};
        }
        
        private void OnisTokenValidCompleted(object state) {
            if ((this.isTokenValidCompleted != null)) {
                System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.isTokenValidCompleted(this, new isTokenValidCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void isTokenValidAsync(string accessToken) {
            this.isTokenValidAsync(accessToken, null);
        }
        
        /// <remarks/>
        public void isTokenValidAsync(string accessToken, object userState) {
            if ((this.onBeginisTokenValidDelegate == null)) {
                this.onBeginisTokenValidDelegate = new BeginOperationDelegate(this.OnBeginisTokenValid);
            }
            if ((this.onEndisTokenValidDelegate == null)) {
                this.onEndisTokenValidDelegate = new EndOperationDelegate(this.OnEndisTokenValid);
            }
            if ((this.onisTokenValidCompletedDelegate == null)) {
                this.onisTokenValidCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnisTokenValidCompleted);
            }
            this.InvokeAsync(this.onBeginisTokenValidDelegate, new object[] {
                        accessToken}, this.onEndisTokenValidDelegate, this.onisTokenValidCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForProfileTemplateResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getDataForProfileTemplate(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForProfileTemplateRequest request) {
            return base.Channel.getDataForProfileTemplate(request);
        }
        
        /// <remarks/>
        public string getDataForProfileTemplate(string accessToken, string dataFormat, string profileName, string profileOwner, int[] dataSeriesNo, labelValue[] attrValues) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForProfileTemplateRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForProfileTemplateRequest();
            inValue.accessToken = accessToken;
            inValue.dataFormat = dataFormat;
            inValue.profileName = profileName;
            inValue.profileOwner = profileOwner;
            inValue.dataSeriesNo = dataSeriesNo;
            inValue.attrValues = attrValues;
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForProfileTemplateResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getDataForProfileTemplate(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetDataForProfileTemplate(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForProfileTemplateRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetDataForProfileTemplate(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetDataForProfileTemplate(string accessToken, string dataFormat, string profileName, string profileOwner, int[] dataSeriesNo, labelValue[] attrValues, System.AsyncCallback callback, object asyncState) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForProfileTemplateRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForProfileTemplateRequest();
            inValue.accessToken = accessToken;
            inValue.dataFormat = dataFormat;
            inValue.profileName = profileName;
            inValue.profileOwner = profileOwner;
            inValue.dataSeriesNo = dataSeriesNo;
            inValue.attrValues = attrValues;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetDataForProfileTemplate(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForProfileTemplateResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetDataForProfileTemplate(System.IAsyncResult result) {
            return base.Channel.EndgetDataForProfileTemplate(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndgetDataForProfileTemplate(System.IAsyncResult result) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForProfileTemplateResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetDataForProfileTemplate(result);
            return retVal.@return;
        }
        
        private System.IAsyncResult OnBegingetDataForProfileTemplate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string dataFormat = ((string)(inValues[1]));
            string profileName = ((string)(inValues[2]));
            string profileOwner = ((string)(inValues[3]));
            int[] dataSeriesNo = ((int[])(inValues[4]));
            labelValue[] attrValues = ((labelValue[])(inValues[5]));
            return this.BegingetDataForProfileTemplate(accessToken, dataFormat, profileName, profileOwner, dataSeriesNo, attrValues, callback, asyncState);
        }
        
        private object[] OnEndgetDataForProfileTemplate(System.IAsyncResult result) {
            string retVal = this.EndgetDataForProfileTemplate(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetDataForProfileTemplateCompleted(object state) {
            if ((this.getDataForProfileTemplateCompleted != null)) {
                System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getDataForProfileTemplateCompleted(this, new getDataForProfileTemplateCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void getDataForProfileTemplateAsync(string accessToken, string dataFormat, string profileName, string profileOwner, int[] dataSeriesNo, labelValue[] attrValues) {
            this.getDataForProfileTemplateAsync(accessToken, dataFormat, profileName, profileOwner, dataSeriesNo, attrValues, null);
        }
        
        /// <remarks/>
        public void getDataForProfileTemplateAsync(string accessToken, string dataFormat, string profileName, string profileOwner, int[] dataSeriesNo, labelValue[] attrValues, object userState) {
            if ((this.onBegingetDataForProfileTemplateDelegate == null)) {
                this.onBegingetDataForProfileTemplateDelegate = new BeginOperationDelegate(this.OnBegingetDataForProfileTemplate);
            }
            if ((this.onEndgetDataForProfileTemplateDelegate == null)) {
                this.onEndgetDataForProfileTemplateDelegate = new EndOperationDelegate(this.OnEndgetDataForProfileTemplate);
            }
            if ((this.ongetDataForProfileTemplateCompletedDelegate == null)) {
                this.ongetDataForProfileTemplateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDataForProfileTemplateCompleted);
            }
            this.InvokeAsync(this.onBegingetDataForProfileTemplateDelegate, new object[] {
                        accessToken,
                        dataFormat,
                        profileName,
                        profileOwner,
                        dataSeriesNo,
                        attrValues}, this.onEndgetDataForProfileTemplateDelegate, this.ongetDataForProfileTemplateCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForProfileTemplateResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getRawDataForProfileTemplate(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForProfileTemplateRequest request) {
            return base.Channel.getRawDataForProfileTemplate(request);
        }
        
        /// <remarks/>
        public mainData getRawDataForProfileTemplate(string accessToken, string profileName, string profileOwner, int[] dataSeriesNo, labelValue[] attrValues) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForProfileTemplateRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForProfileTemplateRequest();
            inValue.accessToken = accessToken;
            inValue.profileName = profileName;
            inValue.profileOwner = profileOwner;
            inValue.dataSeriesNo = dataSeriesNo;
            inValue.attrValues = attrValues;
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForProfileTemplateResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getRawDataForProfileTemplate(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetRawDataForProfileTemplate(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForProfileTemplateRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetRawDataForProfileTemplate(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetRawDataForProfileTemplate(string accessToken, string profileName, string profileOwner, int[] dataSeriesNo, labelValue[] attrValues, System.AsyncCallback callback, object asyncState) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForProfileTemplateRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForProfileTemplateRequest();
            inValue.accessToken = accessToken;
            inValue.profileName = profileName;
            inValue.profileOwner = profileOwner;
            inValue.dataSeriesNo = dataSeriesNo;
            inValue.attrValues = attrValues;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetRawDataForProfileTemplate(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForProfileTemplateResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetRawDataForProfileTemplate(System.IAsyncResult result) {
            return base.Channel.EndgetRawDataForProfileTemplate(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public mainData EndgetRawDataForProfileTemplate(System.IAsyncResult result) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForProfileTemplateResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetRawDataForProfileTemplate(result);
            return retVal.@return;
        }
        
        private System.IAsyncResult OnBegingetRawDataForProfileTemplate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string profileName = ((string)(inValues[1]));
            string profileOwner = ((string)(inValues[2]));
            int[] dataSeriesNo = ((int[])(inValues[3]));
            labelValue[] attrValues = ((labelValue[])(inValues[4]));
            return this.BegingetRawDataForProfileTemplate(accessToken, profileName, profileOwner, dataSeriesNo, attrValues, callback, asyncState);
        }
        
        private object[] OnEndgetRawDataForProfileTemplate(System.IAsyncResult result) {
            mainData retVal = this.EndgetRawDataForProfileTemplate(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetRawDataForProfileTemplateCompleted(object state) {
            if ((this.getRawDataForProfileTemplateCompleted != null)) {
                System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getRawDataForProfileTemplateCompleted(this, new getRawDataForProfileTemplateCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void getRawDataForProfileTemplateAsync(string accessToken, string profileName, string profileOwner, int[] dataSeriesNo, labelValue[] attrValues) {
            this.getRawDataForProfileTemplateAsync(accessToken, profileName, profileOwner, dataSeriesNo, attrValues, null);
        }
        
        /// <remarks/>
        public void getRawDataForProfileTemplateAsync(string accessToken, string profileName, string profileOwner, int[] dataSeriesNo, labelValue[] attrValues, object userState) {
            if ((this.onBegingetRawDataForProfileTemplateDelegate == null)) {
                this.onBegingetRawDataForProfileTemplateDelegate = new BeginOperationDelegate(this.OnBegingetRawDataForProfileTemplate);
            }
            if ((this.onEndgetRawDataForProfileTemplateDelegate == null)) {
                this.onEndgetRawDataForProfileTemplateDelegate = new EndOperationDelegate(this.OnEndgetRawDataForProfileTemplate);
            }
            if ((this.ongetRawDataForProfileTemplateCompletedDelegate == null)) {
                this.ongetRawDataForProfileTemplateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetRawDataForProfileTemplateCompleted);
            }
            this.InvokeAsync(this.onBegingetRawDataForProfileTemplateDelegate, new object[] {
                        accessToken,
                        profileName,
                        profileOwner,
                        dataSeriesNo,
                        attrValues}, this.onEndgetRawDataForProfileTemplateDelegate, this.ongetRawDataForProfileTemplateCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForTemplateConfigResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getRawDataForTemplateConfig(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForTemplateConfigRequest request) {
            return base.Channel.getRawDataForTemplateConfig(request);
        }
        
        /// <remarks/>
        public mainData getRawDataForTemplateConfig(string accessToken, string profileName, string profileOwner, string configName) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForTemplateConfigRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForTemplateConfigRequest();
            inValue.accessToken = accessToken;
            inValue.profileName = profileName;
            inValue.profileOwner = profileOwner;
            inValue.configName = configName;
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForTemplateConfigResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getRawDataForTemplateConfig(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetRawDataForTemplateConfig(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getRawDataForTemplateConfigRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetRawDataForTemplateConfig(request, callback, asyncState);
        }
    }
}
