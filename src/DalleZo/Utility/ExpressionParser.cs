/*
 * Splits expression text into a sequence of typed items and checks their order. Parse repeatedly
 * calls GetNextItem, which tries matchers in a fixed order against the shared Parser cursor,
 * resolves each ambiguous '+' or '-' from the items already gathered, and stops after an end or
 * unrecognized item. SetItemCollectionStatus then checks the first item and every adjacent pair
 * against a table of allowed successions, recording the first problem in the collection. Bracket
 * balance is not checked here; the evaluation stack detects it.
 */
using System;

namespace DalleZo.Utility
{
    public class ExpressionParser
    {
        public ExpressionParser(ISymbolMatcher symMatcher)
        {
            mySymbolMatcher = symMatcher;
        }

        public string StringToParse
        {
            set
            {
                myParser.StringToParse = value;
            }
        }

        /// <summary>
        /// Order matters: symbols come first, so a symbol the matcher accepts wins over brackets,
        /// operators and numbers at that position, and '+' or '-' is taken as an operator before
        /// MatchConstant runs, so "-3" yields a sign operator followed by the constant 3.
        /// </summary>
        public ExpressionItem GetNextItem()
        {
            if (IsEndOfExpression())
                return new ExpressionItem(ExpressionItem.ItemType.EndOfExpression,
                                            "end of expression");

            string matchedValue;

            if((matchedValue = MatchSymbol()) != null)
                return new ExpressionItem(ExpressionItem.ItemType.Symbol, matchedValue);

            if ((matchedValue = MatchOpenBracket()) != null)
                return new ExpressionItem(ExpressionItem.ItemType.OpenBracket, matchedValue);
            
            if ((matchedValue = MatchCloseBracket()) != null)
                return new ExpressionItem(ExpressionItem.ItemType.CloseBracket, matchedValue);
            
            // Characters in both operator sets, '+' and '-', come back as the provisional Operator
            // kind; '*', '/' and '^' go on to the binary match.
            if ((matchedValue = MatchAnyOperator()) != null)
                return new ExpressionItem(ExpressionItem.ItemType.Operator, matchedValue);

            if ((matchedValue = MatchUnaryOperator()) != null)
                return new ExpressionItem(ExpressionItem.ItemType.UnaryOperator, matchedValue);

            if ((matchedValue = MatchBinaryOperator()) != null)
                return new ExpressionItem(ExpressionItem.ItemType.BinaryOperator, matchedValue);

            if ((matchedValue = MatchConstant()) != null)
                return new ExpressionItem(ExpressionItem.ItemType.Constant, matchedValue);

            return new ExpressionItem(ExpressionItem.ItemType.NotRecognized, NotMatchedValue());
        }

        /// <summary>
        /// The returned collection always ends with an EndOfExpression or NotRecognized item, which
        /// is included, so it is never empty; for "3-2" the items are Constant, BinaryOperator,
        /// Constant, EndOfExpression.
        /// </summary>
        public ExpressionItemCollection Parse(string strToParse)
        {
            ExpressionItemCollection itemCollection = new ExpressionItemCollection();
            StringToParse = strToParse;

            ExpressionItem item;
            do
            {
                item = GetNextItem();
                // Resolution looks at the items added so far, so it must happen before this item
                // is added.
                if (item.Type == ExpressionItem.ItemType.Operator)
                    item = ResolveOperator(item, itemCollection);

                itemCollection.Add(item);
            } while (item.Type != ExpressionItem.ItemType.NotRecognized
                && item.Type != ExpressionItem.ItemType.EndOfExpression);

            SetItemCollectionStatus(itemCollection);

            return itemCollection;
        }

        /// <summary>
        /// An empty string yields only EndOfExpression, which fails the first-item check with
        /// "Unexpected : end of expression"; "2+" fails at the pair check with "unexpected 'end of
        /// expression' after '+'".
        /// </summary>
        private void SetItemCollectionStatus(ExpressionItemCollection itemCollection)
        {
            // Indexing item 0 is safe because Parse always adds at least one item.
            if (!IsValidFirstItem(itemCollection[0]))
            {
                itemCollection.Status = false;
                itemCollection.StatusText = "Unexpected : " + itemCollection[0].Value;
                return;
            }

            for (int i = 1; i < itemCollection.Count; i++)
            {
                if (!IsValidNextItem(itemCollection[i-1], itemCollection[i]))
                {
                    itemCollection.Status = false;
                    itemCollection.StatusText = "unexpected '" + itemCollection[i].Value + "' after '" + itemCollection[i-1].Value + "'";
                    return;
                }
            }
            itemCollection.Status = true;
            itemCollection.StatusText = "";
        }

