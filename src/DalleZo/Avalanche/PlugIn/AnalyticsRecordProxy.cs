/*
 * Wraps a base record so that it also exposes fields computed by a pluggable analytics model.
 * AnalyticsRecordProxy answers reads in a fixed order: the two analytics identity fields first,
 * then the attached model's output fields, and the inner record for everything else. When the
 * inner record reports changes, it passes them to the model first and raises one merged
 * notification. RecordAnalytics holds per-record model state and takes its metadata (name,
 * parameters, field lists) from a shared RecordAnalyticsTemplate. The template builds proxies as a
 * record facet and reads and writes textual signatures of the form SYMBOL[Name(p1,p2)].
 */
using System;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.DynamicPropertyDialogs;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.InstrumentSuite;


namespace DalleZo.Avalanche.PlugIn {
	/// <summary>
	/// Reference-counted proxy around one inner record. The public constructor does not increment
	/// the inner count, so the decrement in dispose balances the reference the caller handed in.
	/// The copy constructor adds its own reference.
	/// </summary>
	[Serializable]
	public class AnalyticsRecordProxy : RefCountedImpl, Record, StatusSource {
		public event FieldsChangedDelegate FieldsChangedEvent {
			add { fieldsChangedEvent += value; }
			remove { fieldsChangedEvent -= value; }
		}
		public event StatusChanged StatusChangedEvent {
			add { statusChangedEvent += value; }
			remove { statusChangedEvent -= value; }
		}

		FieldsChangedDelegate fieldsChangedEvent;
		StatusChanged statusChangedEvent;
		
		Record myInnerObject;
		RecordAnalytics myRecordAnalytics;

		/// <summary>
		/// While the inner record's change handler is running, fields announced by the analytics
		/// are parked here instead of being raised. A second announcement in the same pass
		/// overwrites the first array.
		/// </summary>
		bool myInnerFieldsChangedInProgress;
		RecordField[] myChangedAnalyticFields;


	    /// <summary>
	    /// recordAnalytics may be null. The property assignment runs SetRecordAnalytics, which
	    /// feeds the model every inner field before any subscriber exists.
	    /// </summary>
	    public AnalyticsRecordProxy(Record record, RecordAnalytics recordAnalytics) {
			Param.NotNull(record);
			myInnerObject = record;
		    
			myInnerObject.FieldsChangedEvent += OnInnerFieldsChanged;
			myInnerObject.StatusChangedEvent += OnInnerStatusChanged;
		    
			RecordAnalytics = recordAnalytics;
		}

		public bool Initialized { get { return myInnerObject.Initialized; } }
		public bool IsSnapshot { get { return myInnerObject.IsSnapshot; } set { myInnerObject.IsSnapshot = value; } }
		
		public void Refresh() {
			myInnerObject.Refresh();
		}

		/// <summary>
		/// Both proxies share the same inner record, but each gets its own clone of the analytics,
		/// because dispose disposes the analytics it holds.
		/// </summary>
		protected AnalyticsRecordProxy(AnalyticsRecordProxy other) {
			Param.NotNull(other);
			myInnerObject = other.myInnerObject;		// inner ref count incremented
			myInnerObject.IncrementRefCount();
		
			myInnerObject.FieldsChangedEvent += OnInnerFieldsChanged;
			myInnerObject.StatusChangedEvent += OnInnerStatusChanged;

			RecordAnalytics = other.RecordAnalytics == null ? null : other.RecordAnalytics.Clone();
		}


		public AnalyticsRecordProxy Clone() {
			return new AnalyticsRecordProxy(this);
		}


		public RecordAnalytics RecordAnalytics {
			get { return myRecordAnalytics; }
			set { SetRecordAnalytics(value);}
		}


		/// <summary>
		/// The getter returns an empty string when no model is attached. The setter looks the name
		/// up in the manager. An unknown name detaches the model. A known name always attaches a
		/// freshly created instance, even when the same model is already attached.
		/// </summary>
		public string RecordAnalyticsName {
			get { 
				if (RecordAnalytics == null)
					return "";
				return RecordAnalytics.Name;
			}
			
			set {
				RecordAnalyticsTemplate t = RecordAnalyticsManager.Instance[value];
			    if (t == null)
			    {
			        SetRecordAnalytics(null);
			        return;
			    }
			    t.SetAnalyticsFor(this);
			}
		}
		

