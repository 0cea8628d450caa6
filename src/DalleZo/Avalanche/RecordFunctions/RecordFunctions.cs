/*
 * Turns parsed expression pieces into data-source objects: symbol tokens, charts, booleans and
 * record sources become record or boolean sources, and operator symbols such as "+", ">" and "AND"
 * are tied by attribute to methods that build wrapper sources around their operands. Apart from
 * UnaryPlus, each method that takes a data source follows one ownership pattern: it constructs the
 * wrapper from the operand references it was handed, then calls DecrementRefCount on those
 * operands, so a call consumes its inputs and returns one new reference. The numeric and boolean
 * work is done by small serializable compute-function classes. The stateless ones are shared as
 * static instances, and the ones holding a constant are built with that constant. The aggregation
 * modifiers such as DAILY pass a finder and an Aggregation value through one helper that rewrites
 * only FunctionCollection finders.
 */
using System;
using DalleZo.Avalanche.BooleanExpressions;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using FunctionFinder = DalleZo.Avalanche.Expressions.FunctionFinder;
using FunctionCollection = DalleZo.Avalanche.Expressions.FunctionCollection;

namespace DalleZo.Avalanche.RecordFunctions
{
    /// <summary>
    /// Public methods carry attributes naming the expression function or operator they implement.
    /// Several share one name: for example, three methods are tagged "&gt;", differing only in
    /// whether each side is a RecordDataSource or a double.
    /// </summary>
    public class RecordFunctions
    {
        /// <summary>
        /// Read only by Convert1 and Convert2, to bind symbol names to record sources.
        /// </summary>
        private readonly Kit myKit;

        public RecordFunctions(Kit kit)
        {
            // kit is checked with Param.NotNull before it is stored, so the symbol conversions use
            // myKit without a check of their own.
            DalleZo.Utility.Param.NotNull(kit);

            myKit = kit;
        }

        /// <summary>
        /// Shared body of the aggregation modifiers. Only a FunctionCollection is rewritten, by
        /// asking RecordExpressionCreator for a version of its functions tied to ag. Any other
        /// finder comes back unchanged.
        /// </summary>
        private FunctionFinder AggregationModifierImpl(FunctionFinder finder, Aggregation ag)
        {
            // A null finder also fails this type test, so null is returned as is rather than
            // raising an error here.
            if (!(finder is FunctionCollection))
            {
                return finder;
            }

            // The type test above guarantees that this as-cast yields a non-null collection.
            return RecordExpressionCreator.GetAggregationModifierExpressionFunctions(finder as FunctionCollection, ag);
        }


        /// <summary>
        /// Override one or more expression function name to TICK
        /// </summary>
        /// <param name="finder">Indicates to user, defines arguments and/or return value of the function</param>
        /// <returns>The input overridden for this special function, used internally</returns>
        [OverrideFunctionName("TICK")]
        [AggregationModifier]
        [FunctionDisplayName("Tick")]
        public FunctionFinder Tick(FunctionFinder finder)
        {
            // Tick, Daily, Weekly, Monthly, Quarterly, Semiannually and Annually differ only in
            // the fixed Aggregation value they pass to the helper.
            return AggregationModifierImpl(finder, Aggregation.Tick);
        }

        /// <summary>
        /// override expression function name to DAILY
        /// </summary>
        [OverrideFunctionName("DAILY")]
        [FunctionDisplayName("Daily")]
        [AggregationModifier]
        public FunctionFinder Daily(FunctionFinder finder)
        {
            return AggregationModifierImpl(finder, Aggregation.Daily);
        }

        /// <summary>
        /// override expression function name to WEEKLY
        /// </summary>
        [OverrideFunctionName("WEEKLY")]
        [AggregationModifier]
        [FunctionDisplayName("Weekly")]
        public FunctionFinder Weekly(FunctionFinder finder)
        {
            return AggregationModifierImpl(finder, Aggregation.Weekly);
        }

        /// <summary>
        /// override expression function name to MONTHLY
        /// </summary>
        [AggregationModifier]
        [OverrideFunctionName("MONTHLY")]
        [FunctionDisplayName("Monthly")]
        public FunctionFinder Monthly(FunctionFinder finder)
        {
            return AggregationModifierImpl(finder, Aggregation.Monthly);
        }

