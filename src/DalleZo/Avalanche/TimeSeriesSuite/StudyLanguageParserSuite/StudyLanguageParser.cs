/*
 * Turns study-language source text into an AbstractSyntaxTree, or a single Expression, by
 * recursive descent over tokens from StudyLanguageLexer. Each public static entry point builds a
 * fresh ParserImpl, which owns one lexer and one tree and fills that tree as it goes, so an
 * instance parses one input only. A class parse reads an optional "class" header, then "using"
 * lines, then enum, variable and function declarations until end of input. Expressions go through
 * one method per precedence level, from "or" (loosest) down to literals and parentheses
 * (tightest). Any syntax error becomes a ParseException carrying the lexer's current source
 * location.
 */
using System;
using System.IO;
using System.Collections;
using System.Globalization;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite
{
	/// <summary>
	/// This class provides services for creating an AbstractSyntaxTree from source code.
	/// </summary>
	public class StudyLanguageParser
	{
		/// <summary>
		/// Parses the given sourceCode and returns an Abstract Syntax Tree.
		/// </summary>
		/// <param name="sourceCode">The sourcecode to be compiled.</param>
		/// <param name="sourceLocationExtractor">Callback for locating source code.</param>
		/// <returns>An instance of StudyLanguage.AbstractSyntaxTree.</returns>
		public static AbstractSyntaxTree Parse(TextReader sourceCode, SourceLocationExtractor sourceLocationExtractor)
		{
			// The constructor already reads the first token, so Parse can look at the current
			// token straight away.
			ParserImpl parser = new ParserImpl(sourceCode, sourceLocationExtractor);
			AbstractSyntaxTree ast = parser.Parse();
			
			return ast;
		}
		
		/// <summary>
		/// Parses the given sourceCode and returns an Abstract Syntax Tree.
		/// </summary>
		/// <param name="sourceCode">The sourcecode to be compiled.</param>
		/// <param name="className">The name of the class to which the study belongs.</param>
		/// <param name="sourceLocationExtractor">Callback for locating source code.</param>
		/// <returns>An instance of StudyLanguage.AbstractSyntaxTree.</returns>
		public static AbstractSyntaxTree ParseKnownClass(TextReader sourceCode, 
			Identifier className, SourceLocationExtractor sourceLocationExtractor)
		{
			// The "class Name" header is skipped here and the given name is used instead, so the
			// source should start at its "using" lines or declarations.
			ParserImpl parser = new ParserImpl(sourceCode, sourceLocationExtractor);
			return parser.ParseKnownClass(className);
		}

		/// <summary>
		/// Parses the given sourceCode and returns an StudyLanguage.Expression.
		/// </summary>
		/// <param name="sourceCode">The sourcecode to be compiled.</param>
		/// <param name="sourceLocationExtractor">Callback for locating source code.</param>
		/// <returns>An instance of StudyLanguage.Expression.</returns>
		public static StudyLanguage.Expression ParseExpression(TextReader sourceCode, SourceLocationExtractor sourceLocationExtractor)
		{
			// Returns after the first complete expression and does not check that end of input was
			// reached.
			ParserImpl parser = new ParserImpl(sourceCode, sourceLocationExtractor);
			return parser.ParseExpression();
		}

		/// <summary>
		/// Transforms, by simplification, a comparison operation against symbolic name "UNDEFINED" 
		/// </summary>
		/// <param name="ast">The ast to manipulate.</param>
		public static void TransformThis0(AbstractSyntaxTree ast) 
		{
			// Only the expressions of ast.Functions are visited; entries in ast.Variables and enum
			// declarations are left as they are.
			NanTransformer myTransformer = new NanTransformer();

			foreach(Function func in ast.Functions)
			{
				func.Expression.Visit(myTransformer);
			}
		}


		/// <summary>
		/// One-token lookahead parser: lexer.TokenType and lexer.TokenValue describe the current
		/// token, Read moves past it, and ExtractTokenValue returns the value and moves past it.
		/// </summary>
		private class ParserImpl
		{
			public ParserImpl(TextReader sourceCode, SourceLocationExtractor sourceLocationExtractor)
			{
				ast = new AbstractSyntaxTree();
				lexer = new StudyLanguageLexer(sourceCode, sourceLocationExtractor);
				// Primes the lexer so the current token is the first token of the input before any
				// parse method checks TokenType.
				lexer.Read();
			}
			

			public AbstractSyntaxTree Parse()
			{
				// "class" is not a separate token type, so it is matched as an identifier whose
				// text is "class".
				if (ExtractIdentifier("Keyword class") != "class")
				{
					ThrowException("Keyword class expected.");
				}

				Identifier className = ParseClassName();

				return ParseKnownClass(className);
			}


			public AbstractSyntaxTree ParseKnownClass(Identifier className)
			{
				ast.ClassName = className;

				// "using" is also an ordinary identifier; each one is followed by a dotted name
				// such as A.B.C, which is added to UsedClasses in source order.
				while(IsNext("using"))
				{
					lexer.Read();
					Identifier ident = ParseClassName();
					ast.UsedClasses.Add(ident);
				}

				// Each pass consumes exactly one top-level declaration; an enum is recognised by
				// its own token type, and anything else must be a function or a variable.
				while(lexer.TokenType != TokenType.EOF)
				{
					if (IsNextEnum()) 
					{
						ParseEnum();
					} 
					else 
					{
						ParseFunctionOrVariable();
					}
				}

				return ast;
			}


			private bool IsNext(string identifier)
			{
				return (lexer.TokenType == TokenType.Identifier && (string)lexer.TokenValue == identifier); 
			}


			private bool IsNextEnum()
			{
				return lexer.TokenType == TokenType.Enum;
			}


			private Identifier ParseClassName()
			{
				SourceLocation location = SourceLocation;
				string name = ExtractIdentifier("Class or namespace name");
								
				// Joins the dotted parts into one string, so "Foo . Bar" yields "Foo.Bar", located
				// at the first part.
				while(IsNext('.'))
				{
					lexer.Read();
					name += '.' + ExtractIdentifier("Class or namespace name");
				}
				
				return new Identifier(name, location);
			}


			/// <summary>
			/// Expects the form enum Name = { A, B, C }; the values are added to the declaration in
			/// the order written.
			/// </summary>
			private void ParseEnum()
			{
				ReadSpecificToken(TokenType.Enum);
				Identifier enumName = ReadIdentifier("Enum name");

				if (!IsNext('='))
				{
					throw new ParseException("Expected a '=' here.", SourceLocation);
				}

				ReadSpecificChar('=');

				if (IsNext('{'))
				{
					ReadSpecificChar('{');

					EnumDeclaration decl = new EnumDeclaration(enumName);
					while (!IsNext('}'))
					{
						SourceLocation sl = SourceLocation;

						Identifier valName = ReadIdentifier("Enum value");

						if (lexer.TokenType != TokenType.Char) 
						{
							ThrowException("Expected either a , or a }.");
						}

						char c = (char)lexer.TokenValue;
						// A value must be followed by ',' or '}'; only ',' is consumed here, so a
						// '}' ends the loop and is read after the declaration is stored.
						switch (c)
						{
							case ',':
							case '}':
								break;
							default:
								ThrowException("Expected either a , or a }.");
								break;
						}

						if (c == ',')
						{
							lexer.Read();
						}

						decl.Add(valName);
					}

					ast.Enums.Add(decl);
					ReadSpecificChar('}');

				} 
				else
				{
					throw new ParseException("Expected a '{' here", SourceLocation);
				}
			}


			/// <summary>
			/// Grammar: optional [attributes], then a type and a name, then either "= expr" for a
			/// variable or "(params) = expr" for a function.
			/// </summary>
			private void ParseFunctionOrVariable()
			{
				FunctionAttributes atts = ParseAttributes();
				Identifier returnType = ReadIdentifier("Return type");
				Identifier functionName = ReadIdentifier("Function name");
				bool isVariable = false;

				// A '=' right after the name marks a variable; variables take no parameter list
				// and no attributes.
				if (IsNext('='))
				{
					if (atts.Count != 0)
					{
						throw new ParseException("A variable cannot have attributes.", atts[0].AttributeName.SourceLocation);
					}

					isVariable = true;
				}
				else if (!IsNext('('))
				{
					throw new ParseException("Expected a '(' or a '=' here.", SourceLocation);
				}

				ParameterCollection paramColl = new ParameterCollection();

				// Skipped for variables, whose current token is still '=' and is read below.
				if (IsNext('('))
				{
					ReadSpecificChar('(');
					while(!IsNext(')'))
					{
						SourceLocation loc = SourceLocation;
						string typeName = ExtractIdentifier("Parameter type");
						SourceLocation loc2 = SourceLocation;
						string varName = ExtractIdentifier("Parameter name");
				
						Expression ex = null;
						// A parameter written as "vector name # expr" carries a bound expression;
						// other parameters have a null bound.
						if ((typeName == "vector") && IsNext('#'))
						{
							lexer.Read();
							ex = ParseExpression();
						}

						if (lexer.TokenType != TokenType.Char) 
						{
							ThrowException("Expected either a , or a ).");
						}

						char c = (char)lexer.TokenValue;
						if ((c != ',') && (c != ')'))
						{
							ThrowException("Expected either a , or a ).");
						}

						if (c == ',') 
						{
							lexer.Read();
						}

                        paramColl.Add(new Parameter(new Identifier(typeName, loc), new Identifier(varName, loc2), ex));
					}

					ReadSpecificChar(')');
				}

				ReadSpecificChar('=');
				Expression myExpr = ParseExpression();

				if (isVariable)
				{
					ast.Variables.Add(new VariableDeclaration(returnType, functionName, myExpr));
				}
				else
				{
					ast.Functions.Add(new Function(atts, returnType, functionName, paramColl, myExpr));
				}
			}


			/// <summary>
			/// Optional block such as [A = 1, B = x + 2]; with no '[' it returns an empty
			/// collection.
			/// </summary>
			private FunctionAttributes ParseAttributes()
			{
				bool isStart = (lexer.TokenType == TokenType.Char) && ((char)lexer.TokenValue == '['); 
				FunctionAttributes atts = new FunctionAttributes();
				if (isStart)
				{
					lexer.Read();
					while (true)
					{
						Identifier id = ReadIdentifier("Attribute name");
						ReadSpecificChar('=');
						Expression ex = ParseExpression();

						atts.Add(new FunctionAttribute(id, ex));

						if (lexer.TokenType != TokenType.Char) 
						{
							ThrowException("Comma or closing brackets expected.");
						}

						// The separator is consumed here: ']' ends the block and ',' starts the
						// next attribute.
						char c = (char)lexer.ExtractTokenValue();
						if (c == ']') 
						{
							break;
						}

						if (c != ',')
						{
							ThrowException("Comma or closing brackets expected.");
						}
					}
				}

				return atts;
			}


			private Identifier ReadIdentifier(string identifierPurpose)
			{
				SourceLocation loc = SourceLocation;
				string typeName = ExtractIdentifier(identifierPurpose);
				return new Identifier(typeName, loc);
			}


			private string ExtractIdentifier(string identifierPurpose)
			{
				if (lexer.TokenType == TokenType.Identifier)
				{
					return (string)lexer.ExtractTokenValue();
				}
				else 
				{
					ThrowException(identifierPurpose + " expected.");
				}

				// ThrowException always throws, so this return is never reached; the language
				// still requires every path to return a value.
				return null;
			}


			/// <summary>
			/// Consumes the current token and throws when it is not the char c, or is not a char at
			/// all.
			/// </summary>
			private void ReadSpecificChar(char c)
			{
				if (lexer.TokenType == TokenType.Char)
				{
					char cc = (char)lexer.ExtractTokenValue();
					if (c != cc) 
					{
						ThrowException("Expected " + c);
					}
				}
				else 
				{
					ThrowException("Expected " + c);
				}
			}


			public Expression ParseExpression()
			{
				return ParseOr();
			}

			/// <summary>
			/// Left-associative, and looser than "and": "a or b and c" parses as a or (b and c).
			/// </summary>
			private Expression ParseOr()
			{
				Expression s = ParseAnd();
				while (lexer.TokenType == TokenType.Or) 
				{
					SourceLocation sl = SourceLocation;
					lexer.Read();
					Expression el = ParseAnd();
                    s = new LogicExpression(s, el, "or", sl);
				}
				return s;
			}
			
			private Expression ParseAnd()
			{
				Expression s = ParseNot();
				while (lexer.TokenType == TokenType.And) 
				{
					SourceLocation sl = SourceLocation;
					lexer.Read();
					Expression el = ParseNot();
					s = new LogicExpression(s, el, "and", sl);
				}
				return s;
			}

			/// <summary>
			/// Recurses on itself so "not not a" nests; "not" is looser than comparisons, so "not a
			/// = b" becomes not (a = b).
			/// </summary>
			private Expression ParseNot()
			{
				if (lexer.TokenType == TokenType.Not)
				{
					SourceLocation sl = SourceLocation;
					lexer.Read();

					Expression left = ParseNot();

					return new NotExpression(left, sl);
				}

				return ParseComparisons();
			}

			/// <summary>
			/// Operators arrive as single chars and are joined here: '&lt;' followed by '&gt;' or
			/// '=' gives "&lt;&gt;" or "&lt;=", '&gt;' followed by '=' gives "&gt;=", and a lone
			/// '=' is equality. Comparisons chain to the left, so a &lt; b &lt; c becomes (a &lt;
			/// b) &lt; c.
			/// </summary>
			private Expression ParseComparisons()
			{
				Expression s = ParseVectorBounding();
				while (IsNext('<') || IsNext('>') || IsNext('='))
				{
					SourceLocation sl = SourceLocation;
					string oper = lexer.ExtractTokenValue().ToString();
					if (oper == "<" && (IsNext('>') || IsNext('='))) 
					{
						oper += (char)lexer.ExtractTokenValue();
					}
					if (oper == ">" && IsNext('='))
					{
						oper += (char)lexer.ExtractTokenValue();
					}

					Expression el = ParseVectorBounding();
					s = new LogicExpression(s, el, oper, sl);
				}
				return s;
			}

			private bool IsNext(char c)
			{
				return ((lexer.TokenType == TokenType.Char) && ((char)lexer.TokenValue == c));
			}

			/// <summary>
			/// '#' sits between comparisons and addition: "x # n + 1" parses as x # (n + 1), and "a
			/// + b # c" as (a + b) # c.
			/// </summary>
			private Expression ParseVectorBounding()
			{
				Expression s = ParseAdditionAndSubtraction();
				while (IsNext('#')) 
				{
					SourceLocation sl = SourceLocation;
					lexer.ExtractTokenValue();
					Expression el = ParseAdditionAndSubtraction();
					s = new VectorBounding(s, el, sl);
				}
				return s;
			}


			/// <summary>
			/// Left-associative: "a - b - c" becomes (a - b) - c, with the operator stored as the
			/// one-char string.
			/// </summary>
			private Expression ParseAdditionAndSubtraction()
			{
				Expression s = ParseDivisionAndMultiplication();
				while (IsNext('+') || IsNext('-')) 
				{
					SourceLocation sl = SourceLocation;
					char c = (char)lexer.ExtractTokenValue();
					Expression el = ParseDivisionAndMultiplication();
					s = new ArithmeticExpression(s, el, c.ToString(), sl);
				}
				return s;
			}
			  

			private Expression ParseDivisionAndMultiplication()
			{
				Expression s = ParsePower();
				while (IsNext('*') || IsNext('/')) 
				{
					SourceLocation sl = SourceLocation;
					char c = (char)lexer.ExtractTokenValue();
					Expression el = ParsePower();
					s = new ArithmeticExpression(s, el, c.ToString(), sl);
				}
				return s;
			}


			/// <summary>
			/// Right-associative, because the right operand is parsed by ParsePower again: 2 ^ 3 ^
			/// 2 becomes 2 ^ (3 ^ 2), i.e. 2 ^ 9.
			/// </summary>
			private Expression ParsePower()
			{
				// Unary minus binds tighter than '^' here, so -2 ^ 2 parses as (-2) ^ 2.
				Expression s = ParseUnaryMinus();
				if (IsNext('^'))
				{
					SourceLocation sl = SourceLocation;
					lexer.Read();
					Expression el = ParsePower();
					return new ArithmeticExpression(s, el, "^", sl);
				} 
				else
				{
					return s;
				}
			}


			private Expression ParseUnaryMinus()
			{
				if (IsNext('-'))
				{
					SourceLocation sl = SourceLocation;
					lexer.Read();

					Expression s = ParseUnaryMinus();

					return new UnaryMinusExpression(s, sl);
				}

				return ParseWithAndIf();
			}


			/// <summary>
			/// Consumes a token of the required type and throws with the type's name when the
			/// current token differs.
			/// </summary>
			private void ReadSpecificToken(TokenType t)
			{
				if (lexer.TokenType != t)
				{
					ThrowException("Expected an " + t.ToString());
				}

				lexer.Read();
			}


			/// <summary>
			/// The location is taken before the keyword is read, so if and with nodes point at
			/// their keyword.
			/// </summary>
			private Expression ParseWithAndIf()
			{
				SourceLocation sl = SourceLocation;
				if (lexer.TokenType == TokenType.If)
				{
					lexer.Read();
					// All three parts are full expressions and "else" is required; the else part
					// extends as far as it can, so "if c then a else b + 1" has b + 1 as its else
					// branch.
					Expression cond = ParseExpression();

					ReadSpecificToken(TokenType.Then);
					Expression then = ParseExpression();

					ReadSpecificToken(TokenType.Else);
					Expression easy = ParseExpression();

					return new IfExpression(cond, then, easy, sl);

				} 
				else if (lexer.TokenType == TokenType.With)
				{
					// Form: with Type = expr do body; the type is kept only as a plain string, not
					// an Identifier.
					lexer.Read();
					
					string typeName = ExtractIdentifier("Parameter type");

					ReadSpecificChar('=');
					
					Expression toBlend = ParseExpression();

					ReadSpecificToken(TokenType.Do);

					Expression body = ParseExpression();

					return new WithExpression(typeName, toBlend, body, sl);
				}

				return ParseFunctionCallOrIndex();
			}


			private Expression ParseFunctionCallOrIndex()
			{
				Expression s = ParseIdentifierOrConstantOrParenthesis();
				// Postfix loop, so f(a)(b) nests into two FunctionCallOrIndexedAccess nodes; calls
				// and indexing share one syntax and node type.
				while (IsNext('(')) 
				{
					SourceLocation sl = SourceLocation;
					lexer.Read();
					
					ArrayList parameters = new ArrayList();
					// The ')' check comes first, so an empty argument list such as f() yields an
					// array of length zero.
					while ((lexer.TokenType != TokenType.Char) || ((char)lexer.TokenValue != ')')) 
					{
						Expression paramExpr = ParseExpression();
						parameters.Add(paramExpr);

						if (lexer.TokenType != TokenType.Char) 
						{
							ThrowException("Expected either a , or a ).");
						}

						char c = (char)lexer.TokenValue;
						if ((c != ',') && (c != ')')) 
						{
							ThrowException("Expected either a , or a ).");
						}

						if (c == ',') 
						{
							lexer.Read();
						}
					}

					ReadSpecificChar(')');
					
					Expression[] exprArr = (Expression[])parameters.ToArray(typeof(Expression));
					s = new FunctionCallOrIndexedAccess(s, exprArr, sl);
				}

				return s;
			}


			private Expression ParseIdentifierOrConstantOrParenthesis()
			{
				if (lexer.TokenType == TokenType.Identifier)
				{
					SourceLocation sl = SourceLocation;
					string name = (string)lexer.ExtractTokenValue();
					Identifier id = new Identifier(name, sl);
					// Name.Value is read as an enum constant, located at the enum name; this test
					// runs before the UNDEFINED check.
					if (IsNext('.'))
					{
						lexer.Read();
						if (lexer.TokenType == TokenType.Identifier)
						{
							SourceLocation sl2 = SourceLocation;
							string s = (string)lexer.ExtractTokenValue();
							Identifier id2 = new Identifier(s, sl2);
							return new ConstantEnum(id.Name, id2.Name, sl);
						} 
						else 
						{
							ThrowException("Expected identifier (enum value)");
						}
					}

					// UNDEFINED in any letter case becomes the constant NaN rather than an
					// identifier.
					if (id.Name.ToUpper(CultureInfo.InvariantCulture) == "UNDEFINED")
					{
						return new ConstantDouble(Double.NaN, sl);
					}

					return id;
				} 
				else if (lexer.TokenType == TokenType.This)
				{
					SourceLocation sl = SourceLocation;
					lexer.ExtractTokenValue();
					return new Identifier("this", sl);
				} 
				else if (lexer.TokenType == TokenType.Double)
				{
					SourceLocation sl = SourceLocation;
					return new ConstantDouble((double)lexer.ExtractTokenValue(), sl);
				} 
				else if (lexer.TokenType == TokenType.Integer)
				{
					SourceLocation sl = SourceLocation;
					return new ConstantInteger((int)lexer.ExtractTokenValue(), sl);
				} 
				else if (IsNext('('))
				{
					// Parentheses only group: the inner expression is returned and no node for
					// them is added to the tree.
					lexer.Read();
					Expression inner = ParseExpression();
					ReadSpecificChar(')');
					return inner;
				}

				ThrowException("Identifier or a constant expected.");
				return null;
			}


			private void ThrowException(string message)
			{
				// The location is whatever token is current when the error is raised.
				throw new ParseException(message, lexer.SourceLocation);
			}


			private readonly AbstractSyntaxTree ast;
			private readonly StudyLanguageLexer lexer;


			private SourceLocation SourceLocation
			{
				get
				{
					return lexer.SourceLocation;
				}
			}
		}
	}
}
