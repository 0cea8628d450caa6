/*
 * Builds the set of extended functions that chart expressions can call. Each entry is an
 * ExtendedFunction holding the shared kit and time series properties, a name and a parameter
 * pattern. Its arguments arrive as one raw string, checked against that pattern when the symbol is
 * validated. The string is parsed again when the function is called, and the call produces an
 * ExtendedDataSource. The same sixteen names with the same patterns are registered for records in
 * ExtendedFunctionCollection.
 */
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.Charts.Expressions
{
	/// <summary>
	/// Contains collection of intrinsic functions.
	/// </summary>
	internal class ExtendedFunctionFinder
	{
		/// <summary>
		/// Returns a new collection on each call, with every function bound to the kit and
		/// properties given here.
		/// </summary>
		public static FunctionCollection Create(Kit kit, TimeSeriesProperties tsprops)
		{
			FunctionCollection functions = new FunctionCollection();

			// These are all of the functions from the intrinsic function collection which are
			//	redone by adding expanded functionality.

			functions.Add(new ExtendedFunction( kit, tsprops, "SUGARARB", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY ) );
			// This entry and the five after it use the same EERFPTMYOPTMY pattern as SUGARARB.
			functions.Add(new ExtendedFunction( kit, tsprops, "COFFEEARB", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY ) );
			functions.Add(new ExtendedFunction( kit, tsprops, "COCOAARB", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY ) );
			functions.Add(new ExtendedFunction( kit, tsprops, "HEATCRACK", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY ) );
			functions.Add(new ExtendedFunction( kit, tsprops, "GASCRACK", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY ) );
			functions.Add(new ExtendedFunction( kit, tsprops, "GASOILCRACK", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY ) );
			functions.Add(new ExtendedFunction( kit, tsprops, "HOGO", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY ) );
			functions.Add(new ExtendedFunction( kit, tsprops, "BRENTWTI", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY ) );
			// SPREAD, RATIO, OILSHARE, CORNCRUSH and BTUSPREAD all use EERFPTSYMSYM.
			functions.Add(new ExtendedFunction( kit, tsprops, "SPREAD", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTSYMSYM ) );
			functions.Add(new ExtendedFunction( kit, tsprops, "RATIO", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTSYMSYM ) );
			// STRIP is the only entry with EERFPTROOTMYList, and AVG below is the only one with
			// EERFPTSYMList.
			functions.Add(new ExtendedFunction( kit, tsprops, "STRIP", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTROOTMYList ) );
			functions.Add(new ExtendedFunction( kit, tsprops, "AVG", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTSYMList ) );
			functions.Add(new ExtendedFunction( kit, tsprops, "OILSHARE", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTSYMSYM ) );
			// The only entry with the EERFPTSYMSYMSYM pattern.
			functions.Add(new ExtendedFunction( kit, tsprops, "SOYCRUSH", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTSYMSYMSYM ) );
			functions.Add(new ExtendedFunction( kit, tsprops, "CORNCRUSH", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTSYMSYM ) );
			functions.Add(new ExtendedFunction(kit, tsprops, "BTUSPREAD", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTSYMSYM));

			return functions;
		}

	}


}
