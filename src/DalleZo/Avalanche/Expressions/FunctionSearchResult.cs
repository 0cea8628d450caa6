namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// What a FunctionFinder answers: one function found, none, or several that match equally well.
	/// </summary>
	public abstract class FunctionSearchResult
	{
	}
}
