/*
 * Defines the syntax tree for the study language: identifier and constant leaves, conversion,
 * unary, binary, conditional, binding, call-or-index and vector-bounding nodes, plus the
 * attribute, parameter and enum-value records. Every node class derives from ExpressionBase, which
 * fixes the source location at construction. Each node implements Visit by handing itself to the
 * ExpressionVisitor.Visiting overload for its own type. Because Visiting returns an Expression,
 * and most child fields are public and writable, a pass can compute replacement children and store
 * them back into the tree. ToString turns each node into a parenthesized text form.
 */
using System.Collections.Generic;
using System;
using System.Text;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage
{
  /// <summary>
  /// Common base of all expression nodes: stores the source location and leaves double dispatch to
  /// visitors in each subclass.
  /// </summary>
  [Serializable]
	public abstract class ExpressionBase: Expression
	{
    /// <summary>
    /// Set only by the constructor and exposed through a getter alone, so a node keeps its location
    /// even when its children are replaced.
    /// </summary>
    private SourceLocation mySourceLocation;

    /// <summary>
    /// Each concrete node implements this as visitor.Visiting(this), where this has the node's own
    /// static type, so the compiler picks the matching overload. The returned Expression lets a
    /// visitor hand back a different node to take this one's place.
    /// </summary>
    public abstract Expression Visit(ExpressionVisitor visitor);

    protected ExpressionBase(SourceLocation loc)
    {
      mySourceLocation = loc;
    }

    public SourceLocation SourceLocation
    {
      get
      {
        return mySourceLocation;
      }
    }
	}

  /// <summary>
  /// [Serializable] covers only this class; serializing a whole tree also needs SourceLocation and
  /// every referenced child type to be serializable.
  /// </summary>
  [Serializable]
  public class Identifier : ExpressionBase
  {
    public readonly String Name;

    public Identifier(String name, SourceLocation location)
		: base (location)
    {
      // A null name is rejected at construction, so Name is never null afterwards.
      DalleZo.Utility.Param.NotNull (name, location);
      Name = name;
    }

    public override Expression Visit(ExpressionVisitor visitor)
    {
      return visitor.Visiting(this);
    }

    public override String ToString() {
      return Name;
    }
  }

	[Serializable]
  public class ConstantEnum : ExpressionBase
  {
    /// <summary>
    /// Neither name is null-checked here, yet ToString dereferences both, so both must be set
    /// before the node is printed.
    /// </summary>
    public readonly String EnumName;
    public readonly String EnumValue;

    public ConstantEnum (String enumName, String enumValue, SourceLocation location)
		: base(location)
    {
      EnumName = enumName;
      EnumValue = enumValue;
    }

    public override Expression Visit (ExpressionVisitor visitor)
    {
      return visitor.Visiting(this);
    }

    public override String ToString()
    {
      // Renders the qualified form: EnumName "Color" with EnumValue "Red" gives "Color.Red".
      return EnumName.ToString() + "." + EnumValue.ToString();
    }

  }

	[Serializable]
  public class ConstantInteger : ExpressionBase
  {
    public readonly int Value;

    public ConstantInteger(int val, SourceLocation location)
		: base(location)
    {
      Value = val;
    }

    public override Expression Visit(ExpressionVisitor visitor)
    {
     return visitor.Visiting(this);
    }

    public override String ToString() {
      return Value.ToString();
    }
  }

	[Serializable]
  public class ConstantBool : ExpressionBase
  {
    public readonly bool Value;

    public ConstantBool (bool val, SourceLocation location)
		: base(location)
    {
      Value = val;
    }

    public override Expression Visit(ExpressionVisitor visitor)
    {
      return visitor.Visiting(this);
    }

    public override String ToString() {
      // bool.ToString yields the capitalized "True" or "False".
      return Value.ToString();
    }
  }

	[Serializable]
  public class ConstantDouble : ExpressionBase
  {
    public readonly double Value;

    public ConstantDouble(double val, SourceLocation location)
		: base(location)
    {
      Value = val;
    }

    public override Expression Visit(ExpressionVisitor visitor)
    {
     return visitor.Visiting(this);
    }

    public override String ToString() {
      // double.ToString uses the current culture, so 1.5 prints as "1,5" under a culture whose
      // decimal separator is a comma.
      return Value.ToString();
    }
  }

	/// <summary>
	/// Conversion node the normalizer inserts around int expressions. It takes its location from
	/// the wrapped expression, so that expression must not be null.
	/// </summary>
	[Serializable]
  public class IntToDouble : ExpressionBase
  {
    /// <summary>
    /// Writable so the wrapped expression can be replaced; the location stays the one copied from
    /// the original child at construction.
    /// </summary>
    public Expression IntExpression;


    /// <summary>
    /// Both visitors treat this node as a leaf on one path and recurse on the other, so its child
    /// is assumed to be normalized already.
    /// </summary>
    public IntToDouble(Expression intExpression)
		: base (intExpression.SourceLocation)
    {
      IntExpression = intExpression;
    }

    public override Expression Visit(ExpressionVisitor visitor)
    {
      return visitor.Visiting(this);
    }

    public override String ToString()
    {
      return "ToDouble (" + IntExpression + ")";
    }
  }

	[Serializable]
  public class IfExpression : ExpressionBase
  {
    /// <summary>
    /// The branches are neither readonly nor null-checked; ToString joins them by string
    /// concatenation, which turns a null branch into empty text rather than throwing.
    /// </summary>
    public Expression Condition;
    public Expression IfTrue;
    public Expression IfFalse;

    public IfExpression(Expression condition, Expression iftrue, Expression iffalse, SourceLocation location)
		: base(location)
    {
      Condition = condition;
      IfTrue = iftrue;
      IfFalse = iffalse;
    }

    public override Expression Visit(ExpressionVisitor visitor)
    {
      return visitor.Visiting(this);
    }

    public override String ToString() {
      // With condition c and branches 1 and 2 this prints "if (c) then (1) else (2)".
      return "if (" + Condition + ") then (" + IfTrue + ") else (" + IfFalse + ")";
    }
  }

	[Serializable]
  public class WithExpression : ExpressionBase
  {
    /// <summary>
    /// The bound name is a fixed string, while the bound Value and the body Expression can both be
    /// replaced.
    /// </summary>
    public readonly String Identifier;
    public Expression Value;
    public Expression Expression;

    public WithExpression(String identifier, Expression val, Expression expression, SourceLocation location)
		: base(location)
    {
      Identifier = identifier;
      Value = val;
      Expression = expression;
    }

    public override Expression Visit(ExpressionVisitor visitor)
    {
      return visitor.Visiting(this);
    }

    public override String ToString() {
      // Binding x to 1 with body x prints "with x = (1) do (x)".
      return "with " + Identifier + " = (" + Value + ") do (" + Expression + ")";
    }
  }

	[Serializable]
  public class UnaryMinusExpression : ExpressionBase
  {
    public Expression Argument;

    public UnaryMinusExpression(Expression argument, SourceLocation location)
		: base(location)
    {
      Argument = argument;
    }

    public override Expression Visit(ExpressionVisitor visitor)
    {
      return visitor.Visiting(this);
    }

    public override String ToString() {
      // Argument.ToString() is called directly, so unlike the concatenation in IfExpression,
      // Argument must be non-null when printing.
      return "-(" + Argument.ToString() + ")";
    }
  }

	[Serializable]
  public class NotExpression : ExpressionBase
  {
    public Expression Argument;

    public NotExpression(Expression argument, SourceLocation location)
		: base(location)
    {
      Argument = argument;
    }

    public override Expression Visit(ExpressionVisitor visitor)
    {
      return visitor.Visiting(this);
    }

    public override String ToString() {
      // Prints e.g. "not (a)"; as in UnaryMinusExpression, the argument must be non-null here.
      return "not (" + Argument.ToString() + ")";
    }
  }

	/// <summary>
	/// Abstract, with Visit overridden in each subclass: a single override here would pass a
	/// BinaryExpression to Visiting, so visitors could not tell logic from arithmetic.
	/// </summary>
	[Serializable]
  public abstract class BinaryExpression : ExpressionBase
  {
    public Expression Argument1;
    public Expression Argument2;
    /// <summary>
    /// Kept as a plain string and not interpreted in these classes; the subclass, not this text,
    /// decides which Visiting overload runs.
    /// </summary>
    public readonly String Operator;

    public BinaryExpression(Expression argument1, Expression argument2, String op, SourceLocation location)
		: base(location)
    {
      Argument1 = argument1;
      Argument2 = argument2;
      Operator = op;
    }

    public override String ToString() {
      // Both operands are parenthesized and the operator has no spaces, so a and b under "+" print
      // "(a)+(b)", and nesting reads unambiguously without precedence rules. The char literals
      // join as text only because a string operand sits next to each one.
      return '(' + Argument1.ToString() + ')' + Operator + '(' + Argument2.ToString() + ')';
    }
  }

	[Serializable]
  public class LogicExpression : BinaryExpression
  {
    public LogicExpression(Expression argument1, Expression argument2, String op, SourceLocation location)
		: base (argument1, argument2, op, location)
    {}
		
		public override Expression Visit(ExpressionVisitor visitor)
    {
      return visitor.Visiting(this);
    }
  }

	[Serializable]
  public class ArithmeticExpression : BinaryExpression
  {
    public ArithmeticExpression(Expression argument1, Expression argument2, String op, SourceLocation location)
		: base (argument1, argument2, op, location)
    {}
		
		public override Expression Visit(ExpressionVisitor visitor)
    {
      return visitor.Visiting(this);
    }
  }

	/// <summary>
	/// The parser cannot tell f(x) from v[x]; ExpressionNormalizer decides which it is and may
	/// replace Expression or Parameters entries in place.
	/// </summary>
	[Serializable]
  public class FunctionCallOrIndexedAccess : ExpressionBase
  {
    /// <summary>
    /// Callee or vector expression; like the Parameters entries, it can be replaced after
    /// construction.
    /// </summary>
    public Expression Expression;
    /// <summary>
    /// Must be non-null for ToString; an empty array is allowed.
    /// </summary>
    public Expression[] Parameters;

    public FunctionCallOrIndexedAccess(Expression expression, Expression[] parameters, SourceLocation location)
		: base(location)
    {
      Expression = expression;
      Parameters = parameters;
    }
		
		public override Expression Visit(ExpressionVisitor visitor)
    {
      return visitor.Visiting(this);
    }

    public override String ToString() {
      StringBuilder buf = new StringBuilder();
      buf.Append(Expression.ToString());
      buf.Append(" (");
      // Writes comma-separated parameters; an empty list prints as "f ()".
      if (Parameters.Length > 0) {
        buf.Append(Parameters[0].ToString());
      }
      // Starting at 1 puts ", " only between items, so parameters a and b give "f (a, b)".
      for (int i = 1; i < Parameters.Length; ++i) {
        buf.Append(", ");
        buf.Append(Parameters[i].ToString());
      }
      buf.Append(')');
      return buf.ToString();
    }
  }
  
	/// <summary>
	/// A vector function restricted by an integer bound, written as "(v) # (n)". The normalizer
	/// types it as BoundVector.
	/// </summary>
	[Serializable]
  public class VectorBounding : ExpressionBase
  {
    /// <summary>
    /// Both parts can be replaced; ToString dereferences both, so neither may be null when
    /// printing.
    /// </summary>
    public Expression VectorExpression;
    public Expression BoundingExpression;

    public VectorBounding(Expression vectorExpression, Expression boundingExpression, SourceLocation location)
		: base(location)
    {
      VectorExpression = vectorExpression;
      BoundingExpression = boundingExpression;
    }
		
		public override Expression Visit(ExpressionVisitor visitor)
    {
      return visitor.Visiting(this);
    }

    public override String ToString() {
      return '(' + VectorExpression.ToString() + ") # (" + BoundingExpression.ToString() + ')';
    }
	}

	[Serializable]
  public class FunctionAttribute
  {
    /// <summary>
    /// The name is fixed; only the value expression can be rewritten.
    /// </summary>
    public readonly Identifier AttributeName;
    public Expression AttributeValue;

    public FunctionAttribute (Identifier attributeName, Expression attributeValue)
    {
      AttributeName = attributeName;
      AttributeValue = attributeValue;
    }

    public override String ToString()
    {
      // Prints name and value without parentheses, e.g. "a = 1" for an integer constant 1.
      return AttributeName.Name + " = " + AttributeValue.ToString();
    }
  }

	/// <summary>
	/// Typed wrapper over CollectionBase. The indexer casts, so only FunctionAttribute items are
	/// expected.
	/// </summary>
	[Serializable]
  public class FunctionAttributes : System.Collections.CollectionBase
  {
    /// <summary>
    /// Items added through this method always pass the indexer's cast; an item of another type put
    /// in through the IList interface makes the indexer throw InvalidCastException.
    /// </summary>
    public void Add(FunctionAttribute f)
    {
      List.Add(f);
    }

    public FunctionAttribute this[int index]
    {
      get
      {
        return (FunctionAttribute) List[index];
      }
    }

    public override String ToString()
    {
      // Append(object) calls each attribute's ToString, so two attributes print as "(a = 1, b =
      // 2)" and an empty collection prints as "()".
      StringBuilder buf = new StringBuilder();
      buf.Append('(');
      if (Count > 0)
        buf.Append(this[0]);
      for (int i = 1; i < Count; ++i)
      {
        buf.Append(", ");
        buf.Append(this[i]);
      }
      buf.Append(')');
      return buf.ToString();
    }
  }

	[Serializable]
  public class Parameter
  {
    /// <summary>
    /// Both identifiers are readonly, and ToString dereferences both, so neither may be null.
    /// </summary>
    public readonly Identifier ParamType;
    public readonly Identifier ParamName;
    /// <summary>
    /// Optional bound expression for vector parameters; it may be null and is not part of ToString.
    /// </summary>
    public Expression VectorBounds;

    public Parameter(Identifier paramType, Identifier paramName, Expression vectorBounds)
    {
      ParamType = paramType;
      ParamName = paramName;
      VectorBounds = vectorBounds;
    }

    public override String ToString() {
      // The left operand is a string, so adding the ' ' char concatenates it as text; two adjacent
      // char operands would add their numeric codes instead. Type T and name n print as "T n".
      return ParamType.Name + ' ' + ParamName.Name;
    }
  }
  
	[Serializable]
  public class ParameterCollection : System.Collections.CollectionBase
  {
    /// <summary>
    /// Same typing rule as FunctionAttributes.Add: only items added here are sure to survive the
    /// indexer's cast.
    /// </summary>
    public void Add(Parameter p)
    {
      List.Add(p);
    }

    public Parameter this[int index]
    {
      get
      {
        return (Parameter) List[index];
      }
    }

    public override String ToString()
    {
      // Produces a signature-style list such as "(T a, U b)", or "()" when the collection is
      // empty.
      StringBuilder buf = new StringBuilder();
      buf.Append('(');
      if (Count > 0)
        buf.Append(this[0]);
      for (int i = 1; i < Count; ++i)
      {
        buf.Append(", ");
        buf.Append(this[i]);
      }
      buf.Append(')');
      return buf.ToString();
    }
  }

	[Serializable]
  public class EnumValueDeclaration
  {
    public Identifier EnumValueName;
    public int EnumValueValue;

    public EnumValueDeclaration(Identifier enumValueName, int enumValueValue)
    {
      EnumValueName = enumValueName;
      EnumValueValue = enumValueValue;
    }

    public override String ToString()
    {
      // Only the name is printed; EnumValueValue does not appear in the text.
      return EnumValueName.Name;
    }
  }
}
