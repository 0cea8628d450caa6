/*
 * Gathers string values in insertion order, without any checking; Clear empties the list for
 * reuse.
 */
using System.Collections;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite {
	internal class ValueArrayBuilder
	{
		private ArrayList myValues = new ArrayList();

		public int Count => myValues.Count;

        public void Clear()
		{
			myValues.Clear();
		}

		public void Add(string strVal)
		{
			myValues.Add(strVal);
		}
	}
}
