#region Using
using System;
using System.Collections;
using System.Reflection;
using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;
#endregion

namespace DalleZo.Avalanche.Language
{
	/// <summary>
	///  Class contains services to parse a string representing an expression and then execute it. The execution is
	///  done in the .Net way i.e. methods and operators are invoked through reflection. The idea is to use this class
	///  for evaluation expressions entered by end users.
	/// </summary>
	public class ExpressionInterpreter
	{
		#region Constructors, interface methods

		public ExpressionInterpreter()
		{
            addFunction(new UnaryIntegerMinus());

            addFunction(new IntegerPlus());
            addFunction(new IntegerMinus());
            addFunction(new IntegerMultiplication());
            addFunction(new IntegerDivision());

            addFunction(new UnaryDoubleMinus());

            addFunction(new DoublePlus());
            addFunction(new DoubleMinus());
            addFunction(new DoubleMultiplication());
            addFunction(new DoubleDivision());

            addFunction(new IntToDoubleConvert());
            addFunction(new StaticMemberAccess());
		}

		public object parseExpressionOfType(Lexer lexer, Type type)
		{
			object of = parseExpression(lexer);

			if (of == null)
			{
				throw new InterpreterException("The expression does not result in an object", lexer);
			}

			if (type.IsInstanceOfType(of))
			{
				return of;
			}

			ImplicitConvertFunction icf = findImplicitConversion(type, of);
			if (icf == null)
			{
				attemptDisposal(of);
				throw new InterpreterException("The expression does not result in object of type " + type.FullName, lexer);
			}

			object result = icf.invoke(of);
			if (icf.shouldCallerTryToDisposeOfArgument)
			{
				attemptDisposal(of);
			}

			return result;
		}

		public object parseExpression(Lexer lexer)
		{
			return parseSums(lexer);
		}

		public object readObject(Lexer lexer)
		{
			if (lexer.currentTokenType != TokenType.IDENTIFIER)
			{
				throw new InterpreterException("Identifier expected", lexer);
			}

			string name = lexer.currentToken;
			lexer.advance();

			if (lexer.currentTokenType == TokenType.CHARACTER
				&& lexer.currentToken[0] == '(')
			{
				throw new InterpreterException("Not implemented yet!", lexer);
			}
			else
			{
				return new Identifier(name);
			}
		}

		public void addFunction(Function f)
		{
			myFunctions.Add(f);
		}

        public void addFunction(ImplicitConvertFunction f)
        {
            myImplicitConvertFunctions.Add(f);
        }

		#endregion Constructors, interface methods

		#region Non-interface methods

		protected void readSpecificCharacter(Lexer lexer, char c)
		{
			if (lexer.currentTokenType != TokenType.CHARACTER
				|| lexer.currentToken[0] != c)
			{
				throw new InterpreterException("'" + c.ToString() + "' expected", lexer);
			}
			lexer.advance();
		}

		/// <summary>
		///  Attempts to parse sums of terms. The grammar resulting in this call
		///  is thus the following:
		///  S := S +- M | M
		///  Note that this is not really valid grammar, because it is left recursive, but
		///  somehow the method implices this anyway. When S is matched, this method
		///  checks whether it is followed by a sum (+-) or not and simply returns
		///  the parseMultiplicationsDivisions() result if it doesn't. If a sum is detected, it computes the
		///  result of the sum itself and returns it to the caller.
		/// </summary>
		/// <param name="lexer"></param>
		/// <returns>The calculated result</returns>
		protected object parseSums(Lexer lexer)
		{
			object result = parseMultiplicationsDivisions(lexer);

			// Work on all sums
			while (lexer.currentTokenType == TokenType.CHARACTER
				&& (lexer.currentToken[0] == '+'
				|| lexer.currentToken[0] == '-'))
			{
				string function = lexer.currentToken;
				lexer.advance();
				object second;
				try
				{
					second = parseMultiplicationsDivisions(lexer);
				}
				catch (Exception)
				{
					attemptDisposal(result);
					throw;
				}

				// We have an operation and a second parameter, execute function
				result = executeFunction(function, result, second, lexer);
			}

			return result;
		}

		/// <summary>
		///  Does not return a result should there be data which cannot be calculated,
		///  it throws an exception. The responsibility of the caller is to catch
		///  such exceptions and handle them in way it sees fit. Same goes for
		///  running out of tokens prematurely (which should also result in an
		///  InterpretException being thrown).
		/// </summary>
		protected object parseMultiplicationsDivisions(Lexer lexer)
		{
			object result = parseUnaryMinus(lexer);

