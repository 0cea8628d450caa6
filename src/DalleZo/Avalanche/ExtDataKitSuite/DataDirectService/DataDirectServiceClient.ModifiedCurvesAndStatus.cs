/*
 * Wraps six service operations so callers can pass loose arguments instead of request objects:
 * getCurvesModified, getCurvesModifiedByAccessToken, getDataForCurvesModified,
 * getProfilesByUserAndProperty, getCurvesByStatus and getDataForCurvesByStatus. For each one, the
 * explicit DataDirectService members forward request objects to base.Channel, and the public
 * overloads build requests and unwrap @return. The event-based Async overloads pack their
 * arguments into an object array for ClientBase.InvokeAsync. The private OnBegin helper unpacks
 * that array by index, the OnEnd helper packs the result back into an array, and the
 * On...Completed helper raises the matching event. The array layout is the contract that ties each
 * Async overload to its helpers.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    
    
    public partial class DataDirectServiceClient : System.ServiceModel.ClientBase<DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService>, DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService {
        
        /// <summary>
        /// This builds the message-contract request from loose arguments. It then calls the
        /// explicit interface member through a cast, because only that overload takes the request
        /// object. Calling the public overload by name would resolve back to this method.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetCurvesModified(string loginId, string password, string clientName, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, string minDateModified, labelValue[] propertyFilter, System.AsyncCallback callback, object asyncState) {
            // A new request is built on every call, so two Begin calls in flight never share one.
            // Nothing here checks the dates, curve names or filter; they reach the request exactly
            // as passed.
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesModifiedRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesModifiedRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.curveNames = curveNames;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.exportType = exportType;
            inValue.minDateModified = minDateModified;
            inValue.propertyFilter = propertyFilter;
            // The cast to the service interface selects the explicit implementation that forwards
            // to the channel.
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetCurvesModified(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Hands the IAsyncResult back to the channel, which finishes the call. A fault returned by
        /// the service is thrown from here rather than from the Begin call, so callers must be
        /// ready to catch it at End.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesModifiedResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetCurvesModified(System.IAsyncResult result) {
            return base.Channel.EndgetCurvesModified(result);
        }
        
        /// <summary>
        /// This unwraps the message-contract response so callers get only the returned string. It
        /// must receive the IAsyncResult from the matching Begin call on this client.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndgetCurvesModified(System.IAsyncResult result) {
            // This goes through the explicit member above, so any exception from the channel
            // propagates before @return is read and nothing is returned for a failed call.
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesModifiedResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetCurvesModified(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// The index of each cast here must match the position of that argument in the array built
        /// by getCurvesModifiedAsync. Adding, removing or reordering a parameter in one place
        /// without the other shifts every later value and fails the casts at run time. For example,
        /// index 6 must stay includeReportProperties and index 10 must stay propertyFilter.
        /// </summary>
        private System.IAsyncResult OnBegingetCurvesModified(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Slots 0 to 2 carry the login credentials. A cast of null to string yields null, so
            // missing credentials are not caught here and are passed on to the request.
            string loginId = ((string)(inValues[0]));
            string password = ((string)(inValues[1]));
            string clientName = ((string)(inValues[2]));
            string fromDate = ((string)(inValues[3]));
            string toDate = ((string)(inValues[4]));
            // A null curveNames array survives the cast and is stored in the request as null.
            string[] curveNames = ((string[])(inValues[5]));
            // Both flags are unboxed from object, so a null or non-bool in slots 6 or 7 throws
            // InvalidCastException or NullReferenceException on the background path rather than
            // being sent.
            bool includeReportProperties = ((bool)(inValues[6]));
            bool includeResultsetProperties = ((bool)(inValues[7]));
            // exportType and minDateModified are plain strings, and no format is checked before
            // they are copied into the request.
            string exportType = ((string)(inValues[8]));
            string minDateModified = ((string)(inValues[9]));
            // Slot 10 is the last one read. An array shorter than eleven elements throws
            // IndexOutOfRangeException at the first missing slot, before any request is built.
            labelValue[] propertyFilter = ((labelValue[])(inValues[10]));
            // The callback and asyncState that InvokeAsync supplied are passed through unchanged.
            // That is how ClientBase learns that the channel call has finished and when to run the
            // end delegate.
            return this.BegingetCurvesModified(loginId, password, clientName, fromDate, toDate, curveNames, includeReportProperties, includeResultsetProperties, exportType, minDateModified, propertyFilter, callback, asyncState);
        }
        
        /// <summary>
        /// The completed event args read their result from this array, so the single return value
        /// must stay at index 0.
        /// </summary>
        private object[] OnEndgetCurvesModified(System.IAsyncResult result) {
            // If EndgetCurvesModified throws, no array is built. ClientBase then reports the
            // exception as the Error of the completion state instead of a result array.
            string retVal = this.EndgetCurvesModified(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// The state passed in here is the InvokeAsyncCompletedEventArgs that ClientBase builds
        /// from the end delegate's result. Error and Cancelled are copied into the event args
        /// unchanged, so a failed call still reaches this method.
        /// </summary>
        private void OngetCurvesModifiedCompleted(object state) {
            // With no handler attached, the completion is dropped, including any error. A caller
            // that subscribes after the call has finished never sees that call's outcome.
            if ((this.getCurvesModifiedCompleted != null)) {
                // The cast throws InvalidCastException if state is anything other than an
                // InvokeAsyncCompletedEventArgs.
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getCurvesModifiedCompleted(this, new getCurvesModifiedCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// This overload passes a null user state, so any callers waiting on the completed event
        /// cannot tell two concurrent calls of this operation apart.
        /// </summary>
        public void getCurvesModifiedAsync(string loginId, string password, string clientName, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, string minDateModified, labelValue[] propertyFilter) {
            // The eleven arguments are passed in parameter order, and the full overload copies
            // them into its array in that same order.
            this.getCurvesModifiedAsync(loginId, password, clientName, fromDate, toDate, curveNames, includeReportProperties, includeResultsetProperties, exportType, minDateModified, propertyFilter, null);
        }
        
        /// <summary>
        /// The three delegates are created once and cached in fields. Each later call reuses them
        /// instead of allocating new ones. They bind only to instance methods, so caching them
        /// keeps the same behaviour.
        /// </summary>
        public void getCurvesModifiedAsync(string loginId, string password, string clientName, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, string minDateModified, labelValue[] propertyFilter, object userState) {
            if ((this.onBegingetCurvesModifiedDelegate == null)) {
                this.onBegingetCurvesModifiedDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetCurvesModified);
            }
            if ((this.onEndgetCurvesModifiedDelegate == null)) {
                this.onEndgetCurvesModifiedDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetCurvesModified);
            }
            // The completed callback is a SendOrPostCallback because ClientBase posts it through
            // the synchronization context of the thread that called InvokeAsync. A handler started
            // from a UI thread therefore runs back on that thread.
            if ((this.ongetCurvesModifiedCompletedDelegate == null)) {
                this.ongetCurvesModifiedCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetCurvesModifiedCompleted);
            }
            // The order of this array fixes the indices that OnBegingetCurvesModified reads. It
            // must list all eleven arguments in the same order as that method's casts.
            base.InvokeAsync(this.onBegingetCurvesModifiedDelegate, new object[] {
                        loginId,
                        password,
                        clientName,
                        fromDate,
                        toDate,
                        curveNames,
                        includeReportProperties,
                        includeResultsetProperties,
                        exportType,
                        minDateModified,
                        propertyFilter}, this.onEndgetCurvesModifiedDelegate, this.ongetCurvesModifiedCompletedDelegate, userState);
        }
        
        /// <summary>
        /// This is a blocking call on the channel proxy. The calling thread waits until the reply
        /// arrives or until the binding's timeout ends the call with an exception.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getCurvesModifiedByAccessTokenResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getCurvesModifiedByAccessToken(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesModifiedByAccessTokenRequest request) {
            return base.Channel.getCurvesModifiedByAccessToken(request);
        }
        
        /// <summary>
        /// This is the blocking form: it sends one request on the channel and waits for the
        /// response. Any fault or communication error from the channel surfaces here as an
        /// exception.
        /// </summary>
        public string getCurvesModifiedByAccessToken(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, string minDateModified, labelValue[] propertyFilter) {
            // Unlike getCurvesModified, this request carries an access token in place of loginId,
            // password and clientName. The other eight fields keep the same names and meaning.
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesModifiedByAccessTokenRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesModifiedByAccessTokenRequest();
            inValue.accessToken = accessToken;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.curveNames = curveNames;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.exportType = exportType;
            inValue.minDateModified = minDateModified;
            inValue.propertyFilter = propertyFilter;
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesModifiedByAccessTokenResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getCurvesModifiedByAccessToken(inValue);
            // The string in @return is handed back as is. This method neither parses nor checks
            // it, so whatever the response held reaches the caller unchanged.
            return retVal.@return;
        }
        
        /// <summary>
        /// Starts the call on the channel and returns at once. The returned IAsyncResult is the
        /// only handle the caller has for EndgetCurvesModifiedByAccessToken.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetCurvesModifiedByAccessToken(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesModifiedByAccessTokenRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetCurvesModifiedByAccessToken(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetCurvesModifiedByAccessToken(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, string minDateModified, labelValue[] propertyFilter, System.AsyncCallback callback, object asyncState) {
            // The request is filled field by field exactly as in the blocking overload, so a
            // change to the fields in one of the two must also be made in the other.
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesModifiedByAccessTokenRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesModifiedByAccessTokenRequest();
            inValue.accessToken = accessToken;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.curveNames = curveNames;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.exportType = exportType;
            inValue.minDateModified = minDateModified;
            inValue.propertyFilter = propertyFilter;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetCurvesModifiedByAccessToken(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getCurvesModifiedByAccessTokenResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetCurvesModifiedByAccessToken(System.IAsyncResult result) {
            return base.Channel.EndgetCurvesModifiedByAccessToken(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndgetCurvesModifiedByAccessToken(System.IAsyncResult result) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesModifiedByAccessTokenResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetCurvesModifiedByAccessToken(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// The indices here must match the nine-element array in
        /// getCurvesModifiedByAccessTokenAsync. This list has no loginId, password or clientName,
        /// so accessToken is at 0 and propertyFilter at 8.
        /// </summary>
        private System.IAsyncResult OnBegingetCurvesModifiedByAccessToken(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Compared with OnBegingetCurvesModified, every later index is three lower. For
            // example, includeReportProperties moves from 6 to 4 and minDateModified from 9 to 7.
            string accessToken = ((string)(inValues[0]));
            string fromDate = ((string)(inValues[1]));
            string toDate = ((string)(inValues[2]));
            string[] curveNames = ((string[])(inValues[3]));
            // Slots 4 and 5 hold boxed bool values when the array comes from
            // getCurvesModifiedByAccessTokenAsync, because its bool parameters are boxed as they
            // enter the object array; these unboxing casts rely on that.
            bool includeReportProperties = ((bool)(inValues[4]));
            bool includeResultsetProperties = ((bool)(inValues[5]));
            string exportType = ((string)(inValues[6]));
            string minDateModified = ((string)(inValues[7]));
            labelValue[] propertyFilter = ((labelValue[])(inValues[8]));
            // The unpacked values go to the public Begin overload, which builds the request. That
            // keeps the synchronous, Begin/End and event-based paths on the same request-building
            // code.
            return this.BegingetCurvesModifiedByAccessToken(accessToken, fromDate, toDate, curveNames, includeReportProperties, includeResultsetProperties, exportType, minDateModified, propertyFilter, callback, asyncState);
        }
        
    /// <summary>
    /// As with the other end helpers, the result goes at index 0 of a one-element array for the
    /// completed event args.
    /// </summary>
    private object[] OnEndgetCurvesModifiedByAccessToken(System.IAsyncResult result) {
            // Runs on the thread that completes the channel call, before ClientBase posts the
            // completed callback to the caller's context.
            string retVal = this.EndgetCurvesModifiedByAccessToken(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Cancelled and Error come straight from ClientBase's completion state and are forwarded
        /// unchanged.
        /// </summary>
        private void OngetCurvesModifiedByAccessTokenCompleted(object state) {
            // When the call failed, Error is set and Results holds no value from the end helper,
            // because that helper threw before building its array.
            if ((this.getCurvesModifiedByAccessTokenCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getCurvesModifiedByAccessTokenCompleted(this, new getCurvesModifiedByAccessTokenCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Forwards with a null userState, so handlers of getCurvesModifiedByAccessTokenCompleted
        /// see null in UserState for calls started here.
        /// </summary>
        public void getCurvesModifiedByAccessTokenAsync(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, string minDateModified, labelValue[] propertyFilter) {
            this.getCurvesModifiedByAccessTokenAsync(accessToken, fromDate, toDate, curveNames, includeReportProperties, includeResultsetProperties, exportType, minDateModified, propertyFilter, null);
        }
        
        /// <summary>
        /// The delegates are created once and reused. The array below must keep the order that
        /// OnBegingetCurvesModifiedByAccessToken reads.
        /// </summary>
        public void getCurvesModifiedByAccessTokenAsync(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, string minDateModified, labelValue[] propertyFilter, object userState) {
            if ((this.onBegingetCurvesModifiedByAccessTokenDelegate == null)) {
                this.onBegingetCurvesModifiedByAccessTokenDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetCurvesModifiedByAccessToken);
            }
            if ((this.onEndgetCurvesModifiedByAccessTokenDelegate == null)) {
                this.onEndgetCurvesModifiedByAccessTokenDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetCurvesModifiedByAccessToken);
            }
            if ((this.ongetCurvesModifiedByAccessTokenCompletedDelegate == null)) {
                this.ongetCurvesModifiedByAccessTokenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetCurvesModifiedByAccessTokenCompleted);
            }
            // Nine values in the order accessToken, fromDate, toDate, curveNames, the two flags,
            // exportType, minDateModified, propertyFilter. The flags are boxed here and unboxed at
            // slots 4 and 5.
            base.InvokeAsync(this.onBegingetCurvesModifiedByAccessTokenDelegate, new object[] {
                        accessToken,
                        fromDate,
                        toDate,
                        curveNames,
                        includeReportProperties,
                        includeResultsetProperties,
                        exportType,
                        minDateModified,
                        propertyFilter}, this.onEndgetCurvesModifiedByAccessTokenDelegate, this.ongetCurvesModifiedByAccessTokenCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the curve-data request to the channel and blocks until the
        /// getDataForCurvesModifiedResponse arrives or the call fails.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesModifiedResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getDataForCurvesModified(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesModifiedRequest request) {
            return base.Channel.getDataForCurvesModified(request);
        }
        
        /// <summary>
        /// Unlike the curve list calls, this operation returns a profileData object rather than a
        /// string, and it takes no exportType.
        /// </summary>
        public DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.profileData getDataForCurvesModified(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string minDateModified, labelValue[] propertyFilter) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesModifiedRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesModifiedRequest();
            inValue.accessToken = accessToken;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.curveNames = curveNames;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.minDateModified = minDateModified;
            inValue.propertyFilter = propertyFilter;
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesModifiedResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getDataForCurvesModified(inValue);
            // The profileData object from @return is returned as the same reference, and this
            // method does not inspect it.
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetDataForCurvesModified(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesModifiedRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetDataForCurvesModified(request, callback, asyncState);
        }
        
        /// <summary>
        /// Starts the data request without blocking. The returned IAsyncResult must later go to
        /// EndgetDataForCurvesModified on the same client to obtain the profileData.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetDataForCurvesModified(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string minDateModified, labelValue[] propertyFilter, System.AsyncCallback callback, object asyncState) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesModifiedRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesModifiedRequest();
            inValue.accessToken = accessToken;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.curveNames = curveNames;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.minDateModified = minDateModified;
            inValue.propertyFilter = propertyFilter;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetDataForCurvesModified(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the asynchronous data call on the channel. A service fault or a transport
        /// error for this operation is raised here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesModifiedResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetDataForCurvesModified(System.IAsyncResult result) {
            return base.Channel.EndgetDataForCurvesModified(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.profileData EndgetDataForCurvesModified(System.IAsyncResult result) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesModifiedResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetDataForCurvesModified(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// This method reads eight slots. minDateModified sits at index 6 because there is no
        /// exportType here, so positions differ from the curves-modified operations.
        /// </summary>
        private System.IAsyncResult OnBegingetDataForCurvesModified(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // With the eight-element array from getDataForCurvesModifiedAsync, propertyFilter sits
            // at index 7, one lower than in OnBegingetCurvesModifiedByAccessToken.
            string accessToken = ((string)(inValues[0]));
            string fromDate = ((string)(inValues[1]));
            string toDate = ((string)(inValues[2]));
            string[] curveNames = ((string[])(inValues[3]));
            bool includeReportProperties = ((bool)(inValues[4]));
            bool includeResultsetProperties = ((bool)(inValues[5]));
            string minDateModified = ((string)(inValues[6]));
            labelValue[] propertyFilter = ((labelValue[])(inValues[7]));
            return this.BegingetDataForCurvesModified(accessToken, fromDate, toDate, curveNames, includeReportProperties, includeResultsetProperties, minDateModified, propertyFilter, callback, asyncState);
        }
        
        /// <summary>
        /// The result is a profileData object, which still goes at index 0 of the single-element
        /// array.
        /// </summary>
        private object[] OnEndgetDataForCurvesModified(System.IAsyncResult result) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.profileData retVal = this.EndgetDataForCurvesModified(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises getDataForCurvesModifiedCompleted with the results array, error, cancelled flag
        /// and user state taken from the ClientBase completion state. Nothing is raised if no
        /// handler is attached.
        /// </summary>
        private void OngetDataForCurvesModifiedCompleted(object state) {
            if ((this.getDataForCurvesModifiedCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getDataForCurvesModifiedCompleted(this, new getDataForCurvesModifiedCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Starts the data call with null as userState and passes the eight data arguments on in
        /// parameter order.
        /// </summary>
        public void getDataForCurvesModifiedAsync(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string minDateModified, labelValue[] propertyFilter) {
            this.getDataForCurvesModifiedAsync(accessToken, fromDate, toDate, curveNames, includeReportProperties, includeResultsetProperties, minDateModified, propertyFilter, null);
        }
        
        /// <summary>
        /// The array below has eight elements and must stay aligned with
        /// OnBegingetDataForCurvesModified.
        /// </summary>
        public void getDataForCurvesModifiedAsync(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string minDateModified, labelValue[] propertyFilter, object userState) {
            // The first use on a client creates the begin, end and completed delegates for this
            // operation. Later calls find the fields set and reuse the same delegate instances.
            if ((this.onBegingetDataForCurvesModifiedDelegate == null)) {
                this.onBegingetDataForCurvesModifiedDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetDataForCurvesModified);
            }
            if ((this.onEndgetDataForCurvesModifiedDelegate == null)) {
                this.onEndgetDataForCurvesModifiedDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetDataForCurvesModified);
            }
            if ((this.ongetDataForCurvesModifiedCompletedDelegate == null)) {
                this.ongetDataForCurvesModifiedCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDataForCurvesModifiedCompleted);
            }
            // Slot layout: 0 accessToken, 1 fromDate, 2 toDate, 3 curveNames, 4 and 5 the flags, 6
            // minDateModified, 7 propertyFilter.
            base.InvokeAsync(this.onBegingetDataForCurvesModifiedDelegate, new object[] {
                        accessToken,
                        fromDate,
                        toDate,
                        curveNames,
                        includeReportProperties,
                        includeResultsetProperties,
                        minDateModified,
                        propertyFilter}, this.onEndgetDataForCurvesModifiedDelegate, this.ongetDataForCurvesModifiedCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Sends the profile lookup request to the channel and blocks until the response arrives.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getProfilesByUserAndPropertyResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getProfilesByUserAndProperty(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getProfilesByUserAndPropertyRequest request) {
            return base.Channel.getProfilesByUserAndProperty(request);
        }
        
        /// <summary>
        /// This returns the string array from the response as is. An empty or null result from the
        /// service is passed straight through.
        /// </summary>
        public string[] getProfilesByUserAndProperty(string accessToken, string username, string propertyType, string[] propertyValues) {
            // The request carries accessToken, username, propertyType and propertyValues. A null
            // propertyValues array is not rejected here; it is stored in the request as null.
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getProfilesByUserAndPropertyRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getProfilesByUserAndPropertyRequest();
            inValue.accessToken = accessToken;
            inValue.username = username;
            inValue.propertyType = propertyType;
            inValue.propertyValues = propertyValues;
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getProfilesByUserAndPropertyResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getProfilesByUserAndProperty(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetProfilesByUserAndProperty(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getProfilesByUserAndPropertyRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetProfilesByUserAndProperty(request, callback, asyncState);
        }
        
        /// <summary>
        /// Fills the same four fields as the blocking overload, then starts the call through the
        /// explicit member so that the channel receives the request object.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetProfilesByUserAndProperty(string accessToken, string username, string propertyType, string[] propertyValues, System.AsyncCallback callback, object asyncState) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getProfilesByUserAndPropertyRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getProfilesByUserAndPropertyRequest();
            inValue.accessToken = accessToken;
            inValue.username = username;
            inValue.propertyType = propertyType;
            inValue.propertyValues = propertyValues;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetProfilesByUserAndProperty(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getProfilesByUserAndPropertyResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetProfilesByUserAndProperty(System.IAsyncResult result) {
            return base.Channel.EndgetProfilesByUserAndProperty(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string[] EndgetProfilesByUserAndProperty(System.IAsyncResult result) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getProfilesByUserAndPropertyResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetProfilesByUserAndProperty(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// There are four slots: accessToken, username, propertyType, propertyValues. They must
        /// match the order in getProfilesByUserAndPropertyAsync.
        /// </summary>
        private System.IAsyncResult OnBegingetProfilesByUserAndProperty(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string username = ((string)(inValues[1]));
            string propertyType = ((string)(inValues[2]));
            string[] propertyValues = ((string[])(inValues[3]));
            return this.BegingetProfilesByUserAndProperty(accessToken, username, propertyType, propertyValues, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the string array, or null, in a one-element array. For a result {"a","b"} the
        /// Results array is {{"a","b"}}: one element holding the whole array, not one element per
        /// string.
        /// </summary>
        private object[] OnEndgetProfilesByUserAndProperty(System.IAsyncResult result) {
            string[] retVal = this.EndgetProfilesByUserAndProperty(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Forwards error, cancellation and user state unchanged to
        /// getProfilesByUserAndPropertyCompleted handlers. With no handler, the outcome is
        /// discarded.
        /// </summary>
        private void OngetProfilesByUserAndPropertyCompleted(object state) {
            if ((this.getProfilesByUserAndPropertyCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getProfilesByUserAndPropertyCompleted(this, new getProfilesByUserAndPropertyCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Starts the lookup with null as userState.
        /// </summary>
        public void getProfilesByUserAndPropertyAsync(string accessToken, string username, string propertyType, string[] propertyValues) {
            this.getProfilesByUserAndPropertyAsync(accessToken, username, propertyType, propertyValues, null);
        }
        
        /// <summary>
        /// The delegates are cached once per client instance. The array order fixes the indices
        /// read in OnBegingetProfilesByUserAndProperty.
        /// </summary>
        public void getProfilesByUserAndPropertyAsync(string accessToken, string username, string propertyType, string[] propertyValues, object userState) {
            if ((this.onBegingetProfilesByUserAndPropertyDelegate == null)) {
                this.onBegingetProfilesByUserAndPropertyDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetProfilesByUserAndProperty);
            }
            if ((this.onEndgetProfilesByUserAndPropertyDelegate == null)) {
                this.onEndgetProfilesByUserAndPropertyDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetProfilesByUserAndProperty);
            }
            if ((this.ongetProfilesByUserAndPropertyCompletedDelegate == null)) {
                this.ongetProfilesByUserAndPropertyCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetProfilesByUserAndPropertyCompleted);
            }
            // Four slots: 0 accessToken, 1 username, 2 propertyType, 3 propertyValues. No value
            // types are boxed, so only a wrong reference type or a short array breaks the casts on
            // the other side.
            base.InvokeAsync(this.onBegingetProfilesByUserAndPropertyDelegate, new object[] {
                        accessToken,
                        username,
                        propertyType,
                        propertyValues}, this.onEndgetProfilesByUserAndPropertyDelegate, this.ongetProfilesByUserAndPropertyCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Blocking call on the channel for the by-status request. The calling thread waits for the
        /// getCurvesByStatusResponse.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesByStatusResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getCurvesByStatus(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesByStatusRequest request) {
            return base.Channel.getCurvesByStatus(request);
        }
        
        /// <summary>
        /// This operation takes login credentials instead of an access token. Here curves comes
        /// before inputDate and status, which differs from the order in the modified-since calls.
        /// </summary>
        public string getCurvesByStatus(string loginId, string password, string clientName, string[] curves, string inputDate, string status, bool includeReportProperties, bool includeResultsetProperties, string exportType) {
            // Credentials travel inside the request in loginId, password and clientName, the same
            // three fields that getCurvesModified uses.
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesByStatusRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesByStatusRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.curves = curves;
            inValue.inputDate = inputDate;
            inValue.status = status;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.exportType = exportType;
            // Only the string in @return leaves this method. An exception from the channel call
            // means no value is returned.
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesByStatusResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getCurvesByStatus(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetCurvesByStatus(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesByStatusRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetCurvesByStatus(request, callback, asyncState);
        }
        
        /// <summary>
        /// Builds the nine-field request and starts the call without waiting. The result is read
        /// later through EndgetCurvesByStatus with the IAsyncResult returned here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetCurvesByStatus(string loginId, string password, string clientName, string[] curves, string inputDate, string status, bool includeReportProperties, bool includeResultsetProperties, string exportType, System.AsyncCallback callback, object asyncState) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesByStatusRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesByStatusRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.curves = curves;
            inValue.inputDate = inputDate;
            inValue.status = status;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            inValue.exportType = exportType;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetCurvesByStatus(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the by-status call on the channel and rethrows any fault the service returned.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesByStatusResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetCurvesByStatus(System.IAsyncResult result) {
            return base.Channel.EndgetCurvesByStatus(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndgetCurvesByStatus(System.IAsyncResult result) {
            // The explicit End member returns the whole response, and only its @return string is
            // kept.
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getCurvesByStatusResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetCurvesByStatus(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// The nine slots follow the order used in getCurvesByStatusAsync. curves is at 3, status
        /// at 5, and the two flags at 6 and 7.
        /// </summary>
        private System.IAsyncResult OnBegingetCurvesByStatus(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string loginId = ((string)(inValues[0]));
            string password = ((string)(inValues[1]));
            string clientName = ((string)(inValues[2]));
            string[] curves = ((string[])(inValues[3]));
            string inputDate = ((string)(inValues[4]));
            string status = ((string)(inValues[5]));
            // Both flags are unboxed here, so slots 6 and 7 must hold bool values. The array built
            // in getCurvesByStatusAsync puts its two bool parameters exactly there.
            bool includeReportProperties = ((bool)(inValues[6]));
            bool includeResultsetProperties = ((bool)(inValues[7]));
            string exportType = ((string)(inValues[8]));
            return this.BegingetCurvesByStatus(loginId, password, clientName, curves, inputDate, status, includeReportProperties, includeResultsetProperties, exportType, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the returned string as the only element of the results array used by the completed
        /// event args.
        /// </summary>
        private object[] OnEndgetCurvesByStatus(System.IAsyncResult result) {
            string retVal = this.EndgetCurvesByStatus(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises getCurvesByStatusCompleted on the context that ClientBase posts to. The event
        /// args receive Results, Error, Cancelled and UserState unchanged.
        /// </summary>
        private void OngetCurvesByStatusCompleted(object state) {
            if ((this.getCurvesByStatusCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getCurvesByStatusCompleted(this, new getCurvesByStatusCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Passes null as userState to the full overload, keeping the nine arguments in parameter
        /// order.
        /// </summary>
        public void getCurvesByStatusAsync(string loginId, string password, string clientName, string[] curves, string inputDate, string status, bool includeReportProperties, bool includeResultsetProperties, string exportType) {
            this.getCurvesByStatusAsync(loginId, password, clientName, curves, inputDate, status, includeReportProperties, includeResultsetProperties, exportType, null);
        }
        
        /// <summary>
        /// The array below must keep the same order that OnBegingetCurvesByStatus reads.
        /// </summary>
        public void getCurvesByStatusAsync(string loginId, string password, string clientName, string[] curves, string inputDate, string status, bool includeReportProperties, bool includeResultsetProperties, string exportType, object userState) {
            // The delegates are built on the first by-status Async call on this client and kept in
            // per-client fields for later calls.
            if ((this.onBegingetCurvesByStatusDelegate == null)) {
                this.onBegingetCurvesByStatusDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetCurvesByStatus);
            }
            if ((this.onEndgetCurvesByStatusDelegate == null)) {
                this.onEndgetCurvesByStatusDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetCurvesByStatus);
            }
            if ((this.ongetCurvesByStatusCompletedDelegate == null)) {
                this.ongetCurvesByStatusCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetCurvesByStatusCompleted);
            }
            // Layout: 0 loginId, 1 password, 2 clientName, 3 curves, 4 inputDate, 5 status, 6 and
            // 7 the flags, 8 exportType.
            base.InvokeAsync(this.onBegingetCurvesByStatusDelegate, new object[] {
                        loginId,
                        password,
                        clientName,
                        curves,
                        inputDate,
                        status,
                        includeReportProperties,
                        includeResultsetProperties,
                        exportType}, this.onEndgetCurvesByStatusDelegate, this.ongetCurvesByStatusCompletedDelegate, userState);
        }

        /// <summary>
        /// Blocking data call by status. It waits on the channel for the
        /// getDataForCurvesByStatusResponse.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesByStatusResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.getDataForCurvesByStatus(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesByStatusRequest request) {
            return base.Channel.getDataForCurvesByStatus(request);
        }
        
        /// <summary>
        /// This returns profileData for the given curves, date and status, using an access token
        /// instead of a login.
        /// </summary>
        public DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.profileData getDataForCurvesByStatus(string accessToken, string[] curves, string inputDate, string status, bool includeReportProperties, bool includeResultsetProperties) {
            // Only six fields are set: there is no fromDate, toDate, exportType, minDateModified
            // or propertyFilter, and the token takes the place of the login fields used by
            // getCurvesByStatus.
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesByStatusRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesByStatusRequest();
            inValue.accessToken = accessToken;
            inValue.curves = curves;
            inValue.inputDate = inputDate;
            inValue.status = status;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesByStatusResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).getDataForCurvesByStatus(inValue);
            return retVal.@return;
        }
        
        /// <summary>
        /// Starts the data-by-status call on the channel and returns its IAsyncResult without
        /// waiting.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.BegingetDataForCurvesByStatus(DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesByStatusRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetDataForCurvesByStatus(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetDataForCurvesByStatus(string accessToken, string[] curves, string inputDate, string status, bool includeReportProperties, bool includeResultsetProperties, System.AsyncCallback callback, object asyncState) {
            // Sets the same six fields as the blocking overload, in the same order, so both paths
            // send identical requests for identical arguments.
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesByStatusRequest inValue = new DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesByStatusRequest();
            inValue.accessToken = accessToken;
            inValue.curves = curves;
            inValue.inputDate = inputDate;
            inValue.status = status;
            inValue.includeReportProperties = includeReportProperties;
            inValue.includeResultsetProperties = includeResultsetProperties;
            return ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).BegingetDataForCurvesByStatus(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the call on the channel. A fault from the service surfaces here, not at Begin.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesByStatusResponse DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService.EndgetDataForCurvesByStatus(System.IAsyncResult result) {
            return base.Channel.EndgetDataForCurvesByStatus(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.profileData EndgetDataForCurvesByStatus(System.IAsyncResult result) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.getDataForCurvesByStatusResponse retVal = ((DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.DataDirectService)(this)).EndgetDataForCurvesByStatus(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// The six slots must match the array order that the Async overloads pass: accessToken,
        /// curves, inputDate, status, and then the two flags.
        /// </summary>
        private System.IAsyncResult OnBegingetDataForCurvesByStatus(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            string[] curves = ((string[])(inValues[1]));
            string inputDate = ((string)(inValues[2]));
            string status = ((string)(inValues[3]));
            bool includeReportProperties = ((bool)(inValues[4]));
            bool includeResultsetProperties = ((bool)(inValues[5]));
            return this.BegingetDataForCurvesByStatus(accessToken, curves, inputDate, status, includeReportProperties, includeResultsetProperties, callback, asyncState);
        }
        
        /// <summary>
        /// The profileData result goes at index 0 for the completed event args.
        /// </summary>
        private object[] OnEndgetDataForCurvesByStatus(System.IAsyncResult result) {
            DalleZo.Avalanche.ExtDataKitSuite.DataDirectService.profileData retVal = this.EndgetDataForCurvesByStatus(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises getDataForCurvesByStatusCompleted only if a handler is attached. Otherwise the
        /// profileData and any error are dropped.
        /// </summary>
        private void OngetDataForCurvesByStatusCompleted(object state) {
            if ((this.getDataForCurvesByStatusCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getDataForCurvesByStatusCompleted(this, new getDataForCurvesByStatusCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// This overload forwards a null user state to the overload that takes userState.
        /// </summary>
        public void getDataForCurvesByStatusAsync(string accessToken, string[] curves, string inputDate, string status, bool includeReportProperties, bool includeResultsetProperties) {
            // Handlers of getDataForCurvesByStatusCompleted will see null in UserState for calls
            // started through this overload, so concurrent calls made this way cannot be matched
            // to their results by state.
            this.getDataForCurvesByStatusAsync(accessToken, curves, inputDate, status, includeReportProperties, includeResultsetProperties, null);
        }
    }
}
