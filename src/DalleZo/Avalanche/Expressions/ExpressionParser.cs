/*
 * Type-checks or evaluates expression text by recursive descent over the tokens of an
 * ExpressionLexer. Each public static method builds its own lexer and ParserImpl.
 * GetExpressionType walks the Type methods, and GetExpressionResult walks the matching Object
 * methods, which call the functions they find. Every operator, '.' access, "(n)" offset, bracket
 * suffix, brace series and named call becomes a lookup in the current FunctionFinder by name and
 * argument types, so the grammar fixes the structure and the finder supplies the meaning. The
 * shared state is the lexer cursor and the finder, which aggregation modifiers swap while their
 * argument is read.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Expressions
{
    /// <summary>
    /// Called to release an intermediate value that was abandoned because parsing or a call failed.
    /// It must accept any value the functions produce.
    /// </summary>
    public delegate void FreeObjectFunction(object o);

    /// <summary>
    /// Holds only static entry points, their helpers and the nested ParserImpl. Every public call
    /// builds a fresh lexer and parser, so no cursor position or swapped finder carries over from
    /// one parse to the next.
    /// </summary>
    public class ExpressionParser
    {
        /// <summary>
        /// Type checking allocates nothing, so no release callback is needed.
        /// </summary>
        public static Type GetExpressionType(string expression, SymbolValidityChecker symbolValidityChecker, FunctionFinder functionFinder)
        {
            // Create checks the expression with Param.NotNull. The lexer also decides here whether
            // the text is an expression: a leading '=' marks one, and text that is one valid
            // symbol as a whole becomes a single symbol token, whose type is then its token class.
            ExpressionLexer lexer = ExpressionLexer.Create(expression, symbolValidityChecker);
            // The no-op callback is enough because the Type methods hold no values. The only
            // function called during type checking is an aggregation modifier, and a failure there
            // has only the finder and a count to release.
            ParserImpl parser = new ParserImpl(lexer, functionFinder, DontDoAnything);
            // ParserImpl.GetExpressionType has already raised the error for leftover tokens before
            // it returns.
            Type result = parser.GetExpressionType();
            if (lexer.Current is EofToken == false)
            {
                TokenDoesntMakeSense(lexer.Current);
            }
            return result;
        }

        /// <summary>
        /// This free callback ignores its argument. It serves type checking and the
        /// GetExpressionResult overload that takes no callback, so values abandoned on an error
        /// path are simply dropped.
        /// </summary>
        private static void DontDoAnything(object o)
        {
        }

        /// <summary>
        /// This is a recursive-descent parser with paired Type and Object methods per level. Each
        /// pair must accept the same grammar, so a change to one needs the matching change to the
        /// other.
        /// </summary>
        private class ParserImpl
        {
            /// <summary>
            /// This is the single token cursor shared by every Read method. IsNext and the other
            /// peek helpers look at Current without moving it, and only MoveToNextToken and the
            /// lexer's ReadRaw advance it, so the order of the reads below must follow the order of
            /// the input.
            /// </summary>
            private readonly ExpressionLexer myLexer;

            /// <summary>
            /// It is not readonly because an aggregation modifier replaces it with the finder it
            /// returns while its argument is parsed, and the saved finder is put back afterwards.
            /// Every lookup, including the modifier and raw-parameter lookups themselves, goes
            /// through whichever finder is current at that moment.
            /// </summary>
            private FunctionFinder myFunctionFinder;
            /// <summary>
            /// This receives each value the parser gives up on an error path: the left operand when
            /// a right operand fails, every argument of a failed Call, the collected arguments of a
            /// failed call list, and the final result when input remains.
            /// </summary>
            private FreeObjectFunction myFreeObjectFunction;

            /// <summary>
            /// All three arguments are required, and Param.NotNull checks them together before any
            /// field is set.
            /// </summary>
            public ParserImpl(ExpressionLexer lexer, FunctionFinder functionFinder, FreeObjectFunction freeObjectFunction)
            {
                Param.NotNull(lexer, functionFinder, freeObjectFunction);

                myLexer = lexer;
                myFunctionFinder = functionFinder;
                myFreeObjectFunction = freeObjectFunction;
            }

            /// <summary>
            /// This runs after the top level returns. For example, "=1 2" reads 1, finds no
            /// operator after it and stops on the integer 2, which produces "Number 2 does not make
            /// sense here."
            /// </summary>
            private void ThrowIfNotEof()
            {
                if (!(myLexer.Current is EofToken))
                {
                    TokenDoesntMakeSense(myLexer.Current);
                }
            }

            /// <summary>
            /// Returns the type the expression would produce without evaluating it. Each level asks
            /// the finder for a matching overload and continues with that overload's declared
            /// return type, and aggregation modifiers are the only functions actually called. The
            /// expression must be followed by the end of input.
            /// </summary>
            public Type GetExpressionType()
            {
                Type resultType = ReadTopLevelType();
                ThrowIfNotEof();
                return resultType;
            }

            /// <summary>
            /// The caller owns the returned object. If trailing input remains, the result is freed
            /// here before the error is raised, so the caller never receives a value alongside an
            /// exception.
            /// </summary>
            public object GetExpressionResult(bool fullCreation)
            {
                // Starts at the lowest-precedence level, the ',' and '|' operators, so the whole
                // input is read as one expression before the leftover check below.
                object result = ReadTopLevelObject(fullCreation);
                try
                {
                    ThrowIfNotEof();
                }
                catch
                {
                    myFreeObjectFunction(result);
                    throw;
                }
                return result;
            }
    
            /// <summary>
            /// This is the ',' level. A list such as a, b, c folds left into the "," function:
            /// ","(","(a, b), c). Each pair is looked up by its two operand types, and the return
            /// type becomes the left type of the next pair, so a chain type-checks only if each
            /// intermediate overload exists.
            /// </summary>
            private Type ReadLevel00Type()
            {
                Type result = ReadLogicalType();
                while (IsNext(','))
                {
                    // IsNext only peeked at the ','. ReadNextChar consumes it and returns it so
                    // its value names the function and its position marks errors for this pair.
                    CharToken optoken = ReadNextChar();
                    Type rhs = ReadLogicalType();
                    // The declared return type stands in for the value, which is how a chain of
                    // operators is checked without calling anything.
                    Function f = FindFunction(optoken.Value.ToString(), result, rhs, optoken.Position);
                    result = f.GetReturnType(); ;
                }
                return result;
            }

            private object ReadLevel00Object(bool fullCreation)
            {
                object result = ReadLogicalObject(fullCreation);
                while (IsNext(','))
                {
                    CharToken optoken = ReadNextChar();
                    object rhs;
                    // If the right operand fails, the already-built left value belongs to nobody
                    // else, so it has to be freed here before rethrowing. Every binary level
                    // repeats this pattern.
                    try
                    {
                        rhs = ReadLogicalObject(fullCreation);
                    }
                    catch
                    {
                        myFreeObjectFunction(result);
                        throw;
                    }
                    // The overload is chosen by the runtime types of the two values, whereas the
                    // Type path used declared return types.
                    Function f = FindFunction(optoken.Value.ToString(), result.GetType(), rhs.GetType(), optoken.Position);
                    // Call takes over both values. If the function fails, Call frees both and
                    // throws, so this loop never holds a value it has already passed on.
                    result = Call(f, new object[] { result, rhs }, optoken.Position);
                }
                return result;
            }


            /// <summary>
            /// This has the same shape as the ',' level, with "|" as the function name and whole
            /// ',' lists as its operands.
            /// </summary>
            private Type ReadTopLevelType()
            {
                Type result = ReadLevel00Type();
                while (IsNext('|'))
                {
                    CharToken optoken = ReadNextChar();
                    Type rhs = ReadLevel00Type();
                    Function f = FindFunction(optoken.Value.ToString(), result, rhs, optoken.Position);
                    result = f.GetReturnType(); ;
                }
                return result;
            }

            /// <summary>
            /// This is the lowest precedence level. '|' joins results of the ',' level, and ','
            /// joins logical expressions, so a, b | c groups as (a, b) | c.
            /// </summary>
            private object ReadTopLevelObject(bool fullCreation)
            {
                // Each '|' operand is a complete ',' list, so a, b | c, d joins (a, b) with (c,
                // d).
                object result = ReadLevel00Object(fullCreation);
                while (IsNext('|'))
                {
                    CharToken optoken = ReadNextChar();
                    object rhs;
                    try
                    {
                        rhs = ReadLevel00Object(fullCreation);
                    }
                    catch
                    {
                        myFreeObjectFunction(result);
                        throw;
                    }
                    Function f = FindFunction(optoken.Value.ToString(), result.GetType(), rhs.GetType(), optoken.Position);
                    result = Call(f, new object[] { result, rhs }, optoken.Position);
                }
                return result;
            }

            /// <summary>
            /// AND and OR arrive as identifier tokens, not operator tokens. The name is upper-cased
            /// before the lookup, so the finder only needs functions named "AND" and "OR", whatever
            /// casing the user wrote.
            /// </summary>
            private Type ReadLogicalType()
            {
                Type result = ReadUnaryLogicalType();

                while (IsNextOperatorIdentifier("AND") || IsNextOperatorIdentifier("OR"))
                {
                    IdentifierToken optoken = ReadNextOperatorIdentifier();
                    Type rhs = ReadUnaryLogicalType();
                    Function f = FindFunction(optoken.Value.ToUpper(CultureInfo.InvariantCulture), result, rhs, optoken.Position);
                    result = f.GetReturnType(); ;
                }
                return result;
            }

            /// <summary>
            /// AND and OR share one precedence level and associate left, so a OR b AND c means (a
            /// OR b) AND c.
            /// </summary>
            private object ReadLogicalObject(bool fullCreation)
            {
                object result = ReadUnaryLogicalObject(fullCreation);

                while (IsNextOperatorIdentifier("AND") || IsNextOperatorIdentifier("OR"))
                {
                    IdentifierToken optoken = ReadNextOperatorIdentifier();
                    object rhs;
                    try
                    {
                        rhs = ReadUnaryLogicalObject(fullCreation);
                    }
                    catch
                    {
                        myFreeObjectFunction(result);
                        throw;
                    }
                    // The name is upper-cased with the invariant culture because the keyword match
                    // is case-insensitive, so "and" and "And" reach the "AND" function.
                    Function f = FindFunction(optoken.Value.ToUpper(CultureInfo.InvariantCulture), result.GetType(), rhs.GetType(), optoken.Position);
                    result = Call(f, new object[] { result, rhs }, optoken.Position);
                }
                return result;
            }

            /// <summary>
            /// NOT takes one operand read at the comparison level, so NOT a = b means NOT (a = b).
            /// The operand is not read by recursing into this method, so only one leading NOT is
            /// taken as the operator for an operand.
            /// </summary>
            private Type ReadUnaryLogicalType()
            {
                if (IsNextOperatorIdentifier("NOT"))
                {
                    IdentifierToken optoken = ReadNextOperatorIdentifier();
                    Type rhs = ReadComparisonType();
                    Function f = FindFunction(optoken.Value.ToUpper(CultureInfo.InvariantCulture), rhs, optoken.Position);

                    rhs = f.GetReturnType();
                    return rhs;
                }

                return ReadComparisonType();
            }

            /// <summary>
            /// Unlike the binary levels, there is no free-on-failure block here. When the operand
            /// read fails no value is held yet, and a failure inside Call is already cleaned up by
            /// Call.
            /// </summary>
            private object ReadUnaryLogicalObject(bool fullCreation)
            {
                if (IsNextOperatorIdentifier("NOT"))
                {
                    IdentifierToken optoken = ReadNextOperatorIdentifier();
                    object rhs = ReadComparisonObject(fullCreation);
                    Function f = FindFunction(optoken.Value.ToUpper(CultureInfo.InvariantCulture), rhs.GetType(), optoken.Position);
                    rhs = Call(f, new object[] { rhs }, optoken.Position);
                    return rhs;
                }

                return ReadComparisonObject(fullCreation);
            }

            /// <summary>
            /// Comparisons associate left like the other binary levels, so a &lt; b &lt; c looks up
            /// "&lt;" on the result type of a &lt; b and the type of c.
            /// </summary>
            private Type ReadComparisonType()
            {
                Type result = ReadPlusMinusType();

                // ">=" and "<=" arrive as whole operator tokens, so the tests here compare full
                // strings, not characters.
                while (IsNextOperator("=") || IsNextOperator(">") || IsNextOperator("<") || IsNextOperator(">=") || IsNextOperator("<="))
                {
                    OperatorToken optoken = ReadNextOperator();
                    Type rhs = ReadPlusMinusType();
                    // The operator token's full text, such as ">=", is used unchanged as the
                    // function name.
                    Function f = FindFunction(optoken.Value, result, rhs, optoken.Position);
                    result = f.GetReturnType(); ;
                }
                return result;
            }

            private object ReadComparisonObject(bool fullCreation)
            {
                object result = ReadPlusMinusObject(fullCreation);

                while (IsNextOperator("=") || IsNextOperator(">") || IsNextOperator("<") || IsNextOperator(">=") || IsNextOperator("<="))
                {
                    OperatorToken optoken = ReadNextOperator();
                    object rhs;
                    try
                    {
                        rhs = ReadPlusMinusObject(fullCreation);
                    }
                    catch
                    {
                        myFreeObjectFunction(result);
                        throw;
                    }
                    Function f = FindFunction(optoken.Value, result.GetType(), rhs.GetType(), optoken.Position);
                    result = Call(f, new object[] { result, rhs }, optoken.Position);
                }
                return result;
            }

            /// <summary>
            /// Binary '+' and '-' share a level and associate left, so 5 - 2 + 1 groups as (5 - 2)
            /// + 1. A sign at the start of an operand is not seen here, because each operand comes
            /// from the levels below, where ReadLevel3 handles signs.
            /// </summary>
            private Type ReadPlusMinusType()
            {
                Type result = ReadLevel1Type();

                while (IsNext('+') || IsNext('-'))
                {
                    CharToken optoken = ReadNextChar();
                    Type rhs = ReadLevel1Type();
                    Function f = FindFunction(optoken.Value.ToString(), result, rhs, optoken.Position);
                    result = f.GetReturnType(); ;
                }
                return result;
            }

            private object ReadPlusMinusObject(bool fullCreation)
            {
                object result = ReadLevel1Object(fullCreation);

                while (IsNext('+') || IsNext('-'))
                {
                    CharToken optoken = ReadNextChar();
                    object rhs;
                    try
                    {
                        rhs = ReadLevel1Object(fullCreation);
                    }
                    catch
                    {
                        myFreeObjectFunction(result);
                        throw;
                    }
                    Function f = FindFunction(optoken.Value.ToString(), result.GetType(), rhs.GetType(), optoken.Position);
                    result = Call(f, new object[] { result, rhs }, optoken.Position);
                }
                return result;
            }

            /// <summary>
            /// On success the arguments are handed over to f, and the caller must not free them. On
            /// any failure every argument is released through the free callback, so nothing leaks.
            /// Failures come back as an ExpressionException at the operator's position.
            /// </summary>
            private object Call(Function f, object[] parameters, InputPosition pos)
            {
                try
                {
                    return f.Call(parameters);
                }
                catch (Exception e)
                {
                    // All arguments are freed, including values that came straight from tokens,
                    // because ReadLevel6Object returns tokens as values. The free callback must
                    // therefore accept token objects as well as computed results.
                    foreach (object o in parameters)
                    {
                        myFreeObjectFunction(o);
                    }
                    // Functions invoked by reflection wrap their own errors. The inner exception
                    // is unwrapped so the user sees the function's message, not the reflection
                    // wrapper's.
                    if (e is TargetInvocationException)
                    {
                        e = ((TargetInvocationException)e).InnerException;
                    }
                    // Whatever was thrown, the caller sees a single exception type carrying the
                    // original message and the operator's position. The original exception object
                    // itself is not kept.
                    throw new ExpressionException(e.Message, pos);
                }
            }

            /// <summary>
            /// '*' and '/' bind tighter than '+' and '-' because this level supplies their
            /// operands. They associate left, so 8 / 4 / 2 groups as (8 / 4) / 2.
            /// </summary>
            private Type ReadLevel1Type()
            {
                Type result = ReadLevel2Type();

                while (IsNext('*') || IsNext('/'))
                {
                    CharToken optoken = ReadNextChar();
                    Type rhs = ReadLevel2Type();
                    Function f = FindFunction(optoken.Value.ToString(), result, rhs, optoken.Position);
                    result = f.GetReturnType(); ;
                }
                return result;
            }

            private object ReadLevel1Object(bool fullCreation)
            {
                object result = ReadLevel2Object(fullCreation);

                while (IsNext('*') || IsNext('/'))
                {
                    CharToken optoken = ReadNextChar();
                    object rhs;
                    try
                    {
                        rhs = ReadLevel2Object(fullCreation);
                    }
                    catch
                    {
                        myFreeObjectFunction(result);
                        throw;
                    }
                    Function f = FindFunction(optoken.Value.ToString(), result.GetType(), rhs.GetType(), optoken.Position);
                    result = Call(f, new object[] { result, rhs }, optoken.Position);
                }
                return result;
            }

            /// <summary>
            /// '^' is right-associative because the right operand recurses into this same level. So
            /// 2^3^2 reads as 2^(3^2) = 512, not (2^3)^2 = 64.
            /// </summary>
            private Type ReadLevel2Type()
            {
                // The left operand comes from the unary level, so a leading sign binds tighter
                // than '^': -2^2 reads as (-2)^2. The right operand re-enters this level and,
                // through it, ReadLevel3, so 2^-1 is accepted.
                Type result = ReadLevel3Type();
                while (IsNext('^'))
                {
                    CharToken optoken = ReadNextChar();
                    Type rhs = ReadLevel2Type();
                    // The literal "^" is used as the name rather than the token's text. Both are
                    // the same single character.
                    Function f = FindFunction("^", result, rhs, optoken.Position);
                    result = f.GetReturnType(); ;
                }
                return result;
            }

            /// <summary>
            /// This is right-associative like ReadLevel2Type. The right side re-enters this level,
            /// so a chain of '^' is consumed by that recursion before the loop checks again.
            /// </summary>
            private object ReadLevel2Object(bool fullCreation)
            {
                object result = ReadLevel3Object(fullCreation);
                while (IsNext('^'))
                {
                    CharToken optoken = ReadNextChar();
                    object rhs;
                    try
                    {
                        rhs = ReadLevel2Object(fullCreation);
                    }
                    catch
                    {
                        myFreeObjectFunction(result);
                        throw;
                    }
                    Function f = FindFunction("^", result.GetType(), rhs.GetType(), optoken.Position);
                    result = Call(f, new object[] { result, rhs }, optoken.Position);
                }
                return result;
            }

            /// <summary>
            /// A sign here is looked up with a single argument type, so it resolves to a different
            /// overload from the two-argument form of the same name used by the binary levels.
            /// </summary>
            private Type ReadLevel3Type()
            {
                if (IsNext('-') || IsNext('+'))
                {
                    CharToken optoken = ReadNextChar();
                    Type rhs = ReadLevel3Type();
                    Function f = FindFunction(optoken.Value.ToString(), rhs, optoken.Position);
                    return f.GetReturnType();
                }

                return ReadLevel4Type();
            }

            /// <summary>
            /// Unary sign binds looser than '.', "(n)" and '[...]', so -x(1) means -(x(1)).
            /// Repeated signs recurse, so --3 negates twice.
            /// </summary>
            private object ReadLevel3Object(bool fullCreation)
            {
                if (IsNext('-') || IsNext('+'))
                {
                    CharToken optoken = ReadNextChar();
                    object rhs = ReadLevel3Object(fullCreation);
                    Function f = FindFunction(optoken.Value.ToString(), rhs.GetType(), optoken.Position);
                    rhs = Call(f, new object[] { rhs }, optoken.Position);
                    return rhs;
                }

                return ReadLevel4Object(fullCreation);
            }

            /// <summary>
            /// '.' access is left-associative, and its right side comes from ReadLevel5, so a field
            /// name contributes its token's type. In a.b.c, "." is looked up on the result type of
            /// a.b and the type of c.
            /// </summary>
            private Type ReadLevel4Type()
            {
                Type result = ReadLevel5Type();

                while (IsNext('.'))
                {
                    CharToken optoken = ReadNextChar();
                    Type rhs = ReadLevel5Type();
                    Function f = FindFunction(".", result, rhs, optoken.Position);
                    result = f.GetReturnType(); ;
                }

                // Only the token kind is checked here. An offset written as (-1) fails with
                // "Expected an integer", because the lexer turns '-' into a character token.
                if (IsNext('('))
                {
                    CharToken optoken = ReadNextChar();
                    // MoveToNextToken returns the token right after '(' and advances past it, so
                    // ReadExpected then checks whatever follows the integer.
                    LexerToken nextToken = MoveToNextToken();
                    if (nextToken is IntToken == false)
                    {
                        throw new ExpressionException("Expected an integer", nextToken.Position);
                    }
                    ReadExpected(')');
                    // The "()" name is shared with the one-argument group function of ReadLevel56,
                    // and the (type, int) signature selects the offset form.
                    Function f = FindFunctionIfItExists("()", new Type[] { result, typeof(int) }, optoken.Position);
                    if (f != null)
                    {
                        return f.GetReturnType();
                    }
                    else
                    {
                        // TokenDoesntMakeSense always throws, so the method never falls through to
                        // return result when no offset function exists.
                        TokenDoesntMakeSense(optoken);
                    }
                }
                return result;
            }

            /// <summary>
            /// Dotted access is left-associative, and at most one "(n)" offset may follow it. The
            /// offset must be a literal non-negative integer and is applied through the "()"
            /// function taking (value type, int).
            /// </summary>
            private object ReadLevel4Object(bool fullCreation)
            {
                // Returns right after the offset, so a '.' written after "(n)" is not consumed by
                // this level or any level above it and ends up as a leftover token.
                object result = ReadLevel5Object(fullCreation);

                while (IsNext('.'))
                {
                    CharToken optoken = ReadNextChar();
                    object rhs;
                    try
                    {
                        rhs = ReadLevel5Object(fullCreation);
                    }
                    catch
                    {
                        myFreeObjectFunction(result);
                        throw;
                    }
                    // Both sides of '.' are values here. A field name on the right comes back from
                    // ReadLevel6Object as its own token, and that token is what the "." function
                    // receives.
                    Function f = FindFunction(".", result.GetType(), rhs.GetType(), optoken.Position);
                    result = Call(f, new object[] { result, rhs }, optoken.Position);
                }

                if (IsNext('('))
                {
                    CharToken optoken = ReadNextChar();
                    LexerToken nextToken = MoveToNextToken();
                    if (nextToken is IntToken == false)
                    {
                        throw new ExpressionException("Expected an integer", nextToken.Position);
                    }
                    int offset = ((IntToken)nextToken).Value;
                    if (offset < 0)
                    {
                        throw new ExpressionException("Expected a non-negative integer", nextToken.Position);
                    }
                    ReadExpected(')');
                    Function f = FindFunctionIfItExists("()", new Type[] { result.GetType(), typeof(int) }, optoken.Position);
                    if (f != null)
                    {
                        // Call hands the value and the boxed offset to the function, and the
                        // returned value replaces result.
                        result = Call(f, new object[] { result, offset }, optoken.Position);
                    }
                    else
                    {
                        TokenDoesntMakeSense(optoken);
                    }
                    return result;
                }
                return result;
            }

            /// <summary>
            /// This mirrors ReadLevel5Object's bracket grammar but only checks token kinds. The
            /// numeric ranges are enforced only when evaluating.
            /// </summary>
            private Type ReadLevel5Type()
            {
                Type level55Type = ReadLevel55Type();

                if (IsNext('['))
                {
                    Function fn = null;
                    CharToken optoken = ReadNextChar();
                    LexerToken nextToken = MoveToNextToken();
                    if (nextToken is IntToken == false)
                    {
                        throw new ExpressionException("Expected an integer", nextToken.Position);
                    }
                    if (IsNext('/'))
                    {
                        ReadExpected('/');
                        nextToken = MoveToNextToken();
                        if (nextToken is IntToken == false)
                        {
                            throw new ExpressionException("Expected an integer", nextToken.Position);
                        }
                        if (IsNext('-'))
                        {
                            ReadExpected('-');
                            nextToken = MoveToNextToken();
                            if (nextToken is IntToken == false)
                            {
                                throw new ExpressionException("Expected an integer", nextToken.Position);
                            }

                            // The argument types are fixed as int, and the integers read are not
                            // kept, because only their token kinds matter when checking types.
                            fn = FindFunctionIfItExists("#SR", new Type[] { level55Type, typeof(int), typeof(int), typeof(int) }, optoken.Position);
                            if (fn == null)
                            {
                                TokenDoesntMakeSense(optoken);
                            }
                        }
                        else if (IsNext('/'))
                        {
                            ReadExpected('/');
                            nextToken = MoveToNextToken();
                            if (nextToken is IntToken == false)
                            {
                                throw new ExpressionException("Expected an integer", nextToken.Position);
                            }

                            ReadExpected('-');
                            nextToken = MoveToNextToken();
                            if (nextToken is IntToken == false)
                            {
                                throw new ExpressionException("Expected an integer", nextToken.Position);
                            }

                            ReadExpected('/');
                            nextToken = MoveToNextToken();
                            if (nextToken is IntToken == false)
                            {
                                throw new ExpressionException("Expected an integer", nextToken.Position);
                            }
                            // After the second '/', the '-' and the last '/' are mandatory, so
                            // x[n/m/d] on its own fails at ReadExpected('-') with "Expected the -
                            // character." when a ']' stands there.
                            fn = FindFunctionIfItExists("#SDR", new Type[] { level55Type, typeof(int), typeof(int), typeof(int), typeof(int), typeof(int) }, optoken.Position);
      
                            if (fn == null)
                            {
                                TokenDoesntMakeSense(optoken);
                            }
                        }
                        else
                        {
                            // After "n/m" only '-' or another '/' may follow. Anything else,
                            // including ']', is reported at the '[', so x[2/3] fails here.
                            TokenDoesntMakeSense(optoken);
                        }
                    }

                    // The closing ']' is read before the plain-form lookup, so a missing bracket
                    // is reported before any function is searched.
                    ReadExpected(']');
                    if (fn != null)
                    {
                        return fn.GetReturnType();
                    }
                    // fn is still null only in the plain x[n] form, because the longer forms
                    // either set fn or have already thrown.
                    if (fn == null)
                    {
                        fn = FindFunctionIfItExists("#SR", new Type[] { level55Type, typeof(int) }, optoken.Position);
                        if (fn != null)
                        {
                            return fn.GetReturnType();
                        }
                        else
                        {
                            TokenDoesntMakeSense(optoken);
                        }
                    }
                }

                // Without a '[', the level-55 type passes through unchanged.
                return level55Type;
            }

            /// <summary>
            /// These are the bracket suffixes on a value. x[n] calls #SR(x, n). x[n/m1-m2] calls
            /// #SR(x, n, m1, m2). x[n/m1/d1-m2/d2] calls #SDR(x, n, m1, d1, m2, d2). n must be
            /// non-negative, months must be 1 to 12, and days must be valid for the current year.
            /// </summary>
            private object ReadLevel5Object(bool fullCreation)
            {
                // The value before '[' is read first. At most one bracket suffix is applied,
                // because the method returns after it, so in x[1][2] the second '[' is left over.
                object level55Object = ReadLevel55Object(fullCreation);

                if (IsNext('['))
                {
                    Function fn = null;
                    CharToken optoken = ReadNextChar();
                    LexerToken nextToken = MoveToNextToken();
                    if (nextToken is IntToken == false)
                    {
                        throw new ExpressionException("Expected an integer", nextToken.Position);
                    }
                    // The first number is the index used by every bracket form, and it becomes the
                    // second argument of #SR or #SDR.
                    int level1 = ((IntToken)nextToken).Value;
                    if (level1 < 0)
                    {
                        throw new ExpressionException("Expected a non-negative integer", nextToken.Position);
                    }
                    if (IsNext('/'))
                    {
                        ReadExpected('/');
                        nextToken = MoveToNextToken();
                        if (nextToken is IntToken == false)
                        {
                            throw new ExpressionException("Expected an integer", nextToken.Position);
                        }
                        int level2 = ((IntToken)nextToken).Value;
                        // The second number is a month from 1 to 12. The next token decides the
                        // form: '-' starts a month range, and '/' starts a day.
                        if (level2 < 1 || level2 > 12)
                        {
                            throw new ExpressionException("Invalid month", nextToken.Position);
                        }
                        if (IsNext('-'))
                        {
                            ReadExpected('-');
                            nextToken = MoveToNextToken();
                            if (nextToken is IntToken == false)
                            {
                                throw new ExpressionException("Expected an integer", nextToken.Position);
                            }
                            int level3 = ((IntToken)nextToken).Value;
                            if (level3 < 1 || level3 > 12)
                            {
                                throw new ExpressionException("Invalid month", nextToken.Position);
                            }
                            // The lookup uses the runtime type of the value, so x[2/3-6] calls
                            // #SR(x, 2, 3, 6).
                            fn = FindFunctionIfItExists("#SR", new Type[] { level55Object.GetType(), typeof(int), typeof(int), typeof(int) }, optoken.Position);
                            if (fn != null)
                            {
                                // level55Object is replaced by the call's result. If the call
                                // fails, Call frees the original value along with the integers.
                                level55Object = Call(fn, new object[] { level55Object, level1, level2, level3 }, optoken.Position);
                            }
                            else
                            {
                                TokenDoesntMakeSense(optoken);
                            }
                        }
                        else if (IsNext('/'))
                        {
                            ReadExpected('/');
                            nextToken = MoveToNextToken();
                            if (nextToken is IntToken == false)
                            {
                                throw new ExpressionException("Expected an integer", nextToken.Position);
                            }
                            int level3 = ((IntToken)nextToken).Value;
                            level3 = correctDayForNonLeapYear(level3, level2);


                            // This check uses the current year's month length. For example, 2/30
                            // fails in any year, while 2/29 has already been turned into 28 by the
                            // step above when the current year is not a leap year.
                            if (level3 < 1 || level3 > DateTime.DaysInMonth(DateTime.Now.Year, level2))
                            {
                                throw new ExpressionException("Invalid day", nextToken.Position);
                            }

                            ReadExpected('-');
                            nextToken = MoveToNextToken();
                            if (nextToken is IntToken == false)
                            {
                                throw new ExpressionException("Expected an integer", nextToken.Position);
                            }
                            int level4 = ((IntToken)nextToken).Value;
                            if (level4 < 1 || level4 > 12)
                            {
                                throw new ExpressionException("Invalid month", nextToken.Position);
                            }

                            ReadExpected('/');
                            nextToken = MoveToNextToken();
                            if (nextToken is IntToken == false)
                            {
                                throw new ExpressionException("Expected an integer", nextToken.Position);
                            }
                            int level5 = ((IntToken)nextToken).Value;
                            // The end day gets the same leap-year correction and bound check,
                            // measured against the end month.
                            level5 = correctDayForNonLeapYear(level5, level4);

                            if (level5 < 1 || level5 > DateTime.DaysInMonth(DateTime.Now.Year, level4))
                            {
                                throw new ExpressionException("Invalid day", nextToken.Position);
                            }

                            // For example, x[1/2/29-3/1] in a non-leap current year calls #SDR(x,
                            // 1, 2, 28, 3, 1).
                            fn = FindFunctionIfItExists("#SDR", new Type[] { level55Object.GetType(), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int) }, optoken.Position);
                            if (fn != null)
                            {
                                level55Object = Call(fn, new object[] { level55Object, level1, level2, level3, level4, level5 }, optoken.Position);
                            }
                            else
                            {
                                TokenDoesntMakeSense(optoken);
                            }
                        }
                        else
                        {
                            // After "n/m", a token other than '-' or '/' ends the parse here, at
                            // the '['.
                            TokenDoesntMakeSense(optoken);
                        }
                    }

                    ReadExpected(']');
                    // The plain form gets its lookup only after ']' has been read, using the index
                    // alone, so x[3] calls #SR(x, 3) and its result replaces the value.
                    if (fn == null)
                    {
                        fn = FindFunctionIfItExists("#SR", new Type[] { level55Object.GetType(), typeof(int) }, optoken.Position);
                        if (fn != null)
                        {
                            level55Object = Call(fn, new object[] { level55Object, level1 }, optoken.Position);
                        }
                        else
                        {
                            TokenDoesntMakeSense(optoken);
                        }
                    }

                    return level55Object;
                }

                return level55Object;
            }

            /// <summary>
            /// Day bounds below are checked against the current year. A 29 February entered in a
            /// non-leap current year is silently turned into 28 so that it still passes the check
            /// and is passed on as 28.
            /// </summary>
            private int correctDayForNonLeapYear(int day, int month)
            {
                // Only day 29 of month 2 is changed, and only when the current year is not a leap
                // year. Every other pair is returned as given and bounded by the caller.
                if (day == 29 && month == 2)
                {
                    if (DateTime.IsLeapYear(DateTime.Now.Year) == false)
                    {
                        return 28;
                    }
                }
                return day;
            }

            /// <summary>
            /// Holds either an absolute date (Unit empty) or a relative offset with unit "D", "W"
            /// or "M". The empty Unit is the only thing that tells the two apart. AtDate is
            /// DateTime.MaxValue in the relative case.
            /// </summary>
            private struct AtDateAndAggregationName
            {
                public readonly DateTime AtDate;
                /// <summary>
                /// This is null when the suffix had no name(...) wrapper. It is passed through as
                /// the aggregation-name argument of #SFC and #DFC.
                /// </summary>
                public readonly string AggregationName;
                public readonly string Unit;
                /// <summary>
                /// Holds the number as written after any '-', without applying the sign. For
                /// example, ":-5D" stores 5 with unit "D". The ":0" and ":-0" forms store 0.
                /// </summary>
                public readonly int Offset;
                public AtDateAndAggregationName(DateTime atDate, string aggName)
                {
                    AtDate = atDate;
                    AggregationName = aggName;
                    Unit = "";
                    Offset = 0;
                }
                public AtDateAndAggregationName(string unit, int offset, string aggName)
                {
                    AtDate = DateTime.MaxValue;
                    AggregationName = aggName;
                    Unit = unit;
                    Offset = offset;
                }

                /// <summary>
                /// IsAbsolute and IsRelative are exact complements, and the brace readers branch on
                /// IsAbsolute alone.
                /// </summary>
                public bool IsAbsolute
                {
                    get
                    {
                        return Unit == "";
                    }
                }
                public bool IsRelative
                {
                    get
                    {
                        return Unit != "";
                    }
                }
            }

            /// <summary>
            /// This parses the optional ":" suffix after a brace series. Without ':' it returns
            /// absolute with AtDate = DateTime.MaxValue, meaning no date was given. ":y/m/d" gives
            /// an absolute date. ":0", ":0W", ":-5D" or ":-5" followed by a unit give a relative
            /// offset. Any of these may be wrapped as ":name(...)", which supplies an aggregation
            /// name.
            /// </summary>
            private AtDateAndAggregationName parseAtDateAndAggregationName()
            {
                if (IsNext(':'))
                {
                    ReadExpected(':');

                    // The token after ':' decides the form. An identifier starts name(...), a '-'
                    // starts a signed offset, and an integer is either the zero offset or a year.
                    LexerToken nextToken = MoveToNextToken();

                    string aggName = null;

                    if (nextToken is IdentifierToken)
                    {
                        // The identifier's text becomes the aggregation name, and '(' must follow
                        // it. The matching ')' is read after the inner value at the end of this
                        // branch.
                        aggName = ((IdentifierToken)nextToken).Value;
                        ReadExpected('(');
                        nextToken = MoveToNextToken();
                    }

                    AtDateAndAggregationName result;
                    if (nextToken is CharToken)
                    {
                        // Any character other than '-', such as '+', is rejected here, because no
                        // explicitly positive offset form exists.
                        if (((CharToken)nextToken).Value != '-')
                        {
                            throw new ExpressionException("Expected either integer year or '-' followed by offset", nextToken.Position);
                        }
                        nextToken = MoveToNextToken();
                        // After '-', the lexer gives either an integer followed by a separate unit
                        // token, or one symbol holding both. Which one depends on whether the
                        // kit's checker accepts the combined text as a longer symbol.
                        if (nextToken is IntToken == false && nextToken is SymbolToken == false)
                        {
                            throw new ExpressionException("Expected an integer offset", nextToken.Position);
                        }
                        else if (nextToken is IntToken)
                        {
                            int offset = ((IntToken)nextToken).Value;
                            // A bare "-0" with no unit after it means an offset of zero days. Any
                            // other offset must be followed by D, W or M.
                            if (offset == 0 && myLexer.Current is IdentifierToken == false)
                            {
                                result = new AtDateAndAggregationName("D", 0, aggName);
                            }
                            else
                            {
                                // This returns the unit token that became Current after the
                                // integer, and moves past it.
                                nextToken = MoveToNextToken();
                                if (nextToken is IdentifierToken == false)
                                {
                                    throw new ExpressionException("Expected D, W or M", nextToken.Position);
                                }
                                // The unit is upper-cased, so "d", "w" and "m" are accepted as
                                // well.
                                string unit = ((IdentifierToken)nextToken).Value.ToUpper();
                                if (unit != "D" && unit != "W" && unit != "M")
                                {
                                    throw new ExpressionException("Expected D, W or M", nextToken.Position);
                                }
                                result = new AtDateAndAggregationName(unit, offset, aggName);
                            }
                        }
                        else // Symbol Token
                        {
                            // The lexer can deliver the number and unit as a single symbol such as
                            // "10W". The last character is taken as the unit and the rest as the
                            // number, so "10W" gives offset 10 with unit "W".
                            string symbol = ((SymbolToken)nextToken).Value;

                            string sNum, sUnit;
                            // The unit is the last character exactly as written. Unlike the
                            // separate-token path it is not upper-cased, so only upper-case D, W
                            // and M pass.
                            sNum = symbol.Substring(0, symbol.Length - 1);
                            sUnit = symbol.Substring(symbol.Length - 1);
                            try
                            {
                                // Convert.ToInt32 throws FormatException when the prefix is not a
                                // number, as with "ABW", and that is reported as "Expected an
                                // integer offset" at the symbol.
                                int offset = System.Convert.ToInt32(sNum);
                                if (sUnit != "D" && sUnit != "W" && sUnit != "M") 
                                {
                                    // This ExpressionException is not a FormatException, so the
                                    // catch below lets it through with its own message.
                                    throw new ExpressionException("Expected D, W or M", nextToken.Position);
                                }
                                result = new AtDateAndAggregationName(sUnit, offset, aggName);
                            }
                            catch (FormatException)
                            {
                                throw new ExpressionException("Expected an integer offset", nextToken.Position);
                            }
                        }
                    }
                    else
                    {
                        // After ':' with no name and no '-', only an integer may start the value.
                        if (nextToken is IntToken == false)
                        {
                            throw new ExpressionException("Expected an integer year", nextToken.Position);
                        }

                        int year = ((IntToken)nextToken).Value;
                        // Year 0 is not a date but a relative offset of zero, optionally followed
                        // by a unit, so ":0W" means zero weeks.
                        if (year == 0)
                        {
                            result = new AtDateAndAggregationName("D", 0, aggName);
                            // The unit after 0 is optional and is detected by peeking at Current,
                            // so ":0" alone means zero days.
                            if (myLexer.Current is IdentifierToken)
                            {
                                nextToken = MoveToNextToken();
                                // This is upper-cased like the other separate-token units before
                                // it is checked against D, W and M.
                                string unit = ((IdentifierToken)nextToken).Value.ToUpper();
                                if (unit != "D" && unit != "W" && unit != "M")
                                {
                                    throw new ExpressionException("Expected D, W or M", nextToken.Position);
                                }
                                result = new AtDateAndAggregationName(unit, 0, aggName);
                            }
                        }
                        else
                        {
                            // A non-zero year must be followed by "/month/day", and each part must
                            // be an integer token.
                            ReadExpected('/');
                            nextToken = MoveToNextToken();
                            if (nextToken is IntToken == false)
                            {
                                throw new ExpressionException("Expected an integer month", nextToken.Position);
                            }
                            int month = ((IntToken)nextToken).Value;

                            ReadExpected('/');
                            nextToken = MoveToNextToken();
                            if (nextToken is IntToken == false)
                            {
                                throw new ExpressionException("Expected an integer day", nextToken.Position);
                            }
                            int day = ((IntToken)nextToken).Value;

                            try
                            {
                                // DateTime's constructor rejects an impossible year, month or day.
                                // That failure is reported as "Invalid date" at the day token.
                                DateTime atDate = new DateTime(year, month, day);
                                result = new AtDateAndAggregationName(atDate, aggName);
                            }
                            catch (Exception)
                            {
                                throw new ExpressionException("Invalid date", nextToken.Position);
                            }
                        }
                    }

                    // The closing ')' is required only when an aggregation name opened a '('
                    // earlier.
                    if (aggName != null)
                    {
                        ReadExpected(')');
                    }
                    return result;
                }

                return new AtDateAndAggregationName(DateTime.MaxValue, null);
            }

            /// <summary>
            /// The bounds are kept as parsed and their order is not checked, so "7-3" gives (7, 3).
            /// </summary>
            private struct ContractRange
            {
                public readonly int MinContractNum;
                public readonly int MaxContractNum;

                public ContractRange(int min, int max)
                {
                    MinContractNum = min;
                    MaxContractNum = max;
                }
            }

            /// <summary>
            /// This parses the contract range after the second '/'. "}" gives (0,0), "n" gives
            /// (0,n), "n-m" gives (n,m), "n-" gives (n,0) and "-m" gives (0,m). A zero bound
            /// therefore means that end was not given. The closing '}' is left for the caller.
            /// </summary>
            private ContractRange parseContractRange()
            {
                // The '}' is only peeked here, so the caller's ReadExpected('}') still finds it.
                if (IsNext('}'))
                {
                    return new ContractRange(0, 0);
                }

                LexerToken nextToken = MoveToNextToken();
                if (nextToken is IntToken)
                {
                    int min = ((IntToken)nextToken).Value;
                    if (IsNext('-'))
                    {
                        ReadExpected('-');
                        // The upper bound is peeked rather than consumed, so "n-" followed by '}'
                        // leaves the brace in place.
                        nextToken = myLexer.Current;
                        if (nextToken is IntToken)
                        {
                            int max = ((IntToken)nextToken).Value;
                            MoveToNextToken();
                            return new ContractRange(min, max);
                        }
                        else
                        {
                            return new ContractRange(min, 0);
                        }
                    }
                    else
                    {
                        // A single number is the upper bound, so "5" gives (0, 5), the same as
                        // "-5".
                        return new ContractRange(0, min);
                    }
                }
                else if (nextToken is CharToken && ((CharToken)nextToken).Value == '-')
                {
                    nextToken = MoveToNextToken();
                    if (nextToken is IntToken)
                    {
                        int max = ((IntToken)nextToken).Value;
                        return new ContractRange(0, max);
                    }
                    throw new ExpressionException("Expected contract range", nextToken.Position);
                }

                // Any other token, for example a symbol, is rejected at its own position.
                throw new ExpressionException("Expected contract range", nextToken.Position);
            }

            /// <summary>
            /// Only one of the two fields carries information. ":n" leaves ExpDateOverride at
            /// DateTime.MaxValue, and ":(y/m/d)" leaves Alignment at 0.
            /// </summary>
            private struct AlignmentOrExpDateOverride
            {
                public readonly int Alignment;
                public readonly DateTime ExpDateOverride;

                public AlignmentOrExpDateOverride(int alignment, DateTime expDateOverride)
                {
                    Alignment = alignment;
                    ExpDateOverride = expDateOverride;
                }
            }

            /// <summary>
            /// ":n" sets an integer alignment. ":(y/m/d)" sets an explicit expiry date with
            /// alignment 0. No ':' gives (0, DateTime.MaxValue), where MaxValue means no override.
            /// </summary>
            private AlignmentOrExpDateOverride parseAlignmentOrExpDateOverride()
            {
                if (IsNext(':'))
                {
                    ReadExpected(':');
                    LexerToken nextToken = MoveToNextToken();
                    // A negative alignment cannot be written. '-' lexes as a character token that
                    // is neither an integer nor '(', so ":-1" reports "Expected expiry date
                    // alignment or override".
                    if (nextToken is IntToken)
                    {
                        int alignment = ((IntToken)nextToken).Value;
                        return new AlignmentOrExpDateOverride(alignment, DateTime.MaxValue);
                    }
                    else if (nextToken is CharToken && ((CharToken)nextToken).Value == '(')
                    {
                        nextToken = MoveToNextToken();
                        if (nextToken is IntToken == false)
                        {
                            throw new ExpressionException("Expected an integer year", nextToken.Position);
                        }
                        int year = ((IntToken)nextToken).Value;
                        ReadExpected('/');
                        nextToken = MoveToNextToken();
                        if (nextToken is IntToken == false)
                        {
                            throw new ExpressionException("Expected an integer month", nextToken.Position);
                        }
                        int month = ((IntToken)nextToken).Value;
                        ReadExpected('/');
                        nextToken = MoveToNextToken();
                        if (nextToken is IntToken == false)
                        {
                            throw new ExpressionException("Expected an integer day", nextToken.Position);
                        }
                        int day = ((IntToken)nextToken).Value;
                        // The ')' is read before the date is built, so an impossible date is
                        // reported at the day token although the parenthesis is already consumed.
                        ReadExpected(')');
                        try
                        {
                            DateTime result = new DateTime(year, month, day);
                            return new AlignmentOrExpDateOverride(0, result);
                        }
                        catch (Exception)
                        {
                            throw new ExpressionException("Invalid date", nextToken.Position);
                        }
                    }
                    else
                    {
                        throw new ExpressionException("Expected expiry date alignment or override", nextToken.Position);
                    }
                }

                return new AlignmentOrExpDateOverride(0, DateTime.MaxValue);
            }

            /// <summary>
            /// Returns DateTime.MaxValue when no ":y/m/d" follows, which is the same no-date
            /// convention the other date parsers use.
            /// </summary>
            private DateTime parseDateAt()
            {
                if (IsNext(':'))
                {
                    ReadExpected(':');

                    LexerToken nextToken = MoveToNextToken();

                    if (nextToken is IntToken == false)
                    {
                        throw new ExpressionException("Expected an integer year", nextToken.Position);
                    }
                    int year = ((IntToken)nextToken).Value;

                    ReadExpected('/');
                    nextToken = MoveToNextToken();
                    if (nextToken is IntToken == false)
                    {
                        throw new ExpressionException("Expected an integer month", nextToken.Position);
                    }
                    int month = ((IntToken)nextToken).Value;

                    ReadExpected('/');
                    nextToken = MoveToNextToken();
                    if (nextToken is IntToken == false)
                    {
                        throw new ExpressionException("Expected an integer day", nextToken.Position);
                    }
                    int day = ((IntToken)nextToken).Value;

                    try
                    {
                        return new DateTime(year, month, day);
                    }
                    catch (Exception)
                    {
                        throw new ExpressionException("Invalid date", nextToken.Position);
                    }
                }

                return DateTime.MaxValue;
            }

            /// <summary>
            /// This mirrors ReadLevel55Object for type checking. The root, months set and range are
            /// parsed only to consume and validate the tokens, and their values are discarded.
            /// </summary>
            private Type ReadLevel55Type()
            {
                if (IsNext('{'))
                {
                    CharToken optoken = ReadNextChar();
                    LexerToken firstSymbol = myLexer.Current;
                    ArrayList rootOrSeries = new ArrayList();
                    ArrayList alignments = new ArrayList();
                    ArrayList newExpDates = new ArrayList();
                    // In the type path each series element is a Type. The lists are filled exactly
                    // as in ReadLevel55Object so that the same branches and signatures are
                    // checked.
                    Type symbol = ReadLevel56Type();
                    InputPosition errPosAlign = myLexer.Current.Position;
                    AlignmentOrExpDateOverride alignOrExpDateOverride = parseAlignmentOrExpDateOverride();
                    int alignment = alignOrExpDateOverride.Alignment;
                    System.DateTime explicitExpDate = alignOrExpDateOverride.ExpDateOverride;
                    if (IsNext('/'))
                    {
                        if (firstSymbol is SymbolToken)
                        {
                            // The root text is read only so that a first element that is not a
                            // symbol fails with "Expected root", as it does during evaluation.
                            string root = ((SymbolToken)firstSymbol).Value;
                        }
                        else
                        {
                            throw new ExpressionException("Expected root", firstSymbol.Position);
                        }

                        if (explicitExpDate.Equals(DateTime.MaxValue) == false)
                        {
                            throw new ExpressionException("Invalid alignment", errPosAlign);
                        }

                        ReadExpected('/');
                        if (IsNext('/') == false)
                        {
                            LexerToken nextToken = MoveToNextToken();
                            if (nextToken is SymbolToken)
                            {
                                string mSet = ((SymbolToken)nextToken).Value;
                            }
                            else
                            {
                                throw new ExpressionException("Expected months set", nextToken.Position);
                            }
                        }
                        ReadExpected('/');
                        ContractRange cr = parseContractRange();
                    }
                    else if (IsNext(','))
                    {
                        rootOrSeries.Add(symbol);
                        alignments.Add(alignment);
                        newExpDates.Add(explicitExpDate);

                        while (IsNext(','))
                        {
                            ReadExpected(',');
                            symbol = ReadLevel56Type();
                            rootOrSeries.Add(symbol);
                            alignOrExpDateOverride = parseAlignmentOrExpDateOverride();
                            alignments.Add(alignOrExpDateOverride.Alignment);
                            newExpDates.Add(alignOrExpDateOverride.ExpDateOverride);
                        }
                    }
                    else
                    {
                        rootOrSeries.Add(symbol);
                        alignments.Add(alignment);
                        newExpDates.Add(explicitExpDate);
                    }

                    // Every brace form must end with '}' before the optional ':' suffix is read.
                    ReadExpected('}');

                    AtDateAndAggregationName absoluteOrOffset = parseAtDateAndAggregationName();

                    Function f;
                    // The overload depends only on the suffix kind and on whether a series was
                    // collected, which is the same decision the evaluation path makes.
                    if (absoluteOrOffset.IsAbsolute) 
                    {
                        if (rootOrSeries.Count > 0)
                        {
                            // This is the absolute #SFC signature: symbols, alignments, expiry
                            // overrides, the date, the aggregation name and the full-creation
                            // flag.
                            f = FindFunctionIfItExists(
                                "#SFC",
                                new Type[] {
	                                typeof(SymbolToken[]),
	                                typeof(int[]),
	                                typeof(System.DateTime[]),
	                                typeof(System.DateTime),
	                                typeof(string),
	                                typeof(bool)
                                },
                                optoken.Position); 
                            if (f == null)
                            {
                                TokenDoesntMakeSense(optoken);
                            }
                            return f.GetReturnType();
                        }
                    
                        // The root form collects no series, so it arrives here: root, alignment,
                        // months set, minimum and maximum contract, date, name and flag.
                        Function df = FindFunctionIfItExists(
                        "#DFC",
                        new Type[] {
	                                typeof(string),
	                                typeof(int),
	                                typeof(string),
	                                typeof(int),
	                                typeof(int),
	                                typeof(System.DateTime),
	                                typeof(string),
	                                typeof(bool)
                        },
                        optoken.Position);
                        if (df == null)
                        {
                            TokenDoesntMakeSense(optoken);
                        }
                        return df.GetReturnType();
                    }
                    else
                    {
                        if (rootOrSeries.Count > 0)
                        {
                            // The relative #SFC signature replaces the date with an int offset and
                            // a unit string.
                            f = FindFunctionIfItExists(
                                "#SFC",
                                new Type[] {
	                                typeof(SymbolToken[]),
	                                typeof(int[]),
	                                typeof(System.DateTime[]),
	                                typeof(int),
	                                typeof(string),
	                                typeof(string),
                                    typeof(bool)
                                },
                                optoken.Position);
                            if (f == null)
                            {
                                TokenDoesntMakeSense(optoken);
                            }
                            return f.GetReturnType();
                        }

                        Function df = FindFunctionIfItExists(
                        "#DFC",
                        new Type[] {
	                                typeof(string),
	                                typeof(int),
	                                typeof(string),
	                                typeof(int),
	                                typeof(int),
	                                typeof(int),
	                                typeof(string),
	                                typeof(string),
                                    typeof(bool)
                        },
                        optoken.Position);
                        if (df == null)
                        {
                            TokenDoesntMakeSense(optoken);
                        }
                        return df.GetReturnType();
                    }
                }

                // Without a '{', this level is just the parenthesis level.
                return ReadLevel56Type();
            }

            /// <summary>
            /// This handles the brace forms. {ROOT:align/months/range} calls #DFC with the root
            /// text, months set and contract range. {s1:a1, s2:a2, ...} or {s} calls #SFC with the
            /// symbol list and each one's alignment or expiry override. A trailing :date or :offset
            /// chooses between the absolute and relative overloads.
            /// </summary>
            private object ReadLevel55Object(bool fullCreation)
            {
                if (IsNext('{'))
                {
                    CharToken optoken = ReadNextChar();
                    // The first token is captured before it is parsed, because the root form needs
                    // the raw SymbolToken text rather than the parsed value.
                    LexerToken firstSymbol = myLexer.Current;
                    ArrayList rootOrSeries = new ArrayList();
                    ArrayList alignments = new ArrayList();
                    ArrayList newExpDates = new ArrayList();
                    // The first element is parsed fully, so it may be a parenthesised expression.
                    // In a series, such a value is refused later when the elements are converted
                    // to symbol tokens.
                    object symbol = ReadLevel56Object(fullCreation);
                    // This is captured before the suffix is parsed, so an override rejected in the
                    // root form is reported where its ':' stands.
                    InputPosition errPosAlign = myLexer.Current.Position;
                    AlignmentOrExpDateOverride alignOrExpDateOverride = parseAlignmentOrExpDateOverride();
                    int alignment = alignOrExpDateOverride.Alignment;
                    System.DateTime explicitExpDate = alignOrExpDateOverride.ExpDateOverride;
                    string root = "";
                    // This is the months set used when the root form leaves the months field
                    // empty, as in ROOT//range.
                    string mSet = "FGHJKMNQUVXZ";
                    ContractRange cr = new ContractRange(0, 0);
                    // In the root form nothing is added to rootOrSeries, which is what later
                    // routes the call to #DFC rather than #SFC.
                    if (IsNext('/'))
                    {
                        if (firstSymbol is SymbolToken)
                        {
                            root = ((SymbolToken)firstSymbol).Value;
                        }
                        else
                        {
                            throw new ExpressionException("Expected root", firstSymbol.Position);
                        }

                        // The root form accepts only an integer alignment. A (y/m/d) expiry
                        // override is rejected, and the error points at where the override
                        // started.
                        if (explicitExpDate.Equals(DateTime.MaxValue) == false)
                        {
                            throw new ExpressionException("Invalid alignment", errPosAlign);
                        }

                        // For example, {ROOT:2/HMUZ/1-4} gives root "ROOT", alignment 2, months
                        // set "HMUZ" and range (1, 4), while {ROOT//} keeps the default months and
                        // range (0, 0). The months text must arrive as one symbol token.
                        ReadExpected('/');
                        if (IsNext('/') == false)
                        {
                            LexerToken nextToken = MoveToNextToken();
                            if (nextToken is SymbolToken)
                            {
                                mSet = ((SymbolToken)nextToken).Value;
                            }
                            else
                            {
                                throw new ExpressionException("Expected months set", nextToken.Position);
                            }
                        }
                        ReadExpected('/');
                        cr = parseContractRange();
                    }
                    else if (IsNext(','))
                    {
                        // The three lists are kept index-aligned. Entry i of alignments and
                        // newExpDates belongs to symbol i, including the first symbol, which was
                        // parsed before the comma check.
                        rootOrSeries.Add(symbol);
                        alignments.Add(alignment);
                        newExpDates.Add(explicitExpDate);

                        while (IsNext(','))
                        {
                            ReadExpected(',');
                            symbol = ReadLevel56Object(fullCreation);
                            rootOrSeries.Add(symbol);
                            alignOrExpDateOverride = parseAlignmentOrExpDateOverride();
                            alignments.Add(alignOrExpDateOverride.Alignment);
                            newExpDates.Add(alignOrExpDateOverride.ExpDateOverride);
                        }
                    }
                    else
                    {
                        rootOrSeries.Add(symbol);
                        alignments.Add(alignment);
                        newExpDates.Add(explicitExpDate);
                    }

                    ReadExpected('}');

                    AtDateAndAggregationName absoluteOrOffset = parseAtDateAndAggregationName();
                    // This is null unless the suffix used the name(...) wrapper.
                    string aggName = absoluteOrOffset.AggregationName;

                    Function f;
                    // With no ':' suffix at all, IsAbsolute is true and atDate is
                    // DateTime.MaxValue, which the functions receive as the no-date value.
                    if (absoluteOrOffset.IsAbsolute) 
                    {
                        System.DateTime atDate = absoluteOrOffset.AtDate;

                        if (rootOrSeries.Count > 0)
                        {
                            f = FindFunctionIfItExists(
                                "#SFC",
                                new Type[] {
	                                typeof(SymbolToken[]),
	                                typeof(int[]),
	                                typeof(System.DateTime[]),
	                                typeof(System.DateTime),
	                                typeof(string),
	                                typeof(bool)
                                },
                                optoken.Position); 
                            if (f == null)
                            {
                                TokenDoesntMakeSense(optoken);
                            }
                            // #SFC takes raw symbol tokens. Any element that evaluated to
                            // something else, for example a parenthesised expression, is rejected.
                            SymbolToken[] sa = new SymbolToken[rootOrSeries.Count];
                            for (int i = 0; i < sa.Length; i++)
                            {
                                if (rootOrSeries[i] is SymbolToken)
                                {
                                    sa[i] = (SymbolToken)rootOrSeries[i];
                                }
                                else
                                {
                                    TokenDoesntMakeSense(optoken);
                                }
                            }
                            // ArrayList.ToArray(Type) produces typed arrays so the call matches
                            // the int[] and DateTime[] parameters of the #SFC signature.
                            int[] offsets = (int[])alignments.ToArray(typeof(int));
                            System.DateTime[] expDates = (System.DateTime[])newExpDates.ToArray(typeof(System.DateTime));
                            // fullCreation reaches a function only through these #SFC and #DFC
                            // calls. Every other level just passes it down.
                            return Call(f, new object[] { sa, offsets, expDates, atDate, aggName, fullCreation }, optoken.Position);
                        }

                        Function df = FindFunctionIfItExists(
                        "#DFC",
                        new Type[] {
	                                typeof(string),
	                                typeof(int),
	                                typeof(string),
	                                typeof(int),
	                                typeof(int),
	                                typeof(System.DateTime),
	                                typeof(string),
	                                typeof(bool)
                        },
                        optoken.Position);
                        if (df == null)
                        {
                            TokenDoesntMakeSense(optoken);
                        }
                        // The root form passes its parsed parts. The value that ReadLevel56Object
                        // produced for the first element is not among the arguments.
                        return Call(df, new object[] { root, alignment, mSet, cr.MinContractNum, cr.MaxContractNum, atDate, aggName, fullCreation }, optoken.Position);
                    }
                    else
                    {
                        string unit = absoluteOrOffset.Unit;
                        int offset = absoluteOrOffset.Offset;
    
                        if (rootOrSeries.Count > 0)
                        {
                            f = FindFunctionIfItExists(
                                "#SFC",
                                new Type[] {
	                                typeof(SymbolToken[]),
	                                typeof(int[]),
	                                typeof(System.DateTime[]),
	                                typeof(int),
	                                typeof(string),
	                                typeof(string),
                                    typeof(bool)
                                },
                                optoken.Position);
                            if (f == null)
                            {
                                TokenDoesntMakeSense(optoken);
                            }
                            SymbolToken[] sa = new SymbolToken[rootOrSeries.Count];
                            for (int i = 0; i < sa.Length; i++)
                            {
                                if (rootOrSeries[i] is SymbolToken)
                                {
                                    sa[i] = (SymbolToken)rootOrSeries[i];
                                }
                                else
                                {
                                    TokenDoesntMakeSense(optoken);
                                }
                            }
                            int[] offsets = (int[])alignments.ToArray(typeof(int));
                            System.DateTime[] expDates = (System.DateTime[])newExpDates.ToArray(typeof(System.DateTime));
                            // The relative forms pass Offset and Unit in place of the date, so
                            // ":-2W" gives offset 2 and unit "W".
                            return Call(f, new object[] { sa, offsets, expDates, offset, unit, aggName, fullCreation }, optoken.Position);
                        }

                        Function df = FindFunctionIfItExists(
                        "#DFC",
                        new Type[] {
	                                typeof(string),
	                                typeof(int),
	                                typeof(string),
	                                typeof(int),
	                                typeof(int),
	                                typeof(int),
	                                typeof(string),
	                                typeof(string),
                                    typeof(bool)
                        },
                        optoken.Position);
                        if (df == null)
                        {
                            TokenDoesntMakeSense(optoken);
                        }
                        return Call(df, new object[] { root, alignment, mSet, cr.MinContractNum, cr.MaxContractNum, offset, unit, aggName, fullCreation }, optoken.Position);
                    }
                }

                return ReadLevel56Object(fullCreation); 

            }

            private Type ReadLevel56Type()
            {
                // This mirrors ReadLevel56Object. The group is read at the logical level, and when
                // a one-argument "()" function exists, its return type becomes the group's type.
                if (IsNext('('))
                {
                    CharToken optoken = ReadNextChar();
                    Type result = ReadLogicalType();
                    ReadExpected(')');
                    Function f = FindFunctionIfItExists("()", new Type[] { result }, optoken.Position);
                    if (f != null)
                    {
                        return f.GetReturnType();
                    }
                    return result;
                }

                return ReadLevel6Type();
            }

            /// <summary>
            /// A parenthesised group is parsed at the logical level, so ',' and '|' are not
            /// accepted inside it. If a single-argument "()" function exists for the group's type,
            /// it is applied to the group's value.
            /// </summary>
            private object ReadLevel56Object(bool fullCreation)
            {
                if (IsNext('('))
                {
                    CharToken optoken = ReadNextChar();
                    object result = ReadLogicalObject(fullCreation);
                    ReadExpected(')');
                    // If no such function exists, the group's value is returned unchanged, so (1 +
                    // 2) is simply the value of 1 + 2.
                    Function f = FindFunctionIfItExists("()", new Type[] { result.GetType() }, optoken.Position);
                    if (f != null)
                    {
                        result = Call(f, new object[] { result }, optoken.Position);
                    }
                    return result;
                }

                return ReadLevel6Object(fullCreation);
            }

            private Type ReadLevel6Type()
            {
                // Consumes the first token of the atom. Integers and doubles map to int and
                // double, and a bare character token in operand position, such as ')' or '*',
                // throws.
                LexerToken nextToken = MoveToNextToken();
                if (nextToken is IntToken)
                {
                    return typeof(int);
                }
                else if (nextToken is DoubleToken)
                {
                    return typeof(double);
                }
                else if (nextToken is CharToken)
                {
                    TokenDoesntMakeSense(nextToken);
                    return null; //unreachable code
                }
                else if (nextToken is IdentifierToken && IsNext('('))
                {
                    RawParametersFunction rpf = FindRawParametersFunctionIfItExists(((IdentifierToken)nextToken).Value, nextToken.Position);
                    if (rpf != null)
                    {
                        // Current is still the '(' token while the lexer position sits just after
                        // it. ReadRaw takes the text up to the matching ')', for example "a(b)c"
                        // for name(a(b)c), and CheckParameters validates it without calling the
                        // function.
                        string rawData = myLexer.ReadRaw();
                        rpf.CheckParameters(rawData, nextToken.Position, myLexer.ValidityChecker);
                        // Drops the stale '(' and makes the ')' left by ReadRaw current, so that
                        // ReadExpected can consume it.
                        MoveToNextToken();
                        ReadExpected(')');
                        return rpf.GetReturnType();
                    }
                    MoveToNextToken(); //eat (
                    ArrayList parametersList = new ArrayList();
                    if (IsNext(')'))
                    {
                        MoveToNextToken(); //eat )
                    }
                    else
                    {
                        // The type path accepts only a literal positive integer as the count,
                        // while evaluation accepts any expression at the +/- level that yields an
                        // int.
                        AggregationModifierFunction am = FindAggregationModifierFunctionIfItExists(((IdentifierToken)nextToken).Value, nextToken.Position);
                        // The modifier form applies only when the current finder reports
                        // IsAggregationModifiable. Otherwise the same name is parsed as an
                        // ordinary call with its own arguments.
                        if (am != null && myFunctionFinder.IsAggregationModifiable)
                        {
                            ArrayList parameters = new ArrayList();
                            parameters.Add(myFunctionFinder);
                            FunctionFinder fncFndr = myFunctionFinder;
                            // A modifier found as (FunctionCollection, int) expects a count and a
                            // ',' first, as in name(3, inner). The one-parameter kind takes the
                            // inner expression directly.
                            if (am.GetParameterTypes().Length > 1)
                            {
                                // Both errors are reported at the function name, not at the count
                                // token.
                                if (!(myLexer.Current is IntToken))
                                    throw new ExpressionException("Expected an integer", nextToken.Position);
                                if (((IntToken)myLexer.Current).Value < 1)
                                    throw new ExpressionException("Expected a positive integer", nextToken.Position);
                                // The count is taken from the literal token and becomes the
                                // modifier's second argument.
                                parameters.Add(((IntToken)myLexer.Current).Value);
                                MoveToNextToken();
                                ReadExpected(',');
                            }
                            // The modifier is actually called during type checking, because the
                            // finder it returns is what the inner expression must be checked
                            // against. The saved finder is restored once the inner expression is
                            // read.
                            myFunctionFinder = Call(am, parameters.ToArray(), nextToken.Position) as FunctionFinder;
                            Type result = ReadLogicalType();
                            myFunctionFinder = fncFndr;
                            ReadExpected(')');
                            return result;
                        }

                        // Arguments are read at the comparison level, as in evaluation, and their
                        // types are collected in order.
                        while (true)
                        {
                            Type t = ReadComparisonType();
                            parametersList.Add(t);
                            if (IsNext(')'))
                            {
                                MoveToNextToken(); //eat )
                                break; //from while(true)
                            }
                            ReadExpected(',');
                        }
                    }

                    string fName = ((IdentifierToken)nextToken).Value;
                    // ToArray(typeof(Type)) gives the Type[] the finder expects. An empty list
                    // means a zero-argument lookup for name().
                    Function f = FindFunctionIfItExists(fName, (Type[])parametersList.ToArray(typeof(Type)), nextToken.Position);
                    if (f != null)
                    {
                        return f.GetReturnType();
                    }
                    // The fallback uses the identifier token's class as the first type, matching
                    // the evaluation path, which passes the token itself.
                    if (parametersList.Count == 1 && parametersList[0] == typeof(int)) //obj(x) can be x[0] for array, timeseries
                    {
                        f = FindFunctionIfItExists("()", new Type[] { nextToken.GetType(), typeof(int) }, nextToken.Position);
                        if (f != null)
                        {
                            return f.GetReturnType();
                        }
                    }
                    // This is reached when neither the named function nor the "()" fallback
                    // exists, and the message names the identifier as written.
                    throw new ExpressionException("Could not find function " + fName, nextToken.Position);
                }

                // A non-call token's type is its token class, which is how series tokens
                // participate in overload lookup.
                return nextToken.GetType();
            }

            private object ReadLevel6Object(bool fullCreation)
            {
                LexerToken nextToken = MoveToNextToken();
                // A literal becomes its boxed value. No function is involved, so its runtime type
                // is exactly int or double.
                if (nextToken is IntToken)
                {
                    return ((IntToken)nextToken).Value;
                }
                else if (nextToken is DoubleToken)
                {
                    return ((DoubleToken)nextToken).Value;
                }
                else if (nextToken is CharToken)
                {
                    TokenDoesntMakeSense(nextToken);
                    return null; //unreachable code
                }
                else if (nextToken is IdentifierToken && IsNext('('))
                {
                    // A raw-parameters function gets the text inside its parentheses unparsed,
                    // read straight from the lexer. Afterwards the parser moves past it and
                    // requires ')'.
                    RawParametersFunction rpf = FindRawParametersFunctionIfItExists(((IdentifierToken)nextToken).Value, nextToken.Position);
                    if (rpf != null)
                    {
                        string rawData = myLexer.ReadRaw();
                        MoveToNextToken();
                        ReadExpected(')');
                        // The raw text is the function's only argument, and the function does its
                        // own parsing of it.
                        return Call(rpf, new object[] { rawData }, nextToken.Position);
                    }

                    MoveToNextToken(); //eat (
                    ArrayList parametersList = new ArrayList();
                    if (IsNext(')'))
                    {
                        MoveToNextToken(); //eat )
                    }
                    else
                    {
                        // This is an aggregation modifier call such as name(inner) or name(n,
                        // inner). The modifier returns a different FunctionFinder, which is
                        // swapped in while the inner expression is parsed and restored afterwards.
                        // As a result, every function inside the parentheses resolves against the
                        // modified set.
                        AggregationModifierFunction am = FindAggregationModifierFunctionIfItExists(((IdentifierToken)nextToken).Value, nextToken.Position);
                        if (am != null && myFunctionFinder.IsAggregationModifiable)
                        {
                            // The modifier's first argument is the current finder, and for the
                            // two-parameter kind the count follows it.
                            parametersList.Add(myFunctionFinder);
                            FunctionFinder fncFndr = myFunctionFinder;
                            int num = 0;
                            if (am.GetParameterTypes().Length > 1)
                            {
                                // The optional count is evaluated as an expression at the +/-
                                // level and cast to int, so a non-int result throws an
                                // InvalidCastException here.
                                num = (int)ReadPlusMinusObject(fullCreation);
                                ReadExpected(',');
                                parametersList.Add(num);
                            }
                            myFunctionFinder = Call(am, parametersList.ToArray(), nextToken.Position) as FunctionFinder;
                            // The inner expression is read at the logical level, so ',' and '|'
                            // end it, and the ')' must come next.
                            object result = ReadLogicalObject(fullCreation);
                            // If a "ModifierShim" function exists for the result type, the result
                            // is wrapped with display text. The text is the modifier name plus "("
                            // and, when a count was given, the count and ", ", so a count of 3
                            // gives "name(3, ". A count of 0 is treated as absent.
                            Function resultShim = FindFunctionIfItExists("ModifierShim", new Type[] { typeof(string), result.GetType() }, nextToken.Position);
                            object resultWithShim = null;
                            if (resultShim != null)
                            {
                                resultWithShim = Call(resultShim, new object[] { am.GetDisplayName() + "(" + (num == 0? "" : num + ", "), result }, nextToken.Position);
                            }
                            // The previous finder is put back before ')' is read, so lookups after
                            // the closing parenthesis use it again.
                            myFunctionFinder = fncFndr;
                            ReadExpected(')');
                            if (resultWithShim != null)
                            {
                                return resultWithShim;
                            }
                            return result;
                        }
    
                        // Arguments are parsed at the comparison level, so a bare ',' ends an
                        // argument and AND, OR and NOT inside an argument need their own
                        // parentheses. If an argument fails, the arguments already built are
                        // freed.
                        while (true)
                        {
                            object o;
                            try
                            {
                                o = ReadComparisonObject(fullCreation);
                            }
                            catch
                            {
                                // The arguments collected so far have been read but not yet passed
                                // on, so this parser still owns them and must free them.
                                foreach (object obj in parametersList)
                                {
                                    myFreeObjectFunction(obj);
                                }
                                throw;
                            }
                            parametersList.Add(o);
                            if (IsNext(')'))
                            {
                                MoveToNextToken(); //eat )
                                break; //from while(true)
                            }
                            ReadExpected(',');
                        }
                    }
    
                    string fName = ((IdentifierToken)nextToken).Value;
                    // Overloads are matched on the runtime types of the argument values, in order.
                    Type[] argumentTypes = new Type[parametersList.Count];
                    for (int i = 0; i < argumentTypes.Length; i++)
                        argumentTypes[i] = parametersList[i].GetType();
                    Function f = FindFunctionIfItExists(fName, argumentTypes, nextToken.Position);
                    if (f != null)
                    {
                        // Call takes over all the arguments, and on failure it frees them itself.
                        return Call(f, parametersList.ToArray(), nextToken.Position);
                    }
                    // If no function named fName takes a single int, f(n) falls back to the "()"
                    // function on the identifier token itself. This lets a name be indexed like a
                    // series, so x(3) is treated like x[3].
                    if (argumentTypes.Length == 1 && argumentTypes[0] == typeof(int)) //obj(x) can be x[0] for array, timeseries
                    {
                        f = FindFunctionIfItExists("()", new Type[] { nextToken.GetType(), typeof(int) }, nextToken.Position);
                        if (f != null)
                        {
                            // The identifier token itself becomes the first argument and the
                            // integer the second.
                            return Call(f, new object[] { nextToken, parametersList[0] }, nextToken.Position);
                        }
                    }
                    throw new ExpressionException("Could not find function " + fName, nextToken.Position);
                }

                // Any other token, such as a symbol or string, is itself the value. This is why
                // the type path returns the token's own type.
                return nextToken;
            }

            /// <summary>
            /// This only peeks: it tests the current token without consuming it. It is false for
            /// any token that is not a CharToken, including the end of input.
            /// </summary>
            private bool IsNext(char c)
            {
                LexerToken nextToken = myLexer.Current;
                return (nextToken is CharToken && ((CharToken)nextToken).Value == c);
            }

            /// <summary>
            /// Matches an OperatorToken by its full text, so a "&lt;=" token does not match "&lt;".
            /// </summary>
            private bool IsNextOperator(string s)
            {
                LexerToken nextToken = myLexer.Current;
                return (nextToken is OperatorToken && ((OperatorToken)nextToken).Value == s);
            }

            /// <summary>
            /// Keyword operators are identifiers matched case-insensitively with the invariant
            /// culture.
            /// </summary>
            private bool IsNextOperatorIdentifier(string s)
            {
                LexerToken nextToken = myLexer.Current;
                return (nextToken is IdentifierToken && StringComparer.InvariantCultureIgnoreCase.Compare(((IdentifierToken)nextToken).Value, s) == 0);
            }

            /// <summary>
            /// Returns the consumed character token. Callers use its Value as the function name and
            /// its Position for errors.
            /// </summary>
            private CharToken ReadNextChar()
            {
                LexerToken nextToken = myLexer.Current;
                if (nextToken is CharToken)
                {
                    MoveToNextToken();
                    return (CharToken)nextToken;
                }
                else
                {
                    throw new ExpressionException("Expected a character", nextToken.Position);
                }
            }

            private OperatorToken ReadNextOperator()
            {
                LexerToken nextToken = myLexer.Current;
                if (nextToken is OperatorToken)
                {
                    MoveToNextToken();
                    return (OperatorToken)nextToken;
                }
                else
                {
                    throw new ExpressionException("Expected an operator", nextToken.Position);
                }
            }

            /// <summary>
            /// The token is returned with its original casing, and callers upper-case its Value for
            /// the lookup.
            /// </summary>
            private IdentifierToken ReadNextOperatorIdentifier()
            {
                LexerToken nextToken = myLexer.Current;
                if (nextToken is IdentifierToken)
                {
                    MoveToNextToken();
                    return (IdentifierToken)nextToken;
                }
                else
                {
                    throw new ExpressionException("Expected an operator", nextToken.Position);
                }
            }

            /// <summary>
            /// A non-character token and a wrong character give different messages, and both point
            /// at the offending token.
            /// </summary>
            private CharToken ReadExpected(char c)
            {
                // For example, when x[3 is followed by another character, the message is "Expected
                // the ] character.", and when an integer or the end of input stands there, it is
                // "Expected a character".
                LexerToken nextToken = myLexer.Current;
                if (nextToken is CharToken)
                {
                    if (((CharToken)nextToken).Value != c)
                    {
                        throw new ExpressionException("Expected the " + c + " character.", nextToken.Position);
                    }
                    MoveToNextToken();
                    return (CharToken)nextToken;
                }
                else
                {
                    throw new ExpressionException("Expected a character", nextToken.Position);
                }
            }

            /// <summary>
            /// Returns the token being left and advances the lexer, so callers get the token they
            /// just consumed.
            /// </summary>
            private LexerToken MoveToNextToken()
            {
                LexerToken currentToken = myLexer.Current;
                myLexer.MoveToNext();
                return currentToken;
            }

            /// <summary>
            /// These two wrappers build the argument type array for one-operand and two-operand
            /// operators.
            /// </summary>
            private Function FindFunction(string name, Type param, InputPosition position)
            {
                return FindFunction(name, new Type[] { param }, position);
            }

            private Function FindFunction(string name, Type param1, Type param2, InputPosition position)
            {
                return FindFunction(name, new Type[] { param1, param2 }, position);
            }

            /// <summary>
            /// When no overload matches exactly, the lookup retries once with the trailing run of
            /// identical argument types collapsed into a single array type, so variadic functions
            /// can be found. For example, ("f", double, int, int) becomes ("f", double, int[]), and
            /// ("f", int, int, int) becomes ("f", int[]). The run is found by the empty-bodied loop
            /// below. If the collapsed list has one entry, a second retry puts the first argument
            /// back in front, which gives ("f", int, int[]).
            /// </summary>
            private Function FindFunction(string name, Type[] parameters, InputPosition position)
            {
                // There are three outcomes. One match is returned, an ambiguous match throws with
                // the list of candidates, and no match triggers the array-collapsing retries.
                FunctionSearchResult result = myFunctionFinder.FindMatchingFunction(name, parameters);
                if (result is FunctionFoundSearchResult)
                {
                    FunctionFoundSearchResult result2 = (FunctionFoundSearchResult)result;
                    return result2.Function;
                }
                else if (result is FunctionNotFoundSearchResult)
                {
                    if (parameters.Length > 0)
                    {
                        Type parameter = parameters[parameters.Length - 1];
                        int pos;
                        for (pos = parameters.Length - 1; pos >= 0 && parameter == parameters[pos]; pos--) ;
                        Type[] newTypes = new Type[pos + 2];
                        Array.Copy(parameters, newTypes, pos + 1);
                        // Creating a one-element array of the last type is how its array type is
                        // obtained, so int gives int[]. The array itself is discarded.
                        newTypes[newTypes.Length - 1] = Array.CreateInstance(parameters[parameters.Length - 1], 1).GetType();
                        result = myFunctionFinder.FindMatchingFunction(name, newTypes);
                        if (result is FunctionFoundSearchResult)
                        {
                            FunctionFoundSearchResult result2 = (FunctionFoundSearchResult)result;
                            return result2.Function;
                        }
                        else if (result is FunctionNotFoundSearchResult && newTypes.Length == 1)
                        {
                            newTypes = new Type[] { parameters[0], newTypes[0] };
                            result = myFunctionFinder.FindMatchingFunction(name, newTypes);
                            if (result is FunctionFoundSearchResult)
                            {
                                FunctionFoundSearchResult result2 = (FunctionFoundSearchResult)result;
                                return result2.Function;
                            }
    
                        }
                    }
                    // This is reached when every retry fails. With no arguments at all, no retry
                    // is made.
                    throw new ExpressionException("Could not find function " + name, position);
                }
                else
                {
                    // Any result that is neither found nor not-found is treated as the ambiguous
                    // kind.
                    MultipleFunctionsFoundSearchResult result2 = (MultipleFunctionsFoundSearchResult)result;
                    ThrowOnMultipleFunctionsFoundSearchResult(result2, position);
                    return null; //unreachable
                }
            }

            /// <summary>
            /// Builds a readable list of all matching signatures for the ambiguity error, with ", "
            /// before every entry except the first.
            /// </summary>
            private void ThrowOnMultipleFunctionsFoundSearchResult(MultipleFunctionsFoundSearchResult result2, InputPosition position)
            {
                StringBuilder functionNames = new StringBuilder();
                // The flag starts false and is set after each entry, so the separator is written
                // only before the second and later entries.
                bool isFirst = false;
                foreach (Function f in result2.Functions)
                {
                    if (isFirst)
                    {
                        functionNames.Append(", ");
                    }
                    isFirst = true;
                    functionNames.Append(FunctionToString(f));
                }
                string str = functionNames.ToString();
                throw new ExpressionException("Could not discern which of the following functions should be called: " + str, position);
            }

            /// <summary>
            /// This repeats the array-collapsing fallback of FindFunction but returns null instead
            /// of throwing when nothing matches. An ambiguous match still throws, so callers only
            /// have to handle the "absent" case.
            /// </summary>
            private Function FindFunctionIfItExists(string name, Type[] parameters, InputPosition position)
            {
                FunctionSearchResult result = myFunctionFinder.FindMatchingFunction(name, parameters);
                if (result is FunctionFoundSearchResult)
                {
                    FunctionFoundSearchResult result2 = (FunctionFoundSearchResult)result;
                    return result2.Function;
                }
                else if (result is FunctionNotFoundSearchResult)
                {
                    if (parameters.Length > 0)
                    {
                        Type parameter = parameters[parameters.Length - 1];
                        int pos;
                        // The loop walks pos back while the types equal the last one. pos ends at
                        // the index just before the run, or -1 when every argument has the same
                        // type, which gives newTypes.Length == pos + 2.
                        for (pos = parameters.Length - 1; pos >= 0 && parameter == parameters[pos]; pos--) ;
                        Type[] newTypes = new Type[pos + 2];
                        Array.Copy(parameters, newTypes, pos + 1);
                        newTypes[newTypes.Length - 1] = Array.CreateInstance(parameters[parameters.Length - 1], 1).GetType();
                        result = myFunctionFinder.FindMatchingFunction(name, newTypes);
                        if (result is FunctionFoundSearchResult)
                        {
                            FunctionFoundSearchResult result2 = (FunctionFoundSearchResult)result;
                            return result2.Function;
                        }
                        else if (result is FunctionNotFoundSearchResult && newTypes.Length == 1)
                        {
                            newTypes = new Type[] { parameters[0], newTypes[0] };
                            result = myFunctionFinder.FindMatchingFunction(name, newTypes);
                            if (result is FunctionFoundSearchResult)
                            {
                                FunctionFoundSearchResult result2 = (FunctionFoundSearchResult)result;
                                return result2.Function;
                            }

                        }
                    }
                    // Null means absent. Callers then either throw through TokenDoesntMakeSense or
                    // try another form.
                    return null;
                }
                else
                {
                    MultipleFunctionsFoundSearchResult result2 = (MultipleFunctionsFoundSearchResult)result;
                    ThrowOnMultipleFunctionsFoundSearchResult(result2, position);
                    return null; //unreachable
                }
            }

            /// <summary>
            /// A modifier is looked up first as name(FunctionCollection), then as
            /// name(FunctionCollection, int). A match that is not an AggregationModifierFunction is
            /// treated as not found, so the second form is still tried.
            /// </summary>
            private AggregationModifierFunction FindAggregationModifierFunctionIfItExists(string name, InputPosition position)
            {
                // The one-parameter form is tried first, so a name that has both kinds resolves to
                // the one without a count.
                FunctionSearchResult result = myFunctionFinder.FindMatchingFunction(name, new Type[] { typeof(FunctionCollection) });
                if (result is FunctionFoundSearchResult)
                {
                    FunctionFoundSearchResult result2 = (FunctionFoundSearchResult)result;
                    if (result2.Function is AggregationModifierFunction)
                    {
                        return result2.Function as AggregationModifierFunction;
                    }
                    result = new FunctionNotFoundSearchResult();
                }

                if (result is FunctionNotFoundSearchResult)
                {
                    result = myFunctionFinder.FindMatchingFunction(name, new Type[] { typeof(FunctionCollection), typeof(int) });
                    if (result is FunctionFoundSearchResult)
                    {
                        FunctionFoundSearchResult result2 = (FunctionFoundSearchResult)result;
                        if (result2.Function is AggregationModifierFunction)
                        {
                            return result2.Function as AggregationModifierFunction;
                        }
                    }
                    else if (result is MultipleFunctionsFoundSearchResult)
                    {
                        MultipleFunctionsFoundSearchResult result2 = (MultipleFunctionsFoundSearchResult)result;
                        ThrowOnMultipleFunctionsFoundSearchResult(result2, position);
                        return null; //unreachable
                    }
                    return null;
                }
                else
                {
                    MultipleFunctionsFoundSearchResult result2 = (MultipleFunctionsFoundSearchResult)result;
                    ThrowOnMultipleFunctionsFoundSearchResult(result2, position);
                    return null; //unreachable
                }
            }

            private RawParametersFunction FindRawParametersFunctionIfItExists(string name, InputPosition position)
            {
                // Raw-parameter functions are found as taking one string. A string-taking function
                // of any other kind gives null, so that name is parsed as an ordinary call.
                FunctionSearchResult result = myFunctionFinder.FindMatchingFunction(name, new Type[] { typeof(string) });
                if (result is FunctionFoundSearchResult)
                {
                    FunctionFoundSearchResult result2 = (FunctionFoundSearchResult)result;
                    if (result2.Function is RawParametersFunction)
                    {
                        return result2.Function as RawParametersFunction;
                    }
                    return null;
                }
                else if (result is FunctionNotFoundSearchResult)
                {
                    return null;
                }
                else
                {
                    MultipleFunctionsFoundSearchResult result2 = (MultipleFunctionsFoundSearchResult)result;
                    ThrowOnMultipleFunctionsFoundSearchResult(result2, position);
                    return null; //unreachable
                }
            }

            /// <summary>
            /// Formats a function as "ReturnType name (ParamType, ParamType)" for error messages.
            /// </summary>
            private static string FunctionToString(Function f)
            {
                // Uses Type.Name, so a double-returning "+" over double and int reads "Double +
                // (Double, Int32)".
                StringBuilder text = new StringBuilder();
                text.Append(f.GetReturnType().Name);
                text.Append(" ");
                text.Append(f.GetName());
                text.Append(" (");
                bool needsSeparator = false;
                foreach (Type parameterType in f.GetParameterTypes())
                {
                    if (needsSeparator)
                    {
                        text.Append(", ");
                    }
                    needsSeparator = true;
                    text.Append(parameterType.Name);
                }
                text.Append(')');
                return text.ToString();
            }
        }
        /// <summary>
        /// Always throws. Callers that follow it with return null do so only to satisfy the
        /// compiler.
        /// </summary>
        private static void TokenDoesntMakeSense(LexerToken t)
        {
            // The message starts with DescribeToken's capitalised text, as in "Character ')' does
            // not make sense here.", and points at the token's position.
            throw new ExpressionException(DescribeToken(t, true) + " does not make sense here.", t.Position);
        }
        /// <summary>
        /// Character tokens are classed with Char.IsLetter, IsDigit and IsSymbol, so '+' is
        /// described as a symbol and '(' or ',' as a character. The end of input is returned as
        /// "end of input" whatever the flag, and any other token class gets a generic text.
        /// </summary>
        private static string DescribeToken(LexerToken token, bool capitalLetter)
        {
            if (token is CharToken)
            {
                CharToken t = (CharToken)token;
                string s;
                if (Char.IsLetter(t.Value))
                    s = "letter";
                else if (Char.IsDigit(t.Value))
                    s = "number";
                else if (Char.IsSymbol(t.Value))
                    s = "symbol";
                else
                    s = "character";
                return Capitalize(s, capitalLetter) + " '" + t.Value + "'";
            }
            if (token is IntToken)
            {
                IntToken t = (IntToken)token;
                return Capitalize("number ", capitalLetter) + t.Value;
            }
            if (token is DoubleToken)
            {
                DoubleToken t = (DoubleToken)token;
                return Capitalize("number ", capitalLetter) + t.Value;
            }
            if (token is StringValueToken)
            {
                StringValueToken t = (StringValueToken)token;
                return Capitalize("string ", capitalLetter) + t.Value;
            }
            if (token is EofToken)
            {
                return "end of input";
            }
            return Capitalize("uknown token", capitalLetter);
        }
        /// <summary>
        /// Assumes s is not empty. Every call in this class passes a non-empty literal.
        /// </summary>
        private static string Capitalize(string s, bool capitalLetter)
        {
            if (capitalLetter)
                return Char.ToUpper(s[0]) + s.Substring(1);
            else
                return s;
        }

        /// <summary>
        /// Same as the five-argument overload, but with a callback that does nothing, so abandoned
        /// values are simply dropped.
        /// </summary>
        public static object GetExpressionResult(bool fullCreation, string expression, SymbolValidityChecker symbolValidityChecker, FunctionFinder functionFinder)
        {
            return GetExpressionResult(fullCreation, expression, symbolValidityChecker, functionFinder, DontDoAnything);
        }

        /// <summary>
        /// freeObjectFunction is invoked for every intermediate value discarded on error, and for
        /// the final value if trailing input remains.
        /// </summary>
        public static object GetExpressionResult(bool fullCreation, string expression, SymbolValidityChecker symbolValidityChecker, FunctionFinder functionFinder, FreeObjectFunction freeObjectFunction)
        {
            ExpressionLexer lexer = ExpressionLexer.Create(expression, symbolValidityChecker);
            ParserImpl parser = new ParserImpl(lexer, functionFinder, freeObjectFunction);
            // The parser frees its own result before throwing on leftover input, so a normal
            // return here means all input was consumed.
            object result = parser.GetExpressionResult(fullCreation);
            if (lexer.Current is EofToken == false)
            {
                freeObjectFunction(result);
                TokenDoesntMakeSense(lexer.Current);
            }
            return result;
        }
    }
}
