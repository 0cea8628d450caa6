/*
 * Event delegate type that passes the source MacroManager as its only argument.
 */
namespace DalleZo.Avalanche.Expressions
{
    public delegate void MacroManagerEvent(MacroManager source);
}
