/*
 * Event delegate types that pass the source MacroCollection or MacroCollectionExt as their only
 * argument.
 */
namespace DalleZo.Avalanche.Expressions
{
    public delegate void MacroCollectionEvent(MacroCollection source);
    
    public delegate void MacroCollectionExtEvent(MacroCollectionExt source);
}
