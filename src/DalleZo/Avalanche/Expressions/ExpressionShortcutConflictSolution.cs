/*
 * Choices for resolving a shortcut conflict; Skip and Rename share values with Discard and
 * AddRenamed.
 */
namespace DalleZo.Avalanche.Expressions
{
    public enum ExpressionShortcutConflictSolution
    {
        Cancel,
        Default,
        AddRenamed,
        Overwrite,
        Discard,
        Skip = Discard,
        Rename = AddRenamed
    }
}
