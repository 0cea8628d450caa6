/*
 * Client-side proxy operations for a SOAP-style data service, covering profile lookup, writing
 * data, logout, report data, an access check, token issue, profile copying and profile data
 * retrieval. Most operations come in three calling styles that all end up on the same explicit
 * interface member, which forwards to the channel held by ClientBase: a blocking call, a Begin/End
 * pair, and an event-based XAsync method. Each public call packs its loose parameters into a
 * request wrapper object and unwraps the response's @return field, so callers never see the
 * wrapper types. The event-based path stores its Begin, End and completion delegates in
 * per-operation fields, which are created on first use. It hands them to ClientBase.InvokeAsync,
 * which runs Begin, then End, then posts the completion callback that raises the operation's
 * Completed event.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System;
    
    
    public partial class DataDirectServiceClient : System.ServiceModel.ClientBase<DataDirectService>, DataDirectService {
        
        /// <summary>
        /// Finishes an asynchronous getProfilesByProperty started with the matching Begin call and
        /// returns only the profile array carried in the response wrapper. The attribute hides the
        /// member from editor completion lists by default, though it stays callable.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public profileInfoBean[] EndgetProfilesByProperty(System.IAsyncResult result) {
            // The cast is needed because the wrapper-typed End member is an explicit interface
            // implementation and can only be reached through the interface type; without it the
            // call would bind back to this same public overload.
            getProfilesByPropertyResponse retVal = ((DataDirectService)(this)).EndgetProfilesByProperty(result);
            // Any fault raised by the service comes out of the End call above, so this line only
            // runs on success and returns whatever array the response holds.
            return retVal.@return;
        }
        
        /// <summary>
        /// Begin adapter for the event-based path: InvokeAsync passes the untyped argument array
        /// built in getProfilesByPropertyAsync, and this method casts its slots by position, 0
        /// token, 1 property type, 2 value array, before starting the typed Begin call.
        /// </summary>
        private System.IAsyncResult OnBegingetProfilesByProperty(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string propertyType = ((string)(inValues[1]));
            string[] propertyValues = ((string[])(inValues[2]));
            // The callback and asyncState supplied by InvokeAsync are passed through unchanged so
            // that ClientBase can match the completion to this invocation.
            return this.BegingetProfilesByProperty(accessToken, propertyType, propertyValues, callback, asyncState);
        }
        
        /// <summary>
        /// End adapter: turns the typed result into the one-element object array that InvokeAsync
        /// later hands to the completion callback as its Results.
        /// </summary>
        private object[] OnEndgetProfilesByProperty(System.IAsyncResult result) {
            profileInfoBean[] retVal = this.EndgetProfilesByProperty(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs when ClientBase posts the finished operation, on the synchronization context
        /// captured at the start of the call when one exists. If nothing is subscribed to
        /// getProfilesByPropertyCompleted, the result is dropped without being raised.
        /// </summary>
        private void OngetProfilesByPropertyCompleted(object state) {
            if ((this.getProfilesByPropertyCompleted != null)) {
                // The state object is the completion record built by ClientBase.InvokeAsync, so
                // this cast holds for every call that came through getProfilesByPropertyAsync.
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                // The raw Results array from OnEndgetProfilesByProperty is passed into the typed
                // event args along with the error, the cancelled flag and the caller's userState.
                // A failed call therefore reaches the handler through Error rather than being
                // thrown.
                this.getProfilesByPropertyCompleted(this, new getProfilesByPropertyCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload that starts the call with a null userState, so a handler cannot
        /// tell overlapping calls of this kind apart.
        /// </summary>
        public void getProfilesByPropertyAsync(string accessToken, string propertyType, string[] propertyValues) {
            this.getProfilesByPropertyAsync(accessToken, propertyType, propertyValues, null);
        }
        
        /// <summary>
        /// Event-based entry point: returns at once and reports the outcome only through the
        /// getProfilesByPropertyCompleted event.
        /// </summary>
        public void getProfilesByPropertyAsync(string accessToken, string propertyType, string[] propertyValues, object userState) {
            // Each of the three delegates is created on the first call and then reused from its
            // field on later calls, so repeated calls do not allocate new delegates.
            if ((this.onBegingetProfilesByPropertyDelegate == null)) {
                this.onBegingetProfilesByPropertyDelegate = new BeginOperationDelegate(this.OnBegingetProfilesByProperty);
            }
            if ((this.onEndgetProfilesByPropertyDelegate == null)) {
                this.onEndgetProfilesByPropertyDelegate = new EndOperationDelegate(this.OnEndgetProfilesByProperty);
            }
            if ((this.ongetProfilesByPropertyCompletedDelegate == null)) {
                this.ongetProfilesByPropertyCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetProfilesByPropertyCompleted);
            }
            // The argument array order here must match the index reads in
            // OnBegingetProfilesByProperty; reordering one without the other would feed values
            // into the wrong parameters or fail the casts.
            base.InvokeAsync(this.onBegingetProfilesByPropertyDelegate, new object[] {
                        accessToken,
                        propertyType,
                        propertyValues}, this.onEndgetProfilesByPropertyDelegate, this.ongetProfilesByPropertyCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Bottom layer of writeData: forwards the request wrapper to the ClientBase channel, which
        /// does the actual exchange with the service.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        writeDataResponse DataDirectService.writeData(writeDataRequest request) {
            return base.Channel.writeData(request);
        }
        
        /// <summary>
        /// Blocking writeData: takes a login id, password and client name per call rather than an
        /// access token, bundles them with the write request and returns the writeResult from the
        /// response.
        /// </summary>
        public writeResult writeData(string loginId, string password, string clientName, writeRequest request) {
            writeDataRequest inValue = new writeDataRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.request = request;
            // Goes through the interface cast to reach the explicit wrapper-typed member, and
            // blocks until the channel returns a response or throws.
            writeDataResponse retVal = ((DataDirectService)(this)).writeData(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BeginwriteData(writeDataRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginwriteData(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginwriteData(string loginId, string password, string clientName, writeRequest request, System.AsyncCallback callback, object asyncState) {
            writeDataRequest inValue = new writeDataRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.request = request;
            return ((DataDirectService)(this)).BeginwriteData(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        writeDataResponse DataDirectService.EndwriteData(System.IAsyncResult result) {
            return base.Channel.EndwriteData(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public writeResult EndwriteData(System.IAsyncResult result) {
            writeDataResponse retVal = ((DataDirectService)(this)).EndwriteData(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Unpacks the four writeData arguments by position, 0 login id, 1 password, 2 client name,
        /// 3 request, as laid out by writeDataAsync.
        /// </summary>
        private System.IAsyncResult OnBeginwriteData(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string loginId = ((string)(inValues[0]));
            string password = ((string)(inValues[1]));
            string clientName = ((string)(inValues[2]));
            writeRequest request = ((writeRequest)(inValues[3]));
            return this.BeginwriteData(loginId, password, clientName, request, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the writeResult so InvokeAsync can carry it to OnwriteDataCompleted as Results[0].
        /// </summary>
        private object[] OnEndwriteData(System.IAsyncResult result) {
            writeResult retVal = this.EndwriteData(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises writeDataCompleted with typed args built from the completion record; when no
        /// handler is attached the outcome is discarded.
        /// </summary>
        private void OnwriteDataCompleted(object state) {
            if ((this.writeDataCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.writeDataCompleted(this, new writeDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts writeData with no userState.
        /// </summary>
        public void writeDataAsync(string loginId, string password, string clientName, writeRequest request) {
            this.writeDataAsync(loginId, password, clientName, request, null);
        }
        
        /// <summary>
        /// Event-based writeData; credentials and request travel through the shared object array
        /// until OnBeginwriteData reads them back.
        /// </summary>
        public void writeDataAsync(string loginId, string password, string clientName, writeRequest request, object userState) {
            if ((this.onBeginwriteDataDelegate == null)) {
                this.onBeginwriteDataDelegate = new BeginOperationDelegate(this.OnBeginwriteData);
            }
            if ((this.onEndwriteDataDelegate == null)) {
                this.onEndwriteDataDelegate = new EndOperationDelegate(this.OnEndwriteData);
            }
            if ((this.onwriteDataCompletedDelegate == null)) {
                this.onwriteDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnwriteDataCompleted);
            }
            // Four slots in the order OnBeginwriteData expects; the request object is placed in
            // the array as a reference and is read back as the same instance.
            base.InvokeAsync(this.onBeginwriteDataDelegate, new object[] {
                        loginId,
                        password,
                        clientName,
                        request}, this.onEndwriteDataDelegate, this.onwriteDataCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the logout wrapper to the channel; the response wrapper it returns carries no
        /// value that this client uses.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        logoutResponse DataDirectService.logout(logoutRequest request) {
            return base.Channel.logout(request);
        }
        
        /// <summary>
        /// Blocking logout: sends the token and discards the response, so success is signalled only
        /// by the call returning without an exception.
        /// </summary>
        public void logout(string accessToken) {
            logoutRequest inValue = new logoutRequest();
            inValue.accessToken = accessToken;
            ((DataDirectService)(this)).logout(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.Beginlogout(logoutRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.Beginlogout(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult Beginlogout(string accessToken, System.AsyncCallback callback, object asyncState) {
            logoutRequest inValue = new logoutRequest();
            inValue.accessToken = accessToken;
            return ((DataDirectService)(this)).Beginlogout(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        logoutResponse DataDirectService.Endlogout(System.IAsyncResult result) {
            return base.Channel.Endlogout(result);
        }
        
        /// <summary>
        /// Completes logout and throws away the response; any service fault is raised here instead.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void Endlogout(System.IAsyncResult result) {
            ((DataDirectService)(this)).Endlogout(result);
        }
        
        /// <summary>
        /// Reads the single token slot written by logoutAsync and starts the call.
        /// </summary>
        private System.IAsyncResult OnBeginlogout(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            return this.Beginlogout(accessToken, callback, asyncState);
        }
        
        /// <summary>
        /// Returns null because logout yields no value; OnlogoutCompleted never reads Results, so
        /// null is enough here.
        /// </summary>
        private object[] OnEndlogout(System.IAsyncResult result) {
            this.Endlogout(result);
            return null;
        }
        
        /// <summary>
        /// Raises logoutCompleted with plain AsyncCompletedEventArgs, which carry only error,
        /// cancellation and userState, since there is no result to pass on.
        /// </summary>
        private void OnlogoutCompleted(object state) {
            if ((this.logoutCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.logoutCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts logout with a null userState.
        /// </summary>
        public void logoutAsync(string accessToken) {
            this.logoutAsync(accessToken, null);
        }
        
        /// <summary>
        /// Event-based logout using the same lazily created delegate trio as the other operations.
        /// </summary>
        public void logoutAsync(string accessToken, object userState) {
            if ((this.onBeginlogoutDelegate == null)) {
                this.onBeginlogoutDelegate = new BeginOperationDelegate(this.OnBeginlogout);
            }
            if ((this.onEndlogoutDelegate == null)) {
                this.onEndlogoutDelegate = new EndOperationDelegate(this.OnEndlogout);
            }
            if ((this.onlogoutCompletedDelegate == null)) {
                this.onlogoutCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnlogoutCompleted);
            }
            // One-slot argument array matching the index 0 read in OnBeginlogout.
            base.InvokeAsync(this.onBeginlogoutDelegate, new object[] {
                        accessToken}, this.onEndlogoutDelegate, this.onlogoutCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the getProfilesForUser wrapper to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getProfilesForUserResponse DataDirectService.getProfilesForUser(getProfilesForUserRequest request) {
            return base.Channel.getProfilesForUser(request);
        }
        
        /// <summary>
        /// Blocking lookup that sends token, user and filter and returns the single userProfile
        /// taken from the response wrapper.
        /// </summary>
        public userProfile getProfilesForUser(string accessToken, string user, string filter) {
            getProfilesForUserRequest inValue = new getProfilesForUserRequest();
            inValue.accessToken = accessToken;
            inValue.user = user;
            inValue.filter = filter;
            getProfilesForUserResponse retVal = ((DataDirectService)(this)).getProfilesForUser(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetProfilesForUser(getProfilesForUserRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetProfilesForUser(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetProfilesForUser(string accessToken, string user, string filter, System.AsyncCallback callback, object asyncState) {
            getProfilesForUserRequest inValue = new getProfilesForUserRequest();
            inValue.accessToken = accessToken;
            inValue.user = user;
            inValue.filter = filter;
            return ((DataDirectService)(this)).BegingetProfilesForUser(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getProfilesForUserResponse DataDirectService.EndgetProfilesForUser(System.IAsyncResult result) {
            return base.Channel.EndgetProfilesForUser(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public userProfile EndgetProfilesForUser(System.IAsyncResult result) {
            getProfilesForUserResponse retVal = ((DataDirectService)(this)).EndgetProfilesForUser(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Reads slots 0 token, 1 user and 2 filter as strings; a null slot casts to a null string
        /// without error and is sent as is.
        /// </summary>
        private System.IAsyncResult OnBegingetProfilesForUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string user = ((string)(inValues[1]));
            string filter = ((string)(inValues[2]));
            return this.BegingetProfilesForUser(accessToken, user, filter, callback, asyncState);
        }
        
        /// <summary>
        /// Packs the userProfile into a one-element array for the completion record.
        /// </summary>
        private object[] OnEndgetProfilesForUser(System.IAsyncResult result) {
            userProfile retVal = this.EndgetProfilesForUser(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises getProfilesForUserCompleted only when a handler is attached, passing the Results
        /// array to the typed args.
        /// </summary>
        private void OngetProfilesForUserCompleted(object state) {
            if ((this.getProfilesForUserCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getProfilesForUserCompleted(this, new getProfilesForUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts the lookup with no userState.
        /// </summary>
        public void getProfilesForUserAsync(string accessToken, string user, string filter) {
            this.getProfilesForUserAsync(accessToken, user, filter, null);
        }
        
        /// <summary>
        /// Event-based lookup that returns at once; the profile arrives through
        /// getProfilesForUserCompleted.
        /// </summary>
        public void getProfilesForUserAsync(string accessToken, string user, string filter, object userState) {
            if ((this.onBegingetProfilesForUserDelegate == null)) {
                this.onBegingetProfilesForUserDelegate = new BeginOperationDelegate(this.OnBegingetProfilesForUser);
            }
            if ((this.onEndgetProfilesForUserDelegate == null)) {
                this.onEndgetProfilesForUserDelegate = new EndOperationDelegate(this.OnEndgetProfilesForUser);
            }
            if ((this.ongetProfilesForUserCompletedDelegate == null)) {
                this.ongetProfilesForUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetProfilesForUserCompleted);
            }
            // Slot order token, user, filter must stay aligned with OnBegingetProfilesForUser.
            base.InvokeAsync(this.onBegingetProfilesForUserDelegate, new object[] {
                        accessToken,
                        user,
                        filter}, this.onEndgetProfilesForUserDelegate, this.ongetProfilesForUserCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the report request wrapper to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getReportDataResponse DataDirectService.getReportData(getReportDataRequest request) {
            return base.Channel.getReportData(request);
        }
        
        /// <summary>
        /// Blocking report fetch. Start and end dates are plain strings and are passed through
        /// without parsing, so any format checking happens on the service side, and the returned
        /// mainData comes straight from the response.
        /// </summary>
        public mainData getReportData(string accessToken, string dataSource, string dataReport, string[] observations, string startDate, string endDate) {
            getReportDataRequest inValue = new getReportDataRequest();
            inValue.accessToken = accessToken;
            inValue.dataSource = dataSource;
            inValue.dataReport = dataReport;
            // The observations array is assigned as a reference, so changing it before the call is
            // serialized would change what is sent.
            inValue.observations = observations;
            inValue.startDate = startDate;
            inValue.endDate = endDate;
            getReportDataResponse retVal = ((DataDirectService)(this)).getReportData(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetReportData(getReportDataRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetReportData(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetReportData(string accessToken, string dataSource, string dataReport, string[] observations, string startDate, string endDate, System.AsyncCallback callback, object asyncState) {
            getReportDataRequest inValue = new getReportDataRequest();
            inValue.accessToken = accessToken;
            inValue.dataSource = dataSource;
            inValue.dataReport = dataReport;
            inValue.observations = observations;
            inValue.startDate = startDate;
            inValue.endDate = endDate;
            return ((DataDirectService)(this)).BegingetReportData(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getReportDataResponse DataDirectService.EndgetReportData(System.IAsyncResult result) {
            return base.Channel.EndgetReportData(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public mainData EndgetReportData(System.IAsyncResult result) {
            getReportDataResponse retVal = ((DataDirectService)(this)).EndgetReportData(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Six positional reads. For example, getReportDataAsync with token "t", source "s", report
        /// "r", an observation array, start "a" and end "b" produces the array [t, s, r, array, a,
        /// b], and slot 3 is the only one cast to string[].
        /// </summary>
        private System.IAsyncResult OnBegingetReportData(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string dataSource = ((string)(inValues[1]));
            string dataReport = ((string)(inValues[2]));
            string[] observations = ((string[])(inValues[3]));
            string startDate = ((string)(inValues[4]));
            string endDate = ((string)(inValues[5]));
            return this.BegingetReportData(accessToken, dataSource, dataReport, observations, startDate, endDate, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the mainData for transport to OngetReportDataCompleted.
        /// </summary>
        private object[] OnEndgetReportData(System.IAsyncResult result) {
            mainData retVal = this.EndgetReportData(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises getReportDataCompleted with typed args; the mainData sits in Results[0] of the
        /// record built above.
        /// </summary>
        private void OngetReportDataCompleted(object state) {
            if ((this.getReportDataCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getReportDataCompleted(this, new getReportDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts the report fetch with a null userState.
        /// </summary>
        public void getReportDataAsync(string accessToken, string dataSource, string dataReport, string[] observations, string startDate, string endDate) {
            this.getReportDataAsync(accessToken, dataSource, dataReport, observations, startDate, endDate, null);
        }
        
        /// <summary>
        /// Event-based report fetch: no thread blocks, and the outcome arrives only through the
        /// Completed event.
        /// </summary>
        public void getReportDataAsync(string accessToken, string dataSource, string dataReport, string[] observations, string startDate, string endDate, object userState) {
            if ((this.onBegingetReportDataDelegate == null)) {
                this.onBegingetReportDataDelegate = new BeginOperationDelegate(this.OnBegingetReportData);
            }
            if ((this.onEndgetReportDataDelegate == null)) {
                this.onEndgetReportDataDelegate = new EndOperationDelegate(this.OnEndgetReportData);
            }
            if ((this.ongetReportDataCompletedDelegate == null)) {
                this.ongetReportDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetReportDataCompleted);
            }
            // Slot order must match OnBegingetReportData, where index 3 is the observation array
            // and indexes 4 and 5 are the dates.
            base.InvokeAsync(this.onBegingetReportDataDelegate, new object[] {
                        accessToken,
                        dataSource,
                        dataReport,
                        observations,
                        startDate,
                        endDate}, this.onEndgetReportDataDelegate, this.ongetReportDataCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the access-check wrapper to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        haveAccessToZEMAResponse DataDirectService.haveAccessToZEMA(haveAccessToZEMARequest request) {
            return base.Channel.haveAccessToZEMA(request);
        }
        
        /// <summary>
        /// Blocking check that returns the boolean from the response; a failed call throws instead
        /// of returning false.
        /// </summary>
        public bool haveAccessToZEMA(string accessToken) {
            haveAccessToZEMARequest inValue = new haveAccessToZEMARequest();
            inValue.accessToken = accessToken;
            haveAccessToZEMAResponse retVal = ((DataDirectService)(this)).haveAccessToZEMA(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BeginhaveAccessToZEMA(haveAccessToZEMARequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginhaveAccessToZEMA(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginhaveAccessToZEMA(string accessToken, System.AsyncCallback callback, object asyncState) {
            haveAccessToZEMARequest inValue = new haveAccessToZEMARequest();
            inValue.accessToken = accessToken;
            return ((DataDirectService)(this)).BeginhaveAccessToZEMA(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        haveAccessToZEMAResponse DataDirectService.EndhaveAccessToZEMA(System.IAsyncResult result) {
            return base.Channel.EndhaveAccessToZEMA(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndhaveAccessToZEMA(System.IAsyncResult result) {
            haveAccessToZEMAResponse retVal = ((DataDirectService)(this)).EndhaveAccessToZEMA(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Reads the single token slot and starts the check.
        /// </summary>
        private System.IAsyncResult OnBeginhaveAccessToZEMA(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            return this.BeginhaveAccessToZEMA(accessToken, callback, asyncState);
        }
        
        /// <summary>
        /// The bool is boxed into the object array and travels as Results[0] to the typed
        /// completion args.
        /// </summary>
        private object[] OnEndhaveAccessToZEMA(System.IAsyncResult result) {
            bool retVal = this.EndhaveAccessToZEMA(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises haveAccessToZEMACompleted only when a handler is attached.
        /// </summary>
        private void OnhaveAccessToZEMACompleted(object state) {
            if ((this.haveAccessToZEMACompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.haveAccessToZEMACompleted(this, new haveAccessToZEMACompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts the check with a null userState.
        /// </summary>
        public void haveAccessToZEMAAsync(string accessToken) {
            this.haveAccessToZEMAAsync(accessToken, null);
        }
        
        /// <summary>
        /// Event-based access check; delegates are cached in fields after the first call.
        /// </summary>
        public void haveAccessToZEMAAsync(string accessToken, object userState) {
            if ((this.onBeginhaveAccessToZEMADelegate == null)) {
                this.onBeginhaveAccessToZEMADelegate = new BeginOperationDelegate(this.OnBeginhaveAccessToZEMA);
            }
            if ((this.onEndhaveAccessToZEMADelegate == null)) {
                this.onEndhaveAccessToZEMADelegate = new EndOperationDelegate(this.OnEndhaveAccessToZEMA);
            }
            if ((this.onhaveAccessToZEMACompletedDelegate == null)) {
                this.onhaveAccessToZEMACompletedDelegate = new System.Threading.SendOrPostCallback(this.OnhaveAccessToZEMACompleted);
            }
            // One-slot array matching index 0 in OnBeginhaveAccessToZEMA.
            base.InvokeAsync(this.onBeginhaveAccessToZEMADelegate, new object[] {
                        accessToken}, this.onEndhaveAccessToZEMADelegate, this.onhaveAccessToZEMACompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the token request wrapper to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getAccessTokenForAccountResponse DataDirectService.getAccessTokenForAccount(getAccessTokenForAccountRequest request) {
            return base.Channel.getAccessTokenForAccount(request);
        }
        
        /// <summary>
        /// Blocking call that sends user id, password and client id and returns the string result.
        /// Nothing is cached here, so each call makes a new request, and the other methods take
        /// their token as a parameter instead of reading it from the client.
        /// </summary>
        public string getAccessTokenForAccount(string userid, string password, string clientid) {
            getAccessTokenForAccountRequest inValue = new getAccessTokenForAccountRequest();
            inValue.userid = userid;
            inValue.password = password;
            inValue.clientid = clientid;
            getAccessTokenForAccountResponse retVal = ((DataDirectService)(this)).getAccessTokenForAccount(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetAccessTokenForAccount(getAccessTokenForAccountRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetAccessTokenForAccount(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetAccessTokenForAccount(string userid, string password, string clientid, System.AsyncCallback callback, object asyncState) {
            getAccessTokenForAccountRequest inValue = new getAccessTokenForAccountRequest();
            inValue.userid = userid;
            inValue.password = password;
            inValue.clientid = clientid;
            return ((DataDirectService)(this)).BegingetAccessTokenForAccount(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getAccessTokenForAccountResponse DataDirectService.EndgetAccessTokenForAccount(System.IAsyncResult result) {
            return base.Channel.EndgetAccessTokenForAccount(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndgetAccessTokenForAccount(System.IAsyncResult result) {
            getAccessTokenForAccountResponse retVal = ((DataDirectService)(this)).EndgetAccessTokenForAccount(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Reads slots 0 user id, 1 password and 2 client id, matching
        /// getAccessTokenForAccountAsync.
        /// </summary>
        private System.IAsyncResult OnBegingetAccessTokenForAccount(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string userid = ((string)(inValues[0]));
            string password = ((string)(inValues[1]));
            string clientid = ((string)(inValues[2]));
            return this.BegingetAccessTokenForAccount(userid, password, clientid, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the returned string for the completion record.
        /// </summary>
        private object[] OnEndgetAccessTokenForAccount(System.IAsyncResult result) {
            string retVal = this.EndgetAccessTokenForAccount(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises getAccessTokenForAccountCompleted with typed args when a handler is attached, so
        /// the handler reads the string from them.
        /// </summary>
        private void OngetAccessTokenForAccountCompleted(object state) {
            if ((this.getAccessTokenForAccountCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getAccessTokenForAccountCompleted(this, new getAccessTokenForAccountCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts the token request with a null userState.
        /// </summary>
        public void getAccessTokenForAccountAsync(string userid, string password, string clientid) {
            this.getAccessTokenForAccountAsync(userid, password, clientid, null);
        }
        
        /// <summary>
        /// Event-based token request; the credentials pass through the shared object array until
        /// the Begin adapter reads them back.
        /// </summary>
        public void getAccessTokenForAccountAsync(string userid, string password, string clientid, object userState) {
            if ((this.onBegingetAccessTokenForAccountDelegate == null)) {
                this.onBegingetAccessTokenForAccountDelegate = new BeginOperationDelegate(this.OnBegingetAccessTokenForAccount);
            }
            if ((this.onEndgetAccessTokenForAccountDelegate == null)) {
                this.onEndgetAccessTokenForAccountDelegate = new EndOperationDelegate(this.OnEndgetAccessTokenForAccount);
            }
            if ((this.ongetAccessTokenForAccountCompletedDelegate == null)) {
                this.ongetAccessTokenForAccountCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetAccessTokenForAccountCompleted);
            }
            // Slot order user id, password, client id must match OnBegingetAccessTokenForAccount.
            base.InvokeAsync(this.onBegingetAccessTokenForAccountDelegate, new object[] {
                        userid,
                        password,
                        clientid}, this.onEndgetAccessTokenForAccountDelegate, this.ongetAccessTokenForAccountCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the profile-copy wrapper to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        copyUserProfileResponse DataDirectService.copyUserProfile(copyUserProfileRequest request) {
            return base.Channel.copyUserProfile(request);
        }
        
        /// <summary>
        /// Blocking copy that sends source owner, source and destination names and the overwrite
        /// flag, then discards the response, so success shows only as a normal return.
        /// </summary>
        public void copyUserProfile(string accessToken, string fromWho, string srcProfileName, string destProfileName, bool overwrite) {
            copyUserProfileRequest inValue = new copyUserProfileRequest();
            inValue.accessToken = accessToken;
            inValue.fromWho = fromWho;
            inValue.srcProfileName = srcProfileName;
            inValue.destProfileName = destProfileName;
            inValue.overwrite = overwrite;
            ((DataDirectService)(this)).copyUserProfile(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegincopyUserProfile(copyUserProfileRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegincopyUserProfile(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegincopyUserProfile(string accessToken, string fromWho, string srcProfileName, string destProfileName, bool overwrite, System.AsyncCallback callback, object asyncState) {
            copyUserProfileRequest inValue = new copyUserProfileRequest();
            inValue.accessToken = accessToken;
            inValue.fromWho = fromWho;
            inValue.srcProfileName = srcProfileName;
            inValue.destProfileName = destProfileName;
            inValue.overwrite = overwrite;
            return ((DataDirectService)(this)).BegincopyUserProfile(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        copyUserProfileResponse DataDirectService.EndcopyUserProfile(System.IAsyncResult result) {
            return base.Channel.EndcopyUserProfile(result);
        }
        
        /// <summary>
        /// Completes the copy and discards the response; a fault is thrown from here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndcopyUserProfile(System.IAsyncResult result) {
            ((DataDirectService)(this)).EndcopyUserProfile(result);
        }
        
        /// <summary>
        /// Slot 4 holds the overwrite flag boxed as an object, and the bool cast unboxes it; the
        /// other four slots are strings.
        /// </summary>
        private System.IAsyncResult OnBegincopyUserProfile(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string fromWho = ((string)(inValues[1]));
            string srcProfileName = ((string)(inValues[2]));
            string destProfileName = ((string)(inValues[3]));
            bool overwrite = ((bool)(inValues[4]));
            return this.BegincopyUserProfile(accessToken, fromWho, srcProfileName, destProfileName, overwrite, callback, asyncState);
        }
        
        /// <summary>
        /// Returns null because the copy has no value to report, matching the plain
        /// AsyncCompletedEventArgs used below.
        /// </summary>
        private object[] OnEndcopyUserProfile(System.IAsyncResult result) {
            this.EndcopyUserProfile(result);
            return null;
        }
        
        /// <summary>
        /// Raises copyUserProfileCompleted with only error, cancellation and userState, since no
        /// result exists.
        /// </summary>
        private void OncopyUserProfileCompleted(object state) {
            if ((this.copyUserProfileCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.copyUserProfileCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts the copy with a null userState.
        /// </summary>
        public void copyUserProfileAsync(string accessToken, string fromWho, string srcProfileName, string destProfileName, bool overwrite) {
            this.copyUserProfileAsync(accessToken, fromWho, srcProfileName, destProfileName, overwrite, null);
        }
        
        /// <summary>
        /// Event-based copy using the same cached delegate pattern as the other operations.
        /// </summary>
        public void copyUserProfileAsync(string accessToken, string fromWho, string srcProfileName, string destProfileName, bool overwrite, object userState) {
            if ((this.onBegincopyUserProfileDelegate == null)) {
                this.onBegincopyUserProfileDelegate = new BeginOperationDelegate(this.OnBegincopyUserProfile);
            }
            if ((this.onEndcopyUserProfileDelegate == null)) {
                this.onEndcopyUserProfileDelegate = new EndOperationDelegate(this.OnEndcopyUserProfile);
            }
            if ((this.oncopyUserProfileCompletedDelegate == null)) {
                this.oncopyUserProfileCompletedDelegate = new System.Threading.SendOrPostCallback(this.OncopyUserProfileCompleted);
            }
            // Five slots, with overwrite last at index 4, in the order OnBegincopyUserProfile
            // reads them.
            base.InvokeAsync(this.onBegincopyUserProfileDelegate, new object[] {
                        accessToken,
                        fromWho,
                        srcProfileName,
                        destProfileName,
                        overwrite}, this.onEndcopyUserProfileDelegate, this.oncopyUserProfileCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the profile-data request wrapper to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDataForProfileResponse DataDirectService.getDataForProfile(getDataForProfileRequest request) {
            return base.Channel.getDataForProfile(request);
        }
        
        /// <summary>
        /// Blocking profile data fetch. All ten inputs are strings, including maxResults and every
        /// date, and they are copied into the wrapper unchanged, so a value such as maxResults
        /// "100" is not parsed on the client.
        /// </summary>
        public mainData getDataForProfile(string accessToken, string profileOwner, string profileName, string order, string maxResults, string startDate, string endDate, string forecastDate, string tradeDateStart, string tradeDateEnd) {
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
            // Uses the interface cast to reach the explicit wrapper-typed member, then returns the
            // mainData from the response.
            getDataForProfileResponse retVal = ((DataDirectService)(this)).getDataForProfile(inValue);
            return retVal.@return;
        }
        
        /// <summary>
        /// Starts the channel-level profile data fetch and returns the IAsyncResult that the
        /// matching End call needs.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetDataForProfile(getDataForProfileRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetDataForProfile(request, callback, asyncState);
        }
    }
}