		/// <summary>
		/// The field list comes from the manager and is the same for every proxy, whether or not a
		/// model is attached.
		/// </summary>
		public RecordField[] GetFields() { return RecordAnalyticsManager.Instance.CombinedRecordFields; }


		/// <summary>
		/// The identity fields are checked first. ANALYTICS_NAME yields the model's own signature
		/// (name plus parameter list) or an empty string, and ANALYTICS_SIGNATURE adds the symbol.
		/// Only then are the model's outputs tried, and the inner record is the fallback.
		/// </summary>
		public object ReadField(RecordField field) {
			if (field == CommonAnalyticsRecordFields.ANALYTICS_NAME) {
				if (myRecordAnalytics == null)
					return "";
				return myRecordAnalytics.ExportSignature();
			}

			if (field == CommonAnalyticsRecordFields.ANALYTICS_SIGNATURE)
				return ExportSignature();

			if (myRecordAnalytics != null && myRecordAnalytics.IsOutputRecordField(field))
				return myRecordAnalytics.ReadField(field);
			
			return myInnerObject.ReadField(field);
		}

		
		public StatusCode StatusCode { get { return myInnerObject.StatusCode; } }
		public StatusDescription StatusDescription { get { return myInnerObject.StatusDescription; } }
		/// <summary>
		/// Casts the inner SYMBOL field, so a value of another type throws here and in
		/// ExportSignature.
		/// </summary>
		public SymbolName SymbolName { get { return (SymbolName)myInnerObject.ReadField(StandardRecordFields.SYMBOL); } }

	    /// <summary>
	    /// Analytics changes that arrive while inner changes are being processed are held for
	    /// merging. Any others are raised at once.
	    /// </summary>
	    void OnAnalyticFieldsChanged(RecordAnalytics recordAnalytics, RecordField[] changedFields) {
			if (myInnerFieldsChangedInProgress) {
				myChangedAnalyticFields = changedFields;
				return;
			}
			OnFieldsChanged(changedFields);
		}
		
		void OnFieldsChanged(RecordField[] changedFields) {
			if (fieldsChangedEvent != null)
				fieldsChangedEvent(this, changedFields);
		}

		/// <summary>
		/// With no model, changes pass straight through. With a model, the flag is raised while the
		/// model recomputes, so its announcements are captured. They are then combined with the
		/// base changes into one event. For example, inner {LAST} plus analytics {THEO} gives
		/// subscribers a single event carrying both. The flag is cleared before raising, so changes
		/// that handlers trigger are sent separately.
		/// </summary>
		public void OnInnerFieldsChanged(Record record, RecordField[] changedFields) {
			if (myRecordAnalytics == null) {
				OnFieldsChanged(changedFields);
				return;
			}

			myInnerFieldsChangedInProgress = true;
			myRecordAnalytics.OnBaseFieldsChanged(record, changedFields);
			RecordField[] analyticFields = FieldDictionary.Combine(changedFields, myChangedAnalyticFields);
			myChangedAnalyticFields = null;
			myInnerFieldsChangedInProgress = false;
			OnFieldsChanged(analyticFields);				
		}

		/// <summary>
		/// Re-raises the status change with the proxy, not the inner record, as the source.
		/// </summary>
		public void OnInnerStatusChanged(StatusSource s) {
			if (statusChangedEvent != null)
				statusChangedEvent(this);
		}
		
		public bool HasEditableAnalyticParameters() {
			if (myRecordAnalytics != null && myRecordAnalytics.HasEditableAnalyticParameters())
				return true;
			
			return false;
		}

		
		public bool HasWhatIf() {
			if (myRecordAnalytics != null && myRecordAnalytics.HasWhatIf())
				return true;
			
			return false;
		}

		public void EditAnalyticParameters(Form parentForm, string caption) {
			if (myRecordAnalytics == null)
				return;
			
			myRecordAnalytics.EditAnalyticParameters(parentForm, caption);
		}


		/// <summary>
		/// For symbol XYZ and a model named M with parameters 1 and 2, this yields XYZ[M(1,2)].
		/// With no model, it yields just the normalized symbol.
		/// </summary>
		public string ExportSignature() {
			if (myRecordAnalytics != null)
				return SymbolName.Normalized + '[' + myRecordAnalytics.ExportSignature() + ']';
			
			return SymbolName.Normalized;
		}


