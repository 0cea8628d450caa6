/*
 * Holds fixed CSS padding and margin declarations, each ending in a semicolon, for appending to a
 * style rule.
 */
namespace DalleZo.FixedPages
{
	public class FpStyleExtra
	{
		public FpStyleExtra()
		{	}

		public static readonly string Padding_0000 = "padding: 0px 0px 0px 0px;";
		public static readonly string Padding_0001 = "padding: 0px 0px 0px 1px;";
		public static readonly string Padding_0002 = "padding: 0px 0px 0px 2px;";
		
		public static readonly string Margin_0000 = "margin: 0px 0px 0px 0px;";
	}
}
