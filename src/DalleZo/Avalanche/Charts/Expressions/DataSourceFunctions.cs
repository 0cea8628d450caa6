/*
 * Supplies the operator, conversion and modifier methods through which chart expressions are
 * turned into a tree of chart, record and Boolean data sources. Attributes on each public method
 * name the operator or function it implements. Overloads cover each pairing of a chart series with
 * another series, a double constant or a record source, on either side of the operator. Most
 * builders construct their result node first and then call DecrementRefCount on the operands they
 * were handed, so the caller's reference to each operand is consumed before the new node is
 * returned. Small serializable nested function classes hold the per-point arithmetic, comparison
 * and Boolean logic those nodes apply. The Kit and TimeSeriesProperties given at construction are
 * passed into every symbol data source created from a token.
 */
using System;
using System.Linq;
using DalleZo.Avalanche.BooleanExpressions;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Functions;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions
{
    /// <summary>
    /// Keeps only the two readonly fields below as state; every method builds its result from its
    /// arguments plus those fields, so nothing carries over from one call to the next.
    /// </summary>
    public class DataSourceFunctions
    {
        /// <summary>
        /// Passed into each SymbolChartDataSource built from a symbol token, in both single-token
        /// and array conversions.
        /// </summary>
        private readonly Kit myKit;
        /// <summary>
        /// Also passed into each SymbolChartDataSource; unlike the kit, it is stored without any
        /// null check.
        /// </summary>
        private readonly TimeSeriesProperties myTimeSeriesProperties;

        public DataSourceFunctions(Kit kit, TimeSeriesProperties timeSeriesProperties)
        {
            // Only the kit is checked with Param.NotNull; timeSeriesProperties may arrive as null
            // and is stored as given.
            Param.NotNull(kit);
            myKit = kit;
            myTimeSeriesProperties = timeSeriesProperties;
        }

        /// <summary>
        /// Shared body of every aggregation modifier below. Only a FunctionCollection can be
        /// rewritten for a new aggregation; any other FunctionFinder, including null (the is-test
        /// is false for null), is returned unchanged, so the modifier then has no effect.
        /// </summary>
        private FunctionFinder AggregationModifierImpl(FunctionFinder finder, Aggregation ag)
        {
            if (!(finder is FunctionCollection))
                return finder;

            // The as-cast cannot yield null here because the type test above already passed;
            // ChartDataSourceCreator builds the modified finder from the collection and the
            // aggregation.
            return ChartDataSourceCreator.GetAggregationModifierExpressionFunctions(finder as FunctionCollection, ag);
        }

        #region Aggregation Modifiers
        /// <summary>
        /// Each fixed-period modifier maps its expression name to one predefined Aggregation value
        /// and differs from the others only in that value.
        /// </summary>
        [AggregationModifier]
        [FunctionDisplayName("Tick")]
        [OverrideFunctionName("TICK")]
        public FunctionFinder Tick(FunctionFinder finder)
        {
            return AggregationModifierImpl(finder, Aggregation.Tick);
        }

        [AggregationModifier]
        [FunctionDisplayName("Daily")]
        [OverrideFunctionName("DAILY")]
        public FunctionFinder Daily(FunctionFinder finder)
        {
            return AggregationModifierImpl(finder, Aggregation.Daily);
        }

        [AggregationModifier]
        [FunctionDisplayName("Weekly")]
        [OverrideFunctionName("WEEKLY")]
        public FunctionFinder Weekly(FunctionFinder finder)
        {
            return AggregationModifierImpl(finder, Aggregation.Weekly);
        }

        [AggregationModifier]
        [FunctionDisplayName("Monthly")]
        [OverrideFunctionName("MONTHLY")]
        public FunctionFinder Monthly(FunctionFinder finder)
        {
            return AggregationModifierImpl(finder, Aggregation.Monthly);
        }

        [AggregationModifier]
        [FunctionDisplayName("Quarterly")]
        [OverrideFunctionName("QUARTERLY")]
        public FunctionFinder Quarterly(FunctionFinder finder)
        {
            return AggregationModifierImpl(finder, Aggregation.Quarterly);
        }

        [AggregationModifier]
        [FunctionDisplayName("Semiannually")]
        [OverrideFunctionName("SEMIANNUALLY")]
        public FunctionFinder Semiannually(FunctionFinder finder)
        {
            return AggregationModifierImpl(finder, Aggregation.Semiannually);
        }

        [AggregationModifier]
        [FunctionDisplayName("Annually")]
        [OverrideFunctionName("ANNUALLY")]
        public FunctionFinder Annually(FunctionFinder finder)
        {
            return AggregationModifierImpl(finder, Aggregation.Annually);
        }

        [AggregationModifier]
        [FunctionDisplayName("Intraday")]
        [OverrideFunctionName("INTRADAY")]
        public FunctionFinder Intraday(FunctionFinder finder, int minutes)
        {
            // Intraday is the only modifier whose aggregation is built at call time: INTRADAY(15),
            // for example, yields an Intraday aggregation with 15 passed as minutes; the minute
            // count is not range-checked here.
            var ag = new Aggregation(AggregationType.Intraday, minutes);
            return AggregationModifierImpl(finder, ag);
        }

        #endregion

        /// <summary>
        /// Turns a single symbol token into a new symbol data source built with the stored
        /// properties and kit; nothing is released here, so the source goes back exactly as
        /// created.
        /// </summary>
        [ImplicitConversion]
        public SymbolChartDataSource Convert1(SymbolToken t)
        {
            SymbolName name;
            name = new SymbolName(t.Value);
            return new SymbolChartDataSource(name, myTimeSeriesProperties, myKit);
        }

        /// <summary>
        /// Array form: one new SymbolChartDataSource per token, in token order; an empty token
        /// array gives an empty result. Elements are typed as the base ChartDataSource.
        /// </summary>
        [ImplicitConversion]
        public ChartDataSource[] Convert(SymbolToken[] tokens)
        {
            var arr = new ChartDataSource[tokens.Length];
            for (int i = 0; i < tokens.Length; ++i)
                arr[i] = new SymbolChartDataSource(new SymbolName(tokens[i].Value), myTimeSeriesProperties, myKit);
            return arr;
        }

        /// <summary>
        /// Reduces the same token array to the raw symbol strings, so no data sources are created
        /// at all.
        /// </summary>
        [ImplicitConversion]
        public string[] Convert1(SymbolToken[] tokens)
        {
            var arr = new string[tokens.Length];
            for (int i = 0; i < tokens.Length; ++i)
                arr[i] = tokens[i].Value;
            return arr;
        }

        /// <summary>
        /// Converts a symbol token straight to a series/field pair, choosing
        /// StandardFields.DefaultDoubleField as the field.
        /// </summary>
        [ImplicitConversion]
        public ChartDataSourceAndField Convert2(SymbolToken t)
        {
            SymbolName name;
            name = new SymbolName(t.Value);
            var ds = new SymbolChartDataSource(name, myTimeSeriesProperties, myKit);
            var dsaf = new ChartDataSourceAndField(ds, StandardFields.DefaultDoubleField);

            // Drops this method's reference from the constructor once the pair has been built
            // around ds, so only the returned pair is passed on.
            ds.DecrementRefCount();

            return dsaf;
        }

        /// <summary>
        /// Wraps an existing source with the default double field and then consumes the caller's
        /// reference to that source, as the symbol conversion above does.
        /// </summary>
        [ImplicitConversion]
        public ChartDataSourceAndField Convert(ChartDataSource ds)
        {
            var dsaf = new ChartDataSourceAndField(ds, StandardFields.DefaultDoubleField);

            ds.DecrementRefCount();

            return dsaf;
        }

        /// <summary>
        /// Reverse conversion: the source is read out of the pair before the pair is released, so
        /// it is obtained while the pair is still counted.
        /// </summary>
        [ImplicitConversion]
        public ChartDataSource Convert(ChartDataSourceAndField dsaf)
        {
            var ds = dsaf.GetDataSource();
            dsaf.DecrementRefCount();

            return ds;
        }

        /// <summary>
        /// Identifier tokens convert to their plain text value.
        /// </summary>
        [ImplicitConversion]
        public string Convert(IdentifierToken token)
        {
            return token.Value;
        }

        /// <summary>
        /// A literal true or false becomes a constant Boolean source, so it can be combined with
        /// series comparisons by AND, OR and NOT.
        /// </summary>
        [ImplicitConversion]
        public BooleanConstantDataSource Convert(Boolean val)
        {
            return new BooleanConstantDataSource(val);
        }

        /// <summary>
        /// The "," operator attaches a decimal-places formatting override to a series;
        /// decimalPlaces is passed on without validation and the operand is released afterwards.
        /// </summary>
        [OverrideFunctionName(",")]
        public ChartDataSource OverrideFormatDef(ChartDataSourceAndField o, int decimalPlaces)
        {
            ChartDataSource res = new FormatDefOverrideChartDataSource(o, decimalPlaces);

            o.DecrementRefCount();

            return res;
        }

        /// <summary>
        /// Per-point arithmetic for series-with-series operators: each of these reads exactly two
        /// inputs, values[0] and values[1], and ignores the time argument. One shared Instance per
        /// class serves every node that uses it.
        /// </summary>
        [Serializable]
        class AddFunction : TimeSeriesComputeFunction
        {
            public double Compute(double[] values, DateTime at)
            {
                return values[0] + values[1];
            }

            public static readonly AddFunction Instance = new AddFunction();
        }

        [Serializable]
        class SubtractFunction : TimeSeriesComputeFunction
        {
            public double Compute(double[] values, DateTime at)
            {
                return values[0] - values[1];
            }

            public static readonly SubtractFunction Instance = new SubtractFunction();
        }

        [Serializable]
        class MultiplyFunction : TimeSeriesComputeFunction
        {
            public double Compute(double[] values, DateTime at)
            {
                return values[0] * values[1];
            }

            public static readonly MultiplyFunction Instance = new MultiplyFunction();
        }

        [Serializable]
        class DivideFunction : TimeSeriesComputeFunction
        {
            public double Compute(double[] values, DateTime at)
            {
                // Plain double division: a zero divisor gives positive or negative infinity, or
                // NaN for 0/0, rather than an exception.
                return values[0] / values[1];
            }

            public static readonly DivideFunction Instance = new DivideFunction();
        }

        /// <summary>
        /// The "|" operator combines two series into one CompositeChartDataSource with no
        /// arithmetic; the references to both operands are consumed.
        /// </summary>
        [OverrideFunctionName("|")]
        public ChartDataSource Compose(ChartDataSourceAndField o1, ChartDataSourceAndField o2)
        {
            ChartDataSource res = new CompositeChartDataSource(o1, o2);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// Series-with-series operators share this pattern: build a
        /// BinaryOperationResultChartDataSource from both pairs with the operator character and the
        /// matching compute function, then release both operands. The node receives the character
        /// and the function separately, so both must be kept in step when an overload is changed.
        /// </summary>
        [OverrideFunctionName("+")]
        public ChartDataSource Add(ChartDataSourceAndField o1, ChartDataSourceAndField o2)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource(o1, o2, '+', AddFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("-")]
        public ChartDataSource Subtract(ChartDataSourceAndField o1, ChartDataSourceAndField o2)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource(o1, o2, '-', SubtractFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("*")]
        public ChartDataSource Multiply(ChartDataSourceAndField o1, ChartDataSourceAndField o2)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource(o1, o2, '*', MultiplyFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("/")]
        public ChartDataSource Divide(ChartDataSourceAndField o1, ChartDataSourceAndField o2)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource(o1, o2, '/', DivideFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// The "." operator selects a named field from a source and types it as double whatever the
        /// name; an identifier volume, for example, yields TimeSeriesField("volume",
        /// typeof(double)).
        /// </summary>
        [OverrideFunctionName(".")]
        public ChartDataSourceAndField FieldAccess(ChartDataSource src, IdentifierToken field)
        {
            var res = new ChartDataSourceAndField(src, new TimeSeriesField(field.Value, typeof(double)));
            src.DecrementRefCount();
            return res;
        }


        /// <summary>
        /// Constant variants capture the constant at construction, so each expression gets a fresh
        /// instance rather than a shared one; they read only values[0] from the series.
        /// </summary>
        [Serializable]
        class AddConstantFunction : TimeSeriesComputeFunction
        {
            private readonly double myConstant;
            public AddConstantFunction(double constant)
            {
                myConstant = constant;
            }

            public double Compute(double[] values, DateTime at)
            {
                return values[0] + myConstant;
            }
        }

        [Serializable]
        class SubtractConstantFunction : TimeSeriesComputeFunction
        {
            private readonly double myConstant;
            public SubtractConstantFunction(double constant)
            {
                myConstant = constant;
            }

            public double Compute(double[] values, DateTime at)
            {
                return values[0] - myConstant;
            }
        }

        /// <summary>
        /// Reversed operand order for a constant minus a series: with a constant of 10 and a point
        /// value of 3, Compute returns 7, whereas SubtractConstantFunction would return -7.
        /// </summary>
        [Serializable]
        class SubtractFromConstantFunction : TimeSeriesComputeFunction
        {
            private readonly double myConstant;
            public SubtractFromConstantFunction(double constant)
            {
                myConstant = constant;
            }

            public double Compute(double[] values, DateTime at)
            {
                return myConstant - values[0];
            }
        }

        [Serializable]
        class MultiplyByConstantFunction : TimeSeriesComputeFunction
        {
            private readonly double myConstant;
            public MultiplyByConstantFunction(double constant)
            {
                myConstant = constant;
            }

            public double Compute(double[] values, DateTime at)
            {
                return values[0] * myConstant;
            }
        }

        [Serializable]
        class DivideByConstantFunction : TimeSeriesComputeFunction
        {
            private readonly double myConstant;
            public DivideByConstantFunction(double constant)
            {
                myConstant = constant;
            }

            public double Compute(double[] values, DateTime at)
            {
                return values[0] / myConstant;
            }
        }


        /// <summary>
        /// Reversed division for a constant over a series: with a constant of 1 and a point value
        /// of 4, Compute returns 0.25; a point value of zero gives infinity or NaN.
        /// </summary>
        [Serializable]
        class DivideConstantFunction : TimeSeriesComputeFunction
        {
            private readonly double myConstant;
            public DivideConstantFunction(double constant)
            {
                myConstant = constant;
            }

            public double Compute(double[] values, DateTime at)
            {
                return myConstant / values[0];
            }
        }


        /// <summary>
        /// Constant overloads pass the series pair, the constant, the operator character, a
        /// function bound to d, and a ParameterPosition that records which side of the operator the
        /// constant was written on (Right here).
        /// </summary>
        [OverrideFunctionName("+")]
        public ChartDataSource Add(ChartDataSourceAndField o, double d)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource2(o, d, '+', new AddConstantFunction(d), ParameterPosition.Right);
            o.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// Addition commutes, so a constant plus a series reuses AddConstantFunction, and only
        /// ParameterPosition.Left differs from the overload above.
        /// </summary>
        [OverrideFunctionName("+")]
        public ChartDataSource Add(double d, ChartDataSourceAndField o)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource2(o, d, '+', new AddConstantFunction(d), ParameterPosition.Left);
            o.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// Record overloads pass the series first and the record second whatever order they were
        /// written in; ParameterPosition gives the side the record was written on, and the shared
        /// two-input AddFunction is reused.
        /// </summary>
        [OverrideFunctionName("+")]
        public ChartDataSource Add(ChartDataSourceAndField o, RecordDataSource r)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource3(o, r, '+', AddFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("+")]
        public ChartDataSource Add(RecordDataSource r, ChartDataSourceAndField o)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource3(o, r, '+', AddFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("-")]
        public ChartDataSource Subtract(ChartDataSourceAndField o, double d)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource2(o, d, '-', new SubtractConstantFunction(d), ParameterPosition.Right);
            o.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// A constant minus a series needs its own SubtractFromConstantFunction, because
        /// subtraction does not commute.
        /// </summary>
        [OverrideFunctionName("-")]
        public ChartDataSource Subtract(double d, ChartDataSourceAndField o)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource2(o, d, '-', new SubtractFromConstantFunction(d), ParameterPosition.Left);
            o.DecrementRefCount();
            return res;
        }


        /// <summary>
        /// Both record subtraction overloads use the same SubtractFunction, so the order of the
        /// values it receives depends on how BinaryOperationResultChartDataSource3 applies
        /// ParameterPosition.
        /// </summary>
        [OverrideFunctionName("-")]
        public ChartDataSource Subtract(ChartDataSourceAndField o, RecordDataSource r)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource3(o, r, '-', SubtractFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("-")]
        public ChartDataSource Subtract(RecordDataSource r, ChartDataSourceAndField o)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource3(o, r, '-', SubtractFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("*")]
        public ChartDataSource Multiply(ChartDataSourceAndField o, double d)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource2(o, d, '*', new MultiplyByConstantFunction(d), ParameterPosition.Right);
            o.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// Multiplication commutes, so MultiplyByConstantFunction serves both sides and only
        /// ParameterPosition changes.
        /// </summary>
        [OverrideFunctionName("*")]
        public ChartDataSource Multiply(double d, ChartDataSourceAndField o)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource2(o, d, '*', new MultiplyByConstantFunction(d), ParameterPosition.Left);
            o.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("*")]
        public ChartDataSource Multiply(ChartDataSourceAndField o, RecordDataSource r)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource3(o, r, '*', MultiplyFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("*")]
        public ChartDataSource Multiply(RecordDataSource r, ChartDataSourceAndField o)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource3(o, r, '*', MultiplyFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("/")]
        public ChartDataSource Divide(ChartDataSourceAndField o, double d)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource2(o, d, '/', new DivideByConstantFunction(d), ParameterPosition.Right);
            o.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// A constant over a series uses DivideConstantFunction, the reversed counterpart of the
        /// DivideByConstantFunction used just above.
        /// </summary>
        [OverrideFunctionName("/")]
        public ChartDataSource Divide(double d, ChartDataSourceAndField o)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource2(o, d, '/', new DivideConstantFunction(d), ParameterPosition.Left);
            o.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("/")]
        public ChartDataSource Divide(ChartDataSourceAndField o, RecordDataSource r)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource3(o, r, '/', DivideFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("/")]
        public ChartDataSource Divide(RecordDataSource r, ChartDataSourceAndField o)
        {
            ChartDataSource res = new BinaryOperationResultChartDataSource3(o, r, '/', DivideFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// Identity compute function: it returns its first input unchanged and ignores the time.
        /// </summary>
        [Serializable]
        internal class PlusFunction : TimeSeriesComputeFunction
        {
            public double Compute(double[] values, DateTime at)
            {
                return values[0];
            }

            public static readonly PlusFunction Instance = new PlusFunction();
        }

        /// <summary>
        /// Unary plus returns the same pair without building a node or touching its reference
        /// count, so the caller's reference simply passes through.
        /// </summary>
        [OverrideFunctionName("+")]
        public ChartDataSourceAndField UnaryPlus(ChartDataSourceAndField o)
        {
            return o;
        }

        /// <summary>
        /// Unary minus builds a new source around the operand and wraps it in a pair on that
        /// source's DefaultField. It then releases both its own reference to the new source and the
        /// caller's reference to the operand, so the method keeps no references of its own.
        /// </summary>
        [OverrideFunctionName("-")]
        public ChartDataSourceAndField UnaryMinus(ChartDataSourceAndField o)
        {
            var res = new UnaryMinusResultChartDataSource(o);
            var f = new ChartDataSourceAndField(res, res.DefaultField);
            res.DecrementRefCount();

            o.DecrementRefCount();
            return f;
        }

        /// <summary>
        /// Parentheses get their own node rather than returning o, following the same
        /// wrap-and-release steps as unary minus.
        /// </summary>
        [OverrideFunctionName("()")]
        public ChartDataSourceAndField Parenthesis(ChartDataSourceAndField o)
        {
            var res = new ParenthesisChartDataSource(o);
            var f = new ChartDataSourceAndField(res, res.DefaultField);
            res.DecrementRefCount();

            o.DecrementRefCount();
            return f;
        }

        /// <summary>
        /// The "()" operator with an int wraps a series and an index into a record data source; the
        /// index is not range-checked here.
        /// </summary>
        [OverrideFunctionName("()")]
        public ChartDataSourceBasedRecordDataSource Indexer(ChartDataSource o, int index)
        {
            var res = new ChartDataSourceBasedRecordDataSource(o, index);
            o.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// Modifier hooks carry no operator attribute; each wraps an operand in a modifier source
        /// named by modifierName. This chart overload also returns a pair on the new source's
        /// DefaultField.
        /// </summary>
        public ChartDataSourceAndField ModifierShim(string modifierName, ChartDataSourceAndField o)
        {
            var res = new ModifierChartDataSource(modifierName, o);

            var f = new ChartDataSourceAndField(res, res.DefaultField);
            res.DecrementRefCount();

            o.DecrementRefCount();
            return f;
        }

        /// <summary>
        /// The record overload returns the modifier source directly and only releases the operand.
        /// </summary>
        public RecordDataSource ModifierShim(string modifierName, RecordDataSource o)
        {
            var res = new DalleZo.Avalanche.RecordFunctions.ModifierRecordDataSource(modifierName, o);

            o.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// Comparisons follow the arithmetic layout, with five overloads per operator: series with
        /// series, series with a constant on each side, and series with a record on each side. The
        /// constant and record forms reuse the shared comparer and leave the side to
        /// ParameterPosition.
        /// </summary>
        [OverrideFunctionName(">")]
        public BooleanDataSource GreaterThan(ChartDataSourceAndField o1, ChartDataSourceAndField o2)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource(o1, o2, ">", GreaterThanFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName(">")]
        public BooleanDataSource GreaterThan(ChartDataSourceAndField o, double d)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource2(o, d, ">", GreaterThanFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName(">")]
        public BooleanDataSource GreaterThan(double d, ChartDataSourceAndField o)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource2(o, d, ">", GreaterThanFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName(">")]
        public BooleanDataSource GreaterThan(ChartDataSourceAndField o, RecordDataSource r)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource3(o, r, ">", GreaterThanFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName(">")]
        public BooleanDataSource GreaterThan(RecordDataSource r, ChartDataSourceAndField o)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource3(o, r, ">", GreaterThanFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName(">=")]
        public BooleanDataSource GreaterThanOrEqualTo(ChartDataSourceAndField o1, ChartDataSourceAndField o2)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource(o1, o2, ">=", GreaterThanOrEqualToFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName(">=")]
        public BooleanDataSource GreaterThanOrEqualTo(ChartDataSourceAndField o, double d)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource2(o, d, ">=", GreaterThanOrEqualToFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName(">=")]
        public BooleanDataSource GreaterThanOrEqualTo(double d, ChartDataSourceAndField o)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource2(o, d, ">=", GreaterThanOrEqualToFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName(">=")]
        public BooleanDataSource GreaterThanOrEqualTo(ChartDataSourceAndField o, RecordDataSource r)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource3(o, r, ">=", GreaterThanOrEqualToFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName(">=")]
        public BooleanDataSource GreaterThanOrEqualTo(RecordDataSource r, ChartDataSourceAndField o)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource3(o, r, ">=", GreaterThanOrEqualToFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("<")]
        public BooleanDataSource LessThan(ChartDataSourceAndField o1, ChartDataSourceAndField o2)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource(o1, o2, "<", LessThanFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("<")]
        public BooleanDataSource LessThan(ChartDataSourceAndField o, double d)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource2(o, d, "<", LessThanFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("<")]
        public BooleanDataSource LessThan(double d, ChartDataSourceAndField o)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource2(o, d, "<", LessThanFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("<")]
        public BooleanDataSource LessThan(ChartDataSourceAndField o, RecordDataSource r)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource3(o, r, "<", LessThanFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("<")]
        public BooleanDataSource LessThan(RecordDataSource r, ChartDataSourceAndField o)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource3(o, r, "<", LessThanFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("<=")]
        public BooleanDataSource LessThanOrEqualTo(ChartDataSourceAndField o1, ChartDataSourceAndField o2)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource(o1, o2, "<=", LessThanOrEqualToFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("<=")]
        public BooleanDataSource LessThanOrEqualTo(ChartDataSourceAndField o, double d)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource2(o, d, "<=", LessThanOrEqualToFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("<=")]
        public BooleanDataSource LessThanOrEqualTo(double d, ChartDataSourceAndField o)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource2(o, d, "<=", LessThanOrEqualToFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("<=")]
        public BooleanDataSource LessThanOrEqualTo(ChartDataSourceAndField o, RecordDataSource r)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource3(o, r, "<=", LessThanOrEqualToFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("<=")]
        public BooleanDataSource LessThanOrEqualTo(RecordDataSource r, ChartDataSourceAndField o)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource3(o, r, "<=", LessThanOrEqualToFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// The "=" operator tests exact double equality through EqualToFunction, so values that
        /// differ only by rounding do not match, and NaN matches nothing.
        /// </summary>
        [OverrideFunctionName("=")]
        public BooleanDataSource EqualTo(ChartDataSourceAndField o1, ChartDataSourceAndField o2)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource(o1, o2, "=", EqualToFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("=")]
        public BooleanDataSource EqualTo(ChartDataSourceAndField o, double d)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource2(o, d, "=", EqualToFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("=")]
        public BooleanDataSource EqualTo(double d, ChartDataSourceAndField o)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource2(o, d, "=", EqualToFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("=")]
        public BooleanDataSource EqualTo(ChartDataSourceAndField o, RecordDataSource r)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource3(o, r, "=", EqualToFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("=")]
        public BooleanDataSource EqualTo(RecordDataSource r, ChartDataSourceAndField o)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource3(o, r, "=", EqualToFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// Each comparer reads only values[0] and values[1] and is shared through its single
        /// Instance.
        /// </summary>
        [Serializable]
        internal class GreaterThanFunction : BooleanComputeFunctionDoubleParams
        {
            public bool Compute(double[] values)
            {
                return values[0] > values[1];
            }

            public static readonly GreaterThanFunction Instance = new GreaterThanFunction();
        }

        [Serializable]
        internal class GreaterThanOrEqualToFunction : BooleanComputeFunctionDoubleParams
        {
            public bool Compute(double[] values)
            {
                return values[0] >= values[1];
            }

            public static readonly GreaterThanOrEqualToFunction Instance = new GreaterThanOrEqualToFunction();
        }

        [Serializable]
        internal class LessThanFunction : BooleanComputeFunctionDoubleParams
        {
            public bool Compute(double[] values)
            {
                return values[0] < values[1];
            }

            public static readonly LessThanFunction Instance = new LessThanFunction();
        }

        [Serializable]
        internal class LessThanOrEqualToFunction : BooleanComputeFunctionDoubleParams
        {
            public bool Compute(double[] values)
            {
                return values[0] <= values[1];
            }

            public static readonly LessThanOrEqualToFunction Instance = new LessThanOrEqualToFunction();
        }

        [Serializable]
        internal class EqualToFunction : BooleanComputeFunctionDoubleParams
        {
            public bool Compute(double[] values)
            {
                return values[0] == values[1];
            }

            public static readonly EqualToFunction Instance = new EqualToFunction();
        }

        /// <summary>
        /// AND and OR combine two Boolean sources with the shared AndFunction or OrFunction, then
        /// release both operands.
        /// </summary>
        [OverrideFunctionName("AND")]
        public BooleanDataSource And(BooleanDataSource o1, BooleanDataSource o2)
        {
            var res = new BinaryOperationResultBooleanDataSource(o1, o2, "AND", AndFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("OR")]
        public BooleanDataSource Or(BooleanDataSource o1, BooleanDataSource o2)
        {
            var res = new BinaryOperationResultBooleanDataSource(o1, o2, "OR", OrFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// NOT and parentheses wrap one operand and release it; unlike the chart version, the
        /// Boolean parenthesis node is returned directly rather than as a pair.
        /// </summary>
        [OverrideFunctionName("NOT")]
        public BooleanDataSource Not(BooleanDataSource o)
        {
            var res = new UnaryNotResultBooleanDataSource(o);
            o.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("()")]
        public BooleanDataSource Parenthesis(BooleanDataSource o)
        {
            var res = new ParenthesisBooleanDataSource(o);
            o.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// The Boolean modifier hook follows the record version: it wraps the operand, releases it
        /// and returns the new source.
        /// </summary>
        public BooleanDataSource ModifierShim(string modifierName, BooleanDataSource o)
        {
            var res = new ModifierBooleanDataSource(modifierName, o);
            o.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// Plain &amp;&amp; and || on the first two inputs, so values must hold at least two
        /// entries.
        /// </summary>
        [Serializable]
        internal class AndFunction : DalleZo.Avalanche.BooleanExpressions.BooleanComputeFunctionBooleanParams
        {
            public bool Compute(bool[] values)
            {
                return values[0] && values[1];
            }

            public static readonly AndFunction Instance = new AndFunction();
        }

        [Serializable]
        internal class OrFunction : DalleZo.Avalanche.BooleanExpressions.BooleanComputeFunctionBooleanParams
        {
            public bool Compute(bool[] values)
            {
                return values[0] || values[1];
            }

            public static readonly OrFunction Instance = new OrFunction();
        }

        /// <summary>
        /// INTERSECT has the same five operand pairings as the comparisons, but every INTERSECT
        /// overload also sets ErgonomicNameAsFunction on its result, which no comparison overload
        /// does.
        /// </summary>
        [OverrideFunctionName("INTERSECT")]
        public BooleanDataSource Intersect(ChartDataSourceAndField o1, ChartDataSourceAndField o2)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource(o1, o2, "INTERSECT", IntersectFunction.Instance);
            res.ErgonomicNameAsFunction = true;
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("INTERSECT")]
        public BooleanDataSource Intersect(ChartDataSourceAndField o, double d)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource2(o, d, "INTERSECT", IntersectFunction.Instance, ParameterPosition.Right);
            res.ErgonomicNameAsFunction = true;
            o.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("INTERSECT")]
        public BooleanDataSource Intersect(double d, ChartDataSourceAndField o)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource2(o, d, "INTERSECT", IntersectFunction.Instance, ParameterPosition.Left);
            res.ErgonomicNameAsFunction = true;
            o.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("INTERSECT")]
        public BooleanDataSource Intersect(ChartDataSourceAndField o, RecordDataSource r)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource3(o, r, "INTERSECT", IntersectFunction.Instance, ParameterPosition.Right);
            res.ErgonomicNameAsFunction = true;
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        [OverrideFunctionName("INTERSECT")]
        public BooleanDataSource Intersect(RecordDataSource r, ChartDataSourceAndField o)
        {
            var res = new ChartBinaryOperationResultBooleanDataSource3(o, r, "INTERSECT", IntersectFunction.Instance, ParameterPosition.Left);
            res.ErgonomicNameAsFunction = true;
            o.DecrementRefCount();
            r.DecrementRefCount();
            return res;
        }

        /// <summary>
        /// Implements both compute interfaces: a value-only form that needs exactly four inputs,
        /// and a value-and-time form that interpolates between samples.
        /// </summary>
        [Serializable]
        internal class IntersectFunction : BooleanComputeFunctionDoubleAndTimeParams, BooleanComputeFunctionDoubleParams
        {
            /// <summary>
            /// Reads the values as two pairs: values[0] must stand strictly on one side of
            /// values[1], and values[2] on the opposite side of values[3] or equal to it. For
            /// example, {5, 4, 3, 3} gives true because 5 &gt; 4 and 3 &lt;= 3, while {5, 4, 3, 2}
            /// gives false.
            /// </summary>
            public bool Compute(double[] values)
            {
                // Any other length returns false instead of indexing out of range.
                if (values.Length != 4)
                    return false;

                if (values[0] > values[1] && values[2] <= values[3])
                    return true;

                if (values[0] < values[1] && values[2] >= values[3])
                    return true;

                return false;
            }

            /// <summary>
            /// Treats (times[2], values[2]) to (times[0], values[0]) as one line and (times[3],
            /// values[3]) to (times[1], values[1]) as another. It evaluates both lines at two
            /// instants and reports a crossing when their order flips. No length check is made, so
            /// both arrays need all four entries.
            /// </summary>
            public bool Compute(double[] values, DateTime[] times)
            {
                // DateTime.MinValue in any slot gives false before any arithmetic is done.
                if (times[0] == DateTime.MinValue || times[1] == DateTime.MinValue || times[2] == DateTime.MinValue || times[3] == DateTime.MinValue)
                    return false;

                // Returns false when times[0] is earlier than times[3] or times[2] is later than
                // times[1].
                if (times[0] < times[3] || times[2] > times[1])
                    return false;

                // The two evaluation instants are the later of times[2] and times[3] and the
                // earlier of times[0] and times[1].
                long rightTime = Math.Max(times[2].Ticks, times[3].Ticks);
                long leftTime = Math.Min(times[0].Ticks, times[1].Ticks);

                // Example in ticks: times {10, 10, 0, 0} and values {10, 0, 0, 10}. The first line
                // rises from 0 to 10 and the second falls from 10 to 0. With instants 0 and 10,
                // rv11 = 0, rv22 = 10, rv1 = 10 and rv2 = 0, so the second check below returns
                // true.
                double rv11 = valueAtTime(rightTime, values[2], times[2].Ticks, values[0], times[0].Ticks);
                double rv1 = valueAtTime(leftTime, values[2], times[2].Ticks, values[0], times[0].Ticks);
                double rv22 = valueAtTime(rightTime, values[3], times[3].Ticks, values[1], times[1].Ticks);
                double rv2 = valueAtTime(leftTime, values[3], times[3].Ticks, values[1], times[1].Ticks);

                if (rv11 > rv22 && rv1 <= rv2)
                    return true;

                if (rv11 < rv22 && rv1 >= rv2)
                    return true;

                return false;
            }

            /// <summary>
            /// Straight-line interpolation, or extrapolation outside the two samples, through
            /// (lTicks, lVal) and (rTicks, rVal). The arithmetic is done in double, so equal lTicks
            /// and rTicks give infinity or NaN rather than an exception.
            /// </summary>
            private double valueAtTime(long ticks, double lVal, long lTicks, double rVal, long rTicks)
            {
                return lVal + (ticks - lTicks) * (rVal - lVal) / (rTicks - lTicks);
            }

            public static readonly IntersectFunction Instance = new IntersectFunction();
        }
    }
}
