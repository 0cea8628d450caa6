namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://service.datadirect.ze.com/", ConfigurationName="DataDirectService.DataDirectService")]
    public interface DataDirectService {
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="getUserId", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getUserId", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getUserIdResponse getUserId(getUserIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getUserId", ReplyAction="*")]
        System.IAsyncResult BegingetUserId(getUserIdRequest request, System.AsyncCallback callback, object asyncState);
        
        getUserIdResponse EndgetUserId(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getProfilesByProperty", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getProfilesByProperty", Name="ServiceException")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getProfilesByPropertyResponse getProfilesByProperty(getProfilesByPropertyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getProfilesByProperty", ReplyAction="*")]
        System.IAsyncResult BegingetProfilesByProperty(getProfilesByPropertyRequest request, System.AsyncCallback callback, object asyncState);
        
        getProfilesByPropertyResponse EndgetProfilesByProperty(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="writeData", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="writeData", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        writeDataResponse writeData(writeDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="writeData", ReplyAction="*")]
        System.IAsyncResult BeginwriteData(writeDataRequest request, System.AsyncCallback callback, object asyncState);
        
        writeDataResponse EndwriteData(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="logout", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="logout", Name="ServiceException")]
        logoutResponse logout(logoutRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="logout", ReplyAction="*")]
        System.IAsyncResult Beginlogout(logoutRequest request, System.AsyncCallback callback, object asyncState);
        
        logoutResponse Endlogout(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getProfilesForUser", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ProfilesForUserException), Action="getProfilesForUser", Name="ProfilesForUserException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getProfilesForUserResponse getProfilesForUser(getProfilesForUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getProfilesForUser", ReplyAction="*")]
        System.IAsyncResult BegingetProfilesForUser(getProfilesForUserRequest request, System.AsyncCallback callback, object asyncState);
        
        getProfilesForUserResponse EndgetProfilesForUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getReportData", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getReportData", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="getReportData", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getReportDataResponse getReportData(getReportDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getReportData", ReplyAction="*")]
        System.IAsyncResult BegingetReportData(getReportDataRequest request, System.AsyncCallback callback, object asyncState);
        
        getReportDataResponse EndgetReportData(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="haveAccessToZEMA", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="haveAccessToZEMA", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        haveAccessToZEMAResponse haveAccessToZEMA(haveAccessToZEMARequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="haveAccessToZEMA", ReplyAction="*")]
        System.IAsyncResult BeginhaveAccessToZEMA(haveAccessToZEMARequest request, System.AsyncCallback callback, object asyncState);
        
        haveAccessToZEMAResponse EndhaveAccessToZEMA(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getAccessTokenForAccount", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.AccessTokenException), Action="getAccessTokenForAccount", Name="AccessTokenException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getAccessTokenForAccountResponse getAccessTokenForAccount(getAccessTokenForAccountRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getAccessTokenForAccount", ReplyAction="*")]
        System.IAsyncResult BegingetAccessTokenForAccount(getAccessTokenForAccountRequest request, System.AsyncCallback callback, object asyncState);
        
        getAccessTokenForAccountResponse EndgetAccessTokenForAccount(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="copyUserProfile", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="copyUserProfile", Name="ServiceException")]
        copyUserProfileResponse copyUserProfile(copyUserProfileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="copyUserProfile", ReplyAction="*")]
        System.IAsyncResult BegincopyUserProfile(copyUserProfileRequest request, System.AsyncCallback callback, object asyncState);
        
        copyUserProfileResponse EndcopyUserProfile(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getDataForProfile", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataForProfileException), Action="getDataForProfile", Name="DataForProfileException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getDataForProfileResponse getDataForProfile(getDataForProfileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getDataForProfile", ReplyAction="*")]
        System.IAsyncResult BegingetDataForProfile(getDataForProfileRequest request, System.AsyncCallback callback, object asyncState);
        
        getDataForProfileResponse EndgetDataForProfile(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getAllUsersForClientWithProfiles", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.UsersForClientException), Action="getAllUsersForClientWithProfiles", Name="UsersForClientException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getAllUsersForClientWithProfilesResponse getAllUsersForClientWithProfiles(getAllUsersForClientWithProfilesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getAllUsersForClientWithProfiles", ReplyAction="*")]
        System.IAsyncResult BegingetAllUsersForClientWithProfiles(getAllUsersForClientWithProfilesRequest request, System.AsyncCallback callback, object asyncState);
        
        getAllUsersForClientWithProfilesResponse EndgetAllUsersForClientWithProfiles(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getAllProfilesForClient", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ProfilesForClientException), Action="getAllProfilesForClient", Name="ProfilesForClientException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getAllProfilesForClientResponse getAllProfilesForClient(getAllProfilesForClientRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getAllProfilesForClient", ReplyAction="*")]
        System.IAsyncResult BegingetAllProfilesForClient(getAllProfilesForClientRequest request, System.AsyncCallback callback, object asyncState);
        
        getAllProfilesForClientResponse EndgetAllProfilesForClient(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getAllUsersForClient", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.UsersForClientException), Action="getAllUsersForClient", Name="UsersForClientException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getAllUsersForClientResponse getAllUsersForClient(getAllUsersForClientRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getAllUsersForClient", ReplyAction="*")]
        System.IAsyncResult BegingetAllUsersForClient(getAllUsersForClientRequest request, System.AsyncCallback callback, object asyncState);
        
        getAllUsersForClientResponse EndgetAllUsersForClient(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="isTokenValid", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.TokenInvalidException), Action="isTokenValid", Name="TokenInvalidException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        isTokenValidResponse isTokenValid(isTokenValidRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="isTokenValid", ReplyAction="*")]
        System.IAsyncResult BeginisTokenValid(isTokenValidRequest request, System.AsyncCallback callback, object asyncState);
        
        isTokenValidResponse EndisTokenValid(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getDataForProfileTemplate", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataForProfileException), Action="getDataForProfileTemplate", Name="DataForProfileException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getDataForProfileTemplateResponse getDataForProfileTemplate(getDataForProfileTemplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getDataForProfileTemplate", ReplyAction="*")]
        System.IAsyncResult BegingetDataForProfileTemplate(getDataForProfileTemplateRequest request, System.AsyncCallback callback, object asyncState);
        
        getDataForProfileTemplateResponse EndgetDataForProfileTemplate(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getRawDataForProfileTemplate", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataForProfileException), Action="getRawDataForProfileTemplate", Name="DataForProfileException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getRawDataForProfileTemplateResponse getRawDataForProfileTemplate(getRawDataForProfileTemplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getRawDataForProfileTemplate", ReplyAction="*")]
        System.IAsyncResult BegingetRawDataForProfileTemplate(getRawDataForProfileTemplateRequest request, System.AsyncCallback callback, object asyncState);
        
        getRawDataForProfileTemplateResponse EndgetRawDataForProfileTemplate(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getRawDataForTemplateConfig", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataForProfileException), Action="getRawDataForTemplateConfig", Name="DataForProfileException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getRawDataForTemplateConfigResponse getRawDataForTemplateConfig(getRawDataForTemplateConfigRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getRawDataForTemplateConfig", ReplyAction="*")]
        System.IAsyncResult BegingetRawDataForTemplateConfig(getRawDataForTemplateConfigRequest request, System.AsyncCallback callback, object asyncState);
        
        getRawDataForTemplateConfigResponse EndgetRawDataForTemplateConfig(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="retrieveAllDataSources", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="retrieveAllDataSources", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        retrieveAllDataSourcesResponse retrieveAllDataSources(retrieveAllDataSourcesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="retrieveAllDataSources", ReplyAction="*")]
        System.IAsyncResult BeginretrieveAllDataSources(retrieveAllDataSourcesRequest request, System.AsyncCallback callback, object asyncState);
        
        retrieveAllDataSourcesResponse EndretrieveAllDataSources(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="retrieveDataReports", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="retrieveDataReports", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        retrieveDataReportsResponse retrieveDataReports(retrieveDataReportsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="retrieveDataReports", ReplyAction="*")]
        System.IAsyncResult BeginretrieveDataReports(retrieveDataReportsRequest request, System.AsyncCallback callback, object asyncState);
        
        retrieveDataReportsResponse EndretrieveDataReports(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="retrieveObservations", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="retrieveObservations", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        retrieveObservationsResponse retrieveObservations(retrieveObservationsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="retrieveObservations", ReplyAction="*")]
        System.IAsyncResult BeginretrieveObservations(retrieveObservationsRequest request, System.AsyncCallback callback, object asyncState);
        
        retrieveObservationsResponse EndretrieveObservations(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="retrieveAllAttributes", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="retrieveAllAttributes", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        retrieveAllAttributesResponse retrieveAllAttributes(retrieveAllAttributesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="retrieveAllAttributes", ReplyAction="*")]
        System.IAsyncResult BeginretrieveAllAttributes(retrieveAllAttributesRequest request, System.AsyncCallback callback, object asyncState);
        
        retrieveAllAttributesResponse EndretrieveAllAttributes(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="retrieveFilters", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="retrieveFilters", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        retrieveFiltersResponse retrieveFilters(retrieveFiltersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="retrieveFilters", ReplyAction="*")]
        System.IAsyncResult BeginretrieveFilters(retrieveFiltersRequest request, System.AsyncCallback callback, object asyncState);
        
        retrieveFiltersResponse EndretrieveFilters(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="retrieveAttributeValues", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="retrieveAttributeValues", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        retrieveAttributeValuesResponse retrieveAttributeValues(retrieveAttributeValuesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="retrieveAttributeValues", ReplyAction="*")]
        System.IAsyncResult BeginretrieveAttributeValues(retrieveAttributeValuesRequest request, System.AsyncCallback callback, object asyncState);
        
        retrieveAttributeValuesResponse EndretrieveAttributeValues(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="retrieveReportInformation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="retrieveReportInformation", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        retrieveReportInformationResponse retrieveReportInformation(retrieveReportInformationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="retrieveReportInformation", ReplyAction="*")]
        System.IAsyncResult BeginretrieveReportInformation(retrieveReportInformationRequest request, System.AsyncCallback callback, object asyncState);
        
        retrieveReportInformationResponse EndretrieveReportInformation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getSeriesId", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getSeriesIdResponse getSeriesId(getSeriesIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getSeriesId", ReplyAction="*")]
        System.IAsyncResult BegingetSeriesId(getSeriesIdRequest request, System.AsyncCallback callback, object asyncState);
        
        getSeriesIdResponse EndgetSeriesId(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="sendDataRequest", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="sendDataRequest", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="sendDataRequest", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        sendDataRequestResponse sendDataRequest(sendDataRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="sendDataRequest", ReplyAction="*")]
        System.IAsyncResult BeginsendDataRequest(sendDataRequestRequest request, System.AsyncCallback callback, object asyncState);
        
        sendDataRequestResponse EndsendDataRequest(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getDataRequest", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getDataRequest", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="getDataRequest", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getDataRequestResponse getDataRequest(getDataRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getDataRequest", ReplyAction="*")]
        System.IAsyncResult BegingetDataRequest(getDataRequestRequest request, System.AsyncCallback callback, object asyncState);
        
        getDataRequestResponse EndgetDataRequest(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getDataRequestFromProfileTemplate", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getDataRequestFromProfileTemplate", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="getDataRequestFromProfileTemplate", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getDataRequestFromProfileTemplateResponse getDataRequestFromProfileTemplate(getDataRequestFromProfileTemplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getDataRequestFromProfileTemplate", ReplyAction="*")]
        System.IAsyncResult BegingetDataRequestFromProfileTemplate(getDataRequestFromProfileTemplateRequest request, System.AsyncCallback callback, object asyncState);
        
        getDataRequestFromProfileTemplateResponse EndgetDataRequestFromProfileTemplate(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="saveDataRequestAsProfile", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="saveDataRequestAsProfile", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="saveDataRequestAsProfile", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        saveDataRequestAsProfileResponse saveDataRequestAsProfile(saveDataRequestAsProfileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="saveDataRequestAsProfile", ReplyAction="*")]
        System.IAsyncResult BeginsaveDataRequestAsProfile(saveDataRequestAsProfileRequest request, System.AsyncCallback callback, object asyncState);
        
        saveDataRequestAsProfileResponse EndsaveDataRequestAsProfile(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getAllHolidayGroups", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getAllHolidayGroups", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getAllHolidayGroupsResponse getAllHolidayGroups(getAllHolidayGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getAllHolidayGroups", ReplyAction="*")]
        System.IAsyncResult BegingetAllHolidayGroups(getAllHolidayGroupsRequest request, System.AsyncCallback callback, object asyncState);
        
        getAllHolidayGroupsResponse EndgetAllHolidayGroups(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="retrieveUnitConversion", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="retrieveUnitConversion", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        retrieveUnitConversionResponse retrieveUnitConversion(retrieveUnitConversionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="retrieveUnitConversion", ReplyAction="*")]
        System.IAsyncResult BeginretrieveUnitConversion(retrieveUnitConversionRequest request, System.AsyncCallback callback, object asyncState);
        
        retrieveUnitConversionResponse EndretrieveUnitConversion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getAllCurves", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getAllCurves", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="getAllCurves", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getAllCurvesResponse getAllCurves(getAllCurvesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getAllCurves", ReplyAction="*")]
        System.IAsyncResult BegingetAllCurves(getAllCurvesRequest request, System.AsyncCallback callback, object asyncState);
        
        getAllCurvesResponse EndgetAllCurves(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getAllCurvesByAccessToken", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getAllCurvesByAccessToken", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="getAllCurvesByAccessToken", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getAllCurvesByAccessTokenResponse getAllCurvesByAccessToken(getAllCurvesByAccessTokenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getAllCurvesByAccessToken", ReplyAction="*")]
        System.IAsyncResult BegingetAllCurvesByAccessToken(getAllCurvesByAccessTokenRequest request, System.AsyncCallback callback, object asyncState);
        
        getAllCurvesByAccessTokenResponse EndgetAllCurvesByAccessToken(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getDataForAllCurves", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getDataForAllCurves", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="getDataForAllCurves", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getDataForAllCurvesResponse getDataForAllCurves(getDataForAllCurvesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getDataForAllCurves", ReplyAction="*")]
        System.IAsyncResult BegingetDataForAllCurves(getDataForAllCurvesRequest request, System.AsyncCallback callback, object asyncState);
        
        getDataForAllCurvesResponse EndgetDataForAllCurves(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getCurves", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getCurves", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="getCurves", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getCurvesResponse getCurves(getCurvesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getCurves", ReplyAction="*")]
        System.IAsyncResult BegingetCurves(getCurvesRequest request, System.AsyncCallback callback, object asyncState);
        
        getCurvesResponse EndgetCurves(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getCurvesByAccessToken", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getCurvesByAccessToken", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="getCurvesByAccessToken", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getCurvesByAccessTokenResponse getCurvesByAccessToken(getCurvesByAccessTokenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getCurvesByAccessToken", ReplyAction="*")]
        System.IAsyncResult BegingetCurvesByAccessToken(getCurvesByAccessTokenRequest request, System.AsyncCallback callback, object asyncState);
        
        getCurvesByAccessTokenResponse EndgetCurvesByAccessToken(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getDataForCurves", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getDataForCurves", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="getDataForCurves", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getDataForCurvesResponse getDataForCurves(getDataForCurvesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getDataForCurves", ReplyAction="*")]
        System.IAsyncResult BegingetDataForCurves(getDataForCurvesRequest request, System.AsyncCallback callback, object asyncState);
        
        getDataForCurvesResponse EndgetDataForCurves(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getCurvesModified", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getCurvesModified", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="getCurvesModified", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getCurvesModifiedResponse getCurvesModified(getCurvesModifiedRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getCurvesModified", ReplyAction="*")]
        System.IAsyncResult BegingetCurvesModified(getCurvesModifiedRequest request, System.AsyncCallback callback, object asyncState);
        
        getCurvesModifiedResponse EndgetCurvesModified(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getCurvesModifiedByAccessToken", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getCurvesModifiedByAccessToken", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="getCurvesModifiedByAccessToken", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getCurvesModifiedByAccessTokenResponse getCurvesModifiedByAccessToken(getCurvesModifiedByAccessTokenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getCurvesModifiedByAccessToken", ReplyAction="*")]
        System.IAsyncResult BegingetCurvesModifiedByAccessToken(getCurvesModifiedByAccessTokenRequest request, System.AsyncCallback callback, object asyncState);
        
        getCurvesModifiedByAccessTokenResponse EndgetCurvesModifiedByAccessToken(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getDataForCurvesModified", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getDataForCurvesModified", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="getDataForCurvesModified", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getDataForCurvesModifiedResponse getDataForCurvesModified(getDataForCurvesModifiedRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getDataForCurvesModified", ReplyAction="*")]
        System.IAsyncResult BegingetDataForCurvesModified(getDataForCurvesModifiedRequest request, System.AsyncCallback callback, object asyncState);
        
        getDataForCurvesModifiedResponse EndgetDataForCurvesModified(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getProfilesByUserAndProperty", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getProfilesByUserAndProperty", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getProfilesByUserAndPropertyResponse getProfilesByUserAndProperty(getProfilesByUserAndPropertyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getProfilesByUserAndProperty", ReplyAction="*")]
        System.IAsyncResult BegingetProfilesByUserAndProperty(getProfilesByUserAndPropertyRequest request, System.AsyncCallback callback, object asyncState);
        
        getProfilesByUserAndPropertyResponse EndgetProfilesByUserAndProperty(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getCurvesByStatus", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getCurvesByStatus", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="getCurvesByStatus", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getCurvesByStatusResponse getCurvesByStatus(getCurvesByStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getCurvesByStatus", ReplyAction="*")]
        System.IAsyncResult BegingetCurvesByStatus(getCurvesByStatusRequest request, System.AsyncCallback callback, object asyncState);
        
        getCurvesByStatusResponse EndgetCurvesByStatus(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getDataForCurvesByStatus", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getDataForCurvesByStatus", Name="ServiceException")]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.BuilderException), Action="getDataForCurvesByStatus", Name="BuilderException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getDataForCurvesByStatusResponse getDataForCurvesByStatus(getDataForCurvesByStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getDataForCurvesByStatus", ReplyAction="*")]
        System.IAsyncResult BegingetDataForCurvesByStatus(getDataForCurvesByStatusRequest request, System.AsyncCallback callback, object asyncState);
        
        getDataForCurvesByStatusResponse EndgetDataForCurvesByStatus(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getCurveStatus", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getCurveStatus", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getCurveStatusResponse getCurveStatus(getCurveStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getCurveStatus", ReplyAction="*")]
        System.IAsyncResult BegingetCurveStatus(getCurveStatusRequest request, System.AsyncCallback callback, object asyncState);
        
        getCurveStatusResponse EndgetCurveStatus(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getCurveStatusByDate", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getCurveStatusByDate", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getCurveStatusByDateResponse getCurveStatusByDate(getCurveStatusByDateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getCurveStatusByDate", ReplyAction="*")]
        System.IAsyncResult BegingetCurveStatusByDate(getCurveStatusByDateRequest request, System.AsyncCallback callback, object asyncState);
        
        getCurveStatusByDateResponse EndgetCurveStatusByDate(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getCurveStatusByName", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getCurveStatusByName", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getCurveStatusByNameResponse getCurveStatusByName(getCurveStatusByNameRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getCurveStatusByName", ReplyAction="*")]
        System.IAsyncResult BegingetCurveStatusByName(getCurveStatusByNameRequest request, System.AsyncCallback callback, object asyncState);
        
        getCurveStatusByNameResponse EndgetCurveStatusByName(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getCurveStatusByNameAndDate", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getCurveStatusByNameAndDate", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getCurveStatusByNameAndDateResponse getCurveStatusByNameAndDate(getCurveStatusByNameAndDateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getCurveStatusByNameAndDate", ReplyAction="*")]
        System.IAsyncResult BegingetCurveStatusByNameAndDate(getCurveStatusByNameAndDateRequest request, System.AsyncCallback callback, object asyncState);
        
        getCurveStatusByNameAndDateResponse EndgetCurveStatusByNameAndDate(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="getEncryptedPassword", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="getEncryptedPassword", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getEncryptedPasswordResponse getEncryptedPassword(getEncryptedPasswordRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="getEncryptedPassword", ReplyAction="*")]
        System.IAsyncResult BegingetEncryptedPassword(getEncryptedPasswordRequest request, System.AsyncCallback callback, object asyncState);
        
        getEncryptedPasswordResponse EndgetEncryptedPassword(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="writeResultsetData", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.ServiceException), Action="writeResultsetData", Name="ServiceException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        writeResultsetDataResponse writeResultsetData(writeResultsetDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="writeResultsetData", ReplyAction="*")]
        System.IAsyncResult BeginwriteResultsetData(writeResultsetDataRequest request, System.AsyncCallback callback, object asyncState);
        
        writeResultsetDataResponse EndwriteResultsetData(System.IAsyncResult result);
    }
}
