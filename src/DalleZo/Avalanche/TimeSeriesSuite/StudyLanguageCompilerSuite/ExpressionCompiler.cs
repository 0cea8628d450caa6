using System;
using System.Reflection;
using System.Reflection.Emit;
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite {
	// This class compiles an alrady parser and type-checked experession.
	// Compiling the expression means emitting the IL necessary to evaluate the expression.
	// This class uses the ExpressionTypeMap to determine what type
	// an expression has. It therefore assumes that it has been checked
	// by an ExpressionTypeChecker before being passed to the ExpressionCompiler.
	public class ExpressionCompiler : ExpressionVisitor {
		private ILGenerator gen;
		private IdentifierResolver identifierResolver;
		private FunctionFinder functionFinder;
		private ExpressionTypeMap myTypeMap;
		private FunctionCallOrIndexedAccessDataMap myFunctionCallOrIndexedAccessDataMap;
		private ExpressionToVariableLocation myExpressionToVariableLocation;
		private VariableFinder myVariableFinder;
		private EnumFinder myEnumFinder;

		public ExpressionCompiler(ILGenerator gen, IdentifierResolver identifierResolver, FunctionFinder functionFinder, VariableFinder variableFinder, EnumFinder enumFinder, ExpressionTypeMap typeMap, FunctionCallOrIndexedAccessDataMap functionCallOrIndexedAccessDataMap, ExpressionToVariableLocation ExpressionToVariableLocation) {
			this.gen = gen;
			this.identifierResolver = identifierResolver;
			this.functionFinder = functionFinder;
			myTypeMap = typeMap;
			myFunctionCallOrIndexedAccessDataMap = functionCallOrIndexedAccessDataMap;
			myExpressionToVariableLocation = ExpressionToVariableLocation;
			myVariableFinder = variableFinder;
			myEnumFinder = enumFinder;
		}

		/// <summary>
		/// Emits an instruction for loading the specified variable location.
		/// </summary>
		public static void EmitLoadInstructionsFor(ILGenerator gen, VariableLocation resolved) {
			// A location holds exactly one of a LocalBuilder, a ParameterNumber or a FieldBuilder;
			// anything else stops at the check at the end of this chain.
			if(resolved.Value is LocalBuilder) {
				// It's a local builder.
				gen.Emit(OpCodes.Ldloc, (LocalBuilder)resolved.Value);
			}
			else if(resolved.Value is ParameterNumber) {
				// It's a parameter. Parameters start counting at 0.
				// In the Study classes, the study itself has the argument 0, so in the outside (non-IL)
				// code we will use 1 and higher. That's why we will actually load the argument
				// number + 1.

				int argNum = ((ParameterNumber)resolved.Value).Number;
				// Negative numbers are rejected here because the byte cast in the default branch
				// would turn them into large argument indexes.
				Param.Check(argNum >= 0);

				// Arguments 0 to 3 have short opcodes; from 4 on Ldarg_S takes the index as a
				// byte, so at most 255 arguments can be reached here.
				switch(argNum) {
					case 0:
						gen.Emit(OpCodes.Ldarg_0);
						break;
					case 1:
						gen.Emit(OpCodes.Ldarg_1);
						break;
					case 2:
						gen.Emit(OpCodes.Ldarg_2);
						break;
					case 3:
						gen.Emit(OpCodes.Ldarg_3);
						break;
					default:
						gen.Emit(OpCodes.Ldarg_S, (byte)argNum);
						break;
				}
			}
			else if(resolved.Value is FieldBuilder) {
				// Load the instance ('this') pointer.
				gen.Emit(OpCodes.Ldarg_0);

				// Ldfld pops the 'this' pointer pushed just above, so the two emits must stay in
				// this order.
				gen.Emit(OpCodes.Ldfld, (FieldBuilder)resolved.Value);
			}
			else {
				Param.Check(false, "Unexepected value specified for a VariableLocation");
			}
		}

		#region ExpressionVisitor Members

		public Expression Visiting(Identifier id) {
			VariableLocation resolved = identifierResolver.Resolve(id.Name);
			// A null location means the name was not bound by an enclosing 'with', so it is looked
			// up as a static field instead.
			if(resolved.Value != null) {
				EmitLoadInstructionsFor(gen, resolved);
			}
			else {
				// Variable locations can only be used for resolving variables defined with `with`'
				// not for resolving standard tics.
				FieldDescriptor resolvedVariable = myVariableFinder.Find(id.Name, id.SourceLocation);
				// Literal (const) fields have no storage to load from, so their value is read by
				// reflection and emitted as an inline constant.
				if(resolvedVariable.FieldInfo.IsLiteral) {
					// This is a const field. We want to emit load instructions
					// for the const value.
					object constVal = resolvedVariable.FieldInfo.GetValue(null);
					// constVal is not null-checked; a literal field holding null would fail on
					// GetType.
					Type constValType = constVal.GetType();
					if(constValType == typeof(double)) {
						EmitDoubleConst((double)constVal);
					}
					else if(constValType == typeof(int)) {
						EmitIntConst((int)constVal);
					}
					else if(constValType == typeof(bool)) {
						EmitBoolConst((bool)constVal);
					}
					else {
						throw new ParseException("The identifier " + id.Name + " is of type " + constValType.Name + ". Double, int and bool are the only allowed types", id.SourceLocation);
					}
				}
				else {
					// Load the static field.
					gen.Emit(OpCodes.Ldsfld, resolvedVariable.FieldInfo);
				}
			}
			return null;
		}

		/// <summary>
		/// The name is matched against the enum's member names and the matching underlying value is
		/// emitted as an int.
		/// </summary>
		public Expression Visiting(ConstantEnum en) {
			Type enumType = myEnumFinder.Find (en.EnumName, en.SourceLocation);
			// The cast to int[] only holds for enums whose underlying type is int.
			int[] vals = (int[]) Enum.GetValues (enumType);
			string[] names = Enum.GetNames (enumType);
			for (int i = 0; i < names.Length; i ++)
				if (names [i] == en.EnumValue) {
					int val = vals [i];
					EmitIntConst (val);
					return null;
				}
		
			// Reached when no member name matches, including a name that differs only in case.
			throw new CompileException (en.EnumValue + " not found in enum " + en.EnumName, en.SourceLocation);
		}

		public Expression Visiting(ConstantInteger i) {
			int val = i.Value;
			EmitIntConst(val);
			return null;
		}

		private void EmitDoubleConst(double val) {
			gen.Emit(OpCodes.Ldc_R8, val);
		}
		/// <summary>
		/// Values 0 to 8 have single-byte opcodes; other small values use the short form, and the
		/// rest use the full four-byte operand.
		/// </summary>
		private void EmitIntConst(int val) {
			switch(val) {
				case 0: gen.Emit(OpCodes.Ldc_I4_0); break;
				case 1: gen.Emit(OpCodes.Ldc_I4_1); break;
				case 2: gen.Emit(OpCodes.Ldc_I4_2); break;
				case 3: gen.Emit(OpCodes.Ldc_I4_3); break;
				case 4: gen.Emit(OpCodes.Ldc_I4_4); break;
				case 5: gen.Emit(OpCodes.Ldc_I4_5); break;
				case 6: gen.Emit(OpCodes.Ldc_I4_6); break;
				case 7: gen.Emit(OpCodes.Ldc_I4_7); break;
				case 8: gen.Emit(OpCodes.Ldc_I4_8); break;
				default:
					// The bounds are exclusive, so -128 and 127 go through Ldc_I4 even though
					// Ldc_I4_S could hold them; for example -5 is emitted as Ldc_I4_S with byte
					// 251, which the runtime sign-extends back to -5.
					if(val > sbyte.MinValue && val < sbyte.MaxValue) {
						gen.Emit(OpCodes.Ldc_I4_S, (byte)val);
					}
					else {
						gen.Emit(OpCodes.Ldc_I4, val);
					}
					break;
			}
		}
		/// <summary>
		/// Booleans are loaded as the int32 values 1 and 0, which is what Brfalse, Ceq, And and Or
		/// work on.
		/// </summary>
		public void EmitBoolConst(bool b) {
			if(b) {
				gen.Emit(OpCodes.Ldc_I4_1);
			}
			else {
				gen.Emit(OpCodes.Ldc_I4_0);
			}

		}
		public Expression Visiting(ConstantBool b) {
			EmitBoolConst(b.Value);
			return null;
		}

		public Expression Visiting(ConstantDouble d) {
			EmitDoubleConst(d.Value);
			return null;
		}

		public Expression Visiting(IntToDouble itd) {
			// Emit code for the integer we want to convert into a double.
			itd.IntExpression.Visit(this);
			// Convert it into a double by calling Conv_R8
			gen.Emit(OpCodes.Conv_R8);

			return null;
		}

		public Expression Visiting(IfExpression expr) {
			Label elseLabel = gen.DefineLabel();
			Label endOfIfElseLabel = gen.DefineLabel();

			// When the condition already has a precomputed location it is loaded instead of being
			// evaluated again.
			if(myExpressionToVariableLocation == null || myExpressionToVariableLocation[expr.Condition].Value == null) {
				expr.Condition.Visit(this);
			}
			else {
				// Load the condition from the precomputed computed local variable.
				VariableLocation loc = myExpressionToVariableLocation[expr.Condition];
				EmitLoadInstructionsFor(gen, loc);
			}
			// Both branches leave one value on the stack, so the stack depth is the same when they
			// meet at the end label.
			gen.Emit(OpCodes.Brfalse, elseLabel);
			expr.IfTrue.Visit(this);
			gen.Emit(OpCodes.Br, endOfIfElseLabel);
			gen.MarkLabel(elseLabel);
			expr.IfFalse.Visit(this);
			gen.MarkLabel(endOfIfElseLabel);

			return null;
		}

		public Expression Visiting(WithExpression expr) {
			// Without a precomputed location the value is evaluated once into a new local, and the
			// body reads that local through the new resolver.
			if (myExpressionToVariableLocation == null || myExpressionToVariableLocation [expr.Value].Value == null) {
				// This is the case where we don't know in advance where the 'with' variable will be saved.
				
				// Declare the local variable we're going to use in the body of the 'with' expression.
				LocalBuilder localVariable = gen.DeclareLocal (BoundVectorTypeTranslator.Translate (myTypeMap [expr.Value]));

				// Generate IL for calculating 'expr.Value'
				expr.Value.Visit (this);
				// Save the result. Now the evaluation stack should be empty...
				gen.Emit (OpCodes.Stloc, localVariable);

				// Make sure to resolve identifiers with our local variable as the first place to look for.
				IdentifierResolver newIdentifierResolver = new IdentifierResolverImpl (expr.Identifier, new VariableLocation (localVariable), identifierResolver, expr.SourceLocation);

				// Visit the expression in the body of the 'with' expression.
				expr.Expression.Visit (new ExpressionCompiler (gen, newIdentifierResolver, functionFinder, myVariableFinder, myEnumFinder, myTypeMap, myFunctionCallOrIndexedAccessDataMap, myExpressionToVariableLocation));
			} else {
				// This is the case where we know where the 'with' variable will be.
				IdentifierResolver newIdentifierResolver = new IdentifierResolverImpl(expr.Identifier, myExpressionToVariableLocation[expr.Value], identifierResolver, expr.SourceLocation);

				// Visit the expression in the body of the 'with' expression.
				expr.Expression.Visit(new ExpressionCompiler(gen, newIdentifierResolver, functionFinder, myVariableFinder, myEnumFinder, myTypeMap, myFunctionCallOrIndexedAccessDataMap, myExpressionToVariableLocation));
			}
			return null;
		}


		public Expression Visiting(UnaryMinusExpression expr) {
			expr.Argument.Visit(this);

			gen.Emit(OpCodes.Neg);

			return null;
		}

		public Expression Visiting(NotExpression expr) {
			expr.Argument.Visit(this);

			// Load the constant 0.
			gen.Emit(OpCodes.Ldc_I4_0);

			// Comapre the two 0's. I love this bytecode instruction.
			// Causes the not operator to work because the Ceq instruction will 
			// push a 1 if the 'not' arguments is 0 and 0 if it's 1.
			gen.Emit(OpCodes.Ceq);

			return null;
		}

		/// <summary>
		/// Both operands are pushed before the opcode, so Argument1 ends up below Argument2; for
		/// "-" and "/" that gives Argument1 - Argument2 and Argument1 / Argument2.
		/// </summary>
		public Expression Visiting(ArithmeticExpression expr) {
			string op = expr.Operator;

			expr.Argument1.Visit(this);
			expr.Argument2.Visit(this);

			if(op == "+") {
				gen.Emit(OpCodes.Add);
			}
			else if(op == "-") {
				gen.Emit(OpCodes.Sub);
			}
			else if(op == "*") {
				gen.Emit(OpCodes.Mul);
			}
			else if(op == "/") {
				gen.Emit(OpCodes.Div);
			}
			else if(op == "^") {
				// We have something raised to the power of something else.
				// If the integer's sign is int32 we will use a runtime library function that does
				// Math.Pow for integers. Otherwise - we do the standard Math.Pow for doubles.
				if(myTypeMap[expr.Argument1] == typeof(int)) {
					// The choice between the two Pow methods follows Argument1's type as recorded
					// in the type map, so both operands are expected to already share that type.
					gen.Emit(OpCodes.Call, typeof(StudyRuntimeLibrary).GetMethod("Pow"));
				}
				else {
					gen.Emit(OpCodes.Call, typeof(Math).GetMethod("Pow"));
				}
			}

			return null;
		}


		public Expression Visiting(LogicExpression expr) {
			string op = expr.Operator;

			expr.Argument1.Visit(this);
			expr.Argument2.Visit(this);

			if(op == ">") {
				gen.Emit(OpCodes.Cgt);
			}
			else if(op == "<") {
				gen.Emit(OpCodes.Clt);
			}
			else if(op == "=") {
				gen.Emit(OpCodes.Ceq);
			}
			else if(op == "<>") {
				// There is no not-equal opcode, so the result of Ceq is compared with 0 to invert
				// it; for example 3 <> 4 gives Ceq 0, then 0 == 0 gives 1.
				gen.Emit(OpCodes.Ceq);
				gen.Emit(OpCodes.Ldc_I4_0);
				gen.Emit(OpCodes.Ceq);
			}
			else if(op == "<=") {
				// "<=" is computed as not(a > b) and ">=" as not(a < b).
				gen.Emit(OpCodes.Cgt);
				gen.Emit(OpCodes.Ldc_I4_0);
				gen.Emit(OpCodes.Ceq);
			}
			else if(op == ">=") {
				gen.Emit(OpCodes.Clt);
				gen.Emit(OpCodes.Ldc_I4_0);
				gen.Emit(OpCodes.Ceq);
			}
			else if(op == "and") {
				// Both operands are always evaluated because these are bitwise And/Or on 0/1
				// values, not short-circuit operators.
				gen.Emit(OpCodes.And);
			}
			else if(op == "or") {
				gen.Emit(OpCodes.Or);
			}

			return null;
		}

		public Expression Visiting(FunctionCallOrIndexedAccess expr) {
			if(myFunctionCallOrIndexedAccessDataMap[expr].IsFunctionCall) {
				// A call whose result already sits in a precomputed location is loaded from there
				// rather than called again.
				if(myExpressionToVariableLocation != null && myExpressionToVariableLocation[expr].Value != null) {	// Simple call.
					EmitLoadInstructionsFor(gen, myExpressionToVariableLocation[expr]);
				}
				else {
					// Here I evaluate the arguments and pass them as arguments to the method.
					foreach(Expression e in expr.Parameters) {
						e.Visit(this);
					}

					// We know where the function we should be calling is because the type checker resolved that for us.
					gen.Emit(OpCodes.Call, myFunctionCallOrIndexedAccessDataMap[expr].MethodInfo);
				}
			}
			else {	// Indexed access.
				// Indexed access uses only the first parameter as the index into the
				// VectorFunction.
				expr.Expression.Visit(this);
				expr.Parameters[0].Visit(this);
				gen.Emit(OpCodes.Call, typeof(VectorFunction).GetMethod("get_Item", new Type[] { typeof(int) }));
			}

			return null;
		}

		/// <summary>
		/// Only the vector is compiled; the bounding expression produces no code here.
		/// </summary>
		public Expression Visiting(VectorBounding expr) {
			expr.VectorExpression.Visit(this);
			return null;
		}



		#endregion
	}
}
