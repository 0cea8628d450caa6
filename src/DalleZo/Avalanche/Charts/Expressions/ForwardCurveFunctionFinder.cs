/*
 * Builds a FunctionCollection of four forward curve functions: static, dynamic, relative static
 * and relative dynamic. All of them are created with the same kit and time series properties.
 */
namespace DalleZo.Avalanche.Charts.Expressions
{
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;

public class ForwardCurveFunctionFinder
{
	public static FunctionCollection Create(Kit kit,
		TimeSeriesProperties timeSeriesProperties)
	{
		FunctionCollection result = new FunctionCollection();
		result.Add(new StaticForwardCurveFunction(kit, timeSeriesProperties));
		result.Add(new DynamicForwardCurveFunction(kit, timeSeriesProperties));
		result.Add(new RelativeStaticForwardCurveFunction(kit, timeSeriesProperties));
        result.Add(new RelativeDynamicForwardCurveFunction(kit, timeSeriesProperties));
		return result;
	}
}
}
