namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class DataDirectServiceClient : System.ServiceModel.ClientBase<DataDirectService>, DataDirectService {
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetUserIdDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetUserIdDelegate;
        
        private System.Threading.SendOrPostCallback ongetUserIdCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetProfilesByPropertyDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetProfilesByPropertyDelegate;
        
        private System.Threading.SendOrPostCallback ongetProfilesByPropertyCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBeginwriteDataDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndwriteDataDelegate;
        
        private System.Threading.SendOrPostCallback onwriteDataCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBeginlogoutDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndlogoutDelegate;
        
        private System.Threading.SendOrPostCallback onlogoutCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetProfilesForUserDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetProfilesForUserDelegate;
        
        private System.Threading.SendOrPostCallback ongetProfilesForUserCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetReportDataDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetReportDataDelegate;
        
        private System.Threading.SendOrPostCallback ongetReportDataCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBeginhaveAccessToZEMADelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndhaveAccessToZEMADelegate;
        
        private System.Threading.SendOrPostCallback onhaveAccessToZEMACompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetAccessTokenForAccountDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetAccessTokenForAccountDelegate;
        
        private System.Threading.SendOrPostCallback ongetAccessTokenForAccountCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegincopyUserProfileDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndcopyUserProfileDelegate;
        
        private System.Threading.SendOrPostCallback oncopyUserProfileCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetDataForProfileDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetDataForProfileDelegate;
        
        private System.Threading.SendOrPostCallback ongetDataForProfileCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetAllUsersForClientWithProfilesDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetAllUsersForClientWithProfilesDelegate;
        
        private System.Threading.SendOrPostCallback ongetAllUsersForClientWithProfilesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetAllProfilesForClientDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetAllProfilesForClientDelegate;
        
        private System.Threading.SendOrPostCallback ongetAllProfilesForClientCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetAllUsersForClientDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetAllUsersForClientDelegate;
        
        private System.Threading.SendOrPostCallback ongetAllUsersForClientCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBeginisTokenValidDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndisTokenValidDelegate;
        
        private System.Threading.SendOrPostCallback onisTokenValidCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetDataForProfileTemplateDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetDataForProfileTemplateDelegate;
        
        private System.Threading.SendOrPostCallback ongetDataForProfileTemplateCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetRawDataForProfileTemplateDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetRawDataForProfileTemplateDelegate;
        
        private System.Threading.SendOrPostCallback ongetRawDataForProfileTemplateCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetRawDataForTemplateConfigDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetRawDataForTemplateConfigDelegate;
        
        private System.Threading.SendOrPostCallback ongetRawDataForTemplateConfigCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBeginretrieveAllDataSourcesDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndretrieveAllDataSourcesDelegate;
        
        private System.Threading.SendOrPostCallback onretrieveAllDataSourcesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBeginretrieveDataReportsDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndretrieveDataReportsDelegate;
        
        private System.Threading.SendOrPostCallback onretrieveDataReportsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBeginretrieveObservationsDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndretrieveObservationsDelegate;
        
        private System.Threading.SendOrPostCallback onretrieveObservationsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBeginretrieveAllAttributesDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndretrieveAllAttributesDelegate;
        
        private System.Threading.SendOrPostCallback onretrieveAllAttributesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBeginretrieveFiltersDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndretrieveFiltersDelegate;
        
        private System.Threading.SendOrPostCallback onretrieveFiltersCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBeginretrieveAttributeValuesDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndretrieveAttributeValuesDelegate;
        
        private System.Threading.SendOrPostCallback onretrieveAttributeValuesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBeginretrieveReportInformationDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndretrieveReportInformationDelegate;
        
        private System.Threading.SendOrPostCallback onretrieveReportInformationCompletedDelegate;

        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetSeriesIdDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetSeriesIdDelegate;
        
        private System.Threading.SendOrPostCallback ongetSeriesIdCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBeginsendDataRequestDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndsendDataRequestDelegate;
        
        private System.Threading.SendOrPostCallback onsendDataRequestCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetDataRequestDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetDataRequestDelegate;
        
        private System.Threading.SendOrPostCallback ongetDataRequestCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetDataRequestFromProfileTemplateDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetDataRequestFromProfileTemplateDelegate;
        
        private System.Threading.SendOrPostCallback ongetDataRequestFromProfileTemplateCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBeginsaveDataRequestAsProfileDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndsaveDataRequestAsProfileDelegate;
        
        private System.Threading.SendOrPostCallback onsaveDataRequestAsProfileCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetAllHolidayGroupsDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetAllHolidayGroupsDelegate;
        
        private System.Threading.SendOrPostCallback ongetAllHolidayGroupsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBeginretrieveUnitConversionDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndretrieveUnitConversionDelegate;
        
        private System.Threading.SendOrPostCallback onretrieveUnitConversionCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetAllCurvesDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetAllCurvesDelegate;
        
        private System.Threading.SendOrPostCallback ongetAllCurvesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetAllCurvesByAccessTokenDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetAllCurvesByAccessTokenDelegate;
        
        private System.Threading.SendOrPostCallback ongetAllCurvesByAccessTokenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetDataForAllCurvesDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetDataForAllCurvesDelegate;
        
        private System.Threading.SendOrPostCallback ongetDataForAllCurvesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetCurvesDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetCurvesDelegate;
        
        private System.Threading.SendOrPostCallback ongetCurvesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetCurvesByAccessTokenDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetCurvesByAccessTokenDelegate;
        
        private System.Threading.SendOrPostCallback ongetCurvesByAccessTokenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetDataForCurvesDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetDataForCurvesDelegate;
        
        private System.Threading.SendOrPostCallback ongetDataForCurvesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetCurvesModifiedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetCurvesModifiedDelegate;
        
        private System.Threading.SendOrPostCallback ongetCurvesModifiedCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetCurvesModifiedByAccessTokenDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetCurvesModifiedByAccessTokenDelegate;
        
        private System.Threading.SendOrPostCallback ongetCurvesModifiedByAccessTokenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetDataForCurvesModifiedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetDataForCurvesModifiedDelegate;
        
        private System.Threading.SendOrPostCallback ongetDataForCurvesModifiedCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetProfilesByUserAndPropertyDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetProfilesByUserAndPropertyDelegate;
        
        private System.Threading.SendOrPostCallback ongetProfilesByUserAndPropertyCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetCurvesByStatusDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetCurvesByStatusDelegate;
        
        private System.Threading.SendOrPostCallback ongetCurvesByStatusCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetDataForCurvesByStatusDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetDataForCurvesByStatusDelegate;
        
        private System.Threading.SendOrPostCallback ongetDataForCurvesByStatusCompletedDelegate;

        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetCurveStatusDelegate;
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetCurveStatusDelegate;
        private System.Threading.SendOrPostCallback ongetCurveStatusCompletedDelegate;

        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetCurveStatusByDateDelegate;
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetCurveStatusByDateDelegate;
        private System.Threading.SendOrPostCallback ongetCurveStatusByDateCompletedDelegate;

        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetCurveStatusByNameDelegate;
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetCurveStatusByNameDelegate;
        private System.Threading.SendOrPostCallback ongetCurveStatusByNameCompletedDelegate;

        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetCurveStatusByNameAndDateDelegate;
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetCurveStatusByNameAndDateDelegate;
        private System.Threading.SendOrPostCallback ongetCurveStatusByNameAndDateCompletedDelegate;

        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBegingetEncryptedPasswordDelegate;
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndgetEncryptedPasswordDelegate;
        private System.Threading.SendOrPostCallback ongetEncryptedPasswordCompletedDelegate;

        private System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate onBeginwriteResultsetDataDelegate;
        
        private System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate onEndwriteResultsetDataDelegate;
        
        private System.Threading.SendOrPostCallback onwriteResultsetDataCompletedDelegate;
        
        /// <remarks/>
        public event System.EventHandler<getUserIdCompletedEventArgs> getUserIdCompleted;
        
        /// <remarks/>
        public event System.EventHandler<getProfilesByPropertyCompletedEventArgs> getProfilesByPropertyCompleted;
        
        /// <remarks/>
        public event System.EventHandler<writeDataCompletedEventArgs> writeDataCompleted;
        
        /// <remarks/>
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> logoutCompleted;
        
        /// <remarks/>
        public event System.EventHandler<getProfilesForUserCompletedEventArgs> getProfilesForUserCompleted;
        
        /// <remarks/>
        public event System.EventHandler<getReportDataCompletedEventArgs> getReportDataCompleted;
        
        /// <remarks/>
        public event System.EventHandler<haveAccessToZEMACompletedEventArgs> haveAccessToZEMACompleted;
        
        /// <remarks/>
        public event System.EventHandler<retrieveUnitConversionCompletedEventArgs> retrieveUnitConversionCompleted;
        
        /// <remarks/>
        public event System.EventHandler<getAllCurvesCompletedEventArgs> getAllCurvesCompleted;
        
        /// <remarks/>
        public event System.EventHandler<getAllCurvesByAccessTokenCompletedEventArgs> getAllCurvesByAccessTokenCompleted;
        
        /// <remarks/>
        public event System.EventHandler<getDataForAllCurvesCompletedEventArgs> getDataForAllCurvesCompleted;
        
        /// <remarks/>
        public event System.EventHandler<getCurvesCompletedEventArgs> getCurvesCompleted;

        /// <remarks/>
        public event System.EventHandler<getCurvesByAccessTokenCompletedEventArgs> getCurvesByAccessTokenCompleted;
        
        /// <remarks/>
        public event System.EventHandler<getDataForCurvesCompletedEventArgs> getDataForCurvesCompleted;
        
        /// <remarks/>
        public event System.EventHandler<getCurvesModifiedCompletedEventArgs> getCurvesModifiedCompleted;
        
        /// <remarks/>
        public event System.EventHandler<getCurvesModifiedByAccessTokenCompletedEventArgs> getCurvesModifiedByAccessTokenCompleted;

        /// <remarks/>
        public event System.EventHandler<getDataForCurvesModifiedCompletedEventArgs> getDataForCurvesModifiedCompleted;
        
        /// <remarks/>
        public event System.EventHandler<getProfilesByUserAndPropertyCompletedEventArgs> getProfilesByUserAndPropertyCompleted;
        
        /// <remarks/>
        public event System.EventHandler<getCurvesByStatusCompletedEventArgs> getCurvesByStatusCompleted;
        
        /// <remarks/>
        public event System.EventHandler<getDataForCurvesByStatusCompletedEventArgs> getDataForCurvesByStatusCompleted;

        /// <remarks/>
        public event System.EventHandler<getCurveStatusCompletedEventArgs> getCurveStatusCompleted;

        /// <remarks/>
        public event System.EventHandler<getCurveStatusByDateCompletedEventArgs> getCurveStatusByDateCompleted;

        /// <remarks/>
        public event System.EventHandler<getCurveStatusByNameCompletedEventArgs> getCurveStatusByNameCompleted;

        /// <remarks/>
        public event System.EventHandler<getCurveStatusByNameAndDateCompletedEventArgs> getCurveStatusByNameAndDateCompleted;

        /// <remarks/>
        public event System.EventHandler<getEncryptedPasswordCompletedEventArgs> getEncryptedPasswordCompleted;

        /// <remarks/>
        public event System.EventHandler<writeResultsetDataCompletedEventArgs> writeResultsetDataCompleted;
        
        /// <remarks/>
        public DataDirectServiceClient() {
        }
        
        /// <remarks/>
        public DataDirectServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <remarks/>
        public DataDirectServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public DataDirectServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public DataDirectServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}
