/*
 * Builds the set of extended functions for record expressions. Each entry is an
 * ExtendedRecordFunction holding the kit, a name and a parameter pattern. It takes one raw string
 * argument and checks it against the pattern during validation. When called, it parses the string
 * again and returns an ExtendedRecordDataSource. The names and patterns match those registered for
 * charts in ExtendedFunctionFinder, but no time series properties are passed.
 */
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.RecordFunctions
{
	/// <summary>
	/// Contains collection of intrinsic functions.
	/// </summary>
	public class ExtendedFunctionCollection
	{
		/// <summary>
		/// Returns a new collection on each call, with every function bound to the kit given here.
		/// </summary>
		public static FunctionCollection Create(Kit kit) {
			FunctionCollection functions = new FunctionCollection();

			// These are all of the functions from the intrinsic function collection which will be
			//  redone by adding expanded functionality.

			functions.Add(new ExtendedRecordFunction(kit, "SUGARARB", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY));
			// This entry and the five after it use the same EERFPTMYOPTMY pattern as SUGARARB.
			functions.Add(new ExtendedRecordFunction(kit, "COFFEEARB", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY));
			functions.Add(new ExtendedRecordFunction(kit, "COCOAARB", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY));
			functions.Add(new ExtendedRecordFunction(kit, "HEATCRACK", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY));
			functions.Add(new ExtendedRecordFunction(kit, "GASCRACK", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY));
			functions.Add(new ExtendedRecordFunction(kit, "GASOILCRACK", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY));
			functions.Add(new ExtendedRecordFunction(kit, "HOGO", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY));
			functions.Add(new ExtendedRecordFunction(kit, "BRENTWTI", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTMYOPTMY));
			// SPREAD, RATIO, OILSHARE, CORNCRUSH and BTUSPREAD all take the EERFPTSYMSYM pattern.
			functions.Add(new ExtendedRecordFunction(kit, "SPREAD", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTSYMSYM));
			functions.Add(new ExtendedRecordFunction(kit, "RATIO", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTSYMSYM));
			// STRIP and AVG are the only list patterns, and SOYCRUSH below is the only
			// EERFPTSYMSYMSYM entry.
			functions.Add(new ExtendedRecordFunction(kit, "STRIP", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTROOTMYList));
			functions.Add(new ExtendedRecordFunction(kit, "AVG", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTSYMList));
			functions.Add(new ExtendedRecordFunction(kit, "OILSHARE", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTSYMSYM));
			functions.Add(new ExtendedRecordFunction(kit, "SOYCRUSH", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTSYMSYMSYM));
			functions.Add(new ExtendedRecordFunction(kit, "CORNCRUSH", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTSYMSYM));
			functions.Add(new ExtendedRecordFunction(kit, "BTUSPREAD", DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes.EERFPTSYMSYM));

			return functions;
		}

	}


}