		public object[] ParameterValues { 
			get {
				if (myRecordAnalytics == null)
					return new object[0];
				return myRecordAnalytics.ParameterValues;
			}
		}

		/// <summary>
		/// The model is replaced only when the names differ, ignoring case, so importing the
		/// current model's name keeps the instance and updates only its parameters. An unknown name
		/// leaves no model attached, and the call then succeeds with empty error text.
		/// </summary>
		public bool ImportSignature(string analyticsName, string[] analyticsParams, out string errText) {
			if (analyticsName.ToUpper() != RecordAnalyticsName.ToUpper())
				RecordAnalyticsName = analyticsName;

			if (RecordAnalytics != null)
				return RecordAnalytics.ImportSignature(analyticsParams, out errText);

			errText = "";
			return true;
		}


		/// <summary>
		/// The parser extracts a name and an id. The id, not the name, is used to look up the
		/// template.
		/// </summary>
		public bool ImportSignature(string analyticsSignature, out string errText) {
			Param.NotNull(analyticsSignature);
			if (analyticsSignature == null) {
				errText = "Model signature is not set (null)";
				return false;
			}
			
			string modelName;
			string modelId;
			string[] modelParams;
			
			AnalyticsSignatureParser parser = new AnalyticsSignatureParser(analyticsSignature);
			if (!parser.ExtractRecordSignature(out modelName, out modelId, out modelParams)) {
				errText = "Error parsing analytics record signature";
				return false;
			}

			return ImportSignature(modelId, modelParams, out errText);
		}


		/// <summary>
		/// When no model is attached, the name check passes only for an empty name, and that case
		/// counts as equal. Otherwise the model compares its parameters.
		/// </summary>
		public bool IsEqualSignature(string analyticsName, string[] analyticsParams) {
			if (analyticsName.ToUpper() != RecordAnalyticsName.ToUpper())
				return false;
			if (RecordAnalytics == null)
				return true;
			
			return RecordAnalytics.IsEqualSignature(analyticsName, analyticsParams);
		}


		internal Record BaseRecord { get { return myInnerObject; } }
		
		/// <summary>
		/// The analytics are released first, then the inner subscriptions and reference. Nulling
		/// the inner field makes a repeated call skip that block.
		/// </summary>
		protected override void dispose() {
			ClearRecordAnalytics();
			if (myInnerObject != null) {
				myInnerObject.FieldsChangedEvent -= OnInnerFieldsChanged;
				myInnerObject.StatusChangedEvent -= OnInnerStatusChanged;
				myInnerObject.DecrementRefCount();
				myInnerObject = null;
			}
		}


		/// <summary>
		/// Any previous model is disposed first. A new model is primed with every inner field plus
		/// ANALYTICS_NAME, so it can compute outputs from current values. Priming runs outside the
		/// merge flag, so changes it announces go out as separate events. ANALYTICS_NAME is
		/// announced even when the model is only cleared.
		/// </summary>
		void SetRecordAnalytics(RecordAnalytics recordAnalytics) {
			ClearRecordAnalytics();

			if (recordAnalytics != null) {
				myRecordAnalytics = recordAnalytics;
				myRecordAnalytics.AnalyticFieldsChangedEvent += OnAnalyticFieldsChanged;
				RecordField[] fields = FieldDictionary.Combine(myInnerObject.GetFields(), new RecordField[] {CommonAnalyticsRecordFields.ANALYTICS_NAME});
				myRecordAnalytics.OnBaseFieldsChanged(myInnerObject, fields);
			}

			OnFieldsChanged(new RecordField[] {CommonAnalyticsRecordFields.ANALYTICS_NAME});
		}


		/// <summary>
		/// Unsubscribes before disposing, so a disposed model cannot raise into this proxy.
		/// </summary>
		void ClearRecordAnalytics() {
			if (myRecordAnalytics == null)
				return;

			myRecordAnalytics.AnalyticFieldsChangedEvent -= OnAnalyticFieldsChanged;
			myRecordAnalytics.Dispose();
			myRecordAnalytics = null;
		}
	}	// class AnalyticsRecordProxy
	

