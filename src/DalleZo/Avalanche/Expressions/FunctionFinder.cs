/*
 * Looks up a function by name and argument types, and reports whether aggregation modifiers apply.
 */
namespace DalleZo.Avalanche.Expressions
{
    public interface FunctionFinder
    {
        FunctionSearchResult FindMatchingFunction(string name, System.Type[] parameterTypes);

        bool IsAggregationModifiable { get; }
    }
}
