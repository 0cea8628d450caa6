/*
 * Evaluates infix arithmetic step by step in the shunting-yard manner: callers push numbers with
 * AddArgument and operators with AddOperator, mark groups with OpenBracket and CloseBracket, then
 * call PrepareResult or GetResult. Operands and operators live on two separate stacks, and each
 * operator applies itself by popping its operands from the argument stack and pushing its result
 * back. Clear resets both stacks between expressions.
 */
using System.Collections.Generic;

namespace DalleZo.Utility
{
    public class EvaluationStack
    {
        public EvaluationStack()
        {
        }

        public void Clear()
        {
            myArgumentStack.Clear();
            myOperatorStack.Clear();
        }

        public void AddArgument(double arg)
        {
            myArgumentStack.Push(arg);
        }

        /// <summary>
        /// Before pushing op, applies waiting operators of higher priority, or of equal priority
        /// when op is left-associative; for 2-3-4 the second minus first applies 2-3, giving
        /// (2-3)-4 = -5, while 2^3^2 keeps both powers stacked and yields 2^9 = 512. If an Apply
        /// fails, that operator stays on the stack and false is returned.
        /// </summary>
        public bool AddOperator(IOperator op)
        {
            while (myOperatorStack.Count > 0)
            {
                IOperator curOp = (IOperator)myOperatorStack.Peek();

                bool precedenceFlagIsLower = op.IsRightAssociative ? curOp.Priority > op.Priority
                    : curOp.Priority >= op.Priority;

                if (!precedenceFlagIsLower)
                    break;

                if (!curOp.Apply(myArgumentStack))
                    return false;

                myOperatorStack.Pop();
            }

            myOperatorStack.Push(op);
            return true;
        }

        public void OpenBracket()
        {
            // The marker's priority of -1 stops AddOperator from popping past it.
            myOperatorStack.Push(new OpenBracketOperator());
        }

        /// <summary>
        /// Applies operators down to the nearest open bracket and removes that bracket; false means
        /// no open bracket was found or an operator could not be applied.
        /// </summary>
        public bool CloseBracket()
        {
            while (myOperatorStack.Count > 0)
            {
                IOperator curOp = (IOperator)myOperatorStack.Pop();

                if (curOp is OpenBracketOperator)
                    return true;

                // As in AddOperator and PrepareResult, a failed Apply makes the caller get false.
                if (!curOp.Apply(myArgumentStack))
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Applies every remaining operator; a leftover open bracket fails its Apply, so an
        /// unclosed bracket makes this return false.
        /// </summary>
        public bool PrepareResult()
        {
            while (myOperatorStack.Count > 0)
            {
                IOperator curOp = (IOperator)myOperatorStack.Pop();
                
                if (!curOp.Apply(myArgumentStack))
                    return false;
            }
            return IsResultReady();
        }

        public bool IsResultReady()
        {
            return myArgumentStack.Count == 1 && myOperatorStack.Count == 0;
        }

        public object GetResult()
        {
            if (PrepareResult())
            {
                return myArgumentStack.Peek();
            }
            return null;
        }

        class OpenBracketOperator : IOperator
        {
            public bool IsRightAssociative
            {
                get
                { return false; }
            }

            public int Priority
            {
                get
                { return -1; }
            }

            public bool Apply(System.Collections.Stack valueStack)
            {
                return false;
            }
        }

        private System.Collections.Stack myArgumentStack = new System.Collections.Stack();
        private System.Collections.Stack myOperatorStack = new System.Collections.Stack();
  }
}