			// Work on all products and quotients
			while (lexer.currentTokenType == TokenType.CHARACTER
				&& (lexer.currentToken[0] == '*'
				|| lexer.currentToken[0] == '/'))
			{
				string function = lexer.currentToken;
				lexer.advance();
				object second;
				try
				{
					second = parseUnaryMinus(lexer);
				}
				catch (Exception)
				{
					attemptDisposal(result);
					throw;
				}

				// We have an operation and a second parameter, execute function
				result = executeFunction(function, result, second, lexer);
			}

			return result;
		}

		protected object parseUnaryMinus(Lexer lexer)
		{
			if (lexer.currentTokenType == TokenType.CHARACTER
				&& lexer.currentToken[0] == '-')
			{
				lexer.advance();
				object val = parseDot(lexer);
				return executeFunction("-", val, lexer);
			}
			else
			{
				return parseDot(lexer);
			}
		}

		protected object parseDot(Lexer lexer)
		{
			object result = parseOperatorNew(lexer);


			while (isNextChar(lexer, '.'))
			{
				//The left operand of the access
				if (result is Identifier)
				{
					Identifier ident = (Identifier)result;
					result = resolve(ident);
					if (result == null)
					{
						throw new InterpreterException(
							"The identifier " + ident 
							+ " cannot be resolved to any known object, yet it is accessed using the dot operator."
							, lexer);
					}
				}
				
				lexer.advance();

				// The name of the member/method
				if (lexer.currentTokenType != TokenType.IDENTIFIER)
				{
					throw new InterpreterException("Identifier expected", lexer);
				}
				Identifier memberId = new Identifier(lexer.currentToken);
				lexer.advance();

				//Get the type of the left operand
				Type leftOperandType = getTypeOfDotLeftOperand(result);

				//Either get a method
				if(isNextChar(lexer, '('))
				{
					object[] functionParameters = parseFunctionParameters(lexer);

					// Look for a function that matches the parameters
					bool foundMethod = false;
					MethodInfo[] methodInfos = leftOperandType.GetMethods();
					foreach (MethodInfo methodInfo in methodInfos)
					{
						ParameterInfo[] parameterInfos = methodInfo.GetParameters();
						if (methodInfo.Name.Equals(memberId.ToString())
							&& parameterInfos.Length == functionParameters.Length)
						{
							object[] adjustedParameters = new object[functionParameters.Length];
							if (matchFunctionArguments(parameterInfos, functionParameters, adjustedParameters))
							{
								result = methodInfo.Invoke(result, adjustedParameters);
								foundMethod = true;
								break;
							}
						}
					}

					// No matching function
					if (!foundMethod)
					{
						string exceptionMessage = "No match for member function " + memberId + " (";
						for (int i=0; i<functionParameters.Length-1; i++)
						{
							Type type = functionParameters[i].GetType();
							exceptionMessage += type.Name + ", ";
						}
						if (functionParameters.Length > 0)
						{
							exceptionMessage += functionParameters[functionParameters.Length - 1].GetType().Name;
						}
						exceptionMessage += ")";
						throw new InterpreterException(exceptionMessage, lexer);
					}
				}
				//Or a field
				else
				{
					// Read the field value
					result = leftOperandType.GetField(memberId.ToString()).GetValue(result);
				}
			}

			return result;
		}

        private Type getTypeOfDotLeftOperand(object o)
        {
            if (o is Type)
                return (Type)o;
            else
                return o.GetType();
        }


