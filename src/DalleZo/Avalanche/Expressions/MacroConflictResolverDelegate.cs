/*
 * Delegate that takes the existing record and the incoming one and picks a conflict solution.
 */
namespace DalleZo.Avalanche.Expressions
{
    public delegate ExpressionShortcutConflictSolution MacroConflictResolverDelegate(
        MacroRecord originalRecord,
        MacroRecord recordToAdd);
}
