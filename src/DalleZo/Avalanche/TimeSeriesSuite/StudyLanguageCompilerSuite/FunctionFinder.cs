using System;
using System.Collections;
using System.Reflection;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite {

	/// <summary>
	/// Used to locate functions by name. Takes a list of types 
	/// and sets up a table mapping the names of all the static
	/// methods each type provides to those methods. Best manually
	/// located function is returned by the Find() operation. Static
	/// methods with out parameters are ignored.
	/// </summary>
	public class FunctionFinder {

		private ArrayList myMethods = new ArrayList();

		/// <summary>
		/// Go thorough the type t and add to the function
		/// search path any methods that are
		/// usable in a study such as static public methods.
		/// </summary>
		/// <param name="t"></param>
		public void Add(Type t) {
			// Only public static methods are collected; instance methods can never be found by
			// name.
			MethodInfo[] methods = t.GetMethods(BindingFlags.Static | BindingFlags.Public);
			foreach (MethodInfo method in methods) {
				// Methods with a variable-argument calling convention are skipped, so varargs
				// overloads never become callable.
				if (method.CallingConvention == CallingConventions.Standard) {
					ParameterInfo[] pis = method.GetParameters();
					Type[] paramTypes = new Type[pis.Length];
					bool hasOutParameter = false;
					for (int i = 0; i < pis.Length; i++) {
						// A single out parameter drops the whole method, because study expressions
						// have no way to receive an out value.
						if (pis[i].IsOut) {
							hasOutParameter = true;
							break;
						}
						paramTypes[i] = pis[i].ParameterType;
					}

					if (!hasOutParameter)
						myMethods.Add(new MethodDescriptor(method, method.Name, method.ReturnType, paramTypes));
				}
			}
		}

		public void Add(MethodInfo method, string name, Type returnType, Type[] parameterTypes) {
			/*
			 * If the return type is VectorFunction, the first parameter to the
			 * method should be ArrayList, which is not included in the number of
			 * the parameters supplied in the study source, so create a new Type
			 * array for the parameterTypes parameter that includes the ArrayList
			 * type.
			 */
			if (returnType == typeof(VectorFunction)) {
				// VectorFunction-returning methods take a leading ArrayList that the study source
				// never supplies, so it is stored here. For example, source parameters (int,
				// double) become (ArrayList, int, double).
				Type[] paramsPlusArrayList = new Type[parameterTypes.Length + 1];
				paramsPlusArrayList[0] = typeof(ArrayList);
				for (int i = 0; i < parameterTypes.Length; i++)
					paramsPlusArrayList[i + 1] =  parameterTypes[i];
				myMethods.Add(new MethodDescriptor(method, name, returnType, paramsPlusArrayList));
			} else {
				myMethods.Add(new MethodDescriptor(method, name, returnType, parameterTypes));
			}
		}

		/// <summary>
		/// Exact matches win over matches that need int-to-double widening. Two exact matches, or
		/// more than one widening match with no exact match, throw. No match at all also throws.
		/// </summary>
		public MethodDescriptor Find(string methodName, Type[] parameters, SourceLocation loc) {
			MethodDescriptor found = null;
			MethodDescriptor found2 = null;

			int cnt = 0;
			// This is the caller's list with the hidden ArrayList put in front, used only against
			// VectorFunction-returning methods.
			Type[] paramTypesIncludingArrayList = new Type[parameters.Length + 1];
			paramTypesIncludingArrayList[0] = typeof(ArrayList);
			for (int i = 0; i < parameters.Length; i++)
				paramTypesIncludingArrayList[i + 1] =  parameters[i];

			foreach (MethodDescriptor md in myMethods) {
				Type[] mparams = md.ParameterTypes;
				if (md.Name == methodName) {
					Type[] paramsToCheck = md.ReturnType == typeof(VectorFunction) ? paramTypesIncludingArrayList : parameters;
					if (paramsToCheck.Length == mparams.Length) {
						bool foundThisTime = false;
						bool wentWell = true;
						for (int i = 0; i < paramsToCheck.Length; i++) {
							if (mparams[i] != paramsToCheck[i]) {
								// An int argument may fill a double parameter, but this marks the
								// match as a widening one, which ranks below exact matches.
								if (mparams[i] == typeof(double) && paramsToCheck[i] == typeof(int)) {
									foundThisTime = true;
								} else if (!(mparams[i] == typeof(VectorFunction) && paramsToCheck[i] == typeof(BoundVector))) {
									wentWell = false;
									break;
								}
							}
						}

						if (wentWell) {
							if (foundThisTime) {
								// The count matters only when there is no exact match. Several
								// widening candidates are then ambiguous.
								cnt++;
								found2 = md;
							} else {
								// A second exact match is an error even when both methods come
								// from the same declaring type.
								if (found != null)
									throw new CompileException("Don't know whether to call " + methodName + " from " + found.MethodInfo.DeclaringType.ToString() + " or from " + md.MethodInfo.DeclaringType.ToString(), loc);
								found = md;
							}
						}
					}
				}
			}

			if (found != null)
				return found;
			if (found2 != null)
				if (cnt == 1)
					return found2;
				else
					throw new CompileException("More than one matching function found.", loc);
			throw new CompileException("No matching function found", loc);
		}
	}
}
