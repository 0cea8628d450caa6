using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Status text shown exactly as passed in.
	/// </summary>
	public class ZEStatusDescription : StatusDescription
	{
		string myStatusDesrciption;

		public ZEStatusDescription(string statusDescription)
		{
			myStatusDesrciption = statusDescription;
		}

		public override string ToString()
		{
			return myStatusDesrciption;
		}
	}
}
