/*
 * Lists the two sides, left or right, on which a parameter can sit.
 */
namespace DalleZo.Avalanche.ExpressionFunctions
{
	public enum ParameterPosition
	{
		Left,
		Right
	}
}
