/*
 * Rewrites an expression tree in place so that each call of the form this(0) becomes a NaN double
 * constant, leaving every other node where it is. Each Visiting method visits its children, stores
 * a child back into its parent only when the visit returned a different object, and returns the
 * node itself. Leaves such as identifiers and constants come back unchanged. Only the
 * FunctionCallOrIndexedAccess case ever produces a new node, so the caller must use the returned
 * expression as the new root, because a top-level this(0) is replaced rather than modified.
 */
using System;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite {
	/// <summary>
	/// This class transforms every 'this(0)' expression into Double.NaN. This can only be done in
	/// cases where there's 1 parameter and it is the integer 0. This class is used by the study language preprocessor.
	/// </summary>
	public class NanTransformer : ExpressionVisitor {
		public NanTransformer() {
		}

		#region ExpressionVisitor Members

		/// <summary>
		/// Identifiers are leaves and are returned as they are, so a bare this with no arguments is
		/// not rewritten.
		/// </summary>
		public Expression Visiting(Identifier id) {
			return id;
		}


		public Expression Visiting(ConstantEnum en) {
			return en;
		}

		public Expression Visiting(VectorBounding expr) {
			// The bounding expression is visited before the vector expression, and each result is
			// written back only when a replacement occurred.
			Expression newBoundingExpr = expr.BoundingExpression.Visit(this);
			Expression newVectorExpr = expr.VectorExpression.Visit(this);

			if(!object.ReferenceEquals(newBoundingExpr, expr.BoundingExpression)) {
				expr.BoundingExpression = newBoundingExpr;
			}
			if(!object.ReferenceEquals(newVectorExpr, expr.VectorExpression)) {
				expr.VectorExpression = newVectorExpr;
			}

			return expr;
		}

		public Expression Visiting(ConstantInteger i) {
			return i;
		}

		public Expression Visiting(ConstantBool b) {
			return b;
		}

		public Expression Visiting(ConstantDouble d) {
			return d;
		}

		public Expression Visiting(IntToDouble itd) {
			// No need to do anything here really.
			Expression newIntExpr = itd.IntExpression.Visit(this);

			if(!object.ReferenceEquals(newIntExpr, itd.IntExpression)) {
				itd.IntExpression = newIntExpr;
			}

			return itd;
		}

		public Expression Visiting(IfExpression expr) {
			// All three parts are visited even if the condition is rewritten, so a this(0) in
			// either branch is also replaced.
			Expression newCondition = expr.Condition.Visit(this);
			Expression newIfTrue = expr.IfTrue.Visit(this);
			Expression newIfFalse = expr.IfFalse.Visit(this);

			if(!object.ReferenceEquals(newCondition, expr.Condition)) {
				expr.Condition = newCondition;
			}
			if(!object.ReferenceEquals(newIfTrue, expr.IfTrue)) {
				expr.IfTrue = newIfTrue;
			}
			if(!object.ReferenceEquals(newIfFalse, expr.IfFalse)) {
				expr.IfFalse = newIfFalse;
			}


			return expr;
		}

		public Expression Visiting(WithExpression expr) {
			// The bound value and the body are both visited, and the rewrite does not depend on
			// the name the with expression binds.
			Expression newVal = expr.Value.Visit(this);
			Expression newExpr = expr.Expression.Visit(this);

			if(!object.ReferenceEquals(newVal, expr.Value)) {
				expr.Value = newVal;
			}
			if(!object.ReferenceEquals(newExpr, expr.Expression)) {
				expr.Expression = newExpr;
			}

			return expr;
		}

		public Expression Visiting(UnaryMinusExpression expr) {
			Expression newPossiblyPrefixedExpr = expr.Argument.Visit(this);

			if(!object.ReferenceEquals(newPossiblyPrefixedExpr, expr.Argument)) {
				expr.Argument = newPossiblyPrefixedExpr;
			}
			return expr;
		}

		public Expression Visiting(NotExpression expr) {
			Expression newPossiblyPrefixedExpr = expr.Argument.Visit(this);

			if(!object.ReferenceEquals(newPossiblyPrefixedExpr, expr.Argument)) {
				expr.Argument = newPossiblyPrefixedExpr;
			}
			return expr;
		}

		public Expression Visiting(ArithmeticExpression expr) {
			// Both operands are rewritten independently, so in this(0) + this(0) each side becomes
			// its own NaN constant.
			Expression newPossiblyPrefixedExpr = expr.Argument1.Visit(this);
			Expression newPossiblyPrefixedExpr2 = expr.Argument2.Visit(this);
			if(!object.ReferenceEquals(newPossiblyPrefixedExpr, expr.Argument1)) {
				expr.Argument1 = newPossiblyPrefixedExpr;
			}
			if(!object.ReferenceEquals(newPossiblyPrefixedExpr2, expr.Argument2)) {
				expr.Argument2 = newPossiblyPrefixedExpr2;
			}

			return expr;
		}


		public Expression Visiting(LogicExpression expr) {
			Expression newPossiblyPrefixedExpr = expr.Argument1.Visit(this);
			Expression newPossiblyPrefixedExpr2 = expr.Argument2.Visit(this);

			if(!object.ReferenceEquals(newPossiblyPrefixedExpr, expr.Argument1)) {
				expr.Argument1 = newPossiblyPrefixedExpr;
			}
			if(!object.ReferenceEquals(newPossiblyPrefixedExpr2, expr.Argument2)) {
				expr.Argument2 = newPossiblyPrefixedExpr2;
			}

			return expr;
		}

		public Expression Visiting(FunctionCallOrIndexedAccess expr) {
			// The match needs exactly one argument that is the integer literal 0 and a callee that
			// is an identifier named this. Calls such as this(1), this(0, 0) or this(0.0) fall
			// through to the general case. The replacement keeps the call's source location.
			if(expr.Parameters.Length == 1 && expr.Parameters[0] is ConstantInteger && ((ConstantInteger)expr.Parameters[0]).Value == 0 && 
				(expr.Expression is Identifier && ((Identifier)expr.Expression).Name == "this")) {
				// We will translate 'this(0)' into 'double.NaN'.
				return new ConstantDouble(double.NaN, expr.SourceLocation);
			}
			else {
				// The callee is visited too, so a this(0) nested inside the callee expression is
				// also replaced.
				Expression newPossiblyPrefixedFunctionExpr = expr.Expression.Visit(this);
				if (!object.ReferenceEquals (newPossiblyPrefixedFunctionExpr, expr.Expression)) {
					expr.Expression = newPossiblyPrefixedFunctionExpr;
				}

				// Visit all parameters.
				Expression[] newParameters = new Expression[expr.Parameters.Length];
				for(int i = 0; i < expr.Parameters.Length; i ++) {
					newParameters[i] = expr.Parameters[i].Visit(this);
					// Replacements are written straight into the existing Parameters array, so the
					// node keeps its array and only the changed slots are overwritten.
					if(!object.ReferenceEquals(newParameters[i], expr.Parameters[i])) {
						expr.Parameters[i] = newParameters[i];
					}
				}

				return expr;
			}
		}

		#endregion
	}
}
