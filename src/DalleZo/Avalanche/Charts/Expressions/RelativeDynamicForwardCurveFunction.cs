namespace DalleZo.Avalanche.Charts.Expressions
{
using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Expressions;
using DalleZo.Utility;


/// <summary>
/// Create a relative dynamic forward curve function to associate with '#DFC' token.
/// </summary>
public class RelativeDynamicForwardCurveFunction : DalleZo.Avalanche.Expressions.Function
{
	/// <summary>
	/// Create a RelativeDynamicForwardCurveFunction with '#DFC' token.
	/// </summary>
	/// <param name="kit">the kit to create the forward curve</param>
    /// <param name="timeSeriesProperties">the associated time series properties</param>
	public RelativeDynamicForwardCurveFunction(Kit kit, TimeSeriesProperties timeSeriesProperties)
	{
		// A null kit is rejected here, but timeSeriesProperties is stored as given and may be
		// null.
		Param.NotNull(kit);
		myKit = kit;
		myTimeSeriesProperties = timeSeriesProperties;
	}

	public Type GetReturnType() {
		return typeof(DynamicForwardCurveDataSource);
	}

	public Type[] GetParameterTypes() {
		// The order and types must match the casts in Call; parameter 6 is a string whose first
		// character selects the sampling basis.
		return new Type[] {
			typeof(string),
			typeof(int),
			typeof(string),
			typeof(int),
			typeof(int),
			typeof(int),
			typeof(string),
			typeof(string),
            typeof(bool),
		};
	}

	/// <summary>
	/// Each element is cast directly, so a parameter of another type or a short array throws rather
	/// than being converted.
	/// </summary>
	public object Call(object[] parameters) {
		return CreateChartDataSource((string)parameters[0],
                                     (int)parameters[1],
                                     (string) parameters[2],
                                     (int) parameters[3],
                                     (int) parameters[4],
                                     (int) parameters[5],
									 (string) parameters[6],
									 (string) parameters[7],
                                     (bool) parameters[8]);
	}

	public string GetName() {
		return "#DFC";
	}


	/// <summary>
	/// This method does not support parameter discrimation, because currently 
    /// there is no plan to support user-defined functions with this name.
	/// </summary>
	public string[] GetParameterDiscriminators() {
		// Returns a two-element array of nulls, one per discriminator slot, rather than an empty
		// array.
		return new string[2];
	}


	private DynamicForwardCurveDataSource CreateChartDataSource(
		string symbol,
		int decimalPlaces,
		string regex,
		int startTimeControl,
		int dte,
		int expiryDateOffsetInDays,
		string sampleBasedOnString,
		string containerName,
        bool lockContractMonth)
	{
		// Only the first character is used; an empty string throws here, and a null string throws
		// before that.
		char sampleBasedOn = sampleBasedOnString.ToCharArray()[0];
		// Symbols recognised by EOX get the EOX-specific source, and both kinds take the same
		// argument list.
		return EOX.IsEox(symbol)
			? new EOXDynamicForwardCurveDataSource(myKit, myTimeSeriesProperties, symbol, decimalPlaces, regex, startTimeControl, dte, sampleBasedOn, expiryDateOffsetInDays, containerName, lockContractMonth)
			: new DynamicForwardCurveDataSource(myKit, myTimeSeriesProperties, symbol, decimalPlaces, regex, startTimeControl, dte, sampleBasedOn, expiryDateOffsetInDays, containerName, lockContractMonth);
	}


	private readonly Kit myKit;
	private readonly TimeSeriesProperties myTimeSeriesProperties;
}
}