        /// <summary>
        /// override expression function name to QUARTERLY
        /// </summary>
        [AggregationModifier]
        [FunctionDisplayName("Quarterly")]
        [OverrideFunctionName("QUARTERLY")]
        public FunctionFinder Quarterly(FunctionFinder finder)
        {
            return AggregationModifierImpl(finder, Aggregation.Quarterly);
        }

        /// <summary>
        /// override expression function name to SEMIANNUALLY
        /// </summary>
        [AggregationModifier]
        [FunctionDisplayName("Semiannually")]
        [OverrideFunctionName("SEMIANNUALLY")]
        public FunctionFinder Semiannually(FunctionFinder finder)
        {
            return AggregationModifierImpl(finder, Aggregation.Semiannually);
        }

        /// <summary>
        /// override expression function name to ANNUALLY
        /// </summary>
        [FunctionDisplayName("Annually")]
        [AggregationModifier]
        [OverrideFunctionName("ANNUALLY")]
        public FunctionFinder Annually(FunctionFinder finder)
        {
            return AggregationModifierImpl(finder, Aggregation.Annually);
        }

        /// <summary>
        /// override expression function name to INTRADAY
        /// </summary>
        [OverrideFunctionName("INTRADAY")]
        [AggregationModifier]
        [FunctionDisplayName("Intraday")]
        public FunctionFinder Intraday(FunctionFinder finder, int minutes)
        {
            // Unlike the fixed modifiers, INTRADAY takes a bar length. Intraday(finder, 15) builds
            // Aggregation(AggregationType.Intraday, 15), and minutes is passed on without any
            // range check here.
            Aggregation runAgg = new Aggregation(AggregationType.Intraday, minutes);
            return AggregationModifierImpl(finder, runAgg);
        }

        /// <summary>
        /// In an expression, SomeSymbolName token will implicitly define a SymbolBoundRecordDataSource
        /// </summary>
        [ImplicitConversion]
        public SymbolBoundRecordDataSource Convert1(SymbolToken t)
        {
            // The token's raw text becomes the symbol name, and the new source is bound to it
            // through myKit. The caller receives that new source's reference.
            SymbolName sym = new SymbolName(t.Value);
            return new SymbolBoundRecordDataSource(myKit, sym);
        }

        /// <summary>
        /// in an expression, SomeSymbolName token will implicitly define a RecordWithFieldDataSource
        /// </summary>
        [ImplicitConversion]
        public RecordWithFieldDataSource Convert2(SymbolToken t)
        {
            // Performs the same binding as Convert1, then narrows the record to its LAST field, so
            // a bare symbol used where a single value is wanted reads its last value.
            SymbolName sym = new SymbolName(t.Value);
            RecordDataSource rds = new SymbolBoundRecordDataSource(myKit, sym);
            RecordWithFieldDataSource result = new RecordWithFieldDataSource(rds, StandardRecordFields.LAST);
            // The intermediate symbol source is needed only inside the wrapper. This method's
            // reference to it is dropped once the wrapper exists, leaving the returned wrapper as
            // the only object here that refers to it.
            rds.DecrementRefCount();
            return result;
        }

        /// <summary>
        /// in an expression, SomeRecordDataSource token will implicitly define a RecordWithFieldDataSource("Last")
        /// </summary>
        [ImplicitConversion]
        public RecordWithFieldDataSource Convert(RecordDataSource ds)
        {
            // Any record source used where one value is expected is narrowed to
            // StandardRecordFields.LAST.
            RecordWithFieldDataSource result = new RecordWithFieldDataSource(ds, StandardRecordFields.LAST);
            // Consumes the caller's reference, following the pattern used throughout the class.
            ds.DecrementRefCount();

            return result;
        }

        /// <summary>
        /// Implicit conversion for booleans
        /// </summary>
        [ImplicitConversion]
        public BooleanConstantDataSource Convert(bool val)
        {
            // No reference is released here, since a bool carries none; a new constant source is
            // created for each value.
            return new BooleanConstantDataSource(val);
        }

        /// <summary>
        /// In an expression, new charts will also implicitly defines record data sources
        /// </summary>
        [ImplicitConversion]
        public ChartDataSourceBasedRecordDataSource Convert(ChartDataSource cds)
        {
            // Adapts a chart source into a record source. The chart's incoming reference is
            // released only after the adapter has been made.
            ChartDataSourceBasedRecordDataSource result = new ChartDataSourceBasedRecordDataSource(cds);
            cds.DecrementRefCount();
            return result;
        }

