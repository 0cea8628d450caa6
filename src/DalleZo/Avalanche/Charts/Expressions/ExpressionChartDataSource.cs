using System;
using System.Collections;
using System.Runtime.Serialization;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions {
	/// <summary>
	/// A chart data source based on a mathematical expression.
	/// </summary>
	[Serializable()]
	public class ExpressionChartDataSource :
        ChartDataSourceBase,
        ISerializable,
        IDeserializationCallback,
        TimeTemplateUser
    {
        /// <summary>
        /// <para>The datasource inner to this one.</para>
        /// </summary>
        private ChartDataSource myInner;

        /// <summary>
        /// <para>The expression this datasource is based on.</para>
        /// </summary>
        private string myExpression;

        /// <summary>
        /// <para>The time template used to generate the inner chart data source, or null for none.</para>
        /// </summary>
        private string myTimeTemplate;

		/// <summary>
		/// <para>The time template entry used to produce myTimeTemplate.</para>
		/// <seealso cref="TimeTemplatesManager"/>
		/// </summary>
		private TimeTemplateEntry myTimeTemplateEntry;

        /// <summary>
        /// <para>Creates a new instance</para>
        /// </summary>
        public ExpressionChartDataSource(ChartDataSource dataSource, string expression) {
            Param.NotNull(dataSource, expression);
            myInner = dataSource;
            // The inner source is held by this object and released in dispose.
            myInner.IncrementRefCount();
            myExpression = expression;
            Init(null);
        }

        public ExpressionChartDataSource(ChartDataSource dataSource, string expression, TimeSeriesProperties tsProps) {
            Param.NotNull(dataSource, expression);
            myInner = dataSource;
            myInner.IncrementRefCount();
            myExpression = expression;
            Init(tsProps);
        }

        /// <summary>
        /// <para>Deserializing constructor.</para>
        /// </summary>
        public ExpressionChartDataSource(SerializationInfo info, StreamingContext context) : base(info, context) {
            myExpression = info.GetString("Expression");

            // Deserialization expects the streaming context to carry a dictionary holding the kit
            // and the parent time series properties.
            IDictionary hash =(IDictionary)context.Context;
            Kit kit = (Kit)hash[typeof(Kit)];
            TimeSeriesProperties oldTSProps = (TimeSeriesProperties)hash["TimeSeriesProperties"];

            //Version 5.2 (NEW): Serialize TimeTemplate
            //Note: Look for TimeTemplate in SerializationInfo. If object came from version prior 5.2 this will produce an exception (which we catch), since that information was not there.
            try {
                // Older saved data has no "TimeTemplate" entry; the empty catch then leaves the
                // template unset and uses the parent properties.
                myTimeTemplate = info.GetString("TimeTemplate");
                if (myTimeTemplate != null) {
                    SimpleTimeSeriesProperties timeProps = new SimpleTimeSeriesProperties(oldTSProps.Aggregation, myTimeTemplate);
                    // Removing before adding keeps the handler subscribed exactly once.
                    oldTSProps.TimeSeriesPropertiesChangedEvent -= timeProps.OnParentTimeSeriesPropertiesChanged;
                    oldTSProps.TimeSeriesPropertiesChangedEvent += timeProps.OnParentTimeSeriesPropertiesChanged;
                    oldTSProps = timeProps;
                }
            } catch { }

            ExpressionTimeSeriesPropertiesProxy newTSProps = new ExpressionTimeSeriesPropertiesProxy(oldTSProps);

            DalleZo.Avalanche.Expressions.FunctionCollection functionCollection = ChartDataSourceCreator.GetLayerObjectExpressionFunctions(kit, newTSProps);
            // Function collection built again for the parent properties; its result is discarded.
            ChartDataSourceCreator.GetLayerObjectExpressionFunctions(kit, oldTSProps);

            // The saved expression is first brought up to date and then has its futures symbols
            // expired before it is compiled.
            myExpression = ExpressionConverter.UpdateExpression(myExpression, kit);
            myExpression = FuturesSymbolReplacer.ExpireExpression(myExpression);
            myInner = LayerObjectCreator.CompileExpressionIntoChartDataSource(functionCollection, myExpression, kit, newTSProps);
            Init(newTSProps);
        }

		/// <summary>
		/// <para>Initializes the components of this.</para>
		/// </summary>
		private void Init(TimeSeriesProperties tsProps) {
			// With no properties, both template and template entry are null and the name shows no
			// template suffix.
			myTimeTemplate = tsProps == null ? null : tsProps.TimeTemplate;
			myTimeTemplateEntry = tsProps == null ? null : TimeTemplatesManager.Instance.GetEntryForTemplate(myTimeTemplate, tsProps.Aggregation);

			//Ownership of "time series" is transferred. So it will not be disposed when ChartDataSourceBase disposes.
			TimeSeries timeSeries = myInner.GetTimeSeries();
			ErgonomicName ergoName = myInner.GetErgonomicName();
			LiveFormatDef formatDef = myInner.GetFormatDef();			
			TimeZoneOffset timeZoneOffset = myInner.GetTimeZoneOffset();					
			base.SetAll(timeSeries, formatDef, ergoName, timeZoneOffset);
			// SetAll takes its own references, so the references returned by the inner getters are
			// released here.
			timeSeries    .DecrementRefCount();
			ergoName      .DecrementRefCount();
			formatDef     .DecrementRefCount();
			timeZoneOffset.DecrementRefCount();
		}

        /// <summary>
        /// <para>Increments the reference count of the inner datasource and returns it.</para>
        /// <para>Calling code is responsible for releasing this.</para>
        /// </summary>
		public ChartDataSource GetInnerDataSource() {
			// Caller must call DecrementRefCount on the returned source.
			myInner.IncrementRefCount();
			return myInner;
		}

        /// <summary>
        /// <para>Returns the name for this data source for the given kind of name.</para>
        /// <para>Short names of this datasources always start with "=", since adding this symbol in front of any short name makes the chart Expression valid.</para>
        /// </summary>
        public override string GetName(KindOfName kind) {
            switch (kind) {
                case KindOfName.ShortAsEntered: {
                    return GetNameAsEntered();
                }
                case KindOfName.LongAsEntered: {
                    // The leading "=" makes the short name valid as a chart expression.
                    return "=" + GetNameAsEntered();
                }
                case KindOfName.ShortAsDisplayed:
                case KindOfName.LongAsDisplayed: {
                    ErgonomicName ergoName = base.GetErgonomicName();
					// The template entry is appended after a space, for example "ABC Q1" when an
					// entry is set.
					string result = ergoName.ShortName + (myTimeTemplateEntry != null ? " " + myTimeTemplateEntry : "");
					ergoName.DecrementRefCount();
                    return result;
                }
            }
            return myInner.GetName(kind);
        }

        /// <summary>
        /// Returns the expression Name as entered, 
        /// which is the Canned name without the leading "=" if it was there.
        /// </summary>
        private string GetNameAsEntered() {
            if (myExpression.StartsWith("=")) {
                return myExpression.Substring(1);
            } else {
                return myExpression;
            }
        }

        /// <summary>
        /// <para>Returns the result of asking the same method on the inner data source.</para>
        /// </summary>
		public override bool IsAggregationSpecific() {
			return myInner.IsAggregationSpecific();
		}

        /// <summary>
        /// <para>Returns the result of asking the same method on the inner data source.</para>
        /// </summary>
        public override bool IsWithDefaultField() {
            return myInner.IsWithDefaultField();
        }

        /// <summary>
        /// <para>Returns true iff the specified data source is this one.</para>
        /// </summary>
        public override bool DependsOn(ChartDataSource chartDataSource) {
            // Returns true only when the argument is this same instance; dependencies of the inner
            // source are not reported.
            return chartDataSource == this;
        }

        /// <summary>
        /// <para>Returns the extended time series information at the given time.</para>
        /// <para>Delegates to the inner chart data source.</para>
        /// </summary>
        public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d) {
            return myInner.GetExtendedTimeSeriesInfoAtTime(d);
        }
        /// <summary>
        /// <para>Returns the extended time series information at the given time.</para>
        /// <para>Delegates to the inner chart data source.</para>
        /// </summary>
        public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2) {
            return myInner.GetExtendedTimeSeriesInfoAtTime(d1, d, d2);
        }

		/// <summary>
		/// <para>Delegates to inner.</para>
		/// </summary>
		public override bool TimeSeriesHasFirstTime {
			get { return myInner.TimeSeriesHasFirstTime; }
		}

        /// <summary>
        /// <para>Serializes this data source.</para>
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("Expression", myExpression);
            // A null template is written too, so reading it back on load yields null.
            info.AddValue("TimeTemplate", myTimeTemplate);
        }

		// ======================================= Implementation of TimeTemplateUser =======================================

		/// <summary>
		/// <para>The time template used to generate this chart data source, or null if this does not use a time template.</para>
		/// </summary>
		public string TimeTemplate {
			get {
				return myTimeTemplate;
			}
		}
		/// <summary>
		/// <para>A short description of the entry in the time template used to generate this chart data source, or null if this does not use a time template.</para>
		/// </summary>
		public string TimeTemplateEntryDescription {
			get {
				if (myTimeTemplateEntry == null) {
					return null;
				}
				return myTimeTemplateEntry.ToString();
			}
		}
		/// <summary>
		/// <para>Changes the time template used to generate this chart data source.</para>
		/// </summary>
        public void SetTimeTemplate(string newTimeTemplate, Kit kit, TimeSeriesProperties properties) {
            if (newTimeTemplate != null) {
                // Wraps the parent properties with the new template and follows the parent's later
                // changes.
                SimpleTimeSeriesProperties timeProps = new SimpleTimeSeriesProperties(properties.Aggregation, newTimeTemplate);
                properties.TimeSeriesPropertiesChangedEvent -= timeProps.OnParentTimeSeriesPropertiesChanged;
                properties.TimeSeriesPropertiesChangedEvent += timeProps.OnParentTimeSeriesPropertiesChanged;
                properties = timeProps;
            }
            DalleZo.Avalanche.Expressions.FunctionCollection functionCollection = ChartDataSourceCreator.GetLayerObjectExpressionFunctions(kit, properties);

            // The old inner source is released before the expression is compiled again with the
            // new properties.
            myTimeTemplate = newTimeTemplate;
            myInner.DecrementRefCount();
			myInner = LayerObjectCreator.CompileExpressionIntoChartDataSource(functionCollection, myExpression, kit, properties);
			Init(properties);
		}

        /// <summary>
        /// <para>Releases resources. Called when the reference count reaches zero.</para>
        /// <para>Releases myInner.</para>
        /// </summary>
		protected override void dispose() {
            // Releases the reference taken in the constructor or by the last template change.
            myInner.DecrementRefCount();
			base.dispose();
		}

        void IDeserializationCallback.OnDeserialization(object sender) {
            OnDeserialization();
        }
		protected override void OnDeserialization() {
			base.OnDeserialization();
		}
	}
}
