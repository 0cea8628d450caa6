using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using DalleZo.Avalanche;
using DalleZo.Avalanche.BooleanExpressions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using ExpressionParser = DalleZo.Avalanche.Expressions.ExpressionParser;

namespace DalleZo.Avalanche.Charts.Expressions
{
	/// <summary>
	/// Turns parsed expression results into chart data sources and true/false series, and caches
	/// one function collection per kit and time-series setting.
	/// </summary>
	public class ChartDataSourceCreator
	{
		//==========================================================================================
		// CACHE FUNCTION COLLECTIONS
		//==========================================================================================

		// A pair of kit and time series properties makes a unique function collection.
		// Rather than relying on a combined GetHashCode elsewhere, the pair is simply used as the key
		// of a hashtable. Since TimeSeriesProperties has an aggregation that is hashable
		// we know the the underlying hashing mechanism is equally fast as the collection.

		static Hashtable myCachedFunctionCollections = new Hashtable();

		// The properties handed out for each aggregation that a modifier asks for, so that the
		// collection made for them is found in the cache again.
		static Hashtable myAggregationModifierProperties = new Hashtable();

		/// <summary>
		/// Cache key for myCachedFunctionCollections. Equality compares the kit and the properties
		/// object by reference, so two equal but distinct TimeSeriesProperties instances give two
		/// cache entries.
		/// </summary>
		private class KitAndTimeSeriesPropertiesPair
		{
			private Kit        myKit;
			private TimeSeriesProperties myTimeSeriesProperties;
			internal KitAndTimeSeriesPropertiesPair(Kit kit, TimeSeriesProperties timeSeriesProperties)
			{
				myKit = kit;
				myTimeSeriesProperties = timeSeriesProperties;
			}
			public TimeSeriesProperties TimeSeriesProperties
			{
				get
				{
					return myTimeSeriesProperties;
				}
			}
			public Kit Kit
			{
				get
				{
					return myKit;
				}
			}
			public override bool Equals(object obj)
			{
				if (!(obj is KitAndTimeSeriesPropertiesPair))
					return false;
				KitAndTimeSeriesPropertiesPair k = (KitAndTimeSeriesPropertiesPair)obj;
				return myKit==k.myKit && myTimeSeriesProperties==k.myTimeSeriesProperties;
			}
			/// <summary>
			/// Uses only the aggregation of the properties, so keys that differ only in other
			/// property values share a hash bucket and are told apart by Equals.
			/// </summary>
			public override int GetHashCode()
			{
				return myKit.GetHashCode() + myTimeSeriesProperties.Aggregation.GetHashCode();
			}
		}

		//
		// FreeObject is used by the ExpressionParser when a parse has gone wrong.
		//
		internal static void FreeObject(object o)
		{
			// Disposal comes first: an object that is both IDisposable and RefCounted is disposed
			// and its ref count is left untouched.
			if (o is IDisposable)
				((IDisposable)o).Dispose();
			else if (o is RefCounted)
				((RefCounted)o).DecrementRefCount();
		}

		//
		// GetLayerObjectExpressionFunctions
		//
		// Gets a recently used collection of functions, or creates a new collection of functions
		// for the given kit and the given TimeSeriesProperties.
		//
		public static FunctionCollection GetLayerObjectExpressionFunctions(Kit kit, TimeSeriesProperties timeSeriesProperties)
		{
			// A new key object is built on each call; lookups only hit because Equals and
			// GetHashCode are overridden.
			KitAndTimeSeriesPropertiesPair kp = new KitAndTimeSeriesPropertiesPair(kit, timeSeriesProperties);
			if (myCachedFunctionCollections.ContainsKey(kp))
				return myCachedFunctionCollections[kp] as FunctionCollection;
			// Entries are never removed, so each new kit and properties pair stays in the static
			// table for the life of the process.
			FunctionCollection newCollection = GetLayerObjectExpressionFunctionsInternal(kit, timeSeriesProperties);
			myCachedFunctionCollections[kp] = newCollection;
			return newCollection;
		}
			
