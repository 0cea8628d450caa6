namespace DalleZo.Avalanche.BooleanExpressions
{
	/// <summary>
	/// A condition over numbers, such as "greater than"; values are the operands in written order.
	/// </summary>
	public interface BooleanComputeFunctionDoubleParams
	{
		bool Compute(double[] values);
	}
}
