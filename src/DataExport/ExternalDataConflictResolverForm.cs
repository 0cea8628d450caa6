/*
 * Maps the base dialog's skip, overwrite or rename answer onto ExternalDataConflictSolution in
 * both directions. ToChoice turns the caller's default into the radio button ticked at start, and
 * ConflictSolution reads the accepted answer back. The base dialog shows both definitions' display
 * paths. An accepted rename is applied through ApplyNewName, which sets the name on the imported
 * definition object itself.
 */
using System.Collections.Generic;
using DalleZo.Avalanche.ExtDataKitSuite;

namespace DataExport
{
	/// <summary>
	/// Resolves the clash of an imported external data definition with an existing one.
	/// </summary>
	public class ExternalDataConflictResolverForm : ConflictResolverForm
	{
		private readonly ExtDataSymbolBase myExternalDataToAdd;

		public ExternalDataConflictResolverForm(ExtDataSymbolBase originalExternalData, ExtDataSymbolBase externalDataToAdd, IEnumerable<string> existingNames, ExternalDataConflictSolution defaultSolution)
			: base("External Data", externalDataToAdd.Name,
				"\nExisting: " + originalExternalData.DisplayPath + "\nImported: " + externalDataToAdd.DisplayPath,
				existingNames, ToChoice(defaultSolution))
		{
			myExternalDataToAdd = externalDataToAdd;
		}

		public ExternalDataConflictSolution ConflictSolution
		{
			get
			{
				switch (Choice)
				{
					case CHOICE_OVERWRITE: return ExternalDataConflictSolution.Overwrite;
					case CHOICE_RENAME: return ExternalDataConflictSolution.AddRenamed;
					default: return ExternalDataConflictSolution.Discard;
				}
			}
		}

		protected override void ApplyNewName(string newName)
		{
			myExternalDataToAdd.Name = newName;
		}

		/// <summary>
		/// Any solution other than Overwrite or AddRenamed, Discard included, starts the dialog on
		/// Skip.
		/// </summary>
		private static int ToChoice(ExternalDataConflictSolution solution)
		{
			if (solution == ExternalDataConflictSolution.Overwrite)
				return CHOICE_OVERWRITE;
			return solution == ExternalDataConflictSolution.AddRenamed ? CHOICE_RENAME : CHOICE_SKIP;
		}
	}
}
