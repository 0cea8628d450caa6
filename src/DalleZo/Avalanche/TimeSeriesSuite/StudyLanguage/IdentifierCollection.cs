/*
 * A typed list of identifiers that are added in order and read back by index, with a cast to
 * Identifier.
 */
using System;
using System.Collections;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage
{
	[Serializable]
	public class IdentifierCollection : CollectionBase 
	{

		public void Add(Identifier p)
		{
			List.Add(p);
		}

		public Identifier this[int index]
		{
			get
			{
				return (Identifier)List[index];
			}
		}
	}

}
