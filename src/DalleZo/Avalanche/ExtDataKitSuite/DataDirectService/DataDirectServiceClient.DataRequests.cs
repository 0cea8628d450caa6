/*
 * Exposes the remote data service to callers in three styles: a blocking call, a Begin/End pair,
 * and an event-based Async method that reports back through a Completed event. Every operation has
 * the same layers. A public wrapper copies its plain arguments into one request message object and
 * hands it to an explicit interface method, which forwards it to the WCF channel and returns a
 * response message whose @return member the wrapper unwraps. The Async method uses
 * ClientBase.InvokeAsync with three handlers per operation, each created on first use and then
 * reused: OnBegin unpacks the boxed arguments and calls Begin, OnEnd calls End and boxes the
 * result, and the Completed handler raises the matching event. The order of arguments in each
 * object[] must match the indexes its OnBegin handler reads.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    public partial class DataDirectServiceClient : System.ServiceModel.ClientBase<DataDirectService>, DataDirectService {
        /// <summary>
        /// Convenience overload that passes a null userState, so a Completed handler cannot tell
        /// this call apart from others made the same way.
        /// </summary>
        public void retrieveReportInformationAsync(string accessToken, dataSource dataSource) {
            this.retrieveReportInformationAsync(accessToken, dataSource, null);
        }
        
        /// <summary>
        /// Each of the three handler delegates is created once and kept in a field, so repeated
        /// calls reuse the same delegate objects instead of allocating new ones.
        /// </summary>
        public void retrieveReportInformationAsync(string accessToken, dataSource dataSource, object userState) {
            if ((this.onBeginretrieveReportInformationDelegate == null)) {
                this.onBeginretrieveReportInformationDelegate = new BeginOperationDelegate(this.OnBeginretrieveReportInformation);
            }
            if ((this.onEndretrieveReportInformationDelegate == null)) {
                this.onEndretrieveReportInformationDelegate = new EndOperationDelegate(this.OnEndretrieveReportInformation);
            }
            if ((this.onretrieveReportInformationCompletedDelegate == null)) {
                this.onretrieveReportInformationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnretrieveReportInformationCompleted);
            }
            // InvokeAsync calls the begin delegate with this array and the end delegate when the
            // call finishes, then posts the completed callback with an
            // InvokeAsyncCompletedEventArgs; accessToken must stay at index 0 and dataSource at
            // index 1 to match the handler that unpacks them.
            base.InvokeAsync(this.onBeginretrieveReportInformationDelegate, new object[] {
                        accessToken,
                        dataSource}, this.onEndretrieveReportInformationDelegate, this.onretrieveReportInformationCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Explicit interface implementation that only forwards the request message to the channel;
        /// EditorBrowsable Advanced hides it from default IntelliSense so callers see the
        /// plain-argument overload instead.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSeriesIdResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getSeriesId(getSeriesIdRequest request) {
            return base.Channel.getSeriesId(request);
        }
        
        public string getSeriesId(int index) {
            getSeriesIdRequest inValue = new getSeriesIdRequest();
            inValue.index = index;
            // The cast to the service interface is what reaches the explicit implementation above;
            // without it, this.getSeriesId would only match the public int overload and the
            // request object would not compile as an argument.
            getSeriesIdResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getSeriesId(inValue);
            return retVal.@return;
        }
        
        /// <summary>
        /// Starts the call on the channel without blocking; the returned IAsyncResult must later be
        /// passed to EndgetSeriesId on the same client.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetSeriesId(getSeriesIdRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetSeriesId(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetSeriesId(int index, System.AsyncCallback callback, object asyncState) {
            getSeriesIdRequest inValue = new getSeriesIdRequest();
            inValue.index = index;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetSeriesId(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes a call started by BegingetSeriesId; under the APM pattern it waits if the call
        /// is still running and rethrows any fault or communication error from the operation.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSeriesIdResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetSeriesId(System.IAsyncResult result) {
            return base.Channel.EndgetSeriesId(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndgetSeriesId(System.IAsyncResult result) {
            getSeriesIdResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetSeriesId(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Begin handler for InvokeAsync: it reads arguments by position from the array built in
        /// getSeriesIdAsync.
        /// </summary>
        private System.IAsyncResult OnBegingetSeriesId(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Unboxing needs a boxed int exactly; the array built in getSeriesIdAsync holds the
            // int parameter, so this cast holds as long as both sides stay in step.
            int index = ((int)(inValues[0]));
            return this.BegingetSeriesId(index, callback, asyncState);
        }
        
        /// <summary>
        /// End handler for InvokeAsync: the single-element array it returns becomes Results on the
        /// completed event args, with the string at index 0.
        /// </summary>
        private object[] OnEndgetSeriesId(System.IAsyncResult result) {
            string retVal = this.EndgetSeriesId(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs through the synchronization context InvokeAsync captured when the call started, so
        /// with a UI context the event is raised on that UI thread.
        /// </summary>
        private void OngetSeriesIdCompleted(object state) {
            // With no subscriber the outcome is dropped, including any error, since nothing else
            // reads the completed state.
            if ((this.getSeriesIdCompleted != null)) {
                // state is always the InvokeAsyncCompletedEventArgs that InvokeAsync passes to the
                // callback; Error is set instead of Results when the End handler threw.
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.getSeriesIdCompleted(this, new getSeriesIdCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts the call with a null userState.
        /// </summary>
        public void getSeriesIdAsync(int index) {
            this.getSeriesIdAsync(index, null);
        }
        
        /// <summary>
        /// Delegates are cached on first use in the same way as for retrieveReportInformationAsync,
        /// and the call returns at once; the reply arrives through getSeriesIdCompleted.
        /// </summary>
        public void getSeriesIdAsync(int index, object userState) {
            if ((this.onBegingetSeriesIdDelegate == null)) {
                this.onBegingetSeriesIdDelegate = new BeginOperationDelegate(this.OnBegingetSeriesId);
            }
            if ((this.onEndgetSeriesIdDelegate == null)) {
                this.onEndgetSeriesIdDelegate = new EndOperationDelegate(this.OnEndgetSeriesId);
            }
            if ((this.ongetSeriesIdCompletedDelegate == null)) {
                this.ongetSeriesIdCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSeriesIdCompleted);
            }
            // index is boxed into the one-element array that OnBegingetSeriesId reads at position
            // 0.
            base.InvokeAsync(this.onBegingetSeriesIdDelegate, new object[] {
                        index}, this.onEndgetSeriesIdDelegate, this.ongetSeriesIdCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the sendDataRequest message to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        sendDataRequestResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.sendDataRequest(sendDataRequestRequest request) {
            return base.Channel.sendDataRequest(request);
        }
        
        /// <summary>
        /// Blocking call that packs the token, the dataRequest and the dataFormat string into one
        /// message and returns the string the service sends back; none of the arguments is checked
        /// here, so null values go to the service as they are.
        /// </summary>
        public string sendDataRequest(string accessToken, dataRequest request, string dataFormat) {
            sendDataRequestRequest inValue = new sendDataRequestRequest();
            inValue.accessToken = accessToken;
            inValue.request = request;
            inValue.dataFormat = dataFormat;
            // Same interface cast as in getSeriesId, needed to reach the explicit implementation
            // taking the message type.
            sendDataRequestResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).sendDataRequest(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BeginsendDataRequest(sendDataRequestRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginsendDataRequest(request, callback, asyncState);
        }
        
        /// <summary>
        /// Builds the same message as the blocking sendDataRequest, so both paths send identical
        /// content for the same arguments.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginsendDataRequest(string accessToken, dataRequest request, string dataFormat, System.AsyncCallback callback, object asyncState) {
            sendDataRequestRequest inValue = new sendDataRequestRequest();
            inValue.accessToken = accessToken;
            inValue.request = request;
            inValue.dataFormat = dataFormat;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BeginsendDataRequest(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        sendDataRequestResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndsendDataRequest(System.IAsyncResult result) {
            return base.Channel.EndsendDataRequest(result);
        }
        
        /// <summary>
        /// Result must come from BeginsendDataRequest on this client; errors raised during the call
        /// surface here as exceptions.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndsendDataRequest(System.IAsyncResult result) {
            sendDataRequestResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndsendDataRequest(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Positions 0 to 2 must match the array order in sendDataRequestAsync; swapping request
        /// with a string would make the dataRequest cast throw InvalidCastException.
        /// </summary>
        private System.IAsyncResult OnBeginsendDataRequest(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            dataRequest request = ((dataRequest)(inValues[1]));
            string dataFormat = ((string)(inValues[2]));
            return this.BeginsendDataRequest(accessToken, request, dataFormat, callback, asyncState);
        }
        
        /// <summary>
        /// Boxes the returned string as Results[0] for the completed event args.
        /// </summary>
        private object[] OnEndsendDataRequest(System.IAsyncResult result) {
            string retVal = this.EndsendDataRequest(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises sendDataRequestCompleted only when a handler is attached; Error, Cancelled and
        /// UserState are copied from the InvokeAsync state.
        /// </summary>
        private void OnsendDataRequestCompleted(object state) {
            if ((this.sendDataRequestCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.sendDataRequestCompleted(this, new sendDataRequestCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload with a null userState.
        /// </summary>
        public void sendDataRequestAsync(string accessToken, dataRequest request, string dataFormat) {
            this.sendDataRequestAsync(accessToken, request, dataFormat, null);
        }
        
        /// <summary>
        /// Returns immediately; the reply or error is reported only through
        /// sendDataRequestCompleted.
        /// </summary>
        public void sendDataRequestAsync(string accessToken, dataRequest request, string dataFormat, object userState) {
            if ((this.onBeginsendDataRequestDelegate == null)) {
                this.onBeginsendDataRequestDelegate = new BeginOperationDelegate(this.OnBeginsendDataRequest);
            }
            if ((this.onEndsendDataRequestDelegate == null)) {
                this.onEndsendDataRequestDelegate = new EndOperationDelegate(this.OnEndsendDataRequest);
            }
            if ((this.onsendDataRequestCompletedDelegate == null)) {
                this.onsendDataRequestCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnsendDataRequestCompleted);
            }
            // Order accessToken, request, dataFormat is the order OnBeginsendDataRequest reads
            // back.
            base.InvokeAsync(this.onBeginsendDataRequestDelegate, new object[] {
                        accessToken,
                        request,
                        dataFormat}, this.onEndsendDataRequestDelegate, this.onsendDataRequestCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the getDataRequest message to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDataRequestResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getDataRequest(getDataRequestRequest request) {
            return base.Channel.getDataRequest(request);
        }
        
        /// <summary>
        /// Blocking call that looks up a dataRequest by owner and profile name and returns the one
        /// the service sends back.
        /// </summary>
        public dataRequest getDataRequest(string accessToken, string profileOwner, string profileName) {
            getDataRequestRequest inValue = new getDataRequestRequest();
            inValue.accessToken = accessToken;
            inValue.profileOwner = profileOwner;
            inValue.profileName = profileName;
            getDataRequestResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getDataRequest(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetDataRequest(getDataRequestRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetDataRequest(request, callback, asyncState);
        }
        
        /// <summary>
        /// Begin form; the three string arguments go into the message by name, so their order here
        /// does not matter, unlike the async argument array.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetDataRequest(string accessToken, string profileOwner, string profileName, System.AsyncCallback callback, object asyncState) {
            getDataRequestRequest inValue = new getDataRequestRequest();
            inValue.accessToken = accessToken;
            inValue.profileOwner = profileOwner;
            inValue.profileName = profileName;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetDataRequest(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDataRequestResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetDataRequest(System.IAsyncResult result) {
            return base.Channel.EndgetDataRequest(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public dataRequest EndgetDataRequest(System.IAsyncResult result) {
            getDataRequestResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetDataRequest(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// All three values are strings, so a mismatch in order with getDataRequestAsync would not
        /// fail any cast; owner and name would be sent swapped without error.
        /// </summary>
        private System.IAsyncResult OnBegingetDataRequest(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string profileOwner = ((string)(inValues[1]));
            string profileName = ((string)(inValues[2]));
            return this.BegingetDataRequest(accessToken, profileOwner, profileName, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the dataRequest as Results[0].
        /// </summary>
        private object[] OnEndgetDataRequest(System.IAsyncResult result) {
            dataRequest retVal = this.EndgetDataRequest(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises getDataRequestCompleted with the error, cancel flag and user state taken from
        /// InvokeAsync.
        /// </summary>
        private void OngetDataRequestCompleted(object state) {
            if ((this.getDataRequestCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.getDataRequestCompleted(this, new getDataRequestCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload with a null userState.
        /// </summary>
        public void getDataRequestAsync(string accessToken, string profileOwner, string profileName) {
            this.getDataRequestAsync(accessToken, profileOwner, profileName, null);
        }
        
        /// <summary>
        /// Delegates are cached on first use, then the call is queued through InvokeAsync.
        /// </summary>
        public void getDataRequestAsync(string accessToken, string profileOwner, string profileName, object userState) {
            if ((this.onBegingetDataRequestDelegate == null)) {
                this.onBegingetDataRequestDelegate = new BeginOperationDelegate(this.OnBegingetDataRequest);
            }
            if ((this.onEndgetDataRequestDelegate == null)) {
                this.onEndgetDataRequestDelegate = new EndOperationDelegate(this.OnEndgetDataRequest);
            }
            if ((this.ongetDataRequestCompletedDelegate == null)) {
                this.ongetDataRequestCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDataRequestCompleted);
            }
            // Order accessToken, profileOwner, profileName must match the indexes read in
            // OnBegingetDataRequest.
            base.InvokeAsync(this.onBegingetDataRequestDelegate, new object[] {
                        accessToken,
                        profileOwner,
                        profileName}, this.onEndgetDataRequestDelegate, this.ongetDataRequestCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the getDataRequestFromProfileTemplate message to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDataRequestFromProfileTemplateResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getDataRequestFromProfileTemplate(getDataRequestFromProfileTemplateRequest request) {
            return base.Channel.getDataRequestFromProfileTemplate(request);
        }
        
        /// <summary>
        /// Like getDataRequest but with a fourth string, configName, also copied into the message;
        /// returns the dataRequest from the reply.
        /// </summary>
        public dataRequest getDataRequestFromProfileTemplate(string accessToken, string profileOwner, string profileName, string configName) {
            getDataRequestFromProfileTemplateRequest inValue = new getDataRequestFromProfileTemplateRequest();
            inValue.accessToken = accessToken;
            inValue.profileOwner = profileOwner;
            inValue.profileName = profileName;
            inValue.configName = configName;
            getDataRequestFromProfileTemplateResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getDataRequestFromProfileTemplate(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetDataRequestFromProfileTemplate(getDataRequestFromProfileTemplateRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetDataRequestFromProfileTemplate(request, callback, asyncState);
        }
        
        /// <summary>
        /// Begin form building the same four-field message as the blocking call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetDataRequestFromProfileTemplate(string accessToken, string profileOwner, string profileName, string configName, System.AsyncCallback callback, object asyncState) {
            getDataRequestFromProfileTemplateRequest inValue = new getDataRequestFromProfileTemplateRequest();
            inValue.accessToken = accessToken;
            inValue.profileOwner = profileOwner;
            inValue.profileName = profileName;
            inValue.configName = configName;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetDataRequestFromProfileTemplate(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDataRequestFromProfileTemplateResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetDataRequestFromProfileTemplate(System.IAsyncResult result) {
            return base.Channel.EndgetDataRequestFromProfileTemplate(result);
        }
        
        /// <summary>
        /// Unwraps the dataRequest from the response; errors from the call are rethrown here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public dataRequest EndgetDataRequestFromProfileTemplate(System.IAsyncResult result) {
            getDataRequestFromProfileTemplateResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetDataRequestFromProfileTemplate(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Four strings read by position 0 to 3; because every cast is to string, a reordered array
        /// in the Async method would pass the wrong values without any exception.
        /// </summary>
        private System.IAsyncResult OnBegingetDataRequestFromProfileTemplate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string profileOwner = ((string)(inValues[1]));
            string profileName = ((string)(inValues[2]));
            string configName = ((string)(inValues[3]));
            return this.BegingetDataRequestFromProfileTemplate(accessToken, profileOwner, profileName, configName, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the dataRequest as Results[0].
        /// </summary>
        private object[] OnEndgetDataRequestFromProfileTemplate(System.IAsyncResult result) {
            dataRequest retVal = this.EndgetDataRequestFromProfileTemplate(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Forwards the outcome to getDataRequestFromProfileTemplateCompleted if a handler is
        /// attached.
        /// </summary>
        private void OngetDataRequestFromProfileTemplateCompleted(object state) {
            if ((this.getDataRequestFromProfileTemplateCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.getDataRequestFromProfileTemplateCompleted(this, new getDataRequestFromProfileTemplateCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload with a null userState.
        /// </summary>
        public void getDataRequestFromProfileTemplateAsync(string accessToken, string profileOwner, string profileName, string configName) {
            this.getDataRequestFromProfileTemplateAsync(accessToken, profileOwner, profileName, configName, null);
        }
        
        /// <summary>
        /// Same caching and dispatch as the other Async methods, for the four-argument operation.
        /// </summary>
        public void getDataRequestFromProfileTemplateAsync(string accessToken, string profileOwner, string profileName, string configName, object userState) {
            if ((this.onBegingetDataRequestFromProfileTemplateDelegate == null)) {
                this.onBegingetDataRequestFromProfileTemplateDelegate = new BeginOperationDelegate(this.OnBegingetDataRequestFromProfileTemplate);
            }
            if ((this.onEndgetDataRequestFromProfileTemplateDelegate == null)) {
                this.onEndgetDataRequestFromProfileTemplateDelegate = new EndOperationDelegate(this.OnEndgetDataRequestFromProfileTemplate);
            }
            if ((this.ongetDataRequestFromProfileTemplateCompletedDelegate == null)) {
                this.ongetDataRequestFromProfileTemplateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDataRequestFromProfileTemplateCompleted);
            }
            // configName sits at index 3, the last position
            // OnBegingetDataRequestFromProfileTemplate reads.
            base.InvokeAsync(this.onBegingetDataRequestFromProfileTemplateDelegate, new object[] {
                        accessToken,
                        profileOwner,
                        profileName,
                        configName}, this.onEndgetDataRequestFromProfileTemplateDelegate, this.ongetDataRequestFromProfileTemplateCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the saveDataRequestAsProfile message to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        saveDataRequestAsProfileResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.saveDataRequestAsProfile(saveDataRequestAsProfileRequest request) {
            return base.Channel.saveDataRequestAsProfile(request);
        }
        
        public bool saveDataRequestAsProfile(string accessToken, dataRequest request, string profileName) {
            saveDataRequestAsProfileRequest inValue = new saveDataRequestAsProfileRequest();
            inValue.accessToken = accessToken;
            inValue.request = request;
            inValue.profileName = profileName;
            saveDataRequestAsProfileResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).saveDataRequestAsProfile(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BeginsaveDataRequestAsProfile(saveDataRequestAsProfileRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginsaveDataRequestAsProfile(request, callback, asyncState);
        }
        
        /// <summary>
        /// Begin form building the same three-field message as the blocking call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginsaveDataRequestAsProfile(string accessToken, dataRequest request, string profileName, System.AsyncCallback callback, object asyncState) {
            saveDataRequestAsProfileRequest inValue = new saveDataRequestAsProfileRequest();
            inValue.accessToken = accessToken;
            inValue.request = request;
            inValue.profileName = profileName;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BeginsaveDataRequestAsProfile(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        saveDataRequestAsProfileResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndsaveDataRequestAsProfile(System.IAsyncResult result) {
            return base.Channel.EndsaveDataRequestAsProfile(result);
        }
        
        /// <summary>
        /// Returns the bool from the response; errors from the call surface here as exceptions
        /// instead of as a false result.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndsaveDataRequestAsProfile(System.IAsyncResult result) {
            saveDataRequestAsProfileResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndsaveDataRequestAsProfile(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Index 1 must hold a dataRequest and indexes 0 and 2 strings, matching the array in
        /// saveDataRequestAsProfileAsync.
        /// </summary>
        private System.IAsyncResult OnBeginsaveDataRequestAsProfile(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            dataRequest request = ((dataRequest)(inValues[1]));
            string profileName = ((string)(inValues[2]));
            return this.BeginsaveDataRequestAsProfile(accessToken, request, profileName, callback, asyncState);
        }
        
        /// <summary>
        /// The bool is boxed into Results[0].
        /// </summary>
        private object[] OnEndsaveDataRequestAsProfile(System.IAsyncResult result) {
            bool retVal = this.EndsaveDataRequestAsProfile(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Forwards the outcome to saveDataRequestAsProfileCompleted if a handler is attached.
        /// </summary>
        private void OnsaveDataRequestAsProfileCompleted(object state) {
            if ((this.saveDataRequestAsProfileCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.saveDataRequestAsProfileCompleted(this, new saveDataRequestAsProfileCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload with a null userState.
        /// </summary>
        public void saveDataRequestAsProfileAsync(string accessToken, dataRequest request, string profileName) {
            this.saveDataRequestAsProfileAsync(accessToken, request, profileName, null);
        }
        
        /// <summary>
        /// Delegates are cached on first use, then the call is queued through InvokeAsync.
        /// </summary>
        public void saveDataRequestAsProfileAsync(string accessToken, dataRequest request, string profileName, object userState) {
            if ((this.onBeginsaveDataRequestAsProfileDelegate == null)) {
                this.onBeginsaveDataRequestAsProfileDelegate = new BeginOperationDelegate(this.OnBeginsaveDataRequestAsProfile);
            }
            if ((this.onEndsaveDataRequestAsProfileDelegate == null)) {
                this.onEndsaveDataRequestAsProfileDelegate = new EndOperationDelegate(this.OnEndsaveDataRequestAsProfile);
            }
            if ((this.onsaveDataRequestAsProfileCompletedDelegate == null)) {
                this.onsaveDataRequestAsProfileCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnsaveDataRequestAsProfileCompleted);
            }
            // Order accessToken, request, profileName matches OnBeginsaveDataRequestAsProfile.
            base.InvokeAsync(this.onBeginsaveDataRequestAsProfileDelegate, new object[] {
                        accessToken,
                        request,
                        profileName}, this.onEndsaveDataRequestAsProfileDelegate, this.onsaveDataRequestAsProfileCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the getAllHolidayGroups message to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getAllHolidayGroupsResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getAllHolidayGroups(getAllHolidayGroupsRequest request) {
            return base.Channel.getAllHolidayGroups(request);
        }
        
        /// <summary>
        /// Blocking call whose only input is the access token; it returns the labelValue array from
        /// the reply as the service sends it.
        /// </summary>
        public labelValue[] getAllHolidayGroups(string accessToken) {
            getAllHolidayGroupsRequest inValue = new getAllHolidayGroupsRequest();
            inValue.accessToken = accessToken;
            getAllHolidayGroupsResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getAllHolidayGroups(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetAllHolidayGroups(getAllHolidayGroupsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetAllHolidayGroups(request, callback, asyncState);
        }
        
        /// <summary>
        /// Begin form that puts only the token into the message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetAllHolidayGroups(string accessToken, System.AsyncCallback callback, object asyncState) {
            getAllHolidayGroupsRequest inValue = new getAllHolidayGroupsRequest();
            inValue.accessToken = accessToken;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetAllHolidayGroups(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getAllHolidayGroupsResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetAllHolidayGroups(System.IAsyncResult result) {
            return base.Channel.EndgetAllHolidayGroups(result);
        }
        
        /// <summary>
        /// Unwraps the labelValue array; errors from the call are rethrown here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public labelValue[] EndgetAllHolidayGroups(System.IAsyncResult result) {
            getAllHolidayGroupsResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetAllHolidayGroups(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Reads the single token from index 0 of the InvokeAsync argument array.
        /// </summary>
        private System.IAsyncResult OnBegingetAllHolidayGroups(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            return this.BegingetAllHolidayGroups(accessToken, callback, asyncState);
        }
        
        /// <summary>
        /// The whole array is stored as the single element Results[0], not spread across Results.
        /// </summary>
        private object[] OnEndgetAllHolidayGroups(System.IAsyncResult result) {
            labelValue[] retVal = this.EndgetAllHolidayGroups(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Forwards the outcome to getAllHolidayGroupsCompleted if a handler is attached.
        /// </summary>
        private void OngetAllHolidayGroupsCompleted(object state) {
            if ((this.getAllHolidayGroupsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.getAllHolidayGroupsCompleted(this, new getAllHolidayGroupsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload with a null userState.
        /// </summary>
        public void getAllHolidayGroupsAsync(string accessToken) {
            this.getAllHolidayGroupsAsync(accessToken, null);
        }
        
        /// <summary>
        /// Delegates are cached on first use, then the call is queued through InvokeAsync.
        /// </summary>
        public void getAllHolidayGroupsAsync(string accessToken, object userState) {
            if ((this.onBegingetAllHolidayGroupsDelegate == null)) {
                this.onBegingetAllHolidayGroupsDelegate = new BeginOperationDelegate(this.OnBegingetAllHolidayGroups);
            }
            if ((this.onEndgetAllHolidayGroupsDelegate == null)) {
                this.onEndgetAllHolidayGroupsDelegate = new EndOperationDelegate(this.OnEndgetAllHolidayGroups);
            }
            if ((this.ongetAllHolidayGroupsCompletedDelegate == null)) {
                this.ongetAllHolidayGroupsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetAllHolidayGroupsCompleted);
            }
            // One-element argument array holding only the token.
            base.InvokeAsync(this.onBegingetAllHolidayGroupsDelegate, new object[] {
                        accessToken}, this.onEndgetAllHolidayGroupsDelegate, this.ongetAllHolidayGroupsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the retrieveUnitConversion message to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        retrieveUnitConversionResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.retrieveUnitConversion(retrieveUnitConversionRequest request) {
            return base.Channel.retrieveUnitConversion(request);
        }
        
        /// <summary>
        /// Blocking call that sends the token and the unitValue string and returns the labelValue
        /// array from the reply.
        /// </summary>
        public labelValue[] retrieveUnitConversion(string accessToken, string unitValue) {
            retrieveUnitConversionRequest inValue = new retrieveUnitConversionRequest();
            inValue.accessToken = accessToken;
            inValue.unitValue = unitValue;
            retrieveUnitConversionResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).retrieveUnitConversion(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BeginretrieveUnitConversion(retrieveUnitConversionRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginretrieveUnitConversion(request, callback, asyncState);
        }
        
        /// <summary>
        /// Begin form building the same two-field message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginretrieveUnitConversion(string accessToken, string unitValue, System.AsyncCallback callback, object asyncState) {
            retrieveUnitConversionRequest inValue = new retrieveUnitConversionRequest();
            inValue.accessToken = accessToken;
            inValue.unitValue = unitValue;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BeginretrieveUnitConversion(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        retrieveUnitConversionResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndretrieveUnitConversion(System.IAsyncResult result) {
            return base.Channel.EndretrieveUnitConversion(result);
        }
        
        /// <summary>
        /// Unwraps the labelValue array; errors from the call are rethrown here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public labelValue[] EndretrieveUnitConversion(System.IAsyncResult result) {
            retrieveUnitConversionResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndretrieveUnitConversion(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Token at index 0 and unitValue at index 1; both are strings, so only the order in
        /// retrieveUnitConversionAsync keeps them apart.
        /// </summary>
        private System.IAsyncResult OnBeginretrieveUnitConversion(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string unitValue = ((string)(inValues[1]));
            return this.BeginretrieveUnitConversion(accessToken, unitValue, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the array as Results[0].
        /// </summary>
        private object[] OnEndretrieveUnitConversion(System.IAsyncResult result) {
            labelValue[] retVal = this.EndretrieveUnitConversion(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Forwards the outcome to retrieveUnitConversionCompleted if a handler is attached.
        /// </summary>
        private void OnretrieveUnitConversionCompleted(object state) {
            if ((this.retrieveUnitConversionCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.retrieveUnitConversionCompleted(this, new retrieveUnitConversionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload with a null userState.
        /// </summary>
        public void retrieveUnitConversionAsync(string accessToken, string unitValue) {
            this.retrieveUnitConversionAsync(accessToken, unitValue, null);
        }
        
        /// <summary>
        /// Delegates are cached on first use, then the call is queued through InvokeAsync.
        /// </summary>
        public void retrieveUnitConversionAsync(string accessToken, string unitValue, object userState) {
            if ((this.onBeginretrieveUnitConversionDelegate == null)) {
                this.onBeginretrieveUnitConversionDelegate = new BeginOperationDelegate(this.OnBeginretrieveUnitConversion);
            }
            if ((this.onEndretrieveUnitConversionDelegate == null)) {
                this.onEndretrieveUnitConversionDelegate = new EndOperationDelegate(this.OnEndretrieveUnitConversion);
            }
            if ((this.onretrieveUnitConversionCompletedDelegate == null)) {
                this.onretrieveUnitConversionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnretrieveUnitConversionCompleted);
            }
            // Order accessToken, unitValue matches OnBeginretrieveUnitConversion.
            base.InvokeAsync(this.onBeginretrieveUnitConversionDelegate, new object[] {
                        accessToken,
                        unitValue}, this.onEndretrieveUnitConversionDelegate, this.onretrieveUnitConversionCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the getAllCurves message to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getAllCurvesResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getAllCurves(getAllCurvesRequest request) {
            return base.Channel.getAllCurves(request);
        }
        
        /// <summary>
        /// Unlike the other operations, this one takes a login id and password instead of an access
        /// token, along with a client name, a date range and export options, and returns one
        /// string.
        /// </summary>
        public string getAllCurves(string loginId, string password, string clientName, string fromDate, string toDate, bool includeReportProperties, bool includeResultsetProperties, string exportType) {
            getAllCurvesRequest inValue = new getAllCurvesRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            // fromDate and toDate are strings passed as given; nothing here parses or checks their
            // format or order.
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            // The two bool flags are sent as message fields as they are, with no defaults applied
            // here.
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.exportType = exportType;
            getAllCurvesResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getAllCurves(inValue);
            return retVal.@return;
        }
        
        /// <summary>
        /// Begin form for getAllCurves taking the prebuilt message; the callback and asyncState go
        /// to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetAllCurves(getAllCurvesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetAllCurves(request, callback, asyncState);
        }
    }
}
