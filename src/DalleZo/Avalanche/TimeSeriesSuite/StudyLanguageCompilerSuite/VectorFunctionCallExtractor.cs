/*
 * Walks an expression tree and, for each function call typed VectorFunction, emits IL that
 * evaluates the call into a private field of the type being built, then records that field as the
 * call's location. Conditions of if-expressions and values of with-expressions that contain no
 * vector indexing are also computed into InitOnly fields. The stored conditions then guard nested
 * vector calls, and with-identifiers resolve to their fields. The type map and the call-or-index
 * data map must already hold entries for the visited nodes, and the location map filled here is
 * read by later phases.
 */
using System.Reflection;
using System.Reflection.Emit;

using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite
{
	/// <summary>
	/// This is the second compiler phase.
	/// 
	/// This visitor does the steps necessary to 
	/// correctly load calls to or indexed accesses
	/// of a vector function, and store the results
	/// in a private member variable to be loaded when
	/// the expression is encountered. Records its
	/// storage location in an expression -> VariableLocation
	/// mapping.
	/// </summary>
	public class VectorFunctionCallExtractor : ExpressionVisitor
	{
		TypeBuilder myTypeBuilder;
		ILGenerator gen;
		IdentifierResolver identifierResolver;
		/// <summary>
		/// Names of with-identifiers whose values contain vector indexing; this stack is handed to
		/// every VectorIndexingDetector this visitor creates.
		/// </summary>
		IdentifiersContainingIndexingStack myIdentifiersContainingIndexingStack;
		FunctionFinder functionFinder;
		ExpressionTypeMap myTypeMap;
		FunctionCallOrIndexedAccessDataMap myFunctionCallOrIndexedAccessDataMap;
		/// <summary>
		/// Suffix counter shared by With_ and VectorFunction field names, keeping each generated
		/// name unique within the type.
		/// </summary>
		int myFieldCounter;
		int myIfConditionExpressionPlaceholderVariableCounter;
		/// <summary>
		/// Holds only the ifs whose condition was stored in a field and that enclose the node being
		/// visited.
		/// </summary>
		IfBranchStack myIfBranchStack;
		ExpressionToVariableLocation myExpressionToVariableLocation;
		VariableFinder myVariableFinder;
		EnumFinder myEnumFinder;

		public VectorFunctionCallExtractor (TypeBuilder typeBuilder, ILGenerator gen, IdentifierResolver identifierResolver, FunctionFinder functionFinder, VariableFinder variableFinder, EnumFinder enumFinder, ExpressionTypeMap typeMap, FunctionCallOrIndexedAccessDataMap functionCallOrIndexedAccessDataMap, ExpressionToVariableLocation expressionToVariableLocation) {
			myTypeBuilder = typeBuilder;
			this.gen = gen;
			this.identifierResolver = identifierResolver;
			myIdentifiersContainingIndexingStack = new IdentifiersContainingIndexingStack();
			this.functionFinder = functionFinder;
			myTypeMap = typeMap;
			myFunctionCallOrIndexedAccessDataMap = functionCallOrIndexedAccessDataMap;
			myIfBranchStack = new IfBranchStack();
			myExpressionToVariableLocation = expressionToVariableLocation;
			myVariableFinder = variableFinder;
			myEnumFinder = enumFinder;
		}

		/// <summary>
		/// Only identifiers whose resolved location has a non-null Value are recorded, so later
		/// phases can find with-bound variables by node.
		/// </summary>
		public Expression Visiting(Identifier id) {
			if (identifierResolver.Resolve(id.Name).Value != null)
				myExpressionToVariableLocation[id] = identifierResolver.Resolve(id.Name);
			return null;
		}

		public Expression Visiting(ConstantEnum en) {
			return null;
		}

		public Expression Visiting(VectorBounding expr) {
			expr.VectorExpression.Visit(this);
			expr.BoundingExpression.Visit(this);
			return null;
		}

		public Expression Visiting(ConstantInteger i) {
			return null;
		}

		public Expression Visiting(ConstantBool b) {
			return null;
		}

		public Expression Visiting(ConstantDouble d) {
			return null;
		}

		public Expression Visiting(IntToDouble itd) {
			itd.IntExpression.Visit(this);
			return null;
		}

		/// <summary>
		/// The condition is visited first, so any vector calls inside it get their fields before
		/// the condition itself is computed.
		/// </summary>
		public Expression Visiting(IfExpression expr) {
			expr.Condition.Visit(this);

			// An indexed condition is not stored and no guard is pushed, so vector calls in its
			// arms are guarded only by outer ifs.
			if (!ExpressionContainsVectorIndexing (expr.Condition)) {
				// This is loaded first so that Stfld, after the compiled condition, stores into
				// this instance.
				gen.Emit(OpCodes.Ldarg_0);
				ExpressionCompiler ec = new ExpressionCompiler(gen, identifierResolver, functionFinder, myVariableFinder, myEnumFinder, myTypeMap, myFunctionCallOrIndexedAccessDataMap, myExpressionToVariableLocation);
				expr.Condition.Visit(ec);

				string name = "IfConditionPlaceholder_" + myIfConditionExpressionPlaceholderVariableCounter++;
				// The field type is the condition's mapped type, with BoundVector translated to
				// VectorFunction.
				FieldBuilder fieldBuilder = myTypeBuilder.DefineField(name, BoundVectorTypeTranslator.Translate(myTypeMap[expr.Condition]), FieldAttributes.Private | FieldAttributes.InitOnly);

				gen.Emit(OpCodes.Stfld, fieldBuilder);
				myExpressionToVariableLocation[expr.Condition] = new VariableLocation(fieldBuilder);

				// The condition is pushed as true for the then-arm and flipped to false for the
				// else-arm, so each arm's vector calls are guarded by it; Pop restores the outer
				// state.
				myIfBranchStack.Push(expr.Condition, true);
				expr.IfTrue.Visit(this);
				myIfBranchStack.FlipTop();
				expr.IfFalse.Visit(this);
				myIfBranchStack.Pop();
			} else {
				expr.IfTrue.Visit(this);
				expr.IfFalse.Visit(this);
			}
			return null;
		}

		public Expression Visiting(WithExpression expr) {
			expr.Value.Visit(this);

			if (!ExpressionContainsVectorIndexing (expr.Value)) {
				gen.Emit(OpCodes.Ldarg_0);
				ExpressionCompiler ec = new ExpressionCompiler(gen, identifierResolver, functionFinder, myVariableFinder, myEnumFinder, myTypeMap, myFunctionCallOrIndexedAccessDataMap, myExpressionToVariableLocation);
				expr.Value.Visit(ec);

				// The field is named after the with-identifier plus a counter, so two
				// with-expressions using the same name in one study get distinct fields.
				FieldBuilder fieldBuilder = myTypeBuilder.DefineField("With_" + expr.Identifier + "_" + myFieldCounter++, BoundVectorTypeTranslator.Translate(myTypeMap[expr.Value]), FieldAttributes.Private | FieldAttributes.InitOnly);
				gen.Emit(OpCodes.Stfld, fieldBuilder);
				myExpressionToVariableLocation[expr.Value] = new VariableLocation(fieldBuilder);
				// The resolver is swapped only while the body is visited, so the identifier binds
				// to the field inside the body and the outer binding returns afterwards.
				IdentifierResolver saved = identifierResolver;
				identifierResolver = new IdentifierResolverImpl(expr.Identifier, new VariableLocation(fieldBuilder), identifierResolver, expr.SourceLocation);
				expr.Expression.Visit(this);
				identifierResolver = saved;
			} else {
				// An indexed value gets no field; its name stays on the stack while the body is
				// checked for indexing.
				myIdentifiersContainingIndexingStack.Push(expr.Identifier);
				expr.Expression.Visit(this);
				myIdentifiersContainingIndexingStack.Pop();
			}
			return null;
		}

		/// <summary>
		/// Runs a fresh VectorIndexingDetector over the expression with the current with-identifier
		/// stack.
		/// </summary>
		private bool ExpressionContainsVectorIndexing (Expression ex) {
			VectorIndexingDetector vid = new VectorIndexingDetector(myFunctionCallOrIndexedAccessDataMap, myTypeMap, myIdentifiersContainingIndexingStack);
			ex.Visit(vid);
			return vid.ContainsVectorIndexing;
		}

		public Expression Visiting(UnaryMinusExpression expr) {
			expr.Argument.Visit(this);
			return null;
		}

		public Expression Visiting(NotExpression expr) {
			expr.Argument.Visit(this);
			return null;
		}

		public Expression Visiting(ArithmeticExpression expr) {
			expr.Argument1.Visit(this);
			expr.Argument2.Visit(this);
			return null;
		}

		public Expression Visiting(LogicExpression expr) {
			expr.Argument1.Visit(this);
			expr.Argument2.Visit(this);
			return null;
		}

		/// <summary>
		/// Children are visited first, so nested vector calls already have fields when this call is
		/// compiled.
		/// </summary>
		public Expression Visiting(FunctionCallOrIndexedAccess expr) {
			expr.Expression.Visit(this);
			foreach (Expression e in expr.Parameters)
				e.Visit(this);

			// Only function calls typed VectorFunction are extracted; scalar calls and indexed
			// accesses are left to the later phase.
			if (myFunctionCallOrIndexedAccessDataMap[expr].IsFunctionCall && myTypeMap[expr] == typeof(VectorFunction)) {
				FieldBuilder fieldBuilder = myTypeBuilder.DefineField("VectorFunction" + myFieldCounter++, typeof(VectorFunction), FieldAttributes.Private);

				gen.Emit(OpCodes.Ldarg_0);

				Label falseLabel = gen.DefineLabel();
				Label endLabel = gen.DefineLabel();

				// Stack order puts the innermost if first; each stored condition is loaded, and a
				// mismatch jumps to falseLabel. Example: inside the else-arm of if c, WhichBranch
				// is false, so Brtrue skips the call when c is true.
				IfBranch[] ifBranchSequence = myIfBranchStack.GetSequence();

				foreach (IfBranch prevIfBranch in ifBranchSequence) {
					Expression e = prevIfBranch.ConditionExpression;
					VariableLocation vl = myExpressionToVariableLocation[e];
					ExpressionCompiler.EmitLoadInstructionsFor(gen, vl);
					gen.Emit(prevIfBranch.WhichBranch ? OpCodes.Brfalse : OpCodes.Brtrue, falseLabel);
				}

				// Argument 1 is loaded ahead of the compiled call, in the place of the leading
				// ArrayList parameter that FunctionFinder adds for vector functions.
				gen.Emit(OpCodes.Ldarg_1);
				ExpressionCompiler ecmpl = new ExpressionCompiler(gen, identifierResolver, functionFinder, myVariableFinder, myEnumFinder, myTypeMap, myFunctionCallOrIndexedAccessDataMap, myExpressionToVariableLocation);
				expr.Visit(ecmpl);

				// With guards, a skipped call stores null into the field. With none, both labels
				// mark the Stfld, so the call result goes straight into the field.
				if (ifBranchSequence.Length > 0)
					gen.Emit(OpCodes.Br, endLabel);

				gen.MarkLabel(falseLabel);
				if (ifBranchSequence.Length > 0)
					gen.Emit(OpCodes.Ldnull);
				gen.MarkLabel(endLabel);
				gen.Emit(OpCodes.Stfld, fieldBuilder);

				VariableLocation vf = new VariableLocation(fieldBuilder);
				myExpressionToVariableLocation[expr] = vf;
			}
			return null;
		}
	}
}
