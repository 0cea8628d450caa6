/*
 * Function whose parameters are checked as one raw string, given an input position and a symbol
 * validity checker.
 */
using DalleZo.Utility;

namespace DalleZo.Avalanche.Expressions
{
    public interface RawParametersFunction : Function
    {
        void CheckParameters(string rawParameters, InputPosition pos, SymbolValidityChecker checker);
    }
}
