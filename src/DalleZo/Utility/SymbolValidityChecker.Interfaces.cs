/*
 * Declares checks for whole symbols or valid symbol prefixes, plus a factory supplying such a
 * checker.
 */
using System.Diagnostics.CodeAnalysis;
using DalleZo.Utility.NetworkProxies;

namespace DalleZo.Utility
{
    public interface SymbolValidityChecker
    {
        bool IsValidSymbol(string s);
        bool IsValidSymbolBeginning(string s);
    }

    public interface SymbolValidityCheckerFactory
    {
        SymbolValidityChecker GetSymbolValidityChecker();
    }
}
