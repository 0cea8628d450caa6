/*
 * Extends Function with a display name string for aggregation modifier functions.
 */
namespace DalleZo.Avalanche.Expressions
{
    public interface AggregationModifierFunction : Function
    {
        string GetDisplayName();
    }
}
