/*
 * Folds constant sub-expressions in study-language expression trees, acting as a visitor. Most
 * Visiting overloads first optimize their children in place through Visit and store the results
 * back. They then return a new constant node when the children are constants of matching type.
 * Identifiers bound to integer, double or bool constants are inlined from the binding map. Each
 * with-expression extends the type and binding maps for its body through a nested optimizer. A
 * with-expression whose optimized body no longer mentions its identifier is dropped, which a
 * reflective walk over expression fields detects. A node that cannot be folded is returned as the
 * same, possibly mutated, object.
 */
using System;
using System.Reflection;

using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite
{
	public class ExpressionOptimizer : ExpressionVisitor
	{
		/// <summary>
		/// The type of each identifier in scope; with-expressions chain new entries onto it.
		/// </summary>
		private IdentifierToTypeMap idToTypeMap;
		/// <summary>
		/// Identifier-to-expression bindings consulted when inlining; only constant bindings are
		/// substituted.
		/// </summary>
		private IdentifierToExpressionMap boundIdentifiers;
		/// <summary>
		/// The type map for expression nodes, passed unchanged to nested optimizers.
		/// </summary>
		private ExpressionTypeMap myTypeMap;

		public ExpressionOptimizer(IdentifierToTypeMap idToTypeMap, IdentifierToExpressionMap boundIdentifiers, ExpressionTypeMap typeMap)
		{
			this.idToTypeMap = idToTypeMap;
			this.boundIdentifiers = boundIdentifiers;
			this.myTypeMap = typeMap;
		}

		/// <summary>
		/// Optimizes both sub-expressions in place but never folds the bounding node itself.
		/// </summary>
		public DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression Visiting(VectorBounding expr)
		{
			expr.VectorExpression = expr.VectorExpression.Visit(this);
			expr.BoundingExpression = expr.BoundingExpression.Visit(this);
			
			return expr;
		}

		/// <summary>
		/// With x bound to constant 3, x becomes that ConstantInteger node; a binding to a
		/// non-constant expression leaves the identifier in place.
		/// </summary>
		public DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression Visiting(DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Identifier id)
		{
			DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression boundExpr = boundIdentifiers.Resolve(id.Name);

			if (boundExpr is ConstantInteger)
			{
				return boundExpr;
			}
			if (boundExpr is ConstantDouble)
			{
				return boundExpr;
			}
			if (boundExpr is ConstantBool)
			{
				return boundExpr;
			}
			return id;
		}
		
		public DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression Visiting(ConstantEnum en)
		{
			return en;
		}

		public DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression Visiting(ConstantInteger i)
		{
			return i;
		}

		public DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression Visiting(ConstantBool b)
		{
			return b;
		}
	
		public DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression Visiting(ConstantDouble d)
		{
			return d;
		}

		/// <summary>
		/// A converted integer constant such as 4 becomes ConstantDouble 4.0, keeping the location
		/// of the integer constant.
		/// </summary>
		public DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression Visiting(IntToDouble itd)
		{
			itd.IntExpression = itd.IntExpression.Visit(this);
			if (itd.IntExpression is ConstantInteger)
			{
				ConstantInteger c = itd.IntExpression as ConstantInteger;
				return new ConstantDouble(c.Value, c.SourceLocation);
			}
			return itd;
		}

		/// <summary>
		/// All three parts are optimized, even a branch that is then discarded; a constant
		/// condition selects one branch and the if node disappears.
		/// </summary>
		public Expression Visiting(IfExpression expr)
		{
				expr.Condition = expr.Condition.Visit(this);
				expr.IfTrue = expr.IfTrue.Visit(this);
				expr.IfFalse = expr.IfFalse.Visit(this);

				if (expr.Condition is ConstantBool)
				{
					ConstantBool cond = expr.Condition as ConstantBool;
					if (cond.Value)
						return expr.IfTrue;
					else
						return expr.IfFalse;
				}
				return expr;
		}

		/// <summary>
		/// The value is optimized first, so its entry in myTypeMap and its constancy drive the
		/// nested optimizer that handles the body under the extended scopes.
		/// </summary>
		public Expression Visiting(WithExpression expr)
		{
			expr.Value = expr.Value.Visit(this);
			IdentifierToTypeMapImpl newIdImpl = new IdentifierToTypeMapImpl(expr.Identifier, myTypeMap[expr.Value], idToTypeMap);
			IdentifierToExpressionMap newBoundIdentifiers = new IdentifierToExpressionMapImpl(expr.Identifier, expr.Value, boundIdentifiers);

			expr.Expression = expr.Expression.Visit(new ExpressionOptimizer(newIdImpl, newBoundIdentifiers, this.myTypeMap));

			// Once every use has been replaced, for example because the value folded to a
			// constant, the body no longer depends on the identifier and the with wrapper is
			// removed.
			if (ExpressionDependsOn(expr.Expression, expr.Identifier))
			{
				return expr;
			}
			else
			{
				return expr.Expression;
			}
		}

		/// <summary>
		/// A negated integer or double constant folds to its negation and takes the unary
		/// expression's location rather than the operand's.
		/// </summary>
		public DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression Visiting(UnaryMinusExpression expr)
		{
			expr.Argument = expr.Argument.Visit(this);
			if (expr.Argument is ConstantInteger)
			{
				ConstantInteger c = expr.Argument as ConstantInteger;
				return new ConstantInteger(-c.Value, expr.SourceLocation);
			}
			if (expr.Argument is ConstantDouble)
			{
				ConstantDouble c = expr.Argument as ConstantDouble;
				return new ConstantDouble(-c.Value, expr.SourceLocation);
			}
			return expr;

		}

		public DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression Visiting(NotExpression expr)
		{
			expr.Argument = expr.Argument.Visit(this);
			if (expr.Argument is ConstantBool)
			{
				ConstantBool c = expr.Argument as ConstantBool;
				return new ConstantBool(!c.Value, expr.SourceLocation);
			}
			return expr;

		}

		/// <summary>
		/// Folds only when both operands are constants of the same kind: 2 + 3 gives 5, but an
		/// integer constant mixed with a double constant stays unfolded; the result takes the first
		/// operand's location.
		/// </summary>
		public DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression Visiting(ArithmeticExpression expr)
		{
			expr.Argument1 = expr.Argument1.Visit(this);
			expr.Argument2 = expr.Argument2.Visit(this);

			DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression argument1 = expr.Argument1;
			DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression argument2 = expr.Argument2;

			if (argument1 is ConstantInteger && argument2 is ConstantInteger)
			{
				ConstantInteger i1 = argument1 as ConstantInteger;
				ConstantInteger i2 = argument2 as ConstantInteger;
				return new ConstantInteger(PerformArithmeticOperation(expr.Operator, i1.Value, i2.Value), i1.SourceLocation);
			}
			if (argument1 is ConstantDouble && argument2 is ConstantDouble)
			{
				ConstantDouble i1 = argument1 as ConstantDouble;
				ConstantDouble i2 = argument2 as ConstantDouble;
				return new ConstantDouble(PerformArithmeticOperation(expr.Operator, i1.Value, i2.Value), i1.SourceLocation);
			}
			return expr;
		}

		/// <summary>
		/// Integer division truncates, so 7 / 2 gives 3; any operator not listed yields 0.
		/// </summary>
		private int PerformArithmeticOperation(string Operator, int i1, int i2)
		{
			if (Operator == "+") return i1 + i2;
			if (Operator == "-") return i1 - i2;
			if (Operator == "*") return i1 * i2;
			if (Operator == "/") return i1 / i2;
			// Integer power rounds by adding 0.5 and taking the floor: 2^3 gives 8, and 2^-1 gives
			// (int)1.0, which is 1.
			if (Operator == "^") return (int)Math.Floor(Math.Pow(i1, i2) + .5f);
			return 0;
		}

		/// <summary>
		/// Same operator set as the integer version, computed in double arithmetic; any operator
		/// not listed yields 0.0.
		/// </summary>
		private double PerformArithmeticOperation(string Operator, double i1, double i2)
		{
			if (Operator == "+") return i1 + i2;
			if (Operator == "-") return i1 - i2;
			if (Operator == "*") return i1 * i2;
			if (Operator == "/") return i1 / i2;
			if (Operator == "^") return (double)Math.Pow(i1, i2);
			return 0.0;
		}

		/// <summary>
		/// Comparisons between two constants of the same kind fold to a ConstantBool, such as 3
		/// &lt; 5 giving true; mixed kinds are left unfolded.
		/// </summary>
		public DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression Visiting(LogicExpression expr)
		{
			expr.Argument1 = expr.Argument1.Visit(this);
			expr.Argument2 = expr.Argument2.Visit(this);

			DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression argument1 = expr.Argument1;
			DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression argument2 = expr.Argument2;

			if (argument1 is ConstantInteger && argument2 is ConstantInteger)
			{
				ConstantInteger i1 = argument1 as ConstantInteger;
				ConstantInteger i2 = argument2 as ConstantInteger;
				return new ConstantBool(PerformLogicalOperation(expr.Operator, i1.Value, i2.Value), i1.SourceLocation);
			}
			if (argument1 is ConstantDouble && argument2 is ConstantDouble)
			{
				ConstantDouble i1 = argument1 as ConstantDouble;
				ConstantDouble i2 = argument2 as ConstantDouble;
				return new ConstantBool(PerformLogicalOperation(expr.Operator, i1.Value, i2.Value), i1.SourceLocation);
			}
			if (argument1 is ConstantBool && argument2 is ConstantBool)
			{
				ConstantBool i1 = argument1 as ConstantBool;
				ConstantBool i2 = argument2 as ConstantBool;
				return new ConstantBool(PerformLogicalOperation(expr.Operator, i1.Value, i2.Value), i1.SourceLocation);
			}
			return expr;
		}

		/// <summary>
		/// Only the six comparison operators are recognised; any other operator yields false.
		/// </summary>
		private bool PerformLogicalOperation(string Operator, int i1, int i2)
		{
			if (Operator == ">") return i1 > i2;
			if (Operator == "<") return i1 < i2;
			if (Operator == "=") return i1 == i2;
			if (Operator == "<>") return i1 != i2;
			if (Operator == "<=") return i1 <= i2;
			if (Operator == ">=") return i1 >= i2;
			return false;
		}

		private bool PerformLogicalOperation(string Operator, double i1, double i2)
		{
			if (Operator == ">") return i1 > i2;
			if (Operator == "<") return i1 < i2;
			if (Operator == "=") return i1 == i2;
			if (Operator == "<>") return i1 != i2;
			if (Operator == "<=") return i1 <= i2;
			if (Operator == ">=") return i1 >= i2;
			return false;
		}

		/// <summary>
		/// Bool constants support equality, inequality, "and" and "or": true and false gives false,
		/// false or true gives true; any other operator yields false.
		/// </summary>
		private bool PerformLogicalOperation(string op, bool i1, bool i2)
		{
			if (op == "=") return i1 == i2;
			if (op == "<>") return i1 != i2;
			if (op == "and")
			{
				if (i1)
					return i2;
				else return false;
			}
			if (op == "or")
			{
				if (!i1)
					return i2;
				else return true;
			}
			return false;
		}

		/// <summary>
		/// A call or indexed access is never folded; only the callee expression and each parameter
		/// are optimized in place.
		/// </summary>
		public DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression Visiting(FunctionCallOrIndexedAccess expr)
		{
			expr.Expression = expr.Expression.Visit(this);
			for(int i=0;i<expr.Parameters.Length;i++)
			{
				expr.Parameters[i] = expr.Parameters[i].Visit(this);
			}
			return expr;
		}

		/// <summary>
		/// Walks every instance field of type Expression or Expression[] recursively and reports
		/// true as soon as an Identifier with the given name turns up. A nested binding of the same
		/// name also counts as a use.
		/// </summary>
		private static bool ExpressionDependsOn(DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Expression e, string identifier)
		{
			if (e is DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Identifier)
			{
				DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Identifier id = e as DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Identifier;
				return id.Name == identifier;
			}
			
			FieldInfo[] fields = e.GetType().GetFields(BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance);
			foreach(FieldInfo field in fields)
			{
				if (typeof(Expression).IsAssignableFrom(field.FieldType))
				{
					object o = field.GetValue(e);
					if (o!=null)
					{
						if (ExpressionDependsOn((o as Expression), identifier))
						{
							return true;
						}
					}
				}
				else
				{
					if (typeof(Expression[]).IsAssignableFrom(field.FieldType))
					{
						object o = field.GetValue(e);
						if (o!=null)
						{
							Expression[] l = (Expression[])o;
							foreach(Expression sub in l)
							{
								if (ExpressionDependsOn(sub, identifier))
									return true;
							}
						}
					}
				}
			}
			return false;
		}
	}
}