		//
		// GetLayerObjectExpressionFunctionsInternal
		//
		// Returns a fresh collection of functions for a particular kit and a particular
		// TimeSeriesProperties.
		//
		private static FunctionCollection GetLayerObjectExpressionFunctionsInternal(Kit kit, TimeSeriesProperties timeSeriesProperties)
		{
			// start with the standard int and double functions and conversions:
			FunctionCollection realChartFunctionCollection = new FunctionCollection(StandardIntAndDoubleFunctionsAndConversions.Collection);
			// and extend with the .NET implemented functions implemented in the Math class.
			realChartFunctionCollection.IsAggregationModifiable = true;
			// IsAggregationModifiable is set before any finder is added; the Math functions come
			// right after the standard int and double set.
			realChartFunctionCollection.Add(ReflectionBasedFunctionFinder.CreateFrom(typeof(Math)));
			// add the functions implemented in DataSourceFunctions.
			realChartFunctionCollection.Add(ReflectionBasedFunctionFinder.CreateFrom(new DataSourceFunctions(kit, timeSeriesProperties)));
			// get the imbued StudyTemplateCollection from UndoBuffer, then create a function collection from it
			StudyTemplateCollection templates = UndoBuffer.Get.GetImbuedContext()["StudyTemplates"] as StudyTemplateCollection;
			// Templates come from the current undo context; if no "StudyTemplates" entry is a
			// StudyTemplateCollection, null is passed on to the finder.
			realChartFunctionCollection.Add(StudyTemplateBasedFunctionFinder.CreateFrom(templates, kit, timeSeriesProperties));
			realChartFunctionCollection.Add(SeasonalFunctionFinder.Create(kit, timeSeriesProperties));
			realChartFunctionCollection.Add(ForwardCurveFunctionFinder.Create(kit, timeSeriesProperties));
			realChartFunctionCollection.Add(SeasonAverageFunctionFinder.Create(kit, timeSeriesProperties));
			// and finally add functions from extension loaded dynamicly.
			realChartFunctionCollection.Add(ExtendedFunctionFinder.Create(kit, timeSeriesProperties));
			// The finders are added in this fixed order, so a change of order changes the order of
			// functions in the returned collection.
			return realChartFunctionCollection;
		}
			
		//
		// GetAggregationModifierExpressionFunctions
		//
		// Gets a FunctionCollection where a new aggregation object has been used to get a new
		// FunctionCollection from the cache, much like the method above, except it has to look through
		// the cache to find the TimeSeriesProperties and the kit used to create the original
		// FunctionCollection. Each kit and aggregation adds one entry to the cache.
		//

		public static FunctionCollection GetAggregationModifierExpressionFunctions(FunctionCollection collection, Aggregation ag)
		{
			// Linear scan matching by reference to the collection value, to recover the kit and
			// properties the collection was built from.
			foreach (DictionaryEntry d in myCachedFunctionCollections)
			{
				if (d.Value==collection)
				{
					KitAndTimeSeriesPropertiesPair p = d.Key as KitAndTimeSeriesPropertiesPair;
					// The same aggregation reuses the collection.
					if (ag==p.TimeSeriesProperties.Aggregation)
						return collection;
					// The properties of this aggregation are made once and then reused, unless an
					// expression has since turned them to 1-minute bars.
					ExpressionTimeSeriesPropertiesProxy props = myAggregationModifierProperties[ag] as ExpressionTimeSeriesPropertiesProxy;
					if (props == null || props.SpecialIntradayHandling)
						myAggregationModifierProperties[ag] = props = new ExpressionTimeSeriesPropertiesProxy(new SimpleTimeSeriesProperties( ag ));
					return GetLayerObjectExpressionFunctions(p.Kit, props);
				}
			}
			// Null when the collection did not come from this cache.
			return null;
		}


		//
		// Create
		//
		// This function gets an expression through an Avalanche expression parser, and creates whatever object
		// the expression results in.
		//
		// If the type of the result of the expression is ChartDataSource, it is wrapped in a ExpressionChartDataSource
		// before returning.
		//

		public static ChartDataSource Create(FunctionCollection collection, string s, Kit kit, TimeSeriesProperties timeSeriesProperties, bool fullCreate)
		{
			return Create(collection, s, kit, timeSeriesProperties, fullCreate, null);
		}