        /// <summary>
        /// Converts a chart-plus-field reference into a record source by rebuilding it as a chart
        /// expression.
        /// </summary>
        [ImplicitConversion]
        public ChartDataSourceBasedRecordDataSource Convert(ChartDataSourceAndField dsaf)
        {
            // The result of GetDataSource is released below, so this method treats it as a
            // reference it owns.
            ChartDataSource cds = dsaf.GetDataSource();
            // The field is re-entered as a formula by prefixing "=". For example, a name entered
            // as Close becomes the text "=Close", evaluated against cds.
            ChartDataSource cds2 = new ExpressionChartDataSource(cds, "="+dsaf.GetNameAsEntered());
            // Three references are released in total: the underlying chart, the field wrapper,
            // and, after wrapping, the intermediate expression source cds2. Only result leaves
            // this method.
            cds.DecrementRefCount();
            dsaf.DecrementRefCount();
            ChartDataSourceBasedRecordDataSource result = new ChartDataSourceBasedRecordDataSource(cds2);
            cds2.DecrementRefCount();
            return result;
        }

        /// <summary>
        /// For changing the output format
        /// </summary>
        [OverrideFunctionName(",")]
        public RecordDataSource OverrideFormatDef(RecordDataSource o, int decimalPlaces)
        {
            // Wraps o with decimalPlaces as an override of its format definition; the values
            // themselves still come from o.
            RecordDataSource result = new FormatDefOverrideRecordDataSource(o, decimalPlaces);
            o.DecrementRefCount();
            return result;
        }
        
