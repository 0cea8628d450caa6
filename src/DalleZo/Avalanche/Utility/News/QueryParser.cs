/*
 * Checks the syntax of a news query by walking the lexer's tokens recursively. At the first
 * misplaced operator, misplaced parenthesis or trailing operator it throws ExpressionException
 * with a description of the offending token and its position. Words are skipped one token at a
 * time, AND, OR and NOT act as connectors, and parenthesised groups recurse through Read0Level and
 * Read1Level, which share the single lexer position. CheckQuerySyntax builds the lexer and returns
 * true when no exception is raised.
 */
using System;

using DalleZo.Avalanche.Expressions ;
using DalleZo.Utility ;

namespace DalleZo.Avalanche.Utility.News {
	public class QueryParser {
		public QueryParser() {
		}
		
		private class ParserImpl {
			private ExpressionLexer myLexer ;
			
			public ParserImpl(ExpressionLexer lexer) {
				myLexer = lexer;
			}
			
			private static string Capitalize(string s, bool capitalLetter) {
				return !capitalLetter ? s : char.ToUpper(s[0]) + s.Substring(1) ;
			}
			
			/// <summary>
			/// Builds the subject of an error message: a CharToken ')' with capitalLetter set gives
			/// "Character ')'", because ')' is neither a letter, a digit nor a symbol. End of input
			/// is never capitalized.
			/// </summary>
			private static string DescribeToken(LexerToken token, bool capitalLetter) {
				if (token is CharToken) {
					CharToken t = (CharToken) token ;
					string type ;
					if (char.IsLetter(t.Value)) type = "letter" ;
					else if (char.IsDigit(t.Value)) type = "number" ;
					else if (char.IsSymbol(t.Value)) type = "symbol" ;
					else type = "character" ;
					return Capitalize(type, capitalLetter) + " '" + t.Value + "'" ;
				} else if (token is IntToken) {
					IntToken t = (IntToken) token;
					return Capitalize("number ", capitalLetter) + t.Value ; 
				} else if (token is DoubleToken) {
					DoubleToken t = (DoubleToken) token ;
					return Capitalize("number ", capitalLetter) + t.Value ;
				} else if (token is StringValueToken) {
					StringValueToken t = (StringValueToken) token ;
					return Capitalize("string ", capitalLetter) + t.Value ;
				} else if (token is EofToken) {
					return "end of input" ;
				} else {
					return Capitalize("unknown token", capitalLetter) ;
				}
			}

			private void TokenDoesntMakeSense(LexerToken t) {
				throw new ExpressionException(DescribeToken(t, true) + " does not make sense here.", t.Position) ;
			}
			
			private void ThrowIfNotEof() {
				if (!(myLexer.Current is EofToken)) TokenDoesntMakeSense(myLexer.Current);
			}
			
			/// <summary>
			/// This returns true once the outermost Read0Level has consumed the whole input. Syntax errors are reported by
			/// throwing ExpressionException, not by returning false.
			/// </summary>
			public bool IsSyntaxValid() {
				bool foundCloseParen = Read0Level();
				ThrowIfNotEof();
				return true;
			}

			/// <summary>
			/// Parses a sequence up to end of input or an unconsumed ')', which is left for the
			/// caller's ReadExpected. It rejects AND, OR or ')' as the first token, and after a
			/// connector it rejects end of input or ')'.
			/// </summary>
			private bool Read0Level() {
				if (IsNext("AND") || IsNext("OR") || IsNext(')')) TokenDoesntMakeSense(myLexer.Current);
				bool foundCloseParen = Read1Level();
				while (!(myLexer.Current is EofToken)) {
					if (IsNext(')')) return true; // parent scope will process
					if (IsNext("AND") || IsNext("OR") || IsNext("NOT")) {
						// The connector is still the current token here, so Read1Level returns
						// true without consuming anything and the connector itself is skipped.
						if (Read1Level()) MoveToNextToken(); // skip other operators, but not close parenthesis
						if (myLexer.Current is EofToken) TokenDoesntMakeSense(myLexer.Current) ;
						if (!(myLexer.Current is SymbolOrIdentifierTokenImpl) && IsNext(')')) TokenDoesntMakeSense(myLexer.Current) ;
					} else {
						// For a plain word Read1Level returns true and the word is skipped; for a
						// group it has already consumed through ')' and returns false. For "a AND
						// (b)", a is skipped here, AND in the branch above, and then the group is
						// read whole.
						if (Read1Level()) MoveToNextToken(); // skip other operators, but not close parenthesis 
					}
				}
				return foundCloseParen;
			}

			/// <summary>
			/// Returns false only after consuming a full '(' ... ')' group; otherwise it consumes
			/// nothing and returns true so the caller skips the current token.
			/// </summary>
			private bool Read1Level() {
				bool foundCloseParen = true;
				if (IsNext('(')) {
					ReadNextChar();
					foundCloseParen = Read0Level();
					ReadExpected(')');
					foundCloseParen = false;
				}
				return foundCloseParen;
			}

			private bool Read1aLevel() {
				bool foundCloseParen = Read1Level();
				return foundCloseParen;
			}
			
			private bool IsNext(char c) {
				LexerToken t = myLexer.Current ;
					
				if (t is CharToken && ((CharToken) t).Value == c) return true;
				return false;
			}

			private bool IsNext(string s) {
				LexerToken t = myLexer.Current ;
					
				if (t is SymbolOrIdentifierTokenImpl && (((SymbolOrIdentifierTokenImpl) t).Value.ToUpper() == s.ToUpper())) return true;
				return false;
			}

			private CharToken ReadNextChar() {
				LexerToken t = myLexer.Current ;
					
				if (t is CharToken) {
					MoveToNextToken() ;
					return (CharToken)t ;
				} else {
					throw new ExpressionException("Expected a character", t.Position) ;
				}
			}

			private CharToken ReadExpected(char c) {
				LexerToken t = myLexer.Current ;
					
				if (t is CharToken) {
					CharToken tc = (CharToken) t ;
					if (tc.Value != c) {
						throw new ExpressionException("Expected the " + c + " character.", t.Position) ;
					}
					MoveToNextToken() ;
					return (CharToken)t ;
				} else {
					throw new ExpressionException("Expected a character", t.Position) ;
				}
			}
			
			
			private LexerToken MoveToNextToken() {
				LexerToken t = myLexer.Current ;
				myLexer.MoveToNext() ;
				return t ;
			}
		}
		
		public static bool CheckQuerySyntax(string exp, SymbolValidityChecker verify) {
			ExpressionLexer lexer = DalleZo.Avalanche.Expressions.ExpressionLexer.Create(exp, verify);
			ParserImpl p = new ParserImpl(lexer);
			return p.IsSyntaxValid();
		}
	}
}
