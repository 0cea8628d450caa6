/*
 * Declares a function that computes one number from values at a given time.
 */
namespace DalleZo.Avalanche.TimeSeriesSuite.Functions
{
	public interface TimeSeriesComputeFunction
	{
		double Compute(double[] values, System.DateTime at);
	}
}
