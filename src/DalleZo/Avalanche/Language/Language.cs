/*
 * Tokenizes expression text and supports binding identifiers to objects. StringLexer walks a
 * string one token at a time: the constructor reads the first token, each advance() replaces it
 * with the next, and currentToken/currentTokenType expose the latest one. When the lexer meets bad
 * input it throws InterpreterException, which keeps the lexer so a handler can print the column
 * with a caret under the token. Identifier wraps a name, and the two ImplicitConvertFunction
 * classes take an Identifier as their argument type. SimpleNameResolver turns one name, matched
 * without regard to case, into a fixed object.
 */
using System;
using System.IO;

namespace DalleZo.Avalanche.Language
{
    public class Identifier
    {
        private string myName;
        public Identifier(string name)
        {
            myName = name;
        }
        public override string ToString()
        {
            return myName;
        }
    }

    /// <summary>
    /// Base for conversions from an Identifier: canConvert accepts any argument, and subclasses
    /// supply only returnType and invoke.
    /// </summary>
    abstract public class IdentifierImplicitConversion : ImplicitConvertFunction
    {
        abstract public Type returnType { get; }
        public Type argumentType { get { return typeof(Identifier); } }
        abstract public object invoke(object o);
        public bool canConvert(object o)
        {
            return true;
        }
        public bool shouldCallerTryToDisposeOfArgument { get { return false; } }
    }
    public class SimpleNameResolver : ImplicitConvertFunction
    {
        private string myName;
        private object myResolveTarget;
        public SimpleNameResolver(string name, object resolveTo)
        {
            myName = name;
            myResolveTarget = resolveTo;
        }
        public Type argumentType { get { return typeof(Identifier); } }
        /// <summary>
        /// The reported type is the runtime type of the bound object, not a declared type.
        /// </summary>
        public Type returnType { get { return myResolveTarget.GetType(); } }
        public bool canConvert(object o)
        {
            // Both sides are lowercased, so "Close" and "CLOSE" match a resolver built with
            // "close".
            return o.ToString().ToLower().Equals(myName.ToLower());
        }
        public bool shouldCallerTryToDisposeOfArgument { get { return false; } }
        public object invoke(object o)
        {
            return myResolveTarget;
        }
    }
    public class InterpreterException : System.Exception
    {
        /// <summary>
        /// The lexer is kept, not a copied position, so the report shows the lexer's state at the
        /// moment describeCurrentPosition is called.
        /// </summary>
        private Lexer myLexer;
        public InterpreterException(string description, Lexer lexer) : base(description)
        {
            myLexer = lexer;
        }
        public void describeCurrentPosition(TextWriter writer)
        {
            myLexer.describeCurrentPosition(writer);
        }
    }

