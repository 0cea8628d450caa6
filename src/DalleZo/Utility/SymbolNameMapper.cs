/*
 * Declares a mapper reporting whether a symbol name is mapped, and to what.
 */
namespace DalleZo.Utility
{
    public delegate void SymbolNameMapperDelegate(string originalSymbolName, out bool isMapped, out string modifiedName);
}
