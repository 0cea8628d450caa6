/*
 * Declares a function that reduces an array of values to one number.
 */
namespace DalleZo.Avalanche.RecordFunctions
{
	public interface RecordComputeFunction
	{
		double Compute(double[] values);
	}
}