        [OverrideFunctionName("+")]
        public RecordDataSource Add(RecordDataSource o1, RecordDataSource o2)
        {
            // Both operands go into one binary wrapper together with the '+' symbol and the shared
            // two-value AddFunction. Both incoming references are then consumed.
            RecordDataSource result = new BinaryOperationResultRecordDataSource(o1, o2, '+', AddFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return result;
        }

        /// <summary>
        /// Stateless single-value function: Compute returns values[0] unchanged.
        /// </summary>
        [Serializable]
        internal class PlusFunction : RecordComputeFunction
        {
            public double Compute(double[] values)
            {
                return values[0];
            }

            /// <summary>
            /// One shared instance is enough because the class has no fields.
            /// </summary>
            public static readonly PlusFunction Instance = new PlusFunction();
        }

        [OverrideFunctionName("-")]
        public RecordDataSource Subtract(RecordDataSource o1, RecordDataSource o2)
        {
            RecordDataSource result = new BinaryOperationResultRecordDataSource(o1, o2, '-', SubtractFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return result;
        }

        /// <summary>
        /// Negates a single value, so 4 becomes -4.
        /// </summary>
        [Serializable]
        internal class MinusFunction : RecordComputeFunction
        {
            public double Compute(double[] values)
            {
                return -values[0];
            }

            /// <summary>
            /// Shared for the same reason as PlusFunction.Instance.
            /// </summary>
            public static readonly MinusFunction Instance = new MinusFunction(); 
        }

        [OverrideFunctionName("*")]
        public RecordDataSource Multiply(RecordDataSource o1, RecordDataSource o2)
        {
            RecordDataSource result = new BinaryOperationResultRecordDataSource(o1, o2, '*', MultiplyFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName("/")]
        public RecordDataSource Divide(RecordDataSource o1, RecordDataSource o2)
        {
            // Uses plain double division; see DivideFunction for zero divisors.
            RecordDataSource result = new BinaryOperationResultRecordDataSource(o1, o2, '/', DivideFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return result;
        }

        /// <summary>
        /// The source-and-constant overloads use BinaryOperationResultRecordDataSource2 with a
        /// compute function that already holds d. A ParameterPosition records where d sat in the
        /// call: Right here, Left in the mirrored overload.
        /// </summary>
        [OverrideFunctionName("+")]
        public RecordDataSource Add(RecordDataSource o, double d)
        {
            RecordDataSource result = new BinaryOperationResultRecordDataSource2(o, d, '+', new AddConstantFunction(d), ParameterPosition.Right);
            o.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName("+")]
        public RecordDataSource Add(double d, RecordDataSource o)
        {
            // Addition commutes, so the same AddConstantFunction serves both orders, and d + o and
            // o + d give the same number.
            RecordDataSource result = new BinaryOperationResultRecordDataSource2(o, d, '+', new AddConstantFunction(d), ParameterPosition.Left);
            o.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName("-")]
        public RecordDataSource Subtract(RecordDataSource o, double d)
        {
            // Order matters for subtraction. o - 10 uses SubtractConstantFunction, so a value of 3
            // gives 3 - 10 = -7. The overload 10 - o below uses SubtractFromConstantFunction, so 3
            // gives 10 - 3 = 7.
            RecordDataSource result = new BinaryOperationResultRecordDataSource2(o, d, '-', new SubtractConstantFunction(d), ParameterPosition.Right);
            o.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName("-")]
        public RecordDataSource Subtract(double d, RecordDataSource o)
        {
            RecordDataSource result = new BinaryOperationResultRecordDataSource2(o, d, '-', new SubtractFromConstantFunction(d), ParameterPosition.Left);
            o.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName("*")]
        public RecordDataSource Multiply(RecordDataSource o, double d)
        {
            RecordDataSource result = new BinaryOperationResultRecordDataSource2(o, d, '*', new MultiplyByConstantFunction(d), ParameterPosition.Right);
            o.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName("*")]
        public RecordDataSource Multiply(double d, RecordDataSource o)
        {
            // Multiplication commutes, so MultiplyByConstantFunction is reused when the constant
            // is on the left.
            RecordDataSource result = new BinaryOperationResultRecordDataSource2(o, d, '*', new MultiplyByConstantFunction(d), ParameterPosition.Left);
            o.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName("/")]
        public RecordDataSource Divide(RecordDataSource o, double d)
        {
            // o / 4 with a value of 8 gives 8 / 4 = 2 through DivideByConstantFunction.
            RecordDataSource result = new BinaryOperationResultRecordDataSource2(o, d, '/', new DivideByConstantFunction(d), ParameterPosition.Right);
            o.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName("/")]
        public RecordDataSource Divide(double d, RecordDataSource o)
        {
            // d / o uses DivideConstantFunction, so 4 / o with a value of 8 gives 4 / 8 = 0.5.
            RecordDataSource result = new BinaryOperationResultRecordDataSource2(o, d, '/', new DivideConstantFunction(d), ParameterPosition.Left);
            o.DecrementRefCount();
            return result;
        }

        /// <summary>
        /// The two-operand arithmetic functions read values[0] as the left operand and values[1] as
        /// the right one; this order matters for SubtractFunction and DivideFunction.
        /// </summary>
        [Serializable]
        internal class AddFunction : RecordComputeFunction
        {
            public double Compute(double[] values)
            {
                return values[0] + values[1];
            }

            public static readonly AddFunction Instance = new AddFunction();
        }

        [Serializable]
        internal class SubtractFunction : RecordComputeFunction
        {
            public double Compute(double[] values)
            {
                // 5 - 2 gives 3, while the same entries in swapped positions would give -3.
                return values[0] - values[1];
            }

            public static readonly SubtractFunction Instance = new SubtractFunction();
        }

        [Serializable]
        internal class MultiplyFunction : RecordComputeFunction
        {
            public double Compute(double[] values)
            {
                return values[0] * values[1];
            }

            public static readonly MultiplyFunction Instance = new MultiplyFunction();
        }

        [Serializable]
        internal class DivideFunction : RecordComputeFunction
        {
            public double Compute(double[] values)
            {
                // Double division raises no exception on a zero divisor: 1 / 0 gives positive
                // infinity, and 0 / 0 gives NaN.
                return values[0] / values[1];
            }

            public static readonly DivideFunction Instance = new DivideFunction();
        }

        [Serializable]
        internal class AddConstantFunction : RecordComputeFunction
        {
            /// <summary>
            /// Fixed when the expression is built, and reused by every Compute call.
            /// </summary>
            private readonly double myConstant;

            public AddConstantFunction(double constant)
            {
                myConstant = constant;
            }

            public double Compute(double[] values)
            {
                return values[0] + myConstant;
            }
        }

        [Serializable]
        internal class SubtractConstantFunction : RecordComputeFunction
        {
            private readonly double myConstant;

            public SubtractConstantFunction(double constant)
            {
                myConstant = constant;
            }

            public double Compute(double[] values)
            {
                return values[0] - myConstant;
            }
        }

        [Serializable]
        internal class SubtractFromConstantFunction : RecordComputeFunction
        {
            private readonly double myConstant;

            public SubtractFromConstantFunction(double constant)
            {
                myConstant = constant;
            }

            public double Compute(double[] values)
            {
                // Here the constant is on the left, so a constant of 10 and a value of 3 give 10 -
                // 3 = 7.
                return myConstant - values[0];
            }
        }

        [Serializable]
        internal class MultiplyByConstantFunction : RecordComputeFunction
        {
            private readonly double myConstant;

            public MultiplyByConstantFunction(double constant)
            {
                myConstant = constant;
            }

            public double Compute(double[] values)
            {
                return values[0] * myConstant;
            }
        }

        [Serializable]
        internal class DivideByConstantFunction : RecordComputeFunction
        {
            private readonly double myConstant;

            public DivideByConstantFunction(double constant)
            {
                myConstant = constant;
            }

            public double Compute(double[] values)
            {
                // A zero constant gives infinity or NaN under double rules rather than an
                // exception.
                return values[0] / myConstant;
            }
        }

        [Serializable]
        internal class DivideConstantFunction : RecordComputeFunction
        {
            private readonly double myConstant;

            public DivideConstantFunction(double constant)
            {
                myConstant = constant;
            }

            public double Compute(double[] values)
            {
                // Here the value is the divisor, so a value of zero gives infinity or NaN.
                return myConstant / values[0];
            }
        }

        /// <summary>
        /// Unary plus
        /// </summary>
        [OverrideFunctionName("+")]
        public RecordDataSource UnaryPlus(RecordDataSource o)
        {
            // Returns the same object without touching its count. The caller's reference passes
            // straight through, rather than being consumed and replaced as the other operators do.
            return o;
        }

        /// <summary>
        /// Unary minus
        /// </summary>
        [OverrideFunctionName("-")]
        public RecordDataSource UnaryMinus(RecordDataSource o)
        {
            // Unary minus gets a wrapper of its own rather than being built as a subtraction from
            // a constant.
            RecordDataSource result = new UnaryMinusResultRecordDataSource(o);
            o.DecrementRefCount();
            return result;
        }

        /// <summary>
        /// Implicit
        /// </summary>
        [OverrideFunctionName("()")]
        public RecordDataSource Parenthesis(RecordDataSource o)
        {
            // Grouping produces a wrapper node of its own around o.
            RecordDataSource result = new ParenthesisRecordDataSource(o);
            o.DecrementRefCount();
            return result;
        }


        [OverrideFunctionName(".")]
        public RecordDataSource FieldAccess(RecordDataSource src, IdentifierToken field)
        {
            // The identifier text is used for both name arguments of RecordField, and the field is
            // typed as Price, so src.High asks for a field called High.
            RecordDataSource result = new RecordWithFieldDataSource(src, new RecordField(field.Value, field.Value, typeof(Price)));
            src.DecrementRefCount();
            return result;
        }

        /// <summary>
        /// Greater-than comparison
        /// </summary>
        [OverrideFunctionName(">")]
        public BooleanDataSource GreaterThan(RecordDataSource o1, RecordDataSource o2)
        {
            // A comparison between two sources builds a boolean source from the operator text ">"
            // and GreaterThanFunction.
            BooleanDataSource result = new RecordBinaryOperationResultBooleanDataSource(o1, o2, ">", GreaterThanFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName(">")]
        public BooleanDataSource GreaterThan(RecordDataSource o, double d)
        {
            // A comparison with a constant reuses the two-value function rather than one that
            // holds a constant. d is handed to the wrapper along with a ParameterPosition: Right
            // for o > d, Left for d > o.
            BooleanDataSource result = new RecordBinaryOperationResultBooleanDataSource2(o, d, ">", GreaterThanFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName(">")]
        public BooleanDataSource GreaterThan(double d, RecordDataSource o)
        {
            BooleanDataSource result = new RecordBinaryOperationResultBooleanDataSource2(o, d, ">", GreaterThanFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            return result;
        }

        /// <summary>
        /// Returns false whenever either value fails Value.IsDefined, so an undefined input makes
        /// both x &gt; y and x &lt;= y false.
        /// </summary>
        [Serializable]
        internal class GreaterThanFunction : BooleanComputeFunctionDoubleParams
        {
            public bool Compute(double[] values)
            {
                if(!(Value.IsDefined(values[0]) && Value.IsDefined(values[1])))
                {
                    return false;
                }
                return values[0] > values[1];
            }

            public static readonly GreaterThanFunction Instance = new GreaterThanFunction();
        }

        /// <summary>
        /// Holds the constant itself and checks only values[0]. With a constant of 5, a value of 7
        /// gives true and an undefined value gives false.
        /// </summary>
        [Serializable]
        internal class GreaterThanConstantFunction : BooleanComputeFunctionDoubleParams
        {
            private readonly double myConstant;

            public GreaterThanConstantFunction(double constant)
            {
                myConstant = constant;
            }

            public bool Compute(double[] values)
            {
                if (!(Value.IsDefined(values[0])))
                {
                    return false;
                }
                return values[0] > myConstant;
            }
        }

        [OverrideFunctionName(">=")]
        public BooleanDataSource GreaterThanOrEqualTo(RecordDataSource o1, RecordDataSource o2)
        {
            BooleanDataSource result = new RecordBinaryOperationResultBooleanDataSource(o1, o2, ">=", GreaterThanOrEqualToFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName(">=")]
        public BooleanDataSource GreaterThanOrEqualTo(RecordDataSource o, double d)
        {
            BooleanDataSource result = new RecordBinaryOperationResultBooleanDataSource2(o, d, ">=", GreaterThanOrEqualToFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName(">=")]
        public BooleanDataSource GreaterThanOrEqualTo(double d, RecordDataSource o)
        {
            BooleanDataSource result = new RecordBinaryOperationResultBooleanDataSource2(o, d, ">=", GreaterThanOrEqualToFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            return result;
        }

        /// <summary>
        /// Applies the same undefined-input rule as GreaterThanFunction: such input yields false,
        /// not true.
        /// </summary>
        [Serializable]
        internal class GreaterThanOrEqualToFunction : BooleanComputeFunctionDoubleParams
        {
            public bool Compute(double[] values)
            {
                if (!(Value.IsDefined(values[0]) && Value.IsDefined(values[1])))
                {
                    return false;
                }
                return values[0] >= values[1];
            }

            public static readonly GreaterThanOrEqualToFunction Instance = new GreaterThanOrEqualToFunction();
        }

        [OverrideFunctionName("<")]
        public BooleanDataSource LessThan(RecordDataSource o1, RecordDataSource o2)
        {
            BooleanDataSource result = new RecordBinaryOperationResultBooleanDataSource(o1, o2, "<", LessThanFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName("<")]
        public BooleanDataSource LessThan(RecordDataSource o, double d)
        {
            BooleanDataSource result = new RecordBinaryOperationResultBooleanDataSource2(o, d, "<", LessThanFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName("<")]
        public BooleanDataSource LessThan(double d, RecordDataSource o)
        {
            BooleanDataSource result = new RecordBinaryOperationResultBooleanDataSource2(o, d, "<", LessThanFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            return result;
        }

        [Serializable]
        internal class LessThanFunction : BooleanComputeFunctionDoubleParams
        {
            public bool Compute(double[] values)
            {
                if (!(Value.IsDefined(values[0]) && Value.IsDefined(values[1])))
                {
                    return false;
                }
                return values[0] < values[1];
            }

            public static readonly LessThanFunction Instance = new LessThanFunction();
        }

        [OverrideFunctionName("<=")]
        public BooleanDataSource LessThanOrEqualTo(RecordDataSource o1, RecordDataSource o2)
        {
            BooleanDataSource result = new RecordBinaryOperationResultBooleanDataSource(o1, o2, "<=", LessThanOrEqualToFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName("<=")]
        public BooleanDataSource LessThanOrEqualTo(RecordDataSource o, double d)
        {
            BooleanDataSource result = new RecordBinaryOperationResultBooleanDataSource2(o, d, "<=", LessThanOrEqualToFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName("<=")]
        public BooleanDataSource LessThanOrEqualTo(double d, RecordDataSource o)
        {
            BooleanDataSource result = new RecordBinaryOperationResultBooleanDataSource2(o, d, "<=", LessThanOrEqualToFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            return result;
        }

        [Serializable]
        internal class LessThanOrEqualToFunction : BooleanComputeFunctionDoubleParams
        {
            public bool Compute(double[] values)
            {
                if (!(Value.IsDefined(values[0]) && Value.IsDefined(values[1])))
                {
                    return false;
                }
                return values[0] <= values[1];
            }

            public static readonly LessThanOrEqualToFunction Instance = new LessThanOrEqualToFunction();
        }

        [OverrideFunctionName("=")]
        public BooleanDataSource EqualTo(RecordDataSource o1, RecordDataSource o2)
        {
            BooleanDataSource result = new RecordBinaryOperationResultBooleanDataSource(o1, o2, "=", EqualToFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName("=")]
        public BooleanDataSource EqualTo(RecordDataSource o, double d)
        {
            BooleanDataSource result = new RecordBinaryOperationResultBooleanDataSource2(o, d, "=", EqualToFunction.Instance, ParameterPosition.Right);
            o.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName("=")]
        public BooleanDataSource EqualTo(double d, RecordDataSource o)
        {
            BooleanDataSource result = new RecordBinaryOperationResultBooleanDataSource2(o, d, "=", EqualToFunction.Instance, ParameterPosition.Left);
            o.DecrementRefCount();
            return result;
        }

        [Serializable]
        internal class EqualToFunction : BooleanComputeFunctionDoubleParams
        {
            public bool Compute(double[] values)
            {
                // Even "=" returns false for an undefined input, so an undefined value never
                // compares equal to itself.
                if (!(Value.IsDefined(values[0]) && Value.IsDefined(values[1])))
                {
                    return false;
                }
                // Uses exact double equality: 0.1 + 0.2 = 0.3 compares false, because the sum is
                // 0.30000000000000004.
                return values[0] == values[1];
            }

            public static readonly EqualToFunction Instance = new EqualToFunction();
        }

        /// <summary>
        /// The logical operators take boolean sources, so comparisons can be combined, as in (a
        /// &gt; 1) AND (b &lt; 2).
        /// </summary>
        [OverrideFunctionName("AND")]
        public BooleanDataSource And(BooleanDataSource o1, BooleanDataSource o2)
        {
            BooleanDataSource result = new BinaryOperationResultBooleanDataSource(o1, o2, "AND", AndFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return result;
        }

        [Serializable]
        internal class AndFunction : BooleanComputeFunctionBooleanParams
        {
            public bool Compute(bool[] values)
            {
                // Both inputs arrive in the array already evaluated, so && here only decides the
                // result and skips no computation.
                return values[0] && values[1];
            }

            public static readonly AndFunction Instance = new AndFunction();
        }

        [OverrideFunctionName("OR")]
        public BooleanDataSource Or(BooleanDataSource o1, BooleanDataSource o2)
        {
            BooleanDataSource result = new BinaryOperationResultBooleanDataSource(o1, o2, "OR", OrFunction.Instance);
            o1.DecrementRefCount();
            o2.DecrementRefCount();
            return result;
        }

        [Serializable]
        internal class OrFunction : BooleanComputeFunctionBooleanParams
        {
            public bool Compute(bool[] values)
            {
                // As with AndFunction, both values are already computed before this runs.
                return values[0] || values[1];
            }

            public static readonly OrFunction Instance = new OrFunction();
        }

        [OverrideFunctionName("NOT")]
        public BooleanDataSource Not(BooleanDataSource o)
        {
            // NOT wraps its input in a dedicated unary node and consumes the incoming reference.
            BooleanDataSource result = new UnaryNotResultBooleanDataSource(o);
            o.DecrementRefCount();
            return result;
        }

        [OverrideFunctionName("()")]
        public BooleanDataSource Parenthesis(BooleanDataSource o)
        {
            // Mirrors the record Parenthesis overload. Which overload applies depends on whether
            // the operand is a RecordDataSource or a BooleanDataSource.
            BooleanDataSource result = new ParenthesisBooleanDataSource(o);
            o.DecrementRefCount();
            return result;
        }

    }
}
