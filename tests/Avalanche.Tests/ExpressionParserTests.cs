/*
 * Checks the expression parser with a function set of the standard int and double functions plus
 * the methods of Math: the type and value each expression yields, and the errors malformed input
 * raises. A final test checks that the language interpreter's new builds a program type but
 * refuses a framework one.
 */
using System;
using DalleZo.Avalanche.Expressions;
using DalleZo.Utility;
using Xunit;
using Assert = Xunit.Assert;
using ExpressionParser = DalleZo.Avalanche.Expressions.ExpressionParser;

namespace Avalanche.Tests
{
	public class ExpressionParserTests
	{
		/// <summary>
		/// The Math methods added here are what max and ABS below resolve to.
		/// </summary>
		private static FunctionCollection NumberFunctions()
		{
			FunctionCollection functions = new FunctionCollection(StandardIntAndDoubleFunctionsAndConversions.Collection);
			functions.Add(ReflectionBasedFunctionFinder.CreateFrom(typeof(Math)));
			return functions;
		}

		private static object Evaluate(string expression)
		{
			return ExpressionParser.GetExpressionResult(true, expression, new SymbolValidityChecker_Generic(), NumberFunctions());
		}

		private static ExpressionException Error(string expression)
		{
			return Assert.Throws<ExpressionException>(() => Evaluate(expression));
		}

		[Fact]
		public void ArithmeticWithFunctionsIsEvaluatedAndMalformedInputIsReported()
		{
			Assert.Equal(typeof(double), ExpressionParser.GetExpressionType("=2 + max(3, 4.5) * 2 ^ 2", new SymbolValidityChecker_Generic(), NumberFunctions()));
			// Traced: max gives 4.5, 2 ^ 2 gives 4, 4.5 * 4 is 18, plus 2 is 20.
			Assert.Equal(20.0, Evaluate("=2 + max(3, 4.5) * 2 ^ 2"));
			// ^ groups right to left: 3 ^ 2 is 9 and 2 ^ 9 is 512, where left grouping would give
			// 64.
			Assert.Equal(512.0, Evaluate("=2 ^ 3 ^ 2"));
			// Negating ints keeps an int, while dividing the ints 7 and 2 yields the double 3.5.
			Assert.Equal(-7, Evaluate("=-(3 + 4)"));
			Assert.Equal(3.5, Evaluate("=7 / 2"));
			Assert.Equal(2, Evaluate("=ABS(-2)"));

			Assert.Equal(11, Error("=2 * (3 + 4").InputPosition.Column);
			Assert.Equal(4, Error("=2 +* 3").InputPosition.Column);
			Assert.Contains("FOO", Error("=FOO(1)").Message);
		}

		[Fact]
		public void BooleanExpressionCombinesComparisons()
		{
			// Lower-case and and not are accepted as well as upper-case.
			Assert.Equal(true, Evaluate("=1 < 2 and not 3 >= 4"));
			Assert.Equal(false, Evaluate("=1 < 2 AND 2 = 3"));
			Assert.Equal(true, Evaluate("=2 = 3 OR 2 <= 2"));
			Assert.Contains("AND", Error("=1 AND 2").Message);
		}

		[Fact]
		public void TheInterpretersNewCreatesOnlyTheProgramsOwnTypes()
		{
			DalleZo.Avalanche.Language.ExpressionInterpreter interpreter = new DalleZo.Avalanche.Language.ExpressionInterpreter();
			Assert.Equal("IBM", interpreter.parseExpression(new DalleZo.Avalanche.Language.StringLexer("new DalleZo.Avalanche.SymbolName('IBM')")).ToString());
			Assert.Throws<DalleZo.Avalanche.Language.InterpreterException>(() =>
				interpreter.parseExpression(new DalleZo.Avalanche.Language.StringLexer("new System.Text.StringBuilder('IBM')")));
		}
	}
}
