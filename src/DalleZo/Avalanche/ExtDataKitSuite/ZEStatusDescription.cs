/*
 * Status description whose text is exactly the string given at construction.
 */
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ZEStatusDescription : StatusDescription
	{
		string myStatusDescription;

		public ZEStatusDescription(string statusDescription)
		{
			myStatusDescription = statusDescription;
		}

		public override string ToString()
		{
			return myStatusDescription;
		}
	}
}
