/*
 * A typed list of enum declarations that can be read back by position or looked up by enum name.
 */
using System;
using System.Collections;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage
{
	[Serializable]
	public class EnumDeclarationCollection : CollectionBase 
	{
		public void Add(EnumDeclaration ed)
		{
			List.Add(ed);
		}

		public EnumDeclaration this[int index]
		{
			get
			{
				return (EnumDeclaration)List[index];
			}
		}

		/// <summary>
		/// Scans in insertion order and returns the first declaration whose name matches, or null;
		/// Add does not prevent duplicate names.
		/// </summary>
		public EnumDeclaration this[string enumName]
		{
			get
			{ 
				for (int i=0;i<List.Count;i++)
				{
					EnumDeclaration ed = this[i];
					if (ed.EnumName.Name == enumName)
					{ 
						return ed;
					}
				}
				return null;
			}
		}
	}

}
