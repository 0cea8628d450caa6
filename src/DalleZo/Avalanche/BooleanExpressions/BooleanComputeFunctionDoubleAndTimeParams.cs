using System;

namespace DalleZo.Avalanche.BooleanExpressions
{
	/// <summary>
	/// A condition that also needs the times of its values, such as two series crossing; times[i]
	/// belongs to values[i].
	/// </summary>
	public interface BooleanComputeFunctionDoubleAndTimeParams
	{
		bool Compute(double[] values, DateTime[] times);
	}
}
