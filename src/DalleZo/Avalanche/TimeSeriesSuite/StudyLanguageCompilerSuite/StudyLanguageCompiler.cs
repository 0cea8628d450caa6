/*
 * Compiles a parsed study-language program into a dynamic .NET type, either saved as a DLL or
 * loaded in memory. Compile drives the pipeline in a fixed order: it gathers referenced types and
 * enums, defines one static method per function, then normalizes, optimizes and emits each
 * function body. After that it emits a static constructor that initializes the program's
 * variables, and finally creates the types. Vector functions also get a nested VectorFunction
 * subclass, and their static method returns a cached or new instance of it. The finders, the
 * ExpressionTypeMap and the FunctionCallOrIndexedAccessDataMap are built once per Compile call and
 * shared by every stage.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite
{
	/// <summary>
	/// All members are static and the class has no fields, so the state for one compilation lives
	/// only in the finders and maps that Compile creates.
	/// </summary>
	public class StudyLanguageCompiler
	{
		/// <summary>
		/// Runs the per-function Normalize on every function in order, sharing one typeMap and data
		/// map so later stages can look up the types it records.
		/// </summary>
		private static void Normalize(StudyLanguage.FunctionCollection functions, FunctionFinder functionFinder, VariableFinder variableFinder, EnumFinder enumFinder, ExpressionTypeMap typeMap, FunctionCallOrIndexedAccessDataMap functionCallOrIndexedAccessDataMap)
		{
			foreach (StudyLanguage.Function f in functions)
			{
				Normalize(f, functionFinder, variableFinder, enumFinder, typeMap, functionCallOrIndexedAccessDataMap);
			}
		}

		private static void Normalize(StudyLanguage.VariableDeclarationCollection variables, FunctionFinder functionFinder, VariableFinder variableFinder, EnumFinder enumFinder, ExpressionTypeMap typeMap, FunctionCallOrIndexedAccessDataMap functionCallOrIndexedAccessDataMap)
		{
			foreach (StudyLanguage.VariableDeclaration v in variables)
			{
				Normalize(v, functionFinder, variableFinder, enumFinder, typeMap, functionCallOrIndexedAccessDataMap);
			}
		}

		/// <summary>
		/// Optimizes every function in order; it must run after Normalize, because the optimizer
		/// reads the types that Normalize stored in typeMap.
		/// </summary>
		private static void Optimize(StudyLanguage.FunctionCollection functions, ExpressionTypeMap typeMap, EnumFinder enumFinder)
		{
			foreach (StudyLanguage.Function f in functions)
			{
				Optimize(f, typeMap, enumFinder);
			}
		}

		private static void Optimize(StudyLanguage.VariableDeclarationCollection variables, ExpressionTypeMap typeMap, EnumFinder enumFinder)
		{
			foreach (StudyLanguage.VariableDeclaration v in variables)
			{
				Optimize(v, typeMap, enumFinder);
			}
		}

		/// <summary>
		/// Builds a RunAndSave dynamic assembly in the current AppDomain, compiles the program into
		/// it with no additional types, writes dllName + ".dll" to disk and returns the assembly.
		/// </summary>
		public static System.Reflection.Assembly CompileToDll(StudyLanguage.AbstractSyntaxTree ast, string dllName)
		{
			AssemblyName asmName = new AssemblyName();
			asmName.Name = dllName;
			// The generated DLL takes its version number from the compiler's own assembly.
			asmName.Version = typeof(StudyLanguageCompiler).Assembly.GetName().Version;

			AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(asmName, AssemblyBuilderAccess.RunAndSave);
			// The module's file name must match the name passed to Save, or the saved assembly
			// would not contain this module.
			ModuleBuilder moduleBuilder = builder.DefineDynamicModule("TheOnlyModule", dllName + ".dll");

			// Fills the assembly's Win32 version resource from its attributes before any types are
			// emitted.
			builder.DefineVersionInfoResource();

			Compile(ast, moduleBuilder, new System.Type[] {});

			builder.Save(dllName + ".dll");

			return builder;
		}

		/// <summary>
		/// Convenience overload that compiles with no additional types.
		/// </summary>
		public static DynamicTypeIdentifier CompileToType(StudyLanguage.AbstractSyntaxTree ast, AppDomain appDomain)
		{
			return CompileToType(ast, appDomain, new DynamicTypeIdentifier[] {});
		}

		/// <summary>
		/// Runs CompileToType inside another AppDomain through DoCallBack; because it is
		/// Serializable, the target domain runs a copy of it, not this instance.
		/// </summary>
		[Serializable]
		private class MyDomainCallBackShim
		{
			private StudyLanguage.AbstractSyntaxTree myAst;
			private DynamicTypeIdentifier [] myAdditionalTypes;
			/// <summary>
			/// The result goes into this container object, not into a plain field of the shim, so
			/// the caller reads it back through RetType after the cross-domain callback.
			/// </summary>
			private DynamicTypeIdentifierContainer myRetType = new DynamicTypeIdentifierContainer();

			public MyDomainCallBackShim(StudyLanguage.AbstractSyntaxTree ast, DynamicTypeIdentifier [] additionalTypesToUse)
			{
				myAst = ast;
				myAdditionalTypes = additionalTypesToUse;
			}

			/// <summary>
			/// Runs in the target domain, so CurrentDomain there equals that domain and the
			/// recursive call takes the same-domain path.
			/// </summary>
			public void Execute()
			{
				myRetType.DynamicTypeIdentifier=CompileToType(myAst, System.AppDomain.CurrentDomain, myAdditionalTypes);
			}

			public DynamicTypeIdentifierContainer RetType
			{
				get
				{
					return myRetType;
				}
			}
		}

		/// <summary>
		/// Compiles the program into a uniquely named, run-only assembly in appDomain and returns
		/// an identifier for the resulting type; a foreign domain is handled by forwarding the
		/// whole call through MyDomainCallBackShim.
		/// </summary>
		public static DynamicTypeIdentifier CompileToType(StudyLanguage.AbstractSyntaxTree ast, AppDomain appDomain, DynamicTypeIdentifier[] additionalTypesToUse)
		{
			if (appDomain!=AppDomain.CurrentDomain)
			{
				MyDomainCallBackShim shim = new MyDomainCallBackShim(ast, additionalTypesToUse);
				appDomain.DoCallBack(new CrossAppDomainDelegate(shim.Execute));
				// Returns the identifier that the compilation in the other domain stored in the
				// shim's container.
				return shim.RetType.DynamicTypeIdentifier;
			}

			// Turns each DynamicTypeIdentifier into a Type in this domain, so their functions,
			// variables and enums can be resolved by the program.
			System.Type[] types = new System.Type[additionalTypesToUse.Length];
			for (int i = 0; i < types.Length; i++)
			{
				types[i] = additionalTypesToUse[i].ExtractType();
			}

			Guid g = Guid.NewGuid();
			AssemblyName asmName = new AssemblyName();
			// A fresh Guid in the name keeps every in-memory compilation in its own assembly, so
			// the same class name can be compiled repeatedly.
			asmName.Name = "tempfile" + g;

			// Run-only access: the assembly lives in memory and cannot be saved, which is why the
			// module is defined without a file name.
			AssemblyBuilder builder = appDomain.DefineDynamicAssembly(asmName, AssemblyBuilderAccess.Run);
			ModuleBuilder moduleBuilder = builder.DefineDynamicModule("TheOnlyModule");

			System.Type t = Compile(ast, moduleBuilder, types);

			return new DynamicTypeIdentifier(t);
		}

		/// <summary>
		/// Emits the whole program into moduleBuilder and returns the created top-level type; the
		/// nested vector-function types are created just after it.
		/// </summary>
		public static System.Type Compile(StudyLanguage.AbstractSyntaxTree ast, ModuleBuilder moduleBuilder, System.Type [] additionalTypesToUse)
		{
			// The program's class becomes a public sealed type named after ast.ClassName.
			TypeBuilder typeBuilder = moduleBuilder.DefineType(ast.ClassName.Name, TypeAttributes.Public | TypeAttributes.Sealed);

			FunctionFinder functionFinder = new FunctionFinder();
			VariableFinder variableFinder = new VariableFinder();
			EnumFinder enumFinder = new EnumFinder();

			// Each additional type contributes its functions and variables, and every enum in that
			// type's module becomes resolvable, not just enums nested in the type.
			foreach (System.Type t in additionalTypesToUse)
			{
				functionFinder.Add(t);
				variableFinder.Add(t);

				System.Type[] types = t.Module.GetTypes();
				foreach (System.Type u in types)
				{
					if (u.IsEnum) enumFinder.Add(u);
				}
			}

			foreach (StudyLanguage.Identifier name in ast.UsedClasses)
			{
				// Names in the using clause are resolved with Type.GetType, so they must be names
				// it can find; otherwise compilation stops with "Class not found".
				System.Type t = System.Type.GetType(name.Name);
				if (t==null) throw new CompileException("Class not found", name.SourceLocation);
				// Interfaces are rejected; enums go only to enumFinder, while any other class
				// contributes functions and variables.
				if (t.IsInterface) throw new CompileException("Type specified in the using clause is an interface, not a class (or enum)", name.SourceLocation);

				if (t.IsEnum)
				{
					enumFinder.Add(t);
				}
				else
				{
					functionFinder.Add(t);
					variableFinder.Add(t);
				}
			}

			//Compile any enums that were defined in the program
			for (int j=0; j<ast.Enums.Count; j++)
			{
				StudyLanguage.EnumDeclaration e = ast.Enums[j];
				// Program enums become separate public int-based enum types named
				// ClassName_enums.EnumName; for class "S" and enum "Mode" that is "S_enums.Mode".
				EnumBuilder enumBuilder = moduleBuilder.DefineEnum(ast.ClassName.Name + "_enums." + e.EnumName.Name, TypeAttributes.Public, typeof(int));
				foreach (StudyLanguage.EnumValueDeclaration ev in e)
				{
					enumBuilder.DefineLiteral(ev.EnumValueName.Name, ev.EnumValueValue);
				}
				
				// The enum is created at once, so its finished type is available when parameter
				// and return types are resolved below.
				enumFinder.Add(enumBuilder.CreateType());
			}

			// Maps each function to its MethodBuilder so bodies can be emitted later into the
			// method defined in this loop.
			FunctionToMethodBuilder functionToMethodBuilder = new FunctionToMethodBuilder();

			//Walk through the functions defining their methods
			for (int i = 0; i < ast.Functions.Count; i++)
			{
				// All method signatures are defined before any body is compiled, so a function can
				// call one declared later in the source.
				StudyLanguage.Function f = ast.Functions[i];
				System.Type[] paramTypes = GetParameterTypes(f, enumFinder);
				bool isVectorFunction = IsVectorFunction(f);

				// A vector function's static method takes an extra leading ArrayList; with
				// parameters (double, int) its signature becomes (ArrayList, double, int).
				int offset = isVectorFunction ? 1 : 0;
				System.Type [] mergedParamTypes = new System.Type[paramTypes.Length + offset];
		
				if (isVectorFunction)
				{
					mergedParamTypes[0] = typeof(System.Collections.ArrayList);
				}

				for (int j = 0; j < paramTypes.Length; j++)
				{
					// Translates paramTypes in place, so functionFinder below registers the
					// translated types, without the leading ArrayList.
					paramTypes[j] = BoundVectorTypeTranslator.Translate(paramTypes[j]);
					mergedParamTypes[j + offset] = paramTypes[j];
				}

				//See if the function was defined more than once
				for (int j = 0; j < i; j++)
				{
					// Compares this function with each earlier one; the same name is an error only
					// when the parameter counts match and every parameter type name matches in
					// order, so overloads that differ in count or type are allowed.
					if (ast.Functions[i].FunctionName.Name == ast.Functions[j].FunctionName.Name)
					{
						StudyLanguage.Function y = ast.Functions[i];
						StudyLanguage.Function z = ast.Functions[j];
						if (y.Parameters.Count == z.Parameters.Count)
						{
							bool potentiallyEqualSignatures = true;
							for (int k = 0; k < y.Parameters.Count; k++)
							{
								if (y.Parameters[k].ParamType.Name != z.Parameters[k].ParamType.Name)
								{
									potentiallyEqualSignatures = false;
									break;
								}
							}
							if (potentiallyEqualSignatures)
							{
								throw new CompileException("Function " + y.FunctionName.Name + " has already been defined.", y.FunctionName.SourceLocation);
							}
						}
					}
				}
				
				// A return type name that StringToObjectType cannot resolve stops compilation,
				// pointing at the return type's source location.
				System.Type returnType = StringToObjectType.Resolve(f.ReturnType.Name, enumFinder);
				if (returnType==null) throw new CompileException("Unrecognized type: " + f.ReturnType.Name, f.ReturnType.SourceLocation);

				// FamANDAssem (2) ORed with Family (4) gives 6, the Public access value, so each
				// function becomes a public static method.
				MethodBuilder methodBuilder = typeBuilder.DefineMethod(f.FunctionName.Name, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static, CallingConventions.Standard, returnType, IsVectorFunction(f) ? mergedParamTypes : paramTypes);
				functionToMethodBuilder[f] = methodBuilder;

				//Recognize the function for subsequent compiler stages
				functionFinder.Add(methodBuilder, ast.Functions[i].FunctionName.Name, returnType, paramTypes);
			}

			// Records, for each FunctionCallOrIndexedAccess node, whether it is a call or an
			// indexed access; Normalize fills it and the emitting stages read it.
			FunctionCallOrIndexedAccessDataMap functionCallOrIndexedAccessDataMap = new FunctionCallOrIndexedAccessDataMap();
		
			//Normalize the functions
			{
				// One ExpressionTypeMap serves every function and variable, so types recorded
				// during normalization stay visible to the optimizer and code generators.
				ExpressionTypeMap typeMap = new ExpressionTypeMap(enumFinder);

				Normalize(ast.Functions, functionFinder, variableFinder, enumFinder, typeMap, functionCallOrIndexedAccessDataMap);

				//Optimize the functions
				Optimize(ast.Functions, typeMap, enumFinder);

				//Walk through the functions
				ArrayList innerClasses = new ArrayList();
				// Nested type names use the function name and the count of nested types made so
				// far; scalar functions yield null and don't advance the count, so scalar a,
				// vector b, vector c give "b-0" and "c-1".
				foreach (Function f in ast.Functions)
				{
					System.Reflection.Emit.TypeBuilder t = Compile(f, functionFinder, variableFinder, enumFinder, typeBuilder, f.FunctionName.Name + "-" + innerClasses.Count, typeMap, functionCallOrIndexedAccessDataMap, functionToMethodBuilder);
					if (t != null)
					{
						innerClasses.Add(t);
					}
				}

				// define a static constructor that initializes the variables
				ConstructorBuilder staticConstructorBuilder = typeBuilder.DefineConstructor(MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static, CallingConventions.Standard, new System.Type[0]);
				// The static constructor's access bits are also 2|4, the Public value; each
				// variable's initialization is appended to this one IL body in declaration order.
				ILGenerator staticConstructorBody = staticConstructorBuilder.GetILGenerator();
				//Walk through the variables
				for (int i=0; i<ast.Variables.Count; i++)
				{
					StudyLanguage.VariableDeclaration v = ast.Variables[i];
					// Two variables with the same name are an error, whatever their declared
					// types.
					for (int j = 0; j < i; j++)
					{
						if (ast.Variables[i].VariableName.Name == ast.Variables[j].VariableName.Name)
						{
							throw new CompileException("Variable " + v.VariableName.Name + " has already been defined.", v.VariableName.SourceLocation);
						}
					}
					System.Type returnType = StringToObjectType.Resolve(v.ReturnType.Name, enumFinder);
					if (returnType==null) throw new CompileException("Unrecognized type: " + v.ReturnType.Name, v.ReturnType.SourceLocation);
					// Variables become static InitOnly fields, so only the static constructor
					// emitted here can assign them.
					FieldBuilder fieldBuilder = typeBuilder.DefineField(v.VariableName.Name, returnType, FieldAttributes.FamANDAssem | FieldAttributes.Family | FieldAttributes.Static | FieldAttributes.InitOnly);

					//Recognize the variable for subsequent compiler stages
					variableFinder.Add(fieldBuilder, v.VariableName.Name, returnType);

					// A variable is registered, normalized, optimized and emitted one at a time;
					// while its expression is handled, only it and earlier variables have been
					// added by this loop.
					Normalize(v, functionFinder, variableFinder, enumFinder, typeMap, functionCallOrIndexedAccessDataMap);
					Optimize(v, typeMap, enumFinder);
					Compile(v, functionFinder, variableFinder, enumFinder, staticConstructorBody, typeMap, functionCallOrIndexedAccessDataMap, functionToMethodBuilder);
				}

				// Closes the static constructor after the last variable's store.
				staticConstructorBody.Emit(OpCodes.Ret);
				// The enclosing type is created first, then each nested vector-function type in
				// the order it was defined.
				System.Type myType = typeBuilder.CreateType();

				foreach (System.Reflection.Emit.TypeBuilder t in innerClasses)
				{
					t.CreateType();
				}

				return myType;
			}
		}

		/// <summary>
		/// A function counts as a vector function only when its return type name is exactly
		/// "vector".
		/// </summary>
		public static bool IsVectorFunction(Function f)
		{
			return f.ReturnType.Name == "vector";
		}

		/// <summary>
		/// True when any attribute is named "History"; the attribute's value is not looked at.
		/// </summary>
		public static bool ContainsHistoryAttribute(Function f)
		{
			bool containsHistory = false;
			foreach (FunctionAttribute attr in f.Attributes)
			{
				if (attr.AttributeName.Name == "History")
				{
					containsHistory = true;
					break;
				}
			}
			return containsHistory;
		}

		/// <summary>
		/// Resolves the identifiers a function body may use, normalizes its expression and
		/// attribute values, forces a vector function's result to double, and checks its
		/// attributes.
		/// </summary>
		public static void Normalize(Function f, FunctionFinder functionFinder, VariableFinder variableFinder, EnumFinder enumFinder, ExpressionTypeMap typeMap, FunctionCallOrIndexedAccessDataMap functionCallOrIndexedAccessDataMap)
		{
			bool isVectorFunction = IsVectorFunction(f);
			//Build up mappings of function parameters to their types
			IdentifierToTypeMap idToTypeMap = EmptyIdentifierToTypeMap.Instance;

			//Normal vector functions (with no History attribute will convert a bound vector to a double in the context
			//of an indexed access below, so we have to handle the parameter specially since the normal bound vector
			//to double conversion is inappropriate in this case

			if (isVectorFunction)
			{
				// With a History attribute, "this" is typed as BoundVector so past values can be
				// indexed; otherwise it is a VectorFunction.
				if (ContainsHistoryAttribute(f))
				{
					idToTypeMap = new IdentifierToTypeMapImpl("this", typeof(BoundVector), idToTypeMap);
				}
				else
				{
					idToTypeMap = new IdentifierToTypeMapImpl("this", typeof(Studies.VectorFunction), idToTypeMap);
				}
				// Vector function bodies can also read "initial", a bool that the generated
				// ComputeNext receives as its argument.
				idToTypeMap = new IdentifierToTypeMapImpl("initial", typeof(System.Boolean), idToTypeMap);
			}

			foreach (StudyLanguage.Parameter p in f.Parameters)
			{
				System.Type t = StringToObjectType.Resolve(p.ParamType.Name, enumFinder);
				if (isVectorFunction)
				{
					// In a vector function, a VectorFunction parameter becomes BoundVector only
					// when it declares bounds; in a scalar function every VectorFunction parameter
					// becomes BoundVector.
					if (t==typeof(Studies.VectorFunction) && p.VectorBounds!=null) t=typeof(BoundVector);
				}
				else
				{
					if (t==typeof(Studies.VectorFunction)) t=typeof(BoundVector);
				}
				// The null check comes after the VectorFunction comparisons, which simply fail for
				// null, so an unknown type name still reaches this error.
				if (t==null) throw new CompileException("Unrecognized type: " + p.ParamType.Name, p.ParamType.SourceLocation);
				// Each parameter is chained on top of the earlier bindings, so the newest binding
				// is the outermost entry.
				idToTypeMap = new IdentifierToTypeMapImpl(p.ParamName.Name, t, idToTypeMap);
			}

			//Normalize to using function calls and variable references
			{
				// The same normalizer instance handles the body and every attribute value, so all
				// of them record their types in the shared typeMap.
				ExpressionNormalizer normalizer = new ExpressionNormalizer(idToTypeMap, functionFinder, variableFinder, enumFinder, typeMap, functionCallOrIndexedAccessDataMap, isVectorFunction);
				f.Expression.Visit(normalizer);
				foreach (FunctionAttribute attribute in f.Attributes)
				{
					attribute.AttributeValue.Visit(normalizer);
				}
			}


			//Add any needed conversions
			if (isVectorFunction)
			{
				// A result typed VectorFunction is rewritten as VectorBounding(expr, 0)[0]: it is
				// bounded first, then its current element is read as a double.
				if (typeMap[f.Expression]==typeof(Studies.VectorFunction))
				{
					// The bounding node is typed BoundVector by hand, since it is created after
					// the normalizer has finished.
					Expression vb = new VectorBounding(f.Expression, new ConstantInteger(0, f.Expression.SourceLocation), f.Expression.SourceLocation);
					typeMap[vb]=typeof(BoundVector);
					StudyLanguage.FunctionCallOrIndexedAccess ioa = new FunctionCallOrIndexedAccess(vb, new StudyLanguage.Expression[] { new StudyLanguage.ConstantInteger(0, f.Expression.SourceLocation) }, f.Expression.SourceLocation);
					f.Expression=ioa;
					typeMap[f.Expression]=typeof(double);
					FunctionCallOrIndexedAccessData functionCallOrIndexedAccessData = new FunctionCallOrIndexedAccessData();
					// The new [0] node is marked as an indexed access, not a function call, so the
					// code generators read an element instead of calling something.
					functionCallOrIndexedAccessData.IsFunctionCall = false;
					functionCallOrIndexedAccessDataMap[ioa] = functionCallOrIndexedAccessData;
				}
				else if (typeMap[f.Expression]==typeof(BoundVector))
				{
					// A BoundVector result only needs the [0] index to become a double.
					StudyLanguage.FunctionCallOrIndexedAccess ioa = new StudyLanguage.FunctionCallOrIndexedAccess(f.Expression, new StudyLanguage.Expression[] { new StudyLanguage.ConstantInteger(0, f.Expression.SourceLocation) }, f.Expression.SourceLocation);
					f.Expression=ioa;
					typeMap[f.Expression]=typeof(double);
					FunctionCallOrIndexedAccessData functionCallOrIndexedAccessData = new FunctionCallOrIndexedAccessData();
					functionCallOrIndexedAccessData.IsFunctionCall = false;
					functionCallOrIndexedAccessDataMap[ioa] = functionCallOrIndexedAccessData;
				}
				else if (typeMap[f.Expression]==typeof(int))
				{
					// An int result is widened with IntToDouble; for a body of 3 the result
					// becomes IntToDouble(3), typed double.
					f.Expression=new StudyLanguage.IntToDouble(f.Expression);
					typeMap[f.Expression]=typeof(double);
				}
			}
	
			//Verify the attributes
			{
				// Vector functions accept only History and Settle, each at most once and each
				// typed int; scalar functions accept no attributes.
				if (isVectorFunction)
				{
					//Vector functions can only have History and Settle (both ints)
					bool hasHistory = false;
					bool hasSettle = false;
					foreach (FunctionAttribute attribute in f.Attributes)
					{
						string name = attribute.AttributeName.Name;
						if (name == "History")
						{
							if (hasHistory) throw new CompileException("History attribute specified twice.", attribute.AttributeName.SourceLocation);
							hasHistory=true;
							// The attribute value's type comes from typeMap, so this check depends
							// on the normalizer having visited the attribute values above.
							if (typeMap[attribute.AttributeValue] != typeof(int))
							{
								throw new CompileException("History must be an integer", attribute.AttributeName.SourceLocation);
							}
						}
						else if (name == "Settle")
						{
							if (hasSettle) throw new CompileException("Settle attribute specified twice.", attribute.AttributeName.SourceLocation);
							hasSettle=true;
							if (typeMap[attribute.AttributeValue] != typeof(int))
							{
								throw new CompileException("Settle must be an integer", attribute.AttributeName.SourceLocation);
							}
						}
						else
						{
							throw new CompileException("History and Settle are the only valid attributes", attribute.AttributeName.SourceLocation);
						}
					}
				}
				else
				{
					//Scalar functions cannot have attributes
					if (f.Attributes.Count != 0)
					{
						throw new CompileException("Scalar functions cannot have attributes", f.FunctionName.SourceLocation);
					}
				}
			}
		}

		/// <summary>
		/// Variables are normalized with no identifier bindings and as scalar code, and the
		/// rewritten expression replaces the old one.
		/// </summary>
		public static void Normalize(VariableDeclaration v, FunctionFinder functionFinder, VariableFinder variableFinder, EnumFinder enumFinder, ExpressionTypeMap typeMap, FunctionCallOrIndexedAccessDataMap functionCallOrIndexedAccessDataMap)
		{
			IdentifierToTypeMap idToTypeMap = EmptyIdentifierToTypeMap.Instance;

			ExpressionNormalizer normalizer = new ExpressionNormalizer(idToTypeMap, functionFinder, variableFinder, enumFinder, typeMap, functionCallOrIndexedAccessDataMap, false);
			v.Expression = v.Expression.Visit(normalizer);
		}

		/// <summary>
		/// Rebuilds the same "this"/"initial" bindings as Normalize, but parameters are bound to
		/// their resolved declared types, without Normalize's BoundVector substitution.
		/// </summary>
		public static void Optimize(Function f, ExpressionTypeMap typeMap, EnumFinder enumFinder)
		{
			//Build up mappings of function parameters to their types
			IdentifierToTypeMap idToTypeMap = EmptyIdentifierToTypeMap.Instance;

			if (IsVectorFunction(f))
			{
				if (ContainsHistoryAttribute(f))
				{
					idToTypeMap = new IdentifierToTypeMapImpl("this", typeof(BoundVector), idToTypeMap);
				}
				else
				{
					idToTypeMap = new IdentifierToTypeMapImpl("this", typeof(Studies.VectorFunction), idToTypeMap);
				}
				idToTypeMap = new IdentifierToTypeMapImpl("initial", typeof(System.Boolean), idToTypeMap);
			}

			foreach (StudyLanguage.Parameter p in f.Parameters)
			{
				idToTypeMap = new IdentifierToTypeMapImpl(p.ParamName.Name, StringToObjectType.Resolve(p.ParamType.Name, enumFinder), idToTypeMap);
			}

			// Optimizes the body and each attribute value in place through ref, with no
			// identifiers bound to expressions at the start.
			Optimize(ref f.Expression, idToTypeMap, EmptyIdentifierToExpressionMap.Instance, typeMap);

			foreach (FunctionAttribute attribute in f.Attributes)
			{
				Optimize(ref attribute.AttributeValue, idToTypeMap, EmptyIdentifierToExpressionMap.Instance, typeMap);
			}
		}

		public static void Optimize(VariableDeclaration v, ExpressionTypeMap typeMap, EnumFinder enumFinder)
		{
			Optimize(ref v.Expression, EmptyIdentifierToTypeMap.Instance, EmptyIdentifierToExpressionMap.Instance, typeMap);
		}

		/// <summary>
		/// Runs an ExpressionOptimizer over e and stores whatever expression it returns back into
		/// the caller's field.
		/// </summary>
		private static void Optimize(ref Expression e, IdentifierToTypeMap idToTypeMap, IdentifierToExpressionMap boundIdentifiers, ExpressionTypeMap typeMap)
		{
			ExpressionOptimizer optimizer = new ExpressionOptimizer(idToTypeMap, boundIdentifiers, typeMap);
			e = e.Visit(optimizer);
		}

		/// <summary>
		/// Emits one variable's initialization into the static constructor: it pushes the value of
		/// the expression, then stores it into the variable's static field.
		/// </summary>
		public static void Compile(StudyLanguage.VariableDeclaration v, FunctionFinder functionFinder, VariableFinder variableFinder, EnumFinder enumFinder, ILGenerator staticConstructorBody, ExpressionTypeMap typeMap, FunctionCallOrIndexedAccessDataMap functionCallOrIndexedAccessDataMap, FunctionToMethodBuilder functionToMethodBuilder)
		{
			//Check that the variable is being given a value of the expected type
			if (typeMap[v.Expression] != StringToObjectType.Resolve(v.ReturnType.Name, enumFinder))
			{
				// The check needs the exact declared type; an int value for a double variable is
				// rejected because no conversion is inserted here.
				throw new CompileException("Variable is declared as " + v.ReturnType.Name + " but the assigned value is " + typeMap[v.Expression], v.VariableName.SourceLocation);
			}

			IdentifierResolver idToVariableLocationMap;

			// No identifiers are bound, so a variable expression can refer only to what the
			// finders resolve.
			idToVariableLocationMap = EmptyIdentifierResolver.Instance;
				
			ExpressionCompiler compiler = new ExpressionCompiler(staticConstructorBody, idToVariableLocationMap, functionFinder, variableFinder, enumFinder, typeMap, functionCallOrIndexedAccessDataMap, null);
			v.Expression.Visit(compiler);

			// Stsfld takes the value that the compiled expression left on the stack; the field is
			// looked up by name in variableFinder, where Compile registered it.
			staticConstructorBody.Emit(OpCodes.Stsfld, variableFinder.Find(v.VariableName.Name, v.VariableName.SourceLocation).FieldInfo);
		}

		/// <summary>
		/// Returns the nested type built for a vector function, or null for a scalar function,
		/// whose body goes straight into its static method.
		/// </summary>
		public static System.Reflection.Emit.TypeBuilder Compile(StudyLanguage.Function f, FunctionFinder functionFinder, VariableFinder variableFinder, EnumFinder enumFinder, System.Reflection.Emit.TypeBuilder typeBuilder, string innerClassName, ExpressionTypeMap typeMap, FunctionCallOrIndexedAccessDataMap functionCallOrIndexedAccessDataMap, FunctionToMethodBuilder functionToMethodBuilder)
		{
			//Check if it's a vector function or not
			if (IsVectorFunction(f))
			{
				return CompileVectorFunction(f, functionFinder, variableFinder, enumFinder, typeBuilder, innerClassName, typeMap, functionCallOrIndexedAccessDataMap, functionToMethodBuilder);
			}
			else
			{
				CompileScalarFunction(f, functionFinder, variableFinder, enumFinder, typeMap, functionCallOrIndexedAccessDataMap, functionToMethodBuilder);
				return null;
			}
		}

		/// <summary>
		/// Emits a scalar function's body into the static method defined earlier, after checking
		/// that the expression's type equals the declared return type exactly.
		/// </summary>
		public static void CompileScalarFunction(StudyLanguage.Function f, FunctionFinder functionFinder, VariableFinder variableFinder, EnumFinder enumFinder, ExpressionTypeMap typeMap, FunctionCallOrIndexedAccessDataMap functionCallOrIndexedAccessDataMap, FunctionToMethodBuilder functionToMethodBuilder)
		{
			//Check that the function returns the expected type
			if (typeMap[f.Expression] != StringToObjectType.Resolve(f.ReturnType.Name, enumFinder))
			{
				throw new CompileException("Function is declared to return " + f.ReturnType.Name + " but actually returns " + typeMap[f.Expression], f.FunctionName.SourceLocation);
			}

			ILGenerator ilGenerator = functionToMethodBuilder[f].GetILGenerator();

			//Build mappings of function parameters to their resolvees
			IdentifierResolver idToVariableLocationMap = EmptyIdentifierResolver.Instance;

			for (int i = 0; i < f.Parameters.Count; i++)
			{
				// The method is static, so parameter i is argument i; a later parameter with the
				// same name is outermost in the chain and is found first.
				idToVariableLocationMap = new IdentifierResolverImpl(f.Parameters[i].ParamName.Name, new VariableLocation(new ParameterNumber(i)), idToVariableLocationMap, f.Parameters[i].ParamName.SourceLocation);
			}

			ExpressionCompiler compiler = new ExpressionCompiler(ilGenerator, idToVariableLocationMap, functionFinder, variableFinder, enumFinder, typeMap, functionCallOrIndexedAccessDataMap, null);
			f.Expression.Visit(compiler);
			
			// The compiled expression leaves the return value on the stack for Ret.
			ilGenerator.Emit(OpCodes.Ret);
		}

		/// <summary>
		/// Returns the value of the first History attribute, or null; Normalize has already
		/// rejected duplicates.
		/// </summary>
		private static StudyLanguage.Expression GetHistory(StudyLanguage.Function f)
		{
			foreach (StudyLanguage.FunctionAttribute attr in f.Attributes)
			{
				if (attr.AttributeName.Name == "History")
				{
					return attr.AttributeValue;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the value of the first Settle attribute, or null when there is none.
		/// </summary>
		private static StudyLanguage.Expression GetSettle(StudyLanguage.Function f)
		{
			foreach (StudyLanguage.FunctionAttribute attr in f.Attributes)
			{
				if (attr.AttributeName.Name == "Settle")
				{
					return attr.AttributeValue;
				}
			}
			return null;
		}

		/// <summary>
		/// Resolves each declared parameter type; scalar functions see VectorFunction parameters as
		/// BoundVector, while vector functions keep VectorFunction.
		/// </summary>
		public static System.Type[] GetParameterTypes(StudyLanguage.Function f, EnumFinder enumFinder)
		{
			//Build an array of parameter types
			System.Type[] paramTypes = new System.Type[f.Parameters.Count];
			for (int i = 0; i < f.Parameters.Count; i++)
			{
				StudyLanguage.Parameter p = f.Parameters[i];
				System.Type paramType = StringToObjectType.Resolve(p.ParamType.Name, enumFinder);
				if (!IsVectorFunction(f) && paramType == typeof(Studies.VectorFunction))
				{
					paramType = typeof(BoundVector);
				}

				if (paramType == null) throw new CompileException("Unrecognized type: " + p.ParamType.Name, p.ParamType.SourceLocation);
				paramTypes[i] = paramType;
			}
			return paramTypes;
		}

		/// <summary>
		/// Builds a nested VectorFunction subclass for f: a constructor, ComputeNext,
		/// SetInputRequirements, GetInputFunctionsInternal, ParameterEquals and StructuralEquals,
		/// plus the body of f's static method, which returns a matching instance.
		/// </summary>
		public static System.Reflection.Emit.TypeBuilder CompileVectorFunction(StudyLanguage.Function f, FunctionFinder functionFinder, VariableFinder variableFinder, EnumFinder enumFinder, TypeBuilder typeBuilder, string innerClassName, ExpressionTypeMap typeMap, FunctionCallOrIndexedAccessDataMap functionCallOrIndexedAccessDataMap, FunctionToMethodBuilder functionToMethodBuilder)
		{
			//Verify the function always returns a real
			if (typeMap[f.Expression] != typeof(double))
			{
				// Normalize has already widened or indexed the result, so anything other than
				// double here means the body has an unsupported type.
				throw new CompileException("Vector functions must return a double but this one actually returns " + typeMap[f.Expression], f.FunctionName.SourceLocation);
			}

			// The nested type derives from Studies.VectorFunction and takes the name that Compile
			// passed in.
			TypeBuilder vectorFunction = typeBuilder.DefineNestedType(innerClassName, TypeAttributes.Public | TypeAttributes.NestedPublic | TypeAttributes.Sealed, typeof(Studies.VectorFunction));

			System.Type[] ctorParamTypes = GetParameterTypes(f, enumFinder);

			// The constructor takes the ArrayList first, then the untranslated parameter types.
			System.Type[] mergedCtorParamTypes = new System.Type[1 + ctorParamTypes.Length];
			mergedCtorParamTypes[0] = typeof(System.Collections.ArrayList);

			System.Collections.ArrayList vectorFunctionFields = new System.Collections.ArrayList();

			//Build fields of the inner class and prepare the constructor's parameter list
			FieldBuilder[] fieldBuilders = new FieldBuilder[f.Parameters.Count];
			// Each parameter gets an InitOnly instance field of its translated type; fields whose
			// type is a VectorFunction are recorded as input functions.
			for (int i = 0; i < ctorParamTypes.Length; i++)
			{
				mergedCtorParamTypes[i + 1] = ctorParamTypes[i];
				System.Type paramType = BoundVectorTypeTranslator.Translate(ctorParamTypes[i]);
				fieldBuilders[i] = vectorFunction.DefineField(f.Parameters[i].ParamName.Name, paramType, FieldAttributes.FamANDAssem | FieldAttributes.Family | FieldAttributes.InitOnly);
				if (typeof(Studies.VectorFunction).IsAssignableFrom(paramType))
				{
					vectorFunctionFields.Add(fieldBuilders[i]);
				}
			}

			// InputFunctions is a public instance field of the base class; the constructor fills
			// it at the end.
			FieldInfo vectorFunctionsFieldInfo = typeof(Studies.VectorFunction).GetField("InputFunctions", BindingFlags.Instance | BindingFlags.Public);
			ConstructorBuilder constructorBuilder = vectorFunction.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, mergedCtorParamTypes);
			ILGenerator ilGenerator = constructorBuilder.GetILGenerator();

			//Build up mappings of function parameters to their resolvees
			IdentifierResolver thisIdToVariableLocationMap = EmptyIdentifierResolver.Instance;

			// Inside the constructor argument 0 is the instance and argument 1 the ArrayList, so
			// parameter i is argument i + 2; this map is used only for the History and Settle
			// expressions.
			thisIdToVariableLocationMap = new IdentifierResolverImpl("this", new VariableLocation(new ParameterNumber(0)), thisIdToVariableLocationMap, f.FunctionName.SourceLocation);
			for (int i = 0; i < f.Parameters.Count; i++)
			{
				thisIdToVariableLocationMap = new IdentifierResolverImpl(f.Parameters[i].ParamName.Name, new VariableLocation(new ParameterNumber(i + 2)), thisIdToVariableLocationMap, f.Parameters[i].ParamName.SourceLocation);
			}
			//Build the chained constructor initialization
			ilGenerator.Emit(OpCodes.Ldarg_0);
			// Pushes the instance and the ArrayList as the first two arguments of the base
			// constructor.
			ilGenerator.Emit(OpCodes.Ldarg_1);
			// History, then Settle, is evaluated and pushed; a missing attribute pushes 0.
			StudyLanguage.Expression historyAttribute = GetHistory(f);
			if (historyAttribute != null)
			{
				ExpressionCompiler compiler = new ExpressionCompiler(ilGenerator, thisIdToVariableLocationMap, functionFinder, variableFinder, enumFinder, typeMap, functionCallOrIndexedAccessDataMap, null);
				historyAttribute.Visit(compiler);
			}
			else
			{
				ilGenerator.Emit(OpCodes.Ldc_I4_0);
			}
			StudyLanguage.Expression settleAttribute = GetSettle(f);
			if (settleAttribute != null)
			{
				ExpressionCompiler compiler = new ExpressionCompiler(ilGenerator, thisIdToVariableLocationMap, functionFinder, variableFinder, enumFinder, typeMap, functionCallOrIndexedAccessDataMap, null);
				settleAttribute.Visit(compiler);
			}
			else
			{
				ilGenerator.Emit(OpCodes.Ldc_I4_0);
			}
			// Calls the base constructor VectorFunction(ArrayList, int, int) with the list, the
			// History value and the Settle value.
			ilGenerator.Emit(OpCodes.Call, typeof(Studies.VectorFunction).GetConstructor(new System.Type[] {typeof(System.Collections.ArrayList), typeof(int), typeof(int)}));
			for (int i = 0; i < f.Parameters.Count; i++)
			{
				ilGenerator.Emit(OpCodes.Ldarg_0);
				// Loads constructor argument i + 2; for example the third parameter (i = 2) is
				// argument 4 and uses Ldarg_S.
				switch (i + 2)
				{
					case 1:
						ilGenerator.Emit(OpCodes.Ldarg_1);
						break;
					case 2:
						ilGenerator.Emit(OpCodes.Ldarg_2);
						break;
					case 3:
						ilGenerator.Emit(OpCodes.Ldarg_3);
						break;
					default:
						ilGenerator.Emit(OpCodes.Ldarg_S, (byte)(i + 2));
						break;
				}
				ilGenerator.Emit(OpCodes.Stfld, fieldBuilders[i]);
			}

			//Build mappings of function parameters to their resolvees
			IdentifierResolver idToVariableLocationMap = EmptyIdentifierResolver.Instance;

			// Outside the constructor, "this" is argument 0, "initial" is argument 1, which is
			// ComputeNext's bool, and each parameter is read from its field.
			idToVariableLocationMap = new IdentifierResolverImpl("this", new VariableLocation(new ParameterNumber(0)), idToVariableLocationMap, f.FunctionName.SourceLocation);
			idToVariableLocationMap = new IdentifierResolverImpl("initial", new VariableLocation(new ParameterNumber(1)), idToVariableLocationMap, f.FunctionName.SourceLocation);
			for (int i = 0; i < f.Parameters.Count; i++)
			{
				idToVariableLocationMap = new IdentifierResolverImpl(f.Parameters[i].ParamName.Name, new VariableLocation(fieldBuilders[i]), idToVariableLocationMap, f.Parameters[i].ParamName.SourceLocation);
			}
			// Collects the variable locations that the extractor creates; ComputeNext,
			// SetInputRequirements and StructuralEquals all reuse them.
			ExpressionToVariableLocation expressionToVariableLocation = new ExpressionToVariableLocation();
			ILGenerator identifyILGenerator = ilGenerator;
			// The extractor emits into the constructor's IL, so its code runs after the parameter
			// fields are stored and before InputFunctions is assigned.
			VectorFunctionCallExtractor extractor = new VectorFunctionCallExtractor(vectorFunction, identifyILGenerator, idToVariableLocationMap, functionFinder, variableFinder, enumFinder, typeMap, functionCallOrIndexedAccessDataMap, expressionToVariableLocation);
			f.Expression.Visit(extractor);
			// Fields created by the extractor that hold a VectorFunction are added to the input
			// functions as well.
			foreach (VariableLocation vl in expressionToVariableLocation.Locations)
			{
				if (vl.Value is FieldBuilder)
				{
					FieldBuilder fi = (FieldBuilder)vl.Value;
					if (typeof(Studies.VectorFunction).IsAssignableFrom(fi.FieldType))
					{
						vectorFunctionFields.Add(fi);
					}

				}
			}

			{
				//Build the method GetInputFunctionsInternal and fill it out
				MethodBuilder testParamsMethodBuilder;
				{
					// GetInputFunctionsInternal is declared now so the constructor can call it;
					// its body is emitted further down.
					MethodBuilder setRequirementsMethodBuilder = vectorFunction.DefineMethod("GetInputFunctionsInternal", MethodAttributes.Public, typeof(Studies.VectorFunction[]), new System.Type[] {});
					// Emits this.InputFunctions = this.GetInputFunctionsInternal(), then ends the
					// constructor.
					ilGenerator.Emit(OpCodes.Ldarg_0);
					ilGenerator.Emit(OpCodes.Ldarg_0);
					ilGenerator.Emit(OpCodes.Call, setRequirementsMethodBuilder);
					ilGenerator.Emit(OpCodes.Stfld, vectorFunctionsFieldInfo);
					ilGenerator.Emit(OpCodes.Ret);

					//Build the method ComputeNext
					MethodBuilder computeNextMethodBuilder = vectorFunction.DefineMethod("ComputeNext", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual, typeof(double), new System.Type[] { typeof(bool) });
					// ComputeNext(bool) compiles the function body with the field-based identifier
					// map and returns the resulting double.
					ILGenerator computeNextGenerator = computeNextMethodBuilder.GetILGenerator();
					ExpressionCompiler computeNextCompiler = new ExpressionCompiler(computeNextGenerator, idToVariableLocationMap, functionFinder, variableFinder, enumFinder, typeMap, functionCallOrIndexedAccessDataMap, expressionToVariableLocation);
					f.Expression.Visit(computeNextCompiler);
					computeNextGenerator.Emit(OpCodes.Ret);

					//Build the method SetInputRequirements
					MethodBuilder setInputRequirementsMethodBuilder = vectorFunction.DefineMethod("SetInputRequirements", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual, typeof(void), new System.Type[] {});
					// For every parameter with bounds, pushes the field value, the compiled bound
					// and the instance, in that order, as the arguments of RequreHistoryByCaller.
					ILGenerator setInputRequirementsGenerator = setInputRequirementsMethodBuilder.GetILGenerator();
					for (int i = 0; i < f.Parameters.Count; i++)
					{
						StudyLanguage.Parameter p = f.Parameters[i];
						if (p.VectorBounds != null)
						{
							setInputRequirementsGenerator.Emit(OpCodes.Ldarg_0);
							setInputRequirementsGenerator.Emit(OpCodes.Ldfld, fieldBuilders[i]);
							ExpressionCompiler boundsCompiler = new ExpressionCompiler(setInputRequirementsGenerator, idToVariableLocationMap, functionFinder, variableFinder, enumFinder, typeMap, functionCallOrIndexedAccessDataMap, expressionToVariableLocation);
							p.VectorBounds.Visit(boundsCompiler);
							setInputRequirementsGenerator.Emit(OpCodes.Ldarg_0);
							setInputRequirementsGenerator.Emit(OpCodes.Call, typeof(Studies.VectorFunction).GetMethod("RequreHistoryByCaller"));
						}
					}
					// VectorBoundingCompiler then appends whatever bounding requirements the body
					// itself needs.
					VectorBoundingCompiler vectorBoundingCompiler = new VectorBoundingCompiler(setInputRequirementsGenerator, idToVariableLocationMap, functionFinder, variableFinder, enumFinder, typeMap, functionCallOrIndexedAccessDataMap, expressionToVariableLocation);
					f.Expression.Visit(vectorBoundingCompiler);
					setInputRequirementsGenerator.Emit(OpCodes.Ret);

					ILGenerator inputFunctionsInternalGenerator = setRequirementsMethodBuilder.GetILGenerator();

					// Builds a new ArrayList in local 0 and adds each input-function field that is
					// not null.
					LocalBuilder inputFunctionsList = inputFunctionsInternalGenerator.DeclareLocal(typeof(System.Collections.ArrayList));
					inputFunctionsInternalGenerator.Emit(OpCodes.Newobj, typeof(System.Collections.ArrayList).GetConstructor(new System.Type[] {}));
					inputFunctionsInternalGenerator.Emit(OpCodes.Stloc, inputFunctionsList);

					for (int i = 0; i < vectorFunctionFields.Count; i++)
					{
						Label checkNullLabel = inputFunctionsInternalGenerator.DefineLabel();
						inputFunctionsInternalGenerator.Emit(OpCodes.Ldarg_0);
						inputFunctionsInternalGenerator.Emit(OpCodes.Ldfld, (FieldBuilder)vectorFunctionFields[i]);
						inputFunctionsInternalGenerator.Emit(OpCodes.Ldnull);
						inputFunctionsInternalGenerator.Emit(OpCodes.Ceq);
						// Ceq with null followed by Brtrue skips the Add when the field is null.
						inputFunctionsInternalGenerator.Emit(OpCodes.Brtrue, checkNullLabel);
						inputFunctionsInternalGenerator.Emit(OpCodes.Ldloc, inputFunctionsList);
						inputFunctionsInternalGenerator.Emit(OpCodes.Ldarg_0);
						inputFunctionsInternalGenerator.Emit(OpCodes.Ldfld, (FieldBuilder)vectorFunctionFields[i]);
						inputFunctionsInternalGenerator.Emit(OpCodes.Callvirt, typeof(System.Collections.ArrayList).GetMethod("Add", new System.Type[] { typeof(object) }));
						inputFunctionsInternalGenerator.Emit(OpCodes.Pop);  //To remove return value of Add
						inputFunctionsInternalGenerator.MarkLabel(checkNullLabel);
					}

					// Local 0 is the list, converted with ToArray(typeof(VectorFunction)) and cast
					// to VectorFunction[].
					inputFunctionsInternalGenerator.Emit(OpCodes.Ldloc_0);
					inputFunctionsInternalGenerator.Emit(OpCodes.Ldtoken, typeof(Studies.VectorFunction));
					inputFunctionsInternalGenerator.Emit(OpCodes.Call, typeof(System.Type).GetMethod("GetTypeFromHandle", new System.Type[] { typeof(System.RuntimeTypeHandle) }));
					inputFunctionsInternalGenerator.Emit(OpCodes.Callvirt, typeof(System.Collections.ArrayList).GetMethod("ToArray", new System.Type[] { typeof(System.Type) }));
					inputFunctionsInternalGenerator.Emit(OpCodes.Castclass, typeof(Studies.VectorFunction[]));
					inputFunctionsInternalGenerator.Emit(OpCodes.Ret);

					//Build ParameterEquals
					testParamsMethodBuilder = vectorFunction.DefineMethod("ParameterEquals", MethodAttributes.Public, typeof(bool), ctorParamTypes);
					{
						ILGenerator testParamsMethodBuilderGenerator = testParamsMethodBuilder.GetILGenerator();
						Label returnValueIsTrue = testParamsMethodBuilderGenerator.DefineLabel();

						for (int i = 0; i < fieldBuilders.Length; i++)
						{
							testParamsMethodBuilderGenerator.Emit(OpCodes.Ldarg_0);
							testParamsMethodBuilderGenerator.Emit(OpCodes.Ldfld, fieldBuilders[i]);
							// With three parameters, fields 0, 1 and 2 are compared with arguments
							// 1, 2 and 3.
							switch (i + 1)
							{
								case 1:
									testParamsMethodBuilderGenerator.Emit(OpCodes.Ldarg_1);
									break;
								case 2:
									testParamsMethodBuilderGenerator.Emit(OpCodes.Ldarg_2);
									break;
								case 3:
									testParamsMethodBuilderGenerator.Emit(OpCodes.Ldarg_3);
									break;
								default:
									testParamsMethodBuilderGenerator.Emit(OpCodes.Ldarg_S, (byte)(i + 1));
									break;
							}
							testParamsMethodBuilderGenerator.Emit(OpCodes.Ceq);
							// Any unequal pair branches to the label that returns false; if all
							// pairs are equal, the method returns true.
							testParamsMethodBuilderGenerator.Emit(OpCodes.Brfalse, returnValueIsTrue);
						}
						testParamsMethodBuilderGenerator.Emit(OpCodes.Ldc_I4_1);
						testParamsMethodBuilderGenerator.Emit(OpCodes.Ret);
						testParamsMethodBuilderGenerator.MarkLabel(returnValueIsTrue);
						testParamsMethodBuilderGenerator.Emit(OpCodes.Ldc_I4_0);
						testParamsMethodBuilderGenerator.Emit(OpCodes.Ret);
					}

					//Create method StructuralEquals
					{
						// StructuralEquals(object) returns false unless the other object is of
						// this nested type and every parameter field and every extractor field
						// equals the matching field, compared with Ceq.
						MethodBuilder structuralEqualsMethodBuilder = vectorFunction.DefineMethod("StructuralEquals", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual, typeof(bool), new System.Type[] { typeof(object) } );
						ILGenerator structuralEqualsMethodBuilderGenerator = structuralEqualsMethodBuilder.GetILGenerator();

						structuralEqualsMethodBuilderGenerator.DeclareLocal(vectorFunction);
						Label returnValueIsTrue = structuralEqualsMethodBuilderGenerator.DefineLabel();

						// Isinst gives null when the argument is of another type; the result is
						// kept in local 0 and null branches to false.
						structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ldarg_1);
						structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Isinst, vectorFunction);
						structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Stloc_0);
						structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ldloc_0);
						structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Brfalse, returnValueIsTrue);

						foreach (FieldBuilder field in fieldBuilders)
						{
							structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ldarg_0);
							structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ldfld, field);
							structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ldloc_0);
							structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ldfld, field);
							structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ceq);
							structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Brfalse, returnValueIsTrue);
						}

						// The extractor's fields are compared in the same way as the parameter
						// fields.
						foreach (VariableLocation v in expressionToVariableLocation.Locations)
						{
							if (v.Value is FieldBuilder)
							{
								FieldBuilder field = (FieldBuilder)v.Value;
								structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ldarg_0);
								structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ldfld, field);
								structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ldloc_0);
								structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ldfld, field);
								structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ceq);
								structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Brfalse, returnValueIsTrue);
							}
						}

						structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ldc_I4_1);
						structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ret);
						structuralEqualsMethodBuilderGenerator.MarkLabel(returnValueIsTrue);
						structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ldc_I4_0);
						structuralEqualsMethodBuilderGenerator.Emit(OpCodes.Ret);
					}
				}


				// This is the body of f's public static method, whose argument 0 is the ArrayList
				// and whose arguments 1..n are the parameters.
				ILGenerator setInputRequirementsIl = functionToMethodBuilder[f].GetILGenerator();
				{
					// Local 0 is the loop index and local 1 the list item cast to this nested
					// type.
					setInputRequirementsIl.DeclareLocal(typeof(System.Int32));
					setInputRequirementsIl.DeclareLocal(vectorFunction);

					Label forTest = setInputRequirementsIl.DefineLabel();
					Label forBody = setInputRequirementsIl.DefineLabel();
					Label nextIteration = setInputRequirementsIl.DefineLabel();

					// Starts the index at 0 and jumps to the test, so an empty list skips straight
					// to construction.
					setInputRequirementsIl.Emit(OpCodes.Ldc_I4_0);	// i = 0
					setInputRequirementsIl.Emit(OpCodes.Stloc_0);
					setInputRequirementsIl.Emit(OpCodes.Br_S, forTest );
					setInputRequirementsIl.MarkLabel(forBody);

					//Set f2 = ((F2) arrayList[i]);
					setInputRequirementsIl.Emit(OpCodes.Ldarg_0);
					// Reads list[i]; Isinst turns items of any other type into null, and those are
					// skipped.
					setInputRequirementsIl.Emit(OpCodes.Ldloc_0);
					setInputRequirementsIl.Emit(OpCodes.Callvirt, typeof(System.Collections.ArrayList).GetMethod("get_Item", new System.Type[] { typeof(System.Int32) }));
					setInputRequirementsIl.Emit(OpCodes.Isinst, vectorFunction);
					setInputRequirementsIl.Emit(OpCodes.Stloc_1);
					setInputRequirementsIl.Emit(OpCodes.Ldloc_1);
					setInputRequirementsIl.Emit(OpCodes.Brfalse, nextIteration);
					// The candidate is the target of ParameterEquals; its arguments are this
					// method's arguments 1..n.
					setInputRequirementsIl.Emit(OpCodes.Ldloc_1);

					//Check if F2 Equals this function
					for (int i = 0; i < f.Parameters.Count; i++)
					{
						// Parameter i is argument i + 1 here; for example the fourth parameter (i
						// = 3) loads argument 4 with Ldarg_S.
						switch (i)
						{
							case 0:
								setInputRequirementsIl.Emit(OpCodes.Ldarg_1);
								break;
							case 1:
								setInputRequirementsIl.Emit(OpCodes.Ldarg_2);
								break;
							case 2:
								setInputRequirementsIl.Emit(OpCodes.Ldarg_3);
								break;
							default:
								setInputRequirementsIl.Emit(OpCodes.Ldarg_S, (byte)(i + 1));
								break;
						}
					}
					setInputRequirementsIl.Emit(OpCodes.Callvirt, testParamsMethodBuilder);

					//If arguments differ jump to next iteration
					setInputRequirementsIl.Emit(OpCodes.Brfalse, nextIteration);
					// A candidate whose parameters all match is returned, so equal calls share one
					// instance from the list.
					setInputRequirementsIl.Emit(OpCodes.Ldloc_1);
					setInputRequirementsIl.Emit(OpCodes.Ret);
					// Moves to the next item: i = i + 1, then loops while i < list.Count.
					setInputRequirementsIl.MarkLabel(nextIteration);
					setInputRequirementsIl.Emit(OpCodes.Ldloc_0);
					setInputRequirementsIl.Emit(OpCodes.Ldc_I4_1);
					setInputRequirementsIl.Emit(OpCodes.Add);
					setInputRequirementsIl.Emit(OpCodes.Stloc_0);
					setInputRequirementsIl.MarkLabel(forTest);
					setInputRequirementsIl.Emit(OpCodes.Ldloc_0);
					setInputRequirementsIl.Emit(OpCodes.Ldarg_0);
					setInputRequirementsIl.Emit(OpCodes.Callvirt, typeof(System.Collections.ArrayList).GetMethod("get_Count", new System.Type[] { }));
					setInputRequirementsIl.Emit(OpCodes.Blt_S, forBody);

					//Function not found, construct a new instance.
					for (int i = 0; i < f.Parameters.Count + 1; i++)
					{
						// Loads arguments 0..n, the ArrayList and then every parameter, in the
						// order the constructor expects.
						switch (i)
						{
							case 0:
								setInputRequirementsIl.Emit(OpCodes.Ldarg_0);
								break;
							case 1:
								setInputRequirementsIl.Emit(OpCodes.Ldarg_1);
								break;
							case 2:
								setInputRequirementsIl.Emit(OpCodes.Ldarg_2);
								break;
							case 3:
								setInputRequirementsIl.Emit(OpCodes.Ldarg_3);
								break;
							default:
								setInputRequirementsIl.Emit(OpCodes.Ldarg_S, (byte)i);
								break;
						}
					}
					// Only when no item matched is a new instance constructed and returned.
					setInputRequirementsIl.Emit(OpCodes.Newobj, constructorBuilder);
					setInputRequirementsIl.Emit(OpCodes.Ret);
				}

				// Compile collects this type and creates it after the enclosing type.
				return vectorFunction;
			}
		}
	}
}
