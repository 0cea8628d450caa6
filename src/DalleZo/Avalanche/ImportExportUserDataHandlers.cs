namespace DalleZo.Avalanche
{
	/// <summary>
	/// Where the main window finds the export and import dialogs of user data (external data,
	/// expression shortcuts, time templates); the data export part sets the handlers when it is
	/// first used. Each flag says whether that kind of data is ticked when the dialog opens.
	/// </summary>
	public class ImportExportUserDataHandlers
	{
		public delegate void ShowFormHandler(bool initialCheckExternalData, bool initialCheckExpressionShortcuts, bool initialCheckTimeTemplates);

		public static readonly ImportExportUserDataHandlers Instance = new ImportExportUserDataHandlers();

		public ShowFormHandler ShowExportFormHandler;
		public ShowFormHandler ShowImportFormHandler;

		private ImportExportUserDataHandlers()
		{
		}

		public void ShowExportForm(bool initialCheckExternalData, bool initialCheckExpressionShortcuts, bool initialCheckTimeTemplates)
		{
			if (ShowExportFormHandler != null)
				ShowExportFormHandler(initialCheckExternalData, initialCheckExpressionShortcuts, initialCheckTimeTemplates);
		}

		public void ShowImportForm(bool initialCheckExternalData, bool initialCheckExpressionShortcuts, bool initialCheckTimeTemplates)
		{
			if (ShowImportFormHandler != null)
				ShowImportFormHandler(initialCheckExternalData, initialCheckExpressionShortcuts, initialCheckTimeTemplates);
		}
	}
}
