/*
 * Read-only pair of a code and its description, both set by the constructor.
 */
namespace DalleZo.Avalanche.Authentication
{
	public struct PlattsCat
	{
		public readonly string Code;
		public readonly string Description;
		public PlattsCat(string code,string description)
		{
			Code=code;
			Description=description;
		}
	}
}
