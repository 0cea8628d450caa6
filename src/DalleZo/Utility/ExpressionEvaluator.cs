/*
 * Turns an expression string into a numeric result: the Expression setter parses the text into
 * items with ExpressionParser, and Evaluate walks those items in order, feeding numbers, symbol
 * values, brackets and operators into an EvaluationStack. Symbols are recognized by the
 * ISymbolMatcher given to the parser and valued by the ISymbolEvaluator. Failures caught by the
 * checks return null and leave a message readable through LastError. The static helpers evaluate
 * without any symbol support.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Utility
{
    public class ExpressionEvaluator
    {
        public ExpressionEvaluator(ISymbolMatcher symMatcher, ISymbolEvaluator symEvaluator)
        {
            myExpressionParser = new ExpressionParser(symMatcher);
            mySymbolEvaluator = symEvaluator;
        }

        public string Expression
        {
            get
            {
                return myExpression;
            }

            // Setting the text parses it at once, so syntax problems are stored in the item
            // collection's Status and surface only when Evaluate runs.
            set
            {
                myExpression = value;
                myExpressionItems = myExpressionParser.Parse(myExpression);
            }
        }

        public System.Collections.Specialized.StringCollection GetSymbols()
        {
            return myExpressionItems.GetSymbols();
        }

        public object Evaluate(string expression)
        {
            if (!checkParser())
                return null;

            Expression = expression;

            return Evaluate();
        }

        /// <summary>
        /// Needs Expression to have been set first; otherwise the item collection is null and this
        /// returns null with an internal-error message.
        /// </summary>
        public object Evaluate()
        {
            if (!checkExpression())
                return null;

            if (!myExpressionItems.Status)
            {
                myLastErrorText = "Invalid expression - " + myExpressionItems.StatusText;
                return null;
            }

            // The stack is cleared so leftovers from an earlier failed evaluation cannot mix into
            // this one.
            myEvaluationStack.Clear();

            // The items include the trailing EndOfExpression, whose handler already drains the
            // stack; the later PrepareResult then only confirms that one value remains.
            for (int i = 0; i < myExpressionItems.Count; i++)
            {
                if (!ProcessItem(myExpressionItems[i]))
                    return null;
            }

            if (!myEvaluationStack.PrepareResult())
            {
                myLastErrorText = "Error in expression - result not available";
                return null;
            }

            return myEvaluationStack.GetResult();
        }

        public string LastError
        {
            get
            {
                return myLastErrorText;
            }
        }

        private bool ProcessOpenBracket()
        {
            myEvaluationStack.OpenBracket();
            return true;
        }

        /// <summary>
        /// False from CloseBracket means either no open bracket was on the stack or an operator
        /// inside failed; both are reported as an unmatched closing bracket.
        /// </summary>
        private bool ProcessCloseBracket()
        {
            if (!myEvaluationStack.CloseBracket())
            {
                myLastErrorText = "Unmatched closing bracket";
                return false;
            }
            return true;
        }

        private bool ProcessUnaryOperator(string val)
        {
            IOperator op = OperatorRepository.GetUnaryOperator(val[0]);

            if (!hardCheck(op != null, "Internal error - operator not defined"))
                return false;

            if (!softCheck(myEvaluationStack.AddOperator(op), "Error in expression"))
                return false;

            return true;
        }

        private bool ProcessBinaryOperator(string val)
        {
            IOperator op = OperatorRepository.GetBinaryOperator(val[0]);

            if (!hardCheck(op != null, "Internal error - operator not defined"))
                return false;

            if (!softCheck(myEvaluationStack.AddOperator(op), "Error in expression"))
                return false;

            return true;
        }

        /// <summary>
        /// An exception from Double.Parse is not caught here and reaches the caller of Evaluate.
        /// </summary>
        private bool ProcessConstant(string val)
        {
            double d = Double.Parse(val);
            myEvaluationStack.AddArgument(d);
            return true;
        }

        private bool ProcessSymbol(string val)
        {
            if (!hardCheck(mySymbolEvaluator != null, "Internal error - symbol evaluator not defined"))
                return false;
            
            object symVal = mySymbolEvaluator.Evaluate(val);

            if (!softCheck(symVal != null, "Value of symbol '" + val + "' is not available"))
                return false;

            // Only a boxed double passes; a symbol valued as an int or decimal is rejected rather
            // than converted.
            if (!softCheck(symVal.GetType() == typeof(double),"Type of symbol '" + val + "' is not supported in expressions"))
                return false;

            myEvaluationStack.AddArgument((double)symVal);

            return true;
        }

        /// <summary>
        /// An open bracket left on the stack makes PrepareResult fail here, so "(2" ends with
        /// "Unexpected end of expression".
        /// </summary>
        private bool ProcessEndOfExpression()
        {
            if (!myEvaluationStack.PrepareResult())
            {
                myLastErrorText = "Unexpected end of expression";
                return false;
            }
            return true;
        }

        private bool ProcessNotRecognized(string val)
        {
            myLastErrorText = "Not recognized as a part of expression : '" + val + "'";
            return false;
        }

        /// <summary>
        /// ItemType.Operator falls to the default branch, but Parse replaces each Operator item
        /// with a unary or binary one before evaluation.
        /// </summary>
        private bool ProcessItem(ExpressionItem item)
        {
            switch (item.Type)
            {
                case ExpressionItem.ItemType.OpenBracket:
                    return ProcessOpenBracket();
                case ExpressionItem.ItemType.CloseBracket:
                    return ProcessCloseBracket();
                case ExpressionItem.ItemType.UnaryOperator:
                    return ProcessUnaryOperator(item.Value);
                case ExpressionItem.ItemType.BinaryOperator:
                    return ProcessBinaryOperator(item.Value);
                case ExpressionItem.ItemType.Constant:
                    return ProcessConstant(item.Value);
                case ExpressionItem.ItemType.Symbol:
                    return ProcessSymbol(item.Value);
                case ExpressionItem.ItemType.EndOfExpression:
                    return ProcessEndOfExpression();
                case ExpressionItem.ItemType.NotRecognized:
                    return ProcessNotRecognized(item.Value);
                default:
                    return hardCheck(false, "Internal error - Expression item not defined");
            }
        }

        /// <summary>
        /// Stores the message as the error text and hands back the condition, so callers can write
        /// if (!softCheck(...)) return false.
        /// </summary>
        private bool softCheck(bool condition, string message)
        {
            myLastErrorText = message;
            return condition;
        }

        private bool hardCheck(bool condition, string message)
        {
            return softCheck(condition, message);
        }

        private bool checkParser()
        {
            return hardCheck(myExpressionParser != null, "Expression parser not initialized");
        }

        private bool checkExpression()
        {
            return hardCheck(myExpressionItems != null && myExpressionItems.Count > 0, "Internal error - expression was not parsed");
        }

        /// <summary>
        /// With no symbol matcher, letters are never matched as symbols, so only numbers, operators
        /// and brackets evaluate; "2*(3+4)" gives a boxed 14.0 and errText receives LastError.
        /// </summary>
        public static object EvaluateConstantExpression(string expression, out string errText)
        {
            ExpressionEvaluator expEval = new ExpressionEvaluator(null,null);
            object result = expEval.Evaluate(expression);
            errText = expEval.LastError;
            return result;
        }

        public static object EvaluateConstantExpression(string expression)
        {
            ExpressionEvaluator expEval = new ExpressionEvaluator(null, null);
            return expEval.Evaluate(expression);
        }

 
            string myExpression;
            ExpressionParser myExpressionParser;
            ExpressionItemCollection myExpressionItems;
            ISymbolEvaluator mySymbolEvaluator;
            EvaluationStack myEvaluationStack = new EvaluationStack();
            string myLastErrorText = "";
        }


    }