		//
		// Create
		//
		// This function gets an expression through an Avalanche expression parser, and creates whatever object
		// the expression results in.
		//
		// If the type of the result of the expression is ChartDataSource, it is wrapped in a ExpressionChartDataSource
		// before returning.
		//

		public static ChartDataSource Create(FunctionCollection collection, string s, Kit kit, TimeSeriesProperties timeSeriesProperties, bool fullCreate, FunctionCollection originalTspCollection)
		{
			SymbolValidityChecker symbolValidityChecker = SymbolValidityCheckerUtility.CreateFrom(kit as SymbolValidityCheckerFactory);
			// The type is checked before evaluation, so an unusable expression is rejected without
			// building any data source.
			Type t = ExpressionParser.GetExpressionType(s, symbolValidityChecker, collection);
			bool isTypeOfInterest = typeof(LayerObject   ).IsAssignableFrom(t) ||
									 typeof(SymbolToken   ).IsAssignableFrom(t) ||
									 typeof(ChartDataSource).IsAssignableFrom(t) ||
									 typeof(ChartDataSourceAndField).IsAssignableFrom(t) ||
									 typeof(double        ).IsAssignableFrom(t) ||
									 typeof(int           ).IsAssignableFrom(t);
			if (!isTypeOfInterest)
			{
				throw new ExpressionException("This expression evaluates to type " + t.Name + " that cannot be used here.",
					new InputPosition(0, 0));
			}
			// FreeObject is handed to the parser so partial results can be released when a parse
			// fails.
			Object result = ExpressionParser.GetExpressionResult(fullCreate, s, symbolValidityChecker, collection, new FreeObjectFunction(FreeObject));
			if (result is SymbolToken)
			{
				return new SymbolChartDataSource(new SymbolName(((SymbolToken)result).Value), timeSeriesProperties, kit);
			}
			else if (result is StudyChartDataSource)
			{
				// Study sources are returned as they are, without an ExpressionChartDataSource
				// wrapper.
				return (StudyChartDataSource)result;
			}
			else if (result is ChartDataSource)
			{
				ChartDataSource cds = (ChartDataSource)result;

				// IMPORTANT: Hack to fix problems with SelectedColumn expressions that go outside of	
				// the Symbol's logic for aggregation.
				// Problem examples:
				// SelectedColumn("Close/Settle-CCA@",1) won't work for a chart of a logic Symbol (like The Generic Continous), because
				// E.g.: SelectedColumn("Close/Settle-CCA@",1) {{Symbol of self}} ->  In SelectedColumn "SingleDoubleSelectedColumnLayerObject" it is calculated by 
				// applying the expression on sub symbols. What do we do if the chart has no calendar adjustments?:
				// 1) Loop sub symbols, calc expression SelectedColumn("Close/Settle-CCA@",1)	
				// As a result you will only get the sum of all the partial today value from all sub futures.
				//
				// Therefore results of arithmetic expressions with 4 fields that depend on more than one symbol
				// are wrapped in an ExpressionAggregationChartDataSource that aggregates them using the
				// ExpressionTimeSeriesPropertiesProxy.
				if (timeSeriesProperties is ExpressionTimeSeriesPropertiesProxy)
				{
					// Breadth-first walk of the composite tree, one level per pass; each node has
					// exactly two children, at indexes 0 and 1.
					if (cds is CompositeChartDataSource)
					{
						// Check if we can make ExpressionAggregationChartDataSource objects from all 'leaves' of the 
						// CompositeChartDataSource - otherwise the expression is calculated again with the original collection:
						List<CompositeChartDataSource> nextLevel = new List<CompositeChartDataSource>(new CompositeChartDataSource[] { cds as CompositeChartDataSource }), currentLevel;
						bool cannotTransformAllCompositesLeaves = false;
						while (nextLevel.Count>0)
						{
							currentLevel = nextLevel;
							nextLevel = new List<CompositeChartDataSource>();
							foreach (CompositeChartDataSource ccds in currentLevel)
							{
								ChartDataSource[] children = ccds.GetDataSources();
								for (int i=0; i<2; i++)
								{
									// GetDataSources hands out counted references, so each child
									// is released at once; the composite still holds its own
									// reference.
									children[i].DecrementRefCount();
									// If it is a Composite add it to nextLevel for checking its childen
									if (children[i] is CompositeChartDataSource)
										nextLevel.Add(children[i] as CompositeChartDataSource);
									// Otherwise check if it is a ArithmeticResultChartDataSource with 4 fields and with symbol dependencies, and
									// if so replace this DataSource in parent with a ExpressionAggregationChartDataSource made from this ChartDataSource,
									// otherwise signal that composite tree is of wrong type
									else if (children[i] is ArithmeticResultChartDataSource
										&& ((ArithmeticResultChartDataSource)children[i]).Fields.Length == 4 // must have 4 fields....
										)
									{
										// A four-field arithmetic leaf is wrapped only when it
										// depends on more than one symbol; any other leaf marks
										// the whole tree for recalculation.
										if (((ArithmeticResultChartDataSource)children[i]).GetSymbolDependencies().Length > 1)
										{
											ExpressionAggregationChartDataSource aggregationSource = new ExpressionAggregationChartDataSource(children[i], timeSeriesProperties as ExpressionTimeSeriesPropertiesProxy);
											ccds.ReplaceDataSource(children[i], aggregationSource);
											aggregationSource.DecrementRefCount();
										}
										else
										{
											// Oh No! Our approximation of how an arithmetic expression can be split into 
											//         leaves was wrong, we have to calculate the expression again
											cannotTransformAllCompositesLeaves = true;
										}
									}
									else
									{
										// Oh No! Our approximation of how an arithmetic expression can be split into 
										//         leaves was wrong, we have to calculate the expression again
										cannotTransformAllCompositesLeaves = true;
									}
								}
							}
						}

						// Leaves already wrapped are kept; every other leaf is swapped for the
						// leaf at the same place in a tree built with originalTspCollection. Both
						// trees must have the same shape.
						if (cannotTransformAllCompositesLeaves)
						{
							// Calculate expression again (sigh):
							object originalResult = ExpressionParser.GetExpressionResult(fullCreate, s, symbolValidityChecker, originalTspCollection, new FreeObjectFunction(FreeObject));
							CompositeChartDataSource originalCompExpSource = originalResult as CompositeChartDataSource;
							// We now know that cds is a CompositeChartDataSource

							// Replace all leaves in cds Composite expression tree that are not ..AggregationChartDataSource with the
							// corresponding leaves of the recalculated expression.

							List<CompositeChartDataSource> nextElementListA = new List<CompositeChartDataSource>(new CompositeChartDataSource[] { (CompositeChartDataSource)cds });
							List<CompositeChartDataSource> nextElementListB = new List<CompositeChartDataSource>(new CompositeChartDataSource[] { originalCompExpSource });

							while (nextElementListA.Count > 0)
							{
								List<CompositeChartDataSource> thisElementListA = nextElementListA;
								nextElementListA = new List<CompositeChartDataSource>();
								List<CompositeChartDataSource> thisElementListB = nextElementListB;
								nextElementListB = new List<CompositeChartDataSource>();
								for (int i=0; i<thisElementListA.Count; i++)
								{
									ChartDataSource[] childA = thisElementListA[i].GetDataSources();
									ChartDataSource[] childB = thisElementListB[i].GetDataSources();
									
									for (int j=0; j<2; j++)
									{
										// Both children are released right away, as in the first
										// walk, so the walk itself leaves ref counts unchanged.
										childA[j].DecrementRefCount();
										childB[j].DecrementRefCount();
										// If it is a Composite add it to list 1 for checking its childen
										if (childA[j] is CompositeChartDataSource)
										{
											nextElementListA.Add(childA[j] as CompositeChartDataSource);
											nextElementListB.Add(childB[j] as CompositeChartDataSource);
										}
										else if (!(childA[j] is ExpressionAggregationChartDataSource))
										{
											thisElementListA[i].ReplaceDataSource(childA[j], childB[j]);
										}
									}
								}
							}
							// Drops the recalculated tree root; leaves moved into cds live on
							// through the references ReplaceDataSource keeps.
							originalCompExpSource.DecrementRefCount();
						}
					}
					else if (cds is ArithmeticResultChartDataSource
						&& ((ArithmeticResultChartDataSource)cds).Fields.Length == 4 // Should maybe check if the type of resulting datasource is the same as the tag before continuing
						&& ((ArithmeticResultChartDataSource)cds).GetSymbolDependencies().Length > 1)
					{
						ExpressionAggregationChartDataSource aggregationSource = new ExpressionAggregationChartDataSource(cds, timeSeriesProperties as ExpressionTimeSeriesPropertiesProxy);
						// The wrapper holds its own reference, so the unwrapped source is
						// released.
						cds.DecrementRefCount();
						cds = aggregationSource;
					}
				}

				ExpressionChartDataSource ds = new ExpressionChartDataSource(cds, s, timeSeriesProperties);
				// The wrapper keeps its own reference; this releases the one the parser returned,
				// or the aggregation source built above.
				cds.DecrementRefCount();
				return ds;
			}
			else if (result is ChartDataSourceAndField)
			{
				ChartDataSourceAndField x = (ChartDataSourceAndField)result;

				ChartDataSource cds = x.GetDataSource();
				if (timeSeriesProperties is ExpressionTimeSeriesPropertiesProxy
					&& cds is ArithmeticResultChartDataSource
					&& ((ArithmeticResultChartDataSource)cds).Fields.Length == 4 // Should maybe check if the type of resulting datasource is the same as the tag before continuing
					&& ((ArithmeticResultChartDataSource)cds).GetSymbolDependencies().Length > 1)
				{
					ExpressionAggregationChartDataSource aggregationSource = new ExpressionAggregationChartDataSource(cds, timeSeriesProperties as ExpressionTimeSeriesPropertiesProxy);
					cds.DecrementRefCount();
					cds = aggregationSource;
				}
				ChartDataSource ds = new ExpressionChartDataSource(cds, s, timeSeriesProperties);
				cds.DecrementRefCount();
				// Both the data source taken from the pair and the pair itself are released once
				// wrapped.
				x.DecrementRefCount();
				return ds;
			}
			else if (result is double)
			{
				double v = (double)result;
				// Int and double constants both become a constant double source wrapped like any
				// other result.
				ChartDataSource cds = new ConstDoubleChartDataSource(kit, v, timeSeriesProperties);
				ChartDataSource ds  = new ExpressionChartDataSource(cds, s, timeSeriesProperties);
				cds.DecrementRefCount();
				return ds;
			}
			else if (result is int)
			{
				int v = (int)result;
				ChartDataSource cds = new ConstDoubleChartDataSource(kit, v, timeSeriesProperties);
				ChartDataSource ds  = new ExpressionChartDataSource(cds, s, timeSeriesProperties);
				cds.DecrementRefCount();
				return ds;
			}
			FreeObject(result);
			throw new ExpressionException("An unexpected error occured trying to parse this expression",new InputPosition(0, 0));
		}




