/*
 * Builds a chart data source whose values come from a user-defined study template. Parameter
 * values and input sources are bound from a dictionary. The study code and each plot expression
 * are parsed and compiled into dynamic types, and per-plot vector functions are created through
 * callbacks run in the study's app domain. The constructor order matters: BuildMySources fills
 * myProperties and myDataSources, BuildMyFields sizes myFields from the plots,
 * BuildPlotExpressions needs both to compile, and CommonInit needs the compiled displacement
 * expression to wrap the input series. Series, names, formats and sources are reference counted,
 * and each locally obtained object is decremented once SetAll or a wrapper has it. For
 * serialization, dictionaries are flattened into Pair arrays and reachable sources become path
 * strings, which OnDeserialization resolves and rebuilds from.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Collections;
using System.Runtime.Serialization;

using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Utilities;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Marshaling;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies {
	/// <summary>
	/// Custom (user defined) implementation of the <b>ChartDataSource</b> interface.
	/// </summary>

	[Serializable]
	public class StudyChartDataSource : ChartDataSourceBase, StudyTimeSeriesDataSource, ISerializable,
		DomObjectContainer, DomObject {
		/// <summary>
		/// Throws ArgumentException from BuildMySources when a template parameter has neither a
		/// supplied value nor a default, before anything is compiled.
		/// </summary>
		public StudyChartDataSource (StudyTemplate5 template, IDictionary parameters,
			                               Avalanche.KitSupport.Kit kit,
														   TimeSeriesProperties timeSeriesProperties) {
			myTemplate = template;
			BuildMySources (parameters, kit, timeSeriesProperties);
			BuildMyFields ();
			BuildPlotExpressions ();
			CommonInit ();
		}

		public StudyTemplate5 StudyTemplate5 {
			get {
				return myTemplate;
			}
		}

		// this is for internal use only
		internal void ReInit () {
			// Recomputes name, format and time zone from the current template and sources and
			// reapplies them to the existing inner series. It neither recompiles expressions nor
			// rebuilds the input proxy. Every object obtained here is released after SetAll.
			ErgonomicName name = CreateErgonomicName (myTemplate, myDataSources);
			LiveFormatDef format = ExtractFormatDef (myTemplate, myDataSources);
			// The time zone comes from the source of the first DataSourceAndField found in
			// myProperties, so the binding order decides which input supplies it.
			TimeZoneOffset timeZoneOffset = FindFirstChartDataSource ().GetTimeZoneOffset ();
			TimeSeries current = GetInnerTimeSeries ();
			SetAll (current, format, name, timeZoneOffset);
			name.DecrementRefCount ();
			format.DecrementRefCount ();
			timeZoneOffset.DecrementRefCount ();
			current.DecrementRefCount ();
		}

		/// <summary>
		/// Subclass hook. The series is built over the proxy passed in rather than the raw inputs,
		/// so InputsChanged can swap the proxy's inner series without recreating the study series.
		/// </summary>
		protected virtual TimeSeries CreateTimeSeries (TimeSeries input) {
			return new StudyTimeSeries (input, this);
		}

		void CommonInit () {
			// A single source yields its own series. Several sources yield a CompositeSeries and
			// refresh myDataSourceNumbers.
			TimeSeries inputSeries = GetInputTimeSeries ();
			// Runs the compiled Displacement expression, so BuildPlotExpressions must already have
			// run. For example, a result of 3 wraps the input in DisplacedTimeSeries(input, 3),
			// while 0 leaves the input unwrapped.
			int displacement = GetDisplacement ();
			if (displacement != 0) {
				TimeSeries displacedSeries = new DisplacedTimeSeries (inputSeries, displacement);
				// The wrapper now refers to the original input, so the local reference is dropped
				// and the variable repointed; the decrement after SetAll then releases the
				// wrapper's local reference.
				inputSeries.DecrementRefCount ();
				inputSeries = displacedSeries;
			}
			myInputSeries = new TimeSeriesProxy (inputSeries);

			ErgonomicName name = CreateErgonomicName (myTemplate, myDataSources);
			LiveFormatDef format = ExtractFormatDef (myTemplate, myDataSources);
			TimeZoneOffset timeZoneOffset = FindFirstChartDataSource ().GetTimeZoneOffset ();
			// The study series refers to the proxy, so the proxy's local count is dropped
			// afterwards while the field keeps pointing at it.
			TimeSeries current = CreateTimeSeries (myInputSeries);
			SetAll (current, format, name, timeZoneOffset);
			myInputSeries.DecrementRefCount ();
			inputSeries.DecrementRefCount ();
			current.DecrementRefCount ();
			name.DecrementRefCount ();
			format.DecrementRefCount ();
			timeZoneOffset.DecrementRefCount ();
		}

		/// <summary>
		/// Walks the template fields in order, binding each from parameters by name, then from the
		/// property default, and otherwise throwing ArgumentException. ListDictionary enumerates in
		/// insertion order. This order matters because BuildPlotExpressions declares the compiled
		/// parameters by enumerating myProperties, and GetFieldAndFunctionPairs builds its
		/// positional argument array the same way.
		/// </summary>
		void BuildMySources (IDictionary parameters,
			                               Avalanche.KitSupport.Kit kit,
														   TimeSeriesProperties timeSeriesProperties) {
			myDataSources = new System.Collections.Specialized.ListDictionary ();
			myProperties = new System.Collections.Specialized.ListDictionary ();
			foreach (StudyTemplateField fld in myTemplate.Fields) {
				if (fld.Value is IntProperty) {
					IntProperty prop = fld.Value as IntProperty;
					// The unboxing cast needs a boxed int exactly; a boxed long or double in
					// parameters throws InvalidCastException.
					object obj = parameters [prop.Name];
					if (obj != null)
						myProperties [prop.Name] = (int) obj; 
					else if (prop.DefaultValue != null) {
						myProperties [prop.Name] = prop.DefaultValue.Value;
					} else {
						throw new ArgumentException (
							"No value can be bound to parameter " + prop.Name);
					}
				} else if (fld.Value is DoubleProperty) {
					DoubleProperty prop = fld.Value as DoubleProperty;
					object obj = parameters [prop.Name];
					if (obj != null) {
						myProperties [prop.Name] = (double) obj;
					} else if (prop.DefaultValue != null) {
						myProperties [prop.Name] = prop.DefaultValue.Value;
					} else {
						throw new ArgumentException (
							"No value can be bound to parameter " + prop.Name);
					}
				} else if (fld.Value is EnumProperty) {
					EnumProperty prop = fld.Value as EnumProperty;
					object obj = parameters [prop.Name];
					if (obj != null) {
						// A supplied enum parameter must already be an EnumValue. A default is
						// stored as the property's DefaultValue itself.
						myProperties [prop.Name] = (EnumValue) obj;
					} else if (prop.DefaultValue != null) {
						myProperties [prop.Name] = prop.DefaultValue;
					} else {
						throw new ArgumentException (
							"No value can be bound to parameter " + prop.Name);
					}
				} else if (fld.Value is DataSourceAndFieldsProperty) {
					DataSourceAndFieldsProperty prop = fld.Value as DataSourceAndFieldsProperty;
					// A supplied source is incremented so that dispose, which decrements every
					// entry in myDataSources, releases only this object's share.
					ChartDataSource source = (ChartDataSource) parameters [prop.Name];
					if (source == null) {
						if (prop.DefaultValue.ToString () != null) {
              // With no supplied source, a symbol source is built from the property's default
              // using the given series properties and kit.
              source = new SymbolChartDataSource (prop.DefaultValue, 
																								 timeSeriesProperties, kit);
						}
						if (source == null) {
							throw new ArgumentException (
								"No value can be bound to parameter " + prop.Name);
						}
					} else {
						source.IncrementRefCount ();
				  }
					// ListDictionary.Add throws ArgumentException if two template fields share a
					// name.
					myDataSources.Add (prop.Name, source);
					// Each sub-field is stored under its own name as a source-and-field pair, with
					// the field name upper-cased invariantly; for example, "close" is stored as
					// "CLOSE".
					foreach (FieldProperty field in prop.Fields) {
						// Field names must be supplied as strings; any other type in parameters
						// fails this cast.
						String fldName = (String) parameters [field.Name];
						if (fldName == null) {
							fldName = field.DefaultValue;
						}
						if (fldName == null) {
							throw new ArgumentException (
								"No value can be bound to parameter " + field.Name);
						}
						DataSourceAndField pair = new DataSourceAndField ();
						pair.DataSource = source;
						pair.Field = fldName.ToUpper (CultureInfo.InvariantCulture);
						myProperties [field.Name] = pair;
					}
				}
			}
		}

		/// <summary>
		/// One double-typed field per plot, named after the plot. Index i lines up with the
		/// compiled function "Plot." + i and with myPlotExpressions[i].
		/// </summary>
		void BuildMyFields () {
			myFields = new TimeSeriesField [myTemplate.Plots.Count];
			for (int i = 0; i < myFields.Length; i++) {
				myFields [i] = new TimeSeriesField (myTemplate.Plots [i].Name, typeof (double));
			}
		}

		void BuildPlotExpressions () { // this method is also used for building Displacement expression
			// A template with an empty Guid gets its own app domain named after its long name, and
			// its compiled code is never cached. Any other Guid compiles into the current domain
			// and first checks the static cache.
			if (myTemplate.Guid == Guid.Empty) {
				myStudyCodeDomain = AppDomain.CreateDomain (myTemplate.LongName);
			} else {
				myStudyCodeDomain = AppDomain.CurrentDomain;
				PlotExpressionsAndDisplacement peVariants = 
					ourCachedCode [myTemplate.Guid] as PlotExpressionsAndDisplacement;
				if (peVariants != null) {
					// On a cache hit, the handles are shared with every other instance built from
					// the same Guid, and no compilation happens.
					myPlotExpressions = peVariants.PlotExpressions;
					myDisplacementExpression = peVariants.DisplacementExpression;
					return;
				}
			}

			// The template's study code is decoded and parsed as a class named MyStudyClass1,
			// which the plot expressions compiled below can reference.
			String studyCode = StudyCodeObfuscator.Decode (myTemplate.StudyCode);
			ImprovedStringReader sr = new ImprovedStringReader (studyCode);
			StudyLanguage.AbstractSyntaxTree studyTree = StudyLanguageParser.ParseKnownClass (sr,
				new StudyLanguage.Identifier ("MyStudyClass1", new MySourceLocation ()),
				new StudyLanguageParserSuite.SourceLocationExtractor (ImprovedStringReader.ExtractLocation));

			StudyLanguageParser.TransformThis0 (studyTree);
			// Compiled into the study domain together with StandardStudyFunctions, which the study
			// code is compiled against.
			DynamicTypeIdentifier studyClass = StudyLanguageCompiler.CompileToType (studyTree,
				myStudyCodeDomain, new DynamicTypeIdentifier[] { new DynamicTypeIdentifier (typeof (StandardStudyFunctions)) });

			StudyLanguage.ParameterCollection args = new StudyLanguage.ParameterCollection ();
			StudyLanguage.ParameterCollection displacementArgs = new StudyLanguage.ParameterCollection ();
			// Builds the parameter list from myProperties in enumeration order. Ints become "int",
			// longs "long", doubles "double", enum values use their EnumValue.Name, and
			// source-and-field pairs become "vector". For example, {Length: 14, Price: pair} gives
			// plot functions (int Length, vector Price) and a displacement function (int Length).
			foreach (DictionaryEntry entry in myProperties) {
				String name = (String) entry.Key;
				object obj = entry.Value;
				String typeName;
				if (obj is int) {
					typeName = "int";
				} else if (obj is long) {
					typeName = "long";
				} else if (obj is double) {
					typeName = "double";
				} else if (obj is EnumValue) {
					typeName = (obj as EnumValue).Name;
				} else {
					typeName = "vector";
				}
				StudyLanguage.Parameter parm = new StudyLanguage.Parameter (
					new StudyLanguage.Identifier (typeName, new MySourceLocation ()),
					new StudyLanguage.Identifier (name, new MySourceLocation ()), 
					null);
				args.Add (parm);
				// The displacement function receives scalars only, because GetDisplacement never
				// passes series.
				if (typeName != "vector") {
					displacementArgs.Add (parm);
				}
			}
			// A second class, MyStudyClass2, holds one function per plot, named "Plot." + i and
			// returning vector, whose body is that plot's decoded expression.
			StudyLanguage.AbstractSyntaxTree tree1 = new StudyLanguage.AbstractSyntaxTree ();
			tree1.ClassName = new StudyLanguage.Identifier ("MyStudyClass2", new MySourceLocation ());
			for (int i = 0; i < myFields.Length; i++) {
				String plotExpression = StudyCodeObfuscator.Decode (myTemplate.Plots [i].Expression);
				ImprovedStringReader sr2 = new ImprovedStringReader (plotExpression);
				StudyLanguage.Expression expr = StudyLanguageParser.ParseExpression (sr2, 
					new StudyLanguageParserSuite.SourceLocationExtractor (ImprovedStringReader.ExtractLocation));
				StudyLanguage.Function func = new StudyLanguage.Function (new StudyLanguage.FunctionAttributes (),
					new StudyLanguage.Identifier ("vector", new MySourceLocation ()),
					new StudyLanguage.Identifier ("Plot." + i, new MySourceLocation ()),
					args,
					expr
				);
				tree1.Functions.Add (func);
			}
			// A null template displacement is parsed as "0", so a Displacement function always
			// exists and then yields 0.
			ImprovedStringReader srDisplacement = new ImprovedStringReader 
				(myTemplate.Displacement != null ? myTemplate.Displacement : "0");
			StudyLanguage.Expression exprDisplacement = StudyLanguageParser.ParseExpression (srDisplacement,
				new StudyLanguageParserSuite.SourceLocationExtractor (ImprovedStringReader.ExtractLocation));
			StudyLanguage.Function funcDisplacement = new StudyLanguage.Function (new StudyLanguage.FunctionAttributes (),
					new StudyLanguage.Identifier ("int", new MySourceLocation ()),
					new StudyLanguage.Identifier ("Displacement", new MySourceLocation ()),
					displacementArgs,
					exprDisplacement
				);
			tree1.Functions.Add (funcDisplacement);

			// Compiled with the study class and StandardStudyFunctions as references, so plot
			// expressions can call both.
			DynamicTypeIdentifier expressionsType = StudyLanguageCompiler.CompileToType (tree1,
				myStudyCodeDomain, new DynamicTypeIdentifier[] { studyClass, new DynamicTypeIdentifier (typeof (StandardStudyFunctions)) });

			// Each shim runs inside the study domain and stores what it obtains for the named
			// function into its handle, so the values can be used across the domain boundary.
			myPlotExpressions = new ObjectHandle2 [myTemplate.Plots.Count];			
			for (int i = 0; i < myPlotExpressions.Length; i++) {
				myPlotExpressions [i] = new ObjectHandle2 ();
				myStudyCodeDomain.DoCallBack (new MyGetPlotExpressionShim (expressionsType, "Plot." + i,
					myPlotExpressions [i]).Execute);
			}	
			myDisplacementExpression = new ObjectHandle2 ();
			myStudyCodeDomain.DoCallBack (new MyGetPlotExpressionShim (expressionsType, "Displacement", 
				myDisplacementExpression).Execute);
			// Only templates with a Guid are cached; code in a private domain would become
			// unusable once dispose unloads that domain.
			if (myTemplate.Guid != Guid.Empty) {
				PlotExpressionsAndDisplacement peVariant = new PlotExpressionsAndDisplacement ();
				peVariant.PlotExpressions = myPlotExpressions;
				peVariant.DisplacementExpression = myDisplacementExpression;
				ourCachedCode [myTemplate.Guid] = peVariant;
			}
		}
		
		/// <summary>
		/// Returns the source of the first DataSourceAndField in myProperties enumeration order.
		/// </summary>
		ChartDataSource FindFirstChartDataSource () {
			foreach (object source in myProperties.Values) {
				if (source is DataSourceAndField) {
					DataSourceAndField dsSource = source as DataSourceAndField;
					return dsSource.DataSource;
				}
			}
			Param.Check (false); // we should never reach this
			return null;
		}

		/// <summary>
		/// With exactly one source, that source's series is returned directly. Otherwise every
		/// source is combined and numbered.
		/// </summary>
		protected TimeSeries GetInputTimeSeries () {
			if (myDataSources.Count == 1) {
				return FindFirstChartDataSource ().GetTimeSeries ();
			}
			TimeSeries [] series = new TimeSeries [myDataSources.Count];
			int ndx = 0;
			myDataSourceNumbers = new System.Collections.Specialized.ListDictionary ();
			foreach (ChartDataSource source in myDataSources.Values) {
				// Records each source's position in the composite, which GetFieldAndFunctionPairs
				// later passes to MapField.
				myDataSourceNumbers [source] = ndx;
				series [ndx] = source.GetTimeSeries ();
				ndx ++;
			}
			{
				TimeSeries result = new CompositeSeries (series);
				// The composite now refers to each input series, so the references obtained here
				// are released.
				foreach (TimeSeries srs in series) {
					srs.DecrementRefCount ();
				}
				return result;
			}
		}

		/// <summary>
		/// For example, a template with short name "SMA", Length 14 and a source entered as "IBM"
		/// using field CLOSE gives "SMA (14, IBM.CLOSE)", and LongAsEntered gives "=SMA (14,
		/// IBM.CLOSE)". Common and Individual names are empty.
		/// </summary>
		public override String GetName (KindOfName kind) {
			switch (kind) {
				case KindOfName.ShortAsEntered:
					return CreateName ();
				case KindOfName.LongAsEntered:
					return "=" + CreateName ();
				case KindOfName.ShortAsDisplayed:
				case KindOfName.LongAsDisplayed:
					return GetNameAsDisplayed ();
				case KindOfName.Common:
				case KindOfName.Individual:
					return "";
				default: // we should never reach this
					return "";
			}
		}
		
		public String GetAbbreviatedName () {
			return myTemplate.ShortName;
		}

		public override bool IsAggregationSpecific () {
			return true;
		}

	  /// <summary>
	  /// Only a single-plot study has a default field.
	  /// </summary>
	  public override bool IsWithDefaultField () {
			return myTemplate.Plots.Count == 1;
		}

		/// <summary>
		/// Recursive: true if the argument is this source or if any input source depends on it.
		/// </summary>
		public override bool DependsOn (ChartDataSource chartDataSource) {
			if (chartDataSource == this) {
				return true;
			}
			foreach (ChartDataSource source in myDataSources.Values) {
				if (source.DependsOn (chartDataSource)) {
					return true;
				}
			}
			return false;
		}

		public override bool TimeSeriesHasFirstTime {
			get {
				// True only when every input source has a first time; with no sources this is
				// true.
				foreach (ChartDataSource source in myDataSources.Values) {
					if (! source.TimeSeriesHasFirstTime) {
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Follows template field order. Non-enterable int parameters are left out together with
		/// their separating comma. Read-only fields and a field named DEFAULT are also left out.
		/// </summary>
		String CreateName () {
			StringBuilder resultBld = new StringBuilder ();
			resultBld.Append (myTemplate.ShortName);
			resultBld.Append (" (");
			bool first = true;
			foreach (StudyTemplateField field in myTemplate.Fields) {
				if (first) {
					first = false;
				} else if (! (field.Value is IntProperty && ((IntProperty) field.Value).NonEnterable)) {
					resultBld.Append (", ");
				}
				if (field.Value is IntProperty) {
					IntProperty prop = field.Value as IntProperty;
					if (! prop.NonEnterable) {
						resultBld.Append (((int) myProperties [prop.Name]).ToString (
							CultureInfo.InvariantCulture));
					}
				} else if (field.Value is DoubleProperty) {
					DoubleProperty prop = field.Value as DoubleProperty;
					resultBld.Append (((double) myProperties [prop.Name]).ToString (
						CultureInfo.InvariantCulture));
				} else if (field.Value is DataSourceAndFieldsProperty) {
					DataSourceAndFieldsProperty prop = field.Value as DataSourceAndFieldsProperty;
					ChartDataSource source = (ChartDataSource) myDataSources [prop.Name];
					String sourceName = source.GetName (KindOfName.ShortAsEntered);
					resultBld.Append (sourceName);
					// A single field is appended with a dot, as in "IBM.CLOSE". Several fields are
					// each appended after ", ", as in "IBM, HIGH, LOW".
					if (prop.Fields.Count == 1) {
						if (! (prop.Fields [0].ReadOnly)) {
							String fieldName = ((DataSourceAndField) myProperties [
								prop.Fields [0].Name]).Field.ToUpper (CultureInfo.InvariantCulture);
							// A DEFAULT field adds nothing, so source "IBM" bound to DEFAULT shows
							// as just "IBM".
							if (fieldName != "DEFAULT") {
								resultBld.Append ("." + fieldName.ToUpper (CultureInfo.InvariantCulture));
							}
						}
					} else if (prop.Fields.Count > 1) {
						foreach (FieldProperty fld in prop.Fields) {
							if (! (fld.ReadOnly)) {
								resultBld.Append (", " + ((DataSourceAndField) myProperties [
									fld.Name]).Field.ToUpper (CultureInfo.InvariantCulture));
							}
						}
					}
				} else if (field.Value is EnumProperty) {
					EnumProperty prop = field.Value as EnumProperty;
					resultBld.Append (myProperties [prop.Name].ToString ());
				}
			}
			resultBld.Append (")");
			return resultBld.ToString ();
		}

		/// <summary>
		/// Same layout as CreateName, but every int parameter is shown, including non-enterable
		/// ones, and sources use their displayed short names.
		/// </summary>
		String GetNameAsDisplayed () {
			StringBuilder resultBld = new StringBuilder ();
			resultBld.Append (myTemplate.ShortName);
			resultBld.Append (" (");
			bool first = true;
			foreach (StudyTemplateField field in myTemplate.Fields) {
				if (first) {
					first = false;
				} else {
					resultBld.Append (", ");
				}
				if (field.Value is IntProperty) {
					IntProperty prop = field.Value as IntProperty;
					resultBld.Append (((int) myProperties [prop.Name]).ToString (
						CultureInfo.InvariantCulture));
				} else if (field.Value is DoubleProperty) {
					DoubleProperty prop = field.Value as DoubleProperty;
					resultBld.Append (((double) myProperties [prop.Name]).ToString (
						CultureInfo.InvariantCulture));
				} else if (field.Value is DataSourceAndFieldsProperty) {
					DataSourceAndFieldsProperty prop = field.Value as DataSourceAndFieldsProperty;
					ChartDataSource source = (ChartDataSource) myDataSources [prop.Name];
					String sourceName = source.GetName (KindOfName.ShortAsDisplayed);
					resultBld.Append (sourceName);
					if (prop.Fields.Count == 1) {
						if (! (prop.Fields [0].ReadOnly)) {
							String fieldName = ((DataSourceAndField) myProperties [
								prop.Fields [0].Name]).Field.ToUpper (CultureInfo.InvariantCulture);
							if (fieldName != "DEFAULT") {
								resultBld.Append ("." + fieldName.ToUpper (CultureInfo.InvariantCulture));
							}
						}
					} else if (prop.Fields.Count > 1) {
						foreach (FieldProperty fld in prop.Fields) {
							if (! (fld.ReadOnly)) {
								resultBld.Append (", " + ((DataSourceAndField) myProperties [
									fld.Name]).Field.ToUpper (CultureInfo.InvariantCulture));
              }
						}
					}
				} else if (field.Value is EnumProperty) {
					EnumProperty prop = field.Value as EnumProperty;
					resultBld.Append (myProperties [prop.Name].ToString ());
				}
			}
			resultBld.Append (")");
			return resultBld.ToString ();
		}

		/// <summary>
		/// Builds a compound name whose prefix has short and long alternatives. Parameter values
		/// are read from myProperties, while the dataSources argument is used only to look up each
		/// source's nested ergonomic name.
		/// </summary>
		protected virtual ErgonomicName CreateErgonomicName (StudyTemplate5 template,
			                                                      IDictionary dataSources) {
			CompoundErgonomicName result = new CompoundErgonomicName ();
			result.Append (template.ShortName + " (", template.LongName + " (");
			bool first = true;
			foreach (StudyTemplateField field in template.Fields) {
				if (first) {
					first = false;
				} else {
					result.Append (", ");
				}
				if (field.Value is IntProperty) {
					IntProperty prop = field.Value as IntProperty;
					result.Append (((int) myProperties [prop.Name]).ToString (
						CultureInfo.InvariantCulture));
				} else if (field.Value is DoubleProperty) {
					DoubleProperty prop = field.Value as DoubleProperty;
					result.Append (((double) myProperties [prop.Name]).ToString (
						CultureInfo.InvariantCulture));
				} else if (field.Value is DataSourceAndFieldsProperty) {
					DataSourceAndFieldsProperty prop = field.Value as DataSourceAndFieldsProperty;
					ChartDataSource source = (ChartDataSource) dataSources [prop.Name];
					ErgonomicName name = source.GetErgonomicName ();
					result.Append (name);
					// The compound name has received the nested name, so the reference obtained
					// from the source is released.
					name.DecrementRefCount ();
					if (prop.Fields.Count == 1) {
						if (! (prop.Fields [0].ReadOnly)) {
							String fieldName = ((DataSourceAndField) myProperties [
								prop.Fields [0].Name]).Field.ToUpper (CultureInfo.InvariantCulture);
							if (fieldName != "DEFAULT") {
								result.Append ("." + fieldName.ToUpper (CultureInfo.InvariantCulture));
							}
						}
					} else if (prop.Fields.Count > 1) {
						foreach (FieldProperty fld in prop.Fields) {
							if (! (fld.ReadOnly)) {
								result.Append (", " + ((DataSourceAndField) myProperties [
									fld.Name]).Field.ToUpper (CultureInfo.InvariantCulture));
							}
						}
					}
				} else if (field.Value is EnumProperty) {
					EnumProperty prop = field.Value as EnumProperty;
					result.Append (myProperties [prop.Name].ToString ());
				}
			}
			result.Append (")");
			return result;
		}

		/// <summary>
		/// An int formatting specification means a standard format with that many digits after the
		/// point; for example, 2 gives prices like 12.34. Otherwise the specification is read as
		/// the name of a source parameter, and that source's format is used.
		/// </summary>
		static LiveFormatDef ExtractFormatDef (StudyTemplate5 template, IDictionary dataSources) {
			object prec = template.FormattingSpecification.Value;
			if (prec is int) {
				int digitsAfterPoint = (int) template.FormattingSpecification.Value;
				return new SimpleLiveFormatDef (new FormatDefinition (PriceFormatType.Standard,
					digitsAfterPoint, 1, 1, 1), StatusCode.Ok);
			}
			String src = prec as String;
			Param.NotNull (src);
			ChartDataSource dataSource = (ChartDataSource) dataSources [src];
			Param.NotNull (dataSource);
			return dataSource.GetFormatDef ();
		}

		/// <summary>
		/// Updates the name, rebuilds the input series with a freshly computed displacement, and
		/// swaps it into the existing proxy. Only after that is the study series told to reload, so
		/// it reads the new inputs.
		/// </summary>
		public virtual void InputsChanged () {
			ErgonomicName name = CreateErgonomicName (myTemplate, myDataSources);
			SetErgonomicName (name);
			name.DecrementRefCount ();
			TimeSeries inputSeries = GetInputTimeSeries ();
			int displacement = GetDisplacement ();
			if (displacement != 0) {
				TimeSeries displacedSeries = new DisplacedTimeSeries (inputSeries, displacement);
				inputSeries.DecrementRefCount ();
				inputSeries = displacedSeries;
			}
			myInputSeries.SetInnerTimeSeries (inputSeries);
			inputSeries.DecrementRefCount ();
			// This cast assumes CreateTimeSeries produced a StudyTimeSeries; an override returning
			// another type fails here.
			StudyTimeSeries innerTS = (StudyTimeSeries) GetInnerTimeSeries ();
			innerTS.OnDataSourceChanged ();
			innerTS.DecrementRefCount ();
		}

		#region Get and Set
		protected override void OnDeserialization () {
			base.OnDeserialization ();
			// Older template versions are converted into a new StudyTemplate5 through SetTo.
			if (myTempStudyTemplate is StudyTemplate5)
				myTemplate = (StudyTemplate5) myTempStudyTemplate;
			else if (myTempStudyTemplate is StudyTemplate4) {
				myTemplate = new StudyTemplate5 ();
        myTemplate.SetTo ((StudyTemplate4) myTempStudyTemplate);
			} else if (myTempStudyTemplate is StudyTemplate2) {
        myTemplate = new StudyTemplate5 ();
        myTemplate.SetTo ((StudyTemplate2) myTempStudyTemplate);
			} else {
        myTemplate = new StudyTemplate5 ();
        myTemplate.SetTo (myTempStudyTemplate);
			}
			// Properties hold no object references, so they are unpacked directly. Data sources
			// first have their path strings resolved through the path manager kept by the
			// deserialization constructor.
			myProperties = UnpackDictionaryContent (myNotYetUnpackedProperties);
			myDataSources = UnpackDictionaryContent (ConvertReferencesToObjects (
				myNotYetUnpackedDataSources, myTemporaryPathManagerReference));
			// From version 2 on, the keys of the source-number map are written as paths and must
			// be resolved; version 1 data is unpacked as stored.
			if (myVersion >= 2) {
				myDataSourceNumbers = UnpackDictionaryContent (ConvertReferencesToObjects1 (
					myNotYetUnpackedDataSourceNumbers, myTemporaryPathManagerReference));
			} else {
				myDataSourceNumbers = UnpackDictionaryContent (myNotYetUnpackedDataSourceNumbers);
			}
			// Rebuilds everything the constructor builds, in the same order, because the compiled
			// expressions, the domain and the series are not restored from the stream.
			BuildMyFields ();
			BuildPlotExpressions ();
			CommonInit ();
			// Each resolved source is incremented to match the decrement in dispose, as the
			// constructor does for supplied sources.
			foreach (ChartDataSource source in myDataSources.Values) {
				source.IncrementRefCount ();
			}
			myTemporaryPathManagerReference = null; // We don't need this anymore.
		}

		/// <summary>
		/// Releases the inner series and each source before the base dispose runs, then unloads the
		/// study domain only when it is a private one, never the current domain.
		/// </summary>
		protected override void dispose () {
			TimeSeries series = GetInnerTimeSeries ();
			series.DecrementRefCount ();
			foreach (ChartDataSource source in myDataSources.Values) {
				source.DecrementRefCount ();
			}
			base.dispose ();
			if (myStudyCodeDomain != null && myStudyCodeDomain != AppDomain.CurrentDomain) {
				AppDomain.Unload (myStudyCodeDomain);
				myStudyCodeDomain = null;
			}
		}

		/// <summary>
		/// Used for DataSources, where sources are the values. Any value that is a ChartDataSource
		/// reachable by the path manager is replaced by its path string; other pairs are kept
		/// unchanged.
		/// </summary>
		static Pair [] ConvertObjectsToReferences (Pair [] pairs, ObjectPathManager pathManager) {
			System.Collections.ArrayList result = 
				new System.Collections.ArrayList (pairs.Length);
			foreach (Pair pair in pairs) {
				if (pair.Second is ChartDataSource && pathManager.IsObjectReachable ((ChartDataSource) pair.Second)) {
					result.Add (new Pair (pair.First, 
						pathManager.GetObjectPath ((ChartDataSource) pair.Second).ToString ()));
				} else {
					result.Add (pair);
				}
			}
			return (Pair []) result.ToArray (typeof (Pair));
		}

		/// <summary>
		/// Same conversion applied to keys, for the source-number map. A null array passes through,
		/// which happens when only one source was bound and the map was never built.
		/// </summary>
		static Pair [] ConvertObjectsToReferences1 (Pair [] pairs, ObjectPathManager pathManager) {
			if (pairs == null) {
				return null;
			}
			System.Collections.ArrayList result =
				new System.Collections.ArrayList (pairs.Length);
			foreach (Pair pair in pairs) {
				if (pair.First is ChartDataSource && pathManager.IsObjectReachable ((ChartDataSource) pair.First)) {
					result.Add (new Pair (
						pathManager.GetObjectPath ((ChartDataSource) pair.First).ToString (), pair.Second));
				} else {
					result.Add (pair);
				}
			}
			return (Pair []) result.ToArray (typeof (Pair));
		}

		/// <summary>
		/// Every string value is treated as a path and resolved back to an object.
		/// </summary>
		static Pair [] ConvertReferencesToObjects (Pair [] pairs, ObjectPathManager pathManager) {
			System.Collections.ArrayList result =
				new System.Collections.ArrayList (pairs.Length);
			foreach (Pair pair in pairs) {
				if (pair.Second is String) {
					result.Add (new Pair (pair.First, 
						pathManager.Resolve (ObjectPath.Parse ((String) pair.Second))));
				} else {
					result.Add (pair);
				}
			}
			return (Pair []) result.ToArray (typeof (Pair));
		}

		/// <summary>
		/// Reverse of ConvertObjectsToReferences1: string keys are resolved, and null passes
		/// through.
		/// </summary>
		static Pair [] ConvertReferencesToObjects1 (Pair [] pairs, ObjectPathManager pathManager) {
			if (pairs == null) {
				return null;
			}
			System.Collections.ArrayList result =
				new System.Collections.ArrayList (pairs.Length);
			foreach (Pair pair in pairs) {
				if (pair.First is String) {
					result.Add (new Pair (
						pathManager.Resolve (ObjectPath.Parse ((String) pair.First)), pair.Second));
				} else {
					result.Add (pair);
				}
			}
			return (Pair []) result.ToArray (typeof (Pair));
		}

		/// <summary>
		/// Null maps to null, so an absent dictionary round-trips as absent.
		/// </summary>
		static Pair [] FlattenDictionaryContent (IDictionary dict) {
			if (dict == null) {
				return null;
			}
			System.Collections.ArrayList result = new System.Collections.ArrayList ();
			IDictionaryEnumerator dctEn = dict.GetEnumerator ();
			while (dctEn.MoveNext ()) {
				result.Add (new Pair (dctEn.Key, dctEn.Value));
			}
			return (Pair []) result.ToArray (typeof (Pair));
		}

		/// <summary>
		/// Rebuilds a ListDictionary in array order, which keeps the parameter order that the
		/// compiled functions rely on.
		/// </summary>
		static IDictionary UnpackDictionaryContent (Pair [] content) {
			if (content == null) {
				return null;
			}
			System.Collections.Specialized.ListDictionary result =
				new System.Collections.Specialized.ListDictionary ();
			foreach (Pair pair in content) {
				result.Add (pair.First, pair.Second);
			}
			return result;
		}

		/// <summary>
		/// The streaming context's Context must be an IDictionary with a "PathManager" entry, or
		/// the casts here fail.
		/// </summary>
		public override void GetObjectData (SerializationInfo info, StreamingContext context) {
			IDictionary dict = (IDictionary) context.Context;
			ObjectPathManager pathManager = (ObjectPathManager) dict ["PathManager"];

			base.GetObjectData (info, context);
			info.AddValue ("Template", myTemplate);
			info.AddValue ("Properties", FlattenDictionaryContent (myProperties));
			info.AddValue ("DataSources", ConvertObjectsToReferences (FlattenDictionaryContent (
				myDataSources), pathManager));
			info.AddValue ("Version", 2); // Version 2 added myDataSourceNumbers being serialized
			info.AddValue ("DataSourceNumbers", 
				ConvertObjectsToReferences1 (FlattenDictionaryContent (myDataSourceNumbers), 
				pathManager));
		}

		public StudyChartDataSource (SerializationInfo info, StreamingContext context)
		: base (info, context) {
			// Stores the raw data and keeps the path manager; unpacking and reference resolution
			// are deferred to OnDeserialization.
			IDictionary dict = (IDictionary) context.Context;
			myTempStudyTemplate = (StudyTemplate) info.GetValue ("Template", typeof (object));
			myNotYetUnpackedProperties = (Pair[]) info.GetValue ("Properties", typeof (object));
			myNotYetUnpackedDataSources = (Pair[]) info.GetValue ("DataSources", typeof (object));
			myNotYetUnpackedDataSourceNumbers = 
				(Pair[]) info.GetValue ("DataSourceNumbers", typeof (object));
			// Data without a Version entry makes GetValue throw; the throw is caught and the
			// version stays 1.
			myVersion = 1;
			try {
				myVersion = (int) info.GetValue ("Version", typeof (int));
			} catch (Exception) {
			}
			myTemporaryPathManagerReference = (ObjectPathManager) dict ["PathManager"];
		}
		#endregion Get and Set

		/// <summary>
		/// In the current domain, a local function over the field-bound iterator is returned.
		/// Otherwise the function is created inside the study domain with the iterator as
		/// constructor argument and unwrapped for use from here.
		/// </summary>
		VectorFunction CreateIteratorValueFunctionInSeparateAppDomain (TimeSeriesIterator inputIt,
			                                                             TimeSeriesField fld) {
			FieldBoundTimeSeriesIterator iterator = new FieldBoundTimeSeriesIterator (inputIt, fld);
			if (myStudyCodeDomain == AppDomain.CurrentDomain) {
				return new FieldBoundIteratorValueFunction (iterator);
			}
			object function = myStudyCodeDomain.CreateInstanceAndUnwrap 
				(typeof (FieldBoundIteratorValueFunction).Assembly.FullName,
				typeof (FieldBoundIteratorValueFunction).FullName, false,
				System.Reflection.BindingFlags.Default, null, new object [] { iterator }, null, null);
			return (VectorFunction) function;
		}	
		
		/// <summary>
		/// True if any bound source field corresponds to fld. DEFAULT, HIGH, LOW, CLOSE and OPEN
		/// match only when fld is the source's default field; any other name is compared as a field
		/// of that name with fld's type.
		/// </summary>
		public bool IsRelevantInputField (TimeSeriesField fld) {
			IDictionaryEnumerator propEnumerator = myProperties.GetEnumerator ();
			while (propEnumerator.MoveNext ()) {
				Object value = propEnumerator.Value;
				DataSourceAndField dSField = value as DataSourceAndField;
				if (dSField != null) {
					String caseInsensitiveFieldName = dSField.Field.ToUpper (
						System.Globalization.CultureInfo.InvariantCulture);
					if (caseInsensitiveFieldName == "DEFAULT" ||
					    caseInsensitiveFieldName == "HIGH" ||
					    caseInsensitiveFieldName == "LOW" ||
					    caseInsensitiveFieldName == "CLOSE" ||
					    caseInsensitiveFieldName == "OPEN") {
						  if (dSField.DataSource.DefaultField == fld) {
						  	return true;
						  }
					} else {
							TimeSeriesField field = new TimeSeriesField (caseInsensitiveFieldName, fld.FieldType);
							if (field == fld) {
								return true;
							}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Builds positional arguments in myProperties order, matching the parameter order compiled
		/// in BuildPlotExpressions. Scalars pass as they are, and each bound source field becomes a
		/// function reading that field from the iterator. One vector is then created per plot in
		/// the study domain, and input requirements are set across all plots.
		/// </summary>
		public FieldAndFunctionPair [] GetFieldAndFunctionPairs (TimeSeriesIterator it) {
			System.Collections.ArrayList visitedPairsForInitialization = new System.Collections.ArrayList ();
			Object [] propArray = new Object [myProperties.Count];
			int ndx = 0;
			IDictionaryEnumerator propEnumerator = myProperties.GetEnumerator ();
			while (propEnumerator.MoveNext ()) {
				Object value = propEnumerator.Value;
				if (value is int) {
					propArray [ndx] = value;
				} else if (value is long) {
					propArray [ndx] = value;
				} else if (value is double) {
					propArray [ndx] = value;
				} else if (value is EnumValue) {
					propArray [ndx] = value;
				} else {
					DataSourceAndField source = value as DataSourceAndField;
					String caseInsensitiveFieldName = source.Field.ToUpper (
						System.Globalization.CultureInfo.InvariantCulture);
					// The field is looked up by name as a double, int or long field. If none is
					// found, the five standard names fall back to the source's default field; any
					// other name stays None.
					TimeSeriesField fld = TimeSeriesField.None;
					foreach (TimeSeriesField f in  source.DataSource.Fields) {
						if (f == new TimeSeriesField (caseInsensitiveFieldName, typeof (double)) ||
						    f == new TimeSeriesField (caseInsensitiveFieldName, typeof (int)) ||
						    f == new TimeSeriesField (caseInsensitiveFieldName, typeof (long))) {
							fld = f;
							break;
						}
					}
					if (fld == TimeSeriesField.None) {
						if (caseInsensitiveFieldName == "DEFAULT" ||
							caseInsensitiveFieldName == "HIGH" ||
							caseInsensitiveFieldName == "LOW" ||
							caseInsensitiveFieldName == "CLOSE" ||
							caseInsensitiveFieldName == "OPEN") {
							fld = source.DataSource.DefaultField;
						}
				  }
					VectorFunction func;
					// With several sources, the field is mapped into the composite using the
					// source's recorded position; for example, source 1's CLOSE becomes the
					// composite's corresponding field.
					if (myDataSources.Count == 1) {
						func = CreateIteratorValueFunctionInSeparateAppDomain (it, fld);
					} else {
						CompositeSeries compositeSeries = (CompositeSeries) myInputSeries.PeekInnerSeries ();
						TimeSeriesField field = compositeSeries.MapField (
							(int) myDataSourceNumbers [source.DataSource], fld);
						func = CreateIteratorValueFunctionInSeparateAppDomain (it, field);
					}
					propArray [ndx] = func;
				}
				ndx ++;
			}
			FieldAndFunctionPair [] result = new FieldAndFunctionPair [myFields.Length];
			for (int i = 0; i < myFields.Length; i++) {
				ObjectHandle2 handle = new ObjectHandle2 ();
				myStudyCodeDomain.DoCallBack (new MyCreatePlotVectorShim (handle, 
					myPlotExpressions [i], propArray, visitedPairsForInitialization).Execute);
				result [i] = new FieldAndFunctionPair (myFields [i], handle);
			}
			// The visited pairs and the call stack are shared by all plots, so functions reached
			// from several plots are handled together.
			Hashtable visitedPairs = new Hashtable ();
			System.Collections.Stack callStack = new System.Collections.Stack ();
			for (int i = 0; i < result.Length; i++) {				 
				myStudyCodeDomain.DoCallBack (new MySetInputRequirementsShim (result [i].Function,
					visitedPairs, callStack).Execute);
			}
			return result;
		}

		/// <summary>
		/// Collects displacement arguments in myProperties order. Ints and doubles pass as they
		/// are, and enum values are converted by Enum.Parse, ignoring case, into the runtime enum
		/// type found by name. The compiled Displacement function then runs in the study domain,
		/// and its result is unboxed as an int.
		/// </summary>
		public int GetDisplacement () {
			System.Collections.ArrayList propList = new System.Collections.ArrayList ();
			IDictionaryEnumerator propEnumerator = myProperties.GetEnumerator ();
			while (propEnumerator.MoveNext ()) {
				if (IsDisplacementParam (propEnumerator)) {
					object val = propEnumerator.Value;
					if (val is int) {
						propList.Add (val);
					} else if (val is double) {
						propList.Add (val);
					} else if (val is EnumValue) {
						EnumValue ev = (EnumValue) val;
						Type enumType = RuntimeEnumSupport.FindEnumType (ev.Name);
						object eVal = Enum.Parse (enumType, ev.Value, true);
						propList.Add (eVal);
					}
				}
			}
			object [] propArray = propList.ToArray ();
			ObjectHandle2 handle = new ObjectHandle2 ();
			MyGetDisplacement callDelegate = new MyGetDisplacement (myDisplacementExpression,
				propArray, handle);
			myStudyCodeDomain.DoCallBack (callDelegate.Execute);
			return (int) handle.GetContainedValue ();
		}

		/// <summary>
		/// Subclass hook for excluding parameters from the displacement call. The default accepts
		/// every entry, and source-and-field values are dropped anyway by GetDisplacement's type
		/// checks.
		/// </summary>
		protected virtual bool IsDisplacementParam (IDictionaryEnumerator en) {
			return true;
		}

		void SetInputRequirements (VectorFunction function, Hashtable visitedPairs, System.Collections.Stack callStack) {
			function.SetInputRequirements ();
			VectorFunction [] inputFunctions = function.InputFunctions;
			if (callStack.Contains (function)) {
				return;
			}
			callStack.Push (function);
			foreach (VectorFunction inputFunction in inputFunctions) {
				VectorFunctionPair pair = new VectorFunctionPair (function, 
					inputFunction);
				if (visitedPairs.Contains (pair)) {
					int localExtHist = (int) visitedPairs [pair];
					if (localExtHist < function.ExternalHistory) {
						visitedPairs [pair] = function.ExternalHistory;
						SetInputRequirements (inputFunction, visitedPairs, callStack);
					}
				} else {
					visitedPairs [pair] = function.ExternalHistory;			
					SetInputRequirements (inputFunction, visitedPairs, callStack);
				}
			}
			callStack.Pop ();
		}

		void ResetMark (VectorFunction function) {
			if (function.Marked) {
				function.Marked = false;
				VectorFunction [] inputFunctions = function.InputFunctions;
				for (int i = 0; i < inputFunctions.Length; i ++) {
					ResetMark (inputFunctions [i]);
				}
			}
		}

	  /// <summary>
	  /// False as soon as one bound source lacks the named field as a double, int or long field,
	  /// unless the name is one of the five standard names and the source has a default field.
	  /// </summary>
	  public bool AreInputsValid () {
			foreach (Object value in myProperties.Values) {
				if (value is DataSourceAndField) {
					DataSourceAndField dSField = value as DataSourceAndField;
					bool isCaseInsensitiveFieldFound = false;
					foreach (TimeSeriesField field in dSField.DataSource.Fields) {
						if (field == new TimeSeriesField (dSField.Field, typeof (double)) ||
								field == new TimeSeriesField (dSField.Field, typeof (int)) ||
							  field == new TimeSeriesField (dSField.Field, typeof (long))) {
							isCaseInsensitiveFieldFound = true;
							break;
						}
					}
					if (! isCaseInsensitiveFieldFound) {
						String caseInsensitiveFieldName = dSField.Field.ToUpper (
							System.Globalization.CultureInfo.InvariantCulture);
						if (caseInsensitiveFieldName == "DEFAULT" ||
							caseInsensitiveFieldName == "HIGH" ||
							caseInsensitiveFieldName == "LOW" ||
							caseInsensitiveFieldName == "CLOSE" ||
							caseInsensitiveFieldName == "OPEN") {
							if (dSField.DataSource.DefaultField != TimeSeriesField.None) {
								isCaseInsensitiveFieldFound = true;
							}
						}
				  }
					if (! isCaseInsensitiveFieldFound) {
						return false;
					}
				}
			}
			return true;
		}

	  /// <summary>
	  /// Returns the same domain as StudyCodeDomain, where iterator functions and plot vectors are
	  /// created.
	  /// </summary>
	  public AppDomain GetIteratorAppDomain () {
			return myStudyCodeDomain;
		}

		public AppDomain StudyCodeDomain { 
			get {
				return myStudyCodeDomain;
			}
		}

		/// <summary>
		/// Returns the array itself, so any change made by a caller changes this source's fields.
		/// </summary>
		public TimeSeriesField [] GetTimeSeriesFields () {
			return myFields;
		}

		public IDictionary GetDataSources () {
			return myDataSources;
		}

		public IDictionary GetProperties () {
			return myProperties;
		}

		#region DomObject members
    /// <summary>
    /// Setting the template rebuilds nothing; properties, fields and compiled expressions keep
    /// reflecting the previous template.
    /// </summary>
    public StudyTemplate5 Template {
			get { return myTemplate; }
			set { myTemplate = value; }
		}

		/// <summary>
		/// Adds each source under the parameter name it was bound to.
		/// </summary>
		public void GetDomSubObjects (DomObjectCollection collection) {
			foreach (String source in myDataSources.Keys) {
				ChartDataSource chartDataSource = (ChartDataSource) myDataSources [source];
				collection.Add (source, chartDataSource);
			}
		}
		#endregion

		/// <summary>
		/// Static and shared by all instances, keyed by template Guid, holding compiled plot and
		/// displacement handles.
		/// </summary>
		static IDictionary ourCachedCode = new System.Collections.Hashtable ();
		class PlotExpressionsAndDisplacement {
			 public ObjectHandle2 [] PlotExpressions; 
			 public ObjectHandle2 DisplacementExpression;
		}

    /// <summary>
    /// Holds the deserialized template, which may be an older version, until OnDeserialization
    /// converts it.
    /// </summary>
    StudyTemplate myTempStudyTemplate;
		ObjectPathManager myTemporaryPathManagerReference;
    StudyTemplate5 myTemplate;
    IDictionary myProperties;
		[NonSerialized] Pair [] myNotYetUnpackedProperties;
    TimeSeriesField [] myFields;
    /// <summary>
    /// Maps parameter names to sources. It is written by GetObjectData as path references, not as
    /// objects.
    /// </summary>
    [NonSerialized] IDictionary myDataSources;
		[NonSerialized] Pair [] myNotYetUnpackedDataSources;
		/// <summary>
		/// Maps sources to their index in the composite input; it stays null when only one source
		/// was bound.
		/// </summary>
		IDictionary myDataSourceNumbers;
		[NonSerialized] Pair [] myNotYetUnpackedDataSourceNumbers;
		/// <summary>
		/// Version read from the stream; it selects how DataSourceNumbers is unpacked.
		/// </summary>
		[NonSerialized] int myVersion;
    TimeSeriesProxy myInputSeries;
		/// <summary>
		/// Either the current domain or a private one created for a template with an empty Guid.
		/// </summary>
		[NonSerialized] AppDomain myStudyCodeDomain;
		[NonSerialized] ObjectHandle2 [] myPlotExpressions;
		[NonSerialized] ObjectHandle2 myDisplacementExpression;
	}
}
