/*
 * Declares a contract for a type that reports whether it is linear.
 */
namespace DalleZo.Avalanche.Charts.Expressions
{
	internal interface QuestionablyLinear
	{
		bool IsLinear { get; }
	}
}
