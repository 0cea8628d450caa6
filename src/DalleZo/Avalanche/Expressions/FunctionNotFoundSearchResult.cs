/*
 * Result marking that no function matched; it carries no data.
 */
namespace DalleZo.Avalanche.Expressions
{
	public sealed class FunctionNotFoundSearchResult : FunctionSearchResult
	{
		public FunctionNotFoundSearchResult()
		{
		}
	}
}
