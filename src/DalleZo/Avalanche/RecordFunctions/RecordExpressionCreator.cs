/*
 * Builds record data sources and boolean data sources from expression text. The public Create
 * methods strip a leading '=', rewrite an optional "aggregation:" prefix into a function call
 * wrapping the rest of the expression, put the '=' back and hand over to the private create
 * methods. Those ask the parser for the result type, reject unsupported types, evaluate the
 * expression and wrap the result in a suitable data source. Function collections are cached per
 * kit in a static table, and GetAggregationModifierExpressionFunctions searches that same table in
 * reverse to find the kit behind a collection. FreeObject releases evaluation results that are not
 * kept.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Collections;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Expressions;
using ExpressionParser = DalleZo.Avalanche.Expressions.ExpressionParser;


namespace DalleZo.Avalanche.RecordFunctions
{
    public class RecordExpressionCreator
    {
        /// <summary>
        /// Maps each Kit to the FunctionCollection built for it; GetRecordExpressionFunctions fills
        /// it, and GetAggregationModifierExpressionFunctions searches its values to get back to the
        /// kit.
        /// </summary>
        static Hashtable myCachedFunctionCollections = new Hashtable();

        /// <summary>
        /// The properties handed out for each aggregation that a modifier asks for, so that the
        /// chart functions made for them are found in their cache again.
        /// </summary>
        static Hashtable myAggregationModifierProperties = new Hashtable();

        public static FunctionCollection GetRecordExpressionFunctions(Kit kit)
        {
            //
            // Utility.ExpressionFunctions implement performance caching, and must be the same instances
            // for different instances of the other function collection, or the caching will not work.
            // Hence the cache of these
            //

            if (myCachedFunctionCollections.ContainsKey(kit))
            {
                return myCachedFunctionCollections[kit] as FunctionCollection;
            }

            // Only reached on the first request for this kit; later calls return the stored
            // instance.
            FunctionCollection collection = GetRecordExpressionFunctionsInternal(kit);

            myCachedFunctionCollections[kit] = collection;
            return collection;
        }

        private static FunctionCollection GetRecordExpressionFunctionsInternal(Kit kit)
        {
            // The standard int and double functions and conversions form the base, and every
            // collection added below extends it.
            FunctionCollection collection = new FunctionCollection(StandardIntAndDoubleFunctionsAndConversions.Collection);
            // Flags the collection as aggregation modifiable before the finders are added.
            collection.IsAggregationModifiable = true;
            collection.Add(ReflectionBasedFunctionFinder.CreateFrom(typeof(Math)));
            // RecordFunctions is bound to this kit, which is one reason the collection is cached
            // per kit and not shared.
            collection.Add(ReflectionBasedFunctionFinder.CreateFrom(new RecordFunctions(kit)));
            collection.Add(SeasonAverageFunctionCollection.Create(kit));
            collection.Add(ExtendedFunctionCollection.Create(kit));
            return collection;
        }

        /// <summary>
        /// Finds the kit whose cached collection is this exact instance, comparing references. A
        /// collection that did not come from GetRecordExpressionFunctions matches no entry, so the
        /// result is null.
        /// </summary>
        public static FunctionCollection GetAggregationModifierExpressionFunctions(FunctionCollection collection, Aggregation ag)
        {
            foreach (DictionaryEntry funcColEntry in myCachedFunctionCollections)
            {
                if (funcColEntry.Value == collection)
                {
                    Kit kit = funcColEntry.Key as Kit;
                    TimeSeriesProperties tsProp = myAggregationModifierProperties[ag] as TimeSeriesProperties;
                    // On the first request for an aggregation its properties object is created;
                    // later requests reuse it.
                    if (tsProp == null)
                        myAggregationModifierProperties[ag] = tsProp = new SimpleTimeSeriesProperties(ag);
                    return ChartDataSourceCreator.GetLayerObjectExpressionFunctions(kit, tsProp);
                }
            }
            return null;
        }

        public static RecordDataSource Create(string expression, Kit kit, bool fullCreate)
        {
            // Use the function collection that is also used by the row chart data source.
            FunctionCollection collection = GetRecordExpressionFunctions(kit);
            // Same as the full overload, using the kit's cached collection.
            return Create(expression, kit, collection, fullCreate);
        }

        /**
         * Removes the equal sign from the front of the string if any. Also trimms whitespaces.
         * Returns the remainder of the string.
         */
        private static string removeEqSign(string expression)
        {
            // For example "  =A+B " becomes "A+B". Only one leading '=' is removed, so "==A"
            // becomes "=A".
            string ret = expression.Trim();

            if (ret.StartsWith("="))
            {
                return ret.Substring(1);
            }
            else
            {
                return ret;
            }
        }

        private static string removeQuotes(string expression)
        {
            string ret = expression.Trim();

            // The length check keeps a lone "'" from being cut to a negative-length substring;
            // "'abc'" becomes "abc".
            if (ret.Length > 1 && ret.StartsWith("'") && ret.EndsWith("'"))
            {
                return ret.Substring(1, ret.Length - 2);
            }
            else
            {
                return ret;
            }
        }

        public static RecordDataSource Create(string expression, Kit kit, FunctionCollection collection, bool fullCreate)
        {
            // Aggregation detection works on the text without '=', so the prefix starts at index
            // 0.
            expression = removeEqSign(expression);

            // Check if there is an aggregation prefix.
            int expressionStartPos = expression.IndexOf(':');
            // Only the first colon is examined. If the text before it does not parse as an
            // aggregation, the expression goes on unchanged, colon included.
            if (expressionStartPos != -1)
            {
                // Possible separator. Check if it is followed by an aggregation.
                string prefix = expression.Substring(0, expressionStartPos);
                Aggregation ag = default(Aggregation);
                bool isAggregation;
                // Any exception from Aggregation.Parse means "not an aggregation", whatever its
                // cause.
                try
                {
                    ag = Aggregation.Parse(prefix);
                    isAggregation = true;
                }
                catch
                {
                    // Not valid aggregation. Go for normal parsing.
                    isAggregation = false;
                }

                if (isAggregation)
                {
                    expression = expression.Substring(expressionStartPos + 1);

                    // Check for extra options at the end ( for instance PROP(...),45.0 ).
                    // In that case they need to go outside the aggregation.
                    int endPos = System.Math.Max(expression.LastIndexOf(')'), expression.LastIndexOf('}'));

                    // Tracing "AG:PROP(X),45.0": after the prefix is cut, the text is
                    // "PROP(X),45.0", endPos is 6, and a comma is found at 7. The options become
                    // ",45.0" and the expression becomes "PROP(X)". If the text has no ')' or '}',
                    // endPos is -1 and the first comma anywhere splits off the options.
                    int optionsPos = expression.IndexOf(',', endPos + 1);
                    string options = "";

                    if (optionsPos != -1)
                    {
                        // Found extra options.
                        options = expression.Substring(optionsPos);
                        expression = expression.Substring(0, optionsPos);
                    }

                    // Create a new string.
                    if (ag.AggregationType == AggregationType.Intraday)
                    {
                        // Special case
                        expression = "INTRADAY(" + ag.IntradayMinutes.ToString() + ", " + expression + ")" + options;
                    }
                    else
                    {
                        // The user's prefix is replaced by the aggregation's own name, upper-cased
                        // with the invariant culture, so the wrapping function name does not
                        // depend on how the prefix was typed or on the current culture. The
                        // options are appended outside the closing parenthesis.
                        prefix = ag.ToString().ToUpper(CultureInfo.InvariantCulture);
                        expression = prefix + "(" + expression + ")" + options;
                    }
                }
            }

            // Put in equal sign again so the stuff below knows about it.
            expression = "=" + expression;
            // The rewritten text, for example "=AG(PROP(X)),45.0", is type-checked and evaluated
            // below.
            return create(expression, kit, collection, fullCreate);
        }
        /// <summary>
        /// Symbol checker with an optional '%' or '@' prefix, a letter, then letters, digits, ';',
        /// '!' or '_', and an optional bracketed suffix.
        /// </summary>
        private class TestSymbolWithAnalyticsValidityChecker : SymbolValidityChecker
        {
            /// <summary>
            /// Only the end of the input is anchored, so IsMatch succeeds when some part of s
            /// running to its end fits the pattern.
            /// </summary>
            const string regex = "(|%|@)[a-zA-Z]+[a-zA-Z0-9;!_]*(\\[[^\\]]*\\])?$";
            /// <summary>
            /// Same as regex, except the closing ']' is optional, so "ABC[1" counts as the start of
            /// a symbol.
            /// </summary>
            const string regexIncomplete = "(|%|@)[a-zA-Z]+[a-zA-Z0-9;!_]*(\\[[^\\]]*\\]?)?$";

            #region SymbolValidityChecker Members

            public bool IsValidSymbol(string s)
            {
                return System.Text.RegularExpressions.Regex.IsMatch(s, regex);
            }

            public bool IsValidSymbolBeginning(string s)
            {
                // A bare prefix has no letter yet, so the regex alone would reject it even though
                // typing may continue.
                if (s == "%" || s == "@")
                {
                    return true;
                }
                return System.Text.RegularExpressions.Regex.IsMatch(s, regexIncomplete);
            }

            #endregion
        }
        /// <summary>
        /// The type is checked before evaluating, so an expression of an unsupported type fails
        /// before any object is created. Both exceptions report position (0, 0).
        /// </summary>
        static RecordDataSource create(string expression, Kit kit, FunctionCollection collection, bool fullCreate)
        {
            SymbolValidityChecker checker = SymbolValidityCheckerUtility.CreateFrom(kit as SymbolValidityCheckerFactory);

            // The checker comes from the kit if it is a SymbolValidityCheckerFactory;
            // SymbolValidityCheckerUtility handles the kit either way.
            Type expressionType = ExpressionParser.GetExpressionType(expression, checker, collection);

            bool resultIsOK = typeof(SymbolToken).IsAssignableFrom(expressionType)
                        || typeof(RecordDataSource).IsAssignableFrom(expressionType)
                        || typeof(double).IsAssignableFrom(expressionType)
                        || typeof(int).IsAssignableFrom(expressionType)
                        || typeof(long).IsAssignableFrom(expressionType)
                        || typeof(ChartDataSource).IsAssignableFrom(expressionType)
                        || typeof(ChartDataSourceAndField).IsAssignableFrom(expressionType);

            if (!resultIsOK)
            {
                throw new ExpressionException("This expression evaluates to type " + expressionType.Name + ". That cannot be added as a record.", new InputPosition(0, 0));
            }

            // FreeObject is passed along with the expression, the checker and the collection.
            object evaluationResult = ExpressionParser.GetExpressionResult(fullCreate, expression, checker, collection, FreeObject);

            // A bare symbol becomes a source bound to that symbol name in the kit.
            if (evaluationResult is SymbolToken)
            {
                SymbolToken symbol = evaluationResult as SymbolToken;
                return new SymbolBoundRecordDataSource(kit, new SymbolName(symbol.Value));
            }
            else if (evaluationResult is RecordDataSource)
            {
                return (RecordDataSource)evaluationResult;
            }
            else if (evaluationResult is StudyChartDataSource)
            {
                ChartDataSourceBasedRecordDataSource rds = new ChartDataSourceBasedRecordDataSource((ChartDataSource)evaluationResult);
                // Don't use this anymore...
                ((StudyChartDataSource)evaluationResult).DecrementRefCount();
                return rds;
            }
            else if (evaluationResult is ChartDataSource)
            {
                ChartDataSource cds = (ChartDataSource)evaluationResult;
                // The wrapper keeps the full expression text, including the leading '='. The
                // intermediate references are then released in creation order, each after the next
                // object has been built on it.
                ChartDataSource exprCds = new ExpressionChartDataSource(cds, expression);
                cds.DecrementRefCount();
                ChartDataSourceBasedRecordDataSource rds = new ChartDataSourceBasedRecordDataSource(exprCds);
                exprCds.DecrementRefCount();
                return rds;
            }
            else if (evaluationResult is ChartDataSourceAndField)
            {
                // Only the data source is kept; the field part is dropped when cdsAndField is
                // released.
                ChartDataSourceAndField cdsAndField = (ChartDataSourceAndField)evaluationResult;
                ChartDataSource cds = cdsAndField.GetDataSource();
                ChartDataSource exprCds = new ExpressionChartDataSource(cds, expression);
                cds.DecrementRefCount();
                cdsAndField.DecrementRefCount();
                ChartDataSourceBasedRecordDataSource rds = new ChartDataSourceBasedRecordDataSource(exprCds);
                exprCds.DecrementRefCount();
                return rds;
            }
            else if (evaluationResult is int)
            {
                return new RecordConstantDataSource((int)evaluationResult);
            }
            else if (evaluationResult is double)
            {
                // Numeric results become constant record sources, either int or double.
                return new RecordConstantDataSource((double)evaluationResult);
            }
            else
            {
                // The result is released before the exception, so an unexpected result object is
                // not left held.
                FreeObject(evaluationResult);
                throw new ExpressionException("An unexpected error occured trying to parse this expression", new InputPosition(0, 0));
            }
        }

        public static DalleZo.Avalanche.BooleanExpressions.BooleanDataSource CreateBooleanDataSource(string expression, Kit kit, bool fullCreate)
        {
            // Use the function collection that is also used by the row chart data source.
            FunctionCollection collection = GetRecordExpressionFunctions(kit);
            return CreateBooleanDataSource(expression, kit, collection, fullCreate);
        }

        /// <summary>
        /// Unlike Create, this variant splits off no trailing options, and in the non-intraday case
        /// it keeps the prefix exactly as typed: "P:X" becomes "P(X)" when P parses as an
        /// aggregation.
        /// </summary>
        public static DalleZo.Avalanche.BooleanExpressions.BooleanDataSource CreateBooleanDataSource(string expression, Kit kit, FunctionCollection collection, bool fullCreate)
        {
            expression = removeEqSign(expression);

            // Check if there is an aggregation prefix.
            int expressionStartPos = expression.IndexOf(':');
            if (expressionStartPos != -1)
            {
                // Possible separator. Check if it is followed by an aggregation.
                Aggregation ag = default(Aggregation);
                bool isAggregation;
                try
                {
                    ag = Aggregation.Parse(expression.Substring(0, expressionStartPos));
                    isAggregation = true;
                }
                catch
                {
                    // Not valid aggregation. Go for normal parsing.
                    isAggregation = false;
                }

                if (isAggregation)
                {
                    // Create a new string.
                    if (ag.AggregationType == AggregationType.Intraday)
                    {
                        // Special case
                        expression = "INTRADAY(" + ag.IntradayMinutes.ToString() + ", " + expression.Substring(expressionStartPos + 1) + ")";
                    }
                    else
                    {
                        expression = expression.Substring(0, expressionStartPos)
                            + "(" + expression.Substring(expressionStartPos + 1) + ")";
                    }
                }
            }

            // Put in equal sign again so the stuff below knows about it.
            expression = "=" + expression;
            return createBooleanDataSource(expression, kit, collection, fullCreate);
        }

        static DalleZo.Avalanche.BooleanExpressions.BooleanDataSource createBooleanDataSource(string expression, Kit kit, FunctionCollection collection, bool fullCreate)
        {
            SymbolValidityChecker checker = SymbolValidityCheckerUtility.CreateFrom(kit as SymbolValidityCheckerFactory);

            Type expressionType = ExpressionParser.GetExpressionType(expression, checker, collection);

            // Only a plain bool or a BooleanDataSource is accepted as a boolean expression.
            bool resultIsOK = typeof(bool).IsAssignableFrom(expressionType)
                        || typeof(DalleZo.Avalanche.BooleanExpressions.BooleanDataSource).IsAssignableFrom(expressionType);

            if (!resultIsOK)
            {
                throw new ExpressionException("This expression evaluates to type " + expressionType.Name + ". Expected a Boolean expression.", new InputPosition(0, 0));
            }

            object evaluationResult = ExpressionParser.GetExpressionResult(fullCreate, expression, checker, collection, FreeObject);

            // An exact type test on the boxed value; a bool result becomes a constant source.
            if (evaluationResult.GetType() == typeof(bool))
            {
                return new DalleZo.Avalanche.BooleanExpressions.BooleanConstantDataSource((bool) evaluationResult);
            }
            else if (evaluationResult is DalleZo.Avalanche.BooleanExpressions.BooleanDataSource)
            {
                return (DalleZo.Avalanche.BooleanExpressions.BooleanDataSource) evaluationResult;
            }
            else
            {
                // Same cleanup-then-throw path as in create.
                FreeObject(evaluationResult);
                throw new ExpressionException("An unexpected error occured trying to parse this expression", new InputPosition(0, 0));
            }
        }

        /// <summary>
        /// IDisposable is tested first, so an object that is also RefCounted is disposed and not
        /// decremented. A null argument matches neither test, so nothing happens.
        /// </summary>
        static void FreeObject(object o)
        {
            if (o is IDisposable)
            {
                ((IDisposable) o).Dispose();
            }
            else if (o is RefCounted)
            {
                ((RefCounted) o).DecrementRefCount();
            }
        }
    }
}