	/// <summary>
	/// Per-record model state. Subclasses compute outputs in OnBaseFieldsChanged and
	/// ReadOutputField and announce them through OnAnalyticFieldsChanged. All metadata is read from
	/// the parent template on each access.
	/// </summary>
	public abstract class RecordAnalytics : IDisposable {
	    public event AnalyticFieldsChangedDelegate AnalyticFieldsChangedEvent {
			add { analyticFieldsChangedEvent += value; }
			remove { analyticFieldsChangedEvent -= value; }
		}

		AnalyticFieldsChangedDelegate analyticFieldsChangedEvent;


	    RecordAnalyticsTemplate myParent;
		
		public RecordAnalytics(Record baseRecord, RecordAnalyticsTemplate parent) {
			myParent = parent;
		}


		protected RecordAnalytics(RecordAnalytics other) {
			myParent = other.myParent;
		}

		public abstract RecordAnalytics Clone();
		
		public string[] ParameterNames { get { return myParent.ParameterNames; } }
		public ValueDomain[] ParameterDomains { get { return myParent.ParameterDomains; } }

		public object[] ParameterDefaultValues { 
			get { return myParent.ParameterDefaultValues; }
			set { myParent.ParameterDefaultValues = value; } 
		}

		/// <summary>
		/// The default has no parameters, and its setter accepts only an empty array. Models with
		/// parameters override both.
		/// </summary>
		public virtual object[] ParameterValues {
			get { return new object[0]; }
			set { Param.Check(value.Length == 0); }
		}

		public bool HasEditableAnalyticParameters() {
			return myParent.HasEditableAnalyticParameters();
		}

		/// <summary>
		/// The dialog edits a copy through ref. The values are stored only when the dialog reports
		/// acceptance.
		/// </summary>
		public virtual void EditAnalyticParameters(Form parentForm, string caption) {
			string[] prompts = ParameterNames;
			ValueDomain[] domains = ParameterDomains;
			object[] values = ParameterValues;

			if (DynamicPropertyDialog.Execute(parentForm, caption, prompts, domains, ref values))
				ParameterValues = values;
		}
		
		public bool HasWhatIf() {
			return myParent.HasWhatIf();
		}

		public void WhatIf() {
			myParent.WhatIf();
		}

		public void WhatIf(AnalyticsRecordProxy recordProxy) {
			myParent.WhatIf(recordProxy);
		}

		/// <summary>
		/// Appends parameters as comma-separated ToString values, with null as an empty slot.
		/// Values {0.5, null, 3} give Name(0.5,,3). With no parameters, no parentheses are written.
		/// </summary>
		public virtual string ExportSignature() {
			System.Text.StringBuilder builder = new System.Text.StringBuilder(Name);
			object[] parameters = ParameterValues;
			if (parameters.Length > 0) {
				builder.Append("(");
				for (int ix = 0; ix < parameters.Length; ix++) {
					if (ix > 0)
						builder.Append(",");
					if (parameters[ix] != null)
						builder.Append(parameters[ix].ToString());
				}
				builder.Append(")");
			}
			return builder.ToString();
		}


		public virtual bool ImportSignature(string[] strParams, out string errText) {
			string[] fixedStrParams = FixedParameters(strParams);

			if (!ImportParameters(fixedStrParams, out errText))
				return false;
			
			return true;
		}
		
        
		/// <summary>
		/// The result always has one entry per parameter name. Extra strings are dropped, and null
		/// or missing entries take the template default's ToString. With three names and input
		/// {"1", null}, the result is {"1", default1, default2}.
		/// </summary>
		string[] FixedParameters(string[] strParams){
            int strParamslength = strParams.Length;
            int paramNamesLength = ParameterNames.Length;
            string[] fixedStrParams = new string[ParameterNames.Length];
            if (strParamslength >= paramNamesLength){
                for (int i = 0; i < paramNamesLength; i++){
                    fixedStrParams[i] = strParams[i] != null ? strParams[i] : ParameterDefaultValues[i].ToString();
                }
            } else{
                for (int i = 0; i < strParamslength; i++){
                    fixedStrParams[i] = strParams[i] != null? strParams[i] : ParameterDefaultValues[i].ToString();
                }
                for (int i = strParamslength; i < paramNamesLength; i++){
                    fixedStrParams[i] = ParameterDefaultValues[i].ToString();
                }
            }
            return fixedStrParams;
        }


