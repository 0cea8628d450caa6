/*
 * Holds the parsed parts of one program: a class name, plus collections of used classes,
 * functions, variables and enums, each created empty with the tree.
 */
using System;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage
{

	[Serializable]
	public class AbstractSyntaxTree
	{
		public	Identifier				ClassName;
		public readonly	IdentifierCollection		UsedClasses = new IdentifierCollection();
		public readonly	FunctionCollection			Functions = new FunctionCollection();
		public readonly VariableDeclarationCollection	Variables = new VariableDeclarationCollection();
		public readonly EnumDeclarationCollection		Enums = new EnumDeclarationCollection();
	}

}