		/// <summary>
		/// This method parses operator 'new'. It is the fist operator evaluated
		/// after the method calls and array accesses (the advantage is then
		/// that e.g. the user can create an object after the new operator
		/// and then call its methods). Only this program's own types may be
		/// created, and none marked NoInterpreterInstantiation.
		/// </summary>
		protected object parseOperatorNew(Lexer lexer)
		{
			if (lexer.currentTokenType == TokenType.IDENTIFIER
				&& lexer.currentToken.Equals("new"))
			{
				lexer.advance();

				// Type name
				if (lexer.currentTokenType != TokenType.IDENTIFIER)
				{
					throw new InterpreterException("Class/type name expected", lexer);
				}
				
				string typeName = lexer.currentToken;
				lexer.advance();
				while (isNextChar(lexer, '.'))
				{
					typeName += '.';
					lexer.advance();
					if (lexer.currentTokenType != TokenType.IDENTIFIER)
					{
						throw new InterpreterException("Part of class/type name expected", lexer);
					}
					typeName += lexer.currentToken;
					lexer.advance();
				}
				Type type = Type.GetType(typeName, true);

				if (type.Assembly != typeof(ExpressionInterpreter).Assembly
					|| typeof(NoInterpreterInstantiation).IsAssignableFrom(type))
				{
					throw new InterpreterException("Class/type " + typeName + " is not allowed to be instantiated from the expression interpreter", lexer);
				}

				object[] functionParameters = parseFunctionParameters(lexer);

				// Look for a constructor that matches the parameters
				ConstructorInfo[] constructorInfos = type.GetConstructors();
				foreach (ConstructorInfo methodInfo in constructorInfos)
				{
					ParameterInfo[] parameterInfos = methodInfo.GetParameters();
					if (functionParameters.Length == parameterInfos.Length)
					{
						object[] adjustedParameters = new object[functionParameters.Length];
						if (matchFunctionArguments(parameterInfos, functionParameters, adjustedParameters))
						{
							return methodInfo.Invoke(adjustedParameters);
						}
					}
				}

				// No matching constructor
				throw new InterpreterException("No matching constructor found for class " + typeName, lexer);
			}
			else
			{
				return parseParenthesis(lexer);
			}
		}

		protected object parseParenthesis(Lexer lexer)
		{
			if (isNextChar(lexer, '('))
			{
				lexer.advance();
				object result = parseSums(lexer);
				try
				{
					readSpecificCharacter(lexer, ')');
				}
				catch (Exception)
				{
					attemptDisposal(result);
					throw;
				}
				return result;
			}
			else
			{
				return parseObject(lexer);
			}
		}

		protected object parseObject(Lexer lexer)
		{
			if (lexer.currentTokenType == TokenType.IDENTIFIER)
			{
				return parseFunctionOrObject(lexer);
			}
			if (lexer.currentTokenType == TokenType.NUMBER)
			{
				string text = lexer.currentToken;
				lexer.advance();
				if (text.IndexOf('.') != -1)
				{
					return Double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
				}
				else
				{
					return Int32.Parse(text);
				}
			}
            if (lexer.currentTokenType == TokenType.STRING)
            {
                string text = lexer.currentToken;
                lexer.advance();
                return text;
            }

			throw new InterpreterException("Identifier or a number expected", lexer);
		}

		protected object parseFunctionOrObject(Lexer lexer)
		{
			// We have an identifier, but now we need to know whether we have a function
			// call or whether we have an object
			string identifier = lexer.currentToken;
			lexer.advance();

			if (isNextChar(lexer, '('))
			{
				object[] parameters = parseFunctionParameters(lexer);
				return executeFunction(identifier, parameters, lexer);
			}
			else
			{
				if(identifier.ToLower().Equals(Boolean.TrueString.ToLower())) return true;
				if(identifier.ToLower().Equals(Boolean.FalseString.ToLower())) return false;
				return new Identifier(identifier);
			}
		}

		protected object[] parseFunctionParameters(Lexer lexer)
		{
			// First read the left paranthesis
			lexer.advance();

			// We collect all method parameters 	 
			ArrayList parameters = new ArrayList();
			while (!isNextChar(lexer, ')'))
			{
				if (parameters.Count > 0)
				{
					if (!isNextChar(lexer, ','))
					{
						throw new InterpreterException("',' or ')' expected", lexer);
					}
					lexer.advance();
				}

				object parameter;
				// Add the empty try-catch as that is where we revert whatever has been made so far
				// in case of an exception
				try
				{
					parameter = parseSums(lexer);
				}
				catch (Exception)
				{
					foreach (object p in parameters)
					{
						attemptDisposal(p);
					}
					throw;
				}
				parameters.Add(parameter);
			}
			readSpecificCharacter(lexer, ')');

			return parameters.ToArray();
		}

		protected static bool isNextChar(Lexer lexer, char c)
		{
			return lexer.currentTokenType == TokenType.CHARACTER
				&& lexer.currentToken[0] == c;
		}

		private static System.Type[] DISPOSE_PARAMETER_TYPES = new System.Type[0];
		private static object[] DISPOSE_PARAMETERS = new object[0];

