// Results of the asynchronous DataDirect service calls that the client in this folder raises its
// completed events with, in the form the generated parts beside it use.
namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getUserIdCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Holds the whole payload the call completed with. Result only ever reads element 0, so
        /// any further elements are carried along and ignored.
        /// </summary>
        private object[] results;
        
        /// <summary>
        /// The exception, the cancelled flag and the user state go to the base class, which exposes
        /// them as Error, Cancelled and UserState. The results array is stored without any check,
        /// so a null or empty array only shows up as a failure when Result is read.
        /// </summary>
        public getUserIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            // The reference is stored as given and not copied. Later writes to the same array by
            // whoever built it are therefore seen by Result.
            this.results = results;
        }
        
        public int Result {
            get {
                // This runs before any indexing. If the operation was cancelled it throws
                // InvalidOperationException; if an error was passed in it throws
                // TargetInvocationException with that error as the inner exception. A failed or
                // cancelled call therefore never reaches results.
                base.RaiseExceptionIfNecessary();
                // Unboxing needs exactly a boxed int: results = { 42 } gives 42, { 42L } throws
                // InvalidCastException, and { null } throws NullReferenceException because int
                // cannot be null.
                return ((int)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getProfilesByPropertyCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// This is the same single-slot payload as above, typed on read as an array of
        /// profileInfoBean.
        /// </summary>
        private object[] results;
        
        public getProfilesByPropertyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            // The base constructor has already run at this point, so Error, Cancelled and
            // UserState are in place before results is assigned.
            this.results = results;
        }
        
        /// <summary>
        /// On a failed or cancelled call, reading this throws rather than returning null. A handler
        /// that tests Error and Cancelled first can read it without a try block.
        /// </summary>
        public profileInfoBean[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                // For an array type, the cast returns the same array instance that results holds.
                // Changing its elements changes what later reads of Result return. A null element
                // 0 comes back as null, not as an empty array.
                return ((profileInfoBean[])(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class writeDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Only element 0 matters here, and it is read as a writeResult.
        /// </summary>
        private object[] results;
        
        /// <summary>
        /// The constructor never inspects exception or cancelled itself. Whether Result throws is
        /// decided entirely by the base class state set here.
        /// </summary>
        public writeDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// Every read repeats the check and the cast, and nothing is cached. The value always
        /// follows whatever results[0] holds at the moment of reading.
        /// </summary>
        public writeResult Result {
            get {
                base.RaiseExceptionIfNecessary();
                // This is a reference-type cast: null passes through unchanged, while an object of
                // an unrelated type in element 0 throws InvalidCastException.
                return ((writeResult)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getProfilesForUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// This payload slot is read as a userProfile by Result.
        /// </summary>
        private object[] results;
        
        /// <summary>
        /// It has the same shape as the other argument types in this namespace: base constructor
        /// first, then the field. Error, Cancelled and UserState are readable even if Result is
        /// never touched.
        /// </summary>
        public getProfilesForUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public userProfile Result {
            get {
                // The check comes first, so on the failure path results is never indexed, whatever
                // it holds.
                base.RaiseExceptionIfNecessary();
                return ((userProfile)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getReportDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// The field is private, so outside this class the payload is reachable only through
        /// Result, typed as mainData.
        /// </summary>
        private object[] results;
        
        public getReportDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            // A null results is accepted here. With no error and no cancel, it only fails later as
            // NullReferenceException when Result indexes it.
            this.results = results;
        }
        
        /// <summary>
        /// No default value is ever substituted: the getter either returns element 0 as mainData or
        /// throws.
        /// </summary>
        public mainData Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((mainData)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class haveAccessToZEMACompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// A single slot whose element 0 must be a boxed bool for Result to succeed.
        /// </summary>
        private object[] results;
        
        public haveAccessToZEMACompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// A true or false result means something only when Error is null and Cancelled is false.
        /// Otherwise the getter throws, and no default false is handed back.
        /// </summary>
        public bool Result {
            get {
                base.RaiseExceptionIfNecessary();
                // As with the int result earlier, element 0 must be exactly a boxed bool. A null
                // here throws NullReferenceException rather than reading as false.
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getAccessTokenForAccountCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// The payload slot whose element 0 is returned as a string.
        /// </summary>
        private object[] results;
        
        /// <summary>
        /// userState is passed to the base untouched and comes back as UserState. This class never
        /// reads it.
        /// </summary>
        public getAccessTokenForAccountCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// The string in element 0 is returned as is. Null and an empty string are both passed back
        /// unchanged, so callers must tell them apart themselves.
        /// </summary>
        public string Result {
            get {
                // UserState plays no part in this check, so a handler can still read UserState
                // when Result would throw.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getRawDataForTemplateConfigCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// This slot has the same layout as in getReportDataCompletedEventArgs, read as mainData.
        /// </summary>
        private object[] results;
        
        public getRawDataForTemplateConfigCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// It shares its result type with getReportDataCompletedEventArgs, but the two are separate
        /// classes. Code that casts or pattern-matches an event argument must name the right one.
        /// </summary>
        public mainData Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((mainData)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class retrieveAllDataSourcesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is expected to be an array of labelValue.
        /// </summary>
        private object[] results;
        
        public retrieveAllDataSourcesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// Several classes in this file return labelValue[]. Each reads only its own results array,
        /// so one call's payload never shows up in another's argument object.
        /// </summary>
        public labelValue[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                // With results = { new labelValue[0] } this yields an array of length 0. With
                // results = { null } it yields null, so callers that iterate should test for null.
                return ((labelValue[])(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class retrieveDataReportsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <summary>
        /// The results argument is accepted with no length check. An empty array is stored and only
        /// fails when Result is read, with IndexOutOfRangeException.
        /// </summary>
        public retrieveDataReportsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public labelValue[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                // The returned array is the stored one, not a copy, so sorting or editing it in a
                // handler also changes it for any later reader of this Result.
                return ((labelValue[])(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class retrieveObservationsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <summary>
        /// The parameter order, results first and then exception, cancelled and userState, matches
        /// the other constructors here. Code creating any of these classes uses the same argument
        /// list.
        /// </summary>
        public retrieveObservationsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public labelValue[] Result {
            get {
                // The Cancelled check comes before the Error check in the base class. A call that
                // is both cancelled and errored reports InvalidOperationException here.
                base.RaiseExceptionIfNecessary();
                return ((labelValue[])(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class retrieveAllAttributesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 holds the labelValue array that this call completed with.
        /// </summary>
        private object[] results;
        
        public retrieveAllAttributesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public labelValue[] Result {
            get {
                // RaiseExceptionIfNecessary lives on the base class, so the exception types thrown
                // are the same for every class in this file.
                base.RaiseExceptionIfNecessary();
                return ((labelValue[])(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class retrieveFiltersCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is read as an array of filterItem.
        /// </summary>
        private object[] results;
        
        public retrieveFiltersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// The element type here is filterItem rather than labelValue. Handlers for this result
        /// cannot reuse code typed for the labelValue results above without a conversion.
        /// </summary>
        public filterItem[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                // The cast checks the runtime type of element 0 against filterItem[], and a
                // mismatch throws InvalidCastException. Null passes through as null.
                return ((filterItem[])(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class retrieveAttributeValuesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is read as an array of reportAttribute.
        /// </summary>
        private object[] results;
        
        public retrieveAttributeValuesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public reportAttribute[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                // An empty array and null are both possible return values. Only the first can be
                // safely enumerated without a null test.
                return ((reportAttribute[])(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class retrieveReportInformationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// A single slot holding a reportInformation object.
        /// </summary>
        private object[] results;
        
        public retrieveReportInformationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// A single object is returned rather than an array. Null in element 0 is returned as null,
        /// with no exception.
        /// </summary>
        public reportInformation Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((reportInformation)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getSeriesIdCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is read as a string by Result.
        /// </summary>
        private object[] results;
        
        public getSeriesIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// It returns the string from element 0 unchanged. Nothing here trims, parses or validates
        /// it.
        /// </summary>
        public string Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class sendDataRequestCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// This payload slot is read as a string, in the same way as getSeriesIdCompletedEventArgs.
        /// </summary>
        private object[] results;
        
        public sendDataRequestCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// Each read checks cancellation and error again. Catching the exception once does not make
        /// later reads succeed.
        /// </summary>
        public string Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getDataRequestCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 holds a dataRequest object.
        /// </summary>
        private object[] results;
        
        public getDataRequestCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// It returns the dataRequest stored in element 0 by reference, so edits to the returned
        /// object are visible through later reads.
        /// </summary>
        public dataRequest Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((dataRequest)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getDataRequestFromProfileTemplateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// This slot has the same dataRequest layout as in getDataRequestCompletedEventArgs.
        /// </summary>
        private object[] results;
        
        public getDataRequestFromProfileTemplateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// It shares its result type with getDataRequestCompletedEventArgs, but it is a distinct
        /// class with its own stored array.
        /// </summary>
        public dataRequest Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((dataRequest)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class saveDataRequestAsProfileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 must be a boxed bool for Result to succeed.
        /// </summary>
        private object[] results;
        
        public saveDataRequestAsProfileCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                base.RaiseExceptionIfNecessary();
                // Unboxing requires a boxed bool: { true } gives true, while { null } or { 1 }
                // throws rather than being read as false or true.
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getAllHolidayGroupsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is read as an array of labelValue.
        /// </summary>
        private object[] results;
        
        public getAllHolidayGroupsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public labelValue[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                // The cast rules are the same as for the other labelValue[] results: the same
                // instance is returned, and null passes through.
                return ((labelValue[])(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class retrieveUnitConversionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is read as an array of labelValue.
        /// </summary>
        private object[] results;
        
        public retrieveUnitConversionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public labelValue[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                // When element 0 holds an array of length 0, the caller gets an empty array rather
                // than null, and an exception is never raised for that case.
                return ((labelValue[])(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getAllCurvesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// This slot's element 0 is returned as a string.
        /// </summary>
        private object[] results;
        
        public getAllCurvesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                base.RaiseExceptionIfNecessary();
                // Only element 0 is read, even if the array holds more entries.
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getAllCurvesByAccessTokenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is read as a string, in the same way as getAllCurvesCompletedEventArgs.
        /// </summary>
        private object[] results;
        
        public getAllCurvesByAccessTokenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                base.RaiseExceptionIfNecessary();
                // A null string in element 0 is returned as null without error.
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getDataForAllCurvesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 holds a profileData object.
        /// </summary>
        private object[] results;
        
        public getDataForAllCurvesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// It returns profileData by reference; nothing is copied on read.
        /// </summary>
        public profileData Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((profileData)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getCurvesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// This payload slot is read as a string.
        /// </summary>
        private object[] results;
        
        public getCurvesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                base.RaiseExceptionIfNecessary();
                // Non-string content in element 0 throws InvalidCastException here instead of
                // being converted with ToString.
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getCurvesByAccessTokenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is returned as a string.
        /// </summary>
        private object[] results;
        
        public getCurvesByAccessTokenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                base.RaiseExceptionIfNecessary();
                // The check has already thrown for a cancelled or failed call before this cast
                // runs.
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getDataForCurvesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 holds a profileData object.
        /// </summary>
        private object[] results;
        
        public getDataForCurvesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public profileData Result {
            get {
                base.RaiseExceptionIfNecessary();
                // The profileData result is shared with getDataForAllCurvesCompletedEventArgs and
                // the other data-for-curves classes, each reading its own array.
                return ((profileData)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getCurvesModifiedCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is read as a string.
        /// </summary>
        private object[] results;
        
        public getCurvesModifiedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                base.RaiseExceptionIfNecessary();
                // A string result that is returned unchanged, with no parsing done here.
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getCurvesModifiedByAccessTokenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is read as a string.
        /// </summary>
        private object[] results;
        
        public getCurvesModifiedByAccessTokenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                base.RaiseExceptionIfNecessary();
                // The cast only succeeds for a string or null in element 0.
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getDataForCurvesModifiedCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 holds a profileData object.
        /// </summary>
        private object[] results;
        
        public getDataForCurvesModifiedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public profileData Result {
            get {
                base.RaiseExceptionIfNecessary();
                // Null in element 0 is returned as null rather than raising an exception.
                return ((profileData)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getProfilesByUserAndPropertyCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 must be an actual string array.
        /// </summary>
        private object[] results;
        
        public getProfilesByUserAndPropertyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// It returns string[] rather than a single string, unlike most of the curve calls above.
        /// </summary>
        public string[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                // The cast needs a real string[] in element 0. An object[] whose items happen to
                // be strings throws InvalidCastException, because object[] is not string[].
                return ((string[])(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getCurvesByStatusCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is read as a string.
        /// </summary>
        private object[] results;
        
        public getCurvesByStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                base.RaiseExceptionIfNecessary();
                // The string is passed through as is, so null and empty remain distinct.
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getDataForCurvesByStatusCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 holds a profileData object.
        /// </summary>
        private object[] results;
        
        public getDataForCurvesByStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public profileData Result {
            get {
                base.RaiseExceptionIfNecessary();
                // The instance stored in element 0 is returned directly.
                return ((profileData)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getCurveStatusCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is read as an array of curveStatusObject.
        /// </summary>
        private object[] results;
        
        public getCurveStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// This is the first of four classes here whose Result is curveStatusObject[]. They differ
        /// only in which call's completion they carry.
        /// </summary>
        public curveStatusObject[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                // The same array instance is returned, and null in element 0 comes back as null.
                return ((curveStatusObject[])(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getCurveStatusByDateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is read as an array of curveStatusObject.
        /// </summary>
        private object[] results;
        
        public getCurveStatusByDateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public curveStatusObject[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                // The cast checks the runtime type of element 0. A mismatch throws
                // InvalidCastException after the error and cancel checks have passed.
                return ((curveStatusObject[])(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getCurveStatusByNameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is read as an array of curveStatusObject.
        /// </summary>
        private object[] results;
        
        public getCurveStatusByNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public curveStatusObject[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                // An empty curveStatusObject array comes back with length 0 and not as null.
                return ((curveStatusObject[])(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getCurveStatusByNameAndDateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is read as an array of curveStatusObject.
        /// </summary>
        private object[] results;
        
        public getCurveStatusByNameAndDateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public curveStatusObject[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                // It reads only element 0, as the other three curveStatusObject[] results do.
                return ((curveStatusObject[])(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class getEncryptedPasswordCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 is read as a string.
        /// </summary>
        private object[] results;
        
        public getEncryptedPasswordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                base.RaiseExceptionIfNecessary();
                // The string is returned exactly as stored; no transformation of its content takes
                // place in this class.
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class writeResultsetDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Element 0 holds a resultsetWriteResult object.
        /// </summary>
        private object[] results;
        
        public writeResultsetDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// A single object is returned, so a null element 0 yields null and no exception. Callers
        /// should test Error and Cancelled before treating null as a result.
        /// </summary>
        public resultsetWriteResult Result {
            get {
                base.RaiseExceptionIfNecessary();
                // A reference-type cast: null passes through, and any other type in element 0
                // throws InvalidCastException.
                return ((resultsetWriteResult)(this.results[0]));
            }
        }
    }
}
