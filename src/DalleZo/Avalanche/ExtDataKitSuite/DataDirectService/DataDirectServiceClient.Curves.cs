/*
 * Client proxy for the curve operations of the DataDirectService contract. Each operation exists
 * as a typed request/response call on the channel, a flat-parameter synchronous wrapper, a
 * Begin/End pair and an event-based Async method. The flat overloads copy their arguments into a
 * fresh request message, call the explicit interface member that forwards to base.Channel, and
 * unwrap the @return field of the response. The Async methods hand an object array to
 * ClientBase.InvokeAsync, which calls the matching OnBegin adapter to unpack it, the OnEnd adapter
 * to box the result, and the OnCompleted adapter to raise the operation's Completed event. The
 * array order built in each Async method must match the indexes its OnBegin adapter reads.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    using System;

    public partial class DataDirectServiceClient : System.ServiceModel.ClientBase<DataDirectService>, DataDirectService {

        /// <summary>
        /// Flat Begin overload for the login-based getAllCurves call. It copies the eight arguments
        /// into a new getAllCurvesRequest and starts the call through the interface member.
        /// callback and asyncState pass through untouched, and the returned IAsyncResult must later
        /// be given to EndgetAllCurves.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetAllCurves(string loginId, string password, string clientName, string fromDate, string toDate, bool includeReportProperties, bool includeResultsetProperties, string exportType, System.AsyncCallback callback, object asyncState) {
            // A new request object per call, so overlapping Begin calls never share one.
            getAllCurvesRequest inValue = new getAllCurvesRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.exportType = exportType;
            // Explicit interface members are reachable only through an interface-typed reference,
            // hence the cast on this.
            return ((DataDirectService)(this)).BegingetAllCurves(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Explicit End returning the whole response message. It has to be explicit because the
        /// public EndgetAllCurves takes the same IAsyncResult parameter and differs only in
        /// returning the string payload.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getAllCurvesResponse DataDirectService.EndgetAllCurves(System.IAsyncResult result) {
            // Hands the IAsyncResult to the channel's End, which waits for the reply if it has not
            // yet arrived.
            return base.Channel.EndgetAllCurves(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndgetAllCurves(System.IAsyncResult result) {
            getAllCurvesResponse retVal = ((DataDirectService)(this)).EndgetAllCurves(result);
            // @return is the response field named return; the @ escapes the C# keyword, and only
            // this string reaches the caller.
            return retVal.@return;
        }
        
        /// <summary>
        /// BeginOperationDelegate adapter for InvokeAsync. It reads the arguments back in the order
        /// getAllCurvesAsync packed them, from [0] loginId to [7] exportType, with the two flags at
        /// [5] and [6]. A reordered array would make the bool unboxing throw InvalidCastException.
        /// </summary>
        private System.IAsyncResult OnBegingetAllCurves(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string loginId = ((string)(inValues[0]));
            string password = ((string)(inValues[1]));
            string clientName = ((string)(inValues[2]));
            string fromDate = ((string)(inValues[3]));
            string toDate = ((string)(inValues[4]));
            bool includeReportProperties = ((bool)(inValues[5]));
            bool includeResultsetProperties = ((bool)(inValues[6]));
            string exportType = ((string)(inValues[7]));
            return this.BegingetAllCurves(loginId, password, clientName, fromDate, toDate, includeReportProperties, includeResultsetProperties, exportType, callback, asyncState);
        }
        
        /// <summary>
        /// EndOperationDelegate adapter. It completes the call and wraps the single string result
        /// in a one-element array, which InvokeAsync passes on as Results.
        /// </summary>
        private object[] OnEndgetAllCurves(System.IAsyncResult result) {
            string retVal = this.EndgetAllCurves(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Completion callback. state is the InvokeAsyncCompletedEventArgs that InvokeAsync built
        /// with Results, Error, Cancelled and UserState, repackaged here into the operation's own
        /// event args. With no subscriber to getAllCurvesCompleted, the result is dropped.
        /// </summary>
        private void OngetAllCurvesCompleted(object state) {
            if ((this.getAllCurvesCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getAllCurvesCompleted(this, new getAllCurvesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Passes a null userState, so handlers cannot tell overlapping calls apart by UserState.
        /// </summary>
        public void getAllCurvesAsync(string loginId, string password, string clientName, string fromDate, string toDate, bool includeReportProperties, bool includeResultsetProperties, string exportType) {
            this.getAllCurvesAsync(loginId, password, clientName, fromDate, toDate, includeReportProperties, includeResultsetProperties, exportType, null);
        }
        
        /// <summary>
        /// Event-based entry point that returns at once and delivers the outcome through
        /// getAllCurvesCompleted. The three delegates are built on first use and kept in fields, so
        /// later calls reuse the same instances.
        /// </summary>
        public void getAllCurvesAsync(string loginId, string password, string clientName, string fromDate, string toDate, bool includeReportProperties, bool includeResultsetProperties, string exportType, object userState) {
            if ((this.onBegingetAllCurvesDelegate == null)) {
                this.onBegingetAllCurvesDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetAllCurves);
            }
            if ((this.onEndgetAllCurvesDelegate == null)) {
                this.onEndgetAllCurvesDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetAllCurves);
            }
            if ((this.ongetAllCurvesCompletedDelegate == null)) {
                this.ongetAllCurvesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetAllCurvesCompleted);
            }
            // ClientBase.InvokeAsync runs the Begin adapter, then the End adapter when the reply
            // comes, then posts the completion callback through the synchronization context
            // current at this call. In a UI the event therefore fires on the calling thread. A
            // failure while ending the call reaches handlers as Error rather than being thrown
            // here.
            base.InvokeAsync(this.onBegingetAllCurvesDelegate, new object[] {
                        loginId,
                        password,
                        clientName,
                        fromDate,
                        toDate,
                        includeReportProperties,
                        includeResultsetProperties,
                        exportType}, this.onEndgetAllCurvesDelegate, this.ongetAllCurvesCompletedDelegate, userState);
        }

        /// <summary>
        /// Message-level synchronous call that forwards the request to base.Channel and blocks
        /// until the response arrives.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getAllCurvesByAccessTokenResponse DataDirectService.getAllCurvesByAccessToken(getAllCurvesByAccessTokenRequest request) {
            return base.Channel.getAllCurvesByAccessToken(request);
        }
        
        /// <summary>
        /// Token variant of getAllCurves: an accessToken replaces loginId, password and clientName.
        /// The remaining five arguments are copied as given, and the dates are passed as strings
        /// with no parsing here.
        /// </summary>
        public string getAllCurvesByAccessToken(string accessToken, string fromDate, string toDate, bool includeReportProperties, bool includeResultsetProperties, string exportType) {
            getAllCurvesByAccessTokenRequest inValue = new getAllCurvesByAccessTokenRequest();
            inValue.accessToken = accessToken;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.exportType = exportType;
            // The blocking call happens here, through the explicit member above.
            getAllCurvesByAccessTokenResponse retVal = ((DataDirectService)(this)).getAllCurvesByAccessToken(inValue);
            return retVal.@return;
        }
        
        /// <summary>
        /// Message-level Begin that returns an IAsyncResult at once while the channel waits for the
        /// reply; callback runs when the reply arrives.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetAllCurvesByAccessToken(getAllCurvesByAccessTokenRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetAllCurvesByAccessToken(request, callback, asyncState);
        }
        
        /// <summary>
        /// Flat Begin overload; the IAsyncResult it returns must go to
        /// EndgetAllCurvesByAccessToken.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetAllCurvesByAccessToken(string accessToken, string fromDate, string toDate, bool includeReportProperties, bool includeResultsetProperties, string exportType, System.AsyncCallback callback, object asyncState) {
            getAllCurvesByAccessTokenRequest inValue = new getAllCurvesByAccessTokenRequest();
            inValue.accessToken = accessToken;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.exportType = exportType;
            return ((DataDirectService)(this)).BegingetAllCurvesByAccessToken(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Explicit for the same reason as EndgetAllCurves: the public End below shares its
        /// parameter list.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getAllCurvesByAccessTokenResponse DataDirectService.EndgetAllCurvesByAccessToken(System.IAsyncResult result) {
            return base.Channel.EndgetAllCurvesByAccessToken(result);
        }
        
        /// <summary>
        /// Completes the call and returns only the string payload of the response.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndgetAllCurvesByAccessToken(System.IAsyncResult result) {
            getAllCurvesByAccessTokenResponse retVal = ((DataDirectService)(this)).EndgetAllCurvesByAccessToken(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Six slots in getAllCurvesByAccessTokenAsync's order: [0] accessToken, [1] fromDate, [2]
        /// toDate, [3] and [4] the flags, [5] exportType.
        /// </summary>
        private System.IAsyncResult OnBegingetAllCurvesByAccessToken(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string fromDate = ((string)(inValues[1]));
            string toDate = ((string)(inValues[2]));
            bool includeReportProperties = ((bool)(inValues[3]));
            bool includeResultsetProperties = ((bool)(inValues[4]));
            string exportType = ((string)(inValues[5]));
            return this.BegingetAllCurvesByAccessToken(accessToken, fromDate, toDate, includeReportProperties, includeResultsetProperties, exportType, callback, asyncState);
        }
        
        /// <summary>
        /// Boxes the string result as the only element of Results.
        /// </summary>
        private object[] OnEndgetAllCurvesByAccessToken(System.IAsyncResult result) {
            string retVal = this.EndgetAllCurvesByAccessToken(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises getAllCurvesByAccessTokenCompleted with the outcome InvokeAsync gathered; nothing
        /// happens without a subscriber.
        /// </summary>
        private void OngetAllCurvesByAccessTokenCompleted(object state) {
            if ((this.getAllCurvesByAccessTokenCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getAllCurvesByAccessTokenCompleted(this, new getAllCurvesByAccessTokenCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload with a null userState.
        /// </summary>
        public void getAllCurvesByAccessTokenAsync(string accessToken, string fromDate, string toDate, bool includeReportProperties, bool includeResultsetProperties, string exportType) {
            this.getAllCurvesByAccessTokenAsync(accessToken, fromDate, toDate, includeReportProperties, includeResultsetProperties, exportType, null);
        }
        
        /// <summary>
        /// Uses the same lazy delegate caching as the other Async methods. The outcome arrives
        /// through getAllCurvesByAccessTokenCompleted, not as a return value.
        /// </summary>
        public void getAllCurvesByAccessTokenAsync(string accessToken, string fromDate, string toDate, bool includeReportProperties, bool includeResultsetProperties, string exportType, object userState) {
            if ((this.onBegingetAllCurvesByAccessTokenDelegate == null)) {
                this.onBegingetAllCurvesByAccessTokenDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetAllCurvesByAccessToken);
            }
            if ((this.onEndgetAllCurvesByAccessTokenDelegate == null)) {
                this.onEndgetAllCurvesByAccessTokenDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetAllCurvesByAccessToken);
            }
            if ((this.ongetAllCurvesByAccessTokenCompletedDelegate == null)) {
                this.ongetAllCurvesByAccessTokenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetAllCurvesByAccessTokenCompleted);
            }
            // OnBegingetAllCurvesByAccessToken unpacks the array built here, so a new parameter
            // has to be added at the same index in both.
            base.InvokeAsync(this.onBegingetAllCurvesByAccessTokenDelegate, new object[] {
                        accessToken,
                        fromDate,
                        toDate,
                        includeReportProperties,
                        includeResultsetProperties,
                        exportType}, this.onEndgetAllCurvesByAccessTokenDelegate, this.ongetAllCurvesByAccessTokenCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Message-level call returning the full getDataForAllCurvesResponse from the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDataForAllCurvesResponse DataDirectService.getDataForAllCurves(getDataForAllCurvesRequest request) {
            return base.Channel.getDataForAllCurves(request);
        }
        
        /// <summary>
        /// Unlike the getAllCurves calls, this returns a profileData object rather than a string
        /// and takes no exportType; the five arguments go into the request unchanged.
        /// </summary>
        public profileData getDataForAllCurves(string accessToken, string fromDate, string toDate, bool includeReportProperties, bool includeResultsetProperties) {
            getDataForAllCurvesRequest inValue = new getDataForAllCurvesRequest();
            inValue.accessToken = accessToken;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            getDataForAllCurvesResponse retVal = ((DataDirectService)(this)).getDataForAllCurves(inValue);
            return retVal.@return;
        }
        
        /// <summary>
        /// Message-level Begin that forwards straight to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetDataForAllCurves(getDataForAllCurvesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetDataForAllCurves(request, callback, asyncState);
        }
        
        /// <summary>
        /// Flat Begin overload for getDataForAllCurves; finish it with EndgetDataForAllCurves.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetDataForAllCurves(string accessToken, string fromDate, string toDate, bool includeReportProperties, bool includeResultsetProperties, System.AsyncCallback callback, object asyncState) {
            getDataForAllCurvesRequest inValue = new getDataForAllCurvesRequest();
            inValue.accessToken = accessToken;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            return ((DataDirectService)(this)).BegingetDataForAllCurves(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Explicit End giving the response message; the public overload below unwraps it.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDataForAllCurvesResponse DataDirectService.EndgetDataForAllCurves(System.IAsyncResult result) {
            return base.Channel.EndgetDataForAllCurves(result);
        }
        
        /// <summary>
        /// Returns the profileData payload of the response.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public profileData EndgetDataForAllCurves(System.IAsyncResult result) {
            getDataForAllCurvesResponse retVal = ((DataDirectService)(this)).EndgetDataForAllCurves(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Five slots: [0] accessToken, [1] fromDate, [2] toDate, [3] includeReportProperties, [4]
        /// includeResultsetProperties.
        /// </summary>
        private System.IAsyncResult OnBegingetDataForAllCurves(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string fromDate = ((string)(inValues[1]));
            string toDate = ((string)(inValues[2]));
            bool includeReportProperties = ((bool)(inValues[3]));
            bool includeResultsetProperties = ((bool)(inValues[4]));
            return this.BegingetDataForAllCurves(accessToken, fromDate, toDate, includeReportProperties, includeResultsetProperties, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the profileData result as the single element of Results.
        /// </summary>
        private object[] OnEndgetDataForAllCurves(System.IAsyncResult result) {
            profileData retVal = this.EndgetDataForAllCurves(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises getDataForAllCurvesCompleted when someone has subscribed, otherwise drops the
        /// outcome.
        /// </summary>
        private void OngetDataForAllCurvesCompleted(object state) {
            if ((this.getDataForAllCurvesCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getDataForAllCurvesCompleted(this, new getDataForAllCurvesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload with a null userState.
        /// </summary>
        public void getDataForAllCurvesAsync(string accessToken, string fromDate, string toDate, bool includeReportProperties, bool includeResultsetProperties) {
            this.getDataForAllCurvesAsync(accessToken, fromDate, toDate, includeReportProperties, includeResultsetProperties, null);
        }
        
        /// <summary>
        /// Starts the call without blocking; the delegates are created once and then reused.
        /// </summary>
        public void getDataForAllCurvesAsync(string accessToken, string fromDate, string toDate, bool includeReportProperties, bool includeResultsetProperties, object userState) {
            if ((this.onBegingetDataForAllCurvesDelegate == null)) {
                this.onBegingetDataForAllCurvesDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetDataForAllCurves);
            }
            if ((this.onEndgetDataForAllCurvesDelegate == null)) {
                this.onEndgetDataForAllCurvesDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetDataForAllCurves);
            }
            if ((this.ongetDataForAllCurvesCompletedDelegate == null)) {
                this.ongetDataForAllCurvesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDataForAllCurvesCompleted);
            }
            // The element order here must match the indexes read in OnBegingetDataForAllCurves.
            base.InvokeAsync(this.onBegingetDataForAllCurvesDelegate, new object[] {
                        accessToken,
                        fromDate,
                        toDate,
                        includeReportProperties,
                        includeResultsetProperties}, this.onEndgetDataForAllCurvesDelegate, this.ongetDataForAllCurvesCompletedDelegate, userState);
        }

        /// <summary>
        /// Message-level synchronous getCurves over the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getCurvesResponse DataDirectService.getCurves(getCurvesRequest request) {
            return base.Channel.getCurves(request);
        }
        
        /// <summary>
        /// Login variant that narrows the result to the named curves. The ten arguments fill a
        /// getCurvesRequest, with curveNames and propertyFilter stored as the caller's own array
        /// references rather than copies. The string payload is returned.
        /// </summary>
        public string getCurves(string loginId, string password, string clientName, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, labelValue[] propertyFilter) {
            getCurvesRequest inValue = new getCurvesRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.curveNames = curveNames;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.exportType = exportType;
            inValue.propertyFilter = propertyFilter;
            getCurvesResponse retVal = ((DataDirectService)(this)).getCurves(inValue);
            return retVal.@return;
        }
        
        /// <summary>
        /// Message-level Begin for getCurves.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetCurves(getCurvesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetCurves(request, callback, asyncState);
        }
        
        /// <summary>
        /// Flat Begin overload with the same ten fields as getCurves plus callback and asyncState;
        /// finish it with EndgetCurves.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetCurves(string loginId, string password, string clientName, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, labelValue[] propertyFilter, System.AsyncCallback callback, object asyncState) {
            getCurvesRequest inValue = new getCurvesRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.curveNames = curveNames;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.exportType = exportType;
            inValue.propertyFilter = propertyFilter;
            return ((DataDirectService)(this)).BegingetCurves(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Explicit End returning the response message; it is explicit because the public
        /// EndgetCurves has the same parameter.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getCurvesResponse DataDirectService.EndgetCurves(System.IAsyncResult result) {
            return base.Channel.EndgetCurves(result);
        }
        
        /// <summary>
        /// Completes the call and returns the string payload.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndgetCurves(System.IAsyncResult result) {
            getCurvesResponse retVal = ((DataDirectService)(this)).EndgetCurves(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Ten slots in getCurvesAsync's order. The array slots are [5] curveNames as string[] and
        /// [9] propertyFilter as labelValue[], and the flags sit at [6] and [7]. A mismatch throws
        /// InvalidCastException.
        /// </summary>
        private System.IAsyncResult OnBegingetCurves(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string loginId = ((string)(inValues[0]));
            string password = ((string)(inValues[1]));
            string clientName = ((string)(inValues[2]));
            string fromDate = ((string)(inValues[3]));
            string toDate = ((string)(inValues[4]));
            string[] curveNames = ((string[])(inValues[5]));
            bool includeReportProperties = ((bool)(inValues[6]));
            bool includeResultsetProperties = ((bool)(inValues[7]));
            string exportType = ((string)(inValues[8]));
            labelValue[] propertyFilter = ((labelValue[])(inValues[9]));
            return this.BegingetCurves(loginId, password, clientName, fromDate, toDate, curveNames, includeReportProperties, includeResultsetProperties, exportType, propertyFilter, callback, asyncState);
        }
        
        /// <summary>
        /// A single-element Results array holding the string reply.
        /// </summary>
        private object[] OnEndgetCurves(System.IAsyncResult result) {
            string retVal = this.EndgetCurves(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises getCurvesCompleted with the gathered Results, Error, Cancelled and UserState;
        /// without subscribers the outcome is lost.
        /// </summary>
        private void OngetCurvesCompleted(object state) {
            if ((this.getCurvesCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getCurvesCompleted(this, new getCurvesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void getCurvesAsync(string loginId, string password, string clientName, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, labelValue[] propertyFilter) {
            this.getCurvesAsync(loginId, password, clientName, fromDate, toDate, curveNames, includeReportProperties, includeResultsetProperties, exportType, propertyFilter, null);
        }
        
        /// <summary>
        /// Non-blocking getCurves; the three adapter delegates are created on first use and cached.
        /// </summary>
        public void getCurvesAsync(string loginId, string password, string clientName, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, labelValue[] propertyFilter, object userState) {
            if ((this.onBegingetCurvesDelegate == null)) {
                this.onBegingetCurvesDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetCurves);
            }
            if ((this.onEndgetCurvesDelegate == null)) {
                this.onEndgetCurvesDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetCurves);
            }
            if ((this.ongetCurvesCompletedDelegate == null)) {
                this.ongetCurvesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetCurvesCompleted);
            }
            // The array order must stay in step with OnBegingetCurves, which reads propertyFilter
            // from [9].
            base.InvokeAsync(this.onBegingetCurvesDelegate, new object[] {
                        loginId,
                        password,
                        clientName,
                        fromDate,
                        toDate,
                        curveNames,
                        includeReportProperties,
                        includeResultsetProperties,
                        exportType,
                        propertyFilter}, this.onEndgetCurvesDelegate, this.ongetCurvesCompletedDelegate, userState);
        }

        /// <summary>
        /// Message-level synchronous getCurvesByAccessToken over the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getCurvesByAccessTokenResponse DataDirectService.getCurvesByAccessToken(getCurvesByAccessTokenRequest request) {
            return base.Channel.getCurvesByAccessToken(request);
        }
        
        /// <summary>
        /// Token variant of getCurves: an accessToken replaces the three login fields, leaving
        /// eight arguments copied into the request, with arrays passed by reference.
        /// </summary>
        public string getCurvesByAccessToken(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, labelValue[] propertyFilter) {
            getCurvesByAccessTokenRequest inValue = new getCurvesByAccessTokenRequest();
            inValue.accessToken = accessToken;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.curveNames = curveNames;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.exportType = exportType;
            inValue.propertyFilter = propertyFilter;
            getCurvesByAccessTokenResponse retVal = ((DataDirectService)(this)).getCurvesByAccessToken(inValue);
            return retVal.@return;
        }
        
        /// <summary>
        /// Message-level Begin that returns without waiting.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetCurvesByAccessToken(getCurvesByAccessTokenRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetCurvesByAccessToken(request, callback, asyncState);
        }
        
        /// <summary>
        /// Flat Begin overload; pass its IAsyncResult to EndgetCurvesByAccessToken.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetCurvesByAccessToken(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, labelValue[] propertyFilter, System.AsyncCallback callback, object asyncState) {
            getCurvesByAccessTokenRequest inValue = new getCurvesByAccessTokenRequest();
            inValue.accessToken = accessToken;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.curveNames = curveNames;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.exportType = exportType;
            inValue.propertyFilter = propertyFilter;
            return ((DataDirectService)(this)).BegingetCurvesByAccessToken(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Explicit End returning the response message, so the public End below can return the
        /// string with the same parameter list.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getCurvesByAccessTokenResponse DataDirectService.EndgetCurvesByAccessToken(System.IAsyncResult result) {
            return base.Channel.EndgetCurvesByAccessToken(result);
        }
        
        /// <summary>
        /// Returns the string payload.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndgetCurvesByAccessToken(System.IAsyncResult result) {
            getCurvesByAccessTokenResponse retVal = ((DataDirectService)(this)).EndgetCurvesByAccessToken(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Eight slots: [0] accessToken, [1] and [2] the dates, [3] curveNames, [4] and [5] the
        /// flags, [6] exportType, [7] propertyFilter.
        /// </summary>
        private System.IAsyncResult OnBegingetCurvesByAccessToken(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string fromDate = ((string)(inValues[1]));
            string toDate = ((string)(inValues[2]));
            string[] curveNames = ((string[])(inValues[3]));
            bool includeReportProperties = ((bool)(inValues[4]));
            bool includeResultsetProperties = ((bool)(inValues[5]));
            string exportType = ((string)(inValues[6]));
            labelValue[] propertyFilter = ((labelValue[])(inValues[7]));
            return this.BegingetCurvesByAccessToken(accessToken, fromDate, toDate, curveNames, includeReportProperties, includeResultsetProperties, exportType, propertyFilter, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the string reply for InvokeAsync's Results.
        /// </summary>
        private object[] OnEndgetCurvesByAccessToken(System.IAsyncResult result) {
            string retVal = this.EndgetCurvesByAccessToken(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises getCurvesByAccessTokenCompleted if anyone listens.
        /// </summary>
        private void OngetCurvesByAccessTokenCompleted(object state) {
            if ((this.getCurvesByAccessTokenCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getCurvesByAccessTokenCompleted(this, new getCurvesByAccessTokenCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload with a null userState.
        /// </summary>
        public void getCurvesByAccessTokenAsync(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, labelValue[] propertyFilter) {
            this.getCurvesByAccessTokenAsync(accessToken, fromDate, toDate, curveNames, includeReportProperties, includeResultsetProperties, exportType, propertyFilter, null);
        }
        
        /// <summary>
        /// Event-based getCurvesByAccessToken; the outcome arrives through
        /// getCurvesByAccessTokenCompleted.
        /// </summary>
        public void getCurvesByAccessTokenAsync(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, labelValue[] propertyFilter, object userState) {
            if ((this.onBegingetCurvesByAccessTokenDelegate == null)) {
                this.onBegingetCurvesByAccessTokenDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetCurvesByAccessToken);
            }
            if ((this.onEndgetCurvesByAccessTokenDelegate == null)) {
                this.onEndgetCurvesByAccessTokenDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetCurvesByAccessToken);
            }
            if ((this.ongetCurvesByAccessTokenCompletedDelegate == null)) {
                this.ongetCurvesByAccessTokenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetCurvesByAccessTokenCompleted);
            }
            // The packing order matches the indexes read in OnBegingetCurvesByAccessToken.
            base.InvokeAsync(this.onBegingetCurvesByAccessTokenDelegate, new object[] {
                        accessToken,
                        fromDate,
                        toDate,
                        curveNames,
                        includeReportProperties,
                        includeResultsetProperties,
                        exportType,
                        propertyFilter}, this.onEndgetCurvesByAccessTokenDelegate, this.ongetCurvesByAccessTokenCompletedDelegate, userState);
        }

        /// <summary>
        /// Message-level synchronous getDataForCurves over the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDataForCurvesResponse DataDirectService.getDataForCurves(getDataForCurvesRequest request) {
            return base.Channel.getDataForCurves(request);
        }
        
        /// <summary>
        /// Curve-filtered data call. Like getDataForAllCurves it returns profileData and takes no
        /// exportType, but it adds curveNames and propertyFilter, both passed by reference.
        /// </summary>
        public profileData getDataForCurves(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, labelValue[] propertyFilter) {
            getDataForCurvesRequest inValue = new getDataForCurvesRequest();
            inValue.accessToken = accessToken;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.curveNames = curveNames;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.propertyFilter = propertyFilter;
            getDataForCurvesResponse retVal = ((DataDirectService)(this)).getDataForCurves(inValue);
            return retVal.@return;
        }
        
        /// <summary>
        /// Message-level Begin for getDataForCurves.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetDataForCurves(getDataForCurvesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetDataForCurves(request, callback, asyncState);
        }
        
        /// <summary>
        /// Flat Begin overload; finish it with EndgetDataForCurves.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetDataForCurves(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, labelValue[] propertyFilter, System.AsyncCallback callback, object asyncState) {
            getDataForCurvesRequest inValue = new getDataForCurvesRequest();
            inValue.accessToken = accessToken;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.curveNames = curveNames;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.propertyFilter = propertyFilter;
            return ((DataDirectService)(this)).BegingetDataForCurves(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Explicit End giving the whole response message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDataForCurvesResponse DataDirectService.EndgetDataForCurves(System.IAsyncResult result) {
            return base.Channel.EndgetDataForCurves(result);
        }
        
        /// <summary>
        /// Returns the profileData payload.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public profileData EndgetDataForCurves(System.IAsyncResult result) {
            getDataForCurvesResponse retVal = ((DataDirectService)(this)).EndgetDataForCurves(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Seven slots: [3] curveNames and [6] propertyFilter are the arrays, and [4] and [5] are
        /// the flags.
        /// </summary>
        private System.IAsyncResult OnBegingetDataForCurves(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string fromDate = ((string)(inValues[1]));
            string toDate = ((string)(inValues[2]));
            string[] curveNames = ((string[])(inValues[3]));
            bool includeReportProperties = ((bool)(inValues[4]));
            bool includeResultsetProperties = ((bool)(inValues[5]));
            labelValue[] propertyFilter = ((labelValue[])(inValues[6]));
            return this.BegingetDataForCurves(accessToken, fromDate, toDate, curveNames, includeReportProperties, includeResultsetProperties, propertyFilter, callback, asyncState);
        }
        
        /// <summary>
        /// Puts the profileData reply in a one-element Results array.
        /// </summary>
        private object[] OnEndgetDataForCurves(System.IAsyncResult result) {
            profileData retVal = this.EndgetDataForCurves(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises getDataForCurvesCompleted when subscribed; otherwise the outcome is dropped.
        /// </summary>
        private void OngetDataForCurvesCompleted(object state) {
            if ((this.getDataForCurvesCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getDataForCurvesCompleted(this, new getDataForCurvesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload with a null userState.
        /// </summary>
        public void getDataForCurvesAsync(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, labelValue[] propertyFilter) {
            this.getDataForCurvesAsync(accessToken, fromDate, toDate, curveNames, includeReportProperties, includeResultsetProperties, propertyFilter, null);
        }
        
        /// <summary>
        /// Non-blocking getDataForCurves with lazily cached delegates.
        /// </summary>
        public void getDataForCurvesAsync(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, labelValue[] propertyFilter, object userState) {
            if ((this.onBegingetDataForCurvesDelegate == null)) {
                this.onBegingetDataForCurvesDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetDataForCurves);
            }
            if ((this.onEndgetDataForCurvesDelegate == null)) {
                this.onEndgetDataForCurvesDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetDataForCurves);
            }
            if ((this.ongetDataForCurvesCompletedDelegate == null)) {
                this.ongetDataForCurvesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDataForCurvesCompleted);
            }
            // The order here must match the indexes read in OnBegingetDataForCurves.
            base.InvokeAsync(this.onBegingetDataForCurvesDelegate, new object[] {
                        accessToken,
                        fromDate,
                        toDate,
                        curveNames,
                        includeReportProperties,
                        includeResultsetProperties,
                        propertyFilter}, this.onEndgetDataForCurvesDelegate, this.ongetDataForCurvesCompletedDelegate, userState);
        }

        /// <summary>
        /// Message-level synchronous getCurvesModified over the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getCurvesModifiedResponse DataDirectService.getCurvesModified(getCurvesModifiedRequest request) {
            return base.Channel.getCurvesModified(request);
        }
        
        /// <summary>
        /// Login variant of getCurves with one more filter; eleven arguments fill the request and
        /// the string payload is returned.
        /// </summary>
        public string getCurvesModified(string loginId, string password, string clientName, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, string minDateModified, labelValue[] propertyFilter) {
            getCurvesModifiedRequest inValue = new getCurvesModifiedRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.curveNames = curveNames;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.exportType = exportType;
            // minDateModified is a string and is sent as given, like fromDate and toDate.
            inValue.minDateModified = minDateModified;
            inValue.propertyFilter = propertyFilter;
            getCurvesModifiedResponse retVal = ((DataDirectService)(this)).getCurvesModified(inValue);
            return retVal.@return;
        }
        
        /// <summary>
        /// Message-level Begin for getCurvesModified; it returns at once and runs callback when the
        /// reply arrives.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetCurvesModified(getCurvesModifiedRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetCurvesModified(request, callback, asyncState);
        }
    }
}
