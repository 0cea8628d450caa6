/*
 * Declares the completion events of a service client that derives from the WCF ClientBase over the
 * DataDirectService contract and also implements that contract. Each of the twenty-three events is
 * a field-like EventHandler whose argument type belongs to one operation. The operations cover
 * account tokens, profiles and users, data sources and reports, observations, data requests and
 * holiday groups.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    using System;


    public partial class DataDirectServiceClient : System.ServiceModel.ClientBase<DataDirectService>, DataDirectService {
        
        /// <summary>
        /// Like every event here, this one holds null until a handler subscribes. Callers attach
        /// handlers with += and remove them with -=, which combine or drop delegates on this
        /// instance.
        /// </summary>
        public event System.EventHandler<getAccessTokenForAccountCompletedEventArgs> getAccessTokenForAccountCompleted;
        
        /// <summary>
        /// This event uses the base AsyncCompletedEventArgs rather than a dedicated args type.
        /// Handlers therefore get only the Error, Cancelled and UserState that class carries, with
        /// no result value.
        /// </summary>
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> copyUserProfileCompleted;
        
        public event System.EventHandler<getDataForProfileCompletedEventArgs> getDataForProfileCompleted;
        
        public event System.EventHandler<getAllUsersForClientWithProfilesCompletedEventArgs> getAllUsersForClientWithProfilesCompleted;
        
        public event System.EventHandler<getAllProfilesForClientCompletedEventArgs> getAllProfilesForClientCompleted;
        
        public event System.EventHandler<getAllUsersForClientCompletedEventArgs> getAllUsersForClientCompleted;
        
        public event System.EventHandler<isTokenValidCompletedEventArgs> isTokenValidCompleted;
        
        public event System.EventHandler<getDataForProfileTemplateCompletedEventArgs> getDataForProfileTemplateCompleted;
        
        public event System.EventHandler<getRawDataForProfileTemplateCompletedEventArgs> getRawDataForProfileTemplateCompleted;
        
        public event System.EventHandler<getRawDataForTemplateConfigCompletedEventArgs> getRawDataForTemplateConfigCompleted;
        
        public event System.EventHandler<retrieveAllDataSourcesCompletedEventArgs> retrieveAllDataSourcesCompleted;
        
        public event System.EventHandler<retrieveDataReportsCompletedEventArgs> retrieveDataReportsCompleted;
        
        public event System.EventHandler<retrieveObservationsCompletedEventArgs> retrieveObservationsCompleted;
        
        public event System.EventHandler<retrieveAllAttributesCompletedEventArgs> retrieveAllAttributesCompleted;
        
        public event System.EventHandler<retrieveFiltersCompletedEventArgs> retrieveFiltersCompleted;
        
        public event System.EventHandler<retrieveAttributeValuesCompletedEventArgs> retrieveAttributeValuesCompleted;
        
        public event System.EventHandler<retrieveReportInformationCompletedEventArgs> retrieveReportInformationCompleted;
        
        public event System.EventHandler<getSeriesIdCompletedEventArgs> getSeriesIdCompleted;
        
        public event System.EventHandler<sendDataRequestCompletedEventArgs> sendDataRequestCompleted;
        
        public event System.EventHandler<getDataRequestCompletedEventArgs> getDataRequestCompleted;
        
        public event System.EventHandler<getDataRequestFromProfileTemplateCompletedEventArgs> getDataRequestFromProfileTemplateCompleted;
        
        public event System.EventHandler<saveDataRequestAsProfileCompletedEventArgs> saveDataRequestAsProfileCompleted;
        
        /// <summary>
        /// The events all follow one shape: a public EventHandler whose args type is named after
        /// the event.
        /// </summary>
        public event System.EventHandler<getAllHolidayGroupsCompletedEventArgs> getAllHolidayGroupsCompleted;
    }
}
