using System;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions {
    /// <summary>
    /// An implementation for time series functions that supports extended functionality.
    /// </summary>
    public class ExtendedFunction : RawParametersFunction {
        private readonly Kit myKit;
        /// <summary>
        /// Not readonly, but only set here; every data source built by Call shares these
        /// properties.
        /// </summary>
        private TimeSeriesProperties myTimeSeriesProperties;
        private readonly string myName;
        private readonly Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes myParamTypes;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ExtendedFunction(Kit kit, TimeSeriesProperties tsprops, string name, Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes paramTypes) {
            // Guards against a null kit, which every created data source would otherwise carry.
            Param.NotNull(kit);
            myKit = kit;
            myTimeSeriesProperties = tsprops;
            myName = name;
            myParamTypes = paramTypes;
        }

        /// <summary>
        /// Get the function's return type.
        /// </summary>
        public Type GetReturnType() {
            return typeof(ExtendedDataSource);
        }
        /// <summary>
        /// Get the function's parameter types.
        /// </summary>
        public Type[] GetParameterTypes() {
            return new Type[] {
                typeof(string)
            };
        }
        /// <summary>
        /// Check that the parameters are valid.
        /// </summary>
        public void CheckParameters(string rawParameters, InputPosition pos, SymbolValidityChecker checker) {
            // Validation only; Call parses the raw string again.
            DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.ParseRawString(rawParameters, pos, checker, myParamTypes);
        }
        /// <summary>
        /// Create the function implementation (which returns a data source).
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public object Call(object[] parameters) {
            // A null checker skips symbol validation, which already ran in CheckParameters.
            // Position 1,1 is only where error positions start counting.
            string[] ps = DalleZo.Avalanche.ExtendedFunctionsCommon.EFCommon.ParseRawString((string)parameters[0], new InputPosition(1, 1), null, myParamTypes);
            return new ExtendedDataSource(myKit, myTimeSeriesProperties, myName, ps);
        }
        /// <summary>
        /// Get the name of the function.
        /// </summary>
        public string GetName() {
            return myName;
        }
        /// <summary>
        /// No discriminators.
        /// </summary>
        public string[] GetParameterDiscriminators() {
            // Two null slots, meaning no discriminators.
            return new string[2];
        }
    }
}
