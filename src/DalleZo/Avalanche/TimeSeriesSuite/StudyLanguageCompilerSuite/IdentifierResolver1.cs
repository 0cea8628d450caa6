using System;
using System.Reflection.Emit;
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite
{
	/// <summary>
	/// Class to indentify parameters as passed in C# methods.
	/// </summary> 
	public class ParameterNumber
	{
		/// <summary>
		/// The number of the parameter in the C# method call.
		/// </summary>
		public readonly int Number;
		

		/// <summary>
		/// Creates a new instance of ParameterNumber.
		/// </summary>
		/// <param name="n">Parameter number, zero based.</param>
		/// <returns>A new instance of ParameterNumber.</returns>
		public ParameterNumber(int n)
		{
			// Zero-based, so 0 is the first parameter; negative numbers are rejected.
			Param.Check(n >= 0);
			Number = n;
		}
	}


	/// <summary>
	/// Discriminated union class to indentify local variables and object fields.
	/// </summary>
	public struct VariableLocation
	{
		/// <summary>
		/// The value holder.
		/// </summary>
		public object Value;


		/// <summary>
		/// Creates a new instance of VariableLocation.
		/// </summary>
		/// <param name="n">Parameter number.</param>
		/// <returns>A new instance of VariableLocation.</returns>
		public VariableLocation(ParameterNumber n)
		{
			Param.NotNull(n);
			Value = n;
		}


		/// <summary>
		/// Creates a new instance of VariableLocation.
		/// </summary>
		/// <param name="lb">LocalBuilder describing the variable.</param>
		/// <returns>A new instance of VariableLocation.</returns>
		public VariableLocation(LocalBuilder lb) 
		{
			Param.NotNull(lb);
			Value = lb;
		}


		/// <summary>
		/// Creates a new instance of VariableLocation.
		/// </summary>
		/// <param name="fb">FieldBuilder describing the variable.</param>
		/// <returns>A new instance of VariableLocation.</returns>
		public VariableLocation(FieldBuilder fb) 
		{
			Param.NotNull(fb);
			Value = fb;
		}
	}


	/// <summary>
	/// Identifier resolver that never finds any identifier.
	/// </summary>
	public class EmptyIdentifierResolver : IdentifierResolver
	{
		/// <summary>
		/// Always returns new instance of VariableLocation.
		/// </summary>
		/// <param name="name">The identifier to be found.</param>
		/// <returns>A new instance of VariableLocation.</returns>
		public VariableLocation Resolve(string name)
		{
			// The default struct has a null Value, which marks the end of a resolver chain.
			return new VariableLocation();
		}


		public EmptyIdentifierResolver()
		{
		}

		/// <summary>
		///  A singleton instance.
		/// </summary>
		public static readonly EmptyIdentifierResolver Instance = new EmptyIdentifierResolver();
	}


	/// <summary>
	/// Identifier resolver that always finds a fixed identifier.
	/// </summary>
	public class IdentifierResolverImpl : IdentifierResolver
	{
		/// <summary>
		/// Creates a new instance of IdentifierResolverImpl.
		/// </summary>
		/// <param name="name">The identifier name to be resolved.</param>
		/// <param name="id">Location of the identifier.</param>
		/// <param name="next">The next resolver is case of misfire. Other identifiers will be located here.</param>
		/// <param name="loc">Source code location of the variable.</param>
		/// <returns>A new instance of IdentifierResolverImpl.</returns>
		public IdentifierResolverImpl(string name, VariableLocation id, IdentifierResolver next, SourceLocation loc)
		{
			// At compile-time we don't know if parameters are to be used or not.  Initially parameters will be assigned
			// VariableLocation(ParameterNumber(x)) where some 'x' has the parameter's position.  Later, if the parameter
			// is really used, it will be assigned VariableLocation(LocalBuilder()) where it was copied to local.

			Param.NotNull(name, id, next, loc);
			// The whole existing chain is searched, so a name may not shadow any outer one; a
			// duplicate fails here at construction.
			VariableLocation vl = next.Resolve(name);

			if (vl.Value != null)
			{
				throw new CompileException("Variable " + name + " already defined.", loc);
			}

			myName = name;
			myIdentifier = id;
			myNext = next;
		}


		/// <summary>
		/// Returns the location of a variable.
		/// </summary>
		/// <param name="name">Name of the identifier to be located.</param>
		/// <returns>Location of the variable.</returns>
		public VariableLocation Resolve(string name)
		{
			Param.NotNull(name);
			
			// Ordinal, case-sensitive comparison; the newest node is checked first, then the
			// search walks outward.
			if (name == myName)
			{
				return myIdentifier;
			}
			else
			{
				return myNext.Resolve(name);
			}
		}


		private string myName;
		private VariableLocation myIdentifier;
		private IdentifierResolver myNext;
	}


	/// <summary>
	/// A type map that never finds any types.
	/// </summary>
	public class EmptyIdentifierToTypeMap : IdentifierToTypeMap
	{
		///<summary>
		/// The type infomation for the given identifier.
		/// </summary>
		/// <param name="identifier">The identifier to resolve.</param>
		/// <returns>Always null.</returns>
		public System.Type TypeOf(string identifier)
		{
			return null;
		}


		public EmptyIdentifierToTypeMap()
		{
		}


		/// <summary>
		/// A singleton instance of EmptyIdentifierToTypeMap.
		/// </summary>
		public static readonly EmptyIdentifierToTypeMap Instance = new EmptyIdentifierToTypeMap();
	}


	/// <summary>
	/// An expression map that never finds any expressions.
	/// </summary>
	public class EmptyIdentifierToExpressionMap : IdentifierToExpressionMap
	{
		/// <summary>
		/// Translates a symbol to an expression.
		/// </summary>
		/// <param name="identifier">The symbolic name of the expression.</param>
		/// <returns>Always null.</returns>
		public StudyLanguage.Expression Resolve(string identifier)
		{
			return null;
		}


		public EmptyIdentifierToExpressionMap()
		{
		}


		/// <summary>
		/// A singleton instance of EmptyIdentifierToExpressionMap.
		/// </summary>
		public static readonly EmptyIdentifierToExpressionMap Instance = new EmptyIdentifierToExpressionMap();
	}


	/// <summary>
	/// An expression map that always finds an expression
	/// </summary>
	public class IdentifierToExpressionMapImpl : IdentifierToExpressionMap
	{
		/// <summary>
		/// Constructs a new instance of IdentifierToExpressionMapImpl.
		/// </summary>
		/// <param name="identifier">The identifier that is known</param>
		/// <param name="expression">The expression to which it resolves.</param>
		/// <param name="next">An IdentifierToExpressionMap to consult in case of failure.</param>
		/// <returns>A new instance of IdentifierToExpressionMapImpl.</returns>
		public IdentifierToExpressionMapImpl(string identifier, StudyLanguage.Expression expression, IdentifierToExpressionMap next)
		{
			myIdentifier = identifier;
			myExpression = expression;
			myNext = next;
		}


		/// <summary>
		/// Gets the expression corresponding to a known identifier.
		/// </summary>
		/// <param name="identifier">The symbolic name of the expression.</param>
		/// <returns>The expression to which it resolves.</returns>
		public StudyLanguage.Expression Resolve(string identifier)
		{
			// Unlike the variable resolver, duplicates are not checked; the most recently added
			// entry shadows older ones.
			return (identifier == myIdentifier) ? myExpression : myNext.Resolve(identifier);
		}


		private string myIdentifier;
		private StudyLanguage.Expression myExpression;
		private IdentifierToExpressionMap myNext;
	}


	/// <summary>
	/// An map that keeps identifer names and their object types.
	/// </summary>
	public class IdentifierToTypeMapImpl : IdentifierToTypeMap
	{
		/// <summary>
		/// Position in the list.
		/// </summary>
		private string myIdentifier;

		/// <summary>
		/// The object type of the variable.
		/// </summary>
		private Type myObjectType;

		/// <summary>
		/// Link to the next element in the list.
		/// </summary>
		private IdentifierToTypeMap myNext;

		/// <summary>
		/// Constructs a new instance of IdentifierToExpressionMapImpl.
		/// This class is meant to be a linked list.
		/// </summary>
		/// <param name="identifier">Variable name.</param>
		/// <param name="objectType">Type of the variable named.</param>
		/// <param name="next">The next element in the list.</param>
		public IdentifierToTypeMapImpl(string identifier, System.Type objectType, IdentifierToTypeMap next)
		{
			myIdentifier = identifier;
			myObjectType = objectType;
			myNext = next;
		}


		/// <summary>
		/// Resolves the type of an identifier.
		/// </summary>
		/// <param name="identifier">The identifier name.</param>
		/// <returns>The type of the identifier.</returns>
		public System.Type TypeOf(string identifier)
		{
			// The chain must end in an empty map, which answers null for unknown names; the newest
			// entry wins on duplicates.
			return (identifier == myIdentifier) ? myObjectType : myNext.TypeOf(identifier);
		}
	}
}
