/*
 * Implements the arithmetic operators the evaluation stack applies: two abstract bases pop one or
 * two doubles from the argument stack, let a subclass compute, and push the result, while
 * OperatorRepository maps an operator character to a shared instance with a fixed priority.
 * Priorities run from 1 for addition and subtraction, 2 for multiplication and division and 3 for
 * right-associative power, to 4 for the sign operators.
 */
using System;
using System.Collections.Generic;

namespace DalleZo.Utility
{
    public abstract class BinaryInfixDoubleOperatorBase : IOperator
    {
        public BinaryInfixDoubleOperatorBase(int priority, bool isRightAssociative)
        {
            myPriority = priority;
            myIsRightAssociative = isRightAssociative;
        }

        /// <summary>
        /// The top of the stack is the right operand, so for 7-2 arg2 is 2 and arg1 is 7, giving 5;
        /// with fewer than two values nothing is popped and false signals a malformed expression.
        /// </summary>
        public bool Apply(System.Collections.Stack argStack)
        {
            if (argStack.Count < 2)
                return false;

            object arg2 = argStack.Pop();
            object arg1 = argStack.Pop();

            // Values are unboxed as double, so the argument stack must hold only boxed doubles;
            // anything else throws InvalidCastException.
            double nrArg1 = (double)arg1;
            double nrArg2 = (double)arg2;

            argStack.Push(Calculate(nrArg1, nrArg2));
            return true;
        }

        public int Priority
        {
            get
            { return myPriority; }
        }

        public bool IsRightAssociative
        {
            get
            { return myIsRightAssociative; }
        }

        /// <summary>
        /// Receives operands in source order, left then right.
        /// </summary>
        protected abstract double Calculate(double arg1, double arg2);

        private int myPriority;
        private bool myIsRightAssociative;
    }

    public abstract class UnaryPrefixDoubleOperatorBase : IOperator
    {
        public UnaryPrefixDoubleOperatorBase(int priority)
        {
            myPriority = priority;
        }

        /// <summary>
        /// Needs one value; the operand is replaced on the stack by its result.
        /// </summary>
        public bool Apply(System.Collections.Stack argStack)
        {
            if (argStack.Count < 1)
                return false;

            object arg = argStack.Pop();

            double nrArg = (double)arg;

            argStack.Push(Calculate(nrArg));
            return true;
        }

        public int Priority
        {
            get
            { return myPriority; }
        }

        public bool IsRightAssociative
        {
            get
            { return false; }
        }

        protected abstract double Calculate(double arg);

        private int myPriority;
    }

    public class OperatorRepository
    {
        public class AddOperator : BinaryInfixDoubleOperatorBase
        {
            public AddOperator(int priority)
                : base(priority, false)
            { }

            protected override double Calculate(double arg1, double arg2)
            {
                return arg1 + arg2;
            }
        }

        public class SubtractOperator : BinaryInfixDoubleOperatorBase
        {
            public SubtractOperator(int priority)
                : base(priority, false)
            { }

            protected override double Calculate(double arg1, double arg2)
            {
                return arg1 - arg2;
            }
        }

        public class MultiplyOperator : BinaryInfixDoubleOperatorBase
        {
            public MultiplyOperator(int priority)
                : base(priority, false)
            { }

            protected override double Calculate(double arg1, double arg2)
            {
                return arg1 * arg2;
            }
        }

        public class DivideOperator : BinaryInfixDoubleOperatorBase
        {
            public DivideOperator(int priority)
                : base(priority, false)
            { }

            protected override double Calculate(double arg1, double arg2)
            {
                // Division follows IEEE double rules, so dividing by zero yields infinity or NaN
                // instead of throwing.
                return arg1 / arg2;
            }
        }

        public class PowerOperator : BinaryInfixDoubleOperatorBase
        {
            /// <summary>
            /// Passing true makes ^ right-associative, so 2^3^2 groups as 2^(3^2).
            /// </summary>
            public PowerOperator(int priority)
                : base(priority, true)
            { }

            protected override double Calculate(double arg1, double arg2)
            {
                return Math.Pow(arg1, arg2);
            }
        }

        public class PlusSignOperator : UnaryPrefixDoubleOperatorBase
        {
            public PlusSignOperator(int priority)
                : base(priority)
            {
            }

            protected override double Calculate(double arg)
            {
                return arg;
            }
        }

        public class MinusSignOperator : UnaryPrefixDoubleOperatorBase
        {
            public MinusSignOperator(int priority)
                : base(priority)
            {
            }

            protected override double Calculate(double arg)
            {
                return -arg;
            }
        }

        /// <summary>
        /// Returns null for characters outside + - * / ^, which the evaluator reports as an
        /// internal error.
        /// </summary>
        public static IOperator GetBinaryOperator(char opChar)
        {
            switch (opChar)
            {
                case '+':
                    return ourAddOperator;
                case '-':
                    return ourSubOperator;
                case '*':
                    return ourMulOperator;
                case '/':
                    return ourDivOperator;
                case '^':
                    return ourPowOperator;
            }
            return null;
        }

        public static IOperator GetUnaryOperator(char opChar)
        {
            switch (opChar)
            {
                case '+':
                    return ourPlusSignOperator;
                case '-':
                    return ourMinusSignOperator;
            }
            return null;
        }

        /// <summary>
        /// Instances are shared by every evaluation; they keep no state beyond priority and
        /// associativity.
        /// </summary>
        static IOperator ourAddOperator = new AddOperator(1);
        static IOperator ourSubOperator = new SubtractOperator(1);
        static IOperator ourMulOperator = new MultiplyOperator(2);
        static IOperator ourDivOperator = new DivideOperator(2);
        static IOperator ourPowOperator = new PowerOperator(3);
        /// <summary>
        /// Priority 4 makes a sign bind tighter than power: "-2^2" applies the minus before '^' is
        /// pushed and gives 4, while "2^-1" keeps the minus above '^' and gives 0.5.
        /// </summary>
        static IOperator ourPlusSignOperator = new PlusSignOperator(4);
        static IOperator ourMinusSignOperator = new MinusSignOperator(4);
    }
}
