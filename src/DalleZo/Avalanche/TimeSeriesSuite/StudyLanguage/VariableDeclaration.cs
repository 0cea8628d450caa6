/*
 * Holds one named variable with its declared type and its initialising expression; ToString
 * renders it as the type, the name, an equals sign and the expression text.
 */
using System;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage
{
	[Serializable]
	public class VariableDeclaration 
	{
		public Identifier	ReturnType;
		public Identifier	VariableName;
		public Expression	Expression;

		public VariableDeclaration(Identifier returnType, Identifier variableName, Expression expression)
		{
			ReturnType = returnType;
			VariableName = variableName;
			Expression = expression;
		}
	
		public override string ToString()
		{
			return ReturnType.Name + ' ' + VariableName.Name + " = " + Expression.ToString();
		}
	}
}
