using System;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RecordFunctions {
    /// <summary>
    /// An implementation for record functions that supports extended functionality.
    /// </summary>
    public class ExtendedRecordFunction : RawParametersFunction {
        private readonly Kit myKit;
        private readonly string myName;
        private readonly Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes myParamTypes;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ExtendedRecordFunction(Kit kit, string name, Avalanche.ExtendedFunctionsCommon.EFCommon.EERFParamTypes paramTypes) {
            // Fails early on a null kit, since Call passes it into every data source it creates.
            Param.NotNull(kit);
            myKit = kit;
            myName = name;
            myParamTypes = paramTypes;
        }



        /// <summary>
        /// Get the function's return type.
        /// </summary>
        public Type GetReturnType() {
            return typeof(ExtendedRecordDataSource);
        }
        /// <summary>
        /// Get the function's parameter types.
        /// </summary>
        public Type[] GetParameterTypes() {
            // The expression parser hands over the whole argument list as one raw string;
            // EFCommon.ParseRawString splits and checks it against myParamTypes.
            return new Type[] {
                typeof(string)
            };
        }
        /// <summary>
        /// Check that the parameters are valid.
        /// </summary>
        public void CheckParameters(string rawParameters, InputPosition pos, SymbolValidityChecker checker) {
            // Validation only; the parsed result is discarded here and parsed again in Call.
            Avalanche.ExtendedFunctionsCommon.EFCommon.ParseRawString(rawParameters, pos, checker, myParamTypes);
        }
        /// <summary>
        /// Create the function implementation (which returns a data source).
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public object Call(object[] parameters) {
            // No checker is passed, so this parse skips symbol validation done earlier by
            // CheckParameters; position 1,1 is a placeholder start for any error it reports.
            string[] ps = Avalanche.ExtendedFunctionsCommon.EFCommon.ParseRawString((string)parameters[0], new InputPosition(1, 1), null, myParamTypes);
            return new ExtendedRecordDataSource(myKit, myName, ps);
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
            // Two null entries, one per discriminator slot, meaning none apply.
            return new string[2];
        }
    }
}
