/*
 * Delegate type for a callback that takes one object and returns nothing.
 */
namespace DalleZo.Avalanche.Expressions
{
    public delegate void FreeObjectFunction(object o);
}
