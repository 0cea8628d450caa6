/*
 * Thin static entry points that build a symbol checker from a kit and let ExpressionLexer rewrite
 * an expression string with it.
 */
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExpressionFunctions
{
    public class ExpressionConverter
    {
        /// <summary>
        /// Both conversions use the kit's symbol rules, so the symbols recognized match the ones
        /// the parser sees.
        /// </summary>
        public static string UpdateExpression(string expression, Kit kit)
        {
            // The as cast gives null for a kit that does not implement
            // SymbolValidityCheckerFactory, and that null is what CreateFrom then receives.
            SymbolValidityChecker checker = SymbolValidityCheckerUtility.CreateFrom(kit as SymbolValidityCheckerFactory);
            return ExpressionLexer.UpdateExpression(expression, checker);
        }

        /// <summary>
        /// Uses the same checker setup as UpdateExpression; only the lexer call differs.
        /// </summary>
        public static string ConvertExpression(string expression, Kit kit)
        {
            SymbolValidityChecker checker = SymbolValidityCheckerUtility.CreateFrom(kit as SymbolValidityCheckerFactory);
            return ExpressionLexer.ConvertExpression(expression, checker);
        }
    }
}