        public static void attemptDisposal(object o)
        {
            try
            {
                Type type = o.GetType();
                System.Reflection.MethodInfo disposeMethod = type.GetMethod("dispose", ExpressionInterpreter.DISPOSE_PARAMETER_TYPES);
                disposeMethod.Invoke(o, ExpressionInterpreter.DISPOSE_PARAMETERS);
            }
            catch (Exception)
            {
            }
        }

		protected static bool hasDisposeMethod(System.Type c)
		{
			try
			{
				return c.GetMethod("dispose", DISPOSE_PARAMETER_TYPES) != null;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		///  Executes function with two parameters.
		/// </summary>
		/// <param name="function">The name of the function with two parameters</param>
		/// <param name="o1">First object</param>
		/// <param name="o2">Second object</param>
		/// <param name="lexer">The lexer to attach to any exception thrown</param>
		/// <returns>Result of the function invocation</returns>
		private object executeFunction(string function, object o1, object o2, Lexer lexer)
		{
			return executeFunction(function, new object[] { o1, o2 }, lexer);
		}

		/// <summary>
		///  Executes function with one parameters.
		/// </summary>
		/// <param name="function">The name of the function with one parameter</param>
		/// <param name="o">Object</param>
		/// <param name="lexer">The lexer to attach to any exception thrown</param>
		/// <returns>Result of the function invocation</returns>
		private object executeFunction(string function, object o, Lexer lexer)
		{
			return executeFunction(function, new object[] { o }, lexer);
		}

		/// <summary>
		///  Executes function with several dynamically defined parameters.
		/// </summary>
		/// <param name="function">The name of the function</param> 
		/// <param name="parameters">Parameters of the function</param>
		/// <param name="lexer">The lexer to attach to any exception thrown</param>
		/// <returns>Result of the function invocation</returns>
		private object executeFunction(string function, object[] parameters, Lexer lexer)
		{
			// Verify that there are no null values among the actual parameters
			for (int i = 0; i < parameters.Length; i++)
			{
				if (parameters[i] == null)
				{
					throw new InterpreterException("Parameter " + (i+1) + " passed to function " + function + " is null", lexer);
				}
			}

			foreach (Function f in myFunctions)
			{
				if (f.name.ToLower().Equals(function.ToLower()))
				{
					System.Type[] argumentTypes = f.argumentTypes;
					if (argumentTypes.Length == parameters.Length)
					{
						object[] adjustedParameters = new object[parameters.Length];
						if (matchFunctionArguments(argumentTypes, parameters, adjustedParameters))
						{
							object result = f.invoke(adjustedParameters);

							bool[] disposalCharacteristics = f.shouldCallerTryToDisposeOfArguments;
							for (int i = 0; i < adjustedParameters.Length; i++)
							{
								if (disposalCharacteristics[i])
								{
									attemptDisposal(adjustedParameters[i]);
								}
							}

							return result;
						}
					}
				}
			}

			string exceptionMessage = "No match for function " + function + " (";
			for (int i = 0; i < parameters.Length - 1; i++)
			{
				Type type = parameters[i].GetType();
				exceptionMessage += type.FullName + ", ";
			}
			if (parameters.Length > 0)
			{
				exceptionMessage += parameters[parameters.Length - 1].GetType().Name;
			}
			exceptionMessage += ")";

			throw new InterpreterException(exceptionMessage, lexer);
		}
		
        private bool matchFunctionArguments(ParameterInfo[] parameterInfos, object[] inputArguments, object[] outputArguments)
        {
            Type[] parameterTypes = new System.Type[parameterInfos.Length];
            for (int i = 0; i < parameterInfos.Length; i++)
            {
                parameterTypes[i] = parameterInfos[i].ParameterType;
            }
            return matchFunctionArguments(parameterTypes, inputArguments, outputArguments);
        }

		/// <summary>
		///  Checks whether the input arguments match the argument types, converting them implicitly where needed.
		/// </summary>
		/// <param name="argumentTypes">A list of system types (with no null values) to examine the inputArguments</param>
		/// <param name="inputArguments">Actual parameters</param>
		/// <param name="outputArguments">Parameters adjusted so that they match the types in argumentTypes</param>
		/// <returns>Whether the actual parameters indeed match the argument types</returns>
		private bool matchFunctionArguments(System.Type[] argumentTypes, object[] inputArguments, object[] outputArguments)
		{
            // Ensure output arguments are initialized
            foreach (object o in outputArguments)
            {
                System.Diagnostics.Debug.Assert(o == null);
            }

			// Ensure input arguments to not contain null
			foreach (object o in inputArguments)
			{
				if (o == null)
				{
					return false;
				}
			}

			// Verify that the actual parameters are either of the possible types or may be converted
			// to one (implicit conversion)
            ImplicitConvertFunction[] needsConversion = new ImplicitConvertFunction[inputArguments.Length];
			for (int i = 0; i < argumentTypes.Length; i++)
			{
				if (!argumentTypes[i].IsInstanceOfType(inputArguments[i]))
				{
                    ImplicitConvertFunction c = findImplicitConversion(argumentTypes[i], inputArguments[i]);
					if (c != null)
					{
						needsConversion[i] = c;
					}
					else
					{
						return false;
					}
				}
			}

			// Yes! They match	
			for (int i = 0; i < inputArguments.Length; i++)
			{
				if (needsConversion[i] != null)
				{
					object originalArgument = inputArguments[i];
                    outputArguments[i] = needsConversion[i].invoke(inputArguments[i]);
					if (needsConversion[i].shouldCallerTryToDisposeOfArgument)
					{
						attemptDisposal(originalArgument);
					}
				}
				else
				{
					outputArguments[i] = inputArguments[i];
				}
			}
			return true;
		}

		/// <summary>
		///  Check the argument <c>current</c> for compatibility for conversion into an object/primitive type of type <c>target</c>.
		///  If such conversion is possible, this method will return an object which performs the implementation
		///  of the strongly typed implicit conversion.
		/// </summary>
		private ImplicitConvertFunction findImplicitConversion(Type target, object current)
		{
			foreach (ImplicitConvertFunction ic in myImplicitConvertFunctions)
			{
				if (target.IsAssignableFrom(ic.returnType)
					&& ic.argumentType.IsInstanceOfType(current)
					&& ic.canConvert(current))
				{
					return ic;
				}
			}
			return null;
		}

        /// <summary>
        ///  Converts the identifier into a standard type.
        /// </summary>
        private object resolve(Identifier identifier)
        {
            foreach (ImplicitConvertFunction function in myImplicitConvertFunctions)
            {
                if (function.argumentType == typeof(Identifier) && function.canConvert(identifier))
                {
                    return function.invoke(identifier);
                }
            }


            return null;
        }

        #endregion Non-interface methods

        #region Private variables

        private System.Collections.ArrayList myFunctions = new System.Collections.ArrayList();
		private System.Collections.ArrayList myImplicitConvertFunctions = new System.Collections.ArrayList();

		#endregion
	}

	#region Function library

	internal class UnaryIntegerMinus : Function
	{
		#region Function interface

		private static readonly System.Type[] ourArgumentTypes = { typeof(int)};
        private static readonly bool[] ourDisposalCharacteristics = { false };

		public string name { get { return "-"; } }
		public System.Type[] argumentTypes { get { return ourArgumentTypes; } }
		public bool[] shouldCallerTryToDisposeOfArguments { get { return ourDisposalCharacteristics; } }

		public object invoke(object[] arguments)
		{
			return -((int)arguments[0]);
		}
		#endregion
	}
	
	internal abstract class BinaryIntegerOperation : Function
	{
		#region Function interface

		private static readonly System.Type[] ourArgumentTypes = { typeof(int), typeof(int) };
		private static readonly bool[] ourDisposalCharacteristics = { false, false };

		public abstract string name { get; }

		protected abstract int invokeImplementation(int i1, int i2);

		public System.Type[] argumentTypes { get { return ourArgumentTypes; } }
		public bool[] shouldCallerTryToDisposeOfArguments { get { return ourDisposalCharacteristics; } }

		public object invoke(object[] arguments)
		{
			return invokeImplementation((int)arguments[0], (int)arguments[1]);
		}
		#endregion
	}

	
	internal class IntegerPlus : BinaryIntegerOperation
	{
		#region BinaryIntegerOperation interface

		public override string name { get { return "+"; } }

		protected override int invokeImplementation(int i1, int i2)
		{
			return i1 + i2;
		}
		#endregion
	}	
	
	internal class IntegerMinus : BinaryIntegerOperation
	{
		#region BinaryIntegerOperation interface

		public override string name { get { return "-"; } }

		protected override int invokeImplementation(int i1, int i2)
		{
			return i1 - i2;
		}
		#endregion
	}

	internal class IntegerMultiplication : BinaryIntegerOperation
	{
		#region BinaryIntegerOperation interface

		public override string name { get { return "*"; } }

		protected override int invokeImplementation(int i1, int i2)
		{
			return i1 * i2;
		}
		#endregion
	}

	internal class IntegerDivision : BinaryIntegerOperation
	{
		#region BinaryIntegerOperation interface

		public override string name { get { return "/"; } }

		protected override int invokeImplementation(int i1, int i2)
		{
			return i1 / i2;
		}
		#endregion
	}


	internal class UnaryDoubleMinus : Function
	{
		#region Function interface

		private static readonly System.Type[] ourArgumentTypes = { typeof(double)};
		private static readonly bool[] ourDisposalCharacteristics = { false };

		public string name { get { return "-"; } }
		public System.Type[] argumentTypes { get { return ourArgumentTypes; } }
		public bool[] shouldCallerTryToDisposeOfArguments { get { return ourDisposalCharacteristics; } }

		public object invoke(object[] arguments)
		{
			return -((double)arguments[0]);
		}
		#endregion
	}

	internal abstract class BinaryDoubleOperation : Function
	{
		#region Function interface

		private static readonly System.Type[] ourArgumentTypes = { typeof(double), typeof(double) };
		private static readonly bool[] ourDisposalCharacteristics = { false, false };

		public abstract string name { get; }

		protected abstract double invokeImplementation(double d1, double d2);

		public System.Type[] argumentTypes { get { return ourArgumentTypes; } }
		public bool[] shouldCallerTryToDisposeOfArguments { get { return ourDisposalCharacteristics; } }

		public object invoke(object[] arguments)
		{
			return invokeImplementation((double)arguments[0], (double)arguments[1]);
		}
		#endregion
	}


	internal class DoublePlus : BinaryDoubleOperation
	{
		#region BinaryDoubleOperation interface

		public override string name { get { return "+"; } }

		protected override double invokeImplementation(double d1, double d2)
		{
			return d1 + d2;
		}
		#endregion
	}

	internal class DoubleMinus : BinaryDoubleOperation
	{
		#region BinaryDoubleOperation interface

		public override string name { get { return "-"; } }

		protected override double invokeImplementation(double d1, double d2)
		{
			return d1 - d2;
		}
		#endregion
	}

	internal class DoubleMultiplication : BinaryDoubleOperation
	{
		#region BinaryDoubleOperation interface

		public override string name { get { return "*"; } }

		protected override double invokeImplementation(double d1, double d2)
		{
			return d1 * d2;
		}
		#endregion
	}

	internal class DoubleDivision : BinaryDoubleOperation
	{
		#region BinaryDoubleOperation interface

		public override string name { get { return "/"; } }

		protected override double invokeImplementation(double d1, double d2)
		{
			return d1 / d2;
		}
		#endregion
	}


	internal class IntToDoubleConvert : ImplicitConvertFunction
	{
		#region ImplicitConvertFunction interface

        public System.Type argumentType { get { return typeof(System.Int32); } }
		public System.Type returnType { get { return typeof(System.Double); } }

		public bool canConvert(object o)
		{
			return true;
		}

		public bool shouldCallerTryToDisposeOfArgument { get { return false; } }

		public object invoke(object o)
		{
			Param.check(o is System.Int32);
			return (double)((System.Int32)o);
		}
		#endregion
	}

    internal class StaticMemberAccess : Function
    {
        #region Function interface

        private static readonly System.Type[] ourArgumentTypes = { typeof(System.Type), typeof(Identifier) };
        private static readonly bool[] ourDisposalCharacteristics = { false, false };

        public string name { get { return "."; } }
        public System.Type[] argumentTypes { get { return ourArgumentTypes; } }
        public bool[] shouldCallerTryToDisposeOfArguments { get { return ourDisposalCharacteristics; } }

        public object invoke(object[] arguments)
        {
            System.Type type = (System.Type)arguments[0];
            FieldInfo[] infos = type.GetFields();
            foreach (FieldInfo info in infos)
            {
                if (info.Name.ToLower().Equals(arguments[1].ToString().ToLower())
                    && info.IsStatic)
                {
                    return info.GetValue(arguments[0]);
                }
            }
            throw new ArgumentException("The field " + arguments[1].ToString() + " not found in class " + type.FullName, "");
        }
        #endregion
    }

	#endregion
}
