/*
 * Exposes several service operations, for curve status, an encrypted password and result-set
 * writes, in three calling styles: blocking methods, Begin/End pairs that return an IAsyncResult,
 * and event-based Async methods. Each public flattened method copies its loose arguments into a
 * request object, sends it through an explicit interface member to base.Channel, and returns the
 * @return field of the response. The Async methods pack their arguments into an object array and
 * give it to ClientBase.InvokeAsync. A private OnBegin method unpacks the array by index and calls
 * the public Begin overload, OnEnd calls the public End overload and boxes its result, and
 * OnCompleted raises the matching Completed event. The begin, end and completion delegates for
 * each operation are kept in fields of their own and are created on that operation's first Async
 * call.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    using System;
    
    
    public partial class DataDirectServiceClient : System.ServiceModel.ClientBase<DataDirectService>, DataDirectService {
        
        /// <summary>
        /// The six values are packed in this order, and the matching begin handler must read them
        /// back at the same indexes. Any parameter added here has to be added there at the same
        /// position too.
        /// </summary>
        public void getDataForCurvesByStatusAsync(string accessToken, string[] curves, string inputDate, string status, bool includeReportProperties, bool includeResultsetProperties, object userState) {
            // Each of the three delegates is created on first use and cached in its field. Later
            // calls on this client reuse the same instances, so each null check runs only once per
            // field.
            if ((this.onBegingetDataForCurvesByStatusDelegate == null)) {
                // The begin delegate targets OnBegingetDataForCurvesByStatus, which InvokeAsync
                // calls with the six-element array built below and with a callback of its own that
                // later drives the end step.
                this.onBegingetDataForCurvesByStatusDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetDataForCurvesByStatus);
            }
            if ((this.onEndgetDataForCurvesByStatusDelegate == null)) {
                // InvokeAsync calls the end delegate once the begin step has finished, and the
                // object array it returns becomes the Results of the completion args.
                this.onEndgetDataForCurvesByStatusDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetDataForCurvesByStatus);
            }
            if ((this.ongetDataForCurvesByStatusCompletedDelegate == null)) {
                // SendOrPostCallback is the shape a synchronization-context post needs.
                // InvokeAsync passes it an InvokeAsyncCompletedEventArgs as the state object,
                // which the completion handler casts back.
                this.ongetDataForCurvesByStatusCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDataForCurvesByStatusCompleted);
            }
            // InvokeAsync starts the call through the begin delegate and finishes it through the
            // end delegate. It then passes the result to the completion callback through the
            // synchronization context captured when the call started, so a UI caller gets the
            // result on its own thread.
            base.InvokeAsync(this.onBegingetDataForCurvesByStatusDelegate, new object[] {
                        accessToken,
                        curves,
                        inputDate,
                        status,
                        includeReportProperties,
                        includeResultsetProperties}, this.onEndgetDataForCurvesByStatusDelegate, this.ongetDataForCurvesByStatusCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The Advanced browsable state hides this member from IntelliSense, leaving the flattened
        /// public overloads as the visible surface.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getCurveStatusResponse DataDirectService.getCurveStatus(getCurveStatusRequest request) {
            // The request object goes to the channel exactly as the caller built it, and the whole
            // response wrapper comes back without unwrapping.
            return base.Channel.getCurveStatus(request);
        }
        
        /// <summary>
        /// Blocks the calling thread until the service replies. An error or fault from the channel
        /// call is thrown out of this method, and no completion event is involved.
        /// </summary>
        public curveStatusObject[] getCurveStatus(string loginId, string password, string clientName, labelValue[] propertyFilter) {
            // A new request object is built on every call, so calls running at the same time on
            // this client never share argument state.
            getCurveStatusRequest inValue = new getCurveStatusRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            // Null or empty filter arrays are copied into the request as they are, because nothing
            // on this side inspects them.
            inValue.propertyFilter = propertyFilter;
            // The cast to the interface is needed because the request-taking overload is an
            // explicit implementation. Without the cast it cannot be reached through this.
            getCurveStatusResponse retVal = ((DataDirectService)(this)).getCurveStatus(inValue);
            // The name return is a C# keyword, so the response field is written @return. The
            // caller gets only this array, and the response wrapper is dropped.
            return retVal.@return;
        }
        
        /// <summary>
        /// The hidden Begin member starts the call on the channel and returns at once with the
        /// channel's IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetCurveStatus(getCurveStatusRequest request, System.AsyncCallback callback, object asyncState) {
            // callback and asyncState are forwarded untouched, so the caller's callback is invoked
            // when the channel finishes the call, and asyncState comes back as the AsyncState of
            // the result.
            return base.Channel.BegingetCurveStatus(request, callback, asyncState);
        }
        
        /// <summary>
        /// This begin overload wraps the four loose arguments in a request object. The returned
        /// IAsyncResult must be passed to EndgetCurveStatus to collect the result.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetCurveStatus(string loginId, string password, string clientName, labelValue[] propertyFilter, System.AsyncCallback callback, object asyncState) {
            // This builds the same four-field request as the blocking overload, so both styles
            // send identical requests for identical arguments.
            getCurveStatusRequest inValue = new getCurveStatusRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.propertyFilter = propertyFilter;
            // The cast reaches the explicit Begin member. The IAsyncResult returned here is the
            // one the caller must hand to EndgetCurveStatus.
            return ((DataDirectService)(this)).BegingetCurveStatus(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// The hidden End member completes the call started by the matching Begin and returns the
        /// full response wrapper.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getCurveStatusResponse DataDirectService.EndgetCurveStatus(System.IAsyncResult result) {
            // The IAsyncResult passed in must be the one returned by the getCurveStatus Begin call
            // on this client.
            return base.Channel.EndgetCurveStatus(result);
        }
        
        /// <summary>
        /// Under the Begin/End pattern this blocks until the call has finished if it is still
        /// running, and it rethrows any error the call produced.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public curveStatusObject[] EndgetCurveStatus(System.IAsyncResult result) {
            getCurveStatusResponse retVal = ((DataDirectService)(this)).EndgetCurveStatus(result);
            // As in the blocking overload, only the curve status array leaves this method.
            return retVal.@return;
        }
        
        /// <summary>
        /// The indexes 0 to 3 mirror the order in which getCurveStatusAsync packs its array. The
        /// casts throw if that order changes on only one side.
        /// </summary>
        private System.IAsyncResult OnBegingetCurveStatus(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // In the four curve-status operations and the write operation, indexes 0, 1 and 2 hold
            // loginId, password and clientName. The two operations that take an access token put
            // the token at index 0 instead.
            string loginId = ((string)(inValues[0]));
            string password = ((string)(inValues[1]));
            string clientName = ((string)(inValues[2]));
            // Casting a null element gives null without throwing, so a null propertyFilter passed
            // to getCurveStatusAsync reaches the request as null.
            labelValue[] propertyFilter = ((labelValue[])(inValues[3]));
            // The callback here is the one InvokeAsync supplied. When the call finishes, it leads
            // to OnEndgetCurveStatus and then to the completion handler.
            return this.BegingetCurveStatus(loginId, password, clientName, propertyFilter, callback, asyncState);
        }
        
        /// <summary>
        /// The single result is wrapped in a one-element array because InvokeAsync carries results
        /// as object[]. The completed event args read it back from position 0.
        /// </summary>
        private object[] OnEndgetCurveStatus(System.IAsyncResult result) {
            // An exception thrown by this End call is caught by InvokeAsync and delivered as the
            // Error of the completion args instead of escaping to the caller.
            curveStatusObject[] retVal = this.EndgetCurveStatus(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// This runs through the captured synchronization context. When kb is null the completion
        /// is dropped and nothing is raised, including any error from the call.
        /// </summary>
        private void OngetCurveStatusCompleted(object state) {
            if ((this.getCurveStatusCompleted != null)) {
                // The state passed by InvokeAsync always has this type, so a direct cast is used
                // rather than an as check.
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                // Results, Error, Cancelled and UserState are forwarded unchanged. When Error is
                // set, the typed result inside the args should not be read.
                this.getCurveStatusCompleted(this, new getCurveStatusCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// This overload passes a null userState. Callers that start several calls at once and need
        /// to tell the completions apart should use the overload that takes a userState.
        /// </summary>
        public void getCurveStatusAsync(string loginId, string password, string clientName, labelValue[] propertyFilter) {
            // This delegates to the full overload so that the delegate setup and argument packing
            // stay in one place.
            this.getCurveStatusAsync(loginId, password, clientName, propertyFilter, null);
        }
        
        /// <summary>
        /// The object array below must keep the order loginId, password, clientName,
        /// propertyFilter. OnBegingetCurveStatus reads them by position.
        /// </summary>
        public void getCurveStatusAsync(string loginId, string password, string clientName, labelValue[] propertyFilter, object userState) {
            // This uses the same lazy setup as the first Async method, but with the getCurveStatus
            // fields. Each operation has its own delegate set, so completions are routed to their
            // own handlers and events.
            if ((this.onBegingetCurveStatusDelegate == null)) {
                this.onBegingetCurveStatusDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetCurveStatus);
            }
            // The end delegate targets OnEndgetCurveStatus, which unwraps the response and boxes
            // the array.
            if ((this.onEndgetCurveStatusDelegate == null)) {
                this.onEndgetCurveStatusDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetCurveStatus);
            }
            // The completion delegate targets OngetCurveStatusCompleted, which InvokeAsync posts
            // through the captured synchronization context.
            if ((this.ongetCurveStatusCompletedDelegate == null)) {
                this.ongetCurveStatusCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetCurveStatusCompleted);
            }
            // userState travels apart from the packed arguments. It is not in inValues, and it
            // comes back as UserState on the completed event args.
            base.InvokeAsync(this.onBegingetCurveStatusDelegate, new object[] {
                        loginId,
                        password,
                        clientName,
                        propertyFilter}, this.onEndgetCurveStatusDelegate, this.ongetCurveStatusCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The ByDate request carries the same fields as the getCurveStatus request plus applyDate.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getCurveStatusByDateResponse DataDirectService.getCurveStatusByDate(getCurveStatusByDateRequest request) {
            // As with the other hidden members, the wrapper goes straight to the channel and the
            // response comes back unchanged.
            return base.Channel.getCurveStatusByDate(request);
        }
        
        /// <summary>
        /// applyDate is passed through as a string with no parsing or validation on this side. Its
        /// format is left entirely to the service.
        /// </summary>
        public curveStatusObject[] getCurveStatusByDate(string loginId, string password, string clientName, string applyDate, labelValue[] propertyFilter) {
            // All five fields are set on a new request. The order of these assignments does not
            // affect the resulting object.
            getCurveStatusByDateRequest inValue = new getCurveStatusByDateRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.applyDate = applyDate;
            inValue.propertyFilter = propertyFilter;
            // The call goes through the explicit member, so the blocking path also ends at
            // base.Channel.
            getCurveStatusByDateResponse retVal = ((DataDirectService)(this)).getCurveStatusByDate(inValue);
            // Only the curve status array is returned, as in getCurveStatus.
            return retVal.@return;
        }
        
        /// <summary>
        /// The hidden Begin member for the ByDate operation forwards the wrapper, callback and
        /// state to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetCurveStatusByDate(getCurveStatusByDateRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetCurveStatusByDate(request, callback, asyncState);
        }
        
        /// <summary>
        /// This builds the same five-field request as the blocking ByDate overload before starting
        /// the call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetCurveStatusByDate(string loginId, string password, string clientName, string applyDate, labelValue[] propertyFilter, System.AsyncCallback callback, object asyncState) {
            getCurveStatusByDateRequest inValue = new getCurveStatusByDateRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.applyDate = applyDate;
            inValue.propertyFilter = propertyFilter;
            // This returns at once. Call EndgetCurveStatusByDate with the result to get the array
            // or the error.
            return ((DataDirectService)(this)).BegingetCurveStatusByDate(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// The hidden End member returns the ByDate response wrapper for the IAsyncResult from the
        /// matching Begin.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getCurveStatusByDateResponse DataDirectService.EndgetCurveStatusByDate(System.IAsyncResult result) {
            return base.Channel.EndgetCurveStatusByDate(result);
        }
        
        /// <summary>
        /// This blocks until the ByDate call has finished if it is still running, then returns the
        /// unwrapped array.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public curveStatusObject[] EndgetCurveStatusByDate(System.IAsyncResult result) {
            getCurveStatusByDateResponse retVal = ((DataDirectService)(this)).EndgetCurveStatusByDate(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Five values are read here, with applyDate at index 3 and propertyFilter at index 4. This
        /// matches the array built in getCurveStatusByDateAsync.
        /// </summary>
        private System.IAsyncResult OnBegingetCurveStatusByDate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // The first three slots follow the same credential layout as the other curve-status
            // arrays.
            string loginId = ((string)(inValues[0]));
            string password = ((string)(inValues[1]));
            string clientName = ((string)(inValues[2]));
            // A null applyDate casts to null and stays null in the request, because no check
            // stands between the caller and the request here.
            string applyDate = ((string)(inValues[3]));
            labelValue[] propertyFilter = ((labelValue[])(inValues[4]));
            // This calls the public Begin overload, which builds the request again from the
            // unpacked values.
            return this.BegingetCurveStatusByDate(loginId, password, clientName, applyDate, propertyFilter, callback, asyncState);
        }
        
        /// <summary>
        /// The end step for ByDate boxes the array as the only element of the Results that
        /// InvokeAsync carries.
        /// </summary>
        private object[] OnEndgetCurveStatusByDate(System.IAsyncResult result) {
            // If this End call throws, InvokeAsync turns the exception into the Error of the
            // completion args.
            curveStatusObject[] retVal = this.EndgetCurveStatusByDate(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// When kc is null the completion is discarded.
        /// </summary>
        private void OngetCurveStatusByDateCompleted(object state) {
            if ((this.getCurveStatusByDateCompleted != null)) {
                // The state posted by InvokeAsync is cast back. Its Results holds the one-element
                // array built in OnEndgetCurveStatusByDate.
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                // The typed event args are given the object array itself, not the unwrapped curve
                // array, together with Error, Cancelled and UserState.
                this.getCurveStatusByDateCompleted(this, new getCurveStatusByDateCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// The overload without a userState passes null. Completions of overlapping ByDate calls
        /// then carry no state to tell them apart.
        /// </summary>
        public void getCurveStatusByDateAsync(string loginId, string password, string clientName, string applyDate, labelValue[] propertyFilter) {
            this.getCurveStatusByDateAsync(loginId, password, clientName, applyDate, propertyFilter, null);
        }
        
        public void getCurveStatusByDateAsync(string loginId, string password, string clientName, string applyDate, labelValue[] propertyFilter, object userState) {
            // Each delegate field is tested separately, so a field that is already set is kept
            // while a missing one is created.
            if ((this.onBegingetCurveStatusByDateDelegate == null)) {
                this.onBegingetCurveStatusByDateDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetCurveStatusByDate);
            }
            if ((this.onEndgetCurveStatusByDateDelegate == null)) {
                this.onEndgetCurveStatusByDateDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetCurveStatusByDate);
            }
            if ((this.ongetCurveStatusByDateCompletedDelegate == null)) {
                this.ongetCurveStatusByDateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetCurveStatusByDateCompleted);
            }
            // The pack order here is the one OnBegingetCurveStatusByDate relies on.
            base.InvokeAsync(this.onBegingetCurveStatusByDateDelegate, new object[] {
                        loginId,
                        password,
                        clientName,
                        applyDate,
                        propertyFilter}, this.onEndgetCurveStatusByDateDelegate, this.ongetCurveStatusByDateCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The ByName request carries the credentials, the curveNames array and the filter.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getCurveStatusByNameResponse DataDirectService.getCurveStatusByName(getCurveStatusByNameRequest request) {
            return base.Channel.getCurveStatusByName(request);
        }
        
        /// <summary>
        /// curveNames is passed through as given. Empty, null or duplicate entries are not checked
        /// on this side.
        /// </summary>
        public curveStatusObject[] getCurveStatusByName(string loginId, string password, string clientName, string[] curveNames, labelValue[] propertyFilter) {
            // The curveNames array is stored in the request as passed, so the request uses the
            // same array object the caller gave, not a copy.
            getCurveStatusByNameRequest inValue = new getCurveStatusByNameRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.curveNames = curveNames;
            inValue.propertyFilter = propertyFilter;
            // The call goes through the explicit member to base.Channel, and only the array from
            // the response is returned.
            getCurveStatusByNameResponse retVal = ((DataDirectService)(this)).getCurveStatusByName(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetCurveStatusByName(getCurveStatusByNameRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetCurveStatusByName(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetCurveStatusByName(string loginId, string password, string clientName, string[] curveNames, labelValue[] propertyFilter, System.AsyncCallback callback, object asyncState) {
            getCurveStatusByNameRequest inValue = new getCurveStatusByNameRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.curveNames = curveNames;
            inValue.propertyFilter = propertyFilter;
            return ((DataDirectService)(this)).BegingetCurveStatusByName(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getCurveStatusByNameResponse DataDirectService.EndgetCurveStatusByName(System.IAsyncResult result) {
            return base.Channel.EndgetCurveStatusByName(result);
        }
        
        /// <summary>
        /// This completes the ByName call and returns the unwrapped curve status array.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public curveStatusObject[] EndgetCurveStatusByName(System.IAsyncResult result) {
            getCurveStatusByNameResponse retVal = ((DataDirectService)(this)).EndgetCurveStatusByName(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// curveNames sits at index 3 and propertyFilter at index 4. This matches
        /// getCurveStatusByNameAsync.
        /// </summary>
        private System.IAsyncResult OnBegingetCurveStatusByName(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string loginId = ((string)(inValues[0]));
            string password = ((string)(inValues[1]));
            string clientName = ((string)(inValues[2]));
            // curveNames is cast as a string array. An element of any other type in slot 3 would
            // fail this cast.
            string[] curveNames = ((string[])(inValues[3]));
            labelValue[] propertyFilter = ((labelValue[])(inValues[4]));
            // InvokeAsync's own callback is passed on, so the end step runs through
            // OnEndgetCurveStatusByName.
            return this.BegingetCurveStatusByName(loginId, password, clientName, curveNames, propertyFilter, callback, asyncState);
        }
        
        private object[] OnEndgetCurveStatusByName(System.IAsyncResult result) {
            // The ByName result is boxed as element 0 for the completion args.
            curveStatusObject[] retVal = this.EndgetCurveStatusByName(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// When kd is null the completion is discarded.
        /// </summary>
        private void OngetCurveStatusByNameCompleted(object state) {
            if ((this.getCurveStatusByNameCompleted != null)) {
                // The state is cast to the InvokeAsync args type that InvokeAsync posts to this
                // handler.
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                // The raw Results array, Error, Cancelled and UserState are forwarded to the
                // ByName event args.
                this.getCurveStatusByNameCompleted(this, new getCurveStatusByNameCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// This forwards to the full overload with a null userState.
        /// </summary>
        public void getCurveStatusByNameAsync(string loginId, string password, string clientName, string[] curveNames, labelValue[] propertyFilter) {
            this.getCurveStatusByNameAsync(loginId, password, clientName, curveNames, propertyFilter, null);
        }
        
        /// <summary>
        /// The packed order of loginId, password, clientName, curveNames and propertyFilter is the
        /// layout that OnBegingetCurveStatusByName reads.
        /// </summary>
        public void getCurveStatusByNameAsync(string loginId, string password, string clientName, string[] curveNames, labelValue[] propertyFilter, object userState) {
            if ((this.onBegingetCurveStatusByNameDelegate == null)) {
                this.onBegingetCurveStatusByNameDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetCurveStatusByName);
            }
            if ((this.onEndgetCurveStatusByNameDelegate == null)) {
                this.onEndgetCurveStatusByNameDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetCurveStatusByName);
            }
            if ((this.ongetCurveStatusByNameCompletedDelegate == null)) {
                this.ongetCurveStatusByNameCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetCurveStatusByNameCompleted);
            }
            // InvokeAsync receives the begin, end and completion delegates that this method set up
            // just above, together with the packed array and userState.
            base.InvokeAsync(this.onBegingetCurveStatusByNameDelegate, new object[] {
                        loginId,
                        password,
                        clientName,
                        curveNames,
                        propertyFilter}, this.onEndgetCurveStatusByNameDelegate, this.ongetCurveStatusByNameCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The ByNameAndDate request carries both curveNames and applyDate in addition to the
        /// credentials and filter.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getCurveStatusByNameAndDateResponse DataDirectService.getCurveStatusByNameAndDate(getCurveStatusByNameAndDateRequest request) {
            return base.Channel.getCurveStatusByNameAndDate(request);
        }
        
        /// <summary>
        /// Unlike getCurveStatusByDate, curveNames comes before applyDate in both the parameter
        /// list and the packed array. Keep the two orders apart when editing.
        /// </summary>
        public curveStatusObject[] getCurveStatusByNameAndDate(string loginId, string password, string clientName, string[] curveNames, string applyDate, labelValue[] propertyFilter) {
            // Six fields are copied into a new request, with both curveNames and applyDate set.
            getCurveStatusByNameAndDateRequest inValue = new getCurveStatusByNameAndDateRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.curveNames = curveNames;
            inValue.applyDate = applyDate;
            inValue.propertyFilter = propertyFilter;
            // The blocking call goes through the explicit member to the channel.
            getCurveStatusByNameAndDateResponse retVal = ((DataDirectService)(this)).getCurveStatusByNameAndDate(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetCurveStatusByNameAndDate(getCurveStatusByNameAndDateRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetCurveStatusByNameAndDate(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetCurveStatusByNameAndDate(string loginId, string password, string clientName, string[] curveNames, string applyDate, labelValue[] propertyFilter, System.AsyncCallback callback, object asyncState) {
            getCurveStatusByNameAndDateRequest inValue = new getCurveStatusByNameAndDateRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.curveNames = curveNames;
            inValue.applyDate = applyDate;
            inValue.propertyFilter = propertyFilter;
            return ((DataDirectService)(this)).BegingetCurveStatusByNameAndDate(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getCurveStatusByNameAndDateResponse DataDirectService.EndgetCurveStatusByNameAndDate(System.IAsyncResult result) {
            return base.Channel.EndgetCurveStatusByNameAndDate(result);
        }
        
        /// <summary>
        /// This completes the ByNameAndDate call and returns only the array from the response.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public curveStatusObject[] EndgetCurveStatusByNameAndDate(System.IAsyncResult result) {
            getCurveStatusByNameAndDateResponse retVal = ((DataDirectService)(this)).EndgetCurveStatusByNameAndDate(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Six values are read here, with curveNames at index 3, applyDate at index 4 and
        /// propertyFilter at index 5. Swapping the two string-like slots would make the casts
        /// throw, because curveNames is a string array.
        /// </summary>
        private System.IAsyncResult OnBegingetCurveStatusByNameAndDate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string loginId = ((string)(inValues[0]));
            string password = ((string)(inValues[1]));
            string clientName = ((string)(inValues[2]));
            // For getCurveStatusByNameAndDateAsync("u", "p", "c", names, "d", null), inValues is
            // ["u", "p", "c", names, "d", null], so this line reads names from slot 3 and the next
            // reads "d" from slot 4.
            string[] curveNames = ((string[])(inValues[3]));
            string applyDate = ((string)(inValues[4]));
            // A null propertyFilter in slot 5 casts to null and passes through to the request.
            labelValue[] propertyFilter = ((labelValue[])(inValues[5]));
            return this.BegingetCurveStatusByNameAndDate(loginId, password, clientName, curveNames, applyDate, propertyFilter, callback, asyncState);
        }
        
        private object[] OnEndgetCurveStatusByNameAndDate(System.IAsyncResult result) {
            // Any exception from this End call becomes the Error of the ByNameAndDate completion.
            curveStatusObject[] retVal = this.EndgetCurveStatusByNameAndDate(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// When ke is null the completion is discarded.
        /// </summary>
        private void OngetCurveStatusByNameAndDateCompleted(object state) {
            // With no handler attached to the completion event, the args are never built.
            if ((this.getCurveStatusByNameAndDateCompleted != null)) {
                // The same cast is used in every completion handler here, because InvokeAsync
                // always posts this args type.
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getCurveStatusByNameAndDateCompleted(this, new getCurveStatusByNameAndDateCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// This forwards to the full overload with a null userState.
        /// </summary>
        public void getCurveStatusByNameAndDateAsync(string loginId, string password, string clientName, string[] curveNames, string applyDate, labelValue[] propertyFilter) {
            this.getCurveStatusByNameAndDateAsync(loginId, password, clientName, curveNames, applyDate, propertyFilter, null);
        }
        
        public void getCurveStatusByNameAndDateAsync(string loginId, string password, string clientName, string[] curveNames, string applyDate, labelValue[] propertyFilter, object userState) {
            // This uses the same lazy setup of the three delegates, with the ByNameAndDate fields.
            if ((this.onBegingetCurveStatusByNameAndDateDelegate == null)) {
                this.onBegingetCurveStatusByNameAndDateDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetCurveStatusByNameAndDate);
            }
            if ((this.onEndgetCurveStatusByNameAndDateDelegate == null)) {
                this.onEndgetCurveStatusByNameAndDateDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetCurveStatusByNameAndDate);
            }
            if ((this.ongetCurveStatusByNameAndDateCompletedDelegate == null)) {
                this.ongetCurveStatusByNameAndDateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetCurveStatusByNameAndDateCompleted);
            }
            // This order must match OnBegingetCurveStatusByNameAndDate index for index.
            base.InvokeAsync(this.onBegingetCurveStatusByNameAndDateDelegate, new object[] {
                        loginId,
                        password,
                        clientName,
                        curveNames,
                        applyDate,
                        propertyFilter}, this.onEndgetCurveStatusByNameAndDateDelegate, this.ongetCurveStatusByNameAndDateCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The encrypted-password request is built around a single accessToken field.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getEncryptedPasswordResponse DataDirectService.getEncryptedPassword(getEncryptedPasswordRequest request) {
            return base.Channel.getEncryptedPassword(request);
        }
        
        /// <summary>
        /// This is the only operation that takes an access token instead of the loginId, password
        /// and clientName triple. The string returned is whatever the service sends back.
        /// </summary>
        public string getEncryptedPassword(string accessToken) {
            // The request carries only the token, and no credential strings are set.
            getEncryptedPasswordRequest inValue = new getEncryptedPasswordRequest();
            inValue.accessToken = accessToken;
            getEncryptedPasswordResponse retVal = ((DataDirectService)(this)).getEncryptedPassword(inValue);
            // The string comes back exactly as the response holds it, with no processing on this
            // side.
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetEncryptedPassword(getEncryptedPasswordRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetEncryptedPassword(request, callback, asyncState);
        }
        
        /// <summary>
        /// The Begin overload wraps the token and starts the call without waiting.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetEncryptedPassword(string accessToken, System.AsyncCallback callback, object asyncState) {
            getEncryptedPasswordRequest inValue = new getEncryptedPasswordRequest();
            inValue.accessToken = accessToken;
            return ((DataDirectService)(this)).BegingetEncryptedPassword(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getEncryptedPasswordResponse DataDirectService.EndgetEncryptedPassword(System.IAsyncResult result) {
            return base.Channel.EndgetEncryptedPassword(result);
        }
        
        /// <summary>
        /// This completes the encrypted-password call and returns the string from the response.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndgetEncryptedPassword(System.IAsyncResult result) {
            getEncryptedPasswordResponse retVal = ((DataDirectService)(this)).EndgetEncryptedPassword(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// Only one value is packed, so only index 0 is read.
        /// </summary>
        private System.IAsyncResult OnBegingetEncryptedPassword(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // A null token casts to null and is sent on in the request as null.
            string accessToken = ((string)(inValues[0]));
            return this.BegingetEncryptedPassword(accessToken, callback, asyncState);
        }
        
        private object[] OnEndgetEncryptedPassword(System.IAsyncResult result) {
            // The string result is boxed as element 0, so the completion args carry it as an
            // object.
            string retVal = this.EndgetEncryptedPassword(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// When kf is null the completion is discarded.
        /// </summary>
        private void OngetEncryptedPasswordCompleted(object state) {
            if ((this.getEncryptedPasswordCompleted != null)) {
                // The posted state is cast back to the InvokeAsync args before the typed args are
                // built.
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                // Results, Error, Cancelled and UserState go to the encrypted-password event args
                // unchanged.
                this.getEncryptedPasswordCompleted(this, new getEncryptedPasswordCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// This forwards with a null userState.
        /// </summary>
        public void getEncryptedPasswordAsync(string accessToken) {
            this.getEncryptedPasswordAsync(accessToken, null);
        }
        
        /// <summary>
        /// This follows the same pattern as the curve-status Async methods, but the packed array
        /// holds only the token.
        /// </summary>
        public void getEncryptedPasswordAsync(string accessToken, object userState) {
            if ((this.onBegingetEncryptedPasswordDelegate == null)) {
                this.onBegingetEncryptedPasswordDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBegingetEncryptedPassword);
            }
            if ((this.onEndgetEncryptedPasswordDelegate == null)) {
                this.onEndgetEncryptedPasswordDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndgetEncryptedPassword);
            }
            if ((this.ongetEncryptedPasswordCompletedDelegate == null)) {
                this.ongetEncryptedPasswordCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetEncryptedPasswordCompleted);
            }
            // The array has a single element, which matches OnBegingetEncryptedPassword reading
            // index 0 only.
            base.InvokeAsync(this.onBegingetEncryptedPasswordDelegate, new object[] {
                        accessToken}, this.onEndgetEncryptedPasswordDelegate, this.ongetEncryptedPasswordCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The write request wraps the credentials around the caller's payload.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        writeResultsetDataResponse DataDirectService.writeResultsetData(writeResultsetDataRequest request) {
            return base.Channel.writeResultsetData(request);
        }
        
        /// <summary>
        /// The parameter named request is the payload object. It is distinct from the wrapper built
        /// here, which is also a request type but takes the credentials as well.
        /// </summary>
        public resultsetWriteResult writeResultsetData(string loginId, string password, string clientName, resultsetWriteRequest request) {
            // The payload is stored in the wrapper's request field exactly as passed, next to the
            // three credential strings.
            writeResultsetDataRequest inValue = new writeResultsetDataRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.request = request;
            writeResultsetDataResponse retVal = ((DataDirectService)(this)).writeResultsetData(inValue);
            // This returns the result object from the write response, and the response wrapper is
            // dropped.
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BeginwriteResultsetData(writeResultsetDataRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginwriteResultsetData(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginwriteResultsetData(string loginId, string password, string clientName, resultsetWriteRequest request, System.AsyncCallback callback, object asyncState) {
            writeResultsetDataRequest inValue = new writeResultsetDataRequest();
            inValue.loginId = loginId;
            inValue.password = password;
            inValue.clientName = clientName;
            inValue.request = request;
            return ((DataDirectService)(this)).BeginwriteResultsetData(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        writeResultsetDataResponse DataDirectService.EndwriteResultsetData(System.IAsyncResult result) {
            return base.Channel.EndwriteResultsetData(result);
        }
        
        /// <summary>
        /// This completes the write and returns its result object, or throws the error the call
        /// produced.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public resultsetWriteResult EndwriteResultsetData(System.IAsyncResult result) {
            writeResultsetDataResponse retVal = ((DataDirectService)(this)).EndwriteResultsetData(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// The payload sits at index 3, after the three credential strings. This matches
        /// writeResultsetDataAsync.
        /// </summary>
        private System.IAsyncResult OnBeginwriteResultsetData(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string loginId = ((string)(inValues[0]));
            string password = ((string)(inValues[1]));
            string clientName = ((string)(inValues[2]));
            // The payload is read from slot 3 with a cast to resultsetWriteRequest, matching what
            // writeResultsetDataAsync packs.
            resultsetWriteRequest request = ((resultsetWriteRequest)(inValues[3]));
            return this.BeginwriteResultsetData(loginId, password, clientName, request, callback, asyncState);
        }
        
        private object[] OnEndwriteResultsetData(System.IAsyncResult result) {
            // If this End call throws, the exception becomes the Error of the write completion
            // instead of reaching the caller directly.
            resultsetWriteResult retVal = this.EndwriteResultsetData(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// When kg is null the completion is discarded, so the outcome of the write, including any
        /// error, is never reported.
        /// </summary>
        private void OnwriteResultsetDataCompleted(object state) {
            if ((this.writeResultsetDataCompleted != null)) {
                // The cast state holds the one-element Results built in OnEndwriteResultsetData.
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.writeResultsetDataCompleted(this, new writeResultsetDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// This forwards with a null userState, so overlapping writes started here cannot be told
        /// apart by state.
        /// </summary>
        public void writeResultsetDataAsync(string loginId, string password, string clientName, resultsetWriteRequest request) {
            this.writeResultsetDataAsync(loginId, password, clientName, request, null);
        }
        
        /// <summary>
        /// If several writes are started with the same userState, the completions cannot be told
        /// apart by it. Pass distinct states for concurrent writes.
        /// </summary>
        public void writeResultsetDataAsync(string loginId, string password, string clientName, resultsetWriteRequest request, object userState) {
            // This uses the same lazy setup of the begin, end and completion delegates, with the
            // write-operation fields.
            if ((this.onBeginwriteResultsetDataDelegate == null)) {
                this.onBeginwriteResultsetDataDelegate = new System.ServiceModel.ClientBase<DataDirectService>.BeginOperationDelegate(this.OnBeginwriteResultsetData);
            }
            if ((this.onEndwriteResultsetDataDelegate == null)) {
                this.onEndwriteResultsetDataDelegate = new System.ServiceModel.ClientBase<DataDirectService>.EndOperationDelegate(this.OnEndwriteResultsetData);
            }
            if ((this.onwriteResultsetDataCompletedDelegate == null)) {
                this.onwriteResultsetDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnwriteResultsetDataCompleted);
            }
            // The payload is packed at index 3 after the credentials, and userState is passed
            // separately.
            base.InvokeAsync(this.onBeginwriteResultsetDataDelegate, new object[] {
                        loginId,
                        password,
                        clientName,
                        request}, this.onEndwriteResultsetDataDelegate, this.onwriteResultsetDataCompletedDelegate, userState);
        }
    }
}