		/// <summary>
		/// Names match case-insensitively. Only as many values as were supplied are compared with
		/// object.Equals, so a shorter list matches the leading parameters. A conversion failure
		/// counts as not equal.
		/// </summary>
		public bool IsEqualSignature(string sigName, string[] sigParams) {
			if (sigName.ToUpper() != Name.ToUpper())
				return false;

			object[] sigValues;
			string errText;
			if (!ConvertParameters(sigParams, out sigValues, out errText))
				return false;

			object[] myValues = ParameterValues;
			for (int ix = 0; ix < sigValues.Length; ix++) {
				if (!object.Equals(sigValues[ix], myValues[ix]))
					return false;
			}
			
			return true;
		}


		/// <summary>
		/// ParameterValues is assigned only if every string converts, so a failure leaves the
		/// current values untouched.
		/// </summary>
		protected bool ImportParameters(string[] strParams, out string errText) {
			object[] objParams;
			if (!ConvertParameters(strParams, out objParams, out errText))
				return false;

			ParameterValues = objParams;
			errText = "";
			return true;
		}
		
		/// <summary>
		/// Fewer strings than domains is allowed and produces a shorter array. More strings is
		/// rejected. Conversion stops at the first invalid value, and the error text names that
		/// parameter.
		/// </summary>
		protected bool ConvertParameters(string[] strValues, out object[] objValues, out string errText) {
			objValues = new object[strValues.Length];
			ValueDomain[] domains = ParameterDomains;
			if (strValues.Length > domains.Length) {
				errText = "Too many parameters";
				return false;
			}
			for (int ix = 0; ix < strValues.Length; ix++) {
				if (!ConvertParameter(strValues[ix], domains[ix], out objValues[ix])) {
					errText = "Invalid value " + strValues[ix] + " for parameter " + ParameterNames[ix];
					return false;
				}
			}
			errText = "";
			return true;
		}


		/// <summary>
		/// Only double and string domains are handled, and any other type fails. Parse exceptions
		/// from null or badly formatted text are caught and reported as failure. The domain's
		/// CheckValue decides whether a parsed value is in range.
		/// </summary>
		protected virtual bool ConvertParameter(string strValue, ValueDomain domain, out object objValue) {
			objValue = null;
			try {
				if (domain.ValueType == typeof(double)) {
					double n = double.Parse(strValue);
					string errText;
					if (!domain.CheckValue(n, out errText))
						return false;
					objValue = n;
					return true;
				}
			
				if (domain.ValueType == typeof(string)) {
					string errText;
					if (!domain.CheckValue(strValue, out errText))
						return false;
					objValue = strValue;
					return true;
				}
				
				return false;
			}

			catch {
				return false;
			}
		}


		protected void OnAnalyticFieldsChanged(RecordField[] changedFields) {
			if (analyticFieldsChangedEvent != null)
				analyticFieldsChangedEvent(this, changedFields);
		}
		
		/// <summary>
		/// Announces every output field of the template.
		/// </summary>
		protected void OnAnalyticFieldsChanged() {
			OnAnalyticFieldsChanged(OutputRecordFields);
		}


		public abstract void OnBaseFieldsChanged(Record baseRecord, RecordField[] changedFields);
		

		public virtual void Dispose() {}


		/// <summary>
		/// The field is mapped by name to the template's own output field, so an equivalent field
		/// object with the same name still reads. It returns null when no output field has that
		/// name.
		/// </summary>
		public object ReadField(RecordField field) {
			RecordField compatibleField = myParent.GetCompatibleRecordField(field);
			return compatibleField == null ? null : ReadOutputField(compatibleField);
		}
		protected abstract object ReadOutputField(RecordField field);
		

		protected object ReadInputField(Record baseRecord, RecordField field) {
			return baseRecord.ReadField(field);
		}


		/// <summary>
		/// Returns null for an undefined price, otherwise a boxed double.
		/// </summary>
		protected object ReadInputPriceAsDouble(Record baseRecord, RecordField field) {
			Price p = (Price)ReadInputField(baseRecord, field);
			if (p.IsUndefined())
				return null;

			return (double)p;
		}


		/// <summary>
		/// Returns null for a missing value or one that Value.IsUndefined rejects, otherwise the
		/// int widened to a boxed double.
		/// </summary>
		protected object ReadInputIntAsDouble(Record baseRecord, RecordField field) {
			object x = ReadInputField(baseRecord, field);		
			if (x == null)
				return null;
			
