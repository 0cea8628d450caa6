/*
 * Turns chart expression text into chart objects by running it through the expression parser and
 * wrapping whatever comes back. CompileExpressionIntoChartDataSource yields only a data source,
 * while Create yields a drawable LayerObject, picking a layer type from the runtime type of the
 * parse result. Both reuse FreeObject from ChartDataSourceCreator as the parser's cleanup callback
 * and apply the same aggregation wrapping used in ChartDataSourceCreator.Create for multi-symbol
 * four-field arithmetic under an ExpressionTimeSeriesPropertiesProxy. Reference counts are
 * balanced by hand: each intermediate source this code obtains is released once it has been handed
 * on.
 */
using System;
using System.Drawing;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Utility;
using ExpressionParser = DalleZo.Avalanche.Expressions.ExpressionParser;

namespace DalleZo.Avalanche.Charts.Expressions
{
	//
	// LayerObjectCreator
	//


	public class LayerObjectCreator : ChartDataSourceCreator
	{
		//
		// CompileExpressionIntoChartDataSource
		//

		public static ChartDataSource CompileExpressionIntoChartDataSource(FunctionCollection collection, string expression, Kit kit, TimeSeriesProperties timeSeriesProperties)
		{
			// The expression is normalised to start with "=", so "Close" becomes "=Close" while
			// "=Close" stays unchanged.
			if (!expression.StartsWith("="))
			{
				expression = "=" + expression;
			}
			SymbolValidityChecker symbolValidityChecker = SymbolValidityCheckerUtility.CreateFrom( kit as SymbolValidityCheckerFactory );
			// Unlike Create, this path skips the type pre-check and always asks for a full
			// creation, so the result type is only examined afterwards.
			object res = ExpressionParser.GetExpressionResult(true, expression, symbolValidityChecker, collection, new FreeObjectFunction(FreeObject));
			if (res is ChartDataSource)
			{
				// See hack in ChartDataSourceCreator.Create
				ChartDataSource cds = (ChartDataSource)res;
				// Only a four-field arithmetic result that depends on more than one symbol is
				// wrapped; an expression combining two symbols has two dependencies and is
				// wrapped, while one built on a single symbol is returned as is. Composite trees
				// are not walked here, unlike in ChartDataSourceCreator.Create.
				if (timeSeriesProperties is ExpressionTimeSeriesPropertiesProxy
					&& cds is ArithmeticResultChartDataSource
					&& ((ArithmeticResultChartDataSource)cds).Fields.Length == 4 // Should maybe check if the type of resulting datasource is the same as the tag before continuing
					&& ((ArithmeticResultChartDataSource)cds).GetSymbolDependencies().Length > 1)
				{
					ExpressionAggregationChartDataSource aggregationSource = new ExpressionAggregationChartDataSource(cds, timeSeriesProperties as ExpressionTimeSeriesPropertiesProxy);
					// The wrapper now stands in for the raw source, so this method's reference to
					// the raw source is released before the wrapper is returned.
					cds.DecrementRefCount();
					cds = aggregationSource;
				}				
				return cds;
			}
			else if (res is ChartDataSourceAndField)
			{
				ChartDataSourceAndField x = (ChartDataSourceAndField)res;
				// Only the data source is kept and the field is dropped; the pair's reference is
				// released once the source has been taken from it.
				ChartDataSource cds = x.GetDataSource();
				x.DecrementRefCount();
				return cds;
			}
			else {
				throw new System.ArgumentException("The expression compiled into a type I couldn't understand");
			}
		}

		//
		// Create
		//
		// This function gets an expression through the expression parser, and creates a LayerObject; throws an exception otherwise.
		//

