/*
 * Lets callers of the getUserId and getProfilesByProperty service operations pass loose arguments
 * instead of request objects. Each public overload fills a request, calls the explicit
 * DataDirectService member through a cast, and that member forwards the request to base.Channel;
 * the result is then unwrapped from the response's @return field. The event-based getUserIdAsync
 * path goes through ClientBase.InvokeAsync into OnBegingetUserId and BegingetUserId, then through
 * OnEndgetUserId and OngetUserIdCompleted, which raises getUserIdCompleted. The three delegates on
 * that path are cached in fields and reused by every call on the same client.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    public partial class DataDirectServiceClient : System.ServiceModel.ClientBase<DataDirectService>, DataDirectService {
        /// <summary>
        /// The channel is the proxy that ClientBase creates for the configured endpoint, and a
        /// service fault or transport failure is thrown from this call unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getUserIdResponse DataDirectService.getUserId(getUserIdRequest request) {
            return base.Channel.getUserId(request);
        }
        
        public int getUserId(string accessToken) {
            getUserIdRequest inValue = new getUserIdRequest();
            inValue.accessToken = accessToken;
            getUserIdResponse retVal = ((DataDirectService)(this)).getUserId(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetUserId(getUserIdRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetUserId(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetUserId(string accessToken, System.AsyncCallback callback, object asyncState) {
            getUserIdRequest inValue = new getUserIdRequest();
            inValue.accessToken = accessToken;
            return ((DataDirectService)(this)).BegingetUserId(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getUserIdResponse DataDirectService.EndgetUserId(System.IAsyncResult result) {
            return base.Channel.EndgetUserId(result);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult that BegingetUserId returned on this client. It passes
        /// that result to the channel and returns the integer from the response.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndgetUserId(System.IAsyncResult result) {
            getUserIdResponse retVal = ((DataDirectService)(this)).EndgetUserId(result);
            return retVal.@return;
        }
        
        /// <summary>
        /// InvokeAsync calls this with the one-element array built in getUserIdAsync, so slot 0
        /// holds the token. A null token casts to a null string and is sent as given.
        /// </summary>
        private System.IAsyncResult OnBegingetUserId(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string accessToken = ((string)(inValues[0]));
            return this.BegingetUserId(accessToken, callback, asyncState);
        }
        
        /// <summary>
        /// The int is boxed into a one-element array. For a returned 42 the array is {42}, which
        /// ClientBase hands on as e.Results.
        /// </summary>
        private object[] OnEndgetUserId(System.IAsyncResult result) {
            int retVal = this.EndgetUserId(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// ClientBase posts this through the synchronization context captured when the call
        /// started. With no handler attached, the result and any error of the call are dropped
        /// without notice.
        /// </summary>
        private void OngetUserIdCompleted(object state) {
            if ((this.getUserIdCompleted != null)) {
                System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DataDirectService>.InvokeAsyncCompletedEventArgs)(state));
                this.getUserIdCompleted(this, new getUserIdCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void getUserIdAsync(string accessToken) {
            this.getUserIdAsync(accessToken, null);
        }
        
        /// <summary>
        /// InvokeAsync calls the begin delegate with the argument array, calls the end delegate
        /// when the channel completes, and passes the outcome to the completed callback. The
        /// delegates are built once per client and then reused.
        /// </summary>
        public void getUserIdAsync(string accessToken, object userState) {
            if ((this.onBegingetUserIdDelegate == null)) {
                this.onBegingetUserIdDelegate = new BeginOperationDelegate(this.OnBegingetUserId);
            }
            if ((this.onEndgetUserIdDelegate == null)) {
                this.onEndgetUserIdDelegate = new EndOperationDelegate(this.OnEndgetUserId);
            }
            if ((this.ongetUserIdCompletedDelegate == null)) {
                this.ongetUserIdCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetUserIdCompleted);
            }
            base.InvokeAsync(this.onBegingetUserIdDelegate, new object[] {
                        accessToken}, this.onEndgetUserIdDelegate, this.ongetUserIdCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getProfilesByPropertyResponse DataDirectService.getProfilesByProperty(getProfilesByPropertyRequest request) {
            return base.Channel.getProfilesByProperty(request);
        }
        
        public profileInfoBean[] getProfilesByProperty(string accessToken, string propertyType, string[] propertyValues) {
            getProfilesByPropertyRequest inValue = new getProfilesByPropertyRequest();
            inValue.accessToken = accessToken;
            inValue.propertyType = propertyType;
            inValue.propertyValues = propertyValues;
            getProfilesByPropertyResponse retVal = ((DataDirectService)(this)).getProfilesByProperty(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DataDirectService.BegingetProfilesByProperty(getProfilesByPropertyRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetProfilesByProperty(request, callback, asyncState);
        }
        
        /// <summary>
        /// Builds the same request as the blocking overload and starts the call on the channel
        /// without waiting. The callback and asyncState reach the channel untouched.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetProfilesByProperty(string accessToken, string propertyType, string[] propertyValues, System.AsyncCallback callback, object asyncState) {
            getProfilesByPropertyRequest inValue = new getProfilesByPropertyRequest();
            inValue.accessToken = accessToken;
            inValue.propertyType = propertyType;
            inValue.propertyValues = propertyValues;
            return ((DataDirectService)(this)).BegingetProfilesByProperty(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getProfilesByPropertyResponse DataDirectService.EndgetProfilesByProperty(System.IAsyncResult result) {
            return base.Channel.EndgetProfilesByProperty(result);
        }
        
    }
}