			int n = (int)x;
			if (Value.IsUndefined(n))
				return null;
			
			return (double)n;
		}


		protected bool IsOption(Record baseRecord) {
			InstrumentType type = (InstrumentType)baseRecord.ReadField(StandardRecordFields.TYPE);
			return type.IsOption;
		}

		/// <summary>
		/// The IS_PUT field is read only after the record's type is confirmed to be an option.
		/// </summary>
		protected bool IsPutOption(Record baseRecord) {
			if (!IsOption(baseRecord))
				return false;
			
			bool isPut = (bool)baseRecord.ReadField(StandardRecordFields.IS_PUT);
			return isPut;		
		}

		
		protected bool IsCallOption(Record baseRecord) {
			if (!IsOption(baseRecord))
				return false;
			
			bool isPut = (bool)baseRecord.ReadField(StandardRecordFields.IS_PUT);
			return !isPut;		
		}


		public RecordAnalyticsTemplate Template { get { return myParent; } }
		public string Name { get { return myParent.Name; } }
		public RecordField[] InputRecordFields { get { return myParent.InputRecordFields; } }
		public RecordField[] OutputRecordFields { get { return myParent.OutputRecordFields; } }

		public bool IsInputRecordField(RecordField field) { return myParent.IsInputRecordField(field); }
		public bool IsOutputRecordField(RecordField field) { return myParent.IsOutputRecordField(field); }
		
	}	// class RecordAnalytics

	
	
	/// <summary>
	/// Shared definition of one analytics model. It supplies parameter metadata and defaults, the
	/// input and output field lists, and the factory for per-record RecordAnalytics. As a record
	/// facet, it returns analytics proxies for symbols. The default implementation has no
	/// parameters and no what-if support.
	/// </summary>
	public abstract class RecordAnalyticsTemplate : IDisposable, RecordFacet {
	    // IDisposable impl
		public virtual void Dispose() {}
		
		// Model parameters
		public abstract string Name { get; }
		public virtual string[] ParameterNames { get { return new string[0]; } }
		public virtual ValueDomain[] ParameterDomains { get { return new ValueDomain[0]; } }
		public virtual object[] ParameterDefaultValues { 
			get { return new object[0]; } 
			set { Param.Check(value.Length == 0); } 
		}

		/// <summary>
		/// Parameters count as editable whenever at least one parameter name exists.
		/// </summary>
		public bool HasEditableAnalyticParameters() {
			return ParameterNames.Length > 0;
		}

		public virtual void EditDefaultAnalyticParameters(Form parentForm) {
			string[] prompts = ParameterNames;
			ValueDomain[] domains = ParameterDomains;
			object[] values = ParameterDefaultValues;
			string caption = "Default model parameters for " + Name;

			// Defaults are replaced only when the dialog reports acceptance.
			if (DynamicPropertyDialog.Execute(parentForm, caption, prompts, domains, ref values))
				ParameterDefaultValues = values;
		}

		public event EventHandler DefaultAnalyticsParametersChanged;
		
		protected virtual void OnDefaultAnalyticsParametersChanged() {
			if (DefaultAnalyticsParametersChanged != null)
				DefaultAnalyticsParametersChanged(this, null);
		}
		
		
		public virtual bool HasWhatIf() { return false; }
		public virtual void WhatIf() {}
		public virtual void WhatIf(AnalyticsRecordProxy recordProxy) {}


		// template input and output fields
		public abstract RecordField[] InputRecordFields { get; }
		public abstract RecordField[] OutputRecordFields { get; }
		
		public bool IsInputRecordField(RecordField field) {
			return InputFieldDictionary.Contains(field);
		}
		public bool IsOutputRecordField(RecordField field) {
			return OutputFieldDictionary.Contains(field);
		}
		/// <summary>
		/// Looks up by name in the lazily built output dictionary.
		/// </summary>
		internal RecordField GetCompatibleRecordField(RecordField fld) {
			return OutputFieldDictionary[fld.Name];
		}


		// RecordAnalytics instances
		public Record GetBaseRecordFor(SymbolName sym, bool isSnapshot) {
			RecordFacet baseFacet = RecordAnalyticsManager.Instance.BaseRecordFacet;
			return baseFacet.GetRecordFor(sym, isSnapshot);
		}