		public static LayerObject Create(FunctionCollection collection, RenderingContext renderingContext, string s, Kit kit, TimeSeriesProperties timeSeriesProperties, Color[] suggestedColorWithAlternate, PlotStyleAdditionalSettings additionalCreationSettings, bool isStretched, bool fullCreate)
		{

			SymbolValidityChecker symbolValidityChecker = SymbolValidityCheckerUtility.CreateFrom(kit as SymbolValidityCheckerFactory);
			// The static type is checked before evaluation, so an unsupported expression is
			// rejected before any data objects are built.
			Type t = ExpressionParser.GetExpressionType(s, symbolValidityChecker, collection);
			bool isTypeOfInterest = typeof(LayerObject   ).IsAssignableFrom(t) ||
									 typeof(SymbolToken   ).IsAssignableFrom(t) ||
									 typeof(ChartDataSource).IsAssignableFrom(t) ||
									 typeof(ChartDataSourceAndField).IsAssignableFrom(t) ||
									 typeof(double        ).IsAssignableFrom(t) ||
									 typeof(int           ).IsAssignableFrom(t);
			if (!isTypeOfInterest)
			{
				// Position (0, 0) points at the start of the expression, as the whole expression
				// is at fault rather than one token.
				throw new ExpressionException("This expression evaluates to type " + t.Name + ". That cannot be added to a chart.",
					new InputPosition(0, 0));
			}
			// FreeObject is handed to the parser so that partly built objects are disposed of or
			// released if evaluation fails.
			Object result = ExpressionParser.GetExpressionResult(fullCreate, s,symbolValidityChecker, collection, new FreeObjectFunction(FreeObject));
			if (result is LayerObject)
				return (LayerObject)result;
			else if (result is SymbolToken)
			{
				// A bare symbol token becomes a full Symbol layer built from the caller's
				// rendering settings and properties.
				return new Symbol(isStretched, renderingContext, kit, new SymbolName( ((SymbolToken)result).Value ), timeSeriesProperties, suggestedColorWithAlternate, additionalCreationSettings);
			}
			else if (result is StudyChartDataSource)
			{
				StudyChartDataSource scds = (StudyChartDataSource)result;
				Study study;
				// The template's long name selects the HistoricVolatility subclass; every other
				// study template gets a plain Study.
				if (scds.Template.LongName=="Historic Volatility")
					study = new HistoricVolatility(renderingContext, scds, kit, timeSeriesProperties);
				else
					study = new Study(renderingContext, scds, kit, timeSeriesProperties);
			
				return study;
			}
			else if (result is ForwardCurveDataSource)
			{
				ForwardCurveDataSource data = (ForwardCurveDataSource)result;
				// These specific types are tested before the general ChartDataSource branch, so a
				// result of one of them gets its own layer type; forward curves keep the time
				// series properties and plot the Close field.
				ChartDataSource cds = new ExpressionChartDataSource(data, s, timeSeriesProperties);
				LayerObject ret = new ForwardCurveLayerObject(renderingContext, cds, StandardFields.Close, suggestedColorWithAlternate, s, additionalCreationSettings);
				cds.DecrementRefCount();
				data.DecrementRefCount();
				return ret;
			}
			else if (result is SeasonalChartDataSourceProxy)
			{
				SeasonalChartDataSourceProxy data = (SeasonalChartDataSourceProxy)result;
				// Seasonal and restriction proxies are wrapped without time series properties and
				// drawn as SeasonalLayerObject on the default double field.
				ChartDataSource cds = new ExpressionChartDataSource(data, s);
				SeasonalLayerObject ret = new SeasonalLayerObject(renderingContext, cds, StandardFields.DefaultDoubleField, suggestedColorWithAlternate, s, additionalCreationSettings); 
				cds.DecrementRefCount();
				data.DecrementRefCount();
				return ret;
			}
			else if (result is DailyRestrictionChartDataSourceProxy)
			{
				DailyRestrictionChartDataSourceProxy data = (DailyRestrictionChartDataSourceProxy)result;
				ChartDataSource cds = new ExpressionChartDataSource(data, s);
				SeasonalLayerObject ret = new SeasonalLayerObject(renderingContext, cds, StandardFields.DefaultDoubleField, suggestedColorWithAlternate, s, additionalCreationSettings); 
				cds.DecrementRefCount();
				data.DecrementRefCount();
				return ret;
			}
			else if (result is RestrictionChartDataSourceProxy)
			{
				RestrictionChartDataSourceProxy data = (RestrictionChartDataSourceProxy)result;
				ChartDataSource cds = new ExpressionChartDataSource(data, s);
				SeasonalLayerObject ret = new SeasonalLayerObject(renderingContext, cds, StandardFields.DefaultDoubleField, suggestedColorWithAlternate, s, additionalCreationSettings); 
				cds.DecrementRefCount();
				data.DecrementRefCount();
				return ret;
			}
			else if (result is ChartDataSource)
			{
				ChartDataSource theChartDataSource = (ChartDataSource)result;
				if (timeSeriesProperties is ExpressionTimeSeriesPropertiesProxy
					&& theChartDataSource is ArithmeticResultChartDataSource
					&& ((ArithmeticResultChartDataSource)theChartDataSource).Fields.Length == 4 // Should maybe check if the type of resulting datasource is the same as the tag before continuing
					&& ((ArithmeticResultChartDataSource)theChartDataSource).GetSymbolDependencies().Length > 1)
				{
					// Same wrapping rule as in CompileExpressionIntoChartDataSource, after which
					// theChartDataSource refers to the wrapper.
					ExpressionAggregationChartDataSource aggregationSource = new ExpressionAggregationChartDataSource(theChartDataSource, timeSeriesProperties as ExpressionTimeSeriesPropertiesProxy);
					theChartDataSource.DecrementRefCount();
					theChartDataSource = aggregationSource;
				}
				ChartDataSource cds = new ExpressionChartDataSource(theChartDataSource, s, timeSeriesProperties);
				LayerObject ret = new ChartDataSourceLayerObject(renderingContext, cds, StandardFields.DefaultDoubleField, suggestedColorWithAlternate, s, additionalCreationSettings); 
				// Both the expression wrapper and the inner source are released here, leaving the
				// layer object as the holder of whatever references it took.
				cds.DecrementRefCount();
				theChartDataSource.DecrementRefCount();
				return ret;
			
			}
			else if (result is ChartDataSourceAndField)
			{
				ChartDataSourceAndField theChartDataSourceAndField = (ChartDataSourceAndField)result;
				ChartDataSource theChartDataSource = theChartDataSourceAndField.GetDataSource();
				ChartDataSource cds = new ExpressionChartDataSource(theChartDataSource, s, timeSeriesProperties);
				// The field chosen in the expression is plotted instead of the default double
				// field.
				LayerObject ret = new ChartDataSourceLayerObject(renderingContext, cds, theChartDataSourceAndField.GetField(), suggestedColorWithAlternate, s, additionalCreationSettings); 
				cds.DecrementRefCount();
				theChartDataSource.DecrementRefCount();
				theChartDataSourceAndField.DecrementRefCount();
				return ret;
			}
			else if (result is double)
			{
				double v = (double)result;
				// Constants become a flat data source over the kit; an int result such as 5 is
				// plotted as 5.0.
				ChartDataSource cds = new ConstDoubleChartDataSource(kit, v, timeSeriesProperties);
				LayerObject ret = new ChartDataSourceLayerObject(renderingContext, cds, StandardFields.DefaultDoubleField, suggestedColorWithAlternate, s, additionalCreationSettings); 
				cds.DecrementRefCount();
				return ret;
			}
			else if (result is int)
			{
				int v = (int)result;
				ChartDataSource cds = new ConstDoubleChartDataSource(kit, v, timeSeriesProperties);
				LayerObject ret = new ChartDataSourceLayerObject(renderingContext, cds, StandardFields.DefaultDoubleField, suggestedColorWithAlternate, s, additionalCreationSettings); 
				cds.DecrementRefCount();
				return ret;
			}
			// A result that passed the type check but matches no branch is released through
			// FreeObject before the error is raised.
			FreeObject(result);
			throw new ExpressionException("An unexpected error occured trying to parse this expression",new InputPosition(0, 0));
		}



	}
}
