/*
 * Maps the base dialog's skip, overwrite or rename answer onto TimeTemplatesConflictSolution in
 * both directions. ToChoice turns the caller's default into the radio button ticked at start, and
 * ConflictSolution reads the accepted answer back. The message compares the entry counts of the
 * existing and imported templates. An accepted rename sets the name on the imported template
 * object itself.
 */
using System.Collections.Generic;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DataExport
{
	/// <summary>
	/// Resolves the clash of an imported time template with an existing one.
	/// </summary>
	public class TimeTemplatesConflictResolverForm : ConflictResolverForm
	{
		private readonly TimeTemplate myTimeTemplateToAdd;

		public TimeTemplatesConflictResolverForm(TimeTemplate originalTimeTemplate, TimeTemplate timeTemplateToAdd, IEnumerable<string> existingNames, TimeTemplatesConflictSolution defaultSolution)
			: base("Time Template", timeTemplateToAdd.Name,
				"\nExisting: " + originalTimeTemplate.EntriesCount + " entries\nImported: " + timeTemplateToAdd.EntriesCount + " entries",
				existingNames, ToChoice(defaultSolution))
		{
			myTimeTemplateToAdd = timeTemplateToAdd;
		}

		public TimeTemplatesConflictSolution ConflictSolution
		{
			get
			{
				switch (Choice)
				{
					case CHOICE_OVERWRITE: return TimeTemplatesConflictSolution.Overwrite;
					case CHOICE_RENAME: return TimeTemplatesConflictSolution.AddRenamed;
					default: return TimeTemplatesConflictSolution.Discard;
				}
			}
		}

		protected override void ApplyNewName(string newName)
		{
			myTimeTemplateToAdd.Name = newName;
		}

		/// <summary>
		/// Any solution other than Overwrite or AddRenamed, Discard included, starts the dialog on
		/// Skip.
		/// </summary>
		private static int ToChoice(TimeTemplatesConflictSolution solution)
		{
			if (solution == TimeTemplatesConflictSolution.Overwrite)
				return CHOICE_OVERWRITE;
			return solution == TimeTemplatesConflictSolution.AddRenamed ? CHOICE_RENAME : CHOICE_SKIP;
		}
	}
}
