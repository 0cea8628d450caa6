namespace DalleZo.Avalanche.BooleanExpressions
{
	/// <summary>
	/// Which side of a binary operation the constant operand stands on.
	/// </summary>
	public enum ConstantPosition
	{
		Left,
		Right
	}
}