		//
		// CreateBooleanDataSource
		//
		//

		public static BooleanDataSource CreateBooleanDataSource(FunctionCollection chartFunctions, string chartExpression, Kit kit, TimeSeriesProperties tsProps, bool fullCreate)
		{
			SymbolValidityChecker symbolValidityChecker = SymbolValidityCheckerUtility.CreateFrom(kit as SymbolValidityCheckerFactory);
			Type t = ExpressionParser.GetExpressionType(chartExpression, symbolValidityChecker, chartFunctions);
			bool isTypeOfInterest = typeof(bool).IsAssignableFrom(t) || typeof(BooleanDataSource).IsAssignableFrom(t);
			if (!isTypeOfInterest)
			{
				throw new ExpressionException("This expression evaluates to type " + t.Name + ". Expected a Boolean expression.", new InputPosition(0, 0));
			}
			Object result = ExpressionParser.GetExpressionResult(fullCreate, chartExpression, symbolValidityChecker, chartFunctions, new FreeObjectFunction(FreeObject));
			// An exact bool is turned into a constant series; a BooleanDataSource passes through
			// with the parser's reference.
			if (result.GetType() == typeof(bool)) {
				return new BooleanConstantDataSource( (bool)result );
			}
			if (result is BooleanDataSource) {
				return (BooleanDataSource)result;
			}
			// Anything else is released before throwing so it is not leaked.
			FreeObject(result);
			throw new ExpressionException("An unexpected error occured trying to parse this expression", new InputPosition(0, 0));
		}
	}
}
