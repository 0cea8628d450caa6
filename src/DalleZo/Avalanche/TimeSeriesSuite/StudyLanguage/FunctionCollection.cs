/*
 * A typed wrapper over CollectionBase that stores functions in order and returns them by position,
 * casting each item back to Function.
 */
using System;
using System.Collections;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage
{
	[Serializable]
	public class FunctionCollection : CollectionBase 
	{
		public void Add(Function f)
		{
			List.Add(f);
		}

		public Function this[int index]
		{
			get
			{
				return (Function)List[index];
			}
		}
	}

}
