/*
 * Walks an expression tree and emits IL into the supplied generator for each VectorBounding node.
 * The emitted code calls VectorFunction.RequreHistoryByCaller unless the vector's variable holds
 * null. Other node kinds only recurse into their children, and every Visiting overload returns
 * null. A fresh ExpressionCompiler sharing the same maps compiles each bound. With expressions
 * swap in a chained resolver for the duration of their body. The location map must already hold an
 * entry for each bounded vector expression.
 */
using System.Reflection.Emit;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using OpCodes=System.Reflection.Emit.OpCodes;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite
{
	public class VectorBoundingCompiler : ExpressionVisitor
	{
		/// <summary>
		/// Every instruction is appended here in visit order, so the tree walk order decides the
		/// order of the emitted checks.
		/// </summary>
		private ILGenerator setInputRequirementsBody;
		/// <summary>
		/// This resolver is replaced while a With body is walked and restored afterwards. The
		/// current one is passed to each bound compiler.
		/// </summary>
		private IdentifierResolver identifierResolver;
		private FunctionFinder functionFinder;
		private ExpressionTypeMap myTypeMap;
		private FunctionCallOrIndexedAccessDataMap myFunctionCallOrIndexedAccessDataMap;
		private ExpressionToVariableLocation myExpressionToVariableLocation;
		private VariableFinder myVariableFinder;
		private EnumFinder myEnumFinder;

		public VectorBoundingCompiler(
			ILGenerator gen
			, IdentifierResolver identifierResolver
			, FunctionFinder functionFinder
			, VariableFinder variableFinder
			, EnumFinder enumFinder
			, ExpressionTypeMap typeMap
			, FunctionCallOrIndexedAccessDataMap functionCallOrIndexedAccessDataMap
			, ExpressionToVariableLocation expressionToFieldMap)
		{
			setInputRequirementsBody = gen;
			this.identifierResolver = identifierResolver;
			this.functionFinder = functionFinder;
			myTypeMap = typeMap;
			myFunctionCallOrIndexedAccessDataMap = functionCallOrIndexedAccessDataMap;
			myExpressionToVariableLocation = expressionToFieldMap;
			myVariableFinder = variableFinder;
			myEnumFinder = enumFinder;
		}
		
		#region Visitor Pattern methods
		
		public Expression Visiting(Identifier id) {
			return null;
		}
		public Expression Visiting(ConstantEnum en)
		{
			return null;
		}
		public Expression Visiting(VectorBounding expr)
		{  
			// Children go first, so checks for bounds nested inside the vector or the bound are
			// emitted before this one.
			expr.VectorExpression.Visit(this);
			expr.BoundingExpression.Visit(this);

			// Loads the vector's variable and compares it with null. When it is null, control
			// jumps to the label and no history requirement is emitted.
			ExpressionCompiler.EmitLoadInstructionsFor(setInputRequirementsBody, myExpressionToVariableLocation[expr.VectorExpression]);
			Label label = setInputRequirementsBody.DefineLabel();

			setInputRequirementsBody.Emit(OpCodes.Ldnull);
			setInputRequirementsBody.Emit(OpCodes.Ceq);
			setInputRequirementsBody.Emit(OpCodes.Brtrue, label);
			
			// Pushes the vector again, then compiles the bound so its value sits above it on the
			// stack.
			ExpressionCompiler.EmitLoadInstructionsFor(setInputRequirementsBody, myExpressionToVariableLocation[expr.VectorExpression]);
            ExpressionCompiler compiler = new ExpressionCompiler(setInputRequirementsBody, identifierResolver, functionFinder, myVariableFinder, myEnumFinder, myTypeMap, myFunctionCallOrIndexedAccessDataMap,
                                                                   myExpressionToVariableLocation);
			expr.BoundingExpression.Visit(compiler);
			
			// Pushes the emitted method's argument 0 as the last value on the stack before the
			// call.
			setInputRequirementsBody.Emit(OpCodes.Ldarg_0);			
			// The method is looked up by name, so this string must match the VectorFunction
			// member's spelling exactly.
			setInputRequirementsBody.Emit(OpCodes.Call, typeof(VectorFunction).GetMethod("RequreHistoryByCaller"));
			// The null branch and the fall-through path both continue from here.
			setInputRequirementsBody.MarkLabel(label);
			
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
		public Expression Visiting(IntToDouble itd) {
			// Only the wrapped integer expression is walked. Constants and conversions emit
			// nothing.
			itd.IntExpression.Visit(this);
			return null;
		}
		public Expression Visiting(IfExpression expr)
		{
			expr.Condition.Visit(this);
			expr.IfTrue.Visit(this);
			expr.IfFalse.Visit(this);
			return null;
		}
		public Expression Visiting(WithExpression expr)
		{
			// If the With value has a variable location, its identifier resolves to that location
			// inside the body, chained to the outer resolver. The outer resolver is restored once
			// the body has been walked.
			expr.Value.Visit(this);
			if( myExpressionToVariableLocation[expr.Value].Value != null ) {
				IdentifierResolver oldResolver = identifierResolver;
				identifierResolver = new IdentifierResolverImpl(expr.Identifier, myExpressionToVariableLocation[expr.Value], identifierResolver, expr.SourceLocation);
				expr.Expression.Visit(this);
				identifierResolver = oldResolver;
			} else expr.Expression.Visit(this);
			return null;
		}
		public Expression Visiting(UnaryMinusExpression expr)
		{
			expr.Argument.Visit(this);
			return null;
		}
        public Expression Visiting(NotExpression expr)
        {
            expr.Argument.Visit(this);
            return null;
        }
		public Expression Visiting(ArithmeticExpression expr)
		{
			expr.Argument1.Visit(this);
			expr.Argument2.Visit(this);				
			return null;
		}
		public Expression Visiting(LogicExpression expr)
		{
			expr.Argument1.Visit(this);
			expr.Argument2.Visit(this);				
			return null;
		}
		public Expression Visiting(FunctionCallOrIndexedAccess expr)
		{
			// Walks the callee expression, then each parameter in order, so bounds inside
			// arguments are found.
			expr.Expression.Visit(this);
			foreach(Expression param in expr.Parameters) {
				param.Visit(this);
			}
			return null;
		}
		
		/// <summary>
		/// Exposes the same location map given to the constructor.
		/// </summary>
		public ExpressionToVariableLocation ExpressionToVariableLocation	{ get { return myExpressionToVariableLocation; } }
			
		#endregion
	}
}
