/*
 * Declares a double-dispatch visitor over study-language expressions. Each expression's Visit
 * hands itself to the matching Visiting overload, and that overload returns an Expression.
 */
namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage
{
	public interface Expression
	{
		Expression Visit(ExpressionVisitor visitor);
		SourceLocation SourceLocation { get; }
	}
	public interface ExpressionVisitor
	{
		Expression Visiting(Identifier id);
		Expression Visiting(ConstantEnum en);
		Expression Visiting(ConstantInteger i);
		Expression Visiting(ConstantBool b);
		Expression Visiting(ConstantDouble d);
		Expression Visiting(IntToDouble itd);
		Expression Visiting(IfExpression expr);
		Expression Visiting(WithExpression expr);
		Expression Visiting(UnaryMinusExpression expr);
		Expression Visiting(ArithmeticExpression expr);
		Expression Visiting(LogicExpression expr);
		Expression Visiting(FunctionCallOrIndexedAccess expr);
		Expression Visiting(VectorBounding expr);
        
        /// <summary>
        /// Any class implementing ExpressionVisitor must also supply this overload, so every new
        /// node kind adds a method to every visitor.
        /// </summary>
        Expression Visiting(NotExpression expr);
	}
}