        private bool IsValidFirstItem(ExpressionItem item)
        {
            switch (item.Type)
            {
                case ExpressionItem.ItemType.OpenBracket:
                case ExpressionItem.ItemType.UnaryOperator:
                case ExpressionItem.ItemType.Constant:
                case ExpressionItem.ItemType.Symbol:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Allowed successions: values (constants, symbols) and closing brackets may be followed by
        /// a binary operator, a closing bracket or the end; opening brackets and operators must be
        /// followed by a value, an opening bracket or a sign operator.
        /// </summary>
        private bool IsValidNextItem(ExpressionItem prevItem, ExpressionItem nextItem)
        {
            switch (prevItem.Type)
            {
                case ExpressionItem.ItemType.NotRecognized:
                    return false;
                case ExpressionItem.ItemType.EndOfExpression:
                    return false;
                case ExpressionItem.ItemType.OpenBracket:
                    return nextItem.Type == ExpressionItem.ItemType.Constant
                        || nextItem.Type == ExpressionItem.ItemType.Symbol
                        || nextItem.Type == ExpressionItem.ItemType.UnaryOperator
                        || nextItem.Type == ExpressionItem.ItemType.OpenBracket;
                case ExpressionItem.ItemType.CloseBracket:
                    return nextItem.Type == ExpressionItem.ItemType.BinaryOperator
                        || nextItem.Type == ExpressionItem.ItemType.EndOfExpression
                        || nextItem.Type == ExpressionItem.ItemType.CloseBracket;
                case ExpressionItem.ItemType.BinaryOperator:
                    return nextItem.Type == ExpressionItem.ItemType.Constant
                        || nextItem.Type == ExpressionItem.ItemType.Symbol
                        || nextItem.Type == ExpressionItem.ItemType.OpenBracket
                        || nextItem.Type == ExpressionItem.ItemType.UnaryOperator;
                case ExpressionItem.ItemType.UnaryOperator:
                    return nextItem.Type == ExpressionItem.ItemType.Constant
                        || nextItem.Type == ExpressionItem.ItemType.Symbol
                        || nextItem.Type == ExpressionItem.ItemType.OpenBracket
                        || nextItem.Type == ExpressionItem.ItemType.UnaryOperator;
                case ExpressionItem.ItemType.Constant:
                    return nextItem.Type == ExpressionItem.ItemType.BinaryOperator
                        || nextItem.Type == ExpressionItem.ItemType.EndOfExpression
                        || nextItem.Type == ExpressionItem.ItemType.CloseBracket;
                case ExpressionItem.ItemType.Symbol:
                    return nextItem.Type == ExpressionItem.ItemType.BinaryOperator
                        || nextItem.Type == ExpressionItem.ItemType.EndOfExpression
                        || nextItem.Type == ExpressionItem.ItemType.CloseBracket;
                default:
                    return false;
            }
        }

        /// <summary>
        /// With no items yet, the candidate is judged as the first item.
        /// </summary>
        private bool IsValidNextItem(ExpressionItemCollection curItems, ExpressionItem nextItem)
        {
            if (curItems.Count == 0)
                return IsValidFirstItem(nextItem);
            else
            return IsValidNextItem(curItems[curItems.Count - 1], nextItem);
        }

        private bool IsEndOfExpression()
        {
            return myParser.IsEOS(true);
        }

        /// <summary>
        /// Peeks at most MaxSymbolLength characters, asks the matcher for the longest match in
        /// them, and consumes it only when it is non-empty; null means no symbol at this position.
        /// </summary>
        private string MatchSymbol()
        {
            if (mySymbolMatcher == null)
                return null;

            string inputExpr = myParser.PeekLiteral(mySymbolMatcher.MaxSymbolLength, true);

            if (inputExpr == null)
                return null;

            string longestMatch = mySymbolMatcher.FindLongestMatch(inputExpr);

            if (longestMatch == null)
                return null;

            if (longestMatch.Length == 0)
                return null;

            if (!myParser.SkipLiteral(longestMatch, true, true))
                return null;

            return longestMatch;
        }

        /// <summary>
        /// Returns the next character as a string when it belongs to the set, or null otherwise.
        /// </summary>
        private string MatchCharFromSet(CharacterSet chSet)
        {
            if (!myParser.IsNextCharFromSet(chSet, true))
                return null;

            return myParser.GetChar(true).ToString();
        }

        private string MatchChar(char ch)
        {
            if (!myParser.IsNextChar(ch, false, true))
                return null;

            return myParser.GetChar(true).ToString();
        }

        private string MatchOpenBracket()
        {
            return MatchChar('(');
        }

        private string MatchCloseBracket()
        {
            return MatchChar(')');
        }

        private string MatchAnyOperator()
        {
            if (myParser.IsNextCharFromSet(myUnaryOperatorSet, true)
                && myParser.IsNextCharFromSet(myBinaryOperatorSet, true))
                return myParser.GetChar(true).ToString();

            return null;
        }

        private string MatchBinaryOperator()
        {
            return MatchCharFromSet(myBinaryOperatorSet);
        }

        private string MatchUnaryOperator()
        {
            return MatchCharFromSet(myUnaryOperatorSet);
        }

        /// <summary>
        /// Prefers the sign reading when it may follow the previous item: in "3*-2" the '-' follows
        /// a binary operator and becomes a sign, while in "3-2" it follows a constant and becomes
        /// binary.
        /// </summary>
        private ExpressionItem ResolveOperator(ExpressionItem anyOperator, ExpressionItemCollection curItems)
        { 
            ExpressionItem unaryOper = new ExpressionItem(ExpressionItem.ItemType.UnaryOperator, anyOperator.Value);
            if (IsValidNextItem(curItems, unaryOper))
                return unaryOper;

            ExpressionItem binaryOper = new ExpressionItem(ExpressionItem.ItemType.BinaryOperator, anyOperator.Value);
            if (IsValidNextItem(curItems, binaryOper))
                return binaryOper;

            // Error!
            return binaryOper;
        }

        /// <summary>
        /// Whatever text GetFloat returns is later handed to Double.Parse by the evaluator.
        /// </summary>
        private string MatchConstant()
        {
            return myParser.GetFloat(true);
        }

        /// <summary>
        /// Up to 128 characters of the remaining input are peeked to serve as the item's text in
        /// error messages.
        /// </summary>
        private string NotMatchedValue()
        {
            return myParser.PeekLiteral(128, true);
        }

        private ISymbolMatcher mySymbolMatcher;
        private Parser myParser = new Parser();
        /// <summary>
        /// '+' and '-' appear in both sets, which is what makes MatchAnyOperator treat them as
        /// ambiguous.
        /// </summary>
        private CharacterSet myBinaryOperatorSet = new CharacterSet("+-*/^");
        private CharacterSet myUnaryOperatorSet = new CharacterSet("+-");
    }
}
