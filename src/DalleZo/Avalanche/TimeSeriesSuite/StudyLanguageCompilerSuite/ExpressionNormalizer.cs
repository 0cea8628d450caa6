/*
 * Type-checks a StudyLanguage expression tree bottom-up as a visitor. Each visit first visits its
 * children, reads their types back from the shared ExpressionTypeMap, rejects invalid operand
 * types with a CompileException, and records the node's own type in that same map. Identifiers
 * resolve through the local IdentifierToTypeMap before the VariableFinder, and literal global
 * fields come back as constant nodes. Calls and vector indexing share one node type: the
 * normalizer decides which one a node is, records that choice and the resolved method in the
 * FunctionCallOrIndexedAccessDataMap, and rewrites parameters or the callee where promotion or
 * bounding is needed. Each with-scope is checked by a fresh normalizer that writes into the same
 * maps.
 */
using System;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite
{
  /// <summary>
  /// Fills ExpressionTypeMap and inserts explicit type conversions into
  /// StudyLanguage expression tree.
  /// Checks for illegal operator combinations.
  /// </summary>
  public class ExpressionNormalizer: ExpressionVisitor
	{
		/// <summary>
		/// Local name-to-type lookup. A with-expression does not change this field; it builds a map
		/// from its identifier, that identifier's type and this map, and hands it to a nested
		/// normalizer.
		/// </summary>
		private IdentifierToTypeMap       idToTypeMap;
		private FunctionFinder            functionFinder;
    /// <summary>
    /// Shared output keyed by node: visits store their node's type here and read their children's
    /// types back from it, so children must be visited before a parent is checked.
    /// </summary>
    private ExpressionTypeMap         myTypeMap;
    private FunctionCallOrIndexedAccessDataMap myFunctionCallOrIndexedAccessDataMap;
    /// <summary>
    /// When false, the expression belongs to a scalar function, and calls whose return type is
    /// VectorFunction are rejected.
    /// </summary>
    private bool myIsVectorFunction;
    private VariableFinder            myVariableFinder;
    private EnumFinder                myEnumFinder;

    public ExpressionNormalizer(IdentifierToTypeMap idToTypeMap, FunctionFinder functionFinder, VariableFinder variableFinder, EnumFinder enumFinder, ExpressionTypeMap typeMap, FunctionCallOrIndexedAccessDataMap functionCallOrIndexedAccessDataMap, bool isVectorFunction)
		{
			this.idToTypeMap      = idToTypeMap;
			this.functionFinder   = functionFinder;
      myTypeMap = typeMap;
      myFunctionCallOrIndexedAccessDataMap = functionCallOrIndexedAccessDataMap;
      myIsVectorFunction = isVectorFunction;
      myVariableFinder = variableFinder;
      myEnumFinder = enumFinder;
    }

    /// <summary>
    /// Both children are visited first so their types are in the map. The vector side must be
    /// exactly VectorFunction, since this is an equality test and a subclass fails it. The bound
    /// must be int, and the result is typed BoundVector.
    /// </summary>
    public Expression Visiting(VectorBounding expr)
    {
      expr.VectorExpression.Visit(this);
      expr.BoundingExpression.Visit(this);

      if (myTypeMap[expr.VectorExpression] != typeof(VectorFunction))
        throw new CompileException("Only vector functions can be bound.", expr.SourceLocation);

      if (myTypeMap[expr.BoundingExpression] != typeof(int))
        throw new CompileException("Only an integer expression can be used to bound a vector.", expr.SourceLocation);

      myTypeMap[expr] = typeof(BoundVector);
      return null;
    }

    public Expression Visiting(ConstantEnum en)
    {
      return null;
    }

    /// <summary>
    /// Resolves a name's type. A literal global field of type double, int or bool is returned as
    /// the matching constant node at the identifier's location, and a literal of any other type
    /// raises a ParseException. Every other path returns null.
    /// </summary>
    public Expression Visiting(Identifier id)
    {
      Type t = idToTypeMap.TypeOf(id.Name);
      if (t != null) // first, look at the local storage
      {
        myTypeMap[id] = t;
      }
      else // then at the global variables
      {
        // Reached only when the name is not in the local map.
        FieldDescriptor fd = myVariableFinder.Find(id.Name, id.SourceLocation);

        if (fd.FieldInfo.IsLiteral)
        {
          // Literal fields are constants and therefore static, so GetValue(null) reads the value
          // without an instance.
          object value = fd.FieldInfo.GetValue(null);

          if (value is double)
          {
            ConstantDouble cd = new ConstantDouble((double)value, id.SourceLocation);
            myTypeMap[id] = typeof(double);
            return cd;
          }
          if (value is int)
          {
            ConstantInteger ci = new ConstantInteger((int)value, id.SourceLocation);
            myTypeMap[id] = typeof(int);
            return ci;
          }
          if (value is bool)
          {
            ConstantBool cb = new ConstantBool((bool)value, id.SourceLocation);
            myTypeMap[id] = typeof(bool);
            return cb;
          }
          throw new ParseException("The identifier " + id.Name + " is of type " + value.GetType().Name + ". Double, int and bool are the only allowed types", id.SourceLocation);
        }

        // Non-literal globals keep their declared field type and stay identifiers.
        myTypeMap[id] = fd.FieldType;
      }
      return null;
    }

    public Expression Visiting(ConstantInteger i)
    {
      return null;
    }

    public Expression Visiting (ConstantBool b)
    {
      return null;
    }

    public Expression Visiting(ConstantDouble d)
    {
      return null;
    }

    public Expression Visiting(IntToDouble itd)
    {
      return null;
    }

    /// <summary>
    /// The condition must be bool. The two branches are reconciled by CheckAndPromoteTypes, which
    /// takes them by ref and so may replace either node. The if node takes the true branch's type
    /// only after that step.
    /// </summary>
    public Expression Visiting (IfExpression expr)
    {
      expr.Condition.Visit(this);
      expr.IfTrue.Visit(this);
      expr.IfFalse.Visit(this);

      if (myTypeMap[expr.Condition] != typeof(bool))
        throw new CompileException("The codition used in the if statement does not resolve to type bool.", expr.SourceLocation);
      
      AutomaticTypePromotionSupport.CheckAndPromoteTypes(ref expr.IfTrue, ref expr.IfFalse, myTypeMap, "If and else clause return separate types.", expr.SourceLocation);
      myTypeMap[expr] = myTypeMap[expr.IfTrue];

      return null;
    }

    public Expression Visiting(WithExpression expr)
    {
      // The value is visited in the outer scope before the temporary map exists, so the with
      // identifier is not visible inside its own value.
      expr.Value.Visit(this);
      // Temporarily override name lookup for local identifier.
      IdentifierToTypeMapImpl temporaryMap = new IdentifierToTypeMapImpl(expr.Identifier, myTypeMap[expr.Value], idToTypeMap);
      // The fresh normalizer shares every map, finder and the vector flag, so types recorded
      // inside the body land in the same ExpressionTypeMap; only name lookup differs.
      expr.Expression.Visit(new ExpressionNormalizer (temporaryMap, functionFinder, myVariableFinder, myEnumFinder, myTypeMap, myFunctionCallOrIndexedAccessDataMap, myIsVectorFunction));
      // pass-through type of body of the with statement
      myTypeMap[expr] = myTypeMap[expr.Expression];
      return null;
    }

    /// <summary>
    /// The operand type passes through unchanged: -x with x of type int is typed int, and with x of
    /// type double it is typed double.
    /// </summary>
    public Expression Visiting (UnaryMinusExpression expr)
    {
      expr.Argument.Visit(this);
      Type t = myTypeMap[expr.Argument];
      if (t != typeof(int) && t != typeof(double))
      {
        throw new CompileException("Unary minus can be applied only to integer and double values.", expr.SourceLocation);
      }
      myTypeMap[expr] = t;
      return null;
    }

    public Expression Visiting (NotExpression expr)
    {
      expr.Argument.Visit(this);
      Type t = myTypeMap[expr.Argument];
      if (t != typeof(bool))
      {
        throw new CompileException("Not can be applied only to bool values.", expr.SourceLocation);
      }
      myTypeMap[expr] = typeof(bool);
      return null;
    }
    

    /// <summary>
    /// Only bool is rejected here. Enums pass AlignArguments and are not excluded, so an enum
    /// operand produces an enum-typed result.
    /// </summary>
    public Expression Visiting (ArithmeticExpression expr)
    {
      AlignArguments(expr);
      
      Type t = myTypeMap[expr.Argument1];
      if (t == typeof(bool))
      {
        throw new CompileException("Operator " + expr.Operator + " cannot be applied to bool arguments.", expr.SourceLocation);
      }
      // after alignment, the types of the arguments are all the same, 
      // i.e. Int == Int or Double == Double
      myTypeMap[expr] = t;
      return null;
    }
    

    /// <summary>
    /// After alignment, bool operands allow only =, &lt;&gt;, and, or, while int, double and enum
    /// operands allow any operator except and/or.
    /// </summary>
    public Expression Visiting (LogicExpression expr)
    {
      AlignArguments(expr);
      
      String op = expr.Operator;
      if (myTypeMap[expr.Argument1] == typeof(bool))
      {
        if (op != "=" && op != "<>" && op != "and" && op != "or")
        {
          throw new CompileException("Operator " + op + " cannot be applied to boolean arguments.", expr.SourceLocation);
        }
      }
      else
      {
        if (op == "and" || op == "or")
        {
          throw new CompileException("Operator " + op + " can only be used on boolean arguments.", expr.SourceLocation);
        }
      }
      return null;
    }

    /// <summary>
    /// Shared by arithmetic and logic nodes. It visits both operands, lets CheckAndPromoteTypes
    /// reconcile them in place, then judges the pair by the first argument's type alone, which must
    /// be int, double, bool or an enum.
    /// </summary>
    private void AlignArguments(BinaryExpression expr)
    {
      expr.Argument1.Visit(this);
      expr.Argument2.Visit(this);
      AutomaticTypePromotionSupport.CheckAndPromoteTypes(ref expr.Argument1, ref expr.Argument2, myTypeMap, "Cannot apply operator to these types.", expr.SourceLocation);
      Type t = myTypeMap[expr.Argument1];
      if (t != typeof(int) && t != typeof(double) && t != typeof(bool) && !t.IsEnum)
        throw new CompileException("Operator cannot be applied to arguments of these types.", expr.SourceLocation);
    }

    /// <summary>
    /// One syntax serves both calls and vector indexing, and the callee's type decides which: a
    /// recorded type means indexing, no type means a call.
    /// </summary>
    public Expression Visiting(FunctionCallOrIndexedAccess expr)
    {
      // special-case: declaration of a vector as an arg doesn't appear as an identifier but as a fn type
      if (expr.Expression is Identifier)
      {
        // An identifier callee is looked up only in the local map, not through
        // Visiting(Identifier), so a function name never reaches the VariableFinder. A name that
        // is absent locally gets no type recorded here.
        Identifier id = expr.Expression as Identifier;
        Type t = idToTypeMap.TypeOf(id.Name);
        if (t != null)
          myTypeMap[id] = t;
      }
      else
        expr.Expression.Visit(this);

      foreach (Expression e in expr.Parameters)
        e.Visit(this);

      Type typeOfExpr = myTypeMap[expr.Expression];
      // A new data entry is created on each visit, replacing any earlier entry for this node.
      myFunctionCallOrIndexedAccessDataMap[expr] = new FunctionCallOrIndexedAccessData();

      //if the type of the identifier is not a vector, then this must be a function
      myFunctionCallOrIndexedAccessDataMap[expr].IsFunctionCall = typeOfExpr == null;

      if (typeOfExpr != null)
      {
        // For indexing, the callee must be a VectorFunction or BoundVector (or a subtype) and take
        // exactly one int index; the result is always double.
        if (!typeof(VectorFunction).IsAssignableFrom(typeOfExpr) && !typeof(BoundVector).IsAssignableFrom(typeOfExpr))
          throw new CompileException("Only vectors can be indexed", expr.Expression.SourceLocation);

        if (expr.Parameters.Length != 1)      
          throw new CompileException("A vector can have only one index", expr.Expression.SourceLocation);
      
      
        if (myTypeMap[expr.Parameters[0]] != typeof(int))
          throw new CompileException("Vector index must be an integer", expr.Expression.SourceLocation);

        myTypeMap[expr] = typeof(double);

				// An unbound vector is wrapped in a VectorBounding whose bound is the index
				// expression itself. For example, v[5] gets callee VectorBounding(v, 5) and still
				// has parameter 5. BoundVector callees are left unchanged.
				if (typeof(VectorFunction).IsAssignableFrom(typeOfExpr))
					expr.Expression = new VectorBounding(expr.Expression, expr.Parameters[0], expr.Parameters[0].SourceLocation);
			}
      else if(expr.Expression is Identifier)
			{
				Identifier id = expr.Expression as Identifier;
				// Overloads are resolved from the argument types that were recorded when the
				// parameters were visited above.
				Type[] argTypes = new Type[expr.Parameters.Length];
				for (int i = 0; i < expr.Parameters.Length; ++i)
				{
					argTypes [i] = myTypeMap [expr.Parameters [i]];
				}
        MethodDescriptor fd = functionFinder.Find (id.Name, argTypes, id.SourceLocation);
				if (!myIsVectorFunction && fd.ReturnType == typeof (VectorFunction))
          throw new CompileException ("Scalar functions cannot call vector functions.", id.SourceLocation);
        myFunctionCallOrIndexedAccessDataMap[expr].MethodInfo = fd.MethodInfo;
				myTypeMap[expr] = fd.ReturnType;
        //automatically promote parameters for function calls
        Type[] funcParamTypes = fd.ParameterTypes;
        // Only int-to-double is inserted automatically. For f(2) against a double parameter,
        // Parameters[0] becomes IntToDouble(2), while argTypes still holds the original int type.
        for (int i = 0; i < argTypes.Length; ++i)
        {
          Type t = funcParamTypes[i];
          if (t == typeof(double) && argTypes[i] == typeof(int))
          {
            expr.Parameters[i] = new IntToDouble(expr.Parameters[i]);
          }
        }
      }
      else
      {
        // Reached when a callee has no type and is not a plain identifier.
        throw new CompileException("Don't know how to index this object.", expr.SourceLocation);
      }
      return null;
    }
  }
}
