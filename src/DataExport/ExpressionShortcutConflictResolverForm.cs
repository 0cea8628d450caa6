/*
 * A conflict dialog for one imported expression shortcut whose name is already taken, built on the
 * shared conflict form. It converts between the shortcut's solution enum and the form's numeric
 * choices, in both directions. A rename chosen in the form is written to the imported record's
 * Name.
 */
using System.Collections.Generic;
using DalleZo.Avalanche.Expressions;

namespace DataExport
{
	/// <summary>
	/// Resolves the clash of an imported expression shortcut with an existing one.
	/// </summary>
	public class ExpressionShortcutConflictResolverForm : ConflictResolverForm
	{
		private readonly MacroRecord myRecordToAdd;

		/// <summary>
		/// The detail text puts the two expressions on separate lines after a leading newline, as
		/// "\nExisting: x\nImported: y".
		/// </summary>
		public ExpressionShortcutConflictResolverForm(MacroRecord originalRecord, MacroRecord recordToAdd, IEnumerable<string> existingNames, ExpressionShortcutConflictSolution defaultSolution)
			: base("Expression Shortcut", recordToAdd.Name,
				"\nExisting: " + originalRecord.Expression + "\nImported: " + recordToAdd.Expression,
				existingNames, ToChoice(defaultSolution))
		{
			myRecordToAdd = recordToAdd;
		}

		public ExpressionShortcutConflictSolution ConflictSolution
		{
			get
			{
				// Any choice other than overwrite or rename, including skip, maps to Discard.
				switch (Choice)
				{
					case CHOICE_OVERWRITE: return ExpressionShortcutConflictSolution.Overwrite;
					case CHOICE_RENAME: return ExpressionShortcutConflictSolution.AddRenamed;
					default: return ExpressionShortcutConflictSolution.Discard;
				}
			}
		}

		protected override void ApplyNewName(string newName)
		{
			// Sets the name on the record that was passed in as recordToAdd.
			myRecordToAdd.Name = newName;
		}

		private static int ToChoice(ExpressionShortcutConflictSolution solution)
		{
			// Overwrite gives CHOICE_OVERWRITE, AddRenamed gives CHOICE_RENAME, and any other
			// solution gives CHOICE_SKIP; together with ConflictSolution, Discard maps to
			// CHOICE_SKIP and back to Discard.
			if (solution == ExpressionShortcutConflictSolution.Overwrite)
				return CHOICE_OVERWRITE;
			return solution == ExpressionShortcutConflictSolution.AddRenamed ? CHOICE_RENAME : CHOICE_SKIP;
		}
	}
}
