/*
 * Represents one function declaration: optional attributes, a return type, a name, parameters and
 * a body expression, which ToString renders as source-like text.
 */
using System;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage
{
	[Serializable]
	public class Function 
	{
		public Identifier	ReturnType;
		public Identifier		FunctionName;
		public readonly ParameterCollection	Parameters;
		public Expression		Expression;
		public readonly FunctionAttributes	Attributes;

		public Function(FunctionAttributes attributes, Identifier returnType, Identifier functionName, ParameterCollection parameters, Expression expression)
		{
			ReturnType = returnType;
			FunctionName = functionName;
			Parameters = parameters;
			// Expression stays writable, so the body can be replaced after construction;
			// Parameters and Attributes cannot be reassigned.
			Expression = expression;
			Attributes = attributes;
		}
	
		public override string ToString()
		{
			System.Text.StringBuilder s = new System.Text.StringBuilder();

			// Attributes are printed only when present, as a bracketed comma-separated list
			// followed by a space; two attributes give "[a, b] ".
			if (Attributes.Count != 0)
			{
				s.Append('[');
				s.Append(Attributes[0].ToString());

				for (int i=1;i<Attributes.Count;i++)
				{
					s.Append(", ");
					s.Append(Attributes[i].ToString());
				}
				s.Append("] ");
			}

			s.Append(ReturnType.Name + ' ' + FunctionName.Name + ' ' + Parameters.ToString() + " = " + Expression.ToString());
			return s.ToString();
		}
	}

}
