namespace DalleZo.Avalanche.BooleanExpressions
{
	/// <summary>
	/// A logical operation, such as AND; values are the operands in written order.
	/// </summary>
	public interface BooleanComputeFunctionBooleanParams
	{
		bool Compute(bool[] values);
	}
}
