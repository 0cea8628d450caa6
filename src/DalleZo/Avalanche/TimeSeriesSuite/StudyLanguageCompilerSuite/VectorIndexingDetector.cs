/*
 * Answers whether a normalized expression involves vector indexing by walking its tree and setting
 * a single flag, which is read through ContainsVectorIndexing. It reads the call-or-index
 * decisions and node types that ExpressionNormalizer records, so it must run after that pass over
 * the same tree and maps. Three things count: direct indexing, a name on the
 * IdentifiersContainingIndexingStack, and a BoundVector passed to a call whose callee type is not
 * VectorFunction.
 */
using System;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite
{
	public class VectorIndexingDetector: ExpressionVisitor
	{
    /// <summary>
    /// The flag is never reset, so once set it stays true for this instance; each separate question
    /// needs a new detector.
    /// </summary>
    private bool myContainsVectorIndexing = false;
    private FunctionCallOrIndexedAccessDataMap myFunctionCallOrIndexedAccessDataMap;
    private ExpressionTypeMap myTypeMap;
    private IdentifiersContainingIndexingStack myIdentifiersContainingIndexingStack;

    public VectorIndexingDetector(FunctionCallOrIndexedAccessDataMap functionCallOrIndexedAccessDataMap, ExpressionTypeMap typeMap, IdentifiersContainingIndexingStack identifiersContainingIndexingStack)
    {
      myFunctionCallOrIndexedAccessDataMap = functionCallOrIndexedAccessDataMap;
      myTypeMap = typeMap;
      myIdentifiersContainingIndexingStack = identifiersContainingIndexingStack;
    }

    /// <summary>
    /// A name recorded on the stack counts as indexing wherever it appears.
    /// </summary>
    public Expression Visiting(Identifier id)
    {
      if (myIdentifiersContainingIndexingStack.Contains(id.Name))
      {
        myContainsVectorIndexing = true;
      }

      return null;
    }

    public Expression Visiting(ConstantEnum en)
    {
      return null;
    }

    public Expression Visiting(ConstantInteger i)
    {
      return null;
    }

    public Expression Visiting(ConstantBool b)
    {
      return null;
    }

    public Expression Visiting(ConstantDouble d)
    {
      return null;
    }

    /// <summary>
    /// Looks through the IntToDouble wrapper to search the wrapped int expression.
    /// </summary>
    public Expression Visiting(IntToDouble itd)
    {
      itd.IntExpression.Visit(this);
      return null;
    }

    /// <summary>
    /// Each child visit is followed by a flag check, so the walk stops at the first hit.
    /// </summary>
    public Expression Visiting (IfExpression expr)
    {
      expr.Condition.Visit (this);
      if (myContainsVectorIndexing) return null;
      expr.IfTrue.Visit (this);
      if (myContainsVectorIndexing) return null;
      expr.IfFalse.Visit (this);
      return null;
    }

    public Expression Visiting (WithExpression expr)
    {
      expr.Value.Visit (this);
      if (myContainsVectorIndexing) return null;
      expr.Expression.Visit (this);
      return null;
    }

    public Expression Visiting (UnaryMinusExpression expr)
    {
      expr.Argument.Visit (this);
      return null;
    }

    public Expression Visiting (NotExpression expr)
    {
      expr.Argument.Visit (this);
      return null;
    }

    public Expression Visiting (ArithmeticExpression expr)
    {
      expr.Argument1.Visit (this);
			if (myContainsVectorIndexing) return null;
      expr.Argument2.Visit (this);
      return null;
    }

    public Expression Visiting (LogicExpression expr)
    {
      expr.Argument1.Visit (this);
			if (myContainsVectorIndexing) return null;
      expr.Argument2.Visit (this);
      return null;
    }

    /// <summary>
    /// The callee and parameters are searched first; the node itself is judged only if none of them
    /// set the flag.
    /// </summary>
    public Expression Visiting (FunctionCallOrIndexedAccess expr)
    {
      expr.Expression.Visit (this);
			if (myContainsVectorIndexing) return null;

      foreach (Expression e in expr.Parameters)
      {
        e.Visit (this);
        if (myContainsVectorIndexing) return null;
      }

      // A call counts only through a BoundVector argument, and only when the callee's recorded
      // type is not VectorFunction. Any access that is not a call is indexing.
      if (myFunctionCallOrIndexedAccessDataMap[expr].IsFunctionCall)
      {
        // if the expression isn't a vector function, check params
        // for bound vectors and set myContainsVectorIndexing if necessary
        if (myTypeMap[expr.Expression] != typeof(VectorFunction))
        {
          foreach (Expression e in expr.Parameters)
          {
            if (myTypeMap[e] == typeof(BoundVector))
            {
              myContainsVectorIndexing = true;
              break;
            }
          }
        }
      }
      else
      {
        myContainsVectorIndexing = true;
      }

      return null;
    }

    /// <summary>
    /// Only the vector side is searched; the bound expression is not visited.
    /// </summary>
    public Expression Visiting (VectorBounding expr)
    {
      expr.VectorExpression.Visit (this);
      return null;
    }

    public bool ContainsVectorIndexing
    {
      get
      {
        return myContainsVectorIndexing;
      }
    }
  }
}