    public class StringLexer : Lexer
    {
        private string myExpression;
        private int myReadPosition;
        private string myCurrentToken;
        private TokenType myCurrentTokenType;
        public StringLexer(string expression)
        {
            myExpression = expression;
            // Reads the first token now, so currentToken is valid straight after construction.
            this.advance();
        }
        public void advance()
        {
            // Leading whitespace is skipped; at end of input the token becomes NONE with an empty
            // text, and later calls keep returning that.
            while (myReadPosition != myExpression.Length && char.IsWhiteSpace(myExpression, myReadPosition))
                myReadPosition++;
            if (myReadPosition == myExpression.Length)
            {
                myCurrentTokenType = TokenType.NONE;
                myCurrentToken = "";
                return;
            }
            char nextChar = myExpression[myReadPosition++];
            myCurrentToken = "" + nextChar;
            if (char.IsDigit(nextChar))
            {
                myCurrentTokenType = TokenType.NUMBER;
                // resolve integer part
                while (myReadPosition != myExpression.Length && char.IsDigit(myExpression, myReadPosition))
                    myCurrentToken += myExpression[myReadPosition++];
                // check for decimal point
                if (myReadPosition != myExpression.Length && myExpression[myReadPosition] == '.')
                {
                    // The point is kept even when no digits follow, so "5." gives the token "5.".
                    myCurrentToken += '.';
                    myReadPosition++;
                    // we SHOULD have digits
                    while (myReadPosition != myExpression.Length && char.IsDigit(myExpression, myReadPosition))
                        myCurrentToken += myExpression[myReadPosition++];
                }
            }
            else if (char.IsLetter(nextChar) || nextChar == '%' || nextChar == '$')
            {
                // A token that starts with '$' gets one extra trailing part below: after the usual
                // parts, one more character of any kind is taken, then a run of letters and
                // digits, e.g. "$abc:x1" is a single token.
                bool isSQuoteCase = (nextChar == '$');
                myCurrentTokenType = TokenType.IDENTIFIER;
                // get the rest of the characters
                while (myReadPosition != myExpression.Length && (char.IsLetter(myExpression, myReadPosition) || myExpression[myReadPosition] == '\''))
                    myCurrentToken += myExpression[myReadPosition++];
                // numDigits counts the digit run so that a '!' is only taken after at most two
                // digits.
                int numDigits = 0;
                // resolve 'component', e.g. 45 in Open45
                while (myReadPosition != myExpression.Length && char.IsDigit(myExpression[myReadPosition]))
                {
                    myCurrentToken += myExpression[myReadPosition++];
                    numDigits++;
                }
                // resolve '!' suffix for exchange name
                // can be out of order e.g. 'close46!default' where 46 is a 'component reference'
                if (numDigits <= 2 && myReadPosition != myExpression.Length && myExpression[myReadPosition] == '!')
                {
                    // Trace for "close46!default": "close", then "46" (numDigits 2), then '!'
                    // gives the token "close46!", and "default" is read by the next advance.
                    myCurrentToken += myExpression[myReadPosition];
                    myReadPosition++;
                }
                // A ';' after the name starts a tail of letters, digits and further ';' characters
                // that all stay in the same token.
                if (myReadPosition != myExpression.Length && myExpression[myReadPosition] == ';')
                {
                    myCurrentToken += myExpression[myReadPosition];
                    myReadPosition++;
                    // resolve the digits, letters and ';' following SubGraph character
                    while (myReadPosition != myExpression.Length && (char.IsDigit(myExpression, myReadPosition) || char.IsLetter(myExpression, myReadPosition) || myExpression[myReadPosition] == ';'))
                    {
                        myCurrentToken += myExpression[myReadPosition++];
                        numDigits++;
                    }
                }
                if (isSQuoteCase && myReadPosition != myExpression.Length)
                {
                    myCurrentToken += myExpression[myReadPosition];
                    myReadPosition++;
                    while (myReadPosition != myExpression.Length && (char.IsDigit(myExpression, myReadPosition) || char.IsLetter(myExpression, myReadPosition)))
                    {
                        myCurrentToken += myExpression[myReadPosition++];
                        numDigits++;
                    }
                }
            }
            else if (nextChar == '\'')
            {
                // A string token holds the text between single quotes without the quotes, and
                // there is no escape for a quote inside.
                myCurrentTokenType = TokenType.STRING;
                myCurrentToken = "";
                while (myReadPosition != myExpression.Length && myExpression[myReadPosition] != '\'')
                    myCurrentToken += myExpression[myReadPosition++];
                if (myReadPosition == myExpression.Length)
                    throw new InterpreterException("Unterminated string constant", this);
                // The closing quote is consumed so the next advance starts after it.
                myReadPosition++; // discard end quote
            }
            else
                myCurrentTokenType = TokenType.CHARACTER;

        }
        public string currentToken
        {
            get
            {
                return myCurrentToken;
            }
        }
        public TokenType currentTokenType
        {
            get
            {
                return myCurrentTokenType;
            }
        }
        public void describeCurrentPosition(TextWriter writer)
        {
            // Trace: in "a + bc", after reading "bc" the read position is 6 and the length is 2,
            // so the column is 4 and the caret sits under 'b'.
            int position = myReadPosition - myCurrentToken.Length;
            writer.WriteLine("Column: " + position);
            writer.WriteLine(myExpression);
            for (int i = 0; i < position; i++)
                writer.Write(' ');
            writer.WriteLine('^');
        }
    }

}
