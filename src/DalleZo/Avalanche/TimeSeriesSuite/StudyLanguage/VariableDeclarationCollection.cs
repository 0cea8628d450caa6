/*
 * A typed list of variable declarations kept in insertion order and read back by index, with no
 * lookup by name.
 */
using System;
using System.Collections;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage
{
	[Serializable]
	public class VariableDeclarationCollection : CollectionBase 
	{
		public void Add(VariableDeclaration f)
		{
			List.Add(f);
		}

		public VariableDeclaration this[int index]
		{
			get
			{
				return (VariableDeclaration)List[index];
			}
		}
	}

}
