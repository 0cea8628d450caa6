/*
 * Study function that returns the value given to its constructor on every ComputeNext call.
 */
namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	public abstract class ConstFunction : ScalarToVectorFunction
	{
		private double myVal;

		public ConstFunction(double val) { myVal=val;}

		public override double ComputeNext(bool initial)
		{
			return myVal;
		}
	}
}
