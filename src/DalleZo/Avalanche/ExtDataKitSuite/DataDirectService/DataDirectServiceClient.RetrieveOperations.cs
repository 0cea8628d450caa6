/*
 * Wraps the remote data service's retrieval operations in three calling styles on one WCF client:
 * blocking calls, Begin/End pairs and event-based Async calls. Each public method copies its loose
 * arguments into a freshly built request object and passes it through the DataDirectService
 * interface to base.Channel. The End and blocking methods unwrap the @return member of the
 * response object. The event-based path gives ClientBase.InvokeAsync three delegates per
 * operation, created on first use: OnBegin unpacks an object[] of arguments by position, OnEnd
 * wraps the result in a one-element object[], and OnCompleted raises the operation's Completed
 * event. The argument order in each packed array must match the indexes its OnBegin reads.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ComponentModel;

namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService
{
	public partial class DataDirectServiceClient : System.ServiceModel.ClientBase<DataDirectService>, DataDirectService
	{
		/// <summary>
		/// Starts the template-config fetch without blocking. The returned IAsyncResult must later
		/// go to EndgetRawDataForTemplateConfig to get the data or the failure.
		/// EditorBrowsableState.Advanced hides it from default IntelliSense listings, which favour
		/// the event-based Async form.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public System.IAsyncResult BegingetRawDataForTemplateConfig(string accessToken, string profileName, string profileOwner, string configName, System.AsyncCallback callback, object asyncState)
		{
			// A new request is built on every call, so overlapping Begin calls never share or
			// overwrite each other's request fields.
			getRawDataForTemplateConfigRequest inValue = new getRawDataForTemplateConfigRequest();
			inValue.accessToken = accessToken;
			inValue.profileName = profileName;
			inValue.profileOwner = profileOwner;
			inValue.configName = configName;
			// Casting to the DataDirectService interface selects the overload that takes the
			// request object. The public overload on this class takes four loose strings instead.
			return ((DataDirectService)(this)).BegingetRawDataForTemplateConfig(inValue, callback, asyncState);
		}

		/// <summary>
		/// Interface-typed End member that returns the whole response wrapper. Its result argument
		/// must be the IAsyncResult from a Begin call for this same operation on this client.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		getRawDataForTemplateConfigResponse DataDirectService.EndgetRawDataForTemplateConfig(System.IAsyncResult result)
		{
			return base.Channel.EndgetRawDataForTemplateConfig(result);
		}

		/// <summary>
		/// Caller-facing End that hands back the mainData payload instead of the wrapper. Under the
		/// usual Begin/End contract, calling it before the operation finishes blocks until it does.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public mainData EndgetRawDataForTemplateConfig(System.IAsyncResult result)
		{
			// Without the interface cast, this call would bind to this same public method, which
			// has an identical parameter list, and recurse until the stack overflows.
			getRawDataForTemplateConfigResponse retVal = ((DataDirectService)(this)).EndgetRawDataForTemplateConfig(result);
			// The payload member is written @return because return is a C# keyword; the @ prefix
			// lets it be used as an identifier.
			return retVal.@return;
		}

		/// <summary>
		/// Adapter passed to InvokeAsync as a BeginOperationDelegate, rebuilding typed arguments
		/// from the array packed in getRawDataForTemplateConfigAsync. Indexes 0 to 3 must follow
		/// that array's order. All four are strings, so a swapped pair would not throw; it would
		/// put values into the wrong request fields.
		/// </summary>
		private System.IAsyncResult OnBegingetRawDataForTemplateConfig(object[] inValues, System.AsyncCallback callback, object asyncState)
		{
			string accessToken = ((string)(inValues[0]));
			string profileName = ((string)(inValues[1]));
			string profileOwner = ((string)(inValues[2]));
			string configName = ((string)(inValues[3]));
			return this.BegingetRawDataForTemplateConfig(accessToken, profileName, profileOwner, configName, callback, asyncState);
		}

		/// <summary>
		/// InvokeAsync calls this once the operation completes. The one-element array it returns
		/// becomes the Results of the completion arguments, so the mainData payload sits at index
		/// 0.
		/// </summary>
		private object[] OnEndgetRawDataForTemplateConfig(System.IAsyncResult result)
		{
			mainData retVal = this.EndgetRawDataForTemplateConfig(result);
			return new object[] { retVal };
		}

		/// <summary>
		/// SendOrPostCallback that ClientBase runs after the call finishes. It is posted to the
		/// synchronization context captured when InvokeAsync started, so in a UI client the
		/// handlers run on the thread that began the call.
		/// </summary>
		private void OngetRawDataForTemplateConfigCompleted(object state)
		{
			// With no subscribers the event field is null and invoking it would throw
			// NullReferenceException, so the finished result is silently dropped.
			if ((this.getRawDataForTemplateConfigCompleted != null))
			{
				// ClientBase supplies InvokeAsyncCompletedEventArgs as the state. Its Results,
				// Error, Cancelled and UserState are copied into the operation-specific args type
				// that subscribers receive.
				InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
				this.getRawDataForTemplateConfigCompleted(this, new getRawDataForTemplateConfigCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
			}
		}

		/// <summary>
		/// Convenience overload that passes a null userState. Handlers then cannot tell apart
		/// overlapping calls of this operation by e.UserState.
		/// </summary>
		public void getRawDataForTemplateConfigAsync(string accessToken, string profileName, string profileOwner, string configName)
		{
			this.getRawDataForTemplateConfigAsync(accessToken, profileName, profileOwner, configName, null);
		}

		/// <summary>
		/// Event-based entry point that returns at once. It reports the payload, or the exception
		/// in Error, through getRawDataForTemplateConfigCompleted. userState is returned unchanged
		/// as e.UserState so the caller can match each result to its request.
		/// </summary>
		public void getRawDataForTemplateConfigAsync(string accessToken, string profileName, string profileOwner, string configName, object userState)
		{
			// The three delegates are created on first use and kept in fields, so later calls
			// reuse the same instances instead of allocating new ones.
			if ((this.onBegingetRawDataForTemplateConfigDelegate == null))
			{
				this.onBegingetRawDataForTemplateConfigDelegate = new BeginOperationDelegate(this.OnBegingetRawDataForTemplateConfig);
			}
			if ((this.onEndgetRawDataForTemplateConfigDelegate == null))
			{
				this.onEndgetRawDataForTemplateConfigDelegate = new EndOperationDelegate(this.OnEndgetRawDataForTemplateConfig);
			}
			if ((this.ongetRawDataForTemplateConfigCompletedDelegate == null))
			{
				this.ongetRawDataForTemplateConfigCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetRawDataForTemplateConfigCompleted);
			}
			// The packed order accessToken, profileName, profileOwner, configName is the contract
			// that OnBegingetRawDataForTemplateConfig reads back at indexes 0 to 3.
			base.InvokeAsync(this.onBegingetRawDataForTemplateConfigDelegate, new object[] { accessToken, profileName, profileOwner, configName }, this.onEndgetRawDataForTemplateConfigDelegate, this.ongetRawDataForTemplateConfigCompletedDelegate, userState);
		}

		/// <summary>
		/// Interface-typed blocking call that hands the request straight to the channel proxy and
		/// waits for the response or a fault.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		retrieveAllDataSourcesResponse DataDirectService.retrieveAllDataSources(retrieveAllDataSourcesRequest request)
		{
			return base.Channel.retrieveAllDataSources(request);
		}

		/// <summary>
		/// Blocking form that needs only the access token and returns the response's labelValue
		/// array. The later retrieve methods add one selector at a time: dataSource, then
		/// dataReport, then observation, then attrFilter.
		/// </summary>
		public labelValue[] retrieveAllDataSources(string accessToken)
		{
			retrieveAllDataSourcesRequest inValue = new retrieveAllDataSourcesRequest();
			inValue.accessToken = accessToken;
			// The cast picks the interface member that takes the request object. A plain
			// this.retrieveAllDataSources(inValue) would not compile, because the public overload
			// takes a string.
			retrieveAllDataSourcesResponse retVal = ((DataDirectService)(this)).retrieveAllDataSources(inValue);
			return retVal.@return;
		}

		/// <summary>
		/// Forwards the request, callback and asyncState to the channel unchanged. The channel
		/// invokes callback when the call completes.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.IAsyncResult DataDirectService.BeginretrieveAllDataSources(retrieveAllDataSourcesRequest request, System.AsyncCallback callback, object asyncState)
		{
			return base.Channel.BeginretrieveAllDataSources(request, callback, asyncState);
		}

		/// <summary>
		/// Public Begin form that wraps the token into a request. Pair each call with
		/// EndretrieveAllDataSources on the returned IAsyncResult to collect the array.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public System.IAsyncResult BeginretrieveAllDataSources(string accessToken, System.AsyncCallback callback, object asyncState)
		{
			retrieveAllDataSourcesRequest inValue = new retrieveAllDataSourcesRequest();
			inValue.accessToken = accessToken;
			return ((DataDirectService)(this)).BeginretrieveAllDataSources(inValue, callback, asyncState);
		}

		/// <summary>
		/// Completes the channel call and returns the response wrapper. Failures of the remote call
		/// are thrown from End calls like this one.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		retrieveAllDataSourcesResponse DataDirectService.EndretrieveAllDataSources(System.IAsyncResult result)
		{
			return base.Channel.EndretrieveAllDataSources(result);
		}

		/// <summary>
		/// Unwraps the labelValue array from the response produced by the interface End member.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public labelValue[] EndretrieveAllDataSources(System.IAsyncResult result)
		{
			// The interface cast is needed here: an uncast call with the same single IAsyncResult
			// parameter would resolve to this method and recurse.
			retrieveAllDataSourcesResponse retVal = ((DataDirectService)(this)).EndretrieveAllDataSources(result);
			return retVal.@return;
		}

		/// <summary>
		/// The array packed by retrieveAllDataSourcesAsync has exactly one element, so the token is
		/// always at index 0.
		/// </summary>
		private System.IAsyncResult OnBeginretrieveAllDataSources(object[] inValues, System.AsyncCallback callback, object asyncState)
		{
			string accessToken = ((string)(inValues[0]));
			return this.BeginretrieveAllDataSources(accessToken, callback, asyncState);
		}

		/// <summary>
		/// Wraps the labelValue array as the sole element of Results for the completion arguments.
		/// </summary>
		private object[] OnEndretrieveAllDataSources(System.IAsyncResult result)
		{
			labelValue[] retVal = this.EndretrieveAllDataSources(result);
			return new object[] { retVal };
		}

		/// <summary>
		/// Raises retrieveAllDataSourcesCompleted with the same null-check and argument copy as the
		/// template-config handler.
		/// </summary>
		private void OnretrieveAllDataSourcesCompleted(object state)
		{
			if ((this.retrieveAllDataSourcesCompleted != null))
			{
				InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
				this.retrieveAllDataSourcesCompleted(this, new retrieveAllDataSourcesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
			}
		}

		/// <summary>
		/// Null userState overload. Results still arrive through retrieveAllDataSourcesCompleted.
		/// </summary>
		public void retrieveAllDataSourcesAsync(string accessToken)
		{
			this.retrieveAllDataSourcesAsync(accessToken, null);
		}

		/// <summary>
		/// Event-based form. Subscribe to retrieveAllDataSourcesCompleted before calling, since the
		/// outcome arrives only through that event.
		/// </summary>
		public void retrieveAllDataSourcesAsync(string accessToken, object userState)
		{
			// Lazily caches the begin, end and completion delegates for this operation so that
			// repeated calls reuse them.
			if ((this.onBeginretrieveAllDataSourcesDelegate == null))
			{
				this.onBeginretrieveAllDataSourcesDelegate = new BeginOperationDelegate(this.OnBeginretrieveAllDataSources);
			}
			if ((this.onEndretrieveAllDataSourcesDelegate == null))
			{
				this.onEndretrieveAllDataSourcesDelegate = new EndOperationDelegate(this.OnEndretrieveAllDataSources);
			}
			if ((this.onretrieveAllDataSourcesCompletedDelegate == null))
			{
				this.onretrieveAllDataSourcesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnretrieveAllDataSourcesCompleted);
			}
			// Packs the token as a one-element array. OnBeginretrieveAllDataSources reads it back
			// at index 0.
			base.InvokeAsync(this.onBeginretrieveAllDataSourcesDelegate, new object[] { accessToken }, this.onEndretrieveAllDataSourcesDelegate, this.onretrieveAllDataSourcesCompletedDelegate, userState);
		}

		/// <summary>
		/// Interface-typed blocking member that sends the data-reports request through the channel
		/// proxy.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		retrieveDataReportsResponse DataDirectService.retrieveDataReports(retrieveDataReportsRequest request)
		{
			return base.Channel.retrieveDataReports(request);
		}

		/// <summary>
		/// Blocking query for the reports of one data source. It returns labelValue items just like
		/// the data-source listing.
		/// </summary>
		public labelValue[] retrieveDataReports(string accessToken, string dataSource)
		{
			retrieveDataReportsRequest inValue = new retrieveDataReportsRequest();
			inValue.accessToken = accessToken;
			inValue.dataSource = dataSource;
			// Both fields are copied into the request before the call. The cast targets the
			// interface overload that takes the request object.
			retrieveDataReportsResponse retVal = ((DataDirectService)(this)).retrieveDataReports(inValue);
			return retVal.@return;
		}

		/// <summary>
		/// Passes the request and callback through to the channel's asynchronous begin.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.IAsyncResult DataDirectService.BeginretrieveDataReports(retrieveDataReportsRequest request, System.AsyncCallback callback, object asyncState)
		{
			return base.Channel.BeginretrieveDataReports(request, callback, asyncState);
		}

		/// <summary>
		/// Public Begin form that takes the same two strings as the blocking call. Finish it with
		/// EndretrieveDataReports.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public System.IAsyncResult BeginretrieveDataReports(string accessToken, string dataSource, System.AsyncCallback callback, object asyncState)
		{
			retrieveDataReportsRequest inValue = new retrieveDataReportsRequest();
			inValue.accessToken = accessToken;
			inValue.dataSource = dataSource;
			return ((DataDirectService)(this)).BeginretrieveDataReports(inValue, callback, asyncState);
		}

		/// <summary>
		/// Returns the raw response wrapper for the completed data-reports call.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		retrieveDataReportsResponse DataDirectService.EndretrieveDataReports(System.IAsyncResult result)
		{
			return base.Channel.EndretrieveDataReports(result);
		}

		/// <summary>
		/// Unwraps the labelValue array from the completed call's response.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public labelValue[] EndretrieveDataReports(System.IAsyncResult result)
		{
			retrieveDataReportsResponse retVal = ((DataDirectService)(this)).EndretrieveDataReports(result);
			return retVal.@return;
		}

		/// <summary>
		/// Slot order matches retrieveDataReportsAsync: for the packed array { accessToken,
		/// dataSource }, index 0 is the token and index 1 is the data source.
		/// </summary>
		private System.IAsyncResult OnBeginretrieveDataReports(object[] inValues, System.AsyncCallback callback, object asyncState)
		{
			string accessToken = ((string)(inValues[0]));
			string dataSource = ((string)(inValues[1]));
			return this.BeginretrieveDataReports(accessToken, dataSource, callback, asyncState);
		}

		/// <summary>
		/// The labelValue array becomes Results[0] for retrieveDataReportsCompletedEventArgs.
		/// </summary>
		private object[] OnEndretrieveDataReports(System.IAsyncResult result)
		{
			labelValue[] retVal = this.EndretrieveDataReports(result);
			return new object[] { retVal };
		}

		/// <summary>
		/// Dispatches the finished data-reports call to subscribers, if any. With none, the result
		/// is dropped.
		/// </summary>
		private void OnretrieveDataReportsCompleted(object state)
		{
			if ((this.retrieveDataReportsCompleted != null))
			{
				InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
				this.retrieveDataReportsCompleted(this, new retrieveDataReportsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
			}
		}

		/// <summary>
		/// Null userState overload of the event-based data-reports call.
		/// </summary>
		public void retrieveDataReportsAsync(string accessToken, string dataSource)
		{
			this.retrieveDataReportsAsync(accessToken, dataSource, null);
		}

		/// <summary>
		/// Event-based data-reports query. The outcome, or the exception in Error, arrives in
		/// retrieveDataReportsCompleted.
		/// </summary>
		public void retrieveDataReportsAsync(string accessToken, string dataSource, object userState)
		{
			// Delegate fields are filled once per client instance and reused afterwards.
			if ((this.onBeginretrieveDataReportsDelegate == null))
			{
				this.onBeginretrieveDataReportsDelegate = new BeginOperationDelegate(this.OnBeginretrieveDataReports);
			}
			if ((this.onEndretrieveDataReportsDelegate == null))
			{
				this.onEndretrieveDataReportsDelegate = new EndOperationDelegate(this.OnEndretrieveDataReports);
			}
			if ((this.onretrieveDataReportsCompletedDelegate == null))
			{
				this.onretrieveDataReportsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnretrieveDataReportsCompleted);
			}
			// Two-element argument array whose order must stay in step with
			// OnBeginretrieveDataReports.
			base.InvokeAsync(this.onBeginretrieveDataReportsDelegate, new object[] { accessToken, dataSource }, this.onEndretrieveDataReportsDelegate, this.onretrieveDataReportsCompletedDelegate, userState);
		}

		/// <summary>
		/// Interface-typed blocking member for the observations request.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		retrieveObservationsResponse DataDirectService.retrieveObservations(retrieveObservationsRequest request)
		{
			return base.Channel.retrieveObservations(request);
		}

		/// <summary>
		/// Blocking query narrowed by data source and report. It adds dataReport to the selectors
		/// that retrieveDataReports takes.
		/// </summary>
		public labelValue[] retrieveObservations(string accessToken, string dataSource, string dataReport)
		{
			retrieveObservationsRequest inValue = new retrieveObservationsRequest();
			inValue.accessToken = accessToken;
			inValue.dataSource = dataSource;
			inValue.dataReport = dataReport;
			// Only the three selectors are set, and the interface cast routes the request to the
			// channel.
			retrieveObservationsResponse retVal = ((DataDirectService)(this)).retrieveObservations(inValue);
			return retVal.@return;
		}

		/// <summary>
		/// Forwards the observations request to the channel's asynchronous begin without change.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.IAsyncResult DataDirectService.BeginretrieveObservations(retrieveObservationsRequest request, System.AsyncCallback callback, object asyncState)
		{
			return base.Channel.BeginretrieveObservations(request, callback, asyncState);
		}

		/// <summary>
		/// Non-blocking start of the observations query. Complete it with EndretrieveObservations
		/// on the returned IAsyncResult.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public System.IAsyncResult BeginretrieveObservations(string accessToken, string dataSource, string dataReport, System.AsyncCallback callback, object asyncState)
		{
			retrieveObservationsRequest inValue = new retrieveObservationsRequest();
			inValue.accessToken = accessToken;
			inValue.dataSource = dataSource;
			inValue.dataReport = dataReport;
			return ((DataDirectService)(this)).BeginretrieveObservations(inValue, callback, asyncState);
		}

		/// <summary>
		/// Ends the channel call and returns the response wrapper; a failed call throws here.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		retrieveObservationsResponse DataDirectService.EndretrieveObservations(System.IAsyncResult result)
		{
			return base.Channel.EndretrieveObservations(result);
		}

		/// <summary>
		/// Unwraps the labelValue array for the observations query.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public labelValue[] EndretrieveObservations(System.IAsyncResult result)
		{
			retrieveObservationsResponse retVal = ((DataDirectService)(this)).EndretrieveObservations(result);
			return retVal.@return;
		}

		/// <summary>
		/// Example: retrieveObservationsAsync("t", "s", "r") packs ["t", "s", "r"], and these three
		/// reads restore the token, source and report from indexes 0, 1 and 2. All three slots are
		/// strings, so a misordered array would not throw here.
		/// </summary>
		private System.IAsyncResult OnBeginretrieveObservations(object[] inValues, System.AsyncCallback callback, object asyncState)
		{
			string accessToken = ((string)(inValues[0]));
			string dataSource = ((string)(inValues[1]));
			string dataReport = ((string)(inValues[2]));
			return this.BeginretrieveObservations(accessToken, dataSource, dataReport, callback, asyncState);
		}

		/// <summary>
		/// Wraps the result as a one-element Results array.
		/// </summary>
		private object[] OnEndretrieveObservations(System.IAsyncResult result)
		{
			labelValue[] retVal = this.EndretrieveObservations(result);
			return new object[] { retVal };
		}

		/// <summary>
		/// Raises retrieveObservationsCompleted with the copied results, error, cancellation flag
		/// and user state.
		/// </summary>
		private void OnretrieveObservationsCompleted(object state)
		{
			if ((this.retrieveObservationsCompleted != null))
			{
				InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
				this.retrieveObservationsCompleted(this, new retrieveObservationsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
			}
		}

		/// <summary>
		/// Null userState overload of the observations query.
		/// </summary>
		public void retrieveObservationsAsync(string accessToken, string dataSource, string dataReport)
		{
			this.retrieveObservationsAsync(accessToken, dataSource, dataReport, null);
		}

		/// <summary>
		/// Event-based observations query. The delegates are cached on first use, and the call is
		/// started through InvokeAsync.
		/// </summary>
		public void retrieveObservationsAsync(string accessToken, string dataSource, string dataReport, object userState)
		{
			if ((this.onBeginretrieveObservationsDelegate == null))
			{
				this.onBeginretrieveObservationsDelegate = new BeginOperationDelegate(this.OnBeginretrieveObservations);
			}
			if ((this.onEndretrieveObservationsDelegate == null))
			{
				this.onEndretrieveObservationsDelegate = new EndOperationDelegate(this.OnEndretrieveObservations);
			}
			if ((this.onretrieveObservationsCompletedDelegate == null))
			{
				this.onretrieveObservationsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnretrieveObservationsCompleted);
			}
			// The argument order here is the contract that OnBeginretrieveObservations reads back
			// by index.
			base.InvokeAsync(this.onBeginretrieveObservationsDelegate, new object[] { accessToken, dataSource, dataReport }, this.onEndretrieveObservationsDelegate, this.onretrieveObservationsCompletedDelegate, userState);
		}

		/// <summary>
		/// Interface-typed blocking member for the attributes request.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		retrieveAllAttributesResponse DataDirectService.retrieveAllAttributes(retrieveAllAttributesRequest request)
		{
			return base.Channel.retrieveAllAttributes(request);
		}

		/// <summary>
		/// Blocking attribute listing, the deepest labelValue query. It adds the observation
		/// selector to those of retrieveObservations.
		/// </summary>
		public labelValue[] retrieveAllAttributes(string accessToken, string dataSource, string dataReport, string observation)
		{
			retrieveAllAttributesRequest inValue = new retrieveAllAttributesRequest();
			inValue.accessToken = accessToken;
			inValue.dataSource = dataSource;
			inValue.dataReport = dataReport;
			inValue.observation = observation;
			// All four strings have been copied into the request; the cast selects the
			// request-taking interface member.
			retrieveAllAttributesResponse retVal = ((DataDirectService)(this)).retrieveAllAttributes(inValue);
			return retVal.@return;
		}

		/// <summary>
		/// Forwards the attributes request to the channel's asynchronous begin.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.IAsyncResult DataDirectService.BeginretrieveAllAttributes(retrieveAllAttributesRequest request, System.AsyncCallback callback, object asyncState)
		{
			return base.Channel.BeginretrieveAllAttributes(request, callback, asyncState);
		}

		/// <summary>
		/// Non-blocking form of the attributes listing. Pair it with EndretrieveAllAttributes.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public System.IAsyncResult BeginretrieveAllAttributes(string accessToken, string dataSource, string dataReport, string observation, System.AsyncCallback callback, object asyncState)
		{
			retrieveAllAttributesRequest inValue = new retrieveAllAttributesRequest();
			inValue.accessToken = accessToken;
			inValue.dataSource = dataSource;
			inValue.dataReport = dataReport;
			inValue.observation = observation;
			return ((DataDirectService)(this)).BeginretrieveAllAttributes(inValue, callback, asyncState);
		}

		/// <summary>
		/// Completes the attributes call and returns the response wrapper.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		retrieveAllAttributesResponse DataDirectService.EndretrieveAllAttributes(System.IAsyncResult result)
		{
			return base.Channel.EndretrieveAllAttributes(result);
		}

		/// <summary>
		/// Returns the labelValue array from the completed attributes response.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public labelValue[] EndretrieveAllAttributes(System.IAsyncResult result)
		{
			retrieveAllAttributesResponse retVal = ((DataDirectService)(this)).EndretrieveAllAttributes(result);
			return retVal.@return;
		}

		/// <summary>
		/// Reads four string slots in the order retrieveAllAttributesAsync packs them: token,
		/// source, report, observation.
		/// </summary>
		private System.IAsyncResult OnBeginretrieveAllAttributes(object[] inValues, System.AsyncCallback callback, object asyncState)
		{
			string accessToken = ((string)(inValues[0]));
			string dataSource = ((string)(inValues[1]));
			string dataReport = ((string)(inValues[2]));
			string observation = ((string)(inValues[3]));
			return this.BeginretrieveAllAttributes(accessToken, dataSource, dataReport, observation, callback, asyncState);
		}

		/// <summary>
		/// The attribute array becomes Results[0] for the completion arguments.
		/// </summary>
		private object[] OnEndretrieveAllAttributes(System.IAsyncResult result)
		{
			labelValue[] retVal = this.EndretrieveAllAttributes(result);
			return new object[] { retVal };
		}

		/// <summary>
		/// Dispatches the finished attributes call to retrieveAllAttributesCompleted subscribers,
		/// if any.
		/// </summary>
		private void OnretrieveAllAttributesCompleted(object state)
		{
			if ((this.retrieveAllAttributesCompleted != null))
			{
				InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
				this.retrieveAllAttributesCompleted(this, new retrieveAllAttributesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
			}
		}

		/// <summary>
		/// Null userState overload of the attributes query.
		/// </summary>
		public void retrieveAllAttributesAsync(string accessToken, string dataSource, string dataReport, string observation)
		{
			this.retrieveAllAttributesAsync(accessToken, dataSource, dataReport, observation, null);
		}

		/// <summary>
		/// Event-based attributes query, with results delivered through
		/// retrieveAllAttributesCompleted.
		/// </summary>
		public void retrieveAllAttributesAsync(string accessToken, string dataSource, string dataReport, string observation, object userState)
		{
			// The begin, end and completion delegates are created once and reused for later calls.
			if ((this.onBeginretrieveAllAttributesDelegate == null))
			{
				this.onBeginretrieveAllAttributesDelegate = new BeginOperationDelegate(this.OnBeginretrieveAllAttributes);
			}
			if ((this.onEndretrieveAllAttributesDelegate == null))
			{
				this.onEndretrieveAllAttributesDelegate = new EndOperationDelegate(this.OnEndretrieveAllAttributes);
			}
			if ((this.onretrieveAllAttributesCompletedDelegate == null))
			{
				this.onretrieveAllAttributesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnretrieveAllAttributesCompleted);
			}
			// Four-element argument array. Reordering it would silently mix up the fields in the
			// request, because every slot is a string.
			base.InvokeAsync(this.onBeginretrieveAllAttributesDelegate, new object[] { accessToken, dataSource, dataReport, observation }, this.onEndretrieveAllAttributesDelegate, this.onretrieveAllAttributesCompletedDelegate, userState);
		}

		/// <summary>
		/// Interface-typed blocking member for the filters request.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		retrieveFiltersResponse DataDirectService.retrieveFilters(retrieveFiltersRequest request)
		{
			return base.Channel.retrieveFilters(request);
		}

		/// <summary>
		/// The one retrieve operation here whose request carries no access token; only the interval
		/// is sent. It returns filterItem entries rather than labelValue.
		/// </summary>
		public filterItem[] retrieveFilters(filterInterval interval)
		{
			retrieveFiltersRequest inValue = new retrieveFiltersRequest();
			inValue.interval = interval;
			retrieveFiltersResponse retVal = ((DataDirectService)(this)).retrieveFilters(inValue);
			return retVal.@return;
		}

		/// <summary>
		/// Forwards the filters request to the channel's asynchronous begin.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.IAsyncResult DataDirectService.BeginretrieveFilters(retrieveFiltersRequest request, System.AsyncCallback callback, object asyncState)
		{
			return base.Channel.BeginretrieveFilters(request, callback, asyncState);
		}

		/// <summary>
		/// Non-blocking form of the filters query. Finish it with EndretrieveFilters.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public System.IAsyncResult BeginretrieveFilters(filterInterval interval, System.AsyncCallback callback, object asyncState)
		{
			retrieveFiltersRequest inValue = new retrieveFiltersRequest();
			inValue.interval = interval;
			return ((DataDirectService)(this)).BeginretrieveFilters(inValue, callback, asyncState);
		}

		/// <summary>
		/// Completes the filters call and returns its response wrapper.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		retrieveFiltersResponse DataDirectService.EndretrieveFilters(System.IAsyncResult result)
		{
			return base.Channel.EndretrieveFilters(result);
		}

		/// <summary>
		/// Unwraps the filterItem array from the completed response.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public filterItem[] EndretrieveFilters(System.IAsyncResult result)
		{
			retrieveFiltersResponse retVal = ((DataDirectService)(this)).EndretrieveFilters(result);
			return retVal.@return;
		}

		/// <summary>
		/// Slot 0 always holds the interval, because retrieveFiltersAsync packs a one-element
		/// array.
		/// </summary>
		private System.IAsyncResult OnBeginretrieveFilters(object[] inValues, System.AsyncCallback callback, object asyncState)
		{
			filterInterval interval = ((filterInterval)(inValues[0]));
			return this.BeginretrieveFilters(interval, callback, asyncState);
		}

		/// <summary>
		/// The filterItem array is handed back as the single Results element.
		/// </summary>
		private object[] OnEndretrieveFilters(System.IAsyncResult result)
		{
			filterItem[] retVal = this.EndretrieveFilters(result);
			return new object[] { retVal };
		}

		/// <summary>
		/// Raises retrieveFiltersCompleted when anyone has subscribed.
		/// </summary>
		private void OnretrieveFiltersCompleted(object state)
		{
			if ((this.retrieveFiltersCompleted != null))
			{
				InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
				this.retrieveFiltersCompleted(this, new retrieveFiltersCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
			}
		}

		/// <summary>
		/// Null userState overload of the filters query.
		/// </summary>
		public void retrieveFiltersAsync(filterInterval interval)
		{
			this.retrieveFiltersAsync(interval, null);
		}

		/// <summary>
		/// Event-based filters query. It takes only an interval, with no token or selectors.
		/// </summary>
		public void retrieveFiltersAsync(filterInterval interval, object userState)
		{
			if ((this.onBeginretrieveFiltersDelegate == null))
			{
				this.onBeginretrieveFiltersDelegate = new BeginOperationDelegate(this.OnBeginretrieveFilters);
			}
			if ((this.onEndretrieveFiltersDelegate == null))
			{
				this.onEndretrieveFiltersDelegate = new EndOperationDelegate(this.OnEndretrieveFilters);
			}
			if ((this.onretrieveFiltersCompletedDelegate == null))
			{
				this.onretrieveFiltersCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnretrieveFiltersCompleted);
			}
			// One-element array read back at index 0 by OnBeginretrieveFilters.
			base.InvokeAsync(this.onBeginretrieveFiltersDelegate, new object[] { interval }, this.onEndretrieveFiltersDelegate, this.onretrieveFiltersCompletedDelegate, userState);
		}

		/// <summary>
		/// Interface-typed blocking member for the attribute-values request.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		retrieveAttributeValuesResponse DataDirectService.retrieveAttributeValues(retrieveAttributeValuesRequest request)
		{
			return base.Channel.retrieveAttributeValues(request);
		}

		/// <summary>
		/// Most detailed query: the four string selectors plus attrFilter, a reportAttribute array
		/// assigned to the request as passed. The result is also a reportAttribute array, not
		/// labelValue.
		/// </summary>
		public reportAttribute[] retrieveAttributeValues(string accessToken, string dataSource, string dataReport, string observation, reportAttribute[] attrFilter)
		{
			retrieveAttributeValuesRequest inValue = new retrieveAttributeValuesRequest();
			inValue.accessToken = accessToken;
			inValue.dataSource = dataSource;
			inValue.dataReport = dataReport;
			inValue.observation = observation;
			inValue.attrFilter = attrFilter;
			// All five fields are set before the interface call sends the request through the
			// channel.
			retrieveAttributeValuesResponse retVal = ((DataDirectService)(this)).retrieveAttributeValues(inValue);
			return retVal.@return;
		}

		/// <summary>
		/// Forwards the attribute-values request to the channel's asynchronous begin.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.IAsyncResult DataDirectService.BeginretrieveAttributeValues(retrieveAttributeValuesRequest request, System.AsyncCallback callback, object asyncState)
		{
			return base.Channel.BeginretrieveAttributeValues(request, callback, asyncState);
		}

		/// <summary>
		/// Non-blocking form of the attribute-values query. Collect the reportAttribute array with
		/// EndretrieveAttributeValues.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public System.IAsyncResult BeginretrieveAttributeValues(string accessToken, string dataSource, string dataReport, string observation, reportAttribute[] attrFilter, System.AsyncCallback callback, object asyncState)
		{
			retrieveAttributeValuesRequest inValue = new retrieveAttributeValuesRequest();
			inValue.accessToken = accessToken;
			inValue.dataSource = dataSource;
			inValue.dataReport = dataReport;
			inValue.observation = observation;
			inValue.attrFilter = attrFilter;
			return ((DataDirectService)(this)).BeginretrieveAttributeValues(inValue, callback, asyncState);
		}

		/// <summary>
		/// Completes the channel call and returns the response wrapper.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		retrieveAttributeValuesResponse DataDirectService.EndretrieveAttributeValues(System.IAsyncResult result)
		{
			return base.Channel.EndretrieveAttributeValues(result);
		}

		/// <summary>
		/// Unwraps the reportAttribute array from the response.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public reportAttribute[] EndretrieveAttributeValues(System.IAsyncResult result)
		{
			retrieveAttributeValuesResponse retVal = ((DataDirectService)(this)).EndretrieveAttributeValues(result);
			return retVal.@return;
		}

		/// <summary>
		/// Five slots are read in the order that retrieveAttributeValuesAsync packs them.
		/// </summary>
		private System.IAsyncResult OnBeginretrieveAttributeValues(object[] inValues, System.AsyncCallback callback, object asyncState)
		{
			string accessToken = ((string)(inValues[0]));
			string dataSource = ((string)(inValues[1]));
			string dataReport = ((string)(inValues[2]));
			string observation = ((string)(inValues[3]));
			// Index 4 is the only slot that is not a string. If the packed order changed and a
			// string landed here, the cast would throw InvalidCastException; a null passes the
			// cast.
			reportAttribute[] attrFilter = ((reportAttribute[])(inValues[4]));
			return this.BeginretrieveAttributeValues(accessToken, dataSource, dataReport, observation, attrFilter, callback, asyncState);
		}

		/// <summary>
		/// The reportAttribute array becomes Results[0] for the completion arguments.
		/// </summary>
		private object[] OnEndretrieveAttributeValues(System.IAsyncResult result)
		{
			reportAttribute[] retVal = this.EndretrieveAttributeValues(result);
			return new object[] { retVal };
		}

		/// <summary>
		/// Dispatches the finished call to retrieveAttributeValuesCompleted subscribers, if any.
		/// </summary>
		private void OnretrieveAttributeValuesCompleted(object state)
		{
			if ((this.retrieveAttributeValuesCompleted != null))
			{
				InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
				this.retrieveAttributeValuesCompleted(this, new retrieveAttributeValuesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
			}
		}

		/// <summary>
		/// Null userState overload of the attribute-values query.
		/// </summary>
		public void retrieveAttributeValuesAsync(string accessToken, string dataSource, string dataReport, string observation, reportAttribute[] attrFilter)
		{
			this.retrieveAttributeValuesAsync(accessToken, dataSource, dataReport, observation, attrFilter, null);
		}

		/// <summary>
		/// Event-based attribute-values query that reports through
		/// retrieveAttributeValuesCompleted.
		/// </summary>
		public void retrieveAttributeValuesAsync(string accessToken, string dataSource, string dataReport, string observation, reportAttribute[] attrFilter, object userState)
		{
			if ((this.onBeginretrieveAttributeValuesDelegate == null))
			{
				this.onBeginretrieveAttributeValuesDelegate = new BeginOperationDelegate(this.OnBeginretrieveAttributeValues);
			}
			if ((this.onEndretrieveAttributeValuesDelegate == null))
			{
				this.onEndretrieveAttributeValuesDelegate = new EndOperationDelegate(this.OnEndretrieveAttributeValues);
			}
			if ((this.onretrieveAttributeValuesCompletedDelegate == null))
			{
				this.onretrieveAttributeValuesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnretrieveAttributeValuesCompleted);
			}
			// Packing order token, source, report, observation, attrFilter must match indexes 0 to
			// 4 in OnBeginretrieveAttributeValues.
			base.InvokeAsync(this.onBeginretrieveAttributeValuesDelegate, new object[] { accessToken, dataSource, dataReport, observation, attrFilter }, this.onEndretrieveAttributeValuesDelegate, this.onretrieveAttributeValuesCompletedDelegate, userState);
		}

		/// <summary>
		/// Interface-typed blocking member for the report-information request.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		retrieveReportInformationResponse DataDirectService.retrieveReportInformation(retrieveReportInformationRequest request)
		{
			return base.Channel.retrieveReportInformation(request);
		}

		/// <summary>
		/// Here dataSource is the generated dataSource type, not a string as in the other methods.
		/// The parameter shares its type's name, and the response yields a single reportInformation
		/// object rather than an array.
		/// </summary>
		public reportInformation retrieveReportInformation(string accessToken, dataSource dataSource)
		{
			retrieveReportInformationRequest inValue = new retrieveReportInformationRequest();
			inValue.accessToken = accessToken;
			inValue.dataSource = dataSource;
			retrieveReportInformationResponse retVal = ((DataDirectService)(this)).retrieveReportInformation(inValue);
			return retVal.@return;
		}

		/// <summary>
		/// Forwards the report-information request to the channel's asynchronous begin.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.IAsyncResult DataDirectService.BeginretrieveReportInformation(retrieveReportInformationRequest request, System.AsyncCallback callback, object asyncState)
		{
			return base.Channel.BeginretrieveReportInformation(request, callback, asyncState);
		}

		/// <summary>
		/// Non-blocking form taking the token and a dataSource object. Finish it with
		/// EndretrieveReportInformation.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public System.IAsyncResult BeginretrieveReportInformation(string accessToken, dataSource dataSource, System.AsyncCallback callback, object asyncState)
		{
			retrieveReportInformationRequest inValue = new retrieveReportInformationRequest();
			inValue.accessToken = accessToken;
			inValue.dataSource = dataSource;
			return ((DataDirectService)(this)).BeginretrieveReportInformation(inValue, callback, asyncState);
		}

		/// <summary>
		/// Completes the report-information call and returns its response wrapper.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		retrieveReportInformationResponse DataDirectService.EndretrieveReportInformation(System.IAsyncResult result)
		{
			return base.Channel.EndretrieveReportInformation(result);
		}

		/// <summary>
		/// Unwraps the single reportInformation object from the response.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public reportInformation EndretrieveReportInformation(System.IAsyncResult result)
		{
			retrieveReportInformationResponse retVal = ((DataDirectService)(this)).EndretrieveReportInformation(result);
			return retVal.@return;
		}

		/// <summary>
		/// Slot 0 is the token string and slot 1 is a dataSource object, so the second cast targets
		/// that type rather than string.
		/// </summary>
		private System.IAsyncResult OnBeginretrieveReportInformation(object[] inValues, System.AsyncCallback callback, object asyncState)
		{
			string accessToken = ((string)(inValues[0]));
			dataSource dataSource = ((dataSource)(inValues[1]));
			return this.BeginretrieveReportInformation(accessToken, dataSource, callback, asyncState);
		}

		/// <summary>
		/// Wraps the reportInformation object as the sole element of Results.
		/// </summary>
		private object[] OnEndretrieveReportInformation(System.IAsyncResult result)
		{
			reportInformation retVal = this.EndretrieveReportInformation(result);
			return new object[] { retVal };
		}

		/// <summary>
		/// Raises retrieveReportInformationCompleted with the copied completion data, and skips the
		/// call when nothing is subscribed.
		/// </summary>
		private void OnretrieveReportInformationCompleted(object state)
		{
			if ((this.retrieveReportInformationCompleted != null))
			{
				InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
				this.retrieveReportInformationCompleted(this, new retrieveReportInformationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
			}
		}
	}
}
