/*
 * Declares splitting a symbol name into the parts named by its out parameters, returning whether
 * it succeeded.
 */
namespace DalleZo.Utility
{
    public interface ISymbolNameSegmenter
    {
        bool ProcessSymbolName(string symbolName, out string root, out string bareRoot, out string callOrPut, out string strikeIntStr, out string monthString, out string yearString, out int monthInt, out int yearInt);
    }
}