        /// <summary>
        /// The base record comes from the manager's base facet, and its reference passes to the
        /// proxy, which releases it on dispose.
        /// </summary>
        public AnalyticsRecordProxy GetAnalyticsRecordProxyFor(SymbolName sym, bool isSnapshot) {
			Record baseRec = GetBaseRecordFor(sym, isSnapshot);
			RecordAnalytics recordAnalytics = NewRecordAnalytics(baseRec);
			return new AnalyticsRecordProxy(baseRec, recordAnalytics);
		}

		public abstract RecordAnalytics NewRecordAnalytics(Record record);


		/// <summary>
		/// A null proxy is ignored. Assigning through the property disposes whatever model the
		/// proxy held before.
		/// </summary>
		public void SetAnalyticsFor(AnalyticsRecordProxy rec) {
			if (rec == null)
				return;
			
			RecordAnalytics analytics = NewRecordAnalytics(rec.BaseRecord);
			rec.RecordAnalytics = analytics;
		}

		/// <summary>
		/// Null entries in the array are skipped by the single-proxy overload.
		/// </summary>
		public void SetAnalyticsFor(AnalyticsRecordProxy[] recs) {
			foreach (AnalyticsRecordProxy rec in recs)
				SetAnalyticsFor(rec);
		}


		// RecordFacet impl
		public Record GetRecordFor(SymbolName sym) {
			return GetRecordFor(sym, false);
		}

		public Record GetRecordFor(SymbolName sym, bool isSnapshot) {
			return GetAnalyticsRecordProxyFor(sym, isSnapshot);
		}
		
		public Record GetHistoricRecordFor(SymbolName sym, DateTime forWhen, Aggregation ag, bool exactTime) {
			return RecordAnalyticsManager.Instance.GetHistoricRecordFor(sym, forWhen, ag, exactTime);
		}
		
		public RecordField[] GetFields() { return RecordAnalyticsManager.Instance.CombinedRecordFields; }
		
		public bool ThrottleRecordUpdates {
			get { return RecordAnalyticsManager.Instance.ThrottleRecordUpdates; }
			set { RecordAnalyticsManager.Instance.ThrottleRecordUpdates = value; }
		}


		/// <summary>
		/// Built once on first use from InputRecordFields, so later changes to that list are not
		/// seen here.
		/// </summary>
		protected FieldDictionary InputFieldDictionary {
			get {
				if (myInputFieldDictionary == null) {
					myInputFieldDictionary = new FieldDictionary();
					myInputFieldDictionary.AddRange(InputRecordFields);
				}
				return myInputFieldDictionary; 
			}
		}

		/// <summary>
		/// Built once on first use from OutputRecordFields, in the same way as the input
		/// dictionary.
		/// </summary>
		protected FieldDictionary OutputFieldDictionary {
			get {
				if (myOutputFieldDictionary == null) {
					myOutputFieldDictionary = new FieldDictionary();
					myOutputFieldDictionary.AddRange(OutputRecordFields);
				}
				return myOutputFieldDictionary; 
			}
		}


		FieldDictionary myInputFieldDictionary;
		FieldDictionary myOutputFieldDictionary;

        // Serialization
		public virtual void SerializeTemplateData(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			DalleZo.Utility.Serialization.NamedValues nvs = new DalleZo.Utility.Serialization.NamedValues("Parameters");
			nvs["Names"] = ParameterNames;
			nvs["Values"] = ParameterDefaultValues;
			formatter.Serialize(stream, nvs);
		}


		/// <summary>
		/// Stored defaults are applied only when the template has parameters and the stored count
		/// equals the current count. Otherwise the current defaults stay.
		/// </summary>
		public virtual void DeserializeTemplateData(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			DalleZo.Utility.Serialization.NamedValues nvs = (DalleZo.Utility.Serialization.NamedValues)formatter.Deserialize(stream);
			string[] serializedNames = (string[])nvs["Names"];
			object[] serializedValues = (object[])nvs["Values"];
			if (HasEditableAnalyticParameters() && serializedValues != null && serializedValues.Length == ParameterDefaultValues.Length)
				ParameterDefaultValues = serializedValues;
		}		
	}	// class RecordAnalyticsTemplate

}	// namespace DalleZo.Avalanche.PlugIn
