/*
 * Defines the built-in arithmetic, comparison and boolean operators and an int-to-double
 * conversion as public static methods. It turns them into a shared FunctionCollection once,
 * through ReflectionBasedFunctionFinder.CreateFrom(Type). Each operator symbol comes from
 * OverrideFunctionName, so several methods share a name such as "-" and differ only in the number
 * or types of their parameters. None of the methods keeps any state.
 */
using System;

namespace DalleZo.Avalanche.Expressions
{
    public class StandardIntAndDoubleFunctionsAndConversions
    {
        /// <summary>
        /// Kept private so these methods are reached only through reflection; GetMethods still
        /// finds them because each method is itself public static.
        /// </summary>
        private class StaticFunctions
        {
            // integers

            [OverrideFunctionName("+")]
            public static int Add(int i1, int i2)
            {
                return i1 + i2;
            }

            [OverrideFunctionName("-")]
            public static int Subtract(int i1, int i2)
            {
                return i1 - i2;
            }

            [OverrideFunctionName("*")]
            public static int Multiply(int i1, int i2)
            {
                return i1*i2;
            }

            /// <summary>
            /// Casting the divisor first gives true division: 7 / 2 returns 3.5, not 3, and the
            /// result type is double even for int inputs. Division by zero gives infinity or NaN
            /// instead of an exception.
            /// </summary>
            [OverrideFunctionName("/")]
            public static double Divide(int i1, int i2)
            {
                return i1/((double) i2);
            }

            // doubles

            [OverrideFunctionName("+")]
            public static double Add(double i1, double i2)
            {
                return i1 + i2;
            }

            [OverrideFunctionName("-")]
            public static double Subtract(double i1, double i2)
            {
                return i1 - i2;
            }

            /// <summary>
            /// One-parameter overloads register under the same "-" and "+" names as the binary
            /// ones; the parameter count tells them apart.
            /// </summary>
            [OverrideFunctionName("-")]
            public static double UnaryMinus(double i)
            {
                return -i;
            }

            [OverrideFunctionName("-")]
            public static int UnaryMinus(int i)
            {
                return -i;
            }

            [OverrideFunctionName("+")]
            public static double UnaryPlus(double i)
            {
                return i;
            }

            [OverrideFunctionName("+")]
            public static int UnaryPlus(int i)
            {
                return i;
            }


            [OverrideFunctionName("*")]
            public static double Multiply(double i1, double i2)
            {
                return i1*i2;
            }

            [OverrideFunctionName("/")]
            public static double Divide(double i1, double i2)
            {
                return i1/i2;
            }

            [OverrideFunctionName("^")]
            public static double Power(double i1, double i2)
            {
                return Math.Pow(i1, i2);
            }

            /// <summary>
            /// Computed in double and then truncated: 2 ^ 10 gives 1024, but 2 ^ -1 gives 0.5,
            /// which becomes 0. The declared return type is still double.
            /// </summary>
            [OverrideFunctionName("^")]
            public static double Power(int i1, int i2)
            {
                return (int) Math.Pow(i1, i2);
            }

            [OverrideFunctionName("=")]
            public static bool EqualTo(double i1, double i2)
            {
                // This is an exact comparison, so 0.1 + 0.2 = 0.3 is false because of binary
                // rounding.
                return i1 == i2;
            }

            [OverrideFunctionName("=")]
            public static bool EqualTo(bool i1, bool i2)
            {
                return i1 == i2;
            }

            /// <summary>
            /// The ordering operators are declared only for double operands; there are no int
            /// overloads.
            /// </summary>
            [OverrideFunctionName(">")]
            public static bool GreaterThan(double i1, double i2)
            {
                return i1 > i2;
            }

            [OverrideFunctionName("<")]
            public static bool LessThan(double i1, double i2)
            {
                return i1 < i2;
            }

            [OverrideFunctionName(">=")]
            public static bool GreaterThanOrEqualTo(double i1, double i2)
            {
                return i1 >= i2;
            }

            [OverrideFunctionName("<=")]
            public static bool LessThanOrEqualTo(double i1, double i2)
            {
                return i1 <= i2;
            }

            // boolean (bit) operations

            [OverrideFunctionName("AND")]
            public static bool And(bool i1, bool i2)
            {
                // Both operands arrive as already computed values, so nothing is short-circuited;
                // the if only chooses the result.
                if (i1)
                    return i2;
                else
                    return false;
            }

            [OverrideFunctionName("OR")]
            public static bool Or(bool i1, bool i2)
            {
                if (!i1)
                    return i2;
                else
                    return true;
            }

            [OverrideFunctionName("NOT")]
            public static bool Not(bool i)
            {
                return !i;
            }

            // conversions

            [ImplicitConversion]
            public static double ImplicitConvert(int i)
            {
                // Marked as an implicit conversion, so it becomes an int-to-double converter
                // rather than a callable function.
                return i;
            }


            /// <summary>
            /// Has no attribute, so it registers as an ordinary function named ToInt. The cast
            /// truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
            /// </summary>
            public static int ToInt(double d)
            {
                return (int) d;
            }
        }

        /// <summary>
        /// Built once in the static constructor, before Collection is first read; every read
        /// returns this same instance.
        /// </summary>
        private static readonly FunctionCollection myCollection;

        static StandardIntAndDoubleFunctionsAndConversions()
        {
            myCollection = ReflectionBasedFunctionFinder.CreateFrom(typeof (StaticFunctions));
        }

        public static FunctionCollection Collection
        {
            get { return myCollection; }
        }
    }
}
